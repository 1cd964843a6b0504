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
        private static readonly string Licence = AppDomain.CurrentDomain.BaseDirectory + "/Licenca/licence.lic";

        [Fact]
        public void WithoutALicenceFile_TheLicenceIsNotValid()
        {
            File.Delete(Licence);

            Assert.False(ProveraLicence.ProveriLicencu());
            Assert.Null(ProveraLicence.VratiDatumIstekalicence("222222222"));
        }

        [Fact]
        public void ALicenceFile_IsRefusedByTheDecryption()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Licence));
            File.WriteAllText(Licence, new string('x', 100));
            try
            {
                Assert.ThrowsAny<Exception>(() => ProveraLicence.ProveriLicencu());
                Assert.ThrowsAny<Exception>(() => ProveraLicence.VratiDatumIstekalicence("222222222"));
            }
            finally
            {
                File.Delete(Licence);
            }
        }

        [Fact]
        public void Form1_ShowsTheVerdictAndKeepsStartAndStopDisabledWithoutAValidLicence()
        {
            using (var form = new Form1())
            {
                form.Show();
                Application.DoEvents();

                Assert.Equal("Licenca nije važeća", form.Controls["labelLicenca"].Text);
                Assert.Equal("LPFR nije startovan", form.Controls["labelLPFR"].Text);
                Assert.False(form.Controls["buttonStart"].Enabled);
                Assert.False(form.Controls["buttonStop"].Enabled);
            }
            Assert.Contains("Licenca nije važeća", File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "TELREVAN.Agent.log"));
        }

        [Fact]
        public void NapraviTxtLog_AppendsOrOverwrites()
        {
            const string log = "test.log";
            var path = AppDomain.CurrentDomain.BaseDirectory + log;

            Util.NapraviTxtLog("prvi", log, false, true);
            Util.NapraviTxtLog("drugi", log, false, false);
            Util.NapraviTxtLog("treci", log, false, false);
            Assert.Equal(new[] { "drugi", "treci" }, File.ReadAllLines(path));

            Util.NapraviTxtLog("novi", log, true, true);
            Assert.EndsWith("-novi", File.ReadAllLines(path).Single());
        }

        [Fact]
        public void StartovanLPFR_IsFalseWhenNoLpfrRuns()
        {
            Assert.False(new StartStopLPFR().StartovanLPFR());
        }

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

        private static bool Eventually(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        [Fact]
        public void ApiController_StartsAndStopsItsProgramThroughDotnet()
        {
            // tests/Agent.Tests/bin/<Configuration>/net48/ -> stubs/TaxCore/bin/<Configuration>/net10.0/
            var output = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            var standIn = Path.Combine(output.Parent.Parent.Parent.Parent.Parent.FullName, "stubs", "TaxCore", "bin", output.Parent.Name, "net10.0", "TaxCore.StandIn.dll");
            var controller = new ApiController($"\"{standIn}\" 5198");

            controller.Start();
            Assert.True(Eventually(() => Listening(5198)));

            controller.Stop();
            Assert.True(Eventually(() => !Listening(5198)));
        }
    }
}
