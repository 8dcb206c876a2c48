using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace CyvoDor.Tests
{
    public class SettingsTests
    {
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

        // Job 1: while one instance holds the lock, a second start ends without opening a window.
        [Fact]
        public void SecondStartOpensNoWindow()
        {
            string lockPath = Path.Combine(Path.GetTempPath(), "SYMERA QuaveLio." + Environment.UserName + ".lock");
            using (FileStream first = new FileStream(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                first.Lock(0, 1);
                using (Process second = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CyvoDor.exe") + "\"") { UseShellExecute = false }))
                {
                    bool ended = second.WaitForExit(20000);
                    if (!ended)
                        second.Kill();
                    Assert.True(ended);
                }
            }
        }
    }
}
