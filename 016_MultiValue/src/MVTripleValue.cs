/*
 * Holds three MVValue components and applies each arithmetic, bitwise and comparison operation to
 * matching positions, building a new MVTripleValue from the results. Binary operations cast the
 * other operand directly to MVTripleValue, so both operands must be triples; another type throws
 * InvalidCastException. Component calls pass int.MaxValue as the width instead of the caller's
 * bits. Ordering is lexicographic from v1 through v3, and special values sort after any triple.
 * Format supports only kMACVLANSiteId and kDebug.
 */
using System;

namespace MultiValue
{
    public class MVTripleValue : MVValue
    {
        /// <summary>
        /// First component; it decides ordering unless it ties, and it is printed first.
        /// </summary>
        readonly MVValue v1;
        readonly MVValue v2;
        readonly MVValue v3;

        /// <summary>
        /// Stores the three references as given, with no copy and no null check.
        /// </summary>
        public MVTripleValue(MVValue val1, MVValue val2, MVValue val3)
        {
            v1 = val1;
            v2 = val2;
            v3 = val3;
        }

        /// <summary>
        /// Returns this instance unchanged; the width is left to the components.
        /// </summary>
        public MVValue TrimToBits(int bits)
        {
            return this;
        }

        /// <summary>
        /// Adds position by position; the bits argument is not used.
        /// </summary>
        public MVValue Add(MVValue other, int bits)
        {
            return new MVTripleValue(
                v1.Add(((MVTripleValue)other).v1, int.MaxValue),
                v2.Add(((MVTripleValue)other).v2, int.MaxValue),
                v3.Add(((MVTripleValue)other).v3, int.MaxValue)
                );
        }

        public MVValue Subtract(MVValue other, int bits)
        {
            return new MVTripleValue(
                v1.Subtract(((MVTripleValue)other).v1, int.MaxValue),
                v2.Subtract(((MVTripleValue)other).v2, int.MaxValue),
                v3.Subtract(((MVTripleValue)other).v3, int.MaxValue)
                );
        }

        /// <summary>
        /// Scales every component by the same scalar.
        /// </summary>
        public MVValue Multiply(ulong other, int bits)
        {
            return new MVTripleValue(
                v1.Multiply(other, int.MaxValue),
                v2.Multiply(other, int.MaxValue),
                v3.Multiply(other, int.MaxValue)
                );
        }

        public MVValue MultiplySame(MVValue other, int bits)
        {
            return new MVTripleValue(
                v1.MultiplySame(((MVTripleValue)other).v1, int.MaxValue),
                v2.MultiplySame(((MVTripleValue)other).v2, int.MaxValue),
                v3.MultiplySame(((MVTripleValue)other).v3, int.MaxValue)
                );
        }

        /// <summary>
        /// Reports no division support, which matches Divide and DivideSame throwing.
        /// </summary>
        public bool SupportsDivision()
        {
            return false;
        }

        public ulong Divide(MVValue other)
        {
            throw new NotImplementedException("Divide() not implemented for MVTripleValue");
        }

        public MVValue DivideSame(MVValue other)
        {
            throw new NotImplementedException("DivideSame() not implemented for MVTripleValue");
        }

        /// <summary>
        /// Applies the bitwise operation position by position; XOR works the same way.
        /// </summary>
        public MVValue And(MVValue other)
        {
            return new MVTripleValue(
                v1.And(((MVTripleValue)other).v1),
                v2.And(((MVTripleValue)other).v2),
                v3.And(((MVTripleValue)other).v3)
                );
        }

        public MVValue XOR(MVValue other)
        {
            return new MVTripleValue(
                v1.XOR(((MVTripleValue)other).v1),
                v2.XOR(((MVTripleValue)other).v2),
                v3.XOR(((MVTripleValue)other).v3)
                );
        }

        /// <summary>
        /// A value that is not a triple but has a type other than kNormal counts as larger; a
        /// kNormal value that is not a triple throws. Example: (1,2,9) against (1,3,0): v1 ties,
        /// and v2 gives 2 &lt; 3, so the result is true without checking v3.
        /// </summary>
        public bool LessThan(MVValue other)
        {
            MVTripleValue tv = other as MVTripleValue;
            if (tv == null)
            {
                if (other.GetValueType() != MVValueType.kNormal)
                    return true;

                throw new ArgumentException("MVValue.LessThan only supports same type or MVSpecial");
            }

            if (v1.LessThan(tv.v1))
                return true;

            if (tv.v1.LessThan(v1))
                return false;

            if (v2.LessThan(tv.v2))
                return true;

            if (tv.v2.LessThan(v2))
                return false;

            return v3.LessThan(tv.v3);
        }

