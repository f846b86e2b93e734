/*
 * Builds MVValue objects from text or raw bytes. Text in kString format is wrapped unchanged,
 * kVarLenHex text is parsed as kHex and wrapped in MVVarLenInt, and every other format goes to
 * Parse. For bytes, the length picks a fixed-width integer type read big-endian, with the static
 * Zero and One members returned for 0 and 1, and any other length becomes an MVIntArb.
 */
using System;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Net;

using MultiValue.XmlInternals;

namespace MultiValue
{
    public static class MVValueParse
    {
        public static MVValue ParseValue(string value)
        {
            return Parse.ParseValue(value);
        }

        public static MVValue ParseValue(string value, MultiValue.MVValueFormat format)
        {
            if (format == MVValueFormat.kString)
            {
                return new MVString(value);
            }
            else if (format == MVValueFormat.kVarLenHex)
            {
                // Only a lowercase "0x" prefix is stripped.
                if (value.StartsWith("0x"))
                {
                    value = value.Substring(2);
                }
                // An odd digit count gets a leading zero, so "0xabc" becomes "0abc".
                if ((value.Length % 2) == 1)
                {
                    value = "0" + value;
                }
                MVValue valueInner = ParseValue(value, MVValueFormat.kHex);
                if (valueInner == null)
                {
                    return null;
                }

                // The width counts the padded digits at 4 bits each, so "0abc" gives 16 and the
                // width is always a multiple of 8.
                return new MVVarLenInt(valueInner, value.Length * 4);
            }

            return Parse.ParseValue(value, format);
        }

        /// <summary>
        /// Same as above, except that length goes to the kHex and Parse calls; the MVVarLenInt
        /// width still comes from the digit count.
        /// </summary>
        public static MVValue ParseValue(string value, MVValueFormat format, int length)
        {
            if (format == MVValueFormat.kString)
            {
                return new MVString(value);
            }
            else if (format == MVValueFormat.kVarLenHex)
            {
                if (value.StartsWith("0x"))
                {
                    value = value.Substring(2);
                }
                if ((value.Length % 2) == 1)
                {
                    value = "0" + value;
                }
                MVValue valueInner = ParseValue(value, MVValueFormat.kHex, length);
                if (valueInner == null)
                {
                    return null;
                }

                return new MVVarLenInt(valueInner, value.Length * 4);
            }

            return Parse.ParseValue(value, format, length);
        }

        public static MVValue ParseValue(byte[] binaryData, MVValueBinaryFormat format)
        {
            if (binaryData.Length == 4)
            {
                // BitConverter reads in machine byte order, and NetworkToHostOrder then makes the
                // result big-endian on any machine, so bytes 00 00 01 00 give 256.
                UInt32 value = (UInt32)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(binaryData, 0));
                if (value == 0)
                {
                    return MVInt32.Zero;
                }
                else if (value == 1)
                {
                    return MVInt32.One;
                }
                return new MVInt32(value);
            }
            else if (binaryData.Length == 6)
            {
                // The casts through UInt32 and UInt16 keep negative signed reads from
                // sign-extending. Bytes 00 00 00 01 00 02 give high 1 and low 2, so (1 << 16) | 2
                // = 65538.
                UInt64 valueHigh = (UInt32)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(binaryData, 0));
                UInt64 valueLow = (UInt16)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(binaryData, 4));
                if (valueHigh == 0)
                {
                    if (valueLow == 0)
                    {
                        return MVInt48.Zero;
                    }
                    else if (valueLow == 1)
                    {
                        return MVInt48.One;
                    }
                }

                return new MVInt48((valueHigh << 16) | valueLow);
            }
            else if (binaryData.Length == 8)
            {
                UInt64 value = (UInt64)IPAddress.NetworkToHostOrder(BitConverter.ToInt64(binaryData, 0));
                if (value == 0)
                {
                    return MVInt64.Zero;
                }
                else if (value == 1)
                {
                    return MVInt64.One;
                }
                return new MVInt64(value);
            }
            else if (binaryData.Length == 16)
            {
                // The two 64-bit big-endian halves form the high and low words of the uint128.
                UInt64 valueHigh = (UInt64)IPAddress.NetworkToHostOrder(BitConverter.ToInt64(binaryData, 0));
                UInt64 valueLow = (UInt64)IPAddress.NetworkToHostOrder(BitConverter.ToInt64(binaryData, 8));
                if (valueHigh == 0)
                {
                    if (valueLow == 0)
                    {
                        return MVInt128.Zero;
                    }
                    else if (valueLow == 1)
                    {
                        return MVInt128.One;
                    }
                }

                return new MVInt128(new uint128(valueHigh, valueLow));
            }

            // Any other length, including 0, is handed to MVIntArb together with the format, which
            // is used only here.
            return new MVIntArb(binaryData, format);
        }

        public static MVConfig AutoDetectConfig(string value)
        {
            return Parse.AutoDetectConfig(value);
        }
    }
}
