/*
 * Wraps one unsigned 32-bit integer as an MVValue and provides arithmetic, comparison,
 * bit-scanning, text formatting and binary encoding for it. Most operations that take a bit width
 * pass their raw 32-bit result through the masking constructor, so values behave as unsigned
 * integers of that width. Instances are immutable: every operation returns a new object, or the
 * existing one when nothing changes. Comparisons accept another MVInt32 or a non-normal MVValue,
 * which always sorts after any MVInt32.
 */
using System;
using System.Net;

namespace MultiValue
{
	/// <summary>
	/// A generic 32-bit value implementation
	/// </summary>
	public class MVInt32 : MVValue, IComparable<MVValue>, IEquatable<MVValue>
	{
		public static readonly MVInt32 Zero = new MVInt32(0);
		public static readonly MVInt32 One = new MVInt32(1);

		readonly uint v;

		public MVInt32(uint val)
		{
			this.v = val;
		}

		/// <summary>
		/// The guard for widths of 32 or more is needed because C# masks a uint shift count to its
		/// low five bits, so 1 &lt;&lt; 32 would give 1 and a mask of 0. For example, bits=8 and
		/// val=0x1FF store 0xFF.
		/// </summary>
		public MVInt32(uint val, int bits)
		{
			if (bits >= 32)
			{
				v = val;
			}
			else
			{
				v = val & (((uint)1 << bits) - 1);
			}
		}

		/// <summary>
		/// Returns the same instance when v already fits the width, and allocates only when high
		/// bits must be cleared.
		/// </summary>
		public MVValue TrimToBits(int bits)
		{
			if (bits >= 32)
				return this;
			uint mask = ((uint)1 << bits) - 1;
			if (v <= mask)
				return this;
			return new MVInt32(v & mask);
		}

		public MVValue Add(MVValue other, int bits)
		{
			uint val = this.v + ((MVInt32)other).v;
			return new MVInt32(val, bits);
		}

		public MVValue Subtract(MVValue other, int bits)
		{
			// Wraparound followed by masking gives width-correct results: 1 - 2 with bits=8 stores
			// 0xFF.
			uint val = this.v - ((MVInt32)other).v;
			return new MVInt32(val, bits);
		}

		public MVValue Multiply(ulong other, int bits)
		{
			// Only the low 32 bits of other take part in the product.
			uint val = this.v * (uint)other;
			return new MVInt32(val, bits);
		}

		public MVValue MultiplySame(MVValue other, int bits)
		{
			uint otherV = ((MVInt32)other).v;
			uint val = this.v * otherV;
			return new MVInt32(val, bits);
		}

		public bool SupportsDivision()
		{
			return true;
		}

		public ulong Divide(MVValue other)
		{
			// Integer division by a zero MVInt32 throws DivideByZeroException.
			return this.v / ((MVInt32)other).v;
		}

		public MVValue DivideSame(MVValue other)
		{
			return new MVInt32(this.v / ((MVInt32)other).v);
		}

		public MVValue And(MVValue other)
		{
			uint val = this.v & ((MVInt32)other).v;
			return new MVInt32(val);
		}

		public MVValue XOR(MVValue other)
		{
			uint val = this.v ^ ((MVInt32)other).v;
			return new MVInt32(val);
		}

		public bool LessThan(MVValue other)
		{
			// Another MVInt32 is compared by value, while a non-normal value (a special) counts as
			// greater than this one.
			MVInt32 otherAs = other as MVInt32;
			if (otherAs == null)
			{
				if (other.GetValueType() == MVValueType.kNormal)
				{
					throw new ArgumentException("MVValue.LessThan only supports same type or MVSpecial");
				}
				return true;
			}
			return this.v < otherAs.v;
		}

		public int CompareTo(MVValue other)
		{
			// Null sorts before this value and specials sort after it, which matches LessThan.
			if (other == null)
				return 1;
			MVInt32 otherAs = other as MVInt32;
			if (otherAs == null)
			{
				if (other.GetValueType() == MVValueType.kNormal)
				{
					throw new ArgumentException("MVValue.CompareTo only supports same type or MVSpecial");
				}
				return -1;
			}
			if (this.v < otherAs.v)
				return -1;
			if (this.v > otherAs.v)
				return 1;
			return 0;
		}

		public bool Equals(MVValue other)
		{
			MVInt32 otherAs = other as MVInt32;
			if (otherAs == null)
				return false;
			return this.v == otherAs.v;
		}

		public override string ToString()
		{
			return Format(MVValueFormat.kDebug);
		}

		public override int GetHashCode()
		{
			// Equal values carry the same v, so this hash agrees with Equals.
			return (int)v;
		}

		public override bool Equals(object other)
		{
			return Equals(other as MVValue);
		}

		public uint GetStableHash()
		{
			return v;
		}

