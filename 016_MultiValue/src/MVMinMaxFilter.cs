/*
 * Wraps another value sequence and presents each of its values limited to the range from a minimum
 * to a maximum value, either by clamping to an edge or, with rollover, by wrapping around inside
 * the range using 64-bit modulo arithmetic. The limiting function is picked once in the
 * constructor and applied lazily, each time a value is read through GetValue or the filter's
 * enumerator, while ids, counts and config come straight from the inner sequence. Queries and
 * arithmetic that depend on values first build a plain sequence of the already limited values
 * through CreateNoMinMaxSequence, then forward the call to it with the start re-based to 0.
 * Operations that only slice, reorder or re-id positions wrap the inner sequence's result in a new
 * filter with the same settings.
 */
using System;

namespace MultiValue
{
    /// <summary>
    /// The MVMinMaxFilter class represents a sequence that has a minimum and maximum value.
    /// All values that would otherwise be outside the range are limited to the closest
    /// edge of the range.
    ///
    /// If the rollover flag is true then the sequence is reomapped to be within the min max
    /// range using modulo (if possible).
    /// </summary>
    public class MVMinMaxFilter : MVValueSequence
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="inner">underlying sequence</param>
        /// <param name="min">minimum value</param>
        /// <param name="max">maximum value</param>
        /// <param name="rollover">values can rollover within the minimum and maximum range</param>
        public MVMinMaxFilter(MVValueSequence inner, MVValue min, MVValue max, bool rollover)
        {
            if (inner == null)
            {
                throw new ArgumentNullException("inner");
            }

            if (min == null)
            {
                throw new ArgumentNullException("min");
            }

            if (max == null)
            {
                throw new ArgumentNullException("max");
            }

            // The check is strict, so equal min and max are rejected as well as a reversed range;
            // the inner format is used only to render the two values in the message.
            if (min.CompareTo(max) >= 0)
            {
                throw new ArgumentException(String.Format("min value {0} must be less then max value {1}",
                    min.Format(inner.GetConfig().format), max.Format(inner.GetConfig().format)));
            }

            m_inner = inner;
            m_min = min;
            m_max = max;
            m_valueType = MVValueConvert.GetTypeFromConfig(inner.GetConfig());

            // Rollover works on Int64 copies of the bounds, so the inner value type and both
            // bounds must convert, and the bit length must fit in 64 bits.
            if (rollover)
            {
                if (!MVValueConvert.IsConvertible(MVValueConvert.GetTypeFromConfig(inner.GetConfig())))
                {
                    throw new ArgumentException("Inner sequence is not convertible");
                }

                if (inner.GetConfig().length > 64)
                {
                    throw new ArgumentException("Inner sequence bit length more than 64 - not supported");
                }

                if (!MVValueConvert.IsConvertible(min))
                {
                    throw new ArgumentException("Min value is not convertible");
                }

                if (!MVValueConvert.IsConvertible(max))
                {
                    throw new ArgumentException("Max value is not convertible");
                }

                m_lmin = MVValueConvert.ToInt64(min);
                m_lmax = MVValueConvert.ToInt64(max);
                // m_ldiff is the number of integers in the inclusive range; for example, min 10
                // and max 19 give 19 - 10 + 1 = 10.
                m_ldiff = MVValueConvert.ToInt64(max) - m_lmin + 1;
            }

            m_rollover = rollover;
            // The algorithm is bound once here, so every later LimitValue call uses the same mode
            // without re-checking the flag.
            m_limitAlgorithm = m_rollover ? (LimitAlgorithm)RolloverValue : (LimitAlgorithm)LimitToMinMaxValue;
        }

        public MVValueSequence GetInnerSequence()
        {
            return m_inner;
        }

        public MVValue GetMinValue()
        {
            return m_min;
        }

        public MVValue GetMaxValue()
        {
            return m_max;
        }

        public bool IsRollover()
        {
            return m_rollover;
        }

        /// <summary>
        /// Limiting happens on every read and nothing is cached, so repeated calls recompute the
        /// limited value.
        /// </summary>
        public MVValue GetValue(UInt64 index)
        {
            return LimitValue(m_inner.GetValue(index));
        }

        public MVValue LimitValue(MVValue val)
        {
            return m_limitAlgorithm(val);
        }

        public string GetId(UInt64 index)
        {
            return m_inner.GetId(index);
        }

