/*
 * Checks that sequences survive serialization. RoundTrip writes a sequence to XML, parses it back
 * and compares the count, the config and every value. The other tests read the older XML layout,
 * including a list and an empty list, and write and decode the compact MVLite binary form in both
 * byte orders, checking its size estimate exactly. Counter, Array and Show come from SequenceTests
 * through the static import.
 */
using System.IO;
using System.Linq;
using MultiValue;
using Xunit;
using static Tests.MultiValue.SequenceTests;

namespace Tests.MultiValue
{
    public class SerializationTests
    {
        static MVValueSequence RoundTrip(MVValueSequence seq)
        {
            // The checks that follow cover the count, the config and all values from position 0 of
            // both sequences.
            MVValueSequence back = MVXml.ParseMultiValue(MVXml.GenerateXml(seq));
            Assert.Equal(seq.GetCount(), back.GetCount());
            Assert.Equal(seq.GetConfig(), back.GetConfig());
            Assert.True(back.RangeEquals(0, seq, 0, seq.GetCount()));
            return back;
        }

        [Fact]
        public void XmlRoundTripsNestedSequences()
        {
            MVListBuilder lb = new MVListBuilder();
            lb.Add(MVMeshedSequence.AddFullMesh(Counter(1, 1, 3, "m"), 2, 1));
            lb.Add(new MVNest(new[] { Counter(100, 100, 2), Array("n", 1, 2) }, 1));
            lb.Add(new MVSubset(Array("s", 1, 2, 3, 4), 1, 2, 1));
            MVValueSequence back = RoundTrip(lb.Get());
            // Ids and wrappers survive: the mesh doubles 1..3, the nest adds 100 and 200 to 1 and
            // 2 and takes its ids from its second sequence, n, through index 1, and the subset
            // keeps positions 1 and 3.
            Assert.Equal("1/m 1/m 2/m 2/m 3/m 3/m 101/n 102/n 201/n 202/n 2/s 4/s", Show(back, true));
        }

        [Fact]
        public void LegacyXmlReadsSequencesAndLists()
        {
            MVValueSequence seq = MVXml.ParseLegacyMultiValue("<sequence><value name=\"startValue\">10.0.0.1</value><value name=\"stepValue\">0.0.0.1</value>"
                + "<value name=\"stepCount\">2</value><value name=\"countBetweenSteps\">2</value><value name=\"totalCount\">4</value></sequence>", "L");
            Assert.Equal(new MVConfig(MVValueFormat.kIPv4, 32), seq.GetConfig());
            Assert.Equal("10.0.0.1 10.0.0.1 10.0.0.2 10.0.0.2", string.Join(" ", new ulong[] { 0, 1, 2, 3 }.Select(i => seq.GetValue(i).Format(MVValueFormat.kIPv4))));
            // Legacy XML carries no ids, so every position takes the id passed in, L.
            Assert.Equal("L", seq.GetId(3));
            Assert.Equal("5 6 9", Show(MVXml.ParseLegacyMultiValue("<list><value>5</value><value>6</value><value>9</value></list>", "L")));
            // An empty list parses to zero values.
            Assert.Equal(0UL, MVXml.ParseLegacyMultiValue("<list></list>", "L").GetCount());
        }

        [Fact]
        public void FloatEngSequenceReadsBack()
        {
            MVConfig eng = new MVConfig(MVValueFormat.kFloatEng, 32);
            // A large value and a negative fraction in engineering float format must read back
            // equal.
            RoundTrip(new MVArray(new MVValue[] { new MVFloat32(1.5e6f), new MVFloat32(-2.25f) }, "f", eng));
        }

        [Fact]
        public void RandomSequencesReadBack()
        {
            MVConfig hex = new MVConfig(MVValueFormat.kHex, 32);
            // Both random kinds must give the same 20 values after the round trip as before it.
            RoundTrip(new MVRandom(new MVInt32(0xAB000000), new MVInt32(0xFFFF), hex, "r", 11, 20UL));
            RoundTrip(new MVRandomNoDups(new MVInt32(0), new MVInt32(99), null, 5, 20, "r", Dec32));
        }

        [Fact]
        public void LiteSerializerRoundTripsWithItsByteOrder()
        {
            MVListBuilder lb = new MVListBuilder();
            lb.Add(Counter(3, 4, 5, "c"));
            lb.Add(Array("a", 1, 1, 2));
            MVValueSequence v6 = new MVArray(new[] { MVValueParse.ParseValue("2001:db8::1"), MVValueParse.ParseValue("::ffff:1") }, "v6", new MVConfig(MVValueFormat.kIPv6, 128));
            foreach (MVValueSequence seq in new[] { lb.Get(), v6 })
                foreach (bool little in new[] { true, false })
                {
                    MemoryStream ms = new MemoryStream();
                    MVLiteSerializer.GenerateMVLite(ms, seq, new MVLiteSerializer.Options(little));
                    // The estimate must equal the number of bytes actually written.
                    Assert.Equal((ulong)ms.Length, MVLiteSerializer.EstimateSizeMVLite(seq, new MVLiteSerializer.Options(little)));
                    ms.Position = 0;
                    // The decoder takes the byte order from the stream and reports it in used.
                    MVValueSequence back = MVLiteSerializer.DecodeMVLite(ms, out MVLiteSerializer.Options used);
                    Assert.Equal(little, used.TargetIsLittleEndian);
                    // Only the config length is compared, not the format.
                    Assert.Equal(seq.GetConfig().length, back.GetConfig().length);
                    Assert.Equal(Show(seq), Show(back));
                }
        }
    }
}
