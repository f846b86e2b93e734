/*
 * Implements an unsigned 128-bit integer as two 64-bit halves, with wrapping arithmetic and a
 * sticky overflow flag instead of exceptions. Subtraction, negation, increment and decrement are
 * built on addition. Division and modulo use 64-bit hardware division when the dividend fits in
 * the low half, and otherwise a 128-step shift-and-subtract routine. Every text conversion
 * (decimal, hex, MAC, IPv4, IPv6) works by repeated DivRem, peeling off the lowest digit or group
 * and inserting it at the front of a StringBuilder. Comparisons look only at the two halves.
 */
using System;
using System.Numerics;
using System.Text;

namespace Ixlevik.RpFramework.Math
{
    /// <summary>
    /// Defines a 128-bit unsigned integer value type.
    /// </summary>
    public struct UInt128 : IFormattable, IComparable, IComparable<UInt128>, IEquatable<UInt128>
    {
        #region Variables

        /// <summary>
        /// Sticky overflow flag: +, - and * can set it, and every operator ORs in the flags of its
        /// operands. Compare, ==, Equals and GetHashCode ignore it, so two values that differ only
        /// in this flag are equal.
        /// </summary>
        private bool m_overflow;
        /// <summary>
        /// The value is m_hi * 2^64 + m_lo; every operator works on these two halves or on 32-bit
        /// limbs cut from them.
        /// </summary>
        private ulong m_hi, m_lo;
        private const ulong HIGHBIT = 0x8000000000000000;
        /// <summary>
        /// A digit's value is its index here, so the 36 entries cap the radix that ToString accepts
        /// at 36.
        /// </summary>
        private const string DIGITS = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        #endregion

        #region Constructors

        public UInt128(ulong val)
        {
            m_overflow = false;
            m_lo = val;
            m_hi = 0;
        }

        /// <summary>
        /// Sign-extends into the high half, so -1 yields all 128 bits set (MaxValue is built this
        /// way) and -2 yields 2^128 - 2.
        /// </summary>
        public UInt128(long val)
        {
            m_overflow = false;
            m_lo = (ulong)val;
            m_hi = (ulong)(val < 0 ? -1 : 0);
        }

        public UInt128(UInt128 val)
        {
            m_overflow = val.m_overflow;
            m_lo = val.m_lo;
            m_hi = val.m_hi;
        }

        /// <summary>
        /// The arguments are 32-bit limbs from least to most significant: ll is bits 0-31 and hh is
        /// bits 96-127.
        /// </summary>
        public UInt128(uint ll, uint lh, uint hl, uint hh)
        {
            m_overflow = false;
            m_lo = (ulong)ll;
            m_lo |= ((ulong)lh << 32);
            m_hi = (ulong)hl;
            m_hi |= ((ulong)hh << 32);
        }

        /// <summary>
        /// Creates an instance of UInt128 from a string. Assumes decimal format.
        /// </summary>
        /// <param name="i_value"></param>
        /// <returns></returns>
        public static UInt128 Parse(string i_value)
        {
            return Parse(i_value, 10);
        }

        /// <summary>
        /// Creates an instance of UInt128 from a string. Assumes the specified radix.
        /// </summary>
        /// <param name="i_value"></param>
        /// <param name="radix"></param>
        /// <returns></returns>
        public static UInt128 Parse(string i_value, int radix)
        {
            // r holds the place value of the current digit; the string is read right to left, so r
            // is multiplied by the radix after each accepted digit.
            UInt128 r = new UInt128(1);
            UInt128 ret = ((UInt128)0);
            i_value = i_value.ToUpper().Trim();

            for (int i = i_value.Length - 1; i >= 0; i--)
            {
                int c = i_value[i];

                if (c >= '0' && c <= '9')
                {
                    c = c - '0';
                }
                else if (c >= 'A' && c <= 'Z')
                {
                    c = c - 'A' + 10;
                }
                else
                {
                    // Any character other than a letter or digit is skipped without advancing r,
                    // so a sign, spaces or separators between digits do not count as digit
                    // positions.
                    continue;
                }

                if (c >= radix)
                {
                    throw new ArithmeticException("Invalid string in constructor.");
                }

                // Example: "1F" in radix 16 reads F first, adding 15 * 1, then 1, adding 1 * 16,
                // for 31.
                ret = ret + r * (UInt128)c;
                r = r * radix;
            }

            // A leading '-' was skipped in the loop; the magnitude is then negated to its
            // two's-complement form, so "-1" parses to MaxValue.
            if (i_value.Length != 0 && i_value[0] == '-')
            {
                ret = -ret;
            }

            return ret;
        }

