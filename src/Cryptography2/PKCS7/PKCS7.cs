/*
 * Signs a byte array into an attached PKCS #7 message by calling CryptSignMessage in crypt32.dll,
 * then loads the encoded bytes into a SignedCms; Verify reads the content and signer certificate
 * back out of a SignedCms and checks its signature. Sign copies a native CRYPT_SIGN_MESSAGE_PARA,
 * the data and a pointer array into unmanaged memory. It calls the native function twice: first to
 * learn the output size, then to fill a buffer of that size. Both methods report their outcome as
 * a Boolean and turn exceptions into false rather than throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;


namespace Cryptography2.PKCS7
{    
    public class PKCS7
    {
        // Constants for the CryptSignMessage function.
        private const uint X509_ASN_ENCODING = 0x00000001;
        /// <summary>
        /// ORed with X509_ASN_ENCODING into dwMsgEncodingType, giving 0x00010001.
        /// </summary>
        private const uint PKCS_7_ASN_ENCODING = 0x00010000;

        /// <summary>
        /// Mirrors the native blob as a byte count and a pointer; C# structs default to sequential
        /// layout, which Marshal.StructureToPtr relies on here.
        /// </summary>
        private struct CRYPTOAPI_BLOB
        {
            public uint cbData;
            public IntPtr pbData;
        }

        private struct CRYPT_ALGORITHM_IDENTIFIER
        {
            /// <summary>
            /// Holds the address of an ANSI string containing an algorithm OID.
            /// </summary>
            public IntPtr pszObjId;
            public CRYPTOAPI_BLOB Parameters;
        }

        /// <summary>
        /// Field order and types must match the native structure exactly, because it is copied
        /// field by field into unmanaged memory and cbSize is taken from its marshaled size.
        /// </summary>
        private struct CRYPT_SIGN_MESSAGE_PARA
        {
            public uint cbSize;
            public uint dwMsgEncodingType;
            public IntPtr pSigningCert;
            public CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
            public IntPtr pvHashAuxInfo;
            public uint cMsgCert;
            public IntPtr rgpMsgCert;
            public uint cMsgCrl;
            public IntPtr rgpMsgCrl;
            public uint cAuthAttr;
            public IntPtr rgAuthAttr;
            public uint cUnauthAttr;
            public IntPtr rgUnauthAttr;
            public uint dwFlags;
            public uint dwInnerContentType;
            public CRYPT_ALGORITHM_IDENTIFIER HashEncryptionAlgorithm;
            public IntPtr pvHashEncryptionAuxInfo;
        }

        // Signs the message and returns the signed message in a PKCS #7 block.
        [DllImport("crypt32.dll", SetLastError = true,
         CallingConvention = CallingConvention.StdCall)]
        private static extern int CryptSignMessage
            ( IntPtr pSignPara, int fDetachedSignature,
             uint cToBeSigned, IntPtr rgpbToBeSigned, uint[] rgcbToBeSigned,
             byte[] pbSignedBlob, ref int pcbSignedBlob);

        // Sign data and return the attached Signed Cms
        public static Boolean Sign(X509Certificate2 x509, byte [] data, String hashAlgorithmOid, ref SignedCms cms)
        {
            try
            {
                bool success = true;

                // Initialize the CRYPT_SIGN_MESSAGE_PARA structure.
                CRYPT_SIGN_MESSAGE_PARA cryptSignMessagePara = new CRYPT_SIGN_MESSAGE_PARA();
                // The native side uses cbSize to tell how large the structure it receives is.
                cryptSignMessagePara.cbSize = (uint)Marshal.SizeOf(typeof(CRYPT_SIGN_MESSAGE_PARA));
                cryptSignMessagePara.dwMsgEncodingType = PKCS_7_ASN_ENCODING | X509_ASN_ENCODING;
                // Handle is the native certificate context of the signer; its private key must be
                // usable for signing to succeed.
                cryptSignMessagePara.pSigningCert = x509.Handle;
                // Copies the OID into unmanaged ANSI memory, which is later released with
                // FreeHGlobal to match this allocator.
                cryptSignMessagePara.HashAlgorithm.pszObjId = Marshal.StringToHGlobalAnsi(hashAlgorithmOid);
                cryptSignMessagePara.HashAlgorithm.Parameters.cbData = 0;
                cryptSignMessagePara.HashAlgorithm.Parameters.pbData = IntPtr.Zero;
                cryptSignMessagePara.pvHashAuxInfo = IntPtr.Zero;
                cryptSignMessagePara.cMsgCrl = 0;
                cryptSignMessagePara.rgpMsgCrl = IntPtr.Zero;
                cryptSignMessagePara.cAuthAttr = 0;
                cryptSignMessagePara.rgAuthAttr = IntPtr.Zero;
                cryptSignMessagePara.cUnauthAttr = 0;
                cryptSignMessagePara.rgAuthAttr = IntPtr.Zero;
                cryptSignMessagePara.dwFlags = 0;
                cryptSignMessagePara.rgAuthAttr = IntPtr.Zero;
                cryptSignMessagePara.dwInnerContentType = 0;
                cryptSignMessagePara.pvHashEncryptionAuxInfo = IntPtr.Zero;
                // A one-element array holding the certificate context pointer, so the signer
                // certificate travels inside the message where Verify can find it.
                cryptSignMessagePara.rgpMsgCert = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(System.IntPtr)));
                Marshal.StructureToPtr(x509.Handle, cryptSignMessagePara.rgpMsgCert, false);
                cryptSignMessagePara.cMsgCert = 1;

                // Allocate memory for the message.
                IntPtr memoryBlob = Marshal.AllocCoTaskMem(data.Length + 1);
                // The single pointer in memoryBlobArray and the single size in blobSizes describe
                // this buffer, which is why cToBeSigned is 1.
                Marshal.Copy(data, 0, memoryBlob, data.Length);

                // Allocate memory and set the array of pointers.
                IntPtr memoryBlobArray = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(System.IntPtr)));
                Marshal.WriteIntPtr(memoryBlobArray, memoryBlob);

                // Pinned the array of blob sizes.
                uint[] blobSizes = { (uint)data.Length };

                // Get size of the encoded message.
                int cbSignedMessageBlob = 0;
                IntPtr messagePara = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(CRYPT_SIGN_MESSAGE_PARA)));
                Marshal.StructureToPtr(cryptSignMessagePara, messagePara, false);
                // With a null output buffer the call only writes the required size into
                // cbSignedMessageBlob; fDetachedSignature 0 embeds the content in the message.
                if (CryptSignMessage(messagePara, 0, 1, memoryBlobArray,
                 blobSizes, null, ref cbSignedMessageBlob) == 0)
                {
                    // On failure the size stays 0, so the buffer allocated next is empty.
                    success = false;
                }

                // Allocate a buffer for the encoded message.
                byte[] encodedMessageBlob = new byte[cbSignedMessageBlob];

                // Encode an attached signature PKCS #7 message.
                if (CryptSignMessage(messagePara, 0, 1, memoryBlobArray,
                 blobSizes, encodedMessageBlob, ref cbSignedMessageBlob) == 0)
                {
                    success = false;

                }

                // Each buffer is freed with the allocator that created it, after both native calls
                // have finished reading them.
                Marshal.FreeCoTaskMem(memoryBlob);
                Marshal.FreeCoTaskMem(memoryBlobArray);
                Marshal.FreeCoTaskMem(messagePara);
                Marshal.FreeCoTaskMem(cryptSignMessagePara.rgpMsgCert);
                Marshal.FreeHGlobal(cryptSignMessagePara.HashAlgorithm.pszObjId);

                // the second call gives the length it wrote
                Array.Resize(ref encodedMessageBlob, cbSignedMessageBlob);
                cms = new SignedCms();
                // Decode parses the DER bytes; if they cannot be parsed it throws, the catch
                // returns false, and the caller's cms is not replaced.
                cms.Decode(encodedMessageBlob);

                return success;
            }
            catch (Exception)
            {
                return false;
            }

        }
        /// <summary>
        /// Takes the embedded content and, when the message carries certificates, the first
        /// signer's certificate, then checks signatures only; status and the return value both end
        /// up true only when the check passes.
        /// </summary>
        public static Boolean Verify(SignedCms cms, ref byte[] content, ref X509Certificate2 x509, ref bool status)
        {
            try
            {
                status = false;
                content = cms.ContentInfo.Content;

                // Check for attached certificates
                if (cms.Certificates.Count > 0)
                {
                    x509 = cms.SignerInfos[0].Certificate; // the signer's: Mono's SignedCms.Encode sorts the certificates (DER), the signer's may not stay first
                }

                try
                {
                    // Check signature validity
                    cms.CheckSignature(true);
                    status = true;
                }
                catch (Exception)
                {
                    status = false;
                    return status;
                }

                return status;

            }
            catch (Exception)
            {
                // Reached if reading the content or signer information throws, for example on a
                // message with no signers while certificates are present.
                return false;
            }
        }
    }
}
