/*
 * Presents a base value sequence as a longer virtual sequence without storing the expanded values.
 * Each base element is repeated a fixed number of times in a row (the count between steps, or
 * cbs), and the expanded pattern cycles until a stated total length is reached. Mesh index i reads
 * base element (i / cbs) % baseCount, so reads, enumeration, searches, range queries and
 * comparisons become calls on the base over base positions, split where the pattern wraps from the
 * last base element back to the first. Element-wise transforms rebuild a mesh around the
 * transformed base. Slicing, reversal and the sorted-index builders assemble results from smaller
 * meshes, counters and nests.
 */
using System;

namespace MultiValue
{
    public class MVMeshedSequence : MVValueSequence
    {
        /// <summary>
        /// Base sequence whose elements are repeated and cycled; every value and id read goes
        /// through it.
        /// </summary>
        readonly MVValueSequence m_seq;
        /// <summary>
        /// Number of consecutive mesh positions that show the same base element; the constructor
        /// never leaves it at zero, so divisions by it do not hit zero.
        /// </summary>
        readonly ulong m_countBetweenSteps;
        /// <summary>
        /// Length of the whole mesh; it can end partway through a run or partway through a pass
        /// over the base.
        /// </summary>
        readonly ulong m_totalCount;

        /// <summary>
        /// Internal constructor -- do not use.
        /// </summary>
        /// <param name="seq">The sequence that forms the base of this mesh</param>
        /// <param name="cbs">Count-Between-Steps. This is the distance between repetitions of each element of the mesh. This must be nonzero.</param>
        /// <param name="tc">Total Count. This is the total length of the entire mesh.</param>
        public MVMeshedSequence(MVValueSequence seq, ulong cbs, ulong tc)
        {
            m_seq = seq;
            m_countBetweenSteps = cbs;
            // With an empty base the total stays at its default of zero, so the mesh is empty
            // whatever tc says.
            if (m_seq.GetCount() > 0)
                m_totalCount = tc;
            // A zero step count is replaced by 1 so the index arithmetic never divides by zero,
            // and the mesh is made empty in that case.
            if (m_countBetweenSteps == 0)
            {
                m_countBetweenSteps = 1;
                m_totalCount = 0;
            }
        }

        /// <summary>
        /// Provides a full mesh of 'seq' to the existing MVSequence.
        /// </summary>
        /// <param name="countBetweenSteps">The mesh will be formed by this number of repetitions for each value of 'this'</param>
        /// <param name="repeatCount">The number of times the entire mesh should be repeated.</param>
        public static MVValueSequence AddFullMesh(MVValueSequence seq, ulong countBetweenSteps, ulong repeatCount)
        {
            // Length is one full pass (base count times cbs) times repeatCount; e.g. 3 elements,
            // cbs 2, repeat 4 gives 24.
            return new MVMeshedSequence(seq, countBetweenSteps, seq.GetCount() * countBetweenSteps * repeatCount);
        }

        /// <summary>
        /// Provides a 'one-to-one' mesh of 'seq' to the existing MVSequence.
        /// </summary>
        /// <param name="totalCount">The length of the new sequence.</param>
        public static MVValueSequence AddOTOMesh(MVValueSequence seq, ulong totalCount)
        {
            // Step 1 means each position takes the next base element, cycling back to the start;
            // totalCount may cut the base short or run past it.
            return new MVMeshedSequence(seq, 1, totalCount);
        }

        /// <summary>
        /// Repeats the sequence.
        /// </summary>
        /// <param name="repeatCount">The number of times the sequence should be repeated.</param>
        public static MVValueSequence AddRepeat(MVValueSequence seq, ulong repeatCount)
        {
            // One position per element and a total of whole passes; e.g. 4 elements repeated 3
            // times gives 12.
            return new MVMeshedSequence(seq, 1, seq.GetCount() * repeatCount);
        }

        /// <summary>
        /// Repeats every element of the sequence.
        /// </summary>
        /// <param name="countBetweenSteps">The number of times each element should be repeated.</param>
        public static MVValueSequence AddCBS(MVValueSequence seq, ulong countBetweenSteps)
        {
            // Exactly one pass, in which each element is stretched to countBetweenSteps copies.
            return new MVMeshedSequence(seq, countBetweenSteps, seq.GetCount() * countBetweenSteps);
        }

        /// <summary>
        /// Example: cbs 3 over a 4-element base, mesh index 14 gives 14 / 3 = 4, then 4 % 4 = 0, so
        /// base element 0. Requires a non-empty base because of the modulo.
        /// </summary>
        ulong TranslateIndex(ulong index)
        {
            // takes an index in the mesh to an index in the base sequence
            // it's something like (index / countBetweenSteps) % this.count
            index /= m_countBetweenSteps;
            index %= m_seq.GetCount();
            return index;
        }

        public MVValue GetValue(ulong index)
        {
            // Values and ids both come from the base element at the translated position, so the
            // mesh holds no data of its own.
            ulong innerIndex = TranslateIndex(index);
            return m_seq.GetValue(innerIndex);
        }

        public string GetId(ulong index)
        {
            ulong innerIndex = TranslateIndex(index);
            return m_seq.GetId(innerIndex);
        }

        public ulong GetCount()
        {
            return m_totalCount;
        }

        public ulong GetCBS()
        {
            return m_countBetweenSteps;
        }

        public MVValueSequence GetInnerSequence()
        {
            return m_seq;
        }

        public MVConfig GetConfig()
        {
            return m_seq.GetConfig();
        }

        /// <summary>
        /// Streams a window of the mesh by advancing an enumerator over the base only when a run of
        /// cbs copies is used up, instead of translating every index.
        /// </summary>
        public class MVMeshedSequenceEnumerator : MVValueSequenceEnumerator
        {
            private MVMeshedSequence ms;
            private ulong start;
            private ulong remaining;

            /// <summary>
            /// Copies of the current base value still to be returned after the one just produced; 0
            /// means the next call moves to the next base element.
            /// </summary>
            private ulong remCBS;
            /// <summary>
            /// Base enumerator, created on the first MoveNext so that an empty window never touches
            /// the base.
            /// </summary>
            private MVValueSequenceEnumerator seqEnum;

