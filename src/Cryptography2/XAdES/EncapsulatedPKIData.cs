using System;
using System.Collections;
using System.Security.Cryptography;
using System.Xml;
using Cryptography2.ASN;
using Cryptography2.CRLs;

namespace Cryptography2.XAdES
{
	/// <summary>
	/// Opakowuje enkapsulowaną informację, która była używana w procesie walidacji certyfikatu.
	/// </summary>
	public abstract class EncapsulatedPKIData
	{
		public string Id;
		/// <summary>
		/// Określa atrybut Encoding
		/// </summary>
		public string Encoding;
		/// <summary>
		/// Obiekt tego, co jest zapisane
		/// </summary>
		public object Value;
		public EncapsulatedPKIData()
		{
		}
	}

	/// <summary>
	/// Enkapsulowana lista certyfikatów unieważnionych.
	/// </summary>
	public class EncapsulatedCRLValue : EncapsulatedPKIData
	{
		private string id;
		private string encoding;
		private CRL value;
		/// <summary>
		/// Zwraca identyfikator.
		/// </summary>
		public string Id
		{
			get
			{
				return id;
			}
		}
		/// <summary>
		/// Zwraca atrybut Encoding.
		/// </summary>
		public string Encoding
		{
			get
			{
				return encoding;
			}
		}
		/// <summary>
		/// Zwraca liste certyfikatów unieważnionych.
		/// </summary>
		public CRL Value
		{
			get
			{
				return value;
			}
		}
		public EncapsulatedCRLValue(string id,string encoding,CRL value)
		{
			this.id=id;
			this.encoding=encoding;
			this.value=value;
		}
		public EncapsulatedCRLValue(XmlElement value)
		{
			if(value==null)
			{
				throw new ArgumentNullException();
			}
			XmlAttribute attr=value.GetAttributeNode("Id");
			this.id=(attr==null ? string.Empty : attr.InnerText);
			attr=value.GetAttributeNode("Encoding");
			this.encoding=(attr==null ? string.Empty : attr.InnerText);
			this.value=new CRL(System.Convert.FromBase64String(value.InnerText));
		}
	}

	/// <summary>
	/// Kolekcja obiektów typu EncapsulatedCRLValue.
	/// </summary>
	public class EncapsulatedCRLValueCollection : System.Collections.ICollection, System.Collections.IEnumerable
	{
		private ArrayList crls;
		/// <summary>
		/// Inicjalizuje ReadOnly instancję kolekcji obiektów EncapsulatedCRLValue.
		/// </summary>
		/// <param name="crls"></param>
		/// <returns></returns>
		public static EncapsulatedCRLValueCollection ReadOnly(EncapsulatedCRLValueCollection crls)
		{
			EncapsulatedCRLValueCollection ec=new EncapsulatedCRLValueCollection();
			if(crls.crls!=null)
			{
				ec.crls=ArrayList.ReadOnly(crls.crls);
			}
			else
			{
				ec.crls=ArrayList.ReadOnly(new ArrayList());
			}
			return ec;
		}
		/// <summary>
		/// Inicjalizuje instancję klasy EncapsulatedCRLValueCollection.
		/// </summary>
		public EncapsulatedCRLValueCollection()
		{
			this.crls=new ArrayList();
		}
		/// <summary>
		/// Dodaje obiekt EncapsulatedCRLValue do kolekcji.
		/// </summary>
		/// <param name="crl"></param>
		/// <returns></returns>
		public virtual int Add(EncapsulatedCRLValue crl)
		{
			return crls.Add(crl);
		}
		/// <summary>
		/// Zwraca/ustawia obiekt typu EncapsulatedCRLValue o wskazanym polozeniu.
		/// </summary>
		public object this[int index]
		{
			get
			{
				return this.crls[index];
			}
			set
			{
				this.crls[index]=value;
			}
		}
		/// <summary>
		/// Kopiuje kolekcję obiektów EncapsulatedCRLValue do argumentu crls.
		/// </summary>
		/// <param name="crls"></param>
		/// <param name="index"></param>
		public virtual void CopyTo(Array crls,int index)
		{
			foreach(EncapsulatedCRLValue i in this.crls)
			{
				crls.SetValue(i,index);
				index++;
			}
		}
		/// <summary>
		/// Zwraca wyliczacz dla kolekcji EncapsulatedCRLValueCollection.
		/// </summary>
		/// <returns></returns>
		public virtual IEnumerator GetEnumerator()
		{
			return new Enumerator(this.crls);
		}
		/// <summary>
		/// Zawsze fałsz, kolekcja nie jest synchronizowana.
		/// </summary>
		public virtual bool IsSynchronized
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// Zawsze obiekt kolekcji, kolekcja nie jest synchronizowana.
		/// </summary>
		public virtual object SyncRoot
		{
			get 
			{
				return this;
			}
		}
		/// <summary>
		/// Zwraca liczbe elementów kolekcji.
		/// </summary>
		public virtual int Count
		{
			get
			{
				return this.crls.Count;
			}
		}
		/// <summary>
		/// Wyliczacz kolekcji obiektów EncapsulatedCRLValue.
		/// </summary>
		public class Enumerator : IEnumerator
		{
			private ArrayList crls;
			private int Cursor;
			/// <summary>
			/// Inicjalizuje instancję wyliczacza obiektów EncapsulatedCRLValue.
			/// </summary>
			/// <param name="crls"></param>
			public Enumerator(ArrayList crls)
			{
				this.crls=crls;
				this.Cursor=-1;
			}
			void IEnumerator.Reset()
			{
				Cursor=-1;
			}
			bool IEnumerator.MoveNext()
			{
				if(Cursor<crls.Count)
				{
					Cursor++;
				}
				return !(Cursor==crls.Count);
			}
			object IEnumerator.Current
			{
				get
				{
					if(Cursor<0 || Cursor==crls.Count)
					{
						throw new InvalidOperationException();
					}
					return crls[Cursor];
				}
			}
		}
	}
	
