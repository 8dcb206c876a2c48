/*
 * Copies one entry of a native CRL into managed form: the revoked certificate's serial number as
 * hex text and its revocation time in UTC. Extensions are not copied. Only their count and the
 * native array pointer are kept, and they are decoded into X509Extension objects on every read of
 * Extensions, so the native CRL memory must stay valid for as long as Extensions is read.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;

namespace Cryptography2.CRLs
{
    /// <summary>
    /// Reprezentuje pojedynczy element na liście CRL
    /// </summary>
    /// <remarks>
    ///  Parametr <code>RevokedCertificateList</code> SEQUENCE zawiera pozycje dla każdego unieważnionego
    ///  certyfikatu
    ///  
    /// RFC 3280: http://www.ietf.org/rfc/rfc3280.txt
    /// </remarks>
    public class X509CRLEntry
    {
        #region Variable

        /// <summary>
        /// Holds the bytes in reverse order as lowercase hex pairs separated by single spaces.
        /// </summary>
        private string serialNumber = string.Empty;
        private DateTime revocationDate;
        private int cExtension;
        private System.IntPtr rgExtension;

        #endregion

        #region Public property

        /// <summary>
        /// Serial number of the revoked certificate
        /// </summary>
        public String SerialNumber
        {
            get
            {
                return serialNumber;
            }
        }


        /// <summary>
        /// Returns revocation date of the revoked certificate
        /// </summary>
        public DateTime RevocationDate
        {
            get
            {
                return revocationDate;
            }
        }


        /// <summary>
        /// Provides access to X509CRLEntry extensions
        /// </summary>
        public X509ExtensionCollection Extensions
        {
            get
            {
                X509ExtensionCollection collection = new X509ExtensionCollection();
                Type ext = typeof(CRL.CERT_EXTENSION);
                // Stride between array elements: the size of CERT_EXTENSION, 16 in a 32-bit
                // process and 32 in a 64-bit one.
                int extSize = Marshal.SizeOf(ext);
                IntPtr hpExt = rgExtension;

                for (int i = 0; i < cExtension; i++)
                {
                    CRL.CERT_EXTENSION certExt = (CRL.CERT_EXTENSION)Marshal.PtrToStructure(hpExt, ext);

                    // Each extension's value bytes are copied out, so the X509Extension does not
                    // point into native memory.
                    byte[] rawData = new byte[certExt.Value.cbData];
                    Marshal.Copy(certExt.Value.pbData, rawData, 0, certExt.Value.cbData);

                    X509Extension pkixExt = new X509Extension(certExt.pszObjId, rawData, certExt.fCritical);

                    collection.Add(pkixExt);
                    hpExt = new IntPtr(hpExt.ToInt64() + extSize);
                }

                return collection;
            }
        }



        #endregion

        #region Constructor

        /// <summary>
        /// Tworzy instancje klasy X509CRLEntry
        /// </summary>
        /// <param name="crlEntry">Struktura CRL_ENTRY pobrana z CRL</param>
        public X509CRLEntry(IntPtr crlEntry)
        {
            Type entryType = typeof(CRL.CRL_ENTRY);
            CRL.CRL_ENTRY entry = (CRL.CRL_ENTRY)Marshal.PtrToStructure(crlEntry, entryType);

            // Serial number
            byte[] serialBytes = new byte[entry.SerialNumber.cbData];

            Marshal.Copy(entry.SerialNumber.pbData, serialBytes, 0, serialBytes.Length);

            // CryptoAPI stores integer blobs least significant byte first, so the bytes are read
            // backwards; for example, bytes 34 12 become "12 34".
            for (int i = serialBytes.Length - 1; i >= 0; i--)
                serialNumber += String.Format("{0:x2} ", serialBytes[i]);

            // Trim drops the space after the last pair; an empty serial gives an empty string.
            serialNumber = serialNumber.ToLower().Trim();

            // Revocation date
            // The low word is cast to uint so its top bit is not sign-extended into the high word.
            long hFT = (((long)entry.RevocationDate.dwHighDateTime) << 32) + (uint)entry.RevocationDate.dwLowDateTime;
            // FromFileTimeUtc reads the value as 100-nanosecond intervals since 1601 UTC and
            // returns a DateTime of kind Utc.
            revocationDate = DateTime.FromFileTimeUtc(hFT);

            // Extensions
            cExtension = entry.cExtension;
            // Only the pointer is kept; Extensions reads the native array later.
            rgExtension = entry.rgExtension;
        }

        #endregion

    }
}
