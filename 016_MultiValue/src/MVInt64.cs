using System;
using System.Text;

namespace MultiValue
{
    /// <summary>
    /// A 64-bit integer value type.
    /// </summary>
    public class MVInt64 : MVValue, IComparable<MVValue>, IEquatable<MVValue>
    {
        /// <summary>
        /// All 64 bits are used, so the single-argument constructor stores val unmasked. No member
        /// changes v after construction, so instances can be shared.
        /// </summary>
        private readonly ulong v;
        public static readonly MVInt64 Zero = new MVInt64(0UL);
        public static readonly MVInt64 One = new MVInt64(1UL);

        /// <summary>
        /// Construct an MVInt64
        /// </summary>
        public MVInt64(ulong val)
        {
            v = val;
        }

        /// <summary>
        /// Construct an MVInt64 of desired range
        /// </summary>
        public MVInt64(ulong val, int bits)
        {
            // C# masks a ulong shift count to six bits, so 1UL << 64 would equal 1UL and give a
            // mask of zero; this branch avoids that.
            if (bits >= 64)
            {
                v = val;
            }
            else
            {
                // Example: bits = 16 keeps the low 16 bits, so 0x1_2345 becomes 0x2345.
                v = val & ((1UL << bits) - 1);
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
            // Returns this when nothing needs clearing; sharing works because v is readonly.
            if (bits >= 64) return this;

            ulong mask = ((1UL << bits) - 1);
            if (v <= mask) return this;

            return new MVInt64(v & mask);
        }


        /// <summary>
        /// Add one value to ourself
        /// </summary>
        public MVValue Add(MVValue other, int bits)
        {
            // other must be an MVInt64, or the cast throws InvalidCastException. The sum wraps
            // modulo 2^64 and is then masked, e.g. ulong.MaxValue + 1 gives 0.
            return new MVInt64(v + ((MVInt64)other).v, bits);
        }

        /// <summary>
        /// Subtract a value from ourself
        /// </summary>
        public MVValue Subtract(MVValue other, int bits)
        {
            // Unsigned wraparound plus the mask yields the two's complement result in the given
            // width, e.g. 3 - 5 with bits = 16 gives 0xfffe.
            return new MVInt64(v - ((MVInt64)other).v, bits);
        }

        /// <summary>
        /// Multiply by a long
        /// </summary>
        public MVValue Multiply(ulong other, int bits)
        {
            // The product keeps only its low 64 bits before masking.
            return new MVInt64(v * other, bits);
        }

        /// <summary>
        /// Multiply by an integer of the same
        /// size value type.  This is more
        /// efficient than the generic Multiply
        /// </summary>
        public MVValue MultiplySame(MVValue other, int bits)
        {
            ulong o = ((MVInt64)other).v;
            return new MVInt64(v * o, bits);
        }

        /// <summary>
        /// Is division supported?
        /// </summary>
        public bool SupportsDivision()
        {
            return true;
        }

        /// <summary>
        /// Divide by another MVValue
        /// </summary>
        public ulong Divide(MVValue other)
        {
            // A zero divisor throws DivideByZeroException. The quotient of two 64-bit values
            // always fits in a ulong.
            return v / ((MVInt64)other).v;
        }

        /// <summary>
        /// Divide by an integer of the same size value type.  This is more
        /// efficient than the generic Divide
        /// </summary>
        public MVValue DivideSame(MVValue other)
        {
            return new MVInt64(v / ((MVInt64)other).v);
        }

        /// <summary>
        /// AND with another MVValue
        /// </summary>
        public MVValue And(MVValue other)
        {
            return new MVInt64(v & ((MVInt64)other).v);
        }

        /// <summary>
        /// XOR with another MVValue
        /// </summary>
        public MVValue XOR(MVValue other)
        {
            return new MVInt64(v ^ ((MVInt64)other).v);
        }

        /// <summary>
        /// Returns true if our value is less than the other
        /// </summary>
        public bool LessThan(MVValue other)
        {
            MVInt64 o = other as MVInt64;
            if (o == null)
            {
                // Values that are not kNormal count as larger than any MVInt64, in line with
                // CompareTo. Another kNormal class cannot be ordered against this one.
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
            // Order: null first, then MVInt64 values numerically, then special values.
            if (other == null) return 1;   // This is greater than null

            MVInt64 o = other as MVInt64;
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
            MVInt64 o = other as MVInt64;
            // The class must match, so an MVInt48 or MVInt128 holding the same number is still
            // unequal.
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
            // XOR of the two 32-bit halves, e.g. 0xffff_ffff_ffff_ffff hashes to 0. Equals looks
            // only at v, so equal values always hash alike.
            return (int)v ^ (int)(v >> 32);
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
            // Built from v alone with shifts and XOR, so the result does not depend on the
            // runtime's own hashing.
            return (uint)(v ^ (v >> 32));
        }

        /// <summary>
        /// Format the value in a type-specific format
        /// </summary>
        public string Format(MVValueFormat format)
        {
            if (format == MVValueFormat.kDecimal)
            {
                return v.ToString();
            }
            else if (format == MVValueFormat.kHex)
            {
                return string.Format("{0:x}", v);
            }
            else if (format == MVValueFormat.kHex8WithSpaces)
            {
                // Most significant byte first, always eight uppercase pairs, e.g. 1 gives "00 00
                // 00 00 00 00 00 01".
                return string.Format("{0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2}",
                    (v >> 56) & 0xff, (v >> 48) & 0xff, (v >> 40) & 0xff, (v >> 32) & 0xff, 
                    (v >> 24) & 0xff, (v >> 16) & 0xff, (v >> 8) & 0xff, v & 0xff);
            }
            else if (format == MVValueFormat.kHex8WithColons)
            {
                return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}:{6:X2}:{7:X2}",
                    (v >> 56) & 0xff, (v >> 48) & 0xff, (v >> 40) & 0xff, (v >> 32) & 0xff, 
                    (v >> 24) & 0xff, (v >> 16) & 0xff, (v >> 8) & 0xff, v & 0xff);
            }
            else if (format == MVValueFormat.kDebug)
            {
                return string.Format("[{0}, 0x{0:x}]", v);
            }
            else if (format == MVValueFormat.kDecimalFixed2)
            {
                // v is read as hundredths: 100 gives "1.00" and 7 gives "0.07".
                return (v / 100).ToString() + "." + (v % 100).ToString("D2");
            }
            else
            {
                // Unhandled formats, including kMAC, produce null rather than an exception.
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
            // HostToNetworkOrder yields big-endian order on any host. The (long) cast reinterprets
            // the bits, so values above long.MaxValue come out unchanged.
            byte[] result = System.BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder((long)v));
            return result;
        }

