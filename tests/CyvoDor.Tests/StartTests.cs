/*
 * Two FormMain instances in turn check that settings survive a close. The first edits the CRL
 * list, the close-after-CRL box and the NTP choice, then has FormMain_FormClosing called directly,
 * and the second reads them back.
 */
using System.Windows.Forms;
using Xunit;

namespace CyvoDor.Tests
{
    public class StartTests
    {
        // Job 1: closing writes the settings to the registry, the next start reads them into its lists.
        [Fact]
        public void ClosingWritesSettingsAndNextStartReadsThem()
        {
            using (FormMain first = new FormMain())
            {
                ListView crl = Private.Get<ListView>(first, "listViewCRL");
                // Clearing first makes the added entry the only one, so the count of one asserted
                // after the restart holds whatever earlier runs left.
                crl.Items.Clear();
                crl.Items.Add(new ListViewItem(new[] { "Test CA", "http://127.0.0.1/crl/qca.crl" }));
                Private.Get<CheckBox>(first, "checkBoxCloseAfterCrl").Checked = true;
                Private.Get<ComboBox>(first, "comboBoxNtpSerwer").SelectedIndex = 1;
                Private.Call(first, "FormMain_FormClosing", first, new FormClosingEventArgs(CloseReason.UserClosing, false));
            }
            using (FormMain second = new FormMain())
            {
                ListView crl = Private.Get<ListView>(second, "listViewCRL");
                Assert.Equal(1, crl.Items.Count);
                Assert.Equal("http://127.0.0.1/crl/qca.crl", crl.Items[0].SubItems[1].Text);
                Assert.True(Private.Get<CheckBox>(second, "checkBoxCloseAfterCrl").Checked);
                Assert.Equal(1, Private.Get<ComboBox>(second, "comboBoxNtpSerwer").SelectedIndex);
                Assert.Equal("< Podpis bez znacznika czasu >", Private.Get<ComboBox>(second, "comboBoxTSA").Items[0].ToString());
                // Setting the NTP choice back to index 0 and closing again saves that choice, so
                // later starts do not begin with the second server selected.
                Private.Get<ComboBox>(second, "comboBoxNtpSerwer").SelectedIndex = 0;
                Private.Call(second, "FormMain_FormClosing", second, new FormClosingEventArgs(CloseReason.UserClosing, false));
            }
        }
    }
}
