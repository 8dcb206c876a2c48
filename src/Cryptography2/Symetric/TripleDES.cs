/*
 * Runs a whole byte array through Triple DES with two static helpers. Each helper writes into a
 * CryptoStream over a MemoryStream and returns the bytes collected. Encrypt and Decrypt undo each
 * other only when given the same key and IV. Both turn any failure into a null return instead of
 * throwing.
 */
namespace Cryptography2.Symetric
{
    using System;
    using System.Security.Cryptography;
    using System.IO;

    /// <summary>
    /// Triple Dat Algorytm
    /// </summary>
    public class TripleDES
    {
        /// <summary>
        /// Algorytm szyfrowania
        /// </summary>
        /// <param name="data"></param>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        /// <returns></returns>
        public static byte[] Encrypt(byte[] data, byte[] key, byte[] iv)
        {
            try
            {
                // The provider keeps its default CBC mode and PKCS7 padding, so key must be 16 or
                // 24 bytes and iv 8 bytes; any other size throws and ends in null.
                TripleDESCryptoServiceProvider tripleDESProvider = new TripleDESCryptoServiceProvider();

                MemoryStream memory = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memory,
                        tripleDESProvider.CreateEncryptor(key, iv),
                        CryptoStreamMode.Write);
                
                cryptoStream.Write(data, 0, data.Length);
                // Writes the padded last block, which would otherwise stay buffered; PKCS7 always
                // pads, so 5 input bytes give 8 and 8 give 16.
                cryptoStream.FlushFinalBlock();

                return memory.ToArray();
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Algorytm deszyfracji
        /// </summary>
        /// <param name="data"></param>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        /// <returns></returns>
        public static byte[] Decrypt(byte[] data, byte[] key, byte[] iv)
        {
            try
            {
                TripleDESCryptoServiceProvider tripleDESProvider = new TripleDESCryptoServiceProvider();

                MemoryStream memory = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memory,
                        tripleDESProvider.CreateDecryptor(key, iv),
                        CryptoStreamMode.Write);

                cryptoStream.Write(data, 0, data.Length);
                // A wrong key or damaged data usually fails the padding check here; the
                // CryptographicException that follows is turned into null.
                cryptoStream.FlushFinalBlock();

                return memory.ToArray();
            }
            catch (Exception ex)
            {
                return null;
            }
        }

    }
}