		public string Format(MVValueFormat format)
		{
			if (format == MVValueFormat.kIPv4)
			{
				// After the byte swap, the most significant byte of v becomes the first octet. The
				// mask stops sign extension into the long, so 0xC0A80001 formats as 192.168.0.1.
				long longIP = IPAddress.HostToNetworkOrder((int)v) & 0xffffffffL;
				return new IPAddress(longIP).ToString();
			}
			else if (format == MVValueFormat.kFCID)
			{
				// Only the low 24 bits are shown, as three hex byte fields.
				return string.Format("{0:x2}.{1:x2}.{2:x2}", (v >> 16) & 0xff, (v >> 8) & 0xff, (v >> 0) & 0xff);
			}
			else if (format == MVValueFormat.kDecimal)
			{
				return v.ToString();
			}
			else if (format == MVValueFormat.kDecimalSigned8)
			{
				// Reads the low byte as two's complement: 0xFE formats as "-2" and 0x7F as "127".
				uint lowByte = (v & 0xff);
				if (lowByte >= 128)
					return "-" + (256 - lowByte);
				else
					return lowByte.ToString();
			}
			else if (format == MVValueFormat.kHex)
			{
				return string.Format("{0:x}", v);
			}
			else if (format == MVValueFormat.kHex8WithSpaces)
			{
				return string.Format("{0:X2} {1:X2} {2:X2} {3:X2}", v >> 24, (v >> 16) & 0xff, (v >> 8) & 0xff, (v >> 0) & 0xff);
			}
			else if (format == MVValueFormat.kHex8WithColons)
			{
				return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}", v >> 24, (v >> 16) & 0xff, (v >> 8) & 0xff, (v >> 0) & 0xff);
			}
			else if (format == MVValueFormat.kDebug)
			{
				return string.Format("[{0}, 0x{0:x}]", v);
			}
			else if (format == MVValueFormat.kBool)
			{
				return ((v & 1) != 0) ? "true" : "false";
			}
			else if (format == MVValueFormat.kDecimalFixed2)
			{
				// Treats v as hundredths, so 12345 formats as "123.45" and 7 as "0.07".
				return (v / 100).ToString() + "." + (v % 100).ToString("D2");
			}
			else
			{
				// Formats not handled above produce null.
				return null;
			}
		}
		
		public string Serialize(MVValueFormat format)
		{
			return Format(format);
		}

		public byte[] FormatBinary(MVValueBinaryFormat format)
		{
			// The format argument is ignored, and the result is always four bytes with the most
			// significant byte first.
			return BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)v));
		}

		public byte[] FormatBinary(MVValueBinaryFormat format, int bits)
		{
			// The width is rounded up to whole bytes, big-endian. Widths above 32 bits are
			// zero-padded at the front, so bits=40 gives five bytes with ret[0]=0. A width of 0
			// gives an empty array.
			int bytes = (bits + 7) / 8;
			byte[] ret = new byte[bytes];
			switch (bytes)
			{
				case 1:
					ret[0] = (byte)(v);
					break;
				case 2:
					ret[0] = (byte)(v >> 8);
					ret[1] = (byte)(v);
					break;
				case 3:
					ret[0] = (byte)(v >> 16);
					ret[1] = (byte)(v >> 8);
					ret[2] = (byte)(v);
					break;
				case 4:
					ret[0] = (byte)(v >> 24);
					ret[1] = (byte)(v >> 16);
					ret[2] = (byte)(v >> 8);
					ret[3] = (byte)(v);
					break;
				case 0:
					break;
				default:
					ret[bytes - 4] = (byte)(v >> 24);
					ret[bytes - 3] = (byte)(v >> 16);
					ret[bytes - 2] = (byte)(v >> 8);
					ret[bytes - 1] = (byte)(v);
					break;
			}
			return ret;
		}

		public MVValueType GetValueType()
		{
			return MVValueType.kNormal;
		}

		public bool IsZero()
		{
			return v == 0;
		}

		public uint GetAsUInt()
		{
			return v;
		}

		public static int GetLowBit(uint v)
		{
			// A zero input has no set bit, so int.MaxValue is returned. Otherwise whole zero
			// nibbles are skipped before the table supplies the offset within the first nonzero
			// nibble.
			if (v == 0)
				return int.MaxValue;
			uint left = v;
			int bit = 0;
			while ((left & 0xf) == 0)
			{
				left >>= 4;
				bit += 4;
			}
			return bit + MVValueBitLookup.lowBitLookup[left & 0xf];
		}

		public int GetLowBit()
		{
			return GetLowBit(this.v);
		}

		public int GetHighBit()
		{
			// A zero value returns -1, and the scan moves down from the top nibble in steps of
			// four.
			if (v == 0)
				return -1;
			uint left = v;
			int bit = 28;
			while ((left & 0xf0000000) == 0)
			{
				left <<= 4;
				bit -= 4;
			}
			return bit + MVValueBitLookup.highBitLookup[left >> 28];
		}

		public MVValue GetZero()
		{
			return Zero;
		}

		public MVValue GetOne()
		{
			return One;
		}

		public MVValue Negate(int bits)
		{
			// Two's-complement negation, then masking, so negating 1 with bits=8 gives 0xFF.
			uint val = (uint)(-v);
			return new MVInt32(val, bits);
		}

		public MVValue Invert(int bits)
		{
			uint val = ~v;
			return new MVInt32(val, bits);
		}

		public MVValue GetMax(int bits)
		{
			return new MVInt32(0xffffffff, bits);
		}

		public MVValue Shift(int bitsToShiftLeft, int bits)
		{
			if (bitsToShiftLeft > 0)
			{
				// Shifting by the full width or more clears every bit. Otherwise the shifted
				// result is masked, so 0x3F << 3 with bits=8 gives 0xF8.
				if (bitsToShiftLeft >= bits)
					return Zero;
				else
				{
					uint val = v << bitsToShiftLeft;
					return new MVInt32(val, bits);
				}
			}
			else if (bitsToShiftLeft == 0)
			{
				return this;
			}
			else
			{
				// A negative count means a logical right shift by its magnitude.
				if (-bitsToShiftLeft >= bits)
					return Zero;
				else
				{
					uint val = v >> -bitsToShiftLeft;
					return new MVInt32(val, bits);
				}
			}
		}
	}
}
