namespace CyvoDor
{
    using System;
    using System.Windows.Forms;
    using System.Net;

    public class FormProxy : System.Windows.Forms.Form
    {
        // Methods
        public FormProxy(WebProxy proxy)
        {
            this.InitializeComponent();
            // The proxy must be non-null, and when it has an address its Credentials must be a
            // NetworkCredential, because the cast is unconditional. Setting Checked in code raises
            // no Click, so every Enabled state is set here by hand.
            if ((proxy.Address == null) == false)
            {
                // The proxy box is ticked only if the address text is non-empty; likewise a blank
                // user name leaves the credentials box unticked.
                this.checkBoxUseProxy.Checked = proxy.Address.AbsoluteUri != string.Empty;
                this.textBoxProxyAddress.Enabled = this.checkBoxUseProxy.Checked;
                this.textBoxProxyAddress.Text = proxy.Address.AbsoluteUri;
                this.checkBoxProxyCredentials.Enabled = this.checkBoxUseProxy.Checked;
                this.checkBoxProxyCredentials.Checked = ((NetworkCredential)proxy.Credentials).UserName != string.Empty;
                this.textBoxProxyLogin.Enabled = this.checkBoxProxyCredentials.Checked;
                this.textBoxProxyLogin.Text = ((NetworkCredential)proxy.Credentials).UserName;
                this.textBoxProxyPassword.Enabled = this.checkBoxProxyCredentials.Checked;
                this.textBoxProxyPassword.Text = ((NetworkCredential)proxy.Credentials).Password;
            }
            else
            {
                this.checkBoxUseProxy.Checked = false;
                this.textBoxProxyAddress.Enabled = this.checkBoxUseProxy.Checked;
                this.textBoxProxyAddress.Text = string.Empty;
                this.checkBoxProxyCredentials.Enabled = false;
                this.checkBoxProxyCredentials.Checked = false;
                this.textBoxProxyLogin.Enabled = false;
                this.textBoxProxyLogin.Text = string.Empty;
                this.textBoxProxyPassword.Enabled = false;
                this.textBoxProxyPassword.Text = string.Empty;
            }
        }

        /// <summary>
        /// The components container is disposed only on an explicit Dispose, not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Enter presses OK and Escape presses Cancel through AcceptButton and CancelButton, and
        /// both buttons close the dialog through their DialogResult.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonSubmit = new System.Windows.Forms.Button();
            this.textBoxProxyLogin = new System.Windows.Forms.TextBox();
            this.textBoxProxyAddress = new System.Windows.Forms.TextBox();
            this.labelProxyLogin = new System.Windows.Forms.Label();
            this.labelProxyAddress = new System.Windows.Forms.Label();
            this.checkBoxProxyCredentials = new System.Windows.Forms.CheckBox();
            this.textBoxProxyPassword = new System.Windows.Forms.TextBox();
            this.labelProxyPassword = new System.Windows.Forms.Label();
            this.checkBoxUseProxy = new System.Windows.Forms.CheckBox();

            this.SuspendLayout();
            
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(268, 208);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(0x4b, 0x17);
            this.buttonCancel.TabIndex = 9;
            this.buttonCancel.Text = "Anuluj";
            this.buttonCancel.UseVisualStyleBackColor = true;
            
            this.buttonSubmit.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonSubmit.Location = new System.Drawing.Point(187, 208);
            this.buttonSubmit.Name = "buttonSubmit";
            this.buttonSubmit.Size = new System.Drawing.Size(0x4b, 0x17);
            this.buttonSubmit.TabIndex = 8;
            this.buttonSubmit.Text = "Zapisz";
            this.buttonSubmit.UseVisualStyleBackColor = true;
            
            this.textBoxProxyLogin.Enabled = false;
            this.textBoxProxyLogin.Location = new System.Drawing.Point(12, 130);
            this.textBoxProxyLogin.Name = "textBoxProxyLogin";
            this.textBoxProxyLogin.Size = new System.Drawing.Size(0x14b, 20);
            this.textBoxProxyLogin.TabIndex = 5;

            this.textBoxProxyAddress.Enabled = false;
            this.textBoxProxyAddress.Location = new System.Drawing.Point(12, 55);
            this.textBoxProxyAddress.Name = "textBoxProxyAddress";
            this.textBoxProxyAddress.Size = new System.Drawing.Size(0x14b, 20);
            this.textBoxProxyAddress.TabIndex = 2;
            
