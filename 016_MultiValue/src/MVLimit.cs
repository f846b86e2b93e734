using System;

namespace MultiValue
{
    /// <summary>
    /// Represents a sequence from another sequence limited in size.
    /// </summary>
    public class MVLimit : MVValueSequence
    {
        #region "Data Members"

        // Where the MVLimit comes from
        private readonly MVValueSequence m_seq;
        /// <summary>
        /// Start offset in the inner sequence; m_start + m_count must not exceed the inner count.
        /// </summary>
        private readonly ulong m_start;
        private readonly ulong m_count;
        #endregion //"Data Members"

        #region "Constructors"

        /// <summary>
        /// Creates a limit on a sequence by adjusting the start and end indexes based on the values passed in.
        /// </summary>
        /// <param name="seq">Sequence to trim.</param>
        /// <param name="start">Start index.</param>
        /// <param name="count">New sequence count.</param>
        public MVLimit(MVValueSequence seq, ulong start, ulong count)
        {
            m_seq = seq;
            m_start = start;
            m_count = count;
        }
        #endregion //"Constructors"

        #region MVValueSequence Implementation

        /// Public interface on the MVValueSequence
        public MVValue GetValue(ulong index)
        {
            // Indexes are shifted by m_start and not checked against m_count.
            return m_seq.GetValue(index + m_start);
        }

        //  This returns a string that represents the value at an index.
        //      Sequences carry the identity of spans of items that are
        //      related to the other items.  For example, all the values
        //      in one db record, or all the values read from a source
        //      string will have the same ID; This lets you write sophisticated
        //      functions.
        //
        //      We do not expect this to be a visible element to the user;
        //      we use it internally so that they don't have to call it.
        //      It is not persistent; it just adds bits in memory to let us
        //      do some fancy index math.  We could probably fold it into:
        //      changing how tags are expressed, but we'll see how this part works at
        //      runtime before optimizing it away.
        //
        public string GetId(ulong index)
        {
            return m_seq.GetId(index + m_start);
        }

        // This returns the start index of the limit in the inner sequence.
        public ulong GetStart()
        {
            return m_start;
        }

        // This returns the inner limit count
        public ulong GetCount()
        {
            return m_count;
        }

        // This returns the sequence without the limit
        public MVValueSequence GetInnerSequence()
        {
            return m_seq;
        }

        // Returns an iterator for the subset of a sequence
        public MVValueSequenceEnumerator GetSubsetEnumerator(ulong start, ulong count)
        {
            // A count running past the limit is cut to the limit; start must not exceed m_count,
            // or the unsigned subtraction wraps.
            if (count > m_count - start)
            {
                count = m_count - start;
            }

            return m_seq.GetSubsetEnumerator(m_start + start, count);
        }

        // Returns a string that represents the MVValue sequence
        public string ToString(MVValueFormat format)
        {
            return ToString();
        }

        //  This method serializes the contents of the sequence
        //	to XML.
        //      The output may optionally have indentation and
        //      carriage returns for human readability.
        //
        public void GenerateXML(MVXmlWriter xw, MVXmlSerializationOptions opts)
        {
            xw.WriteStartElement("limit");
            xw.WriteAttributeString("start", m_start.ToString());
            xw.WriteAttributeString("count", m_count.ToString());
            m_seq.GenerateXML(xw, opts);
            xw.WriteEndElement();
        }

        // Box the ID component of the sequence.
        // Return the size of the box at 'start'.
        //
        // This is used to provide support for tags
        // on sequences that are not MVList.  It may also be
        // used to limit the time of some operations.
        public ulong GetCountBeforeNextId(ulong start)
        {
            ulong result = m_seq.GetCountBeforeNextId(m_start + start);
            // The inner sequence knows nothing of the limit, so results are capped at what remains
            // inside it.
            if (result > m_count - start)
            {
                result = m_count - start;
            }
            return result;
        }

        // This is used to provide the capability to
        // count rows by MVType, and perform similarly
        // useful optimizations.
        public ulong GetCountBeforeValueRange(ulong start, MVValue low, MVValue high)
        {
            ulong result = m_seq.GetCountBeforeValueRange(m_start + start, low, high);
            if (result > m_count - start)
            {
                result = m_count - start;
            }
            return result;
        }