	/// <summary>
	/// Pełna informacja, która była używana w procesie walidacji certyfikatu.
	/// </summary>
	public class EncapsulatedOCSPValue : EncapsulatedPKIData
	{
		private string id;
		private string encoding;
		private object value;
		/// <summary>
		/// Zwraca identyfikator.
		/// </summary>
		public string Id
		{
			get
			{
				return id;
			}
		}
		/// <summary>
		/// Zwraca atrybut Encoding.
		/// </summary>
		public string Encoding
		{
			get
			{
				return encoding;
			}
		}
		/// <summary>
		/// Zwraca odpowiedź OCSP.
		/// </summary>
		public object Value
		{
			get
			{
				return value;
			}
		}
		public EncapsulatedOCSPValue(string id,string encoding,object value)
		{
			this.id=id;
			this.encoding=encoding;
			this.value=value;
		}
		public EncapsulatedOCSPValue(XmlElement value)
		{
			if(value==null)
			{
				throw new ArgumentNullException();
			}
			XmlAttribute attr=value.GetAttributeNode("Id");
			this.id=(attr==null ? string.Empty : attr.InnerText);
			attr=value.GetAttributeNode("Encoding");
			this.encoding=(attr==null ? string.Empty : attr.InnerText);
			this.value=System.Convert.FromBase64String(value.InnerText);
		}
	}
	
	/// <summary>
	/// Zawiera w sobie composite element wszystkich kwalifikowanych właściwości podpisu nieobjętego podpisem.
	/// </summary>
	public class OtherValue
	{
		private XmlElement value;
		public XmlElement Value
		{
			get
			{
				return value;
			}
		}
		public OtherValue(XmlElement value)
		{
			this.value=value;
		}
	}
	
	/// <summary>
	/// Właściwość nieobjęta podpisem (zawsze nieobejmuje całego dokumentu).
	/// </summary>
	public abstract class UnsignedSignatureProperty
	{
		/// <summary>
		/// Pobiera element Xml.
		/// </summary>
		/// <param name="value"></param>
		public abstract void LoadXml(System.Xml.XmlElement value);
		/// <summary>
		/// Zwraca element xml.
		/// </summary>
		/// <returns></returns>
		public abstract System.Xml.XmlElement GetXml();
		public UnsignedSignatureProperty()
		{
		}
	}
}