            this.labelProxyLogin.AutoSize = true;
            this.labelProxyLogin.Location = new System.Drawing.Point(9, 113);
            this.labelProxyLogin.Name = "labelProxyLogin";
            this.labelProxyLogin.Size = new System.Drawing.Size(0x66, 13);
            this.labelProxyLogin.TabIndex = 4;
            this.labelProxyLogin.Text = "Nazwa użytkownika";

            this.labelProxyAddress.AutoSize = true;
            this.labelProxyAddress.Location = new System.Drawing.Point(9, 0x26);
            this.labelProxyAddress.Name = "labelProxyAddress";
            this.labelProxyAddress.Size = new System.Drawing.Size(0x22, 13);
            this.labelProxyAddress.TabIndex = 1;
            this.labelProxyAddress.Text = "Adres";
            
            this.checkBoxProxyCredentials.AutoSize = true;
            this.checkBoxProxyCredentials.Enabled = false;
            this.checkBoxProxyCredentials.Location = new System.Drawing.Point(12, 0x57);
            this.checkBoxProxyCredentials.Name = "checkBoxProxyCredentials";
            this.checkBoxProxyCredentials.Size = new System.Drawing.Size(0xb6, 0x11);
            this.checkBoxProxyCredentials.TabIndex = 3;
            this.checkBoxProxyCredentials.Text = "Serwer proxy wymaga autoryzacji";
            this.checkBoxProxyCredentials.UseVisualStyleBackColor = true;
            this.checkBoxProxyCredentials.Click += new System.EventHandler(this.checkBoxProxyCredentials_Click);
            
            this.textBoxProxyPassword.Enabled = false;
            this.textBoxProxyPassword.Location = new System.Drawing.Point(0xc, 0xb3);
            this.textBoxProxyPassword.Name = "textBoxProxyPassword";
            this.textBoxProxyPassword.PasswordChar = '*';
            this.textBoxProxyPassword.Size = new System.Drawing.Size(0x14b, 20);
            this.textBoxProxyPassword.TabIndex = 7;

            this.labelProxyPassword.AutoSize = true;
            this.labelProxyPassword.Location = new System.Drawing.Point(9, 0xa2);
            this.labelProxyPassword.Name = "labelProxyPassword";
            this.labelProxyPassword.Size = new System.Drawing.Size(0x24, 13);
            this.labelProxyPassword.TabIndex = 6;
            this.labelProxyPassword.Text = "Hasło";

            this.checkBoxUseProxy.AutoSize = true;
            this.checkBoxUseProxy.Location = new System.Drawing.Point(0xc, 12);
            this.checkBoxUseProxy.Name = "checkBoxUseProxy";
            this.checkBoxUseProxy.Size = new System.Drawing.Size(170, 0x11);
            this.checkBoxUseProxy.TabIndex = 0;
            this.checkBoxUseProxy.Text = "Połączenie przez serwer proxy";
            this.checkBoxUseProxy.UseVisualStyleBackColor = true;
            this.checkBoxUseProxy.Click += new System.EventHandler(this.checkBoxUseProxy_Click);
            
            base.AcceptButton = this.buttonSubmit;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.CancelButton = this.buttonCancel;
            base.ClientSize = new System.Drawing.Size(0x163, 0xf4);
            
            this.Controls.Add(this.checkBoxUseProxy);
            this.Controls.Add(this.textBoxProxyPassword);
            this.Controls.Add(this.labelProxyPassword);
            this.Controls.Add(this.checkBoxProxyCredentials);
            this.Controls.Add(this.textBoxProxyLogin);
            this.Controls.Add(this.textBoxProxyAddress);
            this.Controls.Add(this.labelProxyLogin);
            this.Controls.Add(this.labelProxyAddress);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSubmit);
            
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "FormProxy";
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Ustawienia serwera Proxy";
            base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormProxy_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// A CheckBox flips Checked before raising Click, so this handler reads the new state.
        /// </summary>
        private void checkBoxProxyCredentials_Click(object sender, System.EventArgs e)
        {
            this.textBoxProxyLogin.Enabled = this.checkBoxProxyCredentials.Checked;
            this.textBoxProxyPassword.Enabled = this.checkBoxProxyCredentials.Checked;
        }

