/*
 * Represents the XAdES SignatureTimeStamp unsigned property, using the same load, build and
 * serialize logic as the archive time stamp property. LoadXml stores an element, and GetValue
 * parses its prefix, Id, canonicalization method and time stamp children. Alternatively, the
 * constructors plus AddEncapsulatedTimeStamp build an instance that GetXml turns into a new
 * element. SignatureValueHash canonicalizes only the SignatureValue element and hashes it with
 * SHA-1, and Verify compares that hash with each encapsulated stamp's message imprint.
 */
namespace Cryptography2.XAdES
{
	using System;
	using System.Xml;
	using System.Collections;
	using System.Security.Cryptography;
	using System.Security.Cryptography.Xml;	
	using Cryptography2.RFC3161;

	/// <summary>
	/// Signature timestamp. An unsigned signature property holding time stamps
	/// computed over the SignatureValue element.
	/// </summary>
	public class SignatureTimeStampProperty : UnsignedSignatureProperty
	{
		/// <summary>
		/// The loaded element; when it is set, GetXml returns it unchanged and new stamps are
		/// appended into it.
		/// </summary>
		private XmlElement element;

		private string prefix;

		private string xmlDSigPrefix;

		private string id;

		private string canonicalizationMethod;

		/// <summary>
		/// Encapsulated and XML time stamps, in the order they were parsed or added.
		/// </summary>
		private ArrayList timeStamps;

		public string Prefix
		{
			get { return this.prefix; }
		}

		public string XmlDSigPrefix
		{
			get { return this.xmlDSigPrefix; }
		}

		public string Id
		{
			get { return this.id; }
		}

		public string CanonicalizationMethod
		{
			get { return this.canonicalizationMethod; }
		}

		public ArrayList TimeStamps
		{
			// Read-only view over the live list.
			get { return ArrayList.ReadOnly(this.timeStamps); }
		}

		public ArrayList EncapsulatedTimeStamps
		{
			get
			{
				// Builds a new filtered snapshot on each call; XML time stamps are excluded.
				ArrayList encapsulatedTimeStamps = new ArrayList();
				foreach(object obj in this.timeStamps)
				{
					if (obj is EncapsulatedTimeStamp)
					{
						encapsulatedTimeStamps.Add(obj);
					}
				}
				return ArrayList.ReadOnly(encapsulatedTimeStamps);
			}
		}

		/// <summary>
		/// Initialize a new instance of the SignatureTimeStampProperty class.
		/// </summary>
		public SignatureTimeStampProperty() 
		{
			this.prefix = string.Empty;
			this.xmlDSigPrefix = string.Empty;
			this.id = string.Empty;
			this.canonicalizationMethod = string.Empty;
			this.timeStamps = new ArrayList();
		}

		/// <summary>
		/// Initialize a new instance of the SignatureTimeStampProperty class.
		/// </summary>
		public SignatureTimeStampProperty(string prefix, string xmlDSigPrefix) 
		{
			this.prefix = prefix;
			this.xmlDSigPrefix = xmlDSigPrefix;
			this.id = string.Empty;
			this.canonicalizationMethod = string.Empty;
			this.timeStamps = new ArrayList();
		}

		/// <summary>
		/// Initialize a new instance of the SignatureTimeStampProperty class.
		/// </summary>
		public SignatureTimeStampProperty(string prefix, string xmlDSigPrefix, string id, string canonicalizationMethod) 
		{
			this.prefix = prefix;
			this.xmlDSigPrefix = xmlDSigPrefix;
			this.id = id;
			this.canonicalizationMethod = canonicalizationMethod;
			this.timeStamps = new ArrayList();
		}