        // This is used to provide the capability to
        // count rows by MVType, and perform similarly
        // useful optimizations.
        public ulong GetCountInValueRange(ulong start, MVValue low, MVValue high)
        {
            ulong result = m_seq.GetCountInValueRange(m_start + start, low, high);
            if (result > m_count - start)
            {
                result = m_count - start;
            }
            return result;
        }

        // Get the config info for Add and LogicalNOT operations
        public MVConfig GetConfig()
        {
            return m_seq.GetConfig();
        }

        // Convert type tags, writing remapped results to a
        // memory representation of that type.
        public MVValueSequence RemapIds(RemapIdsDelegate remapDel)
        {
            MVValueSequence inner = m_seq.RemapIds(remapDel);
            // Returning this when nothing changed lets callers detect a no-op by reference.
            if (inner == m_seq)
            {
                return this;
            }
            return new MVLimit(inner, m_start, m_count);
        }

        // Convert type tags, writing remapped results to a
        // different type
        public MVValueSequence RemapIdToValue(RemapIdToValueDelegate remapDel, MVConfig newConfig)
        {
            MVValueSequence inner = m_seq.RemapIdToValue(remapDel, newConfig);
            if (inner == m_seq)
            {
                return this;
            }
            return new MVLimit(inner, m_start, m_count);
        }

        // Convert type tags, writing remapped results to a
        // different type
        public MVValueSequence RemapIdToValue2(RemapIdToValueDelegate remapDel, MVConfig newConfig)
        {
            MVValueSequence inner = m_seq.RemapIdToValue2(remapDel, newConfig);
            // Unlike RemapIdToValue, this always builds a new MVLimit.
            return new MVLimit(inner, m_start, m_count);
        }

        // Map (and potentially combine) sequences by returning a
        // new sequence, or a replacement sequence for the sequence passed in.
        // NOTE: Can be used for all fast transformations.
        //       Sometimes this method is called by independent top level code that
        //       is trying to call with information in the contained classes.  If this
        //       code conformed to expectations it would not be possible to transform
        //       these representations and perform needed optimizations.  Instead, we
        //       give the caller an opportunity to exploit the container.  It operates
        //       optimistically, and then defers.  Simpler transforms (eg, a store) have
        //       less of an opportunity to transform.
        public MVValueSequence RemapSequences(RemapSequencesDelegate remapDel)
        {
            MVValueSequence inner = m_seq.RemapSequences(remapDel);
            if (inner == m_seq)
            {
                // remapDel sees the limit itself, so it can replace the whole limited view.
                inner = this;
            }
            else
            {
                inner = new MVLimit(inner, m_start, m_count);
            }
            return remapDel(inner);
        }

        // Map (and potentially combine) sequences by returning a
        // new sequence, or a replacement sequence for the sequence passed in.
        // NOTE: Can be used for fast selective transformations.
        //       Sometimes this method is called by independent top level code that
        //       is trying to call with information in the contained classes.  If this
        //       code conformed to expectations it would not be possible to transform
        //       these representations and perform needed optimizations.  Instead, we
        //       give the caller an opportunity to exploit the container.  It operates
        //       optimistically, and then defers.  Simpler transforms (eg, a store) have
        //       less of an opportunity to transform.
        public MVValueSequence RemapSequences(MVRemapSequencesVisitor visitor)
        {
            return MVInternalUtils_Visitor.ProcessVisitor(this, visitor);
        }

        // Normalization is used to compact deep trees into
        // terse representations; to combine objects into more
        // powerful forms; to identify optimizations, etc.
        // Invoking this should preserve XML Output tags; but
        // the generated sequence can use any tags that are fitting.
        public MVValueSequence NormalizeSequence()
        {
            MVValueSequence inner = m_seq.NormalizeSequence();
            if (inner is MVLimit)
            {
                // Nested limits collapse into one by adding their starts; the outer count is kept.
                return new MVLimit((inner as MVLimit).m_seq, m_start + (inner as MVLimit).m_start, m_count);
            }
            if (m_start == 0 && inner is MVMeshedSequence)
            {
                // A limit that starts at zero over a meshed sequence is handed to the mesh's own
                // LimitToTop.
                return inner.LimitToTop(m_count);
            }
            if (inner is MVList)
            {
                // A list limits itself, which can drop its unused sequences.
                return inner.Limit(m_start, m_count);
            }
            if (inner == m_seq)
            {
                return this;
            }
            return new MVLimit(inner, m_start, m_count);
        }

