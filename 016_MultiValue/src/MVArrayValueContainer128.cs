using System;
using System.Collections.Generic;

namespace MultiValue
{
    /// <summary>
    /// Single dimensional array-backed sequence container
    /// </summary>
    internal class MVArrayValueContainer128 : MVArrayValueContainer
    {
        /// <summary>
        /// Owned value array, masked to m_length bits by the trimming factories.
        /// </summary>
        private readonly uint128[] m_list;
        /// <summary>
        /// The bit width is carried into derived containers, which are not trimmed again.
        /// </summary>
        private int m_length;

        /// <summary>
        /// Protected constructor.  Use the static factory functions.
        /// </summary>
        /// <param name="vals"></param>
        /// <param name="length"></param>
        /// <param name="needTrim"></param>
        private MVArrayValueContainer128(uint128[] vals, int length, bool needTrim)
        {
            m_list = vals;
            m_length = length;
            if (needTrim)
            {
                // Trimming rewrites the given array in place.
                TrimToLength(length);
            }
        }

        /// <summary>
        /// Factory: Create MVArrayValueContainer128 from a data array.
        /// CAUTION: Data source array is taken as-is and may be used and/or sorted internally.
        /// </summary>
        /// <param name="vals">Data array</param>
        /// <param name="length">The length of each element in bits</param>
        /// <returns>MVArrayValueContainer128 object</returns>
        public static MVArrayValueContainer128 CreateNoCloneTrim(uint128[] vals, int length)
        {
            // The caller's array is kept and masked in place; the caller must not modify it
            // afterwards.
            return new MVArrayValueContainer128(vals, length, true);
        }

        /// <summary>
        /// Factory: Create MVArrayValueContainer128 from a data array.
        /// Data is cloned for MVArrayValueContainer128 exclusive use.
        /// </summary>
        /// <param name="vals">Data array</param>
        /// <param name="length">The length of each element in bits</param>
        /// <returns>MVArrayValueContainer128 object</returns>
        public static MVArrayValueContainer128 CreateCloneTrim(uint128[] vals, int length)
        {
            // The copy leaves the caller's array unchanged.
            return new MVArrayValueContainer128((uint128[])vals.Clone(), length, true);
        }

        /// <summary>
        /// Factory: Create MVArrayValueContainer128 from a single value.
        /// </summary>
        /// <param name="val">Data value</param>
        /// <param name="length">The length of the value in bits</param>
        /// <returns>MVArrayValueContainer128 object</returns>
        public static MVArrayValueContainer128 CreateSingleTrim(uint128 val, int length)
        {
            return new MVArrayValueContainer128(new uint128[] { val }, length, true);
        }

        /// <summary>
        /// Factory: Create MVArrayValueContainer128 from slice of data
        /// </summary>
        /// <param name="vals">Data array containing the values</param>
        /// <param name="startIdx">The index of the first value to copy</param>
        /// <param name="count">The number of values to copy</param>
        /// <param name="length">The length of each value in bits</param>
        /// <returns>MVArrayValueContainer128 object</returns>
        public static MVArrayValueContainer128 CreateSliceTrim(uint128[] vals, int startIdx, int count, int length)
        {
            uint128[] items = new uint128[count];
            // Throws if the slice runs past the end of vals.
            Array.Copy(vals, startIdx, items, 0, count);
            return new MVArrayValueContainer128(items, length, true);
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
            // A width of 128 or more keeps every bit, so no mask is built.
            if (length >= 128)
            {
                return;
            }

            // Example: a width of 100 keeps the low 100 bits.
            uint128 mask = (uint128.One << length) - uint128.One;
            for (int i = 0; i < m_list.Length; i++)
            {
                m_list[i] &= mask;
            }
        }

        /// <summary>
        /// Read-only access to the internal list.
        /// </summary>
        /// <returns>The internal list</returns>
        internal uint128[] InternalGetListReadOnly()
        {
            // This is the live storage, not a copy.
            return m_list;
        }

        /// <summary>
        /// Get a MVValue for the value at index.
        /// </summary>
        /// <param name="index">The index of the value</param>
        /// <returns>The packaged MVValue</returns>
        public MVValue GetValue(ulong index)
        {
            return new MVInt128(m_list[index]);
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
            // Needs at least one value at start.
            uint128 curMax = m_list[start];
            uint128 curMin = curMax;
            // A count of 0 still reports the start value as both min and max.
            for (ulong valIdx = start + 1; valIdx < start + count; valIdx++)
            {
                uint128 test = m_list[valIdx];
                if (curMax < test)
                    curMax = test;
                if (test < curMin)
                    curMin = test;
            }

            min = new MVInt128(curMin);
            max = new MVInt128(curMax);
        }

