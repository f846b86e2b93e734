/*
 * Builds small 32-bit decimal sequences with Counter and Array, and reads them back: Show walks a
 * sequence with its subset enumerator into one space-joined string, and At reads a single value
 * back as a number. Each test builds a sequence, wraps or combines it (lists, meshes, nests,
 * windows, id maps, string formats, random picks, filters, subsets) and compares Show strings or
 * single values with expected numbers. Sorted indexes and duplicate flags are sequences too, so
 * they are checked with the same Show. SerializationTests reuses these helpers through a static
 * import.
 */
using System.Collections.Generic;
using System.Linq;
using MultiValue;
using Xunit;

namespace Tests.MultiValue
{
    public class SequenceTests
    {
        /// <summary>
        /// Shared by Counter and Array, and read by SerializationTests through its static import.
        /// </summary>
        internal static readonly MVConfig Dec32 = new MVConfig(MVValueFormat.kDecimal, 32);

        /// <summary>
        /// Yields count values from start by step; for example Counter(10, 3, 4) gives 10 13 16 19,
        /// as the first test checks.
        /// </summary>
        internal static MVValueSequence Counter(uint start, uint step, ulong count, string id = "c")
        {
            return new MVCounter(new MVInt32(start), new MVInt32(step), count, id, Dec32);
        }

        /// <summary>
        /// Wraps each uint in an MVInt32 so MVArray gets an MVValue array; the id comes first
        /// because a params argument must be last.
        /// </summary>
        internal static MVValueSequence Array(string id, params uint[] values)
        {
            return new MVArray(values.Select(v => (MVValue)new MVInt32(v)).ToArray(), id, Dec32);
        }

        // The values (in decimal, or the format asked for) and, where asked, the ids of a sequence, in order.
        internal static string Show(MVValueSequence seq, bool ids = false, MVValueFormat format = MVValueFormat.kDecimal)
        {
            List<string> items = new List<string>();
            // Enumerates GetCount() items from position 0, so the whole sequence is shown, and
            // gives a value and a TrafficId for each item.
            MVValueSequenceEnumerator e = seq.GetSubsetEnumerator(0, seq.GetCount());
            while (e.MoveNext())
                items.Add(e.Current.Format(format) + (ids ? "/" + e.TrafficId : ""));
            return string.Join(" ", items);
        }

        internal static ulong At(MVValueSequence seq, ulong i)
        {
            // Formats the value at i as decimal and parses it, so entries of a sorted index or
            // duplicate flags can be used as positions.
            return ulong.Parse(seq.GetValue(i).Format(MVValueFormat.kDecimal));
        }

        [Fact]
        public void CounterStepsAndSortsDescending()
        {
            MVValueSequence c = Counter(10, 3, 4);
            Assert.Equal("10 13 16 19", Show(c));
            // The false argument makes this counter count down: 9 8 7.
            MVValueSequence down = new MVCounter(new MVInt32(9), new MVInt32(1), 3, false, "d", Dec32);
            Assert.Equal("9 8 7", Show(down));
            // Positions in ascending value order: 7 is at 2, 8 at 1 and 9 at 0.
            Assert.Equal("2 1 0", Show(down.CreateSortedIndex(0, 3)));
        }

        [Fact]
        public void ArrayHoldsValuesAndFindsMinMax()
        {
            MVValueSequence a = Array("a", 7, 3, 9, 3);
            Assert.Equal("7 3 9 3", Show(a));
            // Over positions 0..3 of 7 3 9 3 the minimum is 3 and the maximum is 9.
            a.GetMinMaxValue(0, 4, out MVValue min, out MVValue max);
            Assert.Equal(new MVInt32(3), min);
            Assert.Equal(new MVInt32(9), max);
            // The two 3s at positions 1 and 3 come first, in their original order, then 7 at 0 and
            // 9 at 2.
            Assert.Equal("1 3 0 2", Show(a.CreateSortedIndexWithDupStatus(0, 4, out MVValueSequence dup)));
            // A flag is 1 where an index entry has the same value as the entry before it, so only
            // the second 3 is flagged.
            Assert.Equal("0 1 0 0", Show(dup));
        }

