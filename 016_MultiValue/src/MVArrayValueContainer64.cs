using System;
using System.Collections.Generic;

namespace MultiValue
{
    /// <summary>
    /// Single dimensional array-backed sequence container
    /// </summary>
    internal class MVArrayValueContainer64 : MVArrayValueContainer
    {
        /// <summary>
        /// Owned value array, masked to m_length bits by the trimming factories.
        /// </summary>
        private readonly ulong[] m_list;
        /// <summary>
        /// The bit width controls how values are packaged. Results that are not re-trimmed keep
        /// this width even when arithmetic used a different mask.
        /// </summary>
        private int m_length;

        /// <summary>
        /// Protected constructor.  Use the static factory functions.
        /// </summary>
        /// <param name="vals"></param>
        /// <param name="length"></param>
        /// <param name="needTrim"></param>
        private MVArrayValueContainer64(ulong[] vals, int length, bool needTrim)
        {
            m_list = vals;
            m_length = length;
            if (needTrim)
            {
                // Masking happens in place, so CreateNoCloneTrim also changes the caller's array.
                TrimToLength(length);
            }
        }

        /// <summary>
        /// Factory: Create MVArrayValueContainer64 from a data array.
        /// CAUTION: Data source array is taken as-is and may be used and/or sorted internally.
        /// </summary>
        /// <param name="vals">Data array</param>
        /// <returns>MVArrayValueContainer64 object</returns>
        public static MVArrayValueContainer64 CreateNoCloneTrim(ulong[] vals, int length)
        {
            // The caller's array becomes the storage and is masked in place; the caller must not
            // change it afterwards.
            return new MVArrayValueContainer64(vals, length, true);
        }

        /// <summary>
        /// Factory: Create MVArrayValueContainer64 from a data array.
        /// Data is cloned for MVArrayValueContainer64 exclusive use.
        /// </summary>
        /// <param name="vals">Data array</param>
        /// <returns>MVArrayValueContainer64 object</returns>
        public static MVArrayValueContainer64 CreateCloneTrim(ulong[] vals, int length)
        {
            // The copy keeps the caller's array unchanged by the masking.
            return new MVArrayValueContainer64((ulong[])vals.Clone(), length, true);
        }

        /// <summary>
        /// Factory: Create MVArrayValueContainer64 from a single value.
        /// </summary>
        /// <param name="val">Data value</param>
        /// <param name="length">The length of the value in bits</param>
        /// <returns>MVArrayValueContainer64 object</returns>
        public static MVArrayValueContainer64 CreateSingleTrim(ulong val, int length)
        {
            return new MVArrayValueContainer64(new ulong[] { val }, length, true);
        }

        /// <summary>
        /// Factory: Create MVArrayValueContainer64 from slice of data
        /// </summary>
        /// <param name="vals">Data array containing the values</param>
        /// <param name="startIdx">The index of the first value to copy</param>
        /// <param name="count">The number of values to copy</param>
        /// <param name="length">The length of each value in bits</param>
        /// <returns>MVArrayValueContainer64 object</returns>
        public static MVArrayValueContainer64 CreateSliceTrim(ulong[] vals, int startIdx, int count, int length)
        {
            ulong[] items = new ulong[count];
            // Throws if the slice runs past the end of vals.
            Array.Copy(vals, startIdx, items, 0, count);
            return new MVArrayValueContainer64(items, length, true);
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
            // A width of 64 or more needs no mask. C# reduces a ulong shift count modulo 64, so
            // 1ul << 64 would give a mask of 0.
            if (length >= 64)
            {
                return;
            }

            // Example: a width of 40 gives 0xFF_FFFF_FFFF.
            ulong mask = (1ul << length) - 1ul;
            for (int i = 0; i < m_list.Length; i++)
            {
                m_list[i] &= mask;
            }
        }

        /// <summary>
        /// Read-only access to the internal list.
        /// </summary>
        /// <returns>The internal list</returns>
        internal ulong[] InternalGetListReadOnly()
        {
            // This is the live storage, not a copy.
            return m_list;
        }

        /// <summary>
        /// Converts a ulong value to an MVValue.
        /// </summary>
        /// <param name="val">The data value</param>
        /// <returns></returns>
        private MVValue Package(ulong val)
        {
            // Widths of up to 48 bits are reported as MVInt48, and wider ones as MVInt64. The
            // choice depends on the stored width, not on the value.
            if (m_length <= 48)
            {
                return new MVInt48(val);
            }
            else
            {
                return new MVInt64(val);
            }
        }

