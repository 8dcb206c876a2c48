namespace CyvoDor
{
    partial class FormCheckUpdates
    {
        /// <summary>
        /// Kontener komponentów.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Zwalnia używane zasoby.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormCheckUpdates));
            this.labelApplicationVersion = new System.Windows.Forms.Label();
            this.checkBoxDontRemain = new System.Windows.Forms.CheckBox();
            this.labelApplicationVersionValue = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelApplicationVersionLast = new System.Windows.Forms.Label();
            this.labelApplicationVersionLastValue = new System.Windows.Forms.Label();
            this.labelInformationContent = new System.Windows.Forms.Label();
            this.labelInformation = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelApplicationVersion
            // 
            this.labelApplicationVersion.AutoSize = true;
            this.labelApplicationVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelApplicationVersion.Location = new System.Drawing.Point(9, 13);
            this.labelApplicationVersion.Name = "labelApplicationVersion";
            this.labelApplicationVersion.Size = new System.Drawing.Size(81, 13);
            this.labelApplicationVersion.TabIndex = 1;
            this.labelApplicationVersion.Text = "Wersja aplikacji";
            // 
            // checkBoxDontRemain
            // 
            this.checkBoxDontRemain.AutoSize = true;
            this.checkBoxDontRemain.Location = new System.Drawing.Point(12, 198);
            this.checkBoxDontRemain.Name = "checkBoxDontRemain";
            this.checkBoxDontRemain.Size = new System.Drawing.Size(223, 17);
            this.checkBoxDontRemain.TabIndex = 7;
            this.checkBoxDontRemain.Text = "Nie wyświetlaj ponownie tego komunikatu";
            this.checkBoxDontRemain.UseVisualStyleBackColor = true;
            // 
            // labelApplicationVersionValue
            // 
            this.labelApplicationVersionValue.AutoSize = true;
            this.labelApplicationVersionValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelApplicationVersionValue.Location = new System.Drawing.Point(29, 30);
            this.labelApplicationVersionValue.Name = "labelApplicationVersionValue";
            this.labelApplicationVersionValue.Size = new System.Drawing.Size(40, 13);
            this.labelApplicationVersionValue.TabIndex = 2;
            this.labelApplicationVersionValue.Text = "1.0.0.0";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(313, 224);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 0;
            this.buttonCancel.Text = "Zamknij";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // labelApplicationVersionLast
            // 
            this.labelApplicationVersionLast.AutoSize = true;
            this.labelApplicationVersionLast.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelApplicationVersionLast.Location = new System.Drawing.Point(9, 52);
            this.labelApplicationVersionLast.Name = "labelApplicationVersionLast";
            this.labelApplicationVersionLast.Size = new System.Drawing.Size(133, 13);
            this.labelApplicationVersionLast.TabIndex = 3;
            this.labelApplicationVersionLast.Text = "Najnowsza wersja aplikacji";
            // 
            // labelApplicationVersionLastValue
            // 
            this.labelApplicationVersionLastValue.AutoSize = true;
            this.labelApplicationVersionLastValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelApplicationVersionLastValue.Location = new System.Drawing.Point(29, 69);
            this.labelApplicationVersionLastValue.Name = "labelApplicationVersionLastValue";
            this.labelApplicationVersionLastValue.Size = new System.Drawing.Size(40, 13);
            this.labelApplicationVersionLastValue.TabIndex = 4;
            this.labelApplicationVersionLastValue.Text = "2.0.0.0";
            // 
            // labelInformationContent
            // 
            this.labelInformationContent.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelInformationContent.Location = new System.Drawing.Point(9, 111);
            this.labelInformationContent.Name = "labelInformationContent";
            this.labelInformationContent.Size = new System.Drawing.Size(376, 80);
            this.labelInformationContent.TabIndex = 6;
            this.labelInformationContent.Text = resources.GetString("labelInformationContent.Text");
            // 
            // labelInformation
            // 
            this.labelInformation.AutoSize = true;
            this.labelInformation.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelInformation.Location = new System.Drawing.Point(9, 90);
            this.labelInformation.Name = "labelInformation";
            this.labelInformation.Size = new System.Drawing.Size(242, 13);
            this.labelInformation.TabIndex = 5;
            this.labelInformation.Text = "Istnieje nowsza wersja aplikacji TALGOS.Quavelio.";
            // 
            // FormCheckUpdates
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(400, 261);
            this.Controls.Add(this.labelInformation);
            this.Controls.Add(this.labelInformationContent);
            this.Controls.Add(this.labelApplicationVersionLast);
            this.Controls.Add(this.labelApplicationVersionLastValue);
            this.Controls.Add(this.labelApplicationVersion);
            this.Controls.Add(this.checkBoxDontRemain);
            this.Controls.Add(this.labelApplicationVersionValue);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormCheckUpdates";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TALGOS.Quavelio weryfikacja aktualności wersji";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormCheckUpdates_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelApplicationVersion;
        private System.Windows.Forms.CheckBox checkBoxDontRemain;
        private System.Windows.Forms.Label labelApplicationVersionValue;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelApplicationVersionLast;
        private System.Windows.Forms.Label labelApplicationVersionLastValue;
        private System.Windows.Forms.Label labelInformationContent;
        private System.Windows.Forms.Label labelInformation;
    }
}
