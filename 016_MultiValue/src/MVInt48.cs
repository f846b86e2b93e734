using System;
using System.Text;

namespace MultiValue
{
    /// <summary>
    /// A 48-bit (MAC address) value type
    /// </summary>
    public class MVInt48 : MVValue, IComparable<MVValue>, IEquatable<MVValue>
    {
        /// <summary>
        /// Holds the value in the low 48 bits. Every constructor masks to 48 bits, so v is always
        /// below 2^48; GetHighBit, the six-byte FormatBinary and the MAC formats rely on the upper
        /// 16 bits being zero. No member changes v after construction, so instances can be shared.
        /// </summary>
        private readonly ulong v;
        /// <summary>
        /// Zero and One are shared instances, handed out by GetZero, GetOne and Shift.
        /// </summary>
        public static readonly MVInt48 Zero = new MVInt48(0UL);
        public static readonly MVInt48 One = new MVInt48(1UL);

        /// <summary>
        /// Construct an MVInt48
        /// </summary>
        public MVInt48(ulong val)
        {
            v = val & 0xffff_ffff_ffffUL;
        }

        /// <summary>
        /// Construct an MVInt48 of desired range
        /// </summary>
        public MVInt48(ulong val, int bits)
        {
            // Widths of 48 or more keep all 48 bits. This branch also avoids 1UL << 64, which C#
            // reduces to 1UL << 0, giving a mask of zero.
            if (bits >= 48)
            {
                v = val & 0xffff_ffff_ffffUL;
            }
            else
            {
                // Example: val = 0x1234 with bits = 8 gives mask 0xff and v = 0x34; bits = 0 gives
                // v = 0.
                v = val & ((1UL << bits) - 1) & 0xffff_ffff_ffffUL;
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
            // Returning this instead of a copy is fine because the value never changes. A copy is
            // only built when bits above the width are set.
            if (bits >= 48) return this;

            ulong mask = ((1UL << bits) - 1);
            if (v <= mask) return this;

            return new MVInt48(v & mask);
        }


        /// <summary>
        /// Add one value to ourself
        /// </summary>
        public MVValue Add(MVValue other, int bits)
        {
            // other must be an MVInt48, or the cast throws InvalidCastException. The sum is formed
            // in 64 bits and then masked, so carries past bit 47 or past the requested width are
            // dropped. For example, 0xffff_ffff_ffff + 1 with bits = 48 gives 0.
            return new MVInt48(v + ((MVInt48)other).v, bits);
        }

        /// <summary>
        /// Subtract a value from ourself
        /// </summary>
        public MVValue Subtract(MVValue other, int bits)
        {
            // Unsigned wraparound followed by the mask gives the two's complement result in the
            // given width, e.g. 1 - 2 with bits = 8 gives 0xff.
            return new MVInt48(v - ((MVInt48)other).v, bits);
        }

        /// <summary>
        /// Multiply by a long
        /// </summary>
        public MVValue Multiply(ulong other, int bits)
        {
            // Only the low 64 bits of the product survive before masking, so the result is the
            // product modulo 2^min(bits, 48).
            return new MVInt48(v * other, bits);
        }

        /// <summary>
        /// Multiply by an integer of the same
        /// size value type.  This is more
        /// efficient than the generic Multiply
        /// </summary>
        public MVValue MultiplySame(MVValue other, int bits)
        {
            ulong o = ((MVInt48)other).v;
            return new MVInt48(v * o, bits);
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
            // Returns a plain ulong rather than a wrapped value. A zero divisor throws
            // DivideByZeroException.
            return v / ((MVInt48)other).v;
        }

        /// <summary>
        /// Divide by an integer of the same size value type.  This is more
        /// efficient than the generic Divide
        /// </summary>
        public MVValue DivideSame(MVValue other)
        {
            return new MVInt48(v / ((MVInt48)other).v);
        }

        /// <summary>
        /// AND with another MVValue
        /// </summary>
        public MVValue And(MVValue other)
        {
            return new MVInt48(v & ((MVInt48)other).v);
        }

        /// <summary>
        /// XOR with another MVValue
        /// </summary>
        public MVValue XOR(MVValue other)
        {
            return new MVInt48(v ^ ((MVInt48)other).v);
        }

        /// <summary>
        /// Returns true if our value is less than the other
        /// </summary>
        public bool LessThan(MVValue other)
        {
            MVInt48 o = other as MVInt48;
            if (o == null)
            {
                // Any value whose type is not kNormal counts as larger than every MVInt48,
                // matching CompareTo. A different kNormal class cannot be ordered against this
                // one.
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
            // Ordering: null sorts first, then MVInt48 values by number, then the special values.
            if (other == null) return 1;   // This is greater than null

            MVInt48 o = other as MVInt48;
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
            MVInt48 o = other as MVInt48;
            // Only same-class values can be equal, so an MVInt64 holding the same number is not
            // equal to this.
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
            // Folds the high 16 bits onto the low 32, e.g. 0x1_0000_0001 hashes to 0. Equals
            // compares v alone, so equal values always give equal hashes.
            return (int)v ^ (int)(v>>32);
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
            // Same fold as GetHashCode, but built only from shifts and XOR on v, so it does not
            // depend on the runtime's hashing.
            return (uint)(v ^ (v >> 32));
        }

        /// <summary>
        /// Format the value in a type-specific format
        /// </summary>
        public string Format(MVValueFormat format)
        {
            if (format == MVValueFormat.kMAC)
            {
                // Most significant byte first, e.g. 0x0011_2233_4455 becomes "00:11:22:33:44:55".
                return string.Format("{0:x2}:{1:x2}:{2:x2}:{3:x2}:{4:x2}:{5:x2}",
                    (v >> 40) & 0xff, (v >> 32) & 0xff, (v >> 24) & 0xff, 
                    (v >> 16) & 0xff, (v >> 8) & 0xff, v & 0xff);
            }
            else if (format == MVValueFormat.kDecimal)
            {
                return v.ToString();
            }
            else if (format == MVValueFormat.kHex)
            {
                return string.Format("{0:x}", v);
            }
            else if (format == MVValueFormat.kHex8WithSpaces)
            {
                return string.Format("{0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2}",
                    (v >> 40) & 0xff, (v >> 32) & 0xff, (v >> 24) & 0xff, 
                    (v >> 16) & 0xff, (v >> 8) & 0xff, v & 0xff);
            }
            else if (format == MVValueFormat.kHex8WithColons)
            {
                return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}",
                    (v >> 40) & 0xff, (v >> 32) & 0xff, (v >> 24) & 0xff, 
                    (v >> 16) & 0xff, (v >> 8) & 0xff, v & 0xff);
            }
            else if (format == MVValueFormat.kDebug)
            {
                return string.Format("[{0}, 0x{0:x}]", v);
            }
            else if (format == MVValueFormat.kDecimalFixed2)
            {
                // Treats v as hundredths: 12345 gives "123.45" and 5 gives "0.05". D2 keeps the
                // leading zero of the fraction.
                return (v / 100).ToString() + "." + (v % 100).ToString("D2");
            }
            else
            {
                // Formats this type does not handle yield null, not an exception.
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
            // HostToNetworkOrder makes the eight bytes big-endian on any host. The top two bytes
            // are always zero, so bytes 2..7 are the six address bytes; 0x0011_2233_4455 gives 00
            // 11 22 33 44 55.
            byte[] result1 = System.BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder((long)v));
            byte[] result2 = new byte[6];
            Buffer.BlockCopy(result1, 2, result2, 0, 6);
            return result2;
        }

