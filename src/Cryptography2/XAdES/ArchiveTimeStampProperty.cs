/*
 * Represents the XAdES ArchiveTimeStamp unsigned signature property. An instance is either parsed
 * from an existing element, where LoadXml stores it and GetValue reads it, or built from
 * constructor values plus AddEncapsulatedTimeStamp. GetXml returns the stored element or builds a
 * new one. The static helpers canonicalize the referenced content, SignedInfo, SignatureValue,
 * KeyInfo and the other unsigned properties, and ArchiveTimeStampHash joins them in that order and
 * hashes the result with SHA-1. Verify compares that hash with the message imprint of each
 * encapsulated time stamp.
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
	/// 6.3.3 Archive timestamp -  XAdES-A. A validation data related element.
	/// Provides alignment with the XML signature syntax in such a way that all the
	/// electronic signature is enveloped in the structure. 
    /// It appears after any element that the OASIS Digital Signature Services 1.0 
    /// standard special signature structure allows as its siblings.
	/// </summary>
	public class ArchiveTimeStampProperty : UnsignedSignatureProperty
	{
		/// <summary>
		/// The element this instance was loaded from. Once it is set, GetXml returns it as is and
		/// AddEncapsulatedTimeStamp writes new stamps straight into it.
		/// </summary>
		private XmlElement element;

		/// <summary>
		/// Namespace prefix given to the ArchiveTimeStamp and EncapsulatedTimeStamp elements that
		/// GetXml and AddEncapsulatedTimeStamp create.
		/// </summary>
		private string prefix;

		private string xmlDSigPrefix;

		private string id;

		/// <summary>
		/// Algorithm URI written to the CanonicalizationMethod child; an empty value means GetXml
		/// leaves that child out.
		/// </summary>
		private string canonicalizationMethod;

		/// <summary>
		/// Holds EncapsulatedTimeStamp and XMLTimeStamp objects together, in the order they were
		/// parsed or added. GetXml writes them in this order.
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
			// Read-only wrapper over the live list, so callers see later additions but cannot
			// change the list through it.
			get { return ArrayList.ReadOnly(this.timeStamps); }
		}

		public ArrayList EncapsulatedTimeStamps
		{
			get
			{
				// Builds a new filtered copy on each call, so the result does not track stamps
				// added afterwards.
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
		/// Initialize a new instance of the ArchiveTimeStampProperty class.
		/// </summary>
		public ArchiveTimeStampProperty() 
		{
			this.prefix = string.Empty;
			this.xmlDSigPrefix = string.Empty;
			this.id = string.Empty;
			this.canonicalizationMethod = string.Empty;
			this.timeStamps = new ArrayList();
		}

		/// <summary>
		/// Initialize a new instance of the ArchiveTimeStampProperty class.
		/// </summary>
		public ArchiveTimeStampProperty(string prefix, string xmlDSigPrefix) 
		{
			this.prefix = prefix;
			this.xmlDSigPrefix = xmlDSigPrefix;
			this.id = string.Empty;
			this.canonicalizationMethod = string.Empty;
			this.timeStamps = new ArrayList();
		}

		/// <summary>
		/// Initialize a new instance of the ArchiveTimeStampProperty class.
		/// </summary>
		public ArchiveTimeStampProperty(string prefix, string xmlDSigPrefix, string canonicalizationMethod) 
		{
			this.prefix = prefix;
			this.xmlDSigPrefix = xmlDSigPrefix;
			this.id = string.Empty;
			this.canonicalizationMethod = canonicalizationMethod;
			this.timeStamps = new ArrayList();
		}

		/// <summary>
		/// Initialize a new instance of the ArchiveTimeStampProperty class.
		/// </summary>
		public ArchiveTimeStampProperty(string prefix, string xmlDSigPrefix, string id, string canonicalizationMethod) 
		{
			this.prefix = prefix;
			this.xmlDSigPrefix = xmlDSigPrefix;
			this.id = id;
			this.canonicalizationMethod = canonicalizationMethod;
			this.timeStamps = new ArrayList();
		}

		/// <summary>
		/// Fills the fields from the stored element, so LoadXml must set element first. Parsed
		/// stamps are appended to whatever the list already holds.
		/// </summary>
		private void GetValue()
		{
			this.prefix = element.Prefix;

			XmlAttribute attribute = element.GetAttributeNode("Id");
			this.id = attribute != null ? attribute.InnerText : string.Empty;

			// Searches all descendants, not just direct children, and uses the first match. When
			// there is no match, xmlDSigPrefix and canonicalizationMethod keep their earlier
			// values.
			XmlNodeList nodeList = element.GetElementsByTagName("CanonicalizationMethod","http://www.w3.org/2000/09/xmldsig#");
			if (nodeList.Count > 0)
			{
				this.xmlDSigPrefix = nodeList[0].Prefix;

				attribute = ((XmlElement) (nodeList[0])).GetAttributeNode("Algorithm");
				this.canonicalizationMethod = attribute != null ? attribute.InnerText : string.Empty;
			}

			// Only direct children are considered. They are matched by local name in any
			// namespace, and every other child is ignored.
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

			// The element must be stored before GetValue runs, because GetValue reads from it and
			// GetXml later returns it.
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

			// New XML is built only for an instance that was never loaded and holds at least one
			// time stamp. Otherwise the stored element is returned, which is null for an unloaded
			// instance with no stamps.
			if (this.element == null && this.timeStamps.Count > 0)
			{
				// Each call creates a new owner document, so the returned element must be imported
				// before it is placed in another document.
				XmlDocument document = new XmlDocument();
				xmlElement = document.CreateElement(this.prefix, "ArchiveTimeStamp", "http://uri.etsi.org/01903/v1.3.2#");

				//Id
				if (!this.id.Equals(string.Empty))
				{
					// An empty Id, Encoding or canonicalization method leaves the attribute or
					// element out. This matches how parsing turns absent attributes into empty
					// strings.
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

			// A loaded instance also gets the new element, created in the stored element's own
			// document. GetXml returns that stored element, so without this step the addition
			// would not appear in its output.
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

	    #region Reference

		/// <summary>
		/// Checks that fileName resolves inside the folder named by folder. A folder that does not
		/// end in a separator acts as a file-name prefix, so its parent directory is used instead.
		/// For example, folder docs\sig and URI a.xml give docs\siga.xml, which is checked against
		/// the full path of docs\. An empty folder means the current directory. The comparison
		/// ignores case, and any exception gives false.
		/// </summary>
		private static bool IsWithinFolder(string folder, string fileName)
		{
			try
			{
				string separator = System.IO.Path.DirectorySeparatorChar.ToString();
				string basePath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
				if (!string.IsNullOrEmpty(folder) && !folder.EndsWith(separator) &&
					!folder.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString()))
				{
					string directory = System.IO.Path.GetDirectoryName(basePath);
					if (directory != null) basePath = directory;
				}
				// The trailing separator stops a sibling such as docs2 from matching the base
				// docs.
				if (!basePath.EndsWith(separator)) basePath += separator;

				string fullName = System.IO.Path.GetFullPath(fileName);
				return fullName.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Reads the whole file into memory; any failure to open or read it returns null.
		/// </summary>
		private static byte[] GetReferenceBytes(string fileName)
		{
			byte[] bytes = null;
			System.IO.FileStream fileStream = null;

			try
			{
				fileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				bytes = new byte[fileStream.Length];
				fileStream.Read(bytes, 0, bytes.Length);
				fileStream.Close();
			}
			catch (Exception)
			{
				if (fileStream != null) fileStream.Close();
				bytes = null;
			}

			return bytes;
		}

		/// <summary>
		/// Canonicalizes the first element, in document order, whose Id attribute equals id. The
		/// element is copied into its own whitespace-preserving document so the transform sees only
		/// that subtree.
		/// </summary>
		private static byte[] GetReferenceBytes(XmlDocument document, string id, Transform transform, bool canonizeCarriageReturn)
		{
			byte[] bytes = null;
			XmlDocument documentTemp = new XmlDocument();
			documentTemp.PreserveWhitespace = true;
			XmlElement find = null;
			foreach (XmlElement element in document.GetElementsByTagName("*"))
			{
				if (element.HasAttribute("Id") && element.GetAttributeNode("Id").Value.Equals(id))
				{
					find = element;
					break;
				}
			}
			documentTemp.LoadXml(find.OuterXml);

			//xmlDSigPrefix NAMESPACE
			XmlAttribute attribute = documentTemp.CreateAttribute("", "xmlns", "http://www.w3.org/2000/xmlns/");
			attribute.Value = "http://www.w3.org/2000/09/xmldsig#";
			documentTemp.DocumentElement.Attributes.InsertAfter(attribute, documentTemp.DocumentElement.Attributes[0]);
			// Serializing and reloading makes the added declaration part of the parsed input. It
			// also lets carriage returns be removed, so CRLF and LF sources give the same
			// canonical bytes.
			string xml = documentTemp.DocumentElement.OuterXml;
			if(canonizeCarriageReturn) xml = xml.Replace("\r", string.Empty);
			documentTemp.LoadXml(xml);
			// The output is read as a stream; callers pass XmlDsigC14NTransform, whose output is a
			// stream.
			transform.LoadInput(documentTemp);
			System.IO.Stream stream = (System.IO.Stream) transform.GetOutput();
			bytes = new byte[stream.Length];
			stream.Read(bytes, 0, bytes.Length);
			stream.Close();

			return bytes;
		}

		/// <summary>
		/// Applies the same canonicalization to a given element: it copies the element alone into a
		/// new document and declares XMLDSig as the default namespace on it.
		/// </summary>
		private static byte[] GetElementBytes(XmlElement node, Transform transform, bool canonizeCarriageReturn)
		{
			byte[] bytes = null;
			XmlDocument documentTemp = new XmlDocument();
			documentTemp.PreserveWhitespace = true;

			documentTemp.LoadXml(node.OuterXml);

			//Add xmlDSigPrefix NAMESPACE
			XmlAttribute attribute = documentTemp.CreateAttribute("", "xmlns", "http://www.w3.org/2000/xmlns/");
			attribute.Value = "http://www.w3.org/2000/09/xmldsig#";
			documentTemp.DocumentElement.Attributes.InsertAfter(attribute, documentTemp.DocumentElement.Attributes[0]);

			string xml = documentTemp.DocumentElement.OuterXml;
			if(canonizeCarriageReturn) xml = xml.Replace("\r", string.Empty);

			documentTemp.LoadXml(xml);
			transform.LoadInput(documentTemp);
			System.IO.Stream stream = (System.IO.Stream) transform.GetOutput();
			bytes = new byte[stream.Length];
			stream.Read(bytes, 0, bytes.Length);
			stream.Close();

			return bytes;
		}

		/// <summary>
		/// Takes the first descendant with the given XMLDSig local name and runs it through the
		/// caller's transform. Unlike the two helpers above, it adds no namespace declaration.
		/// </summary>
		private static byte[] GetSignatureElementBytes(XmlElement signature, string name,
			Transform transform, bool canonizeCarriageReturn)
		{
			byte[] bytes = null;
			XmlDocument documentTemp = new XmlDocument();
			documentTemp.PreserveWhitespace = true;

			XmlNodeList nodeList = signature.GetElementsByTagName(name, "http://www.w3.org/2000/09/xmldsig#");
			string xml = nodeList[0].OuterXml;

			if(canonizeCarriageReturn) xml = xml.Replace("\r", string.Empty);
			documentTemp.LoadXml(xml);

			transform.LoadInput(documentTemp);
			System.IO.Stream stream = (System.IO.Stream) transform.GetOutput();
			bytes = new byte[stream.Length];
			stream.Read(bytes, 0, bytes.Length);
			stream.Close();

			return bytes;
		}

		#endregion

		#region ArchiveTimeStampHash

		/// <summary>
		/// Builds the SHA-1 hash that an archive time stamp must cover. The write order is fixed,
		/// and changing it changes the hash: each SignedInfo reference in order, then SignedInfo,
		/// SignatureValue and KeyInfo through the given transform, then each element child of the
		/// first UnsignedSignatureProperties. Only a CryptographicException yields null; other
		/// exceptions reach the caller.
		/// </summary>
		public static byte[] ArchiveTimeStampHash(string path, XmlDocument document, XmlElement signature, 
			XmlElement archiveTimeStamp, Transform transform, bool canonizeCarriageReturn)
		{			
			byte[] bytes = null;
			System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
			byte[] bytesTemp = null;

			try
			{
				SignedXml signedXml = new SignedXml();
				signedXml.LoadXml(signature);
				foreach(Reference reference in signedXml.SignedInfo.References)
				{
					// URIs without a leading # name files relative to path, joined by plain
					// concatenation. #id URIs name elements inside document.
					if (!reference.Uri.StartsWith("#"))
					{
						string fileName = string.Format("{0}{1}", path, reference.Uri);
						bytesTemp = IsWithinFolder(path, fileName) ? GetReferenceBytes(fileName) : null;
					}
					else
					{
						// Same-document references are always canonicalized with inclusive C14N,
						// whatever transform was passed.
						bytesTemp = GetReferenceBytes(document, reference.Uri.Substring(1), new XmlDsigC14NTransform(), canonizeCarriageReturn);
					}
					memoryStream.Write(bytesTemp, 0, bytesTemp.Length);
				}

				//Canonicalize SignedInfo element
				bytesTemp = GetSignatureElementBytes(signature, "SignedInfo", transform, canonizeCarriageReturn);
				memoryStream.Write(bytesTemp, 0, bytesTemp.Length);

				//Canonicalize SignatureValue element
				bytesTemp = GetSignatureElementBytes(signature, "SignatureValue", transform, canonizeCarriageReturn);
				memoryStream.Write(bytesTemp, 0, bytesTemp.Length);

				//Canonicalize KeyInfo element
				bytesTemp = GetSignatureElementBytes(signature, "KeyInfo", transform, canonizeCarriageReturn);
				memoryStream.Write(bytesTemp, 0, bytesTemp.Length);

				//Canonicalize UnsignedSignatureProperties
				XmlNodeList nodeList = signature.GetElementsByTagName("UnsignedSignatureProperties", "http://uri.etsi.org/01903/v1.3.2#");
				// Only the first ArchiveTimeStamp whose inner XML equals the one being checked is
				// left out, because a stamp cannot cover itself. Later identical copies and all
				// other archive stamps are still hashed.
				bool getFirstArchiveTimeStamp = true;
				if (nodeList.Count > 0)
				{
					for (int i = 0; i < nodeList[0].ChildNodes.Count; i++)
					{
						try
						{
							// Text, whitespace and comment children fail this cast, and the empty
							// catch below skips them. It also skips any child whose
							// canonicalization throws.
							XmlElement childElement = (XmlElement) (nodeList[0].ChildNodes[i]);
							if (childElement.LocalName == "ArchiveTimeStamp")
							{
								if (getFirstArchiveTimeStamp && childElement.InnerXml.Equals(archiveTimeStamp.InnerXml))
								{
									getFirstArchiveTimeStamp = false;
									continue;
								}

								bytesTemp = GetElementBytes(childElement, new XmlDsigC14NTransform(), canonizeCarriageReturn);
								memoryStream.Write(bytesTemp, 0, bytesTemp.Length);
							}
							else
							{
								bytesTemp = GetElementBytes(childElement, new XmlDsigC14NTransform(), canonizeCarriageReturn);
								memoryStream.Write(bytesTemp, 0, bytesTemp.Length);
							}
						}
						catch {}
					}
				}
				
				//Write MemoryStream
				memoryStream.Position = 0;

				SHA1 sha1 = SHA1.Create();
				bytes = sha1.ComputeHash(memoryStream);
				memoryStream.Close();
			}
			catch (CryptographicException)
			{
				if (memoryStream != null) memoryStream.Close();
				bytes = null;
			}

			return bytes;
		}

		#endregion

		/// <summary>
		/// Verify the digital signature against this information set.
		/// </summary>
		/// <returns>true if the digital signature is valid otherwise false.</returns>
		public bool Verify(string path, XmlDocument document, XmlElement signature, 
			XmlElement archiveTimeStamp, Transform transform, bool canonizeCarriageReturn)
		{
			bool verify = false;
			try
			{
				// The result is true only when every encapsulated stamp has a token and an imprint
				// equal to the hash byte for byte; the loop stops at the first mismatch. With no
				// encapsulated stamps, verify stays false, and XML time stamps are never checked.
				// For example, a 20-byte SHA-1 hash against a 32-byte imprint fails the length
				// test without any byte comparison.
				byte[] messageHash = ArchiveTimeStampHash(path, document, signature, archiveTimeStamp, transform, canonizeCarriageReturn);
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
			catch (Exception exception)
			{
				// Shows the exception text in a Windows Forms message box, then returns false.
				System.Windows.Forms.MessageBox.Show(exception.Message);
				verify = false;
			}

			return verify;
		}
	}
}
