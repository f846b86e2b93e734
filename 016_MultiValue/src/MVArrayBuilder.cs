using System;

namespace MultiValue
{
    /// <summary>
    /// Helper for building MVArray objects
    /// </summary>
    public class MVArrayBuilder
    {
        /// <summary>
        /// Replaced on every Add, because a container may return a different, converted container
        /// instead of itself.
        /// </summary>
        private MVArrayBuilderValueContainer m_container;
        /// <summary>
        /// Stash traffic data here, so that the builder can be used repeatedly
        /// </summary>
        private string m_trafficId;
        private MVConfig m_config;

        /// @param trafficId ID of the traffic around this MVArray
        public MVArrayBuilder(string trafficId, MVConfig cfg)
        {
            // Starts empty; the first value added picks the storage type.
            m_container = new EmptyBuilder(cfg);
            m_trafficId = trafficId;
            m_config = cfg;
        }

        public string GetId()
        {
            return m_trafficId;
        }

        /// @return MVArray made of the set of values just built
        public MVArray Get()
        {
            return m_container.Get(m_trafficId);
        }

        /// @return How many entries exist in the array (i.e.: not the array size)
        public UInt64 GetCount()
        {
            return m_container.GetCount();
        }

        /// @param index Index of value being queried
        /// @throws IndexOutOfBoundsException if the index given is >= the count of the MVArray
        /// @return MVValue at given index
        public MVValue GetValue(UInt64 index)
        {
            return m_container.GetValue(index);
        }

        /// <param name="val">Value to add.</param>
        public void AddNative32(UInt32 val)
        {
            // The returned container must always be stored, since adding can switch storage type.
            m_container = m_container.Add(val);
        }

        /// <param name="val">Value to add.</param>
        public void AddNative64(UInt64 val)
        {
            m_container = m_container.Add(val);
        }

        /// <param name="val">Value to add.</param>
        public void AddNativeBool(bool val)
        {
            m_container = m_container.Add(val);
        }

        /// <param name="val">Value to add.</param>
        public void AddNative128(uint128 val)
        {
            m_container = m_container.Add(val);
        }

        /// <param name="val">Value to add.</param>
        public void Add(MVValue val)
        {
            m_container = m_container.Add(val);
        }

        /// Converts the input array, and then concatenates it to the existing array.
        /// <param name="val">MVArray to append.</param>
        public void Add(MVArray vals)
        {
            m_container = m_container.Add(vals);
        }

        /// <summary>
        /// Passes the capacity to the current container; on an empty builder it only applies once
        /// the first value picks a container.
        /// </summary>
        public void SetCapacity(UInt64 newCapacity)
        {
            m_container.SetCapacity(newCapacity);
        }

        /// <summary>
        /// Values are added one at a time through Add(MVValue), so storage may convert
        /// mid-sequence.
        /// </summary>
        public void Add(MVValueSequenceEnumerator e)
        {
            while (e.MoveNext())
            {
                Add(e.Current);
            }
        }
    }
}