        public UInt64 GetCount()
        {
            return m_inner.GetCount();
        }

        public MVConfig GetConfig()
        {
            return m_inner.GetConfig();
        }

        /// <summary>
        /// The subset comes from the inner sequence, and the wrapper limits each element as it is
        /// read.
        /// </summary>
        public MVValueSequenceEnumerator GetSubsetEnumerator(UInt64 start, UInt64 count)
        {
            return new MVMinMaxFilterEnumerator(m_inner.GetSubsetEnumerator(start, count), this);
        }

        /// <summary>
        /// The format argument is ignored, and the call falls through to the default object
        /// ToString.
        /// </summary>
        public string ToString(MVValueFormat format)
        {
            return ToString();
        }

        /// <summary>
        /// Writes a minmax element, with a rollover attribute only when rollover is on, then two
        /// named value children serialized in the inner format, and finally the inner sequence's
        /// own XML nested inside the same element.
        /// </summary>
        public void GenerateXML(MVXmlWriter xw, MVXmlSerializationOptions opts)
        {
            xw.WriteStartElement("minmax");
            if (m_rollover)
            {
                xw.WriteAttributeString("rollover", "1");
            }
            xw.WriteStartElement("value");
            xw.WriteAttributeString("name", "minValue");
            xw.WriteString(m_min.Serialize(this.GetConfig().format));
            xw.WriteEndElement();
            xw.WriteStartElement("value");
            xw.WriteAttributeString("name", "maxValue");
            xw.WriteString(m_max.Serialize(this.GetConfig().format));
            xw.WriteEndElement();
            MVXml.GenerateXml(xw, m_inner, opts);
            xw.WriteEndElement();
        }

        public UInt64 GetCountBeforeNextId(UInt64 start)
        {
            return m_inner.GetCountBeforeNextId(start);
        }

        /// <summary>
        /// The materialized sequence covers everything from start to the end, so its index 0
        /// corresponds to start, and start is expected to be at most GetCount().
        /// </summary>
        public UInt64 GetCountBeforeValueRange(UInt64 start, MVValue low, MVValue high)
        {
            MVValueSequence tmp = CreateNoMinMaxSequence(start, GetCount() - start);
            return tmp.GetCountBeforeValueRange(0, low, high);
        }

        public UInt64 GetCountInValueRange(UInt64 start, MVValue low, MVValue high)
        {
            MVValueSequence tmp = CreateNoMinMaxSequence(start, GetCount() - start);
            return tmp.GetCountInValueRange(0, low, high);
        }

        public UInt64 GetCountBeforeNextMVType(UInt64 start)
        {
            return m_inner.GetCountBeforeNextMVType(start);
        }

        public void GetMinMaxValue(UInt64 start, UInt64 count, out MVValue min, out MVValue max)
        {
            MVValueSequence tmp = CreateNoMinMaxSequence(start, count);
            tmp.GetMinMaxValue(0, count, out min, out max);
        }

        public int GetLowBitOfVariance(UInt64 start, UInt64 count)
        {
            MVValueSequence tmp = CreateNoMinMaxSequence(start, count);
            return tmp.GetLowBitOfVariance(0, count);
        }

        /// <summary>
        /// Fast path: another filter with the same mode and bounds is equal over the range when the
        /// unfiltered inner ranges are equal. Otherwise the limited values are materialized and
        /// compared directly.
        /// </summary>
        public bool RangeEquals(UInt64 myStart, MVValueSequence other, UInt64 otherStart, UInt64 count)
        {
            MVMinMaxFilter m = other as MVMinMaxFilter;

            if (m != null &&
                m.m_rollover.Equals(m_rollover) &&
                m.m_min.Equals(m_min) &&
                m.m_max.Equals(m_max) &&
                m.m_inner.RangeEquals(otherStart, m_inner, myStart, count))
            {
                return true;
            }

            MVValueSequence tmp = CreateNoMinMaxSequence(myStart, count);
            return tmp.RangeEquals(0, other, otherStart, count);
        }

        public override bool Equals(object obj)
        {
            return MVInternalUtils_Equality.Equals(this, obj);
        }

        public override int GetHashCode()
        {
            return MVInternalUtils_Equality.GetHashCode(this);
        }

