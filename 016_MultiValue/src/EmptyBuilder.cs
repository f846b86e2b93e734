using System;

namespace MultiValue
{
    /// <summary>
    /// <para>
    /// Empty storage for MVArrayBuilder, which adapts to the type(s) being stored.
    /// </para>
    /// </summary>
    class EmptyBuilder : MVArrayBuilderValueContainer
    {
        /// <summary>
        /// Capacity hint passed on to whichever typed container the first Add creates; zero until
        /// SetCapacity is called.
        /// </summary>
        private int m_futureCapacity;
        private MVConfig m_config;

        /// @param cfg MVConfig object persisted from builder
        public EmptyBuilder(MVConfig config)
        {
            m_futureCapacity = 0;
            m_config = config;
        }

        /// @param m_trafficId ID of the traffic around this MVArray
        /// @return a new empty MVArray object
        public MVArray Get(string m_trafficId)
        {
            return new MVArray(new MVValue[] { }, m_trafficId, m_config);
        }

        /// <returns>0, as always for an empty MVArray (i.e.: GetValue(0) will throw)</returns>
        public UInt64 GetCount()
        {
            return 0;
        }

        /// <param name="index">Index of value being queried (always fails)</param>
        /// @throws IndexOutOfRangeException since called with any value, as array is empty here
        /// @return MVValue at given index
        public MVValue GetValue(UInt64 index)
        {
            throw new IndexOutOfRangeException();
        }

        /// <summary>
        /// Each Add creates the container matching the first value's type, so an empty builder
        /// never stays in this state once a value arrives.
        /// </summary>
        public MVArrayBuilderValueContainer Add(UInt32 val)
        {
            var c32 = new Array32Container(m_futureCapacity, m_config);
            return c32.Add(val);
        }

        public MVArrayBuilderValueContainer Add(UInt64 val)
        {
            var c64 = new Array64Container(m_futureCapacity, m_config);
            return c64.Add(val);
        }

        public MVArrayBuilderValueContainer Add(bool val)
        {
            var cBool = new ArrayBoolContainer(m_futureCapacity, m_config);
            return cBool.Add(val);
        }

        public MVArrayBuilderValueContainer Add(uint128 val)
        {
            var c128 = new Array128Container(m_futureCapacity, m_config);
            return c128.Add(val);
        }

        public MVArrayBuilderValueContainer Add(MVValue val)
        {
            // Typed wrappers are unwrapped so the first value lands in compact native storage
            // instead of the generic list.
            if (val is MVInt32) { return Add(((MVInt32)val).GetAsUInt()); }
            // MVInt48 and MVInt64 both go to 64-bit native storage; the width is recovered on read
            // from the config length.
            if (val is MVInt48) { return Add(((MVInt48)val).GetAsULong()); }
            if (val is MVInt64) { return Add(((MVInt64)val).GetAsULong()); }
            if (val is MVInt128) { return Add(((MVInt128)val).GetAsUint128()); }
            if (val is MVBool) { return Add(((MVBool)val).GetAsBool()); }

            // Any other value type starts the generic list container.
            var cValue = new ArrayMVValueContainer(m_futureCapacity, m_config);
            return cValue.Add(val);
        }

        public MVArrayBuilderValueContainer Add(MVArray vals)
        {
            MVArrayBuilderValueContainer c;
            var cVal = vals.InternalGetListReadOnly();

            // The new container mirrors the storage type of the appended array, so appending a
            // native array keeps native storage.
            if (cVal is MVArrayValueContainer32) { c = new Array32Container(m_futureCapacity, m_config); }
            else if (cVal is MVArrayValueContainer64) { c = new Array64Container(m_futureCapacity, m_config); }
            else if (cVal is MVArrayValueContainer128) { c = new Array128Container(m_futureCapacity, m_config); }
            else if (cVal is MVArrayValueContainerBool) { c = new ArrayBoolContainer(m_futureCapacity, m_config); }
            else { c = new ArrayMVValueContainer(m_futureCapacity, m_config); }

            return c.Add(vals);
        }

        public void SetCapacity(UInt64 newCapacity)
        {
            // Casts to int; a value above int.MaxValue wraps and would make the later List
            // constructor throw.
            m_futureCapacity = (int)newCapacity;
        }
    }
}
