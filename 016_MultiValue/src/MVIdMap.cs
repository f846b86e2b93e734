/*
 * MVIdMap pairs an id sequence with a value sequence of equal length, so that position i in one
 * belongs to position i in the other. Value queries such as range counts, min/max, sorting and
 * range equality go to the value half, and id-run queries go to the id half. Cuts, reversal and
 * type conversion apply the same operation to both halves and wrap the results in a new map, so
 * they stay aligned. Arithmetic changes only the values and reuses the existing id half.
 * GenerateIdSequence and RemoveIds drive private visitors through the shared traversal to rebuild
 * the ids or to strip them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/*
 * MVIdMap: MultiValue Sequence of Values tagged with Ids.
 */

namespace MultiValue
{
    /// <summary>
    /// Invariant: m_ids and m_values hold the same count. The constructor enforces this, and every
    /// method that builds a new map goes through that constructor.
    /// </summary>
    public class MVIdMap : MVValueSequence
    {
        /// <summary>
        /// Enumerates the range [start, start+count) by advancing an id enumerator and a value
        /// enumerator together, step for step.
        /// </summary>
        public class MVIdMapEnumerator : MVValueSequenceEnumerator
        {
            private MVIdMap idmap;
            /// <summary>
            /// First index of the range. It is passed to both inner subset enumerators when they
            /// are created.
            /// </summary>
            private ulong start;
            /// <summary>
            /// Elements still to yield. Enumeration ends when this reaches zero; the inner
            /// enumerators' MoveNext results are not consulted.
            /// </summary>
            private ulong remaining;
            // Not instantiated until first MoveNext
            private MVValueSequenceEnumerator idEnum;
            /// <summary>
            /// Created together with idEnum on the first MoveNext that has elements left. With
            /// count 0, neither inner enumerator is ever built.
            /// </summary>
            private MVValueSequenceEnumerator valEnum;

            /// <summary>
            /// Only stores the range and does not check it against the map's count.
            /// </summary>
            public MVIdMapEnumerator(MVIdMap idmap, ulong startIdx, ulong count)
            {
                this.idmap = idmap;
                this.idEnum = null;
                this.valEnum = null;
                start = startIdx;
                remaining = count;
            }

            /// <summary>
            /// Example: start=5 and count=2 create subset enumerators over positions 5 and 6. Two
            /// calls return true and the third returns false.
            /// </summary>
            public bool MoveNext()
            {
                if (remaining == 0)
                {
                    return false;
                }
                if (idEnum == null)
                {
                    idEnum = idmap.m_ids.GetSubsetEnumerator(start, remaining);
                    valEnum = idmap.m_values.GetSubsetEnumerator(start, remaining);
                }
                idEnum.MoveNext();
                valEnum.MoveNext();
                remaining -= 1;
                return true;
            }

            public MVValue Current
            {
                get
                {
                    // Reading Current before the first successful MoveNext dereferences a null
                    // valEnum.
                    return (valEnum.Current);
                }
            }

            // Get TrafficId directly.
            // This makes sure that we don't return non-unique id.
            public string TrafficId
            {
                get
                {
                    // The id comes from the id half's enumerator, which was advanced in step with
                    // the value enumerator.
                    return (idEnum.TrafficId);
                }
            }
        }

        #region Constructor and Core Evaluation
        /// <summary>
        /// Supplies ids and id runs. Its values are never returned by GetValue.
        /// </summary>
        private readonly MVValueSequence m_ids;

        /// <summary>
        /// Supplies values, count and config for the whole map.
        /// </summary>
        private readonly MVValueSequence m_values;

        public MVIdMap(MVValueSequence ids, MVValueSequence values)
        {
            // A null argument fails here with a NullReferenceException before the count check
            // runs.
            if (ids.GetCount() != values.GetCount())
            {
                throw new Exception("Id Multivalue and Value multivalue must have the same length");
            }
            this.m_ids = ids;
            this.m_values = values;
        }

        public MVValueSequence GetIdSequence()
        {
            return m_ids;
        }