            public MVMeshedSequenceEnumerator(MVMeshedSequence meshedSeq, ulong startIdx, ulong count)
            {
                ms = meshedSeq;
                seqEnum = null;
                start = startIdx;
                remaining = count;
            }

            public bool MoveNext()
            {
                // The window length, not the base, ends enumeration; the base is cycled as often
                // as needed.
                if (remaining == 0)
                    return false;
                if (seqEnum == null)
                {
                    // On the first call, position the base enumerator at the element under start,
                    // running to the base's end, and work out how many copies are left from
                    // start's offset in its run. Example: cbs 3, start 4 gives base element 1 and
                    // 3 - 1 = 2 copies, the first of which is returned now.
                    ulong translatedIndex = ms.TranslateIndex(start);
                    seqEnum = ms.m_seq.GetSubsetEnumerator(translatedIndex, ms.m_seq.GetCount() - translatedIndex);
                    remCBS = ms.m_countBetweenSteps - start % ms.m_countBetweenSteps;
                    seqEnum.MoveNext();
                }
                else if (remCBS == 0)
                {
                    // Run finished: step the base. When the base is exhausted the mesh wraps, so a
                    // fresh enumerator over the whole base starts again at element 0.
                    if (!seqEnum.MoveNext())
                    {
                        seqEnum = ms.m_seq.GetSubsetEnumerator(0, ms.m_seq.GetCount());
                        seqEnum.MoveNext();
                    }
                    remCBS = ms.m_countBetweenSteps;
                }
                // Count the copy returned by this call.
                remCBS--;
                remaining--;
                return true;
            }

            /// <summary>
            /// Current and TrafficId are read from the base enumerator, which stays on one element
            /// for a whole run.
            /// </summary>
            public MVValue Current { get { return seqEnum.Current; } }

            public string TrafficId { get { return seqEnum.TrafficId; } }
        }

        /// <summary>
        /// Exposes a GetEnumerator method so the enumerator can be used directly in a foreach loop,
        /// which only needs that method pattern.
        /// </summary>
        public class MVMeshedSequenceEnumeratorWrapper
        {
            MVMeshedSequenceEnumerator e;
            public MVMeshedSequenceEnumeratorWrapper(MVMeshedSequenceEnumerator e)
            {
                this.e = e;
            }

            public MVMeshedSequenceEnumerator GetEnumerator()
            {
                return e;
            }
        }

        /// <summary>
        /// The EnumerateSubset overloads are the foreach-ready forms of GetSubsetEnumerator; the
        /// one-argument forms run from startingIndex to the end of the mesh.
        /// </summary>
        public MVMeshedSequenceEnumeratorWrapper EnumerateSubset(ulong startingIndex, ulong count)
        {
            return new MVMeshedSequenceEnumeratorWrapper(new MVMeshedSequenceEnumerator(this, startingIndex, count));
        }

        public MVValueSequenceEnumerator GetSubsetEnumerator(ulong startingIndex, ulong count)
        {
            return new MVMeshedSequenceEnumerator(this, startingIndex, count);
        }

        public MVMeshedSequenceEnumeratorWrapper EnumerateSubset(ulong startingIndex)
        {
            return new MVMeshedSequenceEnumeratorWrapper(new MVMeshedSequenceEnumerator(this, startingIndex, GetCount() - startingIndex));
        }

        public MVValueSequenceEnumerator GetSubsetEnumerator(ulong startingIndex)
        {
            return new MVMeshedSequenceEnumerator(this, startingIndex, GetCount() - startingIndex);
        }

        /// <summary>
        /// The text nests the base's own text, so a mesh of a mesh prints nested brackets.
        /// </summary>
        public string ToString(MVValueFormat format)
        {
            return "[Mesh: countBetweenSteps = " + m_countBetweenSteps + ", totalCount = " + m_totalCount + ", " + m_seq.ToString(format) + "]";
        }

        public override string ToString()
        {
            return ToString(MVValueFormat.kDebug);
        }

        /// <summary>
        /// Writes a mesh element with cbs and totalCount as attributes and the base sequence's XML
        /// inside it.
        /// </summary>
        public void GenerateXML(MVXmlWriter xw, MVXmlSerializationOptions opts)
        {
            xw.WriteStartElement("mesh");
            xw.WriteAttributeString("countBetweenSteps", m_countBetweenSteps.ToString());
            xw.WriteAttributeString("totalCount", m_totalCount.ToString());
            m_seq.GenerateXML(xw, opts);
            xw.WriteEndElement();
        }

        public MVValueSequence RemapIds(RemapIdsDelegate remapDel)
        {
            // When the base comes back as the same object, the mesh itself is returned, so
            // unchanged structures keep their identity.
            MVValueSequence newSeq = m_seq.RemapIds(remapDel);
            if (newSeq == m_seq)
                return this;
            return new MVMeshedSequence(newSeq, m_countBetweenSteps, m_totalCount);
        }

        public MVValueSequence RemapSequences(RemapSequencesDelegate remapDel)
        {
            // Remaps bottom-up: the base is remapped first. The delegate then sees this mesh, or a
            // rebuilt one if the base changed, and its result replaces the mesh.
            MVValueSequence newSeq = m_seq.RemapSequences(remapDel);

            if (newSeq == m_seq)
            {
                return remapDel(this);
            }
            else
            {
                MVValueSequence m = new MVMeshedSequence(newSeq, m_countBetweenSteps, m_totalCount);
                return remapDel(m);
            }
        }

        public MVValueSequence RemapSequences(MVRemapSequencesVisitor visitor)
        {
            return MVInternalUtils_Visitor.ProcessVisitor(this, visitor);
        }