        #endregion Constructors

        #region Properties

        public ulong Low
        {
            get
            {
                return m_lo;
            }
        }

        public ulong High
        {
            get
            {
                return m_hi;
            }
        }

        public bool Overflow
        {
            get
            {
                return m_overflow;
            }
            set
            {
                m_overflow = value;
            }
        }

        #endregion Properties

        #region Implicit Conversions

        public static implicit operator UInt128(ulong val)
        {
            return new UInt128(val);
        }

        public static implicit operator UInt128(long val)
        {
            return new UInt128(val);
        }

        public static implicit operator UInt128(uint val)
        {
            return new UInt128((ulong)val);
        }

        public static implicit operator UInt128(int val)
        {
            return new UInt128((long)val);
        }

        #endregion Implicit Conversions

        #region Operators

        /// <summary>
        /// Each half is added with wraparound; carryHi detects a carry out of bit 127 and carryLo
        /// one out of bit 63.
        /// </summary>
        public static UInt128 operator +(UInt128 a, UInt128 b)
        {
            UInt128 ret = new UInt128(0);
            ulong newLo = unchecked(a.m_lo + b.m_lo);
            ulong newHi = unchecked(a.m_hi + b.m_hi);
            // a + b wraps past ulong.MaxValue exactly when b > MaxValue - a; this test avoids
            // needing a wider type.
            bool carryLo = b.m_lo > ulong.MaxValue - a.m_lo;
            bool carryHi = b.m_hi > ulong.MaxValue - a.m_hi;

            ret.m_overflow = carryHi | a.m_overflow | b.m_overflow;
            ret.m_lo = newLo;
            ret.m_hi = newHi;

            // The low carry is added to the high half; if that makes the high half wrap to 0, the
            // sum also passed 2^128.
            if (carryLo)
            {
                ret.m_hi++;
                ret.m_overflow |= ret.m_hi == 0;
            }

            return ret;
        }

        public static UInt128 operator -(UInt128 a, UInt128 b)
        {
            UInt128 ret = a + (-b);
            // The flag from a + (-b) is replaced, because negating b sets it when b is 0; the
            // result overflows only when a < b, e.g. 1 - 2 gives MaxValue with the flag set.
            ret.m_overflow = a.m_overflow | b.m_overflow | (a < b);
            return ret;
        }

        /// <summary>
        /// Schoolbook multiplication over four 32-bit limbs; partial products landing at limb index
        /// 4 or higher are dropped and recorded in the overflow flag.
        /// </summary>
        public static UInt128 operator *(UInt128 a, UInt128 b)
        {
            UInt128 ret = new UInt128(0);
            uint[] X = new uint[] { (uint)a.m_lo, (uint)(a.m_lo >> 32), (uint)a.m_hi, (uint)(a.m_hi >> 32) };
            uint[] Y = new uint[] { (uint)b.m_lo, (uint)(b.m_lo >> 32), (uint)b.m_hi, (uint)(b.m_hi >> 32) };
            uint[] T = new uint[4];
            ret.m_overflow = a.m_overflow | b.m_overflow;

            for (int i = 0; i < X.Length; i++)
            {
                if (X[i] != 0)
                {
                    ulong carry = 0;
                    // Limb X[i] is multiplied by Y[0..3-i] and added into T[i..3]; each 64-bit val
                    // fits because 32x32 bits plus two 32-bit addends stays below 2^64.
                    for (int j = i, k = 0; j < T.Length; j++, k++)
                    {
                        ulong val = ((ulong)X[i]) * Y[k] + T[j] + carry;
                        T[j] = (uint)val;
                        carry = val >> 32;
                    }

                    if (carry != 0)
                    {
                        // We overflowed past our 16 bytes
                        ret.m_overflow = true;
                    }

                    // Limbs of Y from index 4 - i upward would land beyond limb 3 when multiplied
                    // by a nonzero X[i]; e.g. i = 1 with Y[3] != 0 puts a term at limb 4.
                    for (int k = T.Length - i; k < Y.Length; k++)
                    {
                        ret.m_overflow |= Y[k] != 0;
                    }
                }
            }

            ret.m_lo = T[0];
            ret.m_lo |= ((ulong)T[1] << 32);
            ret.m_hi = T[2];
            ret.m_hi |= ((ulong)T[3] << 32);

            return ret;
        }

