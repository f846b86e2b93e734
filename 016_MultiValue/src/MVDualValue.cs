/*
 * Holds three MVValue components and applies each arithmetic, bitwise and comparison operation to
 * the two halves (first with first, second with second), building a new MVDualValue from the
 * results. Binary operations cast the other operand straight to MVDualValue, so both operands must
 * be pairs; any other type throws InvalidCastException. Component calls pass int.MaxValue as the
 * width rather than the caller's bits argument. Ordering is lexicographic: the first component
 * decides, and the second breaks a tie. Format picks a separate format for each component, such as
 * decimal then MAC, joined by a colon.
 */
using System;

namespace MultiValue
{
    public class MVDualValue : MVValue
    {
        /// <summary>
        /// First component; it decides LessThan and CompareTo before v2 is looked at, and Format
        /// prints it before the colon.
        /// </summary>
        readonly MVValue v1;
        readonly MVValue v2;

        /// <summary>
        /// Stores both references as given, with no copy and no null check.
        /// </summary>
        public MVDualValue(MVValue val1, MVValue val2)
        {
            v1 = val1;
            v2 = val2;
        }

        /// <summary>
        /// Returns this instance unchanged; the width is left to the components.
        /// </summary>
        public MVValue TrimToBits(int bits)
        {
            return this;
        }

        /// <summary>
        /// Adds the matching components; the bits argument is not used.
        /// </summary>
        public MVValue Add(MVValue other, int bits)
        {
            return new MVDualValue(
                v1.Add(((MVDualValue)other).v1, int.MaxValue),
                v2.Add(((MVDualValue)other).v2, int.MaxValue)
                );
        }

        public MVValue Subtract(MVValue other, int bits)
        {
            return new MVDualValue(
                v1.Subtract(((MVDualValue)other).v1, int.MaxValue),
                v2.Subtract(((MVDualValue)other).v2, int.MaxValue)
                );
        }

        /// <summary>
        /// Scales both components by the same scalar.
        /// </summary>
        public MVValue Multiply(ulong other, int bits)
        {
            return new MVDualValue(
                v1.Multiply(other, int.MaxValue),
                v2.Multiply(other, int.MaxValue)
                );
        }

        public MVValue MultiplySame(MVValue other, int bits)
        {
            return new MVDualValue(
                v1.MultiplySame(((MVDualValue)other).v1, int.MaxValue),
                v2.MultiplySame(((MVDualValue)other).v2, int.MaxValue)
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
            throw new NotImplementedException("Divide() not implemented for MVDualValue");
        }

        public MVValue DivideSame(MVValue other)
        {
            throw new NotImplementedException("DivideSame() not implemented for MVDualValue");
        }

        public MVValue And(MVValue other)
        {
            return new MVDualValue(
                v1.And(((MVDualValue)other).v1),
                v2.And(((MVDualValue)other).v2)
                );
        }

        public MVValue XOR(MVValue other)
        {
            return new MVDualValue(
                v1.XOR(((MVDualValue)other).v1),
                v2.XOR(((MVDualValue)other).v2)
                );
        }

        /// <summary>
        /// A value that is not a pair but has a type other than kNormal counts as larger, so a pair
        /// sorts before it; a kNormal value that is not a pair throws. Example: (1,5) against
        /// (1,7): neither first component is less, so the second decides and the result is true.
        /// </summary>
        public bool LessThan(MVValue other)
        {
            MVDualValue dv = other as MVDualValue;
            if (dv == null)
            {
                if (other.GetValueType() != MVValueType.kNormal)
                    return true;

                throw new ArgumentException("MVValue.LessThan only supports same type or MVSpecial");
            }

            if (v1.LessThan(dv.v1))
                return true;
            else if (dv.v1.LessThan(v1))
                return false;
            else
                return v2.LessThan(dv.v2);
        }

        /// <summary>
        /// Null gives 1 and a special value gives -1, matching the order LessThan uses; otherwise
        /// the first component's result stands unless it is 0.
        /// </summary>
        public int CompareTo(MVValue other)
        {
            if (other == null)
                return 1;   // we are more than they are

            MVDualValue dv = other as MVDualValue;
            if (dv == null)
            {
                if (other.GetValueType() != MVValueType.kNormal)
                    return -1;

                throw new ArgumentException("MVValue.CompareTo only supports same type or MVSpecial");
            }

            int result = v1.CompareTo(dv.v1);
            if (result != 0)
                return result;

            return v2.CompareTo(dv.v2);
        }

        /// <summary>
        /// A value that is not a pair, or null, gives false instead of throwing as the arithmetic
        /// methods do.
        /// </summary>
        public bool Equals(MVValue other)
        {
            MVDualValue dv = other as MVDualValue;
            if (dv == null)
                return false;

            return v1.Equals(((MVDualValue)other).v1) && v2.Equals(((MVDualValue)other).v2);
        }

        public override bool Equals(object other)
        {
            return Equals(other as MVValue);
        }

        /// <summary>
        /// XOR of the component hashes, so (a,b) and (b,a) get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return v1.GetHashCode() ^ v2.GetHashCode();
        }

