using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography;
using System.IO;

namespace Cryptography2.Certificates
{
    public class X500CertificateName
    {
        X500DistinguishedName distinguishedName;

        private string X509Name(string x509Name)
        {
            string name = x509Name.Replace("OID.2.5.4.65", "Pseudonim").Replace("OID.2.5.4.5", "Numer seryjny");
            string tmp = string.Empty;
            string displayName = string.Empty;
            try
            {
                int index = name.IndexOf("2.5.4.16=#", 0);
                if (index > -1)
                {
                    index += "2.5.4.16=#".Length;
                    MemoryStream mem = new MemoryStream();
                    try
                    {
                        while (true)//finded location of utf8-string
                        {
                            // Reads two hex digits per byte at an offset of twice the bytes read
                            // so far. The loop ends only when Substring runs past the string or
                            // Parse rejects the text. For example, "#0C03414243, CN=x" yields the
                            // bytes 0C 03 41 42 43, and then ", " fails to parse. tmp then holds
                            // exactly the consumed hex, "0C03414243".
                            string value = name.Substring(index + ((int)mem.Position * 2), 2);
                            mem.WriteByte((byte)Int32.Parse(value, System.Globalization.NumberStyles.HexNumber));
                            tmp += value;
                        }
                    }
                    catch { }
                    // Parses the collected bytes from the start: leading Sequence tags are stepped
                    // over by decoding their length headers, and then the next element's length is
                    // decoded.
                    mem.Position = 0;
                    while (mem.Position < mem.Length)
                    {
                        long length = 0;
                        int c = 0;
                        byte b = (byte)mem.ReadByte();
                        while (b == (byte)ASN.ASNProcessor.DataTypes.Sequence)
                        {
                            c = ASN.ASNProcessor.DataLengthDecode(mem, ref length);
                            b = (byte)mem.ReadByte();
                        }
                        c = ASN.ASNProcessor.DataLengthDecode(mem, ref length);
                        if (c > 0)
                        {
                            byte[] utf8 = new byte[c + length + 1];
                            mem.Position = mem.Position - 1 - length;
                            for (int i = 0; i < utf8.Length; i++)
                                utf8[i] = (byte)mem.ReadByte();
                            // Each decoded piece is appended after a space; the leading space is
                            // removed by Trim when the hex is replaced.
                            displayName = string.Format("{0} {1}", displayName, ASN.ASNProcessor.Utf8StringDecode(utf8));
                        }
                        else
                        {
                            // A non-positive result from DataLengthDecode discards everything
                            // decoded so far and stops parsing.
                            displayName = string.Empty;//base data structure corrupt
                            break;
                        }
                    }
                }
            }
            catch
            {
                // Any exception while decoding also empties displayName. Because tmp may already
                // be filled, the hex text is then replaced by an empty string.
                displayName = string.Empty;//base data structure corrupt
            }
            // tmp is empty when there was no hex value, and then only the label renames apply.
            if (tmp != string.Empty)
                name = name.Replace(string.Format("#{0}", tmp), displayName.Trim());
            name = name.Replace("OID.2.5.4.16", "Adres");
            return name;
        }

        /// <summary>
        /// The reference is stored as given; a null argument makes every member below throw
        /// NullReferenceException.
        /// </summary>
        public X500CertificateName(X500DistinguishedName distinguishedName)
        {
            this.distinguishedName = distinguishedName;
        }

        public string OrdinaryName
        {
            get
            {
                return distinguishedName.Name;
            }
        }

        public string Name
        {
            get
            {
                return X509Name(distinguishedName.Name);
            }
        }

        public Oid Oid
        {
            get
            {
                return distinguishedName.Oid;
            }
        }

        public byte[] RawData
        {
            get
            {
                return distinguishedName.RawData;
            }
        }

        /// <summary>
        /// Applies the same rewriting to each line when multiline is true.
        /// </summary>
        public string Format(bool multiline)
        {
            return X509Name(distinguishedName.Format(multiline));
        }
    }
}
