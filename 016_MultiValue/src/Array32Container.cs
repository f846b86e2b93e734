/*
 * Collects 32-bit unsigned values in a native list and hands the builder back either itself or a
 * replacement container. Native uint values and MVInt32 values stay in the list. Any other
 * MVValue, or an MVArray not stored as native 32-bit, causes the contents to be copied into an
 * ArrayMVValueContainer, and that copy receives the new input. Native 64-bit, bool and 128-bit
 * adds throw because sizes cannot be mixed.
 */
using System;
using System.Collections.Generic;

namespace MultiValue
{
    /// <summary>
    /// <para>
    /// Storage for true MVArray, w declares the storage type.
    /// </para>
    /// </summary>
    internal class Array32Container : MVArrayBuilderValueContainer
    {
        private List<UInt32> m_native32;
        private MVConfig m_config;

        public Array32Container(int cap, MVConfig config)
        {
            m_native32 = new List<UInt32>(cap);
            m_config = config;
        }

        public MVArray Get(string m_trafficId)
        {
            return new MVArray(m_native32, m_trafficId, m_config);
        }

        /// @return How many entries exist in the array (i.e.: not the array size)
        public UInt64 GetCount()
        {
            return (UInt64)m_native32.Count;
        }

        /// @param index Index of value being queried
        /// @throws IndexOutOfBoundsException if the index given is >= the count of the MVArray
        /// @return MVValue at given index
        public MVValue GetValue(UInt64 index)
        {
            // Each read builds a new MVInt32 from the stored uint and the configured length. The
            // index is narrowed to int, so the list bounds check applies.
            return new MVInt32(m_native32[(int)index], m_config.length);
        }

        public MVArrayBuilderValueContainer Add(UInt32 val)
        {
            m_native32.Add(val);
            return this;
        }

        public MVArrayBuilderValueContainer Add(UInt64 val)
        {
            throw new Exception("Cannot add mixed native sizes");
        }

        public MVArrayBuilderValueContainer Add(bool val)
        {
            throw new Exception("Cannot add mixed native sizes");
        }

        public MVArrayBuilderValueContainer Add(uint128 val)
        {
            throw new Exception("Cannot add mixed native sizes");
        }

        /// <summary>
        /// Builds the generic container from the current capacity and re-wraps each uint as an
        /// MVInt32 without a length. From then on, the generic container's GetValue applies
        /// trimming.
        /// </summary>
        private MVArrayBuilderValueContainer ConvertToMVValue()
        {
            var cValue = new ArrayMVValueContainer(m_native32.Capacity, m_config);

            foreach (var v in m_native32)
            {
                cValue.Add(new MVInt32(v));
            }
            return cValue;
        }

        public MVArrayBuilderValueContainer Add(MVValue val)
        {
            // An MVInt32 is unwrapped and stored natively. For example, adding MVInt32(7) appends
            // 7 and returns this same container.
            if (val is MVInt32) { return Add(((MVInt32)val).GetAsUInt()); }

            return ConvertToMVValue().Add(val);
        }

        public MVArrayBuilderValueContainer Add(MVArray vals)
        {
            // A 32-bit source is appended directly from its underlying list. Any other source is
            // converted first.
            if (vals.InternalGetListReadOnly() is MVArrayValueContainer32)
            {
                var v32 = vals.InternalGetListReadOnly() as MVArrayValueContainer32;
                m_native32.AddRange(v32.InternalGetListReadOnly());
                return this;
            }
            return ConvertToMVValue().Add(vals);
        }

        public void SetCapacity(UInt64 newCapacity)
        {
            m_native32.Capacity = (int)newCapacity;
        }
    }
}
