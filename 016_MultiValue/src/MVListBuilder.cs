using System.Collections;
using System.Collections.Generic;

namespace MultiValue
{
    /// <summary>
    /// Helps build a list of sequences (a list).
    /// </summary>
    public class MVListBuilder
    {
        List<MVValueSequence> m_list;
        /// <summary>
        /// Running total of values across all added sequences, kept so Get need not recount.
        /// </summary>
        ulong m_count;

        #region Constructors

        /// <summary>
        /// Constructor of the MVListBuilder
        /// </summary>
        public MVListBuilder()
        {
            m_list = new List<MVValueSequence>();
            m_count = 0;
        }

        /// <summary>
        /// Constructor of the MVListBuilder
        /// </summary>
        /// <param name="capacity"></param>
        public MVListBuilder(int capacity)
        {
            // This constructor leaves m_count at its default of zero.
            m_list = new List<MVValueSequence>(capacity);
        }

        /// <summary>
        /// Constructor of the MVListBuilder
        /// </summary>
        /// <param name="seqCollection"></param>
        public MVListBuilder(System.Collections.ICollection seqCollection)
        {
            m_list = new List<MVValueSequence>(seqCollection.Count);
            m_count = 0;
            foreach (MVValueSequence c in seqCollection)
            {
                m_list.Add(c);
                m_count += c.GetCount();
            }
        }

        /// <summary>
        /// Constructor of the MVListBuilder
        /// </summary>
        /// <param name="seqCollection"></param>
        public MVListBuilder(ICollection<MVValueSequence> seqCollection)
        {
            m_list = new List<MVValueSequence>(seqCollection);
            m_count = 0;
            foreach (MVValueSequence c in seqCollection)
            {
                m_count += c.GetCount();
            }
        }

        #endregion //Constructors

        /// <summary>
        /// Concatenates the Values of the sequences passed in. Usually two MVLists
        /// will be passed in, concatenating both their sequence collection.
        /// </summary>
        /// <param name="a">First Sequence to Concatenate.</param>
        /// <param name="b">Second Sequence to Concatenate.</param>
        /// <returns>The Concatenation of the two sequences.</returns>
        public static MVValueSequence Concat(MVValueSequence a, MVValueSequence b)
        {
            MVListBuilder lb = new MVListBuilder();
            lb.Add(a);
            // The first sequence goes in as it is; only the second is merged into it where
            // possible.
            lb.AddOptimized(b);

            return lb.GetSingle();
        }

        /// <summary>
        /// Adds a new sequence to the end of the list.
        /// </summary>
        /// <param name="seq">Sequence to add.</param>
        public void Add(MVValueSequence seq)
        {
            m_list.Add(seq);
            m_count += seq.GetCount();
        }

        /// <summary>
        /// Add a new sequence to the end of the list.
        /// The sequence being added can be modified (optimized) by
        /// the list builder routine to be in a more compact format.
        /// </summary>
        /// <param name="seq"></param>
        public void AddOptimized(MVValueSequence seq)
        {
            // The count is added before merging, since a merge keeps the same number of values.
            m_count += seq.GetCount();
            if (m_list.Count > 0)
            {
                bool mergedWithOlder = false;
                MVValueSequence mergedSeq = MVSequenceOptimizer.OptimizeAppend(m_list[m_list.Count - 1], seq, out mergedWithOlder);

                // A merged result replaces the last entry; otherwise seq is appended unchanged.
                if (mergedSeq != null && !mergedWithOlder)
                {
                    m_list[m_list.Count - 1] = mergedSeq;
                    return;
                }
            }
            m_list.Add(seq);
        }

        /// <summary>
        /// Adds all members of a list into the list being built.
        /// </summary>
        public void AddListContents(MVList list)
        {
            // Sequences are added as they are, with no merging.
            m_list.AddRange(list.InternalGetSequencesReadOnly());
            m_count += list.GetCount(); ;
        }

        /// <summary>
        /// Adds all members of a list into the list being built.
        /// Each added sequence can be modified (optimized) by the
        /// list builder routine to be in a more compact format.
        /// </summary>
        public void AddListContentsOptimized(MVList list)
        {
            // Each sequence is added through AddOptimized and may merge with the one before it;
            // the count is kept up by AddOptimized.
            foreach (MVValueSequence curSeq in list.InternalGetSequencesReadOnly())
            {
                AddOptimized(curSeq);
            }
        }

        // Used to examine sequences before performing a build;
        // it's the same as calling Get().GetSequences().Length;
        // it's fast.
        /// <summary>
        /// Gets the number of sequences to build.
        /// </summary>
        /// <returns>The number of sequences in the list.</returns>
        public int GetSequenceCount()
        {
            return m_list.Count;
        }

        // Used to examine sequences before performing a build.
        /// <summary>
        /// Gets the sequence at a given index.
        /// </summary>
        /// <param name="idx">Index to get sequence from.</param>
        /// <returns>The sequence at the given index.</returns>
        public MVValueSequence GetSequence(int idx)
        {
            return m_list[idx];
        }

        /// <summary>
        /// Gets the built list.
        /// </summary>
        /// <returns>A new MVList.</returns>
        public MVList Get()
        {
            return new MVList(m_list.ToArray(), m_count);
        }

        /// <summary>
        /// Returns the only sequence when just one was added;
        /// otherwise builds a new list.
        /// </summary>
        /// <returns></returns>
        public MVValueSequence GetSingle()
        {
            // A single sequence is returned directly, without wrapping it in a list.
            if (m_list.Count == 1)
            {
                return m_list[0];
            }
            // An empty builder gives an empty MVList.
            return new MVList(m_list.ToArray(), m_count);
        }
    }
}
