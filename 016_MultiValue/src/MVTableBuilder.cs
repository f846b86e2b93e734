/*
 * Collects rows of sequences into columns, with one MVListBuilder per column. Each row's sequences
 * are normalized and appended to their columns, and Get returns one built value per column in
 * column order.
 */
using System;
using System.Collections;

namespace MultiValue
{
	public class MVTableBuilder
	{
		public MVTableBuilder(int noOfMVs)
        {
            m_values = new ArrayList(noOfMVs);
            for (int i = 0; i < noOfMVs; ++i)
            {
                m_values.Add(new MVListBuilder());
            }
		}

		/// <summary>
		/// Rejects a row whose size differs from the column count and adds nothing from it.
		/// </summary>
		public bool Add(ArrayList values)
		{
            if (values.Count == m_values.Count)
            {
                for (int i = 0; i < values.Count; ++i)
                {
                    (m_values[i] as MVListBuilder).AddOptimized((values[i] as MVValueSequence).NormalizeSequence());
                }
                return true;
            }
            return false;
		}

		public ArrayList Get()
		{
			ArrayList returnValue = new ArrayList(m_values.Count);
            foreach (MVListBuilder builder in m_values)
            {
                returnValue.Add(builder.Get());
            }
            return returnValue;
		}

        private ArrayList m_values;
	}
}
