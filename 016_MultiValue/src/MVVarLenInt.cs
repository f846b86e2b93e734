/*
 * Pairs an inner MVValue with a bit count, so equal magnitudes of different lengths stay distinct.
 * Arithmetic is forwarded to the inner value, and the bit counts are combined alongside it:
 * addition sums them, subtraction takes the difference, and negation flips the sign. Negative
 * counts can therefore arise from deltas, and hex formatting rejects them. Ordering compares the
 * inner value first, then the bit count. Text and binary output are padded or trimmed to the bit
 * count.
 */
using System;

namespace MultiValue
{
	public class MVVarLenInt : MVValue, IComparable<MVValue>, IEquatable<MVValue>
	{
		readonly int m_numBits;
		readonly MVValue m_v;
		/// <summary>
		/// Stores both arguments unchecked, so the bit count may be zero or negative.
		/// </summary>
		public MVVarLenInt(MVValue val, int numBits)
		{
			m_v = val;
			m_numBits = numBits;
		}

		public MVValue TrimToBits(int bits)
		{
			return new MVVarLenInt(m_v.TrimToBits(bits), m_numBits);
		}

		public MVValue Add(MVValue other, int bits)
		{
			// The other operand must be an MVVarLenInt or the cast throws; lengths add, so 8 bits
			// plus 4 bits gives 12.
			int otherNumBits = ((MVVarLenInt)other).m_numBits;
			int newNumBits = m_numBits + otherNumBits;
			return new MVVarLenInt(m_v.Add(((MVVarLenInt)other).m_v, bits), newNumBits);
		}

		public MVValue Subtract(MVValue other, int bits)
		{
			int otherNumBits = ((MVVarLenInt)other).m_numBits;
			// Lengths subtract, so 4 bits minus 8 bits gives -4, which kVarLenHex formatting
			// refuses.
			int newNumBits = m_numBits - otherNumBits;
			return new MVVarLenInt(m_v.Subtract(((MVVarLenInt)other).m_v, bits), newNumBits);
		}

		public MVValue Multiply(ulong other, int bits)
		{
			// The length scales with the factor, so 8 bits times 3 gives 24.
			return new MVVarLenInt(m_v.Multiply(other, bits), m_numBits * (int)other);
		}

		public MVValue MultiplySame(MVValue other, int bits)
		{
			// Keeps this operand's length and ignores the other's.
			return new MVVarLenInt(m_v.MultiplySame(((MVVarLenInt)other).m_v, bits), m_numBits);
		}

		public bool SupportsDivision()
		{
			return false;
		}

		public ulong Divide(MVValue other)
		{
			throw new NotImplementedException("Divide() not implemented for MVVarLenInt");
		}

		public MVValue DivideSame(MVValue other)
		{
			throw new NotImplementedException("DivideSame() not implemented for MVVarLenInt");
		}

		public MVValue And(MVValue other)
		{
			throw new NotImplementedException("And() not implemented for MVVarLenInt");
		}

		public MVValue XOR(MVValue other)
		{
			throw new NotImplementedException("XOR() not implemented for MVVarLenInt");
		}

		public bool LessThan(MVValue other)
		{
			MVVarLenInt other2 = other as MVVarLenInt;
			if (other2 == null)
			{
				// Any non-kNormal value sorts above every MVVarLenInt.
				if (other.GetValueType() != MVValueType.kNormal)
					return true;
				throw new ArgumentException("MVValue.LessThan only supports same type or MVSpecial");
			}
			// Need to compare the values first and then the number of bits, because
			// otherwise you get wrong results when comparing 0<<0 with 0<<8 for instance.
			// (0<<0 < 0<<8, at least in the case of using MVVarLenInts as MVFixedStrings).
			if (m_v.LessThan(other2.m_v))
				return true;
			if (other2.m_v.LessThan(m_v))
				return false;
			return m_numBits < other2.m_numBits;
		}

		public int CompareTo(MVValue other)
		{
			if (other == null)
				return 1;
			MVVarLenInt other2 = other as MVVarLenInt;
			if (other2 == null)
			{
				// Same ordering as LessThan: non-kNormal values sort after this one.
				if (other.GetValueType() != MVValueType.kNormal)
					return -1;
				throw new ArgumentException("MVValue.CompareTo only supports same type or MVSpecial");
			}
			// Need to compare the values first and then the number of bits, because
			// otherwise you get wrong results when comparing 0<<0 with 0<<8 for instance.
			// (0<<0 < 0<<8, at least in the case of using MVVarLenInts as MVFixedStrings).
			int res = m_v.CompareTo(other2.m_v);
			if (res != 0)
				return res;
			return m_numBits.CompareTo(other2.m_numBits);
		}

		public bool Equals(MVValue other)
		{
			MVVarLenInt other2 = other as MVVarLenInt;
			if (other2 == null)
				return false;
			// Both the inner value and the length must match; null or any other type is never
			// equal.
			if (!m_v.Equals(((MVVarLenInt)other).m_v))
				return false;
			return m_numBits.Equals(((MVVarLenInt)other).m_numBits);
		}

