/// <summary>
/// Zapis i odczyt plik w rejestrze komputera
/// </summary>
namespace CyvoDor
{
    using System;
    using System.Net;
    using System.Text;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using System.Security.Cryptography.X509Certificates;
    using Symetric = Cryptography2.Symetric;
    using Cryptography2.XAdES;
    using Cryptography2.Certificates;

    /// <summary>
    /// Keeps the program's user settings under one subkey of HKEY_CURRENT_USER, and fills or reads
    /// WinForms lists, combo boxes and a proxy object from them. Each method opens the key it
    /// needs, does its work and closes it. Exceptions are caught: readers fall back to a default,
    /// and writers stop where they are, so values written before a failure stay written.
    /// </summary>
    internal class ApplicationRegistry
    {
        /// <summary>
        /// Klucz i wektor szyfrowania hasła serwera pośredniczącego
        /// </summary>
        public static byte[] tripleDESKey = {1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 };
        /// <summary>
        /// SetLanSettings encrypts the proxy password with this key and IV, and GetLanSettings
        /// decrypts it with the same pair. If either array changes, passwords saved earlier can no
        /// longer be decrypted, and GetLanSettings then leaves the password unset.
        /// </summary>
        public static byte[] tripleDESIV = {1, 2, 3, 4, 5, 6, 7, 8};

        #region Private const message

        private const string sxml = ".sxml";
        private const string symeraQuavelio1 = "SymeraQuavelio.1";
        private const string defaultIcon = symeraQuavelio1 + "\\DefaultIcon";
        private const string shellOpen = symeraQuavelio1 + "\\Shell\\Open";
        private const string shellOpenValue = "&Weryfikuj...";
        private const string shellOpenCommand = symeraQuavelio1 + "\\Shell\\Open\\Command";

        #endregion

        /// <summary>
        /// Application Settings - all keys
        /// </summary>
        private const string application = @"Software\BRILADOR Misanor\SYMERA QuaveLio";
        /// <summary>
        /// These are the names of subkeys and values under the application key. GetLanSettings
        /// matches its value names exactly, while GetRepositoryTSA ignores case and surrounding
        /// spaces.
        /// </summary>
        private const string signers = "Signers";
        private const string fileLocations = "FileLocations";
        private const string repositoryCRL = "RepositoryCRL";
        private const string repositoryTSA = "RepositoryTSA";
        private const string lanSettings = "LANSettings";
        private const string signerIndex = "SignerIndex";
        private const string ntpIndex = "NTPIndex";
        private const string crlRefreshAtStart = "CrlRefreshAtStart";
        private const string crlRefreshCloseAfter = "CrlRefreshCloseAfter";
        private const string policy = "Policy";
        private const string address = "Address";
        private const string authorize = "Authorize";
        private const string authorizationMethod = "AuthorizationMethod";
        private const string authorizationCertificate = "AuthorizationCertificate";
        private const string useProxy = "UseProxy";
        private const string checkUpdates = "CheckUpdates";
        private const string checkedVersion = "checkedVersion";

        /// <summary>
        /// All methods share this one field. Each call points it at the key it opens and closes
        /// that key before returning, so no key stays open between calls.
        /// </summary>
        private RegistryKey key;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public ApplicationRegistry()
        {
        }