        public MVValueSequence NormalizeSequence()
        {
            // Normalizes the base first, then drops mesh layers that change nothing, trims base
            // elements the mesh never reaches and folds a directly nested mesh into one layer
            // whose step count is the product of both.
            MVValueSequence n = m_seq.NormalizeSequence();

            // if it's constant, we can't do anything better --already normalized
            // n random goes to n (1 cbs is same as 1 of them). This catches any random subsequence.
            if (m_totalCount == 0 || (
                (1 == m_countBetweenSteps) &&
                (m_totalCount == n.GetCount())
               ))
                return n;

            // trim down subobjects that we don't reach.
            // e.g. sporadic(1,2,3) [mesh 4,0,0] -> sporadic(1)
            ulong myN = (m_totalCount + m_countBetweenSteps - 1) / m_countBetweenSteps;
            // myN counts the steps the mesh reaches (total divided by cbs, rounded up); base
            // elements past that are never shown. Example: cbs 4, total 10 reaches 3 steps, so a
            // longer base is cut to its first 3.
            if (myN < n.GetCount())
                n = n.LimitToTop(myN);

            // Reading an inner mesh at i / cbs gives o[(i / cbs / innerCbs) % oCount], the same as
            // one mesh with step cbs * innerCbs, if the outer index never wraps the inner mesh or
            // the inner mesh is whole passes of o.
            if (n is MVMeshedSequence)
            {
                MVMeshedSequence m = n as MVMeshedSequence;
                MVValueSequence o = m.m_seq;

                //[A 2, 0, 4][8 4, 0 9] -> [A 2, 0, 9]
                if (m_totalCount <= m.m_totalCount * m_countBetweenSteps)
                {
                    // Outer steps stay within the inner mesh's length. Example: outer cbs 2, total
                    // 8 over inner cbs 3, total 6 on a 2-element o: 8 <= 12 gives cbs 6, total 8;
                    // index 7 reads o[1] both ways.
                    return new MVMeshedSequence(o, m_countBetweenSteps * m.m_countBetweenSteps, m_totalCount);
                }
                // [A 3, 0, 2][41, 5, 4] -> [A 3, 0, 2][1 0, 1, 3]
                if (m.m_totalCount % (o.GetCount() * m.m_countBetweenSteps) == 0)
                {
                    // The inner total is a whole number of passes of o, so wrapping the inner mesh
                    // restarts o at element 0, just as the combined mesh does.
                    return new MVMeshedSequence(o, m_countBetweenSteps * m.m_countBetweenSteps, m_totalCount);
                }
            }
            // Returns this when normalization left the base untouched, keeping object identity.
            if (n == m_seq)
                return this;
            return new MVMeshedSequence(n, m_countBetweenSteps, m_totalCount);
        }

        public MVValueSequence LimitToTop(ulong count)
        {
            ulong seqCount = m_seq.GetCount();
            ulong totalSeqCount = seqCount * m_countBetweenSteps;

            // Fewer than one pass is kept, so the base is also cut to the steps touched, rounding
            // up for a partial last run. Example: 5 elements, cbs 3, count 7: the pass is 15 and 7
            // % 3 is 1, so 1 + 7 / 3 = 3 base elements.
            if (count < totalSeqCount)
            {
                MVValueSequence limitedMesh;
                if (count % m_countBetweenSteps == 0)
                    limitedMesh = m_seq.LimitToTop(count / m_countBetweenSteps);
                else
                    limitedMesh = m_seq.LimitToTop(1 + count / m_countBetweenSteps);
                return new MVMeshedSequence(limitedMesh, m_countBetweenSteps, count);
            }
            // At least one full pass: the base stays whole and only the total changes; count is
            // used as given, not compared with the current total.
            return new MVMeshedSequence(m_seq, m_countBetweenSteps, count);
        }

        public MVValueSequence LimitToBottom(ulong start)
        {
            ulong seqTotalCount = m_seq.GetCount() * m_countBetweenSteps;
            // Positions left after dropping start; taken before start is reduced, because it
            // depends on the real offset.
            ulong countAdjusted = m_totalCount - start;

            // The result is joined by the list builder from up to three meshes: the rest of a
            // partly used run, the rest of the current pass, then whole cycling passes.
            MVListBuilder lb = new MVListBuilder();
            // The mesh repeats every pass, so only start's offset within a pass decides which
            // values come next.
            start %= seqTotalCount;

            // start falls inside a run: the remaining copies of that base value become a
            // one-element array, keeping its id and this mesh's config.
            if (start % m_countBetweenSteps != 0)
            {
                ulong countRemLeft = m_countBetweenSteps - (start % m_countBetweenSteps);
                MVValueSequence leftSeq = new MVArray(new MVValue[] { m_seq.GetValue(start / m_countBetweenSteps) }, m_seq.GetId(start / m_countBetweenSteps), this.GetConfig());
                // If everything left fits in that run, one mesh of the single value is the whole
                // result; if nothing is left, the zero step count makes the constructor give an
                // empty mesh.
                if (countAdjusted <= countRemLeft)
                    return new MVMeshedSequence(leftSeq, countAdjusted, countAdjusted);

                lb.Add(new MVMeshedSequence(leftSeq, countRemLeft, countRemLeft));
                countAdjusted -= countRemLeft;

                // Move to the next run boundary, wrapping to 0 at the end of the pass.
                start += countRemLeft;
                if (start >= seqTotalCount)
                    start -= seqTotalCount;
            }

            // start now sits on a run boundary inside a pass: mesh the base tail from step start /
            // cbs until the pass ends or the count runs out.
            if (start != 0)
            {
                ulong countToEnd = seqTotalCount - start;
                MVValueSequence middleSeq = m_seq.LimitToBottom(start / m_countBetweenSteps);
                if (countAdjusted <= countToEnd)
                {
                    lb.Add(new MVMeshedSequence(middleSeq, m_countBetweenSteps, countAdjusted));
                    return lb.GetSingle();
                }
                lb.Add(new MVMeshedSequence(middleSeq, m_countBetweenSteps, countToEnd));
                countAdjusted -= countToEnd;
                start = 0;
            }

            // What remains begins at the top of a pass, so the original base and step count serve
            // with a shorter total. Example: base [a,b,c], cbs 2, total 14, start 3 gives one b,
            // then c twice, then this mesh with 8 positions: 1 + 2 + 8 = 11.
            lb.Add(new MVMeshedSequence(m_seq, m_countBetweenSteps, countAdjusted));
            return lb.GetSingle();
        }

