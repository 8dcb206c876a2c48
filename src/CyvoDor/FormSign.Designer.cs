namespace CyvoDor
{
    partial class FormSign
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
            this.labelStatus = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.progressBarSign = new System.Windows.Forms.ProgressBar();
            this.backgroundWorkerSign = new System.ComponentModel.BackgroundWorker();
            this.labelSigns = new System.Windows.Forms.Label();
            this.labelSignsCount = new System.Windows.Forms.Label();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.labelTimeStampsCount = new System.Windows.Forms.Label();
            this.labelTimeStamps = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelStatus
            // 
            this.labelStatus.AutoSize = true;
            this.labelStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelStatus.Location = new System.Drawing.Point(9, 13);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(59, 13);
            this.labelStatus.TabIndex = 12;
            this.labelStatus.Text = "Dokument:";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(313, 225);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 8;
            this.buttonCancel.Text = "Anuluj";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // progressBarSign
            // 
            this.progressBarSign.Location = new System.Drawing.Point(12, 111);
            this.progressBarSign.Name = "progressBarSign";
            this.progressBarSign.Size = new System.Drawing.Size(376, 12);
            this.progressBarSign.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBarSign.TabIndex = 9;
            // 
            // backgroundWorkerSign
            // 
            this.backgroundWorkerSign.WorkerReportsProgress = true;
            this.backgroundWorkerSign.WorkerSupportsCancellation = true;
            this.backgroundWorkerSign.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerSign_DoWork);
            this.backgroundWorkerSign.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorkerSign_RunWorkerCompleted);
            // 
            // labelSigns
            // 
            this.labelSigns.AutoSize = true;
            this.labelSigns.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelSigns.Location = new System.Drawing.Point(12, 130);
            this.labelSigns.Name = "labelSigns";
            this.labelSigns.Size = new System.Drawing.Size(89, 13);
            this.labelSigns.TabIndex = 13;
            this.labelSigns.Text = "Złożone podpisy:";
            // 
            // labelSignsCount
            // 
            this.labelSignsCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelSignsCount.Location = new System.Drawing.Point(278, 130);
            this.labelSignsCount.Name = "labelSignsCount";
            this.labelSignsCount.Size = new System.Drawing.Size(110, 13);
            this.labelSignsCount.TabIndex = 15;
            this.labelSignsCount.Text = "0";
            this.labelSignsCount.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.Filter = "Dokumenty podpisane (*.sxml)|*.sxml";
            this.saveFileDialog.Title = "Zapis podpisów dokumentu";
            // 
            // labelTimeStampsCount
            // 
            this.labelTimeStampsCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelTimeStampsCount.Location = new System.Drawing.Point(278, 148);
            this.labelTimeStampsCount.Name = "labelTimeStampsCount";
            this.labelTimeStampsCount.Size = new System.Drawing.Size(110, 13);
            this.labelTimeStampsCount.TabIndex = 19;
            this.labelTimeStampsCount.Text = "0";
            this.labelTimeStampsCount.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labelTimeStampsCount.Visible = false;
            // 
            // labelTimeStamps
            // 
            this.labelTimeStamps.AutoSize = true;
            this.labelTimeStamps.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelTimeStamps.Location = new System.Drawing.Point(12, 148);
            this.labelTimeStamps.Name = "labelTimeStamps";
            this.labelTimeStamps.Size = new System.Drawing.Size(128, 13);
            this.labelTimeStamps.TabIndex = 18;
            this.labelTimeStamps.Text = "Złożone znaczniki czasu:";
            this.labelTimeStamps.Visible = false;
            // 
            // FormSign
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(400, 261);
            this.ControlBox = false;
            this.Controls.Add(this.labelTimeStampsCount);
            this.Controls.Add(this.labelTimeStamps);
            this.Controls.Add(this.labelSignsCount);
            this.Controls.Add(this.labelSigns);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.progressBarSign);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FormSign";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Składanie podpisu";
            this.Shown += new System.EventHandler(this.FormSign_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.ProgressBar progressBarSign;
        private System.ComponentModel.BackgroundWorker backgroundWorkerSign;
        private System.Windows.Forms.Label labelSigns;
        private System.Windows.Forms.Label labelSignsCount;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.Label labelTimeStampsCount;
        private System.Windows.Forms.Label labelTimeStamps;
    }
}