		public override bool Equals(object other)
		{
			return Equals(other as MVValue);
		}

		public override int GetHashCode()
		{
			// Mixes both fields that Equals compares, so equal values hash alike.
			return m_v.GetHashCode() ^ m_numBits.GetHashCode();
		}

		public override string ToString()
		{
			return Format(MVValueFormat.kDebug);
		}

		public uint GetStableHash()
		{
			return m_v.GetStableHash() ^ (uint)m_numBits;
		}

		public string Format(MVValueFormat format)
		{
			if (format == MVValueFormat.kVarLenHex)
			{
				if (m_numBits < 0)
				{
					throw new Exception("MVVarLenInt cannot be formatted when it has negative bits. This type of value is only for delta use, and should not be displayed.");
				}
				else if (m_numBits == 0)
				{
					// With no fixed length, only odd-length hex is padded, so "abc" becomes
					// "0abc".
					var ret = m_v.Format(MVValueFormat.kHex);

					// This is an odd-length hex string. Need to pad on left with 0.
					if ((ret.Length & 0x1) == 1)
						return "0" + ret;
					else
						return ret;
				}
				else
				{
					var ret = m_v.TrimToBits(m_numBits).Format(MVValueFormat.kHex);

					// Inner value should have 0 to pad the front
					int pad = ((m_numBits + (4 - 1)) / 4) - ret.Length;
               if (pad > 0) return new string('0', pad) + ret;
            else return ret;
				}
			}
			else if (format == MVValueFormat.kDebug)
			{
				return string.Format("[{0},bits={1}]", m_v, m_numBits);
			}
			else
			{
				return null;
			}
		}

		public string Serialize(MVValueFormat format)
		{
			// The format argument is not used; output is "bits,hex", e.g. "8,ff".
			return string.Format("{0},{1}", m_numBits, m_v.Format(MVValueFormat.kHex));
		}

		public byte[] FormatBinary(MVValueBinaryFormat format)
		{
			var result = m_v.FormatBinary(format);

         // Rounds up to whole bytes: 12 bits needs 2 bytes.
         int numBytes = ((m_numBits + 7) / 8); // Bytes for the bit length
         if (result.Length < numBytes)
			{
				// Pad on the left
				var buf = new byte[numBytes];
				int leftPad = numBytes - result.Length;
				// Copies the bytes to the right end, so the zero padding lands at index 0 in
				// front; this path returns without the masking below.
				Array.Copy(result, 0, buf, leftPad, result.Length);
				return buf;
			}
			else if (result.Length > numBytes)
			{
				// Truncate to the right size. This shouldn't come up, but just to be safe.
				var buf = new byte[numBytes];
				int offset = result.Length - numBytes;
				// Keeps the last numBytes bytes and drops the leading ones.
				Array.Copy(result, offset, buf, 0, numBytes);
				result = buf;
			}

			// Truncate top bits
			int numExtraBits = m_numBits & 0x7;
			if (numExtraBits != 0)
			{
				// With 12 bits there are 4 extra bits, so the mask is 0x0F and the top 4 bits of
				// the first byte are cleared.
				byte mask = (byte)((1 << numExtraBits) - 1);
				result[0] = (byte)(result[0] & mask);
			}

			return result;
		}

		public byte[] FormatBinary(MVValueBinaryFormat format, int bits)
		{
			// Trims to this value's own length before formatting at the requested width.
			return m_v.TrimToBits(m_numBits).FormatBinary(format, bits);
		}

		public MVValueType GetValueType()
		{
			return MVValueType.kNormal;
		}

		public bool IsZero()
		{
			// Zero needs both a zero value and zero length, so 0 with 8 bits is not zero.
			return m_v.IsZero() && (m_numBits == 0);
		}

		public int GetLowBit()
		{
			return Int32.MaxValue; // Not supported. Return max value.
		}

		public int GetHighBit()
		{
			return -1; // Not supported. Return -1.
		}

		public MVValue GetValue()
		{
			return m_v;
		}

		public int GetNumBits()
		{
			return m_numBits;
		}

		public MVValue GetZero()
		{
			// Length 0 here matches the IsZero check, unlike GetOne, which keeps the current
			// length.
			return new MVVarLenInt(m_v.GetZero(), 0);
		}

		public MVValue GetOne()
		{
			return new MVVarLenInt(m_v.GetOne(), m_numBits);
		}

		public MVValue Negate(int bits)
		{
			return new MVVarLenInt(m_v.Negate(bits), -m_numBits);
		}

		public MVValue Invert(int bits)
		{
			// Maps the length the way ~x maps to -x-1, so 8 bits becomes -9.
			return new MVVarLenInt(m_v.Invert(bits), (-m_numBits) - 1);
		}

		public MVValue GetMax(int bits)
		{
			return new MVVarLenInt(m_v.GetMax(bits), m_numBits);
		}

		public MVValue Shift(int bitsToShiftLeft, int bits)
		{
			return new MVVarLenInt(m_v.Shift(bitsToShiftLeft, bits), m_numBits);
		}
	}
}
