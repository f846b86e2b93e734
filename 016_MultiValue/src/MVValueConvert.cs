/*
 * Converts between the MV value wrappers (MVBool, MVInt32, MVInt48, MVInt64, MVInt128) and plain
 * bool, UInt16, UInt32, UInt64 and uint128 values, and from one wrapper to another. Each typed
 * overload reads the stored number through the wrapper's GetAs accessor, and each MVValue overload
 * tests the runtime type in turn and forwards to the matching typed overload. Any other runtime
 * type raises ArgumentException. The ToMV overloads build a new wrapper from a plain value.
 * ChangeType picks the target from a Type, such as one returned by GetTypeFromConfig.
 */
using System;

namespace MultiValue
{
    public static class MVValueConvert
    {
        public static bool ToBool(MVBool val)
        {
            return val.GetAsBool();
        }

        /// <summary>
        /// Any nonzero bit makes the result true, so 0x80000000 gives true and only 0 gives false.
        /// </summary>
        public static bool ToBool(MVInt32 val)
        {
            return (val.GetAsUInt() != 0);
        }

        public static bool ToBool(MVInt48 val)
        {
            return (val.GetAsULong() != 0);
        }

        public static bool ToBool(MVInt64 val)
        {
            return (val.GetAsULong() != 0);
        }

        /// <summary>
        /// The whole uint128 is compared with zero, so a value whose bits are set only above its
        /// Least part still gives true.
        /// </summary>
        public static bool ToBool(MVInt128 val)
        {
            return (val.GetAsUint128() != 0);
        }

        /// <summary>
        /// The checks use `is`, so any instance that passes one of them is accepted. A null val
        /// matches no check and reaches the throw, where calling GetType on null raises
        /// NullReferenceException instead.
        /// </summary>
        public static bool ToBool(MVValue val)
        {
            if (val is MVBool)
            {
                return ToBool(val as MVBool);
            }
            if (val is MVInt32)
            {
                return ToBool(val as MVInt32);
            }
            if (val is MVInt48)
            {
                return ToBool(val as MVInt48);
            }
            if (val is MVInt64)
            {
                return ToBool(val as MVInt64);
            }
            if (val is MVInt128)
            {
                return ToBool(val as MVInt128);
            }
            throw new ArgumentException("Unsupported Type {0} for Conversion to bool", val.GetType().Name);
        }