        /// <summary>
        /// Format the value as bytes in a type-specific format with a
        /// total number of bits
        /// </summary>
        public byte[] FormatBinary(MVValueBinaryFormat format, int bits)
        {

            // Rounds up to whole bytes: bits = 12 gives 2 bytes, and bits = 0 gives an empty
            // array. Output is big-endian. A width under 48 bits drops the high bytes, and a wider
            // one is left-padded with the zeros the new array starts with.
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
                case 0:
                    break;
                default:
                    // Beyond six bytes, the value fills the tail. For example, bits = 64 gives 00
                    // 00 followed by the six value bytes.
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
        public int GetLowBit()
        {
            // Without this guard the nibble loop below would never end.
            if (v == 0) return int.MaxValue;

            ulong val = v;  // Avoids all of the casting between ulong and int
            int rv = 0;
            // Skips whole zero nibbles four bits at a time; the table then resolves the position
            // inside the first non-zero nibble. Example: 0x500 shifts twice, so rv = 8 before the
            // lookup on nibble 5.
            while ((val & 0xf) == 0)
            {
                val = val >> 4;
                rv = rv + 4;
            }
            rv = rv + MVValueBitLookup.lowBitLookup[val & 0xf];
            return rv;
        }

        /// <summary>
        /// Return the highest bit set in our value, or -1 if
        /// no bits are set.  Bit numbering starts at bit 0.
        /// </summary>
        public int GetHighBit()
        {
            if (v == 0) return -1;

            ulong val = v;  // Avoids all of the casting between ulong and int
            // 44 is the lowest bit index of the top nibble (bits 44..47). The value is shifted up
            // until that nibble is non-zero. Because v never exceeds 48 bits, val >> 44 then lies
            // in 1..15. Example: v = 1 needs 11 shifts, leaving rv = 0.
            int rv = 44;
            while ((val & 0xf00000000000) == 0)
            {
                val = val << 4;
                rv = rv - 4;
            }
            rv = rv + MVValueBitLookup.highBitLookup[val >> 44];  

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
            return MVInt48.Zero;
        }

        /// <summary>Return a value representing your type for value one
        /// e.g. if this MVValue is for an integer, you would return the
        /// One MVValue</summary>
        public MVValue GetOne()
        {
            return MVInt48.One;
        }

        /// <summary>Return a new value representing the two's complement of the current value</summary>
        /// <param name="bits">The number of bits in the return type</param>
        public MVValue Negate(int bits)
        {
            // Unsigned wraparound gives the two's complement, e.g. v = 1 with bits = 8 gives 0xff.
            return new MVInt48(0 - v, bits);
        }

        /// <summary>Return a new value representing the binary inversion of the current value</summary>
        /// <param name="bits">The number of bits in the return type</param>
        public MVValue Invert(int bits)
        {
            return new MVInt48(~v, bits);
        }

        /// <summary>Return a new value representing the maximum value for the type</summary>
        /// <param name="bits">The number of bits in the return type</param>
        public MVValue GetMax(int bits)
        {
            // All ones clipped to the width: bits = 12 gives 0xfff, and 48 or more gives
            // 0xffff_ffff_ffff.
            return new MVInt48(ulong.MaxValue, bits);
        }

        /// <summary>Return a new value representing the logical shift of the current value</summary>
        /// <param name="bitsToShiftLeft">The number of bits to shift to the left.  If negative, will shift to the right.  If zero, returns a clone of this.</param>
        /// <param name="bits">The number of bits in the return type</param>
        public MVValue Shift(int bitsToShiftLeft, int bits)
        {
            if (bitsToShiftLeft > 0)
            {
                // Shifting by the full width or more leaves nothing, so the shared Zero is
                // returned directly.
                if (bitsToShiftLeft >= bits) return MVInt48.Zero;
                return new MVInt48(v << bitsToShiftLeft, bits);
            }
            else if (bitsToShiftLeft == 0)
            {
                return this;
            }
            else // (bitsToShiftLeft < 0)
            {
                if (-bitsToShiftLeft >= bits) return MVInt48.Zero;
                return new MVInt48(v >> -bitsToShiftLeft, bits);
            }
        }
    }
}
