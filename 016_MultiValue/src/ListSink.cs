/*
 * Last stage of the sequence pipeline: hands each sequence to the list builder; Flush holds
 * nothing to release.
 */
namespace MultiValue
{
    class ListSink : SequenceFilter
    {
        MVListBuilder m_listSink;

        public ListSink(MVListBuilder listSink)
        {
            m_listSink = listSink;
        }

        public void Add(MVValueSequence seq)
        {
            m_listSink.Add(seq);
        }

        public void Flush()
        {
        }
    }
}
