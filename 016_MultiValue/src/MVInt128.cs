using System;
using System.Text;

namespace MultiValue
{
    /// <summary>
    /// A 128-bit integer value type or an IPv6 address.
    /// </summary>
    public class MVInt128 : MVValue, IComparable<MVValue>, IEquatable<MVValue>
    {
        /// <summary>
        /// A process-wide switch read on every kIPv6 format call. When true, all eight groups are
        /// printed in full; when false, FormatIPv6 produces the compressed form.
        /// </summary>
        public static bool UseLegacyIPv6Formatting = true;

        /// <summary>
        /// No member changes v after construction, so Zero, One and this can be handed out.
        /// </summary>
        private readonly uint128 v;
        public static readonly MVInt128 Zero = new MVInt128(uint128.Zero);
        public static readonly MVInt128 One = new MVInt128(uint128.One);

        /// <summary>
        /// Construct an MVInt128
        /// </summary>
        public MVInt128(uint128 val)
        {
            v = val;
        }

        /// <summary>
        /// Construct an MVInt128 of desired range
        /// </summary>
        public MVInt128(uint128 val, int bits)
        {
            if (bits >= 128)
            {
                v = val;
            }
            else
            {
                // Builds (1 << bits) - 1 in 128-bit arithmetic, e.g. bits = 72 keeps the low 64
                // bits plus 8 more. Widths of 128 or more skip the mask entirely.
                uint128 mask = (new uint128(1UL) << bits) - new uint128(1UL);
                v = val & mask;
            }
        }

        /// <summary>
        /// Return a new MVValue that is a copy of ourself
        /// but trimmed to the specified bit width (useful
        /// to make sure an Add, Multiply, etc. doesn't
        /// overflow our bandwidth)
        /// </summary>
        public MVValue TrimToBits(int bits)
        {
            if (bits >= 128) return this;

            uint128 mask = (new uint128(1UL) << bits) - new uint128(1UL);
            if (v <= mask) return this;

            return new MVInt128(v & mask);
        }

        /// <summary>
        /// Construct an MVInt128 from a uint64
        /// </summary>
        public MVInt128(ulong val)
        {
            v = new uint128(val);
        }

        /// <summary>
        /// Construct an MVInt128 from an array
        /// </summary>
        public MVInt128(byte[] val, MVValueBinaryFormat format)
        {
            // At most 16 bytes fit in 128 bits, so longer input is rejected before conversion.
            if (val.Length > 16) throw new ArgumentException("Array length should be <= 16");
            v = new uint128(val, format);
        }

        /// <summary>
        /// Add one value to ourself
        /// </summary>
        public MVValue Add(MVValue other, int bits)
        {
            // other must be an MVInt128, or the cast throws InvalidCastException. The sum is
            // masked afterwards, so carries past the width are dropped.
            return new MVInt128(v + ((MVInt128)other).v, bits);
        }

        /// <summary>
        /// Subtract a value from ourself
        /// </summary>
        public MVValue Subtract(MVValue other, int bits)
        {
            return new MVInt128(v - ((MVInt128)other).v, bits);
        }

        /// <summary>
        /// Multiply by a ulong
        /// </summary>
        public MVValue Multiply(ulong other, int bits)
        {
            return new MVInt128(v * other, bits);
        }

        /// <summary>
        /// Multiply by an integer of the same
        /// size value type.  This is more
        /// efficient than the generic Multiply
        /// </summary>
        public MVValue MultiplySame(MVValue other, int bits)
        {
            uint128 o = ((MVInt128)other).v;
            return new MVInt128(v * o, bits);
        }

        /// <summary>
        /// Is division supported?
        /// </summary>
        public bool SupportsDivision()
        {
            return true;
        }

        /// <summary>
        /// Divide by another MVValue, return ulong.MaxValue if the result doesn't fit in a ulong
        /// </summary>
        public ulong Divide(MVValue other)
        {
            uint128 o = ((MVInt128)other).v;
            // When the divisor's high half is zero, v >= o * 2^64 means the quotient needs more
            // than 64 bits. If o.Most is non-zero, the quotient is below 2^64 and the test is
            // skipped. A zero divisor also passes the test, because o << 64 is then 0.
            if ((o.Most == 0) && ((v >= (o << 64))))
            {
                // Result too big for a ulong, or division by zero
                if (o.Least == 0) throw new DivideByZeroException();
                // Saturates: v = 2^70 with o = 4 would give 2^68, so ulong.MaxValue is returned
                // instead.
                return ulong.MaxValue;
            }

            // The quotient fits in 64 bits here, so keeping only the low half loses nothing.
            return (v / o).Least;
        }

