/*
 * Holds a non-negative integer as unsigned 32-bit words, most significant first, in value[offset]
 * through value[offset + intLen - 1], and changes it in place. Divide is the main path. It handles
 * trivial cases itself and sends single-word divisors to DivideOneWord. Otherwise it runs long
 * division: LeftShift normalizes the operands, DivWord estimates each quotient word, Mulsub
 * subtracts, Divadd adds back, and RightShift restores the remainder. The caller's quotient and
 * remainder objects are overwritten, reusing their arrays when long enough, and Normalize leaves a
 * zero value with intLen 0.
 */
using System;

namespace Cryptography2.BigInteger
{
    public class MutableBigInteger
    {
        /// <summary>
        /// The one-word array lets Divide write value[0] of a fresh quotient.
        /// </summary>
        public MutableBigInteger()
        {
            value = new int[1];
            intLen = 0;
        }

        /// <summary>
        /// Adopts the caller's array itself, so changes through either reference are seen by both.
        /// </summary>
        public MutableBigInteger(int[] val)
        {
            value = val;
            intLen = val.Length;
        }

        /// <summary>
        /// Word count decides first, so both operands must be normalized; equal lengths are
        /// compared from the top word down.
        /// </summary>
        public int Compare(MutableBigInteger b)
        {

            if (intLen < b.intLen)
            {
                return -1;
            }
            if (intLen > b.intLen)
            {
                return 1;
            }
            for (int i = 0; i < intLen; i++)
            {
                // Adding 2^31 and truncating flips the sign bit, giving unsigned order: 0xFFFFFFFF
                // maps to int.MaxValue and 0 to int.MinValue.
                int b1 = (int)(value[offset + i] + 2147483648L);
                int b2 = (int)(b.value[b.offset + i] + 2147483648L);
                if (b1 < b2)
                {
                    return -1;
                }
                if (b1 > b2)
                {
                    return 1;
                }
            }
            return 0;

        }

        /// <summary>
        /// Packs val's used words at index 0, growing the array only when too short; words past len
        /// keep their old contents.
        /// </summary>
        private void CopyValue(MutableBigInteger val)
        {
            int len = val.intLen;
            if (value.Length < len)
            {
                value = new int[len];
            }
            for (int i = 0; i < len; i++)
            {
                value[i] = val.value[val.offset + i];
            }
            intLen = len;
            offset = 0;
        }

        /// <summary>
        /// Zeroes the whole array, so Divide can skip quotient words and still find 0 in them.
        /// </summary>
        public void Clear()
        {

            offset = intLen = 0;
            int index, end;
            for (index = 0, end = value.Length; index < end; index++)
            {
                value[index] = 0;
            }

        }

        /// <summary>
        /// Same quotient and remainder as DivWord, by the same method.
        /// </summary>
        private void divWord(int[] result, long n, int d)
        {

            long dLong = d & LONG_MASK;
            if (dLong == 1)
            {
                result[0] = (int)n;
                result[1] = 0;
                return;
            }

            long shift1 = BigInteger.UnsignedLongRightShiftOperator(n, 1);
            long shift2 = BigInteger.UnsignedLongRightShiftOperator(dLong, 1);
            long q = shift1 / shift2;
            long r = n - q * dLong;
            while (r < 0)
            {
                r += dLong;
                q--;
            }
            while (r >= dLong)
            {
                r -= dLong;
                q++;
            }
            result[0] = (int)q;
            result[1] = (int)r;

        }

