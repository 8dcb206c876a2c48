/*
 * Modal progress dialog that signs or countersigns one XML file on a background worker and writes
 * the result back to the path it was given. The constructor only stores the settings. Showing the
 * form starts the worker, which gets an RSA provider for the signer's certificate, calls
 * NecydaNiaApi.Sign or Countersign, saves with FileIO.FileXmlWrite and records the outcome in
 * status. Label updates from the worker are marshalled to the UI thread through the
 * refreshProgress delegate. RunWorkerCompleted reads status and either shows success, turning the
 * button into a Close that returns OK, or closes the dialog with Cancel.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using Cryptography2.CSP;
using Cryptography2.XAdES;

namespace CyvoDor
{
    public partial class FormSign : Form
    {
        /// <summary>
        /// Moduł kryptograficzny.
        /// </summary>
        private NecydaNiaApi necydaNiaApi = new NecydaNiaApi();

        /// <summary>
        /// Dokument XML.
        /// </summary>
        private XmlDocument document = new XmlDocument();

        /// <summary>
        /// Podpisywańy plik.
        /// </summary>
        private string file = string.Empty;

        /// <summary>
        /// Informacje o składanym podpisie.
        /// </summary>
        private string signatureInfo = string.Empty;

        /// <summary>
        /// Provider RSA.
        /// </summary>
        private RSACryptoServiceProvider signerRSACryptoServiceProvider;

        /// <summary>
        /// Serwer proxy.
        /// </summary>
        private WebProxy proxy;

        /// <summary>
        /// Certyfikat klucza publicznego.
        /// </summary>
        private X509Certificate2 x509;

        /// <summary>
        /// Referencje.
        /// </summary>
        private ArrayList references;

        /// <summary>
        /// Typ podpisu.
        /// </summary>
        private SignatureType signatureType;

        /// <summary>
        /// Lista NTP Serwerów.
        /// </summary>
        private ArrayList ntpSerwers;

        /// <summary>
        /// Czy składany jest podpis z znacznikiem czasu.
        /// </summary>
        private bool signatureWithTimeStamp;

        /// <summary>
        /// Polityka TSA.
        /// </summary>
        private string tsaPolicy = string.Empty;

        /// <summary>
        /// Adres TSA.
        /// </summary>
        private string tsaAddress = string.Empty;

        /// <summary>
        /// Tryb użycia uwierzytelniania podczas walidacji zapytań HTTP.
        /// </summary>
        private int tsaAuthorize;

        /// <summary>
        /// Certyfikat używany do uwierzytelniania protokołu HTTP w zapytaniach do TSA.
        /// </summary>
        private X509Certificate2 tsaX509Authorizing;

        /// <summary>
        /// Zastosować serwer proxy podczas żądania TSA?
        /// </summary>
        private bool tsaUseProxy;

        /// <summary>
        /// Status procesu składania podpisu (niezbędny do wyswietlenia błędu).
        /// </summary>
        private SignProcessStatus status;

        /// <summary>
        /// Delegat statusu przetwarzania.
        /// </summary>
        /// <param name="status">Status.</param>
        /// <param name="signed">Ilość złożonych podpisów.</param>
        /// <param name="timestamped">Ilość złożonych znaczników czasu.</param>
        private delegate void RefreshProgress(string status, int signed, int timestamped);

        /// <summary>
        /// Delegat statusu składania podpisu.
        /// </summary>
        private RefreshProgress refreshProgress;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public FormSign(X509Certificate2 x509, string file, ArrayList references, SignatureType signatureType, ArrayList ntpSerwers, WebProxy proxy, bool timeStamp, string tsaPolicy, string tsaAddress, int tsaAuthorize, X509Certificate2 tsaX509Authorizing, bool tsaUseProxy)
        {
            // Designer controls must exist before anything else; the remaining arguments are only
            // stored here and are used on the worker thread once the form is shown.
            this.InitializeComponent();
            this.x509 = x509;
            this.file = file;
            this.references = references;
            this.signatureType = signatureType;
            this.ntpSerwers = ntpSerwers;
            this.signatureWithTimeStamp = timeStamp;
            this.proxy = proxy;
            this.tsaPolicy = tsaPolicy;
            this.tsaAddress = tsaAddress;
            this.tsaAuthorize = tsaAuthorize;
            this.tsaX509Authorizing = tsaX509Authorizing;
            this.tsaUseProxy = tsaUseProxy;

            // Countersignature gets its own status text; every other SignatureType is reported as
            // an ordinary signature.
            this.signatureInfo = (this.signatureType != SignatureType.Countersignature) ? "Składanie podpisu" : "Składanie kontrasygnaty";

            // Kept in a field so the worker thread can marshal OnRefreshProgress to the UI thread
            // through BeginInvoke.
            this.refreshProgress = new RefreshProgress(OnRefreshProgress);
        }

        /// <summary>
        /// Pokazano formularz.
        /// </summary>
        private void FormSign_Shown(object sender, EventArgs e)
        {
            this.labelStatus.Text = "Inicjowanie bezpiecznego środowiska...";
            this.labelSignsCount.Text = "0";
            // Time-stamp label and counter are visible only when a time stamp was requested.
            this.labelTimeStamps.Visible = signatureWithTimeStamp;
            this.labelTimeStampsCount.Text = "0";
            this.labelTimeStampsCount.Visible = signatureWithTimeStamp;

            this.progressBarSign.Value = this.progressBarSign.Minimum;
            // Work starts from Shown rather than from the constructor, so the dialog is already on
            // screen while the key is obtained and the network calls run.
            this.backgroundWorkerSign.RunWorkerAsync();
        }

        /// <summary>
        /// Naciśnięto przycisk Anuluj.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Cancellation is only a request: the worker acts on it at its CancellationPending
            // checks, and the signing call itself is not interrupted.
            this.backgroundWorkerSign.CancelAsync();
            this.Close();
        }

        /// <summary>
        /// Odświeża postęp przetwarzania.
        /// </summary>
        private void OnRefreshProgress(string status, int signed, int timestamped)
        {
            // Runs on the UI thread, either through BeginInvoke from the worker or directly from
            // RunWorkerCompleted.
            this.labelStatus.Text = status;
            this.labelSignsCount.Text = string.Format("{0}", signed);
            this.labelTimeStampsCount.Text = string.Format("{0}", timestamped);
        }

        /// <summary>
        /// Wykonuje operację asynchronicznie.
        /// </summary>
        private void backgroundWorkerSign_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Inicjowanie bezpiecznego środowiska.
                this.signerRSACryptoServiceProvider = RSACSP.GetRSACSP(x509, System.IntPtr.Zero, null);

                // First cancellation point, after the provider was obtained; returning here skips
                // signing and saving entirely.
                if (this.backgroundWorkerSign.CancellationPending)
                {
                    return;
                }

                // Składanie podpisu.
                IAsyncResult result = this.BeginInvoke(this.refreshProgress, new object[] { this.signatureInfo, 0, 0 });
                // WaitOne with -1 has no timeout, so the worker waits until the UI thread has run
                // OnRefreshProgress and the status text is on screen before the long signing call
                // starts.
                while (result.IsCompleted == false)
                {
                    Application.DoEvents();
                    result.AsyncWaitHandle.WaitOne(-1, false);
                }

                if (this.signatureType != SignatureType.Countersignature)
                {
                    // Both branches pass the same arguments; document is passed by ref so the API
                    // can replace it with the signed XML, and the returned status decides
                    // everything that follows.
                    this.status = this.necydaNiaApi.Sign(ref this.document, this.file, this.x509,
                        this.signerRSACryptoServiceProvider, this.signatureType, this.references, this.ntpSerwers,
                        this.signatureWithTimeStamp, this.proxy, this.tsaPolicy, this.tsaAddress,
                        this.tsaAuthorize, this.tsaX509Authorizing, this.tsaUseProxy);
                }
                else
                {
                    this.status = this.necydaNiaApi.Countersign(ref this.document, this.file, this.x509,
                        this.signerRSACryptoServiceProvider, this.signatureType, this.references, this.ntpSerwers,
                        this.signatureWithTimeStamp, this.proxy, this.tsaPolicy, this.tsaAddress,
                        this.tsaAuthorize, this.tsaX509Authorizing, this.tsaUseProxy);
                }

                // A cancel requested during signing abandons the result before anything is written
                // to disk.
                if (this.backgroundWorkerSign.CancellationPending) return;

                // Zapis na dysku.
                if (this.status == SignProcessStatus.Valid)
                {
                    // Saving happens only on a Valid result; a failed write turns status into
                    // SaveDocumentFailt, so the error branch below reports it.
                    if (FileIO.FileXmlWrite(this.document, this.file) == false)
                    {
                        this.status = SignProcessStatus.SaveDocumentFailt;
                    }

                    if (this.backgroundWorkerSign.CancellationPending) return;
                }

                // Any non-Valid status, whether from the API or from the write, is shown to the
                // user, and the dialog is then closed through the Cancel handler on the UI thread.
                if (this.status != SignProcessStatus.Valid)
                {
                    MessageBox.Show(Signature.StatusFriendlyName(status, this.file), "Błąd podpisywania", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    this.Invoke(new EventHandler(this.buttonCancel_Click), new object[] { sender, e });
                }

                if (backgroundWorkerSign.CancellationPending)
                {
                    backgroundWorkerSign.CancelAsync();
                    return;
                }
            }
            catch
            {
                // Any exception ends up here. A non-null provider means it was thrown after the
                // provider was obtained and is reported as SignFailt; otherwise it is reported as
                // GetCspHandlerFailt.
                this.status = this.signerRSACryptoServiceProvider != null ? SignProcessStatus.SignFailt : SignProcessStatus.GetCspHandlerFailt;
                MessageBox.Show(Signature.StatusFriendlyName(status, this.file), "Błąd podpisywania", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                this.Invoke(new EventHandler(this.buttonCancel_Click), new object[] { sender, e });
            }
        }

        /// <summary>
        /// Konwersja ukończona.
        /// </summary>
        private void backgroundWorkerSign_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // status was set on the worker; Valid here means both signing and saving succeeded.
            if (this.status == SignProcessStatus.Valid)
            {
                // Counters show one signature and, if one was requested, one time stamp; they
                // follow the request, not a count taken from the document.
                this.OnRefreshProgress("", 1, this.signatureWithTimeStamp ? 1 : 0);
                this.progressBarSign.Style = ProgressBarStyle.Blocks;
                this.progressBarSign.Value = this.progressBarSign.Maximum;
                this.labelStatus.Text = "Składanie podpisu zakończone pomyślnie";
                // Turning the button into Close with an OK result lets the caller tell success
                // from cancellation through the dialog result.
                this.buttonCancel.DialogResult = DialogResult.OK;
                this.buttonCancel.Text = "Zamknij";
            }
            else
            {
                // Any non-Valid outcome closes the dialog with a Cancel result.
                this.buttonCancel.DialogResult = DialogResult.Cancel;
                this.Close();
            }
        }
    }
}
