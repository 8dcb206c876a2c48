/*
 * Holds the revoked-certificate entries of a CRL in an ArrayList and exposes them through
 * ICollection. Entries are added one at a time and can be reordered in place by serial number or
 * by revocation date, ascending or descending. Each sort key breaks ties with the other key. The
 * nested Enumerator walks the same list the collection owns, not a copy.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;

namespace Cryptography2.CRLs
{
    /// <summary>
    /// Reprezentuje informację o unieważnionych certyfikatów z listy CRL
    /// </summary>
    /// <remarks>
    ///  Parametr <code>RevokedCertificateList</code> SEQUENCE zawiera pozycje dla każdego unieważnionego
    ///  certyfikatu
    ///  
    /// RFC 3280: http://www.ietf.org/rfc/rfc3280.txt
    /// </remarks>
    public class X509CRLEntryCollection : ICollection
    {
        /// <summary>
        /// Backing store shared with every Enumerator; Sort reorders it in place.
        /// </summary>
        private ArrayList entries;

        /// <summary>
        /// Tworzy instancję klasy X509CRLEntryCollection
        /// </summary>
        public X509CRLEntryCollection()
        {
            this.entries = new ArrayList();
        }

        public virtual int Add(X509CRLEntry entry)
        {
            // Returns the zero-based index of the new entry; duplicates are accepted.
            return this.entries.Add(entry);
        }

        public virtual void CopyTo(Array entries, int index)
        {
            // Writes entries in list order starting at index; a target array that is too short
            // makes SetValue throw after the earlier slots were already written.
            foreach (X509CRLEntry entry in this.entries)
            {
                entries.SetValue(entry, index);
                index++;
            }
        }

        public virtual IEnumerator GetEnumerator()
        {
            return new Enumerator(this.entries);
        }

        public virtual bool IsSynchronized
        {
            get { return false; }
        }

        public virtual object SyncRoot
        {
            // The collection itself is the lock object; it takes no locks of its own.
            get { return this; }
        }

        public virtual int Count
        {
            get { return this.entries.Count; }
        }

        /// <summary>
        /// Reads the live ArrayList with no version check, so an Add or Sort during a walk is not
        /// detected.
        /// </summary>
        public class Enumerator : IEnumerator
        {
            private ArrayList entries;
            private int Cursor;

            public Enumerator(ArrayList entries)
            {
                this.entries = entries;
                this.Cursor = -1;
            }

            void IEnumerator.Reset()
            {
                this.Cursor = -1;
            }

            bool IEnumerator.MoveNext()
            {
                // Cursor stops at Count, so further MoveNext calls after the end keep returning
                // false.
                if (this.Cursor < this.entries.Count)
                    this.Cursor++;
                return (this.Cursor != this.entries.Count);
            }

            object IEnumerator.Current
            {
                get
                {
                    // Valid only after a MoveNext that returned true: Cursor is -1 before the
                    // first call and Count after the last one.
                    if ((this.Cursor < 0) || (this.Cursor == this.entries.Count))
                        throw new InvalidOperationException();
                    return this.entries[this.Cursor];
                }
            }
        }

        #region IComparer members

        private class BySerialNumberAscendingComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                // Serial numbers are compared as strings, so the order is textual: "0f" sorts
                // after "01 00" because 'f' follows '1', even though 0x0f is less than 0x0100.
                int ret = ((X509CRLEntry)x).SerialNumber.CompareTo(((X509CRLEntry)y).SerialNumber);

                if (ret == 0)
                    ret = ((X509CRLEntry)x).RevocationDate.CompareTo(((X509CRLEntry)y).RevocationDate);

                return ret;
            }
        }

        private class BySerialNumberDecendingComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                // Same keys as the ascending comparer with x and y swapped.
                int ret = ((X509CRLEntry)y).SerialNumber.CompareTo(((X509CRLEntry)x).SerialNumber);

                if (ret == 0)
                    ret = ((X509CRLEntry)y).RevocationDate.CompareTo(((X509CRLEntry)x).RevocationDate);

                return ret;
            }
        }

        private class ByRevocationDateAscendingComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                // Equal dates fall back to the serial number, so entries revoked at the same
                // instant get a fixed relative order.
                int ret = ((X509CRLEntry)x).RevocationDate.CompareTo(((X509CRLEntry)y).RevocationDate);

                if (ret == 0)
                    ret = ((X509CRLEntry)x).SerialNumber.CompareTo(((X509CRLEntry)y).SerialNumber);

                return ret;
            }
        }

        private class ByRevocationDateDecendingComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                int ret = ((X509CRLEntry)y).RevocationDate.CompareTo(((X509CRLEntry)x).RevocationDate);

                if (ret == 0)
                    ret = ((X509CRLEntry)y).SerialNumber.CompareTo(((X509CRLEntry)x).SerialNumber);

                return ret;
            }
        }

        #endregion

        public void Sort(SortOrder sorting, X509CRLSort key)
        {
            // SortOrder.None matches no case and leaves the order as it is.
            switch (sorting)
            {
                case SortOrder.Ascending:
                    switch (key)
                    {
                        case X509CRLSort.SerialNumber:
                            this.entries.Sort(new BySerialNumberAscendingComparer());
                            break;
                        case X509CRLSort.RevocationDate:
                        // Any key other than SerialNumber sorts by revocation date.
                        default:
                            this.entries.Sort(new ByRevocationDateAscendingComparer());
                            break;                     
                    }
                    break;
                case SortOrder.Descending:
                    switch (key)
                    {
                        case X509CRLSort.SerialNumber:
                            this.entries.Sort(new BySerialNumberDecendingComparer());
                            break;
                        case X509CRLSort.RevocationDate:
                        default:
                            this.entries.Sort(new ByRevocationDateDecendingComparer());
                            break;
                    }
                    break;
            }
        }
    }
}
