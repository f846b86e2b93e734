using System;
using System.Collections.Generic;

namespace MultiValue
{
    /// <summary>
    /// Builds maps from each value to the sequence of positions where it occurs in a control
    /// sequence. Positions are zero-based and stored as 64-bit decimal values using m_cfg.
    /// </summary>
    public static class MVValueIndexer
    {
        // If the maxValues limit is exceeded, the value control sequence is considered high cardinality. As a result, this method retuns null.
        public static Dictionary<MVValue, MVValueSequence> GetIndex(MVValueSequence control, int maxValues)
        {
            // The map starts empty, so every distinct value found creates an entry, up to
            // maxValues of them.
            Dictionary<MVValue, MVSequenceBuilder> builder = new Dictionary<MVValue, MVSequenceBuilder>();
            try
            {
                Process(builder, 0, control, maxValues, true);
            }
            catch (TooManyKeysException)
            {
                // TooManyKeysException is caught only here. The other overloads pass
                // insertNewValues false and never add keys, so they never throw it.
                return null;
            }
            Dictionary<MVValue, MVValueSequence> index = new Dictionary<MVValue, MVValueSequence>(builder.Count);
            foreach (KeyValuePair<MVValue, MVSequenceBuilder> i in builder)
            {
                index.Add(i.Key, i.Value.Get());
            }
            return index;
        }

        // values that do not occur in control are left out, otherwise corresponding values are in control
        // The length of value sequence indicates the config that should be applied to the indexes
        // Think of it like a GROUP BY without bucketing
        public static Dictionary<MVValue, MVValueSequence> GetIndex(MVValueSequence control, MVValue[] filterValues)
        {
            Dictionary<MVValue, MVSequenceBuilder> builder = new Dictionary<MVValue, MVSequenceBuilder>(filterValues.Length);
            foreach (MVValue i in filterValues)
            {
                // Filter values are registered before the scan, so Process never adds keys. A
                // duplicate in filterValues makes Dictionary.Add throw.
                builder.Add(i, new MVSequenceBuilder(m_cfg));
            }
            Process(builder, 0, control, filterValues.Length, false);
            Dictionary<MVValue, MVValueSequence> index = new Dictionary<MVValue, MVValueSequence>();
            foreach (KeyValuePair<MVValue, MVSequenceBuilder> kvp in builder)
            {
                MVValueSequence seq = kvp.Value.Get();
                // Drops filter values that never occur in control.
                if (seq.GetCount() > 0)
                {
                    index.Add(kvp.Key, seq);
                }
            }
            return index;
        }

        // The length of value sequence indicates the config that should be applied to the indexes
        // Think of it like a GROUP BY without bucketing
        public static MVValueSequence GetIndex(MVValueSequence control, MVValue valueToFind)
        {
            Dictionary<MVValue, MVSequenceBuilder> builder = new Dictionary<MVValue, MVSequenceBuilder>(1);
            builder.Add(valueToFind, new MVSequenceBuilder(m_cfg));
            Process(builder, 0, control, 1, false);
            foreach (KeyValuePair<MVValue, MVSequenceBuilder> kvp in builder)
            {
                return kvp.Value.Get();
            }
            // The map always holds exactly the one key added above, so the loop always returns. If
            // the value does not occur, the result is an empty sequence, not null.
            return null; // should never get here...
        }

