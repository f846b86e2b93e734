using System;
using System.Text;

namespace MultiValue
{
	/// <summary>
	/// Index 0 holds the lowest byte; m_negative selects the fill byte read beyond the array.
	/// </summary>
	public class MVString : MVValue, IComparable<MVValue>, IEquatable<MVValue>
	{
		private readonly byte[] m_bytes;
		private readonly bool m_negative;

		#region --- Static ---
		private static byte[] ToByteArray( string i_string )
		{
			// Null and empty both become an empty array, which reads as zero.
			if( string.IsNullOrEmpty( i_string ) ) {
				return new byte[ 0 ];
			}

			return Encoding.UTF8.GetBytes(i_string);
		}

		// Trime an array of bytes to it's minimal meaningful size
		private static byte[] Trim(byte[] i_array, bool isNegative)
		{
			int length = i_array.Length;
			byte trimByte = isNegative ? (byte)0xFF : (byte)0x00;

			// Throw of trailing bits
			while( length > 0 ) {
				// Fill bytes at the top can be dropped because the indexer rebuilds them; for
				// example non-negative {0x41, 0x00, 0x00} becomes {0x41}.
				if( i_array[ length - 1 ] != trimByte ) {
					break;
				}
				length--;
			}

			// Make sure we have one leading bit available to track
			//	# unsigned: this allows values like 0x8000 which would look like -0x8000 otherwise
			//	# signed:   this alows us to differentiate 0x0000 from 0xFFFF but only on large values
			if( isNegative && length < i_array.Length ) {
				// For example negative {0x41, 0xFF, 0xFF} stops at length 1 and is raised back to
				// {0x41, 0xFF}.
				length++;
			}

			// No trimming needed
			if( length == i_array.Length ) {
				// The caller's array is kept as is, so the stored array may be shared with it.
				return i_array;
			}

			// Trim to new size
			byte[] result = new byte[ length ];
			Array.Copy( i_array, result, length );
			return result;
		}

		private static byte[] ResizeBytes( byte[] i_array, int i_lengthBytes )
		{
			byte[] result = i_array;

			if( i_array.Length > i_lengthBytes ) {
				result = new byte[ i_lengthBytes ];
				Array.Copy( i_array, result, i_lengthBytes );
			}
			else if( i_array.Length < i_lengthBytes ) {
				result = new byte[ i_lengthBytes ];
				Array.Copy( i_array, result, i_array.Length );
			}

			return result;
		}
		#endregion
		
		#region --- Constructor ---
		public MVString( string i_string )
		{
			m_bytes = ToByteArray( i_string );
			m_negative = false;
		}

		internal MVString( byte[] i_bytes, bool isNegative )
		{
			m_bytes = Trim( i_bytes, isNegative );
			m_negative = isNegative;
		}
		#endregion

		public int StringLength
		{
			get
			{
				// Text ends at the first zero byte, so bytes after it never reach GetAsString.
				for( int i = 0; i < m_bytes.Length; i++ ) {
					if( m_bytes[ i ] == 0) {
						return i;
					}
				}
				return m_bytes.Length;
			}
		}

		public string GetAsString()
		{
			int length = StringLength;
			if( length == 0 ) {
				return string.Empty;
			}

			return Encoding.UTF8.GetString( m_bytes, 0, length );
		}

		public override string ToString()
		{
			return GetAsString();
		}

		#region --- Operators ---
		public MVValue Add( MVValue other, int bits )
		{
			MVString otherString = CastCompatible( other );
			int sizeBytes = m_bytes.Length >= otherString.m_bytes.Length ? m_bytes.Length : otherString.m_bytes.Length;
			int resultSizeBytes = sizeBytes + 1;

			byte[] result = new byte[ resultSizeBytes ];
			uint carry = 0;
			bool negativeResult = false;

			// Runs one step past the result array; that last step adds the two fill bytes plus
			// carry, and a nonzero low byte there marks the sum negative.
			for( int i = 0; i <= resultSizeBytes; i++ ) {
				uint j = ( uint )( this[ i ] + otherString[ i ] + carry );
				carry = j >> 8;
				if( i == resultSizeBytes ) {
					negativeResult = ( j & 0xFF ) > 0;
				}
				else {
					result[ i ] = ( byte )( j & 0xFF );
				}
			}

			return new MVString( result, negativeResult );
		}