        // Limit the sequence from the top
        public MVValueSequence LimitToTop(ulong count)
        {
            return new MVLimit(m_seq, m_start, count);
        }

        // Limit from the bottom
        public MVValueSequence LimitToBottom(ulong start)
        {
            // start must not exceed m_count, or the count wraps.
            return new MVLimit(m_seq, m_start + start, m_count - start);
        }

        // Limit from the top and bottom.
        public MVValueSequence Limit(ulong start, ulong count)
        {
            // Limits are taken relative to this view and rebased onto the inner sequence, so they
            // never nest.
            return new MVLimit(m_seq, m_start + start, count);
        }

        // Box the MVType component of the sequence.
        // Return the size of the box at 'start'.
        //
        // This is used to provide the capability to
        // count rows by MVType, and perform similarly
        // useful optimizations.
        public ulong GetCountBeforeNextMVType(ulong start)
        {
            ulong result = m_seq.GetCountBeforeNextMVType(m_start + start);
            if (result > m_count - start)
            {
                result = m_count - start;
            }
            return result;
        }

        // Inspect part of a sequence, discovering its minimum and maximum
        // values.  These functions are used to provide type optimization
        // (Int32), and in tests.
        public void GetMinMaxValue(ulong start, ulong count, out MVValue min, out MVValue max)
        {
            m_seq.GetMinMaxValue(m_start + start, count, out min, out max);
        }

        // Get the possible lowest bit of variance in this range
        public int GetLowBitOfVariance(ulong start, ulong count)
        {
            return m_seq.GetLowBitOfVariance(m_start + start, count);
        }

        // Inspect whether two ranges of elements match
        public bool RangeEquals(ulong myStart, MVValueSequence other, ulong otherStart, ulong count)
        {
            return m_seq.RangeEquals(m_start + myStart, other, otherStart, count);
        }

        // Methods which add or subtract constants or other sequences ..
        //
        // Add scalar
        public MVValueSequence Add(MVValue amount)
        {
            return new MVLimit(m_seq.Add(amount), m_start, m_count);
        }

        // Multiply by a power-of-two only
        public MVValueSequence Multiply(ulong amount)
        {
            return new MVLimit(m_seq.Multiply(amount), m_start, m_count);
        }

        // Sequence Addition
        //
        public MVValueSequence Add(MVValueSequence other)
        {
            return MVInternalUtils_AddSequence.AddSeq(this, other);
        }

        // Constifying methods.  Combining these allows you to optimize
        // across lists of conditions.
        public bool IsConst()
        {
            // A single element is both constant and one id.
            if (m_count == 1)
                return true;

            MVValue v = m_seq.GetValue(m_start);
            // Counts equal values from the first one onward; the view is constant when the run
            // covers all m_count values.
            return m_seq.GetCountInValueRange(m_start, v, v) >= m_count;
        }

        public bool IsValueAndIdConst()
        {
            if (m_count == 1)
                return true;

            MVValue v = m_seq.GetValue(m_start);
            if (m_seq.GetCountInValueRange(m_start, v, v) < m_count)
                return false;

            // Besides one value, the whole view must fall within one id span.
            if (m_seq.GetCountBeforeNextId(m_start) < m_count)
                return false;

            return true;
        }

        // Get whether the given range in the subsequence is non-decreasing (sorted).
        public bool IsNondecreasing(ulong start, ulong count)
        {
            return m_seq.IsNondecreasing(m_start + start, count);
        }

        // Method for comparing sequences by contents
        public override bool Equals(object obj)
        {
            return MVInternalUtils_Equality.Equals(this, obj);
        }

        public override int GetHashCode()
        {
            return MVInternalUtils_Equality.GetHashCode(this);
        }