		/// <summary>
		/// Reads from element, so LoadXml must set it first. Stamps are appended to the existing
		/// list rather than replacing it.
		/// </summary>
		private void GetValue()
		{
			this.prefix = element.Prefix;

			XmlAttribute attribute = element.GetAttributeNode("Id");
			this.id = attribute != null ? attribute.InnerText : string.Empty;

			// Searches all descendants and takes the first match. When there is none,
			// xmlDSigPrefix and canonicalizationMethod keep their prior values.
			XmlNodeList nodeList = element.GetElementsByTagName("CanonicalizationMethod","http://www.w3.org/2000/09/xmldsig#");
			if (nodeList.Count > 0)
			{
				this.xmlDSigPrefix = nodeList[0].Prefix;

				attribute = ((XmlElement) (nodeList[0])).GetAttributeNode("Algorithm");
				this.canonicalizationMethod = attribute != null ? attribute.InnerText : string.Empty;
			}

			// Only direct children count, matched by local name in any namespace.
			foreach (XmlNode node in element.ChildNodes)
			{
				if (node.LocalName == "EncapsulatedTimeStamp")
				{
					this.timeStamps.Add(new EncapsulatedTimeStamp((XmlElement) (node)));
				}
				else if (node.LocalName == "XMLTimeStamp")
				{
					this.timeStamps.Add(new XMLTimeStamp((XmlElement) (node)));
				}
			}
		}

		/// <summary>
        /// Load the specified information set into this instance.
        /// </summary>
        /// <param name="value">The XML element who will be loaded.</param>
        /// <exception cref="System.ArgumentNullException"><c>value</c> is null.</exception>
		public override void LoadXml(XmlElement value)
		{
			if (value == null) throw new ArgumentNullException();

			this.element = value;
			this.GetValue();
		}

		/// <summary>
		/// Returns this instance as an XML element.
		/// </summary>		
		/// <returns>The XML element who represents this instance.</returns>
		public override XmlElement GetXml()
		{
			XmlElement xmlElement = null;

			// XML is built only for a never-loaded instance with at least one stamp; an unloaded
			// instance with no stamps returns null.
			if (this.element == null && this.timeStamps.Count > 0)
			{
				// A new owner document is created per call, so the result must be imported into
				// the target document.
				XmlDocument document = new XmlDocument();
				xmlElement = document.CreateElement(this.prefix, "SignatureTimeStamp", "http://uri.etsi.org/01903/v1.3.2#");

				//Id
				if (!this.id.Equals(string.Empty))
				{
					// An empty Id, Encoding or method value is left out rather than written as an
					// empty attribute.
					XmlAttribute attribute = document.CreateAttribute(string.Empty, "Id", string.Empty);
					attribute.Value = this.id;
					xmlElement.Attributes.Append(attribute);
				}

				//CanonicalizationMethod
				if (!this.canonicalizationMethod.Equals(string.Empty))
				{
					XmlElement element = document.CreateElement(this.XmlDSigPrefix, "CanonicalizationMethod","http://www.w3.org/2000/09/xmldsig#");
					XmlAttribute attribute = document.CreateAttribute(string.Empty, "Algorithm", string.Empty);
					attribute.Value = this.canonicalizationMethod;
					element.Attributes.Append(attribute);
					xmlElement.AppendChild(element);
				}

				//TimeStamps
				foreach(object obj in this.timeStamps)
				{
					if (obj is EncapsulatedTimeStamp)
					{
						EncapsulatedTimeStamp encapsulatedTimeStamp = (EncapsulatedTimeStamp) (obj);
						XmlElement element = document.CreateElement(this.prefix, "EncapsulatedTimeStamp", "http://uri.etsi.org/01903/v1.3.2#");

						//Id
						if (!encapsulatedTimeStamp.Id.Equals(string.Empty))
						{
							XmlAttribute attribute = document.CreateAttribute(string.Empty, "Id", string.Empty);
							attribute.Value = encapsulatedTimeStamp.Id;
							element.Attributes.Append(attribute);
						}

						//Encoding
						if (!encapsulatedTimeStamp.Encoding.Equals(string.Empty))
						{
							XmlAttribute attribute = document.CreateAttribute(string.Empty, "Encoding", string.Empty);
							attribute.Value = encapsulatedTimeStamp.Encoding;
							element.Attributes.Append(attribute);
						}

						//EncapsulatedTimeStamp
						element.InnerText = Convert.ToBase64String(encapsulatedTimeStamp.Value.Response.timeStampToken.Encode());
						xmlElement.AppendChild(element);
					}
					else
					{
						xmlElement.AppendChild( (obj as XMLTimeStamp).Value );
					}
				}				
			}
			else
			{
				xmlElement = this.element;
			}

			return xmlElement;
		}

