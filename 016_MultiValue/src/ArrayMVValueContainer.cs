using System;
using System.Collections.Generic;

namespace MultiValue
{
    /// <summary>
    /// Generic fallback storage that holds any mix of MVValue types; other containers convert into
    /// it and it never converts further.
    /// </summary>
    internal class ArrayMVValueContainer : MVArrayBuilderValueContainer
    {
        private List<MVValue> m_list;
        private MVConfig m_config;

        public ArrayMVValueContainer(int cap, MVConfig config)
        {
            m_list = new List<MVValue>(cap);
            m_config = config;
        }

        /// @param m_trafficId ID of the traffic around this MVArray
        /// @return MVArray made of the set of values just built
        public MVArray Get(string m_trafficId)
        {
            return new MVArray(m_list, m_trafficId, m_config);
        }

        /// @return How many entries exist in the array (i.e.: not the array size)
        public UInt64 GetCount()
        {
            return (UInt64)m_list.Count;
        }

        /// @param index Index of value being queried
        /// @throws IndexOutOfBoundsException if the index given is >= the count of the MVArray
        /// @return MVValue at given index
        public MVValue GetValue(UInt64 index)
        {
            // Stored values are untrimmed, so trimming to the config width happens on every read.
            return m_list[(int)index].TrimToBits(m_config.length);
        }

        public MVArrayBuilderValueContainer Add(UInt32 val)
        {
            m_list.Add(new MVInt32(val));
            return this;
        }

        public MVArrayBuilderValueContainer Add(UInt64 val)
        {
            // 64-bit values are wrapped as MVInt48 when the configured length is 48 bits or less,
            // matching Array64Container.GetValue.
            if (m_config.length <= 48) { m_list.Add(new MVInt48(val)); }
            else { m_list.Add(new MVInt64(val)); }
            return this;
        }

        public MVArrayBuilderValueContainer Add(bool val)
        {
            m_list.Add(new MVBool(val));
            return this;
        }

        public MVArrayBuilderValueContainer Add(uint128 val)
        {
            m_list.Add(new MVInt128(val));
            return this;
        }

        public MVArrayBuilderValueContainer Add(MVValue val)
        {
            m_list.Add(val);
            return this;
        }

        public MVArrayBuilderValueContainer Add(MVArray vals)
        {
            // Elements of the appended array are copied one by one, whatever its native storage.
            m_list.AddRange(vals.InternalGetListReadOnly().GetEnum());
            return this;
        }

        public void SetCapacity(UInt64 newCapacity)
        {
            m_list.Capacity = (int)newCapacity;
        }
    }
}
