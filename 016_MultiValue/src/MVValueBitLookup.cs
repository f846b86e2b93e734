/*
 * Holds two static sixteen-entry integer tables indexed by values 0 to 15; the instance
 * constructor does nothing.
 */
namespace MultiValue
{
    class MVValueBitLookup
    {
        public MVValueBitLookup()
        {
        }

        static public int[] lowBitLookup =
        {
            int.MaxValue, 0, 1, 0, 2, 0, 1, 0
            , 3, 0, 1, 0, 2, 0, 1, 0
        };

        static public int[] highBitLookup =
        {
            -1, 0, 1, 1, 2, 2, 2, 2,
            3, 3, 3, 3, 3, 3, 3, 3
        };
    }
}
