/*
 * Describes a certificate the way XAdES Cert elements do: a digest algorithm URI with its digest
 * bytes, plus the issuer name and serial number. A CertID is built either from a Certificate
 * object or by parsing a Cert XML element. SigningCertificateProperty in this document uses the
 * XmlElement constructor while loading and reads the three properties back when writing XML or
 * verifying. CertIDCollection is a typed, non-synchronized wrapper over an ArrayList with its own
 * enumerator and a read-only view.
 */
using System;
using System.Collections;
using System.Xml;
using System.Security.Cryptography.Xml;
using Cryptography2.Certificates;
using Cryptography2.XAdES;

namespace Cryptography2.XAdES
{
	/// <summary>
	///  Container for cert digest algorithm and value.
	/// </summary>
	public class DigestAlgAndValue
	{
		private string digestMethod;
		/// <summary>
		/// The array is stored and handed out by reference, so changing its bytes elsewhere changes
		/// this digest too.
		/// </summary>
		private byte[] digestValue;
		
		/// <summary>
		/// Gets or sets digest method.
		/// </summary>
		public string DigestMethod
		{
			get
			{
				return this.digestMethod;
			}
			set
			{
				this.digestMethod = value;
			}
		}
		
		/// <summary>
		/// Gets or sets digest value.
		/// </summary>
		public byte[] DigestValue
		{
			get
			{
				return this.digestValue;
			}
			set
			{
				this.digestValue = value;
			}
		}
	}
	/// <summary>
	/// Summary description for CertID.
	/// </summary>
	public class CertID
	{
		private string uri;
		private DigestAlgAndValue certDigest;
		private X509IssuerSerial issuerSerial;
		
		/// <summary>
		/// Gets cert id uri.
		/// </summary>
		public string Uri
		{
			get
			{
				return this.uri;
			}
		}
		
		/// <summary>
		/// Gets cert digest.
		/// </summary>
		public DigestAlgAndValue CertDigest
		{
			get
			{
				return this.certDigest;
			}
		}
		
