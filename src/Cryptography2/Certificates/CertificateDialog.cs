/*
 * Shows one certificate in a two-tab Windows Forms dialog: a general summary, and a details page
 * with the certification path and a list of fields and extensions. Each constructor builds an
 * X509Chain for the certificate with revocation checking off. The two constructors that take a
 * validation time leave verification on, while the one-argument constructor turns it off. On Load
 * the summary labels are filled, the chain becomes a nested tree from top certificate down to the
 * shown one, and eight empty standard-field rows are created. Selecting a tree node fills those
 * rows and appends that certificate's extension, status, thumbprint and friendly-name rows;
 * selecting a row shows its Tag text in the value box.
 */
using System;

using System.Drawing;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Cryptography2.CRLs;

namespace Cryptography2.Certificates
{
    /// <summary>
    /// Okno dialogowe wyświetlające szczegóły certyfikatu.
    /// </summary>
    public class CertificateDialog : Form
    {
        /// <summary>
        /// Wymagana zmienna projektanta.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private ListView listViewCertificateDetails;
        private ColumnHeader columnHeaderDetailName;
        private ColumnHeader columnHeaderDetailValue;
        private ImageList imageList;
        private RichTextBox richTextBoxCertificateDetailValue;
        private TabPage tabPageDetails;
        private Label labelCertificateDetailValue;
        private Label labelCertificateDetails;
        private TabControl tabControlCertificate;
        private TabPage tabPageGeneral;
        private Label labelCertificateValidToValue;
        private Label labelCertificateValidFromValue;
        private Label labelCertificateValidTo;
        private Label labelCertificateValidFrom;
        private PictureBox pictureBoxCertificate;
        private Label labelCertificateSerial;
        private Label labelCertificateSerialValue;
        private Label labelCertificateIssuer;
        private Label labelCertificateSubject;
        private Label labelCertificateFriendlyName;
        private Label labelCertificateIssuerValue;
        private Label labelCertificateSubjectValue;
        private Label labelCertificateFriendlyNameValue;
        private Label labelCertificateType;
        private Button buttonCancel;
        private ToolTip toolTip;
        private TreeView treeViewChain;
        private Label labelCertificatePath;
        private PictureBox pictureBoxStatus;
        /// <summary>
        /// Font the value box starts with, captured in each constructor and restored for every row
        /// except the public key row.
        /// </summary>
        private Font defaultFont;
        /// <summary>
        /// Fixed-width face used in the value box only for the row at list index 3, the public key,
        /// whose Tag holds the formatted encoded key.
        /// </summary>
        private Font monospacedFont = new Font("Courier New", 9);
        private Certificate certificate;
        /// <summary>
        /// Built in the constructor and read in Load and the tree handlers; element 0 is the
        /// displayed certificate and the last element becomes the tree root.
        /// </summary>
        private X509Chain x509Chain;
        /// <summary>
        /// Set only by the extra-store constructor, along with the CRL collection below.
        /// </summary>
        private X509Certificate2Collection certificatesExtraStore;
        /// <summary>
        /// A non-null value makes Load verify each element against the extra collections; null
        /// makes it use the named CRL store.
        /// </summary>
        private CRLCollection crlsExtraStore;
        /// <summary>
        /// Left at its default by the one-argument constructor, where it is never used because
        /// verification is off.
        /// </summary>
        private DateTime validationTime;
        /// <summary>
        /// Store name and location passed to verification only when no extra CRL collection was
        /// given.
        /// </summary>
        private StoreName crlsStoreName;
        private StoreLocation crlsStoreLocation;
        /// <summary>
        /// True unless the one-argument constructor cleared it; it decides whether Load verifies
        /// chain elements and picks status icons, and whether a status row is listed.
        /// </summary>
        private bool verify = true;

