/*
 * Holds one pending sequence and grows it with each following sequence whose append succeeds
 * without overlap. Otherwise the pending sequence goes downstream and the new one is held. In
 * MVSequenceBuilder, overlapping pairs therefore reach NestFilter unmerged.
 */
namespace MultiValue
{
    class SimpleAppendFilter : SequenceFilter
    {
        SequenceFilter m_nextInChain;
        MVValueSequence m_pending;
        
        public SimpleAppendFilter(SequenceFilter nextInChain)
        {
            m_nextInChain = nextInChain;
            m_pending = null;
        }

        public void Add(MVValueSequence seq)
        {
            if (m_pending == null)
            {
                m_pending = seq;
            }
            else
            {
                bool overlap;
                MVValueSequence opt = MVSequenceOptimizer.OptimizeAppend(m_pending, seq, out overlap);
                // A null result means the pair cannot be joined, so it is handled the same way as
                // an overlap.
                if (opt != null && !overlap)
                {
                    m_pending = opt;
                }
                else
                {
                    m_nextInChain.Add(m_pending);
                    m_pending = seq;
                }
            }
        }

        public void Flush()
        {
            if (m_pending != null)
            {
                m_nextInChain.Add(m_pending);
                m_pending = null;
            }
            m_nextInChain.Flush();
        }
    }
}
