using System;
using System.Collections.Generic;

namespace MultiValue
{
    /// <summary>
    /// <para>
    /// Storage for true MVArray, w declares the storage type.
    /// </para>
    /// </summary>
    internal class MVArrayValueContainerMVValue : MVArrayValueContainer
    {
        /// <summary>
        /// Readonly reference only; elements are overwritten in place by TrimToLength.
        /// </summary>
        private readonly MVValue[] m_list;

        private MVArrayValueContainerMVValue(MVValue[] vals)
        {
            m_list = vals;
        }

        /// <summary>
        /// Trims the given array in place, so callers passing a shared array see it changed;
        /// CreateCloneTrim clones first to avoid this.
        /// </summary>
        private MVArrayValueContainerMVValue(MVValue[] vals, int length)
        {
            m_list = vals;
            TrimToLength(length);
        }

        /// <summary>Create MVArray without cloning, using given value array. The caller must guarantee the array not be re-used.</summary>
        public static MVArrayValueContainerMVValue CreateNoCloneTrim(MVValue[] vals, int length)
        {
            return new MVArrayValueContainerMVValue(vals, length);
        }

        /// <summary>Create MVArray from clone of given value array</summary>
        public static MVArrayValueContainerMVValue CreateCloneTrim(MVValue[] vals, int length)
        {
            return new MVArrayValueContainerMVValue((MVValue[])vals.Clone(), length);
        }

        /// <summary>Create MVArray from a single value</summary>
        public static MVArrayValueContainerMVValue CreateSingleTrim(MVValue val, int length)
        {
            return new MVArrayValueContainerMVValue(new MVValue[] { val }, length);
        }

        /// <summary>
        /// Create MVArray cloning only <paramref name="count"/> entries from the <paramref name="startIdx"/>-th entry of given value array
        /// </summary>
        public static MVArrayValueContainerMVValue CreateSliceTrim(MVValue[] vals, int startIdx, int count, int length)
        {
            // Only the slice is copied and trimmed, leaving the source array unchanged.
            MVValue[] copy = new MVValue[count];
            Array.Copy(vals, startIdx, copy, 0, count);
            return new MVArrayValueContainerMVValue(copy, length);
        }

        /// <summary>
        /// Clones first, so this container keeps its untrimmed values.
        /// </summary>
        public MVArrayValueContainer Trim(int length) { return CreateCloneTrim(m_list, length); }

        private void TrimToLength(int length)
        {
            for (int i = 0; i < m_list.Length; i++)
            {
                m_list[i] = m_list[i].TrimToBits(length);
            }
        }

        /// @param index Index of value being queried
        /// @throws IndexOutOfBoundsException if the index given is >= the count of the MVArray
        /// @return MVValue at given index
        public MVValue GetValue(UInt64 index)
        {
            return m_list[(int)index];
        }

        /// @return How many entries exist in the array (i.e.: not the array size)
        public UInt64 GetCount()
        {
            return (UInt64)m_list.Length;
        }

        /// @return How many entries prior to the next type
        public UInt64 GetCountBeforeNextMVType(UInt64 start)
        {
            // Returns zero when start is at or past the end.
            UInt64 count = 0;

            // only execute inner loop if we need to, so that we don't try to read value at GetCount()
            if (start < (ulong)m_list.Length)
            {
                // Counts the run of values sharing the type of the value at start, e.g. types
                // [A,A,B] from 0 give 2.
                MVValueType type = GetValue(start).GetValueType();
                for (int i = (int)start; i < m_list.Length; i++)
                {
                    if (GetValue((uint)i).GetValueType() != type)
                        break;
                    count++;
                }
            }

            return count;
        }

        public void GetMinMaxValue(UInt64 start, UInt64 count, out MVValue min, out MVValue max)
        {
            // Requires count of at least 1; start must be a valid index.
            MVValue minResult = m_list[(int)start];
            MVValue maxResult = minResult;

            // The range covers start to start+count-1.
            for (int i = (int)(start + 1); i < (int)(start + count); i++)
            {
                MVValue v = m_list[i];
                if (minResult.LessThan(v)) { minResult = v; }
                if (v.LessThan(maxResult)) { maxResult = v; }
            }

            min = maxResult;
            max = minResult;
        }