        public MVValueSequence GetValueSequence()
        {
            return m_values;
        }

        public MVValue GetValue(ulong index)
        {
            return m_values.GetValue(index);
        }

        public string GetId(ulong index)
        {
            return m_ids.GetId(index);
        }

        public ulong GetCount()
        {
            // Equals the id count because of the constructor's invariant.
            return m_values.GetCount();
        }

        public MVValueSequenceEnumerator GetSubsetEnumerator(ulong start, ulong count)
        {
            return new MVIdMapEnumerator(this, start, count);
        }

        public string ToString(MVValueFormat format)
        {
            // The format argument is ignored, and the parameterless ToString is used instead.
            return ToString();
        }

        public void GenerateXML(MVXmlWriter xw, MVXmlSerializationOptions opts)
        {
            // Produces idmap, containing an ids element and then a values element, each holding
            // its half's own XML.
            xw.WriteStartElement("idmap");
            xw.WriteStartElement("ids");
            m_ids.GenerateXML(xw, opts);
            xw.WriteEndElement();
            xw.WriteStartElement("values");
            m_values.GenerateXML(xw, opts);
            xw.WriteEndElement();
            xw.WriteEndElement();
        }

        public ulong GetCountBeforeNextId(ulong start)
        {
            return m_ids.GetCountBeforeNextId(start);
        }

        public ulong GetCountBeforeValueRange(ulong start, MVValue low, MVValue high)
        {
            return m_values.GetCountBeforeValueRange(start, low, high);
        }

        public ulong GetCountInValueRange(ulong start, MVValue low, MVValue high)
        {
            return m_values.GetCountInValueRange(start, low, high);
        }

        public MVConfig GetConfig()
        {
            return m_values.GetConfig();
        }

        public MVValueSequence RemapIds(RemapIdsDelegate remapDel)
        {
            // Only the ids are rewritten; the same value sequence object is shared with the new
            // map.
            return new MVIdMap(m_ids.RemapIds(remapDel), m_values);
        }

        // Algorithm "remaps" ids into values, eliminating identifier links
        public MVValueSequence RemapIdToValue(RemapIdToValueDelegate remapDel, MVConfig newConfig)
        {
            // Simply-minded implementation of remapping
            MVListBuilder builder = new MVListBuilder();
            // Walks the map one run of equal ids at a time. Example: ids A,A,A,B,B gives a run of
            // 3 at start 0 and a run of 2 at start 3, and then the loop ends at count 5.
            ulong start = 0;
            ulong count = GetCount();
            Hashtable alreadyMapped = new Hashtable();

            while (start < count)
            {
                // Needs a positive run length; a zero would leave start where it is and the loop
                // would never advance.
                ulong subseqLength = m_ids.GetCountBeforeNextId(start);
                var trafficId = m_ids.GetId(start);

                MVValue counterValue;

                // Caches the delegate's result per id, null results included, so the delegate is
                // called once per distinct id even if the id comes back in later runs.
                if (alreadyMapped.ContainsKey(trafficId))
                {
                    counterValue = alreadyMapped[trafficId] as MVValue;
                }
                else
                {
                    counterValue = remapDel.Invoke(trafficId);
                    alreadyMapped.Add(trafficId, counterValue);
                }

                // A null mapping keeps the original slice, with its ids and values, in place of a
                // counter.
                if (counterValue == null)
                {
                    var idCountStream = this.Limit(start, subseqLength);
                    builder.Add(idCountStream);
                }
                else
                {
                    // A zero step makes the counter repeat counterValue subseqLength times, tagged
                    // with the run's id and using newConfig.
                    MVValue ctrStep = counterValue.GetZero();
                    builder.Add(new MVCounter(counterValue, ctrStep, subseqLength, true, trafficId, newConfig));
                }

                start += subseqLength;
            }

            // The runs are joined into one sequence by the list builder and then passed through
            // the optimizer.
            return MVSequenceOptimizer.Optimize(builder.GetSingle(), false);
        }