        /// <summary>
        /// Get a MVValue for the value at index.
        /// </summary>
        /// <param name="index">The index of the value</param>
        /// <returns>The packaged MVValue</returns>
        public MVValue GetValue(ulong index)
        {
            // The ulong index is used directly, so it must be below the length.
            return Package(m_list[index]);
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
            // Needs count of 1 or more and start within range.
            ulong curMax = m_list[start];
            ulong curMin = curMax;
            // start + count is unsigned, so a count of 0 still reads the start value and returns
            // it as both min and max.
            for (ulong valIdx = start + 1; valIdx < start + count; valIdx++)
            {
                ulong test = m_list[valIdx];
                if (curMax < test)
                    curMax = test;
                if (test < curMin)
                    curMin = test;
            }

            min = Package(curMin);
            max = Package(curMax);
        }

        /// <summary>
        /// Gets the number representing the index of the low bit of difference between numbers
        /// </summary>
        /// <param name="start">The starting index</param>
        /// <param name="count">The count of values</param>
        /// <returns></returns>
        public int GetLowBitOfVariance(ulong start, ulong count)
        {
            ulong prevVal = m_list[start];
            // int.MaxValue stays when count is 1, meaning no neighbouring pair was compared.
            int runningLowBit = int.MaxValue;
            for (ulong valIdx = start + 1; valIdx < start + count; valIdx++)
            {
                ulong test = m_list[valIdx];
                // The XOR of neighbours has bits set only where they differ. Example: 8 then 24
                // gives XOR 16, bit 4.
                int testLowBit = MVInt64.GetLowBit(prevVal ^ test);
                if (testLowBit < runningLowBit)
                {
                    runningLowBit = testLowBit;
                    // Nothing can go below bit 0, so the scan stops early.
                    if (runningLowBit == 0)
                        return 0;
                }
                prevVal = test;
            }

            return runningLowBit;
        }

        public MVArrayValueContainer Add(MVValue amount, int length)
        {
            ulong ivalue;
            // The amount may be either 48-bit or 64-bit; any other type throws on the cast below.
            if (amount is MVInt48)
            {
                ivalue = ((MVInt48)amount).GetAsULong();
            }
            else
            {
                ivalue = ((MVInt64)amount).GetAsULong();
            }

            ulong[] outVals = new ulong[m_list.Length];
            ulong intMask = length >= 64 ? ulong.MaxValue : ((1ul << length) - 1ul);
            for (int i = 0; i < outVals.Length; i++)
            {
                // Unsigned addition wraps at 2^64 and is then masked. Example: with a width of 16,
                // 0xFFFF + 1 gives 0.
                outVals[i] = (m_list[i] + ivalue) & intMask;
            }

            // The stored width is kept even if a different length was used for the mask.
            return new MVArrayValueContainer64(outVals, m_length, false);
        }

        public MVArrayValueContainer Multiply(ulong amount, int length)
        {
            ulong[] outVals = new ulong[m_list.Length];
            ulong intMask = length >= 64 ? ulong.MaxValue : ((1ul << length) - 1ul);
            for (int i = 0; i < outVals.Length; i++)
            {
                // The product wraps modulo 2^64 before masking.
                outVals[i] = (m_list[i] * amount) & intMask;
            }

            return new MVArrayValueContainer64(outVals, m_length, false);
        }

        public bool IsConst()
        {
            // An empty container throws; at least one value is required.
            ulong firstVal = m_list[0];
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
        /// The original index breaks ties so that Array.Sort, which is not stable, gives a
        /// repeatable order.
        /// </summary>
        private int indirectCompare(int idx1, int idx2)
        {
            ulong val1 = m_list[idx1];
            ulong val2 = m_list[idx2];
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
                // Indexes are absolute positions, stored as int, so they are limited to int range.
                sortedIndexes[i] = i + (int)start;
            }

            Array.Sort(sortedIndexes, indirectCompare);

            MVSequenceBuilder sortedIndex = new MVSequenceBuilder(new MVConfig(MVValueFormat.kDecimal, 64));
            for (int i = 0; i < (int)count; i++)
            {
                sortedIndex.Add(new MVInt64((ulong)sortedIndexes[i]), "");
            }

            return sortedIndex.Get();
        }

