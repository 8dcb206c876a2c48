/*
 * Shows a fixed-size, read-only dialog with a verification report, in Polish, for one signature of
 * one document. The constructor stores the document name, its status, parallel lists of references
 * and digests, and a FormMain.SignatureInfo, and it works out the signer certificate hash as
 * lowercase hex up front. The Load handler, hooked up in InitializeComponent, clears the text box
 * and adds the sections in a fixed order: document, signature, signer certificate, signature
 * attributes, signed data, and the archive form when there is one. Any time equal to 1900-01-01
 * 00:00:00 means "not set".
 */
namespace CyvoDor {
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Cryptography2;
using Cryptography2.Certificates;
using Cryptography2.XAdES;
using System.Security.Cryptography.Xml;
using System.Text;

	public class FormSignDetails : System.Windows.Forms.Form {

		/// <summary>
		/// Holds the int passed to the constructor, cast to the XAdES enum with no range check.
		/// </summary>
		Cryptography2.XAdES.DocumentStatus documentStatus;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label labelSignDetails;
		private System.Windows.Forms.RichTextBox richTextBoxSignDetails;

		/// <summary>
		/// These defaults are only placeholders; the constructor replaces each of them before Load
		/// runs.
		/// </summary>
		private FormMain.SignatureInfo signatureInfo = new FormMain.SignatureInfo();
		private string document = String.Empty;
		private ArrayList references = new ArrayList();
		private ArrayList referenceDigestValues = new ArrayList();
		private string hashValue = String.Empty;

		/// <summary>
		/// references and referenceDigestValues are read by the same index in Load, so the digest
		/// list needs at least as many items as references, and each reference must be a string.
		/// </summary>
		public FormSignDetails(string document, int documentStatus, ArrayList references, ArrayList referenceDigestValues, FormMain.SignatureInfo signatureInfo) {
			
			InitializeComponent();

			this.document = document;
			this.documentStatus = (Cryptography2.XAdES.DocumentStatus) documentStatus;
			this.references=references;
			this.referenceDigestValues=referenceDigestValues;
			this.signatureInfo=signatureInfo;
			// Done once here so Load can print the certificate fingerprint without converting it
			// again.
			this.hashValue = NecydaNiaApi.ByteArrayToHexString(signatureInfo.signingCertificateHash).ToLower();
		} // Constructor

