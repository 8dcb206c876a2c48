/*
 * Modal dialog for entering the name and address of a CRL distribution point. The caller passes
 * the list's items, the index of the row being edited and the initial texts. On Save the
 * FormClosing handler checks that both fields are filled, that FileIO.ValidUrl accepts the
 * address, and that no other row has the same name or address. Otherwise it shows a message and
 * cancels the close. The caller reads the result from the public text boxes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CyvoDor
{
    public class FormEditCRL : Form
    {
        /// <summary>
        /// Owns the tooltip so that Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Row skipped by the duplicate check, so the edited entry does not clash with itself.
        /// </summary>
        private int itemIndex;
        /// <summary>
        /// Rows checked for duplicates: SubItems[0] holds the name and SubItems[1] the address.
        /// </summary>
        private ListView.ListViewItemCollection listViewItems;
        public TextBox textBoxCRLURL;
        public TextBox textBoxCRLName;
        private Button buttonCancel;
        private Button buttonSubmit;
        private Label labelCRLURL;
        private Label labelCRLName;
        private ToolTip toolTip;

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Save and Cancel set DialogResult, and AcceptButton and CancelButton map Enter and Escape
        /// to them. The FormClosing hook runs the checks.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.textBoxCRLURL = new System.Windows.Forms.TextBox();
            this.textBoxCRLName = new System.Windows.Forms.TextBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonSubmit = new System.Windows.Forms.Button();
            this.labelCRLURL = new System.Windows.Forms.Label();
            this.labelCRLName = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // textBoxCRLURL
            // 
            this.textBoxCRLURL.Location = new System.Drawing.Point(12, 78);
            this.textBoxCRLURL.Name = "textBoxCRLURL";
            this.textBoxCRLURL.Size = new System.Drawing.Size(331, 20);
            this.textBoxCRLURL.TabIndex = 3;
            this.toolTip.SetToolTip(this.textBoxCRLURL, "Adres punktu dystrybucji crl");
            // 
            // textBoxCRLName
            // 
            this.textBoxCRLName.Location = new System.Drawing.Point(12, 30);
            this.textBoxCRLName.Name = "textBoxCRLName";
            this.textBoxCRLName.Size = new System.Drawing.Size(331, 20);
            this.textBoxCRLName.TabIndex = 1;
            this.toolTip.SetToolTip(this.textBoxCRLName, "Nazwa punktu dystrybucji crl");
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(268, 107);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Anuluj";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonSubmit
            // 
            this.buttonSubmit.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonSubmit.Location = new System.Drawing.Point(187, 107);
            this.buttonSubmit.Name = "buttonSubmit";
            this.buttonSubmit.Size = new System.Drawing.Size(75, 23);
            this.buttonSubmit.TabIndex = 4;
            this.buttonSubmit.Text = "Zapisz";
            this.buttonSubmit.UseVisualStyleBackColor = true;
            // 
            // labelCRLURL
            // 
            this.labelCRLURL.AutoSize = true;
            this.labelCRLURL.Location = new System.Drawing.Point(9, 61);
            this.labelCRLURL.Name = "labelCRLURL";
            this.labelCRLURL.Size = new System.Drawing.Size(34, 13);
            this.labelCRLURL.TabIndex = 2;
            this.labelCRLURL.Text = "Adres";
            // 
            // labelCRLName
            // 
            this.labelCRLName.AutoSize = true;
            this.labelCRLName.Location = new System.Drawing.Point(9, 13);
            this.labelCRLName.Name = "labelCRLName";
            this.labelCRLName.Size = new System.Drawing.Size(40, 13);
            this.labelCRLName.TabIndex = 0;
            this.labelCRLName.Text = "Nazwa";
            // 
            // FormEditCRL
            // 
            this.AcceptButton = this.buttonSubmit;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(355, 143);
            this.Controls.Add(this.textBoxCRLURL);
            this.Controls.Add(this.textBoxCRLName);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSubmit);
            this.Controls.Add(this.labelCRLURL);
            this.Controls.Add(this.labelCRLName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormEditCRL";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Edycja punktu dystrybucji crl";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormEditCRL_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

         #region Public properties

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

        #endregion

        /// <summary>
        /// InitializeComponent must run first so the text boxes exist before their Text is set.
        /// </summary>
        public FormEditCRL(int index, ListView.ListViewItemCollection items, string strCRLName, string strCRLURL)
        {
            InitializeComponent();

            itemIndex = index;
            listViewItems = items;
            textBoxCRLName.Text = strCRLName;
            textBoxCRLURL.Text = strCRLURL;
        }

        private void FormEditCRL_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a close with an OK result is checked; any other close exits with no checks.
            if (DialogResult == DialogResult.OK)
            {
                // Trim makes whitespace-only fields count as empty.
                if (textBoxCRLName.Text.ToUpper().Trim() == string.Empty ||
                    textBoxCRLURL.Text.ToUpper().Trim() == string.Empty)
                {
                    MessageBox.Show("Brak wszystkich parametrów opisujących punkt " +
                        "dyskrybucji crl.\nInformacja nie może być " +
                        "zapisana.", "Informacja",MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);
                    // Cancelling the close keeps the dialog open for correction.
                    e.Cancel = true;
                }
                else
                {
                    if (FileIO.ValidUrl(textBoxCRLURL.Text) == true)
                    {
                        for (int X = 0; X < listViewItems.Count; X++)
                        {
                            if (X != itemIndex)
                            {
                                // The comparison ignores case and surrounding spaces. A match on
                                // either the name or the address is enough to refuse.
                                if (listViewItems[X].SubItems[0].Text.ToUpper().Trim() ==
                                    textBoxCRLName.Text.ToUpper().Trim() ||
                                    listViewItems[X].SubItems[1].Text.ToUpper().Trim() ==
                                    textBoxCRLURL.Text.ToUpper().Trim())
                                {
                                    MessageBox.Show("Punkt dystrybucji crl o podanej nazwie " +
                                        "lub adresie jest już na liście.\nInformacja nie może być " +
                                        "zapisana.", "Informacja", MessageBoxButtons.OK,
                                        MessageBoxIcon.Asterisk);
                                    e.Cancel = true;

                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("Niepoprawny adres punkt dystrybucji crl." +
                            "\nInformacja nie może być zapisana.", 
                            "Informacja", MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
                        e.Cancel = true;
                    }
                }
            }
        }
    }
}
