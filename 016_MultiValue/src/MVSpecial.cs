/*
 * Represents a marker value rather than a number: an MVValueType plus an optional error text. Add,
 * Subtract, the two multiplications, And, XOR, TrimToBits, GetZero, GetOne, Negate, Invert, GetMax
 * and Shift each return this same instance, so a marker passes through calculations unchanged.
 * Ordering compares the integer value of the type first and the error text second. Format prints a
 * fixed name for four types, followed by the error in brackets when there is one.
 */
using System;

namespace MultiValue
{
    public class MVSpecial : MVValue
    {
        readonly MVValueType m_type;
        /// <summary>
        /// Empty string when built from a type alone; the string constructors store the text as
        /// passed.
        /// </summary>
        readonly string m_error;

        public MVSpecial(MVValueType type)
        {
            m_type = type;
            m_error = string.Empty;
        }

        /// <summary>
        /// A message on its own produces a kRemovePacket marker.
        /// </summary>
        public MVSpecial(string error)
        {
            m_type = MVValueType.kRemovePacket;
            m_error = error;
        }

        public MVSpecial(MVValueType type, string error)
        {
            m_type = type;
            m_error = error;
        }

        public MVValue TrimToBits(int bits)
        {
            return this;
        }

        public string GetError()
        {
            return m_error;
        }

        public MVValue Add(MVValue other, int bits)
        {
            return this;
        }

        public MVValue Subtract(MVValue other, int bits)
        {
            return this;
        }

        public MVValue Multiply(ulong other, int bits)
        {
            return this;
        }

        public MVValue MultiplySame(MVValue other, int bits)
        {
            return this;
        }

        public bool SupportsDivision()
        {
            return false;
        }
        public ulong Divide(MVValue other)
        {
            throw new NotImplementedException("Divide() not implemented for MVSpecial");
        }

        public MVValue DivideSame(MVValue other)
        {
            throw new NotImplementedException("DivideSame() not implemented for MVSpecial");
        }

        public MVValue And(MVValue other)
        {
            return this;
        }

        public MVValue XOR(MVValue other)
        {
            return this;
        }

        /// <summary>
        /// Both the type and the error text must match, so a numeric value never equals a marker.
        /// </summary>
        public bool Equals(MVValue other)
        {
            MVSpecial sp = other as MVSpecial;
            if (sp == null)
                return false;

            return GetValueType() == sp.GetValueType() && m_error == sp.m_error;
        }

        public override string ToString()
        {
            return Format(MVValueFormat.kDebug);
        }

        public override bool Equals(object other)
        {
            return Equals(other as MVValue);
        }

        public override int GetHashCode()
        {
            return m_type.GetHashCode() ^ m_error.GetHashCode();
        }

        /// <summary>
        /// The type value plus 1, times the first character code of the error, or times 1 when the
        /// error is empty. Example: type value 2 with error "x" gives 3 * 120 = 360.
        /// </summary>
        public uint GetStableHash()
        {
            return ((uint)m_type + 1) * (m_error.Length > 0 ? m_error[0] : 1u);
        }

        /// <summary>
        /// Compares the integer values of the types, so against a kNormal number the answer depends
        /// on where kNormal falls in the enum. For the same type, string.CompareTo, which is
        /// culture-sensitive, compares the error texts; a non-marker of the same type throws.
        /// </summary>
        public bool LessThan(MVValue other)
        {
            if (m_type != other.GetValueType())
                return (int)m_type < (int)other.GetValueType();

            MVSpecial sp = other as MVSpecial;
            if (sp == null)
                throw new ArgumentException("MVSpecial.LessThan(MVValue other) called with non-MVSpecial arg with same value type");

            return m_error.CompareTo(sp.m_error) < 0;
        }

        /// <summary>
        /// Returns the difference of the enum values rather than -1 or 1, so only the sign is
        /// meaningful.
        /// </summary>
        public int CompareTo(MVValue other)
        {
            if (other == null)
                return 1;   // we are more than they are

            if (m_type != other.GetValueType())
                return m_type - other.GetValueType();

            MVSpecial sp = other as MVSpecial;
            if (sp == null)
                throw new ArgumentException("MVSpecial.CompareTo(MVValue other) called with non-MVSpecial arg with same value type");

            return m_error.CompareTo(sp.m_error);
        }

        /// <summary>
        /// The format argument is ignored; a type other than the four listed throws.
        /// </summary>
        public string Format(MVValueFormat format)
        {
            string ret;

            if (m_type == MVValueType.kRemoveProtocol)
                ret = "removeProtocol";
            else if (m_type == MVValueType.kRemovePacket)
                ret = "removePacket";
            else if (m_type == MVValueType.kReserveSlot)
                ret = "reserveSlot";
            else if (m_type == MVValueType.kNotApplicable)
                ret = "notApplicable";
            else
                throw new Exception("Invalid MVSpecial value type");

            // A non-empty error is appended in brackets, as in removePacket[msg].
            if (m_error != "")
                return ret + "[" + m_error + "]";

            return ret;
        }

        public string Serialize(MVValueFormat format)
        {
            return Format(format);
        }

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
            return m_type;
        }

        /// <summary>
        /// A marker is never zero, yet reports the same no-bit sentinels as a zero number.
        /// </summary>
        public bool IsZero()
        {
            return false;
        }

        public int GetLowBit()
        {
            return int.MaxValue;
        }

        public int GetHighBit()
        {
            return -1;
        }

        public MVValue GetZero()
        {
            return this;
        }

        public MVValue GetOne()
        {
            return this;
        }

        public MVValue Negate(int bits)
        {
            return this;
        }

        public MVValue Invert(int bits)
        {
            return this;
        }

        public MVValue GetMax(int bits)
        {
            return this;
        }

        public MVValue Shift(int bitsToShiftLeft, int bits)
        {
            return this;
        }
    }
}