        /// <summary>
        /// Divide by an integer of the same size value type.  This is more
        /// efficient than the generic Divide
        /// </summary>
        public MVValue DivideSame(MVValue other)
        {
            return new MVInt128(v / ((MVInt128)other).v);
        }

        /// <summary>
        /// AND with another MVValue
        /// </summary>
        public MVValue And(MVValue other)
        {
            return new MVInt128(v & ((MVInt128)other).v);
        }

        /// <summary>
        /// XOR with another MVValue
        /// </summary>
        public MVValue XOR(MVValue other)
        {
            return new MVInt128(v ^ ((MVInt128)other).v);
        }

        /// <summary>
        /// Returns true if our value is less than the other
        /// </summary>
        public bool LessThan(MVValue other)
        {
            MVInt128 o = other as MVInt128;
            if (o == null)
            {
                // Values that are not kNormal count as larger than any MVInt128, consistent with
                // CompareTo.
                if (other.GetValueType() != MVValueType.kNormal) return true;
                throw new ArgumentException("MVValue.LessThan only supports same type or MVSpecial");
            }

            return v < o.v;
        }

        /// <summary>
        /// Compare with another MVValue, returning <0 if this is less than
        /// other and >0 if this is greater.
        /// </summary>
        /// <param name="other">MVValue to compare with</param>
        public int CompareTo(MVValue other)
        {
            // Order: null first, then MVInt128 values numerically, then special values.
            if (other == null) return 1;   // This is greater than null

            MVInt128 o = other as MVInt128;
            if (o == null)
            {
                if (other.GetValueType() != MVValueType.kNormal) return -1;  // This is less than any special
                else throw new ArgumentException("MVValue.CompareTo only supports same type or MVSpecial");
            }

            if (v < o.v) return -1;
            if (v > o.v) return 1;
            return 0;
        }

        /// <summary>
        /// Returns true if our value is equal to the given one
        /// </summary>
        /// <param name="other">MVValue to compare with</param>
        public bool Equals(MVValue other)
        {
            MVInt128 o = other as MVInt128;
            // Equality requires the same class, so an MVInt64 holding the same number is unequal.
            if (o == null) return false;

            return v == o.v;
        }

        /// <summary>
        /// Get string representation for debugging purposes only.
        /// Use Format() to get user-facing string representations.
        /// </summary>
        public override string ToString()
        {
            return Format(MVValueFormat.kDebug);
        }

        /// <summary>
        /// Compute hash code
        /// </summary>
        public override int GetHashCode()
        {
            return v.GetHashCode();
        }

        /// <summary>
        /// Returns true if our value is equal to the other
        /// </summary>
        public override bool Equals(object other)
        {
            return Equals(other as MVValue);
        }

        /// <summary>
        /// Return a hash of our value that is stable across platforms and architectures
        /// and releases of the CLR.  CLR GetHashCode() breaks this rule, so don't use it.
        /// </summary>
        public uint GetStableHash()
        {
            // Folds 128 bits to 64 and then to 32 using only v's halves, so the result does not
            // depend on the runtime's hashing.
            ulong i = v.Most ^ v.Least;
            return (uint)(i ^ (i >> 32));
        }

