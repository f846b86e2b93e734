using System;
using System.Net;
using System.Text;

namespace MultiValue
{
    /// <summary>
    /// A boolean value type.
    /// </summary>
    public class MVBool : MVValue, IComparable<MVValue>, IEquatable<MVValue>
    {
        /// <summary>
        /// Always 0 or 1, because every constructor keeps only the lowest bit. No member changes it
        /// later, so True, False and this are shared.
        /// </summary>
        private readonly uint v;
        public static readonly MVBool True = new MVBool(1U);
        public static readonly MVBool False = new MVBool(0U);

        /// <summary>
        /// Construct an MVBool
        /// </summary>
        public MVBool(bool val)
        {
            v = val ? 1U : 0U;
        }

        /// <summary>
        /// Construct an MVBool from the lowest bit of an uint
        /// </summary>
        public MVBool(uint val)
        {
            v = val & 1U;
        }

        /// <summary>
        /// Construct an MVBool
        /// </summary>
        public MVBool(uint val, int bits)
        {
            // bits is ignored; a bool is one bit wide whatever width is asked for.
            v = val & 1U;
        }

        /// <summary>
        /// Return a new MVValue that is a copy of ourself
        /// but trimmed to the specified bit width (useful
        /// to make sure an Add, Multiply, etc. doesn't
        /// overflow our bandwidth)
        /// </summary>
        public MVValue TrimToBits(int bits)
        {
            // A single bit always fits, so there is nothing to trim.
            return this;
        }

        /// <summary>
        /// Add one value to ourself.  But there is no addition for bools, so this
        /// becomes an add modulo 2 (e.g. XOR)
        /// </summary>
        public MVValue Add(MVValue other, int bits)
        {
            // other must be an MVBool, or the cast throws InvalidCastException. 1 + 1 = 2 keeps
            // low bit 0, so the result matches XOR.
            return new MVBool(v + ((MVBool)other).v, bits);
        }

        /// <summary>
        /// Subtract a value from ourself.  But there is no subtraction for bools, so this
        /// becomes a subtract modulo 2 (e.g. XOR)
        /// </summary>
        public MVValue Subtract(MVValue other, int bits)
        {
            // 0 - 1 wraps to 0xffffffff, whose low bit is 1, so this also matches XOR.
            return new MVBool(v - ((MVBool)other).v, bits);
        }

        /// <summary>
        /// Multiply by a long
        /// </summary>
        public MVValue Multiply(ulong other, int bits)
        {
            // Only the low bit of the product survives, so the result is v AND the low bit of
            // other; for example, other = 2 gives False.
            return new MVBool(v * (uint)other, bits);
        }

        /// <summary>
        /// Multiply by an integer of the same
        /// size value type.  This is more
        /// efficient than the generic Multiply
        /// </summary>
        public MVValue MultiplySame(MVValue other, int bits)
        {
            return new MVBool(v * ((MVBool)other).v, bits);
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
            // Dividing by False throws DivideByZeroException, while True divided by True gives 1.
            return v / ((MVBool)other).v;
        }

        /// <summary>
        /// Divide by an integer of the same size value type.  This is more
        /// efficient than the generic Divide
        /// </summary>
        public MVValue DivideSame(MVValue other)
        {
            return new MVBool(v / ((MVBool)other).v);
        }

        /// <summary>
        /// AND with another MVValue
        /// </summary>
        public MVValue And(MVValue other)
        {
            return new MVBool(v & ((MVBool)other).v);
        }

        /// <summary>
        /// XOR with another MVValue
        /// </summary>
        public MVValue XOR(MVValue other)
        {
            return new MVBool(v ^ ((MVBool)other).v);
        }

        /// <summary>
        /// Returns true if our value is less than the other
        /// </summary>
        public bool LessThan(MVValue other)
        {
            MVBool o = other as MVBool;
            if (o == null)
            {
                // Values that are not kNormal count as larger than any MVBool, matching CompareTo.
                // False sorts before True.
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
            if (other == null) return 1;   // This is greater than null

            MVBool o = other as MVBool;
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
            MVBool o = other as MVBool;
            // Only another MVBool can be equal.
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
            // The hash is 0 for False and 1 for True, so equal values hash alike.
            return (int)v;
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
            return v;
        }

        /// <summary>
        /// Format the value in a type-specific format
        /// </summary>
        public string Format(MVValueFormat format)
        {
            // Only kBool and kDebug are handled; other formats return null.
            if (format == MVValueFormat.kBool)
            {
                if (v == 0) return "false";
                else return "true";
            }
            else if (format == MVValueFormat.kDebug)
            {
                return "[" + Format(MVValueFormat.kBool) + "]";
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
            // Four bytes, big-endian: True gives 00 00 00 01 on any host.
            return BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)v));
        }

        /// <summary>
        /// Format the value as bytes in a type-specific format with a
        /// total number of bits
        /// </summary>
        public byte[] FormatBinary(MVValueBinaryFormat format, int bits)
        {
            // Rounds up to whole bytes; the bit goes in the last byte and any others stay zero.
            // bits = 1 gives one byte, and bits = 0 gives an empty array, where the guard skips
            // the write.
            int bytes = (bits + 7) / 8;
            byte[] result = new byte[bytes];
            if (bytes > 0) result[bytes - 1] = (byte)v;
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

        /// <summary>Return our value as a uint</summary>
        public uint GetAsUInt()
        {
            return v;
        }

        /// <summary>
        /// Return the lowest bit set in our value, or int.MaxValue if
        /// no bits are set.  Bit numbering starts at bit 0.
        /// </summary>
        public int GetLowBit()
        {
            if (v == 0) return int.MaxValue;
            return 0;
        }

        /// <summary>
        /// Return the highest bit set in our value, or -1 if
        /// no bits are set.  Bit numbering starts at bit 0.
        /// </summary>
        public int GetHighBit()
        {
            if (v == 0) return -1;
            return 0;
        }

        /// <summary>Return a value representing your type for value zero
        /// e.g. if this MVValue is for an integer, you would return the
        /// Zero MVValue</summary>
        public MVValue GetZero()
        {
            return MVBool.False;
        }

        /// <summary>Return a value representing your type for value one
        /// e.g. if this MVValue is for an integer, you would return the
        /// One MVValue</summary>
        public MVValue GetOne()
        {
            return MVBool.True;
        }

        /// <summary>Return our value as a bool</summary>
        public bool GetAsBool()
        {
            return (v != 0);
        }

        /// <summary>
        /// Not supported
        /// </summary>
        public MVValue Negate(int bits)
        {
            throw new NotSupportedException();
        }

        /// <summary>Return a new value representing the binary inversion of the current value</summary>
        /// <param name="bits">The number of bits in the return type</param>
        public MVValue Invert(int bits)
        {
            // Returns the shared instances instead of building new ones.
            if (v == 0) return MVBool.True;
            return MVBool.False;
        }

        /// <summary>Return a new value representing the maximum value for the type</summary>
        /// <param name="bits">The number of bits in the return type</param>
        public MVValue GetMax(int bits)
        {
            return MVBool.True;
        }

        /// <summary>Return a new value representing the logical shift of the current value</summary>
        /// <param name="bitsToShiftLeft">The number of bits to shift to the left.  If negative, will shift to the right.  If zero, returns a clone of this.</param>
        /// <param name="bits">The number of bits in the return type</param>
        public MVValue Shift(int bitsToShiftLeft, int bits)
        {
            if (bitsToShiftLeft == 0) return this;
            // Any shift moves the only bit out of the one-bit width, so the result is always
            // False.
            return MVBool.False;
        }
    }
}
