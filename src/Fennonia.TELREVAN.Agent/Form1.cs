/*
 * Agent window that checks the licence on load, shows its expiry date, and enables the start and
 * stop buttons only when the licence is valid. After load and after each button press it re-reads
 * whether the LPFR is running and shows that. Each of these steps is also appended to the agent
 * log file.
 */
using System;
using System.Windows.Forms;

namespace Fennonia.TELREVAN.Agent
{
    /// <summary>Glavni prozor: presuda licence, start i stop LPFR-a iza licence.</summary>
    public partial class Form1 : Form
    {
        private const string LogFajl = "TELREVAN.Agent.log";

        // PIB firme koji ProveraLicence.ProveriLicencu proverava
        private const string PibFirme = "222222222";

        /// <summary>
        /// The only LPFR controller the form holds; both buttons and the status label go through
        /// it.
        /// </summary>
        private readonly StartStopLPFR _lpfr = new StartStopLPFR();

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            bool licencaVazi;
            try
            {
                // An exception during the check counts as an invalid licence, and its message is
                // logged.
                licencaVazi = ProveraLicence.ProveriLicencu();
            }
            catch (Exception ex)
            {
                Util.NapraviTxtLog("Licenca odbijena: " + ex.Message, LogFajl, true, false);
                licencaVazi = false;
            }

            // If the expiry lookup returns null, the label ends with "do " and no date.
            labelLicenca.Text = licencaVazi
                ? "Licenca važi do " + ProveraLicence.VratiDatumIstekalicence(PibFirme)?.ToString("dd.MM.yyyy")
                : "Licenca nije važeća";
            // Both buttons share the same state, so with an invalid licence neither start nor stop
            // can be pressed.
            buttonStart.Enabled = licencaVazi;
            buttonStop.Enabled = licencaVazi;
            Util.NapraviTxtLog(labelLicenca.Text, LogFajl, true, false);
            // The LPFR status is shown whether or not the licence is valid.
            PrikaziStatusLPFR();
        }

        private void buttonStart_Click(object sender, EventArgs e)
        {
            Util.NapraviTxtLog("Start LPFR", LogFajl, true, false);
            _lpfr.StartujLPFR();
            PrikaziStatusLPFR();
        }

        private void buttonStop_Click(object sender, EventArgs e)
        {
            Util.NapraviTxtLog("Stop LPFR", LogFajl, true, false);
            _lpfr.StopirajLPFR();
            PrikaziStatusLPFR();
        }

        private void PrikaziStatusLPFR()
        {
            // The status is queried each time rather than tracked from the buttons, so it also
            // reflects changes made outside this window.
            labelLPFR.Text = _lpfr.StartovanLPFR() ? "LPFR je startovan" : "LPFR nije startovan";
        }
    }
}