		/// <summary>
		/// Gets cert issuer serial.
		/// </summary>
		public X509IssuerSerial IssuerSerial
		{
			get
			{
				return this.issuerSerial;
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="certificate">Certificate to create structure from</param>
		public CertID(Certificate certificate)
		{
			// An empty URI makes SigningCertificateProperty leave out the URI attribute, because
			// it tests for string.Empty.
			this.uri					= string.Empty;
			
			this.certDigest				= new DigestAlgAndValue();
			// The method is fixed to the XML-DSig SHA-1 URI and the bytes come from GetCertHash.
			// SigningCertificateProperty.Verify compares both the method string and these bytes.
			this.certDigest.DigestMethod= SignedXml.XmlDsigSHA1Url;
			this.certDigest.DigestValue	= certificate.GetCertHash();

			this.issuerSerial					= new X509IssuerSerial();
			// The issuer uses RFC 2253 form and the serial is an integer string, which are the
			// texts written into X509IssuerName and X509SerialNumber.
			this.issuerSerial.IssuerName		= certificate.RFC2253IssuerName;
			this.issuerSerial.SerialNumber		= certificate.GetSerialNumberIntegerString();
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="uri">cert uri</param>
		/// <param name="certificate">certificate</param>
		public CertID(string uri, Certificate certificate)
		{
			// Same as the certificate-only constructor, but keeps the given URI.
			this.uri					= uri;
			
			this.certDigest				= new DigestAlgAndValue();
			this.certDigest.DigestMethod= SignedXml.XmlDsigSHA1Url;
			this.certDigest.DigestValue	= certificate.GetCertHash();

			this.issuerSerial					= new X509IssuerSerial();
			this.issuerSerial.IssuerName		= certificate.RFC2253IssuerName;
			this.issuerSerial.SerialNumber		= certificate.GetSerialNumberIntegerString();
		}
	
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="value">XML element</param>
		public CertID(XmlElement value)
		{
			if(value == null)
				throw new ArgumentNullException();
			
			this.certDigest					= new DigestAlgAndValue();
			this.issuerSerial				= new X509IssuerSerial();

			// A missing URI attribute becomes the empty string, matching the certificate-only
			// constructor.
			XmlAttribute attribute = value.GetAttributeNode("URI");
			this.uri = attribute != null ? attribute.InnerText : string.Empty;
			
			// Set cert digest
			XmlNodeList elements			= value.GetElementsByTagName("DigestMethod", SignedXml.XmlDsigNamespaceUrl);
			// GetElementsByTagName searches all descendants, so the first DigestMethod in document
			// order is used at any depth. If there is none, elements[0] is null and this line
			// throws NullReferenceException.
			attribute						= ((XmlElement)elements[0]).GetAttributeNode("Algorithm");
			this.certDigest.DigestMethod	= attribute != null ? attribute.InnerText : string.Empty;
			
			elements						= value.GetElementsByTagName("DigestValue", SignedXml.XmlDsigNamespaceUrl);
			// Invalid Base64 text makes Convert.FromBase64String throw FormatException.
			this.certDigest.DigestValue		= Convert.FromBase64String(elements[0].InnerText);
			
			// Set issuer serial
			elements					= value.GetElementsByTagName("X509IssuerName", SignedXml.XmlDsigNamespaceUrl);
			// Only the first match of each tag is read, and the serial stays as text.
			this.issuerSerial.IssuerName= elements[0].InnerText;
			elements					= value.GetElementsByTagName("X509SerialNumber", SignedXml.XmlDsigNamespaceUrl);
			this.issuerSerial.SerialNumber= elements[0].InnerText;
		}
	}
	
	public class CertIDCollection : System.Collections.ICollection 
	{
		private ArrayList certIds;
		
		/// <summary>
		/// The result wraps the same list, not a copy, so later Adds to the source show through.
		/// Add or the setter on the result throws NotSupportedException.
		/// </summary>
		public static CertIDCollection ReadOnly(CertIDCollection certIds)
		{
			CertIDCollection certIdsCollection = new CertIDCollection();
			if(certIds.certIds != null)
				certIdsCollection.certIds  = ArrayList.ReadOnly(certIds.certIds);
			else
				certIdsCollection.certIds  = ArrayList.ReadOnly(new ArrayList());
				
			return certIdsCollection;
		}
		
		public CertIDCollection()
		{
			certIds = new ArrayList();
		}
		
		public virtual int Add(CertID certId)
		{
			return certIds.Add(certId);
		}
		
		public CertID this[int index]
		{
			get
			{
				return (CertID)certIds[index];
			}
			set
			{
				certIds[index] = value; 
			}
		}
		
		/// <summary>
		/// Items are written upward from index. The target needs Count slots from there, otherwise
		/// SetValue throws at the first slot past the end.
		/// </summary>
		public virtual void CopyTo(Array certIds, int index)
		{
			foreach (CertID certId in this.certIds)
			{
				certIds.SetValue(certId, index);
				index++;
			}
		}

		public virtual System.Collections.IEnumerator GetEnumerator()  
		{
			return new Enumerator(this.certIds);
		}

			
		public virtual bool IsSynchronized  
		{
			get { return false; }
		}

		/// <summary>
		/// The collection itself is the lock object, and IsSynchronized reports false.
		/// </summary>
		public virtual object SyncRoot 
		{
			get
			{
				return this;
			}
		}

		public virtual int Count 
		{
			get { return certIds.Count; }
		}

		/// <summary>
		/// Cursor starts at -1 and MoveNext stops at Count. With two items it gives 0 true, 1 true,
		/// then 2 false, and keeps returning false. Current throws InvalidOperationException before
		/// the first MoveNext and after the end.
		/// </summary>
		public class Enumerator : System.Collections.IEnumerator 
		{
			private ArrayList certIds;
			private int Cursor;
		
			public Enumerator(ArrayList certIds)
			{
				this.certIds	= certIds;
				Cursor		= -1;
			}
		
			void System.Collections.IEnumerator.Reset() 
			{
				Cursor= -1;
			}

			bool System.Collections.IEnumerator.MoveNext()
			{
				if(Cursor < certIds.Count)
					Cursor ++;
				return (Cursor == certIds.Count) ? false : true;
			}

			object System.Collections.IEnumerator.Current  
			{
				get 
				{
					if(Cursor < 0 || Cursor == certIds.Count)
						throw new InvalidOperationException();
					
					return certIds[Cursor];
				}
			}
		}
	}
}
