/*
 * Checks MVValue parsing from text and from bytes, formatting as IPv4, IPv6, decimal, hex and MAC
 * text, and arithmetic that wraps at a given bit width, including 128-bit values built on uint128.
 */
using MultiValue;
using Xunit;

namespace Tests.MultiValue
{
    public class ValueTests
    {
        [Fact]
        public void ParsesFromTextAndBytes()
        {
            // Big-endian bytes and dotted text parse to equal values.
            Assert.Equal(MVValueParse.ParseValue("10.0.0.1"), MVValueParse.ParseValue(new byte[] { 10, 0, 0, 1 }, MVValueBinaryFormat.kBigEndian));
            MVConfig cfg = MVValueParse.AutoDetectConfig("2001:db8::1");
            Assert.Equal(MVValueFormat.kIPv6, cfg.format);
            Assert.Equal(128, cfg.length);
            Assert.Equal("2001:db8:0:0:0:0:0:1", MVValueParse.ParseValue("2001:db8::1").Format(MVValueFormat.kIPv6));
            Assert.Equal(new byte[] { 0x0a, 0xbc }, MVValueParse.ParseValue("0xabc", MVValueFormat.kVarLenHex).FormatBinary(MVValueBinaryFormat.kBigEndian));
            // Two implied decimal places: "7." becomes 7.00, stored as 700.
            Assert.Equal(new MVInt32(700), MVValueParse.ParseValue("7.", MVValueFormat.kDecimalFixed2));
        }

        [Fact]
        public void FormatsEachWay()
        {
            // 0xC0A80001 is 3232235521 in decimal; its four bytes read as 192.168.0.1.
            MVValue v = new MVInt32(0xC0A80001);
            Assert.Equal("192.168.0.1", v.Format(MVValueFormat.kIPv4));
            Assert.Equal("3232235521", v.Format(MVValueFormat.kDecimal));
            Assert.Equal("c0a80001", v.Format(MVValueFormat.kHex));
            Assert.Equal("00:11:22:33:44:55", MVValueParse.ParseValue("00:11:22:33:44:55").Format(MVValueFormat.kMAC));
        }

        [Fact]
        public void ArithmeticWrapsAtTheBitWidth()
        {
            MVValue a = new MVInt32(250), b = new MVInt32(10);
            // 250 + 10 = 260, and 260 mod 2^8 = 4.
            Assert.Equal(new MVInt32(4), a.Add(b, 8));
            // 10 − 14 = −4, which wraps to 256 − 4 = 252 at 8 bits.
            Assert.Equal(new MVInt32(252), b.Subtract(new MVInt32(14), 8));
            // Divide returns the quotient as a ulong: 250 / 10 = 25.
            Assert.Equal(25UL, a.Divide(b));
            Assert.Equal(new MVInt32(500), a.Multiply(2, 32));
            Assert.True(b.LessThan(a));
            // A string value negates in two's complement: "B" plus minus one is "A".
            Assert.Equal(new MVString("A"), new MVString("B").Add(new MVString("\u0001").Negate(32), 32));
            // 128-bit division by a divisor of 2^64 or more.
            Assert.Equal(1UL, MVValueParse.ParseValue("ffff::").Divide(MVValueParse.ParseValue("8000::1")));
            Assert.Equal(new uint128(0, 0x8742e04d485e338f), new uint128(0x1ac5, 0x9b5d4adedd078063) % new uint128(2, 0x160f702c76e37384));
        }
    }
}
