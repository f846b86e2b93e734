/*
 * Merges consecutive sequences with OptimizeAppend while it succeeds, holding the merged result in
 * m_prev. Once an append reports overlap, the original pieces are also kept in m_idSeq. When a
 * merge fails or Flush runs, the merged shape is sent wrapped in an MVIdMap built from those
 * pieces; otherwise it is sent as is.
 */
namespace MultiValue
{
    class NestFilter : SequenceFilter
    {
        MVValueSequence m_prev;
        MVListBuilder m_idSeq;
        SequenceFilter m_nextInChain;

        public NestFilter(SequenceFilter nextInChain)
        {
            m_nextInChain = nextInChain;
        }

        public void Add(MVValueSequence seq)
        {
            //Special cases ...
            if (m_prev == null)
            {
                m_prev = seq;
                return; //need at least 2 to play nest ...
            }

            bool overlap;
            MVValueSequence opt = MVSequenceOptimizer.OptimizeAppend(m_prev, seq, out overlap);
            if (opt == null)
            {
                //Cannot do the append - dump the old shape ...
                if (m_idSeq != null)
                {
                    m_nextInChain.Add(new MVIdMap(MVIdMap.GenerateIdSequence(m_idSeq.Get()), m_prev));
                }
                else
                {
                    m_nextInChain.Add(m_prev);
                }
                m_prev = seq; //Save for next time ...
                m_idSeq = null;
            }
            else
            {
                // After a nest starts, non-overlapping appends are recorded too, so the list of
                // pieces stays complete.
                if (overlap == true || m_idSeq != null)
                {
                    //Part of a nest - save for split time ...
                    if (m_idSeq == null)
                    {
                        m_idSeq = new MVListBuilder();
                        // The held sequence is recorded first so the pieces keep their input
                        // order.
                        m_idSeq.Add(m_prev);
                    }
                    m_idSeq.Add(seq);
                }
                m_prev = opt;
            }
        }

        public void Flush()
        {
            if (m_prev != null)
            {
                if (m_idSeq != null)
                {
                    m_nextInChain.Add(new MVIdMap(MVIdMap.GenerateIdSequence(m_idSeq.Get()), m_prev));
                }
                else
                {
                    m_nextInChain.Add(m_prev);
                }
                // Clearing both fields lets a later Add start a new shape.
                m_prev = null;
                m_idSeq = null;
            }
            m_nextInChain.Flush();
        }
    }
}
