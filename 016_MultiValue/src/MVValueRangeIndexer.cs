/*
 * Builds range indexes over a control sequence, giving each range id the positions whose values
 * fall in that range. Each GetIndex overload prepares a RangeLookup and per-id MVSequenceBuilders,
 * then calls Process. Process recurses through meshed, id-map and list sequences and handles
 * constant, counter and plain ones directly. It carries an offset so every position refers to the
 * top-level sequence. The lookup and builders are shared by the whole recursion, and the filled
 * builders are finally copied into a SortedDictionary keyed by range id.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;

/*
    MVValueRangeIndexer holds the code to build and use an index based on ranges of values.

    It provides static functions that take as input a MVValueSequence describing
    the values that will be used for the index.  The functions also take some search parameters or
    a delegate, which describes how to convert a value to its range index.  The functions 
    return a map from range index to a MVValueSequence that describes all locations in
    the input sequence that contain values for this range index.
    
    The returned range indexes are sorted.
 */


namespace MultiValue {
public static class MVValueRangeIndexer {

    //
    // use for building an index; returns null if # unique keys exceeds maxRanges
    //
    static public SortedDictionary<MVValue, MVValueSequence> GetIndex(MVValueSequence control,
                                                                      int maxRanges,
                                                                      ClassifierDelegate classifier) {
        // Build mode: the classifier is consulted for each value that no known range contains, and
        // builders are created on demand; Process signals the maxRanges limit by throwing
        // TooManyKeysException.
        Dictionary<MVValue, MVSequenceBuilder> resultBuilders = new Dictionary<MVValue, MVSequenceBuilder>();
        try {
            Process(resultBuilders, new RangeLookup(classifier), 0, control, maxRanges, true);
        } catch (TooManyKeysException) {
            return null;
        }

        SortedDictionary<MVValue, MVValueSequence> resultSeqs = new SortedDictionary<MVValue, MVValueSequence>();
        foreach (KeyValuePair<MVValue, MVSequenceBuilder> pair in resultBuilders) {
            resultSeqs.Add(pair.Key, pair.Value.Get());
        }
        return resultSeqs;
    }

    //
    // use for querying with one or more ranges
    //
    static public SortedDictionary<MVValue, MVValueSequence> GetIndex(MVValueSequence control,
                                                                      MVValue[] idMinMax) {
        // idMinMax is read as (id, min, max) triples, e.g. {A,0,9,B,10,19} gives A=[0,9] and
        // B=[10,19]; every id gets a builder up front, and Dictionary.Add throws on a repeated id.
        Dictionary<MVValue, MVSequenceBuilder> resultBuilders = new Dictionary<MVValue, MVSequenceBuilder>(idMinMax.Length / 3);
        IntervalEntry[] entries = new IntervalEntry[idMinMax.Length / 3];
        for (int i = 0; i < idMinMax.Length; i += 3) {
            entries[i / 3] = new IntervalEntry(idMinMax[i + 0], idMinMax[i + 1], idMinMax[i + 2]);
            resultBuilders.Add(idMinMax[i + 0], new MVSequenceBuilder(m_cfg));
        }
        // Query mode only records into builders that already exist; maxValues is checked only in
        // build mode.
        Process(resultBuilders, new RangeLookup(entries), 0, control, entries.Length, false);

        SortedDictionary<MVValue, MVValueSequence> resultSeqs = new SortedDictionary<MVValue, MVValueSequence>();
        // Ids whose range matched no position are left out of the result.
        foreach (KeyValuePair<MVValue, MVSequenceBuilder> pair in resultBuilders) {
            MVValueSequence seq = pair.Value.Get();
            if (seq.GetCount() > 0) {
                resultSeqs.Add(pair.Key, seq);
            }
        }
        return resultSeqs;
    }