        /// <summary>
        /// Format the value as bytes in a type-specific format with a
        /// total number of bits
        /// </summary>
        public byte[] FormatBinary(MVValueBinaryFormat format, int bits)
        {

            // Rounds up to whole bytes, e.g. bits = 12 gives 2 bytes. Bytes are big-endian. Widths
            // under 64 drop the high bytes, and wider ones are left-padded with zeros.
            int bytes = (bits + 7) / 8;
            byte[] result = new byte[bytes];

            switch (bytes)
            {
                case 1:
                    result[0] = (byte)(v & 0xff);
                    break;
                case 2:
                    result[0] = (byte)((v >> 8) & 0xff);
                    result[1] = (byte)(v & 0xff);
                    break;
                case 3:
                    result[0] = (byte)((v >> 16) & 0xff);
                    result[1] = (byte)((v >> 8) & 0xff);
                    result[2] = (byte)(v & 0xff);
                    break;
                case 4:
                    result[0] = (byte)((v >> 24) & 0xff);
                    result[1] = (byte)((v >> 16) & 0xff);
                    result[2] = (byte)((v >> 8) & 0xff);
                    result[3] = (byte)(v & 0xff);
                    break;
                case 5:
                    result[0] = (byte)((v >> 32) & 0xff);
                    result[1] = (byte)((v >> 24) & 0xff);
                    result[2] = (byte)((v >> 16) & 0xff);
                    result[3] = (byte)((v >> 8) & 0xff);
                    result[4] = (byte)(v & 0xff);
                    break;
                case 6:
                    result[0] = (byte)((v >> 40) & 0xff);
                    result[1] = (byte)((v >> 32) & 0xff);
                    result[2] = (byte)((v >> 24) & 0xff);
                    result[3] = (byte)((v >> 16) & 0xff);
                    result[4] = (byte)((v >> 8) & 0xff);
                    result[5] = (byte)(v & 0xff);
                    break;
                case 7:
                    result[0] = (byte)((v >> 48) & 0xff);
                    result[1] = (byte)((v >> 40) & 0xff);
                    result[2] = (byte)((v >> 32) & 0xff);
                    result[3] = (byte)((v >> 24) & 0xff);
                    result[4] = (byte)((v >> 16) & 0xff);
                    result[5] = (byte)((v >> 8) & 0xff);
                    result[6] = (byte)(v & 0xff);
                    break;
                case 8:
                    result[0] = (byte)((v >> 56) & 0xff);
                    result[1] = (byte)((v >> 48) & 0xff);
                    result[2] = (byte)((v >> 40) & 0xff);
                    result[3] = (byte)((v >> 32) & 0xff);
                    result[4] = (byte)((v >> 24) & 0xff);
                    result[5] = (byte)((v >> 16) & 0xff);
                    result[6] = (byte)((v >> 8) & 0xff);
                    result[7] = (byte)(v & 0xff);
                    break;
                case 0:
                    break;
                default:
                    // Beyond eight bytes, the value sits in the last eight, e.g. bits = 128 gives
                    // eight zero bytes followed by the value.
                    result[bytes - 8] = (byte)((v >> 56) & 0xff);
                    result[bytes - 7] = (byte)((v >> 48) & 0xff);
                    result[bytes - 6] = (byte)((v >> 40) & 0xff);
                    result[bytes - 5] = (byte)((v >> 32) & 0xff);
                    result[bytes - 4] = (byte)((v >> 24) & 0xff);
                    result[bytes - 3] = (byte)((v >> 16) & 0xff);
                    result[bytes - 2] = (byte)((v >> 8) & 0xff);
                    result[bytes - 1] = (byte)(v & 0xff);
                    break;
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
            return (v == 0);
        }

        /// <summary>
        /// Return the lowest bit set in our value, or int.MaxValue if
        /// no bits are set.  Bit numbering starts at bit 0.
        /// </summary>
        public static int GetLowBit(ulong val)
        {
            // Static so a raw ulong can be examined without building an MVInt64. Zero must be
            // caught here, or the nibble loop would never end.
            if (val == 0) return int.MaxValue;

            int rv = 0;
            // Drops zero nibbles four bits at a time; the table then finds the position inside the
            // first non-zero nibble. Example: 0x3000 shifts three times, so rv = 12 before the
            // lookup on nibble 3.
            while ((val & 0xf) == 0)
            {
                val = val >> 4;
                rv = rv + 4;
            }
            rv = rv + MVValueBitLookup.lowBitLookup[val & 0xf];
            return rv;
        }

        /// <summary>
        /// Same rules as the static overload it delegates to.
        /// </summary>
        public int GetLowBit()
        {
            return GetLowBit(v);
        }

        /// <summary>
        /// Return the highest bit set in our value, or -1 if
        /// no bits are set.  Bit numbering starts at bit 0.
        /// </summary>
        public int GetHighBit()
        {
            if (v == 0) return -1;

            ulong val = v;  // Avoid lots of casting between int and ulong
            // 60 is the lowest index of the top nibble (bits 60..63). Shifting up until that
            // nibble is non-zero leaves val >> 60 in 1..15, the table index. Example: v = 0x10
            // needs 14 shifts, so rv = 4 before the lookup.
            int rv = 60;
            while ((val & 0xf000000000000000) == 0)
            {
                val = val << 4;
                rv = rv - 4;
            }
            rv = rv + MVValueBitLookup.highBitLookup[val >> 60];

            return rv;
        }

        /// <summary>Return our value as a ulong</summary>
        public ulong GetAsULong()
        {
            return v;
        }

        /// <summary>Return a value representing your type for value zero
        /// e.g. if this MVValue is for an integer, you would return the
        /// Zero MVValue</summary>
        public MVValue GetZero()
        {
            return MVInt64.Zero;
        }

        /// <summary>Return a value representing your type for value one
        /// e.g. if this MVValue is for an integer, you would return the
        /// One MVValue</summary>
        public MVValue GetOne()
        {
            return MVInt64.One;
        }

        /// <summary>Return a new value representing the two's complement of the current value</summary>
        /// <param name="bits">The number of bits in the return type</param>
        public MVValue Negate(int bits)
        {
            // Unsigned wraparound gives the two's complement, e.g. v = 1 with bits = 64 gives
            // ulong.MaxValue.
            return new MVInt64(0 - v, bits);
        }

        /// <summary>Return a new value representing the binary inversion of the current value</summary>
        /// <param name="bits">The number of bits in the return type</param>
        public MVValue Invert(int bits)
        {
            return new MVInt64(~v, bits);
        }

        /// <summary>Return a new value representing the maximum value for the type</summary>
        /// <param name="bits">The number of bits in the return type</param>
        public MVValue GetMax(int bits)
        {
            // bits = 8 gives 0xff; 64 or more gives ulong.MaxValue.
            return new MVInt64(ulong.MaxValue, bits);
        }

        /// <summary>Return a new value representing the logical shift of the current value</summary>
        /// <param name="bitsToShiftLeft">The number of bits to shift to the left.  If negative, will shift to the right.  If zero, returns a clone of this.</param>
        /// <param name="bits">The number of bits in the return type</param>
        public MVValue Shift(int bitsToShiftLeft, int bits)
        {
            if (bitsToShiftLeft > 0)
            {
                // A shift of the full width or more clears every bit, so the shared Zero is
                // returned.
                if (bitsToShiftLeft >= bits) return MVInt64.Zero;
                return new MVInt64(v << bitsToShiftLeft, bits);
            }
            else if (bitsToShiftLeft == 0)
            {
                return this;
            }
            else // (bitsToShiftLeft < 0)
            {
                if (-bitsToShiftLeft >= bits) return MVInt64.Zero;
                return new MVInt64(v >> -bitsToShiftLeft, bits);
            }
        }
    }
}