        [Fact]
        public void ListJoinsItsPartsWithTheirIds()
        {
            MVListBuilder lb = new MVListBuilder();
            lb.Add(Counter(1, 1, 2, "x"));
            lb.Add(Array("y", 8, 9));
            // Get joins the parts in the order they were added: positions 0-1 come from the
            // counter and 2-3 from the array.
            MVValueSequence list = lb.Get();
            Assert.Equal("1/x 2/x 8/y 9/y", Show(list, true));
            Assert.Equal(new MVInt32(8), list.GetValue(2));
            // From position 0, two values share id x before the id changes to y.
            Assert.Equal(2UL, list.GetCountBeforeNextId(0));
            // Sorting positions 2..3 gives absolute positions 2 and 3, not offsets from the start
            // of the range.
            Assert.Equal("2 3", Show(list.CreateSortedIndex(2, 2)));
        }

        [Fact]
        public void MeshRepeatsEachValue()
        {
            // With both counts set to 2, each value appears twice in a row and the six-value run
            // repeats, giving twelve values.
            Assert.Equal("1 1 2 2 3 3 1 1 2 2 3 3", Show(MVMeshedSequence.AddFullMesh(Counter(1, 1, 3), 2, 2)));
            // The one-to-one mesh cycles the three inner values until it has 5.
            Assert.Equal("1 2 3 1 2", Show(MVMeshedSequence.AddOTOMesh(Counter(1, 1, 3), 5)));
            // Duplicate flags of a part of the sorted index, and of a mesh around a mesh.
            Assert.Equal("7 8 9 10 11", Show(MVMeshedSequence.AddFullMesh(Counter(1, 1, 3), 2, 2).CreateSortedIndexWithDupStatus(7, 5, out MVValueSequence dup)));
            // Positions 7..11 of the mesh above hold 1 2 2 3 3, already in order, so the second of
            // each equal pair is flagged.
            Assert.Equal("0 0 1 0 1", Show(dup));
            // The inner 1 2 1, meshed out to six values, holds four 1s and two 2s, so the sorted
            // flags are 0 1 1 1 0 1.
            new MVMeshedSequence(MVMeshedSequence.AddOTOMesh(Counter(1, 1, 2), 3), 2, 6).CreateSortedIndexWithDupStatus(0, 6, out dup);
            Assert.Equal("0 1 1 1 0 1", Show(dup));
            // Picks with a step that divides the inner count wrap around the inner sequence.
            MVValueSequence picks = new MVCounter(new MVInt64(4), new MVInt64(3), 6, "", new MVConfig(MVValueFormat.kDecimal, 64));
            // Picks 4 7 10 13 16 19 map to inner positions modulo 12: 13 gives 101, 16 gives 104
            // and 19 gives 107.
            Assert.Equal("104 107 110 101 104 107", Show(new MVMeshedSequence(Counter(100, 1, 12), 1, 48).ExtractValues(picks)));
        }

        [Fact]
        public void NestAddsOneValueFromEachInnerSequence()
        {
            MVNest nest = new MVNest(new[] { Counter(100, 100, 2, "hi"), Counter(1, 1, 3, "lo") }, 0);
            // Each outer value is added to every inner value in turn, and the ids come from the
            // sequence chosen by index 0: 100 plus 1..3, then 200 plus 1..3.
            Assert.Equal("101/hi 102/hi 103/hi 201/hi 202/hi 203/hi", Show(nest, true));
            MVListBuilder lb = new MVListBuilder();
            lb.Add(Counter(1, 1, 2, "x"));
            lb.Add(Counter(3, 1, 1, "y"));
            // The nest holds 11 21 12 22 13 23; positions 0..3 carry id x, so from position 1
            // three values remain before the id changes to y.
            Assert.Equal(3UL, new MVNest(new[] { lb.Get(), Counter(10, 10, 2) }, 0).GetCountBeforeNextId(1));
            MVNest single = new MVNest(new[] { Counter(0, 1, 8) });
            // Of 0..7 from position 0, the values 0 1 2 come before the range 3..5.
            Assert.Equal(3UL, single.GetCountBeforeValueRange(0, new MVInt32(3), new MVInt32(5)));
            // From position 3, the values 3 4 5 lie in the range.
            Assert.Equal(3UL, single.GetCountInValueRange(3, new MVInt32(3), new MVInt32(5)));
        }