		private void FormSignDetails_Load(object sender, System.EventArgs e) {  //Load event
		
			// Wraps the signer's raw certificate to get the display names, type and expiry used by
			// both the signature and certificate sections.
			Certificate x509Signing = new Certificate(signatureInfo.x509);

			this.richTextBoxSignDetails.Clear();
			this.richTextBoxSignDetails.AppendText("Dokument:\n");
			
			this.richTextBoxSignDetails.AppendText(" • nazwa: "+document+"\n");	
			this.richTextBoxSignDetails.AppendText(" • status weryfikacji: "+Cryptography2.XAdES.Document.StatusFriendlyName(documentStatus)+"\n\r");

			this.richTextBoxSignDetails.AppendText("Podpis:\n");
			
			this.richTextBoxSignDetails.AppendText(" • podpisujący: "+x509Signing.SubjectSimplyName+"\n");
			this.richTextBoxSignDetails.AppendText(" • rodzaj: "+((signatureInfo.countersignature==true) ? "Kontrasygnata" : "Podpis")+"\n");	

			// Picks which time to show as the verification moment: the signing time when
			// verificationOnSigningTime is set, otherwise the timestamp time. If the chosen value
			// is the 1900 sentinel, the text "undetermined" is shown.
			if (signatureInfo.verificationOnSigningTime==true)
				this.richTextBoxSignDetails.AppendText(" • moment weryfikacji"+
					((signatureInfo.signingTimeUtc!=new DateTime(1900,1,1,0,0,0))?" (moment złożenia podpisu): "+
					signatureInfo.signingTimeUtc.ToLongDateString()+" "+
					signatureInfo.signingTimeUtc.ToLongTimeString():": Nieokreślony")+"\n");
				else
					this.richTextBoxSignDetails.AppendText(" • moment weryfikacji"+
					((signatureInfo.timestampDateTimeUtc!=new DateTime(1900,1,1,0,0,0))?" (znacznik czasu): "+
					signatureInfo.timestampDateTimeUtc.ToLongDateString()+" "+
					signatureInfo.timestampDateTimeUtc.ToLongTimeString():": Nieokreślony")+"\n");

			this.richTextBoxSignDetails.AppendText(" • status weryfikacji: "+Cryptography2.XAdES.Signature.StatusFriendlyName(signatureInfo.status)+"\n");

			// Reason line: Incomplete shows the certificate status. Among other non-Valid results,
			// ArchiveNotValid gets fixed text, a certificate TimeNotValid or SignatureNotValid
			// shows that status, and anything else is reported as broken integrity. Valid adds no
			// reason.
			if (signatureInfo.status==SignatureStatus.Incomplete) 
				this.richTextBoxSignDetails.AppendText("    powód: "+Cryptography2.Certificates.Certificate.StatusFriendlyName(signatureInfo.x509Status)+"\n");
			else
			
			if (signatureInfo.status!=SignatureStatus.Valid) {
				if (signatureInfo.status==SignatureStatus.ArchiveNotValid)
					this.richTextBoxSignDetails.AppendText("    powód: Niepoprawna postać archiwalna podpisu\n");
				else
				if (signatureInfo.x509Status==Cryptography2.Certificates.X509CertificateStatus.TimeNotValid
					|| signatureInfo.x509Status==Cryptography2.Certificates.X509CertificateStatus.SignatureNotValid)
					this.richTextBoxSignDetails.AppendText("    powód: "+Cryptography2.Certificates.Certificate.StatusFriendlyName(signatureInfo.x509Status)+"\n");		
				else
					this.richTextBoxSignDetails.AppendText("    powód: Naruszona integralność\n");
			}

			this.richTextBoxSignDetails.AppendText("\nCertyfikat podpisującego:\n");
			
			// Only X509Type.Qualified is shown as qualified; every other type is shown as
			// commercial.
			this.richTextBoxSignDetails.AppendText(" • rodzaj: "+((x509Signing.Type.Value==X509Type.Qualified)? "Kwalifikowany" : "Komercyjny")+"\n");
			this.richTextBoxSignDetails.AppendText(" • wystawiony przez: "+x509Signing.IssuerSimplyName+"\n");
			this.richTextBoxSignDetails.AppendText(" • ważny do: "+x509Signing.GetExpirationDateTimeString()+"\n");
		
			// The certificate status is shown only when at least one verification moment exists.
			// When both the signing time and the timestamp are the sentinel, fixed text is printed
			// instead.
			if (signatureInfo.signingTimeUtc==new DateTime(1900,1,1,0,0,0) && signatureInfo.timestampDateTimeUtc==new DateTime(1900,1,1,0,0,0))
				this.richTextBoxSignDetails.AppendText(" • status certyfikatu: Nieokreślony moment weryfikacji certyfikatu\n\r");
			else
				this.richTextBoxSignDetails.AppendText(" • status certyfikatu: "+Cryptography2.Certificates.Certificate.StatusFriendlyName(signatureInfo.x509Status)+"\n\r");


			this.richTextBoxSignDetails.AppendText("Atrybuty podpisu:\n");

			// NotExist, BadStructure and BadFormat each print a heading and the problem. Any other
			// status assumes a signing time exists and prints it.
			switch (signatureInfo.signingTimeStatus) {

				case SignatureAttributesStatus.NotExist:
					this.richTextBoxSignDetails.AppendText("1. Podpisane atrybuty\n");
					this.richTextBoxSignDetails.AppendText(" • brak \n");
					break;
				
				case SignatureAttributesStatus.BadStructure:
					this.richTextBoxSignDetails.AppendText("1. Podpisane atrybuty\n");
					this.richTextBoxSignDetails.AppendText(" • błędna struktura \n");
					break;

				case SignatureAttributesStatus.BadFormat:
					this.richTextBoxSignDetails.AppendText("1. Podpisane atrybuty\n");
					this.richTextBoxSignDetails.AppendText(" • nieobsługiwany format \n");
					break;

				default:
					this.richTextBoxSignDetails.AppendText("1. Podpisany atrybut - Moment złożenia podpisu\n");
					this.richTextBoxSignDetails.AppendText(" • moment złożenia podpisu: "+signatureInfo.signingTimeUtc.ToLongDateString()+" "+signatureInfo.signingTimeUtc.ToLongTimeString()+"\n");
					break;
				
			}

			this.richTextBoxSignDetails.AppendText("2. Podpisany atrybut - Identyfikator certyfikatu podpisującego\n");
			// Compared case-insensitively against the XML-DSig SHA-1 algorithm identifier; any
			// other algorithm is shown as unknown.
			this.richTextBoxSignDetails.AppendText(" • algorytm odcisku palca: "+((signatureInfo.signingCertificateHashAlghoritm.ToUpper()=="http://www.w3.org/2000/09/xmldsig#sha1".ToUpper())? "sha1" : "nieznany")+"\n");
			this.richTextBoxSignDetails.AppendText(" • odcisk palca: "+hashValue+"\n");

			// Unsigned attributes follow the same three problem cases. Any other status is treated
			// as a timestamp and shows its details.
			switch (signatureInfo.timeStampStatus) {

				case SignatureAttributesStatus.NotExist:
					this.richTextBoxSignDetails.AppendText("3. Niepodpisane atrybuty\n");
					this.richTextBoxSignDetails.AppendText(" • brak \n\r");
					break;
				
				case SignatureAttributesStatus.BadStructure:
					this.richTextBoxSignDetails.AppendText("3. Niepodpisane atrybuty\n");
					this.richTextBoxSignDetails.AppendText(" • błędna struktura \n\r");
					break;

				case SignatureAttributesStatus.BadFormat:
					this.richTextBoxSignDetails.AppendText("3. Niepodpisane atrybuty\n");
					this.richTextBoxSignDetails.AppendText(" • nieobsługiwany format \n\r");
					break;

				default:
					this.richTextBoxSignDetails.AppendText("3. Niepodpisany atrybut - Znacznik czasu\n");
				
					// With no TSA certificate, the timestamp is always reported as failed,
					// whatever timeStampStatus says.
					if (signatureInfo.x509TSA!=null) {
						Certificate x509TSA = new Certificate(signatureInfo.x509TSA);

						this.richTextBoxSignDetails.AppendText(" • wystawiony przez: "+x509TSA.SubjectSimplyName+"\n");
						this.richTextBoxSignDetails.AppendText(" • rodzaj: "+((x509TSA.Type.Value==X509Type.QualifiedTSA) ? "Kwalifikowany" : "Komercyjny")+"\n");
						this.richTextBoxSignDetails.AppendText(" • znacznik czasu: "+signatureInfo.timestampDateTimeUtc.ToLongDateString()+" "+signatureInfo.timestampDateTimeUtc.ToLongTimeString()+"\n");
						// The trailing "\r" is added here only for Valid; the reason lines below
						// end with their own "\n\r" for Incomplete and NotValid.
						this.richTextBoxSignDetails.AppendText(" • status weryfikacji: "+Cryptography2.XAdES.Signature.StatusFriendlyName(signatureInfo.timeStampStatus)+"\n"+((signatureInfo.timeStampStatus==SignatureAttributesStatus.Valid)? "\r" : ""));
					
						// Only Incomplete and NotValid print a reason; other statuses leave the
						// section without one.
						switch (signatureInfo.timeStampStatus) {
							case SignatureAttributesStatus.Incomplete:
								this.richTextBoxSignDetails.AppendText("    powód: "+Cryptography2.Certificates.Certificate.StatusFriendlyName(signatureInfo.x509TSAStatus)+"\n\r");
								break;

							case SignatureAttributesStatus.NotValid:
								if (signatureInfo.x509TSAStatus==Cryptography2.Certificates.X509CertificateStatus.TimeNotValid || signatureInfo.x509TSAStatus==Cryptography2.Certificates.X509CertificateStatus.SignatureNotValid)
									this.richTextBoxSignDetails.AppendText("    powód: "+Cryptography2.Certificates.Certificate.StatusFriendlyName(signatureInfo.x509TSAStatus)+"\n\r");		
								else
									this.richTextBoxSignDetails.AppendText("    powód: Naruszona integralność\n\r");
	
								break;
						} // switch


					} else {
							this.richTextBoxSignDetails.AppendText(" • status weryfikacji: Negatywnie zweryfikowany\n");
							this.richTextBoxSignDetails.AppendText("    powód: Znacznik czasu niepoprawny\n\r");
					
					}

					break;
				
			} // switch
			
			this.richTextBoxSignDetails.AppendText("Dane podpisane:\n");

			for (int i=0; i<this.references.Count; i++) {
				// A reference ending in ".SP", in any case, is the signed signing-time property.
				// For example, "x.sp" has length 4 and Substring(1) gives ".sp", which matches
				// once uppercased.
				if ((this.references[i] as string).Length>=3 && (this.references[i] as string).Substring((this.references[i] as string).Length-3).ToUpper()==".SP") {
					this.richTextBoxSignDetails.AppendText(" • Moment złożenia podpisu\n");
					this.richTextBoxSignDetails.AppendText("    skrót: "+this.referenceDigestValues[i].ToString().ToLower().Trim()+"\n");
				} else
				if (signatureInfo.countersignature==true) {
					this.richTextBoxSignDetails.AppendText(" • Kontrasygnowany podpis\n    "+this.references[i].ToString()+"\n");
					this.richTextBoxSignDetails.AppendText("    skrót: "+this.referenceDigestValues[i].ToString().ToLower().Trim()+"\n");
				} else {
					this.richTextBoxSignDetails.AppendText(" • "+this.references[i].ToString()+"\n");
					this.richTextBoxSignDetails.AppendText("    skrót: "+this.referenceDigestValues[i].ToString().ToLower().Trim()+"\n");
				}
			}

			// The archive section appears only for XAdES-A signatures. A sentinel archive time is
			// reported as a failed archive form.
			if (signatureInfo.isXAdESA==true) {

				this.richTextBoxSignDetails.AppendText("\nPostać archiwalna podpisu:\n");

				if (signatureInfo.archiveTimeStampDateTimeUtc!=new DateTime(1900,1,1,0,0,0))
					this.richTextBoxSignDetails.AppendText(" • moment utworzenia: "+signatureInfo.archiveTimeStampDateTimeUtc.ToLongDateString()+" "+signatureInfo.archiveTimeStampDateTimeUtc.ToLongTimeString());
				else {
						this.richTextBoxSignDetails.AppendText(" • status weryfikacji: Negatywnie zweryfikowany\n");
						this.richTextBoxSignDetails.AppendText("    powód: postać archiwalna niepoprawna");
	
				}

			}
		} // FormSignDetails_Load