        /// <summary>
        /// Divides this by one unsigned word; the quotient goes into quotient, and the remainder (0
        /// or 1 words) stays in this at offset 0.
        /// </summary>
        public void DivideOneWord(int divisor, MutableBigInteger quotient)
        {

            long divisorLong = divisor & LONG_MASK;
            if (intLen == 1)
            {
                long dividendValue = value[offset] & LONG_MASK;
                quotient.value[0] = (int)(dividendValue / divisorLong);
                quotient.intLen = (quotient.value[0] == 0 ? 0 : 1);
                quotient.offset = 0;

                this.value[0] = (int)(dividendValue - quotient.value[0] * divisorLong);
                this.offset = 0;
                this.intLen = (this.value[0] == 0 ? 0 : 1);

                return;
            }

            if (quotient.value.Length < intLen)
            {
                quotient.value = new int[intLen];
            }
            quotient.offset = 0;
            quotient.intLen = intLen;
            int shift = 32 - BigInteger.BitLen(divisor);

            // The top word alone gives the first quotient word and a remainder below the divisor
            // to carry on.
            int r = value[offset];
            long rLong = r & LONG_MASK;
            if (rLong < divisorLong)
            {
                quotient.value[0] = 0;
            }
            else
            {
                quotient.value[0] = (int)(rLong / divisorLong);
                r = (int)(rLong - quotient.value[0] * divisorLong);
                rLong = r & LONG_MASK;
            }

            int length = intLen;
            int[] u = new int[2];
            // Each pass joins the remainder with the next word: with intLen 3 it reads words
            // offset+1 and offset+2 and fills quotient words 1 and 2.
            while (--length > 0)
            {
                long shL = rLong << 32;
                long dL = value[offset + intLen - length] & LONG_MASK;
                long v = shL | dL;
                // A 64-bit value with its top bit clear divides correctly as signed; otherwise
                // DivWord's unsigned routine is needed.
                if (v >= 0)
                {
                    u[0] = (int)(v / divisorLong);
                    u[1] = (int)(v - u[0] * divisorLong);
                }
                else
                {
                    DivWord(u, v, divisor);
                }
                quotient.value[intLen - length] = u[0];
                r = u[1];
                rLong = r & LONG_MASK;
            }
            if (shift > 0)
            {
                r %= divisor;
                this.value[0] = r;
            }
            else
            {
                this.value[0] = r;
            }
            this.intLen = (this.value[0] == 0 ? 0 : 1);

            quotient.Normalize();

        }

        /// <summary>
        /// Shifts left by n bits inside the used words: each word takes the high bits of the next,
        /// and bits leaving the top word are lost, so callers leave room there.
        /// </summary>
        private void PrimitiveLeftShift(int n)
        {

            int[] valLocal = value;
            int n2 = 32 - n;
            int i = offset;
            int c = valLocal[i];
            int m = i + intLen - 1;

            while (i < m)
            {
                int b = c;
                c = valLocal[i + 1];
                valLocal[i] = (b << n) | BigInteger.UnsignedIntRightShiftOperator(c, n2);
                i++;
            }
            // The last word has no successor, so zeros enter its low bits.
            valLocal[offset + intLen - 1] <<= n;
        }

        /// <summary>
        /// Adopts val without copying, with the number starting at index 0.
        /// </summary>
        public void SetValue(int[] val, int length)
        {
            value = val;
            intLen = length;
            offset = 0;
        }

        /// <summary>
        /// Mirror of PrimitiveLeftShift: each word takes the low n bits of the word before it, and
        /// zeros enter at the top.
        /// </summary>
        private void PrimitiveRightShift(int n)
        {

            int[] valLocal = value;
            int n2 = 32 - n;
            int i = offset + intLen - 1;
            int c = valLocal[i];
            while (i > offset)
            {
                int b = c;
                c = valLocal[i - 1];
                valLocal[i] = (c << n2) | BigInteger.UnsignedIntRightShiftOperator(b, n);
                i--;
            }
            valLocal[offset] = BigInteger.UnsignedIntRightShiftOperator(valLocal[offset], n);
        }