		public MVValue Subtract( MVValue other, int bits )
		{
			MVString otherString = CastCompatible( other );
			int resultSizeBytes = ( m_bytes.Length >= otherString.m_bytes.Length ? m_bytes.Length : otherString.m_bytes.Length ) + 1;

			byte[] result = new byte[ resultSizeBytes ];
			uint j;
			uint borrow = 0;
			bool negativeResult = false;

			// Same extra step as Add: for "A" minus "B", byte 0 gives 0x41 + 0x100 - 0x42 = 0xFF
			// with borrow 1, the extra step gives 0 - 1 as 0xFF, so the result is negative {0xFF}.
			for( int i = 0; i <= resultSizeBytes; i++ ) {
				uint subtrahend = otherString[ i ] + borrow;
				if( this[ i ] < subtrahend ) {
					j = this[ i ] + 0x100u - subtrahend;
					borrow = 1;
				} else {
					j = this[ i ] - subtrahend;
					borrow = 0;
				}
				if( i == resultSizeBytes ) {
					negativeResult = j > 0;
				} else {
					result[ i ] = ( byte )j;
				}
			}

			return new MVString( result, negativeResult );
		}

		public MVValue Multiply( ulong other, int bits )
		{
			if( other == 0 ) {
				return new MVString( new byte[ 0 ], false );
			}

			// This operation requires the uint64 to be represented as
			//	two uint32 numbers split at the 32-bit threshold
			int resultSizeBytes = m_bytes.Length + 8;
			byte[] result = new byte[ resultSizeBytes ];

			// We need to do a multi-byte maths like we learned in primary school
			//	and that involves a carry as we work up
			ulong carry = 0;

			// Split the other bytes up to make the low and high uint32
			uint otherN0 = ( uint )( other & 0xFFFFFFFF );
			uint otherN1 = ( uint )( other >> 32 );

			for( int i = 0; i < resultSizeBytes; i++ ) {
				// multiply the lower 32 bits and add the carry
				ulong j = this[ i ] * ( ulong )otherN0 + carry;

				// multiple the upper 32 bits if we have bytes to take from
				if( i >= 4 ) {
					// The high half is worth 2^32, so it pairs with the byte four places lower.
					j += this[ i - 4 ] * ( ulong )otherN1;
				}

				result[ i ] = ( byte )j; // only take 8-bits of the whole 64-bit result
				// Reads past m_bytes go through the indexer and pick up fill bytes.
				carry = j >> 8; // push carry up to the next level of precision
			}

			return new MVString( result, m_negative );
		}

		public MVValue MultiplySame( MVValue other, int bits )
		{
			throw new NotImplementedException( "MultiplySame() not implemented for MVString" );
		}

		public bool SupportsDivision()
		{
			return false;
		}

		public ulong Divide( MVValue other )
		{
			throw new NotImplementedException( "Divide() not implemented for MVString" );
		}

		public MVValue DivideSame( MVValue other )
		{
			throw new NotImplementedException( "DivideSame() not implemented for MVString" );
		}

		public MVValue And( MVValue other )
		{
			MVString otherString = CastCompatible( other );
			int resultSizeBytes = m_bytes.Length >= otherString.m_bytes.Length ? m_bytes.Length : otherString.m_bytes.Length;

			byte[] result = new byte[ resultSizeBytes ];
			for( int i = 0; i < resultSizeBytes; i++ ) {
				result[ i ] = ( byte )( this[ i ] & otherString[ i ] );
			}

			// The sign follows the same operator as the bytes, because the fill bytes 0xFF and
			// 0x00 combine the same way.
			return new MVString( result, m_negative & otherString.m_negative );
		}