        /// <summary>
        /// Zwalnia wszelkie używane zasoby.
        /// </summary>
        /// <param name="disposing">
        /// Parametr disposing ma wartość true, jeżeli używane zarządzane zasoby
        /// powinny zostać zwolnione; false jeżeli nie.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The image list and tooltip were created with this container, so disposing it
            // releases both.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Inicjalizuje interfejs formularza.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ListViewGroup listViewGroupX509Fields = new ListViewGroup("Pola standardowe", HorizontalAlignment.Left);
            ListViewGroup listViewGroupX509CriticalExtensions = new ListViewGroup("Rozszerzenia krytyczne", HorizontalAlignment.Left);
            ListViewGroup listViewGroupX509NotCriticalExtension = new ListViewGroup("Rozszerzenia niekrytyczne", HorizontalAlignment.Left);
            ListViewGroup listViewGroupProperties = new ListViewGroup("Właściwości", HorizontalAlignment.Left);
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CertificateDialog));
            this.listViewCertificateDetails = new System.Windows.Forms.ListView();
            this.columnHeaderDetailName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderDetailValue = new System.Windows.Forms.ColumnHeader();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.richTextBoxCertificateDetailValue = new System.Windows.Forms.RichTextBox();
            this.tabPageDetails = new System.Windows.Forms.TabPage();
            this.treeViewChain = new System.Windows.Forms.TreeView();
            this.labelCertificatePath = new System.Windows.Forms.Label();
            this.labelCertificateDetailValue = new System.Windows.Forms.Label();
            this.labelCertificateDetails = new System.Windows.Forms.Label();
            this.tabControlCertificate = new System.Windows.Forms.TabControl();
            this.tabPageGeneral = new System.Windows.Forms.TabPage();
            this.pictureBoxStatus = new System.Windows.Forms.PictureBox();
            this.labelCertificateValidToValue = new System.Windows.Forms.Label();
            this.labelCertificateValidFromValue = new System.Windows.Forms.Label();
            this.labelCertificateValidTo = new System.Windows.Forms.Label();
            this.labelCertificateValidFrom = new System.Windows.Forms.Label();
            this.labelCertificateSerial = new System.Windows.Forms.Label();
            this.labelCertificateSerialValue = new System.Windows.Forms.Label();
            this.labelCertificateIssuer = new System.Windows.Forms.Label();
            this.labelCertificateSubject = new System.Windows.Forms.Label();
            this.labelCertificateFriendlyName = new System.Windows.Forms.Label();
            this.labelCertificateIssuerValue = new System.Windows.Forms.Label();
            this.labelCertificateSubjectValue = new System.Windows.Forms.Label();
            this.labelCertificateFriendlyNameValue = new System.Windows.Forms.Label();
            this.labelCertificateType = new System.Windows.Forms.Label();
            this.pictureBoxCertificate = new System.Windows.Forms.PictureBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.tabPageDetails.SuspendLayout();
            this.tabControlCertificate.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCertificate)).BeginInit();
            this.SuspendLayout();
            // 
            // listViewCertificateDetails
            // 
            this.listViewCertificateDetails.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderDetailName,
            this.columnHeaderDetailValue});
            this.listViewCertificateDetails.FullRowSelect = true;
            listViewGroupX509Fields.Header = "Pola standardowe";
            listViewGroupX509Fields.Name = "listViewGroupX509Fields";
            listViewGroupX509CriticalExtensions.Header = "Rozszerzenia krytyczne";
            listViewGroupX509CriticalExtensions.Name = "listViewGroupX509CriticalExtensions";
            listViewGroupX509NotCriticalExtension.Header = "Rozszerzenia niekrytyczne";
            listViewGroupX509NotCriticalExtension.Name = "listViewGroupX509NotCriticalExtension";
            listViewGroupProperties.Header = "Właściwości";
            listViewGroupProperties.Name = "listViewGroupProperties";
            this.listViewCertificateDetails.Groups.AddRange(new System.Windows.Forms.ListViewGroup[] {
            listViewGroupX509Fields,
            listViewGroupX509CriticalExtensions,
            listViewGroupX509NotCriticalExtension,
            listViewGroupProperties});
            this.listViewCertificateDetails.HideSelection = false;
            this.listViewCertificateDetails.Location = new System.Drawing.Point(15, 152);
            this.listViewCertificateDetails.MultiSelect = false;
            this.listViewCertificateDetails.Name = "listViewCertificateDetails";
            this.listViewCertificateDetails.Size = new System.Drawing.Size(396, 199);
            this.listViewCertificateDetails.SmallImageList = this.imageList;
            this.listViewCertificateDetails.TabIndex = 3;
            this.listViewCertificateDetails.UseCompatibleStateImageBehavior = false;
            this.listViewCertificateDetails.View = System.Windows.Forms.View.Details;
            this.listViewCertificateDetails.SelectedIndexChanged += new System.EventHandler(this.listViewCertificateDetails_SelectedIndexChanged);
            // 
            // columnHeaderDetailName
            // 
            this.columnHeaderDetailName.Text = "Nazwa";
            this.columnHeaderDetailName.Width = 186;
            // 
            // columnHeaderDetailValue
            // 
            this.columnHeaderDetailValue.Text = "Wartość";
            this.columnHeaderDetailValue.Width = 186;
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "x509 Field.png");
            this.imageList.Images.SetKeyName(1, "x509 Critical.png");
            this.imageList.Images.SetKeyName(2, "x509 Non Critical.png");
            this.imageList.Images.SetKeyName(3, "x509 fingerprint.png");
            // 
            // richTextBoxCertificateDetailValue
            // 
            this.richTextBoxCertificateDetailValue.BackColor = System.Drawing.SystemColors.Window;
            this.richTextBoxCertificateDetailValue.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.richTextBoxCertificateDetailValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)238)); this.richTextBoxCertificateDetailValue.Location = new System.Drawing.Point(15, 379);
            this.richTextBoxCertificateDetailValue.Name = "richTextBoxCertificateDetailValue";
            this.richTextBoxCertificateDetailValue.ReadOnly = true;
            this.richTextBoxCertificateDetailValue.Size = new System.Drawing.Size(396, 97);
            this.richTextBoxCertificateDetailValue.TabIndex = 5;
            this.richTextBoxCertificateDetailValue.Text = "";
            // 
            // tabPageDetails
            // 
            this.tabPageDetails.Controls.Add(this.treeViewChain);
            this.tabPageDetails.Controls.Add(this.labelCertificatePath);
            this.tabPageDetails.Controls.Add(this.richTextBoxCertificateDetailValue);
            this.tabPageDetails.Controls.Add(this.labelCertificateDetailValue);
            this.tabPageDetails.Controls.Add(this.listViewCertificateDetails);
            this.tabPageDetails.Controls.Add(this.labelCertificateDetails);
            this.tabPageDetails.Location = new System.Drawing.Point(4, 22);
            this.tabPageDetails.Name = "tabPageDetails";
            this.tabPageDetails.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageDetails.Size = new System.Drawing.Size(428, 493);
            this.tabPageDetails.TabIndex = 1;
            this.tabPageDetails.Text = "Szczegóły";
            this.tabPageDetails.UseVisualStyleBackColor = true;
            // 
            // treeViewChain
            // 
            this.treeViewChain.HideSelection = false;
            this.treeViewChain.ImageIndex = 0;
            this.treeViewChain.ImageList = this.imageList;
            this.treeViewChain.Location = new System.Drawing.Point(15, 27);
            this.treeViewChain.Name = "treeViewChain";
            this.treeViewChain.SelectedImageIndex = 2;
            this.treeViewChain.ShowPlusMinus = false;
            this.treeViewChain.ShowRootLines = false;
            this.treeViewChain.Size = new System.Drawing.Size(396, 97);
            this.treeViewChain.StateImageList = this.imageList;
            this.treeViewChain.TabIndex = 1;
            this.treeViewChain.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.treeViewChain_AfterCollapse);
            this.treeViewChain.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewChain_AfterSelect);
            // 
            // labelCertificatePath
            // 
            this.labelCertificatePath.AutoSize = true;
            this.labelCertificatePath.Location = new System.Drawing.Point(12, 10);
            this.labelCertificatePath.Name = "labelCertificatePath";
            this.labelCertificatePath.Size = new System.Drawing.Size(98, 13);
            this.labelCertificatePath.TabIndex = 0;
            this.labelCertificatePath.Text = "Ścieżka certyfikacji";
            // 
            // labelCertificateDetailValue
            // 
            this.labelCertificateDetailValue.AutoSize = true;
            this.labelCertificateDetailValue.Location = new System.Drawing.Point(12, 362);
            this.labelCertificateDetailValue.Name = "labelCertificateDetailValue";
            this.labelCertificateDetailValue.Size = new System.Drawing.Size(47, 13);
            this.labelCertificateDetailValue.TabIndex = 4;
            this.labelCertificateDetailValue.Text = "Wartość";
            // 
            // labelCertificateDetails
            // 
            this.labelCertificateDetails.AutoSize = true;
            this.labelCertificateDetails.Location = new System.Drawing.Point(12, 135);
            this.labelCertificateDetails.Name = "labelCertificateDetails";
            this.labelCertificateDetails.Size = new System.Drawing.Size(94, 13);
            this.labelCertificateDetails.TabIndex = 2;
            this.labelCertificateDetails.Text = "Pola i rozszerzenia";
            // 
            // tabControlCertificate
            // 
            this.tabControlCertificate.Controls.Add(this.tabPageGeneral);
            this.tabControlCertificate.Controls.Add(this.tabPageDetails);
            this.tabControlCertificate.Location = new System.Drawing.Point(6, 7);
            this.tabControlCertificate.Name = "tabControlCertificate";
            this.tabControlCertificate.SelectedIndex = 0;
            this.tabControlCertificate.Size = new System.Drawing.Size(436, 519);
            this.tabControlCertificate.TabIndex = 1;
            // 
            // tabPageGeneral
            // 
            this.tabPageGeneral.Controls.Add(this.pictureBoxStatus);
            this.tabPageGeneral.Controls.Add(this.labelCertificateValidToValue);
            this.tabPageGeneral.Controls.Add(this.labelCertificateValidFromValue);
            this.tabPageGeneral.Controls.Add(this.labelCertificateValidTo);
            this.tabPageGeneral.Controls.Add(this.labelCertificateValidFrom);
            this.tabPageGeneral.Controls.Add(this.labelCertificateSerial);
            this.tabPageGeneral.Controls.Add(this.labelCertificateSerialValue);
            this.tabPageGeneral.Controls.Add(this.labelCertificateIssuer);
            this.tabPageGeneral.Controls.Add(this.labelCertificateSubject);
            this.tabPageGeneral.Controls.Add(this.labelCertificateFriendlyName);
            this.tabPageGeneral.Controls.Add(this.labelCertificateIssuerValue);
            this.tabPageGeneral.Controls.Add(this.labelCertificateSubjectValue);
            this.tabPageGeneral.Controls.Add(this.labelCertificateFriendlyNameValue);
            this.tabPageGeneral.Controls.Add(this.labelCertificateType);
            this.tabPageGeneral.Controls.Add(this.pictureBoxCertificate);
            this.tabPageGeneral.Location = new System.Drawing.Point(4, 22);
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageGeneral.Size = new System.Drawing.Size(428, 493);
            this.tabPageGeneral.TabIndex = 0;
            this.tabPageGeneral.Text = "Ogólne";
            this.tabPageGeneral.UseVisualStyleBackColor = true;
            // 
            // pictureBoxStatus
            // 
            this.pictureBoxStatus.BackColor = System.Drawing.SystemColors.Control;
            this.pictureBoxStatus.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxStatus.Image")));
            this.pictureBoxStatus.Location = new System.Drawing.Point(43, 95);
            this.pictureBoxStatus.Name = "pictureBoxStatus";
            this.pictureBoxStatus.Size = new System.Drawing.Size(12, 12);
            this.pictureBoxStatus.TabIndex = 13;
            this.pictureBoxStatus.TabStop = false;
            // 
            // labelCertificateValidToValue
            // 
            this.labelCertificateValidToValue.AutoSize = true;
            this.labelCertificateValidToValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)238));
            this.labelCertificateValidToValue.Location = new System.Drawing.Point(225, 344);
            this.labelCertificateValidToValue.Name = "labelCertificateValidToValue";
            this.labelCertificateValidToValue.Size = new System.Drawing.Size(55, 13);
            this.labelCertificateValidToValue.TabIndex = 10;
            this.labelCertificateValidToValue.Text = "Ważny do";
            // 
            // labelCertificateValidFromValue
            // 
            this.labelCertificateValidFromValue.AutoSize = true;
            this.labelCertificateValidFromValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)238));
            this.labelCertificateValidFromValue.Location = new System.Drawing.Point(90, 344);
            this.labelCertificateValidFromValue.Name = "labelCertificateValidFromValue";
            this.labelCertificateValidFromValue.Size = new System.Drawing.Size(55, 13);
            this.labelCertificateValidFromValue.TabIndex = 8;
            this.labelCertificateValidFromValue.Text = "Ważny od";
            // 
            // labelCertificateValidTo
            // 
            this.labelCertificateValidTo.AutoSize = true;
            this.labelCertificateValidTo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)238));
            this.labelCertificateValidTo.Location = new System.Drawing.Point(201, 344);
            this.labelCertificateValidTo.Name = "labelCertificateValidTo";
            this.labelCertificateValidTo.Size = new System.Drawing.Size(21, 13);
            this.labelCertificateValidTo.TabIndex = 9;
            this.labelCertificateValidTo.Text = "do";
            // 
            // labelCertificateValidFrom
            // 
            this.labelCertificateValidFrom.AutoSize = true;
            this.labelCertificateValidFrom.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)238));
            this.labelCertificateValidFrom.Location = new System.Drawing.Point(24, 344);
            this.labelCertificateValidFrom.Name = "labelCertificateValidFrom";
            this.labelCertificateValidFrom.Size = new System.Drawing.Size(63, 13);
            this.labelCertificateValidFrom.TabIndex = 7;
            this.labelCertificateValidFrom.Text = "Ważny od";
            // 
            // labelCertificateSerial
            // 
            this.labelCertificateSerial.AutoSize = true;
            this.labelCertificateSerial.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)238));
            this.labelCertificateSerial.Location = new System.Drawing.Point(24, 143);
            this.labelCertificateSerial.Name = "labelCertificateSerial";
            this.labelCertificateSerial.Size = new System.Drawing.Size(86, 13);
            this.labelCertificateSerial.TabIndex = 1;
            this.labelCertificateSerial.Text = "Numer seryjny";
            // 
            // labelCertificateSerialValue
            // 
            this.labelCertificateSerialValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)238));
            this.labelCertificateSerialValue.Location = new System.Drawing.Point(44, 160);
            this.labelCertificateSerialValue.Name = "labelCertificateSerialValue";
            this.labelCertificateSerialValue.Size = new System.Drawing.Size(358, 42);
            this.labelCertificateSerialValue.TabIndex = 2;
            this.labelCertificateSerialValue.Text = "Numer seryjny";
            // 
            // labelCertificateIssuer
            // 
            this.labelCertificateIssuer.AutoSize = true;
            this.labelCertificateIssuer.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)238));
            this.labelCertificateIssuer.Location = new System.Drawing.Point(24, 210);
            this.labelCertificateIssuer.Name = "labelCertificateIssuer";
            this.labelCertificateIssuer.Size = new System.Drawing.Size(62, 13);
            this.labelCertificateIssuer.TabIndex = 3;
            this.labelCertificateIssuer.Text = "Wydawca";
            // 
            // labelCertificateSubject
            // 
            this.labelCertificateSubject.AutoSize = true;
            this.labelCertificateSubject.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)238));
            this.labelCertificateSubject.Location = new System.Drawing.Point(24, 277);
            this.labelCertificateSubject.Name = "labelCertificateSubject";
            this.labelCertificateSubject.Size = new System.Drawing.Size(67, 13);
            this.labelCertificateSubject.TabIndex = 5;
            this.labelCertificateSubject.Text = "Właściciel";
            // 
            // labelCertificateFriendlyName
            // 
            this.labelCertificateFriendlyName.AutoSize = true;
            this.labelCertificateFriendlyName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)238));
            this.labelCertificateFriendlyName.Location = new System.Drawing.Point(24, 366);
            this.labelCertificateFriendlyName.Name = "labelCertificateFriendlyName";
            this.labelCertificateFriendlyName.Size = new System.Drawing.Size(101, 13);
            this.labelCertificateFriendlyName.TabIndex = 11;
            this.labelCertificateFriendlyName.Text = "Przyjazna nazwa";
            // 
            // labelCertificateIssuerValue
            // 
            this.labelCertificateIssuerValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)238));
            this.labelCertificateIssuerValue.Location = new System.Drawing.Point(44, 227);
            this.labelCertificateIssuerValue.Name = "labelCertificateIssuerValue";
            this.labelCertificateIssuerValue.Size = new System.Drawing.Size(358, 42);
            this.labelCertificateIssuerValue.TabIndex = 4;
            this.labelCertificateIssuerValue.Text = "Wydawca";
            // 
            // labelCertificateSubjectValue
            // 
            this.labelCertificateSubjectValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)238));
            this.labelCertificateSubjectValue.Location = new System.Drawing.Point(44, 294);
            this.labelCertificateSubjectValue.Name = "labelCertificateSubjectValue";
            this.labelCertificateSubjectValue.Size = new System.Drawing.Size(358, 42);
            this.labelCertificateSubjectValue.TabIndex = 6;
            this.labelCertificateSubjectValue.Text = "Właściciel";
            // 
            // labelCertificateFriendlyNameValue
            // 
            this.labelCertificateFriendlyNameValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)238));
            this.labelCertificateFriendlyNameValue.Location = new System.Drawing.Point(44, 383);
            this.labelCertificateFriendlyNameValue.Name = "labelCertificateFriendlyNameValue";
            this.labelCertificateFriendlyNameValue.Size = new System.Drawing.Size(358, 42);
            this.labelCertificateFriendlyNameValue.TabIndex = 12;
            this.labelCertificateFriendlyNameValue.Text = "Przyjazna nazwa";
            // 
            // labelCertificateType
            // 
            this.labelCertificateType.AutoSize = true;
            this.labelCertificateType.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)238));
            this.labelCertificateType.Location = new System.Drawing.Point(172, 107);
            this.labelCertificateType.Name = "labelCertificateType";
            this.labelCertificateType.Size = new System.Drawing.Size(61, 13);
            this.labelCertificateType.TabIndex = 0;
            this.labelCertificateType.Text = "Certyfikat";
            // 
            // pictureBoxCertificate
            // 
            this.pictureBoxCertificate.BackColor = System.Drawing.Color.Transparent;
            this.pictureBoxCertificate.Image = CyvoDor.Properties.Resources.Certificate;
            this.pictureBoxCertificate.Location = new System.Drawing.Point(27, 27);
            this.pictureBoxCertificate.Name = "pictureBoxCertificate";
            this.pictureBoxCertificate.Size = new System.Drawing.Size(124, 105);
            this.pictureBoxCertificate.TabIndex = 5;
            this.pictureBoxCertificate.TabStop = false;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(359, 532);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 0;
            this.buttonCancel.Text = "Zamknij";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // CertificateDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(447, 567);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.tabControlCertificate);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CertificateDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Certyfikat";
            this.Load += new System.EventHandler(this.FormCertificate_Load);
            this.tabPageDetails.ResumeLayout(false);
            this.tabPageDetails.PerformLayout();
            this.tabControlCertificate.ResumeLayout(false);
            this.tabPageGeneral.ResumeLayout(false);
            this.tabPageGeneral.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCertificate)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Tworzy nową instancję okna dialogowego wyświetlającego certyfikat.
        /// </summary>
        /// <param name="certificate">Wyświetlany certyfikat.</param>
        public CertificateDialog(Certificate certificate)
        {
            InitializeComponent();
            // Without verification, Load shows every element with the not-verified icon and lists
            // no status row.
            this.verify = false;
            this.defaultFont = this.richTextBoxCertificateDetailValue.Font;
            this.certificate = certificate;
            this.x509Chain = new System.Security.Cryptography.X509Certificates.X509Chain();
            // The chain is built without revocation checks; in the verifying constructors each
            // element's status comes later from Certificate.Verify with the CRL arguments.
            this.x509Chain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck;
            this.x509Chain.Build(this.certificate);
            // Appended after the four designer images, giving six; Load picks icons by counting
            // from the end, so Count-2 = 4 is the not-verified icon. The add order must match.
            this.imageList.Images.Add(CyvoDor.Properties.Resources.Certificate_not_verified);
            this.imageList.Images.Add(CyvoDor.Properties.Resources.Certificate_icon_valid);
        }

        /// <summary>
        /// Tworzy nową instancję okna dialogowego wyświetlającego certyfikat.
        /// </summary>
        /// <param name="crlsStoreName">Nazwa magazynu list CRL używana przy weryfikacji.</param>
        /// <param name="crlsStoreLocation">Lokalizacja magazynu list CRL używana przy weryfikacji.</param>
        /// <param name="certificate">Weryfikowany certyfikat.</param>
        /// <param name="validationTime">Czas weryfikacji certyfikatu.</param>
        public CertificateDialog(StoreName crlsStoreName, StoreLocation crlsStoreLocation, Certificate certificate, DateTime validationTime)
        {
            InitializeComponent();
            this.crlsStoreName = crlsStoreName;
            this.crlsStoreLocation = crlsStoreLocation;
            this.defaultFont = this.richTextBoxCertificateDetailValue.Font;
            this.certificate = certificate;
            this.validationTime = validationTime;
            this.x509Chain = new System.Security.Cryptography.X509Certificates.X509Chain();
            this.x509Chain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck;
            // Chain time checks are judged at the given moment instead of the current time.
            this.x509Chain.ChainPolicy.VerificationTime = validationTime;
            this.x509Chain.Build(this.certificate);
            // Appended after the four designer images, giving seven: Count-3 = 4 is valid, Count-2
            // = 5 is incomplete and Count-1 = 6 is not valid, which is the order Load relies on.
            this.imageList.Images.Add(CyvoDor.Properties.Resources.Certificate_icon_valid);
            this.imageList.Images.Add(CyvoDor.Properties.Resources.Certificate_icon_incomplete);
            this.imageList.Images.Add(CyvoDor.Properties.Resources.Certificate_icon_not_valid);
        }

        /// <summary>
        /// Tworzy nową instancję okna weryfikującego prezentowany certyfikat.
        /// </summary>
        /// <param name="certificatesExtraStore">Dodatkowe certyfikaty użyte podczas weryfikacji.</param>
        /// <param name="crlsExtraStore">Dodatkowe listy unieważnionych certyfikatów.</param>
        /// <param name="certificate">Weryfikowany certyfikat.</param>
        /// <param name="validationTime">Czas weryfikacji certyfikatu.</param>
        public CertificateDialog(X509Certificate2Collection certificatesExtraStore, CRLCollection crlsExtraStore, Certificate certificate, DateTime validationTime)
        {
            InitializeComponent();
            this.defaultFont = this.richTextBoxCertificateDetailValue.Font;
            this.certificatesExtraStore = certificatesExtraStore;
            this.crlsExtraStore = crlsExtraStore;
            this.certificate = certificate;
            this.validationTime = validationTime;
            this.x509Chain = new X509Chain();
            this.x509Chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            this.x509Chain.ChainPolicy.VerificationTime = validationTime;

            //Tworzenie kolekcji dodatkowych certyfikatów.
            X509Certificate2 extraCertificate;            
            // Extra certificates are copied into the chain policy's ExtraStore so the chain can be
            // built through certificates that are not in the system stores.
            X509Certificate2Enumerator x509Certificate2CollectionEnumerator = this.certificatesExtraStore.GetEnumerator();
            //Kopiuje dodatkowe certyfikaty do kolekcji ExtraStore polityki łańcucha.
            while (x509Certificate2CollectionEnumerator.MoveNext())
            {
                extraCertificate = x509Certificate2CollectionEnumerator.Current;
                this.x509Chain.ChainPolicy.ExtraStore.Add(extraCertificate);
            }

            //Tworzenie łańcucha certyfikatów.
            Chain.Build(ref this.x509Chain, this.certificate);

            // Same three-icon order as the store-based constructor, so Load's end-relative indices
            // hold.
            this.imageList.Images.Add(CyvoDor.Properties.Resources.Certificate_icon_valid);
            this.imageList.Images.Add(CyvoDor.Properties.Resources.Certificate_icon_incomplete);
            this.imageList.Images.Add(CyvoDor.Properties.Resources.Certificate_icon_not_valid);
        }

        /// <summary>
        /// Dodaje właściwość certyfikatu do listy.
        /// </summary>
        /// <param name="name">Nazwa dodawanej właściwości.</param>
        /// <param name="value">Wartość dodawanej właściwości.</param>
        /// <param name="tag">Zawartość pola Tag dodawanej właściwości.</param>
        /// <param name="groupIndex">Indeks grupy dodawanej właściwości.</param>
        private void AddCertificatePropertyToList(string name, string value, string tag, int groupIndex)
        {
            // The group index also serves as the image index, because the first four designer
            // images match the four groups in order: field, critical, non-critical, properties.
            ListViewItem listViewItem = new ListViewItem(name);
            listViewItem.SubItems.Add(value);
            listViewItem.Tag = tag;
            listViewItem.ImageIndex = groupIndex;
            listViewItem.Group = this.listViewCertificateDetails.Groups[groupIndex];
            this.listViewCertificateDetails.Items.Add(listViewItem);
        }

        /// <summary>
        /// Aktualizuje właściwość certyfikatu.
        /// </summary>
        /// <param name="value">Nowa wartość właściwości.</param>
        /// <param name="tag">Zawartość pola Tag właściwości.</param>
        /// <param name="index">Pozycja w liście właściwości.</param>
        private void UpdateCertificateProperty(string value, string tag, int index)
        {
            // The index counts only within group 0, which holds the eight rows Load adds first.
            // Rows appended to groups 1 to 3 never shift these positions.
            this.listViewCertificateDetails.Groups[0].Items[index].SubItems[1].Text = value;
            this.listViewCertificateDetails.Groups[0].Items[index].Tag = tag;
        }

        /// <summary>
        /// Wyświetla wszystkie właściwości prezentowanego certyfikatu.
        /// </summary>
        /// <param name="sender">Obiekt zdarzenia.</param>
        /// <param name="e">Argumenty zdarzenia.</param>
        private void FormCertificate_Load(object sender, EventArgs e)
        {
            // Runs once when the form loads; the general tab always describes the certificate
            // passed in, whichever chain node is selected later.
            TimeZone.TimeZoneConverter timeZoneConverter = new TimeZone.TimeZoneConverter();
            
            this.labelCertificateType.Text = this.certificate.Type.FriendlyName;
            this.labelCertificateSerialValue.Text = this.certificate.SerialNumber;
            this.labelCertificateIssuerValue.Text = this.certificate.IssuerSimplyName;
            this.labelCertificateSubjectValue.Text = this.certificate.SubjectSimplyName;
            this.labelCertificateValidFromValue.Text = timeZoneConverter.ToLocalTime(this.certificate.NotBefore.ToUniversalTime()).ToLongDateString();
            this.labelCertificateValidToValue.Text = timeZoneConverter.ToLocalTime(this.certificate.NotAfter.ToUniversalTime()).ToLongDateString();
            this.labelCertificateFriendlyNameValue.Text = this.certificate.FriendlyName;

            TreeNode parentNode = null;
            TreeNode currentNode = null;
            // Walks from the last chain element to element 0. With three elements, i = 2 becomes
            // the root, i = 1 its child and i = 0 a grandchild, so the tree is a single line.
            for (int i = x509Chain.ChainElements.Count - 1; i > -1; i--)
            {
                Certificate currentCert = new Certificate(x509Chain.ChainElements[i].Certificate);
                ChainElementInfo chainElementInfo = new ChainElementInfo();
                currentNode = new TreeNode(currentCert.SubjectSimplyName);
                chainElementInfo.certificate = currentCert;

                // Verification is repeated per element, so each node carries its own status in its
                // Tag.
                if (this.verify == true)
                {
                    // A null CRL collection means the store-based constructor was used; otherwise
                    // the extra certificates and CRLs are used.
                    if (this.crlsExtraStore == null)
                        chainElementInfo.status = currentCert.Verify(this.crlsStoreName, this.crlsStoreLocation, this.validationTime);
                    else
                        chainElementInfo.status = currentCert.Verify(this.certificatesExtraStore, this.crlsExtraStore, this.validationTime);
                }
                
                currentNode.Tag = chainElementInfo;

                if (this.verify == true)
                {
                    // Valid uses the first of the three appended icons; the signature, time and
                    // revocation failures listed next use the last; any other status uses the
                    // middle, incomplete icon.
                    if (chainElementInfo.status == X509CertificateStatus.Valid)
                    {
                        currentNode.ImageIndex = this.imageList.Images.Count - 3;
                        currentNode.SelectedImageIndex = this.imageList.Images.Count - 3;

                        // Only element 0, the displayed certificate, sets the summary status
                        // picture, so upper-chain results show only as tree icons.
                        if (i == 0)
                            pictureBoxStatus.Image = CyvoDor.Properties.Resources.Certificate_status_icon_valid;
                    }
                    else
                        if (chainElementInfo.status == X509CertificateStatus.SignatureNotValid || chainElementInfo.status == X509CertificateStatus.TimeNotValid || chainElementInfo.status == X509CertificateStatus.Revoked || chainElementInfo.status == X509CertificateStatus.ChainTimeNotValid || chainElementInfo.status == X509CertificateStatus.ChainRevoked)
                    {
                        // Count-1 is the not-valid icon in the three-icon layout.
                        currentNode.ImageIndex = this.imageList.Images.Count - 1;
                        currentNode.SelectedImageIndex = this.imageList.Images.Count - 1;

                        if (i == 0)
                            pictureBoxStatus.Image = CyvoDor.Properties.Resources.Certificate_status_icon_not_valid;
                    }
                    else
                    {
                        // Reached for any status not matched above.
                        currentNode.ImageIndex = this.imageList.Images.Count - 2;
                        currentNode.SelectedImageIndex = this.imageList.Images.Count - 2;

                        if (i == 0)
                            pictureBoxStatus.Image = CyvoDor.Properties.Resources.Certificate_status_icon_incomplete;
                    }
                }
                else
                {
                    // Set on every pass, so the summary always shows not verified in this mode.
                    this.pictureBoxStatus.Image = CyvoDor.Properties.Resources.Certificate_not_verified;
                    currentNode.ImageIndex = this.imageList.Images.Count - 2;
                    currentNode.SelectedImageIndex = this.imageList.Images.Count - 2;
                }

                // Each node is nested under the one made in the previous pass; only the first,
                // topmost certificate is added at tree level.
                if (parentNode != null)
                    parentNode.Nodes.Add(currentNode);
                else
                    this.treeViewChain.Nodes.Add(currentNode);

                // After the loop this holds the node for element 0, which Load selects below.
                parentNode = currentNode;
            }

            // Creates the eight fixed rows, in the order UpdateCertificateProperty indexes them (0
            // version through 7 subject). Their values are filled when a node is selected.
            this.AddCertificatePropertyToList("Wersja", string.Empty, string.Empty, 0);
            this.AddCertificatePropertyToList("Numer seryjny", string.Empty, string.Empty, 0);
            this.AddCertificatePropertyToList("Algorytm podpisu", string.Empty, string.Empty, 0);
            this.AddCertificatePropertyToList("Klucz publiczny", string.Empty, string.Empty, 0);
            this.AddCertificatePropertyToList("Ważny od", string.Empty, string.Empty, 0);
            this.AddCertificatePropertyToList("Ważny do", string.Empty, string.Empty, 0);
            this.AddCertificatePropertyToList("Wydawca", string.Empty, string.Empty, 0);
            this.AddCertificatePropertyToList("Podmiot", string.Empty, string.Empty, 0);

            //Zaznacza ostatni element ścieżki certyfikacji.

            if (currentNode != null)
            { 
                // Selecting the leaf raises AfterSelect, which fills the detail rows for the
                // displayed certificate. With an empty chain nothing is selected and the rows stay
                // empty.
                this.treeViewChain.SelectedNode = currentNode;
                // The tree shows no plus/minus signs, so it is expanded here and kept expanded by
                // the collapse handler.
                this.treeViewChain.Nodes[0].ExpandAll();
            }
        }

        /// <summary>
        /// Re-expands everything after any collapse, such as a double-click, so the whole path
        /// stays visible.
        /// </summary>
        private void treeViewChain_AfterCollapse(object sender, TreeViewEventArgs e)
        {
            if (this.treeViewChain.Nodes.Count > 0)
                this.treeViewChain.Nodes[0].ExpandAll();
        }

        /// <summary>
        /// Rebuilds the detail list for the certificate in the selected node.
        /// </summary>
        private void treeViewChain_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Removes every row after the first eight, from the end backward so positions of rows
            // not yet removed do not shift. The fixed rows at 0 to 7 are kept and overwritten.
            for (int i = this.listViewCertificateDetails.Items.Count - 1; i > 7; i--)
            {
                this.listViewCertificateDetails.Items.RemoveAt(i);
            }

            // Every node's Tag holds a ChainElementInfo set in Load.
            Certificate certificate = ((ChainElementInfo)(this.treeViewChain.SelectedNode.Tag)).certificate;
            this.UpdateCertificateProperty(certificate.Version.ToString(), certificate.Version.ToString(), 0);
            this.UpdateCertificateProperty(certificate.SerialNumber, certificate.SerialNumber, 1);
            this.UpdateCertificateProperty(certificate.SignatureAlgorithm.FriendlyName, certificate.SignatureAlgorithm.FriendlyName, 2);
            // The list shows the short key description, while the Tag, shown in the value box with
            // the fixed-width font, holds the formatted key bytes.
            this.UpdateCertificateProperty(certificate.PublicKeyInfo, certificate.PublicKey.EncodedKeyValue.Format(true), 3);
            TimeZone.TimeZoneConverter timeZoneConverter = new TimeZone.TimeZoneConverter();
            DateTime notBefore = timeZoneConverter.ToLocalTime(certificate.NotBefore.ToUniversalTime());
            // The list shows only the date, while the value box gets the date followed by the
            // time.
            this.UpdateCertificateProperty(notBefore.ToLongDateString(), string.Format("{0} {1}", notBefore.ToLongDateString(), notBefore.ToLongTimeString()), 4);
            DateTime notAfter = timeZoneConverter.ToLocalTime(certificate.NotAfter.ToUniversalTime());
            this.UpdateCertificateProperty(notAfter.ToLongDateString(), string.Format("{0} {1}", notAfter.ToLongDateString(), notAfter.ToLongTimeString()), 5);
            this.UpdateCertificateProperty(certificate.IssuerSimplyName, certificate.IssuerName.Format(true), 6);
            this.UpdateCertificateProperty(certificate.SubjectSimplyName, certificate.SubjectName.Format(true), 7);

            foreach (X509Extension extension in certificate.Extensions)
            {
                Extension currentExtension = new Extension(extension);
                // Critical extensions go to group 1 and the rest to group 2, with the short format
                // in the list and the long format as the Tag.
                AddCertificatePropertyToList(currentExtension.Oid.FriendlyName, currentExtension.Format(false), currentExtension.Format(true), currentExtension.Critical == true ? 1 : 2);
            }

            // The status comes from the node's stored result, so it matches the icon chosen in
            // Load.
            if (this.verify == true)
            {
                string statusFriendlyName = Certificate.StatusFriendlyName(((ChainElementInfo)(this.treeViewChain.SelectedNode.Tag)).status);
                AddCertificatePropertyToList("Status weryfikacji", statusFriendlyName, statusFriendlyName, 3);
            }
            AddCertificatePropertyToList("Odcisk palca", string.Format("Algorytm={0}, Wartość={1}", certificate.ThumbprintInfo, certificate.Thumbprint), string.Format("Algorytm={0}\nWartość={1}", certificate.ThumbprintInfo, certificate.Thumbprint), 3);
            string certificateFriendlyName = ((ChainElementInfo)(this.treeViewChain.SelectedNode.Tag)).certificate.FriendlyName;
            // The friendly name row is skipped when the name is empty.
            if (certificateFriendlyName != string.Empty)
                AddCertificatePropertyToList("Przyjazna nazwa", certificateFriendlyName, certificateFriendlyName, 3);

            // If the removal above took away the selected row, or nothing was selected, the first
            // visible row is selected so the value box has content.
            if (this.listViewCertificateDetails.Items.Count > 0 && this.listViewCertificateDetails.SelectedItems.Count == 0)
                this.listViewCertificateDetails.TopItem.Selected = true;

            // Called directly because the rows' values changed even when the selection stayed the
            // same, and then no SelectedIndexChanged event is raised.
            this.listViewCertificateDetails_SelectedIndexChanged(sender, e);
        }

        /// <summary>
        /// Wyświetla wartość aktualnie zaznaczonej właściwości certyfikatu.
        /// </summary>
        /// <param name="sender">Obiekt zdarzenia.</param>
        /// <param name="e">Argumenty zdarzenia.</param>
        private void listViewCertificateDetails_SelectedIndexChanged(object sender, EventArgs e)
        {
            // When the selection is cleared, the value box is emptied and its default font
            // restored.
            if (this.listViewCertificateDetails.SelectedItems.Count > 0)
            {
                this.richTextBoxCertificateDetailValue.Text = this.listViewCertificateDetails.SelectedItems[0].Tag.ToString();
                // Index 3 is the public key row among the fixed rows.
                this.richTextBoxCertificateDetailValue.Font = this.listViewCertificateDetails.SelectedItems[0].Index == 3 ? this.monospacedFont : this.defaultFont;
            }
            else
            {
                this.richTextBoxCertificateDetailValue.Font = this.defaultFont;
                this.richTextBoxCertificateDetailValue.Text = string.Empty;
            }
        }

        /// <summary>
        /// Pairs a chain certificate with its verification status for a tree node's Tag; the status
        /// keeps its default when verification is off.
        /// </summary>
        private struct ChainElementInfo
        {
            public Certificate certificate;
            public X509CertificateStatus status;
        }
    }
}