		/// <summary>
		/// Standard designer cleanup: disposes the component container before the base form.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. Because buttonCancel has DialogResult.Cancel and is the form's
		/// CancelButton, clicking it or pressing Esc closes the dialog. The Load handler is
		/// attached at the end, so the report is built when the form is first shown.
		/// </summary>
		private void InitializeComponent() {
			
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSignDetails));
			this.buttonCancel = new System.Windows.Forms.Button();
			this.labelSignDetails = new System.Windows.Forms.Label();
			this.richTextBoxSignDetails = new System.Windows.Forms.RichTextBox();

			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(360, 532);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "Zamknij";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// labelSignDetails
			// 
			this.labelSignDetails.AutoSize = true;
			this.labelSignDetails.Location = new System.Drawing.Point(8, 13);
			this.labelSignDetails.Name = "labelSignDetails";
			this.labelSignDetails.Size = new System.Drawing.Size(97, 13);
			this.labelSignDetails.TabIndex = 5;
			this.labelSignDetails.Text = "Szczegóły podpisu";
			// 
			// richTextBoxSignDetails
			// 
			this.richTextBoxSignDetails.BackColor = System.Drawing.SystemColors.Window;
			this.richTextBoxSignDetails.Location = new System.Drawing.Point(11, 30);
			this.richTextBoxSignDetails.Name = "richTextBoxSignDetails";
			this.richTextBoxSignDetails.ReadOnly = true;
			this.richTextBoxSignDetails.Size = new System.Drawing.Size(424, 492);
			this.richTextBoxSignDetails.TabIndex = 7;
			this.richTextBoxSignDetails.Text = resources.GetString ("richTextBoxSignDetails.Text");
			// 
			// FormSignDetails
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6,13);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(447,567);
			this.Controls.Add(this.labelSignDetails);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.richTextBoxSignDetails);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormSignDetails";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Szczegóły podpisu";
			this.Load += new System.EventHandler(this.FormSignDetails_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		} // InitializeComponent
		
	} // FormSignDetails
} // namespace CyvoDor
