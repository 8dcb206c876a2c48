using System;
using System.Collections;
 
namespace Cryptography2.CRLs
{
	/// <summary>
	/// Collection of CRL objects.
	/// </summary>
	public class CRLCollection : ICollection
	{ 
		#region Private Members
		
		private ArrayList crls;

		#endregion Private Members
		
		#region Public Static Functions

		/// <summary>
		/// Generates a read only version of a given collection.  
		/// </summary>
		public static CRLCollection ReadOnly(CRLCollection collection)
		{
			CRLCollection ro = new CRLCollection();
			if (collection.crls != null)
			{
				ro.crls = ArrayList.ReadOnly(collection.crls);
			}
			else
			{
				ro.crls = ArrayList.ReadOnly(new  ArrayList());
			}
			return ro;
		}
		#endregion Public Static Functions

		#region Public Constructors

		/// <summary>
		/// Creates a new instance of a CRLCollection;
		/// </summary>
		public CRLCollection()
		{
			crls = new ArrayList();
		}
 
		#endregion Public Constructors

		#region Public Methods

		/// <summary>
		/// Adds a new CRL object at end of the CRLCollection
		/// </summary> 
		public virtual int Add(CRL crl)
		{
			return crls.Add(crl);
		}

		/// <summary>
		/// Gets a CRL by index from the CRLCollection
		/// </summary> 
		public object this[int index]
		{
			get
			{
				return crls[index]; 
			}
			set
			{
				crls[index] = value; 
			}
		}
 
		/// <summary>
		/// Copy the collection to an array
		/// </summary>
		public virtual void CopyTo(Array crls, int index)
		{
			foreach(CRL crl in this.crls)
			{
				crls.SetValue(crl,index);
				index++;
			}
		}
		/// <summary>
		/// Gets an enumerator
		/// </summary>
		public virtual IEnumerator GetEnumerator()
		{
			return new CRLCollection.Enumerator(crls);
		}

		// Is thread safe
		/// <summary>
		/// Indicates if the collection is thread safe, currently is not.
		/// </summary>
		public virtual bool IsSynchronized 
		{
			get { return false; }
		}

		// Is synchronized root
		/// <summary>
		/// Indicates the collection object
		/// </summary>
		public virtual object SyncRoot 
		{
			get { return this; }
		}

		/// <summary>
		/// Gets the number of elements in the collection
		/// </summary>
		public virtual int Count 
		{
			get { return crls.Count; }
		}

		#endregion Public Methods
		
		#region Enumerator 

		/// <summary>
		/// Enumerator for the CRL collection
		/// </summary>
		public class Enumerator : IEnumerator
		{
			#region Private Members
			
			// Enumerated collection
			private ArrayList crls;
			// Cursor
			private int Cursor;

			#endregion Private Members
			
			#region Public Constructors

			/// <summary>
			/// Creates a new instance of an Enumerator
			/// </summary>
			public Enumerator(ArrayList crls)
			{
				this.crls = crls;
				Cursor = -1;
			}

			#endregion Public Constructors

			#region Public Methods

			/// <summary>
			/// Positions before the first member of the enumerator
			/// </summary>
			void IEnumerator.Reset()
			{
				Cursor = -1;
			}

			/// <summary>
			/// Moves to the next position
			/// </summary>
			bool IEnumerator.MoveNext()
			{
				if(Cursor < crls.Count)
				{
					Cursor ++;
				}
				return Cursor != crls.Count;
			}

			/// <summary>
			/// Gets the value of the current cursor (CRL)
			/// </summary>
			object IEnumerator.Current 
			{
				get 
				{
					// If the cursor is out of bounds, throw exception
					if(Cursor < 0 || Cursor == crls.Count)
					{
						throw new InvalidOperationException();
					}

					return crls[Cursor];
				}
			}

			#endregion Public Methods
		}

		#endregion Enumerator
	}
}
