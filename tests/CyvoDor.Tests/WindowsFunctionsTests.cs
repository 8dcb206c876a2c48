/*
 * Checks the program's Windows-backed helpers against certificates and files from a shared PKI
 * fixture. The checks cover reading a CRL file, classifying certificates by type, converting
 * between UTC and Central European time, looking up file icons and MIME types, validating URLs,
 * and signing through a CSP. Each test is independent and reads only what the fixture provides.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Cryptography2.Certificates;
using Cryptography2.CRLs;
using Cryptography2.CSP;
using Xunit;
using TimeZoneConverter = global::TimeZone.TimeZoneConverter;

namespace CyvoDor.Tests
{
    /// <summary>
    /// The program's jobs that reach Windows DLLs (served by stubs/win32), on the test PKI.
    /// </summary>
    [Collection("PKI")]
    public class WindowsFunctionsTests
    {
        /// <summary>
        /// xUnit creates one fixture for the whole "PKI" collection and passes it to each test
        /// class's constructor, so tests must not change it.
        /// </summary>
        readonly PkiFixture pki;

        public WindowsFunctionsTests(PkiFixture pki)
        {
            this.pki = pki;
        }

        // The CA's CRL read from its file: issuer, dates, number, the revoked entry with its reason.
        [Fact]
        public void CrlFileReadsIssuerDatesAndRevokedEntry()
        {
            CRL crl = new CRL(pki.File("qca.crl"));
            Assert.Equal("Test Kwalifikowany CA", crl.IssuerSimplyName);
            Assert.Equal(pki["qca"].SubjectName.RawData, crl.Issuer.RawData);
            Assert.InRange(crl.ThisUpdate, DateTime.UtcNow.AddDays(-30), DateTime.UtcNow);
            Assert.Equal(crl.ThisUpdate.AddDays(30), crl.NextUpdate);
            Assert.Equal(new byte[] { 0x02, 0x01, 0x01 }, crl.Extensions["2.5.29.20"].RawData); // CRL number 1 (read raw: CRL.Number parses the Windows text form)
            // The subject key identifier is an OCTET STRING (tag and length, 2 bytes). The
            // authority key identifier wraps the key id in a SEQUENCE and a [0] tag (4 bytes).
            // Skipping those headers compares the bare key ids.
            Assert.Equal(pki["qca"].Extensions["2.5.29.14"].RawData.Skip(2), crl.Extensions["2.5.29.35"].RawData.Skip(4));
            // Assert.Single fails unless the CRL has exactly one entry, and returns that entry.
            X509CRLEntry entry = Assert.Single(crl.Entries.Cast<X509CRLEntry>());
            Assert.Equal(new Certificate(pki["revoked"]).GetSerialNumberString(), entry.SerialNumber);
            // The revocation must fall within the ten minutes before the CRL was issued.
            Assert.InRange(entry.RevocationDate, crl.ThisUpdate.AddMinutes(-10), crl.ThisUpdate);
            X509ExtensionCollection extensions = entry.Extensions;
            Assert.Equal(new byte[] { 0x0a, 0x01, 0x01 }, extensions["2.5.29.21"].RawData); // keyCompromise
            Assert.NotNull(extensions["2.5.29.24"]); // invalidity date
        }

        [Theory]
        [InlineData("signer", X509Type.Qualified)]
        [InlineData("tsa", X509Type.QualifiedTSA)]
        [InlineData("qca", X509Type.QualifiedCA)]
        [InlineData("commercial", X509Type.NotQualified)]
        [InlineData("croot", X509Type.NotQualifiedCA)]
        public void CertificateType(string name, X509Type type)
        {
            // The type is nullable, so a certificate the code cannot classify fails here on
            // .Value.
            Assert.Equal(type, new Certificate(pki[name]).Type.Value);
        }

        // Central European time from the registry's TZI: winter +1, summer +2, 2026's changes on 29 March and 25 October.
        [Fact]
        public void TimeZoneConverterUsesTheRegistryRules()
        {
            TimeZoneConverter cet = new TimeZoneConverter();
            Assert.Equal(new DateTime(2026, 1, 15, 13, 0, 0), cet.ToLocalTime(new DateTime(2026, 1, 15, 12, 0, 0)));
            Assert.Equal(new DateTime(2026, 7, 15, 14, 0, 0), cet.ToLocalTime(new DateTime(2026, 7, 15, 12, 0, 0)));
            Assert.Equal(new DateTime(2026, 1, 15, 12, 0, 0), cet.ToUniversalTime(new DateTime(2026, 1, 15, 13, 0, 0)));
            Assert.Equal(new DateTime(2026, 7, 15, 12, 0, 0), cet.ToUniversalTime(new DateTime(2026, 7, 15, 14, 0, 0)));
            // Winter offset is +1, so 00:59 UTC is 01:59 local.
            Assert.Equal(new DateTime(2026, 3, 29, 1, 59, 0), cet.ToLocalTime(new DateTime(2026, 3, 29, 0, 59, 0)));
            // At 01:00 UTC local time jumps from 02:00 to 03:00.
            Assert.Equal(new DateTime(2026, 3, 29, 3, 0, 0), cet.ToLocalTime(new DateTime(2026, 3, 29, 1, 0, 0)));
            // Still summer, so 00:59 UTC plus 2 hours is 02:59.
            Assert.Equal(new DateTime(2026, 10, 25, 2, 59, 0), cet.ToLocalTime(new DateTime(2026, 10, 25, 0, 59, 0)));
            // At 01:00 UTC the offset drops back to +1, so local 02:00 occurs a second time.
            Assert.Equal(new DateTime(2026, 10, 25, 2, 0, 0), cet.ToLocalTime(new DateTime(2026, 10, 25, 1, 0, 0)));
            // An unknown zone name returns default(DateTime) instead of throwing.
            Assert.Equal(default(DateTime), new TimeZoneConverter("No Such Zone").ToLocalTime(new DateTime(2026, 1, 15, 12, 0, 0)));
        }

        [Fact]
        public void FileIconMimeTypeAndUrl()
        {
            // The boolean picks the small icon (16 px) or the large one (32 px).
            Assert.Equal(16, FileIO.FileIcon("a.pdf", true).Width);
            Assert.Equal(32, FileIO.FileIcon("a.pdf", false).Width);
            Assert.Equal("application/pdf", FileIO.FileMimeType("/dir/a.pdf"));
            // An unknown extension falls back to the generic binary type.
            Assert.Equal("application/octet-stream", FileIO.FileMimeType("/dir/a.qqq"));
            Assert.True(FileIO.ValidUrl("http://127.0.0.1/x.crl"));
            Assert.False(FileIO.ValidUrl("no url"));
        }

        // The provider opened from the certificate's key-provider property signs with the certificate's key.
        [Fact]
        public void RsaCspOpensTheCertificatesKey()
        {
            byte[] data = Encoding.UTF8.GetBytes("dane");
            X509Certificate2 signer = pki["signer"];
            byte[] signature = RSACSP.GetRSACSP(signer, IntPtr.Zero, null).SignData(data, "SHA1");
            // The signature is checked with the certificate's public key, so it passes only if the
            // CSP opened the matching private key.
            Assert.True(((RSACryptoServiceProvider)signer.PublicKey.Key).VerifyData(data, "SHA1", signature));
            // For the TSA certificate, GetRSACSP returns null instead of throwing.
            Assert.Null(RSACSP.GetRSACSP(pki["tsa"], IntPtr.Zero, null));
        }
    }
}
