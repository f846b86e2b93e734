using System.Collections;

namespace MultiValue
{
    // A value comparer is used by classes implementing the IList interface
    // to sort values.

    internal class MVValueComparer : IComparer
    {

        #region "Static Instance"
        // A single shared instance is created on first use and
        // reused every time that we need a Value Comparer.
        static MVValueComparer m_inst;

        #endregion //"Static Instance"


        // Implementation of the IComparer::Compare method
        public int Compare(object x, object y)
        {
            // Both arguments must be MVValue; any other type comes back null from the cast.
            MVValue v1 = x as MVValue;
            MVValue v2 = y as MVValue;

            // Only LessThan is used, so values where neither is less are treated as equal.
            if (v1.LessThan(v2))
                return -1;

            if (v2.LessThan(v1))
                return 1;

            return 0;
        }

        public static MVValueComparer GetInstance()
        {
            // Lazy creation without a lock; two threads could each make an instance, which does no
            // harm since the comparer holds no state.
            if (m_inst == null)
            {
                m_inst = new MVValueComparer();
            }
            return m_inst;
        }
    }
}
