/*
 * Classifies a certificate into an X509Type value and a Polish display label. GetX509Type decodes
 * the certificate through CryptoAPI to read its basic constraints and extended key usage, which
 * give the not-qualified, CA or time-stamping type. It then builds a chain without revocation
 * checking. If the chain has none of three failure statuses, it compares the subject key
 * identifier extension of the last chain element against two fixed byte arrays. A match moves the
 * type to its qualified counterpart. The result is computed once in the constructor and stored.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Collections;

namespace Cryptography2.Certificates
{
    public class X509CertificateType
    {
        #region definicje API
        #region structury
        /// <summary>
        /// Read-only mirror of the native certificate context, filled with Marshal.PtrToStructure;
        /// the field order must match the native one.
        /// </summary>
        public struct CERT_CONTEXT
        {
            public uint dwCertEncodingType;
            // ReSharper disable InconsistentNaming
            public IntPtr pbCertEncoded;
            public uint cbCertEncoded;
            public IntPtr pCertInfo;
            public IntPtr hCertStore;
            // ReSharper restore InconsistentNaming
        }
        /// <summary>
        /// Field order matches the native structure so that cExtension and rgExtension are read at
        /// the right offsets.
        /// </summary>
        public struct CERT_INFO
        {
            public uint dwVersion;
            public CRYPTOAPI_BLOB SerialNumber;
            public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
            public CRYPTOAPI_BLOB Issuer;
            public System.Runtime.InteropServices.ComTypes.FILETIME NotBefore;
            public System.Runtime.InteropServices.ComTypes.FILETIME NotAfter;
            public CRYPTOAPI_BLOB Subject;
            public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
            public CRYPT_BIT_BLOB IssuerUniqueId;
            public CRYPT_BIT_BLOB SubjectUniqueId;
            public uint cExtension;
            public IntPtr rgExtension;
        }
        public struct CRYPT_BIT_BLOB
        {
            public uint cbData;
            public IntPtr pbData;
            public uint cUnusedBits;
        }
        /// <summary>
        /// pszObjId is copied into a managed string when the structure is read; fCritical marshals
        /// as a 4-byte BOOL.
        /// </summary>
        public struct CERT_EXTENSION
        {
            public string pszObjId;
            public bool fCritical;
            public CRYPTOAPI_BLOB Value;
        }
        public struct CRYPT_ALGORITHM_IDENTIFIER
        {
            public IntPtr pszObjId;
            public CRYPTOAPI_BLOB Parameters;
        }

        public struct CERT_PUBLIC_KEY_INFO
        {
            public CRYPT_ALGORITHM_IDENTIFIER Algorithm;
            public CRYPT_BIT_BLOB PublicKey;
        }
        /// <summary>
        /// cbData is an int so it can size a managed array and be passed directly to Marshal.Copy.
        /// </summary>
        public struct CRYPTOAPI_BLOB
        {
            public int cbData;
            public IntPtr pbData;
        }
        #endregion
        #region importy

        /// <summary>
        /// Returns a pointer to the matching entry inside the extension array, or IntPtr.Zero when
        /// the OID is absent.
        /// </summary>
        [DllImport("Crypt32.dll")]
        static extern IntPtr CertFindExtension(string pszObjId, uint cExtensions, IntPtr rgExtensions);

        /// <summary>
        /// Decodes encoded certificate bytes into a new native context, which must be released with
        /// CertFreeCertificateContext.
        /// </summary>
        [DllImport("Crypt32.dll")]
        static extern IntPtr CertCreateCertificateContext(uint dwCertEncodingType, byte[] pbCertEncoded, int cbCertEncoded);

        [DllImport("Crypt32.dll")]
        static extern bool CertFreeCertificateContext(IntPtr pCertContext);
        #endregion
        #endregion

        /// <summary>
        /// Set once by the constructor; both properties read it.
        /// </summary>
        X509Type value;
        #region prywatne
        /// <summary>
        /// The type starts as NotQualified and becomes NotQualifiedCA when the CA flag is set. It
        /// becomes NotQualifiedTSA when the time-stamping usage is present, which overrides CA. The
        /// qualified variant is then reached by subtracting one from the enum value. Example: a CA
        /// certificate whose chain ends at a matching root gives NotQualifiedCA - 1.
        /// </summary>
        X509Type GetX509Type(X509Certificate2 x509)
        {
            byte[] KeyId1 = new byte[]{ 4, 20, 217, 174, 235, 243, 144, 169, 214, 34, 77, 91, 64, 
                                        154, 212, 180, 122, 84, 109, 253, 247, 164 };
            byte[] KeyId2 = new byte[]{ 4, 20, 89, 52, 12, 251, 125, 231, 69, 1, 111, 201, 112,
                                        150, 194, 78, 6, 248, 15, 129, 67, 246 };
            ArrayList qualifiedRootKeyIds = new ArrayList();
            qualifiedRootKeyIds.Add(KeyId1);
            qualifiedRootKeyIds.Add(KeyId2);
            bool chainIsBuild = true;
            X509Type type = X509Type.NotQualified;
            bool qualifiedRoot = false;
            // A native context is created from RawData only to reach the extension array; it is
            // released before the chain is built.
            IntPtr hCertContext = CertCreateCertificateContext(1, x509.RawData, x509.RawData.Length);
            CERT_CONTEXT pCertContext = (CERT_CONTEXT)Marshal.PtrToStructure(hCertContext, typeof(Cryptography2.Certificates.X509CertificateType.CERT_CONTEXT));
            CERT_INFO pCertInfo = (CERT_INFO)Marshal.PtrToStructure(pCertContext.pCertInfo, typeof(Cryptography2.Certificates.X509CertificateType.CERT_INFO));
            IntPtr pExtension = CertFindExtension("2.5.29.19", pCertInfo.cExtension, pCertInfo.rgExtension);
            if (pExtension != System.IntPtr.Zero)
            {
                System.Type t = typeof(Cryptography2.Certificates.X509CertificateType.CERT_EXTENSION);
                Cryptography2.Certificates.X509CertificateType.CERT_EXTENSION pCertExtension = (Cryptography2.Certificates.X509CertificateType.CERT_EXTENSION)Marshal.PtrToStructure(pExtension, t);
                Byte[] raw = new byte[pCertExtension.Value.cbData];
                // The extension bytes are copied into managed memory before use, because pbData
                // points into the native context.
                Marshal.Copy(pCertExtension.Value.pbData, raw, 0, pCertExtension.Value.cbData);
                X509BasicConstraintsExtension extension = new X509BasicConstraintsExtension(new AsnEncodedData(raw), pCertExtension.fCritical);
                if (extension.CertificateAuthority)
                    type = X509Type.NotQualifiedCA;
            }
            pExtension = System.IntPtr.Zero;
            pExtension = CertFindExtension("2.5.29.37", pCertInfo.cExtension, pCertInfo.rgExtension);
            if (pExtension != System.IntPtr.Zero)
            {
                System.Type t = typeof(Cryptography2.Certificates.X509CertificateType.CERT_EXTENSION);
                Cryptography2.Certificates.X509CertificateType.CERT_EXTENSION pCertExtension = (Cryptography2.Certificates.X509CertificateType.CERT_EXTENSION)Marshal.PtrToStructure(pExtension, t);
                Byte[] raw = new byte[pCertExtension.Value.cbData];
                Marshal.Copy(pCertExtension.Value.pbData, raw, 0, pCertExtension.Value.cbData);
                X509EnhancedKeyUsageExtension extension = new X509EnhancedKeyUsageExtension(new AsnEncodedData(raw), pCertExtension.fCritical);
                // Stops at the first time-stamping purpose found.
                for (int i = 0; i < extension.EnhancedKeyUsages.Count; i++)
                    if (extension.EnhancedKeyUsages[i].Value == "1.3.6.1.5.5.7.3.8")
                    {
                        type = X509Type.NotQualifiedTSA;
                        break;
                    }
            }
            CertFreeCertificateContext(hCertContext);
            // The chain is built with default settings except revocation, which is not checked;
            // the Build result is ignored, and only ChainStatus is inspected.
            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.Build(x509);
            if (chain.ChainStatus.Length > 0)
                foreach (X509ChainStatus status in chain.ChainStatus)
                {
                    // Any one of these three statuses blocks the root check; other statuses, such
                    // as an expired certificate, do not.
                    if (status.Status == X509ChainStatusFlags.PartialChain ||
                       status.Status == X509ChainStatusFlags.NotSignatureValid ||
                       status.Status == X509ChainStatusFlags.UntrustedRoot)
                    {
                        chainIsBuild = false;
                        break;
                    }
                }

            if (chainIsBuild)
            {
                // The last chain element is the top of the built chain, and its raw bytes are
                // decoded the same way as the leaf's.
                hCertContext = CertCreateCertificateContext(1, chain.ChainElements[chain.ChainElements.Count - 1].Certificate.RawData, chain.ChainElements[chain.ChainElements.Count - 1].Certificate.RawData.Length);
                pCertContext = (CERT_CONTEXT)Marshal.PtrToStructure(hCertContext, typeof(Cryptography2.Certificates.X509CertificateType.CERT_CONTEXT));
                pCertInfo = (CERT_INFO)Marshal.PtrToStructure(pCertContext.pCertInfo, typeof(Cryptography2.Certificates.X509CertificateType.CERT_INFO));
                pExtension = System.IntPtr.Zero;
                pExtension = CertFindExtension("2.5.29.14", pCertInfo.cExtension, pCertInfo.rgExtension);
                if (pExtension != System.IntPtr.Zero)
                {
                    System.Type t = typeof(Cryptography2.Certificates.X509CertificateType.CERT_EXTENSION);
                    Cryptography2.Certificates.X509CertificateType.CERT_EXTENSION pCertExtension = (Cryptography2.Certificates.X509CertificateType.CERT_EXTENSION)Marshal.PtrToStructure(pExtension, t);
                    Byte[] raw = new byte[pCertExtension.Value.cbData];
                    Marshal.Copy(pCertExtension.Value.pbData, raw, 0, pCertExtension.Value.cbData);
                    X509SubjectKeyIdentifierExtension extension = new X509SubjectKeyIdentifierExtension(new AsnEncodedData(raw), pCertExtension.fCritical);
                    // Each stored id is compared byte by byte with the extension's RawData at the
                    // same index. A mismatch sets the flag to false and moves on to the next id,
                    // while a full match stops the search with the flag still true. Without this
                    // extension, qualifiedRoot stays false.
                    qualifiedRoot = true;
                    for (int i = 0; i < qualifiedRootKeyIds.Count; i++)
                    {
                        for (int j = 0; j < ((byte[])qualifiedRootKeyIds[i]).Length; j++)
                        {
                            qualifiedRoot = ((byte[])qualifiedRootKeyIds[i])[j] == extension.RawData[j];
                            if (qualifiedRoot == false)
                                break;
                        }
                        if (qualifiedRoot == true)
                            break;
                    }
                }
                CertFreeCertificateContext(hCertContext);
            }
            // Subtracting one turns each NotQualified value into its qualified counterpart, for
            // example NotQualifiedTSA into QualifiedTSA.
            if (qualifiedRoot == true)
                type = type - 1;
            return type;
        }

        /// <summary>
        /// Any value without a case here yields an empty string.
        /// </summary>
        string GetX509TypeFriendlyName(X509Type x509Type)
        {
            string typeName = string.Empty;
            switch (x509Type)
            {
                case X509Type.Qualified:
                    typeName = "Certyfikat kwalifikowany";
                    break;
                case X509Type.NotQualified:
                    typeName = "Certyfikat";
                    break;
                case X509Type.QualifiedCA:
                    typeName = "Certyfikat kwalifikowanego UC";
                    break;
                case X509Type.NotQualifiedCA:
                    typeName = "Certyfikat UC";
                    break;
                case X509Type.QualifiedTSA:
                    typeName = "Certyfikat kwalifikowanego UZC";
                    break;
                case X509Type.NotQualifiedTSA:
                    typeName = "Certyfikat UZC";
                    break;
            }
            return typeName;
        }
        #endregion

        #region publiczne
        /// <summary>
        /// Classification runs eagerly, so constructing the object decodes the certificate and
        /// builds a chain.
        /// </summary>
        public X509CertificateType(X509Certificate2 x509)
        {
            value = GetX509Type(x509);
        }

        public X509Type Value
        {
            get
            {
                return value;
            }
        }

        /// <summary>
        /// The label is recomputed from the stored value on each read.
        /// </summary>
        public string FriendlyName
        {
            get
            {
                return GetX509TypeFriendlyName(value);
            }
        }
        #endregion
    }
}