		public MVValue XOR( MVValue other )
		{
			MVString otherString = CastCompatible( other );
			int resultSizeBytes = m_bytes.Length >= otherString.m_bytes.Length ? m_bytes.Length : otherString.m_bytes.Length;

			byte[] result = new byte[ resultSizeBytes ];
			for( int i = 0; i < resultSizeBytes; i++ ) {
				result[ i ] = ( byte )( this[ i ] ^ otherString[ i ] );
			}

			return new MVString( result, m_negative ^ otherString.m_negative );
		}

		public bool Equals( MVValue other )
		{
			MVString otherString = other as MVString;
			if( otherString == null ) {
				return false;
			}

			if( m_negative != otherString.m_negative ) {
				return false;
			}

			// Walks the longer of the two lengths; the indexer supplies fill bytes past the
			// shorter one, so differently trimmed arrays of the same value still compare equal.
			int minSizeBytes = m_bytes.Length >= otherString.m_bytes.Length ? m_bytes.Length : otherString.m_bytes.Length;
			for( int i = 0; i < minSizeBytes; i++ ) {
				if( this[ i ] != otherString[ i ] ) {
					return false;
				}
			}

			return true;
		}

		public override bool Equals(object other)
		{
			return Equals(other as MVValue);
		}

		public override int GetHashCode()
		{
			int hash = 0;
			int i = 0;
			for( i = 0; i + 4 <= m_bytes.Length; i += 4 ) {
				int j = BitConverter.ToInt32( m_bytes, i );
				hash ^= j;
			}
			if( i < m_bytes.Length ) {
				int basei = i;
				// A tail shorter than four bytes is zero-padded so it can still be read as an
				// Int32.
				byte[] bytes = new byte[ 4 ] { 0, 0, 0, 0 };
				Array.Copy( m_bytes, basei, bytes, 0, m_bytes.Length - basei );
				int j = BitConverter.ToInt32( bytes, 0 );
				hash ^= j;
			}
			return hash;
		}

		// This gets a GetHashCode() value which isn't randomized each process execution
		//	unlike GetHashCode() which will return different values in some circumstances
		public uint GetStableHash()
		{
			return ( uint )GetHashCode();
		}

		public bool LessThan( MVValue other )
		{
			// Relies on CompareTo giving exactly -1, 0 or 1.
			return CompareTo( other ) == -1;
		}

		// Compare two integers
		//	-1 == (this < other)
		//	 1 == (this > other)
		//	 0 == (this == other)
		public int CompareTo( MVValue other )
		{
			if( other == null ) {
				return 1;
			}

			MVString otherString = other as MVString;
			if( otherString == null ) {
				// Any non-MVString that is not kNormal ranks above this value; other kNormal types
				// cannot be compared.
				if( other.GetValueType() != MVValueType.kNormal ) {
					return -1;
				}
				throw new ArgumentException( "MVValue.CompareTo only supports same type or MVSpecial" );
			}

			// Check negative first
			if( ( m_negative == true ) && ( otherString.m_negative == false ) ) {
				return -1;
			}
			else if( ( m_negative == false ) && ( otherString.m_negative == true ) ) {
				return 1;
			}

			// Look for the highest bit diff
			int minSize = m_bytes.Length >= otherString.m_bytes.Length ? m_bytes.Length : otherString.m_bytes.Length;
			// Scans from the highest byte down; both values share a sign here, so the byte order
			// gives the value order.
			for( int i = minSize - 1; i >= 0; i-- ) {
				if( this[ i ] > otherString[ i ] ) {
					return 1;
				}
				else if( this[ i ] < otherString[ i ] ) {
					return -1;
				}
			}

			return 0;
		}
		#endregion

