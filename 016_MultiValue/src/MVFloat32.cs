using System;
using System.Globalization;
using System.Net;

namespace MultiValue
{
/// <summary>
/// 32-bit IEEE Float value
/// </summary>
public class MVFloat32 : MVValue, IComparable<MVValue>, IEquatable<MVValue>
{
  /// <summary>
  /// Readonly underlying 32-bit floating-point value
  /// </summary>
  private readonly float m_v;

  /// <summary>
  /// Construct from floating bit data only
  /// </summary>
  /// <param name="val">floating</param>
  public MVFloat32(float val)
  {
    // Every float is stored as given, including NaN and the infinities.
    m_v = val;
  }

  /// <summary>
  /// Return the floating in underlying type
  /// </summary>
  /// <returns>float value</returns>
  public float GetAsSingle()
  {
    return m_v;
  }

  #region Arithmetic Operations
  /// <summary>
  /// Perform addition with this object and another
  /// </summary>
  /// <param name="other">MVFloat32 or MVInt32 value</param>
  /// <param name="bits">unused</param>
  /// <returns>new MVFloat32</returns>
  public MVValue Add(MVValue other, int bits)
  {
    return new MVFloat32(m_v + CastCompatible(other));
  }

  /// <summary>
  /// Perform subtraction of another object from this one
  /// </summary>
  /// <param name="other">MVFloat32 or MVInt32 value</param>
  /// <param name="bits">unused</param>
  /// <returns>new MVFloat32</returns>
  public MVValue Subtract(MVValue other, int bits)
  {
    return new MVFloat32(m_v - CastCompatible(other));
  }

  /// <summary>
  /// Perform multiplication of this object with an unsigned integer
  /// </summary>
  /// <param name="other">Unsigned integer to multiply by</param>
  /// <param name="bits">unused</param>
  /// <returns>new MVFloat32</returns>
  public MVValue Multiply(ulong other, int bits)
  {
    // A product beyond Single.MaxValue becomes infinity instead of throwing.
    return new MVFloat32(m_v * other);
  }

  /// <summary>
  /// Perform multiplication of this object with an MVInt32 or MVFloat32
  /// </summary>
  /// <param name="other">MVFloat32 or MVInt32 value to multiply by</param>
  /// <param name="bits">unused</param>
  /// <returns>new MVFloat32</returns>
  public MVValue MultiplySame(MVValue other, int bits)
  {
    return new MVFloat32(m_v * CastCompatible(other));
  }

  /// <summary>
  /// Callers should check this before calling Divide or DivideSame, since both always throw.
  /// </summary>
  public bool SupportsDivision()
  {
    return false;
  }

  /// <summary>
  /// Division operation not supported on floating-point values
  /// </summary>
  public ulong Divide(MVValue other)
  {
    throw new NotSupportedException();
  }

  /// <summary>
  /// Division operation not supported on floating-point values
  /// </summary>
  public MVValue DivideSame(MVValue other)
  {
    throw new NotSupportedException();
  }
  #endregion 

  #region Binary Operators
  /// <summary>
  /// AND Operation not supported on floating point numbers
  /// </summary>
  /// <param name="other">ignored</param>
  /// <returns>ignored</returns>
  public MVValue And(MVValue other)
  {
    throw new NotSupportedException("Cannot AND floating point numbers");
  }

  /// <summary>
  /// XOR Operation not supported on floating point numbers
  /// </summary>
  /// <param name="other">ignored</param>
  /// <returns>ignored</returns>
  public MVValue XOR(MVValue other)
  {
    throw new NotSupportedException("Cannot XOR floating point numbers");
  }
  #endregion

  #region Object Overrides & Interfaces
  /// <summary>
  /// Test floating point numbers for equality
  /// </summary>
  /// <param name="other">Another MVValue object</param>
  /// <returns>True when equal</returns>
  public Boolean Equals(MVValue other)
  {
    // Only MVFloat32 can match, so an MVInt32 of the same numeric value is not equal.
    var otherv = other as MVFloat32;
    if (otherv == null)
    { 
      return false;
    }
    // The == test means NaN never equals itself, while 0.0f and -0.0f compare equal.
    return m_v == otherv.m_v;
  }

  /// <summary>
  /// Return string representation of floating-point value in 'debug' format
  /// </summary>
  /// <returns>Formatted floating-point value</returns>
  public override String ToString()
  {
    return Format(MVValueFormat.kDebug);
  }

  /// <summary>
  /// Return hash code of the floating-point value
  /// </summary>
  /// <returns>hash value</returns>
  public override int GetHashCode()
  {
    return m_v.GetHashCode();
  }

  /// <summary>
  /// General object Equals form
  /// </summary>
  /// <param name="other">Another MVValue object to compare to</param>
  /// <returns>True when equal</returns>
  public override bool Equals(object other)
  {
    // Objects that are not MVValue become null here and so compare unequal.
    return Equals(other as MVValue);
  }

