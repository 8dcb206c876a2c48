/*
 * Modal dialog for editing one time-stamping authority entry held in a ListView: its name, policy,
 * URL, authorization mode and proxy use. The constructor fills the controls from its arguments
 * and, for mode 2, takes the stored certificate fingerprint from the edited row. As the user
 * works, the radio buttons, the certificate picker and the proxy check box update private fields.
 * When the dialog closes with OK, the closing handler checks the entries and keeps the form open
 * on any problem. Once ShowDialog returns OK, a caller can read Authorize,
 * AuthorizationCertificateFingerprint, UseProxy and the public text boxes.
 */
namespace CyvoDor
{
   using System;
   using System.Drawing;
   using System.ComponentModel;
   using System.Windows.Forms;
   using System.Security.Principal;

   using Cryptography2.Certificates;

   public class FormEditTSA : Form
   {
      #region Zmienne

      /// <summary>
      /// Owns the tool tip created in InitializeComponent, so Dispose releases it together with the
      /// form.
      /// </summary>
      private System.ComponentModel.IContainer components = null;
      private System.Windows.Forms.Button buttonSubmit;
      private System.Windows.Forms.Button buttonCancel;
      private System.Windows.Forms.ToolTip toolTip;
      /// <summary>
      /// The three TSA text boxes are public so a caller can read the entered name, policy and URL
      /// after the dialog closes.
      /// </summary>
      public System.Windows.Forms.TextBox textBoxTSAURL;
      public System.Windows.Forms.TextBox textBoxTSAName;
      private System.Windows.Forms.Label labelTSAURL;
      private System.Windows.Forms.Label labelTSAName;
      public System.Windows.Forms.TextBox textBoxTSAPolicy;
      private System.Windows.Forms.Label labelTSAPolicy;
      private System.Windows.Forms.CheckBox checkBoxUseProxy;
      private System.Windows.Forms.GroupBox groupBoxAuthorize;
      private System.Windows.Forms.Button buttonSelectAuthirizingCertificate;
      private System.Windows.Forms.RadioButton radioButtonTSADontAuthorize;
      private System.Windows.Forms.RadioButton radioButtonAuthorization;
      private System.Windows.Forms.RadioButton radioButtonSignerAuthorization;

      /// <summary>
      /// Row of the entry being edited in listViewItems; the duplicate check skips this row, and in
      /// mode 2 the constructor reads the stored fingerprint from it.
      /// </summary>
      private int itemIndex;
      /// <summary>
      /// All entries of the list; columns 0, 1 and 2 hold name, policy and URL, and the Tag of
      /// column 3 holds the certificate fingerprint read for mode 2.
      /// </summary>
      private ListView.ListViewItemCollection listViewItems;
      /// <summary>
      /// Authorization mode: 0 none, 1 the signer's certificate, 2 a chosen certificate identified
      /// by authorizationCertificateFingerprint; these match the Tag strings of the three radio
      /// buttons.
      /// </summary>
      private int authorize;
      /// <summary>
      /// Thumbprint of the chosen certificate, empty until one is picked unless the constructor
      /// loaded it for mode 2; switching to another mode does not clear it.
      /// </summary>
      private string authorizationCertificateFingerprint;
      /// <summary>
      /// Proxy choice, kept in step with the check box by its Click handler.
      /// </summary>
      private bool useProxy;

      #endregion

      #region Dispose

      protected override void Dispose ( bool disposing )
      {
         if ( disposing && ( components != null ) )
         {
            components.Dispose ( );
         }
         base.Dispose ( disposing );
      }

      #endregion

