/*
 * MVList presents several MVValueSequence parts as one sequence laid end to end. A position p in
 * the whole list maps to the part that holds it and an offset inside that part, and m_listPeriod
 * caches the summed length. Most queries find the starting part with getSubList's linear walk,
 * then go part by part, calling the same method on each part and joining the results across part
 * boundaries. The internal overloads that take a start-position array from GetSequenceStartIndexes
 * use a binary search in place of that walk. The sorted-index methods merge each part's own sorted
 * index through SeqHolder records kept in a SortedDictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MultiValue
{
    public class MVList : MVValueSequence
    {
        /// <summary>
        /// Parts in list order. Empty parts are allowed and the position-mapping code steps over
        /// them. No method shown here writes to this array after construction.
        /// </summary>
        private readonly MVValueSequence[] m_list;
        /// <summary>
        /// Must equal the sum of GetCount() over m_list. GetCount, getSubList and the range guards
        /// in Limit all trust it without rescanning the parts.
        /// </summary>
        private readonly ulong m_listPeriod;

        /// <summary>
        /// Yields count values starting at global position startIdx, crossing part boundaries as it
        /// goes. The starting part is only looked up on the first MoveNext.
        /// </summary>
        public class MVListEnumerator : MVValueSequenceEnumerator
        {
            MVList l;
            ulong start;
            ulong remaining;
            /// <summary>
            /// Stays null until the first MoveNext. After that it enumerates the part at index
            /// listNum.
            /// </summary>
            MVValueSequenceEnumerator seqEnum;
            int listNum;

            /// <summary>
            /// No lookup happens here, so a bad startIdx only surfaces when MoveNext first runs.
            /// </summary>
            public MVListEnumerator(MVList list, ulong startIdx, ulong count)
            {
                l = list;
                seqEnum = null;
                start = startIdx;
                remaining = count;
            }

            /// <summary>
            /// Example with part counts [2,0,3], start 1 and count 3. The first call maps to part
            /// 0, offset 1, and yields it. The second call finds part 0 exhausted, passes over
            /// empty part 1 and yields part 2's first value. The third call yields part 2's second
            /// value. A fourth call returns false because remaining is 0.
            /// </summary>
            public bool MoveNext()
            {
                // Checked before touching any part, so the enumerator never reads beyond the
                // requested count even when later parts exist.
                if (remaining == 0)
                    return false;

                if (seqEnum == null)
                {
                    // getSubList turns the global start into a part index plus an offset. The
                    // sub-enumerator covers that part from the offset to its end, and remaining
                    // alone decides where to stop.
                    ulong subidx;
                    listNum = l.getSubList(start, out subidx);
                    MVValueSequence curList = l.m_list[listNum];
                    seqEnum = curList.GetSubsetEnumerator(subidx, curList.GetCount() - subidx);
                }
                // A sub-enumerator that yields nothing means its part is used up or empty, so the
                // loop moves to the next part and restarts at offset 0.
                while (!seqEnum.MoveNext())
                {
                    listNum++;
                    MVValueSequence curList = l.m_list[listNum];
                    seqEnum = curList.GetSubsetEnumerator(0, curList.GetCount());
                }
                remaining--;
                return true;
            }

            /// <summary>
            /// Reads the active sub-enumerator, so it is only meaningful after MoveNext has
            /// returned true. Before the first MoveNext, seqEnum is null.
            /// </summary>
            public MVValue Current
            {
                get { return seqEnum.Current; }
            }

            /// <summary>
            /// Forwards the current part's TrafficId for the element just reached.
            /// </summary>
            public string TrafficId
            {
                get { return seqEnum.TrafficId; }
            }
        }

        /// <summary>
        /// Walks the parts themselves rather than their values, taking count parts starting at
        /// array position startIdx.
        /// </summary>
        public class MVListSeqEnumerator
        {
            MVList l;
            MVValueSequence current;
            int remaining;
            int listNum;

            public MVListSeqEnumerator(MVList list, int startIdx, int count)
            {
                l = list;
                current = null;
                listNum = startIdx;
                remaining = count;
            }

            public bool MoveNext()
            {
                if (remaining == 0)
                    return false;
                // Post-increment stores the part at listNum, then moves listNum on for the next
                // call.
                current = l.m_list[listNum++];
                remaining--;
                return true;
            }

            public MVValueSequence Current
            {
                get { return current; }
            }
        }

        /// <summary>
        /// C# foreach accepts any type whose public GetEnumerator returns something with MoveNext
        /// and Current, so this wrapper lets callers foreach over EnumerateSubset. It hands back
        /// the same enumerator instance every time, so one wrapper supports one pass.
        /// </summary>
        public class MVListEnumeratorWrapper
        {
            MVListEnumerator e;

            public MVListEnumeratorWrapper(MVListEnumerator e)
            {
                this.e = e;
            }

            public MVListEnumerator GetEnumerator()
            {
                return e;
            }
        }

        /// <summary>
        /// Same foreach adapter as MVListEnumeratorWrapper, but for part-by-part enumeration from
        /// EnumerateSequences.
        /// </summary>
        public class MVListSeqEnumeratorWrapper
        {
            MVListSeqEnumerator e;

            public MVListSeqEnumeratorWrapper(MVListSeqEnumerator e)
            {
                this.e = e;
            }

            public MVListSeqEnumerator GetEnumerator()
            {
                return e;
            }
        }

        /// <summary>
        /// Copies the parts in the collection's enumeration order and sums their counts into
        /// m_listPeriod, which starts at 0. Each element is cast to MVValueSequence by the foreach,
        /// so any other element type throws InvalidCastException.
        /// </summary>
        public MVList(ICollection seqCollection)
        {
            m_list = new MVValueSequence[seqCollection.Count];
            int i = 0;
            foreach (MVValueSequence s in seqCollection)
            {
                m_list[i++] = s;
                m_listPeriod += s.GetCount();
            }
        }

        /// <summary>
        /// Stores the caller's array without copying and takes listPeriod as given. Callers must
        /// pass exactly the sum of the parts' counts and must not change the array afterwards.
        /// </summary>
        internal MVList(MVValueSequence[] privateArray, ulong listPeriod)
        {
            m_list = privateArray;
            m_listPeriod = listPeriod;
        }

        /// <summary>
        /// Returns the backing array itself, not a copy. A write through it would change this list
        /// without updating m_listPeriod; GetSequences clones instead.
        /// </summary>
        internal MVValueSequence[] InternalGetSequencesReadOnly()
        {
            return m_list;
        }

        /// <summary>
        /// The format argument is not used.
        /// </summary>
        public string ToString(MVValueFormat format)
        {
            return ToString();
        }

        /// <summary>
        /// Wraps every part's own XML, in order, inside a single list element, so part boundaries
        /// appear in the output.
        /// </summary>
        public void GenerateXML(MVXmlWriter xw, MVXmlSerializationOptions opts)
        {
            xw.WriteStartElement("list");
            foreach (MVValueSequence l in m_list)
            {
                l.GenerateXML(xw, opts);
            }
            xw.WriteEndElement();
        }

        /// <summary>
        /// Constant time: returns the cached total rather than summing the parts.
        /// </summary>
        public ulong GetCount()
        {
            return m_listPeriod;
        }

        public int GetSequenceCount()
        {
            return m_list.Length;
        }

        public MVValueSequence GetSequence(int idx)
        {
            return m_list[idx];
        }

        /// <summary>
        /// Maps the position with getSubList's linear walk. A position at or beyond GetCount()
        /// makes getSubList return -1, and indexing m_list with -1 throws IndexOutOfRangeException.
        /// </summary>
        public MVValue GetValue(ulong index)
        {
            ulong subidx;
            int subList = getSubList(index, out subidx);
            return m_list[subList].GetValue(subidx);
        }

        /// <summary>
        /// valuesStart must be this list's GetSequenceStartIndexes result. Example with counts
        /// [3,0,2,4] and starts [0,3,3,5]: index 4 is not found, ~where is 3, so where is 2 and the
        /// local offset is 4-3=1.
        /// </summary>
        internal MVValue GetValue(ulong index, ulong[] valuesStart)
        {
            int where = Array.BinarySearch(valuesStart, index);
            if (where < 0)
            {
                where = ~where - 1;
            }
            else
            {
                // An exact hit may land on any of several equal starts. Equal starts arise only
                // from empty parts, so walking forward to the first non-empty part finds the
                // owner. With starts [0,3,3,5], index 3 may hit entry 1 (empty) and moves to entry
                // 2.
                while (m_list[where].GetCount() == 0)
                    ++where;
            }
            return m_list[where].GetValue(index - valuesStart[where]);
        }

        public string GetId(ulong index)
        {
            ulong subidx;
            int subList = getSubList(index, out subidx);
            return m_list[subList].GetId(subidx);
        }

        /// <summary>
        /// Same lookup as GetValue(index, valuesStart), but returns the id at that position instead
        /// of the value.
        /// </summary>
        internal string GetId(ulong index, ulong[] valuesStart)
        {
            int where = Array.BinarySearch(valuesStart, index);
            if (where < 0)
            {
                where = ~where - 1;
            }
            else
            {
                while (m_list[where].GetCount() == 0)
                    ++where;
            }
            return m_list[where].GetId(index - valuesStart[where]);
        }

        /// <summary>
        /// Prefers the config of the first non-empty part. If every part is empty it falls back to
        /// the first part's config, and it returns null when there are no parts.
        /// </summary>
        public MVConfig GetConfig()
        {
            MVConfig c = null;
            foreach (MVValueSequence l in m_list)
            {
                if (l.GetCount() > 0)
                    return l.GetConfig();
                else if (c == null)
                    c = l.GetConfig();
            }
            return c;
        }

        /// <summary>
        /// Running prefix sums of part counts, with entry 0 left at its default 0. Counts [3,0,2]
        /// give [0,3,3]; the repeated 3 marks the empty part.
        /// </summary>
        internal ulong[] GetSequenceStartIndexes()
        {
            int numSubLists = m_list.Length;
            ulong[] retVal = new ulong[numSubLists];
            for (int i = 1; i < numSubLists; ++i)
            {
                retVal[i] = retVal[i-1] + m_list[i-1].GetCount();
            }
            return retVal;
        }

        /// <summary>
        /// Wrapped form of GetSubsetEnumerator for use in foreach.
        /// </summary>
        public MVListEnumeratorWrapper EnumerateSubset(ulong startingIndex, ulong count)
        {
            return new MVListEnumeratorWrapper(new MVListEnumerator(this, startingIndex, count));
        }

        /// <summary>
        /// Returns the same enumerator as EnumerateSubset, unwrapped and typed as
        /// MVValueSequenceEnumerator.
        /// </summary>
        public MVValueSequenceEnumerator GetSubsetEnumerator(ulong startingIndex, ulong count)
        {
            return new MVListEnumerator(this, startingIndex, count);
        }

        /// <summary>
        /// Count defaults to everything from startingIndex to the end of the list.
        /// </summary>
        public MVListEnumeratorWrapper EnumerateSubset(ulong startingIndex)
        {
            return new MVListEnumeratorWrapper(new MVListEnumerator(this, startingIndex, GetCount() - startingIndex));
        }

        public MVValueSequenceEnumerator GetSubsetEnumerator(ulong startingIndex)
        {
            return new MVListEnumerator(this, startingIndex, GetCount() - startingIndex);
        }

        /// <summary>
        /// Enumerates every part from array position 0.
        /// </summary>
        public MVListSeqEnumeratorWrapper EnumerateSequences()
        {
            return new MVListSeqEnumeratorWrapper(new MVListSeqEnumerator(this, 0, m_list.Length));
        }

        /// <summary>
        /// Array.Clone is shallow: the caller gets a new array but the same part objects.
        /// </summary>
        public MVValueSequence[] GetSequences()
        {
            return (MVValueSequence[])m_list.Clone();
        }

        /// <summary>
        /// Linear walk that subtracts each part's count until the index falls inside a part. With
        /// counts [3,0,2] and index 4, index becomes 1 after part 0, stays 1 past the empty part 1,
        /// and then fits part 2, returning (2, offset 1). Empty parts never match because index
        /// &lt; 0 is false.
        /// </summary>
        private int getSubList(ulong index, out ulong subIndex)
        {
            // Out-of-range or empty-list input returns -1 with offset 0. Callers that index m_list
            // with the result must avoid this case.
            if (m_listPeriod == 0 || index >= m_listPeriod)
            {
                subIndex = 0;
                return -1;
            }
            int listEnd = m_list.Length;
            for (int i = 0; i < listEnd; ++i)
            {
                ulong subListSize = m_list[i].GetCount();
                if (index < subListSize)
                {
                    subIndex = index;
                    return i;
                }
                index -= subListSize;
            }
            subIndex = 0;
            return -1;
        }

        /// <summary>
        /// Remaps each part. It reuses m_listPeriod, which is only right when each part's RemapIds
        /// keeps that part's count.
        /// </summary>
        public MVValueSequence RemapIds(RemapIdsDelegate remapDel)
        {
            int n = m_list.Length;
            MVValueSequence[] remappedList = new MVValueSequence[n];
            bool anyChanged = false;
            for (int i = 0; i < n; ++i)
            {
                remappedList[i] = m_list[i].RemapIds(remapDel);
                if (!ReferenceEquals(remappedList[i], m_list[i]))
                    anyChanged = true;
            }
            // Returns this when every part came back as the same reference, so unchanged lists
            // stay shared rather than copied.
            if (!anyChanged)
                return this;
            return new MVList(remappedList, m_listPeriod);
        }

        /// <summary>
        /// Remaps bottom-up: parts first, then the delegate is applied to this list or its rebuilt
        /// replacement.
        /// </summary>
        public MVValueSequence RemapSequences(RemapSequencesDelegate remapDel)
        {
            int n = m_list.Length;
            MVValueSequence[] remappedList = new MVValueSequence[n];
            bool anyChanged = false;
            ulong newPeriod = 0;
            for (int i = 0; i < n; ++i)
            {
                remappedList[i] = m_list[i].RemapSequences(remapDel);
                if (!ReferenceEquals(remappedList[i], m_list[i]))
                    anyChanged = true;
                // Recomputes the total here because a sequence remap may change part lengths.
                newPeriod += remappedList[i].GetCount();
            }
            return remapDel(anyChanged ? new MVList(remappedList, newPeriod) : this);
        }

        /// <summary>
        /// Visitor-based remapping is delegated to MVInternalUtils_Visitor.ProcessVisitor.
        /// </summary>
        public MVValueSequence RemapSequences(MVRemapSequencesVisitor visitor)
        {
            return MVInternalUtils_Visitor.ProcessVisitor(this, visitor);
        }

        /// <summary>
        /// A list with exactly one part normalizes straight to that part's normal form, dropping
        /// the list layer.
        /// </summary>
        public MVValueSequence NormalizeSequence()
        {
            int n = m_list.Length;
            if (n == 1)
            {
                return m_list[0].NormalizeSequence();
            }
            MVListBuilder l = new MVListBuilder(n);
            bool anyChanged = false;
            for (int i = 0; i < n; ++i)
            {
                MVValueSequence subseq = m_list[i];
                MVValueSequence newseq = subseq.NormalizeSequence();
                // A part that normalizes to an MVList goes through AddListContents rather than
                // Add, and always counts as a change even if it is the same reference.
                if (newseq is MVList)
                {
                    anyChanged = true;
                    l.AddListContents(newseq as MVList);
                }
                else
                {
                    if (!ReferenceEquals(subseq, newseq))
                    {
                        anyChanged = true;
                    }
                    l.Add(newseq);
                }
            }
            // Returns this when no part changed by reference and no part normalized to a list.
            if (!anyChanged)
                return this;
            return l.Get();
        }

        /// <summary>
        /// First count values of the list.
        /// </summary>
        public MVValueSequence LimitToTop(ulong count)
        {
            return Limit(0, count);
        }

        /// <summary>
        /// Everything from start to the end of the list.
        /// </summary>
        public MVValueSequence LimitToBottom(ulong start)
        {
            return Limit(start, m_listPeriod - start);
        }

        /// <summary>
        /// Returns values [start, start+count) as a sequence, reusing untouched parts as they are.
        /// If the range runs past the end, or start+count overflows ulong, the whole list is
        /// returned unchanged. A zero count gives an empty list.
        /// </summary>
        public MVValueSequence Limit(ulong start, ulong count)
        {
            if (start + count > m_listPeriod || start + count < start)
                return this;
            if (count == 0)
                return new MVList(new MVValueSequence[0], 0);
            // state 0 skips parts that lie wholly before start, reducing remainingStart. state 1
            // reduces remainingCount until it reaches the part holding the last value. Afterwards,
            // remainingStart is the offset into the first part and remainingCount is how many
            // values the last part contributes, counted from its beginning.
            int state = 0;
            ulong remainingStart = start;
            ulong remainingCount = count;
            int l = m_list.Length;
            int firstseqidx = 0;
            int lastseqidx = l - 1;
            for (int i = 0; i < l; ++i)
            {
                ulong thisCount = m_list[i].GetCount();
                if (state == 0)
                {
                    // Uses <=, so a part ending exactly at start, or an empty part, is skipped
                    // whole.
                    if (thisCount <= remainingStart)
                    {
                        remainingStart -= thisCount;
                        continue;
                    }
                    firstseqidx = i;
                    // thisCount becomes the number of values of this part at or after start, as
                    // used by the state 1 test on the same iteration.
                    thisCount -= remainingStart;
                    state = 1;
                }
                if (state == 1)
                {
                    // Empty parts in the middle subtract 0 and are kept in the range, which is
                    // harmless.
                    if (thisCount < remainingCount)
                    {
                        remainingCount -= thisCount;
                    }
                    else
                    {
                        lastseqidx = i;
                        break;
                    }
                }
            }
            // If the range lies inside one part, remainingStart and remainingCount are that part's
            // offset and length. An exact whole-part match returns the part itself.
            if (firstseqidx == lastseqidx)
            {
                if (remainingStart == 0 && remainingCount == m_list[firstseqidx].GetCount())
                    return m_list[firstseqidx];
                else
                    return m_list[firstseqidx].Limit(remainingStart, remainingCount);
            }
            else
            {
                // Example with counts [3,0,2,4], start 2 and count 4. Parts 0 to 3 are copied,
                // part 0 is cut to its last value, and part 3 is cut to its first value, giving
                // 1+0+2+1=4.
                int count2 = lastseqidx - firstseqidx + 1;
                MVValueSequence[] newlist = new MVValueSequence[count2];
                Array.Copy(m_list, firstseqidx, newlist, 0, count2);
                if (remainingStart != 0)
                {
                    newlist[0] = newlist[0].LimitToBottom(remainingStart);
                }
                if (remainingCount != newlist[count2 - 1].GetCount())
                {
                    newlist[count2 - 1] = newlist[count2 - 1].LimitToTop(remainingCount);
                }
                return new MVList(newlist, count);
            }
        }

        /// <summary>
        /// Same result as Limit(start, count) but finds the end parts by binary search. startPos
        /// must be this list's GetSequenceStartIndexes result.
        /// </summary>
        internal MVValueSequence Limit(ulong start, ulong count, ulong[] startPos)
        {
            if (start + count > m_listPeriod || start + count < start)
                return this;
            if (count == 0)
                return new MVList(new MVValueSequence[0], 0);
            // Same lookup rule as GetValue(index, valuesStart): a miss takes the preceding start,
            // and a hit steps past empty parts.
            int firstseqidx = Array.BinarySearch(startPos, start);
            if (firstseqidx < 0)
            {
                firstseqidx = ~firstseqidx - 1;
            }
            else
            {
                while (m_list[firstseqidx].GetCount() == 0)
                    ++firstseqidx;
            }
            // Offset of start inside the first part.
            ulong firstremove = start - startPos[firstseqidx];

            // Searches only from firstseqidx onward, for the position of the last value in the
            // range, start+count-1.
            int lastseqidx = Array.BinarySearch(startPos, firstseqidx, startPos.Length - firstseqidx, start + count - 1);
            if (lastseqidx < 0)
            {
                lastseqidx = ~lastseqidx - 1;
            }
            else
            {
                while (m_list[lastseqidx].GetCount() == 0)
                    ++lastseqidx;
            }
            // Number of values taken from the last part, counted from its beginning. With starts
            // [0,3,3,5], start 2 and count 4, the last part is 3 and lastremove is 6-5=1.
            ulong lastremove = start + count - startPos[lastseqidx];

            if (firstseqidx == lastseqidx)
            {
                // When both ends fall in one part, subtracting the front offset turns lastremove
                // into the length of the range.
                lastremove -= firstremove;
                if (firstremove == 0 && lastremove == m_list[firstseqidx].GetCount())
                    return m_list[firstseqidx];
                return m_list[firstseqidx].Limit(firstremove, lastremove);
            }
            else
            {
                int count2 = lastseqidx - firstseqidx + 1;
                MVValueSequence[] newlist = new MVValueSequence[count2];
                Array.Copy(m_list, firstseqidx, newlist, 0, count2);
                if (firstremove != 0)
                {
                    newlist[0] = newlist[0].LimitToBottom(firstremove);
                }
                if (lastremove != newlist[count2 - 1].GetCount())
                {
                    newlist[count2 - 1] = newlist[count2 - 1].LimitToTop(lastremove);
                }
                return new MVList(newlist, count);
            }
        }

        /// <summary>
        /// Counts how many values from start carry the same id as the value at start, following
        /// that run across part boundaries. The id at start is kept in lastId and is never updated.
        /// </summary>
        public ulong GetCountBeforeNextId(ulong start)
        {
            int listNum;
            ulong remainingStart;
            listNum = getSubList(start, out remainingStart);
            string lastId = null;
            ulong numBefore = 0;
            int numList = m_list.Length;
            while (listNum < numList)
            {
                MVValueSequence l = m_list[listNum];
                // Empty parts are skipped before any GetId call on them.
                if (l.GetCount() == 0)
                {
                    listNum++;
                    continue;
                }
                string currentId = l.GetId(remainingStart);
                if (lastId == null)
                    lastId = currentId;
                else if (currentId != lastId)
                    return numBefore;
                // If the part's run stops before the part's end, the run ends inside this part.
                // Otherwise the whole rest of the part is counted and the next part continues from
                // its offset 0.
                ulong retVal = l.GetCountBeforeNextId(remainingStart);
                if (remainingStart + retVal < l.GetCount())
                    return numBefore + retVal;
                numBefore += retVal;
                remainingStart = 0;
                listNum++;
            }
            // The run reached the end of the list, so everything from start onward counts.
            return GetCount() - start;
        }

        /// <summary>
        /// Counts values from start until the first one inside [low, high], as reported part by
        /// part. A part whose result reaches its own end passes the count on to the next part.
        /// </summary>
        public ulong GetCountBeforeValueRange(ulong start, MVValue low, MVValue high)
        {
            int listNum;
            ulong remainingStart;
            listNum = getSubList(start, out remainingStart);
            ulong numBefore = 0;
            int numList = m_list.Length;
            while (listNum < numList)
            {
                MVValueSequence l = m_list[listNum];
                ulong retVal = l.GetCountBeforeValueRange(remainingStart, low, high);
                if (remainingStart + retVal < l.GetCount())
                    return numBefore + retVal;
                numBefore += retVal;
                remainingStart = 0;
                listNum++;
            }
            return GetCount() - start;
        }

        /// <summary>
        /// Counts the run of values from start that lie in [low, high], continuing into the next
        /// part only while each part's run covers the rest of that part.
        /// </summary>
        public ulong GetCountInValueRange(ulong start, MVValue low, MVValue high)
        {
            int listNum;
            ulong remainingStart;
            listNum = getSubList(start, out remainingStart);
            ulong numBefore = 0;
            int numList = m_list.Length;
            while (listNum < numList)
            {
                MVValueSequence l = m_list[listNum];
                ulong retVal = l.GetCountInValueRange(remainingStart, low, high);
                if (remainingStart + retVal < l.GetCount())
                    return numBefore + retVal;
                numBefore += retVal;
                remainingStart = 0;
                listNum++;
            }
            return GetCount() - start;
        }

        /// <summary>
        /// Remaps ids to values part by part. It keeps m_listPeriod, so each part's result must
        /// keep its length, and it returns this when no part changed.
        /// </summary>
        public MVValueSequence RemapIdToValue(RemapIdToValueDelegate remapDel, MVConfig newConfig)
        {
            int n = m_list.Length;
            MVValueSequence[] remappedList = new MVValueSequence[n];
            bool anyChanged = false;
            for (int i = 0; i < n; ++i)
            {
                MVValueSequence l = m_list[i];
                remappedList[i] = l.RemapIdToValue(remapDel, newConfig);
                if (!ReferenceEquals(remappedList[i], l))
                    anyChanged = true;
            }
            if (!anyChanged)
                return this;
            return new MVList(remappedList, m_listPeriod);
        }

        /// <summary>
        /// Unlike RemapIdToValue, always builds a new sequence. Each remapped part goes into an
        /// MVSequenceBuilder created with newConfig.
        /// </summary>
        public MVValueSequence RemapIdToValue2(RemapIdToValueDelegate remapDel, MVConfig newConfig)
        {
            MVSequenceBuilder builder = new MVSequenceBuilder(newConfig);
            int n = m_list.Length;
            for (int i = 0; i < n; ++i)
            {
                MVValueSequence l2 = m_list[i].RemapIdToValue2(remapDel, newConfig);
                builder.Add(l2);
            }
            return builder.Get();
        }

        /// <summary>
        /// Counts values from start that share the value type found at start, crossing parts until
        /// a part begins with a different type or a part's run ends early.
        /// </summary>
        public ulong GetCountBeforeNextMVType(ulong start)
        {
            MVValueType startType = GetValue(start).GetValueType();
            ulong localstart;
            int listnum;
            listnum = getSubList(start, out localstart);
            ulong total = 0;
            int l = m_list.Length;
            while (listnum >= 0 && listnum < l)
            {
                MVValueSequence seq = m_list[listnum];
                // Empty parts fail this test and are passed over.
                if (localstart < seq.GetCount())
                {
                    // Compares the type of the first value this part contributes against
                    // startType, so a type change right at a part boundary stops the count.
                    if (startType != seq.GetValue(localstart).GetValueType())
                        break;
                    ulong within = seq.GetCountBeforeNextMVType(localstart);
                    if (within + localstart < seq.GetCount())
                        return total + within;
                    total += within;
                }
                localstart = 0;
                listnum++;
            }

            return total;
        }

        /// <summary>
        /// Combines each part's min and max over the slice of [start, start+count) that lies in
        /// that part. Each slice is clamped to the rest of its part, and count shrinks until it
        /// reaches 0.
        /// </summary>
        public void GetMinMaxValue(ulong start, ulong count, out MVValue min, out MVValue max)
        {
            ulong localstart;
            int listnum;
            listnum = getSubList(start, out localstart);
            MVValue retmin = null;
            MVValue retmax = null;
            int l = m_list.Length;
            while (listnum < l)
            {
                MVValueSequence l2 = m_list[listnum];
                if (l2.GetCount() == 0)
                {
                    listnum++;
                    continue;
                }
                // Example with counts [3,4], start 2 and count 3. Part 0 gets a slice of 1 value,
                // and part 1 then gets 2 values from offset 0.
                ulong listlen = count;
                if (localstart + listlen > l2.GetCount())
                    listlen = l2.GetCount() - localstart;
                MVValue tmpmin;
                MVValue tmpmax;
                l2.GetMinMaxValue(localstart, listlen, out tmpmin, out tmpmax);
                // Replaced only on strict LessThan, so on ties the value from the earlier part is
                // kept.
                if (retmax == null || retmax.LessThan(tmpmax))
                    retmax = tmpmax;
                if (retmin == null || tmpmin.LessThan(retmin))
                    retmin = tmpmin;
                count -= listlen;
                if (count == 0)
                    break;
                localstart = 0;
                listnum++;
            }
            min = retmin;
            max = retmax;
        }

        /// <summary>
        /// Takes the minimum of each part's result over its slice and the GetLowBit of the XOR of
        /// each pair of neighbouring values across a part boundary. Together these cover every
        /// adjacent pair in the range. Starts from int.MaxValue.
        /// </summary>
        public int GetLowBitOfVariance(ulong start, ulong count)
        {
            ulong localstart;
            int listnum;
            listnum = getSubList(start, out localstart);
            int retval = int.MaxValue;
            int l = m_list.Length;
            while (listnum < l)
            {
                MVValueSequence l2 = m_list[listnum];
                ulong listlen = count;
                if (localstart + listlen > l2.GetCount())
                    listlen = l2.GetCount() - localstart;
                int withinval = l2.GetLowBitOfVariance(localstart, listlen);
                if (withinval < retval)
                {
                    retval = withinval;
                    // 0 is the lowest possible result, so the method returns as soon as it sees
                    // it.
                    if (retval == 0)
                        return 0;
                }
                count -= listlen;
                if (count == 0 || listnum == l - 1)
                    break;
                // Last value of this slice, which is XORed with the first value of the next
                // non-empty part to catch bits that change at the boundary.
                MVValue endval = l2.GetValue(localstart + listlen - 1);
                while (this.m_list[listnum + 1].GetCount() == 0)
                    listnum++;
                MVValue nextval = this.m_list[listnum + 1].GetValue(0);
                endval = endval.XOR(nextval);
                int endlowbit = endval.GetLowBit();
                if (endlowbit < retval)
                {
                    retval = endlowbit;
                    if (retval == 0)
                        return 0;
                }
                localstart = 0;
                listnum++;
            }
            return retval;
        }

        /// <summary>
        /// Compares count values from myStart with count values of other from otherStart. A
        /// non-list other is wrapped as a one-part MVList so both sides can be walked the same way.
        /// </summary>
        public bool RangeEquals(ulong myStart, MVValueSequence other, ulong otherStart, ulong count)
        {
            MVList listOther = other as MVList;
            if (listOther == null)
                listOther = new MVList(new MVValueSequence[] { other }, other.GetCount());
            ulong n1, n2;
            int idx1 = getSubList(myStart, out n1);
            int idx2 = listOther.getSubList(otherStart, out n2);
            ulong togo = count;
            while (true)
            {
                ulong subcount1 = m_list[idx1].GetCount() - n1;
                ulong subcount2 = listOther.m_list[idx2].GetCount() - n2;
                // Each step compares the longest chunk that stays inside both current parts.
                // Example: this has counts [3,4], other has [5], myStart is 1, otherStart is 0 and
                // count is 5. The first chunk is 2; then this moves to part 1 and a chunk of 3
                // finishes the comparison.
                ulong cur = Math.Min(togo, Math.Min(subcount1, subcount2));
                if (!m_list[idx1].RangeEquals(n1, listOther.m_list[idx2], n2, cur))
                    return false;
                // Finished once the remaining count fits inside both current parts. Those values
                // were just compared, since cur equalled togo.
                bool finished = (togo <= subcount1) && (togo <= subcount2);
                if (finished)
                    return true;
                togo -= cur;
                n1 += cur;
                n2 += cur;
                // A part that is used up, including an empty part where cur was 0, advances to the
                // next part at offset 0.
                if (n1 == m_list[idx1].GetCount())
                {
                    n1 = 0;
                    idx1++;
                }
                if (n2 == listOther.m_list[idx2].GetCount())
                {
                    n2 = 0;
                    idx2++;
                }
            }
        }

        /// <summary>
        /// Adds amount to every value, part by part. It keeps m_listPeriod, so each part must keep
        /// its length, and it always builds a new list.
        /// </summary>
        public MVValueSequence Add(MVValue amount)
        {
            int l = m_list.Length;
            MVValueSequence[] l2 = new MVValueSequence[l];
            for (int i = 0; i < l; ++i)
            {
                l2[i] = m_list[i].Add(amount);
            }
            return new MVList(l2, m_listPeriod);
        }

        /// <summary>
        /// Multiplies every value, part by part, under the same length-keeping rule as
        /// Add(MVValue).
        /// </summary>
        public MVValueSequence Multiply(ulong amount)
        {
            int l = m_list.Length;
            MVValueSequence[] l2 = new MVValueSequence[l];
            for (int i = 0; i < l; ++i)
            {
                l2[i] = m_list[i].Multiply(amount);
            }
            return new MVList(l2, m_listPeriod);
        }

        /// <summary>
        /// Adding two sequences element by element is delegated to
        /// MVInternalUtils_AddSequence.AddSeq.
        /// </summary>
        public MVValueSequence Add(MVValueSequence other)
        {
            return MVInternalUtils_AddSequence.AddSeq(this, other);
        }

        /// <summary>
        /// True only if every non-empty part is constant and each one's first value equals the
        /// first non-empty part's first value. Empty parts are ignored.
        /// </summary>
        public bool IsConst()
        {
            MVValue firstval = null;
            int l = m_list.Length;
            for (int i = 0; i < l; ++i)
            {
                MVValueSequence l2 = m_list[i];
                if (l2.GetCount() == 0)
                    continue;
                if (!l2.IsConst())
                    return false;
                else if (firstval == null)
                    firstval = l2.GetValue(0);
                else if (!l2.GetValue(0).Equals(firstval))
                    return false;
            }
            // firstval is still null only if every part was empty, which is rejected with an
            // exception.
            if (firstval == null)
                throw new Exception("IsConst may not be called on an empty sequence");
            return true;
        }

        /// <summary>
        /// Like IsConst, but each non-empty part's first id must also match the first id found.
        /// </summary>
        public bool IsValueAndIdConst()
        {
            MVValue firstval = null;
            string firstid = null;
            int l = m_list.Length;
            for (int i = 0; i < l; ++i)
            {
                MVValueSequence l2 = m_list[i];
                if (l2.GetCount() == 0)
                    continue;
                if (!l2.IsValueAndIdConst())
                    return false;
                else if (firstval == null)
                {
                    firstval = l2.GetValue(0);
                    firstid = l2.GetId(0);
                }
                else
                {
                    if (!l2.GetValue(0).Equals(firstval))
                        return false;
                    if (!l2.GetId(0).Equals(firstid))
                        return false;
                }
            }
            if (firstval == null)
                throw new Exception("IsValueAndIdConst may not be called on an empty sequence");
            return true;
        }

        /// <summary>
        /// Checks each part's slice on its own, plus each boundary: the first value of the next
        /// slice must not be less than the last value of the previous one. count shrinks by each
        /// slice's length.
        /// </summary>
        public bool IsNondecreasing(ulong start, ulong count)
        {
            MVValue lastval = null;
            ulong start2;
            int i = getSubList(start, out start2);
            int l = m_list.Length;
            for (; i < l; ++i)
            {
                MVValueSequence ls = m_list[i];
                if (ls.GetCount() == 0)
                    continue;
                ulong c = count;
                if (start2 + c > ls.GetCount())
                    c = ls.GetCount() - start2;
                // Boundary test against the previous slice's last value. It is skipped for the
                // first slice, where lastval is null.
                if (lastval != null && ls.GetValue(start2).LessThan(lastval))
                    return false;
                if (!ls.IsNondecreasing(start2, c))
                    return false;
                count -= c;
                if (count == 0)
                    break;
                lastval = ls.GetValue(start2 + c - 1);
                start2 = 0;
            }
            return true;
        }

        /// <summary>
        /// Merge state for one part's sorted index. idx holds global positions and currentValue is
        /// the value at the next unconsumed entry. maxValue is the largest value, startingIdx is
        /// the part's global start, and consumedCount counts emitted entries. Because the
        /// SortedDictionary orders holders by currentValue, a holder must be removed before
        /// currentValue changes and re-added afterwards.
        /// </summary>
        private class SeqHolder : IComparable<SeqHolder>
        {
            public MVValueSequence idx;
            public MVValueSequenceEnumerator idxEnum;
            public MVValue currentValue;
            public MVValue maxValue;
            public int seqIdx;
            public ulong startingIdx;
            public ulong consumedCount;
            public MVValueSequence status;

            public SeqHolder(MVValueSequence i, MVValue currentVal, MVValue maxVal, int seqIdx, ulong startingIdx, MVValueSequence status)
            {
                this.idx = i;
                this.currentValue = currentVal;
                this.maxValue = maxVal;
                this.seqIdx = seqIdx;
                this.startingIdx = startingIdx;
                this.consumedCount = 0;
                this.status = status;
            }

            /// <summary>
            /// Orders holders by currentValue, using only LessThan in both directions.
            /// </summary>
            public int CompareTo(SeqHolder sh)
            {
                if (currentValue.LessThan(sh.currentValue))
                    return -1;
                if (sh.currentValue.LessThan(currentValue))
                    return 1;
                // Equal values fall back to the part index, so two holders never compare equal.
                // The SortedDictionary can then hold both, and equal values from earlier parts are
                // merged first.
                return seqIdx - sh.seqIdx;
            }
        }

        public override bool Equals(object obj)
        {
            return MVInternalUtils_Equality.Equals(this, obj);
        }

        public override int GetHashCode()
        {
            return MVInternalUtils_Equality.GetHashCode(this);
        }

        /// <summary>
        /// Converts childIndexes from positions inside childSequence into positions in this list by
        /// adding the total length of the parts before the first part equal to childSequence. If no
        /// part is equal, the offset ends as the total count.
        /// </summary>
        public MVValueSequence ReverseLens(MVValueSequence childSequence, MVValueSequence childIndexes)
        {
            ulong offset = 0;
            foreach (MVValueSequence l in m_list)
            {
                if (l.Equals(childSequence))
                    break;
                offset += l.GetCount();
            }
            return childIndexes.Add(new MVInt64(offset));
        }

        /// <summary>
        /// Builds a sorted index over [start, start+count). Each inner sequence sorts its own part,
        /// and the per-sequence indexes are then merged by their current lowest value. Returned
        /// indexes are offset by each sequence's position in the list. Empty input gives an
        /// empty list.
        /// </summary>
        public MVValueSequence CreateSortedIndex(ulong start, ulong count)
        {
            if (count == 0)
                return new MVList(new MVValueSequence[0], 0);

            // get intra seq 1 level offsets
            ulong localstart;
            int seqOffset1;
            // Part and offset of the first value in the range.
            seqOffset1 = getSubList(start, out localstart);

            ulong endoffset;
            int endindex;
            // Part and offset of the last value in the range, at start+count-1.
            endindex = getSubList((start + count) - 1, out endoffset);

            // for each sequence in the range, create its sorted index and store it keyed by its lowest value
            SortedDictionary<SeqHolder, SeqHolder> sd = new SortedDictionary<SeqHolder, SeqHolder>();
            // Runs in range order, so the offset of sequence i equals the total length of the
            // sequences before it in the list; the indexes are positions in the whole list.
            ulong idxOffset = start - localstart;
            // Global start of the first part in the range; later parts add each part's count.
            // Example with counts [3,4], start 1 and count 4: part 0 sorts offsets 1 to 2, and
            // part 1 sorts offsets 0 to 1.
            for (int i = seqOffset1; i <= endindex; ++ i)
            {
                ulong tmpstart = 0;
                ulong tmpcount = m_list[i].GetCount();
                if (i == seqOffset1)
                {
                    tmpstart = localstart;
                }
                if (i == endindex)
                {
                    // Takes the last part only up to the end offset. If the first and last part
                    // are the same, subtracting tmpstart on the next line leaves
                    // endoffset+1-localstart values.
                    tmpcount = (endoffset + 1);
                }
                tmpcount -= tmpstart;

                // get the sorted index for this seq
                if (tmpcount == 0)
                    continue;
                // The part's index holds positions local to the part, which is why GetValue can
                // use them directly before the offset is added.
                MVValueSequence curIndex = m_list[i].CreateSortedIndex(tmpstart, tmpcount);

                // get the absolute low and max values for this seq
                MVValue seqlowval = m_list[i].GetValue(((curIndex.GetValue(0)) as MVInt64).GetAsULong());
                MVValue seqmaxval = m_list[i].GetValue(((curIndex.GetValue(tmpcount - 1)) as MVInt64).GetAsULong());

                // normalize index to take into account position of this seq within the level
                curIndex = curIndex.Add(new MVInt64(idxOffset));

                // store the sorted index and keyed value of the lowest value 
                SeqHolder sh = new SeqHolder(curIndex, seqlowval, seqmaxval, i, idxOffset, null);
                // Every holder starts keyed by its part's smallest value in range.
                sd.Add(sh, sh);
                idxOffset += m_list[i].GetCount();
            }

            // merge the sorted indexes, taking whole runs where they don't overlap the next sequence
            MVSequenceBuilder newStatusUsefulSeq = new MVSequenceBuilder(new MVConfig(MVValueFormat.kDecimal, 64));
            // Example: part A has values [1,5] at global positions 0 and 1; part B has values
            // [2,3] at positions 2 and 3. A emits position 0 and stops at value 5. B's max 3 is
            // below 5, so 2 and 3 are taken whole. Finally 1 is taken, giving 0,2,3,1.
            do
            {
                // get the first and second sortedseqs
                SeqHolder firstSeq = null;
                SeqHolder secondSeq = null;

                using (var en = sd.GetEnumerator())
                {
                    if (!en.MoveNext())
                    {
                        break;
                    }
                    firstSeq = en.Current.Key;
                    if (en.MoveNext())
                    {
                        secondSeq = en.Current.Key;
                    }
                }

                // When the first holder's max is below the second holder's current value, no other
                // holder can interleave with the rest of the first, so its unconsumed remainder is
                // appended at once. Equal values take the entry-by-entry path so the part-index
                // tie-break decides the order.
                if ((secondSeq == null) || firstSeq.maxValue.LessThan(secondSeq.currentValue))
                {
                    // no overlap with another list so get the whole first sortedindex set
                    // remove the SH from the sorted list
                    if (firstSeq.consumedCount > 0)
                    {
                        // Skips the entries already emitted one by one.
                        newStatusUsefulSeq.Add(firstSeq.idx.Limit(firstSeq.consumedCount,
                            firstSeq.idx.GetCount() - firstSeq.consumedCount));
                    }
                    else
                    {
                        newStatusUsefulSeq.Add(firstSeq.idx);
                    }
                    sd.Remove(firstSeq);
                }
                else
                {
                    // remove the SH from the sorted list
                    sd.Remove(firstSeq);
                    // get the first seq enumerator
                    if (firstSeq.idxEnum == null)
                    {
                        // Created only the first time this holder needs entry-by-entry merging,
                        // then advanced onto its first entry. Later rounds resume where it
                        // stopped.
                        firstSeq.idxEnum = firstSeq.idx.GetSubsetEnumerator(0, firstSeq.idx.GetCount());
                        firstSeq.idxEnum.MoveNext();
                    }
                    // while the current index value of the first sortedindex seq is less than the second (least) sortedseq
                    // consume the sorted index
                    // foreach loop doesn't work since it wouldn't allow breaking out of the loop at the right spot.
                    do
                    {
                        // add next sorted index for first seq to the result
                        newStatusUsefulSeq.Add(firstSeq.idxEnum.Current, "");
                        // bump consumed count
                        firstSeq.consumedCount++;

                        // grab the next idx
                        if (!firstSeq.idxEnum.MoveNext())
                            break;

                        // update current value
                        firstSeq.currentValue = m_list[firstSeq.seqIdx].GetValue((firstSeq.idxEnum.Current as MVInt64).GetAsULong() - firstSeq.startingIdx);
                    } while (firstSeq.CompareTo(secondSeq) <= 0);
                    // add the first sortedseq back in to the sorted list
                    if (firstSeq.consumedCount < firstSeq.idx.GetCount())
                        sd.Add(firstSeq, firstSeq);
                }
            } while (true);

            // The merged global positions, ordered by value, with ties in part order.
            return newStatusUsefulSeq.Get();
        }

        /// <summary>
        /// Same merge as CreateSortedIndex, but it also builds dupStatus, which has one entry per
        /// emitted index. An entry is 1 when its value equals the value emitted just before it,
        /// otherwise 0. Each part supplies its own status sequence for bulk copying.
        /// </summary>
        public MVValueSequence CreateSortedIndexWithDupStatus(ulong start, ulong count, out MVValueSequence dupStatus)
        {
            if (count == 0)
            {
                dupStatus = new MVList(new MVValueSequence[0], 0);
                return new MVList(new MVValueSequence[0], 0);
            }

            // get intra seq 1 level offsets
            ulong localstart;
            int seqOffset1;
            seqOffset1 = getSubList(start, out localstart);

            ulong endoffset;
            int endindex;
            endindex = getSubList((start + count) - 1, out endoffset);

            // for each sequence in the range, create its sorted index and store it keyed by its lowest value
            SortedDictionary<SeqHolder, SeqHolder> sd = new SortedDictionary<SeqHolder, SeqHolder>();
            // Same part offsets and clipping as CreateSortedIndex.
            ulong idxOffset = start - localstart;
            for (int i = seqOffset1; i <= endindex; ++ i)
            {
                ulong tmpstart = 0;
                ulong tmpcount = m_list[i].GetCount();
                if (i == seqOffset1)
                {
                    tmpstart = localstart;
                }
                if (i == endindex)
                {
                    tmpcount = (endoffset + 1);
                }
                tmpcount -= tmpstart;

                // get the sorted index for this seq
                if (tmpcount == 0)
                    continue;
                MVValueSequence ds;
                MVValueSequence curIndex = m_list[i].CreateSortedIndexWithDupStatus(tmpstart, tmpcount, out ds);

                // get the absolute low and max values for this seq
                MVValue seqlowval = m_list[i].GetValue(((curIndex.GetValue(0)) as MVInt64).GetAsULong());
                MVValue seqmaxval = m_list[i].GetValue(((curIndex.GetValue(tmpcount - 1)) as MVInt64).GetAsULong());

                // normalize index to take into account position of this seq within the level
                curIndex = curIndex.Add(new MVInt64(idxOffset));

                // store the sorted index and keyed value of the lowest value 
                SeqHolder sh = new SeqHolder(curIndex, seqlowval, seqmaxval, i, idxOffset, ds);
                sd.Add(sh, sh);
                idxOffset += m_list[i].GetCount();
            }

            // merge the sorted indexes, recording for each entry whether it duplicates the previous value
            MVSequenceBuilder newidxSeq = new MVSequenceBuilder(new MVConfig(MVValueFormat.kDecimal, 64));
            // Value of the most recently emitted index entry, used to decide whether the next
            // entry is a duplicate. It is null before anything has been emitted.
            MVValue curLowestVal = null;
            MVSequenceBuilder newStatusUsefulSeq = new MVSequenceBuilder(new MVConfig(MVValueFormat.kDecimal, 32));
            do
            {
                // get the first and second sortedseqs
                SeqHolder firstSeq = null;
                SeqHolder secondSeq = null;

                using (var en = sd.GetEnumerator())
                {
                    if (!en.MoveNext())
                    {
                        break;
                    }

                    firstSeq = en.Current.Key;
                    if (en.MoveNext())
                    {
                        secondSeq = en.Current.Key;
                    }
                }

                // Bulk path as in CreateSortedIndex, with the status built to match.
                if ((secondSeq == null) || firstSeq.maxValue.LessThan(secondSeq.currentValue))
                {
                    // no overlap with another list so get the whole first sortedindex set
                    // remove the SH from the sorted list
                    if (firstSeq.consumedCount > 0)
                    {
                        newidxSeq.Add(firstSeq.idx.Limit(firstSeq.consumedCount,
                            firstSeq.idx.GetCount() - firstSeq.consumedCount));
                    }
                    else
                    {
                        newidxSeq.Add(firstSeq.idx);
                    }
                    // The part's own status cannot know what was emitted before this remainder. If
                    // its first value repeats the last emitted value, a 1 is written for it here.
                    if ((curLowestVal != null) && curLowestVal.Equals(firstSeq.currentValue))
                    {
                        // dup
                        newStatusUsefulSeq.Add(MVInt32.One, "");
                        // Advanced only so the copied status below starts after the entry just
                        // written. The holder is removed afterwards, so no index entry is skipped.
                        firstSeq.consumedCount++;
                    }
                    // Copies the part's status for the rest of the remainder. Afterwards
                    // curLowestVal is set to the value of the holder's last index entry, which was
                    // the last one emitted.
                    if (firstSeq.idx.GetCount() > firstSeq.consumedCount)
                    {
                        // add remaining status
                        if (firstSeq.consumedCount > 0)
                        {
                            newStatusUsefulSeq.Add(firstSeq.status.Limit(firstSeq.consumedCount,
                                firstSeq.idx.GetCount() - firstSeq.consumedCount));
                        }
                        else
                        {
                            newStatusUsefulSeq.Add(firstSeq.status);
                        }
                    }
                    // get current lowest val
                    curLowestVal = m_list[firstSeq.seqIdx].GetValue((firstSeq.idx.GetValue(firstSeq.idx.GetCount() - 1) as MVInt64).GetAsULong() - firstSeq.startingIdx);
                    sd.Remove(firstSeq);
                }
                else
                {
                    // remove the SH from the sorted list
                    sd.Remove(firstSeq);
                    // get the first seq enumerator
                    if (firstSeq.idxEnum == null)
                    {
                        // Lazily created enumerator, as in CreateSortedIndex.
                        firstSeq.idxEnum = firstSeq.idx.GetSubsetEnumerator(0, firstSeq.idx.GetCount());
                        firstSeq.idxEnum.MoveNext();
                    }
                    // while the current index value of the first sortedindex seq is less than the second (least) sortedseq
                    // consume the sorted index
                    // foreach loop doesn't work since it wouldn't allow breaking out of the loop at the right spot.
                    do
                    {
                        // add next sorted index for first seq to the result
                        newidxSeq.Add(firstSeq.idxEnum.Current, "");
                        // add whether it's unique
                        if (curLowestVal == null)
                        {
                            // The very first emitted entry has nothing before it, so it is marked
                            // 0.
                            newStatusUsefulSeq.Add(MVInt32.Zero, "");
                        }
                        else
                        {
                            // 1 if this entry repeats the value emitted just before it.
                            newStatusUsefulSeq.Add(curLowestVal.Equals(firstSeq.currentValue) ?
                                 MVInt32.One : MVInt32.Zero, "");
                        }
                        // get the lowest val for this seq
                        curLowestVal = firstSeq.currentValue;
                        // bump consumed count
                        firstSeq.consumedCount++;

                        // grab the next idx
                        if (!firstSeq.idxEnum.MoveNext())
                            break;
                        // update current value
                        firstSeq.currentValue = m_list[firstSeq.seqIdx].GetValue((firstSeq.idxEnum.Current as MVInt64).GetAsULong() - firstSeq.startingIdx);
                    } while (firstSeq.CompareTo(secondSeq) <= 0);
                    // add the first sortedseq back in to the sorted list
                    if (firstSeq.consumedCount < firstSeq.idx.GetCount())
                        sd.Add(firstSeq, firstSeq);
                }
            } while (true);

            // Index and status come out of the same loop and have the same length.
            dupStatus = newStatusUsefulSeq.Get();
            return newidxSeq.Get();
        }

        /// <summary>
        /// Picking values at given positions is delegated to MVInternalUtils_ExtractValues.
        /// </summary>
        public MVValueSequence ExtractValues(MVValueSequence indexes)
        {
            return MVInternalUtils_ExtractValues.ExtractValues(this, indexes);
        }

        /// <summary>
        /// Reverses the order of the parts and each part's own contents. The total length is
        /// unchanged.
        /// </summary>
        public MVValueSequence ReverseOrder()
        {
            int n = m_list.Length;
            MVValueSequence[] ret = new MVValueSequence[n];
            for (int i = 0; i < n; ++i)
            {
                ret[i] = m_list[(n - i - 1)].ReverseOrder();
            }
            return new MVList(ret, m_listPeriod);
        }

        /// <summary>
        /// Each part's result goes into an MVListBuilder through AddOptimized, and the builder's
        /// GetSingle result is returned.
        /// </summary>
        public MVValueSequence LogicalNot(MVValue other)
        {
            MVListBuilder mvl = new MVListBuilder();
            foreach (MVValueSequence l in m_list)
            {
                mvl.AddOptimized(l.LogicalNot(other));
            }
            return mvl.GetSingle();
        }

        /// <summary>
        /// Converts each part with the same delegate and config, keeping m_listPeriod. Each part's
        /// conversion must therefore keep its length.
        /// </summary>
        public MVValueSequence ConvertValueType(ValueTypeConvertDelegate convertDel, MVConfig newConfig)
        {
            int n = m_list.Length;
            MVValueSequence[] remappedList = new MVValueSequence[n];
            for (int i = 0; i < n; ++i)
            {
                remappedList[i] = m_list[i].ConvertValueType(convertDel, newConfig);
            }
            return new MVList(remappedList, m_listPeriod);
        }

        /// <summary>
        /// Delegated to MVInternalUtils_BinarySearchValueRange with this list as the sequence
        /// searched.
        /// </summary>
        public bool BinarySearchValueRange(MVValue searchLow, MVValue searchHigh, ulong searchStart, ulong searchCount, out ulong matchStart, out ulong matchCount)
        {
            return MVInternalUtils_BinarySearchValueRange.BinarySearchValueRange(this, searchLow, searchHigh, searchStart, searchCount, out matchStart, out matchCount);
        }

        /// <summary>
        /// Negates part by part and keeps m_listPeriod, so each part must keep its length.
        /// </summary>
        public MVValueSequence Negate()
        {
            int l = m_list.Length;
            MVValueSequence[] l2 = new MVValueSequence[l];
            for (int i = 0; i < l; ++i)
            {
                l2[i] = m_list[i].Negate();
            }
            return new MVList(l2, m_listPeriod);
        }

        /// <summary>
        /// Element-by-element subtraction is delegated to MVInternalUtils_AddSequence.SubtractSeq.
        /// </summary>
        public MVValueSequence Subtract(MVValueSequence other)
        {
            return MVInternalUtils_AddSequence.SubtractSeq(this, other);
        }
    }
}