        public MVValueSequence RemapIdToValue2(RemapIdToValueDelegate remapDel, MVConfig newConfig)
        {
            // Works on the id half alone, so this map's values play no part in the result.
            return m_ids.RemapIdToValue2(remapDel, newConfig);
        }

        // Top-down recursion
        // Returns a new MVSequence interface object,
        // or this, if there are no changes
        public MVValueSequence RemapSequences(RemapSequencesDelegate remapDel)
        {
            // The delegate always receives a newly built MVIdMap made from the remapped halves,
            // even when neither half changed.
            return remapDel(
                new MVIdMap(
                this.m_ids.RemapSequences(remapDel),
                this.m_values.RemapSequences(remapDel)
                )
                );
        }

        // Top-down recursion
        // Returns a new MVSequence interface object,
        // or this, if there are no changes
        public MVValueSequence RemapSequences(MVRemapSequencesVisitor visitor)
        {
            // The shared traversal runs Premap, then descends into the id half and the value half,
            // and then runs Postmap.
            return MVInternalUtils_Visitor.ProcessVisitor(this, visitor);
        }

        public MVValueSequence NormalizeSequence()
        {
            // Inside the id half, any nested map is reduced to its ids; inside the value half, any
            // nested map is reduced to its values. Reference comparison then decides whether this
            // map can be returned unchanged.
            MVValueSequence procIds = m_ids.RemapSequences(zapVals).NormalizeSequence();
            MVValueSequence procValues = m_values.RemapSequences(zapIds).NormalizeSequence();
            if (procValues != m_values || procIds != m_ids)
                return new MVIdMap(procIds, procValues);
            else
                return this;
        }

        /// <summary>
        /// Unwraps a single level only, returning the nested map's value sequence as it is.
        /// </summary>
        private MVValueSequence zapIds(MVValueSequence oldSeq)
        {
            if (oldSeq is MVIdMap)
            {
                return (oldSeq as MVIdMap).m_values;
            }
            else
            {
                return oldSeq;
            }
        }

        /// <summary>
        /// Mirror of zapIds: keeps only the id half of a nested map.
        /// </summary>
        private MVValueSequence zapVals(MVValueSequence oldSeq)
        {
            if (oldSeq is MVIdMap)
            {
                return (oldSeq as MVIdMap).m_ids;
            }
            else
            {
                return oldSeq;
            }
        }

        public MVValueSequence LimitToTop(ulong count)
        {
            // Cutting both halves with the same argument keeps their counts equal, so the
            // constructor's check passes.
            return new MVIdMap(m_ids.LimitToTop(count), m_values.LimitToTop(count));
        }

        public MVValueSequence LimitToBottom(ulong start)
        {
            return new MVIdMap(m_ids.LimitToBottom(start), m_values.LimitToBottom(start));
        }

        public MVValueSequence Limit(ulong start, ulong count)
        {
            return new MVIdMap(m_ids.Limit(start, count), m_values.Limit(start, count));
        }

        public ulong GetCountBeforeNextMVType(ulong start)
        {
            // Type boundaries are taken from the values only.
            return m_values.GetCountBeforeNextMVType(start);
        }
        #endregion

        /// <summary>
        /// Shares state between ConvertIdToValue and the visitor callbacks. Ids must be numbered
        /// first, because Postmap maps those numbers back through m_orderedIds.
        /// </summary>
        private class IdRemapper : MVRemapSequencesVisitor
        {
            /// <summary>
            /// Maps an id to its number; m_orderedIds maps a number back to its id by list
            /// position.
            /// </summary>
            System.Collections.Generic.Dictionary<string, MVValue> m_ids;
            System.Collections.Generic.List<string> m_orderedIds;
            /// <summary>
            /// Zero of the first value's type, used as both start and step in every counter built
            /// by GenCounter.
            /// </summary>
            MVValue m_zero;
            MVConfig m_cfg;
            /// <summary>
            /// Set to true before each child is visited and cleared when the parent is an MVNest,
            /// which stops descent below nests.
            /// </summary>
            bool m_enter;

