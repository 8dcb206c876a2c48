/*
 * Holds the certificates of an XAdES CertificateValues unsigned property, either read from an
 * existing XML element through LoadXml or collected one at a time through
 * AddEncapsulatedX509Certificate. LoadXml stores the element and parses its prefix, its Id
 * attribute and its EncapsulatedX509Certificate or OtherCertificate children into one mixed list.
 * The typed properties filter that list on each read and return read-only views. GetXml builds new
 * XML only when no element was loaded, so a loaded property hands back that same element and
 * refuses further additions.
 */
using System;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace Cryptography2.XAdES
{
    /// <summary>
    /// Enkapsulacja certyfikatów.
    /// </summary>
    public class CertificateValuesProperty : UnsignedSignatureProperty
    {
        /// <summary>
        /// Source element set by LoadXml; once it is non-null, GetXml returns it unchanged and
        /// AddEncapsulatedX509Certificate throws InvalidOperationException.
        /// </summary>
        private XmlElement element;
        private string prefix;
        private string id;
        /// <summary>
        /// Mixed list, in document or insertion order, of EncapsulatedX509Certificate and
        /// OtherCertificate objects; the typed accessors below split it by runtime type.
        /// </summary>
        private ArrayList certificates;

        /// <summary>
        /// Ciąg znaków reprezentujący przedrostek przestrzeni nazw dla wszystkich węzłów elementu.
        /// </summary>
        public string Prefix
        {
            get { return this.prefix; }
        }

        /// <summary>
        /// Ciąg znaków reprezentujący zewnętrzny identyfikator węzła CertificateValues.
        /// </summary>
        public string Id
        {
            get { return this.id; }
        }

        /// <summary>
        /// Tablica certyfikatów.
        /// </summary>
        public ArrayList Certificates
        {
            // Read-only wrapper over the live list, so callers see later additions but cannot add
            // or remove entries themselves.
            get { return ArrayList.ReadOnly(this.certificates); }
        }

        /// <summary>
        /// Kolekcja zaszyfrowanych certyfikatów.
        /// </summary>
        public EncapsulatedX509CertificateCollection EncapsulatedX509Certificates
        {
            get
            {
                // Builds a fresh collection on every read, keeping list order and skipping
                // anything that is not an EncapsulatedX509Certificate; with no certificates the
                // result is empty, not null.
                EncapsulatedX509CertificateCollection encapsulatedX509Certificates =
                    new EncapsulatedX509CertificateCollection();

                foreach (object item in this.certificates)
                {
                    if (item is EncapsulatedX509Certificate)
                        encapsulatedX509Certificates.Add((EncapsulatedX509Certificate)item);
                }

                return EncapsulatedX509CertificateCollection.ReadOnly(encapsulatedX509Certificates);
            }
        }

        /// <summary>
        /// Tablica innych certyfikatów.
        /// </summary>
        public ArrayList OtherCertificates
        {
            get 
            {
                ArrayList otherCertificates = new ArrayList();

                // Every entry that is not an encapsulated certificate goes here, in list order.
                foreach (object item in this.certificates)
                {
                    if (!(item is EncapsulatedX509Certificate)) otherCertificates.Add((OtherCertificate)item);
                }

                return ArrayList.ReadOnly(otherCertificates);
            }
        }

        /// <summary>
		/// Konstruktor.
		/// </summary>
		public CertificateValuesProperty()
		{
            // An empty prefix makes GetXml create unprefixed elements, and an empty id means no Id
            // attribute is written.
            this.prefix = string.Empty;
            this.id = string.Empty;
			this.certificates = new ArrayList();
		}

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public CertificateValuesProperty(string prefix, string id)
        {
            this.prefix = prefix;
            this.id = id;
            this.certificates = new ArrayList();
        }

        /// <summary>
        /// Pobranie wartości z Xml.
        /// </summary>
        private void GetValue()
        {
            // Prefix and Id are taken from the element itself; a missing Id attribute gives an
            // empty string.
            this.prefix = this.element.Prefix;

            XmlAttribute id = this.element.GetAttributeNode("Id");
            this.id = id != null ? id.InnerText : string.Empty;

            // Children are matched by local name only, so any prefix is accepted, and other
            // children such as whitespace or comments are ignored. Entries are appended to
            // whatever the list already holds.
            foreach (XmlNode childNode in this.element.ChildNodes)
            {
                if (childNode.LocalName == "EncapsulatedX509Certificate")
                {
                    this.certificates.Add(new EncapsulatedX509Certificate((XmlElement)childNode));
                }
                else if (childNode.LocalName == "OtherCertificate")
                {
                    this.certificates.Add(new OtherCertificate((XmlElement)childNode));
                }
            }
        }

        /// <summary>
        /// Ładuje zawartość elementu CertificateValues.
        /// </summary>
        public override void LoadXml(XmlElement value)
        {
            // The element is stored before parsing because GetValue reads it from the field; from
            // now on GetXml returns this same element.
            if (value == null) throw new ArgumentNullException();
            this.element = value;
            GetValue();
        }

        /// <summary>
        /// Zwraca element CertificateValues reprezentujący listę enkapsulowanych certyfikatów.
        /// </summary>
        public override XmlElement GetXml()
        {
            XmlElement xmlElement = null;

            // A new element is built only when nothing was loaded and at least one certificate
            // exists. A loaded property returns its stored element, and an empty property that was
            // never loaded returns null.
            if (this.element == null && this.certificates.Count > 0)
            {
                XmlDocument xmlDocument = new XmlDocument();
                // Created in a separate XmlDocument, so a caller must import the result into its
                // own document before appending it there.
                xmlElement = xmlDocument.CreateElement(this.prefix, "CertificateValues", "http://uri.etsi.org/01903/v1.3.2#");

                // Id
                if (!this.id.Equals(string.Empty))
                {
                    // Id and Encoding attributes are unqualified and are written only when
                    // non-empty.
                    XmlAttribute idAttr = xmlDocument.CreateAttribute(string.Empty, "Id", string.Empty);
                    idAttr.Value = this.id;
                    xmlElement.Attributes.Append(idAttr);
                }

                // EncapsulatedX509Certificate or OtherCertificate
                foreach (object certificate in this.certificates)
                {
                    if (certificate is EncapsulatedX509Certificate)
                    {
                        EncapsulatedX509Certificate encapsulatedX509Certificate = (EncapsulatedX509Certificate)certificate;
                        // Each encapsulated certificate becomes a child element carrying its raw
                        // certificate bytes as Base64 text; children follow list order.
                        XmlElement certificateXmlElement = xmlDocument.CreateElement(this.prefix, "EncapsulatedX509Certificate", "http://uri.etsi.org/01903/v1.3.2#");
                        if (!encapsulatedX509Certificate.Id.Equals(string.Empty))
                        {
                            // Id
                            XmlAttribute idAttr = xmlDocument.CreateAttribute(string.Empty, "Id", string.Empty);
                            idAttr.Value = encapsulatedX509Certificate.Id;
                            certificateXmlElement.Attributes.Append(idAttr);
                        }

                        if (!encapsulatedX509Certificate.Encoding.Equals(string.Empty))
                        {
                            // Encoding
                            XmlAttribute encodingAttr = xmlDocument.CreateAttribute(string.Empty, "Encoding", string.Empty);
                            encodingAttr.Value = encapsulatedX509Certificate.Encoding;
                            certificateXmlElement.Attributes.Append(encodingAttr);
                        }

                        // RawData Base64
                        certificateXmlElement.InnerText = Convert.ToBase64String(encapsulatedX509Certificate.Value.RawData);
                        xmlElement.AppendChild(certificateXmlElement);
                    }
                    else
                    {
                        xmlElement.AppendChild((certificate as XMLTimeStamp).Value);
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
        /// Dodaje certyfikat.
        /// </summary>
        /// <param name="certificate">Certyfikat.</param>
        public void AddEncapsulatedX509Certificate(EncapsulatedX509Certificate certificate)
        {
            if (certificate == null) throw new ArgumentNullException();
            // Adding is allowed only before LoadXml, since a loaded property serializes its stored
            // element and an added certificate would never show up in GetXml.
            if (this.element != null) throw new InvalidOperationException();
            this.certificates.Add(certificate);
        }

        /// <summary>
        /// Weryfikuje właściwość (zawsze zwraca true).
        /// </summary>
        public bool Verify()
        {
            bool ret = false;

            try
            {
                ret = true;
            }
            catch
            {
                ret = false;
            }

            return ret;
        }
    }
}
