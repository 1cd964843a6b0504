/*
 * Exercises the agent's licence check, its main window, its text log and its two process starters
 * against real files, ports and processes. The licence tests create and delete a file under the
 * base directory, and the window test depends on that file being absent, so the tests in this
 * assembly run one after another. Listening and Eventually poll a loopback port for about ten
 * seconds. BuildOutput finds the build folders of sibling projects so the process tests can start
 * real programs.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Fennonia.TELREVAN.Agent;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fennonia.TELREVAN.Agent.Tests
{
    public class AgentTests
    {
        /// <summary>
        /// Built by plain concatenation, so the licence sits in a Licenca folder under the base
        /// directory. Both licence tests leave this file absent, which the window test relies on.
        /// </summary>
        private static readonly string Licence = AppDomain.CurrentDomain.BaseDirectory + "/Licenca/licence.lic";

        [Fact]
        public void WithoutALicenceFile_TheLicenceIsNotValid()
        {
            // File.Delete does nothing when the file is missing, so this test also passes on a
            // fresh output folder.
            File.Delete(Licence);

            Assert.False(ProveraLicence.ProveriLicencu());
            Assert.Null(ProveraLicence.VratiDatumIstekalicence("222222222"));
        }

        [Fact]
        public void ALicenceFile_IsRefusedByTheDecryption()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Licence));
            // A hundred 'x' characters are not a readable licence, so both readers are expected to
            // throw rather than return false or null.
            File.WriteAllText(Licence, new string('x', 100));
            try
            {
                Assert.ThrowsAny<Exception>(() => ProveraLicence.ProveriLicencu());
                Assert.ThrowsAny<Exception>(() => ProveraLicence.VratiDatumIstekalicence("222222222"));
            }
            finally
            {
                // Removed even when an assert fails, so the next test sees no licence.
                File.Delete(Licence);
            }
        }

        [Fact]
        public void Form1_ShowsTheVerdictAndKeepsStartAndStopDisabledWithoutAValidLicence()
        {
            using (var form = new Form1())
            {
                form.Show();
                // Pumps pending window messages so whatever Show queued has run before the
                // controls are read.
                Application.DoEvents();

                Assert.Equal("Licenca nije važeća", form.Controls["labelLicenca"].Text);
                Assert.Equal("LPFR nije startovan", form.Controls["labelLPFR"].Text);
                Assert.False(form.Controls["buttonStart"].Enabled);
                Assert.False(form.Controls["buttonStop"].Enabled);
            }
            // Read after the form is disposed, so the verdict must already be written to the log
            // in the base directory.
            Assert.Contains("Licenca nije važeća", File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "TELREVAN.Agent.log"));
        }

        [Fact]
        public void NapraviTxtLog_AppendsOrOverwrites()
        {
            const string log = "test.log";
            var path = AppDomain.CurrentDomain.BaseDirectory + log;

            // The expected lines fix how the two flags combine. After one call with the last flag
            // true and two calls with both flags false, only the second and third texts remain. A
            // call with both flags true leaves a single line ending in -novi.
            Util.NapraviTxtLog("prvi", log, false, true);
            Util.NapraviTxtLog("drugi", log, false, false);
            Util.NapraviTxtLog("treci", log, false, false);
            Assert.Equal(new[] { "drugi", "treci" }, File.ReadAllLines(path));

            Util.NapraviTxtLog("novi", log, true, true);
            Assert.EndsWith("-novi", File.ReadAllLines(path).Single());
        }

        /// <summary>
        /// A completed TCP connect counts as listening; a refused connect raises SocketException
        /// and counts as not.
        /// </summary>
        private static bool Listening(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Tries up to 100 times 100 ms apart, then returns one last evaluation, so a condition
        /// that turns true during the final wait still passes.
        /// </summary>
        private static bool Eventually(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        // tests/Agent.Tests/bin/<Configuration>/net48/ -> <project>/bin/<Configuration>/net10.0/
        private static string BuildOutput(string project)
        {
            var output = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Five Parent steps climb from net48 past the configuration, bin, Agent.Tests and
            // tests folders to the repository root, and output.Parent.Name reuses the test's own
            // configuration for the target project.
            return Path.Combine(output.Parent.Parent.Parent.Parent.Parent.FullName, project, "bin", output.Parent.Name, "net10.0");
        }

        [Fact]
        public void ApiController_StartsAndStopsItsProgramThroughDotnet()
        {
            var standIn = Path.Combine(BuildOutput("stubs/TaxCore"), "TaxCore.StandIn.dll");
            // The whole string goes to the controller. The path is quoted so spaces in it stay
            // together, and the test expects the started program to listen on the trailing port
            // 5198.
            var controller = new ApiController($"\"{standIn}\" 5198");

            controller.Start();
            Assert.True(Eventually(() => Listening(5198)));

            controller.Stop();
            Assert.True(Eventually(() => !Listening(5198)));
        }

        [Fact]
        public void StartujLPFR_StartsTheInstalledLpfrAndStopirajLPFR_StopsIt()
        {
            // behind the licence: the test's own calls do what Start and Stop do in the window with a valid licence
            var lpfr = BuildOutput("src/PribeTo.LPFR.Api");
            // The build output is mirrored into a startpetrollpfr folder at the root of its drive,
            // where the test expects StartujLPFR to find it.
            var install = Path.Combine(Path.GetPathRoot(lpfr), "startpetrollpfr");
            foreach (var file in Directory.GetFiles(lpfr, "*", SearchOption.AllDirectories))
            {
                // Substring keeps the leading separator of the relative path, so plain
                // concatenation gives the same sub-path under the install folder.
                var target = install + file.Substring(lpfr.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            // The extensionless executable from the build is also copied as an .exe into the
            // install folder.
            File.Copy(Path.Combine(lpfr, "PribeTo.LPFR.Api"), Path.Combine(install, "PribeTo.LPFR.Api.exe"), true);
            var agent = new StartStopLPFR();
            try
            {
                agent.StartujLPFR();
                // Checked at once rather than through Eventually, so StartujLPFR must leave the
                // process detectable before it returns.
                Assert.True(agent.StartovanLPFR());

                agent.StopirajLPFR();
                Assert.True(Eventually(() => !agent.StartovanLPFR()));
            }
            finally
            {
                // Stops a process left running by a failed assert so it does not outlive the test.
                if (agent.StartovanLPFR())
                    agent.StopirajLPFR();
            }
        }
    }
}
