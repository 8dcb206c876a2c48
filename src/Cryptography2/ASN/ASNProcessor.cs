/*
 * Builds and reads single ASN.1 tag-length-value elements held in byte arrays. Each decoder takes
 * a whole element whose tag is at index 0. Most decoders locate the content through the length at
 * index 1, using DataLengthBytesCount for the offset or DataLengthDecode for the offset and the
 * declared size. IntegerEncode and OidEncode write a tag and a placeholder length byte to a
 * stream, append the content, then patch index 1 once the content size is known. The supported
 * types are integer, enumerated, object identifier, octet string, boolean, null, text strings,
 * generalized time and bit string. Every member is static and no state is kept between calls.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Cryptography2.ASN
{
    public class ASNProcessor
    {
        /// <summary>
        /// Has no fields; the constructor only allows instantiation, since every member is static.
        /// </summary>
        public ASNProcessor() { }

        #region Data length functions

        /// <summary>
        /// Pobierz ilość bajtów w kodowaniu long
        /// </summary>
        /// <param name="value">Liczba bajtów kodujących długość</param>
        /// <returns></returns>
        public static Int32 DataLengthBytesCount(byte value)
        {
            // Czy kolejny bajt określa długość danych
            Int32 length = 0;
            // A clear high bit means short form: the byte itself is the length, so only one length
            // byte exists (0x05 gives 1).
            if ((value & 0x80) == 0)
            {
                length = 1;
            }
            else
            {
                // Bajt 0x8N i N bajtów podających wartość długości 
                // (0x84 =>5)
                length = (value & 0x7F) + 1;
            }
            return length;
        }

        /// <summary>
        /// Reads the length from the stream's current position and leaves the stream just past it,
        /// setting count to the number of bytes consumed. Example: 0x82 0x01 0x00 gives length 256
        /// and count 3, and 0x05 gives length 5 and count 1.
        /// </summary>
        public static Int32 DataLengthDecode(MemoryStream memoryStream,ref Int64 count)
        {
            // Czy kolejny bajt określa długość danych
            Int32 length = 0;
            byte oneByte = (byte)memoryStream.ReadByte();
            if ((oneByte & 0x80) == 0)
            {
                count = 1;
                length = oneByte;
            }
            else
            {
                // Ilość bajtów podających wartość długości 
                // (0xFF 0x000002 => 2, 0x84 =>4)
                count = (oneByte & 0x7F);
                for (int i = 0; i < count; i++)
                {
                    Int32 nextByte = memoryStream.ReadByte();
                    // ReadByte returns -1 at end of stream. The 0x7FFFFF bound is checked before
                    // each shift, so shifting in eight more bits reaches at most 0x7FFFFFFF and
                    // never turns the Int32 negative.
                    if (nextByte < 0 || length > 0x7FFFFF)
                    {
                        throw new InvalidDataException("Nieprawidłowa długość danych ASN.1");
                    }
                    oneByte = (byte)nextByte;
                    length = (length << 8) | oneByte;
                }
                // Zwrócona liczba bajtów użytych do zakodowania długości
                count++;
            }
            return length;
        }

        /// <summary>
        /// Does the same decoding on a whole element in an array: data[0] is taken as the tag and
        /// the length starts at data[1]. Count is set as in the stream version, so the content
        /// starts at index count + 1.
        /// </summary>
        public static Int32 DataLengthDecode(byte[] data,ref Int64 count)
        {
            // Czy kolejny bajt określa długość danych
            Int32 length = 0;
            if ((data[1] & 0x80) == 0)
            {
                count = 1;
                length = data[1];
            }
            else
            {
                // Ilość bajtów podających wartość długości 
                // (0xFF 0x000002 => 2, 0x84 =>4)
                count = (data[1] & 0x7F);
                // Makes sure every length byte data[2] through data[count+1] lies inside the array
                // before it is read, so a truncated header throws InvalidDataException rather than
                // an index error.
                if (count > data.Length - 2)
                {
                    throw new InvalidDataException("Nieprawidłowa długość danych ASN.1");
                }
                for (int i = 0; i < count; i++)
                {
                    byte oneByte = data[2+i];
                    if (length > 0x7FFFFF)
                    {
                        throw new InvalidDataException("Nieprawidłowa długość danych ASN.1");
                    }
                    length = (length << 8) | oneByte;
                }
                // Zwrócona liczba bajtów użytych do zakodowania długości
                count++;
            }
            return length;
        }

        #endregion

        #region [INTEGER]

        /// <summary>
        /// Tag values as written to byte 0 of an element; Sequence and Set include the constructed
        /// bit 0x20.
        /// </summary>
        public enum DataTypes : byte
        {
            Boolean = 0x01,
            Integer = 0x02,
            BitString = 0x03,
            OctetString = 0x04,
            Null = 0x05,
            ObjectIdentifier = 0x06,
            UTF8String = 0x0C,
            Enumerated = 0x10,
            PrintableString = 0x13,
            BMPString = 0x1E,
            Sequence = 0x30,
            Set = 0x31,            
        }

        /// <summary>
        /// Writes big-endian content of minimal length, skipping leading zero bytes by testing
        /// which shifted values are non-zero. A 0x00 is put first when the top content byte would
        /// have its high bit set, so the value is not read back as negative. Example: 200 gives 02
        /// 02 00 C8, and 256 gives 02 02 01 00.
        /// </summary>
        public static byte[] IntegerEncode(Int64 value)
        {
            MemoryStream stream = new MemoryStream();
            stream.WriteByte((byte)DataTypes.Integer);
            stream.WriteByte(0x00);
            for (int i = 7; i > -1; i--)
            {
                if ((value >> i * 8) != 0)
                {
                    if (stream.Length == 2 && ((value >> i * 8) > 127))
                    {
                        stream.WriteByte(0x00);
                    }
                    stream.WriteByte((byte)(value >> i * 8));
                }
            }
            // For zero the loop writes nothing, so this single byte yields 02 01 00.
            if (stream.Length == 2)
            {
                stream.WriteByte(0x00); // zero: one content byte
            }
            byte[] result = new byte[stream.Length];
            stream.Position = 0;
            stream.Read(result, 0, result.Length);
            // The placeholder at index 1 is overwritten now that the size is known. Integer
            // content is at most nine bytes, so one short-form byte always holds it.
            result[1] = (byte)(result.Length - 2); // offset
            stream.Close();
            return result;
        }

        /// <summary>
        /// Folds every byte from after the length bytes to the end of the array into an Int64,
        /// big-endian, without reading the declared length. Example: 02 02 00 C8 gives 200.
        /// </summary>
        public static Int64 IntegerDecode(byte[] data)
        {
            Int64 result = 0;
            int offset = 1 + DataLengthBytesCount(data[1]);
            // Example: 02 01 FF starts from -1 and stays -1 after 0xFF is shifted in, while 02 01
            // 80 gives -256 | 0x80 = -128.
            if (offset < data.Length && data[offset] > 0x7F)
            {
                result = -1; // negative: the bytes come in over ones
            }
            for (int i = offset; i < data.Length; i++)
            {
                result = (result << 8) | data[i];
            }
            return result;
        }

        #endregion

        #region [OID]

        /// <summary>
        /// Upper bound used by the binary search in BitCount.
        /// </summary>
        const Int32 MaxUintBitCount = 32;

        // Returns the minimum number of bits required to hold value. In the range [0,32]
        static Int32 BitCount(UInt64 value)
        {
            if (value == 0)
            {
                // Avoid a special case in the calling code
                return (0);
            }

            // Binary search that keeps the rule that value needs more than low bits and at most
            // high bits. Example for 300: mid 16 sets high to 16, mid 8 sets low to 8 (300 >> 8 =
            // 1), then mids 12, 10 and 9 set high, returning 9.
            Int32 low = 0;
            Int32 high = ASNProcessor.MaxUintBitCount;
            while ((high - low) > 1)
            {
                Int32 mid = (low + high) / 2;

                if ((value >> mid) != 0)
                {
                    low = mid; // value does not fit in mid bits
                }
                else
                {
                    high = mid; // value DOES fit in mid bits
                }
            }
            return (high);
        }

        // Encodes an object identifier (string) into bytes array
        public static byte[] OidEncode(string oid)
        {
            MemoryStream stream = new MemoryStream();
            stream.WriteByte((byte)DataTypes.ObjectIdentifier);
            stream.WriteByte(0x00);
            // Fewer than two arcs returns null. A non-numeric arc makes Convert.ToUInt64 throw
            // FormatException.
            string[] parts = oid.Split('.');
            if (parts.Length < 2)
            {
                return (null);
            }

            UInt64[] output = new UInt64[parts.Length];
            for (Int32 index = 0; index < parts.Length; index++)
            {
                output[index] = Convert.ToUInt64(parts[index]);
            }

            // The first byte is 40 * v1 + v2 where v1.v2 are the two
            // first values in the decimal encoded Oid
            stream.WriteByte((byte)(output[0] * 40 + output[1]));

            // Each later arc is written in base 128, most significant group first, with 0x80 set
            // on every byte but the last. Example for 1.2.840: the first byte is 40*1+2 = 0x2A.
            // 840 needs 10 bits, so (10-1)/7 = 1 leading byte 0x86 (840 >> 7 = 6) is followed by
            // 0x48 (840 & 0x7F = 72), giving 06 03 2A 86 48. For an arc of 0, (0-1)/7 truncates to
            // 0 and a single 0x00 is written.
            for (Int32 index = 2; index < output.Length; index++)
            {
                for (Int32 q = ((BitCount(output[index]) - 1) / 7); q > 0; q--)
                {
                    stream.WriteByte((byte)(0x80 | (output[index] >> (q * 7)) & 0x7F));
                }
                stream.WriteByte((byte)(output[index] & 0x7F));
            }
            byte[] result = new byte[stream.Length];
            stream.Position = 0;
            stream.Read(result, 0, result.Length);
            result[1] = (byte)(result.Length - 2); // offset
            stream.Close();
            return (result);
        }

        // Decodes an object identifier (string) from a bytes array
        public static string OidDecode(byte[] data)
        {
            // Reads from after the length bytes to the end of the array. The first content byte
            // splits back into two arcs by /40 and %40. Each later arc gathers seven bits per byte
            // until a byte without 0x80, so 2A 86 48 gives "1.2.840" through 6 << 7 + 72 = 840.
            MemoryStream stream = new MemoryStream(data);
            stream.Position = 1 + DataLengthBytesCount(data[1]);
            Byte firstByte = (byte)stream.ReadByte();
            string value = string.Empty;
            value = String.Format("{0}.{1}", firstByte / 40, firstByte % 40);
            while (stream.Position < stream.Length)
            {
                UInt64 arc = 0;
                do
                {
                    firstByte = (byte)stream.ReadByte();
                    arc = arc << 7;
                    arc = arc + (UInt64)(firstByte & ((1 << 7) - 1));
                }
                while ((firstByte & 0x80) != 0);
                value = String.Format("{0}.{1}", value, arc);
            }
            stream.Close();
            return (value);
        }

        #endregion

        #region [Enumareted]

        /// <summary>
        /// Decodes exactly as an integer; the tag byte is not checked.
        /// </summary>
        public static Int64 EnumeratedDecode(byte[] data)
        {
            return IntegerDecode(data);
        }

        #endregion

        #region [Octet string]

        /// <summary>
        /// Puts the tag, then data.Length as one short-form length byte, then a copy of the data.
        /// </summary>
        public static byte[] OctetStringEncode(byte[] data)
        {
            byte[] result = new byte[data.Length + 2];
            result[0] = (byte)DataTypes.OctetString;
            result[1] = (byte)data.Length;
            for (int i = 0; i < data.Length; i++)
            {
                result[i + 2] = data[i];
            }
            return result;
        }

        /// <summary>
        /// Returns every byte after the tag and length bytes up to the end of the array; the
        /// declared length value is not read.
        /// </summary>
        public static byte[] OctetStringDecode(byte[] data)
        {
            int offset = 1 + DataLengthBytesCount(data[1]);
            byte[] result = new byte[data.Length - offset];
            for (int i = offset; i < data.Length; i++)
            {
                result[i - offset] = data[i];
            }
            return result;
        }
        
        #endregion

        #region [Boolean]

        /// <summary>
        /// TRUE is written as 01 01 FF and FALSE as 01 01 00.
        /// </summary>
        public static byte[] BoolEncode(bool value)
        {
            byte[] result = new byte[] { 0x01, 0x01 , 0x00};
            result[2] = value? (byte)0xFF : (byte)0x00;
            return result;
        }

        /// <summary>
        /// Looks only at data[2], the content byte behind a one-byte length. Only 0xFF counts as
        /// true; any other value returns false.
        /// </summary>
        public static bool BoolDecode(byte[] data)
        {
            // {0x01, 0x01 , 0x00}
            if (data[2] != 0xFF)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region [Null]

        public static byte[] NullEncode()
        {
            // Tag 05 with zero length and no content.
            return new byte[] { 0x05, 0x00 };
        }

        #endregion

        #region UTF8String

        /// <summary>
        /// Gets the content length and start from DataLengthDecode and rejects a length larger than
        /// the bytes after the header. A BMPString tag (0x1E) is decoded as big-endian UTF-16;
        /// every other tag is decoded as UTF-8.
        /// </summary>
        public static string Utf8StringDecode(byte[] data)
        {
            string result = string.Empty;
            Int64 count = 0; 
            Int32 length = DataLengthDecode(data, ref count);
            if (length < 0 || length > data.Length - 1 - count)
            {
                throw new InvalidDataException("Nieprawidłowa długość danych ASN.1");
            }
            byte[] utf8Bytes = new byte[length];
            for (Int64 i = count+1; i < data.Length; i++)
            {
                // Content starts at count + 1: the tag is at 0 and the count length bytes follow
                // it.
                utf8Bytes[i-1-count] = data[i];
            }
            byte tagType = data[0];
            if(tagType == (byte)DataTypes.BMPString)
            {
                result = System.Text.Encoding.BigEndianUnicode.GetString(utf8Bytes);
            }
            else
            {
                result = System.Text.Encoding.UTF8.GetString(utf8Bytes);
            }
            return result;
        }

        #endregion

        #region Time

        /// <summary>
        /// GeneralizedTime accepted format: yyyyMMddHHmmss[Z]+hh[mm]
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static DateTime GeneralizedTimeDecode(byte[] data)
        {
            // Parses only the first 14 characters, as year, month, day, hour, minute and second.
            // Any fraction or zone suffix is ignored and the DateTime has Unspecified kind.
            // Int32.Parse or the DateTime constructor throws on non-digits or out-of-range fields.
            Int64 count = 0;
            Int32 length = DataLengthDecode(data, ref count);
            string gtStr = System.Text.Encoding.ASCII.GetString(
                    data, (Int32)count+1, length);
            
            Int32 year = Int32.Parse(gtStr.Substring(0, 4));
            Int32 month = Int32.Parse(gtStr.Substring(4, 2));
            Int32 day = Int32.Parse(gtStr.Substring(6, 2));
            Int32 hour = Int32.Parse(gtStr.Substring(8, 2));
            Int32 minute = Int32.Parse(gtStr.Substring(10, 2));
            Int32 second = Int32.Parse(gtStr.Substring(12, 2));
            return new DateTime(year, month, day, hour, minute, second);
        }
        #endregion

        #region BitString

        /// <summary>
        /// Returns positions of 'setted' bits from bit string, stored as bytes
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] BitStringDecode(byte[] data)
        {
            // Skips the tag, the length bytes and the first content byte, which holds the
            // unused-bit count. It then numbers bits from 0, starting at the most significant bit
            // of the first data byte. Example: 03 03 00 05 01 yields positions 5, 7 and 15.
            MemoryStream stream = new MemoryStream();
            byte[] bsResult = null;
            Int32 bitCount = 0;
            for (int i = 1 + DataLengthBytesCount(data[1]) + 1; i < data.Length; i++)
            {
                for (int y = 7; y > -1; y--)
                {
                    // Math.Pow(2, y) cast to byte is the single-bit mask 1 << y.
                    if ((data[i] & ((byte)Math.Pow(2, y))) != 0)
                    {
                        stream.WriteByte((byte)bitCount);
                    }
                    bitCount++;
                }
            }

            bsResult = new byte[stream.Length];
            stream.Position = 0;
            stream.Read(bsResult, 0, bsResult.Length);
            
            return bsResult;
        }

        #endregion
    }
}