        /// <summary>
        /// If the inner sequence is constant, limiting maps every element to the same result.
        /// Otherwise the whole limited sequence is built and checked, since clamping can make
        /// differing values equal.
        /// </summary>
        public bool IsConst()
        {
            if (m_inner.IsConst())
            {
                return true;
            }
            MVValueSequence tmp = CreateNoMinMaxSequence(0, GetCount());
            return tmp.IsConst();
        }

        public bool IsValueAndIdConst()
        {
            if (m_inner.IsValueAndIdConst())
            {
                return true;
            }
            MVValueSequence tmp = CreateNoMinMaxSequence(0, GetCount());
            return tmp.IsValueAndIdConst();
        }

        /// <summary>
        /// The shortcut uses IsConst and GetCount over the whole sequence, not just the requested
        /// range, and IsConst may itself build the full limited sequence.
        /// </summary>
        public bool IsNondecreasing(UInt64 start, UInt64 count)
        {
            if (IsConst() || GetCount() < 2)
            {
                return true;
            }
            MVValueSequence tmp = CreateNoMinMaxSequence(start, count);
            return tmp.IsNondecreasing(0, count);
        }

        /// <summary>
        /// Limiting keeps each position in place and drops none, so child indexes map back
        /// unchanged.
        /// </summary>
        public MVValueSequence ReverseLens(MVValueSequence childSequence, MVValueSequence childIndexes)
        {
			return childIndexes;
        }

        /// <summary>
        /// Indexes from the materialized sequence are relative to start; adding start shifts them
        /// back, so with start 5 a local index 0 becomes 5.
        /// </summary>
        public MVValueSequence CreateSortedIndex(UInt64 start, UInt64 count)
        {
            MVValueSequence tmp = CreateNoMinMaxSequence(start, count);
            MVValueSequence res = tmp.CreateSortedIndex(0, count);
            if (start != 0)
            {
                res = res.Add(new MVInt64(start));
            }
            return res;
        }

        public bool BinarySearchValueRange(MVValue searchLow, MVValue searchHigh, UInt64 searchStart, UInt64 searchCount, out UInt64 matchStart, out UInt64 matchCount)
        {
            return MVNotOptimized.BinarySearchValueRange(this, searchLow, searchHigh, searchStart, searchCount, out matchStart, out matchCount);
        }

        /// <summary>
        /// Same re-basing as CreateSortedIndex; dupStatus comes straight from the materialized
        /// sequence.
        /// </summary>
        public MVValueSequence CreateSortedIndexWithDupStatus(UInt64 start, UInt64 count, out MVValueSequence dupStatus)
        {
            MVValueSequence tmp = CreateNoMinMaxSequence(start, count);
            MVValueSequence res = tmp.CreateSortedIndexWithDupStatus(0, count, out dupStatus);
            if (start != 0)
            {
                res = res.Add(new MVInt64(start));
            }
            return res;
        }

        /// <summary>
        /// Re-identifying does not change values, so the same limits can be applied again on top of
        /// the remapped inner sequence; the constructor re-validates the bounds.
        /// </summary>
        public MVValueSequence RemapIds(RemapIdsDelegate remapDel)
        {
            return new MVMinMaxFilter(m_inner.RemapIds(remapDel), m_min, m_max, m_rollover);
        }

        public MVValueSequence RemapIdToValue(RemapIdToValueDelegate remapDel, MVConfig newConfig)
        {
            MVValueSequence tmp = CreateNoMinMaxSequence(0, GetCount());
            return tmp.RemapIdToValue(remapDel, newConfig);
        }

        public MVValueSequence RemapIdToValue2(RemapIdToValueDelegate remapDel, MVConfig newConfig)
        {
            return m_inner.RemapIdToValue2(remapDel, newConfig);
        }

        public MVValueSequence RemapSequences(RemapSequencesDelegate remapDel)
        {
            MVValueSequence tmp = CreateNoMinMaxSequence(0, GetCount());
            return tmp.RemapSequences(remapDel);
        }

        public MVValueSequence RemapSequences(MVRemapSequencesVisitor visitor)
        {
            MVValueSequence tmp = CreateNoMinMaxSequence(0, GetCount());
            return tmp.RemapSequences(visitor);
        }

        public MVValueSequence NormalizeSequence()
        {
            return new MVMinMaxFilter(m_inner.NormalizeSequence(), m_min, m_max, m_rollover);
        }

        public MVValueSequence Add(MVValue amount)
        {
            MVValueSequence tmp = CreateNoMinMaxSequence(0, GetCount());
            return tmp.Add(amount);
        }

