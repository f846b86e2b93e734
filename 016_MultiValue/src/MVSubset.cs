/*
 * Presents a strided selection of an inner sequence as a sequence of its own: from inner index
 * offset, each block of step inner elements gives its first countPerStep, so offset 2, step 5,
 * countPerStep 2 takes inner indices 2, 3, 7, 8, 12, 13. GetInnerIndex and GetOuterIndex convert
 * between the two index spaces. GetInnerRanges and the nested enumerator split an outer range into
 * contiguous inner runs that are handed to the inner sequence, and the boundaries between runs are
 * checked here. Element-wise transforms rebuild the subset around a transformed inner sequence;
 * other operations go through MVNotOptimized or an MVList copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MultiValue
{
    public class MVSubset : MVValueSequence
    {
        /// <summary>
        /// The fields are assigned before the checks because GetOuterIndex, called last, reads
        /// them.
        /// </summary>
        public MVSubset(MVValueSequence inner, UInt64 offset, UInt64 step, UInt64 countPerStep)
        {
            m_inner = inner;
            m_offset = offset;
            m_step = step;
            m_countPerStep = countPerStep;

            // A block of step elements cannot give more than step of them.
            if (countPerStep > step)
            {
                throw new ArgumentException("'countPerStep' cannot exceed 'step'");
            }

            UInt64 innerCount = m_inner.GetCount();
            // This also keeps the unsigned subtraction in GetOuterIndex from wrapping when the
            // count is computed below.
            if (offset >= innerCount)
            {
                throw new ArgumentException("'offset' outside of inner sequence");
            }

            bool exists;
            // The outer count is the outer index that the one-past-the-end inner index maps to.
            // With 14 inner elements and offset 2, step 5, countPerStep 2 this is 6; with 13 it is
            // 5 (inner 2, 3, 7, 8, 12).
            m_count = GetOuterIndex(innerCount, out exists);
        }

        /// <summary>
        /// Counts the selected elements before innerIndex, which is its outer index when it is
        /// selected; exists says whether it is. An index in a block's gap gets the outer index of
        /// the next block's first element. Requires innerIndex &gt;= m_offset. Example with offset
        /// 2, step 5, countPerStep 2: inner 10 gives 8, which is 1 block worth 2 plus remainder 3;
        /// 3 is not below 2, so exists is false, the remainder is clamped to 2 and the result is 4,
        /// the outer index of inner 12.
        /// </summary>
        private UInt64 GetOuterIndex(UInt64 innerIndex, out bool exists)
        {
            innerIndex -= m_offset;
            UInt64 result = (innerIndex / m_step) * m_countPerStep;
            UInt64 remainder = innerIndex % m_step;
            exists = (remainder < m_countPerStep);
            if (!exists)
            {
                remainder = m_countPerStep;
            }
            result += remainder;
            return result;
        }

        /// <summary>
        /// Inverse of GetOuterIndex for selected elements: block number times step, plus the
        /// position in the block, past offset. Outer 3 with offset 2, step 5, countPerStep 2 is
        /// block 1, position 1, so inner 2 + 5 + 1 = 8. No range check is done here.
        /// </summary>
        private UInt64 GetInnerIndex(UInt64 outerIndex)
        {
            UInt64 index = m_offset + ((outerIndex / m_countPerStep) * m_step);
            index += outerIndex % m_countPerStep;
            return index;
        }

        private struct Range
        {
            public readonly UInt64 Start;
            public readonly UInt64 Count;
            public Range(UInt64 start, UInt64 count)
            {
                this.Start = start;
                this.Count = count;
            }
        }

        /// <summary>
        /// Lazily yields, in order, the inner runs that cover outer elements start to start + count
        /// - 1, each run lying inside one block; count 0 yields nothing. With offset 2, step 5,
        /// countPerStep 2, start 1 and count 3 give (3, 1) and then (7, 2). Bounds are not checked
        /// here.
        /// </summary>
        private IEnumerable<Range> GetInnerRanges(UInt64 start, UInt64 count)
        {
            while (count > 0)
            {
                UInt64 subsetIndex = start / m_countPerStep;
                UInt64 index = m_offset + (subsetIndex * m_step);
                UInt64 offset = start % m_countPerStep;
                index += offset;

                // A run ends at the end of its block or when the requested count runs out,
                // whichever comes first.
                UInt64 countInStep = (m_countPerStep - offset);
                if (countInStep > count)
                {
                    countInStep = count;
                }
                count -= countInStep;
                start += countInStep;

                yield return new Range(index, countInStep);
            }
            yield break;
        }

        public UInt64 GetOffset()
        {
            return m_offset;
        }

        public UInt64 GetStep()
        {
            return m_step;
        }

        public UInt64 GetCountPerStep()
        {
            return m_countPerStep;
        }

        public MVValueSequence GetInnerSequence()
        {
            return m_inner;
        }

        public UInt64 GetCount()
        {
            return m_count;
        }

        public MVConfig GetConfig()
        {
            return m_inner.GetConfig();
        }

        public MVValueSequenceEnumerator GetSubsetEnumerator(UInt64 start, UInt64 count)
        {
            if (start + count > m_count)
            {
                throw new IndexOutOfRangeException("'start + count' outbounds of sequence");
            }

            return new MVSubsetEnumerator(this, start, count);
        }

        /// <summary>
        /// Outer indexes are checked against the cached count and then translated through
        /// GetInnerIndex.
        /// </summary>
        public MVValue GetValue(UInt64 index)
        {
            if (index >= m_count)
            {
                throw new IndexOutOfRangeException("'index' outbounds of sequence");
            }
            UInt64 innerIndex = GetInnerIndex(index);
            return m_inner.GetValue(innerIndex);
        }

        public string GetId(UInt64 index)
        {
            if (index >= m_count)
            {
                throw new IndexOutOfRangeException("'index' outbounds of sequence");
            }
            UInt64 innerIndex = GetInnerIndex(index);
            return m_inner.GetId(innerIndex);
        }

        /// <summary>
        /// The format argument is not used.
        /// </summary>
        public string ToString(MVValueFormat format)
        {
            return this.ToString();
        }

        /// <summary>
        /// The pattern is stored as attributes and the inner sequence's XML is nested inside the
        /// subset element.
        /// </summary>
        public void GenerateXML(MVXmlWriter xw, MVXmlSerializationOptions opts)
        {
            xw.WriteStartElement("subset");
            xw.WriteAttributeString("offset", m_offset.ToString());
            xw.WriteAttributeString("step", m_step.ToString());
            xw.WriteAttributeString("countPerStep", m_countPerStep.ToString());

            m_inner.GenerateXML(xw, opts);

            xw.WriteEndElement();
        }

        /// <summary>
        /// Folds the inner min and max of each run. Both stay null when count is 0, because no runs
        /// are yielded. Ties keep the earlier run's value, since only a strictly smaller min or a
        /// strictly larger max replaces it.
        /// </summary>
        public void GetMinMaxValue(UInt64 start, UInt64 count, out MVValue min, out MVValue max)
        {
            min = null;
            max = null;
            foreach (Range range in GetInnerRanges(start, count))
            {
                MVValue rangeMin, rangeMax;
                m_inner.GetMinMaxValue(range.Start, range.Count, out rangeMin, out rangeMax);

                if ((min == null) || (max == null))
                {
                    min = rangeMin;
                    max = rangeMax;
                }
                else
                {
                    if (rangeMin.LessThan(min))
                    {
                        min = rangeMin;
                    }
                    if (max.LessThan(rangeMax))
                    {
                        max = rangeMax;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the lowest bit at which values in the outer range differ. Each run's own answer
        /// comes from the inner sequence. Neighbouring runs are not neighbours in the inner
        /// sequence, so the last value of one run is XORed with the first value of the next. The
        /// result stays int.MaxValue when nothing lower is found, as when count is 0.
        /// </summary>
        public int GetLowBitOfVariance(UInt64 start, UInt64 count)
        {
            int result = int.MaxValue;
            MVValue lastValue = null;

            foreach (Range range in GetInnerRanges(start, count))
            {
                int low = m_inner.GetLowBitOfVariance(range.Start, range.Count);
                if (low < result)
                {
                    result = low;
                    if (result == 0)
                    {
                        // Bit 0 is taken as the floor, so the remaining runs are skipped.
                        break;
                    }
                }

                if (lastValue != null)
                {
                    MVValue xor = lastValue.XOR(m_inner.GetValue(range.Start));

                    int firstBit = xor.GetLowBit();
                    if (firstBit < result)
                    {
                        result = firstBit;
                        if (result == 0)
                        {
                            break;
                        }
                    }
                }
                lastValue = m_inner.GetValue(range.Start + range.Count - 1);
            }

            return result;
        }

        /// <summary>
        /// Each inner run is compared with the next slice of other, which starts at otherStart and
        /// moves on by the run length; the first mismatch returns false, and count 0 returns true.
        /// </summary>
        public bool RangeEquals(UInt64 myStart, MVValueSequence other, UInt64 otherStart, UInt64 count)
        {
            foreach (Range outerRange in GetInnerRanges(myStart, count))
            {
                if (!m_inner.RangeEquals(outerRange.Start, other, otherStart, outerRange.Count))
                {
                    return false;
                }
                otherStart += outerRange.Count;
            }
            return true;
        }

        /// <summary>
        /// A subset of a constant sequence is constant, which gives a shortcut; otherwise the min
        /// and max over all outer elements must be equal.
        /// </summary>
        public bool IsConst()
        {
            if (m_inner.IsConst())
            {
                return true;
            }

            MVValue min, max;
            this.GetMinMaxValue(0, this.GetCount(), out min, out max);
            return min.Equals(max);
        }

        public bool IsValueAndIdConst()
        {
            if (m_inner.IsValueAndIdConst())
            {
                return true;
            }

            bool valueConst = this.IsConst();

            // Ids are constant when the first run of equal ids covers the whole sequence.
            bool idConst = (this.GetCountBeforeNextId(0) == this.GetCount());

            return (valueConst && idConst);
        }

        public bool IsNondecreasing(UInt64 start, UInt64 count)
        {
            // Any part of a sequence that is nondecreasing as a whole is nondecreasing, so this
            // whole-sequence check answers for any start and count.
            if (m_inner.IsNondecreasing(0UL, m_inner.GetCount()))
            {
                return true;
            }

            MVValue lastValue = null;
            foreach (Range range in GetInnerRanges(start, count))
            {
                // Check greater-than-or-equal across boundary between ranges
                if ((lastValue != null) &&
                    (m_inner.GetValue(range.Start).LessThan(lastValue)))
                {
                    return false;
                }

                // Check non-decreasing within range
                if (! m_inner.IsNondecreasing(range.Start, range.Count))
                {
                    return false;
                }

                lastValue = m_inner.GetValue(range.Start + range.Count - 1);
            }

            return true;
        }

        /// <summary>
        /// Walks the runs in order and stops at the first whose inner start begins a match of the
        /// whole childSequence, summing run lengths to get that run's outer index. If no run
        /// matches, childIndex ends equal to the outer count. The index is passed to
        /// childIndexes.Add as an MVInt64.
        /// </summary>
        public MVValueSequence ReverseLens(MVValueSequence childSequence, MVValueSequence childIndexes)
        {
            UInt64 childIndex = 0;
            foreach (Range outerRange in GetInnerRanges(0, this.GetCount()))
            {
                if (m_inner.RangeEquals(outerRange.Start, childSequence, 0, childSequence.GetCount()))
                {
                    break;
                }
                childIndex += outerRange.Count;
            }

            return childIndexes.Add(new MVInt64(childIndex));
        }

        public bool BinarySearchValueRange(MVValue searchLow, MVValue searchHigh, UInt64 searchStart, UInt64 searchCount, out UInt64 matchStart, out UInt64 matchCount)
        {
            return MVNotOptimized.BinarySearchValueRange(this, searchLow, searchHigh, searchStart, searchCount, out matchStart, out matchCount);
        }

        /// <summary>
        /// Element-wise transforms like this one change values but not positions, so the same
        /// pattern is wrapped around the transformed inner sequence. The new constructor recounts
        /// from the new inner length and repeats its checks.
        /// </summary>
        public MVValueSequence RemapIds(RemapIdsDelegate remapDel)
        {
            MVValueSequence remappedInner = m_inner.RemapIds(remapDel);
            return new MVSubset(remappedInner, m_offset, m_step, m_countPerStep);
        }

        public MVValueSequence RemapIdToValue(RemapIdToValueDelegate remapDel, MVConfig newConfig)
        {
            MVValueSequence remappedInner = m_inner.RemapIdToValue(remapDel, newConfig);
            return new MVSubset(remappedInner, m_offset, m_step, m_countPerStep);
        }

        public MVValueSequence RemapIdToValue2(RemapIdToValueDelegate remapDel, MVConfig newConfig)
        {
            MVValueSequence remappedInner = m_inner.RemapIdToValue2(remapDel, newConfig);
            return new MVSubset(remappedInner, m_offset, m_step, m_countPerStep);
        }

        public MVValueSequence RemapSequences(RemapSequencesDelegate remapDel)
        {
            return MVNotOptimized.RemapSequences(this, remapDel);
        }

        public MVValueSequence RemapSequences(MVRemapSequencesVisitor visitor)
        {
            return MVNotOptimized.RemapSequences(this, visitor);
        }

        public override bool Equals(object obj)
        {
            return MVNotOptimized.Equals(this, obj);
        }

        public override int GetHashCode()
        {
            return MVNotOptimized.GetHashCode(this);
        }

        public MVValueSequence NormalizeSequence()
        {
            MVValueSequence normalizedInner = m_inner.NormalizeSequence();
            return new MVSubset(normalizedInner, m_offset, m_step, m_countPerStep);
        }

        public MVValueSequence Add(MVValue amount)
        {
            MVValueSequence added = m_inner.Add(amount);
            return new MVSubset(added, m_offset, m_step, m_countPerStep);
        }

        public MVValueSequence Multiply(UInt64 amount)
        {
            MVValueSequence mul = m_inner.Multiply(amount);
            return new MVSubset(mul, m_offset, m_step, m_countPerStep);
        }

        public MVValueSequence Add(MVValueSequence other)
        {
            return MVNotOptimized.Add(this, other);
        }

        public MVValueSequence Negate()
        {
            MVValueSequence negated = m_inner.Negate();
            return new MVSubset(negated, m_offset, m_step, m_countPerStep);
        }

        public MVValueSequence Subtract(MVValueSequence other)
        {
            return MVNotOptimized.Subtract(this, other);
        }

        public MVValueSequence LimitToTop(UInt64 count)
        {
            return MVNotOptimized.LimitToTop(this, count);
        }

        public MVValueSequence LimitToBottom(UInt64 start)
        {
            return MVNotOptimized.LimitToBottom(this, start);
        }

        public MVValueSequence Limit(UInt64 start, UInt64 count)
        {
            return MVNotOptimized.Limit(this, start, count);
        }

        public MVValueSequence ExtractValues(MVValueSequence indexes)
        {
            return MVNotOptimized.ExtractValues(this, indexes);
        }

        public MVValueSequence LogicalNot(MVValue other)
        {
            MVValueSequence notted = m_inner.LogicalNot(other);
            return new MVSubset(notted, m_offset, m_step, m_countPerStep);
        }

        public MVValueSequence ReverseOrder()
        {
            // The taken runs, each reversed, in reverse order; the same pattern over the reversed
            // inner sequence would take other elements.
            return ConvertToList(0, m_count).ReverseOrder();
        }

        public MVValueSequence ConvertValueType(ValueTypeConvertDelegate convertDel, MVConfig newConfig)
        {
            MVValueSequence remappedInner = m_inner.ConvertValueType(convertDel, newConfig);
            return new MVSubset(remappedInner, m_offset, m_step, m_countPerStep);
        }

        /// <summary>
        /// Counts the outer elements from outerStart that share its id. Each pass asks the inner
        /// sequence how far the id runs and maps that inner end back with GetOuterIndex. If the end
        /// is a selected element, the id changed inside a block and the count is final. If the end
        /// lies in a gap, the next selected element may still carry the id, so the loop tests it.
        /// With offset 0, step 4, countPerStep 2 and inner ids A, A, A, B, B, the first pass ends
        /// at inner 3, a gap, giving outer 2; outer 2 is inner 4 with id B, so the result is 2.
        /// </summary>
        public UInt64 GetCountBeforeNextId(UInt64 outerStart)
        {
            string id = null;
            UInt64 outerIndex = outerStart;
            UInt64 innerIndex;
            bool exists;
            do
            {
                innerIndex = GetInnerIndex(outerIndex);
                string newId = m_inner.GetId(innerIndex);
                if ((id != null) && (id != newId))
                {
                    break;
                }

                id = newId;

                UInt64 newInnerIndex = innerIndex + m_inner.GetCountBeforeNextId(innerIndex);

                outerIndex = GetOuterIndex(newInnerIndex, out exists);
            }
            while (!exists && (outerIndex < GetCount()));

            return (outerIndex - outerStart);
        }

        /// <summary>
        /// Counts the outer elements from outerStart before the first value in [low, high], using
        /// the same jump-and-remap loop as GetCountBeforeNextId. It returns 0 when the element at
        /// outerStart is already in range.
        /// </summary>
        public UInt64 GetCountBeforeValueRange(UInt64 outerStart, MVValue low, MVValue high)
        {
            UInt64 outerIndex = outerStart;
            UInt64 innerIndex;
            bool exists;
            do
            {
                innerIndex = GetInnerIndex(outerIndex);
                MVValue value = m_inner.GetValue(innerIndex);
                if (!value.LessThan(low) && !high.LessThan(value))
                {
                    break;
                }

                UInt64 newInnerIndex = innerIndex + m_inner.GetCountBeforeValueRange(innerIndex, low, high);

                outerIndex = GetOuterIndex(newInnerIndex, out exists);
            }
            while (!exists && (outerIndex < GetCount()));

            return (outerIndex - outerStart);
        }

        /// <summary>
        /// The same loop with the test reversed counts the leading elements that lie in [low,
        /// high].
        /// </summary>
        public UInt64 GetCountInValueRange(UInt64 outerStart, MVValue low, MVValue high)
        {
            UInt64 outerIndex = outerStart;
            UInt64 innerIndex;
            bool exists;
            do
            {
                innerIndex = GetInnerIndex(outerIndex);
                MVValue value = m_inner.GetValue(innerIndex);
                if (value.LessThan(low) || high.LessThan(value))
                {
                    break;
                }

                UInt64 newInnerIndex = innerIndex + m_inner.GetCountInValueRange(innerIndex, low, high);

                outerIndex = GetOuterIndex(newInnerIndex, out exists);
            }
            while (!exists && (outerIndex < GetCount()));

            return (outerIndex - outerStart);
        }

        /// <summary>
        /// The same loop groups elements by the runtime type of their value.
        /// </summary>
        public UInt64 GetCountBeforeNextMVType(UInt64 outerStart)
        {
            Type type = null;
            UInt64 outerIndex = outerStart;
            UInt64 innerIndex;
            bool exists;
            do
            {
                innerIndex = GetInnerIndex(outerIndex);
                Type newType = m_inner.GetValue(innerIndex).GetType();
                if ((type != null) && (newType != type))
                {
                    break;
                }

                type = newType;

                UInt64 newInnerIndex = innerIndex + m_inner.GetCountBeforeNextMVType(innerIndex);

                outerIndex = GetOuterIndex(newInnerIndex, out exists);
            }
            while (!exists && (outerIndex < GetCount()));

            return (outerIndex - outerStart);
        }

        public MVValueSequence CreateSortedIndex(UInt64 start, UInt64 count)
        {
            // Sorting is done on an MVList copy, whose positions match the outer indexes, so start
            // and count pass through unchanged.
            MVList list = this.ConvertToList(start, count);
            return list.CreateSortedIndex(start, count);
        }

        public MVValueSequence CreateSortedIndexWithDupStatus(UInt64 start, UInt64 count,
            out MVValueSequence dupStatus)
        {
            MVList list = this.ConvertToList(start, count);
            return list.CreateSortedIndexWithDupStatus(start, count, out dupStatus);
        }

        /// <summary>
        /// Builds an MVList with one inner Limit slice per run, so outer elements start to start +
        /// count - 1 become contiguous. When start is nonzero, an MVCounter built with start goes
        /// first, so the slices begin at list position start.
        /// </summary>
        internal MVList ConvertToList(UInt64 start, UInt64 count)
        {
            List<MVValueSequence> itemList = new List<MVValueSequence>();

            if (start != 0)
            {
                itemList.Add(new MVCounter(m_inner.GetValue(0), m_inner.GetValue(0).GetZero(), start, "", m_inner.GetConfig()));
            }

            foreach (Range range in GetInnerRanges(start, count))
            {
                itemList.Add(m_inner.Limit(range.Start, range.Count));
            }

            return new MVList(itemList);
        }

        /// <summary>
        /// Walks the outer range run by run with the same arithmetic as GetInnerRanges and opens an
        /// inner subset enumerator for each run. m_start and m_count hold the part of the range not
        /// yet handed to an inner enumerator.
        /// </summary>
        private class MVSubsetEnumerator : MVValueSequenceEnumerator
        {
            public MVSubsetEnumerator(MVSubset subset, UInt64 start, UInt64 count)
            {
                m_subset = subset;
                m_start = start;
                m_count = count;
            }

            public bool MoveNext()
            {
                // A missing or exhausted inner enumerator moves on to the next run; false is
                // returned once no count remains.
                if ((m_currentInner == null) ||
                    (! m_currentInner.MoveNext()))
                {
                    if (m_count == 0)
                    {
                        return false;
                    }

                    UInt64 subsetIndex = m_start / m_subset.m_countPerStep;
                    UInt64 index = m_subset.m_offset + (subsetIndex * m_subset.m_step);
                    UInt64 offset = m_start % m_subset.m_countPerStep;
                    index += offset;

                    UInt64 countInStep = (m_subset.m_countPerStep - offset);
                    if (countInStep > m_count)
                    {
                        countInStep = m_count;
                    }
                    m_count -= countInStep;
                    m_start += countInStep;

                    m_currentInner = m_subset.m_inner.GetSubsetEnumerator(index, countInStep);
                    return m_currentInner.MoveNext();
                }

                return true;
            }

            public MVValue Current
            {
                get
                {
                    // Before the first MoveNext there is no inner enumerator, so Current is null
                    // and TrafficId is empty.
                    if (m_currentInner == null)
                    {
                        return null;
                    }
                    return m_currentInner.Current;
                }
            }

            public string TrafficId
            {
                get
                {
                    if (m_currentInner == null)
                    {
                        return "";
                    }
                    return m_currentInner.TrafficId;
                }
            }

            private MVValueSequenceEnumerator m_currentInner;
            private MVSubset m_subset;
            private UInt64 m_start;
            private UInt64 m_count;
        }

        /// <summary>
        /// None of these fields change after construction; transforms build new MVSubset objects
        /// instead.
        /// </summary>
        private MVValueSequence m_inner;
        private UInt64 m_offset;
        private UInt64 m_step;
        private UInt64 m_countPerStep;
        /// <summary>
        /// The outer count cached by the constructor; every bounds check uses it.
        /// </summary>
        private UInt64 m_count;
    }
}
