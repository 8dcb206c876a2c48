/*
 * An immutable signed integer of any length: a sign and a magnitude held as unsigned 32-bit words,
 * most significant first, as MutableBigInteger holds them. ToString divides the magnitude by the
 * radix with MutableBigInteger.Divide, one digit a pass. The statics are the unsigned shifts and
 * bit counts that MutableBigInteger reads from here.
 */
using System;
using System.Text;

namespace Cryptography2.BigInteger
{
    public class BigInteger
    {
        private int signum;
        private int[] mag;

        /// <summary>
        /// Builds the value signum * magnitude, where magnitude is read big-endian as unsigned
        /// bytes; leading zero bytes are skipped, and a zero magnitude gives signum 0.
        /// </summary>
        public BigInteger(int signum, sbyte[] magnitude)
        {
            int start = 0;
            while (start < magnitude.Length && magnitude[start] == 0)
                start++;
            int byteLen = magnitude.Length - start;
            mag = new int[(byteLen + 3) / 4];
            for (int i = 0; i < byteLen; i++)
            {
                int b = magnitude[magnitude.Length - 1 - i] & 0xff;
                mag[mag.Length - 1 - i / 4] |= b << (8 * (i % 4));
            }
            this.signum = (mag.Length == 0 ? 0 : signum);
        }

        /// <summary>
        /// The value written in the given radix (2 to 36), with a leading minus when negative.
        /// </summary>
        public string ToString(int radix)
        {
            if (signum == 0)
                return "0";
            const string digits = "0123456789abcdefghijklmnopqrstuvwxyz";
            StringBuilder text = new StringBuilder();
            MutableBigInteger divisor = new MutableBigInteger(new int[] { radix });
            MutableBigInteger value = new MutableBigInteger((int[])mag.Clone());
            while (value.intLen > 0)
            {
                MutableBigInteger quotient = new MutableBigInteger();
                MutableBigInteger remainder = new MutableBigInteger();
                value.Divide(divisor, quotient, remainder);
                text.Insert(0, digits[remainder.intLen == 0 ? 0 : remainder.value[remainder.offset]]);
                value = quotient;
            }
            if (signum < 0)
                text.Insert(0, '-');
            return text.ToString();
        }

        /// <summary>
        /// n shifted right by s bits with zeros coming in at the top (Java's n &gt;&gt;&gt; s).
        /// </summary>
        public static long UnsignedLongRightShiftOperator(long n, int s)
        {
            return (long)((ulong)n >> s);
        }

        /// <summary>
        /// n shifted right by s bits with zeros coming in at the top (Java's n &gt;&gt;&gt; s).
        /// </summary>
        public static int UnsignedIntRightShiftOperator(int n, int s)
        {
            return (int)((uint)n >> s);
        }

        /// <summary>
        /// How many bits the unsigned word w needs: 0 for 0, 32 when its top bit is set.
        /// </summary>
        public static int BitLen(int w)
        {
            uint u = (uint)w;
            int bits = 0;
            while (u != 0)
            {
                bits++;
                u >>= 1;
            }
            return bits;
        }

        /// <summary>
        /// Shifts the first len words of a (most significant first) left by n bits, 0 &lt; n &lt; 32,
        /// in place; each word takes the high bits of the next, and the top word's high bits are lost.
        /// </summary>
        public static void PrimitiveLeftShift(int[] a, int len, int n)
        {
            if (len == 0 || n == 0)
                return;
            int n2 = 32 - n;
            for (int i = 0; i < len - 1; i++)
                a[i] = (a[i] << n) | UnsignedIntRightShiftOperator(a[i + 1], n2);
            a[len - 1] <<= n;
        }
    }
}
