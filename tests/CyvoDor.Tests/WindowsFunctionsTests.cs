using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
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
        readonly PkiFixture pki;

        public WindowsFunctionsTests(PkiFixture pki)
        {
            this.pki = pki;
        }

        // The CA's CRL read from its file and from a URL: issuer, dates, number, the revoked entry with its reason.
        [Fact]
        public void CrlReadsFromFileAndUrl()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/qca.crl";
            free.Stop();
            HttpListener server = new HttpListener();
            server.Prefixes.Add(url.Substring(0, url.LastIndexOf('/') + 1));
            server.Start();
            Task.Run(() =>
            {
                HttpListenerContext context = server.GetContext();
                byte[] body = File.ReadAllBytes(pki.File("qca.crl"));
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            CRL fromUrl = new CRL(url, null);
            server.Stop();

            foreach (CRL crl in new[] { new CRL(pki.File("qca.crl")), fromUrl })
            {
                Assert.Equal("Test Kwalifikowany CA", crl.IssuerSimplyName);
                Assert.Equal(pki["qca"].SubjectName.RawData, crl.Issuer.RawData);
                Assert.InRange(crl.ThisUpdate, DateTime.UtcNow.AddDays(-30), DateTime.UtcNow);
                Assert.Equal(crl.ThisUpdate.AddDays(30), crl.NextUpdate);
                Assert.Equal(new byte[] { 0x02, 0x01, 0x01 }, crl.Extensions["2.5.29.20"].RawData); // CRL number 1 (read raw: CRL.Number parses the Windows text form)
                Assert.Equal(pki["qca"].Extensions["2.5.29.14"].RawData.Skip(2), crl.Extensions["2.5.29.35"].RawData.Skip(4));
                X509CRLEntry entry = Assert.Single(crl.Entries.Cast<X509CRLEntry>());
                Assert.Equal(new Certificate(pki["revoked"]).GetSerialNumberString(), entry.SerialNumber);
                Assert.InRange(entry.RevocationDate, crl.ThisUpdate.AddMinutes(-10), crl.ThisUpdate);
                X509ExtensionCollection extensions = entry.Extensions;
                Assert.Equal(new byte[] { 0x0a, 0x01, 0x01 }, extensions["2.5.29.21"].RawData); // keyCompromise
                Assert.NotNull(extensions["2.5.29.24"]); // invalidity date
            }
        }

        // Install puts the CRL into the CA store, where FindInStore and Verify find it.
        [Fact]
        public void InstalledCrlDecidesVerify()
        {
            pki.Crls(false);
            Certificate signer = new Certificate(pki["signer"]), revoked = new Certificate(pki["revoked"]);
            Assert.Equal(X509CertificateStatus.CrlNotFound, signer.Verify(StoreName.CertificateAuthority, StoreLocation.CurrentUser, DateTime.UtcNow));

            CRL crl = new CRL(pki.File("qca.crl"));
            Assert.True(crl.Install(StoreName.CertificateAuthority, StoreLocation.CurrentUser));
            Assert.True(new CRL(pki.File("qroot.crl")).Install(StoreName.CertificateAuthority, StoreLocation.CurrentUser));
            CRLCollection found = CRL.FindInStore(StoreName.CertificateAuthority, StoreLocation.CurrentUser, pki["qca"], signer);
            Assert.Equal(1, found.Count);
            Assert.Equal(crl.Thumbprint, ((CRL)found[0]).Thumbprint);
            Assert.NotNull(crl.X509CertificateRevoked(revoked));
            Assert.Null(crl.X509CertificateRevoked(signer));

            Assert.Equal(X509CertificateStatus.Valid, signer.Verify(StoreName.CertificateAuthority, StoreLocation.CurrentUser, DateTime.UtcNow));
            Assert.Equal(X509CertificateStatus.Revoked, revoked.Verify(StoreName.CertificateAuthority, StoreLocation.CurrentUser, DateTime.UtcNow));
        }

        // With a document's own certificates and CRLs, as NecydaNiaApi verifies: the chain is built from the extra store.
        [Fact]
        public void VerifyWithDocumentCertificatesAndCrls()
        {
            X509Certificate2Collection certificates = new X509Certificate2Collection(new[] { pki["qca"], pki["qroot"] });
            CRLCollection crls = new CRLCollection();
            crls.Add(new CRL(pki.File("qca.crl")));
            crls.Add(new CRL(pki.File("qroot.crl")));
            Assert.Equal(X509CertificateStatus.Valid, new Certificate(pki["signer"]).Verify(certificates, crls, DateTime.UtcNow));
            Assert.Equal(X509CertificateStatus.Revoked, new Certificate(pki["revoked"]).Verify(certificates, crls, DateTime.UtcNow));
        }

        [Theory]
        [InlineData("signer", X509Type.Qualified)]
        [InlineData("tsa", X509Type.QualifiedTSA)]
        [InlineData("qca", X509Type.QualifiedCA)]
        [InlineData("commercial", X509Type.NotQualified)]
        [InlineData("croot", X509Type.NotQualifiedCA)]
        public void CertificateType(string name, X509Type type)
        {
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
            Assert.Equal(new DateTime(2026, 3, 29, 1, 59, 0), cet.ToLocalTime(new DateTime(2026, 3, 29, 0, 59, 0)));
            Assert.Equal(new DateTime(2026, 3, 29, 3, 0, 0), cet.ToLocalTime(new DateTime(2026, 3, 29, 1, 0, 0)));
            Assert.Equal(new DateTime(2026, 10, 25, 2, 59, 0), cet.ToLocalTime(new DateTime(2026, 10, 25, 0, 59, 0)));
            Assert.Equal(new DateTime(2026, 10, 25, 2, 0, 0), cet.ToLocalTime(new DateTime(2026, 10, 25, 1, 0, 0)));
            Assert.Equal(default(DateTime), new TimeZoneConverter("No Such Zone").ToLocalTime(new DateTime(2026, 1, 15, 12, 0, 0)));
        }

        [Fact]
        public void FileIconMimeTypeAndUrl()
        {
            foreach (string file in new[] { "a.pdf", "a.txt", "a.qqq" })
            {
                Assert.Equal(16, FileIO.FileIcon(file, true).Width);
                Assert.Equal(32, FileIO.FileIcon(file, false).Width);
            }
            Assert.Equal("text/plain", FileIO.FileMimeType("/dir/a.txt"));
            Assert.Equal("application/pdf", FileIO.FileMimeType("/dir/a.pdf"));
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
            Assert.True(((RSACryptoServiceProvider)signer.PublicKey.Key).VerifyData(data, "SHA1", signature));
            Assert.Null(RSACSP.GetRSACSP(pki["tsa"], IntPtr.Zero, null));
        }

        // PKCS7.Sign (as the TSA request is signed) gives a SignedData that openssl and PKCS7.Verify accept.
        [Fact]
        public void Pkcs7SignedDataVerifies()
        {
            byte[] data = Encoding.UTF8.GetBytes("zapytanie"), content = null;
            X509Certificate2 signer = pki["signer"], x509 = null;
            SignedCms cms = null;
            bool status = false;
            Assert.True(Cryptography2.PKCS7.PKCS7.Sign(signer, data, "1.3.14.3.2.26", ref cms));
            File.WriteAllBytes(pki.File("signed.p7"), cms.Encode());
            File.WriteAllText(pki.File("chain.pem"), File.ReadAllText(pki.File("qroot.pem")) + File.ReadAllText(pki.File("qca.pem")));
            TestCertificates.Run("openssl", "cms -verify -inform DER -in " + pki.File("signed.p7") + " -CAfile " + pki.File("chain.pem") + " -out " + pki.File("signed.txt"));
            Assert.Equal(data, File.ReadAllBytes(pki.File("signed.txt")));
            Assert.True(Cryptography2.PKCS7.PKCS7.Verify(cms, ref content, ref x509, ref status));
            Assert.True(status);
            Assert.Equal(data, content);
            Assert.Equal(signer.Thumbprint, x509.Thumbprint);
        }
    }
}
