using System;
using System.Collections.Generic;

namespace MultiValue
{
    /// <summary>
    /// Single dimensional array-backed sequence container
    /// </summary>
    internal class MVArrayValueContainer32 : MVArrayValueContainer
    {
        /// <summary>
        /// Owned value array. Every factory except the private untrimmed constructor masks it to
        /// the requested bit width before any query sees it.
        /// </summary>
        private readonly uint[] m_list;

        /// <summary>
        /// Private constructor without trimming.  Use the static factory functions.
        /// </summary>
        /// <param name="vals"></param>
        private MVArrayValueContainer32(uint[] vals)
        {
            m_list = vals;
        }

        /// <summary>
        /// Private constructor with trimming.  Use the static factory functions.
        /// </summary>
        /// <param name="vals"></param>
        /// <param name="length"></param>
        private MVArrayValueContainer32(uint[] vals, int length)
        {
            m_list = vals;
            // Trimming here rewrites the array in place, so a caller-supplied array is changed as
            // well.
            TrimToLength(length);
        }

        /// <summary>
        /// Factory: Create MVArrayValueContainer32 from a data array.
        /// CAUTION: Data source array is taken as-is and may be used and/or sorted internally.
        /// </summary>
        /// <param name="vals">Data array</param>
        /// <param name="length">The length of each element in bits</param>
        /// <returns>MVArrayValueContainer32 object</returns>
        public static MVArrayValueContainer32 CreateNoCloneTrim(uint[] vals, int length)
        {
            // The caller's array becomes the storage and is masked in place, so the caller sees
            // the trimmed values and must not keep writing to it.
            return new MVArrayValueContainer32(vals, length);
        }

        /// <summary>
        /// Factory: Create MVArrayValueContainer32 from a data array.
        /// Data is cloned for MVArrayValueContainer32 exclusive use.
        /// </summary>
        /// <param name="vals">Data array</param>
        /// <param name="length">The length of each element in bits</param>
        /// <returns>MVArrayValueContainer32 object</returns>
        public static MVArrayValueContainer32 CreateCloneTrim(uint[] vals, int length)
        {
            // The copy keeps the caller's array unchanged by the masking.
            return new MVArrayValueContainer32((uint[])vals.Clone(), length);
        }

        /// <summary>
        /// Factory: Create MVArrayValueContainer32 from a single value.
        /// </summary>
        /// <param name="val">Data value</param>
        /// <param name="length">The length of the value in bits</param>
        /// <returns>MVArrayValueContainer32 object</returns>
        public static MVArrayValueContainer32 CreateSingleTrim(uint val, int length)
        {
            return new MVArrayValueContainer32(new uint[] { val }, length);
        }

        /// <summary>
        /// Factory: Create MVArrayValueContainer32 from slice of data
        /// </summary>
        /// <param name="vals">Data array containing the values</param>
        /// <param name="startIdx">The index of the first value to copy</param>
        /// <param name="count">The number of values to copy</param>
        /// <param name="length">The length of each value in bits</param>
        /// <returns>MVArrayValueContainer32 object</returns>
        public static MVArrayValueContainer32 CreateSliceTrim(uint[] vals, int startIdx, int count, int length)
        {
            uint[] items = new uint[count];
            // Throws if startIdx plus count runs past the end of vals; a count of zero gives an
            // empty container.
            Array.Copy(vals, startIdx, items, 0, count);
            return new MVArrayValueContainer32(items, length);
        }

        /// <summary>
        /// Create a trimmed clone of the container.
        /// </summary>
        /// <param name="length">The length of each element in bits</param>
        /// <returns>The new container</returns>
        public MVArrayValueContainer Trim(int length)
        {
            return CreateCloneTrim(m_list, length);
        }

        /// <summary>
        /// Trim the container to a specific length
        /// </summary>
        /// <param name="length">The length of each value in bits</param>
        private void TrimToLength(int length)
        {
            // A width of 32 or more needs no mask. C# also reduces a uint shift count modulo 32,
            // so 1u << 32 would give 1 and a mask of 0 that would wipe every value.
            if (length >= 32)
            {
                return;
            }

            // Example: a width of 12 gives (1 << 12) - 1 = 0xFFF, which keeps the low 12 bits.
            uint mask = (1u << length) - 1u;
            for (int i = 0; i < m_list.Length; i++)
            {
                m_list[i] &= mask;
            }
        }

        /// <summary>
        /// Read-only access to the internal list.
        /// </summary>
        /// <returns>The internal list</returns>
        internal uint[] InternalGetListReadOnly()
        {
            // This returns the live storage array, not a copy; callers must not modify it.
            return m_list;
        }