        private string FormatIPv6()
        {
            ulong mapbits = v.Least >> 32;
            bool v4 = ((v.Most == 0) && ((mapbits == 0) || (mapbits == 0xffff) || (mapbits == 0xffff0000)) && (v.Least != 0));
            // With an IPv4 tail, only the first six groups (12 bytes) are written in hex; the last
            // four bytes follow in dotted decimal.
            int nbytes = v4 ? 12 : 16;

            int longestzerostart = -1;
            // Starting at 1 means a single zero group is never collapsed; only runs of two or more
            // qualify. The test is strictly greater, so the first of two equal runs wins.
            int longestzerolen = 1; // Always collapse runs of > 1 zero
            int zerostart = 0;
            int zerorun = 0;
            // i counts bytes, so each step of two covers one 16-bit group.
            for (int i = 0; i < nbytes; i += 2)
            {
                if (v.Get16(i) == 0)
                {
                    if (zerorun == 0)
                    {
                        zerostart = i;
                        zerorun = 1;
                    }
                    else
                    {
                        zerorun++;
                        // The best run is updated while a run grows, so a run that reaches the
                        // last group is recorded without a check after the loop.
                        if (zerorun > longestzerolen)
                        {
                            longestzerostart = zerostart;
                            longestzerolen = zerorun;
                        }
                    }
                }
                else
                {
                    zerorun = 0;
                }
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < nbytes; i += 2)
            {
                if (i == longestzerostart)
                {
                    // Print a :: for the collapsed run
                    sb.Append(":");
                    // Jumps to the run's last group, and the loop increment then moves past it.
                    // The next group adds its own leading ":", giving "::"; for example,
                    // 2001:db8:0:0:0:0:0:1 prints "2001:db8::1".
                    i += (longestzerolen - 1) * 2;
                    // A run ending at the last group leaves nothing to supply the second colon, so
                    // it is added here: zero prints "::" and 1:0:0:0:0:0:0:0 prints "1::". With an
                    // IPv4 tail, the ":" before the dotted part serves instead.
                    if ((i == (nbytes - 2)) && (!v4))
                    {
                        // We need an additional : as
                        // we exited the loop and nothing more will get printed
                        sb.Append(":");
                    }
                }
                else
                {
                    if (i > 0) sb.Append(":");
                    sb.AppendFormat("{0:x}", v.Get16(i));
                }
            }
            if (v4)
            {
                uint ipv4 = (uint)v.Least;
                sb.AppendFormat(":{0}.{1}.{2}.{3}", ipv4 >> 24, (ipv4 >> 16) & 0xff, (ipv4 >> 8) & 0xff, ipv4 & 0xff);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Format the value in a type-specific format
        /// </summary>
        public string Format(MVValueFormat format)
        {
            if (format == MVValueFormat.kIPv6)
            {
                if (!UseLegacyIPv6Formatting) return FormatIPv6();

                // Legacy form: all eight groups, with no zero compression and no dotted IPv4 tail,
                // e.g. "0:0:0:0:0:0:0:1".
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < 16; i+= 2)
                {
                    if (i > 0) sb.Append(":");
                    sb.AppendFormat("{0:x}", v.Get16(i));
                }
                return sb.ToString();
            }
            else if (format == MVValueFormat.kDecimal)
            {
                return v.ConvertToDec();
            }
            else if (format == MVValueFormat.kHex)
            {
                if (v.Most == 0)
                {
                    return string.Format("{0:x}", v.Least);
                }
                else
                {
                    // x16 pads the low half so its leading zeros stay, e.g. Most = 1 with Least =
                    // 0x2a gives "1000000000000002a".
                    return string.Format("{0:x}{1:x16}", v.Most, v.Least);
                }
            }
            else if (format == MVValueFormat.kHex8WithSpaces)
            {
                return string.Format("{0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2} {8:X2} {9:X2} {10:X2} {11:X2} {12:X2} {13:X2} {14:X2} {15:X2}", 
                    (v.Most >> 56) & 0xff, (v.Most >> 48) & 0xff, (v.Most >> 40) & 0xff, (v.Most >> 32) & 0xff, 
                    (v.Most >> 24) & 0xff, (v.Most >> 16) & 0xff, (v.Most >> 8) & 0xff, v.Most & 0xff,
                    (v.Least >> 56) & 0xff, (v.Least >> 48) & 0xff, (v.Least >> 40) & 0xff, (v.Least >> 32) & 0xff,
                    (v.Least >> 24) & 0xff, (v.Least >> 16) & 0xff, (v.Least >> 8) & 0xff, v.Least & 0xff);
            }
            else if (format == MVValueFormat.kHex8WithColons)
            {
                return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}:{6:X2}:{7:X2}:{8:X2}:{9:X2}:{10:X2}:{11:X2}:{12:X2}:{13:X2}:{14:X2}:{15:X2}",
                     (v.Most >> 56) & 0xff, (v.Most >> 48) & 0xff, (v.Most >> 40) & 0xff, (v.Most >> 32) & 0xff,
                     (v.Most >> 24) & 0xff, (v.Most >> 16) & 0xff, (v.Most >> 8) & 0xff, v.Most & 0xff,
                     (v.Least >> 56) & 0xff, (v.Least >> 48) & 0xff, (v.Least >> 40) & 0xff, (v.Least >> 32) & 0xff,
                     (v.Least >> 24) & 0xff, (v.Least >> 16) & 0xff, (v.Least >> 8) & 0xff, v.Least & 0xff);
            }
            else if (format == MVValueFormat.kDebug)
            {
                if (v.Most == 0)
                {
                    return string.Format("[{0}, 0x{0:x}]", v.Least);
                }
                else
                {
                    return string.Format("[{0}, 0x{1:x}{2:x16}]", v, v.Most, v.Least);
                }
            }
            else if (format == MVValueFormat.kDecimalFixed2)
            {
                string str = v.ConvertToDec();
                // Values under 100 have fewer than three digits, so the leading zeros are added by
                // hand. For example, 7 gives "0.07", 42 gives "0.42" and 12345 gives "123.45".
                if (v < 10UL)
                {
                    return "0.0" + str;
                }
                else if (v < 100UL)
                {
                    return "0." + str;
                }
                else
                {
                    return str.Substring(0, str.Length - 2) + "." + str.Substring(str.Length - 2);
                }
            }
            else
            {
                return null;   // Not supported
            }
        }