        public MVValueSequence Multiply(UInt64 amount)
        {
            MVValueSequence tmp = CreateNoMinMaxSequence(0, GetCount());
            return tmp.Multiply(amount);
        }

        /// <summary>
        /// Values of this sequence are read through the filtered enumerator, so they are already
        /// limited. Each sum is computed at the configured bit length and keeps this sequence's
        /// traffic id, and the result is a plain sequence that is not limited again.
        /// </summary>
        public MVValueSequence Add(MVValueSequence other)
        {
            if (GetCount() != other.GetCount())
            {
                throw new Exception("Sequences must have same count to be added");
            }

            MVSequenceBuilder builder = new MVSequenceBuilder(GetConfig());

            MVValueSequenceEnumerator am1 = GetSubsetEnumerator(0, GetCount());
            MVValueSequenceEnumerator am2 = other.GetSubsetEnumerator(0, GetCount());

            while (am1.MoveNext() && am2.MoveNext())
            {
                builder.Add(am1.Current.Add(am2.Current, GetConfig().length), am1.TrafficId);
            }

            return builder.Get();
        }

        public MVValueSequence Negate()
        {
            MVValueSequence tmp = CreateNoMinMaxSequence(0, GetCount());
            return tmp.Negate();
        }

        public MVValueSequence Subtract(MVValueSequence other)
        {
            if (GetCount() != other.GetCount())
            {
                throw new Exception("Sequences must have same count to be added");
            }

            MVSequenceBuilder builder = new MVSequenceBuilder(GetConfig());

            MVValueSequenceEnumerator am1 = GetSubsetEnumerator(0, GetCount());
            MVValueSequenceEnumerator am2 = other.GetSubsetEnumerator(0, GetCount());

            while (am1.MoveNext() && am2.MoveNext())
            {
                builder.Add(am1.Current.Subtract(am2.Current, GetConfig().length), am1.TrafficId);
            }

            return builder.Get();
        }

        public MVValueSequence LimitToTop(UInt64 count)
        {
            return new MVMinMaxFilter(m_inner.LimitToTop(count), m_min, m_max, m_rollover);
        }

        public MVValueSequence LimitToBottom(UInt64 start)
        {
            return new MVMinMaxFilter(m_inner.LimitToBottom(start), m_min, m_max, m_rollover);
        }


        public MVValueSequence Limit(UInt64 start, UInt64 count)
        {
            return new MVMinMaxFilter(m_inner.Limit(start, count), m_min, m_max, m_rollover);
        }

        public MVValueSequence ExtractValues(MVValueSequence indexes)
        {
            return new MVMinMaxFilter(m_inner.ExtractValues(indexes), m_min, m_max, m_rollover);
        }

        /// <summary>
        /// The replacement value is limited before use. Each element that is zero after limiting
        /// becomes that value, and every other element becomes the zero taken from the argument.
        /// </summary>
        public MVValueSequence LogicalNot(MVValue other)
        {
            MVValue zero = other.GetZero();
            other = LimitValue(other);

            MVSequenceBuilder builder = new MVSequenceBuilder(GetConfig());
            MVValueSequenceEnumerator am = GetSubsetEnumerator(0, GetCount());

            while (am.MoveNext())
            {
                builder.Add(am.Current.IsZero() ? other : zero, am.TrafficId);
            }

            return builder.Get();
        }

        public MVValueSequence ReverseOrder()
        {
            return new MVMinMaxFilter(m_inner.ReverseOrder(), m_min, m_max, m_rollover);
        }

        public MVValueSequence ConvertValueType(ValueTypeConvertDelegate convertDel, MVConfig newConfig)
        {
            MVValueSequence tmp = CreateNoMinMaxSequence(0, GetCount());
            return tmp.ConvertValueType(convertDel, newConfig);
        }