        //  This method takes in an index seqeuence, which indicates the selected
        //   entries of the child sequence which are to be used to index into the
        //   parent object. The algorithm reverses the lens and returns a sequence
        //   which can be used to index into the parent sequence.
        public MVValueSequence ReverseLens(MVValueSequence childSequence, MVValueSequence childIndexes)
        {
            ulong realStart = 0;
            ulong realCount = childIndexes.GetCount();
            if (m_start > 0)
            {
                // Indexes below m_start are skipped; this assumes childIndexes is sorted.
                realStart = childIndexes.GetCountInValueRange(0, new MVInt64(0), new MVInt64(m_start - 1));
                realCount -= realStart;
            }
            if (m_start + m_count < m_seq.GetCount())
            {
                // Only the indexes that fall within this view's range are kept.
                realCount = childIndexes.GetCountInValueRange(realStart, new MVInt64(m_start), new MVInt64(m_start + m_count - 1));
            }
            MVValueSequence newStart = (realStart > 0 || realCount < childIndexes.GetCount()) ? childIndexes.Limit(realStart, realCount) : childIndexes;

            if (m_start == 0)
                return newStart;
            // Indexes are shifted into this view's space; 0 - m_start wraps, so Add subtracts.
            return newStart.Add(new MVInt64(0 - m_start));
        }

        //    Create an index for sorting a sequence
        public MVValueSequence CreateSortedIndex(ulong start, ulong count)
        {
            MVValueSequence ret = m_seq.CreateSortedIndex(m_start + start, count);
            if (m_start == 0)
                return ret;
            // The inner sort index is absolute and is shifted back by m_start.
            return ret.Add(new MVInt64(0 - m_start));
        }


        //    Create an index for sorting a sequence, and populate 'dupStatus' to contain
        //    a value for each element of the sorted sequence, indicating whether the next
        //    element has a value greater than the element, whether the next element is
        //    identical, or whether this is the last element.
        public MVValueSequence CreateSortedIndexWithDupStatus(ulong start, ulong count, out MVValueSequence dupStatus)
        {
            MVValueSequence ret = m_seq.CreateSortedIndexWithDupStatus(m_start + start, count, out dupStatus);
            if (m_start == 0)
                return ret;
            return ret.Add(new MVInt64(0 - m_start));
        }

        //  What it sounds like.
        public MVValueSequence ExtractValues(MVValueSequence indexes)
        {
            return MVInternalUtils_ExtractValues.ExtractValues(this, indexes);
        }

        // Reverse the order of the sequence by returning a new sequence.
        public MVValueSequence ReverseOrder()
        {
            // In the reversed inner sequence the view starts after the elements that followed it;
            // with 10 inner values, start 2 and count 3, the new start is 5.
            return new MVLimit(m_seq.ReverseOrder(), m_seq.GetCount() - m_start - m_count, m_count);
        }

        // Return a 'NOT' of the sequence
        public MVValueSequence LogicalNot(MVValue other)
        {
            // The NOT applies to the whole inner sequence and is then limited.
            return m_seq.LogicalNot(other).Limit(m_start, m_count);
        }

        // This is used by the remapSequences framework;
        // converting value types is an important efficiency
        // optimization.
        public MVValueSequence ConvertValueType(ValueTypeConvertDelegate convertDel, MVConfig newConfig)
        {
            return new MVLimit(m_seq.ConvertValueType(convertDel, newConfig), m_start, m_count);
        }

        //    This method is for searching a sorted sequence.  It provides the count
        //    of matching values in the searchLow and searchHigh inclusive bounds.
        //    The matchStart return value is relative to searchStart.  It is more
        //    expensive to do a variety of BinarySearchValueRange searches on a large
        //    sequence in a chain (with different low and high bounds) then to make
        //    the sequence smaller and search it all at once.
        public bool BinarySearchValueRange(MVValue searchLow, MVValue searchHigh,
                                              ulong searchStart, ulong searchCount,
                                              out ulong matchStart, out ulong matchCount)
        {
            ulong realStart;
            bool res = m_seq.BinarySearchValueRange(searchLow, searchHigh, searchStart + m_start, searchCount,
                out realStart, out matchCount);
            // The inner search reports absolute positions, which are converted back relative to
            // this view.
            matchStart = realStart - m_start;
            return res;
        }

        // Methods that negate or subtract constants or other sequences ..
        //
        // Negate
        public MVValueSequence Negate()
        {
            return new MVLimit(m_seq.Negate(), m_start, m_count);
        }

        // Sequence Subtraction
        //
        public MVValueSequence Subtract(MVValueSequence other)
        {
            return MVInternalUtils_AddSequence.SubtractSeq(this, other);
        }
        #endregion //MVValueSequence Implementation
    }
}
