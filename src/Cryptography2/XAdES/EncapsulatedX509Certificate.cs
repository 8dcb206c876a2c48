/*
 * Holds one certificate together with its Id and Encoding attribute values. It is built either
 * from given values or from an XML element whose text is the certificate in Base64, and its
 * properties only read back what the constructor set.
 */
namespace Cryptography2.XAdES
{
	using System;
	using System.Xml;
	using System.Security.Cryptography.X509Certificates;
	using Cryptography2.Certificates;

	public class EncapsulatedX509Certificate : EncapsulatedPKIData
	{
		private string id;
		private string encoding;
		private Certificate value;
		
		public EncapsulatedX509Certificate(string id, string encoding, Certificate value)
		{
			this.id       = id;
			this.encoding = encoding;
			this.value    = value;
		}

		public EncapsulatedX509Certificate(XmlElement value)
		{
			if(value == null)
			{
				throw new ArgumentNullException();
			}

            // A missing Id or Encoding attribute becomes an empty string, not null.
            XmlAttribute xmlAttribute = value.GetAttributeNode("Id");
			this.id       = xmlAttribute != null ? xmlAttribute.InnerText : string.Empty;
           
			xmlAttribute = value.GetAttributeNode("Encoding");
			this.encoding = xmlAttribute != null ? xmlAttribute.InnerText : string.Empty;

            // The element's whole inner text is decoded as Base64, so text that is not valid
            // Base64 throws here and no instance is created.
            this.value = new Certificate(new X509Certificate2(Convert.FromBase64String(value.InnerText)));
		}

		public string Id
		{
			get
			{
				return id;
			}
		}

		public string Encoding
		{
			get
			{
				return encoding;
			}
		}

		public Certificate Value
		{
			get
			{
				return value;
			}
		}

	}
}
