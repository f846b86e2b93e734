/*
 * Stores an unsigned integer of any byte length as a big-endian byte array and does arithmetic,
 * bitwise logic, comparison, hashing and formatting on it one byte at a time. Binary operations go
 * through CastCompatible, which requires another MVIntArb with the same byte count. Add, Subtract,
 * Multiply, Invert and GetMax build their result with the width-taking constructor. That
 * constructor calls AdjustBytes to pad or cut the array to the requested bit count and clear the
 * unused high bits, so overflow wraps at that width. And, XOR, GetZero and GetOne keep the
 * operand's length. Special values sort after every MVIntArb.
 */
using System;

namespace MultiValue
{
    public class MVIntArb : MVValue
    {
        /// <summary>
        /// Big-endian magnitude with index 0 as the most significant byte; constructors clone or
        /// build the array and GetBytes hands out a copy, so no caller holds this array.
        /// </summary>
        readonly byte[] v;

        /// <summary>
        /// Copies the bytes and keeps their length; any format other than kBigEndian throws.
        /// </summary>
        public MVIntArb(byte[] val, MVValueBinaryFormat format)
        {
            if (format != MVValueBinaryFormat.kBigEndian) throw new Exception("Only big endian supported in MVIntArb ctor");

            v = (byte[])val.Clone();
        }

        public byte[] GetBytes()
        {
            return v.Clone() as byte[];
        }

        /// <summary>
        /// Right-aligns val into (lengthInBits+7)/8 bytes, then masks the top byte to the leftover
        /// bit count. Example: bytes 12 34 56 at 12 bits need 2 bytes, keep 34 56, and 12 &amp; 7 =
        /// 4 masks the first byte to 0x04, giving 04 56.
        /// </summary>
        static byte[] AdjustBytes(byte[] val, int lengthInBits)
        {
            int neededLengthBytes = (lengthInBits + 7) >> 3;

            byte[] adjusted;

            if (val.Length == neededLengthBytes)
            {
                adjusted = (byte[])val.Clone();
            }
            else
            {
                int copyStart;
                int copyOffset;
                int copyLength;

                // A short input is zero-padded on the left; for example 1 byte into 3 gives
                // copyOffset 2, so the value lands in the last byte. A long input keeps its
                // trailing, least significant bytes.
                if (val.Length < neededLengthBytes)
                {
                    copyStart = 0;
                    copyOffset = neededLengthBytes - val.Length;
                    copyLength = val.Length;
                }
                else
                {
                    copyStart = val.Length - neededLengthBytes;
                    copyOffset = 0;
                    copyLength = neededLengthBytes;
                }

                adjusted = new byte[neededLengthBytes];
                System.Array.Copy(val, copyStart, adjusted, copyOffset, copyLength);
            }

            // A multiple of 8 needs no mask; lengthInBits 0 gives an empty array and skips this
            // step.
            int excessBits = lengthInBits & 7;
            if (excessBits > 0)
            {
                byte excessMask = (byte)((1 << excessBits) - 1);

                adjusted[0] &= excessMask;
            }

            return adjusted;
        }

        /// <summary>
        /// The stored length comes from lengthInBits, not from val's length.
        /// </summary>
        public MVIntArb(byte[] val, MVValueBinaryFormat format, int lengthInBits)
        {
            if (format != MVValueBinaryFormat.kBigEndian) throw new Exception("Only big endian supported in MVIntArb ctor");

            v = AdjustBytes(val, lengthInBits);
        }

        /// <summary>
        /// Unpacks each uint into four big-endian bytes, first word most significant, then fits the
        /// result to the width. Example: {0x1, 0xAABBCCDD} at 40 bits gives 00 00 00 01 AA BB CC
        /// DD, of which the last five bytes 01 AA BB CC DD are kept.
        /// </summary>
        public MVIntArb(uint[] val, MVValueBinaryFormat format, int lengthInBits)
        {
            if (format != MVValueBinaryFormat.kBigEndian) throw new Exception("Only big endian supported in MVIntArb ctor");

            byte[] bigendian = new byte[val.Length * 4];
            int outputLoc = 0;

            for (int i = 0; i < val.Length; i++)
            {
                bigendian[outputLoc++] = (byte)(val[i] >> 24);
                bigendian[outputLoc++] = (byte)(val[i] >> 16);
                bigendian[outputLoc++] = (byte)(val[i] >> 8);
                bigendian[outputLoc++] = (byte)(val[i]);
            }

            v = AdjustBytes(bigendian, lengthInBits);
        }

