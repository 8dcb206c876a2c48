/*
 * Shows the certificates of one Windows store in a list view with two groups and returns the one
 * the user confirms. Loading adds one row per store certificate, stores its thumbprint in the
 * row's Tag, and places the row in the qualified group (Groups[0]) or the commercial group
 * (Groups[1]) according to its type. A thumbprint passed to the constructor preselects the
 * matching row. Closing with OK is blocked unless a row is selected and, when only qualified
 * certificates are allowed, that row is in Groups[0]. Otherwise the certificate is looked up again
 * by thumbprint and kept in x509 for the Certificate property.
 */
using CyvoDor.Properties;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Cryptography2.CertificatesStore;
using Cryptography2.Certificates;
using TimeZone;

namespace Cryptography2.Certificates
{
    public partial class StoreDialog : Form
    {
        #region Variable

        /// <summary>
        /// Thumbprint to preselect. It is compared with the uppercased row tags, so a match is
        /// found only when it is itself given in uppercase.
        /// </summary>
        private string thumbprint = string.Empty;

        private StoreName storeName;
        private StoreLocation storeLocation;
        private StoreName crlStoreName;
        private StoreLocation crlStoreLocation;

        /// <summary>
        /// Set only when the dialog closes with OK and the selected row passes the checks in
        /// FormStore_FormClosing; Certificate reads it.
        /// </summary>
        private X509Certificate2 x509;

        /// <summary>
        /// When true, OK is accepted only for a row in Groups[0], the qualified group.
        /// </summary>
        private bool onlyQualified=false;

        #endregion

        #region Public property

        /// <summary>
        /// Wraps the certificate kept at closing in a new Certificate on every read, so it is meant
        /// to be read after ShowDialog returns OK.
        /// </summary>
        public Certificate Certificate
        {
            get { return new Certificate(x509); }
        }

        #endregion

        #region Constructor

        public StoreDialog(StoreName storeName, StoreLocation storeLocation, StoreName crlStoreName, StoreLocation crlStoreLocation, string thumbprint, bool onlyValid,bool onlyQualified)
        {
            InitializeComponent();
            this.storeName = storeName;
            this.storeLocation = storeLocation;
            this.crlStoreName = crlStoreName;
            this.crlStoreLocation = crlStoreLocation;
            this.thumbprint = thumbprint;
            // This image becomes index 0 of the image list, which every row's ImageIndex points
            // to.
            imageList.Images.Add(Resources.Certificate_icon_valid);   
            this.onlyQualified = onlyQualified;
        }

        #endregion

        #region Events of the form

        private void FormStore_Load(object sender, EventArgs e)
        {
            TimeZoneConverter timeZoneConverter = new TimeZoneConverter();
            DateTime date;

            // This local hides the x509 field, so loading leaves the field untouched.
            X509Certificate2 x509 = null;
            Certificate cert = null;
            ListViewItem listViewItem;

            foreach (X509Certificate2 x509Item in Store.Certificates(storeName, storeLocation, false))
            {
                x509 = x509Item;

                //sprawdzenie typu certyfikatu
                cert = new Certificate(x509);

                listViewItem = new ListViewItem(cert.SubjectSimplyName);
                listViewItem.SubItems.Add(cert.IssuerSimplyName);
                timeZoneConverter = new TimeZoneConverter();
                date = timeZoneConverter.ToLocalTime(cert.NotAfter.ToLocalTime());
                listViewItem.SubItems.Add(date.ToLongDateString());
                listViewItem.SubItems.Add(cert.FriendlyName);
                listViewItem.ImageIndex = 0;
                // The thumbprint in Tag is the only link from a row back to the store; closing and
                // the details button look the certificate up again by it.
                listViewItem.Tag = x509.Thumbprint;


                // Qualified, QualifiedCA and QualifiedTSA go to Groups[0], the first group added
                // in the designer; every other type goes to Groups[1].
                switch (cert.Type.Value)
                {
                    case X509Type.Qualified:
                    case X509Type.QualifiedCA:
                    case X509Type.QualifiedTSA:
                        listViewItem.Group = listViewCertificates.Groups[0];
                        break;
                    default:
                        listViewItem.Group = listViewCertificates.Groups[1];                        
                        break;
                }

                listViewCertificates.Items.Add(listViewItem);
            }

            //zaznaczenie certyfikatu jeśli został przypasany certyfikat
            if (thumbprint != string.Empty)
            {
                // Stops at the first match; with MultiSelect off only one row can be selected
                // anyway.
                for (int i = 0; i < listViewCertificates.Items.Count; i++)
                {
                    if (listViewCertificates.Items[i].Tag.ToString().ToUpper() == thumbprint)
                    {
                        listViewCertificates.Items[i].Selected = true;
                        listViewCertificates.Items[i].Focused = true;
                        break;
                    }
                }
            }
            // The designer starts the list disabled, and it stays disabled for an empty store.
            listViewCertificates.Enabled = (listViewCertificates.Items.Count > 0);
            listViewCertificates.Focus();
        }

        private void StoreDialog_Shown(object sender, EventArgs e)
        {
            listViewCertificates.Refresh();
        }

        private void FormStore_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only an OK close is checked; Cancel or the close box passes through and leaves x509
            // as it was.
            if (DialogResult == DialogResult.OK)
            {
                if (listViewCertificates.SelectedItems.Count == 0)
                {
                    MessageBox.Show("Nie wybrano certyfikatu.\r\n\r\nInformacja nie może być zapisana.", "Informacja", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // Cancelling the close keeps the dialog open so the user can choose again.
                    e.Cancel = true;
                    return;
                }
                if (onlyQualified == true)
                {
                    // The group set at load time is the qualification test; no other check on the
                    // certificate is made here.
                    if (listViewCertificates.SelectedItems[0].Group == listViewCertificates.Groups[0])
                    {
                        x509 = Store.FindCertificate(storeName, storeLocation, listViewCertificates.SelectedItems[0].Tag.ToString());
                    }
                    else
                    {
                        MessageBox.Show("Wskazany certyfikat nie jest lub nie udało się potwierdzić, że jest certyfikatem kwalifikowanym.\nSprawdź ścieżkę certyfikacji certyfikatu.\r\n\r\nInformacja nie może być zapisana.", "Informacja", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        e.Cancel = true;
                        return;
                    }
                }
                else
                {
                    x509 = Store.FindCertificate(storeName, storeLocation, listViewCertificates.SelectedItems[0].Tag.ToString());
                }
            }
        }

        #endregion

        #region Listview events

        private void listViewCertificates_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // The details button follows the selection; the designer starts it disabled.
            buttonCertificate.Enabled = (listViewCertificates.SelectedItems.Count > 0);
        }

        private void listViewCertificates_DoubleClick(object sender, EventArgs e)
        {
            // Double-click reuses the details action for the selected row.
            buttonCertificate_Click(sender, e);
        }


        #endregion

        #region Button events

        private void buttonCertificate_Click(object sender, EventArgs e)
        {
            // Reads the store again by the row's thumbprint; a null result opens nothing.
            X509Certificate2 x509 = Store.FindCertificate(storeName, storeLocation, listViewCertificates.SelectedItems[0].Tag.ToString());

            if (x509 != null)
            {
                CertificateDialog dialog = new CertificateDialog(new Certificate(x509));
                dialog.ShowDialog();
                dialog.Dispose();
            }
        }


        #endregion
    }
}
