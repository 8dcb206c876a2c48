/*
 * Wraps an XML time stamp element, which GetXml appends unchanged.
 */
namespace Cryptography2.XAdES
{
	using System.Xml;

	public class XMLTimeStamp
	{
		private XmlElement value;

		public XmlElement Value
		{
			get { return this.value; }
		}

		public XMLTimeStamp(XmlElement value)
		{
			this.value = value;
		}
	}
}
