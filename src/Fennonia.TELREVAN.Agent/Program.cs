using System;
using Newtonsoft.Json;
using System.ServiceProcess;
using System.Windows.Forms;

namespace Fennonia.TELREVAN.Agent
{
    static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Visual styles and text rendering are set before any form exists; Run blocks until
            // Form1 closes.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