		/// <summary>
		/// Append a EncapsulatedTimeStamp into this instance.
		/// </summary>
		/// <param name="timeStamp">The EncapsulatedTimeStamp to add.</param>
		/// <exception cref="System.ArgumentNullException"><c>timeStamp</c> is null.</exception>
		public void AddEncapsulatedTimeStamp(EncapsulatedTimeStamp timeStamp) 
		{
			if (timeStamp == null) throw new ArgumentNullException();

			this.timeStamps.Add(timeStamp);

			// A loaded instance also gets the new element in its stored element's own document,
			// because GetXml returns that element.
			if (element != null)
			{
				XmlDocument document = this.element.OwnerDocument;

				XmlElement xmlElement = document.CreateElement(this.prefix, "EncapsulatedTimeStamp", "http://uri.etsi.org/01903/v1.3.2#");

				//Id
				if (!timeStamp.Id.Equals(string.Empty))
				{
					XmlAttribute attribute = document.CreateAttribute(string.Empty, "Id", string.Empty);
					attribute.Value = timeStamp.Id;
					xmlElement.Attributes.Append(attribute);
				}

				//Encoding
				if (!timeStamp.Encoding.Equals(string.Empty))
				{
					XmlAttribute attribute = document.CreateAttribute(string.Empty, "Encoding", string.Empty);
					attribute.Value = timeStamp.Encoding;
					xmlElement.Attributes.Append(attribute);
				}

				//EncapsulatedTimeStamp
				xmlElement.InnerText = Convert.ToBase64String(timeStamp.Value.Response.timeStampToken.Encode());
				this.element.AppendChild(xmlElement);
			}
		}

		#region SignatureValueHash

		/// <summary>
		/// Hashes the canonical form of the first SignatureValue element under signature. The
		/// signature is copied into a whitespace-preserving document, which is then reloaded with
		/// only the SignatureValue markup so the transform sees that element alone. When asked,
		/// carriage returns are removed first so CRLF and LF sources give the same bytes.
		/// </summary>
		public static byte[] SignatureValueHash(XmlElement signature, Transform transform, bool canonizeCarriageReturn)
		{
			byte[] bytes = null;
			XmlDocument document = new XmlDocument();
			document.PreserveWhitespace = true;

			document.LoadXml(signature.OuterXml);

			XmlNodeList nodeList = document.GetElementsByTagName("SignatureValue", "http://www.w3.org/2000/09/xmldsig#");
			document.LoadXml(canonizeCarriageReturn ? nodeList[0].OuterXml.Replace("\r", string.Empty) : nodeList[0].OuterXml);
			transform.LoadInput(document);
			SHA1 sha1 = SHA1.Create();
			// GetDigestedOutput hashes the transform output with SHA-1, giving 20 bytes, so a
			// stamp's imprint matches only if it is a 20-byte digest.
			bytes = transform.GetDigestedOutput(sha1);

			return bytes;
		}

		#endregion

		/// <summary>
		/// Verify the digital signature against this information set.
		/// </summary>
		/// <returns>true if the digital signature is valid otherwise false.</returns>
		public bool Verify(XmlElement signature, Transform transform, bool canonizeCarriageReturn)
		{
			// The result is true only if every encapsulated stamp has a token and an imprint equal
			// to the hash, stopping at the first mismatch. With no encapsulated stamps the result
			// is false. For example, a 20-byte imprint that differs from the hash in a single byte
			// gives false.
			bool verify = false;
			try
			{
				byte[] messageHash = SignatureValueHash(signature, transform, canonizeCarriageReturn);
				foreach (EncapsulatedTimeStamp timeStamp in this.EncapsulatedTimeStamps)
				{
					//check time stamp: a token that verified, its imprint as long as the hash and equal to it
					verify = timeStamp.Value.Response.timeStampToken != null && timeStamp.Value.Response.tstInfo.messageImprint.hashedMessage.Length == messageHash.Length;
					for (int i = 0; verify && i < messageHash.Length; i++)
					{
						verify = messageHash[i] == timeStamp.Value.Response.tstInfo.messageImprint.hashedMessage[i];
						if (!verify) break;
					}
					if (!verify) break;
				}
			}
			catch
			{
				// Any exception turns into false without being reported.
				verify = false;
			}

			return verify;
		}
	}
}