            public IdRemapper(MVValueSequence origSeq)
                : base()
            {
                m_ids = new System.Collections.Generic.Dictionary<string, MVValue>();
                m_orderedIds = new System.Collections.Generic.List<string>();
                // Reads element 0, so origSeq must not be empty.
                m_zero = origSeq.GetValue(0).GetZero();
                m_cfg = origSeq.GetConfig();
            }

            /// <summary>
            /// Numbers ids in first-seen order. Example: x, y, x gives 0, 1, 0, and m_orderedIds
            /// becomes [x, y]; a repeated id gets the same MVInt32 object back.
            /// </summary>
            public MVValue ConvertIdToValue(string id)
            {
                MVValue value;

                if (!m_ids.TryGetValue(id, out value))
                {
                    value = new MVInt32((uint)m_ids.Count);

                    m_ids.Add(id, value);
                    m_orderedIds.Add(id);
                }

                return value;
            }

            public override MVValueSequence Premap(MVValueSequence seq)
            {
                // if it is part of a mesh
                // or a idmap
                // Return the value
                while ((seq as MVIdMap) != null)
                    seq = (seq as MVIdMap).GetValueSequence();

                // Every MVIdMap layer is peeled down to its values, so the traversal never visits
                // a map's id half.
                return seq;
            }

            public override void DescentInfo_Reset()
            {
                m_enter = true;
            }

            public override void DescentInfo_Parent(MVValueSequence parentSeq)
            {
                // If parent is nest, do not enter
                // Special case that is required until
                // id isn't in it by default
                if (parentSeq as MVNest != null)
                    m_enter = false;
            }

            public override bool ShouldDescend()
            {
                return m_enter;
            }

            /// <summary>
            /// An all-zero counter: only the id it carries and its length matter in the output.
            /// </summary>
            private MVValueSequence GenCounter(string id, ulong count)
            {
                return new MVCounter(m_zero, m_zero, count, id, m_cfg);
            }

            public override MVValueSequence Postmap(MVValueSequence seq)
            {
                // We only have to worry about an array of identifiers.

                // otherwise, do nothing
                if (!(seq is MVArray) && !(seq is MVCounter) && !(seq is MVNest)) 
                {
                    // Only arrays, counters and nests are treated as holding id numbers; any other
                    // sequence passes through unchanged.
                    return seq;
                }

                // seq is an array of identifiers.
                // rebuild it to be an array of identifiers organized sequentially to ascending array indices.
                if (seq.IsConst())   // Const implies no split, at most one.
                {
                    // Example: a constant 1 of length 4 with m_orderedIds [x, y] becomes one zero
                    // counter of length 4 tagged y. A number past the end yields an empty id.
                    int arrayIndex = (int)(seq.GetValue(0) as MVInt32).GetAsUInt();

                    if (arrayIndex >= m_orderedIds.Count)
                    {
                        return GenCounter("", seq.GetCount());
                    }
                    else
                    {
                        return GenCounter(m_orderedIds[arrayIndex], seq.GetCount());
                    }
                }
                else
                {
                    // A non-constant piece becomes one single-element counter per element. For
                    // example, 0,1,0 yields counters tagged x, y, x, which the builder joins.
                    var e = seq.GetSubsetEnumerator(0, seq.GetCount());
                    MVListBuilder b = new MVListBuilder();

                    while (e.MoveNext())
                    {
                        int arrayIndex = (int)(e.Current as MVInt32).GetAsUInt();
                        if (arrayIndex >= m_orderedIds.Count)
                        {
                            b.Add(GenCounter("", 1));
                        }
                        else
                        {
                            b.Add(GenCounter(m_orderedIds[arrayIndex], 1));
                        }
                    }

                    return b.GetSingle();
                }

            }
        }

        public static MVValueSequence GenerateIdSequence(MVValueSequence seq)
        {
            // Must be built from seq before RemapIdToValue2 runs, since its zero and config come
            // from seq's first value.
            var idremapper = new IdRemapper(seq);

            // Algorithm should map the and separate each of the ids into its own counter value.
            MVValueSequence values = seq.RemapIdToValue2(idremapper.ConvertIdToValue, new MVConfig(MVValueFormat.kDecimal, 32));
            // The optimizer runs between numbering and rebuilding, so Postmap sees the optimized
            // structure, and each constant piece becomes a single counter.
            values = MVSequenceOptimizer.Optimize(values);

            // The same IdRemapper, now holding the id numbering, converts the numbers back into
            // id-tagged zero counters.
            return values.RemapSequences(idremapper);
        }

