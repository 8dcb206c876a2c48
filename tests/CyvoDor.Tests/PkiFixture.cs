using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Cryptography2.CRLs;
using Xunit;

namespace CyvoDor.Tests
{
    /// <summary>
    /// The test PKI of stubs/pki.sh (kept in ~/.cache/cyvodor-pki), set up for the current user by
    /// stubs/win32/install.sh; the CA store starts without CRLs.
    /// </summary>
    public class PkiFixture
    {
        public readonly string Dir = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".cache", "cyvodor-pki");

        public PkiFixture()
        {
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/"));
            TestCertificates.Run("sh", stubs + "pki.sh " + Dir);
            TestCertificates.Run("sh", stubs + "win32/install.sh " + Dir);
            Crls(false);
        }

        // The CA store's CRLs: none, or the qualified CA's and root's, installed as Aktualizuj installs them.
        public void Crls(bool installed)
        {
            foreach (string crl in Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono/certs/CA"), "*.crl"))
                System.IO.File.Delete(crl);
            if (installed)
                foreach (string ca in new[] { "qca", "qroot" })
                    Assert.True(new CRL(File(ca + ".crl")).Install(StoreName.CertificateAuthority, StoreLocation.CurrentUser));
        }

        // A CRL of the qualified CA that lists the revoked signer with no reason code (an optional entry extension), in DER.
        public string CrlWithoutReason()
        {
            return Crl("default_md=sha1\ndefault_crl_days=30\ncrl_extensions=x\n[x]\nauthorityKeyIdentifier=keyid:always\n", "01", true, "");
        }

        // A CRL of the qualified CA, number 10, run out in February 2026, signed with SHA-256 and without an authority key
        // identifier, in DER.
        public string ExpiredCrl()
        {
            return Crl("default_md=sha256\n", "0A", false, " -crl_lastupdate 20260101000000Z -crl_nextupdate 20260201000000Z");
        }

        private string Crl(string config, string number, bool revoke, string gencrl)
        {
            string db = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            System.IO.File.WriteAllText(Path.Combine(db, "index.txt"), "");
            System.IO.File.WriteAllText(Path.Combine(db, "crlnumber"), number + "\n");
            System.IO.File.WriteAllText(Path.Combine(db, "ca.cnf"), "[ca]\ndefault_ca=c\n[c]\ndatabase=" + db + "/index.txt\ncrlnumber=" + db
                + "/crlnumber\n" + config);
            string ca = "ca -config " + db + "/ca.cnf -cert " + File("qca.pem") + " -keyfile " + File("qca.key");
            if (revoke)
                TestCertificates.Run("openssl", ca + " -revoke " + File("revoked.pem"));
            TestCertificates.Run("openssl", ca + " -gencrl -out " + db + "/qca.crl.pem" + gencrl);
            TestCertificates.Run("openssl", "crl -in " + db + "/qca.crl.pem -outform DER -out " + db + "/qca.crl");
            return Path.Combine(db, "qca.crl");
        }

        public X509Certificate2 this[string name]
        {
            get { return new X509Certificate2(Path.Combine(Dir, name + ".pem")); }
        }

        public string File(string name)
        {
            return Path.Combine(Dir, name);
        }
    }

    [CollectionDefinition("PKI")]
    public class PkiCollection : ICollectionFixture<PkiFixture>
    {
    }
}
