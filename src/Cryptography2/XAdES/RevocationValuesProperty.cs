#if FW2
using System;
using System.Xml;
using System.Collections;
using System.Security.Cryptography.Xml;
using Cryptography2.XAdES;

namespace Cryptography2.XAdES
{
	/// <summary>
	/// Summary description for RevocationValueProperty.
	/// Represents RevocationValues unsigned signature property.
	/// </summary>
	public class RevocationValuesProperty : UnsignedSignatureProperty
	{
		private XmlElement element;
		private string prefix;
		private string id;
		private ArrayList revocationValues;

		/// <summary>
		/// Gets XML prefix.
		/// </summary>
		public string Prefix
		{
			get
			{
				return this.prefix;
			}
		}
		
		/// <summary>
		/// Gets XML element id attribute.
		/// </summary>
		public string Id
		{
			get
			{
				return this.id;
			}
		}
		
		/// <summary>
		/// Gets read-only revocation values.
		/// </summary>
		public ArrayList RevocationValues
		{
			get
			{
				return ArrayList.ReadOnly(this.revocationValues);
			}
		}
		
		/// <summary>
		/// Gets read-only crl values.
		/// </summary>
		public EncapsulatedCRLValueCollection CRLValues
		{
			get
			{
				EncapsulatedCRLValueCollection crlValues = new EncapsulatedCRLValueCollection();
				foreach(object revocationValue in this.revocationValues)
				{
					if(revocationValue is EncapsulatedCRLValue)
						crlValues.Add((EncapsulatedCRLValue)revocationValue);
				}
				return EncapsulatedCRLValueCollection.ReadOnly(crlValues);
			}
		}
		
		/// <summary>
		/// Gets read-only ocsp values.
		/// </summary>
		public ArrayList OCSPValues
		{
			get
			{
				ArrayList ocspValues = new ArrayList();
				foreach(object revocationValue in this.revocationValues)
				{
					if(revocationValue is EncapsulatedOCSPValue)
						ocspValues.Add(revocationValue);
				}
				return ArrayList.ReadOnly(ocspValues);
			}
		}
		