        /// <summary>
        /// Multiplies by 2^n in place: nInts = n / 32 whole words and nBits = n % 32 bits.
        /// </summary>
        public void LeftShift(int n)
        {

            if (intLen == 0)
                return;
            int nInts = BigInteger.UnsignedIntRightShiftOperator(n,5);
            int nBits = n & 0x1f;
            int bitsInHighWord = BigInteger.BitLen(value[offset]);

            // Enough free high bits in the top word, so the words shift without growing.
            if (n <= (32 - bitsInHighWord))
            {
                PrimitiveLeftShift(nBits);
                return;
            }

            // One extra word when the nBits overflow the top word. Example: intLen 2, top word 30
            // bits long, n = 36 gives nInts 1, nBits 4 and only 2 free bits, so newLen = 4.
            int newLen = intLen + nInts + 1;
            if (nBits <= (32 - bitsInHighWord))
                newLen--;
            // The new low words must be zero; they come from a fresh array, from zeroed space
            // after the used words, or from moving the words down to index 0.
            if (value.Length < newLen)
            {
                // The array must grow
                int[] result = new int[newLen];
                for (int i = 0; i < intLen; i++)
                    result[i] = value[offset + i];
                SetValue(result, newLen);
            }
            else if (value.Length - offset >= newLen)
            {
                // Use space on right
                for (int i = 0; i < newLen - intLen; i++)
                    value[offset + intLen + i] = 0;
            }
            else
            {
                // Must use space on left
                for (int i = 0; i < intLen; i++)
                    value[i] = value[offset + i];
                for (int i = intLen; i < newLen; i++)
                    value[i] = 0;
                offset = 0;
            }
            intLen = newLen;
            if (nBits == 0)
                return;
            // When the nBits overflow, the number already sits a word too far left, so a right
            // shift by 32 - nBits completes it: in the example two appended words give 64 bits,
            // less 28 leaves 36.
            if (nBits <= (32 - bitsInHighWord))
                PrimitiveLeftShift(nBits);
            else
                PrimitiveRightShift(32 - nBits);
        }

        /// <summary>
        /// Divides unsigned 64-bit n by unsigned d into result[0] (low 32 bits of the quotient) and
        /// result[1] (remainder). Halving both gives a signed-safe estimate that the loops correct.
        /// Example: n = 2^63 and d = 0xC0000000 give q = 2863311530 and r = 2^31. d = 1 is handled
        /// first, because halving it would give a zero divisor.
        /// </summary>
        private void DivWord(int[] result, long n, int d)
        {

            long dLong = d & LONG_MASK;
            if (dLong == 1)
            {
                result[0] = (int)n;
                result[1] = 0;
                return;
            }

            long shift1 = BigInteger.UnsignedLongRightShiftOperator(n, 1);
            long shift2 = BigInteger.UnsignedLongRightShiftOperator(dLong, 1);
            long q = shift1 / shift2;
            long r = n - q * dLong;
            while (r < 0)
            {
                r += dLong;
                q--;
            }
            while (r >= dLong)
            {
                r -= dLong;
                q++;
            }
            result[0] = (int)q;
            result[1] = (int)r;

        }

        /// <summary>
        /// Adding long.MinValue flips each sign bit, so this tests one &gt; two as unsigned values.
        /// </summary>
        private bool UnsignedLongCompare(long one, long two)
        {

            return ((one + long.MinValue) > (two + long.MinValue));

        }

        /// <summary>
        /// Subtracts a times x from the len words of q ending at index offset + len, least
        /// significant first. It returns the borrow for the caller to test against q[offset].
        /// </summary>
        private int Mulsub(int[] q, int[] a, int x, int len, int offset)
        {

            long xLong = x & LONG_MASK;
            long carry = 0;
            offset += len;

            for (int j = len - 1; j >= 0; j--)
            {
                long product = (a[j] & LONG_MASK) * xLong + carry;
                long difference = q[offset] - product;
                q[offset--] = (int)difference;
                // The borrow is the product's high word, plus 1 when the low-word subtraction
                // wrapped.
                carry = BigInteger.UnsignedLongRightShiftOperator(product, 32) +
                         (((difference & LONG_MASK) > ((~(int)product) & LONG_MASK)) ? 1 : 0);
            }
            return (int)carry;

        }

