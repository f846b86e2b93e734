/*
 * Implements an unsigned 128-bit integer as a value type holding two 64-bit halves, m_most and
 * m_least, which every operator reads and writes directly. Addition, subtraction, negation,
 * multiplication and left shift keep only the low 128 bits. Division picks a path by divisor
 * width: 32-bit divisors are handled one 32-bit step at a time; 64-bit divisors, and 128-bit
 * divisors below 2^64, use the normalized two-digit DivRem; wider divisors use long division over
 * 32-bit limbs. Decimal text is read by ParseWithErrorReturn, which Parse and TryParse share,
 * using the in-place Mutate_ShiftLeft and Mutate_Add64 helpers, and is written by ConvertToDec in
 * base 10^8 chunks. Big-endian byte arrays convert in both directions, and bit queries report the
 * lowest set bit, the highest set bit and the count of set bits.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace MultiValue
{
    /// <summary>
    /// <para>
    /// 128-bit unsigned integer.
    /// </para>
    /// 
    /// <para>
    /// The value is held as two 64-bit halves, exposed through the Most and
    /// Least properties.  Division and modulo by divisors wider than 64 bits
    /// use a general long-division algorithm and are slower than the
    /// 32-bit and 64-bit divisor forms.
    /// </para>
    /// </summary>
    public struct uint128 : IComparable<uint128>, IEquatable<uint128>, IComparable
    {
        #region Values and properties

        /// <summary>
        /// Zero, the default value
        /// </summary>
        public static readonly uint128 Zero = new uint128(0);

        /// <summary>
        /// One
        /// </summary>
        public static readonly uint128 One = new uint128(1);

        /// <summary>
        /// The maximum uint128 value.  This is (2^128) - 1. 
        /// </summary>
        public static readonly uint128 MaxValue = new uint128(0xffffffffffffffff, 0xffffffffffffffff);

        /// <summary>
        /// The most significant 64-bits of the uint128
        /// </summary>
        public ulong Most { get { return m_most; } }

        /// <summary>
        /// The lest significant 64-bits of the uint128
        /// </summary>
        public ulong Least { get { return m_least; } }

        /// <summary>
        /// The underlying 128-bit's most significant value contained in a 64-bit value 
        /// </summary>
        private ulong m_most;

        /// <summary>
        /// The underlying 128-bit's least significant value contained in a 64-bit value 
        /// </summary>
        private ulong m_least;

        #endregion

        #region Constructors (long, ulong, string, Byte[]) and cast operators

        /// <summary>
        /// Create an integer whose initial value is given by the parameter.
        /// Negative values are disallowed.
        /// </summary>
        public uint128(ulong l)
        {
            m_most = 0;
            m_least = l;
        }

        /// <summary>
        /// The high half comes first, so new uint128(1, 0) is 2^64; any pair of halves is valid and
        /// together they span 0 to MaxValue.
        /// </summary>
        public uint128(ulong m, ulong l)
        {
            m_most = m;
            m_least = l;
        }

        /// <summary>
        /// Create an integer from a big endian byte array of at most 16 bytes.
        /// </summary>
        /// <param name="val">The byte array containing the binary representation of the unsigned version of the value.</param>
        /// <param name="format">The binary format of the array; only big endian is supported.</param>
        public uint128(byte[] val, MVValueBinaryFormat format)
        {
            // Only kBigEndian is accepted; any other format throws.
            if (format != MVValueBinaryFormat.kBigEndian)
            {
                // Any format other than kBigEndian is rejected before the array is read.
                throw new Exception("Only big endian supported in MVInt128 ctor");
            }
            // Up to 16 bytes fit the two halves; a shorter array is treated as having leading zero
            // bytes, and an empty array gives zero.
            if (val.Length > 16)
            {
                throw new ArgumentException("Array length should be <= 16");
            }
            m_least = m_most = 0;
            var leftBytes = new Byte[8];
            var rightBytes = new Byte[8];
            // For 9 to 16 bytes, the last eight fill the low half and the rest are right-aligned
            // in leftBytes; 10 bytes, for example, put bytes 0 and 1 at positions 6 and 7. Shorter
            // arrays go right-aligned into rightBytes, and the high half stays zero.
            if (val.Length > 8)
            {
                Array.Copy(val, 0, leftBytes, 16 - val.Length, val.Length - 8);
                Array.Copy(val, val.Length - 8, rightBytes, 0, 8);
            }
            else
            {
                val.CopyTo(rightBytes, 8 - val.Length);
            }
            // BitConverter reads in machine byte order and NetworkToHostOrder then converts from
            // big-endian, so the array {0x01, 0x02} gives m_least = 0x0102 on either byte order.
            m_most = (ulong)System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt64(leftBytes, 0));
            m_least = (ulong)System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt64(rightBytes, 0));
        }

        /// <summary>
        /// Instead of throwing, it returns Zero with an error code: 0 on success, 1 for null, 2 for
        /// bad format, 3 for overflow. Leading and trailing whitespace and one leading '+' are
        /// accepted, and the digits must be contiguous.
        /// </summary>
        private static uint128 ParseWithErrorReturn(string decimalStr, out int error)
        {
            uint128 result = uint128.Zero;
            // This is (2^128 - 1) / 10 rounded down, the largest value that can be multiplied by
            // 10 without wrapping: max * 10 = 2^128 - 6, so after the multiply only the digit add
            // can still overflow.
            uint128 max = new uint128(0x1999999999999999, 0x9999999999999999);

            if (decimalStr == null)
            {
                error = 1; //NULL arg exception
                return uint128.Zero;
            }

            int startPos = 0;
            // Leading whitespace is skipped, then at most one '+'; a '-' reaches the digit loop
            // and fails as a format error.
            while (startPos < decimalStr.Length && Char.IsWhiteSpace(decimalStr, startPos))
            {
                startPos++;
            }
            if (startPos < decimalStr.Length && decimalStr[startPos] == '+')
            {
                startPos++;
            }

            bool done = false;
            while (startPos < decimalStr.Length)
            {
                char c = decimalStr[startPos];
                // Whitespace ends the number, and the trailing loop below rejects anything but
                // whitespace after it, so "12 34" is a format error.
                if (Char.IsWhiteSpace(c))
                {
                    break;
                }

                if ((c < '0') || (c > '9'))
                {
                    error = 2; // format exception
                    return uint128.Zero;
                }

                // Records that at least one digit was seen, so empty input, whitespace only or a
                // lone '+' fail below.
                done = true;
                // This test must come before the multiply, because result * 10 wraps once result
                // exceeds max.
                if (result > max)
                {
                    error = 3;  // overflow exception
                    return uint128.Zero;
                }

                // Computes result * 10 as 2x + 8x with in-place shifts: after one shift temp holds
                // 2x, and two more shifts make result 8x. For result = 7: temp = 14, result
                // becomes 56, and the sum is 70.
                result.Mutate_ShiftLeft();
                uint128 temp = result;

                result.Mutate_ShiftLeft();
                result.Mutate_ShiftLeft();
                result += temp;
                // After the multiply the value is at most 2^128 - 6, so adding the digit can carry
                // out of 128 bits only when the high half is all ones and the low half lies within
                // the digit of 2^64 - 1.
                if (result.m_most == 0xffffffffffffffff && result.m_least > (0xffffffffffffffff - (ulong)(c - 0x30)))
                {
                    error = 3; //overflow exception
                    return uint128.Zero;
                }
                // c - 0x30 is the digit's value, since '0' is 0x30.
                result.Mutate_Add64((ulong)(c - 0x30));
                ++startPos;
            }

            if (!done)
            {
                error = 2; // format exception
                return uint128.Zero;
            }

            // Only whitespace may follow the digits.
            while (startPos < decimalStr.Length)
            {
                if (Char.IsWhiteSpace(decimalStr, startPos) == false)
                {
                    error = 2; // format exception
                    return uint128.Zero;
                }
                startPos++;
            }

            error = 0;
            return result;
        }

        /// <summary>
        /// Convert a decimal string into a uint128. 
        /// </summary>
        public static uint128 Parse(string decimalStr)
        {
            int error;
            // The parser's error codes map to exceptions: 1 to ArgumentNullException, 2 to
            // FormatException, 3 to OverflowException.
            uint128 val = ParseWithErrorReturn(decimalStr, out error);
            if (error == 0)
            {
                return val;
            }
            if (error == 1)
            {
                throw new ArgumentNullException();
            }
            if (error == 2)
            {
                throw new FormatException();
            }
            if (error == 3)
            {
                throw new OverflowException();
            }
            throw new Exception();
        }

        public static bool TryParse(string decimalStr, out uint128 val)
        {
            int error;
            // The parser returns Zero with every nonzero code, so on failure val is Zero and the
            // result is false.
            val = ParseWithErrorReturn(decimalStr, out error);
            return (error == 0);
        }

        /// <summary>
        /// Converts the bigint to an int
        /// </summary>
        public static explicit operator int(uint128 a)
        { return (int)a.m_least; }

        /// <summary>
        /// Converts the bigint to an unsigned int
        /// </summary>
        public static explicit operator uint(uint128 a)
        { return (uint)a.m_least; }

        /// <summary>
        /// Converts the bigint to a long
        /// </summary>
        public static explicit operator long(uint128 a)
        { return (long)a.m_least; }

        /// <summary>
        /// Converts the bigint to an unsigned long
        /// </summary>
        public static explicit operator ulong(uint128 a)
        { return a.m_least; }

        /// <summary>
        /// Converts an int to a BigInteger
        /// </summary>
        public static explicit operator uint128(uint a)
        { return new uint128(a); }

        /// <summary>
        /// Converts a long to a BigInteger
        /// </summary>
        public static implicit operator uint128(ulong a)
        { return new uint128(a); }

        #endregion

        #region Equals overrides

        /// <summary>
        /// Test two BigIntegers for equality with another big integer
        /// </summary>
        public static bool operator ==(uint128 a, uint128 b)
        {
            // Two values are equal only when both halves match.
            return (a.m_most == b.m_most) && (a.m_least == b.m_least);
        }

        /// <summary>
        /// A value equals a ulong only when its high half is zero, so 2^64 + 5 does not equal 5.
        /// </summary>
        public static bool operator ==(uint128 a, ulong b)
        {
            return (a.m_most == 0) && (a.m_least == b);
        }

        /// <summary>
        /// Test two BigIntegers for inequality with another big integer
        /// </summary>
        public static bool operator !=(uint128 a, uint128 b)
        { return ((a.m_most != b.m_most) || (a.m_least != b.m_least)); }

        public static bool operator !=(uint128 a, ulong b)
        { return ((a.m_most != 0) || (a.m_least != b)); }

        /// <summary>
        /// Test this BigInt for equality with another big integer.
        /// This form of equals method is necessary to enable proper type
        /// conversion to call the appropriate underlying == operator 
        /// method.
        /// </summary>
        public override bool Equals(Object other)
        {
            // A null or a boxed value of any other type, including a boxed ulong, compares
            // unequal.
            if (!(other is uint128))
            { return false; }
            uint128 biOther = (uint128)other;
            return (biOther == this);
        }

        /// <summary>
        /// Return a hashcode based on the value. 
        /// </summary>
        public override int GetHashCode()
        {
            // Folds both halves into 32 bits by XOR, so values equal under == hash alike; values
            // with swapped halves, such as (1, 2) and (2, 1), collide.
            ulong x = m_most ^ m_least;
            return (Int32)x ^ (Int32)(x >> 32);
        }

        #endregion

        #region Comparisons

        /// <summary>
        /// Returns a -1, 0 or 1 value of comparison of this big integer to the argument.
        /// </summary>
        public int CompareTo(uint128 b)
        {
            // Orders by the high half first and uses the low half only to break ties, which gives
            // unsigned 128-bit order.
            if (m_most < b.m_most)
                return -1;
            if (b.m_most < m_most)
                return 1;
            if (m_least < b.m_least)
                return -1;
            if (b.m_least < m_least)
                return 1;
            return 0;
        }

        /// <summary>
        /// Returns true if 'this' equals the argument, false otherwise
        /// </summary>
        public Boolean Equals(uint128 b)
        { return (this == b); }

        /// <summary>
        /// Returns a -1, 0 or 1 value of comparison of this big integer to the argument.
        /// </summary>
        Int32 IComparable.CompareTo(Object other)
        {
            // Anything that is not a boxed uint128, including null, throws ArgumentException.
            if (other is uint128)
                return CompareTo((uint128)other);
            throw new ArgumentException("uint128.IComparable.CompareTo argument is not a uint128");
        }

        #endregion

        #region Basic Mathematical Operators

        #region  Addition

        /// <summary>
        /// Computes (a + b) and returns the sum.
        /// </summary>
        public static uint128 operator +(uint128 a, uint128 b)
        {
            // The high halves add with no carry out, and Mutate_Add64 carries from the low halves,
            // so with unchecked arithmetic a sum past MaxValue wraps: MaxValue + One gives Zero.
            uint128 result = a;
            result.m_most = result.m_most + b.m_most;
            result.Mutate_Add64(b.m_least);
            return result;
        }

        /// <summary>
        /// Adds to the low half and carries one into the high half when the low half wraps.
        /// </summary>
        public static uint128 operator +(uint128 a, ulong b)
        {
            uint128 result = a;
            result.Mutate_Add64(b);
            return result;
        }

        #endregion        //Addition

        #region  Subtraction

        /// <summary>
        /// Computes (a - b) and returns the difference.
        /// </summary>
        public static uint128 operator -(uint128 a, uint128 b)
        {
            // Borrows one from the high half when a's low half is smaller, so Zero - One wraps to
            // MaxValue.
            uint128 result = a;
            if (a.m_least < b.m_least)
            {
                result.m_most--;
            }
            result.m_least = result.m_least - b.m_least;
            result.m_most = result.m_most - b.m_most;
            return result;
        }

        public static uint128 operator -(uint128 a, ulong b)
        {
            uint128 result = a;
            // Uses the same borrow rule as the 128-bit subtraction; a's high half is otherwise
            // unchanged.
            if (a.m_least < b)
            {
                result.m_most--;
            }
            result.m_least = result.m_least - b;
            return result;
        }

        #endregion        //Subtraction

        #region  Mulltiplication
        /// <summary>
        /// Computes (a * b) and returns the product.
        /// </summary>
        public static uint128 operator* (uint128 a, uint128 b)
        {
            // Splits each operand into four 32-bit limbs, with am0 and bm0 lowest, so each limb
            // product plus a 32-bit carry fits a ulong.
            ulong am3 = a.m_most >> 32;
            ulong am2 = a.m_most & 0xffffffff;
            ulong am1 = a.m_least >> 32;
            ulong am0 = a.m_least & 0xffffffff;

            ulong bm3 = b.m_most >> 32;
            ulong bm2 = b.m_most & 0xffffffff;
            ulong bm1 = b.m_least >> 32;
            ulong bm0 = b.m_least & 0xffffffff;

            // This is schoolbook multiplication that keeps only the terms landing below bit 128.
            // r0 to r3 are the result limbs, and terms such as am2 * bm2, or any carry out of r3,
            // are dropped, so the product is taken modulo 2^128.
            ulong partial;
            ulong r0, r1, r2, r3;

            partial = am0 * bm0;
            r0 = partial & 0xffffffff;
            partial >>= 32;

            partial += (am1) * bm0;
            r1 = partial & 0xffffffff;
            partial >>= 32;

            partial += (am2) * bm0;
            r2 = partial & 0xffffffff;
            partial >>= 32;

            partial += (am3) * bm0;
            r3 = partial & 0xffffffff;
            partial >>= 32;

            // r1 is stored unmasked here; its extra high bits are shifted out when r1 << 32 forms
            // the low half at the end.
            partial = (am0) * (bm1) + r1;
            r1 = partial;
            partial >>= 32;

            partial += (am1) * bm1 + r2;
            r2 = partial & 0xffffffff;
            partial >>= 32;

            partial += (am2) * bm1 + r3;
            r3 = partial & 0xffffffff;

            // This assignment discards the carry out of r3 from the step above, since it would
            // land at bit 128 or higher.
            partial = (am0) * (bm2) + r2;
            r2 = partial & 0xffffffff;
            partial >>= 32;

            partial += (am1) * bm2 + r3;
            r3 = partial & 0xffffffff;
            // Adds the last term for limb 3; r3 keeps its high bits only until r3 << 32 drops
            // them.
            partial = (am0) * (bm3) + r3;
            r3 = partial;

            return new uint128((r3 << 32) | r2, (r1 << 32) | r0);
        }

        /// <summary>
        /// Follows the uint128 product with the multiplier's upper two limbs taken as zero, so only
        /// terms with bm0 and bm1 appear; the result is again taken modulo 2^128.
        /// </summary>
        public static uint128 operator*(uint128 a, ulong mult)
        {
            ulong am3 = a.m_most >> 32;
            ulong am2 = a.m_most & 0xffffffff;
            ulong am1 = a.m_least >> 32;
            ulong am0 = a.m_least & 0xffffffff;

            ulong bm1 = mult >> 32;
            ulong bm0 = mult & 0xffffffff;

            ulong partial;
            ulong r0, r1, r2, r3;

            partial = am0 * bm0;
            r0 = partial & 0xffffffff;
            partial >>= 32;

            partial += (am1) * bm0;
            r1 = partial & 0xffffffff;
            partial >>= 32;

            partial += (am2) * bm0;
            r2 = partial & 0xffffffff;
            partial >>= 32;

            partial += (am3) * bm0;
            r3 = partial & 0xffffffff;
            partial >>= 32;

            partial = (am0) * (bm1) + r1;
            r1 = partial;
            partial >>= 32;

            partial += (am1) * bm1 + r2;
            r2 = partial & 0xffffffff;
            partial >>= 32;

            partial += (am2) * bm1  + r3;
            r3 = partial;

            return new uint128((r3 << 32) | r2, (r1 << 32) | r0);
        }

        public static uint128 operator*(uint128 a, uint mult)
        {
            ulong low;
            ulong high;
            // Works in one pass with x as the running column sum: each limb product plus a carry
            // below 2^32 fits in 64 bits, and whatever is left in x after the top limb is shifted
            // out by x << 32.
            ulong x = (a.m_least & 0xffffffff ) * (ulong)mult;
            low = x & 0xffffffff;
            x >>= 32;
            x += (a.m_least >> 32) * mult;
            low |= x << 32;
            x >>= 32;
            x += (a.m_most & 0xffffffff) * mult;
            high = x & 0xffffffff;
            x >>= 32;
            x += (a.m_most >> 32) * mult;
            high |= x << 32;
            return new uint128(high, low);
        }

        #endregion //Multiplication

        #region And, Not, Or, Xor

        public static uint128 operator&(uint128 a, uint128 b)
        {
            uint128 c;
            c.m_most = a.m_most & b.m_most;
            c.m_least = a.m_least & b.m_least;
            return c;
        }

        public static uint128 operator&(uint128 a, ulong b)
        {
            uint128 c;
            // ANDing with a ulong clears the high half, since the ulong has no bits above 63.
            c.m_most = 0;
            c.m_least = a.m_least & b;
            return c;
        }

        public static uint128 operator ~(uint128 a) 
        {
            uint128 b;
            b.m_most = ~a.m_most;
            b.m_least = ~a.m_least;
            return b;
        }

        public static uint128 operator-(uint128 a)
        {
            // Computes two's complement negation, ~a + 1 modulo 2^128. When the low half is zero,
            // ~0 + 1 carries into the high half and the low half stays 0 from Zero; otherwise the
            // +1 cannot carry past the low half. So -One gives MaxValue and -Zero gives Zero.
            uint128 result = Zero;
            result.m_most = ~a.m_most;
            if (a.m_least == 0)
            {
                result.m_most++;
            }
            else
            {
                result.m_least = ~a.m_least + 1;
            }
            return result;
        }

        public static uint128 operator|(uint128 a, uint128 b)
        {
            uint128 c;
            c.m_most = a.m_most | b.m_most;
            c.m_least = a.m_least | b.m_least;
            return c;
        }

        public static uint128 operator|(uint128 a, ulong b)
        {
            uint128 c;
            // Only the low half is ORed with the ulong; the high half of a passes through
            // unchanged, and the same holds for the XOR overload below.
            c.m_most = a.m_most;
            c.m_least =  a.m_least | b;
            return c;
        }

        public static uint128 operator^(uint128 a, uint128 b)
        {
            uint128 c;
            c.m_most = a.m_most ^ b.m_most;
            c.m_least = a.m_least ^ b.m_least;
            return c;
        }

        public static uint128 operator^(uint128 a, ulong b)
        {
            uint128 c;
            c.m_most = a.m_most;
            c.m_least = a.m_least ^ b;
            return c;
        }

        #endregion //And, Not, Or, Xor

        #region Bit shift

        /// <summary>
        /// Computes (a &lt;&lt; bits)
        /// </summary>
        public static uint128 operator <<(uint128 a, Int32 bits)
        {
            // Takes the count modulo 128, so a << 128 returns a and a count of -1 becomes 127.
            bits = bits & 0x7f;
            // The early return avoids a.m_least >> 64, which C# treats as a shift by 0 and which
            // would OR the whole low half into the high half.
            if (bits == 0) return a;
            uint128 result;
            // Below 64, the low half's top bits move into the high half; from 64 up, the low half
            // moves wholly into the high half and the old high half is lost. For a = 1 and bits =
            // 70: m_most = 1 << 6 and m_least = 0.
            if (bits < 64)
            {
                result.m_least = a.m_least << bits;
                result.m_most = (a.m_most << bits) | (a.m_least >> (64 - bits));
                return result;
            }
            result.m_least = 0;
            result.m_most = (a.m_least << (bits - 64));
            return result;
        }

        /// <summary>
        /// Computes (a &gt;&gt; bits)
        /// </summary>
        public static uint128 operator >>(uint128 a, Int32 bits)
        {
            // Uses the same masking and early return as the left shift, here to avoid a.m_most <<
            // 64.
            bits = bits & 0x7f;
            if (bits == 0) return a;
            uint128 result;
            if (bits < 64)
            {
                result.m_most = a.m_most >> bits;
                result.m_least = (a.m_least >> bits) | (a.m_most << (64 - bits));
                return result;
            }
            // From 64 up only the high half survives, moved into the low half; for a = 2^64 and
            // bits = 64 the result is 1.
            result.m_most = 0;
            result.m_least = (a.m_most >> (bits - 64));
            return result;
        }

        #endregion //Bit Shift

        #region Divide, Remainder

        /// <summary>
        /// Computes (a / b) for a 32-bit divisor.
        /// </summary>
        public static uint128 operator /(uint128 a, uint b)
        {
            if (b == 0)
            {
                throw new DivideByZeroException();
            }
            if (b == 1)
            {
                return a;
            }

            uint128 result = new uint128();
            // The high half of the quotient is m_most / b. Its remainder is carried down with the
            // next 32 bits of the low half, and since every partial remainder is below b,
            // remainder << 32 plus 32 new bits fits a ulong and each partial quotient fits 32
            // bits. For a = 2^64, b = 3: the first quotient is 0 with remainder 1, the next step
            // gives 1431655765 with remainder 1, so does the last, and the result is
            // 0x5555555555555555.
            result.m_most = a.m_most / b;

            //
            // divide a by b
            ulong n = (a.m_most - ((ulong)result.m_most * b)) << 32;
            n += (a.m_least >> 32);
            result.m_least = (n / b) << 32;
            // n becomes this step's remainder, which is below b.
            n -= ((n / b) * b);

            n <<= 32;
            n += (a.m_least & 0xffffffff);
            result.m_least |= (n / b);
            return result;
        }

        /// <summary>
        /// Binary compute the modulo to the divisor as uint 
        /// </summary>
        public static uint operator %(uint128 a, uint b)
        {
            //
            // Validate
            //
            if (b == 0)
            {
                throw new DivideByZeroException();
            }
            if (b == 1)
            {
                return 0;
            }

            //
            // divide a by b
            ulong n = (a.m_most % b) << 32;
            // Keeps only remainders: the high half's remainder is joined to the low half's upper
            // 32 bits and reduced, then to its lower 32 bits, so the result is below b and fits a
            // uint. For a = 2^64, b = 3, each step leaves 1.
            n += (a.m_least >> 32);
            n %= b;

            n <<= 32;
            n += (a.m_least & 0xffffffff);
            n %= b;

            return (uint)n;
        }

        /// <summary>
        /// Computes both the quotient and reminder between u/v
        /// </summary>
        public static void DivRem(uint128 a, uint  b, out uint128 q, out uint r)
        {
            //
            // Validte
            //
            if (b == 0)
            {
                throw new DivideByZeroException();
            }
            if (b == 1)
            {
                q = a;
                r = 0;
                return;
            }
            
            //
            // divide a by b
            q = new uint128();
            // Runs the same steps as the uint division operator, taking r from the last partial
            // remainder so both results come from one pass.
            q.m_most = a.m_most / b;

            ulong n = (a.m_most - ((ulong)q.m_most * b)) << 32;
            n += (a.m_least >> 32);
            q.m_least = (n / b) << 32;
            n -= ((n / b) * b);

            n <<= 32;
            n += (a.m_least & 0xffffffff);
            q.m_least |= (n / b);
            r = (uint)(n - ((n / b) * b));
        }


        /// <summary>
        /// Division of uint128 by a 64-bit long.
        /// </summary>
        public static uint128 operator /(uint128 a, ulong b)
        {
            uint128 q;
            ulong r;
            // Delegates to the 64-bit DivRem and drops the remainder; a zero divisor throws inside
            // it.
            DivRem(a, b, out q, out r);            
            return q;
        }

        /// <summary>
        /// Modulo of uint128 by a 64-bit long.
        /// </summary>
        public static ulong operator %(uint128 a, ulong b)
        {
            uint128 q;
            ulong r;
            // Keeps only the remainder from the 64-bit DivRem, which is below b.
            DivRem(a, b, out q, out r);
            return r;
        }

        private static int GetNumberOfLeadingZeros(ulong x)
        {
            // Counts leading zeros by binary search, narrowing from 32 bits down to 2; afterwards
            // x is 0 to 3 and the last steps finish the count. Zero gives 64, 1 gives 63, and 2 or
            // 3 give 62.
            int n = 64;
            ulong y = x >> 32;
            if (y != 0)
            {
                n = n - 32;
                x = y;
            }
            y = x >> 16;
            if (y != 0)
            {
                n = n - 16;
                x = y;
            }
            y = x >> 8;
            if (y != 0)
            {
                n = n - 8;
                x = y;
            }
            y = x >> 4;
            if (y != 0)
            {
                n = n - 4;
                x = y;
            }
            y = x >> 2;
            if (y != 0)
            {
                n = n - 2;
                x = y;
            }
            y = x >> 1;
            if (y != 0)
            {
                return n - 2;
            }
            return n - (int)x;
        }

        public static void DivRem(uint128 u, ulong v, out uint128 q, out ulong r)
        {
            // Divides the high half first, then divides the 128-bit value rhi:u.Least, whose
            // quotient fits 64 bits because rhi < v, as two 32-bit quotient digits. For u = 2^64
            // and v = 3: qhi = 0 and rhi = 1, so q = 0x5555555555555555 and r = 1.
            if (v == 1)
            {
                q = u;
                r = 0;
                return;
            }                

            // qhi is the quotient's high half and rhi is u.Most mod v; a zero v throws
            // DivideByZeroException here.
            ulong qhi = u.Most / v;
            ulong rhi = u.Most - v * qhi;
            // Shifting v until its top bit is set makes vn1 at least 2^31, which keeps each
            // estimated digit close enough for the decrement loops below to correct.
            int s = GetNumberOfLeadingZeros(v);
            v = v << s;
            ulong vn1 = v >> 32;
            ulong vn0 = v & 0xffffffff;
            ulong un32, un10;
            // The dividend is shifted by the same s, and since rhi < v, rhi << s loses no bits.
            // The s = 0 case is split out because u.Least >> 64 would be a shift by 0 in C#.
            if (s == 0) 
            {
                un32 = rhi;
                un10 = u.Least;
            }
            else
            {
                un32 = (rhi << s) | (u.Least >> (64 - s));
                un10 = u.Least << s;
            }
            ulong un1 = un10 >> 32;
            ulong un0 = un10 & 0xffffffff; 
            // Estimates the upper quotient digit from the top two dividend digits over vn1; rhat
            // is the matching remainder.
            ulong q1 = un32 / vn1;
            ulong rhat = un32 - q1 * vn1;

            // Lowers q1 while it is 2^32 or more, or while q1 * vn0 shows the estimate exceeds the
            // next dividend digit, and stops once rhat reaches 2^32.
            do
            {
                if (q1 < (1UL << 32) && q1 * vn0 <= ((rhat << 32) + un1))
                {
                    break;
                }
                q1 = q1 - 1;
                rhat = rhat + vn1;
            } while (rhat < (1UL << 32));

            // Multiplies back and subtracts to get the partial remainder; its true value is below
            // v, so arithmetic modulo 2^64 gives it exactly even though un32 << 32 drops high
            // bits.
            ulong un21 = ((un32 << 32) + un1) - (q1 * v);
            // The lower digit is estimated and corrected the same way, using un0.
            ulong q0 = un21 / vn1;
            rhat = un21 - q0 * vn1;

            do
            {
                if (q0 < (1UL << 32) && q0 * vn0 <= ((rhat << 32) + un0))
                {
                    break;
                }
                q0 = q0 - 1;
                rhat = rhat + vn1;
            } while (rhat < (1UL << 32));

            // The remainder is still in normalized scale, so shifting right by s undoes the
            // normalization.
            r = ((un21<<32) + un0 - q0 * v) >> s;
            q = new uint128(qhi, ((q1 << 32) + q0));
        }

        /// <summary>
        /// Division of uint128 by another uint128.
        /// </summary>
        public static uint128 operator /(uint128 a, uint128 b)
        {
            uint128 q, r;
            // Delegates to DivRem and discards r; the % operator below keeps only r.
            DivRem(a, b, out q, out r);
            return q;
        }

        public static uint128 operator %(uint128 a, uint128 b)
        {
            uint128 q, r;
            DivRem(a, b, out q, out r);
            return r;
        }

        /// <summary>
        /// Computes both the quotient and reminder between u/v
        /// </summary>
        public static void DivRem(uint128 u, uint128 v, out uint128 q, out uint128 r)
        {
            // A divisor below 2^64 goes to the 64-bit routine, which also throws
            // DivideByZeroException for zero.
            if ((v.Most == 0))
            {
                ulong r2; 
                DivRem(u, v.Least, out q, out r2);                
                r = new uint128(0, r2);
                return;
            }
            // Since v.Most is nonzero here, a larger high half in v means v > u, so the quotient
            // is 0.
            if (v.Most > u.Most)
            {
                q = uint128.Zero;
                r = u;
                return;
            }

            // With equal high halves the quotient is 0 or 1, because u < (v.Most + 1) * 2^64,
            // which is at most 2 * v when v.Most >= 1.
            if (v.Most == u.Most)
            {
                if (v.Least > u.Least)
                {
                    q = Zero;
                    r = u;
                    return;
                }
                q = One;
                r = u - v;
                return;
            }

            // At this point u.Most > v.Most >= 1. Normalizing makes the divisor's top limb at
            // least 2^31 for the digit estimates; n is 0 to 63.
            int n = GetNumberOfLeadingZeros(v.Most);
            uint128 vv = v << n;

            uint[] vnv;
            // With n >= 32 the low 32 bits of vv are zero, so three limbs are kept; v >= 2^64
            // bounds the quotient below 2^64, which is two digits. With n < 32, v >= 2^96, four
            // limbs are used and the quotient is one digit below 2^32.
            if (n >= 32)
            {
                vnv = new uint[] { (uint)(vv.m_least >> 32), (uint)(vv.m_most), (uint)(vv.m_most >> 32) };
            }
            else
            {
                vnv = new uint[] { (uint)(vv.m_least), (uint)(vv.m_least >> 32), (uint)(vv.m_most), (uint)(vv.m_most >> 32) };
            }

            // m, the divisor's limb count of 3 or 4, sets the window size in the loop.
            int m = vnv.Length;

            uint128 uu = u << n;
            uint[] unv;
            // The limbs above bit 127 hold the bits of u that u << n shifts out, so normalizing
            // loses none of the dividend, and a top limb is always left for the first digit. With
            // n = 0 nothing is shifted out, and 64 - n would be a shift by 64, which C# treats as
            // a shift by 0; 96 - n is the same for n = 32.
            if (n >= 32)
            {
                unv = new uint[] {(uint)uu.m_least, (uint) (uu.m_least >> 32), (uint) uu.m_most, (uint)(uu.m_most >> 32), (uint)(u.m_most >> (64 - n)), n == 32 ? 0 : (uint)(u.m_most >> (96 - n)) };
            }
            else if (n > 0)
            {
                unv = new uint[] { (uint)uu.m_least, (uint)(uu.m_least >> 32), (uint)uu.m_most, (uint)(uu.m_most >> 32), (uint)(u.m_most >> (64 - n)) };
            }
            else
            {
                unv = new uint[] { (uint) u.m_least, (uint) (u.m_least >> 32), (uint ) u.m_most, (uint)(u.m_most >> 32), 0 };
            }

            // Quotient digits, lowest first; entries the loop does not reach stay 0.
            uint[] q2 = new uint[3];

            // One digit per window from the top limb down. With the three-limb divisor the windows
            // stop at limb 1, since the divisor's dropped limb sits below it.
            int j = unv.Length - 1 - m;
            // With m = 4 and five dividend limbs only j = 0 runs; with m = 3 and six limbs, j runs
            // 2 then 1.
            for (; j >= 4 - m; --j)
            {
                // Estimates the digit from the window's top two limbs over the top divisor limb,
                // then corrects it with the second divisor limb as in the 64-bit routine.
                ulong div = (((ulong)unv[j + m]) << 32) + unv[j + m - 1];
                ulong qq = div / vnv[m - 1];
                ulong rr = div - qq * vnv[m - 1];

                do
                {
                    if (qq < (1UL << 32) && qq * vnv[m - 2] <= ((rr << 32) + unv[j + m - 2]))
                    {
                        break;
                    }
                    qq--;
                    rr += vnv[m - 1];
                } while (rr < (1UL << 32));

                // Subtracts qq times the divisor limb by limb. borrow is signed and carries both
                // each product's high half and the borrow read from the sign of t.
                long borrow = 0;
                for (int i = 0; i < m; ++i)
                {
                    ulong s2 = qq * vnv[i];
                    long t = unv[i + j] - borrow - ((long)s2 & 0xffffffff);
                    unv[i + j] = (uint)t;
                    borrow = (long)(s2 >> 32) - (t >> 32);
                }
                // z is the top limb after the subtraction; a negative z means qq was one too
                // large.
                long z = unv[j + m] - borrow;
                unv[j + m] = (uint)(z);
                q2[j] = (uint)qq;

                // Adds the divisor back once and lowers the digit; the carry out of the last limb
                // is added to the top limb, cancelling the wrap left by the negative z.
                if (z < 0)
                {
                    q2[j]--;
                    z = 0;
                    for (int i = 0; i < m; ++i)
                    {
                        z = z + unv[i + j] + vnv[i];
                        unv[i + j] = (uint)z;
                        z = z >> 32;
                    }
                    unv[j + m] = unv[j + m] + (uint)z;
                }                
            }

            // The remainder sits in the low limbs in normalized scale. With n = 0 those are limbs
            // 0 to 3 as they stand, and the quotient is q2[0] alone, its higher digits being 0.
            if (n == 0)
            {
                r = new uint128((ulong)unv[3] << 32 | unv[2], (ulong)unv[1] << 32 | unv[0]);
                q = new uint128((ulong)q2[2], (ulong)q2[1] << 32 | q2[0]);
                return;
            }
            if (n < 32)
            {
                // Shifts each limb right by n, bringing in the next limb's low bits. n = 0 must
                // not reach here, since a uint shift by 32 - 0 acts as a shift by 0 in C#.
                for (int i = 0; i < 4; ++i)
                {
                    unv[i] = (uint)(unv[i] >> n) | (uint)(unv[i + 1] << (32 - n));
                }
                r = new uint128((ulong)unv[3] << 32 | unv[2], (ulong)unv[1] << 32 | unv[0]);
                q = new uint128((ulong)q2[2], (ulong)q2[1] << 32 | q2[0]);
                return;
            }
            
            if (n == 32)
            {                
                // For n = 32 the shift is exactly one limb, so the remainder is limbs 1 to 4 and
                // the digits sit in q2[1] and q2[2].
                r = new uint128((ulong)unv[4] << 32 | unv[3], (ulong)unv[2] << 32 | unv[1]);
                q = new uint128(0, (ulong)q2[2] << 32 | q2[1]);
                return;
            }

            // For n from 33 to 63 the remainder moves down one whole limb plus n - 32 bits,
            // starting from limb 1; 64 - n stays between 1 and 31.
            for (int i = 0; i < 4; ++i)
            {
                unv[i] = (uint)(unv[i + 1] >> (n - 32)) | (uint)(unv[i + 2] << (64 - n));
            }
            r = new uint128((ulong)unv[3] << 32 | unv[2], (ulong)unv[1] << 32 | unv[0]);
            q = new uint128(0, (ulong)q2[2] << 32 | q2[1]);
        }

        #endregion //Divide, Remainder

        #endregion //Basic Arithmetic

        // Inplace logic that avoids copying value

        private void Mutate_ShiftLeft()
        {
            // Doubles the value in place: the low half's top bit moves into the high half, and the
            // high half's top bit is lost.
            m_most = (m_most << 1) | (m_least >> 63);
            m_least <<= 1;
        }

        private void Mutate_Add64(ulong val)
        {
            // The sum wrapped past 2^64 exactly when it is smaller than val, and the carry then
            // goes into the high half; a carry out of the high half is lost.
            m_least = m_least + val; 
            if (m_least < val)
            {
                m_most++;
            }
        }

        #region Comparison To UInt128

        public static Boolean operator <(uint128 a, uint128 b)
        {
            // Uses the same high-then-low order as CompareTo.
            if (a.m_most < b.m_most)
                return true;
            if (b.m_most < a.m_most)
                return false;
            return (a.m_least < b.m_least);

        }

        public static Boolean operator <(uint128 a, ulong b)
        {
            // A value with a nonzero high half is never below a ulong.
            return ((a.m_most == 0) && (a.m_least < b));
        }

        /// <summary>
        /// Returns true if 'a' is less or equal to the big integer 'b'.
        /// </summary>
        public static Boolean operator <=(uint128 a, uint128 b)
        {
            if (a.m_most < b.m_most)
                return true;
            if (b.m_most < a.m_most)
                return false;
            return (a.m_least <= b.m_least);
        }

        public static Boolean operator <=(uint128 a, ulong b)
        {
            return ((a.m_most == 0) && (a.m_least <= b));
        }

        /// <summary>
        /// Returns true if 'a' is greater than the big integer 'b'.
        /// </summary>
        public static Boolean operator >(uint128 a, uint128 b)
        {
            if (a.m_most > b.m_most)
                return true;
            if (b.m_most > a.m_most)
                return false;
            return (a.m_least > b.m_least);
        }

        public static Boolean operator >(uint128 a, ulong b)
        {
            // Any nonzero high half makes the value greater than every ulong.
            return ((a.m_most != 0) || (a.m_least > b));
        }

        /// <summary>
        /// Returns true if 'a' is greater or equal to the big integer 'b'.
        /// </summary>
        public static Boolean operator >=(uint128 a, uint128 b)
        {
            if (a.m_most > b.m_most)
                return true;
            if (b.m_most > a.m_most)
                return false;
            return (a.m_least >= b.m_least);
        }

        public static Boolean operator >=(uint128 a, ulong b)
        {
            return ((a.m_most != 0) || (a.m_least >= b));
        }


        #endregion Comparisons UInt128

        #region String Conversion

        /// <summary>
        /// Converts the value to its decimal string representation.
        /// </summary>
        public String ConvertToDec()
        {
            // Values below 2^64 use ulong formatting; larger ones are built in base 10^8 limbs.
            if (m_most == 0)
            {
                return m_least.ToString();
            }
            // values holds base 10^8 limbs, lowest first, and length indexes the top one; five
            // limbs cover the 39 digits of MaxValue. The top 24 bits seed limb 0, which works
            // because 2^24 is below 10^8.
            int[] values = new Int32[5];
            Int32 length = 0;
            values[0] = (int)(m_most >> 40);
            // Feeds the remaining 13 bytes, from bit 96 down to bit 0, multiplying the limbs by
            // 256 and adding each byte.
            for (int i = 96; i >= 0; i -= 8)
            {
                int temp;
                if (i < 64)
                {
                    temp = (int)(m_least >> i) & 0xff;
                }
                else
                {
                    temp = (int)(m_most >> (i - 64)) & 0xff;
                }
                // Since 10^8 = 390625 * 256, a limb v times 256 is (v / 390625) * 10^8 plus (v %
                // 390625) * 256. The first part carries to the next limb and the second stays,
                // below 10^8. The incoming byte or carry is below 256, so OR fills the eight zero
                // bits left by << 8. For v = 400000: carry 1, and kept (9375 << 8) | temp.
                for (int j = 0; j <= length; j++)
                {
                    int next = values[j] / 390625;
                    values[j] = (Int32)(values[j] - next * 390625);
                    values[j] = (values[j] << 8) | temp;
                    temp = next;
                }
                // A carry left after the top limb starts a new limb.
                if (temp > 0)
                {
                    length += 1;
                    values[length] = temp;
                }
            }

            // The top limb is written unpadded and each lower limb as exactly eight digits, so
            // inner zeros survive: limbs {5, 1} print as 100000005.
            StringBuilder ret = new StringBuilder();
            ret.Append(values[length]);

            for (int i = length - 1; i >= 0; i--)
            {
                ret.Append(values[i].ToString("00000000"));
            }
            return ret.ToString();
        }

        public override String ToString()
        {
            // The decimal text returned here is the form Parse reads back.
            return ConvertToDec();
        }

        #endregion

        #region Specialized Methods ToByteArrayUnsigned, ToBitMask

        public ushort Get16(int byteOffset)
        {
            // Reads two bytes as a big-endian ushort, with offset 0 the most significant byte.
            // Offsets 0 to 6 lie in the high half (offset 0 shifts by 48) and 8 to 14 in the low
            // half. Offset 7 spans both halves, taking m_most's last byte and m_least's first. Any
            // other offset, including 15, throws.
            if( 0 <= byteOffset && byteOffset <= 6)
            {
                return (ushort)((m_most >> ((6 - byteOffset) * 8)) & 0xffffu);
            }
            if (8 <= byteOffset && byteOffset <= 14)
            {
                return (ushort)((m_least >> ((14 - byteOffset) * 8)) & 0xffffu);
            }
            if( 7 == byteOffset)
            {
                return (ushort)(((m_most & 0xff) << 8) | (m_least >> 56));
            }
            throw new Exception("Invalid Byte Offset");
        }

        /// <summary>
        /// Converts the uint128 into a 16-byte big endian byte array.
        /// </summary>
        public byte[] Get128BigEndian()
        {
            // Fills a new 16-byte array, which the byte-array constructor with kBigEndian reads
            // back to the same value.
            byte[] b = new byte[16];
            Get128BigEndian(b, 0);
            return b;
        }

        public void Get128BigEndian(byte[] val, int start)
        {
            // Writes the most significant byte first at start; val needs room for 16 bytes from
            // start, or the write past the end throws.
            val[start + 0] = (byte)(m_most >> 56);
            val[start + 1] = (byte)(m_most >> 48);
            val[start + 2] = (byte)(m_most >> 40);
            val[start + 3] = (byte)(m_most >> 32);
            val[start + 4] = (byte)(m_most >> 24);
            val[start + 5] = (byte)(m_most >> 16);
            val[start + 6] = (byte)(m_most >> 8);
            val[start + 7] = (byte)(m_most);
            val[start + 8] = (byte)(m_least >> 56);
            val[start + 9] = (byte)(m_least >> 48);
            val[start + 10] = (byte)(m_least >> 40);
            val[start + 11] = (byte)(m_least >> 32);
            val[start + 12] = (byte)(m_least >> 24);
            val[start + 13] = (byte)(m_least >> 16);
            val[start + 14] = (byte)(m_least >> 8);
            val[start + 15] = (byte)(m_least);
        }

        // Return low bit position in a number which is nonzero
        private static int GetLowBitNotZero(ulong val)
        {
            // Binary search for the lowest set bit: a nonzero val << k shows a set bit in the low
            // 64 - k bits, so the answer drops by k and the search continues in the shifted value.
            // For val = 1 every step succeeds and the result is 0; for 1 << 63 none does and the
            // result is 63; zero also gives 63.
            int bitPos = 63;
            unchecked
            {
                ulong temp;

                temp = val << 32;
                if (temp != 0)
                {
                    bitPos -= 32;
                    val = temp;
                }

                temp = val << 16;
                if (temp != 0)
                {
                    bitPos -= 16;
                    val = temp;
                }

                temp = val << 8;
                if (temp != 0)
                {
                    bitPos -= 8;
                    val = temp;
                }

                temp = val << 4;
                if (temp != 0)
                {
                    bitPos -= 4;
                    val = temp;
                }

                temp = val << 2;
                if (temp != 0)
                {
                    bitPos -= 2;
                    val = temp;
                }
                temp = val << 1;
                if (temp != 0)
                {
                    bitPos -= 1;
                }
            }
            return bitPos;
        }

        /// <summary>
        /// Computes the zero - indexed position of the least significant 1 - bit
        /// of this uint128, or Int32.MaxValue when the value is zero.
        /// </summary>
        public int GetLowBit()
        {
            // A zero low half sends the search to the high half, offset by 64, so 2^64 gives 64.
            if (m_least == 0)
            {
                if (m_most == 0)
                {
                    return Int32.MaxValue;
                }
                else
                {
                    return GetLowBitNotZero(m_most) + 64;
                }
            }
            else
            {
                return GetLowBitNotZero(m_least);
            }
        }

        /// <summary>
        /// Get the zero-indexed position of the most significant 1-bit, or -1 when the value is zero.
        /// </summary>
        private static int GetHighBit(ulong val)
        {
            // Zero has 64 leading zeros, so it gives -1.
            return 63 - GetNumberOfLeadingZeros(val);
        }

        public int GetHighBit()
        {
            // A nonzero high half decides the result, plus 64; a zero value gives -1 through the
            // low half.
            if (m_most == 0)
            {
                return GetHighBit(m_least);
            }
            else
            {
                return GetHighBit(m_most) + 64;
            }
        }

        public static uint128 Multiply(ulong a, ulong b)
        {
            ulong rHigh;
            ulong rLow;
            // Gives the full 128-bit product of two ulongs, which cannot overflow, unlike the
            // operators that keep only 128 bits.
            Multiply(a, b, out rHigh, out rLow);
            return new uint128(rHigh, rLow);
        }

        public static void Multiply(ulong a, ulong b, out ulong rHigh, out ulong rLow)
        {
            unchecked
            {
                // Builds the product from 32-bit halves: aHigh * bHigh goes to the high word and
                // aLow * bLow to the low word. Each cross product adds its upper 32 bits to the
                // high word and its lower 32 bits, shifted up, to the low word, with a carry when
                // that sum wraps. For a = b = 2^32, only aHigh * bHigh is nonzero, giving rHigh =
                // 1 and rLow = 0.
                ulong aHigh = (ulong)(a >> 32);
                ulong aLow = (ulong)(a & 0xFFFFFFFFUL);
                ulong bHigh = (ulong)(b >> 32);
                ulong bLow = (ulong)(b & 0xFFFFFFFFUL);

                rHigh = (ulong)(aHigh * bHigh);
                rLow = (ulong)(aLow * bLow);

                ulong t = (ulong)((aLow) * (bHigh));
                rHigh = (ulong)(rHigh + (t >> 32));
                t <<= 32;
                rLow = (ulong)(rLow + t);
                if (rLow < (t))
                {
                    ++rHigh;
                }

                t = (ulong)((aHigh) * (bLow));
                rHigh = (ulong)(rHigh + (t >> 32));
                t <<= 32;
                rLow = (ulong)(rLow + t);
                if (rLow < (t))
                {
                    rHigh = (ulong) (rHigh + 1);
                }
            }
        }

        /// <summary>
        /// Return the population count of this number (the number of bits that are set).
        /// </summary>
        public int GetBitCount()
        {
            unchecked
            {
                // Counts each half with parallel steps: bits in pairs, then nibbles, then bytes,
                // then the byte counts folded into the low byte. Each half's count is at most 64,
                // so the sum is at most 128, and & 0xff drops the leftover upper bytes.
                ulong x = m_most;
                x -= ((x >> 1) & 0x5555555555555555);
                x = (x & 0x3333333333333333) + ((x >> 2) & 0x3333333333333333);
                x = (x + (x >> 4)) & 0x0f0f0f0f0f0f0f0f;
                x += (x >> 8);
                x += (x >> 16);
                x += (x >> 32);

                ulong y = m_least;
                y -= ((y >> 1) & 0x5555555555555555);
                y = (y & 0x3333333333333333) + ((y >> 2) & 0x3333333333333333);
                y = (y + (y >> 4)) & 0x0f0f0f0f0f0f0f0f;
                y += (y >> 8);
                y += (y >> 16);
                y += (y >> 32);
                return (Int32)(x + y) & 0xff;
            }
        }

        #endregion //ToByteArrayUnsigned

    }

}
