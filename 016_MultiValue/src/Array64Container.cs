/*
 * Stores 64-bit unsigned values natively and decides from the configured bit length which value
 * type they represent. With a length of 48 or less, values are surfaced and converted as MVInt48;
 * above 48 they are surfaced and converted as MVInt64. Both MVInt48 and MVInt64 inputs are kept
 * natively. Any other value or array kind moves everything into an ArrayMVValueContainer, which
 * the caller must use from then on. Adds of 32-bit, bool or 128-bit natives throw.
 */
using System;
using System.Collections.Generic;

namespace MultiValue
{
    internal class Array64Container : MVArrayBuilderValueContainer
    {
        private List<UInt64> m_native64;
        private MVConfig m_config;

        public Array64Container(int cap, MVConfig config)
        {
            m_native64 = new List<UInt64>(cap);
            m_config = config;
        }

        public MVArray Get(string m_trafficId)
        {
            return new MVArray(m_native64, m_trafficId, m_config);
        }

        /// @return How many entries exist in the array (i.e.: not the array size)
        public UInt64 GetCount()
        {
            return (UInt64)m_native64.Count;
        }

        /// @param index Index of value being queried
        /// @throws IndexOutOfBoundsException if the index given is >= the count of the MVArray
        /// @return MVValue at given index
        public MVValue GetValue(UInt64 index)
        {
            // The same threshold is used in ConvertToMVValue, so reads and conversion agree. For
            // example, length 40 yields MVInt48 and length 64 yields MVInt64.
            if (m_config.length <= 48)
                return new MVInt48(m_native64[(int)index], m_config.length);
            else
                return new MVInt64(m_native64[(int)index], m_config.length);
        }

        public MVArrayBuilderValueContainer Add(UInt32 val)
        {
            throw new Exception("Cannot add mixed native sizes");
        }

        public MVArrayBuilderValueContainer Add(UInt64 val)
        {
            m_native64.Add(val);
            return this;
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
        /// The length test sits outside the loops, so all converted entries share one value type.
        /// </summary>
        private MVArrayBuilderValueContainer ConvertToMVValue()
        {
            var cValue = new ArrayMVValueContainer(m_native64.Capacity, m_config);
            if (m_config.length <= 48)
            {
                foreach (var v in m_native64)
                {
                    cValue.Add(new MVInt48(v));
                }
            }
            else
            {
                foreach (var v in m_native64)
                {
                    cValue.Add(new MVInt64(v));
                }
            }
            return cValue;
        }

        public MVArrayBuilderValueContainer Add(MVValue val)
        {
            // Both 48-bit and 64-bit wrappers unwrap to a ulong, so either one can join native
            // storage whatever the configured length is.
            if (val is MVInt48) { return Add(((MVInt48)val).GetAsULong()); }
            if (val is MVInt64) { return Add(((MVInt64)val).GetAsULong()); }

            return ConvertToMVValue().Add(val);
        }

        public MVArrayBuilderValueContainer Add(MVArray vals)
        {
            var cVal = vals.InternalGetListReadOnly();
            // A native 64-bit source is appended as a range without unwrapping each entry.
            if (cVal is MVArrayValueContainer64)
            {
                var v64 = cVal as MVArrayValueContainer64;
                m_native64.AddRange(v64.InternalGetListReadOnly());
                return this;
            }

            return ConvertToMVValue().Add(vals);
        }

        public void SetCapacity(UInt64 newCapacity)
        {
            m_native64.Capacity = (int)newCapacity;
        }
    }
}
