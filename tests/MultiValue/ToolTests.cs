/*
 * Exercises the MultiValue sequence tools: building sequences and packing their pieces, optimizing
 * and joining them, editing them in place, indexing positions by value or by range, and meshing a
 * source/destination table. Input sequences come from the Counter, Array and Dec32 helpers
 * imported from SequenceTests, and results are compared as the text that Show produces.
 */
using System.Collections.Generic;
using System.IO;
using MultiValue;
using Xunit;
using static Tests.MultiValue.SequenceTests;

namespace Tests.MultiValue
{
    // Builders, optimizer, editor, indexers and the table.
    public class ToolTests
    {
        [Fact]
        public void BuilderPacksSmallPiecesAndOptimizerJoinsCounters()
        {
            MVSequenceBuilder b = new MVSequenceBuilder(Dec32);
            foreach (uint v in new uint[] { 4, 9, 1, 7 })
                b.Add(new MVInt32(v), "b");
            b.AddMultiple(new MVInt32(2), "b", 3);
            MVValueSequence built = b.Get();
            Assert.Equal("4 9 1 7 2 2 2", Show(built));
            // All seven values carry the id "b", so the run that starts at position 0 covers all 7
            // of them.
            Assert.Equal(7UL, built.GetCountBeforeNextId(0));

            // Both counters step by 2, and the second starts at 6 = 0 + 3×2, so they join into one
            // counter 0..8. Their ids differ ("x" and "y"), so needsIdMap comes back true.
            MVValueSequence joined = MVSequenceOptimizer.OptimizeAppend(Counter(0, 2, 3, "x"), Counter(6, 2, 2, "y"), out bool needsIdMap);
            Assert.IsType<MVCounter>(joined);
            Assert.Equal("0 2 4 6 8", Show(joined));
            Assert.True(needsIdMap);

            MVListBuilder lb = new MVListBuilder();
            lb.Add(Array("a", 1, 2, 3));
            lb.Add(Array("a", 4, 5));
            MVValueSequence optimized = MVSequenceOptimizer.Optimize(lb.Get());
            Assert.IsNotType<MVList>(optimized);
            Assert.Equal("1 2 3 4 5", Show(optimized));
        }

        [Fact]
        public void EditorSetsDeletesAndInserts()
        {
            MVSequenceEditor ed = new MVSequenceEditor(Counter(0, 1, 5, "e"));
            // Trace from 0 1 2 3 4: setting index 1 gives 0 42 2 3 4, deleting index 3 gives 0 42
            // 2 4, and inserting at 0 gives 7 0 42 2 4.
            ed.SetValue(1, new MVInt32(42));
            ed.DeleteValue(3);
            ed.InsertValue(0, new MVInt32(7));
            Assert.Equal("7/e 0/e 42/e 2/e 4/e", Show(ed.Get(), true));
            ed.RemapIds(id => "r");
            Assert.Equal("7/r 0/r 42/r 2/r 4/r", Show(ed.Get(), true));
        }

        [Fact]
        public void IndexersListThePositionsOfEachValueOrRange()
        {
            MVValueSequence control = Array("i", 5, 7, 5, 9, 7, 5);
            // Value 5 sits at positions 0, 2 and 5, value 7 at 1 and 4, and value 9 at 3. That
            // makes 3 distinct values, which is within the limit of 10.
            Dictionary<MVValue, MVValueSequence> index = MVValueIndexer.GetIndex(control, 10);
            Assert.Equal(3, index.Count);
            Assert.Equal("0 2 5", Show(index[new MVInt32(5)]));
            Assert.Equal("1 4", Show(MVValueIndexer.GetIndex(control, new MVInt32(7))));
            // The limit of 2 is below the 3 distinct values, so no index is built and null comes
            // back.
            Assert.Null(MVValueIndexer.GetIndex(control, 2));

            // The values 7, 9 and 7 at positions 1, 3 and 4 are returned, so 9 at the upper bound
            // counts as inside the range.
            Assert.Equal("1 3 4", Show(MVValueRangeIndexer.GetIndex(control, new MVInt32(6), new MVInt32(9))));
            SortedDictionary<MVValue, MVValueSequence> ranges = MVValueRangeIndexer.GetIndex(Counter(0, 1, 10),
                new MVValue[] { new MVInt32(1), new MVInt32(0), new MVInt32(4), new MVInt32(2), new MVInt32(5), new MVInt32(9) });
            // Over the values 0..9, key 1 gathers the positions of values 0 through 4 and key 2
            // those of values 5 through 9.
            Assert.Equal("0 1 2 3 4", Show(ranges[new MVInt32(1)]));
            Assert.Equal("5 6 7 8 9", Show(ranges[new MVInt32(2)]));
        }

        [Fact]
        public void TableMeshesSourceAndDestination()
        {
            MVTable t = new MVTable(Counter(1, 1, 2, "s.1"), Counter(10, 10, 3, "d.80.x"));
            // Every source value is paired with every destination value, giving 2 × 3 = 6 rows in
            // source-major order.
            t.MeshSrcDest("[s:1]xx[d:2]");
            Assert.Equal("1 1 1 2 2 2", Show(t.GetSourceMV()));
            Assert.Equal("10 20 30 10 20 30", Show(t.GetDestMV()));
            Assert.Equal("80 80 80 80 80 80", Show(t.GetDestPortMV()));
        }
    }
}