		#region --- Debug Display ---
		public string Format( MVValueFormat format )
		{
			if( format == MVValueFormat.kDebug ) {
				return "[" + GetAsString() + "]";
			}
			else if( format == MVValueFormat.kString ) {
				return GetAsString();
			}
			else if( format == MVValueFormat.kHex ) {
				// For {0x41, 0x42} BitConverter gives "41-42", printed as "4142" with the
				// lowest-index byte first; an empty array prints "0".
				string result = BitConverter.ToString( m_bytes );
				if( string.IsNullOrEmpty( result ) ) {
					result = "0";
				}
				else {
					result = result.Replace( "-", "" );
					if( m_negative ) {
						result = "-" + result;
					}
				}
				return result;
			}
			// Unknown formats yield null.
			return null;
		}

		public string Serialize( MVValueFormat format )
		{
			// The format argument is ignored; output is always hex.
			return Format( MVValueFormat.kHex );
		}

		public MVValueType GetValueType()
		{
			return MVValueType.kNormal;
		}

		public bool IsZero()
		{
			if( m_negative ) {
				return false;
			}
			for( int i = 0; i < m_bytes.Length; i++ ) {
				if( m_bytes[ i ] != 0 ) {
					return false;
				}
			}
			return true;
		}

		public byte[] FormatBinary(MVValueBinaryFormat format)
		{
			byte[] array = ( byte[] )m_bytes.Clone();
			return array;
		}

		public byte[] FormatBinary(MVValueBinaryFormat format, int bits)
		{
			byte[] array = ( byte[] )m_bytes.Clone();
			return array;
		}
		#endregion

		//
		// Access functions
		//

		public int GetLowBit()
		{
			for( int i = 0; i < m_bytes.Length; i++ ) {
				if( m_bytes[i] != 0 ) {
					int b = 0;
					while( ( ( m_bytes[ i ] >> b ) & 1 ) == 0 ) {
						b++;
					}
					return i * 8 + b;
				}
			}
			// A negative value's lowest set bit is then the first bit of its fill.
			return m_negative ? m_bytes.Length * 8 : int.MaxValue;
		}

		public int GetHighBit()
		{
			for( int i = m_bytes.Length - 1; i >= 0; i-- ) {
				if( m_bytes[ i ] != 0 ) {
					int b = 7;
					while( ( ( m_bytes[ i ] >> b ) & 1 ) == 0 ) {
						b--;
					}
					return i * 8 + b;
				}
			}
			return -1;
		}

		public MVValue GetZero()
		{
			return new MVString( new byte[ 0 ], false );
		}

		public MVValue GetOne()
		{
			return new MVString( new byte[] { 0x01 }, false );
		}

		public MVValue TrimToBits( int bits )
		{
			return this;
		}

		public MVValue Negate( int bits )
		{
			// Two's complement: invert every byte and the sign, then add one.
			return Invert( bits ).Add( GetOne(), bits );
		}

		public MVValue Invert( int bits )
		{
			byte[] result = new byte[ m_bytes.Length ];
			for( int i = 0; i < m_bytes.Length; ++i ) {
				// Both the bytes and the sign flip, so the fill byte also flips between 0x00 and
				// 0xFF.
				result[ i ] = ( byte )~this[ i ];
			}
			return new MVString( result, !m_negative );
		}

		public MVValue GetMax( int bits )
		{
			return new MVString( new byte[] { 0x01 }, true );
		}

		public MVValue Shift( int bitsToShiftLeft, int bits )
		{
			throw new NotImplementedException( "Shift() not implemented for MVString" );
		}

		#region --- Private ---
		private byte this[ int index ]
		{
			get {
				// Past the stored bytes the value reads as an endless run of fill bytes, 0xFF when
				// negative and 0x00 otherwise, so arrays of different lengths can be combined byte
				// by byte.
				return index < m_bytes.Length ? m_bytes[ index ] : m_negative ? ( byte )0xFF : ( byte )0x00;
			}
		}

		private MVString CastCompatible( MVValue other )
		{
			MVString otherString = other as MVString;
			if( otherString == null ) {
				// Null and other value types are rejected, so binary operators only combine two
				// MVString values.
				throw new ArgumentException();
			}

			return otherString;
		}
		#endregion
	}
}
