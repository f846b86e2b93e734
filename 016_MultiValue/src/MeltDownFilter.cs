using System;
using System.Collections.Generic;

namespace MultiValue
{
    /// <summary>
    /// Queues small sequences that share an id and config, and packs them into one array when they
    /// average fewer than 10 values each.
    /// </summary>
    internal class MeltDownFilter : SequenceFilter
    {
        SequenceFilter m_nextInChain;
        List<MVValueSequence> m_pending;
        UInt64 m_valueCount;
        UInt64 m_sequenceCount;
        String m_pendingId;
        MVConfig m_pendingCfg;
        MVArrayBuilder m_ab;

        public MeltDownFilter(SequenceFilter nextInChain)
        {
            m_nextInChain = nextInChain;
            m_pending = new List<MVValueSequence>();
            m_valueCount = 0;
            m_sequenceCount = 0;
            m_pendingId = null;
            m_pendingCfg = null;
            m_ab = null;
        }

        /// <summary>
        /// Only single-id sequences of the MultiValue type that hold one value type qualify;
        /// element 0 must exist.
        /// </summary>
        private bool IsArrayable(MVValueSequence seq)
        {
            //Filter pre-screen - determine if this could be an array ...
            if (seq.GetValue(0).GetValueType() != MVValueType.kNormal)
            {
                return false; //Huge speed up.
            }
            if (seq.GetCountBeforeNextId(0) < seq.GetCount())
            {
                return false;
            }
            if (seq.GetCountBeforeNextMVType(0) != seq.GetCount())
            {
                return false;
            }
            return true;
        }

        public void Add(MVValueSequence seq)
        {
            if (m_pending.Count > 0 || m_ab != null)
            {
                // A new id or config closes whatever is pending.
                if (seq.GetId(0) != m_pendingId || seq.GetConfig() != m_pendingCfg)
                {
                    Emit();
                }
            }

            if (!IsArrayable(seq))
            {
                // Pending sequences go out before a non-arrayable one to keep the order.
                Emit(); //Send all pending, unmolested sequences first to avoid out-of-order behavior.
                m_nextInChain.Add(seq); //Send on unmolested
            }
            else
            {
                if (m_ab != null)
                {
                    m_ab.Add(seq.GetSubsetEnumerator(0, seq.GetCount()));
                }
                else
                {
                    // The choice is made once 10000 sequences are queued: 30000 values gives an
                    // average of 3, so array mode starts, while 200000 values gives 20, so the
                    // queue is sent on as is.
                    if (m_sequenceCount == 10000)
                    {
                        //Arraying behavior has been triggered.  Determine if we should start or not.
                        if (m_valueCount / m_sequenceCount < 10) // avgrg 10 values per run.
                        {
                            //Do it ...
                            m_ab = new MVArrayBuilder(m_pendingId, m_pendingCfg);
                            m_ab.SetCapacity(m_valueCount); //Inform way to allocate.
                            foreach (MVValueSequence partSeq in m_pending)
                            {
                                m_ab.Add(partSeq.GetSubsetEnumerator(0, partSeq.GetCount()));
                            }
                            m_pending.Clear();
                            m_valueCount = 0;
                            m_sequenceCount = 0;

                            //Add the current one ...
                            m_ab.Add(seq.GetSubsetEnumerator(0, seq.GetCount()));
                            return; //Do not re-add to pending ... return now.
                        }
                        else
                        {
                            //Too little compression difference ... just emit what we have and go back to holding sequences.
                            Emit();
                        }
                    }

                    //Pending mode, just queue it up.
                    m_pending.Add(seq);
                    m_valueCount += (seq.GetCount());
                    m_sequenceCount++;

                    if (m_sequenceCount == 1)
                    {
                        m_pendingId = seq.GetId(0);
                        m_pendingCfg = seq.GetConfig();
                    }
                }
            }
        }

        private void Emit()
        {
            if (m_ab != null)
            {
                m_nextInChain.Add(m_ab.Get());
                m_ab = null;
                m_valueCount = 0;
                m_sequenceCount = 0;
                m_pendingId = null;
                m_pendingCfg = null;
            }
            else if (m_pending.Count > 0)
            {
                // Integer division: an average of 9.9 counts as 9 and so gets arrayed.
                if (m_sequenceCount < 10000 || (m_valueCount / m_sequenceCount >= 10))
                {
                    //There is no point in doing the work to map these really small sequences together.
                    foreach (MVValueSequence seq in m_pending)
                    {
                        m_nextInChain.Add(seq);
                    }
                }
                else
                {
                    //This is a lot of small stuff but it is probably worth arraying ...
                    MVArrayBuilder ab = new MVArrayBuilder(m_pendingId, m_pendingCfg);
                    ab.SetCapacity(m_valueCount);
                    foreach (MVValueSequence seq in m_pending)
                    {
                        ab.Add(seq.GetSubsetEnumerator(0, seq.GetCount()));
                    }
                    m_nextInChain.Add(ab.Get());
                }

                m_pending.Clear();
                m_valueCount = 0;
                m_sequenceCount = 0;
                m_pendingId = null;
                m_pendingCfg = null;
            }
        }

        public void Flush()
        {
            Emit();
            m_nextInChain.Flush();
        }
    }
}