        /// <summary>
        /// Null gives 1 and a special value gives -1, in line with LessThan; otherwise the first
        /// non-zero component result is returned, and all three tying gives 0.
        /// </summary>
        public int CompareTo(MVValue other)
        {
            if (other == null)
                return 1;   // we are more than they are

            MVTripleValue tv = other as MVTripleValue;
            if (tv == null)
            {
                if (other.GetValueType() != MVValueType.kNormal)
                    return -1;

                throw new ArgumentException("MVValue.CompareTo only supports same type or MVSpecial");
            }

            int result = v1.CompareTo(tv.v1);
            if (result != 0)
                return result;

            result = v2.CompareTo(tv.v2);
            if (result != 0)
                return result;

            return v3.CompareTo(tv.v3);
        }

        /// <summary>
        /// A value that is not a triple, or null, gives false instead of throwing; all three
        /// positions must be equal.
        /// </summary>
        public bool Equals(MVValue other)
        {
            MVTripleValue tv = other as MVTripleValue;
            if (tv == null)
                return false;

            return v1.Equals(((MVTripleValue)other).v1) && v2.Equals(((MVTripleValue)other).v2) && v3.Equals(((MVTripleValue)other).v3);
        }

        public override bool Equals(object other)
        {
            return Equals(other as MVValue);
        }

        /// <summary>
        /// XOR of the three component hashes, so reordering the components leaves the hash
        /// unchanged.
        /// </summary>
        public override int GetHashCode()
        {
            return v1.GetHashCode() ^ v2.GetHashCode() ^ v3.GetHashCode();
        }

        public override string ToString()
        {
            return Format(MVValueFormat.kDebug);
        }

        /// <summary>
        /// The stable hash combines components by XOR in the same way.
        /// </summary>
        public uint GetStableHash()
        {
            return v1.GetStableHash() ^ v2.GetStableHash() ^ v3.GetStableHash();
        }

        /// <summary>
        /// kMACVLANSiteId prints decimal, MAC and decimal joined by colons; kDebug prints the
        /// bracketed components; every other format returns null.
        /// </summary>
        public string Format(MVValueFormat format)
        {
            if (format == MVValueFormat.kMACVLANSiteId)
                return string.Format("{0}:{1}:{2}", v1.Format(MVValueFormat.kDecimal), v2.Format(MVValueFormat.kMAC), v3.Format(MVValueFormat.kDecimal));
            else if (format == MVValueFormat.kDebug)
                return "[" + v1 + ":" + v2 + ":" + v3 + "]";
            else
                return null;
        }

        public string Serialize(MVValueFormat format)
        {
            return Format(format);
        }
        /// <summary>
        /// A triple has no binary form; both overloads return null.
        /// </summary>
        public byte[] FormatBinary(MVValueBinaryFormat format)
        {
            return null;
        }

        public byte[] FormatBinary(MVValueBinaryFormat format, int bits)
        {
            return null;
        }

        public MVValueType GetValueType()
        {
            return MVValueType.kNormal;
        }

        public bool IsZero()
        {
            return v1.IsZero() && v2.IsZero() && v3.IsZero();
        }

        /// <summary>
        /// Same no-bit sentinels that MVIntArb returns for zero.
        /// </summary>
        public int GetLowBit()
        {
            return int.MaxValue;
        }

        public int GetHighBit()
        {
            return -1;
        }

        public MVValue GetValue1()
        {
            return v1;
        }

        public MVValue GetValue2()
        {
            return v2;
        }

        public MVValue GetValue3()
        {
            return v3;
        }

        /// <summary>
        /// Built from each component's own zero, so component types are kept.
        /// </summary>
        public MVValue GetZero()
        {
            return new MVTripleValue(v1.GetZero(), v2.GetZero(), v3.GetZero());
        }

        public MVValue GetOne()
        {
            return new MVTripleValue(v1.GetOne(), v2.GetOne(), v3.GetOne());
        }

        /// <summary>
        /// Negate, Invert, GetMax and Shift each pass int.MaxValue to the components instead of
        /// bits.
        /// </summary>
        public MVValue Negate(int bits)
        {
            return new MVTripleValue(v1.Negate(int.MaxValue), v2.Negate(int.MaxValue), v3.Negate(int.MaxValue));
        }

        public MVValue Invert(int bits)
        {
            return new MVTripleValue(v1.Invert(int.MaxValue), v2.Invert(int.MaxValue), v3.Invert(int.MaxValue));
        }

        public MVValue GetMax(int bits)
        {
            return new MVTripleValue(v1.GetMax(int.MaxValue), v2.GetMax(int.MaxValue), v3.GetMax(int.MaxValue));
        }

        public MVValue Shift(int bitsToShiftLeft, int bits)
        {
            return new MVTripleValue(v1.Shift(bitsToShiftLeft, int.MaxValue), v2.Shift(bitsToShiftLeft, int.MaxValue), v3.Shift(bitsToShiftLeft, int.MaxValue));
        }
    }
}