        /// <summary>
        /// Returns int.MaxValue when count is 1, since no neighbouring pair exists; stops early at
        /// 0 as no lower bit is possible.
        /// </summary>
        public int GetLowBitOfVariance(UInt64 start, UInt64 count)
        {
            MVValue prev = m_list[(int)start];
            int min = int.MaxValue;
            for (int i = (int)(start + 1); i < (int)(start + count); i++)
            {
                MVValue cur = m_list[i];
                // Lowest bit position at which two neighbouring values differ.
                int diffBit = prev.XOR(cur).GetLowBit();
                if (diffBit < min)
                {
                    min = diffBit;
                    if (min == 0)
                    {
                        return 0;
                    }
                }
                prev = cur;
            }
            return min;
        }

        public MVArrayValueContainer Add(MVValue amount, int length)
        {
            MVValue[] out_2 = new MVValue[m_list.Length];
            for (int i = 0; i < out_2.Length; i++)
            {
                out_2[i] = m_list[i].Add(amount, length);
            }
            // The new array is used without cloning because nothing else refers to it.
            return CreateNoCloneTrim(out_2, length);
        }

        public MVArrayValueContainer Multiply(UInt64 amount, int length)
        {
            MVValue[] out_2 = new MVValue[m_list.Length];
            for (int i = 0; i < out_2.Length; i++)
            {
                out_2[i] = m_list[i].Multiply(amount, length);
            }
            return CreateNoCloneTrim(out_2, length);
        }

        /// Determine whether array holds constant values</summary>
        public bool IsConst()
        {
            // Requires at least one element; an empty array would throw here.
            MVValue prev = m_list[0];
            for (int i = 1; i < m_list.Length; i++)
            {
                MVValue item_2 = m_list[i];
                if (!item_2.Equals(prev)) return false;
            }
            return true;
        }

        /// Check if array holds non-decreasing values</summary>
        public bool IsNondecreasing(UInt64 start, UInt64 count)
        {
            // A count of 0 or 1 gives true.
            for (int i = (int)(start + 1); i < (int)(start + count); i++)
            {
                if (m_list[i].LessThan(m_list[i - 1]))
                    return false;
            }
            return true;
        }


        /// Do indirect comparison of values at given indexes</summary>
        private int indirectCompare(int idx1, int idx2)
        {
            // Ties fall back to index order, so equal values keep their original order even though
            // Array.Sort is not stable.
            int ret = m_list[idx1].CompareTo(m_list[idx2]);

            // tie-break by indexes to ensure stable sorting
            if (ret != 0) return ret;
            else return idx1 - idx2;
        }

        /// Build a sequence of indexes to this array's items, in ascending order</summary>
        public MVValueSequence CreateSortedIndex(UInt64 start, UInt64 count)
        {
            // compute indexes in ascending order
            int[] idxs = new int[count];
            // Indexes stored are absolute positions in this array, not offsets from start.
            for (int i = 0; i < (int)count; i++)
                idxs[i] = i + (int)start;

            Array.Sort(idxs, indirectCompare);

            // Indexes go into a 64-bit decimal sequence.
            MVSequenceBuilder builder = new MVSequenceBuilder(new MVConfig(MVValueFormat.kDecimal, 64));
            for (int i = 0; i < (int)count; i++)
            {
                builder.Add(new MVInt64((ulong)idxs[i]), "");
            }
            return builder.Get();
        }


        /// Build a sequence of indexes to this array's items, in ascending order</summary>
        /// <param name="dupStatusOut">output parameter, being set with a bool sequence where each item<br/>
        ///  indicates whether the corresponding item in the (1)st output array is a duplicate of its predecessor</param>
        public MVValueSequence CreateSortedIndexWithDupStatus(UInt64 start, UInt64 count, out MVValueSequence dupStatus)
        {
            // compute indexes in ascending order
            int[] idxs = new int[count];
            for (int i = 0; i < (int)count; i++)
                idxs[i] = i + (int)start;

            Array.Sort(idxs, indirectCompare);

            MVSequenceBuilder builder = new MVSequenceBuilder(new MVConfig(MVValueFormat.kDecimal, 64));
            MVSequenceBuilder dupStatusBuilder =
                new MVSequenceBuilder(new MVConfig(MVValueFormat.kDecimal, 32));

            bool isDup = false;
            for (int i = 0; i < (int)count; i++)
            {
                // set the main output
                builder.Add(new MVInt64((ulong)idxs[i]), "");

                // compute duplicate status and set the 2nd output
                if (i > 0)
                {
                    // Sorted order puts equal values next to each other, so comparing with the
                    // previous entry finds every duplicate; the first entry is never a duplicate.
                    isDup = (m_list[idxs[i]].Equals(m_list[idxs[i - 1]]));
                }
                // Flags are stored as 32-bit 1 or 0, one per sorted index.
                dupStatusBuilder.Add(isDup ? MVInt32.One : MVInt32.Zero, "");
            }
            dupStatus = dupStatusBuilder.Get();
            return builder.Get();
        }

