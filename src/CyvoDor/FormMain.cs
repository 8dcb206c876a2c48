/*
 * Main window of a desktop tool that opens, verifies, creates, signs and countersigns XML
 * signature documents (.sxml), and keeps its CRL, time-stamp authority, signer and proxy settings
 * in the system registry. Opening a document runs DocumentOpen, which checks the signature, schema
 * and Id rules and builds the reference tree, and then VerifyDocument, which verifies each
 * signature, rolls the results into documentStatus and builds the countersignature tree.
 * SetDocumentStatusIcon then shows that result. Signing and countersigning collect the document
 * path, the references or ticked signatures, the signer certificate and the time-stamp settings,
 * pass them to FormSign, and afterwards reload and reverify the file. Button states are recomputed
 * from the two trees and the signer combo in many handlers, and each context-menu item mirrors its
 * button. The proxy field is shared by the update check, CRL refresh, schema verification and
 * signing, and is written back to the registry when the form closes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Security.Cryptography.Xml;

using Cryptography2;
using Cryptography2.CRLs;
using Cryptography2.Certificates;
using Cryptography2.XAdES;
using Cryptography2.CertificatesStore;

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Net.Sockets;

namespace CyvoDor
{
	/// <summary>
	/// Formatka główna programu
	/// </summary>
	public class FormMain : System.Windows.Forms.Form
	{
		// wewnetrzna struktura informacji o podpisie
		public struct SignatureInfo
		{
			// identyfikator podpisu
			public string id;
			// identyfikator wartosci podpisu
			public string signatureValueId;

			// informacja, czy podpis jest kontrapodpisem
			public bool countersignature;
			// informacja, czy podpis zostal skontrasygnowany za pomoca kontrapodpisu
			public bool countersigned;
			// infornacja, czy podpis jest najwyzszym kontrapodpisem w strukturze kontrapodpisow
			public bool topCountersignature;

			// lista referencji
			public ArrayList references;

			// certyfikat podpisującego
			public X509Certificate2 x509;
			// status podpisu
			public SignatureStatus status;
			// status certyfikatu podpisującego
			public X509CertificateStatus x509Status;

			// czas podpisania
			public DateTime signingTime;
			// czas podpisania wg czasu urzedowego
			public DateTime signingTimeUtc;

			// czas znakowania
			public DateTime timestampDateTime;
			// czas znakowania wg czasu urzedowego
			public DateTime timestampDateTimeUtc;

			// weryfikacja wezla <SigningTime>
			public bool verificationOnSigningTime;

			// certyfikat urzedu znakowania czasem
			public X509Certificate2 x509TSA;
			// lancuch do certyfikatu urzedu znakowania czasem
			public X509Chain x509ChainTSA;
			// status wezla <SignedSignatureProperties>
			public SignatureAttributesStatus objectStatus;
			// status wezla <SigningTime>
			public SignatureAttributesStatus signingTimeStatus;
			// status wezla <EncapsulatedTimeStamp>
			public SignatureAttributesStatus timeStampStatus;
			// status certyfikatu  urzedu znakowania czasem
			public X509CertificateStatus x509TSAStatus;

			// algorytm funkcji skrotu certyfikatu podpisujacego z <SigningCertificate>
			public string signingCertificateHashAlghoritm;
			// wartosc funkcji skrotu certyfikatu podpisujacego z <SigningCertificate>
			public byte[] signingCertificateHash;

			// informacja czy podpis jest typu XAdES-A
			public bool isXAdESA;

			// lancuch certyfikatu podpisujacego
			public X509Chain x509Chain;
			// magazyn crl
			public CRLCollection crlStore;

			// czas archiwizacji
			public DateTime archiveTimeStampDateTime;
			// czas archiwizacji wg czasu urzedowego
			public DateTime archiveTimeStampDateTimeUtc;
			// status czasu archiwizacji
			public SignatureAttributesStatus archiveTimeStampStatus;
			// certyfikat urzedu znakowania czasem znacznika archiwizacji
			public X509Certificate2 x509ArchiveTimeStampTSA;
			// status certyfikatu urzedu znakowania czasem znacznika archiwizacji
			public X509CertificateStatus x509ArchiveTimeStampTSAStatus;
		}

		// informacja o referencjach w drzewie dokumentu
		public struct TreeViewDocumentTag
		{
			// nazwa referencji
			public string name;
			// nazwa referencji bez rozszerzenia
			public string nameWithoutExtension;
			// sciezka dostepu do referencji
			public string path;
			// pelna nazwa i dostep do referencji
			public string fullName;
			// informacja, czy referencja jest podpisana
			public bool signed;
			// referencja nowego dokumentu
			public bool newDocument;
			// informacja do otwarcia
			public bool toOpen;
			// zawiera referencje do innego dokumentu
			public bool reference;
		}

		#region Private Members
		/// <summary>
		/// Designer container that owns the context menus, image lists and tool tip; Dispose
		/// releases it together with them.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private ColumnHeader columnHeaderCRLName;
		private ImageList imageListDocument;
		private Label labelDocuments;
		private ColumnHeader columnHeaderCRLURL;
		private TabPage tabPageAbout;
		private ImageList imageList;
		private Button buttonCRLDelete;
		private Button buttonCRLEdit;
		private Button buttonCRLAdd;
		private Label labelCRL;
		private Button buttonSignerCertificate;
		private Button buttonReferenceOpen;
		private Button buttonClose;
		private OpenFileDialog openFileDialog;
		private Button buttonHelp;
		private TabPage tabPageSigns;
		private Label labelSignsVerification;
		private TabControl tabControl;
		private TabPage tabPageSettings;
		private ContextMenuStrip contextMenuStripDocuments;
		private ToolStripMenuItem toolStripMenuItemDocumentsOpen;
		private ToolStripSeparator toolStripSeparatorOpen;
		private ContextMenuStrip contextMenuStripSigns;
		private ToolStripMenuItem toolStripMenuItemSigner;
		private ContextMenuStrip contextMenuStripCRL;
		private ToolStripMenuItem toolStripMenuItemCRLAdd;
		private ToolStripMenuItem toolStripMenuItemCRLEdit;
		private ToolStripMenuItem toolStripMenuItemCRLDelete;
		private ToolStripMenuItem toolStripMenuItemCRLSelectAll;
		private ToolStripSeparator toolStripSeparatorCRLSelectAll;
		/// <summary>
		/// Public, unlike most controls here, so it can be reached from outside the form. Column 0
		/// holds the distribution point name and SubItems[1] the URL that the refresh handler
		/// collects.
		/// </summary>
		public ListView listViewCRL;

		private Button buttonCrlRefresh;
		private CheckBox checkBoxCrlRefreshAtStart;
		
		private Label labelLicence;
		private Label labelApplicationVersion;
		private Label labelBRILADOR;
		private Label labelApplication;
		private LinkLabel linkLabelUrl;
		private Label labelFirmNameThirdLine;
		private Label labelFirmNameFirstLine;
		private PictureBox pictureBoxSymeraQuavelio;
		private Button buttonDocumentOpen;
		private TreeView treeViewSigns;
		private ToolStripMenuItem toolStripMenuItemDocumentOpen;
		private CheckBox checkBoxCloseAfterCrl;
		private Label labelFirmNameSecondLine;
		private Label labelApplicationSection;
		private Label labelFramework;
		private Label labelFrameworkVersion;
		private ToolStripMenuItem toolStripMenuItemCrlRefresh;
		private ToolStripSeparator toolStripSeparatorCrlRefresh;
		private ToolTip toolTip;
		private RichTextBox richTextBoxLicence;
		private Button buttonSignDetails;
		private ToolStripMenuItem toolStripMenuItemSignDetails;
		private PictureBox pictureBoxBRILADOR;
		private Label labelLanSettings;
		private Button buttonLanSettings;
		private ImageList imageListStatus;
		private Button buttonTSACertificate;
		private ToolStripMenuItem toolStripMenuItemTSA;
		private TreeView treeViewDocument;
		private Label labelCheckUpdates;
		private Button buttonCheckUpdates;
		private Label labelTimeStamp;
		private ComboBox comboBoxTSA;
		private Button buttonSignerAdd;
		private ComboBox comboBoxSigners;
		private Label labelSigner;
		private Button buttonCountersign;
		private Button buttonSign;
		/// <summary>
		/// Public like listViewCRL. Each item's Tag holds the authorization mode: 1 means the
		/// signer certificate, 2 a separate authenticating certificate, and any other value none.
		/// Sub-items are name, policy, URL, authorization text and the Tak/Nie proxy flag; for mode
		/// 2 the Tag of sub-item 3 holds the authenticating certificate thumbprint.
		/// </summary>
		public ListView listViewTSA;
		private ColumnHeader columnHeaderTSAName;
		private ColumnHeader columnHeaderTSAAddress;
		private Label labelTSA;
		private Label labelNtpSerwer;
		private ComboBox comboBoxNtpSerwer;

		private Button buttonTSADelete;
		private Button buttonTSAEdit;
		private Button buttonTSAAdd;
		private ColumnHeader columnHeaderTSAPolicy;
		private ColumnHeader columnHeaderTSASignRequest;
		private Button buttonDocumentNew;
		private Button buttonReferenceDelete;
		private Button buttonSignersClear;
		private Label labelSignersClear;
		private Button buttonAddReference;
		private SaveFileDialog saveFileDialog;
		private ToolStripMenuItem nowyToolStripMenuItem;
		private ToolStripMenuItem toolStripMenuItemAddReference;
		private ToolStripMenuItem toolStripMenuItemDeleteReference;
		private ToolStripSeparator toolStripMenuItem1;
		private ColumnHeader columnHeaderUseProxy;

		/// <summary>
		/// Proxy passed to the update check, CRL refresh, schema verification and FormSign. It is
		/// loaded from and saved to the registry and replaced only when the proxy dialog is
		/// confirmed.
		/// </summary>
		private WebProxy proxy;
		/// <summary>
		/// Result of the latest VerifyDocument call; the details dialog receives it cast to int.
		/// </summary>
		private DocumentStatus documentStatus;
		#endregion

		/// <summary>
		/// Zniszczenie obiektów
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are released only on an explicit dispose; the base class handles
			// the rest in both cases.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Metoda wymagana do obsługi projektanta. Nie należy modyfikować
		/// obszaru zawartości tej metody.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
			this.columnHeaderCRLName = new System.Windows.Forms.ColumnHeader();
			this.contextMenuStripDocuments = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.nowyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemAddReference = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemDeleteReference = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItemDocumentOpen = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparatorOpen = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItemDocumentsOpen = new System.Windows.Forms.ToolStripMenuItem();
			this.imageListDocument = new System.Windows.Forms.ImageList(this.components);
			this.labelDocuments = new System.Windows.Forms.Label();
			this.columnHeaderCRLURL = new System.Windows.Forms.ColumnHeader();
			this.tabPageAbout = new System.Windows.Forms.TabPage();
			this.labelFrameworkVersion = new System.Windows.Forms.Label();
			this.labelFramework = new System.Windows.Forms.Label();
			this.labelApplicationSection = new System.Windows.Forms.Label();
			this.labelFirmNameSecondLine = new System.Windows.Forms.Label();
			this.pictureBoxSymeraQuavelio = new System.Windows.Forms.PictureBox();
			this.pictureBoxBRILADOR = new System.Windows.Forms.PictureBox();
			this.labelLicence = new System.Windows.Forms.Label();
			this.labelApplicationVersion = new System.Windows.Forms.Label();
			this.labelBRILADOR = new System.Windows.Forms.Label();
			this.labelApplication = new System.Windows.Forms.Label();
			this.linkLabelUrl = new System.Windows.Forms.LinkLabel();
			this.labelFirmNameThirdLine = new System.Windows.Forms.Label();
			this.labelFirmNameFirstLine = new System.Windows.Forms.Label();
			this.richTextBoxLicence = new System.Windows.Forms.RichTextBox();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.buttonCRLDelete = new System.Windows.Forms.Button();
			this.buttonCRLEdit = new System.Windows.Forms.Button();
			this.buttonCRLAdd = new System.Windows.Forms.Button();
			this.listViewCRL = new System.Windows.Forms.ListView();
			this.contextMenuStripCRL = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItemCRLAdd = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemCRLEdit = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemCRLDelete = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparatorCRLSelectAll = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItemCRLSelectAll = new System.Windows.Forms.ToolStripMenuItem();
			this.labelCRL = new System.Windows.Forms.Label();
			this.buttonSignerCertificate = new System.Windows.Forms.Button();
			this.buttonReferenceOpen = new System.Windows.Forms.Button();
			this.buttonClose = new System.Windows.Forms.Button();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.buttonHelp = new System.Windows.Forms.Button();
			this.contextMenuStripSigns = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItemSigner = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemTSA = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemSignDetails = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparatorCrlRefresh = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItemCrlRefresh = new System.Windows.Forms.ToolStripMenuItem();
			this.tabPageSigns = new System.Windows.Forms.TabPage();
			this.buttonAddReference = new System.Windows.Forms.Button();
			this.buttonDocumentNew = new System.Windows.Forms.Button();
			this.buttonReferenceDelete = new System.Windows.Forms.Button();
			this.labelTimeStamp = new System.Windows.Forms.Label();
			this.comboBoxTSA = new System.Windows.Forms.ComboBox();
			this.buttonSignerAdd = new System.Windows.Forms.Button();
			this.comboBoxSigners = new System.Windows.Forms.ComboBox();
			this.labelSigner = new System.Windows.Forms.Label();
			this.treeViewDocument = new System.Windows.Forms.TreeView();
			this.treeViewSigns = new System.Windows.Forms.TreeView();
			this.imageListStatus = new System.Windows.Forms.ImageList(this.components);
			this.buttonDocumentOpen = new System.Windows.Forms.Button();
			this.labelSignsVerification = new System.Windows.Forms.Label();
			this.buttonTSACertificate = new System.Windows.Forms.Button();
			this.buttonSignDetails = new System.Windows.Forms.Button();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabPageSettings = new System.Windows.Forms.TabPage();
			this.labelLanSettings = new System.Windows.Forms.Label();
			this.buttonLanSettings = new System.Windows.Forms.Button();
			this.buttonSignersClear = new System.Windows.Forms.Button();
			this.labelSignersClear = new System.Windows.Forms.Label();
			this.labelNtpSerwer = new System.Windows.Forms.Label();
			this.comboBoxNtpSerwer = new System.Windows.Forms.ComboBox();
			this.buttonTSADelete = new System.Windows.Forms.Button();
			this.buttonTSAEdit = new System.Windows.Forms.Button();
			this.buttonTSAAdd = new System.Windows.Forms.Button();
			this.listViewTSA = new System.Windows.Forms.ListView();
			this.columnHeaderTSAName = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderTSAPolicy = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderTSAAddress = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderTSASignRequest = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderUseProxy = new System.Windows.Forms.ColumnHeader();
			this.labelTSA = new System.Windows.Forms.Label();
			this.buttonCheckUpdates = new System.Windows.Forms.Button();
			this.labelCheckUpdates = new System.Windows.Forms.Label();
			this.checkBoxCloseAfterCrl = new System.Windows.Forms.CheckBox();
			this.checkBoxCrlRefreshAtStart = new System.Windows.Forms.CheckBox();
			this.buttonCrlRefresh = new System.Windows.Forms.Button();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.buttonCountersign = new System.Windows.Forms.Button();
			this.buttonSign = new System.Windows.Forms.Button();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.contextMenuStripDocuments.SuspendLayout();
			this.tabPageAbout.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSymeraQuavelio)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxBRILADOR)).BeginInit();
			this.contextMenuStripCRL.SuspendLayout();
			this.contextMenuStripSigns.SuspendLayout();
			this.tabPageSigns.SuspendLayout();
			this.tabControl.SuspendLayout();
			this.tabPageSettings.SuspendLayout();
			this.SuspendLayout();
			// 
			// columnHeaderCRLName
			// 
			this.columnHeaderCRLName.Text = "Nazwa";
			this.columnHeaderCRLName.Width = 200;
			// 
			// contextMenuStripDocuments
			// 
			this.toolStripMenuItemDocumentOpen.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.O | System.Windows.Forms.Keys.Control)));
			this.contextMenuStripDocuments.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.nowyToolStripMenuItem,
            this.toolStripMenuItemAddReference,
            this.toolStripMenuItemDeleteReference,
            this.toolStripMenuItem1,
            this.toolStripMenuItemDocumentOpen,
            this.toolStripSeparatorOpen,
            this.toolStripMenuItemDocumentsOpen});
			this.contextMenuStripDocuments.Name = "contextMenuListViewDocuments";
			this.contextMenuStripDocuments.Size = new System.Drawing.Size(173, 126);
			this.contextMenuStripDocuments.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuListViewDocuments_Opening);
			// 
			// nowyToolStripMenuItem
			// 
			this.nowyToolStripMenuItem.Name = "nowyToolStripMenuItem";
			this.nowyToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
			this.nowyToolStripMenuItem.Text = "Nowy...";
			this.nowyToolStripMenuItem.Click += new System.EventHandler(this.nowyToolStripMenuItem_Click);
			// 
			// toolStripMenuItemAddReference
			// 
			this.toolStripMenuItemAddReference.Name = "toolStripMenuItemAddReference";
			this.toolStripMenuItemAddReference.Size = new System.Drawing.Size(172, 22);
			this.toolStripMenuItemAddReference.Text = "Dodaj...";
			this.toolStripMenuItemAddReference.Click += new System.EventHandler(this.toolStripMenuItemAddReference_Click);
			// 
			// toolStripMenuItemDeleteReference
			// 
			this.toolStripMenuItemDeleteReference.Name = "toolStripMenuItemDeleteReference";
			this.toolStripMenuItemDeleteReference.Size = new System.Drawing.Size(172, 22);
			this.toolStripMenuItemDeleteReference.Text = "Usuń";
			this.toolStripMenuItemDeleteReference.Click += new System.EventHandler(this.toolStripMenuItemDeleteReference_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(169, 6);
			// 
			// toolStripMenuItemDocumentOpen
			// 
			this.toolStripMenuItemDocumentOpen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.toolStripMenuItemDocumentOpen.Name = "toolStripMenuItemDocumentOpen";
			this.toolStripMenuItemDocumentOpen.Size = new System.Drawing.Size(172, 22);
			this.toolStripMenuItemDocumentOpen.Text = "Otwórz...";
			this.toolStripMenuItemDocumentOpen.Click += new System.EventHandler(this.toolStripMenuItemDocumentOpen_Click);
			// 
			// toolStripSeparatorOpen
			// 
			this.toolStripSeparatorOpen.Name = "toolStripSeparatorOpen";
			this.toolStripSeparatorOpen.Size = new System.Drawing.Size(169, 6);
			// 
			// toolStripMenuItemDocumentsOpen
			// 
			this.toolStripMenuItemDocumentsOpen.Name = "toolStripMenuItemDocumentsOpen";
			this.toolStripMenuItemDocumentsOpen.Size = new System.Drawing.Size(172, 22);
			this.toolStripMenuItemDocumentsOpen.Text = "Wyświetl";
			this.toolStripMenuItemDocumentsOpen.Click += new System.EventHandler(this.toolStripMenuItemDocumentsOpen_Click);
			// 
			// imageListDocument
			// 
			this.imageListDocument.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageListDocument.ImageSize = new System.Drawing.Size(16, 16);
			this.imageListDocument.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// labelDocuments
			// 
			this.labelDocuments.AutoSize = true;
			this.labelDocuments.Location = new System.Drawing.Point(12, 10);
			this.labelDocuments.Name = "labelDocuments";
			this.labelDocuments.Size = new System.Drawing.Size(56, 13);
			this.labelDocuments.TabIndex = 0;
			this.labelDocuments.Text = "Dokument";
			// 
			// columnHeaderCRLURL
			// 
			this.columnHeaderCRLURL.Text = "Adres";
			this.columnHeaderCRLURL.Width = 200;
			// 
			// tabPageAbout
			// 
			this.tabPageAbout.Controls.Add(this.labelFrameworkVersion);
			this.tabPageAbout.Controls.Add(this.labelFramework);
			this.tabPageAbout.Controls.Add(this.labelApplicationSection);
			this.tabPageAbout.Controls.Add(this.labelFirmNameSecondLine);
			this.tabPageAbout.Controls.Add(this.pictureBoxSymeraQuavelio);
			this.tabPageAbout.Controls.Add(this.pictureBoxBRILADOR);
			this.tabPageAbout.Controls.Add(this.labelLicence);
			this.tabPageAbout.Controls.Add(this.labelApplicationVersion);
			this.tabPageAbout.Controls.Add(this.labelBRILADOR);
			this.tabPageAbout.Controls.Add(this.labelApplication);
			this.tabPageAbout.Controls.Add(this.linkLabelUrl);
			this.tabPageAbout.Controls.Add(this.labelFirmNameThirdLine);
			this.tabPageAbout.Controls.Add(this.labelFirmNameFirstLine);
			this.tabPageAbout.Controls.Add(this.richTextBoxLicence);
			this.tabPageAbout.Location = new System.Drawing.Point(4, 22);
			this.tabPageAbout.Name = "tabPageAbout";
			this.tabPageAbout.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageAbout.Size = new System.Drawing.Size(452, 555);
			this.tabPageAbout.TabIndex = 2;
			this.tabPageAbout.Text = "Informacje...";
			this.tabPageAbout.UseVisualStyleBackColor = true;
			this.tabPageAbout.Enter += new System.EventHandler(this.tabPageAbout_Enter);
			// 
			// labelFrameworkVersion
			// 
			this.labelFrameworkVersion.AutoSize = true;
			this.labelFrameworkVersion.Location = new System.Drawing.Point(149, 81);
			this.labelFrameworkVersion.Name = "labelFrameworkVersion";
			this.labelFrameworkVersion.Size = new System.Drawing.Size(76, 13);
			this.labelFrameworkVersion.TabIndex = 4;
			this.labelFrameworkVersion.Text = "Wersja 0.0.0.0";
			// 
			// labelFramework
			// 
			this.labelFramework.AutoSize = true;
			this.labelFramework.Location = new System.Drawing.Point(149, 67);
			this.labelFramework.Name = "labelFramework";
			this.labelFramework.Size = new System.Drawing.Size(133, 13);
			this.labelFramework.TabIndex = 3;
			this.labelFramework.Text = "Microsoft .NET Framework";
			// 
			// labelApplicationSection
			// 
			this.labelApplicationSection.AutoSize = true;
			this.labelApplicationSection.Location = new System.Drawing.Point(12, 10);
			this.labelApplicationSection.Name = "labelApplicationSection";
			this.labelApplicationSection.Size = new System.Drawing.Size(50, 13);
			this.labelApplicationSection.TabIndex = 0;
			this.labelApplicationSection.Text = "Aplikacja";
			// 
			// labelFirmNameSecondLine
			// 
			this.labelFirmNameSecondLine.AutoSize = true;
			this.labelFirmNameSecondLine.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.labelFirmNameSecondLine.Location = new System.Drawing.Point(149, 143);
			this.labelFirmNameSecondLine.Name = "labelFirmNameSecondLine";
			this.labelFirmNameSecondLine.Size = new System.Drawing.Size(141, 13);
			this.labelFirmNameSecondLine.TabIndex = 7;
			this.labelFirmNameSecondLine.Text = "Oddział Przykładowy";
			// 
			// pictureBoxSymeraQuavelio
			// 
			this.pictureBoxSymeraQuavelio.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxSymeraQuavelio.Image")));
			this.pictureBoxSymeraQuavelio.Location = new System.Drawing.Point(32, 40);
			this.pictureBoxSymeraQuavelio.Name = "pictureBoxSymeraQuavelio";
			this.pictureBoxSymeraQuavelio.Size = new System.Drawing.Size(100, 50);
			this.pictureBoxSymeraQuavelio.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pictureBoxSymeraQuavelio.TabIndex = 19;
			this.pictureBoxSymeraQuavelio.TabStop = false;
			// 
			// pictureBoxBRILADOR
			// 
			this.pictureBoxBRILADOR.Image = global::CyvoDor.Properties.Resources.zetokatowice;
			this.pictureBoxBRILADOR.Location = new System.Drawing.Point(32, 134);
			this.pictureBoxBRILADOR.Name = "pictureBoxBRILADOR";
			this.pictureBoxBRILADOR.Size = new System.Drawing.Size(100, 50);
			this.pictureBoxBRILADOR.TabIndex = 18;
			this.pictureBoxBRILADOR.TabStop = false;
			// 
			// labelLicence
			// 
			this.labelLicence.AutoSize = true;
			this.labelLicence.Location = new System.Drawing.Point(12, 204);
			this.labelLicence.Name = "labelLicence";
			this.labelLicence.Size = new System.Drawing.Size(104, 13);
			this.labelLicence.TabIndex = 10;
			this.labelLicence.Text = "Zasady użytkowania";
			// 
			// labelApplicationVersion
			// 
			this.labelApplicationVersion.AutoSize = true;
			this.labelApplicationVersion.Location = new System.Drawing.Point(149, 50);
			this.labelApplicationVersion.Name = "labelApplicationVersion";
			this.labelApplicationVersion.Size = new System.Drawing.Size(76, 13);
			this.labelApplicationVersion.TabIndex = 2;
			this.labelApplicationVersion.Text = "Wersja 0.0.0.0";
			// 
			// labelBRILADOR
			// 
			this.labelBRILADOR.AutoSize = true;
			this.labelBRILADOR.Location = new System.Drawing.Point(12, 104);
			this.labelBRILADOR.Name = "labelBRILADOR";
			this.labelBRILADOR.Size = new System.Drawing.Size(57, 13);
			this.labelBRILADOR.TabIndex = 5;
			this.labelBRILADOR.Text = "Właściciel";
			// 
			// labelApplication
			// 
			this.labelApplication.AutoSize = true;
			this.labelApplication.Location = new System.Drawing.Point(149, 36);
			this.labelApplication.Name = "labelApplication";
			this.labelApplication.Size = new System.Drawing.Size(101, 13);
			this.labelApplication.TabIndex = 1;
			this.labelApplication.Text = "SYMERA.Quavelio";
			// 
			// linkLabelUrl
			// 
			this.linkLabelUrl.AutoSize = true;
			this.linkLabelUrl.Location = new System.Drawing.Point(149, 174);
			this.linkLabelUrl.Name = "linkLabelUrl";
			this.linkLabelUrl.Size = new System.Drawing.Size(139, 13);
			this.linkLabelUrl.TabIndex = 9;
			this.linkLabelUrl.TabStop = true;
			this.linkLabelUrl.Text = "http://www.vendor.example";
			this.linkLabelUrl.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelUrl_LinkClicked);
			// 
			// labelFirmNameThirdLine
			// 
			this.labelFirmNameThirdLine.AutoSize = true;
			this.labelFirmNameThirdLine.Location = new System.Drawing.Point(149, 160);
			this.labelFirmNameThirdLine.Name = "labelFirmNameThirdLine";
			this.labelFirmNameThirdLine.Size = new System.Drawing.Size(164, 13);
			this.labelFirmNameThirdLine.TabIndex = 8;
			this.labelFirmNameThirdLine.Text = "00-000 Miasto, Przykładowa 10";
			// 
			// labelFirmNameFirstLine
			// 
			this.labelFirmNameFirstLine.AutoSize = true;
			this.labelFirmNameFirstLine.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.labelFirmNameFirstLine.Location = new System.Drawing.Point(149, 129);
			this.labelFirmNameFirstLine.Name = "labelFirmNameFirstLine";
			this.labelFirmNameFirstLine.Size = new System.Drawing.Size(223, 13);
			this.labelFirmNameFirstLine.TabIndex = 6;
			this.labelFirmNameFirstLine.Text = "Przykładowa Firma Informatyczna";
			// 
			// richTextBoxLicence
			// 
			this.richTextBoxLicence.BackColor = System.Drawing.SystemColors.Window;
			this.richTextBoxLicence.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.richTextBoxLicence.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.richTextBoxLicence.Location = new System.Drawing.Point(15, 221);
			this.richTextBoxLicence.Name = "richTextBoxLicence";
			this.richTextBoxLicence.ReadOnly = true;
			this.richTextBoxLicence.Size = new System.Drawing.Size(421, 314);
			this.richTextBoxLicence.TabIndex = 11;
			this.richTextBoxLicence.Text = "";
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList.Images.SetKeyName(0, "Status valid.png");
			this.imageList.Images.SetKeyName(1, "Status incomplete.png");
			this.imageList.Images.SetKeyName(2, "Status not valid.png");
			this.imageList.Images.SetKeyName(3, "timstamp.png");
			// 
			// buttonCRLDelete
			// 
			this.buttonCRLDelete.Enabled = false;
			this.buttonCRLDelete.Location = new System.Drawing.Point(177, 175);
			this.buttonCRLDelete.Name = "buttonCRLDelete";
			this.buttonCRLDelete.Size = new System.Drawing.Size(75, 23);
			this.buttonCRLDelete.TabIndex = 4;
			this.buttonCRLDelete.Text = "Usuń";
			this.toolTip.SetToolTip(this.buttonCRLDelete, "Usuń punkt dystrybucji crl");
			this.buttonCRLDelete.UseVisualStyleBackColor = true;
			this.buttonCRLDelete.Click += new System.EventHandler(this.buttonCRLDelete_Click);
			// 
			// buttonCRLEdit
			// 
			this.buttonCRLEdit.Enabled = false;
			this.buttonCRLEdit.Location = new System.Drawing.Point(96, 175);
			this.buttonCRLEdit.Name = "buttonCRLEdit";
			this.buttonCRLEdit.Size = new System.Drawing.Size(75, 23);
			this.buttonCRLEdit.TabIndex = 3;
			this.buttonCRLEdit.Text = "Edytuj";
			this.toolTip.SetToolTip(this.buttonCRLEdit, "Edytuj punkt dystrybucji crl");
			this.buttonCRLEdit.UseVisualStyleBackColor = true;
			this.buttonCRLEdit.Click += new System.EventHandler(this.buttonCRLEdit_Click);
			// 
			// buttonCRLAdd
			// 
			this.buttonCRLAdd.Location = new System.Drawing.Point(15, 175);
			this.buttonCRLAdd.Name = "buttonCRLAdd";
			this.buttonCRLAdd.Size = new System.Drawing.Size(75, 23);
			this.buttonCRLAdd.TabIndex = 2;
			this.buttonCRLAdd.Text = "Dodaj...";
			this.toolTip.SetToolTip(this.buttonCRLAdd, "Dodaj nowy punkt dystrybucji crl");
			this.buttonCRLAdd.UseVisualStyleBackColor = true;
			this.buttonCRLAdd.Click += new System.EventHandler(this.buttonCRLAdd_Click);
			// 
			// listViewCRL
			// 
			this.listViewCRL.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderCRLName,
            this.columnHeaderCRLURL});
			this.listViewCRL.ContextMenuStrip = this.contextMenuStripCRL;
			this.listViewCRL.Enabled = false;
			this.listViewCRL.FullRowSelect = true;
			this.listViewCRL.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewCRL.HideSelection = false;
			this.listViewCRL.Location = new System.Drawing.Point(15, 27);
			this.listViewCRL.Name = "listViewCRL";
			this.listViewCRL.Size = new System.Drawing.Size(422, 142);
			this.listViewCRL.SmallImageList = this.imageList;
			this.listViewCRL.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listViewCRL.TabIndex = 1;
			this.listViewCRL.UseCompatibleStateImageBehavior = false;
			this.listViewCRL.View = System.Windows.Forms.View.Details;
			this.listViewCRL.DoubleClick += new System.EventHandler(this.listViewCRL_DoubleClick);
			this.listViewCRL.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.listViewCRL_ItemSelectionChanged);
			// 
			// contextMenuStripCRL
			// 
			this.contextMenuStripCRL.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemCRLAdd,
            this.toolStripMenuItemCRLEdit,
            this.toolStripMenuItemCRLDelete,
            this.toolStripSeparatorCRLSelectAll,
            this.toolStripMenuItemCRLSelectAll});
			this.contextMenuStripCRL.Name = "contextMenuListViewDocuments";
			this.contextMenuStripCRL.Size = new System.Drawing.Size(213, 98);
			this.contextMenuStripCRL.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStripCRL_Opening);
			// 
			// toolStripMenuItemCRLAdd
			// 
			this.toolStripMenuItemCRLAdd.Name = "toolStripMenuItemCRLAdd";
			this.toolStripMenuItemCRLAdd.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.N | System.Windows.Forms.Keys.Control)));
			this.toolStripMenuItemCRLAdd.Size = new System.Drawing.Size(212, 22);
			this.toolStripMenuItemCRLAdd.Text = "Dodaj...";
			this.toolStripMenuItemCRLAdd.Click += new System.EventHandler(this.toolStripMenuItemCRLAdd_Click);
			// 
			// toolStripMenuItemCRLEdit
			// 
			this.toolStripMenuItemCRLEdit.Name = "toolStripMenuItemCRLEdit";
			this.toolStripMenuItemCRLEdit.Size = new System.Drawing.Size(212, 22);
			this.toolStripMenuItemCRLEdit.Text = "Edytuj";
			this.toolStripMenuItemCRLEdit.Click += new System.EventHandler(this.toolStripMenuItemCRLEdit_Click);
			// 
			// toolStripMenuItemCRLDelete
			// 
			this.toolStripMenuItemCRLDelete.Name = "toolStripMenuItemCRLDelete";
			this.toolStripMenuItemCRLDelete.ShortcutKeys = System.Windows.Forms.Keys.Delete;
			this.toolStripMenuItemCRLDelete.Size = new System.Drawing.Size(212, 22);
			this.toolStripMenuItemCRLDelete.Text = "Usuń";
			this.toolStripMenuItemCRLDelete.Click += new System.EventHandler(this.toolStripMenuItemCRLDelete_Click);
			// 
			// toolStripSeparatorCRLSelectAll
			// 
			this.toolStripSeparatorCRLSelectAll.Name = "toolStripSeparatorCRLSelectAll";
			this.toolStripSeparatorCRLSelectAll.Size = new System.Drawing.Size(209, 6);
			// 
			// toolStripMenuItemCRLSelectAll
			// 
			this.toolStripMenuItemCRLSelectAll.Name = "toolStripMenuItemCRLSelectAll";
			this.toolStripMenuItemCRLSelectAll.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.A | System.Windows.Forms.Keys.Control)));
			this.toolStripMenuItemCRLSelectAll.Size = new System.Drawing.Size(212, 22);
			this.toolStripMenuItemCRLSelectAll.Text = "Zaznacz wszystkie";
			this.toolStripMenuItemCRLSelectAll.Click += new System.EventHandler(this.toolStripMenuItemCRLSelectAll_Click);
			// 
			// labelCRL
			// 
			this.labelCRL.AutoSize = true;
			this.labelCRL.Location = new System.Drawing.Point(12, 10);
			this.labelCRL.Name = "labelCRL";
			this.labelCRL.Size = new System.Drawing.Size(106, 13);
			this.labelCRL.TabIndex = 0;
			this.labelCRL.Text = "Punkty dystrybucji crl";
			// 
			// buttonSignerCertificate
			// 
			this.buttonSignerCertificate.Enabled = false;
			this.buttonSignerCertificate.Location = new System.Drawing.Point(200, 417);
			this.buttonSignerCertificate.Name = "buttonSignerCertificate";
			this.buttonSignerCertificate.Size = new System.Drawing.Size(75, 23);
			this.buttonSignerCertificate.TabIndex = 9;
			this.buttonSignerCertificate.Text = "Podpisujący";
			this.toolTip.SetToolTip(this.buttonSignerCertificate, "Certyfikat podpisującego");
			this.buttonSignerCertificate.UseVisualStyleBackColor = true;
			this.buttonSignerCertificate.Click += new System.EventHandler(this.buttonSignerCertificate_Click);
			// 
			// buttonReferenceOpen
			// 
			this.buttonReferenceOpen.Enabled = false;
			this.buttonReferenceOpen.Location = new System.Drawing.Point(362, 197);
			this.buttonReferenceOpen.Name = "buttonReferenceOpen";
			this.buttonReferenceOpen.Size = new System.Drawing.Size(75, 23);
			this.buttonReferenceOpen.TabIndex = 6;
			this.buttonReferenceOpen.Text = "Wyświetl";
			this.toolTip.SetToolTip(this.buttonReferenceOpen, "Wyświetl zawartość referencji w domyślnej aplikacji");
			this.buttonReferenceOpen.UseVisualStyleBackColor = true;
			this.buttonReferenceOpen.Click += new System.EventHandler(this.buttonReferenceOpen_Click);
			// 
			// buttonClose
			// 
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.Location = new System.Drawing.Point(306, 593);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(75, 23);
			this.buttonClose.TabIndex = 3;
			this.buttonClose.Text = "Zamknij";
			this.toolTip.SetToolTip(this.buttonClose, "Zamknij aplikację");
			this.buttonClose.UseVisualStyleBackColor = true;
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// openFileDialog
			// 
			this.openFileDialog.Filter = "Dokumenty programu SYMERA.Quavelio (*.sxml)|*.sxml";
			this.openFileDialog.Title = "Otwieranie dokumentu";
			// 
			// buttonHelp
			// 
			this.buttonHelp.Location = new System.Drawing.Point(387, 593);
			this.buttonHelp.Name = "buttonHelp";
			this.buttonHelp.Size = new System.Drawing.Size(75, 23);
			this.buttonHelp.TabIndex = 4;
			this.buttonHelp.Text = "Pomoc";
			this.toolTip.SetToolTip(this.buttonHelp, "Wyświetl plik pomocy");
			this.buttonHelp.UseVisualStyleBackColor = true;
			this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
			// 
			// contextMenuStripSigns
			// 
			this.contextMenuStripSigns.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemSigner,
            this.toolStripMenuItemTSA,
            this.toolStripMenuItemSignDetails,
            this.toolStripSeparatorCrlRefresh,
            this.toolStripMenuItemCrlRefresh});
			this.contextMenuStripSigns.Name = "contextMenuListViewDocuments";
			this.contextMenuStripSigns.Size = new System.Drawing.Size(267, 98);
			this.contextMenuStripSigns.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStripSigns_Opening);
			// 
			// toolStripMenuItemSigner
			// 
			this.toolStripMenuItemSigner.Name = "toolStripMenuItemSigner";
			this.toolStripMenuItemSigner.Size = new System.Drawing.Size(266, 22);
			this.toolStripMenuItemSigner.Text = "Certyfikat podpisującego";
			this.toolStripMenuItemSigner.Click += new System.EventHandler(this.toolStripMenuItemSigner_Click);
			// 
			// toolStripMenuItemTSA
			// 
			this.toolStripMenuItemTSA.Name = "toolStripMenuItemTSA";
			this.toolStripMenuItemTSA.Size = new System.Drawing.Size(266, 22);
			this.toolStripMenuItemTSA.Text = "Certyfikat urzędu znakowania czasem";
			this.toolStripMenuItemTSA.Click += new System.EventHandler(this.toolStripMenuItemTSA_Click);
			// 
			// toolStripMenuItemSignDetails
			// 
			this.toolStripMenuItemSignDetails.Name = "toolStripMenuItemSignDetails";
			this.toolStripMenuItemSignDetails.Size = new System.Drawing.Size(266, 22);
			this.toolStripMenuItemSignDetails.Text = "Szczegóły podpisu";
			this.toolStripMenuItemSignDetails.Click += new System.EventHandler(this.toolStripMenuItemSignDetails_Click);
			// 
			// toolStripSeparatorCrlRefresh
			// 
			this.toolStripSeparatorCrlRefresh.Name = "toolStripSeparatorCrlRefresh";
			this.toolStripSeparatorCrlRefresh.Size = new System.Drawing.Size(263, 6);
			// 
			// toolStripMenuItemCrlRefresh
			// 
			this.toolStripMenuItemCrlRefresh.Name = "toolStripMenuItemCrlRefresh";
			this.toolStripMenuItemCrlRefresh.Size = new System.Drawing.Size(266, 22);
			this.toolStripMenuItemCrlRefresh.Text = "Aktualizuj listy crl";
			this.toolStripMenuItemCrlRefresh.Click += new System.EventHandler(this.toolStripMenuItemCrlRefresh_Click);
			// 
			// tabPageSigns
			// 
			this.tabPageSigns.Controls.Add(this.buttonAddReference);
			this.tabPageSigns.Controls.Add(this.buttonDocumentNew);
			this.tabPageSigns.Controls.Add(this.buttonReferenceDelete);
			this.tabPageSigns.Controls.Add(this.labelTimeStamp);
			this.tabPageSigns.Controls.Add(this.comboBoxTSA);
			this.tabPageSigns.Controls.Add(this.buttonSignerAdd);
			this.tabPageSigns.Controls.Add(this.comboBoxSigners);
			this.tabPageSigns.Controls.Add(this.labelSigner);
			this.tabPageSigns.Controls.Add(this.treeViewDocument);
			this.tabPageSigns.Controls.Add(this.treeViewSigns);
			this.tabPageSigns.Controls.Add(this.buttonDocumentOpen);
			this.tabPageSigns.Controls.Add(this.buttonReferenceOpen);
			this.tabPageSigns.Controls.Add(this.labelDocuments);
			this.tabPageSigns.Controls.Add(this.labelSignsVerification);
			this.tabPageSigns.Controls.Add(this.buttonTSACertificate);
			this.tabPageSigns.Controls.Add(this.buttonSignDetails);
			this.tabPageSigns.Controls.Add(this.buttonSignerCertificate);
			this.tabPageSigns.Location = new System.Drawing.Point(4, 22);
			this.tabPageSigns.Name = "tabPageSigns";
			this.tabPageSigns.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageSigns.Size = new System.Drawing.Size(452, 555);
			this.tabPageSigns.TabIndex = 0;
			this.tabPageSigns.Text = "Podpisy";
			this.tabPageSigns.UseVisualStyleBackColor = true;
			this.tabPageSigns.Enter += new System.EventHandler(this.tabPageSigns_Enter);
			// 
			// buttonAddReference
			// 
			this.buttonAddReference.Enabled = false;
			this.buttonAddReference.Location = new System.Drawing.Point(96, 197);
			this.buttonAddReference.Name = "buttonAddReference";
			this.buttonAddReference.Size = new System.Drawing.Size(75, 23);
			this.buttonAddReference.TabIndex = 3;
			this.buttonAddReference.Text = "Dodaj...";
			this.toolTip.SetToolTip(this.buttonAddReference, "Dodaj referencję nowego dokumentu...");
			this.buttonAddReference.UseVisualStyleBackColor = true;
			this.buttonAddReference.Click += new System.EventHandler(this.buttonAddReference_Click);
			// 
			// buttonDocumentNew
			// 
			this.buttonDocumentNew.Location = new System.Drawing.Point(15, 197);
			this.buttonDocumentNew.Name = "buttonDocumentNew";
			this.buttonDocumentNew.Size = new System.Drawing.Size(75, 23);
			this.buttonDocumentNew.TabIndex = 2;
			this.buttonDocumentNew.Text = "Nowy...";
			this.toolTip.SetToolTip(this.buttonDocumentNew, "Nowy dokument...");
			this.buttonDocumentNew.UseVisualStyleBackColor = true;
			this.buttonDocumentNew.Click += new System.EventHandler(this.buttonDocumentNew_Click);
			// 
			// buttonReferenceDelete
			// 
			this.buttonReferenceDelete.Enabled = false;
			this.buttonReferenceDelete.Location = new System.Drawing.Point(177, 197);
			this.buttonReferenceDelete.Name = "buttonReferenceDelete";
			this.buttonReferenceDelete.Size = new System.Drawing.Size(75, 23);
			this.buttonReferenceDelete.TabIndex = 4;
			this.buttonReferenceDelete.Text = "Usuń";
			this.toolTip.SetToolTip(this.buttonReferenceDelete, "Usuń referencję nowego dokumentu");
			this.buttonReferenceDelete.UseVisualStyleBackColor = true;
			this.buttonReferenceDelete.Click += new System.EventHandler(this.buttonReferenceDelete_Click);
			// 
			// labelTimeStamp
			// 
			this.labelTimeStamp.AutoSize = true;
			this.labelTimeStamp.Location = new System.Drawing.Point(12, 499);
			this.labelTimeStamp.Name = "labelTimeStamp";
			this.labelTimeStamp.Size = new System.Drawing.Size(82, 13);
			this.labelTimeStamp.TabIndex = 15;
			this.labelTimeStamp.Text = "Znacznik czasu";
			// 
			// comboBoxTSA
			// 
			this.comboBoxTSA.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.comboBoxTSA.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxTSA.DropDownWidth = 392;
			this.comboBoxTSA.Enabled = false;
			this.comboBoxTSA.FormattingEnabled = true;
			this.comboBoxTSA.ItemHeight = 15;
			this.comboBoxTSA.Location = new System.Drawing.Point(15, 516);
			this.comboBoxTSA.Name = "comboBoxTSA";
			this.comboBoxTSA.Size = new System.Drawing.Size(392, 21);
			this.comboBoxTSA.TabIndex = 16;
			this.comboBoxTSA.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBoxTSA_DrawItem);
			this.comboBoxTSA.MouseLeave += new System.EventHandler(this.comboBoxTSA_MouseLeave);
			this.comboBoxTSA.DropDownClosed += new System.EventHandler(this.comboBoxTSA_DropDownClosed);
			// 
			// buttonSignerAdd
			// 
			this.buttonSignerAdd.Location = new System.Drawing.Point(413, 466);
			this.buttonSignerAdd.Name = "buttonSignerAdd";
			this.buttonSignerAdd.Size = new System.Drawing.Size(24, 23);
			this.buttonSignerAdd.TabIndex = 14;
			this.buttonSignerAdd.Text = "...";
			this.toolTip.SetToolTip(this.buttonSignerAdd, "Certyfikaty użytkownika");
			this.buttonSignerAdd.UseVisualStyleBackColor = true;
			this.buttonSignerAdd.Click += new System.EventHandler(this.buttonSignerAdd_Click);
			// 
			// comboBoxSigners
			// 
			this.comboBoxSigners.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.comboBoxSigners.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxSigners.DropDownWidth = 392;
			this.comboBoxSigners.Enabled = false;
			this.comboBoxSigners.FormattingEnabled = true;
			this.comboBoxSigners.ItemHeight = 15;
			this.comboBoxSigners.Location = new System.Drawing.Point(15, 467);
			this.comboBoxSigners.Name = "comboBoxSigners";
			this.comboBoxSigners.Size = new System.Drawing.Size(392, 21);
			this.comboBoxSigners.TabIndex = 13;
			this.comboBoxSigners.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBoxSigners_DrawItem);
			this.comboBoxSigners.MouseLeave += new System.EventHandler(this.comboBoxSigners_MouseLeave);
			this.comboBoxSigners.DropDownClosed += new System.EventHandler(this.comboBoxSigners_DropDownClosed);
			// 
			// labelSigner
			// 
			this.labelSigner.AutoSize = true;
			this.labelSigner.Location = new System.Drawing.Point(12, 450);
			this.labelSigner.Name = "labelSigner";
			this.labelSigner.Size = new System.Drawing.Size(64, 13);
			this.labelSigner.TabIndex = 12;
			this.labelSigner.Text = "Podpisujący";
			// 
			// treeViewDocument
			// 
			this.treeViewDocument.ContextMenuStrip = this.contextMenuStripDocuments;
			this.treeViewDocument.HideSelection = false;
			this.treeViewDocument.ImageIndex = 0;
			this.treeViewDocument.ImageList = this.imageListDocument;
			this.treeViewDocument.ItemHeight = 18;
			this.treeViewDocument.Location = new System.Drawing.Point(15, 27);
			this.treeViewDocument.Name = "treeViewDocument";
			this.treeViewDocument.SelectedImageIndex = 0;
			this.treeViewDocument.ShowPlusMinus = false;
			this.treeViewDocument.ShowRootLines = false;
			this.treeViewDocument.Size = new System.Drawing.Size(422, 164);
			this.treeViewDocument.TabIndex = 1;
			this.treeViewDocument.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.treeViewDocument_MouseDoubleClick);
			this.treeViewDocument.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.treeViewDocument_AfterCollapse);
			this.treeViewDocument.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewDocument_AfterSelect);
			this.treeViewDocument.MouseCaptureChanged += new System.EventHandler(this.treeViewDocument_MouseCaptureChanged);
			// 
			// treeViewSigns
			// 
			this.treeViewSigns.CheckBoxes = true;
			this.treeViewSigns.ContextMenuStrip = this.contextMenuStripSigns;
			this.treeViewSigns.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
			this.treeViewSigns.HideSelection = false;
			this.treeViewSigns.ImageIndex = 0;
			this.treeViewSigns.ImageList = this.imageListStatus;
			this.treeViewSigns.ItemHeight = 18;
			this.treeViewSigns.Location = new System.Drawing.Point(15, 247);
			this.treeViewSigns.Name = "treeViewSigns";
			this.treeViewSigns.SelectedImageIndex = 0;
			this.treeViewSigns.ShowPlusMinus = false;
			this.treeViewSigns.ShowRootLines = false;
			this.treeViewSigns.Size = new System.Drawing.Size(422, 164);
			this.treeViewSigns.TabIndex = 8;
			this.treeViewSigns.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeViewSigns_AfterCheck);
			this.treeViewSigns.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.treeViewSigns_MouseDoubleClick);
			this.treeViewSigns.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.treeViewSigns_AfterCollapse);
			this.treeViewSigns.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.treeViewSigns_DrawNode);
			this.treeViewSigns.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewSigns_AfterSelect);
			this.treeViewSigns.MouseCaptureChanged += new System.EventHandler(this.treeViewSigns_MouseCaptureChanged);
			// 
			// imageListStatus
			// 
			this.imageListStatus.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListStatus.ImageStream")));
			this.imageListStatus.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListStatus.Images.SetKeyName(0, "Signature status valid.png");
			this.imageListStatus.Images.SetKeyName(1, "Signature status valid valid.png");
			this.imageListStatus.Images.SetKeyName(2, "Signature status valid incomplete.png");
			this.imageListStatus.Images.SetKeyName(3, "Signature status valid not valid.png");
			this.imageListStatus.Images.SetKeyName(4, "Signature status incomplete.png");
			this.imageListStatus.Images.SetKeyName(5, "Signature status incomplete valid.png");
			this.imageListStatus.Images.SetKeyName(6, "Signature status incomplete incomplete.png");
			this.imageListStatus.Images.SetKeyName(7, "Signature status incomplete not valid.png");
			this.imageListStatus.Images.SetKeyName(8, "Signature status not valid.png");
			this.imageListStatus.Images.SetKeyName(9, "Signature status not valid valid.png");
			this.imageListStatus.Images.SetKeyName(10, "Signature status not valid incomplete.png");
			this.imageListStatus.Images.SetKeyName(11, "Signature status not valid not valid.png");
			// 
			// buttonDocumentOpen
			// 
			this.buttonDocumentOpen.Location = new System.Drawing.Point(258, 197);
			this.buttonDocumentOpen.Name = "buttonDocumentOpen";
			this.buttonDocumentOpen.Size = new System.Drawing.Size(75, 23);
			this.buttonDocumentOpen.TabIndex = 5;
			this.buttonDocumentOpen.Text = "Otwórz...";
			this.toolTip.SetToolTip(this.buttonDocumentOpen, "Otwórz dokument...");
			this.buttonDocumentOpen.UseVisualStyleBackColor = true;
			this.buttonDocumentOpen.Click += new System.EventHandler(this.buttonDocumentOpen_Click);
			// 
			// labelSignsVerification
			// 
			this.labelSignsVerification.AutoSize = true;
			this.labelSignsVerification.Location = new System.Drawing.Point(12, 230);
			this.labelSignsVerification.Name = "labelSignsVerification";
			this.labelSignsVerification.Size = new System.Drawing.Size(44, 13);
			this.labelSignsVerification.TabIndex = 7;
			this.labelSignsVerification.Text = "Podpisy";
			this.toolTip.SetToolTip(this.labelSignsVerification, "Moment weryfikacji dokumentu");
			// 
			// buttonTSACertificate
			// 
			this.buttonTSACertificate.Enabled = false;
			this.buttonTSACertificate.Location = new System.Drawing.Point(281, 417);
			this.buttonTSACertificate.Name = "buttonTSACertificate";
			this.buttonTSACertificate.Size = new System.Drawing.Size(75, 23);
			this.buttonTSACertificate.TabIndex = 10;
			this.buttonTSACertificate.Text = "UZC";
			this.toolTip.SetToolTip(this.buttonTSACertificate, "Certyfikat urzędu znakowania czasem");
			this.buttonTSACertificate.UseVisualStyleBackColor = true;
			this.buttonTSACertificate.Click += new System.EventHandler(this.buttonTSACertificate_Click);
			// 
			// buttonSignDetails
			// 
			this.buttonSignDetails.Enabled = false;
			this.buttonSignDetails.Location = new System.Drawing.Point(362, 417);
			this.buttonSignDetails.Name = "buttonSignDetails";
			this.buttonSignDetails.Size = new System.Drawing.Size(75, 23);
			this.buttonSignDetails.TabIndex = 11;
			this.buttonSignDetails.Text = "Szczegóły";
			this.toolTip.SetToolTip(this.buttonSignDetails, "Szczegóły podpisu");
			this.buttonSignDetails.UseVisualStyleBackColor = true;
			this.buttonSignDetails.Click += new System.EventHandler(this.buttonSignDetails_Click);
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.tabPageSigns);
			this.tabControl.Controls.Add(this.tabPageSettings);
			this.tabControl.Controls.Add(this.tabPageAbout);
			this.tabControl.Location = new System.Drawing.Point(6, 6);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(460, 581);
			this.tabControl.TabIndex = 0;
			// 
			// tabPageSettings
			// 
			this.tabPageSettings.Controls.Add(this.labelLanSettings);
			this.tabPageSettings.Controls.Add(this.buttonLanSettings);
			this.tabPageSettings.Controls.Add(this.buttonSignersClear);
			this.tabPageSettings.Controls.Add(this.labelSignersClear);
			this.tabPageSettings.Controls.Add(this.labelNtpSerwer);
			this.tabPageSettings.Controls.Add(this.comboBoxNtpSerwer);
			this.tabPageSettings.Controls.Add(this.buttonTSADelete);
			this.tabPageSettings.Controls.Add(this.buttonTSAEdit);
			this.tabPageSettings.Controls.Add(this.buttonTSAAdd);
			this.tabPageSettings.Controls.Add(this.listViewTSA);
			this.tabPageSettings.Controls.Add(this.labelTSA);
			this.tabPageSettings.Controls.Add(this.buttonCheckUpdates);
			this.tabPageSettings.Controls.Add(this.labelCheckUpdates);
			this.tabPageSettings.Controls.Add(this.checkBoxCloseAfterCrl);
			this.tabPageSettings.Controls.Add(this.checkBoxCrlRefreshAtStart);
			this.tabPageSettings.Controls.Add(this.buttonCrlRefresh);
			this.tabPageSettings.Controls.Add(this.buttonCRLDelete);
			this.tabPageSettings.Controls.Add(this.buttonCRLEdit);
			this.tabPageSettings.Controls.Add(this.buttonCRLAdd);
			this.tabPageSettings.Controls.Add(this.listViewCRL);
			this.tabPageSettings.Controls.Add(this.labelCRL);
			this.tabPageSettings.Location = new System.Drawing.Point(4, 22);
			this.tabPageSettings.Name = "tabPageSettings";
			this.tabPageSettings.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageSettings.Size = new System.Drawing.Size(452, 555);
			this.tabPageSettings.TabIndex = 1;
			this.tabPageSettings.Text = "Ustawienia";
			this.tabPageSettings.UseVisualStyleBackColor = true;
			this.tabPageSettings.Enter += new System.EventHandler(this.tabPageSettings_Enter);
			// 
			// labelLanSettings
			// 
			this.labelLanSettings.AutoSize = true;
			this.labelLanSettings.Location = new System.Drawing.Point(12, 499);
			this.labelLanSettings.Name = "labelLanSettings";
			this.labelLanSettings.Size = new System.Drawing.Size(28, 13);
			this.labelLanSettings.TabIndex = 15;
			this.labelLanSettings.Text = "Sieć";
			// 
			// buttonLanSettings
			// 
			this.buttonLanSettings.Location = new System.Drawing.Point(15, 515);
			this.buttonLanSettings.Name = "buttonLanSettings";
			this.buttonLanSettings.Size = new System.Drawing.Size(75, 23);
			this.buttonLanSettings.TabIndex = 16;
			this.buttonLanSettings.Text = "Proxy";
			this.toolTip.SetToolTip(this.buttonLanSettings, "Ustawienia serwera proxy");
			this.buttonLanSettings.UseVisualStyleBackColor = true;
			this.buttonLanSettings.Click += new System.EventHandler(this.buttonLanSettings_Click);
			// 
			// buttonSignersClear
			// 
			this.buttonSignersClear.Location = new System.Drawing.Point(96, 515);
			this.buttonSignersClear.Name = "buttonSignersClear";
			this.buttonSignersClear.Size = new System.Drawing.Size(75, 23);
			this.buttonSignersClear.TabIndex = 18;
			this.buttonSignersClear.Text = "Wyczyść";
			this.toolTip.SetToolTip(this.buttonSignersClear, "Wyszyść listę ostatnio używanych certyfikatów");
			this.buttonSignersClear.UseVisualStyleBackColor = true;
			this.buttonSignersClear.Click += new System.EventHandler(this.buttonSignersClear_Click);
			// 
			// labelSignersClear
			// 
			this.labelSignersClear.AutoSize = true;
			this.labelSignersClear.Location = new System.Drawing.Point(93, 499);
			this.labelSignersClear.Name = "labelSignersClear";
			this.labelSignersClear.Size = new System.Drawing.Size(64, 13);
			this.labelSignersClear.TabIndex = 17;
			this.labelSignersClear.Text = "Podpisujący";
			// 
			// labelNtpSerwer
			// 
			this.labelNtpSerwer.AutoSize = true;
			this.labelNtpSerwer.Location = new System.Drawing.Point(12, 450);
			this.labelNtpSerwer.Name = "labelNtpSerwer";
			this.labelNtpSerwer.Size = new System.Drawing.Size(131, 13);
			this.labelNtpSerwer.TabIndex = 13;
			this.labelNtpSerwer.Text = "Preferowany serwer czasu";
			// 
			// comboBoxNtpSerwer
			// 
			this.comboBoxNtpSerwer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxNtpSerwer.FormattingEnabled = true;
			this.comboBoxNtpSerwer.Items.AddRange(new object[] {
            "tempus1.gum.gov.pl",
            "tempus2.gum.gov.pl"});
			this.comboBoxNtpSerwer.Location = new System.Drawing.Point(15, 467);
			this.comboBoxNtpSerwer.Name = "comboBoxNtpSerwer";
			this.comboBoxNtpSerwer.Size = new System.Drawing.Size(422, 21);
			this.comboBoxNtpSerwer.TabIndex = 14;
			// 
			// buttonTSADelete
			// 
			this.buttonTSADelete.Enabled = false;
			this.buttonTSADelete.Location = new System.Drawing.Point(177, 417);
			this.buttonTSADelete.Name = "buttonTSADelete";
			this.buttonTSADelete.Size = new System.Drawing.Size(75, 23);
			this.buttonTSADelete.TabIndex = 12;
			this.buttonTSADelete.Text = "Usuń";
			this.toolTip.SetToolTip(this.buttonTSADelete, "Usuń urząd znakowania czasem");
			this.buttonTSADelete.UseVisualStyleBackColor = true;
			this.buttonTSADelete.Click += new System.EventHandler(this.buttonTSADelete_Click);
			// 
			// buttonTSAEdit
			// 
			this.buttonTSAEdit.Enabled = false;
			this.buttonTSAEdit.Location = new System.Drawing.Point(96, 417);
			this.buttonTSAEdit.Name = "buttonTSAEdit";
			this.buttonTSAEdit.Size = new System.Drawing.Size(75, 23);
			this.buttonTSAEdit.TabIndex = 11;
			this.buttonTSAEdit.Text = "Edytuj";
			this.toolTip.SetToolTip(this.buttonTSAEdit, "Edytuj urząd znakowania czasem");
			this.buttonTSAEdit.UseVisualStyleBackColor = true;
			this.buttonTSAEdit.Click += new System.EventHandler(this.buttonTSAEdit_Click);
			// 
			// buttonTSAAdd
			// 
			this.buttonTSAAdd.Location = new System.Drawing.Point(15, 417);
			this.buttonTSAAdd.Name = "buttonTSAAdd";
			this.buttonTSAAdd.Size = new System.Drawing.Size(75, 23);
			this.buttonTSAAdd.TabIndex = 10;
			this.buttonTSAAdd.Text = "Dodaj...";
			this.toolTip.SetToolTip(this.buttonTSAAdd, "Dodaj nowy urząd znakowania czasem");
			this.buttonTSAAdd.UseVisualStyleBackColor = true;
			this.buttonTSAAdd.Click += new System.EventHandler(this.buttonTSAAdd_Click);
			// 
			// listViewTSA
			// 
			this.listViewTSA.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderTSAName,
            this.columnHeaderTSAPolicy,
            this.columnHeaderTSAAddress,
            this.columnHeaderTSASignRequest,
            this.columnHeaderUseProxy});
			this.listViewTSA.Enabled = false;
			this.listViewTSA.FullRowSelect = true;
			this.listViewTSA.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewTSA.HideSelection = false;
			this.listViewTSA.Location = new System.Drawing.Point(15, 273);
			this.listViewTSA.Name = "listViewTSA";
			this.listViewTSA.Size = new System.Drawing.Size(422, 138);
			this.listViewTSA.SmallImageList = this.imageList;
			this.listViewTSA.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listViewTSA.TabIndex = 9;
			this.listViewTSA.UseCompatibleStateImageBehavior = false;
			this.listViewTSA.View = System.Windows.Forms.View.Details;
			this.listViewTSA.DoubleClick += new System.EventHandler(this.listViewTSA_DoubleClick);
			this.listViewTSA.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.listViewTSA_ItemSelectionChanged);
			// 
			// columnHeaderTSAName
			// 
			this.columnHeaderTSAName.Text = "Nazwa";
			this.columnHeaderTSAName.Width = 100;
			// 
			// columnHeaderTSAPolicy
			// 
			this.columnHeaderTSAPolicy.Text = "Polityka";
			this.columnHeaderTSAPolicy.Width = 100;
			// 
			// columnHeaderTSAAddress
			// 
			this.columnHeaderTSAAddress.Text = "Adres";
			this.columnHeaderTSAAddress.Width = 100;
			// 
			// columnHeaderTSASignRequest
			// 
			this.columnHeaderTSASignRequest.Text = "Wymaga autoryzacji";
			this.columnHeaderTSASignRequest.Width = 50;
			// 
			// columnHeaderUseProxy
			// 
			this.columnHeaderUseProxy.Text = "Połączenie przez serwer proxy";
			this.columnHeaderUseProxy.Width = 50;
			// 
			// labelTSA
			// 
			this.labelTSA.AutoSize = true;
			this.labelTSA.Location = new System.Drawing.Point(12, 256);
			this.labelTSA.Name = "labelTSA";
			this.labelTSA.Size = new System.Drawing.Size(139, 13);
			this.labelTSA.TabIndex = 8;
			this.labelTSA.Text = "Urzędy znakowania czasem";
			// 
			// buttonCheckUpdates
			// 
			this.buttonCheckUpdates.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCheckUpdates.Location = new System.Drawing.Point(177, 515);
			this.buttonCheckUpdates.Name = "buttonCheckUpdates";
			this.buttonCheckUpdates.Size = new System.Drawing.Size(75, 23);
			this.buttonCheckUpdates.TabIndex = 20;
			this.buttonCheckUpdates.Text = "Sprawdź...";
			this.toolTip.SetToolTip(this.buttonCheckUpdates, "Sprawdzenie aktualności wersji aplikacji");
			this.buttonCheckUpdates.UseVisualStyleBackColor = true;
			this.buttonCheckUpdates.Click += new System.EventHandler(this.buttonCheckUpdates_Click);
			// 
			// labelCheckUpdates
			// 
			this.labelCheckUpdates.AutoSize = true;
			this.labelCheckUpdates.Location = new System.Drawing.Point(174, 499);
			this.labelCheckUpdates.Name = "labelCheckUpdates";
			this.labelCheckUpdates.Size = new System.Drawing.Size(40, 13);
			this.labelCheckUpdates.TabIndex = 19;
			this.labelCheckUpdates.Text = "Wersja";
			// 
			// checkBoxCloseAfterCrl
			// 
			this.checkBoxCloseAfterCrl.AutoSize = true;
			this.checkBoxCloseAfterCrl.Location = new System.Drawing.Point(35, 232);
			this.checkBoxCloseAfterCrl.Name = "checkBoxCloseAfterCrl";
			this.checkBoxCloseAfterCrl.Size = new System.Drawing.Size(308, 17);
			this.checkBoxCloseAfterCrl.TabIndex = 7;
			this.checkBoxCloseAfterCrl.Text = "Zamknij automatycznie okno po zakończeniu aktualizacji crl";
			this.checkBoxCloseAfterCrl.UseVisualStyleBackColor = true;
			// 
			// checkBoxCrlRefreshAtStart
			// 
			this.checkBoxCrlRefreshAtStart.AutoSize = true;
			this.checkBoxCrlRefreshAtStart.Location = new System.Drawing.Point(35, 208);
			this.checkBoxCrlRefreshAtStart.Name = "checkBoxCrlRefreshAtStart";
			this.checkBoxCrlRefreshAtStart.Size = new System.Drawing.Size(285, 17);
			this.checkBoxCrlRefreshAtStart.TabIndex = 6;
			this.checkBoxCrlRefreshAtStart.Text = "Aktualizuj crl automatycznie przy uruchomieniu aplikacji";
			this.checkBoxCrlRefreshAtStart.UseVisualStyleBackColor = true;
			// 
			// buttonCrlRefresh
			// 
			this.buttonCrlRefresh.Location = new System.Drawing.Point(362, 175);
			this.buttonCrlRefresh.Name = "buttonCrlRefresh";
			this.buttonCrlRefresh.Size = new System.Drawing.Size(75, 23);
			this.buttonCrlRefresh.TabIndex = 5;
			this.buttonCrlRefresh.Text = "Aktualizuj...";
			this.toolTip.SetToolTip(this.buttonCrlRefresh, "Aktualizuj crl");
			this.buttonCrlRefresh.UseVisualStyleBackColor = true;
			this.buttonCrlRefresh.Click += new System.EventHandler(this.buttonCRLRefresh_Click);
			// 
			// buttonCountersign
			// 
			this.buttonCountersign.Enabled = false;
			this.buttonCountersign.Location = new System.Drawing.Point(224, 593);
			this.buttonCountersign.Name = "buttonCountersign";
			this.buttonCountersign.Size = new System.Drawing.Size(76, 23);
			this.buttonCountersign.TabIndex = 2;
			this.buttonCountersign.Text = "Kontrasygnuj";
			this.toolTip.SetToolTip(this.buttonCountersign, "Kontrasygnuj podpisy");
			this.buttonCountersign.UseVisualStyleBackColor = true;
			this.buttonCountersign.Click += new System.EventHandler(this.buttonCountersign_Click);
			// 
			// buttonSign
			// 
			this.buttonSign.Enabled = false;
			this.buttonSign.Location = new System.Drawing.Point(142, 593);
			this.buttonSign.Name = "buttonSign";
			this.buttonSign.Size = new System.Drawing.Size(76, 23);
			this.buttonSign.TabIndex = 1;
			this.buttonSign.Text = "Podpisz";
			this.toolTip.SetToolTip(this.buttonSign, "Złóż podpis");
			this.buttonSign.UseVisualStyleBackColor = true;
			this.buttonSign.Click += new System.EventHandler(this.buttonSign_Click);
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.DefaultExt = "sxml";
			this.saveFileDialog.Filter = "Dokument programu SYMERA.Quavelio (*.sxml)|*.sxml";
			this.saveFileDialog.RestoreDirectory = true;
			this.saveFileDialog.Title = "Nowy dokument";
			// 
			// FormMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(471, 625);
			this.Controls.Add(this.buttonCountersign);
			this.Controls.Add(this.buttonHelp);
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.buttonSign);
			this.Controls.Add(this.tabControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "FormMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "SYMERA.Quavelio";
			this.Shown += new System.EventHandler(this.FormMain_Shown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
			this.contextMenuStripDocuments.ResumeLayout(false);
			this.tabPageAbout.ResumeLayout(false);
			this.tabPageAbout.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSymeraQuavelio)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxBRILADOR)).EndInit();
			this.contextMenuStripCRL.ResumeLayout(false);
			this.contextMenuStripSigns.ResumeLayout(false);
			this.tabPageSigns.ResumeLayout(false);
			this.tabPageSigns.PerformLayout();
			this.tabControl.ResumeLayout(false);
			this.tabPageSettings.ResumeLayout(false);
			this.tabPageSettings.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		#region MainFormInitial
		/// <summary>
		/// Inicjalizacja zmiennych programu
		/// </summary>
		private void InitializeApplication()
		{
			// Loads the RTF licence text into the read-only box on the About tab.
			this.richTextBoxLicence.Rtf = Properties.Resources.Licence;

			// These are appended after the four designer images, so the list holds six: 3 is the
			// time stamp, 4 the CRL icon and 5 the certificate icon. The draw and add handlers
			// address them from the end (Count-3, Count-2, Count-1), so appending more images here
			// would shift those indices.
			this.imageList.Images.Add(Properties.Resources.CRL_icon);
			this.imageList.Images.Add(Properties.Resources.Certificate_icon_valid);

			// rejestr systemowy
			ApplicationRegistry register = new ApplicationRegistry();

			// serwer czasu
			int ntpIndex = 0;
			// The stored index selects the preferred time server; it has to fall within the two
			// entries the designer puts in the combo.
			register.GetNtpIndex(out ntpIndex);
			this.comboBoxNtpSerwer.SelectedIndex = ntpIndex;

			// certyfikaty podpisujacych
			int signerIndex = -1;
			// Index of the last used signer, or -1 when none was stored; GetSigners fills the
			// combo from the registry and receives the index by ref.
			register.GetSignerIndex(out signerIndex);
			register.GetSigners(this.comboBoxSigners.Items, ref signerIndex);

			// wyswietlenie certyfikatow
			this.comboBoxSigners.Enabled = this.comboBoxSigners.Items.Count > 0;
			if(this.comboBoxSigners.Enabled)
			{
				// A missing or too large index falls back to the first entry. Example: a stored 3
				// with two items becomes 0.
				if(signerIndex == -1 || signerIndex > this.comboBoxSigners.Items.Count)
					signerIndex = 0;

				// Second range check: an index equal to Count passes the test above but fails this
				// one, so item 0 is shown. Example: index 2 with two items shows item 0.
				if((signerIndex > -1) && (signerIndex < this.comboBoxSigners.Items.Count))
					this.comboBoxSigners.Text = ((SignerComboBoxItem) this.comboBoxSigners.Items[signerIndex]).Content;
				else
					this.comboBoxSigners.Text = ((SignerComboBoxItem) this.comboBoxSigners.Items[0]).Content;
			}

			// lista dystrybucji crl
			register.GetRepositoryCRL(this.listViewCRL.Items);

			// The CRL list is enabled only when the registry supplied entries. Selecting the first
			// entry drives the Edit/Delete buttons through ItemSelectionChanged.
			this.listViewCRL.Enabled = this.listViewCRL.Items.Count > 0;
			if(this.listViewCRL.Enabled)
			{
				this.listViewCRL.Items[0].Selected = true;
			}

			// Refreshing needs at least one distribution point, so the refresh button follows the
			// list's enabled state.
			this.buttonCrlRefresh.Enabled = this.listViewCRL.Enabled;


			//lista urzedow znakowania czasem
			register.GetRepositoryTSA(this.listViewTSA.Items, this.comboBoxTSA.Items);

			// Same rule for the time-stamp authorities; GetRepositoryTSA fills both this list and
			// the time-stamp combo.
			this.listViewTSA.Enabled = this.listViewTSA.Items.Count > 0;
			if(this.listViewTSA.Enabled)
			{
				this.listViewTSA.Items[0].Selected = true;
			}

			// automatyczne aktualizowanie list dystrybucji crl
			bool refreshCrlAtStart = false;
			// Restores the two CRL refresh options; FormMain_Shown reads the first one to decide
			// on an automatic refresh.
			register.GetCrlRefreshAtStart(out refreshCrlAtStart);
			this.checkBoxCrlRefreshAtStart.Checked = refreshCrlAtStart;

			bool closeAfter = false;
			register.GetCrlRefreshCloseAfter(out closeAfter);
			this.checkBoxCloseAfterCrl.Checked = closeAfter;

			// Reads Items[0] unconditionally, so GetRepositoryTSA has to leave at least one entry
			// in the combo. The handlers that rebuild the combo always put the no-time-stamp entry
			// first.
			this.comboBoxTSA.Enabled = true;
			this.comboBoxTSA.Text = ((TsaComboBoxItem) this.comboBoxTSA.Items[0]).Content;

			// ustawienia serwera proxy
			register.GetLanSettings(ref this.proxy);

			// Shows the product version and the running CLR version on the About tab.
			this.labelApplicationVersion.Text = String.Format("Wersja {0}", System.Windows.Forms.Application.ProductVersion);
			this.labelFrameworkVersion.Text = String.Format("Wersja {0}", System.Environment.Version);
		}

		#endregion

		#region MainForm
		//
		// Konstruktor formatki głównej aplikacji
		//
		//
		private string startUpparam = String.Empty;
		/// <summary>
		/// Constructor used when a path is given at start-up. For an existing file it opens and
		/// verifies the document. For a missing path ending in .sxml it prepares a new empty
		/// document at that path. An empty argument skips both cases and only sets the sign
		/// buttons.
		/// </summary>
		public FormMain(string startUpparam)
		{
			InitializeComponent();
			InitializeApplication();

			this.startUpparam = startUpparam;

			if(this.startUpparam != String.Empty)
			{
				// The path is made absolute before the working directory changes below, so it
				// keeps pointing at the same file.
				this.startUpparam = startUpparam = Path.GetFullPath(startUpparam);
				this.Cursor = Cursors.WaitCursor;

				// Default failure text; DocumentOpen may replace it through ref, for example when
				// the schema cannot be fetched.
				string message = String.Format("Wskazany dokument {0} \r\nnie zawiera podpisów lub jest niepoprawny.\r\n\r\nDokument nie zostanie otwarty.", startUpparam);
				if(File.Exists(this.startUpparam))
				{
					if(DocumentOpen(this.startUpparam, ref message))
					{
						// Verification runs with the document's folder as the working directory.
						Directory.SetCurrentDirectory(Path.GetDirectoryName(this.startUpparam));
						documentStatus = this.VerifyDocument(startUpparam);

						// A BadFormat result discards the tree and icons built by DocumentOpen, so
						// no partially loaded document stays on screen.
						if(documentStatus != DocumentStatus.BadFormat)
						{
							SetDocumentStatusIcon(documentStatus);
						}
						else
						{
							treeViewDocument.Nodes.Clear();
							imageListDocument.Images.Clear();

							treeViewSigns.Nodes.Clear();

							buttonSignerCertificate.Enabled = false;
							buttonTSACertificate.Enabled = false;
							buttonSignDetails.Enabled = false;

							treeViewSigns.Refresh();

							message = String.Format("Wskazany dokument {0} \r\nnie zawiera podpisów lub jest niepoprawny.\r\n\r\nDokument nie zostanie otwarty.", startUpparam);
							MessageBox.Show(message, "Otwieranie dokumentu", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						}
					}
					else
					{
						MessageBox.Show(message, "Otwieranie dokumentu", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
				}
				else
				{
					// A path that does not exist but ends in .sxml (ignoring case) is taken as the
					// name of a new document, in the same way as buttonDocumentNew_Click.
					if(Path.GetExtension(this.startUpparam).ToLower().Equals(".sxml"))
					{
						saveFileDialog.FileName = startUpparam;

						string directory = Path.GetDirectoryName(saveFileDialog.FileName);
						// The new document's folder becomes the working directory before the name
						// is checked.
						Directory.SetCurrentDirectory(directory);

						// sprawdzenie poprawnosci nazwy pliku
						if(FileIO.ValidFileName(FileIO.FileName(saveFileDialog.FileName)))
						{
							TreeViewDocumentTag documentTag = new TreeViewDocumentTag();
							documentTag.name = FileIO.FileNameWithoutExtension(saveFileDialog.FileName);
							documentTag.nameWithoutExtension = FileIO.FileNameWithoutExtension(saveFileDialog.FileName);
							documentTag.path = FileIO.FilePath(saveFileDialog.FileName);
							documentTag.fullName = saveFileDialog.FileName;
							// signed is set true on a new-document root so AfterSelect never
							// enables Delete for it; toOpen false keeps View disabled.
							documentTag.signed = true;
							documentTag.toOpen = false;
							documentTag.newDocument = true;

							TreeNode documentNode = new TreeNode();
							documentNode.Text = documentTag.nameWithoutExtension;

							// This is the first image in the still-empty list. ImageIndex -1 makes
							// the node fall back to the tree's default ImageIndex 0, which is this
							// icon.
							this.imageListDocument.Images.Add(FileIO.FileIcon(".sxml", true));

							documentNode.ImageIndex = -1;
							documentNode.StateImageIndex = documentNode.ImageIndex;
							documentNode.SelectedImageIndex = documentNode.ImageIndex;
				
							documentNode.Tag = documentTag;
							treeViewDocument.Nodes.Add(documentNode);

							// References can now be added; signing stays disabled until at least
							// one reference exists.
							this.buttonAddReference.Enabled = true;
						}
					}
				}

				this.Cursor = Cursors.Default;
			}

			// Signing needs a signer in the combo, a document root, and at least one reference
			// under that root.
			this.buttonSign.Enabled = (this.comboBoxSigners.Items.Count > 0) && (this.treeViewDocument.Nodes.Count > 0) && (this.treeViewDocument.Nodes[0].Nodes.Count > 0);
			this.buttonCountersign.Enabled = false;
		}

		/// <summary>
		/// Konstruktor formatki głównej aplikacji
		/// </summary>
		public FormMain()
		{
			// Constructor without a start-up file; Sign and Countersign keep their designer state,
			// which is disabled.
			InitializeComponent();
			InitializeApplication();
		}
		#endregion

		#region MainFormEvents

		/// <summary>
		/// Zdarzenie sprawdzenia aktualizacji przy uruchomieniu formatki
		/// </summary>
		private void FormMain_Shown(object sender, System.EventArgs e)
		{
			// sprawdzenie aktualizacji aplikacji
			FormCheckUpdates formCheckUpdates = new FormCheckUpdates(this.proxy, true);
			// showCheckUpdates is read right after construction. When it is false the form is
			// closed without ever being displayed.
			if(formCheckUpdates.showCheckUpdates)
				formCheckUpdates.ShowDialog();
			else
				formCheckUpdates.Close();

			// autmoatyczna aktualizacja list crl
			if(this.checkBoxCrlRefreshAtStart.Checked && (this.listViewCRL.Items.Count > 0))
			{
				// Reuses the refresh button handler, which also reverifies any open document and
				// resets the signature buttons.
				this.buttonCRLRefresh_Click(sender, e);
			}
		}

		/// <summary>
		/// Zdarzenie zakończenia sesji i zapisania informacji w rejestrze systemowym
		/// </summary>
		private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
		{
			// rejestr windows
			ApplicationRegistry register = new ApplicationRegistry();

			// wskaznik wybranego certyfikatu podpisujacego
			register.SetSignerIndex(this.comboBoxSigners.SelectedIndex);

			// zapis danych o certyfikatach podpisujacych
			register.SetSigners(this.comboBoxSigners.Items);

			// zapis informacji o dystrybucji CRL
			register.SetRepositoryCRL(this.listViewCRL.Items);

			// flaga automatycznego pobierania informacji o CRL
			register.SetCrlRefreshAtStart(this.checkBoxCrlRefreshAtStart.Checked);

			// flaga automatycznego zamykania okna po zakończeniu aktualizacji CRL
			register.SetCrlRefreshCloseAfter(this.checkBoxCloseAfterCrl.Checked);

			// zapis infomracji o urzedach znakowania czasem
			register.SetRepositoryTSA(this.listViewTSA.Items);

			// ustawienia sieci, itp
			register.SetLanSettings(this.proxy);

			// zapis wskaznika wybranego serwera czasu
			register.SetNtpIndex(this.comboBoxNtpSerwer.SelectedIndex);
		}

		/// <summary>
		/// Tworzenie i modyfikacja pozycji menu podręcznego plików referencji i nowego dokumentu
		/// </summary>
		private void contextMenuListViewDocuments_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Each menu item copies the enabled state of its matching button, so the enabling
			// rules live only in the button-updating handlers.
			this.toolStripMenuItemAddReference.Enabled = this.buttonAddReference.Enabled;
			this.toolStripMenuItemDeleteReference.Enabled = this.buttonReferenceDelete.Enabled;
			this.toolStripMenuItemDocumentsOpen.Enabled = this.buttonReferenceOpen.Enabled;
			this.toolStripMenuItemDeleteReference.Enabled = this.buttonReferenceDelete.Enabled;
		}

		/// <summary>
		/// Pozycja menu podręcznego Nowy...
		/// </summary>
		private void nowyToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// Each context-menu handler simply forwards to the matching button handler with its
			// own sender and arguments.
			this.buttonDocumentNew_Click(sender, e);
		}

		/// <summary>
		/// Pozycja menu podręcznego Dodaj...
		/// </summary>
		private void toolStripMenuItemAddReference_Click(object sender, System.EventArgs e)
		{
			this.buttonAddReference_Click(sender, e);
		}

		/// <summary>
		/// Pozycja menu podręcznego Usuń
		/// </summary>
		private void toolStripMenuItemDeleteReference_Click(object sender, System.EventArgs e)
		{
			this.buttonReferenceDelete_Click(sender, e);
		}

		/// <summary>
		/// Pozycja menu podręcznego Otwórz...
		/// </summary>
		private void toolStripMenuItemDocumentOpen_Click(object sender, System.EventArgs e)
		{
			this.buttonDocumentOpen_Click(sender, e);
		}

		/// <summary>
		/// Pozycja menu podręcznego Wyświetl
		/// </summary>
		private void toolStripMenuItemDocumentsOpen_Click(object sender, System.EventArgs e)
		{
			this.buttonReferenceOpen_Click(sender, e);
		}

		#endregion

		#region ContextMenuStripSignsEvents
		private void contextMenuStripSigns_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Items are addressed by position in their AddRange order: 0 is the signer
			// certificate, 1 the time-stamp authority certificate, 2 the details.
			this.contextMenuStripSigns.Items[0].Enabled = this.buttonSignerCertificate.Enabled;
			this.contextMenuStripSigns.Items[1].Enabled = this.buttonTSACertificate.Enabled;
			this.contextMenuStripSigns.Items[2].Enabled = this.buttonSignDetails.Enabled;

			// The details button is set from the current selection after the menu items have been
			// copied from the buttons.
			this.buttonSignDetails.Enabled = this.treeViewSigns.SelectedNode != null;
			// The CRL refresh entry needs at least one distribution point.
			this.toolStripMenuItemCrlRefresh.Enabled = (this.listViewCRL.Items.Count > 0);
		}
		
		private void toolStripMenuItemSigner_Click(object sender, EventArgs e)
		{
			this.buttonSignerCertificate_Click(sender, e);
		}

		private void toolStripMenuItemTSA_Click(object sender, EventArgs e)
		{
			this.buttonTSACertificate_Click(sender, e);
		}

		private void toolStripMenuItemSignDetails_Click(object sender, System.EventArgs e)
		{
			this.buttonSignDetails_Click(sender, e);
		}

		private void toolStripMenuItemCrlRefresh_Click(object sender, EventArgs e)
		{
			// The refresh disables the three signature buttons. VerifyDocument has meanwhile
			// selected the first root signature, so the buttons are recomputed from that
			// selection.
			this.buttonCRLRefresh_Click(sender, e);

			this.buttonSignerCertificate.Enabled = (this.treeViewSigns.SelectedNode != null);	
			// Tag is cast to SignatureInfo. The time-stamp authority button needs a certificate
			// recorded for that signature.
			this.buttonTSACertificate.Enabled = (this.treeViewSigns.SelectedNode != null) && (((FormMain.SignatureInfo) this.treeViewSigns.SelectedNode.Tag).x509TSA != null);
			this.buttonSignDetails.Enabled = (this.treeViewSigns.SelectedNode != null);
		}
		#endregion

		#region TabPageSignsEvents

		private void tabPageSigns_Enter(object sender, System.EventArgs e)
		{
			// Entering the tab restores the signature buttons from the current selection in the
			// signature tree.
			this.buttonSignerCertificate.Enabled = (this.treeViewSigns.SelectedNode != null);
			this.buttonTSACertificate.Enabled = (this.treeViewSigns.SelectedNode != null) && (((FormMain.SignatureInfo) this.treeViewSigns.SelectedNode.Tag).x509TSA != null);
			this.buttonSignDetails.Enabled = (this.treeViewSigns.SelectedNode != null);

			bool nodeChecked = false;
			// Only root nodes are scanned for a tick; a ticked root switches the form from signing
			// to countersigning.
			foreach (TreeNode node in this.treeViewSigns.Nodes)
			{
				nodeChecked = node.Checked;
				if(nodeChecked)
					break;
			}

			// Sign and Countersign exclude each other. Sign needs no ticked signature plus a
			// signer, a document and a reference; Countersign needs a ticked signature and a
			// signer.
			this.buttonSign.Enabled = !(nodeChecked) && (this.comboBoxSigners.Items.Count > 0) && (this.treeViewDocument.Nodes.Count > 0) && (this.treeViewDocument.Nodes[0].Nodes.Count > 0);
			this.buttonCountersign.Enabled = nodeChecked && (this.comboBoxSigners.Items.Count > 0);
		}

		private void treeViewDocument_AfterCollapse(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Re-expanding after every collapse keeps the tree fully open; the designer already
			// hides the plus/minus signs.
			this.treeViewDocument.ExpandAll();
		}

		private void treeViewDocument_MouseCaptureChanged(object sender, System.EventArgs e)
		{
			// Selects the node under the cursor whenever mouse capture changes, so a right click
			// selects the node the context menu then acts on.
			System.Drawing.Point location = (sender as TreeView).PointToClient(Cursor.Position);

			if(this.treeViewDocument.GetNodeAt(location.X, location.Y) != null)
				this.treeViewDocument.SelectedNode = this.treeViewDocument.GetNodeAt(location.X, location.Y);

			// View is allowed only for references marked toOpen, which ParseDocument sets for
			// unsigned files inside the document folder.
			this.buttonReferenceOpen.Enabled = (this.treeViewDocument.SelectedNode != null) && ((FormMain.TreeViewDocumentTag) this.treeViewDocument.SelectedNode.Tag).toOpen;
		}

		private void treeViewDocument_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// A double click runs the View handler, which applies its own signed/toOpen test.
			this.buttonReferenceOpen_Click(sender, e);
		}

		private void treeViewDocument_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// Delete is limited to references of a new document that are not signed files. The
			// new-document root has signed set true, so it is never deletable.
			this.buttonReferenceDelete.Enabled = (this.treeViewDocument.SelectedNode != null) && ((FormMain.TreeViewDocumentTag)this.treeViewDocument.SelectedNode.Tag).newDocument
				&& !((FormMain.TreeViewDocumentTag)this.treeViewDocument.SelectedNode.Tag).signed;
			this.buttonReferenceOpen.Enabled = (this.treeViewDocument.SelectedNode != null) && ((FormMain.TreeViewDocumentTag)this.treeViewDocument.SelectedNode.Tag).toOpen;
		}

		//
		// zdarzenie wywołane naciśnięciem przycisku Nowy...
		//		
		private void buttonDocumentNew_Click(object sender, EventArgs e)
		{
			// sprawdzenie czy w widoku dokumentu jest drzewo wezlow
			// pytanie o zamkniecie otwartego dokumentu
			if(this.treeViewDocument.Nodes.Count > 0)
			{
				// Creating a document first asks whether to close the open one; answering No
				// leaves everything unchanged.
				string message = "Czy zamknąć bieżący dokument i rozpocząć tworzenie nowego dokumentu?"; 

				if(MessageBox.Show(message, "Tworzenie nowego dokumentu", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					// wyczyszczenie obszaru drzewa
					this.treeViewDocument.Nodes.Clear();

					// Icons are cleared along with the tree, so the new document's icon becomes
					// index 0.
					this.imageListDocument.Images.Clear();
					this.treeViewSigns.Nodes.Clear();
					this.treeViewSigns.Refresh();
					this.buttonSignerCertificate.Enabled = false;
					this.buttonTSACertificate.Enabled = false;
					this.buttonSignDetails.Enabled = false;

					this.buttonSign.Enabled = false;
					this.buttonCountersign.Enabled = false;
				}
				else
				{
					return;
				}
			}

			// wybranie lokalizacji i nazwy nowego dokumentu
			this.saveFileDialog.FileName = "Dokument";
			// The save dialog reopens until an acceptable name is given or Cancel is pressed; an
			// invalid name shows a message and loops. No file is written here; the path is only
			// recorded in the root tag.
			while(this.saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				// sprawdzenie poprawnosci nazwy pliku
				if(FileIO.ValidFileName(FileIO.FileName(saveFileDialog.FileName)))
				{
					// ustawienie informacji w wezle dokumentu
					TreeViewDocumentTag documentTag = new TreeViewDocumentTag();
					documentTag.name = FileIO.FileNameWithoutExtension(this.saveFileDialog.FileName);
					documentTag.nameWithoutExtension = FileIO.FileNameWithoutExtension(this.saveFileDialog.FileName);
					documentTag.path = FileIO.FilePath(this.saveFileDialog.FileName);
					documentTag.fullName = this.saveFileDialog.FileName;
					// Same flag values as in the start-up path: the root counts as signed, cannot
					// be opened, and is marked new.
					documentTag.signed = true;
					documentTag.toOpen = false;
					documentTag.newDocument = true;

					// dodanie wezla do drzewa
					TreeNode documentNode = new TreeNode();
					documentNode.Text = documentTag.nameWithoutExtension;

					this.imageListDocument.Images.Add(FileIO.FileIcon(".sxml", true));

					documentNode.ImageIndex = -1;
					documentNode.StateImageIndex = documentNode.ImageIndex;
					documentNode.SelectedImageIndex = documentNode.ImageIndex;
				
					documentNode.Tag = documentTag;
					this.treeViewDocument.Nodes.Add(documentNode);

					this.buttonAddReference.Enabled = true;
					break;
				}
				else
				{
					// Only the file name, without its folder, is quoted in the message.
					string message = String.Format("Podana nazwa dokumentu:\n{0},\njest nieprawidłowa.\r\n\r\nUsuń niestandardowe znaki z nazwy dokumentu.", FileIO.FileName(saveFileDialog.FileName));
					MessageBox.Show(message, "Tworzenie dokumentu", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				}
			}
		}

		//
		// zdarzenie wywołane naciśnięciem przycisku Otwórz...
		//
		private void buttonDocumentOpen_Click(object sender, System.EventArgs e)
		{
			// konfiguracja okna dialogowego
			this.openFileDialog.Title = "Otwieranie dokumentu";
			// The open dialog is shared with buttonAddReference_Click, which changes its title and
			// filter, so both are set again here each time.
			this.openFileDialog.Filter = "Dokumenty programu SYMERA.Quavelio (*.sxml)|*.sxml";
			// Multiselect stays on from the shared dialog, but only FileName, the first chosen
			// file, is opened.
			this.openFileDialog.Multiselect = true;
			this.openFileDialog.FileName = String.Empty;

			// Asking before the dialog means that answering No cancels the open without showing
			// the file picker.
			if(this.treeViewDocument.Nodes.Count > 0)
			{
				if(MessageBox.Show("Czy zamknąć bieżący dokument?", "Otwieranie dokumentu", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					// wyczyszczenie obszaru drzewa
					this.treeViewDocument.Nodes.Clear();

					this.imageListDocument.Images.Clear();
					this.treeViewSigns.Nodes.Clear();
					this.buttonSignerCertificate.Enabled = false;
					this.buttonTSACertificate.Enabled = false;
					this.buttonSignDetails.Enabled = false;
					this.treeViewSigns.Refresh();

					this.buttonAddReference.Enabled = false;
					this.buttonReferenceDelete.Enabled = false;

					this.buttonSign.Enabled = false;
					this.buttonCountersign.Enabled = false;
				}
				else
				{
					return;
				}
			}

			// wyswietlenie okna dialogowego
			if(this.openFileDialog.ShowDialog() == DialogResult.OK)
			{
				this.Cursor = Cursors.WaitCursor;

				string message = String.Format("Wskazany dokument {0} \r\nnie zawiera podpisów lub jest niepoprawny.\r\n\r\nDokument nie zostanie otwarty.", this.openFileDialog.FileName);

				// DocumentOpen builds the reference tree and VerifyDocument fills the signature
				// tree. The document stays loaded only if the first succeeds and the second does
				// not report BadFormat.
				if(DocumentOpen(this.openFileDialog.FileName, ref message))
				{
					string directory = Path.GetDirectoryName(openFileDialog.FileName);
					Directory.SetCurrentDirectory(directory);

					// The returned status is also stored in documentStatus for the details dialog.
					this.documentStatus = VerifyDocument(this.openFileDialog.FileName);

					if(this.documentStatus != DocumentStatus.BadFormat)
					{
						SetDocumentStatusIcon(documentStatus);
					}
					else
					{
						treeViewDocument.Nodes.Clear();
						imageListDocument.Images.Clear();

						treeViewSigns.Nodes.Clear();

						buttonSignerCertificate.Enabled = false;
						buttonTSACertificate.Enabled = false;
						buttonSignDetails.Enabled = false;
												
						treeViewSigns.Refresh();

						this.Cursor = Cursors.Default;

						MessageBox.Show(message, "Otwieranie dokumentu", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						return;
					}
				}
				else
				{
					this.Cursor = Cursors.Default;
					MessageBox.Show(message, "Otwieranie dokumentu", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					return;
				}

				// Selecting the root lets the View button follow its toOpen flag, which
				// DocumentOpen sets false for a document root.
				if(treeViewDocument.Nodes.Count > 0)
				{
					this.treeViewDocument.SelectedNode = this.treeViewDocument.Nodes[0];
					this.buttonReferenceOpen.Enabled = (this.treeViewDocument.SelectedNode != null) && ((FormMain.TreeViewDocumentTag) this.treeViewDocument.SelectedNode.Tag).toOpen;
				}

				this.Cursor = Cursors.Default;
				// A loaded document starts in signing mode, because no signature is ticked yet.
				this.buttonSign.Enabled = (this.comboBoxSigners.Items.Count > 0) && (this.treeViewDocument.Nodes.Count > 0) && (this.treeViewDocument.Nodes[0].Nodes.Count > 0);
				this.buttonCountersign.Enabled = false;
			}
			else
			{
				// On Cancel, the View button follows whatever the tree now holds.
				if(this.treeViewDocument.Nodes.Count > 0)
				{
					this.buttonReferenceOpen.Enabled = (this.treeViewDocument.SelectedNode != null) && ((FormMain.TreeViewDocumentTag) this.treeViewDocument.SelectedNode.Tag).toOpen;
				}
				else
				{
					this.buttonReferenceOpen.Enabled = false;
				}
			}
		}

		//
		// zdarzenie wywołane naciśnięciem przycisku Dodaj...
		//
		private void buttonAddReference_Click(object sender, EventArgs e)
		{
			// przygotowanie okna dialogowego
			openFileDialog.Title = "Tworzenie nowego dokumentu";
			// Filter index 6 selects the last entry, all files.
			openFileDialog.Filter = "Dokumenty programu Word (*.doc)|*.doc|Tekst sformatowany RTF (*.rtf)|*.rtf|Dokumenty tekstowe (*.txt)|*.txt|Dokumenty PDF (*.pdf)|*.pdf|Dokumenty OpenOffice Writer (*.odt)|*.odt|Wszystkie dokumenty (*.*)|*.*";
			openFileDialog.FilterIndex = 6;
			openFileDialog.Multiselect = true;
			openFileDialog.FileName = String.Empty;

			// wyświetlenie okna dialogowego
			if(openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// pobranie informacji o nowym dokumencie
				FormMain.TreeViewDocumentTag document = (FormMain.TreeViewDocumentTag) this.treeViewDocument.Nodes[0].Tag;

				// sprawdzenie czy wszystkie wskazane pliki znajduja sie w tej samej lokalizacji co dokument
				if(document.path != FileIO.FilePath(openFileDialog.FileNames[0]))
				{
					// Files chosen in one dialog come from one folder, so comparing the first
					// file's folder with the document's folder covers them all. References must
					// lie beside the document.
					string message = String.Format("Wskazane referencje nie znajdują się w lokalizacji tworzonego dokumentu.\r\nPrzenieś wskazane referencje do lokalizacji {0}\r\n i dodaj do dokumentu.\r\n\r\nReferencje nie zostaną dodane do dokumentu.", document.path);
					MessageBox.Show(message, "Błędna lokalizacja wskazanych referencji", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					return;
				}

				// dodanie plików referencji
				foreach(string file in openFileDialog.FileNames)
				{
					// sprawdzenie poprawnosci nazwy pliku
					if(FileIO.ValidFileName(FileIO.FileName(file)))
					{
						// The duplicate check compares full paths with every existing reference,
						// ignoring case. Example: C:\A\x.txt and c:\a\X.TXT count as the same
						// file.
						bool fileExists = false;
						for(int i = 0; i < this.treeViewDocument.Nodes[0].Nodes.Count; i++)
						{
							FormMain.TreeViewDocumentTag documentReference = (FormMain.TreeViewDocumentTag) this.treeViewDocument.Nodes[0].Nodes[i].Tag;
							fileExists = (documentReference.fullName.ToUpper() == file.ToUpper());
							if(fileExists)
								break;
						}

						if(fileExists)
						{
							string message = String.Format("Tworzony dokument zawiera już referencję do pliku'{0}':) lub zaczyna się od znaku (#).\r\n\r\nReferencja nie zostanie dodana do dokumentu.", file);
							MessageBox.Show(message, "Dodawanie referencji nowego dokumentu", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						}
						else
						{
							// dodanie nowego pliku referencji do dokumentu
							FormMain.TreeViewDocumentTag reference = new FormMain.TreeViewDocumentTag();
							reference.name = FileIO.FileName(file);
							reference.nameWithoutExtension = FileIO.FileNameWithoutExtension(file);
							reference.path = FileIO.FilePath(file);
							reference.fullName = file;
							// A file that is itself signed is marked signed and cannot be opened;
							// an unsigned file can be viewed.
							reference.signed = FileIO.FileSigned(file);
							reference.toOpen = !FileIO.FileSigned(file);
							reference.newDocument = true;

							// ReferenceNode appends this reference's icon and appends "(brak
							// pliku)" when the file is missing.
							this.treeViewDocument.Nodes[0].Nodes.Add(this.ReferenceNode(reference));
						}
					}
					else
					{
						string message = String.Format("Nazwa wskazanego pliku referencji:\n{0},\njest nieprawidłowa.\r\n\r\nUsuń niestandardowe znaki z nazwy pliku.", FileIO.FileName(FileIO.FileName(file)));
						MessageBox.Show(message, "Dodawanie referencji nowego dokumentu", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
				}

				// ustawienie widoku drzewa
				this.treeViewDocument.ExpandAll();
				// Focus moves to the tree and the root is selected, which also disables Delete
				// through AfterSelect.
				this.treeViewDocument.Focus();
				this.treeViewDocument.SelectedNode = this.treeViewDocument.Nodes[0];

				// Adding the first reference is what enables signing a new document.
				this.buttonSign.Enabled = (this.comboBoxSigners.Items.Count > 0) && (this.treeViewDocument.Nodes.Count > 0) && (this.treeViewDocument.Nodes[0].Nodes.Count > 0);
				this.buttonCountersign.Enabled = false;
			}
		}

		//
		// zdarzenie wywołane naciśnięciem przycisku Usuń
		//
		private void buttonReferenceDelete_Click(object sender, System.EventArgs e)
		{
			// Only child reference nodes are removed, since the root has no parent. A selected
			// node is assumed; the button and the menu item are enabled only through AfterSelect.
			if(this.treeViewDocument.SelectedNode.Parent != null)
			{
				string message = String.Format("Czy usunąć referencje do pliku: {0}?", ((FormMain.TreeViewDocumentTag) this.treeViewDocument.SelectedNode.Tag).fullName);
				if(MessageBox.Show(message, "Tworzenie nowego dokumentu", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					this.treeViewDocument.SelectedNode.Remove();
				}
			}

			// Removing the last reference disables signing again.
			this.buttonSign.Enabled = (this.comboBoxSigners.Items.Count > 0) && (this.treeViewDocument.Nodes.Count > 0) && (this.treeViewDocument.Nodes[0].Nodes.Count > 0);
		}

		//
		// zdarzenie wywołane naciśnięciem przycisku Wyświetl
		//
		private void buttonReferenceOpen_Click(object sender, EventArgs e)
		{
			// plik referencji
			if((this.treeViewDocument.SelectedNode != null) && (!((FormMain.TreeViewDocumentTag) this.treeViewDocument.SelectedNode.Tag).signed) && ((FormMain.TreeViewDocumentTag) this.treeViewDocument.SelectedNode.Tag).toOpen)
			{
				// Only unsigned references marked toOpen are launched; signed sub-documents and
				// files outside the folder never are.
				string fileName = ((FormMain.TreeViewDocumentTag) this.treeViewDocument.SelectedNode.Tag).fullName;

				if(FileIO.FileExists(fileName))
				{
					// sprawdzenie czy plik nie jest plikiem wykonywalnym bezpieczenstwa
					if(FileIO.FileExecutable(fileName))
					{
						// Executable files need an explicit Yes before they are launched with the
						// system's default handler.
						string message = String.Format("Plik {0} jest plikiem wykonywalny,\njego uruchomienie może wywołać niepożądane skutki.\nCzy uruchomić plik?", fileName);
						if(MessageBox.Show(message, "Otwieranie pliku", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
							FileIO.FileOpen(fileName);
						return;
					}
					else
					{
						FileIO.FileOpen(fileName);
						return;
					}
				}
				else
				{
					// A reference listed in the document but absent on disk only produces a
					// message.
					string message = String.Format("Plik {0} nie istnieje.", fileName);
					MessageBox.Show(message, "Otwieranie pliku", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
			}
		}
		#endregion

		#region Sections
		private void treeViewSigns_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// The certificate and details buttons need a selected signature; the time-stamp
			// authority button also needs that signature's x509TSA.
			this.buttonSignerCertificate.Enabled = (this.treeViewSigns.SelectedNode != null);
			this.buttonTSACertificate.Enabled = (this.treeViewSigns.SelectedNode != null) && (((FormMain.SignatureInfo) this.treeViewSigns.SelectedNode.Tag).x509TSA != null);
			this.buttonSignDetails.Enabled = (this.treeViewSigns.SelectedNode != null);
		}

		private void treeViewSigns_MouseCaptureChanged(object sender, System.EventArgs e)
		{
			// Same right-click selection as in the document tree, followed by the button update.
			System.Drawing.Point location = (sender as TreeView).PointToClient(Cursor.Position);

			if(this.treeViewSigns.GetNodeAt(location.X, location.Y) != null)
				this.treeViewSigns.SelectedNode = this.treeViewSigns.GetNodeAt(location.X, location.Y);

			this.buttonSignerCertificate.Enabled = (this.treeViewSigns.SelectedNode != null);
			this.buttonTSACertificate.Enabled = (this.treeViewSigns.SelectedNode != null) && (((FormMain.SignatureInfo) this.treeViewSigns.SelectedNode.Tag).x509TSA != null);
			this.buttonSignDetails.Enabled = (this.treeViewSigns.SelectedNode != null);
		}

		private void treeViewSigns_AfterCollapse(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Keeps the signature tree fully expanded, like the document tree.
			this.treeViewSigns.ExpandAll();
		}

		private void treeViewSigns_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Ticking or unticking any root recomputes the Sign/Countersign choice using the same
			// rule as tabPageSigns_Enter.
			bool nodeChecked = false;
			foreach (TreeNode node in this.treeViewSigns.Nodes)
			{
				nodeChecked = node.Checked;
				if(nodeChecked)
					break;
			}

			this.buttonSign.Enabled = !(nodeChecked) && (this.comboBoxSigners.Items.Count > 0) && (this.treeViewDocument.Nodes.Count > 0) && (this.treeViewDocument.Nodes[0].Nodes.Count > 0);
			this.buttonCountersign.Enabled = nodeChecked && (this.comboBoxSigners.Items.Count > 0);
		}

		private void treeViewSigns_DrawNode(object sender, System.Windows.Forms.DrawTreeNodeEventArgs e)
		{
			// Root nodes use default drawing. Only child nodes, the signatures nested under a
			// countersignature, are drawn here.
			if(e.Node.Parent != null)
			{
				System.Drawing.Point[] points = new System.Drawing.Point[4];
				// Builds a dotted connector 23 px left of the parent: a vertical part from this
				// node or its previous sibling to the next sibling's midline (top + 10), then a
				// horizontal line to the parent's left edge. Example: parent X 40, node top 100,
				// no siblings gives (17,100),(17,110),(17,110),(40,110).
				if((e.Node.PrevNode == null) && (e.Node.NextNode != null))
				{
					points[0] = new System.Drawing.Point(e.Node.Parent.Bounds.X - 23, e.Bounds.Y);
					points[1] = new System.Drawing.Point(e.Node.Parent.Bounds.X - 23, e.Node.NextNode.Bounds.Y + 10);
				}
				else if((e.Node.PrevNode != null) && (e.Node.NextNode == null))
				{
					points[0] = new System.Drawing.Point(e.Node.Parent.Bounds.X - 23, e.Node.PrevNode.Bounds.Y);
					points[1] = new System.Drawing.Point(e.Node.Parent.Bounds.X - 23, e.Bounds.Y + 10);
				}
				else if((e.Node.PrevNode != null) && (e.Node.NextNode != null))
				{
					points[0] = new System.Drawing.Point(e.Node.Parent.Bounds.X - 23, e.Node.PrevNode.Bounds.Y);
					points[1] = new System.Drawing.Point(e.Node.Parent.Bounds.X - 23, e.Node.NextNode.Bounds.Y + 10);
				}
				else
				{
					points[0] = new System.Drawing.Point(e.Node.Parent.Bounds.X - 23, e.Bounds.Y);
					points[1] = new System.Drawing.Point(e.Node.Parent.Bounds.X - 23, e.Bounds.Y + 10);
				}
				points[2] = new System.Drawing.Point(e.Node.Parent.Bounds.X - 23, e.Bounds.Y + 10);
				points[3] = new System.Drawing.Point(e.Node.Parent.Bounds.X, e.Bounds.Y + 10);
				System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.SystemColors.GrayText, 1);
				pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
				e.Graphics.DrawLines(pen, points);
				pen.Dispose();
			
				// ustawienie koloru czcionek
				System.Drawing.Color backColor = e.Node.BackColor;
				// Colours start from the node's own values and change only for a selected node.
				System.Drawing.Color foreColor = e.Node.ForeColor;

				// wyróżnienie zaznaczonego węzła
				if((e.State & TreeNodeStates.Selected) == TreeNodeStates.Selected)
				{
					// A selected node uses the system highlight colours while the tree has focus,
					// and button-face grey otherwise.
					if((sender as System.Windows.Forms.TreeView).Focused)
					{
						backColor = System.Drawing.SystemColors.Highlight;
						foreColor = System.Drawing.SystemColors.HighlightText;
					}
					else
					{
						backColor = System.Drawing.SystemColors.ButtonFace;
						foreColor = System.Drawing.SystemColors.ControlText;
					}
				}

				// ikona statusu podpisu zapisanego w Tag węzła
				System.Drawing.Point location;
				try
				{
					// The status icon is drawn at the parent's X, so child icons line up under the
					// parent's text. Its index comes from StatusImageIndex, the same way as for
					// root nodes.
					location = new System.Drawing.Point(e.Node.Parent.Bounds.X, e.Bounds.Y + 1);
					SignatureInfo signature = (SignatureInfo) e.Node.Tag;
					e.Graphics.DrawImage(treeViewSigns.ImageList.Images[this.StatusImageIndex(signature.status, signature.timeStampStatus)], location);

					// Draw the background
					System.Drawing.Brush backBrush = new System.Drawing.SolidBrush(backColor);
					// Background, focus rectangle and text are painted over the node bounds after
					// the icon. Errors here, such as a Tag that is not a SignatureInfo, are caught
					// and leave the node partly drawn.
					e.Graphics.FillRectangle(backBrush, e.Node.Bounds);
					backBrush.Dispose();

					if((e.State & TreeNodeStates.Focused) == TreeNodeStates.Focused)
						ControlPaint.DrawFocusRectangle(e.Graphics, e.Node.Bounds, foreColor, System.Drawing.SystemColors.Highlight);

					// Draw the text.
					System.Windows.Forms.TextRenderer.DrawText(e.Graphics, e.Node.Text, treeViewSigns.Font, e.Node.Bounds, foreColor, backColor);
				}
				catch
				{
				}
			}
			else
				e.DrawDefault = true;
		}

		private void treeViewSigns_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// A double click in the signature tree opens the signer certificate, which the handler
			// checks for a selected node.
			this.buttonSignerCertificate_Click(sender, e);
		}

		private void buttonSignerCertificate_Click(object sender, System.EventArgs e)
		{
			if(this.treeViewSigns.SelectedNode != null)
			{
				FormMain.SignatureInfo signature = (FormMain.SignatureInfo) this.treeViewSigns.SelectedNode.Tag;

				// The certificate is checked as of the signing time when the signature was
				// verified on its SigningTime, and as of the time-stamp time otherwise.
				DateTime verificationTime;
				if(signature.verificationOnSigningTime)
				{
					verificationTime = signature.signingTime;
				}
				else
				{
					verificationTime = signature.timestampDateTime;
				}

				// certyfikat podpisującego
				CertificateDialog verifyDialog = null;
				Certificate certificate = new Certificate(((FormMain.SignatureInfo) this.treeViewSigns.SelectedNode.Tag).x509);
				// XAdES-A signatures carry their own certificates and CRLs, so the dialog gets the
				// chain's extra store and the signature's CRL collection. Other signatures use the
				// current user's intermediate CA store.
				if(((FormMain.SignatureInfo) this.treeViewSigns.SelectedNode.Tag).isXAdESA)
				{
					X509Certificate2Collection extraStore = new X509Certificate2Collection();
					// Copies every certificate from the signer chain's extra store into a new
					// collection for the dialog.
					for(int i = 0; i < ((FormMain.SignatureInfo) this.treeViewSigns.SelectedNode.Tag).x509Chain.ChainPolicy.ExtraStore.Count; i++)
					{
						extraStore.Add(((FormMain.SignatureInfo) this.treeViewSigns.SelectedNode.Tag).x509Chain.ChainPolicy.ExtraStore[i]);
					}

					verifyDialog = new CertificateDialog(extraStore, ((FormMain.SignatureInfo) this.treeViewSigns.SelectedNode.Tag).crlStore, certificate, verificationTime);
				}
				else
				{
					verifyDialog = new CertificateDialog(StoreName.CertificateAuthority, StoreLocation.CurrentUser, certificate, verificationTime);
				}
		
				verifyDialog.ShowDialog();
			}
		}

		private void buttonTSACertificate_Click(object sender, EventArgs e)
		{
			if(this.treeViewSigns.SelectedNode != null)
			{
				FormMain.SignatureInfo signature = (FormMain.SignatureInfo) this.treeViewSigns.SelectedNode.Tag;

				DateTime verificationTime;
				if(signature.verificationOnSigningTime)
				{
					verificationTime = signature.signingTime;
				}
				else
				{
					verificationTime = signature.timestampDateTime;
				}

				// certyfikat urzędu znakowania czasem
				CertificateDialog verifyDialog = null;
				// Works like the signer certificate handler but on x509TSA, which the button
				// requires to be present.
				Certificate certificate = new Certificate(((FormMain.SignatureInfo) this.treeViewSigns.SelectedNode.Tag).x509TSA);
				if(((FormMain.SignatureInfo) this.treeViewSigns.SelectedNode.Tag).isXAdESA)
				{
					X509Certificate2Collection extraStore = new X509Certificate2Collection();
					// Copying starts at index 1, so the first entry of the authority chain's extra
					// store is not passed to the dialog.
					for(int i = 1; i < ((FormMain.SignatureInfo) this.treeViewSigns.SelectedNode.Tag).x509ChainTSA.ChainPolicy.ExtraStore.Count; i++)
					{
						extraStore.Add(((FormMain.SignatureInfo) this.treeViewSigns.SelectedNode.Tag).x509ChainTSA.ChainPolicy.ExtraStore[i]);
					}

					verifyDialog = new CertificateDialog(extraStore, ((FormMain.SignatureInfo) this.treeViewSigns.SelectedNode.Tag).crlStore, certificate, verificationTime);
				}
				else
				{
					verifyDialog = new CertificateDialog(StoreName.CertificateAuthority, StoreLocation.CurrentUser, certificate, verificationTime);
				}

				verifyDialog.ShowDialog();
			}
		}

		private void buttonSignDetails_Click(object sender, System.EventArgs e)
		{
			//lista referencji dokumentu
			ArrayList references = new ArrayList();
			// Hex digest values, filled below from every reference of the signature.
			ArrayList digestValues = new ArrayList();

			FormMain.SignatureInfo signature = (FormMain.SignatureInfo) this.treeViewSigns.SelectedNode.Tag;
			// For a countersignature the list holds the texts of its child nodes (the
			// countersigned signatures) plus the first reference URI whose extension is .SP,
			// ignoring case. A plain signature lists every reference URI.
			if(signature.countersignature)
			{
				for(int i = 0; i < this.treeViewSigns.SelectedNode.Nodes.Count; i++)
				{
					references.Add(this.treeViewSigns.SelectedNode.Nodes[i].Text);
				}

				for(int i = 0; i < signature.references.Count; i++)
				{
					Reference reference = (Reference) signature.references[i];
					if(FileIO.FileExtension(reference.Uri).ToUpper() == ".SP")
					{
						references.Add(reference.Uri);
						break;
					}
				}
			}
			else
			{
				for(int i = 0; i < signature.references.Count; i++)
				{
					Reference reference = (Reference) signature.references[i];
					references.Add(reference.Uri);
				}
			}

			for(int i = 0; i < signature.references.Count; i++)
			{
				Reference reference = (Reference) signature.references[i];
				// Digests are listed for every reference in both cases, so for a countersignature
				// the two lists can differ in length.
				digestValues.Add(NecydaNiaApi.ByteArrayToHexString(reference.DigestValue));
			}

			// status dokumentu
			int documentStatusValue = (int) this.documentStatus;

			// The details dialog receives the document path from the root tag, the status as an
			// int, both lists and the SignatureInfo copy.
			FormSignDetails formDetails = new FormSignDetails(((FormMain.TreeViewDocumentTag) this.treeViewDocument.Nodes[0].Tag).fullName, documentStatusValue, references, digestValues, signature);

			formDetails.ShowDialog();
		}

		//
		// rysowanie elektów w comboboksach
		//
		private void comboBoxSigners_DrawItem(object sender, DrawItemEventArgs e)
		{
			// Owner draw: paints the selected item's text and the certificate icon (the last
			// image) in the event colours, then repaints item e.Index over it in window colours
			// when it has no focus. A focused item instead shows a tool tip when its text is wider
			// than the combo.
			if(this.comboBoxSigners.Items.Count > 0)
			{
				System.Drawing.SolidBrush fontBrush = new System.Drawing.SolidBrush(e.ForeColor);
				System.Drawing.SolidBrush fontBrushForCombo = new System.Drawing.SolidBrush(SystemColors.WindowText);
				System.Drawing.SolidBrush backBrush = new System.Drawing.SolidBrush(e.BackColor);
				System.Drawing.SolidBrush backBrushForCombo = new System.Drawing.SolidBrush(SystemColors.Window);

				string certificateText = ((this.comboBoxSigners.SelectedItem) as SignerComboBoxItem).Content;
				e.Graphics.FillRectangle(backBrush, e.Bounds);
				// Text starts one pixel right of the icon's width, and the icon sits one pixel in
				// from the left edge.
				e.Graphics.DrawString(certificateText, comboBoxSigners.Font, fontBrush, new System.Drawing.Point(e.Bounds.X + this.imageList.Images[imageList.Images.Count - 1].Width + 1, e.Bounds.Y));
				e.Graphics.DrawImage(imageList.Images[imageList.Images.Count - 1], new System.Drawing.Point(e.Bounds.X + 1, e.Bounds.Y));

				if((e.State & DrawItemState.Focus) == 0)
				{
					certificateText = ((this.comboBoxSigners.Items[e.Index]) as SignerComboBoxItem).Content;
					e.Graphics.FillRectangle(backBrushForCombo, e.Bounds);
					e.Graphics.DrawString(certificateText, comboBoxSigners.Font, fontBrushForCombo, new System.Drawing.Point(e.Bounds.X + this.imageList.Images[imageList.Images.Count - 1].Width + 1, e.Bounds.Y));
					e.Graphics.DrawImage(imageList.Images[imageList.Images.Count - 1], new System.Drawing.Point(e.Bounds.X + 1, e.Bounds.Y));
				}
				else
				{
					SizeF textSize = e.Graphics.MeasureString(certificateText, comboBoxSigners.Font);
					// The tool tip is shown below the item only when the measured text is wider
					// than the combo; otherwise it is hidden.
					if((int) textSize.Width > comboBoxSigners.Width)
					{
						this.toolTip.Show(certificateText, this.comboBoxSigners, new System.Drawing.Point(e.Bounds.X + this.imageList.Images[imageList.Images.Count - 1].Width + 2, e.Bounds.Y + e.Bounds.Height + 5));
					}
					else
					{
						this.toolTip.Hide(this.comboBoxSigners);
					}
				}

				if((e.State & DrawItemState.Focus) == DrawItemState.Focus)
				{
					ControlPaint.DrawFocusRectangle(e.Graphics, e.Bounds, e.BackColor, System.Drawing.SystemColors.Highlight);  
				}
			}
		}

		private void comboBoxSigners_DropDownClosed(object sender, EventArgs e)
		{
			// Closing the list or leaving the combo hides any tool tip left by DrawItem.
			this.toolTip.Hide(this.comboBoxSigners);
		}

		private void comboBoxSigners_MouseLeave(object sender, EventArgs e)
		{
			this.toolTip.Hide(this.comboBoxSigners);
		}

		// zdarzenie wywołane naciśnięciem przycisku dodaj
		private void buttonSignerAdd_Click(object sender, EventArgs e)
		{
			bool signerExists = false;
			SignerComboBoxItem item = null;

			// wyświetlenie okna wyboru certyfikatu
			StoreDialog storeDialog;

			// wyŚwietlenie okna wyboru certyfikatu
			if(this.comboBoxSigners.Items.Count > 0)
			{
				// When signers exist, the store dialog receives the selected signer's thumbprint
				// from the item Tag; with no signers it receives an empty string.
				storeDialog = new StoreDialog(
					StoreName.My, 
					StoreLocation.CurrentUser,
					StoreName.CertificateAuthority, 
					StoreLocation.CurrentUser,
					((SignerComboBoxItem) this.comboBoxSigners.Items[this.comboBoxSigners.SelectedIndex]).Tag.ToString(),
					true, 
					true);				
			}
			else
			{
				storeDialog = new StoreDialog(
					StoreName.My, 
					StoreLocation.CurrentUser,
					StoreName.CertificateAuthority, 
					StoreLocation.CurrentUser,
					String.Empty,
					true, 
					true);
			}

			if(storeDialog.ShowDialog() == DialogResult.OK)
			{
				for(int i = 0; i < this.comboBoxSigners.Items.Count; i++)
				{
					item = (SignerComboBoxItem) this.comboBoxSigners.Items[i];
					// Signers are deduplicated by thumbprint. When a match is found the loop stops
					// with item holding that existing entry, which is then selected instead of a
					// duplicate being added.
					signerExists = item.Tag.ToString() == storeDialog.Certificate.X509Certificate2.Thumbprint;
					if(signerExists)
						break;
				}
				if(!signerExists)
				{
					// Qualified, QualifiedCA and QualifiedTSA get the "Kwalifikowany" label; every
					// other type gets "Komercyjny". Both labels carry the expiry date, and the Tag
					// holds the thumbprint.
					switch(storeDialog.Certificate.Type.Value)
					{
						case X509Type.Qualified:
						case X509Type.QualifiedCA:
						case X509Type.QualifiedTSA:
						{
							item = new SignerComboBoxItem(String.Format("{0} (Kwalifikowany, ważny do: {1})", storeDialog.Certificate.SubjectSimplyName, storeDialog.Certificate.GetExpirationDateString()), storeDialog.Certificate.X509Certificate2.Thumbprint);
						}
							break;

						default:
						{
							item = new SignerComboBoxItem(String.Format("{0} (Komercyjny, ważny do: {1})", storeDialog.Certificate.SubjectSimplyName, storeDialog.Certificate.GetExpirationDateString()), storeDialog.Certificate.X509Certificate2.Thumbprint);
						}
							break;
					}
				
					this.comboBoxSigners.Items.Add(item);
				}

				if(this.comboBoxSigners.Items.Count > 0)
				{
					// Selection is set through Text using the added or matched entry's content.
					this.comboBoxSigners.Text = item.Content;
					this.comboBoxSigners.Enabled = true;
					this.comboBoxSigners.Focus();
				}

				// ustawienie widoku controlek
				bool nodeChecked = false;
				// Adding a signer can enable Sign or Countersign, so both are recomputed with the
				// usual ticked-root rule.
				foreach (TreeNode node in this.treeViewSigns.Nodes)
				{
					nodeChecked = node.Checked;
					if(nodeChecked)
						break;
				}

				this.buttonSign.Enabled = !(nodeChecked) && (this.comboBoxSigners.Items.Count > 0) && (this.treeViewDocument.Nodes.Count > 0) && (this.treeViewDocument.Nodes[0].Nodes.Count > 0);
				this.buttonCountersign.Enabled = nodeChecked && (this.comboBoxSigners.Items.Count > 0);
			}
		}

		//
		// rysowanie elektów w comboboksach
		//
		private void comboBoxTSA_DrawItem(object sender, DrawItemEventArgs e)
		{
			// Same drawing scheme as the signer combo, but with the time-stamp icon at Count-3,
			// which is index 3 while the list holds its six images. The width test compares
			// against the signer combo's width.
			if(this.comboBoxTSA.Items.Count > 0)
			{
				System.Drawing.SolidBrush fontBrush = new System.Drawing.SolidBrush(e.ForeColor);
				System.Drawing.SolidBrush fontBrushForCombo = new System.Drawing.SolidBrush(SystemColors.WindowText);
				System.Drawing.SolidBrush backBrush = new System.Drawing.SolidBrush(e.BackColor);
				System.Drawing.SolidBrush backBrushForCombo = new System.Drawing.SolidBrush(SystemColors.Window);

				string tsaText = ((this.comboBoxTSA.SelectedItem) as TsaComboBoxItem).Content;
				e.Graphics.FillRectangle(backBrush, e.Bounds);
				e.Graphics.DrawString(tsaText, comboBoxSigners.Font, fontBrush, new System.Drawing.Point(e.Bounds.X + this.imageList.Images[imageList.Images.Count - 3].Width + 1, e.Bounds.Y));
				e.Graphics.DrawImage(imageList.Images[imageList.Images.Count - 3], new System.Drawing.Point(e.Bounds.X + 1, e.Bounds.Y));

				if((e.State & DrawItemState.Focus) == 0)
				{
					tsaText = ((this.comboBoxTSA.Items[e.Index]) as TsaComboBoxItem).Content;
					e.Graphics.FillRectangle(backBrushForCombo, e.Bounds);
					e.Graphics.DrawString(tsaText, comboBoxTSA.Font, fontBrushForCombo, new System.Drawing.Point(e.Bounds.X + this.imageList.Images[imageList.Images.Count - 3].Width + 1, e.Bounds.Y));
					e.Graphics.DrawImage(imageList.Images[imageList.Images.Count - 3], new System.Drawing.Point(e.Bounds.X + 1, e.Bounds.Y));
				}
				else
				{
					SizeF textSize = e.Graphics.MeasureString(tsaText, comboBoxTSA.Font);
					if((int) textSize.Width > comboBoxSigners.Width)
					{
						this.toolTip.Show(tsaText, this.comboBoxTSA, new System.Drawing.Point(e.Bounds.X + this.imageList.Images[imageList.Images.Count - 3].Width + 2, e.Bounds.Y + e.Bounds.Height + 5));
					}
					else
					{
						this.toolTip.Hide(this.comboBoxTSA);
					}
				}

				if((e.State & DrawItemState.Focus) == DrawItemState.Focus)
				{
					ControlPaint.DrawFocusRectangle(e.Graphics, e.Bounds, e.BackColor, System.Drawing.SystemColors.Highlight);  
				}
			}

		}

		private void comboBoxTSA_DropDownClosed(object sender, EventArgs e)
		{
			this.toolTip.Hide(this.comboBoxTSA);
		}

		private void comboBoxTSA_MouseLeave(object sender, EventArgs e)
		{
			this.toolTip.Hide(this.comboBoxTSA);
		}

		private void contextMenuStripCRL_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Edit and Delete follow the buttons; Select All needs at least one entry.
			this.toolStripMenuItemCRLEdit.Enabled = this.buttonCRLEdit.Enabled;
			this.toolStripMenuItemCRLDelete.Enabled = this.buttonCRLDelete.Enabled; 
			this.toolStripMenuItemCRLSelectAll.Enabled = (this.listViewCRL.Items.Count > 0);
		}

		private void toolStripMenuItemCRLAdd_Click(object sender, System.EventArgs e)
		{
			this.buttonCRLAdd_Click(sender, e);
		}

		private void toolStripMenuItemCRLEdit_Click(object sender, System.EventArgs e)
		{
			this.buttonCRLEdit_Click(sender, e);
		}

		private void toolStripMenuItemCRLDelete_Click(object sender, System.EventArgs e)
		{
			this.buttonCRLDelete_Click(sender, e);
		}

		private void toolStripMenuItemCRLSelectAll_Click(object sender, System.EventArgs e)
		{
			// Selecting each item fires ItemSelectionChanged, which enables Edit and Delete.
			for(int i = 0; i < this.listViewCRL.Items.Count; i++)
			{
				this.listViewCRL.Items[i].Selected = true;
			}
		}
		#endregion

		#region TabPageSettingsEvents

		private void tabPageSettings_Enter(object sender, System.EventArgs e)
		{
			// The settings tab turns off both sign buttons; tabPageSigns_Enter recomputes them
			// when the user returns.
			this.buttonSign.Enabled = false;
			this.buttonCountersign.Enabled = false;
		}

		private void listViewCRL_ItemSelectionChanged(object sender, System.Windows.Forms.ListViewItemSelectionChangedEventArgs e)
		{
			// Edit and Delete need at least one selected distribution point.
			this.buttonCRLEdit.Enabled = listViewCRL.SelectedItems.Count > 0;
			this.buttonCRLDelete.Enabled = listViewCRL.SelectedItems.Count > 0;
		}

		private void listViewCRL_DoubleClick(object sender, System.EventArgs e)
		{
			this.buttonCRLEdit_Click(sender, e);
		}

		// zdarzenie wywołane naciśnięciem przycisku Dodaj
		private void buttonCRLAdd_Click(object sender, System.EventArgs e)
		{
			// -1 marks a new entry; the dialog also receives the current items and empty name and
			// URL fields.
			FormEditCRL formEditCRL = new FormEditCRL(-1, this.listViewCRL.Items, "", "");
			if(formEditCRL.ShowDialog() == DialogResult.OK)
			{
				ListViewItem item = new ListViewItem(formEditCRL.textBoxCRLName.Text.Trim());
				item.SubItems.Add(formEditCRL.textBoxCRLURL.Text.Trim());
				// Count-2 is the CRL icon appended in InitializeApplication.
				item.ImageIndex = imageList.Images.Count - 2;

				item = listViewCRL.Items.Add(item);

				this.listViewCRL.Enabled = (this.listViewCRL.Items.Count > 0);
				// Clears the previous selection so only the new item is selected; Sort then
				// reorders the list by name.
				foreach (ListViewItem cItem in listViewCRL.SelectedItems)
				{
					cItem.Selected = false;
				}
				
				this.listViewCRL.Items[item.Index].Selected = true;
				this.listViewCRL.Sort();

				// aktualizacja list crl
				this.buttonCrlRefresh.Enabled = listViewCRL.Enabled;
				// The context-menu refresh item follows the refresh button.
				this.toolStripMenuItemCrlRefresh.Enabled = this.buttonCrlRefresh.Enabled;
			}
		}

		// zdarzenie wywołane naciśnięciem przycisku Edytuj
		private void buttonCRLEdit_Click(object sender, System.EventArgs e)
		{
			// Edits the first selected item, whose name is in Text and whose URL is in
			// SubItems[1].
			FormEditCRL formEditCRL = new FormEditCRL(this.listViewCRL.SelectedItems[0].Index, this.listViewCRL.Items, this.listViewCRL.SelectedItems[0].Text, this.listViewCRL.SelectedItems[0].SubItems[1].Text);
			if(formEditCRL.ShowDialog() == DialogResult.OK)
			{
				this.listViewCRL.SelectedItems[0].Text = formEditCRL.textBoxCRLName.Text.Trim();
				this.listViewCRL.SelectedItems[0].SubItems[1].Text = formEditCRL.textBoxCRLURL.Text.Trim();
				this.listViewCRL.SelectedItems[0].Selected = true;

				this.listViewCRL.Sort();
			}
		}

		// zdarzenie wywołane naciśnięciem przycisku Usuń
		private void buttonCRLDelete_Click(object sender, System.EventArgs e)
		{	
			// pytanie przed usunięciem
			string message = String.Empty;
			string caption = String.Empty;

			// The question is worded in the plural when more than one item is selected.
			if(this.listViewCRL.SelectedItems.Count > 1)
			{
				message = "Czy usunąć zaznaczone elementy listy punktów dystrybucji crl?";
				caption = "Usuwanie punktów dystrybucji crl";
			}
			else
			{
				message = "Czy usunąć zaznaczony element listy punktów dystrybucji crl?";
				caption = "Usuwanie punktu dystrybucji crl";
			}
			
			if(MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				// Walks the selection from the end, because each removal shrinks SelectedItems.
				// Example: with three selected, indices 2, 1 and 0 are each still valid when
				// removed.
				for(int i = this.listViewCRL.SelectedItems.Count - 1; i > (-1); i--)
				{
					this.listViewCRL.Items.Remove(this.listViewCRL.SelectedItems[i]);
				}

				// The first remaining item is selected again so Edit and Delete have a target.
				if(this.listViewCRL.Items.Count > 0)
				{
					this.listViewCRL.Focus();
					this.listViewCRL.Items[0].Selected = true;
				}

				this.listViewCRL.Enabled = this.listViewCRL.Items.Count > 0;

				this.buttonCRLEdit.Enabled = this.listViewCRL.Enabled;
				this.buttonCRLDelete.Enabled = this.listViewCRL.Enabled;

                // aktualizacja list crl
				this.buttonCrlRefresh.Enabled = listViewCRL.Enabled;
				this.toolStripMenuItemCrlRefresh.Enabled = this.buttonCrlRefresh.Enabled;

				this.buttonCRLAdd.Focus();
			}
		}

		// zdarzenie wywołane naciśnięciem przycisku Aktualizuj
		private void buttonCRLRefresh_Click(object sender, System.EventArgs e)
		{
			// Only the URL column is collected; names are not passed to the refresh dialog.
			string[] crlDistributionPoints = new string[this.listViewCRL.Items.Count];
			for(int i = 0; i < this.listViewCRL.Items.Count; i++)
			{
				crlDistributionPoints[i] = this.listViewCRL.Items[i].SubItems[1].Text;
			}

			bool closeAfter = this.checkBoxCloseAfterCrl.Checked;

			// closeAfter is passed by ref, but the check box is updated afterwards from the
			// dialog's CloseAfter property.
			FormCrlRefresh formCrlRefresh = new FormCrlRefresh(crlDistributionPoints, ref closeAfter, this.proxy);
			formCrlRefresh.ShowDialog();
			this.checkBoxCloseAfterCrl.Checked = formCrlRefresh.CloseAfter;

			this.Cursor = Cursors.WaitCursor;
			// The open document is reverified so the new CRLs affect its statuses. The status icon
			// is updated only for a loaded document, not for a new one.
			if(this.treeViewDocument.Nodes.Count > 0)
			{
				// ustawienie domyslnej sciezki dostepu do plikow
				string directory = Path.GetDirectoryName(((FormMain.TreeViewDocumentTag) this.treeViewDocument.Nodes[0].Tag).fullName);
				Directory.SetCurrentDirectory(directory);

				// ponowna weryfikacja dokumentu
				this.documentStatus = this.VerifyDocument(((FormMain.TreeViewDocumentTag) this.treeViewDocument.Nodes[0].Tag).fullName);

				if(!((FormMain.TreeViewDocumentTag) this.treeViewDocument.Nodes[0].Tag).newDocument)
					SetDocumentStatusIcon(documentStatus);
			}
			this.Cursor = Cursors.Default;
			// The signature buttons are disabled because VerifyDocument rebuilt the signature
			// tree.
			this.buttonSignerCertificate.Enabled = false;	
			this.buttonTSACertificate.Enabled = false;
			this.buttonSignDetails.Enabled = false;
		}

		// zdarzenie wywolane naciśnięciem przycisku Dodaj
		private void buttonTSAAdd_Click(object sender, System.EventArgs e)
		{
			// A new authority starts with empty fields, authorization mode 0 and no proxy.
			FormEditTSA formEditTSA = new FormEditTSA(-1, this.listViewTSA.Items, String.Empty, String.Empty, String.Empty, 0, false);
			if(formEditTSA.ShowDialog() == DialogResult.OK)
			{
				ListViewItem item = new ListViewItem(formEditTSA.textBoxTSAName.Text);
				item.SubItems.Add(formEditTSA.textBoxTSAPolicy.Text);
				item.SubItems.Add(formEditTSA.textBoxTSAURL.Text);
				// The Tag keeps the authorization mode as an int, which Edit and
				// SignatureWithTimeStamp cast back.
				item.Tag = formEditTSA.Authorize;

				// Sub-item 3's text names the mode. Only mode 2 stores the authenticating
				// certificate thumbprint in that sub-item's Tag, where SignatureWithTimeStamp
				// reads it.
				switch((int) item.Tag)
				{
					case 1:
						item.SubItems.Add("Certyfikatem podpisującego");
						break;
					case 2:
						item.SubItems.Add("Certyfikatem uwierzytelniającym");
						item.SubItems[3].Tag = formEditTSA.AuthorizationCertificateFingerprint;
						break;
					default:
						item.SubItems.Add("Nie");
						break;
				}

				if(formEditTSA.UseProxy)
				{
					item.SubItems.Add("Tak");
				}
				else
				{
					item.SubItems.Add("Nie");
				}
				
				// Index 3 is the designer's time-stamp image.
				item.ImageIndex = 3;

				this.listViewTSA.Items.Add(item);
				this.listViewTSA.Enabled = (this.listViewTSA.Items.Count > 0);
				// Every item is deselected and the first one is selected, rather than the newly
				// added one.
				foreach (ListViewItem cItem in this.listViewTSA.Items)
				{
					cItem.Selected = false;
				}
				this.listViewTSA.Focus();
				this.listViewTSA.Items[0].Selected = true;
				this.buttonTSAEdit.Enabled = this.listViewTSA.SelectedItems.Count > 0;
				this.buttonTSADelete.Enabled = this.listViewTSA.SelectedItems.Count > 0;

				// The combo is rebuilt with entry 0 for no time stamp (Tag -1) and then one entry
				// per list item with its current Index as Tag. SignatureWithTimeStamp uses that
				// Tag to index listViewTSA, so the combo must be rebuilt whenever the list
				// changes. The no-time-stamp entry is selected again.
				this.comboBoxTSA.Items.Clear();
				{
				
					// lista najwyżej wyświetlających sie w comboboksie uzc
					TsaComboBoxItem tsaItem = new TsaComboBoxItem("< Podpis bez znacznika czasu >", -1);
					this.comboBoxTSA.Items.Add(tsaItem);

					foreach (ListViewItem listViewItem in this.listViewTSA.Items)
					{
						tsaItem = new TsaComboBoxItem(listViewItem.Text, listViewItem.Index);
						this.comboBoxTSA.Items.Add(tsaItem);
					}
					if(this.listViewTSA.Enabled)
						this.listViewTSA.Items[0].Selected = true;

					this.comboBoxTSA.Enabled = true;
					this.comboBoxTSA.Text = ((TsaComboBoxItem) this.comboBoxTSA.Items[0]).Content;
				}
			}
		}

		// zdarzenie wywełane naciśnięciem przycisku Edytuj
		private void buttonTSAEdit_Click(object sender, System.EventArgs e)
		{
			// The dialog is filled from the first selected item. Its proxy flag is true when
			// sub-item 4 reads TAK, ignoring case and spaces.
			FormEditTSA formEditTSA = new FormEditTSA(this.listViewTSA.SelectedItems[0].Index, this.listViewTSA.Items, this.listViewTSA.SelectedItems[0].Text, this.listViewTSA.SelectedItems[0].SubItems[1].Text, this.listViewTSA.SelectedItems[0].SubItems[2].Text, (int) this.listViewTSA.SelectedItems[0].Tag, (this.listViewTSA.SelectedItems[0].SubItems[4].Text.ToUpper().Trim() == "TAK"));
			if(formEditTSA.ShowDialog() == DialogResult.OK)
			{
				this.listViewTSA.SelectedItems[0].Text = formEditTSA.textBoxTSAName.Text;
				this.listViewTSA.SelectedItems[0].SubItems[1].Text = formEditTSA.textBoxTSAPolicy.Text;
				this.listViewTSA.SelectedItems[0].SubItems[2].Text = formEditTSA.textBoxTSAURL.Text;
				this.listViewTSA.SelectedItems[0].Tag = formEditTSA.Authorize;

				// Same mapping from mode to sub-item 3 as in Add.
				switch((int) this.listViewTSA.SelectedItems[0].Tag)
				{
					case 1:
						this.listViewTSA.SelectedItems[0].SubItems[3].Text = "Certyfikatem podpisującego";
						break;
					case 2:
						this.listViewTSA.SelectedItems[0].SubItems[3].Text = "Certyfikatem uwierzytelniającym";
						this.listViewTSA.SelectedItems[0].SubItems[3].Tag = formEditTSA.AuthorizationCertificateFingerprint;
						break;
					default:
						this.listViewTSA.SelectedItems[0].SubItems[3].Text = "Nie";
						break;
				}

				if(formEditTSA.UseProxy)
				{
					this.listViewTSA.SelectedItems[0].SubItems[4].Text = "Tak";
				}
				else
				{
					this.listViewTSA.SelectedItems[0].SubItems[4].Text = "Nie";
				}

				// Renaming an authority changes its combo text, so the combo is rebuilt in the
				// same way as after Add.
				this.comboBoxTSA.Items.Clear();
				{
					// lista najwyżej wyświetlających sie w comboboksie uzc
					TsaComboBoxItem tsaItem = new TsaComboBoxItem("< Podpis bez znacznika czasu >", -1);
					this.comboBoxTSA.Items.Add(tsaItem);

					foreach (ListViewItem listViewItem in this.listViewTSA.Items)
					{
						tsaItem = new TsaComboBoxItem(listViewItem.Text, listViewItem.Index);
						this.comboBoxTSA.Items.Add(tsaItem);
					}
					if(this.listViewTSA.Enabled)
						this.listViewTSA.Items[0].Selected = true;

					this.comboBoxTSA.Enabled = true;
					this.comboBoxTSA.Text = ((TsaComboBoxItem) this.comboBoxTSA.Items[0]).Content;
				}
			}
		}

		// zdarzenie wywołane naciśnięciem przycisku Usuń
		private void buttonTSADelete_Click(object sender, System.EventArgs e)
		{
			// pytanie przed usunięciem
			string message = String.Empty;
			string caption = String.Empty;

			if(this.listViewTSA.SelectedItems.Count > 1)
			{
				message = "Czy usunąć zaznaczone elementy listy urzędów znakowania czasem?";
				caption = "Usuwanie urzędów znakowania czasem";
			}
			else
			{
				message = "Czy usunąć zaznaczony element listy urzędów znakowania czasem?";
				caption = "Usuwanie urzędu znakowania czasem";
			}
			
			if(MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				// Removal runs backwards over the selection, as in the CRL delete handler.
				for(int i = this.listViewTSA.SelectedItems.Count - 1; i > (-1); i--)
				{
					this.listViewTSA.Items.Remove(this.listViewTSA.SelectedItems[i]);
				}

				if(this.listViewTSA.Items.Count > 0)
				{
					this.listViewTSA.Focus();
					this.listViewTSA.Items[0].Selected = true;
				}

				this.listViewTSA.Enabled = this.listViewTSA.Items.Count > 0;

				this.buttonTSAEdit.Enabled = this.listViewTSA.Enabled;
				this.buttonTSADelete.Enabled = this.listViewTSA.Enabled;

				this.buttonTSAAdd.Focus();


				// Removal shifts item indices, so the combo's index tags are rebuilt from scratch.
				this.comboBoxTSA.Items.Clear();
				// lista najwyżej wyświetlających sie w comboboksie uzc
				TsaComboBoxItem tsaItem = new TsaComboBoxItem("< Podpis bez znacznika czasu >", -1);
				this.comboBoxTSA.Items.Add(tsaItem);

				foreach (ListViewItem listViewItem in this.listViewTSA.Items)
				{
					tsaItem = new TsaComboBoxItem(listViewItem.Text, listViewItem.Index);
					this.comboBoxTSA.Items.Add(tsaItem);
				}
				if(this.listViewTSA.Enabled)
					this.listViewTSA.Items[0].Selected = true;

				this.comboBoxTSA.Enabled = true;
				this.comboBoxTSA.Text = ((TsaComboBoxItem) this.comboBoxTSA.Items[0]).Content;
			}

		}

		private void listViewTSA_DoubleClick(object sender, System.EventArgs e)
		{
			this.buttonTSAEdit_Click(sender, e);
		}

		private void listViewTSA_ItemSelectionChanged(object sender, System.Windows.Forms.ListViewItemSelectionChangedEventArgs e)
		{
			// Edit and Delete need at least one selected authority.
			this.buttonTSAEdit.Enabled = listViewTSA.SelectedItems.Count > 0;
			this.buttonTSADelete.Enabled = listViewTSA.SelectedItems.Count > 0;
		}

		// zdarzenie wywołane naciśnięciem przycisku Proxy
		private void buttonLanSettings_Click(object sender, System.EventArgs e)
		{
			// The proxy dialog starts from the current settings; Cancel keeps them unchanged.
			FormProxy formProxy = new FormProxy(this.proxy);

			if(formProxy.ShowDialog() == DialogResult.OK)
			{
				// ustawienia proxy
				if(formProxy.textBoxProxyAddress.Text != String.Empty)
				{
					// A non-empty address must parse as a URI, and the login and password become
					// the proxy credentials. An empty address stores a WebProxy with no address.
					System.Uri proxyUri = new System.Uri(formProxy.textBoxProxyAddress.Text);
					this.proxy = new WebProxy(proxyUri);
					this.proxy.Credentials = new System.Net.NetworkCredential(formProxy.textBoxProxyLogin.Text, formProxy.textBoxProxyPassword.Text);
				}
				else
				{
					this.proxy = new WebProxy();
				}
			}
		}

		// zdarzenie wywołane naciśnięciem przycisku Wyczyść
		private void buttonSignersClear_Click(object sender, System.EventArgs e)
		{
			string message = "Czy wyczyścić listę ostatnio używanych certyfikatów?";
			if(MessageBox.Show(message, "Czyszczenie listy ostatnio używanych certyfikatów", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
			{
				// Clears the recent signer list; the registry is updated from the combo when the
				// form closes.
				this.comboBoxSigners.Items.Clear();
				this.comboBoxSigners.Enabled = false;
			}

			// Both sign buttons are disabled even when the user answers No; entering the Signs tab
			// recomputes them.
			this.buttonSign.Enabled = false;
			this.buttonCountersign.Enabled = false;
		}

		// zdarzenie wywołane naciśnięciem przycisku Sprawdź
		private void buttonCheckUpdates_Click(object sender, System.EventArgs e)
		{
			// false here versus true at start-up, and the dialog is always shown.
			FormCheckUpdates formCheckUpdates = new FormCheckUpdates(this.proxy, false);
			formCheckUpdates.ShowDialog();
		}
		#endregion

		#region TabPageAboutEvents
		private void tabPageAbout_Enter(object sender, System.EventArgs e)
		{
			// The About tab disables signing in the same way as the settings tab.
			this.buttonSign.Enabled = false;
			this.buttonCountersign.Enabled = false;
		}
		private void linkLabelUrl_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Opens the label's text through the shell.
			System.Diagnostics.Process.Start (((System.Windows.Forms.LinkLabel)sender).Text);
		}
		#endregion

		#region Private Methods

		// tworzenie węzła pliku referencji dokumentu
		private TreeNode ReferenceNode(FormMain.TreeViewDocumentTag reference)
		{
			// The node label is the name without extension, with "(brak pliku)" added when the
			// file is missing. Each call appends one icon and uses the last index, so icons and
			// nodes are added in step.
			TreeNode node = new TreeNode();
			node.Text = reference.nameWithoutExtension;
			if(!FileIO.FileExists(reference.fullName))
				node.Text = String.Format("{0} (brak pliku)", node.Text);

			node.Tag = reference;
			// The icon is chosen from the file name, so a missing file can still get one.
			this.imageListDocument.Images.Add(FileIO.FileIcon(reference.name, true));
			node.ImageIndex = this.imageListDocument.Images.Count - 1;
			node.SelectedImageIndex = node.ImageIndex;

			return node;
		}

		// tworzenie węzła podpisu
		private TreeNode SignatureNode(FormMain.SignatureInfo signature)
		{
			// Builds a signature node labelled with the signer's subject name, its qualified or
			// commercial type and, when present, the relevant time.
			TreeNode node = new TreeNode();
			Certificate nodeCertificate = new Certificate(signature.x509);

			// text wezla
			string nodeText = String.Format("{0} ({1}", nodeCertificate.SubjectSimplyName, (nodeCertificate.Type.Value == X509Type.Qualified ? "Kwalifikowany" : "Komercyjny"));

			string signDateTime = String.Empty;
			if(signature.verificationOnSigningTime)
			{
				// 1900-01-01 00:00 marks "no time", in which case no date is shown. The test uses
				// signingTime while the label shows signingTimeUtc.
				if(signature.signingTime != new DateTime(1900, 1, 1, 0, 0, 0))
				{
					signDateTime = String.Format("{0} {1}", signature.signingTimeUtc.ToLongDateString(), signature.signingTimeUtc.ToLongTimeString());
					nodeText = String.Format("{0}, {1}", nodeText, signDateTime);
				}
			}
			else
			{
				// The same marker test applies to the time-stamp time when the signature was not
				// verified on its SigningTime.
				if(signature.timestampDateTime != new DateTime(1900, 1, 1, 0, 0, 0))
				{
					signDateTime = String.Format("{0} {1}", signature.timestampDateTimeUtc.ToLongDateString(), signature.timestampDateTimeUtc.ToLongTimeString());
					nodeText = String.Format("{0}, {1}", nodeText, signDateTime);
				}
			}
			// Example: "Name (Kwalifikowany, <long date> <long time>)". Only X509Type.Qualified
			// reads Kwalifikowany; every other type reads Komercyjny.
			nodeText = String.Format("{0})", nodeText);

			// ustawienie wartosci wezla
			node.Text = nodeText;
			node.Tag = signature;

			// The same status index sets the normal, state and selected images; the owner-draw
			// handler redraws it for child nodes.
			node.ImageIndex = this.StatusImageIndex(signature.status, signature.timeStampStatus);
			node.StateImageIndex = node.ImageIndex;
			node.SelectedImageIndex = node.ImageIndex;

			return node;
		}

		// tworzenie węzła kontrasygnatury
		private TreeNode CountersignatureNode(TreeNode node, FormMain.SignatureInfo countersignature, ArrayList signaturesList)
		{
			// The node argument is replaced at once, so the result is always a fresh node built
			// from the countersignature.
			node = this.SignatureNode(countersignature);

			ArrayList signatureReferencesList = new ArrayList();
			foreach(Reference reference in countersignature.references)
			{
				// Reference URIs point at a signature value as '#id'. The text after the first '#'
				// is matched, ignoring case, against each signatureValueId. A URI without '#'
				// gives IndexOf -1, so the whole URI is compared.
				string referenceName = reference.Uri.Substring(reference.Uri.IndexOf("#", 0) + 1);
				foreach (FormMain.SignatureInfo itemSignature in signaturesList)
				{
					if(referenceName.ToUpper() == itemSignature.signatureValueId.ToUpper())
					{
						signatureReferencesList.Add(itemSignature);
					}
				}
			}

			// sortowanie wg czasu podpisania
			this.SortSignatureAscendingSigningTime(signatureReferencesList);

			// Plain signatures become leaves and nested countersignatures recurse, so a chain of
			// countersignatures becomes a chain of nodes.
			foreach (FormMain.SignatureInfo signatureReference in signatureReferencesList)
			{
				if(!signatureReference.countersignature)
				{
					node.Nodes.Add(this.SignatureNode(signatureReference));
				}
				else
				{
					// The recursive call receives signaturesList again so deeper references can be
					// resolved.
					node.Nodes.Add(this.CountersignatureNode(node, signatureReference, signaturesList));
				}
			}

			return node;
		}

		// sortowanie tablicy signature wg czasu podpisania w kolejisci od najpóźniejszego do najwcześniecjszego mietrzki podpisania
		private void SortSignatureAscendingSigningTime(ArrayList signatures)
		{
			FormMain.SignatureInfo signatureInfo;

			// Bubble sort on signingTimeUtc that moves the later time forward, so the list ends
			// latest first, and equal times keep their order. Example: 10:00, 12:00, 11:00 becomes
			// 12:00, 11:00, 10:00.
			for(int i = 1; i < signatures.Count; i++)
			{
				for(int j = signatures.Count - 1; j >= i; j--)
				{
					if(((FormMain.SignatureInfo) signatures[j - 1]).signingTimeUtc < ((FormMain.SignatureInfo) signatures[j]).signingTimeUtc)
					{
						signatureInfo = (FormMain.SignatureInfo) signatures[j - 1];
						signatures[j - 1] = signatures[j];
						signatures[j] = signatureInfo;
					}
				}
			}
		}

		//
		// Ustawia status dokumentu
		//
		private void SetDocumentStatusIcon(DocumentStatus status)
		{
			// Replaces image 0 of the document icon list, which the document root uses after
			// loading into an emptied list. Valid, incomplete and not-valid get their own marks;
			// BadFormat and any other value get the not-valid mark.
			switch(status)
			{
				case DocumentStatus.Valid:
					imageListDocument.Images[0] = imageList.Images[0];
					break;
				case DocumentStatus.Incomplete:
					imageListDocument.Images[0] = imageList.Images[1];
					break;
				default:
					imageListDocument.Images[0] = imageList.Images[2];
					break;
			}

			// Redrawing is needed because replacing an image does not repaint the tree.
			treeViewDocument.Refresh();
		}

		//
		// Weryfikacja dokumentu i utworzenie informacji podpisach do wyświetlenia w drzewie widoku dokumentu
		// 
		// wartości wskaźników true oznaczają powodzenie w funkcjach weryfikujących
		//
		private DocumentStatus VerifyDocument(string file)
		{
			// Starts from Valid and the results of each signature can only lower the status. The
			// signature tree is cleared before anything is read.
			NecydaNiaApi crypto = new NecydaNiaApi();

			// status dokumentu
			this.documentStatus = DocumentStatus.Valid;

			// wyczyszczenie widoku drzewa podpisów
			this.treeViewSigns.Nodes.Clear();

			// An unsigned file leaves the signature tree empty and returns Valid.
			ArrayList signaturesList = new ArrayList();
			if(FileIO.FileSigned(file))
			{
				// weryfikacja podpisu
				XmlNodeList signatureElements = crypto.XmlDSigSignatures(file);
				XmlElement signatureElement;
				SignedXml signature;
				// Each signature element is loaded into SignedXml and its version picks the path:
				// 1 is verified, while -1, 0 and any other value are BadFormat.
				foreach(object item in signatureElements)
				{
					signatureElement = (XmlElement) item;

					// pobranie i wczytanie wezla podpisu
					signature = new SignedXml();
					signature.LoadXml(signatureElement);

					// informacja o podpisie
					FormMain.SignatureInfo signatureInfo = new FormMain.SignatureInfo();
					signatureInfo.id = signature.Signature.Id;
					signatureInfo.signatureValueId = crypto.GetSignatureValueId(signature);

					switch(crypto.SignatureVersion(signature))
					{
						case -1:
							signatureInfo.status = SignatureStatus.BadFormat;
							break;

						case 1:
						{
							// podpis tmestamp
							if(crypto.IsXAdESA(signatureElement))
							{
								signatureInfo.isXAdESA = true;

								XmlDocument documentXml = crypto.XmlDSigDocumentLoad(file);

								// ustawienie poprawnej sciezki dostepu do plikow referencji
								string directory = FileIO.FilePath(file);
								// The folder gets a trailing backslash unless it equals the root
								// from FilePathRoot, so appending a reference name forms a path.
								if(directory != FileIO.FilePathRoot(file))
									directory = String.Format("{0}\\", directory);

								// XAdES-A signatures are verified against the whole loaded
								// document and the folder holding its references. Verify fills
								// signatureInfo by ref with certificates, times and statuses, and
								// returns the signature status.
								signatureInfo.status = crypto.Verify(directory, documentXml, signatureElement, ref signatureInfo);
							}
							else
							{
								signatureInfo.isXAdESA = false;
								// Other signatures carry no chain or CRL store, so the certificate
								// dialogs fall back to the system CA store.
								signatureInfo.x509Chain = null;
								signatureInfo.crlStore = null;

								// Verification here uses only the signature element and fills the
								// same SignatureInfo fields by ref.
								signatureInfo.status = crypto.Verify(signatureElement, ref signatureInfo);
							}
						}
							break;

						case 0:
						default:
							signatureInfo.status = SignatureStatus.BadFormat;
							break;
					}

					// Only well-formed signatures are added to the list and counted in the
					// document status.
					if(signatureInfo.status != SignatureStatus.BadFormat)
					{
						// sprawdzenie czy podpis uczestniczy w kontrasygnacie 
						signatureInfo.countersignature = false;
						foreach(Reference reference in signature.SignedInfo.References)
						{
							// A signature counts as a countersignature when any of its references
							// has the ETSI CountersignedSignature type, compared ignoring case.
							if(String.Compare(reference.Type, "http://uri.etsi.org/01903#CountersignedSignature", true) == 0)
							{
								signatureInfo.countersignature = true;
								break;
							}
						}

						// dodanie informacji o podpisie do listy podpisow
						signaturesList.Add(signatureInfo);

						// status dokumentu
						if(signatureInfo.status == SignatureStatus.Incomplete)
						{
							// Roll-up: an Incomplete signature lowers Valid to Incomplete, and
							// NotValid or ArchiveNotValid makes the document NotValid; Incomplete
							// never replaces NotValid. Example: Valid, Incomplete, NotValid gives
							// NotValid.
							if(this.documentStatus == DocumentStatus.Valid)
								this.documentStatus = DocumentStatus.Incomplete;
						}
						else
						{
							if(((signatureInfo.status == SignatureStatus.NotValid) || (signatureInfo.status == SignatureStatus.ArchiveNotValid)) && (this.documentStatus != DocumentStatus.NotValid))
								this.documentStatus = DocumentStatus.NotValid;
						}
					}
					else
					{
						// A badly formed signature makes the whole document BadFormat and stops
						// the loop; the signatures collected so far still go through the steps
						// below.
						this.documentStatus = DocumentStatus.BadFormat;
						break;
					}
				}

				// ustalenie hierachii kontrasygnatur podpisow
				ArrayList signatures = new ArrayList(signaturesList);
				// The loop runs over a copy because signaturesList is modified inside it. A
				// signature is countersigned when another signature has a reference whose URI is
				// '#' plus its signatureValueId, ignoring case.
				foreach (FormMain.SignatureInfo signature1 in signatures)
				{
					bool countersigned = false;
					foreach (FormMain.SignatureInfo signature2 in signatures)
					{
						// The id comparison skips the signature itself.
						if(signature1.id.ToString() != signature2.id.ToString())
						{
							foreach(Reference reference in signature2.references)
							{
								countersigned = ("#" + signature1.signatureValueId).ToUpper() == reference.Uri.ToUpper();
								if(countersigned)
									break;
							}
						}
						if(countersigned)
							break;
					}

					// SignatureInfo is a struct, so the loop variable is a copy. The updated copy
					// replaces the entry at the index IndexOf finds by field-by-field equality.
					FormMain.SignatureInfo tmpSignature = signature1;

					int index = signaturesList.IndexOf(tmpSignature);
					tmpSignature.countersigned = countersigned;
					// A top countersignature is a countersignature that no other signature
					// countersigns; it becomes a tree root.
					tmpSignature.topCountersignature = tmpSignature.countersignature && !(countersigned);
					signaturesList.RemoveAt(index);
					signaturesList.Insert(index, tmpSignature);
				}

				// sortowanie wg czasu podpisania
				this.SortSignatureAscendingSigningTime(signaturesList);

				// uzupełenienie danych do widoku drzewa podpisów
				foreach (FormMain.SignatureInfo signatureItem in signaturesList)
				{
					// Roots are the signatures that are neither countersigned nor
					// countersignatures, plus the top countersignatures with their subtrees; every
					// other signature appears only as a descendant.
					if(!signatureItem.countersigned && !signatureItem.countersignature)
					{
						this.treeViewSigns.Nodes.Add(this.SignatureNode(signatureItem));
					}
					else if(signatureItem.topCountersignature)
					{
						TreeNode node = new TreeNode();
						this.treeViewSigns.Nodes.Add(this.CountersignatureNode(node, signatureItem, signaturesList));
					}
				}
				// The tree is expanded and repainted so the owner-drawn connectors appear right
				// away.
				this.treeViewSigns.ExpandAll();
				this.treeViewSigns.Refresh();

				// Selecting the first root fires AfterSelect, which enables the signature buttons.
				if(treeViewSigns.Nodes.Count > 0)
					this.treeViewSigns.SelectedNode = this.treeViewSigns.Nodes[0];
			}

			return this.documentStatus;
		}

		//
		// Sprawdza czy wskazany plik referencji w dokumencie nie jest dokumentem podpisanym i nie zawiera odniesienia do innego dokumentu
		//
		private bool SubdocumentReference(string file, string path, string referenceName, ref bool subreference)
		{
			NecydaNiaApi crypto = new NecydaNiaApi();

			// Returns false only when reading signatures or references throws. subreference
			// reports whether another signed file in the folder lists referenceName among its own
			// references.
			subreference = false;
			bool verify = true;
			try
			{
				foreach (string name in crypto.XmlDSigReferences(crypto.XmlDSigSignatures(file)))
				{
					// sprawdzenie czy podpisany plik zawiera referencje do wskazanego pliku (name nalezy do referencji)
					if(PathInsideFolder(path, String.Format("{0}{1}", path, name)) && FileIO.FileSigned(String.Format("{0}{1}", path, name)))
					{
						// Only references that resolve inside the folder and are themselves signed
						// are opened and searched.
						foreach (string item in crypto.XmlDSigReferences(crypto.XmlDSigSignatures(String.Format("{0}{1}", path, name))))
						{
							// plik wskazywany w tej iteracji  zawiera referencje sprawdzanego pliku				
							if(referenceName.ToUpper() == item.ToUpper())
							{
								// One match is enough, so both loops stop as soon as it is found.
								subreference = true;
								break;
							}
						}
					}
					// plik zawiera refencje innego pliku, koniec iteracji
					if(subreference)
						break;
				}
			}
			catch
			{
				verify = false;
			}

			return verify;
		}

		//
		// Sprawdza czy wskazany plik znajduje sie w katalogu dokumentu
		//
		private static bool PathInsideFolder(string folder, string fullName)
		{
			try
			{
				// Both paths are made absolute and the folder gets a trailing separator, so a
				// sibling folder with a longer name does not match. Example: for folder C:\Doc,
				// C:\Docs\a.txt and C:\Doc\..\x.txt are both outside. An empty folder means the
				// working directory.
				string basePath = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder);
				if(!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
					basePath = basePath + Path.DirectorySeparatorChar;

				return Path.GetFullPath(fullName).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
			}
			catch
			{
				// Paths that GetFullPath rejects count as outside the folder.
				return false;
			}
		}

		//
		// Parsowanie dokumentu
		//  
		private ArrayList ParseDocument(string file)
		{
			NecydaNiaApi crypto = new NecydaNiaApi();
			ArrayList references;

			try
			{
				// sciezka dostepu do pliku
				string path = FileIO.FilePath(file);
				// Same trailing-backslash rule as in VerifyDocument, so path plus name forms each
				// reference's full name.
				if(path != FileIO.FilePathRoot(file))
					path = String.Format("{0}\\", path);

				references = new ArrayList();

				// referencje dokumentu
				foreach (string name in crypto.XmlDSigReferences(crypto.XmlDSigSignatures(file)))
				{
					FormMain.TreeViewDocumentTag reference = new FormMain.TreeViewDocumentTag();
					reference.name = name;
					reference.nameWithoutExtension = FileIO.FileNameWithoutExtension(name);
					reference.path = path;
					reference.fullName = String.Format("{0}{1}", path, name);
					// insideFolder keeps names such as ..\x, which leave the document folder, from
					// being marked signed or openable.
					bool insideFolder = PathInsideFolder(path, reference.fullName);
					reference.signed = insideFolder && FileIO.FileSigned(String.Format("{0}{1}", path, name));
					reference.toOpen = insideFolder && !FileIO.FileSigned(String.Format("{0}{1}", path, name));
					reference.newDocument = false;

					// sprawdzenie czy podpisany dokument nie zawiera referencji
					if(!insideFolder || !this.SubdocumentReference(file, path, name, ref reference.reference))
					{
						// Both flags are cleared when the file lies outside the folder or the
						// sub-document scan failed; otherwise reference keeps the value
						// SubdocumentReference set through ref.
						reference.reference = false;
						reference.signed = false;
					}

					// wskazanie do listy referencji
					references.Add(reference);
				}
			}
			catch
			{
				// Any failure produces null, which DocumentOpen treats as a failed open.
				references = null;
			}

			return references;
		}

		//
		// Otwieranie dokumentu
		//  
		private bool DocumentOpen(string file, ref string str)
		{
			NecydaNiaApi crypto = new NecydaNiaApi();

			try
			{
				// sprawdzenie czy plik nie zawiera podpisu
				if(!FileIO.FileSigned(file))
				{
					// Checks run in order: signed, schema (which may need the network through the
					// proxy), signature value Ids, then references. Each failure returns false and
					// leaves str unchanged, except when the schema was unavailable.
					return false;
				}

				// sprawdzenie czy dokument ma postac podpisanego dokumentu sxml
				XmlSchemaStatus status = Document.Verify(file, this.proxy);
				// Only a Valid schema result continues; SchemaNotAvailable gets its own message
				// asking to check the connection.
				if(status != XmlSchemaStatus.Valid)
				{
					if(status == XmlSchemaStatus.SchemaNotAvailable)
					{
						str = String.Format("Nie udało się pobrać danych do weryfikacji zgodności dokumentu z wymaganym formatem.\nSprawdź połączenie internetowe.\r\n\r\nDokument nie zostanie otwarty.", file);
						return false;
					}
					else
					{
						return false;
					}
				}

				// poprawność argumentów Id podpisu w dokumencie
				if(!crypto.VerifySignatureValueId(crypto.XmlDSigSignatures(file)))
					return false;

				// tworzenie listy referencji
				ArrayList references = this.ParseDocument(file);

				// dokument
				FormMain.TreeViewDocumentTag document = new FormMain.TreeViewDocumentTag();
				// The root tag records the document's name, folder and full path and is never
				// openable; newDocument is false for a file loaded from disk.
				document.name = FileIO.FileNameWithoutExtension(file);
				document.nameWithoutExtension = FileIO.FileNameWithoutExtension(file);
				document.path = FileIO.FilePath(file);
				document.fullName = file;
				document.signed = FileIO.FileSigned(file);
				document.toOpen = false;
				document.newDocument = false;

				TreeNode documentNode = new TreeNode();
				documentNode.Text = document.nameWithoutExtension;
				// Callers clear the icon list first, so the root's icon lands at index 0, the
				// image SetDocumentStatusIcon later replaces.
				this.imageListDocument.Images.Add(FileIO.FileIcon(file, true));
				documentNode.ImageIndex = this.imageListDocument.Images.Count - 1;
				documentNode.StateImageIndex = documentNode.ImageIndex;
				documentNode.SelectedImageIndex = documentNode.ImageIndex;
				
				documentNode.Tag = document;
				this.treeViewDocument.Nodes.Add(documentNode);

				// referencje
				if(references != null)
				{
					foreach (FormMain.TreeViewDocumentTag item in references)
					{
						// pomijanie plikow podpisow
						if(FileIO.FileExtension(item.name) != ".sp")
						{
							// References whose extension equals the lowercase text .sp are not
							// shown in the tree.
							this.treeViewDocument.Nodes[0].Nodes.Add(ReferenceNode(item));
							
						}
					}

					// rozwinięcie wszystkich wezłow referencji
					this.treeViewDocument.ExpandAll();
				}
				else
				{
					// A failed reference parse returns false after the root node has already been
					// added.
					return false;
				}
			}
			catch
			{
				// On an exception both trees are cleared, but the icon list is left as it is.
				this.treeViewDocument.Nodes.Clear();
				this.treeViewSigns.Nodes.Clear();
			
				return false;
			}

			return true;

		}		

		// ustawienie wartości ikony w węźle podpisu
		// pierwsza wartość do określenia to wartość otrzymana po weryfikacji podpisów
		// druga wartość określa status znacznika czasu 
		private int StatusImageIndex(SignatureStatus signatureStatus, SignatureAttributesStatus timeStampStatus)
		{
			// The base index per signature status is 0 valid, 4 incomplete and 8 not valid; any
			// other status stays 0. A present time stamp adds 1 for valid, 2 for incomplete and 3
			// for not valid, matching the twelve images in imageListStatus. Example: Incomplete
			// with a NotValid time stamp gives 4 + 3 = 7.
			int index = 0;
			switch(signatureStatus)
			{
				case SignatureStatus.Valid:
					index = 0;
					break;

				case SignatureStatus.Incomplete:
					index = 4;
					break;

				case SignatureStatus.NotValid:
				case SignatureStatus.ArchiveNotValid:
					index = 8;
					break;
			}

			// NotExist adds nothing, so the plain status image is used.
			if(timeStampStatus != SignatureAttributesStatus.NotExist)
			{
				switch(timeStampStatus)
				{
					case SignatureAttributesStatus.Valid:
						index++;
						break;

					case SignatureAttributesStatus.Incomplete:
						index = index + 2;
						break;

					case SignatureAttributesStatus.NotValid:
						index = index + 3;
						break;
				}
			}

			return index;			
		}

		//
		// lista serwerow czasu
		// wartość wybranego jest na pierwszej pozycji listy
		//
		private ArrayList NtpSerwers()
		{
			// The selected server comes first, then the rest in combo order without the selected
			// one, compared ignoring case. Example: selecting the second of two gives [second,
			// first].
			ArrayList serwers = new ArrayList();

			// wybrany serwer
			serwers.Add(this.comboBoxNtpSerwer.Text);

			// dodatkowe serwery
			foreach (string item in this.comboBoxNtpSerwer.Items)
			{
				if(item.ToUpper() != this.comboBoxNtpSerwer.Text.ToUpper())
					serwers.Add(item);
			}

			return serwers;
		}

		// określenie typu złaczanego podpisu
		private SignatureType SignatureType()
		{
			// A new document gets a first signature, while an existing one gets an additional
			// signature.
			if(((FormMain.TreeViewDocumentTag) this.treeViewDocument.Nodes[0].Tag).newDocument)
			{
				// nowy dokument
				return Cryptography2.XAdES.SignatureType.Signature;
			}
			else
			{
				// nowy podpis
				return Cryptography2.XAdES.SignatureType.Multisignature;
			}
		}

		// lista referencji dokumentu, ktore beda podpisywane przez nowopowstaly podpis
		private ArrayList SignatureReferences()
		{
			ArrayList references = new ArrayList();
			// Full paths of every reference node under the root, in tree order; the root itself is
			// not included.
			foreach (TreeNode node in this.treeViewDocument.Nodes[0].Nodes)
			{
				references.Add(((FormMain.TreeViewDocumentTag) node.Tag).fullName);
			}

			return references;
		}

		// lista referencji kontrasygnatury
		private ArrayList CountersignatureReferences()
		{
			ArrayList references = new ArrayList();
			// Only ticked root signatures are countersigned, and each is identified by its
			// signatureValueId.
			foreach (TreeNode node in this.treeViewSigns.Nodes)
			{
				if(node.Checked)
				{
					references.Add(((FormMain.SignatureInfo) node.Tag).signatureValueId);
				}
			}

			return references;
		}

		// certyfikat wybranego podpisującego
		private X509Certificate2 SignerCertificate()
		{
			// certyfikat podpisujacego
			SignerComboBoxItem item = (SignerComboBoxItem) this.comboBoxSigners.SelectedItem;
			// Finds the certificate by the thumbprint in the item Tag within the current user's
			// personal store. A certificate that is no longer installed is reported by the sign
			// handlers when the result is null.
			return Store.FindCertificate(StoreName.My, StoreLocation.CurrentUser, item.Tag.ToString());
		}

		// informacja o serwerze czasu
		private bool SignatureWithTimeStamp(ref string address, ref string policy, ref int authorize, ref X509Certificate2 x509TSAAuthorizing, ref bool proxy)
		{
			bool signatureWithTimestamp = false;

			// The combo Tag is an index into listViewTSA, and -1 is the no-time-stamp entry, which
			// leaves every ref argument unchanged.
			int tsaIndex = (int) ((TsaComboBoxItem) this.comboBoxTSA.SelectedItem).Tag;
			if(tsaIndex > -1)
			{
				policy = this.listViewTSA.Items[tsaIndex].SubItems[1].Text;
				address = this.listViewTSA.Items[tsaIndex].SubItems[2].Text;

				// autoryzacja zadan serwisu znakowania czasem
				authorize = (int) this.listViewTSA.Items[tsaIndex].Tag;

				// Mode 2 needs the authenticating certificate whose thumbprint is stored in
				// sub-item 3's Tag.
				if(authorize == 2)
				{
					// certyfikat uwierzytelniajacy zadania do tsa
					x509TSAAuthorizing = Store.FindCertificate(StoreName.My, StoreLocation.CurrentUser, this.listViewTSA.Items[tsaIndex].SubItems[3].Tag.ToString());
				}

				// polaczenie przez proxy
				proxy = (this.listViewTSA.Items[tsaIndex].SubItems[4].Text.ToUpper() == "TAK");
				
				// True only when an authority was chosen; the ref outputs then hold its policy,
				// URL, mode and proxy flag.
				signatureWithTimestamp = true;
			}

			return signatureWithTimestamp;
		}

		private string SignPrompt(X509Certificate2 x509, SignatureType signatureType, bool signatureWithTimestamp, int referencesCount)
		{
			Cryptography2.Certificates.Certificate certificate = new Cryptography2.Certificates.Certificate(x509);
			// The prompt adds "kwalifikowanego" only for X509Type.Qualified and a time-stamp
			// sentence only when stamping. The count is then labelled either as signatures to
			// countersign or as references to sign.
			string prompt = String.Format("Kontynuacja operacji jest równoważna ze złożeniem bezpiecznego elektronicznego podpisu\r\n{0}zgodnego z ustawą o podpisie elektronicznym z dnia 18 września 2001r", (certificate.Type.Value == X509Type.Qualified ? "kwalifikowanego " : String.Empty));
			prompt = String.Format("{0}{1}", prompt, (signatureWithTimestamp ? "\r\ni oznaczenie podpisu znacznikiem czasu.\r\n\r\n" : ".\r"));
			prompt = String.Format("{0}{1}{2}", prompt, (signatureType == Cryptography2.XAdES.SignatureType.Countersignature ? "Ilość podpisów do kontrasygnowania: " : "Ilość referencji dokumentu do podpisania: "), referencesCount);
			prompt = String.Format("{0}{1}", prompt, (signatureType == Cryptography2.XAdES.SignatureType.Countersignature ? "\r\n\r\nCzy chcesz złożyć kontrasygnatę?" : "\r\n\r\nCzy chcesz złożyć podpis?"));

			return prompt;
		}

		// zdarzenie wywołane naciśnięciem przycisku Podpisz
		private void buttonSign_Click(object sender, System.EventArgs e)
		{
			// Both sign buttons stay disabled during the operation and are recomputed at every
			// exit.
			this.buttonSign.Enabled = false;
			this.buttonCountersign.Enabled = false;

			// dane do okna podpisywania
			string signDocumentFileName = ((FormMain.TreeViewDocumentTag) this.treeViewDocument.Nodes[0].Tag).fullName;
			ArrayList ntpSerwers = this.NtpSerwers();
			// Picks a first signature for a new document and an added signature for a loaded one.
			SignatureType signatureType = this.SignatureType();
			ArrayList signList = this.SignatureReferences();

			// certyfikat podpisujacego
			X509Certificate2 x509 = this.SignerCertificate();

			// informacja o uzywaniu serwera tsa
			string address = String.Empty;
			string policy = String.Empty;
			int authorize = 0;
			X509Certificate2 x509TSAAuthorizing = null;
			bool proxy = false;
			// Fills the time-stamp settings by ref from the selected authority.
			bool signatureWithTimestamp = this.SignatureWithTimeStamp(ref address, ref policy, ref authorize, ref x509TSAAuthorizing, ref proxy);
	
			// Signing goes ahead only with an installed signer certificate and, when the authority
			// uses mode 2, its authenticating certificate; otherwise the else branch says which
			// one is missing.
			if(x509 != null && (authorize != 2 || x509TSAAuthorizing != null))
			{
				// The prompt always uses the Signature wording, counting the references to sign.
				if(MessageBox.Show(this.SignPrompt(x509, Cryptography2.XAdES.SignatureType.Signature, signatureWithTimestamp, signList.Count), "Podpisywanie", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					// FormSign performs the signing. On OK the document is reloaded from disk so
					// both trees show the new signature.
					FormSign formSign = new FormSign(x509, signDocumentFileName, signList, signatureType, ntpSerwers, this.proxy, signatureWithTimestamp, policy, address, authorize, x509TSAAuthorizing, proxy);
					if(formSign.ShowDialog() == DialogResult.OK)
					{
						// wyczyszczenie obszaru drzewa
						this.treeViewDocument.Nodes.Clear();
						this.imageListDocument.Images.Clear();
						this.treeViewSigns.Nodes.Clear();

						// załadowanie dokumentu i wyswietlenie w drzewie widoku
						string message = String.Empty;

						// ustawienie domyslnej sciezki dostepu do plikow
						string directory = Path.GetDirectoryName(signDocumentFileName);
						// The working directory is set to the document's folder before reopening,
						// as in the other open paths.
						Directory.SetCurrentDirectory(directory);

						if(this.DocumentOpen(signDocumentFileName, ref message))
						{
							// ustawieie focusu na dokumencie
							this.treeViewDocument.Focus();
							this.treeViewDocument.SelectedNode = this.treeViewDocument.Nodes[0];

							// weryfikacja elementów podpisu
							this.SetDocumentStatusIcon(this.VerifyDocument(signDocumentFileName));

							// ustawienie kontrolek widoku
							this.buttonAddReference.Enabled = false;
							// After a successful reload the document is no longer new, so adding
							// and deleting references is turned off.
							this.buttonReferenceDelete.Enabled = false;
						}
					}

					this.treeViewSigns.Refresh();
					if(this.treeViewDocument.Nodes.Count > 0)
					{
						// Re-enables Sign when a signer and at least one reference remain.
						this.buttonSign.Enabled = ((this.comboBoxSigners.Items.Count > 0) && (this.treeViewDocument.Nodes[0].Nodes.Count > 0));
					}
					else
					{
						this.buttonSign.Enabled = false;
					}
				}
				else
				{
					if((x509 != null) && (authorize == 2) && (x509TSAAuthorizing == null))
					{
						// zginal certyfikat do znakowania czasem
						string message = "Wystąpił błąd w trakcie podpisywania.\r\nBrak certyfikatu uwierzytelniającego do znakowania czasem.\r\n\r\nZweryfikuj konfigurację wybranego Urzędu Znakowania Czasem i spróbuj ponownie.";
						MessageBox.Show(message, "Podpisywanie", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
				}

				if(this.treeViewDocument.Nodes.Count > 0)
				{
					this.buttonSign.Enabled = ((this.comboBoxSigners.Items.Count > 0) && (this.treeViewDocument.Nodes[0].Nodes.Count > 0));
				}
				else
				{
					this.buttonSign.Enabled = false;
				}
			}
			else
			{
				string message = String.Empty;
				// The message names the missing signer certificate using the combo text, or
				// otherwise the missing authenticating certificate.
				if(x509 == null)
				{
					message = String.Format("Wystąpił błąd w trakcie podpisywania.\r\nBrak certyfikatu podpisującego: {0}.\r\n\r\nZainstaluj certyfikat i spróbuj ponownie.", this.comboBoxSigners.Text);
				}
				else
				{
					message = "Wystąpił błąd w trakcie podpisywania.\r\nBrak certyfikatu uwierzytelniającego do znakowania czasem.\r\n\r\nZweryfikuj konfigurację wybranego Urzędu Znakowania Czasem i spróbuj ponownie.";
				}

				MessageBox.Show(message, "Podpisywanie", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				
				if(this.treeViewDocument.Nodes.Count > 0)
				{
					this.buttonSign.Enabled = ((this.comboBoxSigners.Items.Count > 0) && (this.treeViewDocument.Nodes[0].Nodes.Count > 0));
				}
				else
				{
					this.buttonSign.Enabled = false;
				}
			}
		}

		// zdarzenie wywołane naciśnięciem przycisku Kontrasygnuj
		private void buttonCountersign_Click(object sender, System.EventArgs e)
		{
			// Mirrors buttonSign_Click, but signs the ticked root signatures' value Ids as a
			// Countersignature and leaves the reference buttons as DocumentOpen set them.
			this.buttonSign.Enabled = false;
			this.buttonCountersign.Enabled = false;

			// dane do okna podpisywania
			string signDocumentFileName = ((FormMain.TreeViewDocumentTag) this.treeViewDocument.Nodes[0].Tag).fullName;
			ArrayList ntpSerwers = this.NtpSerwers();
			// Countersigning targets the ticked root signatures instead of the document
			// references.
			ArrayList signList = this.CountersignatureReferences();

			// certyfikat podpisujacego
			X509Certificate2 x509 = this.SignerCertificate();

			// informacja o uzywaniu serwera tsa
			string address = String.Empty;
			string policy = String.Empty;
			int authorize = 0;
			X509Certificate2 x509TSAAuthorizing = null;
			bool proxy = false;
			bool signatureWithTimestamp = this.SignatureWithTimeStamp(ref address, ref policy, ref authorize, ref x509TSAAuthorizing, ref proxy);

			if(x509 != null && (authorize != 2 || x509TSAAuthorizing != null))
			{
				if(MessageBox.Show(this.SignPrompt(x509, Cryptography2.XAdES.SignatureType.Countersignature, signatureWithTimestamp, signList.Count), "Podpisywanie", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					// The signature type is fixed to Countersignature whether or not the document
					// is new.
					FormSign formSign = new FormSign(x509, signDocumentFileName, signList, Cryptography2.XAdES.SignatureType.Countersignature, ntpSerwers, this.proxy, signatureWithTimestamp, policy, address, authorize, x509TSAAuthorizing, proxy);
					if(formSign.ShowDialog() == DialogResult.OK)
					{
						// wyczyszczenie obszaru drzewa
						this.treeViewDocument.Nodes.Clear();
						this.imageListDocument.Images.Clear();
						this.treeViewSigns.Nodes.Clear();

						// załadowanie dokumentu i wyswietlenie w drzewie widoku
						string message = String.Empty;

						// ustawienie domyslnej sciezki dostepu do plikow
						string directory = Path.GetDirectoryName(signDocumentFileName);
						Directory.SetCurrentDirectory(directory);

						if(this.DocumentOpen(signDocumentFileName, ref message))
						{
							// ustawieie focusu na dokumencie
							this.treeViewDocument.Focus();
							this.treeViewDocument.SelectedNode = this.treeViewDocument.Nodes[0];

							// weryfikacja elementów podpisu
							this.SetDocumentStatusIcon(this.VerifyDocument(signDocumentFileName));
						}
					}

					this.treeViewSigns.Refresh();
					if(this.treeViewDocument.Nodes.Count > 0)
					{
						this.buttonSign.Enabled = ((this.comboBoxSigners.Items.Count > 0) && (this.treeViewDocument.Nodes[0].Nodes.Count > 0));
					}
					else
					{
						this.buttonSign.Enabled = false;
					}
				}
				else
				{
					if((x509 != null) && (authorize == 2) && (x509TSAAuthorizing == null))
					{
						// zginal certyfikat do znakowania czasem
						string message = "Wystąpił błąd w trakcie podpisywania.\r\nBrak certyfikatu uwierzytelniającego do znakowania czasem.\r\n\r\nZweryfikuj konfigurację wybranego Urzędu Znakowania Czasem i spróbuj ponownie.";
						MessageBox.Show(message, "Podpisywanie", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
				}

				if(this.treeViewDocument.Nodes.Count > 0)
				{
					this.buttonSign.Enabled = ((this.comboBoxSigners.Items.Count > 0) && (this.treeViewDocument.Nodes[0].Nodes.Count > 0));
				}
				else
				{
					this.buttonSign.Enabled = false;
				}
			}
			else
			{
				string message = String.Empty;
				if(x509 == null)
				{
					message = String.Format("Wystąpił błąd w trakcie podpisywania.\r\nBrak certyfikatu podpisującego: {0}.\r\n\r\nZainstaluj certyfikat i spróbuj ponownie.", this.comboBoxSigners.Text);
				}
				else
				{
					message = "Wystąpił błąd w trakcie podpisywania.\r\nBrak certyfikatu uwierzytelniającego do znakowania czasem.\r\n\r\nZweryfikuj konfigurację wybranego Urzędu Znakowania Czasem i spróbuj ponownie.";
				}

				MessageBox.Show(message, "Podpisywanie", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				
				if(this.treeViewDocument.Nodes.Count > 0)
				{
					this.buttonSign.Enabled = ((this.comboBoxSigners.Items.Count > 0) && (this.treeViewDocument.Nodes[0].Nodes.Count > 0));
				}
				else
				{
					this.buttonSign.Enabled = false;
				}
			}
		}

		// zdarzenie wywołane naciśnięciem przycisku Zamknij
		private void buttonClose_Click(object sender, EventArgs e)
		{
			// Closing raises FormClosing, which saves the settings to the registry.
			this.Close();
		}

		// zdarzenie wywołane naciśnięciem przycisku Pomoc
		private void buttonHelp_Click(object sender, System.EventArgs e)
		{
			// help.chm is looked up in the program's start-up folder and opened with the system
			// handler.
			string helpFile = String.Format("{0}\\{1}", System.Windows.Forms.Application.StartupPath, "help.chm");
			if(FileIO.FileExists(helpFile))
			{
				FileIO.FileOpen(helpFile);
			}
			else
			{
				MessageBox.Show("Plik pomocy aplikacji SYMERA.Quavelio nie istnieje.\r\n\r\nPomoc nie zostanie wyświetlona.", "Pomoc", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
		}
		#endregion
	}
}