        public MVValueSequence Limit(ulong start, ulong count)
        {
            // Drops start positions first, so count is measured from the new front.
            return LimitToBottom(start).LimitToTop(count);
        }

        ulong InternalSubSearch(ulong start, MVValue low, MVValue high, int mode, bool wraparound)
        {
            // Mode picks the base query: 0 and 1 are the value-range counts, 2 counts until the id
            // changes, 3 until the value type changes, all from base position start. The
            // value-range modes test each element alone, so a wrap needs no extra check.
            switch (mode)
            {
                case 0:
                    return m_seq.GetCountBeforeValueRange(start, low, high);
                case 1:
                    return m_seq.GetCountInValueRange(start, low, high);
                case 2:
                    // With wraparound the search restarts at base 0 after the last element; if the
                    // last and first ids differ, the run cannot cross the wrap, so the result is
                    // 0.
                    if (wraparound && m_seq.GetId(m_seq.GetCount() - 1) != m_seq.GetId(0))
                        return 0;
                    return m_seq.GetCountBeforeNextId(start);
                case 3:
                    // Same wrap check, for value types.
                    if (wraparound && m_seq.GetValue(m_seq.GetCount() - 1).GetValueType() != m_seq.GetValue(0).GetValueType())
                        return 0;
                    return m_seq.GetCountBeforeNextMVType(start);
            }
            throw new Exception("MVMeshedSequence: bad mode passed");
        }

        ulong InternalSearch(ulong start, MVValue low, MVValue high, int mode)
        {
            // resplit is the step (run) index of start; myStart is the base element shown there.
            ulong resplit = start / m_countBetweenSteps;
            ulong myStart = resplit % m_seq.GetCount();

            // crem is counted in base elements here and converted to mesh positions at the end.
            ulong crem = InternalSubSearch(myStart, low, high, mode, false);
            if (crem == 0)
                return 0;
            // The run reaches the last base element, so it may continue across the wrap to base 0.
            if (crem + myStart == m_seq.GetCount())
            {
                // if we match the tail of the meshed sequence, check to see if there is wraparound on the end.
                // We do not check the last element since it can be covered on wraparound as well.
                if (myStart == 0)
                    return m_totalCount - start;

                // myStart is after the end of the sequence, look at wraparound (split 0 - 4)
                ulong totalSplits = (m_totalCount + m_countBetweenSteps - 1) / m_countBetweenSteps;
                // totalSplits is the number of steps in the whole mesh and totalSplitsRem those in
                // its final partial pass. A step index in that final stretch means the mesh ends
                // before wrapping again, so the run lasts to the end.
                ulong totalSplitsRem = totalSplits % m_seq.GetCount();
                if (resplit >= totalSplits - totalSplitsRem)
                    return m_totalCount - start;

                // Search on from base 0 with the wrap checks; a full-base match means the run
                // never ends within the mesh.
                crem = InternalSubSearch(0, low, high, mode, true);
                if (crem == m_seq.GetCount())
                    return m_totalCount - start;
                // Add the elements from myStart to the end of the base to the count found after
                // the wrap.
                crem += m_seq.GetCount() - myStart;
            }
            // Convert steps to positions, minus the copies of the first run that lie before start.
            // Example: base [1,1,5], cbs 2, total 12, mode 1, range [1,1], start 3: step 1, crem
            // 1, so 2 * 1 - 1 = 1, since position 4 holds 5.
            crem = m_countBetweenSteps * crem - (start % m_countBetweenSteps);
            // Clamp to the end of the mesh, since the last pass may be partial.
            if (start + crem > m_totalCount)
                return m_totalCount - start;
            return crem;
        }

        public ulong GetCountBeforeValueRange(ulong start, MVValue low, MVValue high)
        {
            // The four public searches share InternalSearch and return counts in mesh positions
            // from start.
            return InternalSearch(start, low, high, 0);
        }

        public ulong GetCountInValueRange(ulong start, MVValue low, MVValue high)
        {
            return InternalSearch(start, low, high, 1);
        }

        public ulong GetCountBeforeNextId(ulong start)
        {
            return InternalSearch(start, null, null, 2);
        }

        public ulong GetCountBeforeNextMVType(ulong start)
        {
            return InternalSearch(start, null, null, 3);
        }

        public MVValueSequence RemapIdToValue(RemapIdToValueDelegate remapDel, MVConfig newConfig)
        {
            MVValueSequence newSeq = m_seq.RemapIdToValue(remapDel, newConfig);
            if (newSeq == m_seq)
                return this;
            return new MVMeshedSequence(newSeq, m_countBetweenSteps, m_totalCount);
        }

        public MVValueSequence RemapIdToValue2(RemapIdToValueDelegate remapDel, MVConfig newConfig)
        {
            MVValueSequence newSeq = m_seq.RemapIdToValue2(remapDel, newConfig);
            // Unlike RemapIdToValue, this always builds a new mesh, even when the base comes back
            // unchanged.
            return new MVMeshedSequence(newSeq, m_countBetweenSteps, m_totalCount);
        }

        private ulong TranslateCount(ulong start, ulong count)
        {
            // Gives the number of base steps touched by count positions from start: count plus
            // start's offset in its run, divided by cbs and rounded up. Example: cbs 3, start 4,
            // count 5 covers positions 4 to 8, so (5 + 1 + 2) / 3 = 2. The result can exceed the
            // base count when the range wraps.
            if (count == 0)
                return 0;
            count += start % m_countBetweenSteps;
            count += m_countBetweenSteps - 1;
            count /= m_countBetweenSteps;
            return count;
        }