        /// <summary>
        /// Gets the number representing the index of the low bit of difference between numbers
        /// </summary>
        /// <param name="start">The starting index</param>
        /// <param name="count">The count of values</param>
        /// <returns></returns>
        public int GetLowBitOfVariance(ulong start, ulong count)
        {
            uint128 prevVal = m_list[start];
            // int.MaxValue stays when count is 1.
            int runningLowBit = int.MaxValue;
            for (ulong valIdx = start + 1; valIdx < start + count; valIdx++)
            {
                uint128 test = m_list[valIdx];
                int testLowBit = (prevVal ^ test).GetLowBit();
                if (testLowBit < runningLowBit)
                {
                    runningLowBit = testLowBit;
                    // Bit 0 is the smallest possible result, so the scan stops early.
                    if (runningLowBit == 0)
                        return 0;
                }
                prevVal = test;
            }

            return runningLowBit;
        }

        public MVArrayValueContainer Add(MVValue amount, int length)
        {
            // The amount must be an MVInt128, or this cast throws.
            uint128 ivalue = ((MVInt128)amount).GetAsUint128();
            uint128[] outVals = new uint128[m_list.Length];
            // The full width uses MaxValue directly instead of a shifted mask.
            uint128 intMask = length >= 128 ? uint128.MaxValue : ((uint128.One << length) - uint128.One);
            for (int i = 0; i < outVals.Length; i++)
            {
                outVals[i] = (m_list[i] + ivalue) & intMask;
            }

            // The stored width is kept even when a different length was used for the mask.
            return new MVArrayValueContainer128(outVals, m_length, false);
        }

        public MVArrayValueContainer Multiply(ulong amount, int length)
        {
            uint128[] outVals = new uint128[m_list.Length];
            uint128 intMask = length >= 128 ? uint128.MaxValue : ((uint128.One << length) - uint128.One);
            for (int i = 0; i < outVals.Length; i++)
            {
                // Only a 64-bit factor is accepted, and the product is masked to the width.
                outVals[i] = (m_list[i] * amount) & intMask;
            }

            return new MVArrayValueContainer128(outVals, m_length, false);
        }

