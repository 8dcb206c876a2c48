using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Windows.Forms;
using Cryptography2.RFC3161;
using Xunit;

namespace CyvoDor.Tests
{
    /// <summary>
    /// The program against the stand-ins of stubs/with-standins.sh (names, ports 80 and 123, the test PKI installed).
    /// </summary>
    public class ServersTests
    {
        private static readonly string Standins = Environment.GetEnvironmentVariable("STANDINS_DIR");

        // Job: a time-stamp request as NecydaNiaApi.Sign makes it comes back granted and verified.
        [Theory]
        [InlineData(0)]
        public void TimeStampIsGrantedAndVerified(int authorize)
        {
            long nonce = DateTime.Now.Ticks;
            TimeStamp timestamp = new TimeStamp("1.3.14.3.2.26", SHA1.Create().ComputeHash(new byte[] { 1 }), "1.2.3.4.1", nonce, true);
            Assert.True(timestamp.GetResponse("http://www.vendor.example/tsa", new WebProxy()));
            Assert.True(timestamp.VerifyResponse());
            Assert.Equal(PkiStatus.Granted, timestamp.Response.status.status);
            Assert.Equal(nonce, timestamp.Response.tstInfo.nonce);
        }

        // Job: the update check reads version.xml and tells a newer and the same version, and "cannot check".
        [Fact]
        public void UpdateCheckTellsTheVersionOutcome()
        {
            string file = Path.Combine(Standins, "version");
            string[][] cases = {
                new[] { "9.9.9.9", "Istnieje nowsza wersja aplikacji TALGOS.Quavelio." },
                new[] { File.ReadAllText(file).Trim(), "Uruchomiono najnowszą wersję aplikacji." },
                new[] { null, "Nie udało się pobrać informacji o aktualności wersji aplikacji." } };
            foreach (string[] c in cases)
            {
                if (c[0] == null) File.Delete(file); else File.WriteAllText(file, c[0]);
                using (FormCheckUpdates form = new FormCheckUpdates(new WebProxy(), true))
                    Assert.Equal(c[1], Private.Get<Label>(form, "labelInformation").Text);
            }
            File.WriteAllText(file, cases[1][0]);
        }
    }
}