        public void GetMinMaxValue(ulong start, ulong count, out MVValue min, out MVValue max)
        {
            ulong translatedStart = TranslateIndex(start);
            ulong translatedCount = TranslateCount(start, count);

            // The steps fit in one stretch of the base without wrapping, so the base answers
            // directly.
            if (translatedStart + translatedCount <= m_seq.GetCount())
            {
                m_seq.GetMinMaxValue(translatedStart, translatedCount, out min, out max);
                return;
            }

            // The steps cover every base element at least once, so the whole base's extremes
            // apply.
            if (translatedCount >= m_seq.GetCount())
            {
                m_seq.GetMinMaxValue(0, m_seq.GetCount(), out min, out max);
                return;
            }

            MVValue t_min, t_max, s_min, s_max;
            // The range wraps: take the extremes of the base tail from translatedStart and of the
            // head after the wrap, then combine them with LessThan.
            m_seq.GetMinMaxValue(translatedStart, m_seq.GetCount() - translatedStart, out t_min, out t_max);
            m_seq.GetMinMaxValue(0, translatedCount - (m_seq.GetCount() - translatedStart), out s_min, out s_max);

            max = (t_max.LessThan(s_max) ? s_max : t_max);
            min = (t_min.LessThan(s_min) ? t_min : s_min);
        }

        public int GetLowBitOfVariance(ulong start, ulong count)
        {
            ulong translatedStart = TranslateIndex(start);
            ulong translatedCount = TranslateCount(start, count);
            if (translatedStart + translatedCount <= m_seq.GetCount())
            {
                return m_seq.GetLowBitOfVariance(translatedStart, translatedCount);
            }
            // A wrapping range covers the whole base and also the step from the last base element
            // back to the first, so the low bit of their XOR is also weighed and the smaller bit
            // is returned.
            if (translatedCount > m_seq.GetCount())
            {
                int t_res = m_seq.GetLowBitOfVariance(0, m_seq.GetCount());
                int q_res = m_seq.GetValue(0).XOR(m_seq.GetValue(m_seq.GetCount() - 1)).GetLowBit();
                if (t_res < q_res)
                    return t_res;
                return q_res;
            }
            else
            {
                // Partial wrap: the tail and head pieces are measured separately, the
                // last-to-first join is added through the XOR of those two values, and the minimum
                // of the three is returned.
                int t_res = m_seq.GetLowBitOfVariance(translatedStart, m_seq.GetCount() - translatedStart);
                int q_res = m_seq.GetLowBitOfVariance(0, translatedCount - (m_seq.GetCount() - translatedStart));
                int r_res = m_seq.GetValue(0).XOR(m_seq.GetValue(m_seq.GetCount() - 1)).GetLowBit();
                int res = t_res;
                if (q_res < res) res = q_res;
                if (r_res < res) res = r_res;
                return res;
            }
        }

        static bool RangeEqualsCbsJump(MVValueSequence seq1, ulong start1, MVValueSequence seq2, ulong start2, ulong count)
        {
            // Compares count positions of two sequences run by run: a meshed side is read as its
            // inner base with its step count, a plain side as steps of 1. Each loop consumes the
            // shorter remaining run, so work follows the number of value changes, not positions.
            MVMeshedSequence meshed1 = seq1 as MVMeshedSequence;
            ulong cbs1 = (meshed1 == null ? 1ul : meshed1.GetCBS());
            MVValueSequence curSeq1 = (meshed1 == null ? seq1 : meshed1.GetInnerSequence());
            // Copies of the first value left from start1, counting the one at start1; e.g. cbs 4,
            // start 6 leaves 2.
            ulong remCBS1 = cbs1 - (start1 % cbs1);
            ulong translatedIndex1 = (meshed1 == null ? start1 : meshed1.TranslateIndex(start1));
            var seqEnum1 = curSeq1.GetSubsetEnumerator(translatedIndex1, curSeq1.GetCount() - translatedIndex1);
            seqEnum1.MoveNext();
            MVValue t_m = seqEnum1.Current;

            MVMeshedSequence meshed2 = seq2 as MVMeshedSequence;
            ulong cbs2 = (meshed2 == null ? 1 : meshed2.GetCBS());
            MVValueSequence curSeq2 = (meshed2 == null ? seq2 : meshed2.GetInnerSequence());
            ulong remCBS2 = cbs2 - (start2 % cbs2);
            ulong translatedIndex2 = (meshed2 == null ? start2 : meshed2.TranslateIndex(start2));
            var seqEnum2 = curSeq2.GetSubsetEnumerator(translatedIndex2, curSeq2.GetCount() - translatedIndex2);
            seqEnum2.MoveNext();
            MVValue q_m = seqEnum2.Current;

            ulong rem = count;
            // Returns false as soon as the current values differ. Each side wraps to its base
            // start when exhausted, so a plain side is also read cyclically.
            while (t_m.Equals(q_m))
            {
                // Example: remaining runs of 2 and 5 consume 2 positions; side one then loads its
                // next value with a fresh run of cbs1 while side two keeps 3.
                ulong cur_consume = (remCBS1 < remCBS2 ? remCBS1 : remCBS2);
                if (cur_consume >= rem)
                    return true;
                rem -= cur_consume;
                remCBS1 -= cur_consume;
                remCBS2 -= cur_consume;
                if (remCBS1 == 0)
                {
                    remCBS1 = cbs1;
                    if (!seqEnum1.MoveNext())
                    {
                        seqEnum1 = curSeq1.GetSubsetEnumerator(0, curSeq1.GetCount());
                        seqEnum1.MoveNext();
                    }
                    t_m = seqEnum1.Current;
                }
                if (remCBS2 == 0)
                {
                    remCBS2 = cbs2;
                    if (!seqEnum2.MoveNext())
                    {
                        seqEnum2 = curSeq2.GetSubsetEnumerator(0, curSeq2.GetCount());
                        seqEnum2.MoveNext();
                    }
                    q_m = seqEnum2.Current;
                }
            }
            return false;
        }

