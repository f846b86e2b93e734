/*
 * Keeps an array under construction as a plain list of 128-bit integers for as long as only
 * 128-bit values arrive. Each Add returns the container that should be used next: this one while
 * the values stay native, or a new ArrayMVValueContainer holding a copy once a value of another
 * kind forces a switch. Callers must therefore replace their reference with the returned
 * container, as MVArrayBuilder does. Raw 32-bit, 64-bit and bool values are refused with an
 * exception.
 */
using System;
using System.Collections.Generic;

namespace MultiValue
{
    internal class Array128Container : MVArrayBuilderValueContainer
    {
        private List<uint128> m_native128;
        private MVConfig m_config;

        public Array128Container(int cap, MVConfig config)
        {
            m_native128 = new List<uint128>(cap);
            m_config = config;
        }

        public MVArray Get(string m_trafficId)
        {
            return new MVArray(m_native128, m_trafficId, m_config);
        }

        /// @return How many entries exist in the array (i.e.: not the array size)
        public UInt64 GetCount()
        {
            return (UInt64)m_native128.Count;
        }

        /// @param index Index of value being queried
        /// @throws IndexOutOfBoundsException if the index given is >= the count of the MVArray
        /// @return MVValue at given index
        public MVValue GetValue(UInt64 index)
        {
            // The unsigned index is cast to int and passed to the list indexer, so an index at or
            // past Count throws there. The stored value is wrapped together with the configured
            // bit length.
            return new MVInt128(m_native128[(int)index], m_config.length);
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
            throw new Exception("Cannot add mixed native sizes");
        }

        public MVArrayBuilderValueContainer Add(uint128 val)
        {
            m_native128.Add(val);
            return this;
        }

        /// <summary>
        /// Copies every stored value, in order, into a generic container whose initial size is this
        /// list's capacity. The caller carries on with that copy, and this object is no longer
        /// used.
        /// </summary>
        private MVArrayBuilderValueContainer ConvertToMVValue()
        {
            var cValue = new ArrayMVValueContainer(m_native128.Capacity, m_config);
            foreach (uint128 vC in m_native128)
            {
                cValue.Add(new MVInt128(vC));
            }
            return cValue;
        }

        public MVArrayBuilderValueContainer Add(MVValue val)
        {
            // Only another MVInt128 stays in native storage. Any other value kind first triggers
            // conversion, and the new generic container then takes the value.
            if (val is MVInt128) { return Add(((MVInt128)val).GetAsUint128()); }

            return ConvertToMVValue().Add(val);
        }

        public MVArrayBuilderValueContainer Add(MVArray vals)
        {
            var cVal = vals.InternalGetListReadOnly();
            // An array whose storage is already native 128-bit is appended as a whole range. Any
            // other kind is converted first.
            if (cVal is MVArrayValueContainer128)
            {
                var v128 = cVal as MVArrayValueContainer128;
                m_native128.AddRange(v128.InternalGetListReadOnly());
                return this;
            }

            return ConvertToMVValue().Add(vals);
        }

        public void SetCapacity(UInt64 newCapacity)
        {
            m_native128.Capacity = (int)newCapacity;
        }
    }
}
