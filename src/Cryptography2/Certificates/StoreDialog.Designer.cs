using System.Drawing;
using System.Windows.Forms;
namespace Cryptography2.Certificates
{
    partial class StoreDialog
    {
        #region Windows Form Designer generated code Designer

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();    
            ListViewGroup listViewGroup2 = new ListViewGroup("Kwalifikowane", HorizontalAlignment.Left);
            ListViewGroup listViewGroup1 = new ListViewGroup("Komercyjne", HorizontalAlignment.Left);
            this.columnHeaderValidTo = new ColumnHeader();
            this.columnHeaderIssuer = new ColumnHeader();
            this.buttonCertificate = new Button();
            this.columnHeaderFriendlyName = new ColumnHeader();
            this.columnHeaderSubject = new ColumnHeader();
            this.listViewCertificates = new ListView();
            this.imageList = new ImageList(this.components);
            this.buttonCancel = new Button();
            this.buttonSubmit = new Button();
            this.labelStore = new Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);

            this.SuspendLayout();
            // 
            // columnHeaderValidTo
            // 
            this.columnHeaderValidTo.Text = "Ważny do";
            this.columnHeaderValidTo.Width = 100;
            // 
            // columnHeaderIssuer
            // 
            this.columnHeaderIssuer.Text = "Wydawca";
            this.columnHeaderIssuer.Width = 100;

            // 
            // buttonCertificate
            // 
            this.buttonCertificate.Enabled = false;
            this.buttonCertificate.Location = new System.Drawing.Point(12, 532);
            this.buttonCertificate.Name = "buttonCertificate";
            this.buttonCertificate.Size = new System.Drawing.Size(75, 23);
            this.buttonCertificate.TabIndex = 2;
            this.buttonCertificate.Text = "Szczegóły";
            this.toolTip.SetToolTip(this.buttonCertificate, "Certyfikat");
            this.buttonCertificate.UseVisualStyleBackColor = true;
            this.buttonCertificate.Click += new System.EventHandler(this.buttonCertificate_Click);
            // 
            // columnHeaderFriendlyName
            // 
            this.columnHeaderFriendlyName.Text = "Przyjazna nazwa";
            this.columnHeaderFriendlyName.Width = 100;
            // 
            // columnHeaderSubject
            // 
            this.columnHeaderSubject.Text = "Właściciel";
            this.columnHeaderSubject.Width = 100;
            // 
            // listViewCertificates
            // 
            this.listViewCertificates.Columns.AddRange(new ColumnHeader[] {
            this.columnHeaderSubject,
            this.columnHeaderIssuer,
            this.columnHeaderValidTo,
            this.columnHeaderFriendlyName});
            this.listViewCertificates.Enabled = false;
            this.listViewCertificates.FullRowSelect = true;
            listViewGroup2.Header = "Kwalifikowane";
            listViewGroup2.Name = "listViewGroupQualified";
            listViewGroup1.Header = "Komercyjne";
            listViewGroup1.Name = "listViewGroupNotQualified";
            this.listViewCertificates.Groups.AddRange(new ListViewGroup[] {
            listViewGroup2,
            listViewGroup1});
            this.listViewCertificates.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.listViewCertificates.HideSelection = false;
            this.listViewCertificates.Location = new System.Drawing.Point(12, 30);
            this.listViewCertificates.MultiSelect = false;
            this.listViewCertificates.Name = "listViewCertificates";
            this.listViewCertificates.Size = new System.Drawing.Size(422, 493);
            this.listViewCertificates.SmallImageList = this.imageList;
            this.listViewCertificates.Sorting = SortOrder.Ascending;
            this.listViewCertificates.TabIndex = 1;
            this.listViewCertificates.UseCompatibleStateImageBehavior = false;
            this.listViewCertificates.View = View.Details;
            this.listViewCertificates.DoubleClick += new System.EventHandler(this.listViewCertificates_DoubleClick);
            this.listViewCertificates.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(this.listViewCertificates_ItemSelectionChanged);
            // 
            // imageList
            // 
            this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth16Bit;
            this.imageList.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(360, 532);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "Anuluj";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonSubmit
            // 
            this.buttonSubmit.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonSubmit.Location = new System.Drawing.Point(279, 532);
            this.buttonSubmit.Name = "buttonSubmit";
            this.buttonSubmit.Size = new System.Drawing.Size(75, 23);
            this.buttonSubmit.TabIndex = 3;
            this.buttonSubmit.Text = "Zapisz";
            this.buttonSubmit.UseVisualStyleBackColor = true;

            // 
            // labelStore
            // 
            this.labelStore.AutoSize = true;
            this.labelStore.Location = new System.Drawing.Point(8, 13);
            this.labelStore.Name = "labelStore";
            this.labelStore.Size = new System.Drawing.Size(56, 13);
            this.labelStore.TabIndex = 0;
            this.labelStore.Text = "Certyfikaty";


            AcceptButton = this.buttonSubmit;
            CancelButton = this.buttonCancel;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(447, 567);
            this.Controls.Add(this.buttonCertificate);
            this.Controls.Add(this.listViewCertificates);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSubmit);
            this.Controls.Add(this.labelStore);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            this.Name = "StoreDialog";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Certyfikaty";
            Load += new System.EventHandler(this.FormStore_Load);
            Shown += new System.EventHandler(this.StoreDialog_Shown);
            FormClosing += new FormClosingEventHandler(this.FormStore_FormClosing);      
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Controls

        private System.ComponentModel.IContainer components=null;
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private ColumnHeader columnHeaderValidTo;
        private ColumnHeader columnHeaderIssuer;
        private Button buttonCertificate;
        private ColumnHeader columnHeaderFriendlyName;
        private ColumnHeader columnHeaderSubject;
        private ListView listViewCertificates;
        private Button buttonCancel;
        private Button buttonSubmit;
        private Label labelStore;
        private ImageList imageList;
        private ToolTip toolTip;

        #endregion
    }
}