        /// <summary>
        /// Turning the proxy on restores login and password to the credentials box's current state,
        /// so that choice survives an off/on toggle.
        /// </summary>
        private void checkBoxUseProxy_Click(object sender, System.EventArgs e)
        {
            this.textBoxProxyAddress.Enabled = this.checkBoxUseProxy.Checked;
            if (this.checkBoxUseProxy.Checked == false)
            {
                this.checkBoxProxyCredentials.Enabled = this.checkBoxUseProxy.Checked;
                this.textBoxProxyLogin.Enabled = this.checkBoxUseProxy.Checked;
                this.textBoxProxyPassword.Enabled = this.checkBoxUseProxy.Checked;
            }
            else
            {
                this.checkBoxProxyCredentials.Enabled = this.checkBoxUseProxy.Checked;
                this.textBoxProxyLogin.Enabled = this.checkBoxProxyCredentials.Checked;
                this.textBoxProxyPassword.Enabled = this.checkBoxProxyCredentials.Checked;
            }
        }

        /// <summary>
        /// Checks run only for an OK close; Cancel, Escape and the title-bar close pass through
        /// unchanged.
        /// </summary>
        private void FormProxy_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            if (base.DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                if (this.checkBoxUseProxy.Checked == false)
                {
                    this.textBoxProxyAddress.Text = string.Empty;
                    this.checkBoxProxyCredentials.Checked = false;
                    this.textBoxProxyLogin.Text = string.Empty;
                    this.textBoxProxyPassword.Text = string.Empty;
                }
                else if (FileIO.ValidUrl(this.textBoxProxyAddress.Text))
                {
                    // An empty address, or ticked credentials with an empty login or password, is
                    // rejected before any parsing.
                    if ((this.textBoxProxyAddress.Text == string.Empty) || (this.checkBoxProxyCredentials.Checked && ((this.textBoxProxyLogin.Text == string.Empty) || (this.textBoxProxyPassword.Text == string.Empty))))
                    {
                        System.Windows.Forms.MessageBox.Show("Brak wszystkich wskazanych parametrów konfiguracyjnych serwera proxy.\nInformacja nie może być zapisana.", "Informacja", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                        e.Cancel = true;
                    }
                    else
                    {
                        try
                        {
                            if (this.textBoxProxyAddress.Text.IndexOf("http://", 0) == -1)
                            {
                                this.textBoxProxyAddress.Text = string.Format("http://{0}", this.textBoxProxyAddress.Text);
                            }
                            // The Uri and NetworkCredential objects are discarded; only a throw
                            // matters, and it lands in the catch and cancels the close.
                            new Uri(this.textBoxProxyAddress.Text);
                            if (this.checkBoxProxyCredentials.Checked)
                            {
                                new NetworkCredential(this.textBoxProxyLogin.Text, this.textBoxProxyPassword.Text);
                            }
                            if (this.checkBoxUseProxy.Checked == false)
                            {
                                this.textBoxProxyAddress.Text = string.Empty;
                            }
                            // Without credentials, leftover login and password text is cleared, so
                            // the boxes read empty after OK.
                            if ((this.checkBoxUseProxy.Checked == false) || (this.checkBoxProxyCredentials.Checked == false))
                            {
                                this.textBoxProxyLogin.Text = string.Empty;
                                this.textBoxProxyPassword.Text = string.Empty;
                            }
                        }
                        catch (System.Exception)
                        {
                            System.Windows.Forms.MessageBox.Show("Brak wszystkich wskazanych parametrów konfiguracyjnych serwera proxy\n\rlub podane dane nie są poprawne.\nInformacja nie może być zapisana.", "Informacja", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                            e.Cancel = true;
                        }
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Niepoprawny adres serwera proxy.\nInformacja nie może być zapisana.", "Informacja", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                    e.Cancel = true;
                }
            }
        }

        // Fields
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonSubmit;
        /// <summary>
        /// Public, unlike the other controls: after an OK close, this box, the address box and the
        /// password box hold the checked values.
        /// </summary>
        public System.Windows.Forms.TextBox textBoxProxyLogin;
        public System.Windows.Forms.TextBox textBoxProxyAddress;
        private System.Windows.Forms.Label labelProxyLogin;
        private System.Windows.Forms.Label labelProxyAddress;
        private System.Windows.Forms.CheckBox checkBoxProxyCredentials;
        public System.Windows.Forms.TextBox textBoxProxyPassword;
        private System.Windows.Forms.Label labelProxyPassword;
        private System.Windows.Forms.CheckBox checkBoxUseProxy;
    }
}