        public static UInt16 ToUInt16(MVBool val)
        {
            if (val.GetAsBool() == false)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// In the default unchecked context the cast keeps only the low 16 bits. For example,
        /// 0x12345 becomes 0x2345, and 0x10000 becomes 0.
        /// </summary>
        public static UInt16 ToUInt16(MVInt32 val)
        {
            return (UInt16)val.GetAsUInt();
        }

        public static UInt16 ToUInt16(MVInt48 val)
        {
            return (UInt16)val.GetAsULong();
        }

        public static UInt16 ToUInt16(MVInt64 val)
        {
            return (UInt16)val.GetAsULong();
        }

        /// <summary>
        /// Only the Least part of the uint128 is read, and the cast then keeps the low 16 bits of
        /// that part.
        /// </summary>
        public static UInt16 ToUInt16(MVInt128 val)
        {
            return (UInt16)val.GetAsUint128().Least;
        }

        public static UInt16 ToUInt16(MVValue val)
        {
            if (val is MVBool)
            {
                return ToUInt16(val as MVBool);
            }
            if (val is MVInt32)
            {
                return ToUInt16(val as MVInt32);
            }
            if (val is MVInt48)
            {
                return ToUInt16(val as MVInt48);
            }
            if (val is MVInt64)
            {
                return ToUInt16(val as MVInt64);
            }
            if (val is MVInt128)
            {
                return ToUInt16(val as MVInt128);
            }
            throw new ArgumentException("Unsupported Type {0} for Conversion to ushort", val.GetType().Name);
        }

        public static UInt32 ToUInt32(MVBool val)
        {
            if (val.GetAsBool() == false)
            {
                return 0;
            }
            return 1;
        }

        public static UInt32 ToUInt32(MVInt32 val)
        {
            return val.GetAsUInt(); ;
        }

        /// <summary>
        /// The cast keeps the low 32 bits of the 64-bit accessor, so 0x1_0000_0005 becomes 5.
        /// </summary>
        public static UInt32 ToUInt32(MVInt48 val)
        {
            return (UInt32)val.GetAsULong();
        }

        public static UInt32 ToUInt32(MVInt64 val)
        {
            return (UInt32)val.GetAsULong();
        }

        public static UInt32 ToUInt32(MVInt128 val)
        {
            return (UInt32)val.GetAsUint128().Least;
        }

        public static UInt32 ToUInt32(MVValue val)
        {
            if (val is MVBool)
            {
                return ToUInt32(val as MVBool);
            }
            if (val is MVInt32)
            {
                return ToUInt32(val as MVInt32);
            }
            if (val is MVInt48)
            {
                return ToUInt32(val as MVInt48);
            }
            if (val is MVInt64)
            {
                return ToUInt32(val as MVInt64);
            }
            if (val is MVInt128)
            {
                return ToUInt32(val as MVInt128);
            }
            throw new ArgumentException("Unsupported Type {0} for Conversion to uint", val.GetType().Name);
        }

        /// <summary>
        /// The bool becomes 0 or 1 as a UInt32, which then widens to UInt64 without changing the
        /// value.
        /// </summary>
        public static UInt64 ToUInt64(MVBool val)
        {
            return (UInt32)(val.GetAsBool() ? 1 : 0);
        }

        public static UInt64 ToUInt64(MVInt32 val)
        {
            return val.GetAsUInt();
        }

        /// <summary>
        /// Casting to Int32 before widening makes bit 31 a sign bit. For example, 0xFFFFFFFF
        /// becomes -1, and 0x7FFFFFFF stays 2147483647.
        /// </summary>
        public static Int64 ToInt64(MVInt32 val)
        {
            return (Int32)(val.GetAsUInt());
        }

        public static UInt64 ToUInt64(MVInt48 val)
        {
            return val.GetAsULong();
        }

        public static UInt64 ToUInt64(MVInt64 val)
        {
            return val.GetAsULong();
        }

        /// <summary>
        /// This drops every bit outside the Least part of the 128-bit value.
        /// </summary>
        public static UInt64 ToUInt64(MVInt128 val)
        {
            return val.GetAsUint128().Least;
        }

        public static UInt64 ToUInt64(MVValue val)
        {
            if (val is MVBool)
            {
                return ToUInt64(val as MVBool);
            }
            if (val is MVInt32)
            {
                return ToUInt64(val as MVInt32);
            }
            if (val is MVInt48)
            {
                return ToUInt64(val as MVInt48);
            }
            if (val is MVInt64)
            {
                return ToUInt64(val as MVInt64);
            }
            if (val is MVInt128)
            {
                return ToUInt64(val as MVInt128);
            }
            throw new ArgumentException("Unsupported Type {0} for Conversion to ulong", val.GetType().Name);
        }

        /// <summary>
        /// Only the MVInt32 branch sign-extends, through ToInt64(MVInt32). The other branches
        /// reinterpret the UInt64 bits. An MVInt48 holding 0xFFFFFFFFFFFF therefore gives
        /// 281474976710655, while a 64-bit value with the top bit set gives a negative number.
        /// </summary>
        public static Int64 ToInt64(MVValue val)
        {
            if (val is MVBool)
            {
                return (Int64)ToUInt64(val as MVBool);
            }
            if (val is MVInt32)
            {
                return ToInt64(val as MVInt32);
            }
            if (val is MVInt48)
            {
                return (Int64)ToUInt64(val as MVInt48);
            }
            if (val is MVInt64)
            {
                return (Int64)ToUInt64(val as MVInt64);
            }
            if (val is MVInt128)
            {
                // This is the low 64 bits of the 128-bit value, read as signed.
                return (Int64)ToUInt64(val as MVInt128);
            }
            throw new ArgumentException("Unsupported Type {0} for Conversion to long", val.GetType().Name);
        }

        /// <summary>
        /// The result is 0 or 1, built through the UInt32 constructor of uint128.
        /// </summary>
        public static uint128 ToUInt128(MVBool val)
        {
            return new uint128((UInt32)(val.GetAsBool() ? 1 : 0));
        }

        public static uint128 ToUInt128(MVInt32 val)
        {
            return new uint128(val.GetAsUInt());
        }

        public static uint128 ToUInt128(MVInt48 val)
        {
            return new uint128(val.GetAsULong());
        }

        public static uint128 ToUInt128(MVInt64 val)
        {
            return new uint128(val.GetAsULong());
        }

        public static uint128 ToUInt128(MVInt128 val)
        {
            return val.GetAsUint128();
        }

        public static uint128 ToUInt128(MVValue val)
        {
            if (val is MVBool)
            {
                return ToUInt128(val as MVBool);
            }
            if (val is MVInt32)
            {
                return ToUInt128(val as MVInt32);
            }
            if (val is MVInt48)
            {
                return ToUInt128(val as MVInt48);
            }
            if (val is MVInt64)
            {
                return ToUInt128(val as MVInt64);
            }
            if (val is MVInt128)
            {
                return ToUInt128(val as MVInt128);
            }
            throw new ArgumentException("Unsupported Type {0} for Conversion to uint128", val.GetType().Name);
        }

        /// <summary>
        /// This overload compares types for exact equality, so a subclass of one of the five listed
        /// types gives false here. IsConvertible(MVValue) uses `is` and would accept the same
        /// instance.
        /// </summary>
        public static bool IsConvertible(Type valType)
        {
            return (
                valType == typeof(MVBool)
                || valType == typeof(MVInt32)
                || valType == typeof(MVInt48)
                || valType == typeof(MVInt64)
                || valType == typeof(MVInt128)
            );
        }

        /// <summary>
        /// The format is checked first, so kBool, kString, kFloat and kVarLenHex pick their type
        /// whatever the length. Every other format is chosen by bit length from the smallest width
        /// up. For example, 40 gives MVInt48, 100 gives MVInt128 and 200 gives MVIntArb. Any length
        /// of 32 or less, including 0, gives MVInt32.
        /// </summary>
        public static Type GetTypeFromConfig(MVConfig dstCfg)
        {
            if (dstCfg.format == MVValueFormat.kBool)
            {
                return typeof(MVBool);
            }
            if (dstCfg.format == MVValueFormat.kString)
            {
                return typeof(MVString);
            }
            if (dstCfg.format == MVValueFormat.kFloat)
            {
                return typeof(MVFloat32);
            }
            if (dstCfg.format == MVValueFormat.kVarLenHex)
            {
                return typeof(MVVarLenInt);
            }
            if (dstCfg.length <= 32)
            {
                return typeof(MVInt32);
            }
            if (dstCfg.length <= 48)
            {
                return typeof(MVInt48);
            }
            if (dstCfg.length <= 64)
            {
                return typeof(MVInt64);
            }
            if (dstCfg.length <= 128)
            {
                return typeof(MVInt128);
            }
            return typeof(MVIntArb);
        }
        
        public static bool IsConvertible(MVValue val)
        {
            return (
                val is MVBool
                || val is MVInt32
                || val is MVInt48
                || val is MVInt64
                || val is MVInt128
            );
        }

        public static MVBool ToMVBool(bool val)
        {
            return new MVBool(val);
        }

        public static MVBool ToMVBool(UInt16 val)
        {
            return new MVBool(val != 0);
        }

        public static MVBool ToMVBool(UInt32 val)
        {
            return new MVBool(val != 0);
        }

        public static MVBool ToMVBool(UInt64 val)
        {
            return new MVBool(val != 0);
        }

        public static MVBool ToMVBool(uint128 val)
        {
            return new MVBool(val != 0);
        }

        /// <summary>
        /// An MVBool is returned as the same instance with no new wrapper. Other types go through
        /// ToBool, which throws for unsupported types.
        /// </summary>
        public static MVBool ToMVBool(MVValue val)
        {
            if (val is MVBool)
            {
                return (MVBool)val;
            }
            return ToMVBool(ToBool(val));
        }

        public static MVInt32 ToMVInt32(bool val)
        {
            return new MVInt32((UInt32)(val ? 1 : 0));
        }

        public static MVInt32 ToMVInt32(UInt16 val)
        {
            return new MVInt32(val);
        }

        public static MVInt32 ToMVInt32(UInt32 val)
        {
            return new MVInt32(val);
        }

        /// <summary>
        /// The cast keeps only the low 32 bits of val before wrapping it.
        /// </summary>
        public static MVInt32 ToMVInt32(UInt64 val)
        {
            return new MVInt32((UInt32)val);
        }

        public static MVInt32 ToMVInt32(uint128 val)
        {
            return new MVInt32((UInt32)val.Least);
        }

        /// <summary>
        /// A source wider than 32 bits is truncated by ToUInt32, so an MVInt64 holding
        /// 0x1_0000_0001 gives an MVInt32 of 1.
        /// </summary>
        public static MVInt32 ToMVInt32(MVValue val)
        {
            if (val is MVInt32)
            {
                return (MVInt32)val;
            }
            return ToMVInt32(ToUInt32(val));
        }

        public static MVInt48 ToMVInt48(bool val)
        {
            return new MVInt48((UInt64)(val ? 1 : 0));
        }

        public static MVInt48 ToMVInt48(UInt16 val)
        {
            return new MVInt48(val);
        }

        public static MVInt48 ToMVInt48(UInt32 val)
        {
            return new MVInt48(val);
        }

        public static MVInt48 ToMVInt48(UInt64 val)
        {
            return new MVInt48(val);
        }

        public static MVInt48 ToMVInt48(uint128 val)
        {
            return new MVInt48((UInt64)val.Least);
        }

        /// <summary>
        /// The conversion goes through ToUInt64, which keeps all 64 bits. Whether those bits fit in
        /// 48 is left to the MVInt48 constructor. An MVInt128 source contributes only its Least
        /// part.
        /// </summary>
        public static MVInt48 ToMVInt48(MVValue val)
        {
            if (val is MVInt48)
            {
                return (MVInt48)val;
            }
            return ToMVInt48(ToUInt64(val));
        }

        public static MVInt64 ToMVInt64(bool val)
        {
            return new MVInt64((UInt64)(val ? 1 : 0));
        }

        public static MVInt64 ToMVInt64(UInt16 val)
        {
            return new MVInt64(val);
        }

        public static MVInt64 ToMVInt64(UInt32 val)
        {
            return new MVInt64(val);
        }

        public static MVInt64 ToMVInt64(UInt64 val)
        {
            return new MVInt64(val);
        }

        public static MVInt64 ToMVInt64(uint128 val)
        {
            return new MVInt64((UInt64)val.Least);
        }

        public static MVInt64 ToMVInt64(MVValue val)
        {
            if (val is MVInt64)
            {
                return (MVInt64)val;
            }
            return ToMVInt64(ToUInt64(val));
        }

        public static MVInt128 ToMVInt128(bool val)
        {
            return new MVInt128((UInt64)(val ? 1 : 0));
        }

        public static MVInt128 ToMVInt128(UInt16 val)
        {
            return new MVInt128(val);
        }

        public static MVInt128 ToMVInt128(UInt32 val)
        {
            return new MVInt128(val);
        }

        public static MVInt128 ToMVInt128(UInt64 val)
        {
            return new MVInt128(val);
        }

        public static MVInt128 ToMVInt128(uint128 val)
        {
            return new MVInt128(val);
        }

        /// <summary>
        /// Any supported non-MVInt128 value is first widened to uint128, so no bits are lost on
        /// this path.
        /// </summary>
        public static MVInt128 ToMVInt128(MVValue val)
        {
            if (val is MVInt128)
            {
                return (MVInt128)val;
            }
            return ToMVInt128(ToUInt128(val));
        }

        /// <summary>
        /// Only the listed targets are handled. MVString, MVFloat32 and MVIntArb, which
        /// GetTypeFromConfig can also return, reach the throw. A target that is supported can still
        /// throw if val's own type is not convertible, except for MVVarLenInt, which accepts any
        /// MVValue.
        /// </summary>
        public static MVValue ChangeType(MVValue val, Type conversionType)
        {
            if (conversionType == typeof(MVBool))
            {
                return ToMVBool(val);
            }
            if (conversionType == typeof(MVInt32))
            {
                return ToMVInt32(val);
            }
            if (conversionType == typeof(MVInt48))
            {
                return ToMVInt48(val);
            }
            if (conversionType == typeof(MVInt64))
            {
                return ToMVInt64(val);
            }
            if (conversionType == typeof(MVInt128))
            {
                return ToMVInt128(val);
            }
            if (conversionType == typeof(MVVarLenInt))
            {
                return ToMVVarLenInt(val);
            }
            throw new ArgumentException("Unsupported conversion type {0}", conversionType.Name);
        }

        /// <summary>
        /// The width passed to the MVVarLenInt constructor comes from GetBitCount. Because of this,
        /// even types outside the five convertible ones can be wrapped here.
        /// </summary>
        public static MVVarLenInt ToMVVarLenInt(MVValue val)
        {
            if (val is MVVarLenInt)
            {
                return (MVVarLenInt)val;
            }
            return new MVVarLenInt(val, GetBitCount(val));
        }

        /// <summary>
        /// This is the nominal width of each fixed-size type, with MVBool counted as one byte.
        /// MVIntArb is sized by its byte array, so 3 bytes give 24. Any other type is sized by its
        /// big-endian binary form, at 8 bits per byte.
        /// </summary>
        private static int GetBitCount(MVValue val)
        {
            if (val is MVBool)
            {
                return 8;
            }
            if (val is MVInt32)
            {
                return 32;
            }
            if (val is MVInt48)
            {
                return 48;
            }
            if (val is MVInt64)
            {
                return 64;
            }
            if (val is MVInt128)
            {
                return 128;
            }
            if (val is MVIntArb)
            {
                return (((MVIntArb)val).GetBytes().Length * 8);
            }
            return (val.FormatBinary(MVValueBinaryFormat.kBigEndian).Length * 8);
        }
    }
}
