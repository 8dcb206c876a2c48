/*
 * Keeps EncapsulatedX509Certificate items in an ArrayList behind ICollection, with a factory for a
 * read-only view and an enumerator that walks the same list the collection holds.
 */
namespace Cryptography2.XAdES
{
	using System;
	using System.Collections;
	using Cryptography2.Certificates;

	public class EncapsulatedX509CertificateCollection : ICollection
	{				
		private ArrayList certificates; 

		/// <summary>
		/// The result wraps the source list without copying it, so later Adds on the source show
		/// through, while Add on the wrapper throws.
		/// </summary>
		public static EncapsulatedX509CertificateCollection ReadOnly(EncapsulatedX509CertificateCollection certificates)
		{
			EncapsulatedX509CertificateCollection readOnlyCertificates = new EncapsulatedX509CertificateCollection();
			if(certificates.certificates != null)
			{
				readOnlyCertificates.certificates = ArrayList.ReadOnly(certificates.certificates);
			}
			else
			{
				readOnlyCertificates.certificates = ArrayList.ReadOnly(new ArrayList());
			}
			return readOnlyCertificates;
		}

		public EncapsulatedX509CertificateCollection()
		{
			certificates = new ArrayList();
		}

		public virtual int Add(EncapsulatedX509Certificate certificate)
		{
			return certificates.Add(certificate);
		}

		public object this[int index]
		{
			get
			{
				return certificates[index];
			}
			set
			{
				certificates[index] = value;
			}
		}
		
		/// <summary>
		/// Each item is cast to EncapsulatedX509Certificate, so an object of another type stored
		/// through the indexer setter makes this throw.
		/// </summary>
		public virtual void CopyTo(Array certificates, int index)
		{
			foreach(EncapsulatedX509Certificate certificate in this.certificates)
			{
				certificates.SetValue(certificate, index);
				++index;
			}
		}

        public virtual IEnumerator GetEnumerator()
		{
			return new Enumerator(certificates);
		}

		public virtual bool IsSynchronized 
		{
			get
			{
				return false;
			}
		}

		public virtual object SyncRoot 
		{
			get	
			{
				return this;
			}
		}

		public virtual int Count
		{
			get
			{
				return certificates.Count;
			}
		}

        public class Enumerator : IEnumerator
		{
            private ArrayList certificates;
			private int Cursor;

			public Enumerator(ArrayList certificates)
			{
				this.certificates = certificates;
				Cursor            = -1;
			}
			void IEnumerator.Reset()
			{
				this.Cursor = -1;
			}
			/// <summary>
			/// Cursor stops at Count, so calls past the end keep returning false; on an empty list
			/// the first call moves -1 to 0 and returns false.
			/// </summary>
			bool IEnumerator.MoveNext()
			{
				if(Cursor < this.certificates.Count)
				{
					Cursor ++;
				}
				return (Cursor != this.certificates.Count);
			}
			object IEnumerator.Current 
			{
				get
				{
					// Reading Current before the first MoveNext or after the last one throws.
					if(Cursor < 0 || Cursor == this.certificates.Count)
					{
						throw new InvalidOperationException();
					}	
					return this.certificates[Cursor];
				}
			}
		}
	}
}