        public MVArrayValueContainer ReverseOrder()
        {
            int count = m_list.Length;
            MVValue[] output = new MVValue[count];
            for (int i = 0; i < output.Length; i++)
            {
                output[i] = m_list[count - i - 1];
            }
            // No trimming here; values keep their current width.
            return new MVArrayValueContainerMVValue(output);
        }

        public MVArrayValueContainer Limit(UInt64 start, UInt64 count)
        {
            MVValue[] output = new MVValue[count];
            // Requires start+count within the array, or Array.Copy throws.
            Array.Copy(m_list, (int)start, output, 0, (int)count);
            return new MVArrayValueContainerMVValue(output);
        }

        /// <summary>
        /// Reads start, start+stride, start+2*stride and so on; e.g. start 1, count 3, stride 2
        /// reads 1, 3, 5.
        /// </summary>
        public MVArrayValueContainer Limit(UInt64 start, UInt64 count, UInt64 stride)
        {
            MVValue[] output = new MVValue[count];
            int pos = (int)start;
            for (int i = 0; i < (int)count; i++)
            {
                output[i] = m_list[pos];
                pos += ((int)stride);
            }
            return new MVArrayValueContainerMVValue(output);
        }

        public MVArrayValueContainer Negate(int length)
        {
            int count = m_list.Length;
            MVValue[] output = new MVValue[count];
            for (int i = 0; i < output.Length; i++)
            {
                output[i] = m_list[i].Negate(length);
            }
            return new MVArrayValueContainerMVValue(output);
        }

        public IEnumerable<MVValue> GetEnum() { return (m_list); }
        /// <summary>
        /// Start equal to the length gives an empty segment; greater than the length throws.
        /// </summary>
        public IEnumerable<MVValue> GetEnum(UInt64 start) { return new ArraySegment<MVValue>(m_list, (int)start, m_list.Length - (int)start); }

        private bool LessThanOrEqual(MVValue a, MVValue b) { return a.LessThan(b) || a.Equals(b); }

        /// <summary>
        /// Counts values from start up to the first one within [low, high], both ends inclusive; if
        /// none is found the count runs to the end.
        /// </summary>
        public bool GetCountBeforeValueRange(UInt64 start, MVValue low, MVValue high, out UInt64 count)
        {
            count = 0;
            foreach (MVValue curr in GetEnum(start))
            {
                if (LessThanOrEqual(low, curr) && LessThanOrEqual(curr, high))
                {
                    break;
                }
                count++;
            }

            return true;
        }

        /// <summary>
        /// Counts the leading run from start that stays within [low, high]; stops at the first
        /// value outside it.
        /// </summary>
        public bool GetCountInValueRange(UInt64 start, MVValue low, MVValue high, out UInt64 count)
        {
            count = 0;
            foreach (MVValue value in GetEnum(start))
            {
                if (value.LessThan(low))
                {
                    break;
                }
                if (high.LessThan(value))
                {
                    break;
                }
                count++;
            }

            return true;
        }

        // Acceleration of EQUALS comparisons
        public bool RangeEquals(UInt64 myStart, MVArrayValueContainer other,
                               UInt64 otherStart, UInt64 count, out bool isEqual)
        {
            // Can only compare with another MVValue container
            if (!(other is MVArrayValueContainerMVValue))
            {
                isEqual = false;
                // Returning false means no comparison was made, so isEqual carries no result.
                return false;
            }

            MVValue[] otherValueList = ((MVArrayValueContainerMVValue)other).m_list;

            int myIdx = (int)myStart;
            int otherIdx = (int)otherStart;
            // Both ranges must hold count values from their starts; the loop does not check
            // bounds.
            for (int i = 0; i < (int)count; i++)
            {
                if (!m_list[myIdx].Equals(otherValueList[otherIdx]))
                {
                    isEqual = false;
                    return true;
                }
                myIdx++;
                otherIdx++;
            }

            isEqual = true;
            return true;
        }

        public bool GenerateXML(MVXmlWriter xw, MVConfig cfg)
        {
            // False means no XML was written by this container.
            return false;
        }
    }
}