  /// <summary>
  /// Return a hash value for this object that is deterministic
  /// even across different network nodes.  Used for MVL hashtables
  /// that must operate the same on any node in the network
  /// </summary>
  /// <returns>deterministic hash value for this object</returns>
  public uint GetStableHash()
  {
    // The raw IEEE bit pattern is the hash. GetBytes and ToUInt32 both use host byte order, so the
    // pair cancels out on any host. -0.0f is hashed as 0.0f, so values that Equals treats as equal
    // hash alike.
    return BitConverter.ToUInt32(BitConverter.GetBytes(m_v == 0.0f ? 0.0f : m_v), 0);
  }

  /// <summary>
  /// Less-than comparison with another object
  /// </summary>
  /// <param name="other">Another MVValue object</param>
  /// <returns>True when LESS than; False when equal or greater-than</returns>
  public bool LessThan(MVValue other)
  {
    // Any comparison involving NaN returns false.
    return m_v < CastCompatible(other);
  }

  /// <summary>
  /// CompareTo implementation for interface support
  /// </summary>
  /// <param name="other">Another MVValue object</param>
  /// <returns>-1, 0, 1</returns>
  public int CompareTo(MVValue other)
  {
    // A null argument sorts before this value.
    if (other == null)
    {
      // Someone was calling compare to with a null!
      return 1;
    }

    var otherv = other as MVFloat32;
    if (otherv == null)
    {
      // Values that are not kNormal sort after any float. Other normal types, including MVInt32,
      // throw here even though LessThan and the arithmetic methods accept MVInt32.
      if (other.GetValueType() != MVValueType.kNormal)
      {
        return -1;
      }
      else
      {
        throw new ArgumentException("MVValue.CompareTo only supports same type or MVSpecial");
      }
    }

    // NaN fails both tests and falls through to 0, so it sorts level with every value even though
    // Equals never matches it.
    if (m_v < otherv.m_v)
    {
      return -1;
    }
    else if (m_v > otherv.m_v)
    {
      return 1;
    }
    return 0;
  }
  #endregion

  #region Format & Serialize
  /// <summary>
  /// Format a floating-point value into a string given certain formatting parameters
  /// </summary>
  /// <param name="format">Formatting to be applied while building string</param>
  /// <returns>Formatted value in string format</returns>
  /// <remarks>
  /// Floating-point values only support kFloat, kFloatEng, kDecimal and kDebug format.
  /// For any other format null is returned.
  /// </remarks>
  public String Format(MVValueFormat format)
  {
    if (format == MVValueFormat.kFloat)
    {
      // The result is rounded to two decimals, e.g. 3.14159f gives "3.14".
      return m_v.ToString("F2", CultureInfo.InvariantCulture.NumberFormat);
    }
    else if (format == MVValueFormat.kFloatEng)
    {
      // The exponent is padded to three digits, e.g. 1.5f gives "1.5000000e+000".
      return m_v.ToString("e7", CultureInfo.InvariantCulture.NumberFormat);
    }
    else if (format == MVValueFormat.kDecimal)
    {
      return m_v.ToString("F0", CultureInfo.InvariantCulture.NumberFormat);
    }
    else if (format == MVValueFormat.kDebug)
    {
      // The kFloatEng text is wrapped in brackets, e.g. "[1.5000000e+000]".
      return String.Format(CultureInfo.InvariantCulture.NumberFormat, "[{0:e7}]", m_v);
    }

    // Callers must handle null for every format not listed above.
    return null;
  }

  /// <summary>
  /// Serialize a floating point number into a string using MVValue format kFloatEng
  /// </summary>
  /// <param name="format">Currently unused as kFloatEng is always used</param>
  /// <returns>Serialized floating-point value</returns>
  public String Serialize(MVValueFormat format)
  {
    // The format argument is ignored, so output always matches Format(kFloatEng).
    return Format(MVValueFormat.kFloatEng);
  }
  #endregion

  #region Query Operations
  /// <summary>
  /// returns kNormal, all floating point values are normal by definition
  /// </summary>
  /// <returns>returns kNormal, all floating point values are normal by definition</returns>
  public MVValueType GetValueType()
  {
    return MVValueType.kNormal;
  }

  /// <summary>
  /// Return true when floating point value is zero
  /// </summary>
  /// <returns>true when floating point value is zero</returns>
  public bool IsZero()
  {
    // -0.0f also counts as zero here; NaN does not.
    return (m_v == 0.0f);
  }