        /// <summary>
        /// Adds, into the builders, the positions of each value in seq, shifted by adjust. This
        /// lets nested parts report positions in the coordinates of the outermost sequence. When
        /// insertNewValues is false, only the keys already present are looked up.
        /// </summary>
        private static void Process(Dictionary<MVValue, MVSequenceBuilder> builders, ulong adjust, MVValueSequence seq, int maxValues, bool insertNewValues)
        {
            if (seq.GetCount() == 0)
            {
                return; // nothing more to do
            }
            if (seq is MVMeshedSequence)
            {
                MVMeshedSequence meshed = seq as MVMeshedSequence;
                // The values of a meshed sequence are indexed through its inner sequence. The
                // positions found there are then mapped back to positions in the outer sequence by
                // ReverseLens.
                MVValueSequence lens = meshed.GetInnerSequence();
                Dictionary<MVValue, MVSequenceBuilder> innerBuilders;
                if (insertNewValues)
                {
                    innerBuilders = new Dictionary<MVValue, MVSequenceBuilder>();
                    // A separate map is used here, so its key count is checked against maxValues
                    // on its own, not together with keys already in the outer builders.
                    Process(innerBuilders, 0, lens, maxValues, true);
                }
                else
                {
                    innerBuilders = new Dictionary<MVValue, MVSequenceBuilder>(builders.Count);
                    foreach (MVValue key in builders.Keys)
                    {
                        // New, empty builders with the same keys are used, so positions from the
                        // inner sequence never mix with outer positions before ReverseLens runs.
                        innerBuilders.Add(key, new MVSequenceBuilder(m_cfg));
                    }
                    Process(innerBuilders, 0, lens, maxValues, false);
                }
                foreach (KeyValuePair<MVValue, MVSequenceBuilder> i in innerBuilders)
                {
                    MVValueSequence toAdd = i.Value.Get();
                    if (toAdd.GetCount() == 0)
                    {
                        continue; // nothing more to do; plenty of cases including key not located inside control
                    }
                    MVValueSequence reversed = meshed.ReverseLens(lens, toAdd);
                    if (reversed.GetCount() == 0)
                    {
                        continue; // nothing more to do
                    }
                    if (adjust != 0)
                    {
                        // ReverseLens returns positions relative to this sequence, so the outer
                        // offset is added to every element.
                        reversed = reversed.Add((MVValue)new MVInt64(adjust));
                    }
                    MVSequenceBuilder builder;
                    if (!builders.TryGetValue(i.Key, out builder))
                    {
                        builder = new MVSequenceBuilder(m_cfg);
                        builders.Add(i.Key, builder);
                    }
                    builder.Add(reversed);
                }
            }
            else if (seq is MVIdMap)
            {
                MVIdMap id = seq as MVIdMap;
                Process(builders, adjust, id.GetValueSequence(), maxValues, insertNewValues);
            }
            else if (seq is MVList)
            {
                MVList list = seq as MVList;
                // Each part starts where the previous one ended. For example, parts of lengths 3
                // and 5 start at adjust and adjust+3.
                ulong listAdjust = adjust;
                foreach (MVValueSequence i in list.GetSequences())
                {
                    Process(builders, listAdjust, i, maxValues, insertNewValues);
                    listAdjust += i.GetCount();
                }
            }
            else if (seq.IsConst())
            {
                MVValue val = seq.GetValue(0);
                MVSequenceBuilder builder;
                if (!builders.TryGetValue(val, out builder))
                {
                    if (!insertNewValues)
                    {
                        return; // just continue if a value does not exist here
                    }
                    builder = new MVSequenceBuilder(m_cfg);
                    builders.Add(val, builder);
                }
                // A constant sequence matches at every position, which is stored as a counter:
                // start adjust, step 1, GetCount() elements.
                builder.Add((MVValueSequence)new MVCounter((MVValue)new MVInt64(adjust), (MVValue)new MVInt64(1), seq.GetCount(), "", m_cfg));
            }
            else if (insertNewValues == false)
            {
                // we would need to do tooLarge of a dictionary lookup if we do a naive traversal looking up every value
                // The fist thing is to find the first value from the dictionary that exists in the sequence... work backwards from there
                MVCounter counter = seq as MVCounter;
                // The arithmetic path is taken only when the counter has over 100 elements per key
                // being looked for, and its values support division. Otherwise the linear scan
                // below is cheaper.
                if (counter != null && (ulong)(builders.Count * 100L) < seq.GetCount() && counter.GetStartValue().SupportsDivision())
                {
                    MVValueSequence withoutRollover = counter.GetSequenceWithoutRollover(0, counter.GetCount());
                    if (withoutRollover is MVCounter == false)
                    {
                        // The counter wraps around within its range, so its pieces are indexed
                        // recursively rather than solved as a single progression.
                        Process(builders, adjust, withoutRollover, maxValues, insertNewValues); // it already has rollover... we return a value sequence
                        return;
                    }
                    // we can sequence the indexes position from the counter directly
                    MVValue startVal = counter.GetStartValue();
                    MVValue endVal = counter.GetValue(counter.GetCount() - 1);
                    MVValue stepVal = counter.GetStepValue();
                    bool negative = false;
                    // A decreasing counter is flipped into an increasing range with a positive
                    // step. Each offset is mirrored back afterwards.
                    if (endVal.LessThan(startVal)) // decreasing counter...
                    {
                        startVal = endVal;
                        endVal = counter.GetStartValue();
                        stepVal = stepVal.Negate(counter.GetConfig().length);
                        negative = true; // need to swap
                    }
                    foreach (KeyValuePair<MVValue, MVSequenceBuilder> i in builders)
                    {
                        if (i.Key.LessThan(startVal) || endVal.LessThan(i.Key))
                        {
                            continue; // no match
                        }
                        ulong offset = i.Key.Subtract(startVal, counter.GetConfig().length).Divide(stepVal);
                        // The key counts only if it lies exactly on the progression. For example,
                        // with start 10 and step 3, key 16 gives offset 2 and matches, while key
                        // 17 gives offset 2 and 16 != 17, so it is skipped.
                        if (stepVal.Multiply(offset, counter.GetConfig().length).Add(startVal, counter.GetConfig().length).Equals(i.Key))
                        {
                            if (negative)
                            {
                                // Mirrors the offset for the flipped counter. For example, with a
                                // count of 5, offset 1 counted from the low end is position 3.
                                offset = counter.GetCount() - 1 - offset;
                            }
                            i.Value.Add((MVValue)new MVInt64(offset + adjust), "");
                        }
                    }
                    return;
                }
                MVValue minKey = null;
                foreach (MVValue i in builders.Keys)
                {
                    if ((minKey == null || i.LessThan(minKey)))
                    {
                        minKey = i;
                    }
                }
                if (minKey == null)
                {
                    return; // no values to find
                }
                // Skips the leading elements that lie below the smallest key. Positions are
                // counted from start, so this only works if no key can occur before that point.
                ulong start = seq.GetCountBeforeValueRange(0, minKey, minKey.GetMax(seq.GetConfig().length));
                if (start < seq.GetCount())
                {
                    MVValueSequenceEnumerator iter = seq.GetSubsetEnumerator(start, seq.GetCount() - start);
                    ulong i = adjust + start;
                    MVValue last = null;
                    MVSequenceBuilder builder = null; // just to avoid warnings...
                    while (iter.MoveNext())
                    {
                        MVValue val = iter.Current;
                        // A lookup is done only when the value changes, so runs of equal values
                        // reuse the previous builder. A null builder means the value is not a key.
                        if (!val.Equals(last))
                        {
                            builders.TryGetValue(val, out builder); // for many dictionaries, using a combination of bloom filter (and other) strategies are applicable
                            last = val;
                        }
                        if (builder != null)
                        {
                            builder.Add((MVValue)new MVInt64(i), "");
                        }
                        i++;
                    }
                }
            }
            else
            {
                // iteration is significantly faster than sequence drilldown...
                MVValueSequenceEnumerator iter = seq.GetSubsetEnumerator(0, seq.GetCount());
                ulong i = adjust;
                MVValue last = null;
                MVSequenceBuilder builder = null; // just to avoid warnings...
                while (iter.MoveNext())
                {
                    MVValue val = iter.Current;
                    if (!val.Equals(last))
                    {
                        if (!builders.TryGetValue(val, out builder))
                        {
                            // Fails once a new distinct value would take the count past maxValues,
                            // which ends the whole GetIndex call.
                            if (builders.Count >= maxValues)
                            {
                                throw new TooManyKeysException();
                            }
                            builder = new MVSequenceBuilder(m_cfg);
                            builders.Add(val, builder);
                        }
                        last = val;
                    }
                    builder.Add((MVValue)new MVInt64(i), "");
                    ++i;
                }
            }
        }

        /// <summary>
        /// Private, used only to stop the recursion early and report high cardinality as a null
        /// result.
        /// </summary>
        private class TooManyKeysException : Exception
        {
            public TooManyKeysException():
                base()
            {
                // do nothing
            }
        }

        /// <summary>
        /// The format applies to every position sequence built here. Positions are 64-bit decimal
        /// values.
        /// </summary>
        private static MVConfig m_cfg = new MVConfig(MVValueFormat.kDecimal, 64);
    }
}