      #region Kod generowany przez Windows Form Designer
      private void InitializeComponent ( )
      {
         this.components = new System.ComponentModel.Container ( );
         this.buttonSubmit = new System.Windows.Forms.Button ( );
         this.buttonCancel = new System.Windows.Forms.Button ( );
         // The tool tip is created inside components, which is what lets Dispose release it.
         this.toolTip = new System.Windows.Forms.ToolTip ( this.components );
         this.textBoxTSAURL = new System.Windows.Forms.TextBox ( );
         this.textBoxTSAName = new System.Windows.Forms.TextBox ( );
         this.textBoxTSAPolicy = new System.Windows.Forms.TextBox ( );
         this.labelTSAURL = new System.Windows.Forms.Label ( );
         this.labelTSAName = new System.Windows.Forms.Label ( );
         this.labelTSAPolicy = new System.Windows.Forms.Label ( );
         this.checkBoxUseProxy = new System.Windows.Forms.CheckBox ( );
         this.groupBoxAuthorize = new System.Windows.Forms.GroupBox ( );
         this.buttonSelectAuthirizingCertificate = new System.Windows.Forms.Button ( );
         this.radioButtonTSADontAuthorize = new System.Windows.Forms.RadioButton ( );
         this.radioButtonAuthorization = new System.Windows.Forms.RadioButton ( );
         this.radioButtonSignerAuthorization = new System.Windows.Forms.RadioButton ( );
         // Layout is suspended while the controls are configured and resumed at the end, so it is
         // computed once.
         this.groupBoxAuthorize.SuspendLayout ( );
         this.SuspendLayout ( );
         // 
         // buttonSubmit
         // 
         this.buttonSubmit.DialogResult = System.Windows.Forms.DialogResult.OK;
         this.buttonSubmit.Location = new System.Drawing.Point ( 187, 291 );
         this.buttonSubmit.Name = "buttonSubmit";
         this.buttonSubmit.Size = new System.Drawing.Size ( 75, 23 );
         this.buttonSubmit.TabIndex = 8;
         this.buttonSubmit.Text = "Zapisz";
         this.buttonSubmit.UseVisualStyleBackColor = true;
         // 
         // buttonCancel
         // 
         this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.buttonCancel.Location = new System.Drawing.Point ( 268, 291 );
         this.buttonCancel.Name = "buttonCancel";
         this.buttonCancel.Size = new System.Drawing.Size ( 75, 23 );
         this.buttonCancel.TabIndex = 9;
         this.buttonCancel.Text = "Cancel";
         this.buttonCancel.UseVisualStyleBackColor = true;
         // 
         // textBoxTSAURL
         // 
         this.textBoxTSAURL.Location = new System.Drawing.Point ( 12, 126 );
         this.textBoxTSAURL.Name = "textBoxTSAURL";
         this.textBoxTSAURL.Size = new System.Drawing.Size ( 331, 20 );
         this.textBoxTSAURL.TabIndex = 5;
         this.toolTip.SetToolTip ( this.textBoxTSAURL, "Adres punktu dystrybucji crl" );
         // 
         // textBoxTSAName
         // 
         this.textBoxTSAName.Location = new System.Drawing.Point ( 12, 30 );
         this.textBoxTSAName.Name = "textBoxTSAName";
         this.textBoxTSAName.Size = new System.Drawing.Size ( 331, 20 );
         this.textBoxTSAName.TabIndex = 1;
         this.toolTip.SetToolTip ( this.textBoxTSAName, "Nazwa punktu dystrybucji crl" );
         // 
         // textBoxTSAPolicy
         // 
         this.textBoxTSAPolicy.Location = new System.Drawing.Point ( 12, 78 );
         this.textBoxTSAPolicy.Name = "textBoxTSAPolicy";
         this.textBoxTSAPolicy.Size = new System.Drawing.Size ( 331, 20 );
         this.textBoxTSAPolicy.TabIndex = 3;
         this.toolTip.SetToolTip ( this.textBoxTSAPolicy, "Adres punktu dystrybucji crl" );
         // 
         // labelTSAURL
         // 
         this.labelTSAURL.AutoSize = true;
         this.labelTSAURL.Location = new System.Drawing.Point ( 9, 109 );
         this.labelTSAURL.Name = "labelTSAURL";
         this.labelTSAURL.Size = new System.Drawing.Size ( 34, 13 );
         this.labelTSAURL.TabIndex = 4;
         this.labelTSAURL.Text = "Adres";
         // 
         // labelTSAName
         // 
         this.labelTSAName.AutoSize = true;
         this.labelTSAName.Location = new System.Drawing.Point ( 9, 13 );
         this.labelTSAName.Name = "labelTSAName";
         this.labelTSAName.Size = new System.Drawing.Size ( 40, 13 );
         this.labelTSAName.TabIndex = 0;
         this.labelTSAName.Text = "Nazwa";
         // 
         // labelTSAPolicy
         // 
         this.labelTSAPolicy.AutoSize = true;
         this.labelTSAPolicy.Location = new System.Drawing.Point ( 9, 61 );
         this.labelTSAPolicy.Name = "labelTSAPolicy";
         this.labelTSAPolicy.Size = new System.Drawing.Size ( 44, 13 );
         this.labelTSAPolicy.TabIndex = 2;
         this.labelTSAPolicy.Text = "Polityka";
         // 
         // checkBoxUseProxy
         // 
         this.checkBoxUseProxy.AutoSize = true;
         this.checkBoxUseProxy.Location = new System.Drawing.Point ( 32, 268 );
         this.checkBoxUseProxy.Name = "checkBoxUseProxy";
         this.checkBoxUseProxy.Size = new System.Drawing.Size ( 170, 17 );
         this.checkBoxUseProxy.TabIndex = 10;
         this.checkBoxUseProxy.Text = "Połączenie przez serwer proxy";
         this.checkBoxUseProxy.UseVisualStyleBackColor = true;
         // The handler reads Checked, which already holds the toggled value when Click is raised.
         this.checkBoxUseProxy.Click += new System.EventHandler ( this.checkBoxUseProxy_Click );
         // 
         // groupBoxAuthorize
         // 
         this.groupBoxAuthorize.Controls.Add ( this.buttonSelectAuthirizingCertificate );
         this.groupBoxAuthorize.Controls.Add ( this.radioButtonTSADontAuthorize );
         this.groupBoxAuthorize.Controls.Add ( this.radioButtonAuthorization );
         this.groupBoxAuthorize.Controls.Add ( this.radioButtonSignerAuthorization );
         this.groupBoxAuthorize.Location = new System.Drawing.Point ( 12, 158 );
         this.groupBoxAuthorize.Name = "groupBoxAuthorize";
         this.groupBoxAuthorize.Size = new System.Drawing.Size ( 331, 99 );
         this.groupBoxAuthorize.TabIndex = 14;
         this.groupBoxAuthorize.TabStop = false;
         this.groupBoxAuthorize.Text = "Autoryzacja";
         // 
         // buttonSelectAuthirizingCertificate
         // 
         this.buttonSelectAuthirizingCertificate.Enabled = false;
         this.buttonSelectAuthirizingCertificate.Location = new System.Drawing.Point ( 296, 66 );
         this.buttonSelectAuthirizingCertificate.Name = "buttonSelectAuthirizingCertificate";
         this.buttonSelectAuthirizingCertificate.Size = new System.Drawing.Size ( 25, 23 );
         this.buttonSelectAuthirizingCertificate.TabIndex = 16;
         this.buttonSelectAuthirizingCertificate.Text = "...";
         this.toolTip.SetToolTip ( this.buttonSelectAuthirizingCertificate, "Certyfikaty użytkownika" );
         this.buttonSelectAuthirizingCertificate.UseVisualStyleBackColor = true;
         this.buttonSelectAuthirizingCertificate.Click += new System.EventHandler ( this.buttonSelectAuthirizingCertificate_Click );
         // 
         // radioButtonTSADontAuthorize
         // 
         this.radioButtonTSADontAuthorize.AutoSize = true;
         // Mode 0 is checked by default; the constructor then overrides this from its authorize
         // argument.
         this.radioButtonTSADontAuthorize.Checked = true;
         this.radioButtonTSADontAuthorize.Location = new System.Drawing.Point ( 20, 23 );
         this.radioButtonTSADontAuthorize.Name = "radioButtonTSADontAuthorize";
         this.radioButtonTSADontAuthorize.Size = new System.Drawing.Size ( 47, 17 );
         this.radioButtonTSADontAuthorize.TabIndex = 15;
         this.radioButtonTSADontAuthorize.TabStop = true;
         // The Tag strings 0, 1 and 2 are parsed by the shared radio handler into the authorize
         // mode, so they must stay numeric and match the values the constructor tests.
         this.radioButtonTSADontAuthorize.Tag = "0";
         this.radioButtonTSADontAuthorize.Text = "Brak";
         this.radioButtonTSADontAuthorize.UseVisualStyleBackColor = true;
         this.radioButtonTSADontAuthorize.Click += new System.EventHandler ( this.radioButtonTSADontAuthorize_Click );
         // 
         // radioButtonAuthorization
         // 
         this.radioButtonAuthorization.AutoSize = true;
         this.radioButtonAuthorization.Location = new System.Drawing.Point ( 20, 69 );
         this.radioButtonAuthorization.Name = "radioButtonAuthorization";
         this.radioButtonAuthorization.Size = new System.Drawing.Size ( 173, 17 );
         this.radioButtonAuthorization.TabIndex = 14;
         this.radioButtonAuthorization.Tag = "2";
         this.radioButtonAuthorization.Text = "Certyfikatem uwierzytelniającym";
         this.radioButtonAuthorization.UseVisualStyleBackColor = true;
         // All three radio buttons share this one handler, which tells them apart only by their
         // Tag.
         this.radioButtonAuthorization.Click += new System.EventHandler ( this.radioButtonTSADontAuthorize_Click );
         // 
         // radioButtonSignerAuthorization
         // 
         this.radioButtonSignerAuthorization.AutoSize = true;
         this.radioButtonSignerAuthorization.Location = new System.Drawing.Point ( 20, 46 );
         this.radioButtonSignerAuthorization.Name = "radioButtonSignerAuthorization";
         this.radioButtonSignerAuthorization.Size = new System.Drawing.Size ( 155, 17 );
         this.radioButtonSignerAuthorization.TabIndex = 13;
         this.radioButtonSignerAuthorization.Tag = "1";
         this.radioButtonSignerAuthorization.Text = "Certyfikatem podpisującego";
         this.radioButtonSignerAuthorization.UseVisualStyleBackColor = true;
         this.radioButtonSignerAuthorization.Click += new System.EventHandler ( this.radioButtonTSADontAuthorize_Click );
         // 
         // FormEditTSA
         // 
         this.AcceptButton = this.buttonSubmit;
         this.AutoScaleDimensions = new System.Drawing.SizeF ( 6F, 13F );
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.CancelButton = this.buttonCancel;
         this.ClientSize = new System.Drawing.Size ( 356, 327 );
         this.Controls.Add ( this.checkBoxUseProxy );
         this.Controls.Add ( this.textBoxTSAPolicy );
         this.Controls.Add ( this.labelTSAPolicy );
         this.Controls.Add ( this.textBoxTSAURL );
         this.Controls.Add ( this.textBoxTSAName );
         this.Controls.Add ( this.labelTSAURL );
         this.Controls.Add ( this.labelTSAName );
         this.Controls.Add ( this.buttonCancel );
         this.Controls.Add ( this.buttonSubmit );
         this.Controls.Add ( this.groupBoxAuthorize );
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "FormEditTSA";
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
         this.Text = "Edycja urzędu znakowania czasem";
         // Validation runs in this handler, where setting Cancel keeps the dialog open.
         this.FormClosing += new System.Windows.Forms.FormClosingEventHandler ( this.FormEditTSA_FormClosing );
         this.groupBoxAuthorize.ResumeLayout ( false );
         this.groupBoxAuthorize.PerformLayout ( );
         this.ResumeLayout ( false );
         this.PerformLayout ( );

      }
      #endregion