        /// <summary>
        /// Get a MVValue for the value at index.
        /// </summary>
        /// <param name="index">The index of the value</param>
        /// <returns>The packaged MVValue</returns>
        public MVValue GetValue(ulong index)
        {
            // The index is narrowed to int, so it must be below the array length.
            return new MVInt32(m_list[(int)index]);
        }

        /// <summary>
        /// Gets the number of values in the container.
        /// </summary>
        /// <returns>The number of values</returns>
        public ulong GetCount()
        {
            return (ulong)m_list.Length;
        }

        public ulong GetCountBeforeNextMVType(ulong start)
        {
            // Every value in this container has one type, so the count runs from start to the end.
            // start must not exceed the length, or the unsigned subtraction wraps.
            return (ulong)m_list.Length - start;
        }

        /// <summary>
        /// Gets the min and max value in the container
        /// </summary>
        /// <param name="start">The starting index</param>
        /// <param name="count">The count of values</param>
        /// <param name="min">The minimum value</param>
        /// <param name="max">The maximum value</param>
        public void GetMinMaxValue(ulong start, ulong count, out MVValue min, out MVValue max)
        {
            // At least one value is required: count must be 1 or more and start must be in range,
            // or this read throws.
            uint curMax = m_list[(int)start];
            uint curMin = curMax;
            for (int valIdx = (int)start + 1; valIdx < (int)(start + count); valIdx++)
            {
                uint test = m_list[valIdx];
                if (curMax < test)
                    curMax = test;
                if (test < curMin)
                    curMin = test;
            }

            min = new MVInt32(curMin);
            max = new MVInt32(curMax);
        }

        /// <summary>
        /// Gets the number representing the index of the low bit of difference between numbers
        /// </summary>
        /// <param name="start">The starting index</param>
        /// <param name="count">The count of values</param>
        /// <returns></returns>
        public int GetLowBitOfVariance(ulong start, ulong count)
        {
            // The result is the lowest bit index at which any two neighbouring values differ.
            // Example: 4, 12, 20 give XORs 8 and 24, whose lowest set bit is 3.
            uint prevVal = m_list[(int)start];
            // When count is 1 the loop never runs, and int.MaxValue is returned to mean no
            // difference was found.
            int runningLowBit = int.MaxValue;
            for (int valIdx = (int)start + 1; valIdx < (int)(start + count); valIdx++)
            {
                uint test = m_list[valIdx];
                int testLowBit = MVInt32.GetLowBit(prevVal ^ test);
                if (testLowBit < runningLowBit)
                {
                    runningLowBit = testLowBit;
                    // Bit 0 is the lowest possible result, so the scan stops early.
                    if (runningLowBit == 0)
                        return 0;
                }
                prevVal = test;
            }

            return runningLowBit;
        }

        public MVArrayValueContainer Add(MVValue amount, int length)
        {
            // The amount must be an MVInt32, or this cast throws.
            uint ivalue = ((MVInt32)amount).GetAsUInt();
            uint[] outVals = new uint[m_list.Length];
            uint intMask = length >= 32 ? uint.MaxValue : ((1u << length) - 1u);
            for (int i = 0; i < outVals.Length; i++)
            {
                // Unsigned addition wraps at 2^32 before the mask is applied. Example: 0xFFFFFFFF
                // + 2 gives 1, and with a width of 8 the result is then ANDed with 0xFF.
                outVals[i] = (m_list[i] + ivalue) & intMask;
            }

            return new MVArrayValueContainer32(outVals);
        }

        public MVArrayValueContainer Multiply(ulong amount, int length)
        {
            // Only the low 32 bits of the factor are used.
            uint factor = (uint)amount;
            uint[] outVals = new uint[m_list.Length];
            uint intMask = length >= 32 ? uint.MaxValue : ((1u << length) - 1u);
            for (int i = 0; i < outVals.Length; i++)
            {
                // The product wraps modulo 2^32 and is then cut to the width.
                outVals[i] = (m_list[i] * factor) & intMask;
            }

            return new MVArrayValueContainer32(outVals);
        }

        public bool IsConst()
        {
            // An empty container throws here; there must be at least one value.
            uint firstVal = m_list[0];
            for (int i = 1; i < m_list.Length; i++)
            {
                if (m_list[i] != firstVal)
                {
                    return false;
                }
            }

            // If we went through all values, then they are all the same.
            return true;
        }