        /// <summary>
        /// Adds a into result with a's last word at result[offset + a.Length - 1], returning the
        /// carry out.
        /// </summary>
        private int Divadd(int[] a, int[] result, int offset)
        {

            long carry = 0;

            for (int j = a.Length - 1; j >= 0; j--)
            {
                long sum = (a[j] & LONG_MASK) + (result[j + offset] & LONG_MASK) + carry;
                result[j + offset] = (int)sum;
                carry = BigInteger.UnsignedLongRightShiftOperator(sum, 32);
            }
            return (int)carry;

        }

        /// <summary>
        /// Divides by 2^n: shortening intLen drops the nInts least significant words, which sit at
        /// the end.
        /// </summary>
        public void RightShift(int n)
        {

            if (intLen == 0)
                return;
            int nInts = BigInteger.UnsignedIntRightShiftOperator(n,5);
            int nBits = n & 0x1f;
            this.intLen -= nInts;
            if (nBits == 0)
                return;
            int bitsInHighWord = BigInteger.BitLen(value[offset]);
            // When the shift empties the top word, a left shift by 32 - nBits and dropping the
            // last word gives the same value one word shorter: [1, 0x80000000] shifted by 1
            // becomes [0xC0000000].
            if (nBits >= bitsInHighWord)
            {
                this.PrimitiveLeftShift(32 - nBits);
                intLen--;
            }
            else
            {
                PrimitiveRightShift(nBits);
            }

        }

        /// <summary>
        /// Leading zero words are skipped by advancing offset; an all-zero value ends with intLen 0
        /// and offset 0.
        /// </summary>
        public void Normalize()
        {

            if (intLen == 0)
            {
                offset = 0;
                return;
            }

            int index = offset;
            if (value[index] != 0)
                return;
            
            int indexBound = index + intLen;
            do
            {
                index++;
            } while (index < indexBound && value[index] == 0);

            int numZeros = index - offset;
            this.intLen -= numZeros;
            this.offset = (this.intLen == 0 ? 0 : this.offset + numZeros);

        }