    //
    // use for querying single range
    //
    static public MVValueSequence GetIndex(MVValueSequence control,
                                           MVValue minRange, MVValue maxRange) {
        // MVInt32.Zero is only an internal key; the caller gets the positions directly, an empty
        // sequence when no value lies in [minRange, maxRange].
        Dictionary<MVValue, MVSequenceBuilder> resultBuilders = new Dictionary<MVValue, MVSequenceBuilder>(1);
        resultBuilders.Add(MVInt32.Zero, new MVSequenceBuilder(m_cfg));
        IntervalEntry entry = new IntervalEntry(MVInt32.Zero, minRange, maxRange);
        RangeLookup lookup = new RangeLookup(entry);
        Process(resultBuilders, lookup, 0, control, 1, false);
        return resultBuilders[MVInt32.Zero].Get();
    }

    private static MVConfig m_cfg = new MVConfig(MVValueFormat.kDecimal, 64);

    /// <summary>
    /// Inclusive range [minRange, maxRange] tagged with rangeId; ordering uses minRange alone, so a
    /// probe with only minRange set can binary-search a sorted list.
    /// </summary>
    private class IntervalEntry : IComparable<IntervalEntry> {
        public readonly MVValue rangeId;
        public readonly MVValue minRange;
        public readonly MVValue maxRange;

        public IntervalEntry(MVValue id, MVValue min, MVValue max) {
            this.minRange = min;
            this.maxRange = max;
            this.rangeId = id;
        }

        public int CompareTo(IntervalEntry other) {
            return minRange.CompareTo(other.minRange);
        }

        public bool Contains(MVValue val) {
            return !val.LessThan(minRange) && !maxRange.LessThan(val);
        }
    }

    private class RangeLookup {
        private List<IntervalEntry> m_entries;
        private ClassifierDelegate m_classifier;

        public RangeLookup(IntervalEntry singleEntry) {
            m_entries = new List<IntervalEntry>(1);
            m_entries.Add(singleEntry);
            m_classifier = null;
        }
        public RangeLookup(IEnumerable<IntervalEntry> entries) {
            m_entries = new List<IntervalEntry>(entries);
            m_entries.Sort();
            m_classifier = null;
        }
        public RangeLookup(ClassifierDelegate del) {
            m_entries = new List<IntervalEntry>();
            m_classifier = del;
        }
        /// <summary>
        /// An exact hit is an entry starting at val; otherwise only the entry before the insertion
        /// point can contain val. E.g. with [0,9],[10,19], val 15 gives insertion point 2, and
        /// entry 1 ends at 19 &gt;= 15, so it is returned; val 25 fails that check and gets null.
        /// </summary>
        public IntervalEntry Lookup(MVValue val) {
            int i = m_entries.BinarySearch(new IntervalEntry(null, val, null));
            if (i >= 0) {
                return m_entries[i];
            }

            i = ~i;
            if (i == 0) {
                return null;
            }
            if (!m_entries[i - 1].maxRange.LessThan(val)) {
                return m_entries[i - 1];
            }
            return null;
        }
        /// <summary>
        /// On a miss the classifier supplies a range, which is inserted in sorted order; only the
        /// classifier constructor sets one.
        /// </summary>
        public IntervalEntry LookupWithAdd(MVValue val) {
            IntervalEntry entry = Lookup(val);
            if (entry != null) {
                return entry;
            }
            MVValue rangeId, minRange, maxRange;
            m_classifier(val, out rangeId, out minRange, out maxRange);
            // A null id with equal bounds (object.Equals also matches two nulls) leaves val
            // unindexed and inserts nothing. A null id with distinct bounds is inserted, so later
            // values in it skip the classifier and are then ignored by Process.
            if (rangeId == null && object.Equals(minRange, maxRange)) {
                return null;
            }
            entry = new IntervalEntry(rangeId, minRange, maxRange);
            // A hit means an existing entry has the same minRange, which is rejected as overlap;
            // otherwise ~idx is the slot that keeps the list sorted.
            int idx = m_entries.BinarySearch(entry);
            if (idx >= 0) {
                throw new Exception("Overlapping range provided by MVValueRangeIndexer classifier");
            }
            m_entries.Insert(~idx, entry);
            return entry;
        }
        /// <summary>
        /// Index span of entries that may intersect [min, max]; an empty list gives 1 and 0 so a
        /// caller's loop runs zero times. E.g. with [0,9],[10,19],[20,29], min 5 and max 22: the
        /// insertion point is 1 and entry 0 ends at 9 &gt;= 5, so firstIdx is 0; the second search
        /// gives insertion point 3, so lastIdx is 2.
        /// </summary>
        public void LookupValidRange(MVValue min, MVValue max, out int firstIdx, out int lastIdx) {
            if (m_entries.Count == 0) {
                firstIdx = 1;
                lastIdx = 0;
                return;
            }
            firstIdx = m_entries.BinarySearch(new IntervalEntry(null, min, null));
            if (firstIdx < 0) {
                firstIdx = ~firstIdx;
                if (firstIdx > 0 && !m_entries[firstIdx - 1].maxRange.LessThan(min)) {
                    firstIdx = firstIdx - 1;
                }
            }
            // The search starts at firstIdx; if firstIdx equals Count, no element is searched and
            // lastIdx becomes Count - 1, so nothing is visited.
            lastIdx = m_entries.BinarySearch(firstIdx, m_entries.Count - firstIdx, new IntervalEntry(null, max, null), null);
            if (lastIdx < 0) {
                lastIdx = ~lastIdx - 1;
            }
        }
        public IntervalEntry Get(int idx) {
            return m_entries[idx];
        }
        public IntervalEntry GetFullRange() {
            return new IntervalEntry(null, m_entries[0].minRange, m_entries[m_entries.Count - 1].maxRange);
        }
    }