        /// <summary>
        /// dupStatus lines up one-to-one with the returned index sequence.
        /// </summary>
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
            // The first sorted entry is never a duplicate.
            bool isDup = false;
            for (int i = 0; i < (int)count; i++)
            {
                sortedIndex.Add(new MVInt64((ulong)sortedIndexes[i]), "");
                if (i > 0)
                {
                    // Equal values are next to each other after sorting, so each repeat after the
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
            ulong[] outVals = new ulong[m_list.Length];
            for (int i = 0; i < outVals.Length; i++)
            {
                outVals[i] = m_list[outVals.Length - i - 1];
            }

            return new MVArrayValueContainer64(outVals, m_length, false);
        }

        public MVArrayValueContainer Limit(ulong start, ulong count)
        {
            ulong[] outVals = new ulong[count];
            // Values are already trimmed and are copied without masking.
            Array.Copy(m_list, (int)start, outVals, 0, (int)count);
            return new MVArrayValueContainer64(outVals, m_length, false);
        }

        public MVArrayValueContainer Limit(ulong start, ulong count, ulong stride)
        {
            ulong[] outVals = new ulong[count];
            int pos = (int)start;
            for (int i = 0; i < (int)count; i++)
            {
                outVals[i] = m_list[pos];
                // The last index read is start + (count - 1) * stride, and it must be in range.
                pos += (int)stride;
            }

            return new MVArrayValueContainer64(outVals, m_length, false);
        }

        public MVArrayValueContainer Negate(int length)
        {
            ulong[] outVals = new ulong[m_list.Length];
            ulong intMask = length >= 64 ? ulong.MaxValue : ((1ul << length) - 1ul);
            for (int i = 0; i < outVals.Length; i++)
            {
                // Two's complement negation. Example: 3 with a width of 8 gives 0xFD.
                outVals[i] = (~m_list[i] + 1ul) & intMask;
            }

            return new MVArrayValueContainer64(outVals, m_length, false);
        }

        public IEnumerable<MVValue> GetEnum()
        {
            foreach (ulong val in m_list)
            {
                yield return Package(val);
            }
        }

        public IEnumerable<MVValue> GetEnum(ulong start)
        {
            for (int i = (int)start; i < m_list.Length; i++)
            {
                yield return Package(m_list[i]);
            }
        }

        public bool GetCountBeforeValueRange(ulong start, MVValue lowVal, MVValue highVal, out ulong count)
        {
            // Only MVInt64 bounds are accepted; MVInt48 bounds return false even though Package
            // can produce them.
            if (!(lowVal is MVInt64) || !(highVal is MVInt64))
            {
                count = 0;
                return false;
            }

            ulong low = ((MVInt64)lowVal).GetAsULong();
            ulong high = ((MVInt64)highVal).GetAsULong();
            for (int i = (int)start; i < m_list.Length; i++)
            {
                ulong val = m_list[i];
                // Both bounds are inclusive. The count is the number of values before the first
                // in-range value, or the whole remainder if none is in range.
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
            if (!(lowVal is MVInt64) || !(highVal is MVInt64))
            {
                count = 0;
                return false;
            }

            ulong low = ((MVInt64)lowVal).GetAsULong();
            ulong high = ((MVInt64)highVal).GetAsULong();
            for (int i = (int)start; i < m_list.Length; i++)
            {
                ulong val = m_list[i];
                // This counts the leading run of in-range values from start.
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
            // A false return means the kinds do not match, so no comparison was made.
            if (!(other is MVArrayValueContainer64))
            {
                isEqual = false;
                return false;
            }

            MVArrayValueContainer64 otherFixed = (MVArrayValueContainer64)other;
            ulong[] otherVals = otherFixed.m_list;
            int myPos = (int)myStart;
            int otherPos = (int)otherStart;
            for (int i = 0; i < (int)count; i++)
            {
                // Both ranges must lie within their arrays; the first difference ends the scan.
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
            // An empty container writes no attribute and no chunk.
            if (m_list.Length == 0)
            {
                // Nothing to report.
                return true;
            }

            xw.WriteAttributeString("encoding", "n64b64wc");
            // Eleven base64 digits hold 66 bits, which is enough for 64. The extra last slot holds
            // the comma.
            const int chunkLen = 11;
            char[] translated = new char[chunkLen + 1];
            translated[chunkLen] = ',';
            const string tStr = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

            for (int chkIdx = 0; chkIdx < m_list.Length; chkIdx++)
            {
                // A chunk element holds at most 1024 values.
                if ((chkIdx & 0x3ff) == 0)
                {
                    // Start a new record.
                    if (chkIdx > 0)
                    {
                        xw.WriteEndElement();
                    }
                    xw.WriteStartElement("chunk");
                }

                ulong val = m_list[chkIdx];
                int bufIdx = chunkLen;
                // Digits are emitted least significant first into the right end of the buffer, so
                // leading zeros are omitted.
                while (val != 0)
                {
                    translated[--bufIdx] = tStr[(int)(val & 0x3f)];
                    val = val >> 6;
                }

                int characters = chunkLen - bufIdx;
                // A value that needs all 11 digits has no trailing comma, and zero is written as a
                // lone comma.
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