        public MVValue TrimToBits(int bits)
        {
            return new MVIntArb(v, MVValueBinaryFormat.kBigEndian, bits);
        }

        /// <summary>
        /// Throws ArgumentException for null, for a non-MVIntArb, or for a different byte count.
        /// The byte loops that follow index both arrays with the same index and rely on this check.
        /// </summary>
        public MVIntArb CastCompatible(MVValue other)
        {
            MVIntArb ok = other as MVIntArb;
            if (ok == null)
                throw new ArgumentException();

            if (ok.v.Length != v.Length)
                throw new ArgumentException();

            return ok;
        }

        /// <summary>
        /// Adds from the last byte toward the first, carrying sum &gt;&gt; 8 (0 or 1). The carry
        /// out of byte 0 is dropped before the width trim. Example: 00 FF + 00 01: the low byte sum
        /// 0x100 stores 00 with carry 1, and the high byte becomes 01, giving 01 00.
        /// </summary>
        public MVValue Add(MVValue other, int bits)
        {
            MVIntArb ok = CastCompatible(other);
            byte[] newVal = new byte[v.Length];

            int carry = 0;

            for (int i = v.Length - 1; i >= 0; i--)
            {
                int sum = v[i] + ok.v[i] + carry;

                carry = sum >> 8;
                newVal[i] = (byte)(sum & 0xff);
            }

            return new MVIntArb(newVal, MVValueBinaryFormat.kBigEndian, bits);
        }

        /// <summary>
        /// Subtracts with borrow from the least significant byte, and a borrow out of byte 0 is
        /// dropped, so 00 00 - 00 01 wraps to FF FF before the width is applied.
        /// </summary>
        public MVValue Subtract(MVValue other, int bits)
        {
            MVIntArb ok = CastCompatible(other);

            int carry = 0;

            byte[] newVal = new byte[v.Length];

            for (int i = v.Length - 1; i >= 0; i--)
            {
                int difference;

                // The subtrahend byte plus the pending borrow can reach 256, and the borrow branch
                // handles that because every byte is below it.
                int intermediate = ok.v[i] + carry;

                if (v[i] < intermediate)
                {
                    difference = v[i] + 256 - intermediate;
                    carry = 1;
                }
                else
                {
                    difference = v[i] - intermediate;
                    carry = 0;
                }

                newVal[i] = (byte)difference;
            }

            return new MVIntArb(newVal, MVValueBinaryFormat.kBigEndian, bits);
        }

        /// <summary>
        /// Multiplies by a 64-bit scalar split into 32-bit halves. Each result byte gets its own
        /// byte times the low half plus the carry. From the fifth byte from the end upward, it also
        /// gets the byte four places to the right times the high half. The carry is the running
        /// value shifted right by 8. The result keeps the operand's length, so bytes above it are
        /// lost before the width trim. Example: 00 10 times 3 gives 00 30.
        /// </summary>
        public MVValue Multiply(ulong other, int bits)
        {
            byte[] result = new byte[v.Length];

            ulong carry = 0;
            ulong otherLow = other & 0xffffffff;
            ulong otherHigh = other >> 32;

            for (int i = v.Length - 1; i >= 0; i--)
            {
                ulong intermediate = v[i] * otherLow + carry;

                if (i < v.Length - 4)
                    intermediate += v[i + 4] * otherHigh;

                result[i] = (byte)(intermediate & 0xff);
                carry = intermediate >> 8;
            }

            return new MVIntArb(result, MVValueBinaryFormat.kBigEndian, bits);
        }

        /// <summary>
        /// MultiplySame, Divide and DivideSame throw, and SupportsDivision returns false to match.
        /// </summary>
        public MVValue MultiplySame(MVValue other, int bits)
        {
            throw new NotImplementedException("MultiplySame() not implemented for MVIntArb");
        }