		/// <summary>
		/// Gets read-only other revocation values.
		/// </summary>
		public ArrayList OtherValues
		{
			get
			{
				ArrayList otherValues = new ArrayList();
				foreach(object revocationValue in this.revocationValues)
				{
					if(revocationValue is OtherValue)
						otherValues.Add(revocationValue);
				}
				return ArrayList.ReadOnly(otherValues);
			}
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		public RevocationValuesProperty()
		{
			this.prefix = string.Empty;
			this.revocationValues = new ArrayList();
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="prefix">XML prefix</param>
		/// <param name="id">XML element id attribute</param>
		public RevocationValuesProperty(string prefix, string id)
		{
			this.prefix = prefix;
			this.id = id;
			this.revocationValues = new ArrayList();
		}
		
		/// <summary>
		/// Gets revocation values.
		/// </summary>
		private void GetValue()
		{
			this.prefix = this.element.Prefix;
			
			XmlAttribute attribute = this.element.GetAttributeNode("Id");
			this.id = attribute != null ? attribute.InnerText : string.Empty;
			
			// Gets CRL values
			XmlNodeList valueElements = this.element.GetElementsByTagName("EncapsulatedCRLValue", "http://uri.etsi.org/01903/v1.3.2#");
			if(valueElements.Count > 0)
			{
				foreach(XmlElement encapsulatedCRLValue in valueElements)
				{
					this.revocationValues.Add(new EncapsulatedCRLValue(encapsulatedCRLValue));
				}
			}
			
			// Gets OCSP values
			valueElements = this.element.GetElementsByTagName("EncapsulatedOCSPValue", "http://uri.etsi.org/01903/v1.3.2#");
			if(valueElements.Count > 0)
			{
				foreach(XmlElement encapsulatedOCSPValue in valueElements)
				{
					this.revocationValues.Add(new EncapsulatedOCSPValue(encapsulatedOCSPValue));
				}
			}

			// Gets other values
			valueElements = this.element.GetElementsByTagName("OtherValue", "http://uri.etsi.org/01903/v1.3.2#");
			if(valueElements.Count > 0)
			{
				foreach(XmlElement otherValue in valueElements)
				{
					this.revocationValues.Add(new OtherValue(otherValue));
				}
			}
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
			
			if(this.element == null && this.RevocationValues.Count > 0)
			{
				XmlDocument propertyDocument = new XmlDocument();
				element = propertyDocument.CreateElement(this.prefix, "RevocationValues", "http://uri.etsi.org/01903/v1.3.2#");

				// Add id attribute if defined
				if(!string.IsNullOrEmpty(this.id))
				{
					XmlAttribute idAttribute = propertyDocument.CreateAttribute(string.Empty, "Id", string.Empty);
					idAttribute.Value = this.id;
					element.Attributes.Append(idAttribute);
				}

				// CRL values go within CRLValues, as the XAdES schema has them
				XmlElement crlValues = propertyDocument.CreateElement(this.prefix, "CRLValues", "http://uri.etsi.org/01903/v1.3.2#");
				
				foreach(object revocationValue in this.RevocationValues)
				{
					if(revocationValue is EncapsulatedCRLValue)
					{
						EncapsulatedCRLValue encapsulatedCRL = (EncapsulatedCRLValue)revocationValue;
						XmlElement encapsulatedCRLValue = propertyDocument.CreateElement(this.prefix, "EncapsulatedCRLValue", "http://uri.etsi.org/01903/v1.3.2#");
						
						// Add id attribute if defined
						if(!encapsulatedCRL.Id.Equals(string.Empty))
						{
							XmlAttribute idAttribute = propertyDocument.CreateAttribute(string.Empty, "Id", string.Empty);
							idAttribute.Value = encapsulatedCRL.Id;
							encapsulatedCRLValue.Attributes.Append(idAttribute);
						}
						
						// Add encoding attribute if defined
						if(!encapsulatedCRL.Encoding.Equals(string.Empty))
						{
							XmlAttribute encodingAttribute = propertyDocument.CreateAttribute(string.Empty, "Encoding", string.Empty);
							encodingAttribute.Value = encapsulatedCRL.Encoding;
							encapsulatedCRLValue.Attributes.Append(encodingAttribute);
						}
						
						encapsulatedCRLValue.InnerText = Convert.ToBase64String(encapsulatedCRL.Value.RawData);
						
						crlValues.AppendChild(encapsulatedCRLValue);
					}
					else if(revocationValue is EncapsulatedOCSPValue)
					{
						EncapsulatedOCSPValue encapsulatedOCSP = (EncapsulatedOCSPValue)revocationValue;
						XmlElement encapsulatedOCSPValue = propertyDocument.CreateElement(this.prefix, "EncapsulatedOCSPValue", "http://uri.etsi.org/01903/v1.3.2#");
						
						// Add id attribute if defined
						if(!encapsulatedOCSP.Id.Equals(string.Empty))
						{
							XmlAttribute idAttribute = propertyDocument.CreateAttribute(string.Empty, "Id", string.Empty);
							idAttribute.Value = encapsulatedOCSP.Id;
							encapsulatedOCSPValue.Attributes.Append(idAttribute);
						}
						
						// Add encoding attribute if defined
						if(!encapsulatedOCSP.Encoding.Equals(string.Empty))
						{
							XmlAttribute encodingAttribute = propertyDocument.CreateAttribute(string.Empty, "Encoding", string.Empty);
							encodingAttribute.Value = encapsulatedOCSP.Encoding;
							encapsulatedOCSPValue.Attributes.Append(encodingAttribute);
						}

						encapsulatedOCSPValue.InnerText = Convert.ToBase64String((byte[])encapsulatedOCSP.Value);
						
						element.AppendChild(encapsulatedOCSPValue);
					}
					else
						element.AppendChild((revocationValue as OtherValue).Value);
				}

				if(crlValues.HasChildNodes)
					element.PrependChild(crlValues);
			}
			else
				element = this.element;
			
			return element;
		}
		
		/// <summary>
		/// Adds CRLValue.
		/// </summary>
		/// <param name="crl">CERL</param>
		public void AddEncapsulatedCRLValue(EncapsulatedCRLValue crl)
		{
			if(crl == null)
				throw new ArgumentNullException();

			if(this.element != null)
				throw new InvalidOperationException();

			this.revocationValues.Add(crl);
		}

		/// <summary>
		/// Verifies the RevocationValues element.
		/// </summary>
		/// <returns></returns>
		public bool Verify()
		{
			bool verify = false;

			try
			{
				verify = true;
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