        public bool IsNondecreasing(ulong start, ulong count)
        {
            // When count is 0 or 1 the loop does not run and the result is true.
            for (int i = (int)start + 1; i < (int)(start + count); i++)
            {
                if (m_list[i] < m_list[i - 1])
                {
                    return false;
                }
            }

            // If we went through all values, then they are all nondecreasing.
            return true;
        }

        /// <summary>
        /// The index tie-break gives a full ordering with no ties, so equal values keep their
        /// original index order even though Array.Sort is not stable. Indexes are array positions,
        /// so the subtraction cannot overflow.
        /// </summary>
        private int indirectCompare(int idx1, int idx2)
        {
            uint val1 = m_list[idx1];
            uint val2 = m_list[idx2];
            if (val1 == val2)
            {
                // Recover stable sort - compare based on indexes.
                return idx1 - idx2;
            }
            else if (val1 < val2)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }

        public MVValueSequence CreateSortedIndex(ulong start, ulong count)
        {
            int[] sortedIndexes = new int[count];
            for (int i = 0; i < (int)count; i++)
            {
                // The entries are absolute indexes into m_list, not offsets from start.
                sortedIndexes[i] = i + (int)start;
            }

            Array.Sort(sortedIndexes, indirectCompare);

            MVSequenceBuilder sortedIndex = new MVSequenceBuilder(new MVConfig(MVValueFormat.kDecimal, 64));
            for (int i = 0; i < (int)count; i++)
            {
                // Each output entry is an original index, in ascending order of the values at
                // those indexes.
                sortedIndex.Add(new MVInt64((ulong)sortedIndexes[i]), "");
            }

            return sortedIndex.Get();
        }

        public MVValueSequence CreateSortedIndexWithDupStatus(ulong start, ulong count, out MVValueSequence dupStatus)
        {
            int[] sortedIndexes = new int[count];
            for (int i = 0; i < (int)count; i++)
            {
                sortedIndexes[i] = i + (int)start;
            }

            Array.Sort(sortedIndexes, indirectCompare);

            MVSequenceBuilder sortedIndex = new MVSequenceBuilder(new MVConfig(MVValueFormat.kDecimal, 64));
            MVSequenceBuilder dupStatusBuilder = new MVSequenceBuilder(new MVConfig(MVValueFormat.kDecimal, 32));
            // The first entry in sorted order is always flagged 0.
            bool isDup = false;
            for (int i = 0; i < (int)count; i++)
            {
                sortedIndex.Add(new MVInt64((ulong)sortedIndexes[i]), "");
                if (i > 0)
                {
                    // Sorting places equal values next to each other, so comparing with the
                    // previous entry marks every repeat after the first of its group with 1.
                    // Example: values 5, 3, 5 sort as indexes 1, 0, 2 with flags 0, 0, 1.
                    isDup = m_list[sortedIndexes[i]] == m_list[sortedIndexes[i - 1]];
                }
                dupStatusBuilder.Add(isDup ? MVInt32.One : MVInt32.Zero, "");
            }

            dupStatus = dupStatusBuilder.Get();
            return sortedIndex.Get();
        }

        public MVArrayValueContainer ReverseOrder()
        {
            uint[] outVals = new uint[m_list.Length];
            for (int i = 0; i < outVals.Length; i++)
            {
                outVals[i] = m_list[outVals.Length - i - 1];
            }

            return new MVArrayValueContainer32(outVals);
        }

        public MVArrayValueContainer Limit(ulong start, ulong count)
        {
            uint[] outVals = new uint[count];
            // Throws if start + count runs past the end; the values are already trimmed, so they
            // are copied without masking.
            Array.Copy(m_list, (int)start, outVals, 0, (int)count);
            return new MVArrayValueContainer32(outVals);
        }

        public MVArrayValueContainer Limit(ulong start, ulong count, ulong stride)
        {
            uint[] outVals = new uint[count];
            int pos = (int)start;
            for (int i = 0; i < (int)count; i++)
            {
                outVals[i] = m_list[pos];
                // The stride is added after each read, so the last index read is start + (count -
                // 1) * stride, and that index must be in range.
                pos += (int)stride;
            }

            return new MVArrayValueContainer32(outVals);
        }

        public MVArrayValueContainer Negate(int length)
        {
            uint[] outVals = new uint[m_list.Length];
            uint intMask = length >= 32 ? uint.MaxValue : ((1u << length) - 1u);
            for (int i = 0; i < outVals.Length; i++)
            {
                // This is two's complement negation, then the mask. Example: 1 with a width of 8
                // gives 0xFF, and 0 stays 0.
                outVals[i] = (~m_list[i] + 1u) & intMask;
            }

            return new MVArrayValueContainer32(outVals);
        }

