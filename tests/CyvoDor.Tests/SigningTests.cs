using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Cryptography2.Certificates;
using Cryptography2.CertificatesStore;
using Cryptography2.CRLs;
using Cryptography2.CSP;
using Cryptography2.RFC3161;
using Cryptography2.XAdES;
using Xunit;
using Info = CyvoDor.FormMain.SignatureInfo;

namespace CyvoDor.Tests
{
    /// <summary>
    /// Signing, countersigning and verifying documents as FormSign and FormMain do, against the stand-ins of
    /// stubs/with-standins.sh (NTP, the TSA at www.vendor.example) and the test PKI.
    /// </summary>
    [Collection("PKI")]
    public class SigningTests : IDisposable
    {
        private const string Tsa = "http://www.vendor.example/tsa";
        private static readonly ArrayList Ntp = new ArrayList { "tempus1.gum.gov.pl", "tempus2.gum.gov.pl" };
        private readonly PkiFixture pki;

        public SigningTests(PkiFixture pki)
        {
            this.pki = pki;
        }

        // The CA store is left as the fixture gives it: without CRLs.
        public void Dispose()
        {
            pki.Crls(false);
        }

        // Job 4 (sign): a new document signed without a time-stamp and with one (signer's / authenticating certificate
        // authorization), reopened: the signature Valid with its signing time, the time-stamp Valid from the TSA, the document Valid.
        [Theory]
        [InlineData(-1)]
        [InlineData(1)]
        [InlineData(2)]
        public void NewDocumentSignsAndVerifiesValid(int authorize)
        {
            pki.Crls(true);
            string document = NewDocument();
            Assert.Equal(SignProcessStatus.Valid, Sign(document, SignatureType.Signature, References(document), authorize, "signer"));
            using (FormMain form = new FormMain())
            {
                Assert.Equal(DocumentStatus.Valid, Verify(form, document));
                Info signature = (Info)Private.Get<TreeView>(form, "treeViewSigns").Nodes[0].Tag;
                Assert.Equal(SignatureStatus.Valid, signature.status);
                Assert.InRange(signature.signingTime, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
                Assert.Equal(authorize < 0 ? SignatureAttributesStatus.NotExist : SignatureAttributesStatus.Valid, signature.timeStampStatus);
                if (authorize >= 0)
                {
                    Assert.Equal(pki["tsa"].Thumbprint, signature.x509TSA.Thumbprint);
                    Assert.InRange(signature.timestampDateTime, signature.signingTime, signature.signingTime.AddMinutes(1));
                }
            }
        }

        // Job 5: a second signature on the opened document, then the first one checked in the tree and countersigned with a
        // time-stamp: the countersignature nests over the first signature, the roots sorted latest first, all Valid.
        [Fact]
        public void CountersignatureNestsOverTheSignatureItSigns()
        {
            pki.Crls(true);
            string document = NewDocument();
            Assert.Equal(SignProcessStatus.Valid, Sign(document, SignatureType.Signature, References(document), -1, "signer"));
            Thread.Sleep(1100);
            Assert.Equal(SignProcessStatus.Valid, Sign(document, SignatureType.Multisignature, References(document), 0, "signer"));
            using (FormMain form = new FormMain())
            {
                TreeView tree = Private.Get<TreeView>(form, "treeViewSigns");
                Assert.Equal(DocumentStatus.Valid, Verify(form, document));
                string first = ((Info)tree.Nodes[1].Tag).id, second = ((Info)tree.Nodes[0].Tag).id;
                tree.Nodes[1].Checked = true;
                Thread.Sleep(1100);
                Assert.Equal(SignProcessStatus.Valid, Sign(document, SignatureType.Countersignature, (ArrayList)Private.Call(form, "CountersignatureReferences"), 0, "signer"));

                Assert.Equal(DocumentStatus.Valid, Verify(form, document));
                Assert.Equal(2, tree.Nodes.Count);
                Assert.True(((Info)tree.Nodes[0].Tag).countersignature);
                Assert.Equal(SignatureAttributesStatus.Valid, ((Info)tree.Nodes[0].Tag).timeStampStatus);
                Assert.Equal(first, ((Info)Assert.Single(tree.Nodes[0].Nodes.Cast<TreeNode>()).Tag).id);
                Assert.Equal(second, ((Info)tree.Nodes[1].Tag).id);
            }
        }

        // Job 2: Incomplete while no CRL is installed, the revoked signer NotValid (Revoked) once it is, Incomplete (CRL out of
        // date) while the CA's CRL in the store is an expired SHA-256 one, a document given as the argument verified from its
        // own folder, a changed reference NotValid (also without its Type; a signing time with a fraction of a second still
        // read), an unsigned XML and a non-XML file refused.
        [Fact]
        public void OpenedDocumentsVerify()
        {
            pki.Crls(false);
            string revoked = NewDocument(), signed = NewDocument();
            Assert.Equal(SignProcessStatus.Valid, Sign(revoked, SignatureType.Signature, References(revoked), -1, "revoked"));
            Assert.Equal(SignProcessStatus.Valid, Sign(signed, SignatureType.Signature, References(signed), -1, "signer"));
            using (FormMain form = new FormMain())
            {
                Assert.Equal(DocumentStatus.Incomplete, Verify(form, revoked));
                pki.Crls(true);
                Assert.Equal(DocumentStatus.NotValid, Verify(form, revoked));
                Assert.Equal(X509CertificateStatus.Revoked, ((Info)Private.Get<TreeView>(form, "treeViewSigns").Nodes[0].Tag).x509Status);
                CRL expired = new CRL(pki.ExpiredCrl());
                Assert.Equal(10, expired.Number);
                Assert.True(expired.Install(StoreName.CertificateAuthority, StoreLocation.CurrentUser));
                Assert.Equal(DocumentStatus.Incomplete, Verify(form, signed));
                Assert.Equal(X509CertificateStatus.CrlTimeNotValid, ((Info)Private.Get<TreeView>(form, "treeViewSigns").Nodes[0].Tag).x509Status);
                pki.Crls(true);

                Directory.SetCurrentDirectory(Path.GetTempPath());
                using (FormMain opened = new FormMain(signed))
                    Assert.Equal(DocumentStatus.Valid, Private.Get<DocumentStatus>(opened, "documentStatus"));
                File.AppendAllText(References(signed)[0].ToString(), "!");
                Assert.Equal(DocumentStatus.NotValid, Verify(form, signed));
                File.WriteAllText(signed, File.ReadAllText(signed).Replace(" Type=\"text/plain\"", ""));
                Assert.Equal(DocumentStatus.NotValid, Verify(form, signed));
                string xml = File.ReadAllText(signed);
                File.WriteAllText(signed, xml.Insert(xml.IndexOf("SigningTime>") + "SigningTime>".Length + 19, ".5"));
                Assert.Equal(DocumentStatus.NotValid, Verify(form, signed));
                Assert.Equal(SignatureAttributesStatus.Valid, ((Info)Private.Get<TreeView>(form, "treeViewSigns").Nodes[0].Tag).signingTimeStatus);

                File.WriteAllText(signed, "<Envelope><a/></Envelope>");
                File.WriteAllBytes(revoked, new byte[] { 0, 1, 2 });
                foreach (string file in new[] { signed, revoked })
                    Assert.False((bool)Private.Call(form, "DocumentOpen", file, string.Empty));
            }
        }

        // Job 2, XAdES-A: certificate values, revocation values and an archive time-stamp added with the program's XAdES classes;
        // opened (schema check) and Valid from the document's own certificates and CRLs (none installed), NotValid once changed.
        [Fact]
        public void XadesADocumentVerifiesFromItsOwnValues()
        {
            pki.Crls(false);
            string file = NewDocument();
            Assert.Equal(SignProcessStatus.Valid, Sign(file, SignatureType.Signature, References(file), 0, "signer"));
            XmlDocument document = new NecydaNiaApi().XmlDSigDocumentLoad(file);
            XmlElement signature = (XmlElement)document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0];
            XmlNode properties = document.GetElementsByTagName("UnsignedSignatureProperties", "http://uri.etsi.org/01903/v1.3.2#")[0];
            CertificateValuesProperty certificates = new CertificateValuesProperty("xades", string.Empty);
            RevocationValuesProperty crls = new RevocationValuesProperty("xades", string.Empty);
            foreach (string ca in new[] { "qca", "qroot" })
            {
                certificates.AddEncapsulatedX509Certificate(new EncapsulatedX509Certificate(string.Empty, string.Empty, new Certificate(pki[ca])));
                crls.AddEncapsulatedCRLValue(new EncapsulatedCRLValue(string.Empty, string.Empty, new CRL(pki.File(ca + ".crl"))));
            }
            properties.AppendChild(document.ImportNode(certificates.GetXml(), true));
            properties.AppendChild(document.ImportNode(crls.GetXml(), true));
            byte[] hash = ArchiveTimeStampProperty.ArchiveTimeStampHash(Path.GetDirectoryName(file) + "\\", document, signature, signature, new XmlDsigExcC14NWithCommentsTransform(), true);
            TimeStamp timeStamp = new TimeStamp("1.3.14.3.2.26", hash, "1.2.3.4.1", true);
            Assert.True(timeStamp.GetResponse(Tsa, new WebProxy()));
            ArchiveTimeStampProperty archive = new ArchiveTimeStampProperty("xades", string.Empty);
            archive.AddEncapsulatedTimeStamp(new EncapsulatedTimeStamp(string.Empty, string.Empty, new TimeStamp(timeStamp.Response.rawData)));
            properties.AppendChild(document.ImportNode(archive.GetXml(), true));
            Assert.True(FileIO.FileXmlWrite(document, file));

            using (FormMain form = new FormMain(file))
            {
                Assert.Equal(DocumentStatus.Valid, Private.Get<DocumentStatus>(form, "documentStatus"));
                Info info = (Info)Private.Get<TreeView>(form, "treeViewSigns").Nodes[0].Tag;
                Assert.True(info.isXAdESA);
                Assert.Equal(SignatureAttributesStatus.Valid, info.archiveTimeStampStatus);
                File.AppendAllText(References(file)[0].ToString(), "!");
                Assert.Equal(DocumentStatus.NotValid, Verify(form, file));
            }
        }