        /// <summary>
        /// Visitor that strips ids by unwrapping maps and clearing the ids carried by counters,
        /// arrays and nests.
        /// </summary>
        private class IdRemover : MVRemapSequencesVisitor
        {
            public IdRemover() {}
            
            // Since we know that all of the seqs under values will be converted anyway,
            // we can eliminate that traversal.
            public override MVValueSequence Premap(MVValueSequence seq)
            {
                // if it is part of a mesh
                // or a idmap
                // Return the value
                while ((seq as MVIdMap) != null)
                    seq = (seq as MVIdMap).GetValueSequence();

                // MVArrayStr profiles memory advantange over MVStrFormat
                if(seq is MVStrFormat)
                {
                    // The MVStrFormat is replaced by its first value repeated GetCount times, with
                    // a zero step and an empty id.
                    var val = seq.GetValue(0);
                    return new MVCounter(val, val.GetZero(), seq.GetCount(), "", seq.GetConfig());
                }

                return seq;
            }

            /// <summary>
            /// Delegate that maps every id to the empty string.
            /// </summary>
            private string ReturnEmpty(string old)
            {
                return "";
            }

            public override MVValueSequence Postmap(MVValueSequence seq)
            {
                // Counters and arrays keep their values and get every id set to the empty string.
                if (seq is MVCounter || seq is MVArray) // Arrays are common and restoring identifiers to them is not terribly expensive
                    return seq.RemapIds(ReturnEmpty);
                else if (seq is MVNest)
                {
                    var nest = seq as MVNest;
                    // A nest whose GetIdsFrom is not -1 is rebuilt from the same children with the
                    // one-argument constructor; any other nest is returned as it is.
                    if (nest.GetIdsFrom() != -1)
                    {
                        return new MVNest(nest.GetSequences());
                    }
                    else
                    {
                        return nest;
                    }
                }
                else
                    return seq;    // This may be too brutal.  We aren't yet sure how it should interact with Concat or limit.
            }
        }

        public static MVValueSequence RemoveIds(MVValueSequence seq)
        {
            // MVRandom and MVRandomNoDups skip the visitor and have their ids cleared directly
            // with RemapIds.
            if (seq is MVRandomNoDups || seq is MVRandom)
            {
                return seq.RemapIds(id => { return ""; });
            }
            else
            {
                return seq.RemapSequences(new IdRemover());
            }
        }

        #region Math Primitives (written using other methods)
        public void GetMinMaxValue(ulong start, ulong count, out MVValue min, out MVValue max)
        {
            // Min and max are computed over the values only.
            m_values.GetMinMaxValue(start, count, out min, out max);
        }

        public int GetLowBitOfVariance(ulong start, ulong count)
        {
            return m_values.GetLowBitOfVariance(start, count);
        }
        #endregion

        #region Multivalue Primitives

        public bool RangeEquals(ulong myStart, MVValueSequence other, ulong otherStart, ulong count)
        {
            if (other as MVIdMap != null)
            {
                // One level of unwrapping lets a map be compared against another map's values, so
                // ids play no part in range equality.
                other = (other as MVIdMap).GetValueSequence();
            }
            return m_values.RangeEquals(myStart, other, otherStart, count);
        }

        // Virtual: a+0=a for any value
        public MVValueSequence Add(MVValue amount)
        {
            // The ids stay as they are, and the shifted values keep their pairing with them.
            return new MVIdMap(m_ids, m_values.Add(amount));
        }

        public MVValueSequence Multiply(ulong amount)
        {
            return new MVIdMap(m_ids, m_values.Multiply(amount));
        }

