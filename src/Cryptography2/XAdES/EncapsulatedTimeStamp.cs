/*
 * Holds one encapsulated RFC 3161 time stamp with optional Id and Encoding values. These are
 * either given directly or parsed from an XML element whose text is base64 CMS data, which is
 * decoded and wrapped in a TimeStamp.
 */
namespace Cryptography2.XAdES
{
	using System;
	using System.Xml;
	using Cryptography2;
	using Cryptography2.RFC3161;

	public class EncapsulatedTimeStamp : EncapsulatedPKIData
	{
		private string id;
		private string encoding;
		private Cryptography2.RFC3161.TimeStamp value;

		public string Id
		{
			get { return this.id; }
		}

		public string Encoding
		{
			get { return this.encoding; }
		}

		public Cryptography2.RFC3161.TimeStamp Value
		{
			get { return this.value; }
		}

		public EncapsulatedTimeStamp(string id, string encoding, Cryptography2.RFC3161.TimeStamp value)
		{
			this.id = id;
			this.encoding = encoding;
			this.value = value;
		}

		/// <summary>
		/// Initialize a new instance of the EncapsulatedTimeStamp class.
		/// </summary>
		/// <param name="value">Information set describing the EncapsulatedTimeStamp to create.</param>
		/// <exception cref="System.ArgumentNullException"><c>value</c> is null.</exception>
		public EncapsulatedTimeStamp(XmlElement value)
		{
			if (value == null) throw new ArgumentNullException();

			XmlAttribute attribute = value.GetAttributeNode("Id");
			// Absent Id and Encoding attributes become empty strings, which the GetXml methods
			// treat as not set.
			this.id = attribute != null ? attribute.InnerText : string.Empty;

			attribute = value.GetAttributeNode("Encoding");
			this.encoding = attribute != null ? attribute.InnerText : string.Empty;

			System.Security.Cryptography.Pkcs.SignedCms signedCms = new System.Security.Cryptography.Pkcs.SignedCms();
			// Invalid base64 throws FormatException and CMS data that cannot be decoded throws
			// CryptographicException; both reach the caller.
			signedCms.Decode(Convert.FromBase64String(value.InnerText));
			this.value = new Cryptography2.RFC3161.TimeStamp(signedCms);
		}
	}
}