        public bool SupportsDivision()
        {
            return false;
        }

        public ulong Divide(MVValue other)
        {
            throw new NotImplementedException("Divide() not implemented for MVIntArb");
        }

        public MVValue DivideSame(MVValue other)
        {
            throw new NotImplementedException("DivideSame() not implemented for MVIntArb");
        }

        /// <summary>
        /// The result keeps the operand length and is not trimmed to a width; XOR works the same
        /// way.
        /// </summary>
        public MVValue And(MVValue other)
        {
            MVIntArb ok = CastCompatible(other);
            byte[] newVal = new byte[v.Length];

            for (int i = 0; i < v.Length; i++)
                newVal[i] = (byte)(v[i] & ok.v[i]);

            return new MVIntArb(newVal, MVValueBinaryFormat.kBigEndian);
        }

        public MVValue XOR(MVValue other)
        {
            MVIntArb ok = CastCompatible(other);
            byte[] newVal = new byte[v.Length];

            for (int i = 0; i < v.Length; i++)
                newVal[i] = (byte)(v[i] ^ ok.v[i]);

            return new MVIntArb(newVal, MVValueBinaryFormat.kBigEndian);
        }

        /// <summary>
        /// Special values count as larger, and a kNormal value of another type throws. The second
        /// CastCompatible throws on a length mismatch. Bytes are compared from the most significant
        /// one, the first difference decides, and equal arrays give false.
        /// </summary>
        public bool LessThan(MVValue other)
        {
            MVIntArb ok = other as MVIntArb;
            if (ok == null)
            {
                if (other.GetValueType() != MVValueType.kNormal)
                    return true;

                throw new ArgumentException("MVValue.LessThan only supports same type or MVSpecial");
            }

            ok = CastCompatible(ok);

            for (int i = 0; i < v.Length; i++)
            {
                if (v[i] > ok.v[i])
                    return false;

                if (v[i] < ok.v[i])
                    return true;
            }

            return false;
        }

        /// <summary>
        /// An MVIntArb of a different length falls into the type check and, being kNormal, throws
        /// ArgumentException here.
        /// </summary>
        public int CompareTo(MVValue other)
        {
            if (other == null)
                return 1;   // we are more than they are

            MVIntArb oi = other as MVIntArb;

            if (oi == null || v.Length != oi.v.Length)
            {
                if (other.GetValueType() != MVValueType.kNormal)
                    return -1;

                throw new ArgumentException("MVValue.CompareTo only supports same type or MVSpecial");
            }

            for (int i = 0; i < v.Length; i++)
            {
                if (v[i] > oi.v[i])
                    return 1;

                if (v[i] < oi.v[i])
                    return -1;
            }

            return 0;
        }

        /// <summary>
        /// Length is part of equality, so 00 01 and 00 00 01 are unequal even though they hold the
        /// same number.
        /// </summary>
        public bool Equals(MVValue other)
        {
            MVIntArb ok = other as MVIntArb;
            if (ok == null)
                return false;

            if (ok.v.Length != v.Length)
                return false;

            for (int i = 0; i < v.Length; i++)
                if (v[i] != ok.v[i])
                    return false;

            return true;
        }

        public override string ToString()
        {
            return Format(MVValueFormat.kDebug);
        }

        /// <summary>
        /// Each byte is XORed in and then multiplied by the 32-bit prime. Overflow wraps in the
        /// unchecked block, and equal arrays hash equally, as Equals needs.
        /// </summary>
        public override int GetHashCode()
        {
            // fnv hash
            unchecked
            {
                uint hash = (uint)0x811C9DC5;
                for (int i = 0; i < v.Length; i++)
                    hash = (hash ^ v[i]) * 16777619;

                return (int)hash;
            }
        }

