/*
 * Holds an XML element exactly as given, null included, and returns it unchanged through Value.
 */
namespace Cryptography2.XAdES
{
	using System.Xml;

	public class OtherCertificate
	{		
		private XmlElement value;

        public XmlElement Value
		{
			get
			{
				return value;
			}
		}

        public OtherCertificate(XmlElement value)
		{
			this.value = value;
		}
	}
}
