using System;

namespace MultiValue
{
    /// <summary>
    /// Wraps some CounterFilter, and collapses runs of constant values into stacked inputs.
    /// </summary>
    class CBSFilter : ValueFilter
    {
        /// <summary>
        /// Holds one run of equal values with the same id; m_count is its length, and zero means
        /// nothing is held.
        /// </summary>
        MVValue m_prev;
        /// <summary>
        /// The run length last used to set the next filter's context; 0 means no context has been
        /// set yet.
        /// </summary>
        UInt64 m_nextInChainCbs;
        UInt64 m_count;
        ValueFilter m_nextInChain;
        MVConfig m_config;
        String m_trafficId;
        MVValueSequence m_inStack;
        RemapSequencesDelegate m_attachCbsDelegate;

        public CBSFilter(ValueFilter nextInChain, MVConfig config)
        {
            m_count = 0;
            m_nextInChainCbs = 0;
            m_nextInChain = nextInChain;
            m_config = config;
            m_attachCbsDelegate = new RemapSequencesDelegate(AttachCBS);
        }

        public void Add(MVValue val, String trafficId)
        {
            //Degenerate case - we were holding nothing
            if (m_count == 0)
            {
                m_prev = val;
                m_trafficId = trafficId;
                m_count = 1;
            }
            else
            {
                //Can add this one to a run if they constitute a repeat.
                if (m_prev.Equals(val) && trafficId == m_trafficId)
                {
                    m_count++;
                }
                else
                {
                    //Nope - cannot add it this state.  Dump whatever we have.
                    EmitHeldState();
                    m_prev = val;
                    m_trafficId = trafficId;
                    m_count = 1;
                }
            }
        }

        private void EmitHeldState()
        {
            // The context is rebuilt only when the run length changes, e.g. runs of 3, 3, 5
            // rebuild twice.
            if (m_count != m_nextInChainCbs)
            {
                //Do not re-reate if it was the same number as last time -
                //it can lead to a very slow down ...
                m_nextInChainCbs = m_count;
                //It does not mean, however, that the context is not new -
                //The parent stack may have changed even if our context is the same ...
                MVValueSequence newCx = ((m_nextInChainCbs == 1) ?
                        m_inStack : m_inStack.RemapSequences(m_attachCbsDelegate));
                m_nextInChain.SetContext(newCx);
            }

            // Only one copy goes on; the repeat count travels in the context.
            m_nextInChain.Add(m_prev, m_trafficId);
        }

        public void SetContext(MVValueSequence stack)
        {
            if (m_count != 0)
            {
                EmitHeldState();
                m_count = 0;
                // Resetting forces the next emit to rebuild, since the parent stack may have
                // changed.
                m_nextInChainCbs = 0; //So OK to reuse invariant context ...
            }
            m_inStack = stack;
        }

        public void Flush()
        {
            SetContext(MVSequenceBuilder.AttachmentSequence);
            m_nextInChain.Flush();
        }

        /// <summary>
        /// Only the marker slot is replaced, by the marker wrapped with the run length, so deeper
        /// filters can still find where to attach.
        /// </summary>
        private MVValueSequence AttachCBS(MVValueSequence oldSeq)
        {
            if (oldSeq == MVSequenceBuilder.AttachmentSequence)
            {
                return MVMeshedSequence.AddCBS(MVSequenceBuilder.AttachmentSequence, m_nextInChainCbs);
            }
            return oldSeq;
        }
    }
}