        /// <summary>
        /// Check to see if a range in one sequence matches a range in another.
        /// </summary>
        public bool RangeEquals(ulong myStart, MVValueSequence other, ulong otherStart, ulong count)
        {
            // An empty range always matches.
            if (count == 0)
                return true;
            MVMeshedSequence myOther = other as MVMeshedSequence;
            // With equal step counts, equal base lengths and both starts on a pass boundary, the
            // meshes line up step for step, so comparing base elements suffices; otherwise the
            // element-by-element path below is used.
            if (myOther != null && this.GetCBS() == myOther.GetCBS())
            {
                ulong counts_per_steps = m_seq.GetCount();
                ulong totalseq = counts_per_steps * m_countBetweenSteps;
                if (counts_per_steps == myOther.GetInnerSequence().GetCount() && // equivalent length interior sequences 
                    myStart % totalseq == 0 && otherStart % totalseq == 0)	    // and both start at top of sequence
                {
                    // Steps covered by count, rounded up and capped at one pass, since later
                    // passes repeat the same base. Example: cbs 3, count 7 gives 3.
                    ulong loop_count = (count + m_countBetweenSteps - 1) / m_countBetweenSteps;
                    if (loop_count > m_seq.GetCount())
                        loop_count = m_seq.GetCount();
                    return m_seq.RangeEquals(0, myOther.GetInnerSequence(), 0, loop_count);
                }
            }
            else // second chance. If one is cbs > 1 and the other is a real meshed something, this can also be sped up.
            {
                // Different step counts: normalizing can fold nested meshes or drop needless
                // layers. After that, equal step counts allow the aligned check by recursion, or a
                // step count above 1 makes the run-by-run walk worthwhile.
                if (myOther != null)
                {
                    // Normalize sequences first: This will catch many things
                    var pna = this.NormalizeSequence();
                    var pnb = myOther.NormalizeSequence();
                    var pma = pna as MVMeshedSequence;
                    var pmb = pnb as MVMeshedSequence;

                    if (pma != null && pmb != null && pma.GetCBS() == pmb.GetCBS()) // recurse
                        return pma.RangeEquals(myStart, pmb, otherStart, count);
                    else if (pma != null && pma.GetCBS() > 1 || pmb != null && pmb.GetCBS() > 1)
                        // do the weird patternish-comparison
                        return RangeEqualsCbsJump(pna, myStart, pnb, otherStart, count);
                }
            }
            // Really slow general case
            var mE = this.GetSubsetEnumerator(myStart, count);
            // Element-by-element comparison, reached by non-mesh others, unaligned meshes and
            // cases the normalized paths did not settle.
            var oE = other.GetSubsetEnumerator(otherStart, count);
            // Stops when either enumerator ends, so only the overlap is compared.
            while (mE.MoveNext() && oE.MoveNext())
            {
                if (!mE.Current.Equals(oE.Current))
                    return false;
            }
            return true;
        }

        public MVValueSequence Add(MVValue amount)
        {
            // Element-wise changes touch only values, so applying them to the base and keeping the
            // step count and total matches applying them at every position; Multiply, LogicalNot,
            // ConvertValueType and Negate follow the same rule.
            return new MVMeshedSequence(m_seq.Add(amount), m_countBetweenSteps, m_totalCount);
        }

        public MVValueSequence Multiply(ulong amount)
        {
            return new MVMeshedSequence(m_seq.Multiply(amount), m_countBetweenSteps, m_totalCount);
        }

        public MVValueSequence Add(MVValueSequence other)
        {
            return MVInternalUtils_AddSequence.AddSeq(this, other);
        }

        public bool IsConst()
        {
            if (m_totalCount == 0)
                return true;
            // splitCount is the number of steps the mesh reaches. When fewer than the base length,
            // only the first splitCount base values are shown, so it suffices that the run equal
            // to base[0] is that long. Example: base [7,7,9], cbs 2, total 3 reaches 2 steps, both
            // 7.
            ulong splitCount = (m_totalCount + m_countBetweenSteps - 1) / m_countBetweenSteps;
            if (splitCount < m_seq.GetCount())
            {
                MVValue q = m_seq.GetValue(0);
                return m_seq.GetCountInValueRange(0, q, q) >= splitCount;
            }
            // Every base element is shown at least once, so the base decides.
            return m_seq.IsConst();
        }

        public bool IsValueAndIdConst()
        {
            // Same reached-steps rule as IsConst, also requiring the id not to change within those
            // steps.
            ulong splitCount = (m_totalCount + m_countBetweenSteps - 1) / m_countBetweenSteps;
            if (splitCount < m_seq.GetCount())
            {
                MVValue q = m_seq.GetValue(0);
                if(m_seq.GetCountInValueRange(0, q, q) < splitCount)
                    return false;
                if(m_seq.GetCountBeforeNextId(0) < splitCount)
                    return false;
                return true;
            }
            return m_seq.IsValueAndIdConst();
        }