        /// <summary>
        /// Values that cannot be converted, and in-range values, are returned as they are.
        /// Out-of-range values are wrapped and converted back to the inner value type.
        /// </summary>
        private MVValue RolloverValue(MVValue val)
        {
            if (MVValueConvert.IsConvertible(val))
            {
                Int64 lval = MVValueConvert.ToInt64(val);
                if (lval > m_lmax)
                {
                    // Counts upward from min modulo the range size; with min 10, max 19 and value
                    // 23: 10 + (13 % 10) = 13.
                    lval = m_lmin + (lval - m_lmin) % m_ldiff;
                    val = MVValueConvert.ChangeType(new MVInt64((UInt64)lval), m_valueType);
                }
                else if (lval < m_lmin)
                {
                    // Counts downward from max; with min 10, max 19 and value 7: 19 - ((9 - 7) %
                    // 10) = 17, so 9 maps to 19, 8 to 18 and 7 to 17.
                    lval = m_lmax - ((m_lmin - 1L) - lval) % m_ldiff;
                    val = MVValueConvert.ChangeType(new MVInt64((UInt64)lval), m_valueType);
                }
            }
            return val;
        }

        /// <summary>
        /// Special values pass through untouched. An out-of-range value is replaced by one of the
        /// two bounds, and in-range values are returned as they are.
        /// </summary>
        private MVValue LimitToMinMaxValue(MVValue val)
        {
            if (val is MVSpecial)
            {
                return val;
            }

            if (val.CompareTo(m_min) < 0 || val.CompareTo(m_max) > 0)
            {
                // Both distances are computed with the bit-length-aware Negate, Add and Subtract.
                // The result is min when min minus val compares lower than val minus max, and max
                // otherwise.
                MVValue min = val.Negate(this.GetConfig().length).Add(m_min, this.GetConfig().length);
                MVValue max = val.Subtract(m_max, this.GetConfig().length);

                val = (min.CompareTo(max) < 0) ? m_min : m_max;
            }

            return val;
        }

        /// <summary>
        /// Builds a concrete sequence of limited values for the given window, so value queries can
        /// run on it from index 0. Runs that are already in range are copied as slices of the inner
        /// sequence, and only out-of-range stretches are limited one element at a time.
        /// </summary>
        public MVValueSequence CreateNoMinMaxSequence(UInt64 start, UInt64 count)
        {
            MVSequenceBuilder builder = new MVSequenceBuilder(GetConfig(), false);

            UInt64 here = start;
            UInt64 end = start + count;
            while (here < end)
            {
                // The in-range count found at here decides how long a run can be copied without
                // limiting.
                UInt64 min_max_count = m_inner.GetCountInValueRange(here, m_min, m_max);
                if (min_max_count > 0)
                {
                    // The run is clipped so it never goes past the requested window.
                    if (here + min_max_count > end) min_max_count = end - here;
                    builder.Add(m_inner.Limit(here, min_max_count));
                    here += min_max_count;
                    if (here == end) break;
                }
                // From here, elements are limited one by one until one comes back unchanged,
                // meaning it was in range. That element is still added, and the loop then returns
                // to the faster run lookup.
                MVValueSequenceEnumerator am = m_inner.GetSubsetEnumerator(here, end - here);
                while (am.MoveNext())
                {
                    MVValue limit_val = LimitValue(am.Current);
                    builder.Add(limit_val, am.TrafficId);
                    ++here;
                    if (limit_val.Equals(am.Current)) break;
                }
            }

            return builder.Get();
        }

        /// <summary>
        /// Moves in step with the inner enumerator and limits Current on each access, so reading
        /// Current twice limits the value twice.
        /// </summary>
        private class MVMinMaxFilterEnumerator : MVValueSequenceEnumerator
        {
            public MVMinMaxFilterEnumerator(MVValueSequenceEnumerator inner, MVMinMaxFilter filter)
            {
                m_inner = inner;
                m_filter = filter;
            }

            public bool MoveNext()
            {
                return m_inner.MoveNext();
            }

            public MVValue Current
            {
                get { return m_filter.LimitValue(m_inner.Current); }
            }

            public string TrafficId
            {
                get { return m_inner.TrafficId; }
            }

            MVValueSequenceEnumerator m_inner;
            MVMinMaxFilter m_filter;
        }

        /// <summary>
        /// Matches both RolloverValue and LimitToMinMaxValue, so the constructor can bind either
        /// one.
        /// </summary>
        private delegate MVValue LimitAlgorithm(MVValue m);

        private MVValueSequence m_inner;
        private MVValue m_min;
        private MVValue m_max;
        /// <summary>
        /// These three are set only when rollover is on; in clamp mode they stay zero and are not
        /// read.
        /// </summary>
        private Int64 m_ldiff;
        private Int64 m_lmin;
        private Int64 m_lmax;
        private bool m_rollover;
        private LimitAlgorithm m_limitAlgorithm;
        private Type m_valueType;
    }
}
