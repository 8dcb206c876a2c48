using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Cryptography2.Certificates;
using Cryptography2.CRLs;
using Cryptography2.CSP;
using Cryptography2.XAdES;
using Xunit;

namespace CyvoDor.Tests
{
    /// <summary>
    /// The first tab's jobs around a document: a new one, its certificates, the signature's details, the signer list, viewing a reference, help.
    /// </summary>
    [Collection("PKI")]
    public class DialogsTests
    {
        readonly PkiFixture pki;

        public DialogsTests(PkiFixture pki)
        {
            this.pki = pki;
        }

        // Job 3: a .sxml name with a forbidden character starts no new document (SettingsTests starts one); Dodaj checks
        // reference names the same way (Polish letters pass).
        [Fact]
        public void NewDocumentRefusesForbiddenNames()
        {
            using (FormMain form = new FormMain(Path.Combine(Path.GetTempPath(), "Um#owa.sxml")))
                Assert.Empty(Private.Get<TreeView>(form, "treeViewDocument").Nodes);
            Assert.True(FileIO.ValidFileName("zażółć gęślą.pdf"));
            Assert.False(FileIO.ValidFileName("c#d.txt"));
        }

        // Job 6: the signer's and the TSA's certificate from the signature tree, each element of the path verified;
        // an XAdES-A signature's certificate verified from the document's own certificates and CRLs (the revoked signer
        // Revoked whether the CA's CRL gives a reason code or none); a '#' in a name shown as it is.
        [Fact]
        public void CertificateDialogsShowPathAndStatus()
        {
            WithSignedDocument((form, dir) =>
            {
                Assert.Equal("Certyfikat kwalifikowany > Test Kwalifikowany Root Valid > Test Kwalifikowany CA Valid > Jan Testowy Valid",
                    Dialog<CertificateDialog>(form, "buttonSignerCertificate_Click", Chain));
                Assert.Equal("Certyfikat kwalifikowanego UZC > Test Kwalifikowany Root Valid > Test Kwalifikowany CA Valid > Test Znacznik Czasu Valid",
                    Dialog<CertificateDialog>(form, "buttonTSACertificate_Click", Chain));
            });
            foreach (string qca in new[] { pki.File("qca.crl"), pki.CrlWithoutReason() })
            {
                CRLCollection crls = new CRLCollection();
                crls.Add(new CRL(qca));
                crls.Add(new CRL(pki.File("qroot.crl")));
                CertificateDialog archive = new CertificateDialog(new X509Certificate2Collection(new[] { pki["qca"], pki["qroot"] }), crls, new Certificate(pki["revoked"]), DateTime.Now);
                Private.Call(archive, "FormCertificate_Load", archive, EventArgs.Empty);
                Assert.Equal("Certyfikat kwalifikowany > Test Kwalifikowany Root Valid > Test Kwalifikowany CA Valid > Anna Odwolana Revoked", Chain(archive));
            }
            Assert.Contains("Firma #1", new X500CertificateName(new X500DistinguishedName("CN=\"Firma #1\", O=Test")).Format(true));
        }

        // Job 7: the report of the chosen signature.
        [Fact]
        public void SignatureDetailsReport()
        {
            WithSignedDocument((form, dir) =>
            {
                string report = Dialog<FormSignDetails>(form, "buttonSignDetails_Click", d => Private.Get<RichTextBox>(d, "richTextBoxSignDetails").Text);
                string digest = BitConverter.ToString(SHA256.Create().ComputeHash(File.ReadAllBytes(Path.Combine(dir, "a.txt")))).Replace('-', ' ').ToLower();
                foreach (string line in new[] { "nazwa: " + Path.Combine(dir, "Umowa.sxml"), "status weryfikacji: Poprawnie zweryfikowany", "podpisujący: Jan Testowy",
                    "wystawiony przez: Test Kwalifikowany CA", "status certyfikatu: Certyfikat poprawny", "wystawiony przez: Test Znacznik Czasu", "a.txt", "skrót: " + digest, "b.pdf" })
                    Assert.Contains(line, report);
            });
        }

