/*
 * Opens the RSA provider that holds a certificate's private key. It reads the certificate's
 * key-provider property from CryptoAPI in two calls, the first for the size and the second for the
 * data. It then copies the container name, provider name, provider type and key spec, and the
 * password when one is given, into CspParameters and builds an RSACryptoServiceProvider from them.
 * Any failure along the way yields null instead of an exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security;

namespace Cryptography2.CSP
{
    public class RSACSP
    {
        /// <summary>
        /// Sequential layout mirroring the native CRYPT_KEY_PROV_INFO, so PtrToStructure can read
        /// the property buffer; the LPWStr fields become managed strings during the copy.
        /// </summary>
        private struct CRYPT_KEY_PROV_INFO
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwszContainerName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwszProvName;
            public int dwProvType;
            public int dwFlags;
            public int cProvParam;
            public System.IntPtr rgProvParam;
            public int dwKeySpec;
        }

        [DllImport("Crypt32.dll")]
        private static extern bool CertGetCertificateContextProperty(System.IntPtr pCertContext, uint dwPropId, System.IntPtr pvData, ref int pcbData);

        public static RSACryptoServiceProvider GetRSACSP(X509Certificate2 x509, System.IntPtr parentWindowHandle, SecureString password)
        {
            const uint CERT_KEY_PROV_INFO_PROP_ID = 2;            
            int provInfoSize = 0;
            RSACryptoServiceProvider rsaCsp = null;

            try
            {
                // first call of the function allows to get the the buffer size
                if (!CertGetCertificateContextProperty(x509.Handle, CERT_KEY_PROV_INFO_PROP_ID, System.IntPtr.Zero, ref provInfoSize))
                {
                    // The call fails when the certificate carries no key-provider property, and
                    // the catch turns that into null.
                    throw new System.InvalidOperationException();
                }

                // allocate the buffer
                System.IntPtr pProvInfo = Marshal.AllocHGlobal(provInfoSize);

                CRYPT_KEY_PROV_INFO keyProvInfo;
                try
                {
                    // second call of the function actually get the key
                    if (!CertGetCertificateContextProperty(x509.Handle, CERT_KEY_PROV_INFO_PROP_ID, pProvInfo, ref provInfoSize))
                    {
                        throw new System.InvalidOperationException();
                    }

                    // create a managed structure
                    keyProvInfo = (CRYPT_KEY_PROV_INFO)Marshal.PtrToStructure(pProvInfo, typeof(CRYPT_KEY_PROV_INFO));
                }
                finally
                {
                    // Freed in finally so the buffer is released even when the second call throws;
                    // keyProvInfo already holds managed copies of the strings, so it stays usable
                    // afterwards.
                    Marshal.FreeHGlobal(pProvInfo);
                }

                var cp = new CspParameters();
                // Owner window for any prompt the provider shows while the key is opened.
                cp.ParentWindowHandle = parentWindowHandle;
                // A given password or PIN opens the key without a prompt; it takes the owner window's place.
                if (password != null)
                    cp.KeyPassword = password;
                cp.KeyContainerName = keyProvInfo.pwszContainerName;
                cp.ProviderName = keyProvInfo.pwszProvName;
                cp.ProviderType = keyProvInfo.dwProvType;
                cp.KeyNumber = keyProvInfo.dwKeySpec;
                rsaCsp = new RSACryptoServiceProvider(cp);
            }
            catch
            {
               // Every failure ends here, including a provider or container that cannot be opened;
               // callers must check for null.
               rsaCsp = null;
            }
            return rsaCsp;
        }

    }
}