        /// <summary>
        /// XORs the array read as 4-byte ints at offsets 0, 4, 8 and so on, using BitConverter's
        /// machine byte order. A tail of 1 to 3 bytes is copied to the front of a zeroed 4-byte
        /// buffer and XORed in too. Example: 6 bytes combine bytes 0 to 3 with bytes 4, 5, 0, 0.
        /// </summary>
        public uint GetStableHash()
        {
            int hash = 0;

            int i = 0;
            for (; i + 4 <= v.Length; i += 4)
            {
                int temp = BitConverter.ToInt32(v, i);
                hash ^= temp;
            }

            if (i < v.Length)
            {
                int start = i;
                byte[] temp = new byte[4];

                System.Array.Copy(v, start, temp, 0, v.Length - start);
                int value = BitConverter.ToInt32(temp, 0);
                hash ^= value;
            }

            return (uint)hash;
        }

        public override bool Equals(object other)
        {
            return Equals(other as MVValue);
        }

        /// <summary>
        /// The two separated hex formats print every byte, including leading zeros, and give "00"
        /// for an empty array. kHex and kDebug drop leading zero bytes and print the rest with no
        /// separator. Example: 00 0A 1B gives "0A1B" in kHex and "[0x0A1B]" in kDebug. Any other
        /// format returns null.
        /// </summary>
        public string Format(MVValueFormat format)
        {
            string ret;

            if (format == MVValueFormat.kHex8WithSpaces)
            {
                if (v.Length == 0)
                    return "00";

                ret = BitConverter.ToString(v);
                ret = ret.Replace("-", " ");
                return ret;
            }
            else if (format == MVValueFormat.kHex8WithColons)
            {
                if (v.Length == 0)
                    return "00";

                ret = BitConverter.ToString(v);
                ret = ret.Replace("-", ":");
                return ret;
            }

            // Skips leading zero bytes; when every byte is zero, or the array is empty, i reaches
            // the length and the text becomes "00".
            int i = 0;
            while (i < v.Length && v[i] == 0)
                i++;

            if (i < v.Length)
            {
                ret = BitConverter.ToString(v, i);
                ret = ret.Replace("-", "");
            }
            else
            {
                ret = "00";
            }

            if (format == MVValueFormat.kHex)
                return ret;

            if (format == MVValueFormat.kDebug)
                return "[0x" + ret + "]";

            return null;
        }

        public string Serialize(MVValueFormat format)
        {
            return Format(format);
        }

        /// <summary>
        /// Ignores the format and returns a full copy.
        /// </summary>
        public byte[] FormatBinary(MVValueBinaryFormat format)
        {
            return (byte[])v.Clone();
        }

        /// <summary>
        /// Fits the bytes to (bits+7)/8 by keeping the low bytes or padding zeros on the left, as
        /// AdjustBytes does, but keeps the top byte whole. Example: 01 FF with bits 4 gives the
        /// single byte FF.
        /// </summary>
        public byte[] FormatBinary(MVValueBinaryFormat format, int bits)
        {
            int neededBytes = (bits + 7) / 8;

            if (neededBytes == v.Length)
                return (byte[])v.Clone();

            byte[] result = new byte[neededBytes];

            if (neededBytes < v.Length)
            {
                Buffer.BlockCopy(v, v.Length - neededBytes, result, 0, neededBytes);
            }
            else
            {
                Buffer.BlockCopy(v, 0, result, neededBytes - v.Length, v.Length);
            }

            return result;
        }

        /// <summary>
        /// Packs the bytes into big-endian uints with word 0 most significant. A leading remainder
        /// of 1 to 3 bytes fills word 0 through the fall-through switch, so the rest splits into
        /// whole words. Example: 01 02 03 04 05 gives {0x01, 0x02030405}.
        /// </summary>
        public uint[] FormatBinary32(MVValueBinaryFormat format)
        {
            uint[] outp = new uint[(v.Length + 3) >> 2];
            int outputLoc = 0;
            int inputLoc = 0;

            switch (v.Length & 3)
            {
                case 3:
                    outp[0] = (uint)v[inputLoc++] << 16;
                    goto case 2;
                case 2:
                    outp[0] |= (uint)v[inputLoc++] << 8;
                    goto case 1;
                case 1:
                    outp[0] |= v[inputLoc++];
                    outputLoc++;
                    break;
            }

            while (inputLoc <= v.Length - 4)
            {
                outp[outputLoc++] = (uint)v[inputLoc] << 24 | (uint)v[inputLoc + 1] << 16 | (uint)v[inputLoc + 2] << 8 | v[inputLoc + 3];
                inputLoc += 4;
            }

            return outp;
        }