        public bool IsConst()
        {
            // An empty container throws; at least one value is required.
            uint128 firstVal = m_list[0];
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
            // Returns true for a count of 0 or 1.
            for (ulong i = start + 1; i < start + count; i++)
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
        /// The index tie-break makes the unstable Array.Sort produce a repeatable order.
        /// </summary>
        private int indirectCompare(int idx1, int idx2)
        {
            uint128 val1 = m_list[idx1];
            uint128 val2 = m_list[idx2];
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
                // Indexes are absolute positions held as int.
                sortedIndexes[i] = i + (int)start;
            }

            Array.Sort(sortedIndexes, indirectCompare);

            MVSequenceBuilder sortedIndex = new MVSequenceBuilder(new MVConfig(MVValueFormat.kDecimal, 64));
            for (int i = 0; i < (int)count; i++)
            {
                // Indexes are reported as 64-bit values whatever the element width.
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
            // The first sorted entry is always flagged 0.
            bool isDup = false;
            for (int i = 0; i < (int)count; i++)
            {
                sortedIndex.Add(new MVInt64((ulong)sortedIndexes[i]), "");
                if (i > 0)
                {
                    // Equal values are next to each other after sorting, so every repeat after the
                    // first is flagged 1.
                    isDup = m_list[sortedIndexes[i]] == m_list[sortedIndexes[i - 1]];
                }
                dupStatusBuilder.Add(isDup ? MVInt32.One : MVInt32.Zero, "");
            }

            dupStatus = dupStatusBuilder.Get();
            return sortedIndex.Get();
        }

        public MVArrayValueContainer ReverseOrder()
        {
            uint128[] outVals = new uint128[m_list.Length];
            for (int i = 0; i < outVals.Length; i++)
            {
                outVals[i] = m_list[outVals.Length - i - 1];
            }

            return new MVArrayValueContainer128(outVals, m_length, false);
        }

        public MVArrayValueContainer Limit(ulong start, ulong count)
        {
            uint128[] outVals = new uint128[count];
            // Values are already trimmed and are copied as they are.
            Array.Copy(m_list, (int)start, outVals, 0, (int)count);
            return new MVArrayValueContainer128(outVals, m_length, false);
        }

        public MVArrayValueContainer Limit(ulong start, ulong count, ulong stride)
        {
            uint128[] outVals = new uint128[count];
            int pos = (int)start;
            for (int i = 0; i < (int)count; i++)
            {
                outVals[i] = m_list[pos];
                // The last index read is start + (count - 1) * stride.
                pos += (int)stride;
            }

            return new MVArrayValueContainer128(outVals, m_length, false);
        }

        public MVArrayValueContainer Negate(int length)
        {
            uint128[] outVals = new uint128[m_list.Length];
            uint128 intMask = length >= 128 ? uint128.MaxValue : ((uint128.One << length) - uint128.One);
            for (int i = 0; i < outVals.Length; i++)
            {
                // Negation in two's complement, then the mask. Example: 1 with a width of 8 gives
                // 0xFF.
                outVals[i] = (~m_list[i] + 1ul) & intMask;
            }

            return new MVArrayValueContainer128(outVals, m_length, false);
        }

        public IEnumerable<MVValue> GetEnum()
        {
            foreach (uint128 val in m_list)
            {
                yield return new MVInt128(val); 
            }
        }

        public IEnumerable<MVValue> GetEnum(ulong start)
        {
            for (int i = (int)start; i < m_list.Length; i++)
            {
                yield return new MVInt128(m_list[i]);
            }
        }

        public bool GetCountBeforeValueRange(ulong start, MVValue lowVal, MVValue highVal, out ulong count)
        {
            // A false return means the bound types do not match, and the count is 0.
            if (!(lowVal is MVInt128) || !(highVal is MVInt128))
            {
                count = 0;
                return false;
            }

            uint128 low = ((MVInt128)lowVal).GetAsUint128();
            uint128 high = ((MVInt128)highVal).GetAsUint128();
            for (int i = (int)start; i < m_list.Length; i++)
            {
                uint128 val = m_list[i];
                // Both bounds are inclusive. This counts the values skipped before the first
                // in-range value.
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
            if (!(lowVal is MVInt128) || !(highVal is MVInt128))
            {
                count = 0;
                return false;
            }

            uint128 low = ((MVInt128)lowVal).GetAsUint128();
            uint128 high = ((MVInt128)highVal).GetAsUint128();
            for (int i = (int)start; i < m_list.Length; i++)
            {
                uint128 val = m_list[i];
                // Length of the leading in-range run from start.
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
            // A false return means the container kinds differ and nothing was compared.
            if (!(other is MVArrayValueContainer128))
            {
                isEqual = false;
                return false;
            }

            MVArrayValueContainer128 otherFixed = (MVArrayValueContainer128)other;
            uint128[] otherVals = otherFixed.m_list;
            int myPos = (int)myStart;
            int otherPos = (int)otherStart;
            for (int i = 0; i < (int)count; i++)
            {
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
            if (m_list.Length == 0)
            {
                // Nothing to report.
                return true;
            }

            // An empty container writes nothing, as the check above shows.
            xw.WriteAttributeString("encoding", "n128b64wc");
            // Twenty-two base64 digits hold 132 bits, which is enough for 128. The extra slot
            // holds the comma.
            const int chunkLen = 22;
            char[] translated = new char[chunkLen + 1];
            translated[chunkLen] = ',';
            const string tStr = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

            for (int chkIdx = 0; chkIdx < m_list.Length; chkIdx++)
            {
                // A new chunk starts every 1024 values.
                if ((chkIdx & 0x3ff) == 0)
                {
                    // Start a new record.
                    if (chkIdx > 0)
                    {
                        xw.WriteEndElement();
                    }
                    xw.WriteStartElement("chunk");
                }

                uint128 val = m_list[chkIdx];
                int bufIdx = chunkLen;
                while (val != 0ul)
                {
                    // Digits are emitted least significant first. Leading zeros are dropped, so
                    // small values stay short.
                    translated[--bufIdx] = tStr[(int)val & 0x3f];
                    val = val >> 6;
                }

                int characters = chunkLen - bufIdx;
                // A full-width value of 22 digits has no comma, and zero is written as a lone
                // comma.
                if (bufIdx != 0)
                {
                    // Write the trailing comma
                    characters++;
                }

                xw.WriteString(new string(translated, bufIdx, characters));
            }

            xw.WriteEndElement();
            return true;
        }
    }
}
