/*
 * Wraps a container of values under one traffic ID and one MVConfig, and exposes them through the
 * MVValueSequence operations. Each public constructor turns its input into a typed container
 * (MVValue, 32-, 64- or 128-bit, or packed bool), trimmed to cfg.length except for bools. The
 * private constructor adopts an existing container as is. The fields are readonly, and
 * transforming operations such as Limit, Add, Multiply, Negate and ReverseOrder ask the container
 * for a new container and wrap it with the same ID and config. GetCountBeforeValueRange,
 * GetCountInValueRange and RangeEquals first try the container's fast path and fall back to
 * enumerating values when the container returns false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace MultiValue
{
    // A sequence of values with no per-element packet IDs
    public class MVArray : MVValueSequence
    {
        /// <summary>
        /// Holds every element; RemapIds and an unconverted ConvertValueType hand this same
        /// container to the new MVArray they return.
        /// </summary>
        private readonly MVArrayValueContainer m_data;
        /// <summary>
        /// The one ID reported for every element, since the array keeps no per-element IDs.
        /// </summary>
        private readonly string m_trafficId;
        /// <summary>
        /// Supplies length for trimming and arithmetic and format for XML value serialization; it
        /// can be null when built by the MVValue[] constructor.
        /// </summary>
        private readonly MVConfig m_config;

        /// <summary>
        /// ArrayList.ToArray(typeof(MVValue)) throws InvalidCastException if any element is not an
        /// MVValue; cfg must be non-null because cfg.length is read.
        /// </summary>
        public MVArray(System.Collections.ArrayList a, string trafficId, MVConfig cfg)
        {
            m_data = MVArrayValueContainerMVValue.CreateNoCloneTrim((MVValue[])a.ToArray(typeof(MVValue)), cfg.length);
            m_trafficId = trafficId;
            m_config = cfg;
        }

        public MVArray(List<MVValue> a, string trafficId, MVConfig cfg)
        {
            m_data = MVArrayValueContainerMVValue.CreateNoCloneTrim(a.ToArray(), cfg.length);
            m_trafficId = trafficId;
            m_config = cfg;
        }

        /// <summary>
        /// UInt32 elements go to a 32-bit container; the UInt64 and uint128 constructors below do
        /// the same with their own container types, each trimmed to cfg.length.
        /// </summary>
        public MVArray(List<UInt32> a, string trafficId, MVConfig cfg)
        {
            m_data = MVArrayValueContainer32.CreateNoCloneTrim(a.ToArray(), cfg.length);
            m_trafficId = trafficId;
            m_config = cfg;
        }

        public MVArray(List<UInt64> a, string trafficId, MVConfig cfg)
        {
            m_data = MVArrayValueContainer64.CreateNoCloneTrim(a.ToArray(), cfg.length);
            m_trafficId = trafficId;
            m_config = cfg;
        }

        public MVArray(List<uint128> a, string trafficId, MVConfig cfg)
        {
            m_data = MVArrayValueContainer128.CreateNoCloneTrim(a.ToArray(), cfg.length);
            m_trafficId = trafficId;
            m_config = cfg;
        }

        /// <summary>
        /// Bools are packed into 32-bit words by MVArrayValueContainerBool.Create, which takes no
        /// length, so cfg.length plays no part here.
        /// </summary>
        public MVArray(List<bool> a, string trafficId, MVConfig cfg)
        {
            m_data = MVArrayValueContainerBool.Create(a.ToArray());
            m_trafficId = trafficId;
            m_config = cfg;
        }

        /// <summary>
        /// Unlike the other constructors, cfg may be null here; the trim length then falls to 0.
        /// </summary>
        public MVArray(MVValue[] vals, string trafficId, MVConfig cfg)
        {
            m_data = MVArrayValueContainerMVValue.CreateCloneTrim(vals, cfg == null ? 0 : cfg.length);
            m_trafficId = trafficId;
            m_config = cfg;
        }

        public MVArray(MVValue singleVal, string trafficId, MVConfig cfg)
        {
            m_data = MVArrayValueContainerMVValue.CreateSingleTrim(singleVal, cfg.length);
            m_trafficId = trafficId;
            m_config = cfg;
        }

        /// <summary>
        /// Takes count values starting at startIdx of vals, trimmed to cfg.length.
        /// </summary>
        public MVArray(MVValue[] vals, int startIdx, int count, string trafficId, MVConfig cfg)
        {
            m_data = MVArrayValueContainerMVValue.CreateSliceTrim(vals, startIdx, count, cfg.length);
            m_trafficId = trafficId;
            m_config = cfg;
        }

        /// <summary>
        /// Builds a bool array from already packed words: element i is bit (i &amp; 31) of a[i
        /// &gt;&gt; 5], and count says how many bits are valid.
        /// </summary>
        internal static MVArray CreateBoolFrom32(List<UInt32> a, int count, string trafficId, MVConfig cfg)
        {
            return new MVArray(MVArrayValueContainerBool.CreateFrom32(a.ToArray(), count), trafficId, cfg);
        }

        // fast with no clone:
        private MVArray(MVArrayValueContainer vals, string trafficId, MVConfig cfg)
        {
            m_data = vals;
            m_trafficId = trafficId;
            m_config = cfg;
        }

        /// <summary>
        /// Lets RangeEquals hand one MVArray's container to another's so the two containers can
        /// compare directly.
        /// </summary>
        internal MVArrayValueContainer InternalGetListReadOnly()
        {
            return m_data;
        }

        // MVValueSequence methods:
        public MVValue GetValue(ulong index)
        {
            return m_data.GetValue(index);
        }

        /// <summary>
        /// The index is ignored because all elements share m_trafficId.
        /// </summary>
        public string GetId(ulong index)
        {
            return m_trafficId;
        }

        public string GetId()
        {
            return m_trafficId;
        }

        public MVConfig GetConfig()
        {
            return m_config;
        }

        public ulong GetCount()
        {
            return m_data.GetCount();
        }

        /// <summary>
        /// Enumerates from startingIndex to the end; startingIndex must not exceed GetCount(), or
        /// the unsigned subtraction wraps.
        /// </summary>
        public MVValueSequenceEnumerator GetSubsetEnumerator(ulong startingIndex)
        {
            return new MVArrayEnumerator(this, startingIndex, GetCount() - startingIndex);
        }

        public MVValueSequenceEnumerator GetSubsetEnumerator(ulong startingIndex, ulong count)
        {
            return new MVArrayEnumerator(this, startingIndex, count);
        }

        /// <summary>
        /// Formats each value with format, comma-separated inside "[Array: " and "]", so three
        /// values give "[Array: a,b,c]". After the 500th value ", ..." is appended and the loop
        /// stops, keeping output bounded for large arrays.
        /// </summary>
        public string ToString(MVValueFormat format)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[Array: ");
            bool first = true;
            int cap = 500;
            foreach (MVValue v in m_data.GetEnum())
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    sb.Append(",");
                }
                sb.Append(v.Format(format));
                if (--cap == 0)
                {
                    sb.Append(", ...");
                    break;
                }
            }
            sb.Append("]");
            return sb.ToString();
        }

        public override string ToString()
        {
            return ToString(MVValueFormat.kDebug);
        }
        // MVArray local methods:

        public void GenerateXML(MVXmlWriter xw, MVXmlSerializationOptions opts)
        {           
            // we do NOT name this element "sequence", even though MVArray inherits MVValueSequence...
            // we don't want MVArray to be confused with array-sequences backed by MVArrayValueContainer's
            xw.WriteStartElement("array");

            // Attributes must come before any child element, so id and count are written before
            // the container gets a chance to add its own attributes, such as an encoding.
            xw.WriteAttributeString("id", m_trafficId);
            xw.WriteAttributeString("count", m_data.GetCount().ToString());

            // The container writes its own compact form and returns true when it can. When
            // SerializeMVArrayByValue is set, the || short-circuits and the container is never
            // asked, so each value is written as a separate value element using m_config.format.
            if (opts.SerializeMVArrayByValue || !m_data.GenerateXML(xw, m_config))
            {
                foreach (MVValue i in m_data.GetEnum())
                {
                    xw.WriteElementString("value", i.Serialize(m_config.format));
                }
            }

            xw.WriteEndElement(); // array
        }

        public MVValueSequence RemapIds(RemapIdsDelegate remapDel)
        {
            // A changed ID yields a new MVArray over the same container; an unchanged one returns
            // this instance.
            string newId = remapDel(m_trafficId);
            if (newId != m_trafficId)
            {
                return new MVArray(m_data, newId, m_config);
            }
            return this;
        }

        /// <summary>
        /// Hands the whole array to the delegate, whose result replaces it.
        /// </summary>
        public MVValueSequence RemapSequences(RemapSequencesDelegate remapDel)
        {
            return remapDel(this);
        }

        public MVValueSequence RemapSequences(MVRemapSequencesVisitor visitor)
        {
            return MVInternalUtils_Visitor.ProcessVisitor(this, visitor);
        }

        /// <summary>
        /// Already normal: one container under one ID.
        /// </summary>
        public MVValueSequence NormalizeSequence()
        {
            return this;
        }

        public MVValueSequence LimitToTop(ulong count)
        {
            return Limit(0, count);
        }

        /// <summary>
        /// Keeps the elements from start to the end; a start above the count would wrap the
        /// unsigned subtraction.
        /// </summary>
        public MVValueSequence LimitToBottom(ulong start)
        {
            return Limit(start, m_data.GetCount() - start);
        }

        public MVValueSequence Limit(ulong start, ulong count)
        {
            return new MVArray(m_data.Limit(start, count), m_trafficId, m_config);
        }

        public MVValueSequence Limit(ulong start, ulong count, ulong stride)
        {
            return new MVArray(m_data.Limit(start, count, stride), m_trafficId, m_config);
        }

        /// <summary>
        /// Because the ID never changes, no next ID is reached, and the answer is every element
        /// from start on.
        /// </summary>
        public ulong GetCountBeforeNextId(ulong start)
        {
            // data is all same ID:
            return m_data.GetCount() - start;
        }

        /// <summary>
        /// Builds &lt;= from the LessThan and Equals methods the values provide.
        /// </summary>
        bool LessThanOrEqual(MVValue a, MVValue b)
        {
            return a.LessThan(b) || a.Equals(b);
        }

        /// <summary>
        /// Counts values from start that lie outside [low, high], stopping at the first one inside.
        /// For 9, 1, 5 with range 4..6 and start 0, 9 is too high and 1 too low, so the count is 2.
        /// </summary>
        public ulong GetCountBeforeValueRange(ulong start, MVValue low, MVValue high)
        {
            ulong count;
            if (m_data.GetCountBeforeValueRange(start, low, high, out count))
            {
                return count;
            }

            // if desired, we could find subtypes that are sorted and
            // do a binary search instead.   For now, just out-of-order treatment is made fast:
            count = 0;
            foreach (MVValue val in m_data.GetEnum(start))
            {
                if ((LessThanOrEqual(low, val)) && (LessThanOrEqual(val, high)))
                {
                    break;
                }
                count ++;
            }
            return count;
        }

        /// <summary>
        /// Counts the run of consecutive values from start that lie within [low, high], ending at
        /// the first value below low or above high. For 5, 4, 7, 5 with range 4..6 the count is 2.
        /// </summary>
        public ulong GetCountInValueRange(ulong start, MVValue low, MVValue high)
        {
            ulong count;
            if (m_data.GetCountInValueRange(start, low, high, out count))
            {
                return count;
            }

            // if desired, we could find subtypes that are sorted and
            // do a binary search instead.   For now, just out-of-order treatment is made fast:
            count = 0;
            foreach (MVValue val in m_data.GetEnum(start))
            {
                if (val.LessThan(low))
                {
                    break;
                }
                if (high.LessThan(val))
                {
                    break;
                }
                ++count;
            }
            return count;
        }

        /// <summary>
        /// A null result leaves the array unchanged. Otherwise the array becomes an MVCounter built
        /// from the returned value, that value's zero and this array's count, keeping the ID and
        /// taking newConfig.
        /// </summary>
        public MVValueSequence RemapIdToValue(RemapIdToValueDelegate remapDel, MVConfig newConfig)
        {
            MVValue fixedValue = remapDel(m_trafficId);
            if (fixedValue == null)
            {
                return this;
            }
            return new MVCounter(fixedValue, fixedValue.GetZero(), m_data.GetCount(), m_trafficId, newConfig);
        }

        /// <summary>
        /// Unlike RemapIdToValue there is no null check, so the delegate must return a value; the
        /// new MVCounter also gets an empty ID instead of m_trafficId.
        /// </summary>
        public MVValueSequence RemapIdToValue2(RemapIdToValueDelegate remapDel, MVConfig newConfig)
        {
            MVValue fixedValue = remapDel(m_trafficId);
            return new MVCounter(fixedValue, fixedValue.GetZero(), m_data.GetCount(), "", newConfig);
        }

        public ulong GetCountBeforeNextMVType(ulong start)
        {
            return m_data.GetCountBeforeNextMVType(start);
        }

        public void GetMinMaxValue(ulong start, ulong count, out MVValue min, out MVValue max)
        {
            m_data.GetMinMaxValue(start, count, out min, out max);
        }

        public int GetLowBitOfVariance(ulong start, ulong count)
        {
            return m_data.GetLowBitOfVariance(start, count);
        }

        /// <summary>
        /// The container comparison is used only when other is an MVArray and the container reports
        /// that it could decide. Otherwise both ranges are enumerated in step and compared with
        /// Equals, stopping as soon as either enumerator reports no more elements.
        /// </summary>
        public bool RangeEquals(ulong myStart, MVValueSequence other, ulong otherStart, ulong count)
        {
            bool isEqual;
            if ((other is MVArray) && m_data.RangeEquals(myStart, ((MVArray)other).InternalGetListReadOnly(), otherStart, count, out isEqual))
            {
                return isEqual;
            }

            MVValueSequenceEnumerator e1 = GetSubsetEnumerator(myStart, count);
            MVValueSequenceEnumerator e2 = other.GetSubsetEnumerator(otherStart, count);

            while ((e1.MoveNext()) && (e2.MoveNext()))
            {
                if (!(e1.Current.Equals(e2.Current)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The container performs the addition and receives m_config.length; Multiply below works
        /// the same way.
        /// </summary>
        public MVValueSequence Add(MVValue amount)
        {
            return new MVArray(m_data.Add(amount, m_config.length), m_trafficId, m_config);
        }

        public MVValueSequence Multiply(ulong amount)
        {
            return new MVArray(m_data.Multiply(amount, m_config.length), m_trafficId, m_config);
        }

        public MVValueSequence Add(MVValueSequence other)
        {
            return MVInternalUtils_AddSequence.AddSeq(this, other);
        }

        public bool IsConst()
        {
            return m_data.IsConst();
        }

        public bool IsValueAndIdConst()
        {
            // ids are always a const
            return IsConst();
        }

        public bool IsNondecreasing(ulong start, ulong count)
        {
            return m_data.IsNondecreasing(start, count); 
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
        /// Always throws, whatever the arguments.
        /// </summary>
        public MVValueSequence ReverseLens(MVValueSequence childSequence, MVValueSequence childIndexes)
        {
            throw new System.Exception("MVArray cannot use Reverse Lens (because it has no children)");
        }

        public MVValueSequence CreateSortedIndex(ulong start, ulong count)
        {
            return m_data.CreateSortedIndex(start, count);
        }

        public MVValueSequence CreateSortedIndexWithDupStatus(ulong start, ulong count, out MVValueSequence dupStatus)
        {
            return m_data.CreateSortedIndexWithDupStatus(start, count, out dupStatus);
        }

        public MVValueSequence ExtractValues(MVValueSequence indexes)
        {
            // use static helper class, common to all implementations of this interface
            return MVInternalUtils_ExtractValues.ExtractValues(this, indexes);
        }

        public MVValueSequence ReverseOrder()
        {
            return new MVArray(m_data.ReverseOrder(), m_trafficId, m_config);
        }

        /// <summary>
        /// Each zero element becomes other and each nonzero element becomes other's zero, so with
        /// other = 1 the values 0, 3, 0 become 1, 0, 1. MVSequenceBuilder chooses the result's
        /// representation.
        /// </summary>
        public MVValueSequence LogicalNot(MVValue other)
        {
            // ignores container format:
            MVValue zeroValue = (MVValue) other.GetZero();

            MVSequenceBuilder sb = new MVSequenceBuilder(m_config);
            foreach (MVValue val in m_data.GetEnum())
            {
                sb.Add(val.IsZero() ? other : zeroValue, m_trafficId);
            }

            return sb.Get();
        }

        /// <summary>
        /// With no converter only the length can change: a different newConfig.length trims the
        /// container, and an equal one rewraps the same container under newConfig. With a
        /// converter, every value passes through it into an MVArrayBuilder whose capacity is preset
        /// to the element count.
        /// </summary>
        public MVValueSequence ConvertValueType(ValueTypeConvertDelegate convertDel, MVConfig newConfig)
        {
            if (convertDel == null)
            {
                // only trimming length required.   (optimization - we wouldn't get this far if field is NULL)
                if (newConfig.length != m_config.length)
                {
                    return new MVArray(m_data.Trim(newConfig.length), m_trafficId, newConfig);
                }
                return new MVArray(m_data, m_trafficId, newConfig);
            }

            MVArrayBuilder mb = new MVArrayBuilder(m_trafficId, newConfig);
            mb.SetCapacity(m_data.GetCount());
            foreach (MVValue val in m_data.GetEnum())
            {
                mb.Add(convertDel(val));
            }
            return mb.Get();
        }

        public bool BinarySearchValueRange(MVValue searchLow, MVValue searchHigh, ulong searchStart, ulong searchCount, out ulong matchStart, out ulong matchCount)
        {
            // use static helper class, common to all implementations of this interface
            return MVInternalUtils_BinarySearchValueRange.BinarySearchValueRange(this, searchLow, searchHigh, searchStart, searchCount, out matchStart, out matchCount);
        }

        public MVValueSequence Negate()
        {
            return new MVArray(m_data.Negate(m_config.length), m_trafficId, m_config);
        }

        public MVValueSequence Subtract(MVValueSequence other)
        {
            return MVInternalUtils_AddSequence.SubtractSeq(this, other);
        }

        /// <summary>
        /// Walks count elements from startIdx by calling GetValue on the array. It checks no bounds
        /// of its own, so startIdx + count must stay within the array. Current is null until the
        /// first successful MoveNext, and keeps the last value after MoveNext returns false.
        /// </summary>
        public class MVArrayEnumerator : MVValueSequenceEnumerator
        {
            private MVArray a;
            private MVValue current;
            private UInt64 idx;
            private UInt64 remaining;

            public MVArrayEnumerator(MVArray array, UInt64 startIdx, UInt64 count)
            {
                a = array;
                current = null;
                idx = startIdx;
                remaining = count;
            }

            public bool MoveNext()
            {
                if (remaining == 0)
                {
                    return false;
                }
                current = a.GetValue(idx ++);               
                remaining--;
                return true;
            }

            public MVValue Current
            {
                get { return current; }
            }

            /// <summary>
            /// The nested class reads the enclosing array's private m_trafficId, which every
            /// element shares.
            /// </summary>
            public string TrafficId
            {
                get { return a.m_trafficId; }
            }
        }
    }
}