        [Fact]
        public void LimitIsAWindow()
        {
            MVValueSequence c = Counter(0, 1, 10);
            // Only positions 3..5 are visible.
            Assert.Equal("3 4 5", Show(c.Limit(3, 3)));
            Assert.Equal("0 1", Show(c.LimitToTop(2)));
            // LimitToBottom keeps everything from position 8 to the end.
            Assert.Equal("8 9", Show(c.LimitToBottom(8)));
            // A limit of a limit is relative to the outer window: offset 1 of 3 4 5 gives 4 5.
            Assert.Equal("4 5", Show(c.Limit(3, 3).Limit(1, 2)));
        }

        [Fact]
        public void IdMapTakesIdsFromOneSequenceAndValuesFromTheOther()
        {
            // The values come from the counter and every id is id, so v never shows.
            MVIdMap map = new MVIdMap(Array("id", 0, 0, 0), Counter(5, 5, 3, "v"));
            Assert.Equal("5/id 10/id 15/id", Show(map, true));
            // An id sequence of one value against three values throws.
            Assert.Throws<System.Exception>(() => new MVIdMap(Array("id", 0), Counter(5, 5, 3)));
        }

        [Fact]
        public void StringFormatBuildsIdsFromItsSequences()
        {
            // Each * takes the next sequence's value at the same position, so position 1 gives
            // host2-8, and the count is three.
            MVStrFormat f = new MVStrFormat("host*-*", new[] { Counter(1, 1, 3), Array("a", 7, 8, 9) });
            Assert.Equal(3UL, f.GetCount());
            Assert.Equal("host2-8", f.GetId(1));
            // Formatted as a string, the value at position 2 reads like its id would.
            Assert.Equal("host3-9", f.GetValue(2).Format(MVValueFormat.kString));
        }

        [Fact]
        public void RandomKeepsFixedBitsAndRepeatsForOneSeed()
        {
            MVConfig hex = new MVConfig(MVValueFormat.kHex, 32);
            // Seed 7 and 50 values; the loop below expects the upper 24 bits of each value to
            // equal 0xAB000000, so only the low byte varies.
            MVRandom r = new MVRandom(new MVInt32(0xAB000000), new MVInt32(0xFF), hex, "r", 7, 50UL);
            MVRandom again = new MVRandom(new MVInt32(0xAB000000), new MVInt32(0xFF), hex, "r", 7, 50UL);
            // The same arguments give the same values, while seed 8 gives a different run.
            Assert.Equal(Show(again), Show(r));
            Assert.NotEqual(Show(new MVRandom(new MVInt32(0xAB000000), new MVInt32(0xFF), hex, "r", 8, 50UL)), Show(r));
            for (ulong i = 0; i < 50; i++)
                Assert.Equal(new MVInt32(0xAB000000), r.GetValue(i).And(new MVInt32(0xFFFFFF00)));
            // The fixed bits keep every value nonzero.
            Assert.Equal(MVInt32.Zero, r.LogicalNot(MVInt32.One).GetValue(0));
            MVValueSequence idx = r.CreateSortedIndexWithDupStatus(0, 50, out MVValueSequence dup);
            // For each adjacent pair of the sorted index, values must not decrease, and the
            // duplicate flag is 1 exactly where a value equals the one before it.
            for (ulong i = 1; i < 50; i++)
            {
                int cmp = r.GetValue(At(idx, i - 1)).CompareTo(r.GetValue(At(idx, i)));
                Assert.True(cmp <= 0);
                Assert.Equal(cmp == 0 ? 1UL : 0UL, At(dup, i));
            }
        }