        public static UInt128 operator /(UInt128 n, UInt128 d)
        {
            // Both fast paths return early: n < d gives quotient 0, and if n fits in 64 bits then
            // d, being no larger, does too, so ulong division is exact.
            if (d.m_lo == 0 && d.m_hi == 0)
            {
                throw new DivideByZeroException();
            }

            if (n < d)
            {
                return new UInt128(0) { m_overflow = n.m_overflow | d.m_overflow };
            }

            if (n.m_hi == 0)
            {
                return new UInt128(n.m_lo / d.m_lo) { m_overflow = n.m_overflow | d.m_overflow };
            }

            UInt128 rem;
            return Div(n, d, out rem);
        }

        public static UInt128 operator %(UInt128 n, UInt128 d)
        {
            if (d.m_lo == 0 && d.m_hi == 0)
            {
                throw new DivideByZeroException();
            }

            if (n < d)
            {
                return new UInt128(n) { m_overflow = n.m_overflow | d.m_overflow };
            }

            if (n.m_hi == 0)
            {
                return new UInt128(n.m_lo % d.m_lo) { m_overflow = n.m_overflow | d.m_overflow };
            }

            UInt128 rem;
            Div(n, d, out rem);
            return rem;
        }

        /// <summary>
        /// Returns the quotient and sets remainder from the same pass; the fast paths mirror those
        /// of / and %, and both outputs carry the combined overflow flag.
        /// </summary>
        public static UInt128 DivRem(UInt128 n, UInt128 d, out UInt128 remainder)
        {
            if (d.m_lo == 0 && d.m_hi == 0)
            {
                throw new DivideByZeroException();
            }

            if (n < d)
            {
                remainder = new UInt128(n);
                UInt128 quotient = new UInt128(0);
                remainder.m_overflow = quotient.m_overflow = n.m_overflow | d.m_overflow;
                return quotient;
            }

            if (n.m_hi == 0)
            {
                remainder = new UInt128(n.m_lo % d.m_lo);
                UInt128 quotient = new UInt128(n.m_lo / d.m_lo);
                remainder.m_overflow = quotient.m_overflow = n.m_overflow | d.m_overflow;
                return quotient;
            }

            return Div(n, d, out remainder);
        }

        /// <summary>
        /// Division implementation - left shift method.
        /// </summary>
        /// <see cref="http://en.wikipedia.org/wiki/Division_(digital)#Left_shift_method"/>
        /// <param name="n"></param>
        /// <param name="d"></param>
        /// <param name="remainder"></param>
        /// <returns></returns>
        private static UInt128 Div(UInt128 n, UInt128 d, out UInt128 remainder)
        {
            // q starts as n; each step shifts one bit of n out of the top of q into the remainder
            // and shifts one quotient bit into the bottom of q, so after 128 steps q holds only
            // the quotient.
            UInt128 q = n;
            int i = 0;

            remainder = (new UInt128());
            q.m_overflow = n.m_overflow | d.m_overflow;

            for (i = 0; i < 128; i++)		// We only have 128 bits to divide
            {
                // Perform left shift on remainder, filling in the right most bit with the
                // value of the most significant bit of q.
                remainder <<= 1;
                if ((q.m_hi & HIGHBIT) != 0)
                {
                    remainder |= 1;
                }

                // Now perform left shift on q
                q <<= 1;

                // If the partial remainder now holds at least d, d is subtracted and a 1 is placed
                // in the quotient's freshly vacated low bit.
                if (remainder >= d)
                {
                    remainder = remainder - d;
                    q.m_lo |= 1;
                }
            }

            // The subtraction inside the loop can change remainder's flag; it is overwritten here
            // so remainder and quotient share the combined flag of n and d.
            remainder.m_overflow = q.m_overflow;
            return q;
        }

        /// <summary>
        /// Shifts never set the overflow flag, but bits pushed out are lost. Counts from 64 upward
        /// move the low half into the high half.
        /// </summary>
        public static UInt128 operator <<(UInt128 b, int shift)
        {
            UInt128 ret = new UInt128(0);
            ret.m_overflow = b.m_overflow;
            if (shift >= 64)
            {
                ret.m_hi = b.m_lo << (shift - 64);
                ret.m_lo = 0;
            }
            else
            {
                // C# masks ulong shift counts to 6 bits, so b.m_lo >> 64 would act as >> 0; the
                // zero-shift case must give no carry.
                ulong carry = shift == 0 ? 0 : b.m_lo >> (64 - shift);
                ret.m_lo = b.m_lo << shift;
                ret.m_hi = (b.m_hi << shift) | carry;
            }

            return ret;
        }