    public delegate void ClassifierDelegate(MVValue val,
                                            out MVValue rangeId,
                                            out MVValue minRange,
                                            out MVValue maxRange);

    /// <summary>
    /// Thrown only by the build path of Process and caught only by the classifier GetIndex, which
    /// returns null.
    /// </summary>
    private class TooManyKeysException : System.Exception {
        public TooManyKeysException() : base() { }
    }

    /// <summary>
    /// Records each position of seq as adjust plus its index in seq, so adjust is seq's offset in
    /// the top-level sequence. insertNewValues true is build mode, where the classifier may add
    /// ranges and builders are created on demand; false is query mode, which uses only existing
    /// ranges and builders.
    /// </summary>
    private static void Process(Dictionary<MVValue, MVSequenceBuilder> builders,
                          RangeLookup lookup,
                          UInt64 adjust,
                          MVValueSequence seq,
                          int maxValues,
                          Boolean insertNewValues) {
        if (seq.GetCount() == 0) {
            return;
        }

        // Positions are first collected relative to innerSeq in separate builders; each range's
        // matches are passed through ReverseLens, shifted by adjust, and appended to the caller's
        // builder for that id.
        if (seq is MVMeshedSequence) {
            MVMeshedSequence mms = seq as MVMeshedSequence;
            MVValueSequence innerSeq = mms.GetInnerSequence();
            Dictionary<MVValue, MVSequenceBuilder> resultBuilders;
            if (insertNewValues) {
                // Ranges found here stay in the shared lookup; the maxValues check counts only ids
                // in this inner dictionary.
                resultBuilders = new Dictionary<MVValue, MVSequenceBuilder>();
                Process(resultBuilders, lookup, 0, innerSeq, maxValues, true);
            } else {
                resultBuilders = new Dictionary<MVValue, MVSequenceBuilder>(builders.Count);
                foreach (MVValue key in builders.Keys) {
                    resultBuilders.Add(key, new MVSequenceBuilder(m_cfg));
                }
                Process(resultBuilders, lookup, 0, innerSeq, maxValues, false);
            }
            foreach (KeyValuePair<MVValue, MVSequenceBuilder> pair in resultBuilders) {
                MVValueSequence matchedSeq = pair.Value.Get();
                if (matchedSeq.GetCount() != 0) {
                    MVValueSequence remappedSeq = mms.ReverseLens(innerSeq, matchedSeq);
                    if (remappedSeq.GetCount() != 0) {
                        if (adjust != 0) {
                            remappedSeq = remappedSeq.Add(new MVInt64(adjust));
                        }
                        MVSequenceBuilder builder;
                        if (!builders.TryGetValue(pair.Key, out builder)) {
                            builder = new MVSequenceBuilder(m_cfg);
                            builders.Add(pair.Key, builder);
                        }
                        builder.Add(remappedSeq);
                    }
                }
            }
        } else if (seq is MVIdMap) {
            MVIdMap idMap = seq as MVIdMap;
            Process(builders, lookup, adjust, idMap.GetValueSequence(), maxValues, insertNewValues);
        } else if (seq is MVList) {
            MVList list = seq as MVList;
            // Each child starts at adjust plus the counts of the earlier children; e.g. adjust 10
            // with children of 3 and 5 values gives offsets 10 and 13.
            UInt64 adjustList = adjust;
            foreach (MVValueSequence subSeq in list.GetSequences()) {
                Process(builders, lookup, adjustList, subSeq, maxValues, insertNewValues);
                adjustList += subSeq.GetCount();
            }
        } else if (seq.IsConst()) {
            // A constant sequence falls into a single range, so all its positions are added at once.
            IntervalEntry entry;
            if (insertNewValues) {
                entry = lookup.LookupWithAdd(seq.GetValue(0));
            } else {
                entry = lookup.Lookup(seq.GetValue(0));
            }
            if (entry == null) {
                return;
            }
            MVValue rangeId = entry.rangeId;
            if (rangeId == null) {
                return;
            }
            MVSequenceBuilder builder;
            if (!builders.TryGetValue(rangeId, out builder)) {
                if (!insertNewValues) {
                    return;
                }
                builder = new MVSequenceBuilder(m_cfg);
                builders.Add(rangeId, builder);
            }
            // Positions adjust to adjust + count - 1 are added as one counter with step 1.
            builder.Add(new MVCounter(new MVInt64(adjust), MVInt64.One, seq.GetCount(), "", m_cfg));
        } else {
            if (!insertNewValues) {
                // MVCounter:  for searching, only add those ranges that intersect this counter
                MVCounter ctr = seq as MVCounter;
                // The arithmetic path needs a counter with more than 100 values per wanted range
                // and a value type that supports division; e.g. 3 ranges need over 300 values.
                // Other counters fall through to the scan below.
                if (ctr != null && (ulong)(builders.Count * 100L) < seq.GetCount() && ctr.GetStartValue().SupportsDivision()) {
                    MVValueSequence noRollover = ctr.GetSequenceWithoutRollover(0, ctr.GetCount());
                    if (!(noRollover is MVCounter)) {
                        Process(builders, lookup, adjust, noRollover, maxValues, insertNewValues);
                        return;
                    } else {
                        MVValue start = ctr.GetStartValue();
                        MVValue end = ctr.GetValue(ctr.GetCount() - 1);
                        MVValue abStep = ctr.GetStepValue();
                        Boolean flipped = false;
                        // A descending counter is treated as its ascending mirror (start and end
                        // swapped, step negated), and the index span is mirrored back before use.
                        if (end.LessThan(start)) {
                            start = end;
                            end = ctr.GetStartValue();
                            abStep = abStep.Negate(ctr.GetConfig().length);
                            flipped = true;
                        }
                        int firstRangeIdx, lastRangeIdx;
                        lookup.LookupValidRange(start, end, out firstRangeIdx, out lastRangeIdx);
                        for (int r = firstRangeIdx; r <= lastRangeIdx; r++) {
                            IntervalEntry range = lookup.Get(r);
                            // a and b are the first and last ascending indexes of values inside
                            // range. E.g. start 0, step 5, 100 values and range [12,30]: a = 12 /
                            // 5 = 2, but value 10 < 12, so a becomes 3 (value 15); b = 30 / 5 = 6
                            // (value 30); this gives positions adjust+3 to adjust+6.
                            UInt64 a = 0;
                            UInt64 b = ctr.GetCount() - 1;
                            if (start.LessThan(range.minRange)) {
                                a = range.minRange.Subtract(start, ctr.GetConfig().length).Divide(abStep);
                                if (abStep.Multiply(a, ctr.GetConfig().length).Add(start, ctr.GetConfig().length).LessThan(range.minRange)) {
                                    a++;
                                }
                            }
                            if (range.maxRange.LessThan(end)) {
                                b = range.maxRange.Subtract(start, ctr.GetConfig().length).Divide(abStep);
                            }
                            // a > b when the range sits between two counter values; e.g. [11,14]
                            // with step 5 gives a = 3 and b = 2, so nothing is added.
                            if (a <= b) {
                                // E.g. 100 values from 495 down by 5 with range [12,30] give
                                // ascending 3..6, which mirrors to 93..96 (values 30 down to 15).
                                if (flipped) {
                                    a = ctr.GetCount() - 1 - a;
                                    b = ctr.GetCount() - 1 - b;
                                    UInt64 aa = a;
                                    a = b;
                                    b = aa;
                                }
                                builders[range.rangeId].Add(new MVCounter(new MVInt64(adjust + a),
                                                                          MVInt64.One,
                                                                          b - a + 1,
                                                                          "",
                                                                          m_cfg));
                            }
                        }
                        return;
                    }
                }

                // For all other searching cases, only run through the values that are inside the total range (min of
                // mins to max of maxs) that we are looking for
                IntervalEntry fullRange = lookup.GetFullRange();
                // The scan starts at the index that GetCountBeforeValueRange returns for the span
                // of all ranges, and curIdx is offset to match.
                UInt64 countBeforeRange = seq.GetCountBeforeValueRange(0,
                                                                       fullRange.minRange,
                                                                       fullRange.maxRange);
                if (countBeforeRange < seq.GetCount()) {
                    MVValueSequenceEnumerator subSetEnum = seq.GetSubsetEnumerator(
                        countBeforeRange,
                        seq.GetCount() - countBeforeRange);
                    UInt64 curIdx = adjust + countBeforeRange;
                    MVValue lastValue = null;
                    IntervalEntry cachedEntry = null;
                    MVSequenceBuilder cachedBuilder = null;
                    // A value equal to the previous one reuses the previous decision, and a value
                    // still inside cachedEntry skips the binary search.
                    while (subSetEnum.MoveNext()) {
                        MVValue val = subSetEnum.Current;
                        if (!val.Equals(lastValue)) {
                            if (cachedEntry == null || !cachedEntry.Contains(val)) {
                                IntervalEntry entry = lookup.Lookup(val);
                                // No range, a null id, or an id without a builder makes
                                // cachedBuilder null, so those positions are skipped; a found
                                // range is still cached so other values in it skip the search.
                                if (entry == null || entry.rangeId == null) {
                                    cachedBuilder = null;
                                } else {
                                    builders.TryGetValue(entry.rangeId, out cachedBuilder);
                                }
                                cachedEntry = entry;
                            }
                            lastValue = val;
                        }
                        if (cachedBuilder != null) {
                            cachedBuilder.Add(new MVInt64(curIdx), "");
                        }
                        curIdx++;
                    }
                }
                return;
            }

            // Common case:  convert all values to range indexes and add them to the builder
            MVValueSequenceEnumerator enumerator = seq.GetSubsetEnumerator(0, seq.GetCount());
            UInt64 curAdjust = adjust;
            MVValue last = null;
            IntervalEntry cachedEntry2 = null;
            MVSequenceBuilder cachedBuilder2 = null;
            while (enumerator.MoveNext()) {
                MVValue val = enumerator.Current;
                if (!val.Equals(last)) {
                    if (cachedEntry2 == null || !cachedEntry2.Contains(val)) {
                        IntervalEntry entry = lookup.LookupWithAdd(val);
                        if (entry == null || entry.rangeId == null) {
                            cachedBuilder2 = null;
                        } else if (!builders.TryGetValue(entry.rangeId, out cachedBuilder2)) {
                            // E.g. with maxValues 2, the first value mapping to a third id throws,
                            // and the classifier GetIndex returns null.
                            if (builders.Count >= maxValues) {
                                throw new TooManyKeysException();
                            }
                            cachedBuilder2 = new MVSequenceBuilder(m_cfg);
                            builders.Add(entry.rangeId, cachedBuilder2);
                        }
                        cachedEntry2 = entry;
                    }
                    last = val;
                }
                // Skipped positions still advance curAdjust, so later positions stay aligned.
                if (cachedBuilder2 != null) {
                    cachedBuilder2.Add(new MVInt64(curAdjust), "");
                }
                curAdjust++;
            }
        }
    }
}
}//namespace