  /// <summary>
  /// Format this floating value as a big-endian byte array.
  /// </summary>
  /// <param name="format">Binary Format enumeration (unused)</param>
  /// <returns>Byte array containing the formatted floating point value</returns>
  public byte[] FormatBinary(MVValueBinaryFormat format)
  {
    // Format pure float value
    var bytes = BitConverter.ToInt32(BitConverter.GetBytes(m_v), 0);
    // There is no float overload, so the bits are moved through an int. On little-endian hosts the
    // swap makes GetBytes emit the most significant byte first, e.g. 1.0f (0x3F800000) becomes 3F
    // 80 00 00.
    bytes = IPAddress.HostToNetworkOrder(bytes);
    return BitConverter.GetBytes(bytes);
  }

  /// <summary>
  /// Format this floating value as a byte array per the MVValueBinaryformat specified
  /// with the number of bits specified.
  /// </summary>
  /// <param name="format">Binary formatting parameters</param>
  /// <param name="bits">Bitlength of output, must be 32</param>
  /// <returns>Bytearray containing formatted floating value</returns>
  /// <remarks>
  /// Floating-Point does not support converson to non-32-bit formats.  This
  /// call throws for any length other than 32 bits.
  /// </remarks>
  public byte[] FormatBinary(MVValueBinaryFormat format, int bits)
  {
    if (bits != 32)
    {
      // This is a plain Exception, so handlers that catch only ArgumentException will not catch
      // it.
      throw new Exception("MVFloat32 does not support FormatBinary() with non-32 bit length");
    }
    return FormatBinary(format);
  }
  #endregion

  #region Interface methods
  /// <summary>
  /// Floating point numbers cannot be bit-matched.
  /// </summary>
  /// <returns>n/a</returns>
  public Int32 GetLowBit()
  {
    throw new NotSupportedException();
  }

  /// <summary>
  /// Floating point numbers cannot be bit-matched
  /// </summary>
  /// <returns>n/a</returns>
	public Int32 GetHighBit()
	{
    throw new NotSupportedException();
	}

  /// <summary>
  /// Return a new instance of a zero floating-point value
  /// </summary>
  /// <returns>new MVFloat32 object</returns>
  public MVValue GetZero()
  {
    return new MVFloat32(0.0f);
  }

  /// <summary>
  /// Return a new instance of a one-valued floating point object
  /// </summary>
  /// <returns>new MVFloat32 of value 1.0</returns>
  public MVValue GetOne()
  {
    return new MVFloat32(1.0f);
  }

  /// <summary>
  /// Return this same instance; no trimming is applied for floating-point types
  /// </summary>
  /// <param name="bits">unused</param>
  /// <returns>this MVFloat</returns>
  public MVValue TrimToBits(int bits)
  {
    // Returning the same instance instead of a copy works because m_v is readonly.
    return this;
  }

  /// <summary>
  /// Return new MVFloat32 as the negative of this floating-point object
  /// </summary>
  /// <param name="bits">unused parameter</param>
  /// <returns>new MVFloat32 as a negative number</returns>
  public MVValue Negate(int bits)
  {
    // Negating 0.0f gives -0.0f. IsZero, Equals and the stable hash still see it as zero, but its
    // bytes differ.
    return new MVFloat32(-m_v);
  }

  /// <summary>
  /// Invert operation is not supported on floating point numbers
  /// </summary>
  /// <param name="bits">ignored</param>
  /// <returns>n/a</returns>
  public MVValue Invert(int bits)
  {
    throw new NotSupportedException();
  }

  /// <summary>
  /// Return new MVFloat32 representing the maximum floating point
  /// range supported by the hardware intrinsic type.
  /// </summary>
  /// <param name="bits">ignored</param>
  /// <returns>new MVFloat32 with hardware intrinsic maximum value</returns>
  public MVValue GetMax(int bits)
  {
    // This is the largest finite float, about 3.4028235e38, not infinity.
    return new MVFloat32(Single.MaxValue);
  }

  /// <summary>
  /// Shift operation not supported
  /// </summary>
  /// <param name="bitsToShiftLeft">ignored</param>
  /// <param name="bits">ignored</param>
  /// <returns>n/a</returns>
  public MVValue Shift(int bitsToShiftLeft, int bits)
  {
    throw new NotSupportedException();
  }
  #endregion

  #region Private Helpers
  /// <summary>
  /// Cast good for both floating and integer
  /// </summary>
  /// <param name="val">MVFloat32 or MVInt32</param>
  /// <returns>Value cast to float for arithmetic operations</returns>
  private float CastCompatible(MVValue val)
  {
    if (val is MVFloat32)
    {
      return (val as MVFloat32).m_v;
    }
    else if (val is MVInt32)
    {
      // Integers above 2^24 (16777216) can round when widened to float.
      return (val as MVInt32).GetAsUInt();
    }
    else
    {
      // A null operand also ends here, so arithmetic and LessThan throw ArgumentException for it.
      throw new ArgumentException("Illegal cast to MVFloat32");
    }
  }
  #endregion 
}
}
