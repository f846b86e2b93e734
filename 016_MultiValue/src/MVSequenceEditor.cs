/*
 * Edits a sequence by rebuilding it. Each change joins the part before the index, an optional
 * one-value array and the part after it through an MVListBuilder. The result replaces the held
 * sequence for later edits and for Get.
 */
using System;

namespace MultiValue
{
    /// <summary>
    /// Responsible for editing elements and joints of an MVValueSequence.
    /// </summary>
    public class MVSequenceEditor
    {
        private MVValueSequence seq;

        public MVSequenceEditor(MVValueSequence origSeq)
        {
            seq = origSeq;
        }

        private MVValueSequence GetTop(UInt64 count)
        {
            return seq.LimitToTop(count);
        }

        private MVValueSequence GetBottom(UInt64 start)
        {
            return seq.LimitToBottom(start);
        }

        public void SetValue(UInt64 index, MVValue val)
        {
            // The new single-value array keeps the id found at index; for example, SetValue(3, v)
            // joins the top 3 values, v, and the bottom starting at index 4.
            MVArray a = new MVArray(val, seq.GetId(index), seq.GetConfig());
            MVListBuilder lb = new MVListBuilder();
            lb.Add(GetTop(index));
            lb.Add(a);
            lb.Add(GetBottom(index + 1));
            seq = lb.Get();
        }

        public void DeleteValue(UInt64 index)
        {
            MVListBuilder lb = new MVListBuilder();
            lb.Add(GetTop(index));
            lb.Add(GetBottom(index + 1));
            seq = lb.Get();     
        }

        public void InsertValue(UInt64 index, MVValue val)
        {
            MVArray a = new MVArray(val, seq.GetId(index), seq.GetConfig());
            MVListBuilder lb = new MVListBuilder();
            lb.Add(GetTop(index));
            lb.Add(a);
            // The bottom starts at index, not index + 1, so the value previously at index follows
            // the inserted one.
            lb.Add(GetBottom(index));
            seq = lb.Get();
        }

        public void RemapIds(RemapIdsDelegate remapDel)
        {
            seq = seq.RemapIds(remapDel);
        }

        public MVValueSequence Get()
        {
            return seq;
        }
    }
}