      #region Właściwości

      /// <summary>
      /// Settable after construction; the closing handler uses these two to look for duplicates and
      /// to skip the row being edited.
      /// </summary>
      public int ItemIndex
      {
         set { itemIndex = value; }
         get { return itemIndex; }
      }

      public System.Windows.Forms.ListView.ListViewItemCollection ListViewItems
      {
         set { listViewItems = value; }
         get { return listViewItems; }
      }

      /// <summary>
      /// Read-only results for the caller, meaningful once the dialog has returned OK.
      /// </summary>
      public int Authorize
      {
         get { return this.authorize; }
      }

      public string AuthorizationCertificateFingerprint
      {
         get { return this.authorizationCertificateFingerprint; }
      }

      public bool UseProxy
      {
         get { return this.useProxy; }
      }

      #endregion

      #region Konstruktor

      /// <summary>
      /// Whenever authorize is 2, index must point to an existing row of items, because the
      /// fingerprint is then read from that row's fourth column Tag; otherwise index is used only
      /// by the duplicate check. A value of authorize outside 0 to 2 leaves all three radio buttons
      /// unchecked and the certificate button disabled.
      /// </summary>
      public FormEditTSA ( int index, ListView.ListViewItemCollection items, string strTsaName, string strTsaPolicy, string strTsaUrl, int authorize, bool useProxy )
      {
         this.InitializeComponent ( );

         this.itemIndex = index;
         this.listViewItems = items;
         this.textBoxTSAName.Text = strTsaName;
         this.textBoxTSAPolicy.Text = strTsaPolicy;
         this.textBoxTSAURL.Text = strTsaUrl;
         this.authorize = authorize;
         // For modes 0 to 2 exactly one radio button ends up checked, because all three are set
         // explicitly and this clears the designer's default.
         this.radioButtonTSADontAuthorize.Checked = this.authorize == 0;
         this.radioButtonSignerAuthorization.Checked = this.authorize == 1;
         this.radioButtonAuthorization.Checked = this.authorize == 2;
         // For mode 2 the Tag is cast to string, so it must hold a string; for the other modes the
         // fingerprint starts empty.
         this.authorizationCertificateFingerprint = this.authorize == 2 ? ( string ) this.listViewItems [ index ].SubItems [ 3 ].Tag : string.Empty;
         this.buttonSelectAuthirizingCertificate.Enabled = this.authorize == 2;
         this.useProxy = useProxy;
         this.checkBoxUseProxy.Checked = useProxy;
      }

