/*
 * Downloads and installs CRLs from a list of distribution point addresses on a BackgroundWorker
 * that the constructor starts, in list order. While it runs, the title shows a count and the label
 * shows the next address. Failed addresses are collected and listed in a message box when the
 * worker completes. The cancel button requests cancellation and closes the form. The checkbox
 * decides whether a fully successful run closes on its own, and its state is copied into
 * CloseAfter on closing.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Net;

using Cryptography2.CRLs;
using Cryptography2.Certificates;
using System.Security.Cryptography.X509Certificates;

namespace CyvoDor
{
	/// <summary>
	/// Summary description for FormCrlRefreshProgress.
	/// </summary>
	public class FormCrlRefresh : Form
	{
		private Button buttonCancel;
		private ProgressBar progressBarCrlRefresh;
		private System.Windows.Forms.Label labelCrlFriendlyNameValue;
		private System.Windows.Forms.CheckBox checkBoxCloseAfter;
		private Label labelFriendlyCrlName;
		private System.ComponentModel.BackgroundWorker backgroundWorkerCrlRefresh;
		/// <summary>
		/// Runs on the UI thread through BeginInvoke, since the worker thread must not touch
		/// controls.
		/// </summary>
		private delegate void RefreshProgress(string crlFriendlyName, int count, int downloaded);
		private RefreshProgress refreshProgress;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				if(this.components != null)
					this.components.Dispose();
			}
			
			base.Dispose(disposing);
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonCancel = new System.Windows.Forms.Button();
			this.progressBarCrlRefresh = new System.Windows.Forms.ProgressBar();
			this.backgroundWorkerCrlRefresh = new System.ComponentModel.BackgroundWorker();
			this.labelCrlFriendlyNameValue = new System.Windows.Forms.Label();
			this.checkBoxCloseAfter = new System.Windows.Forms.CheckBox();
			this.labelFriendlyCrlName = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(313, 225);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 0;
			this.buttonCancel.Text = "Anuluj";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// progressBarCrlRefresh
			// 
			this.progressBarCrlRefresh.Location = new System.Drawing.Point(12, 111);
			this.progressBarCrlRefresh.Name = "progressBarCrlRefresh";
			this.progressBarCrlRefresh.Size = new System.Drawing.Size(376, 12);
			this.progressBarCrlRefresh.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.progressBarCrlRefresh.TabIndex = 1;
			// 
			// backgroundWorkerCrlRefresh
			// 
			this.backgroundWorkerCrlRefresh.WorkerReportsProgress = true;
			this.backgroundWorkerCrlRefresh.WorkerSupportsCancellation = true;
			this.backgroundWorkerCrlRefresh.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerCrlRefresh_DoWork);
			this.backgroundWorkerCrlRefresh.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorkerCrlRefresh_RunWorkerCompleted);
			// 
			// labelCrlFriendlyNameValue
			// 
			this.labelCrlFriendlyNameValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.labelCrlFriendlyNameValue.Location = new System.Drawing.Point(29, 30);
			this.labelCrlFriendlyNameValue.Name = "labelCrlFriendlyNameValue";
			this.labelCrlFriendlyNameValue.Size = new System.Drawing.Size(359, 73);
			this.labelCrlFriendlyNameValue.TabIndex = 4;
			this.labelCrlFriendlyNameValue.Text = "Przyjazna nazwa punktu dystrybucji crl";
			// 
			// checkBoxCloseAfter
			// 
			this.checkBoxCloseAfter.AutoSize = true;
			this.checkBoxCloseAfter.Location = new System.Drawing.Point(12, 184);
			this.checkBoxCloseAfter.Name = "checkBoxCloseAfter";
			this.checkBoxCloseAfter.Size = new System.Drawing.Size(294, 17);
			this.checkBoxCloseAfter.TabIndex = 6;
			this.checkBoxCloseAfter.Text = "Zamknij automatycznie okno po zakończeniu aktualizacji";
			this.checkBoxCloseAfter.UseVisualStyleBackColor = true;
			// 
			// labelFriendlyCrlName
			// 
			this.labelFriendlyCrlName.AutoSize = true;
			this.labelFriendlyCrlName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.labelFriendlyCrlName.Location = new System.Drawing.Point(9, 13);
			this.labelFriendlyCrlName.Name = "labelFriendlyCrlName";
			this.labelFriendlyCrlName.Size = new System.Drawing.Size(92, 13);
			this.labelFriendlyCrlName.TabIndex = 7;
			this.labelFriendlyCrlName.Text = "Aktualizowany crl:";
			// 
			// FormCrlRefresh
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(400, 261);
			this.ControlBox = false;
			this.Controls.Add(this.labelFriendlyCrlName);
			this.Controls.Add(this.checkBoxCloseAfter);
			this.Controls.Add(this.labelCrlFriendlyNameValue);
			this.Controls.Add(this.progressBarCrlRefresh);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "FormCrlRefresh";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Aktualizacja crl";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormCrlRefreshProgress_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		
		private string[] crlDistributionPoints;
		/// <summary>
		/// Set false when the current address fails and reset once that address is recorded. It is
		/// still false at completion only if the outer catch ran, or if cancellation returned right
		/// after a failure.
		/// </summary>
		private bool crlRefresh;
		private string currentDistributionPoint;
		/// <summary>
		/// Addresses that failed, in processing order, shown at completion.
		/// </summary>
		private ArrayList notRefreshedCrl;
		
		private WebProxy proxy;
		/// <summary>
		/// Shows whether to close window automatically after progress finished.
		/// </summary>
		private bool closeAfter;
		/// <summary>
		/// Gets or sets window close state.
		/// </summary>
		public bool CloseAfter
		{
			get
			{
				return this.closeAfter;
			}
			set
			{
				this.closeAfter = value;
			}
		}

		/// <summary>
		/// closeAfter seeds both the field and the checkbox. An empty address array makes the label
		/// assignment below throw IndexOutOfRangeException.
		/// </summary>
		public FormCrlRefresh(string[] crlDistributionPoints, ref bool closeAfter, WebProxy proxy) : base()
		{
			this.currentDistributionPoint	= string.Empty;
			this.notRefreshedCrl			= new ArrayList();
				
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			this.closeAfter					= closeAfter;
			// The copy keeps later changes to the caller's array from affecting the worker.
			this.crlDistributionPoints		= new string[crlDistributionPoints.Length];
			crlDistributionPoints.CopyTo(this.crlDistributionPoints, 0);
			
			this.refreshProgress					= new RefreshProgress(OnRefreshProgress);
			
			this.labelCrlFriendlyNameValue.Text		= crlDistributionPoints[0];

			this.proxy = proxy;

			checkBoxCloseAfter.Checked				= closeAfter;

			// the worker reports progress through BeginInvoke, which needs the window handle
			this.CreateHandle();
			// The worker starts before the form is shown, so downloading may already be under way
			// when the dialog appears.
			this.backgroundWorkerCrlRefresh.RunWorkerAsync();
		}

		/// <summary>
		/// Stores the automatic close setting when the window closes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FormCrlRefreshProgress_FormClosing(object sender, FormClosingEventArgs e)
		{
			// The checkbox is captured however the form closes, including automatic closing.
			this.closeAfter = checkBoxCloseAfter.Checked;
		}
		
		/// <summary>
		/// Cancels crl refresh.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buttonCancel_Click(object sender, EventArgs e)
		{
			// CancelAsync only sets CancellationPending. The worker checks it after each address,
			// so a running download still finishes.
			this.backgroundWorkerCrlRefresh.CancelAsync();
			this.Close();
		}

		public void OnRefreshProgress(string crlFriendlyName, int count, int downloaded)
		{
			this.Text = string.Format("Aktualizacja crl {0} z {1}", downloaded, count);
			this.labelCrlFriendlyNameValue.Text = crlFriendlyName;
		}
		
		private void backgroundWorkerCrlRefresh_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				this.crlRefresh	= true;

				for(int i = 0; i < this.crlDistributionPoints.Length; i++)
				{
					this.currentDistributionPoint		= this.crlDistributionPoints[i];

					try
					{
						// Any exception from the download or from installing into the current
						// user's CA store marks only this address as failed, and the loop goes on.
						CRL crl = new CRL(this.currentDistributionPoint, proxy);
						crl.Install(StoreName.CertificateAuthority, StoreLocation.CurrentUser);
					}
					catch
					{
						this.crlRefresh = false;
					}

					IAsyncResult result;

					// With 3 addresses, the calls show (second address, 3, 1), then (third, 3, 2),
					// then (empty, 3, 2) after the last one.
					if(i < crlDistributionPoints.Length - 1)
					{
						result				= this.BeginInvoke(this.refreshProgress, new object[]{crlDistributionPoints[i + 1], crlDistributionPoints.Length, i + 1});
					}
					else
					{
						result				= this.BeginInvoke(this.refreshProgress, new object[]{string.Empty, crlDistributionPoints.Length, i});
					}
					
					// Blocks the worker until the UI thread has applied this update, so updates
					// never pile up.
					while(!result.IsCompleted)
					{
						Application.DoEvents();
						result.AsyncWaitHandle.WaitOne(-1, false);
					}

					// Returning here skips recording the current address even if it failed.
					if(this.backgroundWorkerCrlRefresh.CancellationPending)
						return;
					
					if(this.crlRefresh == false)
					{
						this.notRefreshedCrl.Add(this.currentDistributionPoint);
						this.crlRefresh = true;
					}
				}
			}
			catch
			{
				this.crlRefresh	= false;
			}
		}

		private void backgroundWorkerCrlRefresh_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// A full success either shows a finished state, turning the cancel button into a close
			// button, or closes at once when the checkbox is set.
			if(this.crlRefresh == true)
			{
				if(this.notRefreshedCrl.Count == 0)
				{
					if(this.checkBoxCloseAfter.Checked == false)
					{
						progressBarCrlRefresh.Style = ProgressBarStyle.Blocks;
						this.Text = "Aktualizacja crl";
						this.labelCrlFriendlyNameValue.Text = string.Empty;
						this.labelFriendlyCrlName.Text = "Aktualizacja crl zakończona pomyślnie";
						progressBarCrlRefresh.Value = progressBarCrlRefresh.Maximum;
						this.buttonCancel.Text = "Zamknij";
						return;
					}
					else
					{
						this.Close();
						return;
					}
				}

				string crlList = string.Empty;

				foreach(string crlDistributionPoint in this.notRefreshedCrl)
				{
					// Each address gets its own line, so a and b give "\n- a\n- b".
					crlList = String.Format("{0}\n- {1}", crlList, crlDistributionPoint);
				}

				progressBarCrlRefresh.Style = ProgressBarStyle.Blocks;
				progressBarCrlRefresh.Value = progressBarCrlRefresh.Maximum;
				this.Text = "Aktualizacja crl";
				this.labelCrlFriendlyNameValue.Text = string.Empty;
				this.labelFriendlyCrlName.Text = "Aktualizacja crl nie została zakończona pomyślnie";
				this.buttonCancel.Text = "Zamknij";

				string message	= "Następujące crl nie zostały zaktualizowane:" + crlList + "\r\nPobrano niepoprawną listę crl lub wskazano błędny adres punktu dystrybucji crl lub brak aktywnego połączenia internetowego.\r\n\r\nSprawdź powyższe informacje i spróbuj ponownie.";

				MessageBox.Show(this, message, "Aktualizacja crl", MessageBoxButtons.OK, MessageBoxIcon.Information);	
			}
			
			// Reached after the failure message, or directly when crlRefresh is false.
			this.Close();
		}


		
	}
}
