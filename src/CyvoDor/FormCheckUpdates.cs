using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml;

namespace CyvoDor
{
    public partial class FormCheckUpdates : Form
    {
        /// <summary>
        /// Serwer proxy.
        /// </summary>
        private WebProxy proxy;

        /// <summary>
        /// Dokument Xml wersjonowania.
        /// </summary>
        private XmlDocument xmlDocument;

        /// <summary>
        /// Czy po naciśnięciu Anuluj zapisać informację, że nie pokazywać więcej?
        /// </summary>
        public bool showDontRemaind;

        /// <summary>
        /// Czy przy kolejnym uruchomieniu aplikacji nie sprawdzać aktualności wersji
        /// sprawdzając bieżącą version.xml na serwerze?
        /// </summary>
        public bool dontCheckUpdates;

        /// <summary>
        /// Adres serwera, z którego pobierana jest informacja o wersjonowaniu.
        /// </summary>
        private string uri = "http://www.vendor.example/Quavelio/version.xml";

        /// <summary>
        /// Wersja bieżąca aplikacji.
        /// </summary>
        private string version = string.Empty;

        /// <summary>
        /// Najnowsza dostępna wersja aplikacji.
        /// </summary>
        private string lastVersion = string.Empty;

        /// <summary>
        /// Najnowsza wersja aplikacji widziana przez użytkownika.
        /// </summary>
        private string lastVersionChecked = string.Empty;

        /// <summary>
        /// Czy pokazywać okno aplikacji?
        /// </summary>
        public bool showCheckUpdates = true;

        /// <summary>
        /// Zakres statusu wersji.
        /// </summary>
        private enum VersionStatus : byte
        {
            Unchecked = 0,
            Old = 1,
            Last = 2,
            Error = 3
        }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public FormCheckUpdates(WebProxy proxy, bool showDontRemaind)
        {
            this.InitializeComponent();
            this.proxy = proxy;
            this.showDontRemaind = showDontRemaind;

            // Domyślnie nie oznaczaj przycisku nie pokazywać informacji o aktualności wersji
            // i wyświetlaj dane o wersjach.
            checkBoxDontRemain.Checked = false;

            // Sprawdź ustawienia rejestru (checkBoxDontRemain).
            ApplicationRegistry applicationRegistry = new ApplicationRegistry();
            applicationRegistry.GetCheckUpdates(out this.dontCheckUpdates);
            checkBoxDontRemain.Checked = this.dontCheckUpdates;

            this.version = Application.ProductVersion;

            // Pobierz ustawienie o wcześniej wyświetlonej najnowszej wersji.
            applicationRegistry.GetLastVersion(out this.lastVersionChecked);

            // Sprawdź wersję bieżącą z najnowszą dostępną.
            if (this.CheckUpdates())
            {
                this.VersionInformation();

                // Pokaż okno, gdy pojawiła się nowa wersja lub gdy ustawienia nie wyłączają komunikatu.
                this.showCheckUpdates = !(this.lastVersion == this.lastVersionChecked) || !this.dontCheckUpdates || !this.showDontRemaind;
            }
            else
            {
                this.VersionInformation();
                this.showCheckUpdates = false;
            }
        }