        public static UInt128 operator >>(UInt128 b, int shift)
        {
            UInt128 ret = new UInt128(0);
            ret.m_overflow = b.m_overflow;
            if (shift >= 64)
            {
                ret.m_hi = 0;
                ret.m_lo = b.m_hi >> (shift - 64);
            }
            else
            {
                // Same guard as in <<: with a shift of 0, b.m_hi << 64 would act as << 0 and copy
                // the whole high half into the low half.
                ulong carry = shift == 0 ? 0 : b.m_hi << (64 - shift);
                ret.m_lo = (b.m_lo >> shift) | carry;
                ret.m_hi = b.m_hi >> shift;
            }

            return ret;
        }

        /// <summary>
        /// The bitwise operators combine the halves independently and keep the union of both
        /// operands' overflow flags.
        /// </summary>
        public static UInt128 operator |(UInt128 a, UInt128 b)
        {
            return new UInt128()
            {
                m_overflow = a.m_overflow | b.m_overflow,
                m_lo = a.m_lo | b.m_lo,
                m_hi = a.m_hi | b.m_hi
            };
        }

        public static UInt128 operator &(UInt128 a, UInt128 b)
        {
            return new UInt128()
            {
                m_overflow = a.m_overflow | b.m_overflow,
                m_lo = a.m_lo & b.m_lo,
                m_hi = a.m_hi & b.m_hi
            };
        }

        public static UInt128 operator ^(UInt128 a, UInt128 b)
        {
            return new UInt128()
            {
                m_overflow = a.m_overflow | b.m_overflow,
                m_lo = a.m_lo ^ b.m_lo,
                m_hi = a.m_hi ^ b.m_hi
            };
        }

        public static UInt128 operator --(UInt128 b)
        {
            return new UInt128(b - ((UInt128)1));
        }

        public static UInt128 operator ++(UInt128 b)
        {
            return new UInt128(b + ((UInt128)1));
        }

        public static UInt128 operator ~(UInt128 b)
        {
            return new UInt128() { m_overflow = b.m_overflow, m_lo = ~b.m_lo, m_hi = ~b.m_hi };
        }

        public static UInt128 operator -(UInt128 b)
        {
            // Two's complement: invert, then add 1. For 0 this wraps through both halves back to 0
            // and sets the flag via the addition.
            UInt128 ret = new UInt128(~b);
            ret.m_overflow = b.m_overflow;

            // The + operator ORs in ret's flag, so the flag copied from b survives the increment.
            ret += ((UInt128)1);

            return ret;
        }

        public static bool operator >(UInt128 a, UInt128 b)
        {
            return UInt128.Compare(a, b) > 0;
        }

        public static bool operator >=(UInt128 a, UInt128 b)
        {
            return UInt128.Compare(a, b) >= 0;
        }

        public static bool operator <(UInt128 a, UInt128 b)
        {
            return UInt128.Compare(a, b) < 0;
        }

        public static bool operator <=(UInt128 a, UInt128 b)
        {
            return UInt128.Compare(a, b) <= 0;
        }

        public static bool operator ==(UInt128 a, UInt128 b)
        {
            return UInt128.Compare(a, b) == 0;
        }

        public static bool operator !=(UInt128 a, UInt128 b)
        {
            return UInt128.Compare(a, b) != 0;
        }

        #endregion Operators

        #region Static

        /// <summary>
        /// The value of an unsigned 128-bit number with all bits set (2 ^ 128 - 1).
        /// </summary>
        public static readonly UInt128 MaxValue = new UInt128(-1L);
        /// <summary>
        /// The value of an unsigned 128-bit number with no bits set (0)
        /// </summary>
        public static readonly UInt128 MinValue = new UInt128(0);

        #endregion Static

        #region System.Object Overrides

        /// <summary>
        /// Built from the halves alone, matching Equals, which also ignores the overflow flag.
        /// </summary>
        public override int GetHashCode()
        {
            return m_hi.GetHashCode() ^ m_lo.GetHashCode();
        }

        public int CompareTo(UInt128 a)
        {
            return UInt128.Compare(this, a);
        }

        /// <summary>
        /// The unboxing cast throws for null or for any boxed type other than UInt128, and
        /// Equals(Object) inherits this.
        /// </summary>
        public int CompareTo(Object a)
        {
            return UInt128.Compare(this, (UInt128)a);
        }

        public override bool Equals(Object a)
        {
            return this.CompareTo(a) == 0;
        }

        public bool Equals(UInt128 a)
        {
            return this.CompareTo(a) == 0;
        }

        /// <summary>
        /// Unsigned order: the high halves decide unless equal, then the low halves; the overflow
        /// flag plays no part.
        /// </summary>
        public static int Compare(UInt128 a, UInt128 b)
        {
            int ret = 0;

            if (a.m_hi > b.m_hi)
            {
                ret = 1;
            }
            else if (a.m_hi < b.m_hi)
            {
                ret = -1;
            }
            else if (a.m_lo > b.m_lo)
            {
                ret = 1;
            }
            else if (a.m_lo < b.m_lo)
            {
                ret = -1;
            }

            return ret;
        }

