/*
 * Gathers consecutive single values that share a traffic id into an array builder. Whenever the id
 * changes, a whole sequence arrives, the context is replaced or Flush is called, it emits them as
 * one sequence. Emitting substitutes the built array for the AttachmentSequence placeholder in the
 * current context stack. It then rebuilds any meshed sequence through AddCBS before handing the
 * result to the sink. SetContext must have supplied a stack before any held array is emitted.
 */
using System;

namespace MultiValue
{
    class ArrayFilter : ValueFilter, SequenceFilter
    {
        MVArrayBuilder m_array;
        SequenceFilter m_sink;
        MVConfig m_config;
        MVValueSequence m_inStack;
        RemapSequencesDelegate m_repairMeshDelegate;
        RemapSequencesDelegate m_attachArrayDelegate;

        public ArrayFilter(SequenceFilter sequenceSink, MVConfig config)
        {
            m_array = null;
            m_sink = sequenceSink;
            m_config = config;
            m_repairMeshDelegate = new RemapSequencesDelegate(RepairMesh);
            m_attachArrayDelegate = new RemapSequencesDelegate(AttachArray);
        }

        public void Add(MVValue val, String trafficId)
        {
            // A new traffic id ends the current array, so every array holds values of one id only.
            if (m_array == null)
            {
                m_array = new MVArrayBuilder(trafficId, m_config);
            }
            else if (m_array.GetId() != trafficId)
            {
                EmitHeldState();
                m_array = new MVArrayBuilder(trafficId, m_config);
            }

            m_array.Add(val);
        }

        public void Add(MVValueSequence seq)
        {
            if (m_array != null)
            {
                // Held values came before this sequence in the input, so they are sent first to
                // keep order.
                EmitHeldState();
                m_array = null;
            }
            seq = seq.RemapSequences(m_repairMeshDelegate); //Fix up for CBS.
            m_sink.Add(seq);
        }

        private void EmitHeldState()
        {
            MVValueSequence seq = m_inStack.RemapSequences(m_attachArrayDelegate);
            seq = seq.RemapSequences(m_repairMeshDelegate);
            m_sink.Add(seq);
        }

        public void SetContext(MVValueSequence stack)
        {
            if (m_array != null)
            {
                EmitHeldState();
                m_array = null;
            }
            m_inStack = stack;
        }

        public void Flush()
        {
            SetContext(MVSequenceBuilder.AttachmentSequence);
            m_sink.Flush();
        }

        private MVValueSequence AttachArray(MVValueSequence oldSeq)
        {
            // Only the placeholder is replaced; every other node of the context passes through
            // unchanged.
            if (oldSeq == MVSequenceBuilder.AttachmentSequence)
            {
                if (m_array.GetCount() == 1)
                {
                    // Special case: if we only have 1 value in the array, emit a counter of length 1
                    // so that the id qualification is preserved.
                    MVValue val = m_array.GetValue(0);
                    return new MVCounter(val, val.GetZero(), 1, m_array.GetId(), m_config);
                }
                else
                {
                    return m_array.Get();
                }
            }
            return oldSeq;
        }

        private MVValueSequence RepairMesh(MVValueSequence oldSeq)
        {
            // A meshed sequence is rebuilt from its inner sequence and its CBS count, so the mesh
            // is recreated with AddCBS.
            if (oldSeq is MVMeshedSequence)
            {
                MVMeshedSequence mesh = (oldSeq as MVMeshedSequence);
                return MVMeshedSequence.AddCBS(mesh.GetInnerSequence(), mesh.GetCBS());
            }
            return oldSeq; //No changes necessary.
        }
    }
}