        /// <summary>
        /// Sprawdza aktualność wersji.
        /// </summary>
        private bool CheckUpdates()
        {
            bool ret = true;

            byte[] buffer = null;
            if (FileIO.FileDownload(this.uri, ref buffer, this.proxy))
            {
                try
                {
                    // Wczytaj otrzymany dokument.
                    this.xmlDocument = new XmlDocument();
                    this.xmlDocument.XmlResolver = null;
                    MemoryStream memoryStream =
                        new MemoryStream(buffer, 0, buffer.Length);
                    memoryStream.Position = 0;
                    this.xmlDocument.Load(memoryStream);
                    memoryStream.Close();

                    // Pobierz informację o najnowszej wersji.
                    XmlNodeList xmlNodeList = this.xmlDocument.GetElementsByTagName("version");
                    this.lastVersion = xmlNodeList[0].InnerText;
                }
                catch
                {
                    ret = false;
                }
            }
            else
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Sprawdza status aktualności wersji.
        /// </summary>
        private VersionStatus ApplicationVersionStatus()
        {
            VersionStatus versionStatus = VersionStatus.Last;

            try
            {
                int ver = Convert.ToInt32(this.version.Replace(".", string.Empty).Trim());
                int last = Convert.ToInt32(this.lastVersion.Replace(".", string.Empty).Trim());
                if (ver > 999 && last > 999)
                {
                    int order = new Version(this.version.Trim()).CompareTo(new Version(this.lastVersion.Trim()));
                    if (order < 0)
                    {
                        versionStatus = VersionStatus.Old;
                    }
                    else if (order > 0)
                    {
                        versionStatus = VersionStatus.Error;
                    }
                }
                else
                {
                    versionStatus = VersionStatus.Unchecked;
                }
            }
            catch
            {
                this.lastVersion = string.Empty;
                versionStatus = VersionStatus.Unchecked;
            }

            return versionStatus;
        }

        /// <summary>
        /// Wyświetla informację o wersji.
        /// </summary>
        private void VersionInformation()
        {
            this.labelApplicationVersionValue.Text = this.version;
                
            if (this.lastVersion == string.Empty)
            {
                this.labelApplicationVersionLastValue.Text = "Brak informacji";
            }
            else
            {
                this.labelApplicationVersionLastValue.Text = this.lastVersion;
            }

            switch (this.ApplicationVersionStatus())
            {
                case VersionStatus.Unchecked: // Nie wykonano.
                    this.labelInformation.Text = "Nie udało się pobrać informacji o aktualności wersji aplikacji.";
                    this.labelInformationContent.Text = "Brak aktywnego połączenia internetowego.\r\nSprawdź powyższe informacje i spróbuj ponownie.";
                    this.checkBoxDontRemain.Visible = this.showDontRemaind;
                    break;
                case VersionStatus.Old: // Stara wersja.
                    this.checkBoxDontRemain.Checked = false;
                    this.labelInformation.Text = "Istnieje nowsza wersja aplikacji TALGOS.Quavelio.";
                    this.labelInformationContent.Text = "Sprawdź na stronie podmiotu, z którego będziesz otrzymywać elektroniczne dokumenty, czy do poprawnej ich weryfikacji nie jest wymagana aktualizacja posiadanej wersji aplikacji.\r\n\r\nInformacje o wymaganej minimalnej wersji aplikacji i jej instalator znajdziesz na stronie podmiotu.";
                    this.checkBoxDontRemain.Visible = this.showDontRemaind;
                    break;
                case VersionStatus.Last: // Ostatnia wersja.
                    this.labelInformation.Text = "Uruchomiono najnowszą wersję aplikacji.";
                    this.labelInformationContent.Text = "Aplikacja nie wymaga aktualizacji.";
                    this.checkBoxDontRemain.Visible = this.showDontRemaind;
                    break;
                case VersionStatus.Error: // Błędna wersja.
                    this.checkBoxDontRemain.Visible = true;
                    this.labelInformation.Text = "Uruchomiono nieprawidłową wersję aplikacji.";
                    this.labelInformationContent.Text = string.Empty;
                    this.dontCheckUpdates = false;
                    this.showCheckUpdates = true;
                    this.checkBoxDontRemain.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Formularz zamykany.
        /// </summary>
        private void FormCheckUpdates_FormClosing(object sender, FormClosingEventArgs e)
        {
            ApplicationRegistry applicationRegistry = new ApplicationRegistry();

            // Zapisz w rejestrze informację o wyborze użytkownika w postaci checkBoxa.
            if (this.showDontRemaind)
            {
                applicationRegistry.SetCheckUpdates(this.checkBoxDontRemain.Checked);
            }
            else
            {
                applicationRegistry.SetCheckUpdates(this.dontCheckUpdates);
            }

            if (this.lastVersion == string.Empty)
            {
                applicationRegistry.SetLastVersion(this.lastVersionChecked);
            }
            else
            {
                applicationRegistry.SetLastVersion(this.lastVersion);
            }
        }

        /// <summary>
        /// Zamyka okno formularza.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