        /// <summary>
        /// Formats only the low 48 bits as six two-digit hex bytes, most significant first; e.g.
        /// 0x0123456789AB becomes "01:23:45:67:89:AB", and higher bits are ignored.
        /// </summary>
        public string ToMac48String()
        {
            StringBuilder ret = new StringBuilder();
            UInt128 curr = this;
            UInt128 rem;

            for (int i = 0; i < 6; i++)
            {
                curr = UInt128.DivRem(curr, 256, out rem);

                if (i != 0)
                {
                    ret.Insert(0, ':');
                }

                ret.Insert(0, rem.m_lo.ToString("X2"));
            }

            return ret.ToString();
        }

        public string ToIp4String()
        {
            StringBuilder ret = new StringBuilder();
            UInt128 curr = this;
            UInt128 rem;

            for (int i = 0; i < 4; i++)
            {
                curr = UInt128.DivRem(curr, 256, out rem);

                if (i != 0)
                {
                    ret.Insert(0, '.');
                }

                ret.Insert(0, rem.m_lo);
            }

            return ret.ToString();
        }

        /// <summary>
        /// Formats all 128 bits as eight four-digit uppercase hex groups separated by colons,
        /// without shortening runs of zero groups.
        /// </summary>
        public string ToIp6String()
        {
            StringBuilder ret = new StringBuilder();
            UInt128 curr = this;
            UInt128 rem;

            for (int i = 0; i < 8; i++)
            {
                curr = UInt128.DivRem(curr, 0x10000, out rem);

                if (i != 0)
                {
                    ret.Insert(0, ':');
                }

                ret.Insert(0, rem.m_lo.ToString("X4"));
            }

            return ret.ToString();
        }

        /// <summary>
        /// The parameterless form prints hexadecimal, while ToString(string) with a null or empty
        /// format prints decimal.
        /// </summary>
        public override string ToString()
        {
            return this.ToString(16, 0);
        }

        public string ToString(int i_radix, int leads)
        {
            if (i_radix < 2 || i_radix > DIGITS.Length)
            {
                throw new ArgumentException("Radix must be >= 2 and <= " + DIGITS.Length.ToString());
            }

            StringBuilder ret = new StringBuilder();
            UInt128 curr = this;
            UInt128 rem;

            // The do-while emits at least one digit, so zero prints as "0" instead of an empty
            // string.
            do
            {
                curr = UInt128.DivRem(curr, i_radix, out rem);
                ret.Insert(0, DIGITS[(int)rem.m_lo]);
            } while (curr != ((UInt128)0));

            // Left-pads with zeros up to leads characters; longer output is never truncated.
            if (ret.Length < leads)
            {
                ret.Insert(0, "0", leads - ret.Length);
            }

            return ret.ToString();
        }

        #endregion System.Object Overrides

        #region System.Object Overrides

        public string ToString(int i_radix)
        {
            return this.ToString(i_radix, 0);
        }

        #endregion System.Object Overrides

        #region IFormattable Members

        public string ToString(string format)
        {
            return this.ToString(format, null);
        }

        /// <summary>
        /// formatProvider is not read; only the format string chooses the output.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (format == null || format.Length == 0)
            {
                return this.ToString(10, 0);
            }

            int leads = 0;
            // A trailing number after the first letter is a minimum width, e.g. "X8" becomes radix
            // 16 padded to 8 digits; "MAC" or "ip4" are left intact because their second character
            // is not a digit.
            if (format.Length > 1 && Char.IsDigit(format[1]))
            {
                leads = Int32.Parse(format.Substring(1));
                format = format.Substring(0, 1);
            }

            switch (format)
            {
                case "X":
                    return this.ToString(16, leads);

                case "x":
                    return this.ToString(16, leads).ToLower();

                case "d":
                case "D":
                case "n":
                case "N":
                    return this.ToString(10, leads);

                case "MAC":
                    return this.ToMac48String();

                case "mac":
                    return this.ToMac48String().ToLower();

                case "ip4":
                case "IP4":
                    return this.ToIp4String();

                case "ip6":
                    return this.ToIp6String().ToLower();

                case "IP6":
                    return this.ToIp6String();

                default:
                    {
                        throw new FormatException(String.Format("Invalid format string: '{0}'", format));
                    }
            }
        }

        #endregion IFormattable Members
    }
}