        public MVValueType GetValueType()
        {
            return MVValueType.kNormal;
        }

        public bool IsZero()
        {
            foreach (byte b in v)
                if (b != 0)
                    return false;

            return true;
        }

        /// <summary>
        /// Scans from the least significant byte to the first non-zero one. The offset is 8 for
        /// each byte after it, plus 4 when its low nibble is zero; the lookup of the chosen nibble
        /// is added to that. Zero gives int.MaxValue.
        /// </summary>
        public int GetLowBit()
        {
            if (IsZero())
                return int.MaxValue;

            for (int i = v.Length - 1;i >= 0;i--)
            {
                int loByteBitOffset = 0;

                if (v[i] != 0)
                {
                    int loBitOffset = (v.Length - i - 1) * 8;

                    int lobyte = loByteBitOffset = v[i] & 0x0f;

                    if (lobyte == 0)
                    {
                        loByteBitOffset = (v[i] & 0xf0) >> 4;
                        loBitOffset += 4;
                    }

                    return loBitOffset + MVValueBitLookup.lowBitLookup[loByteBitOffset];
                }
            }

            return int.MaxValue;
        }

        /// <summary>
        /// Finds the first non-zero byte from the most significant end. The offset is 8 for each
        /// byte after it, plus 4 when the high nibble is used; that nibble's lookup is added. Zero
        /// gives -1.
        /// </summary>
        public int GetHighBit()
        {
            if (IsZero())
                return -1;

            for (int i = 0; i < v.Length; i++)
            {
                int highByteBitOffset = 0;

                if (v[i] != 0)
                {
                    int highBitOffset = (v.Length - 1 - i) * 8;

                    highByteBitOffset = (v[i] & 0xf0) >> 4;

                    if (highByteBitOffset != 0)
                    {
                        highBitOffset += 4;
                    }
                    else
                    {
                        highByteBitOffset = v[i] & 0x0f;
                    }

                    return highBitOffset + MVValueBitLookup.highBitLookup[highByteBitOffset];
                }
            }

            return -1;
        }

        public MVValue GetZero()
        {
            return new MVIntArb(new byte[v.Length], MVValueBinaryFormat.kBigEndian);
        }

        /// <summary>
        /// Puts 1 in the least significant byte and keeps the operand length.
        /// </summary>
        public MVValue GetOne()
        {
            byte[] temp = new byte[v.Length];
            temp[v.Length - 1] = 1;

            return new MVIntArb(temp, MVValueBinaryFormat.kBigEndian);
        }

        /// <summary>
        /// Two's complement, computed as zero minus this and trimmed to bits; for example 01 at 8
        /// bits gives FF.
        /// </summary>
        public MVValue Negate(int bits)
        {
            return GetZero().Subtract(this, bits);
        }

        /// <summary>
        /// Complements each byte, then the constructor masks to bits, so every bit above the width
        /// is cleared.
        /// </summary>
        public MVValue Invert(int bits)
        {
            byte[] temp = new byte[v.Length];

            for (int i = 0; i < v.Length; i++)
                temp[i] = (byte)(~v[i]);

            return new MVIntArb(temp, MVValueBinaryFormat.kBigEndian, bits);
        }

        /// <summary>
        /// Sets every byte to FF and trims it; a 2-byte operand at 12 bits gives 0F FF.
        /// </summary>
        public MVValue GetMax(int bits)
        {
            byte[] result = new byte[v.Length];

            for (int i = 0; i < result.Length; i++)
                result[i] = 255;

            return new MVIntArb(result, MVValueBinaryFormat.kBigEndian, bits);
        }

        public MVValue Shift(int bitsToShiftLeft, int bits)
        {
            throw new NotImplementedException("Shift() not implemented for MVIntArb");
        }
    }
}