      #endregion

      #region Zdarzenia

      /// <summary>
      /// Converts the clicked button's Tag, for example "2" to 2, and enables certificate selection
      /// only for mode 2. A fingerprint chosen earlier is kept when the user leaves mode 2.
      /// </summary>
      void radioButtonTSADontAuthorize_Click ( object sender, EventArgs e )
      {
         this.authorize = Convert.ToInt32 ( ( sender as RadioButton ).Tag );
         this.buttonSelectAuthirizingCertificate.Enabled = this.authorize == 2;
      }

      /// <summary>
      /// Opens a certificate picker over the current user's personal and certificate authority
      /// stores, passing the current fingerprint when one is set; the two constructor calls differ
      /// only in that argument. On OK the chosen certificate's thumbprint replaces the stored
      /// fingerprint; any other result leaves it unchanged. The picker is disposed after use.
      /// </summary>
      void buttonSelectAuthirizingCertificate_Click ( object sender, EventArgs e )
      {
         StoreDialog storeDialog;

         if ( !this.authorizationCertificateFingerprint.Equals ( string.Empty ) )
            storeDialog = new StoreDialog ( System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, System.Security.Cryptography.X509Certificates.StoreName.CertificateAuthority, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, this.authorizationCertificateFingerprint, true, false );
         else
            storeDialog = new StoreDialog ( System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, System.Security.Cryptography.X509Certificates.StoreName.CertificateAuthority, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, string.Empty, true, false );

         if ( storeDialog.ShowDialog ( ) == DialogResult.OK )
            this.authorizationCertificateFingerprint = storeDialog.Certificate.X509Certificate2.Thumbprint;
         storeDialog.Dispose ( );
      }