        public bool IsNondecreasing(ulong start, ulong count)
        {
            ulong transStart = TranslateIndex(start);
            ulong transCount = TranslateCount(start, count);
            // The range stays within one stretch of the base.
            if (transStart + transCount <= m_seq.GetCount())
                return m_seq.IsNondecreasing(transStart, transCount);
            // Covering more steps than the base has means going round the whole cycle, including
            // the last-to-first join, which stays nondecreasing only for a constant base.
            if (transCount > m_seq.GetCount())
                return m_seq.IsConst();

            // A wrap puts the first base value right after the last, so a first value below the
            // last breaks the order.
            if (m_seq.GetValue(0).LessThan(m_seq.GetValue(m_seq.GetCount() - 1)))
                return false;

            // Both pieces, the tail from transStart and the head after the wrap, must each be
            // nondecreasing.
            if (!m_seq.IsNondecreasing(transStart, m_seq.GetCount() - transStart))
                return false;
            return m_seq.IsNondecreasing(0, transCount - (m_seq.GetCount() - transStart));
        }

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
            // Each child index is scaled by cbs to the first mesh position of that base element's
            // run, then nested with a counter of cbs values from 0 in steps of 1 for the copies in
            // the run.
            MVValueSequence mySelect = childIndexes.Multiply(this.m_countBetweenSteps);
            MVValueSequence devAmt = new MVCounter(new MVInt64(0ul), new MVInt64(1ul), this.m_countBetweenSteps, "", childIndexes.GetConfig());
            mySelect = new MVNest(new MVValueSequence[] { mySelect, devAmt });
            // mySelectCount is one pass, and times is how many whole passes fit in the total.
            // Example: 3 base elements, cbs 2, total 8: pass 6, times 1, 2 positions left over.
            ulong mySelectCount = this.m_seq.GetCount() * this.m_countBetweenSteps;
            ulong times = this.m_totalCount / mySelectCount;
            MVValueSequence mySeqSelect = null;
            if (times > 1)
            {
                // More than one pass: nest a counter of pass offsets, 0, pass, 2 * pass and so on,
                // with the per-pass selection.
                MVCounter countTimes = new MVCounter(new MVInt64(0ul), new MVInt64(mySelectCount), times, "", childIndexes.GetConfig());
                mySeqSelect = new MVNest(new MVValueSequence[] { countTimes, mySelect });
            }
            else if (times == 1)
            {
                mySeqSelect = mySelect;
            }
            // Partial final pass: count the leading selected positions that fall below the
            // leftover length (total mod pass), take that many and shift them to the start of the
            // partial pass.
            if ((mySelectCount * times) < this.m_totalCount)
            {
                ulong remainder = mySelect.GetCountInValueRange(0, new MVInt64(0ul), new MVInt64(this.m_totalCount % mySelectCount - 1));
                // No selected position reaches into the partial pass, so the whole-pass result
                // stands, or an empty array when there is none.
                if (remainder == 0)
                {
                    if (mySeqSelect == null)
                    {
                        return new MVArray(new MVValue[] { }, "", childIndexes.GetConfig());
                    }
                    return MVSequenceOptimizer.Optimize(mySeqSelect, false);
                }
                MVValueSequence remSeqCnt = mySelect.LimitToTop(remainder);
                if (mySeqSelect == null)
                {
                    // With no whole pass, the leftover positions already start at 0 and need no
                    // shift.
                    return MVSequenceOptimizer.Optimize(remSeqCnt, false);
                }
                remSeqCnt = remSeqCnt.Add(new MVInt64(mySelectCount * times));
                return MVSequenceOptimizer.Optimize(MVListBuilder.Concat(mySeqSelect, remSeqCnt), false);
            }
            return MVSequenceOptimizer.Optimize(mySeqSelect, false);
        }

        public MVValueSequence CreateSortedIndex(ulong start, ulong count)
        {
            ulong mySelectCount = this.m_seq.GetCount() * this.m_countBetweenSteps;
            // numRepeats passes cover start + count, rounding up. Example: pass 6, start 4, count
            // 5 needs 2 passes, 12 positions.
            ulong numRepeats = (start + count + mySelectCount - 1) / mySelectCount;
            ulong allCount = mySelectCount * numRepeats;
            MVValue zeroVal = new MVInt64(0ul);
            MVConfig configz = new MVConfig(MVValueFormat.kDecimal, 64);
            // Sorted mesh positions come from the base's sorted index scaled by cbs, nested with
            // the pass offsets and the 0..cbs-1 offsets within a run; all copies of a base element
            // share its value.
            MVValueSequence[] seqsToSort = new MVValueSequence[] { this.m_seq.CreateSortedIndex(0, this.m_seq.GetCount()).Multiply(this.m_countBetweenSteps), new MVCounter(zeroVal, new MVInt64(mySelectCount), numRepeats, "", configz), new MVCounter(zeroVal, zeroVal.GetOne(), this.m_countBetweenSteps, "", configz) };
            MVValueSequence fullSort = new MVNest(seqsToSort); // Make a list of sequence to parts to sort
            fullSort = MVSequenceOptimizer.Optimize(fullSort, false);
            // The request is exactly the covered positions, so the full index is the answer.
            if (start == 0 && count == allCount)
            {
                return fullSort;
            }
            MVSequenceBuilder builder = new MVSequenceBuilder(configz);
            ulong currentIdx = 0;
            // Otherwise scan the full index in blocks: positions outside [start, start + count)
            // are skipped in spans found by GetCountBeforeValueRange, and spans inside are copied.
            // Keeping a subset of a sorted index leaves it sorted.
            while (currentIdx < allCount)
            {
                ulong currentVal = (fullSort.GetValue(currentIdx) as MVInt64).GetAsULong();
                if ((currentVal < start) || (currentVal >= (start + count)))
                {
                    ulong numToSkip = fullSort.GetCountBeforeValueRange(currentIdx, new MVInt64(start), new MVInt64(start + count - 1));
                    currentIdx += numToSkip;
                    continue;
                }
                else
                {
                    ulong numToGrab = fullSort.GetCountInValueRange(currentIdx, new MVInt64(start), new MVInt64(start + count - 1));
                    builder.Add(fullSort.Limit(currentIdx, numToGrab));
                    currentIdx += numToGrab;
                    continue;
                }
            }
            return builder.Get();
        }

