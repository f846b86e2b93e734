using System;
using System.Linq;

namespace MultiValue
{
    /// <summary>
    /// A builder for MVValueSequence values.  Computes a MVValueSequence efficiently from a stream of MVValue values.
    /// </summary>
    public class MVSequenceBuilder
    {
        //Values are fed through a pipeline of filters that recognize repeats, counting runs,
        //arrays and nested id shapes, and the resulting sequences are collected into a list.

        //We determine a sequence of N values by firing N 'Add' requests on the MVSequenceBuilder, then
        //call 'Get' to produce the MVValueSequence object.

        MVListBuilder m_list;
        MVConfig m_config;
        SequenceFilter m_seqHead;
        ValueFilter m_valueHead;
        bool m_wantSymmetry;
        bool m_excludeNest;
        bool m_excludeSecondPassOptimize;
        UInt64 m_count;

        public MVSequenceBuilder(MVConfig config)
            : this(config, true, false, false)
        {
        }
        public MVSequenceBuilder(MVConfig config, bool wantSymmetry)
            : this(config, wantSymmetry, false, false)
        {
        }
        public static MVSequenceBuilder CreateExcludeNestSequenceBuilder(MVConfig config)
        {
            return new MVSequenceBuilder(config, false, true, true);
        }
        public static MVSequenceBuilder CreateSinglePassBuilder(MVConfig config)
        {
            //This is a builder that excludes the second pass optimization step.
            return new MVSequenceBuilder(config, false, false, true);
        }
        /// <summary>
        /// The filter chain is built back to front, so each new filter wraps the one before: values
        /// flow CBSFilter, CounterFilter, ArrayFilter, then NestFilter (unless excluded),
        /// SimpleAppendFilter, MeltDownFilter and finally the list.
        /// </summary>
        private MVSequenceBuilder(MVConfig config, bool wantSymmetry, bool excludeNest, bool excludeSecondPassOptimize)
        {
            m_list = new MVListBuilder();
            m_config = config;
            m_wantSymmetry = wantSymmetry;
            m_excludeNest = excludeNest;
            m_excludeSecondPassOptimize = excludeSecondPassOptimize;
            m_count = 0;

            // Build the pipeline ...
            m_seqHead = new ListSink(m_list);
            m_seqHead = new MeltDownFilter(m_seqHead);
            m_seqHead = new SimpleAppendFilter(m_seqHead);

            // Without NestFilter, sequences whose appends overlap are never gathered into an
            // MVIdMap.
            if (!excludeNest)
            {
                m_seqHead = new NestFilter(m_seqHead);
            }

            //Packs held values into arrays before they reach the sequence filters.
            m_valueHead = new ArrayFilter(m_seqHead, m_config);

            //Turns runs of counting values into MVCounter objects.
            m_valueHead = new CounterFilter(m_valueHead, m_config);

            //Collapses runs of repeated values.
            m_valueHead = new CBSFilter(m_valueHead, m_config);

            //Prime the first context to start the whole process ...
            m_valueHead.SetContext(AttachmentSequence);
        }

        /// <summary>
        /// Counts every value added, whichever filter ends up holding it.
        /// </summary>
        public void Add(MVValue val, String trafficId)
        {
            m_valueHead.Add(val, trafficId);
            m_count++;
        }
        public void Add(MVValueSequence seq)
        {
            // A sequence of two or more skips the value filters, so anything they hold is flushed
            // first to keep the output in order.
            if (seq.GetCount() > 1)
            {
                m_valueHead.Flush();
                m_seqHead.Add(seq);
                m_count += seq.GetCount();
            }
            else if (seq.GetCount() > 0)
            {
                // A single-value sequence is fed through the value filters so it can join a run;
                // an empty one is ignored and leaves the count unchanged.
                Add(seq.GetValue(0), seq.GetId(0));
            }
        }
        public void AddMultiple(MVValue val, String trafficId, UInt64 count)
        {
            // A count of zero adds nothing; a count of one goes through the ordinary value path.
            if (count > 1)
            {
                m_valueHead.Flush();
                // A step of zero turns the counter into a run of count copies of val.
                m_seqHead.Add(new MVCounter(val, val.GetZero(), count, true, trafficId, m_config));
                m_count += count;
            }
            else if (count == 1)
            {
                Add(val, trafficId);
            }
        }
        /// <summary>
        /// Get flushes every filter, so values held in runs are emitted before the list is read.
        /// </summary>
        public MVValueSequence Get()
        {
            m_valueHead.Flush(); //Make sure all inputs are flushed...
            
            if (m_excludeSecondPassOptimize)
            {
                //Return without re-running the second optimization pass.
                return m_list.GetSingle();
            }

            return MVSequenceOptimizer.Optimize(m_list.GetSingle(), m_wantSymmetry);
        }
        public UInt64 GetCount()
        {
            return m_count;
        }
        public MVConfig GetConfig()
        {
            return m_config;
        }

        /// <summary>
        /// Placeholder marking where the sequence held by a filter is attached within its context.
        /// </summary>
        public static MVValueSequence AttachmentSequence = new MVArray(new MVValue[] { },
                                                                       "* BOTTOM OF STACK *",
                                                                       new MVConfig());
    }
}