        // Job 4, errors: both NTP servers down (GetSigningTimeFailt and its message); a TSA entry with a policy the TSA does
        // not serve (its rejection: ResponseBadStatus); the signer's certificate gone from the store leaves FormMain no
        // signer's certificate ("Brak certyfikatu podpisującego").
        [Fact]
        public void SigningFailsWithoutTimeServersTsaPolicyOrSignerCertificate()
        {
            string document = NewDocument(), standins = Environment.GetEnvironmentVariable("STANDINS_DIR");
            string tempus = File.ReadAllText(Path.Combine(standins, "tempus1.pid")).Trim() + " " + File.ReadAllText(Path.Combine(standins, "tempus2.pid")).Trim();
            TestCertificates.Run("kill", "-STOP " + tempus);
            SignProcessStatus status;
            try
            {
                status = Sign(document, SignatureType.Signature, References(document), -1, "signer");
            }
            finally
            {
                TestCertificates.Run("kill", "-CONT " + tempus);
            }
            Assert.Equal(SignProcessStatus.GetSigningTimeFailt, status);
            Assert.StartsWith("Wystąpił błąd pobierania czasu złożenia podpisu.", Cryptography2.XAdES.Signature.StatusFriendlyName(status, document));
            Assert.Equal(SignProcessStatus.ResponseBadStatus, Sign(document, SignatureType.Signature, References(document), 0, "signer", "1.2.3.4.9"));

            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            using (FormMain form = new FormMain())
            {
                ComboBox signers = Private.Get<ComboBox>(form, "comboBoxSigners");
                signers.SelectedIndex = signers.Items.Add(new SignerComboBoxItem("Jan Testowy", pki["signer"].Thumbprint));
                store.Remove(pki["signer"]);
                try
                {
                    Assert.Null(Private.Call(form, "SignerCertificate"));
                }
                finally
                {
                    store.Add(pki["signer"]);
                }
            }
        }