        /// <summary>
        /// Serialize the value in a formal that Deserialize() can read
        /// to reconstruct the value (when the type is known).
        /// </summary>
        public string Serialize(MVValueFormat format)
        {
            return Format(format);
        }

        /// <summary>
        /// Format the value as bytes in a type-specific format.  Used
        /// for custom implementations of GetHash, etc.
        /// </summary>
        public byte[] FormatBinary(MVValueBinaryFormat format)
        {
            // Sixteen bytes, most significant first.
            return v.Get128BigEndian();
        }

        /// <summary>
        /// Format the value as bytes in a type-specific format with a
        /// total number of bits
        /// </summary>
        public byte[] FormatBinary(MVValueBinaryFormat format, int bits)
        {
            // Rounds up to whole bytes. Fewer than 16 keeps the low-order tail, and more than 16
            // puts the value at the end behind zero bytes. For example, bits = 32 keeps the last
            // four bytes, and bits = 136 gives one zero byte followed by the sixteen.
            int bytes = (bits + 7) / 8;
            byte[] val = v.Get128BigEndian();
            if (bytes == 16)
            {
                // Exactly 16 bytes is returned as is, without a copy.
                return val;
            }
            byte[] result = new byte[bytes];

            if (bytes < 16)
            {
                Buffer.BlockCopy(val, 16 - bytes, result, 0, bytes);
            }
            else
            {
                Buffer.BlockCopy(val, 0, result, bytes - 16, 16);
            }
            return result;
        }

        /// <summary>
        /// Return our kind of value
        /// </summary>
        public MVValueType GetValueType()
        {
            return MVValueType.kNormal;
        }

        /// <summary>
        /// Return true if our value is zero
        /// </summary>
        public bool IsZero()
        {
            return (v == 0UL);
        }

        /// <summary>
        /// Return the lowest bit set in our value, or int.MaxValue if
        /// no bits are set.  Bit numbering starts at bit 0.
        /// </summary>
        public int GetLowBit()
        {
            return v.GetLowBit();
        }

        /// <summary>
        /// Return the highest bit set in our value, or -1 if
        /// no bits are set.  Bit numbering starts at bit 0.
        /// </summary>
        public int GetHighBit()
        {
            return v.GetHighBit();
        }

        /// <summary>Return our value as a uint128, for implementation of the
        /// MVType code only</summary>
        public uint128 GetAsUint128()
        {
            return v;
        }
                
        /// <summary>Return a value representing your type for value zero
        /// e.g. if this MVValue is for an integer, you would return the
        /// Zero MVValue</summary>
        public MVValue GetZero()
        {
            return MVInt128.Zero;
        }

        /// <summary>Return a value representing your type for value one
        /// e.g. if this MVValue is for an integer, you would return the
        /// One MVValue</summary>
        public MVValue GetOne()
        {
            return MVInt128.One;
        }

        /// <summary>Return a new value representing the two's complement of the current value</summary>
        /// <param name="bits">The number of bits in the return type</param>
        public MVValue Negate(int bits)
        {
            // The two's complement wraps modulo 2^128 before masking, e.g. v = 1 with bits = 8
            // gives 0xff.
            return new MVInt128(-v, bits);
        }

        /// <summary>Return a new value representing the binary inversion of the current value</summary>
        /// <param name="bits">The number of bits in the return type</param>
        public MVValue Invert(int bits)
        {
            return new MVInt128(~v, bits);
        }

        /// <summary>Return a new value representing the maximum value for the type</summary>
        /// <param name="bits">The number of bits in the return type</param>
        public MVValue GetMax(int bits)
        {
            // bits = 8 gives 0xff; 128 or more gives all ones.
            return new MVInt128(uint128.MaxValue, bits);
        }

        /// <summary>Return a new value representing the logical shift of the current value</summary>
        /// <param name="bitsToShiftLeft">The number of bits to shift to the left.  If negative, will shift to the right.  If zero, returns a clone of this.</param>
        /// <param name="bits">The number of bits in the return type</param>
        public MVValue Shift(int bitsToShiftLeft, int bits)
        {
            if (bitsToShiftLeft > 0)
            {
                // Shifting by the full width or more clears every bit, so the shared Zero is
                // returned.
                if (bitsToShiftLeft >= bits) return MVInt128.Zero;
                return new MVInt128(v << bitsToShiftLeft, bits);
            }
            else if (bitsToShiftLeft == 0)
            {
                return this;
            }
            else // (bitsToShiftLeft < 0)
            {
                if (-bitsToShiftLeft >= bits) return MVInt128.Zero;
                return new MVInt128(v >> -bitsToShiftLeft, bits);
            }
        }
    }
}
