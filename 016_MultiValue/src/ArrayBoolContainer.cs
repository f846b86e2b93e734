/*
 * Packs booleans into a list of 32-bit words, one bit per value, with value i stored at bit i&31
 * of word i>>5. m_boolIdx, m_boolMask and m_boolCount track the last word in use, the bit just
 * written and the number of bools. Add(bool) and the whole-array append must keep these three in
 * step. Bool adds and MVBool values stay packed. Other kinds convert the contents into an
 * ArrayMVValueContainer, which is returned to the caller for further use.
 */
using System;
using System.Collections.Generic;

namespace MultiValue
{
    internal class ArrayBoolContainer : MVArrayBuilderValueContainer
    {
        private List<UInt32> m_native32;
        /// <summary>
        /// Starts at -1 with a mask of 0, so the first Add shifts the mask to 0, opens word 0 and
        /// sets its mask to 1.
        /// </summary>
        private int m_boolIdx = -1;
        private uint m_boolMask = 0;
        private int m_boolCount = 0;

        private MVConfig m_config;

        public ArrayBoolContainer(int cap, MVConfig config)
        {
            // The requested value capacity is divided by 32 to give a word capacity.
            m_native32 = new List<UInt32>(cap >> 5);
            m_config = config;
        }

        public MVArray Get(string m_trafficId)
        {
            return MVArray.CreateBoolFrom32(m_native32, m_boolCount, m_trafficId, m_config);
        }

        /// @return How many entries exist in the array (i.e.: not the array size)
        public UInt64 GetCount()
        {
            return (UInt64)m_boolCount;
        }

        /// @param index Index of value being queried
        /// @throws IndexOutOfBoundsException if the index given is >= the count of the MVArray
        /// @return MVValue at given index
        public MVValue GetValue(UInt64 index)
        {
            // For example, index 37 reads word 1 (37>>5) and bit 5 (37&31).
            return ((m_native32[(int)index >> 5] >> (int)(index & 31)) & 1) != 0 ? MVBool.True : MVBool.False;
        }

        public MVArrayBuilderValueContainer Add(UInt32 val)
        {
            throw new Exception("Cannot add mixed native sizes");
        }

        public MVArrayBuilderValueContainer Add(UInt64 val)
        {
            throw new Exception("Cannot add mixed native sizes");
        }

        public MVArrayBuilderValueContainer Add(bool val)
        {
            // After bit 31 (mask 1<<31), the shift overflows to 0, so every 33rd add starts a new
            // zeroed word. Clearing is done by appending 0, so false needs no write.
            m_boolMask <<= 1;
            if (m_boolMask == 0)
            {
                m_boolIdx++;
                m_boolMask = 1;
                m_native32.Add(0);
            }
            m_boolCount++;

            if (val)
            {
                m_native32[m_boolIdx] |= m_boolMask;
            }

            return this;
        }

        public MVArrayBuilderValueContainer Add(uint128 val)
        {
            throw new Exception("Cannot add mixed native sizes");
        }

        private MVArrayBuilderValueContainer ConvertToMVValue()
        {
            // Expands each stored bit back into an MVBool through GetValue, counting up to
            // m_boolCount only; unused high bits of the last word are ignored.
            var cValue = new ArrayMVValueContainer(m_native32.Capacity << 5, m_config);
            for (int i = 0; i < m_boolCount; i++)
            {
                cValue.Add(GetValue((UInt64)i));
            }

            return cValue;
        }

        public MVArrayBuilderValueContainer Add(MVValue val)
        {
            if (val is MVBool) { return Add(((MVBool)val).GetAsBool()); }
            return ConvertToMVValue().Add(val);
        }

        public MVArrayBuilderValueContainer Add(MVArray vals)
        {
            var cVal =
                vals.InternalGetListReadOnly();
            if (cVal is MVArrayValueContainerBool)
            {
                // Whole words can only be appended when the current count is a multiple of 32;
                // otherwise incoming bits would be misaligned, so they are added one by one.
                if ((m_boolCount & 31) == 0)
                {
                    var vBool = cVal as MVArrayValueContainerBool;
                    var array32 = vBool.InternalGetListReadOnly();
                    m_native32.AddRange(array32);
                    m_boolCount += (int)vals.GetCount();
                    m_boolIdx += array32.Length;

                    // The mask is set to the last bit used, so the next Add shifts onto the first
                    // free bit. For example, appending 40 bools to an empty container gives 2
                    // words, bits 8 and mask 128, and the next value lands at bit 8 of word 1.
                    int bits = m_boolCount & 31;
                    m_boolMask = (uint)((bits == 0) ? 0 : 1 << (bits - 1));
                }
                else
                {
                    foreach (var v in vals.InternalGetListReadOnly().GetEnum())
                    {
                        // Each entry goes through Add(MVValue), which routes MVBool back to
                        // Add(bool).
                        Add(v);
                    }
                }
                return this;
            }
            return ConvertToMVValue().Add(vals);
        }

        public void SetCapacity(UInt64 newCapacity)
        {
            // Rounds up to whole words. For example, 33 values gives (33+31)>>5 = 2 words.
            m_native32.Capacity = (int)(newCapacity + 31) >> 5;
        }
    }
}
