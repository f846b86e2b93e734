namespace MultiValue
{
    internal class MVInternalUtils_BinarySearchValueRange
    {
        // Performs a binary search on the a sorted sequence
        // within the bracketed search indexes.  The parts it
        // locates are reported to be in the absolute range.
        // When the result is false/0, the match found would
        // occur at matchStart.  This can be used to efficiently
        // report the location of an 'insert point'.
        public static bool BinarySearchValueRange(MVValueSequence seq,
            MVValue searchLow, MVValue searchHigh,
            ulong searchStart, ulong searchCount,
            out ulong matchStart, out ulong matchCount)
        {
            // Searches the half-open range [pLow, pHigh).
            ulong pLow = searchStart;
            ulong pHigh = searchStart + searchCount;
            ulong pMid = 0;

            // Loop until we find any element in the range
            while (pLow < pHigh)
            {
                // The indexes are ulong; pLow + pHigh would overflow only close to ulong.MaxValue.
                pMid = (pLow + pHigh) / 2;
                MVValue curVal = seq.GetValue(pMid);
                if (curVal.LessThan(searchLow))
                    pLow = pMid + 1;
                else if (searchHigh.LessThan(curVal))
                    pHigh = pMid;
                else
                    break;
            }

            // The item wasn't in the range, return where it would have been
            if (pLow >= pHigh)
            {
                matchCount = 0;
                // On a miss pLow == pHigh, the point where a value in the range would be inserted.
                matchStart = pHigh;
                return false;
            }

            // Cache values to look at the low and high web
            ulong pOldHigh = pHigh;
            // Any hit splits the work: the first match lies at or before pMid, and the end of the
            // range lies after it.
            ulong pOldFound = pMid;

            // Now iterate the first web, searching for the first element in the range
            pHigh = pMid;
            while (pLow < pHigh)
            {
                pMid = (pLow + pHigh) / 2;
                MVValue curVal = seq.GetValue(pMid);
                // Lower bound: the first element not below searchLow.
                if (curVal.LessThan(searchLow))
                    pLow = pMid + 1;
                else
                    pHigh = pMid;
            }
            matchStart = pLow;

            // Now iterate the second web, searching for the first element outside the range
            pHigh = pOldHigh;
            pLow = pOldFound;
            while (pLow < pHigh)
            {
                pMid = (pLow + pHigh) / 2;
                MVValue curVal = seq.GetValue(pMid);
                // Upper bound: the first element above searchHigh, searching from the known hit.
                if (searchHigh.LessThan(curVal))
                    pHigh = pMid;
                else
                    pLow = pMid + 1;
            }
            // The matches are the elements from the first one up to the first element above
            // searchHigh.
            matchCount = pHigh - matchStart;
            return true;
        }
    }
}