        public MVValueSequence CreateSortedIndexWithDupStatus(ulong start, ulong count, out MVValueSequence dupStatus)
        {
            ulong mySelectCount = this.m_seq.GetCount() * this.m_countBetweenSteps;
            ulong numRepeats = (start + count + mySelectCount - 1) / mySelectCount;
            ulong allCount = mySelectCount * numRepeats;
            MVValue zeroVal = MVInt64.Zero;
            MVConfig configz = new MVConfig(MVValueFormat.kDecimal, 64);
            MVValueSequence innerDupStatus;
            MVValueSequence[] seqsToSort = new MVValueSequence[] { this.m_seq.CreateSortedIndexWithDupStatus(0, this.m_seq.GetCount(), out innerDupStatus).Multiply(this.m_countBetweenSteps), new MVCounter(zeroVal, new MVInt64(mySelectCount), numRepeats, "", configz), new MVCounter(zeroVal, zeroVal.GetOne(), this.m_countBetweenSteps, "", configz) };
            MVValueSequence fullSort = new MVNest(seqsToSort); // Make a list of sequence to parts to sort
            fullSort = MVSequenceOptimizer.Optimize(fullSort, false);
            // The base flags serve as they are only when each base element appears once in the
            // full index.
            MVValueSequence dupStatusLong = innerDupStatus;
            // Each base element now has numRepeats * cbs adjacent copies: every copy after the
            // first duplicates the one before, and the first keeps the base flag. dsl stretches
            // the base flags over each group, dsl2 adds 0 for the first slot and 1 for the rest,
            // and the sum then passes through LogicalNot(One) twice.
            if (numRepeats * this.m_countBetweenSteps > 1)
            {
                MVValueSequence dsl = new MVMeshedSequence(innerDupStatus, m_countBetweenSteps * numRepeats, allCount);
                MVValueSequence dsl2 = new MVMeshedSequence(new MVList(new MVValueSequence[] { 
                        new MVCounter(MVInt32.Zero, MVInt32.Zero, 1, "", new MVConfig(MVValueFormat.kDecimal, 32)), 
                        new MVCounter(MVInt32.One, MVInt32.Zero, m_countBetweenSteps * numRepeats - 1, "", new MVConfig(MVValueFormat.kDecimal, 32)) }), 1, allCount);
                dupStatusLong = dsl.Add(dsl2).LogicalNot(MVInt32.One).LogicalNot(MVInt32.One);
            }
            if (start == 0 && count == allCount)
            {
                dupStatus = dupStatusLong;
                return fullSort;
            }
            MVSequenceBuilder builder = new MVSequenceBuilder(configz);
            MVSequenceBuilder dupBuilder = new MVSequenceBuilder(new MVConfig(MVValueFormat.kDecimal, 32));
            ulong currentIdx = 0;
            MVValue lastVal = null; // if last value is not null, and, after adding the interior, current == lastval, then this one counts as dup
            while (currentIdx < allCount)
            {
                ulong currentVal = (fullSort.GetValue(currentIdx) as MVInt64).GetAsULong();
                if ((currentVal < start) || (currentVal >= (start + count)))
                {
                    ulong numToSkip = fullSort.GetCountBeforeValueRange(currentIdx, new MVInt64(start), new MVInt64(start + count - 1));
                    currentIdx += numToSkip;
                    continue;
                }
                else
                {
                    ulong numToGrab = fullSort.GetCountInValueRange(currentIdx, new MVInt64(start), new MVInt64(start + count - 1));
                    builder.Add(fullSort.Limit(currentIdx, numToGrab));
                    // The first entry of a block is a duplicate only if its mesh value equals the
                    // last value kept before it, because the entries between them were dropped.
                    if (lastVal != null)
                    {
                        MVValue nextVal = this.GetValue((fullSort.GetValue(currentIdx) as MVInt64).GetAsULong());
                        if (lastVal.Equals(nextVal))
                        {
                            dupBuilder.Add(MVInt32.One, "");
                            // Later entries in a block keep their full-index flags, since their
                            // predecessors were kept too.
                            if (numToGrab > 1)
                                dupBuilder.Add(dupStatusLong.Limit(currentIdx + 1, numToGrab - 1));
                        }
                        else
                        {
                            // The entry before it in the full index was skipped, so its flag is 0.
                            dupBuilder.Add(MVInt32.Zero, "");
                            if (numToGrab > 1)
                                dupBuilder.Add(dupStatusLong.Limit(currentIdx + 1, numToGrab - 1));
                        }
                    }
                    else
                    {
                        // The first kept entry has no predecessor, so it is not a duplicate.
                        dupBuilder.Add(MVInt32.Zero, "");
                        if (numToGrab > 1)
                            dupBuilder.Add(dupStatusLong.Limit(currentIdx + 1, numToGrab - 1));
                    }

                    // Mesh value of this block's last entry, for the next block's check.
                    lastVal = this.GetValue((fullSort.GetValue(currentIdx + numToGrab - 1) as MVInt64).GetAsULong());

                    currentIdx += numToGrab;
                    continue;
                }
            }
            dupStatus = dupBuilder.Get();
            return builder.Get();
        }

        public MVValueSequence ExtractValues(MVValueSequence indexes)
        {
            return MVInternalUtils_ExtractValues.ExtractValues(this, indexes);
        }

        public MVValueSequence ReverseOrder()
        {
            ulong lenMeshOut = this.m_seq.GetCount() * this.m_countBetweenSteps;
            // Pads the total to whole passes so the reversed base, meshed with the same cbs,
            // equals the padded mesh reversed; the padding then sits at the front and is cut off.
            // Example: base [a,b,c], cbs 2, total 8: padded to 12, c c b b a a c c b b a a minus
            // its first 4 gives a a c c b b a a.
            ulong meshTailError = this.m_totalCount % lenMeshOut;
            ulong seqOutLen = this.m_totalCount;
            if (meshTailError != 0)
            {
                seqOutLen += lenMeshOut - meshTailError;
            }
            MVValueSequence meshedIn = new MVMeshedSequence(this.m_seq.ReverseOrder(), this.m_countBetweenSteps, seqOutLen);
            ulong cutTop = seqOutLen - this.m_totalCount;
            return meshedIn.LimitToBottom(cutTop);
        }

        public MVValueSequence LogicalNot(MVValue other)
        {
            return new MVMeshedSequence(this.m_seq.LogicalNot(other), this.m_countBetweenSteps, this.m_totalCount);
        }

        public MVValueSequence ConvertValueType(ValueTypeConvertDelegate convertDel, MVConfig newConfig)
        {
            return new MVMeshedSequence(this.m_seq.ConvertValueType(convertDel, newConfig), this.m_countBetweenSteps, this.m_totalCount);
        }

        public bool BinarySearchValueRange(MVValue searchLow, MVValue searchHigh, ulong searchStart, ulong searchCount, out ulong matchStart, out ulong matchCount)
        {
            return MVInternalUtils_BinarySearchValueRange.BinarySearchValueRange(this, searchLow, searchHigh, searchStart, searchCount, out matchStart, out matchCount);
        }

        public MVValueSequence Negate()
        {
            return new MVMeshedSequence(this.m_seq.Negate(), this.m_countBetweenSteps, this.m_totalCount);
        }

        public MVValueSequence Subtract(MVValueSequence other)
        {
            return MVInternalUtils_AddSequence.SubtractSeq(this, other);
        }
    }
}
