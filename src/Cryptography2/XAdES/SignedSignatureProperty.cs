#if FW2
using System.Xml;

namespace Cryptography2.XAdES
{
	/// <summary>
	/// Summary description for SignedSignatureProperty.
	/// </summary>
	public abstract class SignedSignatureProperty
	{
		public abstract void LoadXml(XmlElement value);
		public abstract XmlElement GetXml();
	}
}
#endif