        [Fact]
        public void RandomWithoutDuplicatesIsAPermutation()
        {
            // Ten values from 10 to 19 with seed 3, each expected once but not in counting order.
            MVRandomNoDups r = new MVRandomNoDups(new MVInt32(10), new MVInt32(19), null, 3, 10, "r", Dec32);
            string values = Show(r);
            Assert.NotEqual("10 11 12 13 14 15 16 17 18 19", values);
            Assert.Equal(Enumerable.Range(10, 10).Select(i => i.ToString()), values.Split(' ').OrderBy(int.Parse));
            // Step 2 from 0 to 8 gives five values, each even number once.
            MVRandomNoDups stepped = new MVRandomNoDups(new MVInt32(0), new MVInt32(8), new MVInt32(2), 3, 5, "r", Dec32);
            Assert.Equal(new[] { "0", "2", "4", "6", "8" }, Show(stepped).Split(' ').OrderBy(int.Parse));
            // The sorted index over positions 2..4 equals those positions ordered by their own
            // values.
            Assert.Equal(string.Join(" ", new ulong[] { 2, 3, 4 }.OrderBy(r.GetValue)), Show(r.CreateSortedIndex(2, 3)));
            // The range ::10 to ::1f holds 16 values, and ReverseOrder must give them backwards.
            MVRandomNoDups v6 = new MVRandomNoDups(MVValueParse.ParseValue("::10"), MVValueParse.ParseValue("::1f"), null, 7, 16, "r", new MVConfig(MVValueFormat.kIPv6, 128));
            Assert.Equal(Show(v6).Split(' ').Reverse(), Show(v6.ReverseOrder()).Split(' '));
            // Over the whole 128-bit space, the chunked values match the values picked one by one.
            MVRandomNoDups all6 = new MVRandomNoDups(MVValueParse.ParseValue("::"), MVValueParse.ParseValue("ffff:ffff:ffff:ffff:ffff:ffff:ffff:ffff"), null, 7, 4, "r", new MVConfig(MVValueFormat.kIPv6, 128));
            // Enumerating must agree with GetValue position by position.
            Assert.Equal(string.Join(" ", new ulong[] { 0, 1, 2, 3 }.Select(i => all6.GetValue(i).Format(MVValueFormat.kIPv6))), Show(all6, format: MVValueFormat.kIPv6));
        }

        [Fact]
        public void MinMaxFilterClampsOrRollsOver()
        {
            // Without rollover, values below 3 become 3 and values above 5 become 5.
            Assert.Equal("3 3 3 3 4 5 5 5", Show(new MVMinMaxFilter(Counter(0, 1, 8), new MVInt32(3), new MVInt32(5), false)));
            // With rollover, 0..7 wraps into 3..5: 0 to 3, 1 to 4, 2 to 5, 6 to 3, 7 to 4.
            Assert.Equal("3 4 5 3 4 5 3 4", Show(new MVMinMaxFilter(Counter(0, 1, 8), new MVInt32(3), new MVInt32(5), true)));
        }

        [Fact]
        public void SubsetTakesTheFirstOfEachBlock()
        {
            // From offset 1, the first two of each block of four are kept: 1 2, then 5 6.
            Assert.Equal("1 2 5 6", Show(new MVSubset(Counter(0, 1, 8), 1, 4, 2)));
            // The first of each block of three gives 0 3 6, shown in reverse.
            Assert.Equal("6 3 0", Show(new MVSubset(Counter(0, 1, 8), 0, 3, 1).ReverseOrder()));
            // Taking three values from blocks of two throws.
            Assert.Throws<System.ArgumentException>(() => new MVSubset(Counter(0, 1, 8), 0, 2, 3));
        }
    }
}
