using System;

namespace MultiValue
{
    /// <summary>
    /// Wraps some ArrayFilter, and collapses runs of counting sequences into counting sequences.
    /// </summary>
    class CounterFilter : ValueFilter
    {
        /// <summary>
        /// A run is start, step and latest: 5, 7, 9 gives start 5, step 2, count 3.
        /// </summary>
        MVValue m_start;
        MVValue m_step;
        MVValue m_latest;
        String m_trafficId;
        UInt64 m_count;
        ValueFilter m_nextInChain;
        MVConfig m_config;
        MVValueSequence m_inStack;
        RemapSequencesDelegate m_attachCounterDelegate;

        public CounterFilter(ValueFilter nextInChain, MVConfig config)
        {
            m_count = 0;
            m_nextInChain = nextInChain;
            m_config = config;
            m_attachCounterDelegate = new RemapSequencesDelegate(AttachCounter);
        }

        public void Add(MVValue val, String trafficId)
        {
            //Degenerate case - we were holding nothing
            if (m_count == 0)
            {
                m_start = val;
                m_trafficId = trafficId;
                m_count = 1;
            }
            else
            {
                //Can add this one to a run if they constitute a counter sequence.
                //Do not allow special values to be melded - would be compressing
                //error messages which is not expected behavior.
                if (m_trafficId == trafficId && val.GetValueType() == m_start.GetValueType())
                {
                    // Special values join a run only when they carry the same error.
                    if (!(val is MVSpecial) || !(m_start is MVSpecial) ||
                        (((val as MVSpecial).GetError() == (m_start as MVSpecial).GetError())))
                    {
                        if (m_count == 1)
                        {
                            // The second value fixes the step; it is not checked until a third
                            // value arrives.
                            m_step = val.Subtract(m_start, m_config.length);
                            m_latest = val;
                            m_count = 2;
                            return; //Done ... never even created second object
                        }
                        else if (m_latest.Add(m_step, m_config.length).Equals(val))
                        {
                            m_latest = val;
                            m_count++;
                            return; //Done ... did not have to include a new object
                        }
                    }
                }

                //Nope - cannot add it this state.  Dump whatever we have.
                EmitHeldState();
                m_start = val;
                m_trafficId = trafficId;
                m_count = 1;
            }
        }

        private void EmitHeldState()
        {
            // A single held value is passed on as a plain value, not as a counter.
            if (m_count == 1)
            {
                m_nextInChain.Add(m_start, m_trafficId);
            }
            else if (m_nextInChain is SequenceFilter)
            {
                // A run of two or more becomes an MVCounter placed in the marker slot of the
                // context and skips the value path of the next filter.
                MVValueSequence seq = m_inStack.RemapSequences(m_attachCounterDelegate);
                SequenceFilter seqFilt = (m_nextInChain as SequenceFilter);
                seqFilt.Add(seq);
            }
            else
            {
                throw new Exception("Next in chain is not also a sequence filter!");
            }
        }

        public void SetContext(MVValueSequence stack)
        {
            // Anything held is emitted under the old context before the new one is stored and
            // passed on.
            if (m_count != 0)
            {
                EmitHeldState();
                m_count = 0;
            }
            m_inStack = stack;
            m_nextInChain.SetContext(m_inStack);
        }

        public void Flush()
        {
            SetContext(MVSequenceBuilder.AttachmentSequence);
            m_nextInChain.Flush();
        }

        private MVValueSequence AttachCounter(MVValueSequence oldSeq)
        {
            if (oldSeq == MVSequenceBuilder.AttachmentSequence)
            {
                return new MVCounter(m_start, m_step, m_count, true, m_trafficId, m_config);
            }
            return oldSeq;
        }
    }
}