        /// <summary>
        /// Zapisuje w rejestrze indeks wybranego certyfikatu
        /// </summary>
        /// <param name="index">Indeks wybranego certyfikatu</param>
        public void SetSignerIndex(int index)
        {
            try
            {
                // The key is opened writable because SetValue needs write access. If the
                // application key does not exist yet, CreateSubKey creates it and also opens it
                // writable.
                key = Registry.CurrentUser.OpenSubKey(application, true);
                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey(application);
                }
                // The index is stored as a DWORD so GetSignerIndex can cast it straight back to
                // int.
                key.SetValue(signerIndex, index, RegistryValueKind.DWord);
                key.Close();
            }
            catch
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        /// <summary>
        /// Pobiera z rejestru indeks wybranego certyfiaktu
        /// </summary>
        /// <param name="index">Indeks wybranego certyfikatu</param>
        public void GetSignerIndex(out int index)
        {
            // Getters open the key read-only and create it if it is missing, so a first run gets
            // the default value instead of a null key. This step sits outside the try, so a
            // registry error here reaches the caller.
            key = Registry.CurrentUser.OpenSubKey(application);
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(application);
            }
            try
            {
                // A missing value gives -1, the same index GetSigners uses when no signer is
                // available. A value of another type makes the cast throw, and the catch also
                // gives -1.
                index = (int)key.GetValue(signerIndex, -1);
                key.Close();
            }
            catch
            {
                index = -1;
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        /// <summary>
        /// Zapisuje w rejestrze indeks wybranego serwera TSA
        /// </summary>
        /// <param name="index">Indeks wybranego serwera TSA</param>
        public void SetNtpIndex(int index)
        {
            try
            {
                key = Registry.CurrentUser.OpenSubKey(application, true);
                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey(application);
                }
                key.SetValue(ntpIndex, index, RegistryValueKind.DWord);
                key.Close();
            }
            catch
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        /// <summary>
        /// Pobiera z rejestru indeks wybranego serwera TSA
        /// </summary>
        /// <param name="index">Indeks wybranego serwera TSA</param>
        public void GetNtpIndex(out int index)
        {
            key = Registry.CurrentUser.OpenSubKey(application);
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(application);
            }
            try
            {
                // Unlike the signer index, the default here is 0, both when the value is missing
                // and when the cast fails.
                index = (int)key.GetValue(ntpIndex, 0);
                key.Close();
            }
            catch
            {
                index = 0;
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        #region Repositories

        public void SetRepositoryCRL(ListView.ListViewItemCollection items)
        {
            try
            {
                // The whole subkey is deleted and recreated so that servers removed from the list
                // are not left behind as stale values.
                Registry.CurrentUser.DeleteSubKeyTree(string.Format(@"{0}\{1}", application, repositoryCRL));
                key = Registry.CurrentUser.CreateSubKey(string.Format(@"{0}\{1}", application, repositoryCRL));
                for (int i = 0; i < items.Count; i++)
                {
                    // Each row's text becomes a value name and its second column the data. Two
                    // rows with the same text leave only the later one. A row without a second
                    // column throws and ends the loop, with earlier rows already saved.
                    key.SetValue(items[i].Text, items[i].SubItems[1].Text);
                }
                key.Close();
            }
            catch
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        public void GetRepositoryCRL(ListView.ListViewItemCollection items)
        {
            key = Registry.CurrentUser.OpenSubKey(string.Format(@"{0}\{1}", application, repositoryCRL));
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(string.Format(@"{0}\{1}", application, repositoryCRL));
            }
            try
            {
                // Values are read in the order the registry returns them. Each one is appended as
                // a row, with image 4 and its data as the second column, after whatever the
                // collection already holds.
                foreach (string valuesName in key.GetValueNames())
                {
                    ListViewItem item = new ListViewItem(valuesName);
                    item.SubItems.Add(key.GetValue(valuesName).ToString());
                    item.ImageIndex = 4;
                    items.Add(item);
                }
                key.Close();
            }
            catch
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        public void SetCrlRefreshAtStart(bool atStart)
        {
            try
            {
                key = Registry.CurrentUser.OpenSubKey(application, true);
                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey(application);
                }

                // Only 1 or 0 is ever written, and GetCrlRefreshAtStart treats only exactly 1 as
                // true.
                if (atStart)
                {
                    key.SetValue(crlRefreshAtStart, 1, RegistryValueKind.DWord);
                }
                else
                {
                    key.SetValue(crlRefreshAtStart, 0, RegistryValueKind.DWord);
                }
                key.Close();
            }
            catch
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        public void GetCrlRefreshAtStart(out bool atStart)
        {
            key = Registry.CurrentUser.OpenSubKey(application);
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(application);
            }
            try
            {
                int valueInt = (int)key.GetValue(crlRefreshAtStart, 0);
                // Any stored number other than 1 reads as false. A missing value and a value that
                // is not an integer also give false, the latter through the catch.
                atStart = (valueInt == 1);
                key.Close();
            }
            catch
            {
                atStart = false;
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        public void SetCrlRefreshCloseAfter(bool closeAfter)
        {
            try
            {
                key = Registry.CurrentUser.OpenSubKey(application, true);
                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey(application);
                }
                if (closeAfter)
                {
                    key.SetValue(crlRefreshCloseAfter, 1, RegistryValueKind.DWord);
                }
                else
                {
                    key.SetValue(crlRefreshCloseAfter, 0, RegistryValueKind.DWord);
                }
                key.Close();
            }
            catch
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        public void GetCrlRefreshCloseAfter(out bool closeAfter)
        {
            key = Registry.CurrentUser.OpenSubKey(application);
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(application);
            }
            try
            {
                int valueInt = (int)key.GetValue(crlRefreshCloseAfter, 0);
                // Same rule as the refresh-at-start flag: only a stored 1 reads as true, and
                // anything else, including a failed read, gives false.
                closeAfter = (valueInt == 1);
                key.Close();
            }
            catch
            {
                closeAfter = false;
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        public void SetRepositoryTSA(ListView.ListViewItemCollection items)
        {
            try
            {
                // Deleting the tree first also removes the subkeys of servers dropped from the
                // list, which overwriting alone would keep.
                Registry.CurrentUser.DeleteSubKeyTree(string.Format(@"{0}\{1}", application, repositoryTSA));
                key = Registry.CurrentUser.CreateSubKey(string.Format(@"{0}\{1}", application, repositoryTSA));
                for (int i = 0; i < items.Count; i++)
                {
                    // Each server gets its own subkey, named by the row text and created by full
                    // path from the hive root. For example, a row "A" with Tag 2 and proxy column
                    // "Tak" gives RepositoryTSA\A holding Policy, Address, Authorize = 2,
                    // AuthorizationCertificate and UseProxy = 1.
                    RegistryKey subKey = Registry.CurrentUser.CreateSubKey(string.Format(@"{0}\{1}\{2}", application, repositoryTSA, items[i].Text));

                    // Columns 1 to 4 hold policy, address, authorization text and proxy flag, the
                    // same layout GetRepositoryTSA builds. A row with fewer columns throws and
                    // ends the save.
                    subKey.SetValue(policy, items[i].SubItems[1].Text);
                    subKey.SetValue(address, items[i].SubItems[2].Text);
                    // The row Tag must hold a boxed int, as GetRepositoryTSA sets it: 1 or 2 for
                    // the two certificate kinds, anything else for none. A Tag of any other type
                    // makes the cast throw.
                    subKey.SetValue(authorize, (int)items[i].Tag, RegistryValueKind.DWord);
                    if ((int)items[i].Tag == 2)
                    {
                        // The value kept in column 3's Tag is stored only for mode 2. In other
                        // modes any earlier value was already removed with the deleted tree.
                        subKey.SetValue(authorizationCertificate, items[i].SubItems[3].Tag);
                    }
                    // The text is compared in upper case, so the "Tak" written by GetRepositoryTSA
                    // matches, as do "tak" or "TAK". Any other text stores 0.
                    if (items[i].SubItems[4].Text.ToUpper() == "TAK")
                    {
                        subKey.SetValue(useProxy, 1, RegistryValueKind.DWord);
                    }
                    else
                    {
                        subKey.SetValue(useProxy, 0, RegistryValueKind.DWord);
                    }
                    subKey.Close();
                }
                key.Close();
            }
            catch
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        public void GetRepositoryTSA(ListView.ListViewItemCollection items, ComboBox.ObjectCollection comboBoxItems)
        {
            key = Registry.CurrentUser.OpenSubKey(string.Format(@"{0}\{1}", application, repositoryTSA));
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(string.Format(@"{0}\{1}", application, repositoryTSA));
            }
            try
            {
                // nazwy kluczy posortowane, jak je podaje rejestr Windows i jak je układa lista urzędów
                string[] subKeyNames = key.GetSubKeyNames();
                // Sorting with the current culture fixes the row order, and with it the list
                // indices later kept in the combo entries, whatever order the subkeys come back
                // in.
                Array.Sort(subKeyNames, StringComparer.CurrentCulture);
                foreach (string subKeyName in subKeyNames)
                {
                    ListViewItem item = new ListViewItem(subKeyName);

                    // Each server subkey is opened read-only by its full path. Any value it lacks
                    // keeps the default set below: an empty string or 0.
                    RegistryKey subKey = Registry.CurrentUser.OpenSubKey(string.Format(@"{0}\{1}", application, string.Format(@"{0}\{1}", repositoryTSA, subKeyName)));
                    string valuePolicy = string.Empty;
                    string valueAddress = string.Empty;
                    int valueUseProxy = 0;
                    int valueAuthorize = 0;
                    string authorizationCertificateSHA1 = string.Empty;
                    bool valueUseProxyBool = false;
                    foreach (string subValueName in subKey.GetValueNames())
                    {
                        // Names are upper-cased and trimmed before matching, so "policy" or "
                        // Address " also match. Unknown names are ignored.
                        switch (subValueName.ToUpper().Trim())
                        {
                            case "POLICY":
                                valuePolicy = subKey.GetValue(subValueName).ToString();
                                break;
                            case "ADDRESS":
                                valueAddress = subKey.GetValue(subValueName).ToString();
                                break;
                            case "AUTHORIZE":
                                // A value stored as something other than an integer makes this
                                // cast throw. The outer catch then ends the whole load, keeping
                                // the rows added so far.
                                valueAuthorize = (int)subKey.GetValue(subValueName, 0);
                                break;
                            case "AUTHORIZATIONCERTIFICATE":
                                authorizationCertificateSHA1 = (string)subKey.GetValue(subValueName, 0);
                                break;
                            case "USEPROXY":
                                valueUseProxy = (int)subKey.GetValue(subValueName, 0);
                                valueUseProxyBool = (valueUseProxy == 1);
                                break;
                            default:
                                break;
                        }
                    }
                    item.SubItems.Add(valuePolicy);
                    item.SubItems.Add(valueAddress);
                    item.Tag = valueAuthorize;
                    // The authorization mode picks the text for column 3: 1 gives the signer's
                    // certificate, 2 the authenticating certificate, and anything else "Nie". The
                    // mode itself stays in the row Tag for SetRepositoryTSA.
                    switch ((int)item.Tag)
                    {
                        case 1:
                            item.SubItems.Add("Certyfikatem podpisującego");
                            break;
                        case 2:
                            item.SubItems.Add("Certyfikatem uwierzytelniającym");
                            break;
                        default:
                            item.SubItems.Add("Nie");
                            break;
                    }
                    // The stored certificate identifier is kept in column 3's Tag, where
                    // SetRepositoryTSA reads it back when the mode is 2.
                    item.SubItems[3].Tag = authorizationCertificateSHA1;
                    // The proxy column holds "Tak" or "Nie", the text SetRepositoryTSA tests for.
                    if (valueUseProxyBool)
                    {
                        item.SubItems.Add("Tak");
                    }
                    else
                    {
                        item.SubItems.Add("Nie");
                    }
                    item.ImageIndex = 3;

                    items.Add(item);
                    subKey.Close();
                }
                key.Close();
                {
                    // The combo list starts with an entry carrying -1, for signing without a time
                    // stamp. Then comes one entry per list row, carrying that row's index, so a
                    // combo choice leads back to its server row.
                    TsaComboBoxItem cBoxItem = new TsaComboBoxItem("< Podpis bez znacznika czasu >", -1);
                    comboBoxItems.Add(cBoxItem);

                    foreach (ListViewItem item in items)
                    {
                        cBoxItem = new TsaComboBoxItem(item.Text, item.Index);
                        comboBoxItems.Add(cBoxItem);
                    }
                }
            }
            catch
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        #endregion

        public void SetSigners(ComboBox.ObjectCollection items)
        {
            try
            {
                // Value names are the positions "0", "1", and so on, which GetSigners sorts as
                // numbers to restore the order. Deleting the tree first drops names beyond the new
                // count.
                Registry.CurrentUser.DeleteSubKeyTree(string.Format(@"{0}\{1}", application, signers));
                key = Registry.CurrentUser.CreateSubKey(string.Format(@"{0}\{1}", application, signers));

                for (int i = 0; i < items.Count; i++)
                {
                    // Every item must be a SignerComboBoxItem, or the cast throws and ends the
                    // save. Its Tag is stored as the data, which GetSigners later looks up as a
                    // certificate thumbprint.
                    SignerComboBoxItem cBoxItem = (SignerComboBoxItem)items[i];
                    key.SetValue(string.Format(@"{0}", i), cBoxItem.Tag);
                }
                key.Close();
            }
            catch
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        /// <summary>
        /// Pobiera z rejestru kwalifikowane certyfikaty
        /// </summary>
        /// <param name="items">Lista dostępnych kwalifikowanych certyfikatów</param>
        /// <param name="index">Indeks wybranego certyfikatu</param>
        public void GetSigners(ComboBox.ObjectCollection items, ref int index)
        {
            NecydaNiaApi necydaNiaApi = new NecydaNiaApi();
            bool changed = false;
            // The application key is opened or created, then closed again, only to make sure it
            // exists before the Signers subkey is opened.
            key = Registry.CurrentUser.OpenSubKey(application);
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(application);
            }
            key.Close();
            key = Registry.CurrentUser.OpenSubKey(string.Format(@"{0}\{1}", application, signers));
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(string.Format(@"{0}\{1}", application, signers));
            }
            try
            {
                X509Store myStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                // With OpenExistingOnly, the open fails instead of creating the personal store if
                // it is missing. The catch then leaves items and index unchanged.
                myStore.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection collectionAll = myStore.Certificates;

                // wartości w kolejności zapisu (0, 1, ...), jak je podaje rejestr Windows
                string[] valueNames = key.GetValueNames();
                // Names are compared as integers, not strings, so "0", "10", "2" sort as 0, 2, 10.
                // A name that is not an integer makes the sort throw, and the load ends with
                // nothing added.
                Array.Sort(valueNames, (a, b) => int.Parse(a).CompareTo(int.Parse(b)));
                foreach (string valueName in valueNames)
                {
                    // The lookup passes validOnly false, so expired or untrusted certificates are
                    // still found. Only the first match is used.
                    X509Certificate2Collection collection = collectionAll.Find(X509FindType.FindByThumbprint, key.GetValue(valueName).ToString(), false);
                    if (collection.Count > 0)
                    {
                        Certificate cert = new Certificate(collection[0]);
                        // Only Qualified certificates become combo entries. Others are skipped
                        // without marking the saved list as changed.
                        if (cert.Type.Value == X509Type.Qualified)
                        {
                            string textCert = string.Format("{0} (Kwalifikowany, ważny do: {1})", cert.SubjectSimplyName, cert.GetExpirationDateString());
                            SignerComboBoxItem cBoxItem = new SignerComboBoxItem(textCert, cert.X509Certificate2.Thumbprint);
                            items.Add(cBoxItem);
                        }
                        cert.Reset();
                    }
                    else
                    {
                        // A thumbprint that is no longer in the store marks the saved list as
                        // changed.
                        changed = true;
                    }
                }
                // If any saved certificate is gone, the caller's index may no longer match the
                // saved choice. It is reset to the first entry, or to -1 when no entries were
                // added. Otherwise the index passed in is kept.
                if (changed)
                {
                    if (items.Count > 0)
                    {
                        index = 0;
                    }
                    else
                    {
                        index = -1;
                    }
                }
                myStore.Close();
                key.Close();
            }
            catch
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        #region LAN Settings
        /// <summary>
        /// Zapisuje w rejestrze informacje dotyczące serwera pośredniczącego
        /// </summary>
        /// <param name="proxy"></param>
        public void SetLanSettings(WebProxy proxy)
        {
            try
            {
                // Deleting and recreating the subkey replaces all three values together. If
                // Address or Credentials is null, or Credentials is not a NetworkCredential, the
                // exception comes after the subkey is recreated, leaving it empty or partly
                // filled.
                Registry.CurrentUser.DeleteSubKeyTree(string.Format(@"{0}\{1}", application, lanSettings));
                key = Registry.CurrentUser.CreateSubKey(string.Format(@"{0}\{1}", application, lanSettings));
                key.SetValue(address, proxy.Address.AbsoluteUri);
                key.SetValue("Login", ((NetworkCredential)proxy.Credentials).UserName);
                Encoding enc = new UTF8Encoding();
                byte[] passwordTo3DES = enc.GetBytes(((NetworkCredential)proxy.Credentials).Password);
                // The password's UTF-8 bytes are encrypted with the class key and IV and saved as
                // Base64 text. If Encrypt returns null, ToBase64String throws, so Password is not
                // written while Address and Login already are.
                string encPassword = Convert.ToBase64String(Symetric.TripleDES.Encrypt(passwordTo3DES, tripleDESKey, tripleDESIV));
                key.SetValue("Password", encPassword);
                key.Close();
            }
            catch (Exception ex)
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        /// <summary>
        /// Pobiera z rejestru informacje dotyczące serwera pośredniczącego
        /// </summary>
        /// <param name="proxy"></param>
        public void GetLanSettings(ref WebProxy proxy)
        {
            key = Registry.CurrentUser.OpenSubKey(string.Format(@"{0}\{1}", application, lanSettings));
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(string.Format(@"{0}\{1}", application, lanSettings));
            }
            try
            {
                // The caller's proxy is replaced before any value is read. An empty subkey
                // therefore gives a WebProxy with no address or credentials, and a failure leaves
                // whatever was filled in up to that point.
                proxy = new WebProxy();
                
                foreach (string valueName in key.GetValueNames())
                {
                    // Names are matched exactly and with case here, unlike in GetRepositoryTSA.
                    if (valueName == address)
                    {
                        proxy.Address = new Uri(key.GetValue(valueName).ToString());
                    }
                    if (valueName == "Login")
                    {
                        // Whichever of Login or Password is read first creates the credential, so
                        // both work in either order.
                        if (proxy.Credentials == null)
                        {
                            proxy.Credentials = new NetworkCredential();
                        }
                        ((NetworkCredential)proxy.Credentials).UserName = key.GetValue(valueName).ToString();
                    }
                    if (valueName == "Password")
                    {
                        if (proxy.Credentials == null)
                        {
                            proxy.Credentials = new NetworkCredential();
                        }
                        Encoding enc = new UTF8Encoding();
                        // Reverses SetLanSettings: Base64 decode, decrypt with the same key and
                        // IV, then UTF-8 decode. If Decrypt returns null, GetString throws and the
                        // password stays unset.
                        byte[] passwordFrom3DES = Convert.FromBase64String(key.GetValue(valueName).ToString());
                        ((NetworkCredential)proxy.Credentials).Password = enc.GetString(
                            Symetric.TripleDES.Decrypt(passwordFrom3DES, tripleDESKey, tripleDESIV)
                            );
                    }
                }
                key.Close();
            }
            catch
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }
        #endregion

        #region "Check Updates"

        public void SetCheckUpdates(bool dontCheck)
        {
            try
            {
                key = Registry.CurrentUser.OpenSubKey(application, true);
                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey(application);
                }
                // True means updates should not be checked and is stored as 1. GetCheckUpdates
                // reads only 1 as true.
                if(dontCheck)
                {
                    key.SetValue(checkUpdates, 1, RegistryValueKind.DWord);
                }
                else
                {
                    key.SetValue(checkUpdates, 0, RegistryValueKind.DWord);
                }
                key.Close();
            }
            catch
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        public void GetCheckUpdates(out bool dontCheck)
        {
            key = Registry.CurrentUser.OpenSubKey(application);
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(application);
            }
            try
            {
                // A missing value or one that is not an integer gives false, so update checking
                // stays on by default.
                int valueInt = (int)key.GetValue(checkUpdates, 0);
                dontCheck = (valueInt == 1);
                key.Close();
            }
            catch
            {
                dontCheck = false;
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        public void SetLastVersion(string checkedVersionValue)
        {
            try
            {
                key = Registry.CurrentUser.OpenSubKey(application, true);
                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey(application);
                }
                // The version text is stored as a plain string, exactly as given, without parsing.
                key.SetValue(checkedVersion, checkedVersionValue, RegistryValueKind.String);
                key.Close();
            }
            catch
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        public void GetLastVersion(out string checkedVersionValue)
        {
            key = Registry.CurrentUser.OpenSubKey(application);
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(application);
            }
            try
            {
                // A missing value gives an empty string. So does a value of another type, through
                // the failed cast and the catch.
                checkedVersionValue = (string)key.GetValue(checkedVersion, string.Empty);
                key.Close();
            }
            catch
            {
                checkedVersionValue = string.Empty;
                if (key != null)
                {
                    key.Close();
                }
            }
        }
        #endregion
    }
}