        public IEnumerable<MVValue> GetEnum()
        {
            foreach (uint val in m_list)
            {
                yield return new MVInt32(val);
            }
        }

        public IEnumerable<MVValue> GetEnum(ulong start)
        {
            for (int i = (int)start; i < m_list.Length; i++)
            {
                yield return new MVInt32(m_list[i]);
            }
        }

        public bool GetCountBeforeValueRange(ulong start, MVValue lowVal, MVValue highVal, out ulong count)
        {
            // A false return means the bound types do not match this container, and the count is
            // left as 0.
            if (!(lowVal is MVInt32) || !(highVal is MVInt32))
            {
                count = 0;
                return false;
            }

            uint low = ((MVInt32)lowVal).GetAsUInt();
            uint high = ((MVInt32)highVal).GetAsUInt();
            for (int i = (int)start; i < m_list.Length; i++)
            {
                uint val = m_list[i];
                // Both bounds are inclusive. The count is the number of values skipped before the
                // first one in range. Example: values 1, 2, 7 with bounds 5 to 9 give 2.
                if (low <= val && val <= high)
                {
                    count = (ulong)i - start;
                    return true;
                }
            }

            count = (ulong)m_list.Length - start;
            return true;
        }

        public bool GetCountInValueRange(ulong start, MVValue lowVal, MVValue highVal, out ulong count)
        {
            if (!(lowVal is MVInt32) || !(highVal is MVInt32))
            {
                count = 0;
                return false;
            }

            uint low = ((MVInt32)lowVal).GetAsUInt();
            uint high = ((MVInt32)highVal).GetAsUInt();
            for (int i = (int)start; i < m_list.Length; i++)
            {
                uint val = m_list[i];
                // This counts the run of in-range values starting at start, and stops at the first
                // value outside the range.
                if (low > val || val > high)
                {
                    count = (ulong)i - start;
                    return true;
                }
            }

            count = (ulong)m_list.Length - start;
            return true;
        }

        public bool RangeEquals(ulong myStart, MVArrayValueContainer other, ulong otherStart, ulong count, out bool isEqual)
        {
            // A false return means the other container is a different kind, so the comparison was
            // not done.
            if (!(other is MVArrayValueContainer32))
            {
                isEqual = false;
                return false;
            }

            MVArrayValueContainer32 otherFixed = (MVArrayValueContainer32)other;
            uint[] otherVals = otherFixed.m_list;
            int myPos = (int)myStart;
            int otherPos = (int)otherStart;
            for (int i = 0; i < (int)count; i++)
            {
                // The caller must make sure both ranges are within bounds; the first mismatch ends
                // the scan.
                if (m_list[myPos] != otherVals[otherPos])
                {
                    isEqual = false;
                    return true;
                }
                myPos++;
                otherPos++;
            }

            isEqual = true;
            return true;
        }

        public bool GenerateXML(MVXmlWriter xw, MVConfig cfg)
        {
            // An empty container writes nothing, not even the encoding attribute.
            if (m_list.Length == 0)
            {
                // Nothing to report.
                return true;
            }

            xw.WriteAttributeString("encoding", "n32b64wc");
            // Six base64 digits hold 36 bits, which is enough for 32. The extra last slot
            // permanently holds the comma separator.
            const int chunkLen = 6;
            char[] translated = new char[chunkLen + 1];
            translated[chunkLen] = ',';
            const string tStr = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

            for (int chkIdx = 0; chkIdx < m_list.Length; chkIdx++)
            {
                // A new chunk element starts every 1024 values, and the previous one is closed
                // first.
                if ((chkIdx & 0x3ff) == 0)
                {
                    // Start a new record.
                    if (chkIdx > 0)
                    {
                        xw.WriteEndElement();
                    }
                    xw.WriteStartElement("chunk");
                }

                uint val = m_list[chkIdx];
                int bufIdx = chunkLen;
                // Digits are written from the right, least significant first, and leading zero
                // digits are dropped. Example: 100 = 1*64 + 36 gives "Bk,".
                while (val != 0)
                {
                    translated[--bufIdx] = tStr[(int)(val & 0x3f)];
                    val = val >> 6;
                }

                int characters = chunkLen - bufIdx;
                // A value that fills all six digits is written without a comma. The value zero
                // produces no digits and is written as a single comma.
                if (bufIdx != 0)
                {
                    // Write the trailing comma
                    characters++;
                }

                xw.WriteString(new string(translated, bufIdx, characters));
            }

            // Closes the last chunk; the non-empty check above guarantees one was opened.
            xw.WriteEndElement();
            return true;
        }
    }
}
