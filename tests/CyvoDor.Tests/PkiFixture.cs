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