        public override string ToString()
        {
            return Format(MVValueFormat.kDebug);
        }

        public uint GetStableHash()
        {
            return v1.GetStableHash() ^ v2.GetStableHash();
        }

        public string Format(MVValueFormat format)
        {
            // kMACVLAN and kMACSiteId give the same text (decimal then MAC), kATM prints both
            // components as decimal and kMACMAC prints both as MAC; any format not listed returns
            // null.
            if ( format == MVValueFormat.kATM )
                return string.Format("{0}:{1}", v1.Format(MVValueFormat.kDecimal), v2.Format(MVValueFormat.kDecimal) );
            else if (format == MVValueFormat.kMACVLAN)
                return string.Format("{0}:{1}", v1.Format(MVValueFormat.kDecimal), v2.Format(MVValueFormat.kMAC));
            else if ( format == MVValueFormat.kMACSiteId )
                return string.Format("{0}:{1}", v1.Format(MVValueFormat.kDecimal), v2.Format(MVValueFormat.kMAC));
            else if ( format == MVValueFormat.kDebug )
                return "[" + v1 + ":" + v2 + "]";
            else if ( format == MVValueFormat.kMACMAC )
                return string.Format("{0}:{1}", v1.Format(MVValueFormat.kMAC), v2.Format(MVValueFormat.kMAC));
            else
                return null;
        }

        public string Serialize(MVValueFormat format)
        {
            return Format(format);
        }

        /// <summary>
        /// A pair has no binary form; both overloads return null.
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
            return v1.IsZero() && v2.IsZero();
        }

        /// <summary>
        /// Uses the same sentinels MVIntArb returns for zero (int.MaxValue here, -1 from
        /// GetHighBit), so a pair reports no set bit.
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

        /// <summary>
        /// Built from each component's own zero, so the result keeps the component types.
        /// </summary>
        public MVValue GetZero()
        {
            return new MVDualValue(v1.GetZero(), v2.GetZero());
        }

        public MVValue GetOne()
        {
            return new MVDualValue(v1.GetOne(), v2.GetOne());
        }

        /// <summary>
        /// Negate, Invert, GetMax and Shift all pass int.MaxValue to the components instead of
        /// bits.
        /// </summary>
        public MVValue Negate(int bits)
        {
            return new MVDualValue(v1.Negate(int.MaxValue), v2.Negate(int.MaxValue));
        }

        public MVValue Invert(int bits)
        {
            return new MVDualValue(v1.Invert(int.MaxValue), v2.Invert(int.MaxValue));
        }

        public MVValue GetMax(int bits)
        {
            return new MVDualValue(v1.GetMax(int.MaxValue), v2.GetMax(int.MaxValue));
        }

        public MVValue Shift(int bitsToShiftLeft, int bits)
        {
            return new MVDualValue(v1.Shift(bitsToShiftLeft, int.MaxValue), v2.Shift(bitsToShiftLeft, int.MaxValue));
        }
    }
}
