using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Xunit;
using TimeZoneConverter = global::TimeZone.TimeZoneConverter;

namespace CyvoDor.Tests
{
    /// <summary>
    /// The program against the stand-ins of stubs/with-standins.sh (names, ports 80 and 123, STANDINS_DIR).
    /// </summary>
    [Collection("PKI")]
    public class ServersTests
    {
        private static readonly string Standins = Environment.GetEnvironmentVariable("STANDINS_DIR");

        // The signing time comes from tempus1, also by a name that resolves to IPv6 first (localhost: ::1, then tempus1's
        // 127.0.0.1), and from tempus2 while tempus1 does not answer.
        [Fact]
        public void SigningTimeFromTempus1OrTempus2()
        {
            NecydaNiaApi api = new NecydaNiaApi();
            ArrayList servers = new ArrayList { "tempus1.gum.gov.pl", "tempus2.gum.gov.pl" };
            DateTime time = DateTime.MinValue;
            Assert.True(api.GetSigningTimeValue(servers, ref time));
            Assert.InRange(new TimeZoneConverter().ToUniversalTime(time), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            Assert.True(api.GetSigningTimeValue(new ArrayList { "localhost" }, ref time));
            string tempus1 = File.ReadAllText(Path.Combine(Standins, "tempus1.pid")).Trim();
            TestCertificates.Run("kill", "-STOP " + tempus1);
            try
            {
                Assert.False(api.GetSigningTimeValue(new ArrayList { servers[0] }, ref time));
                time = DateTime.MinValue;
                Assert.True(api.GetSigningTimeValue(servers, ref time));
                Assert.InRange(new TimeZoneConverter().ToUniversalTime(time), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            }
            finally
            {
                TestCertificates.Run("kill", "-CONT " + tempus1);
            }
        }

        // The update check reads version.xml: a newer version, the same version, an older one (with a two-digit part),
        // and "cannot check" when the server fails.
        [Fact]
        public void UpdateCheckTellsTheVersionOutcome()
        {
            string file = Path.Combine(Standins, "version");
            string[][] cases = {
                new[] { "9.9.9.9", "Istnieje nowsza wersja aplikacji TALGOS.Quavelio." },
                new[] { File.ReadAllText(file).Trim(), "Uruchomiono najnowszą wersję aplikacji." },
                new[] { "1.0.10.0", "Uruchomiono nieprawidłową wersję aplikacji." },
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