        // As FormSign signs: the signer's key from RSACSP, NecydaNiaApi.Sign or Countersign, the document written.
        private SignProcessStatus Sign(string file, SignatureType type, ArrayList references, int authorize, string signer, string policy = "1.2.3.4.1")
        {
            X509Certificate2 x509 = Store.FindCertificate(StoreName.My, StoreLocation.CurrentUser, pki[signer].Thumbprint);
            X509Certificate2 authorizing = Store.FindCertificate(StoreName.My, StoreLocation.CurrentUser, pki["commercial"].Thumbprint);
            XmlDocument document = null;
            NecydaNiaApi api = new NecydaNiaApi();
            SignProcessStatus status = type == SignatureType.Countersignature
                ? api.Countersign(ref document, file, x509, RSACSP.GetRSACSP(x509, IntPtr.Zero, null), type, references, Ntp, authorize >= 0, new WebProxy(), policy, Tsa, authorize, authorizing, false)
                : api.Sign(ref document, file, x509, RSACSP.GetRSACSP(x509, IntPtr.Zero, null), type, references, Ntp, authorize >= 0, new WebProxy(), policy, Tsa, authorize, authorizing, false);
            return status == SignProcessStatus.Valid && !FileIO.FileXmlWrite(document, file) ? SignProcessStatus.SaveDocumentFailt : status;
        }

        // As FormMain opens a document: from its folder.
        private static DocumentStatus Verify(FormMain form, string file)
        {
            Directory.SetCurrentDirectory(Path.GetDirectoryName(file));
            return (DocumentStatus)Private.Call(form, "VerifyDocument", file);
        }

        private static string NewDocument()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "umowa.txt"), "Umowa");
            return Path.Combine(folder, "dokument.sxml");
        }

        private static ArrayList References(string document)
        {
            return new ArrayList { Path.Combine(Path.GetDirectoryName(document), "umowa.txt") };
        }
    }
}