        /// <summary>
        /// Sets quotient and rem to this divided by b, reading this and b only. The quotient array
        /// needs at least one word, and an empty divisor throws ArithmeticException.
        /// </summary>
        public void Divide(MutableBigInteger b, MutableBigInteger quotient, MutableBigInteger rem)
        {

            if (b.intLen == 0)
                throw new ArithmeticException();

            if (intLen == 0)
            {
                quotient.intLen = quotient.offset = rem.intLen = rem.offset = 0;
                return;
            }

            int cmp = Compare(b);

            if (cmp < 0)
            {
                quotient.intLen = quotient.offset = 0;
                rem.CopyValue(this);
                return;
            }
            if (cmp == 0)
            {
                // The chained assignment sets quotient.intLen, then quotient.value[0], to 1.
                quotient.value[0] = quotient.intLen = 1;
                quotient.offset = rem.intLen = rem.offset = 0;
                return;
            }

            quotient.Clear();

            if (b.intLen == 1)
            {
                rem.CopyValue(this);
                rem.DivideOneWord(b.value[b.offset],quotient);
                return;
            }

            // Copied so the normalizing shift leaves b unchanged.
            int[] div = new int[b.intLen];
            for (int j = 0; j < b.intLen; j++)
                div[j] = b.value[b.offset+j];
            int divLen = b.intLen;

            if (rem.value.Length < (intLen + 1))
            {
                rem.value = new int[intLen + 1];
            }
            // The dividend starts at index 1, keeping index 0 free for an extra top word.
            for (int j = 0; j < intLen; j++)
                rem.value[j + 1] = value[j + offset];
            rem.intLen = intLen;
            rem.offset = 1;

            int remLen = rem.intLen;

            // Quotient word count: a 5-word dividend over a 2-word divisor gives 4.
            int nlen = remLen - divLen + 1;

            // Set up the quotient value
            if (quotient.value.Length < nlen)
            {
                quotient.value = new int[nlen];
                quotient.offset = 0;
            }
            quotient.intLen = nlen;
            int[] q = quotient.value;

            // Normalize the divisor
            int shift = 32 - BigInteger.BitLen(div[0]);
            // Setting the divisor's top bit keeps each estimate at most two too large; rem is
            // shifted alike, so the quotient is unchanged.
            if (shift > 0)
            {
                BigInteger.PrimitiveLeftShift(div, divLen, shift);
                rem.LeftShift(shift);
            }

            // Must insert leading 0 in rem if its length did not change
            if (rem.intLen == remLen)
            {
                // Either way rem has one more word than the dividend, so step i can read words i,
                // i+1 and i+2.
                rem.offset = 0;
                rem.value[0] = 0;
                rem.intLen++;
            }

            int dh = div[0];
            long dhLong = dh & LONG_MASK;
            int dl = div[1];
            int[] qWord = new int[2];
            for (int i = 0; i < nlen; i++)
            {
                // Search for next qword
                int qhat = 0;
                int qrem = 0;
                bool skipCorrection = false;
                int nh = rem.value[i + rem.offset];
                int nh2 = (int)(nh + 2147483648L);
                int nm = rem.value[i + 1 + rem.offset];

                // Equal top words would overflow a one-word quotient, so the estimate is
                // 0xFFFFFFFF; if nh + nm wraps, the remainder exceeds 32 bits and the correction
                // is skipped.
                if (nh == dh)
                {
                    qhat = ~0;
                    qrem = nh + nm;
                    skipCorrection = (int)(qrem + 2147483648L) < nh2;
                }
                else
                {
                    long nChunk = (((long)nh) << 32) | (nm & LONG_MASK);
                    if (nChunk >= 0)
                    {
                        qhat = (int)(nChunk / dhLong);
                        qrem = (int)(nChunk - (((long)qhat) * dhLong));
                    }
                    else
                    {
                        DivWord(qWord, nChunk, dh);
                        qhat = qWord[0];
                        qrem = qWord[1];
                    }
                }

                // The quotient word already holds 0, from Clear or a fresh array.
                if (qhat == 0)
                    continue;

                // Compares the estimate times the second divisor word with the remainder extended
                // by the next word, lowering the estimate at most twice.
                if (!skipCorrection)
                { // Correct qhat
                    long nl = rem.value[i + 2 + rem.offset] & LONG_MASK;
                    long rs = ((qrem & LONG_MASK) << 32) | nl;
                    long estProduct = (dl & LONG_MASK) * (qhat & LONG_MASK);

                    if (UnsignedLongCompare(estProduct, rs))
                    {
                        qhat--;
                        qrem = (int)((qrem & LONG_MASK) + dhLong);
                        if ((qrem & LONG_MASK) >= dhLong)
                        {
                            estProduct = (dl & LONG_MASK) * (qhat & LONG_MASK);
                            rs = ((qrem & LONG_MASK) << 32) | nl;
                            if (UnsignedLongCompare(estProduct, rs))
                                qhat--;
                        }
                    }
                }

                // Multiply and subtract
                rem.value[i + rem.offset] = 0;
                // With the top word zeroed first, the borrow compares directly against nh.
                int borrow = Mulsub(rem.value, div, qhat, divLen, i + rem.offset);

                // Both sides are sign-flipped for unsigned order; a borrow above nh means the
                // estimate was one too large, so the divisor is added back once and Divadd's carry
                // is dropped.
                if ((int)(borrow + 0x80000000) > nh2)
                {
                    Divadd(div, rem.value, i + 1 + rem.offset);
                    qhat--;
                }

                // Store the quotient digit
                q[i] = qhat;
            }

            // Undoes the normalizing shift so rem is the true remainder.
            if (shift > 0)
                rem.RightShift(shift);
            rem.Normalize();
            quotient.Normalize();

        }

        /// <summary>
        /// Keeps a sign-extended word's low 32 bits, reading it as unsigned.
        /// </summary>
        private static long LONG_MASK = 0xffffffffL;

        /// <summary>
        /// Only the intLen words from offset belong to the number; other positions are spare.
        /// </summary>
        public int[] value;
        public int intLen;
        public int offset;
    }
}