      /// <summary>
      /// Mirrors the check box into useProxy; with automatic checking, the state has already been
      /// toggled when Click is raised.
      /// </summary>
      void checkBoxUseProxy_Click ( object sender, System.EventArgs e )
      {
         this.useProxy = this.checkBoxUseProxy.Checked;
      }

      /// <summary>
      /// Runs checks only for DialogResult.OK, so Cancel, Escape or closing the window skips them.
      /// Each failed check shows a message and sets Cancel, which keeps the form open for
      /// correction.
      /// </summary>
      void FormEditTSA_FormClosing ( object sender, FormClosingEventArgs e )
      {
         if ( this.DialogResult == DialogResult.OK )
         {
            // Sprawdzanie parametrów TSA
            if ( this.textBoxTSAName.Text.ToUpper ( ).Trim ( ) == string.Empty || this.textBoxTSAPolicy.Text.ToUpper ( ).Trim ( ) == string.Empty || this.textBoxTSAURL.Text.ToUpper ( ).Trim ( ) == string.Empty )
            {
               // Reached when the name, policy or URL is empty after trimming, so an entry made
               // only of spaces counts as missing.
               MessageBox.Show ( "Brak wszystkich parametrów opisujących urząd znakowania czasem.\nInformacja nie może być zapisana.", "Informacja", MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
               e.Cancel = true;
               return;
            }
            // Sprawdzanie parametrów autoryzacji
            if ( this.authorize == 2 && this.authorizationCertificateFingerprint.Equals ( string.Empty ) )
            {
               // In mode 2 a certificate must have been chosen; modes 0 and 1 need no fingerprint.
               MessageBox.Show ( "Nie wskazano certyfikatu uwierzytelniającego żądania znakowania czasem.\nInformacja nie może być zapisana.", "Informacja", MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
               e.Cancel = true;
               return;
            }
            // Sprawdzanie adresu TSAURL
            if ( FileIO.ValidUrl ( this.textBoxTSAURL.Text ) )
            {
               // Sprawdzenie występowania wpisu na liście
               for ( int i = 0; i < this.listViewItems.Count; i++ )
               {
                  // The edited row is skipped so that an entry saved without changes does not
                  // match itself. Example: with rows A and B and itemIndex 1, a name equal to A's
                  // is rejected, while a name equal to B's own is accepted.
                  if ( i != this.itemIndex )
                  {
                     // A clash on any single column is enough: name, policy and URL are compared,
                     // ignoring case and surrounding spaces, against columns 0, 1 and 2. The loop
                     // stops at the first clash.
                     if ( this.listViewItems [ i ].SubItems [ 0 ].Text.ToUpper ( ).Trim ( ) == this.textBoxTSAName.Text.ToUpper ( ).Trim ( ) || this.listViewItems [ i ].SubItems [ 1 ].Text.ToUpper ( ).Trim ( ) == this.textBoxTSAPolicy.Text.ToUpper ( ).Trim ( ) || this.listViewItems [ i ].SubItems [ 2 ].Text.ToUpper ( ).Trim ( ) == this.textBoxTSAURL.Text.ToUpper ( ).Trim ( ) )
                     {
                        MessageBox.Show ( "Urząd znakowania czasem o podanym adresie jest już na liście.\nInformacja nie może być zapisana.", "Informacja", MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
                        e.Cancel = true;
                        break;
                     }
                  }
               }
            }
            else
            {
               // Reached when FileIO.ValidUrl rejects the URL text; the duplicate check runs only
               // for a URL it accepts.
               MessageBox.Show ( "Niepoprawny adres urzędu znakowania czasem.\nInformacja nie może być zapisana.", "Informacja", MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
               e.Cancel = true;
            }
         }
      }

      #endregion
   }
}
