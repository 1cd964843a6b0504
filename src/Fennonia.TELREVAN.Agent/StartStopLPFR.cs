/*
 * Manages the process named pribeto.lpfr.api, found by process name. StartujLPFR launches it from
 * a startpetrollpfr folder at the root of the agent's drive, but only when no instance is running.
 * StopirajLPFR kills every instance, and StartovanLPFR reports whether any instance exists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Fennonia.TELREVAN.Agent
{
    public class StartStopLPFR
    {
        public void StopirajLPFR()
        {
            Process[] lpfrProcesi = Process.GetProcessesByName ("pribeto.lpfr.api");
            if (lpfrProcesi.Count() > 0)
            { foreach (Process proc in lpfrProcesi)
                {
                    proc.Kill();
                }

            }
            else
            {
                // When no instance is running, a message box is shown instead of an error.
                MessageBox.Show("Proces nije pronadjen");

            }
        }

        public void StartujLPFR()
        {
            try
            {
                Process[] lpfrProcesi = Process.GetProcessesByName("pribeto.lpfr.api");
                if (lpfrProcesi.Count() == 0)
                {

                    string putanja = AppDomain.CurrentDomain.BaseDirectory;
                    // For a base directory like D:\Agent\, the root is D:\.
                    string putanjaPrviSlog = Path.GetPathRoot(putanja);
                    

                    var processInfo = new ProcessStartInfo(putanjaPrviSlog+@"\startpetrollpfr\PribeTo.LPFR.Api.exe");
                    
                    
                    processInfo.UseShellExecute = false;
                    processInfo.CreateNoWindow = true;
                    processInfo.Arguments = "-h";                    
                    Process.Start(processInfo);
                    // Blocks the calling thread for eight seconds after launch before returning.
                    Thread.Sleep(8000);
                }
            }
            catch (Exception ex)
            {
                
                MessageBox.Show(ex.Message);
              
                // The error is shown to the user and then rethrown with its stack trace kept.
                throw;
            }

        }

        public bool StartovanLPFR()
        {
                    

            Process[] lpfrProcesi = Process.GetProcessesByName("pribeto.lpfr.api");
            if (lpfrProcesi.Count() > 0)
            {
                return true;

            }
            else
            {
                return false;

            }
        }





    }
}
