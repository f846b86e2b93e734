/*
 * Splits a set of sequences, read position by position, into two tables by value type. Synchronize
 * walks the positions in runs whose length is the smallest GetCountBeforeNextMVType over all
 * columns. It classifies each run by the types at the run's first position and appends that run's
 * slice of every column to either the required or the remaining table. GetRequired and
 * GetRemaining return null until Synchronize has run.
 */
using System;
using System.Collections;

namespace MultiValue
{
	public class MVTableEditor
	{
		public MVTableEditor()
		{
            m_values = new ArrayList();
        }

		/// <summary>
		/// Keeps the passed list itself, so Add also appends to the caller's list.
		/// </summary>
		public MVTableEditor(ArrayList values)
		{
            m_values = values;
        }

		public void Add(MVValueSequence mv)
		{
            m_values.Add(mv);
        }

		public void Synchronize(MVValueType type)
		{
            MVTableBuilder reqTable = new MVTableBuilder(m_values.Count);
            MVTableBuilder remTable = new MVTableBuilder(m_values.Count);

            ulong current = 0;
            // The first sequence's length bounds the walk, so at least one sequence is needed, and
            // every other sequence is read at the same positions.
            ulong count = (m_values[0] as MVValueSequence).GetCount();

            while (current < count)
            {
                ulong remains = GetMinCountBeforeNextMVType(current);
                if (IsRequiredType(current, type))
                {
                    reqTable.Add(GetSequences(current, remains));
                }
                else
                {
                    remTable.Add(GetSequences(current, remains));
                }
                current += remains;
            }

            m_reqValues = reqTable.Get();
            m_remValues = remTable.Get();
        }

		public ArrayList GetRequired()
		{
            return m_reqValues;
        }

		public ArrayList GetRemaining()
		{
            return m_remValues;
        }

        /// <summary>
        /// kNormal needs every column to be normal, and kRemovePacket needs any one column of that
        /// type. kRemoveProtocol and kReserveSlot also need any one column of their type, but give
        /// way to kRemovePacket at the same position. Any other type never matches.
        /// </summary>
        private bool IsRequiredType(ulong index, MVValueType type)
        {
            switch (type)
            {
            case MVValueType.kNormal:
                foreach (MVValueSequence seq in m_values)
                {
                    if (seq.GetValue(index).GetValueType() != type)
                    {
                        return false;
                    }
                }
                return true;
            case MVValueType.kRemovePacket:
                foreach (MVValueSequence seq in m_values)
                {
                    if (seq.GetValue(index).GetValueType() == type)
                    {
                        return true;
                    }
                }
                return false;
            case MVValueType.kRemoveProtocol:
                if (!IsRequiredType(index, MVValueType.kRemovePacket))
                {
                    foreach (MVValueSequence seq in m_values)
                    {
                        if (seq.GetValue(index).GetValueType() == type)
                        {
                            return true;
                        }
                    }
                }
                return false;
            case MVValueType.kReserveSlot:
                if (!IsRequiredType(index, MVValueType.kRemovePacket))
                {
                    foreach (MVValueSequence seq in m_values)
                    {
                        if (seq.GetValue(index).GetValueType() == type)
                        {
                            return true;
                        }
                    }
                }
                return false;
            default:
                return false;
            }
        }

		private ulong GetMinCountBeforeNextMVType(ulong start)
        {
            // Starts at ulong.MaxValue so the first column's count always becomes the minimum.
            ulong count = ulong.MaxValue;
            foreach (MVValueSequence seq in m_values)
            {
                ulong seqCount = seq.GetCountBeforeNextMVType(start);
                count = seqCount < count ? seqCount : count;
            }
            return count;
        }

		/// <summary>
		/// Cuts the same window out of every column with Limit, keeping column order.
		/// </summary>
		private ArrayList GetSequences(ulong index, ulong count)
		{
            ArrayList del = new ArrayList(m_values.Count);
            foreach (MVValueSequence seq in m_values)
            {
                del.Add(seq.Limit(index, count));
            }
            return del;
        }

		private ArrayList m_values;
        private ArrayList m_reqValues;
        private ArrayList m_remValues;

	}
}