        // Virtual: a+b=b+a for any sequence
        public MVValueSequence Add(MVValueSequence other)
        {
            // AddSeq replaces any MVIdMap operand with its value sequence, so the sum carries no
            // MVIdMap wrapper from this map.
            return MVInternalUtils_AddSequence.AddSeq(this, other);
        }

        public bool IsConst()
        {
            // Checks values only; IsValueAndIdConst also checks the ids.
            return m_values.IsConst();
        }

        public bool IsValueAndIdConst()
        {
            // Example: with count 5, a first id run of 5 goes on to test the values, while a run
            // of 3 returns false.
            if (m_ids.GetCountBeforeNextId(0) < m_ids.GetCount())
            {
                return false;
            }
            return m_values.IsConst();
        }

        // Virtual: the unambiguous range of (a<=b)
        public bool IsNondecreasing(ulong start, ulong count)
        {
            return m_values.IsNondecreasing(start, count);
        }

        // Virtual: a.Equals(b)
        public override bool Equals(object obj)
        {
            return MVInternalUtils_Equality.Equals(this, obj);
        }
        public override int GetHashCode()
        {
            return MVInternalUtils_Equality.GetHashCode(this);
        }

        public MVValueSequence ReverseLens(MVValueSequence childSequence, MVValueSequence childIndexes)
        {
            // The map does not reorder its elements, so child indexes already are indexes into the
            // map and are returned unchanged.
            return childIndexes;
        }

        public MVValueSequence CreateSortedIndex(ulong start, ulong count)
        {
            // Sorting uses the values only, and the returned index refers to positions in the map.
            return m_values.CreateSortedIndex(start, count);
        }

        public MVValueSequence CreateSortedIndexWithDupStatus(ulong start, ulong count, out MVValueSequence dupStatus)
        {
            return m_values.CreateSortedIndexWithDupStatus(start, count, out dupStatus);
        }

        public MVValueSequence ExtractValues(MVValueSequence indexes)
        {
            return MVInternalUtils_ExtractValues.ExtractValues(this, indexes);
        }

        public MVValueSequence ReverseOrder()
        {
            // Both halves are reversed, so each id stays paired with its value.
            return new MVIdMap(this.m_ids.ReverseOrder(), this.m_values.ReverseOrder());
        }

        // Nots each value contained in the sequence with respect to other
        public MVValueSequence LogicalNot(MVValue other)
        {
            // Only the values are changed; the id half object is reused.
            return new MVIdMap(this.m_ids, this.m_values.LogicalNot(other));

        }
        #endregion

        #region MVValueSequence Multivalue Primitives
        public MVValueSequence ConvertValueType(ValueTypeConvertDelegate convertDel, MVConfig newConfig)
        {
            // newConfig is applied to the id half as well as to the value half.
            return new MVIdMap(m_ids.ConvertValueType(convertDel, newConfig),
                m_values.ConvertValueType(convertDel, newConfig));
        }

        /* Binary search subroutine.
         * Operates on a list of monotone nondecreasing values that contains all the current bit prefixes being considered
         * Finds (in O(log n) time) the subseqence of matching values (that share that prefix).
         * Note the the subsequence is not necessarilyexclusive -- there can be duplicate numbers that share the prefix.
         */
        public bool BinarySearchValueRange(MVValue searchLow, MVValue searchHigh, ulong searchStart, ulong searchCount, out ulong matchStart, out ulong matchCount)
        {
            // Searches the values only; they must be nondecreasing over the searched range.
            return m_values.BinarySearchValueRange(searchLow, searchHigh, searchStart, searchCount, out matchStart, out matchCount);
        }

        // Negates All values in the MVIdMap
        public MVValueSequence Negate()
        {
            // Negation changes only the values.
            return new MVIdMap(this.m_ids, this.m_values.Negate());
        }

        // Subtracts other from each value in the MVIdMap
        public MVValueSequence Subtract(MVValueSequence other)
        {
            // other is negated and then added through AddSeq, so, as with Add, the result drops
            // this map's ids.
            return MVInternalUtils_AddSequence.SubtractSeq(this, other);
        }
        #endregion
    }
}