        // Job 9: the qualified signer chosen in StoreDialog (the commercial one sits in the group it refuses) joins the
        // empty list and is chosen; the list survives a restart.
        [Fact]
        public void SignerAddedThroughStoreDialogSurvivesRestart()
        {
            Exception error = null;
            ThreadExceptionEventHandler record = (s, e) => error = e.Exception;
            Application.ThreadException += record;
            try
            {
                using (FormMain form = new FormMain())
                {
                    form.Shown -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), form, "FormMain_Shown"); // no update check
                    ComboBox signers = Private.Get<ComboBox>(form, "comboBoxSigners");
                    signers.Items.Clear(); // as Wyczyść leaves it
                    signers.Enabled = false;
                    form.Show();
                    Assert.Equal("0 1", Dialog<StoreDialog>(form, "buttonSignerAdd_Click", dialog =>
                    {
                        ListView list = Private.Get<ListView>(dialog, "listViewCertificates");
                        ListViewItem signer = list.Items.Cast<ListViewItem>().Single(i => (string)i.Tag == pki["signer"].Thumbprint);
                        signer.Selected = true;
                        dialog.DialogResult = DialogResult.OK;
                        return list.Groups.IndexOf(signer.Group) + " " + list.Groups.IndexOf(list.Items.Cast<ListViewItem>().Single(i => (string)i.Tag == pki["commercial"].Thumbprint).Group);
                    }));
                    Assert.StartsWith("Jan Testowy (Kwalifikowany, ważny do: ", signers.SelectedItem.ToString());
                    Private.Call(form, "FormMain_FormClosing", form, new FormClosingEventArgs(CloseReason.UserClosing, false));
                }
                using (FormMain form = new FormMain())
                    Assert.StartsWith("Jan Testowy (Kwalifikowany", Private.Get<ComboBox>(form, "comboBoxSigners").Text);
                Assert.Null(error);
            }
            finally
            {
                Application.ThreadException -= record;
            }
        }

        // Job 8: Wyświetl hands a reference of the opened document to the opener, asks first for an executable type,
        // and a missing file is marked (these end in the system's opener or a message box: their inputs here).
        [Fact]
        public void ViewReferenceInputs()
        {
            WithSignedDocument((form, dir) =>
            {
                TreeNode[] references = Private.Get<TreeView>(form, "treeViewDocument").Nodes[0].Nodes.Cast<TreeNode>().ToArray();
                FormMain.TreeViewDocumentTag text = (FormMain.TreeViewDocumentTag)references[0].Tag, pdf = (FormMain.TreeViewDocumentTag)references[1].Tag;
                Assert.Equal(new[] { "a", "b" }, references.Select(node => node.Text));
                Assert.True(text.toOpen && FileIO.FileExists(text.fullName) && !FileIO.FileExecutable(text.fullName));
                Assert.True(FileIO.FileExecutable(Path.Combine(dir, "run.bat")));
                File.Delete(Path.Combine(dir, "b.pdf"));
                Assert.Equal("b (brak pliku)", ((TreeNode)Private.Call(form, "ReferenceNode", pdf)).Text);
            });
        }

        // Job 17: Pomoc with no help.chm beside the program shows the program's message that it is missing.
        [Fact]
        public void HelpWithoutFileSaysItIsMissing()
        {
            using (FormMain form = new FormMain())
                Assert.StartsWith("Plik pomocy aplikacji SYMERA.Quavelio nie istnieje.", Dialog<Form>(form, "buttonHelp_Click", dialog => Private.Get<string>(dialog, "msgbox_text")));
        }

        // Jobs 2 and 10: a menu's shortcut as the focused control gets it: Ctrl+O in the document tree shows the open
        // dialog; Ctrl+A there is no shortcut of the tree's and selects no CRL point.
        [Fact]
        public void MenuShortcutsReachTheirItems()
        {
            using (FormMain form = new FormMain())
            {
                TreeView tree = Private.Get<TreeView>(form, "treeViewDocument");
                Assert.Equal("Otwieranie dokumentu", Dialog<Form>(form, () => Key(tree, Keys.Control | Keys.O), dialog => dialog.Text));
                ListView crl = Private.Get<ListView>(form, "listViewCRL");
                crl.Items.Clear();
                crl.Items.AddRange(new[] { new ListViewItem("a"), new ListViewItem("b") });
                Assert.False(Key(tree, Keys.Control | Keys.A));
                Assert.Empty(crl.SelectedItems);
            }
        }

        // A key pressed in the control, as Form.ProcessCmdKey gets it; true when a shortcut took it.
        static bool Key(Control control, Keys keys)
        {
            object[] arguments = { Message.Create(control.Handle, 0x100 /* WM_KEYDOWN */, (IntPtr)(int)(keys & Keys.KeyCode), IntPtr.Zero), keys };
            return (bool)Private.Call(control, "ProcessCmdKey", arguments);
        }

        // The program started on a document signed by the test signer with a time-stamp from the TSA stand-in (a.txt and
        // b.pdf in its folder), the CA's and the root's CRLs installed as Aktualizuj installs them (removed afterwards).
        void WithSignedDocument(Action<FormMain, string> use)
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName, file = Path.Combine(dir, "Umowa.sxml");
            File.WriteAllText(Path.Combine(dir, "a.txt"), "tekst");
            File.WriteAllText(Path.Combine(dir, "b.pdf"), "%PDF-1.4");
            XmlDocument document = null;
            X509Certificate2 signer = pki["signer"];
            Assert.Equal(SignProcessStatus.Valid, new NecydaNiaApi().Sign(ref document, file, signer, RSACSP.GetRSACSP(signer, IntPtr.Zero, null), SignatureType.Signature,
                new ArrayList { Path.Combine(dir, "a.txt"), Path.Combine(dir, "b.pdf") }, new ArrayList { "tempus1.gum.gov.pl" }, true, new WebProxy(), "1.2.3.4.1", "http://www.vendor.example/tsa", 0, null, false));
            Assert.True(FileIO.FileXmlWrite(document, file));
            try
            {
                pki.Crls(true);
                using (FormMain form = new FormMain(file))
                    use(form, dir);
            }
            finally
            {
                pki.Crls(false);
            }
        }

        // Runs the form's handler that shows a modal T, and reads T once it is up; closes it unless read gave it a result.
        static string Dialog<T>(FormMain form, string handler, Func<T, string> read) where T : Form
        {
            return Dialog(form, () => Private.Call(form, handler, form, EventArgs.Empty), read);
        }

        static string Dialog<T>(FormMain form, Func<object> show, Func<T, string> read) where T : Form
        {
            string value = null;
            SettingsTests.WhenShown<T>(dialog =>
            {
                value = read(dialog);
                if (dialog.DialogResult == DialogResult.None)
                    dialog.Close();
            });
            show();
            return value;
        }

        // The dialog's certificate type, then its certification path from the root with each element's status.
        static string Chain(CertificateDialog dialog)
        {
            string chain = Private.Get<Label>(dialog, "labelCertificateType").Text;
            for (TreeNode node = Private.Get<TreeView>(dialog, "treeViewChain").Nodes[0]; node != null; node = node.Nodes.Count > 0 ? node.Nodes[0] : null)
                chain += " > " + node.Text + " " + node.Tag.GetType().GetField("status").GetValue(node.Tag);
            return chain;
        }
    }
}
