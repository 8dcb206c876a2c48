#if FW2
using System;
using System.Xml;
using System.Security.Cryptography.Xml;
using Cryptography2.Certificates;

namespace Cryptography2.XAdES
{
	/// <summary>
	/// Represents SigningCertificate signed signature property.
	/// </summary>
	public class SigningCertificateProperty: SignedSignatureProperty
	{
		private XmlElement element;
		private string prefix;
		private string xmlDSigPrefix;
		private CertIDCollection certIds;
		
		/// <summary>
		/// Gets prefix.
		/// </summary>
		public string Prefix
		{
			get
			{
				return this.prefix;
			}
		}
		
		/// <summary>
		/// Gets xmlDSigPrefix.
		/// </summary>
		public string XmlDSigPrefix
		{
			get
			{
				return this.xmlDSigPrefix;
			}
		}
		
		/// <summary>
		/// Gets read-only cert Ids acollection.
		/// </summary>
		public CertIDCollection CertIds
		{
			get
			{
				return CertIDCollection.ReadOnly(this.certIds);
			}
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		public SigningCertificateProperty()
		{
			this.element = null;
			this.prefix = string.Empty;
			this.xmlDSigPrefix = string.Empty;
			this.certIds = new CertIDCollection();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="prefix">XML prefix</param>
		/// <param name="xmlDSigPrefix">XML signature prefix</param>
		public SigningCertificateProperty(string prefix, string xmlDSigPrefix)
		{
			this.element = null;
			this.prefix = prefix;
			this.xmlDSigPrefix = xmlDSigPrefix;
			this.certIds = new CertIDCollection();
		}
		
		/// <summary>
		/// Load property values.
		/// </summary>
		private void GetValue()
		{
			this.prefix = this.element.Prefix;
			
			XmlNodeList digestMethods				= this.element.GetElementsByTagName("DigestMethod", SignedXml.XmlDsigNamespaceUrl);
			this.xmlDSigPrefix						= digestMethods[0].Prefix;
			
			XmlNodeList certs = this.element.GetElementsByTagName("Cert", "http://uri.etsi.org/01903/v1.3.2#");
			foreach(XmlElement cert in certs)
				this.certIds.Add(new CertID(cert));
			
			return;
		}
		
		/// <summary>
		/// Loads property values from XML element.
		/// </summary>
		/// <param name="value">XML element</param>
		public override void LoadXml(XmlElement value)
		{
			if(value == null)
				throw new ArgumentNullException();
			
			this.element = value;
			this.GetValue();
		}

		/// <summary>
		/// Returns XML representation of the property.
		/// </summary>
		/// <returns></returns>
		public override XmlElement GetXml()
		{
			XmlElement element = null;
			
			if(this.element == null && this.certIds.Count > 0)
			{
				XmlDocument propertyDocument = new XmlDocument();
				element = propertyDocument.CreateElement(this.prefix, "SigningCertificate", "http://uri.etsi.org/01903/v1.3.2#");
				
				foreach(CertID certId in this.certIds)
				{
					XmlElement cert = propertyDocument.CreateElement(this.prefix, "Cert", "http://uri.etsi.org/01903/v1.3.2#");
					
					if(!certId.Uri.Equals(string.Empty))
					{
						XmlAttribute uri = propertyDocument.CreateAttribute(string.Empty, "URI", string.Empty);
						uri.Value = certId.Uri;
						cert.Attributes.Append(uri);
					}
					
					XmlElement certDigest = propertyDocument.CreateElement(this.prefix, "CertDigest", "http://uri.etsi.org/01903/v1.3.2#");
					
					XmlElement digestMethod = propertyDocument.CreateElement(this.xmlDSigPrefix , "DigestMethod", SignedXml.XmlDsigNamespaceUrl);
					XmlAttribute algorithm = propertyDocument.CreateAttribute(string.Empty, "Algorithm", string.Empty);
					algorithm.Value = certId.CertDigest.DigestMethod;
					digestMethod.Attributes.Append(algorithm);
					certDigest.AppendChild(digestMethod);
					
					XmlElement digestValue = propertyDocument.CreateElement(this.xmlDSigPrefix , "DigestValue", SignedXml.XmlDsigNamespaceUrl);
					digestValue.InnerText = Convert.ToBase64String(certId.CertDigest.DigestValue);
					certDigest.AppendChild(digestValue);
					cert.AppendChild(certDigest);
					
					XmlElement issuerSerial = propertyDocument.CreateElement(this.prefix , "IssuerSerial", "http://uri.etsi.org/01903/v1.3.2#");
					
					XmlElement x509IssuerName = propertyDocument.CreateElement(this.xmlDSigPrefix, "X509IssuerName", SignedXml.XmlDsigNamespaceUrl);
					x509IssuerName.InnerText = certId.IssuerSerial.IssuerName;
					issuerSerial.AppendChild(x509IssuerName);
					
					XmlElement x509SerialNumber = propertyDocument.CreateElement(this.xmlDSigPrefix, "X509SerialNumber", SignedXml.XmlDsigNamespaceUrl);
					x509SerialNumber.InnerText = certId.IssuerSerial.SerialNumber;
					issuerSerial.AppendChild(x509SerialNumber);
					cert.AppendChild(issuerSerial);
					
					element.AppendChild(cert);
				}
			}
			else if(this.certIds.Count == 0)
				element = null;
			else
				element = this.element;
			return element;
		}
		
		/// <summary>
		/// Adds cert id.
		/// </summary>
		/// <param name="certID">Cert id</param>
		public void AddCertID(CertID certID)
		{
			if(this.certIds == null)
				throw new ArgumentNullException();
			
			this.certIds.Add(certID);
			
			if(this.element != null)
			{
				XmlDocument propertyDocument = this.element.OwnerDocument;
				XmlElement cert = propertyDocument.CreateElement(this.prefix, "Cert", "http://uri.etsi.org/01903/v1.3.2#");
				
				if(!certID.Uri.Equals(string.Empty))
				{
					XmlAttribute uri = propertyDocument.CreateAttribute(string.Empty, "URI", string.Empty);
					uri.Value = certID.Uri;
					cert.Attributes.Append(uri);
				}
				
				XmlElement certDigest = propertyDocument.CreateElement(this.prefix, "CertDigest", "http://uri.etsi.org/01903/v1.3.2#");
				
				XmlElement digestMethod = propertyDocument.CreateElement(this.xmlDSigPrefix , "DigestMethod", SignedXml.XmlDsigNamespaceUrl);
				XmlAttribute algorithm = propertyDocument.CreateAttribute(string.Empty, "Algorithm", string.Empty);
				algorithm.Value = certID.CertDigest.DigestMethod;
				digestMethod.Attributes.Append(algorithm);
				certDigest.AppendChild(digestMethod);
				
				XmlElement digestValue = propertyDocument.CreateElement(this.xmlDSigPrefix , "DigestValue", SignedXml.XmlDsigNamespaceUrl);
				digestValue.InnerText = Convert.ToBase64String(certID.CertDigest.DigestValue);
				certDigest.AppendChild(digestValue);
				cert.AppendChild(certDigest);
				
				XmlElement issuerSerial = propertyDocument.CreateElement(this.prefix , "IssuerSerial", "http://uri.etsi.org/01903/v1.3.2#");
				
				XmlElement x509IssuerName = propertyDocument.CreateElement(this.xmlDSigPrefix, "X509IssuerName", SignedXml.XmlDsigNamespaceUrl);
				x509IssuerName.InnerText = certID.IssuerSerial.IssuerName;
				issuerSerial.AppendChild(x509IssuerName);
				
				XmlElement x509SerialNumber = propertyDocument.CreateElement(this.xmlDSigPrefix, "X509SerialNumber", SignedXml.XmlDsigNamespaceUrl);
				x509SerialNumber.InnerText = certID.IssuerSerial.SerialNumber;
				issuerSerial.AppendChild(x509SerialNumber);
				cert.AppendChild(issuerSerial);
				
				this.element.AppendChild(cert);
			}
		}

		/// <summary>
		/// Verifies the SigningCertificate element against the given certificates.
		/// </summary>
		/// <returns></returns>
		public bool Verify(CertificateCollection certificates, string digestMethod)
		{
			bool verify = false;
			try
			{
				foreach(CertID certId in this.certIds)
				{
					foreach(Certificate certificate in certificates)
					{
						verify = certId.CertDigest.DigestMethod.Equals(digestMethod);

						if(verify)
						{
							byte[] currentCertHash = certificate.GetCertHash();

							verify = (currentCertHash != null && certId.CertDigest.DigestValue.Length == currentCertHash.Length);

							for(int i = 0; verify && i < certId.CertDigest.DigestValue.Length; i++)
							{								
								verify = (certId.CertDigest.DigestValue[i] == currentCertHash[i]);

								if(!verify)
									break;
							}
						}

						if(verify)
							break;

					}

					if(!verify)
						break;
				}
			}
			catch
			{
				verify = false;
			}

			return verify;
		}
	
	}
}
#endif
