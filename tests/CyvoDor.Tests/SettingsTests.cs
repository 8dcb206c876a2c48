using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Cryptography2.Certificates;
using Cryptography2.CRLs;
using Microsoft.Win32;
using Xunit;

namespace CyvoDor.Tests
{
    /// <summary>
    /// The settings tab, driven as the user does: its dialogs are filled once shown, then submitted.
    /// </summary>
    [Collection("PKI")]
    public class SettingsTests
    {
        private readonly PkiFixture pki;

        public SettingsTests(PkiFixture pki)
        {
            this.pki = pki;
        }

        // Fills the next dialog of type T when its ShowDialog has shown it.
        internal static void WhenShown<T>(Action<T> fill) where T : Form
        {
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null)
                    return;
                timer.Dispose();
                fill(form);
            };
            timer.Start();
        }

        // Clicks the form's named control as the user does.
        private static void Click(Form form, string name)
        {
            Private.Call(Private.Get<Control>(form, name), "OnClick", EventArgs.Empty);
        }

        // Job 10: two points added through FormEditCRL, one edited (keeping its own URL passes the duplicate check), all selected.
        [Fact]
        public void CrlPointsAreAddedEditedAndSelected()
        {
            using (FormMain form = new FormMain())
            {
                ListView list = Private.Get<ListView>(form, "listViewCRL");
                list.Items.Clear();
                Assert.NotEqual(IntPtr.Zero, list.Handle); // the selection lives in the shown list's window
                foreach (string name in new[] { "qroot", "qca", "QCA 2" })
                {
                    WhenShown<FormEditCRL>(edit =>
                    {
                        edit.textBoxCRLName.Text = name;
                        edit.textBoxCRLURL.Text = "http://www.vendor.example/crl/" + name.Split(' ')[0].ToLower() + ".crl";
                        Click(edit, "buttonSubmit");
                    });
                    Private.Call(form, name == "QCA 2" ? "buttonCRLEdit_Click" : "buttonCRLAdd_Click", null, EventArgs.Empty);
                }
                Private.Call(form, "toolStripMenuItemCRLSelectAll_Click", null, EventArgs.Empty);
                Assert.Equal(new[] { "QCA 2", "qroot" }, list.SelectedItems.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t));
                Assert.Equal("http://www.vendor.example/crl/qca.crl", list.Items.Cast<ListViewItem>().First(i => i.Text == "QCA 2").SubItems[1].Text);
            }
        }

        // Job 11: the refresh installs every point's CRL into the CA store (the signer then verifies), also when its
        // window comes up after the first download, and closes by itself when "close when done" is ticked.
        [Fact]
        public void CrlRefreshInstallsEveryPoint()
        {
            bool closeAfter = true;
            using (FormCrlRefresh refresh = new FormCrlRefresh(new[] { "http://www.vendor.example/crl/qroot.crl", "http://www.vendor.example/crl/qca.crl" }, ref closeAfter, new WebProxy()))
            {
                System.Threading.Thread.Sleep(1000);
                refresh.ShowDialog();
                Assert.True(refresh.CloseAfter);
            }
            Assert.Equal(X509CertificateStatus.Valid, new Certificate(pki["signer"]).Verify(StoreName.CertificateAuthority, StoreLocation.CurrentUser, DateTime.UtcNow));
            pki.Crls(false);
        }

        // Job 12: a TSA added with an authorizing certificate picked in StoreDialog and the proxy flag; the first tab's
        // combo lists it, and the next start reads it back.
        [Fact]
        public void TsaWithAuthorizingCertificateIsListedAndKept()
        {
            string thumbprint = pki["commercial"].Thumbprint;
            using (FormMain form = new FormMain())
            {
                Private.Get<ListView>(form, "listViewTSA").Items.Clear();
                WhenShown<FormEditTSA>(edit =>
                {
                    edit.textBoxTSAName.Text = "tsa";
                    edit.textBoxTSAPolicy.Text = "1.2.3.4.1";
                    edit.textBoxTSAURL.Text = "http://www.vendor.example/tsa";
                    Click(edit, "radioButtonAuthorization");
                    WhenShown<StoreDialog>(store =>
                    {
                        foreach (ListViewItem item in Private.Get<ListView>(store, "listViewCertificates").Items)
                            item.Selected = (string)item.Tag == thumbprint;
                        Click(store, "buttonSubmit");
                    });
                    Click(edit, "buttonSelectAuthirizingCertificate");
                    Click(edit, "checkBoxUseProxy");
                    Click(edit, "buttonSubmit");
                });
                Private.Call(form, "buttonTSAAdd_Click", null, EventArgs.Empty);
                Assert.Equal("tsa", Private.Get<ComboBox>(form, "comboBoxTSA").Items[1].ToString());
                Private.Call(form, "FormMain_FormClosing", form, new FormClosingEventArgs(CloseReason.UserClosing, false));
            }
            using (FormMain form = new FormMain())
            {
                ListViewItem tsa = Assert.Single(Private.Get<ListView>(form, "listViewTSA").Items.Cast<ListViewItem>());
                Assert.Equal(2, tsa.Tag);
                Assert.Equal(thumbprint, tsa.SubItems[3].Tag);
                Assert.Equal("Tak", tsa.SubItems[4].Text);
                Assert.Equal("tsa", Private.Get<ComboBox>(form, "comboBoxTSA").Items[1].ToString());
            }
        }

        // Jobs 12 and 9 after a restart (Mono's registry gives key and value names out of order): with the TSA list shown,
        // and so sorted, each TSA chosen on the first tab hands signing its own address; the signers keep their saved order.
        [Fact]
        public void TsaChosenAndSignersFollowTheSavedOrder()
        {
            string tsa = @"Software\BRILADOR Misanor\SYMERA QuaveLio\RepositoryTSA", signers = @"Software\BRILADOR Misanor\SYMERA QuaveLio\Signers";
            Registry.CurrentUser.DeleteSubKeyTree(tsa, false);
            Registry.CurrentUser.DeleteSubKeyTree(signers, false);
            foreach (string name in new[] { "uzc-uwierz", "uzc-brak", "zeta", "uzc-podpis", "alfa" })
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(tsa + "\\" + name))
                {
                    key.SetValue("Policy", "1.2.3.4.1");
                    key.SetValue("Address", "http://www.vendor.example/tsa?" + name);
                    key.SetValue("Authorize", 0, RegistryValueKind.DWord);
                    key.SetValue("UseProxy", 0, RegistryValueKind.DWord);
                }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(signers))
                for (int i = 0; i < 3; i++)
                    key.SetValue(i.ToString(), pki[i == 1 ? "revoked" : "signer"].Thumbprint);
            try
            {
                using (FormMain form = new FormMain())
                {
                    Assert.NotEqual(IntPtr.Zero, Private.Get<ListView>(form, "listViewTSA").Handle);
                    ComboBox combo = Private.Get<ComboBox>(form, "comboBoxTSA");
                    for (int i = 1; i < combo.Items.Count; i++)
                    {
                        combo.SelectedIndex = i;
                        object[] chosen = { null, null, 0, null, false };
                        Assert.True((bool)Private.Call(form, "SignatureWithTimeStamp", chosen));
                        Assert.Equal("http://www.vendor.example/tsa?" + combo.Items[i], chosen[0]);
                    }
                    Assert.Equal(new[] { "Jan", "Anna", "Jan" }, Private.Get<ComboBox>(form, "comboBoxSigners").Items.Cast<object>().Select(item => item.ToString().Split(' ')[0]));
                }
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(tsa, false);
                Registry.CurrentUser.DeleteSubKeyTree(signers, false);
            }
        }

        // Job 13: the chosen NTP server heads the list handed to signing, the other follows.
        [Fact]
        public void ChosenNtpServerIsAskedFirst()
        {
            using (FormMain form = new FormMain())
            {
                Private.Get<ComboBox>(form, "comboBoxNtpSerwer").SelectedIndex = 1;
                ArrayList servers = (ArrayList)Private.Call(form, "NtpSerwers");
                Assert.Equal(new[] { "tempus2.gum.gov.pl", "tempus1.gum.gov.pl" }, servers.ToArray());
            }
        }

        // Job 14: a proxy with login and password set in FormProxy is kept with the password encrypted and read back; a
        // download through it (a name only the proxy reaches) hands the proxy the login when it asks; set without a login,
        // the download fails as the program's CRL download fails.
        [Fact]
        public void ProxyIsKeptWithEncryptedPassword()
        {
            using (FormMain form = new FormMain())
            {
                WhenShown<FormProxy>(proxy =>
                {
                    Click(proxy, "checkBoxUseProxy");
                    proxy.textBoxProxyAddress.Text = "localhost:80";
                    Click(proxy, "checkBoxProxyCredentials");
                    proxy.textBoxProxyLogin.Text = "jan";
                    proxy.textBoxProxyPassword.Text = "tajne";
                    Click(proxy, "buttonSubmit");
                });
                Private.Call(form, "buttonLanSettings_Click", null, EventArgs.Empty);
                Private.Call(form, "FormMain_FormClosing", form, new FormClosingEventArgs(CloseReason.UserClosing, false));
            }
            Assert.NotEqual("tajne", Registry.CurrentUser.OpenSubKey(@"Software\BRILADOR Misanor\SYMERA QuaveLio\LANSettings").GetValue("Password"));
            using (FormMain form = new FormMain())
            {
                WebProxy proxy = Private.Get<WebProxy>(form, "proxy");
                Assert.Equal("http://localhost/", proxy.Address.AbsoluteUri);
                Assert.Equal("tajne", ((NetworkCredential)proxy.Credentials).Password);
                string log = Path.Combine(Environment.GetEnvironmentVariable("STANDINS_DIR"), "proxy.log");
                File.Delete(log);
                Assert.Equal(new CRL(pki.File("qca.crl")).Thumbprint, new CRL("http://crl.example.invalid/crl/qca.crl", proxy).Thumbprint);
                Assert.Equal(new[] { "jan" }, File.ReadAllLines(log));
                WhenShown<FormProxy>(without =>
                {
                    Click(without, "checkBoxProxyCredentials");
                    Click(without, "buttonSubmit");
                });
                Private.Call(form, "buttonLanSettings_Click", null, EventArgs.Empty);
                Assert.Throws<InvalidOperationException>(() => new CRL("http://crl.example.invalid/crl/qca.crl", Private.Get<WebProxy>(form, "proxy")));
            }
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\BRILADOR Misanor\SYMERA QuaveLio\LANSettings");
        }

        // Job 15: "don't show again" keeps the check's window closed for the same version, not for a new one.
        [Fact]
        public void DontShowAgainHoldsForTheSameVersion()
        {
            string file = Path.Combine(Environment.GetEnvironmentVariable("STANDINS_DIR"), "version");
            string version = File.ReadAllText(file);
            using (FormCheckUpdates check = new FormCheckUpdates(new WebProxy(), true))
            {
                Private.Get<CheckBox>(check, "checkBoxDontRemain").Checked = true;
                Private.Call(check, "FormCheckUpdates_FormClosing", check, new FormClosingEventArgs(CloseReason.UserClosing, false));
            }
            Func<bool> shown = () => { using (FormCheckUpdates check = new FormCheckUpdates(new WebProxy(), true)) return check.showCheckUpdates; };
            Assert.False(shown());
            File.WriteAllText(file, "9.9.9.9");
            Assert.True(shown());
            File.WriteAllText(file, version);
        }

        // Job 16: the About tab shows the framework version and the licence text.
        [Fact]
        public void AboutShowsVersionAndLicence()
        {
            using (FormMain form = new FormMain())
            {
                Assert.Equal("Wersja " + Environment.Version, Private.Get<Label>(form, "labelFrameworkVersion").Text);
                Assert.StartsWith("Umowa licencyjna", Private.Get<RichTextBox>(form, "richTextBoxLicence").Text);
            }
        }

        // Job 1: a name ending in .sxml that does not exist yet begins a new document; given relative to the working
        // folder, its folder is the absolute one that Dodaj compares with the files chosen there.
        [Fact]
        public void NewSxmlArgumentBeginsNewDocument()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "dok3")).FullName;
            Directory.SetCurrentDirectory(folder);
            using (FormMain form = new FormMain(Path.Combine("..", "dok3", "nowy.sxml")))
            {
                TreeNode document = Assert.Single(Private.Get<TreeView>(form, "treeViewDocument").Nodes.Cast<TreeNode>());
                Assert.Equal("nowy", document.Text);
                Assert.True(((FormMain.TreeViewDocumentTag)document.Tag).newDocument);
                Assert.Equal(FileIO.FilePath(Path.Combine(folder, "a.txt")), ((FormMain.TreeViewDocumentTag)document.Tag).path);
            }
        }

        // Job 1: while one instance holds the lock, a second start ends, without error, before it opens a window.
        [Fact]
        public void SecondStartOpensNoWindow()
        {
            string lockPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SYMERA QuaveLio.lock");
            Directory.CreateDirectory(Path.GetDirectoryName(lockPath));
            using (FileStream first = new FileStream(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                first.Lock(0, 1);
                using (Process second = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CyvoDor.exe") + "\"") { UseShellExecute = false }))
                {
                    bool ended = second.WaitForExit(20000);
                    if (!ended)
                        second.Kill();
                    Assert.True(ended);
                    Assert.Equal(0, second.ExitCode);
                }
            }
        }
    }
}
