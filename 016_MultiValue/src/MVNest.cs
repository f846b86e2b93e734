using System;

namespace MultiValue
{
    /// <summary>
    /// A nested value sequence,
    /// A nested value sequence is a vertical sequence containing the values of
    /// several horizontal sequences.  _Seqs.Length is the depth of the nested sequence.
    /// For example, a nested value sequence may have 5 horizontal sequences within, one
    /// for each port of a 10-port router.  Each of the five inner sequences might have
    /// 1000 packets and the values are the packet sizes.  The count of the nested value sequence
    /// is therefore 5 * 1000 = 5000.  A value at position 0 through 999 of the nested sequence
    /// is from the first inner sequence which is port number 0.  A value at position 4000-4999
    /// is from the fourth inner sequence which is port number 4.  Thus, positions
    /// 1000-1999 of the nested sequence are equivalent to positions 0-999 of the first inner sequence.
    /// Positions of the inner sequences range from 0..(m_count - 1).

    /// m_IDsFrom is the index of the inner sequences, which provides IDs for the values
    /// of the nested sequence so that you can keep track of the sequence of origin, but still
    /// operate on the values of the nested sequence as a unit.
    /// So in this example the first 1000 IDs of the nested sequence would be "0"
    /// the second 1000 IDs would be "1", etc.
    /// </summary>
    public class MVNest : MVValueSequence
    {
        private readonly MVValueSequence[] m_seqs;
        private readonly int m_idsFrom;
        private readonly UInt64 m_count;

        /// <summary>
        /// Passing -1 for idsFrom means the nest carries no IDs, and GetId returns an empty string.
        /// </summary>
        public MVNest(MVValueSequence[] seqs)
            : this(seqs, -1)
        {
        }

        public MVNest(MVValueSequence[] seqs, int idsFrom)
        {
            // The array is cloned so that later changes to the caller's array cannot alter this
            // nest.
            m_seqs = (MVValueSequence[])seqs.Clone();
            m_idsFrom = idsFrom;
            // The total count is the product of the inner counts, so an empty inner sequence makes
            // the whole nest empty. The product wraps silently on overflow, because unchecked
            // UInt64 arithmetic is the C# default.
            m_count = 1;
            foreach (MVValueSequence seq in m_seqs)
                m_count *= seq.GetCount();
        }

        /// <summary>
        /// Get the inner sequences of the nested sequence.
        /// </summary>
        public MVValueSequence[] GetSequences()
        {
            return (MVValueSequence[])m_seqs.Clone();
        }

        public int GetIdsFrom()
        {
            return m_idsFrom;
        }

        /// <summary>
        /// Calculate the id index for the specified position of the nested sequence.
        /// The id is from the m_idsFrom-th sequence.
        /// </summary>
        private UInt64 CalcIdIndex(UInt64 index)
        {
            UInt64 sizeOfInnerDims = 1;
            for (int i = m_idsFrom + 1; i < m_seqs.Length; ++i)
            {
                sizeOfInnerDims *= m_seqs[i].GetCount();
            }
            // Positions are in mixed radix with the last sequence fastest. Dividing by the product
            // of the counts after m_idsFrom, then taking the remainder by its own count, gives the
            // digit for m_idsFrom. Example: counts {5, 1000} and idsFrom 0, so 4321 / 1000 % 5 =
            // 4.
            UInt64 result = (index / sizeOfInnerDims) % m_seqs[m_idsFrom].GetCount();
            return result;
        }

        /// <summary>
        /// The index is the absolute position in this nested sequence.
        /// This returns the indexes within the child sequences.
        /// </summary>
        private UInt64[] CalcIndexes(UInt64 index)
        {
            UInt64[] result = new UInt64[m_seqs.Length];
            UInt64 mult = 1;
            // Walk from the last inner sequence to the first, because the last one varies fastest.
            // Example: counts {5, 1000}, index 4321 gives result {4, 321}.
            for (int i = m_seqs.Length - 1; i >= 0; --i)
            {
                mult = m_seqs[i].GetCount();
                result[i] = index % mult;
                index /= mult;
            }
            return result;
        }

        /// <summary>
        /// Determine the position of the nested sequence for the values at the specified
        /// positions in the child sequences.
        /// </summary>
        private UInt64 CalcPosFromIndex(UInt64[] indexes)
        {
            // This is the inverse of CalcIndexes (Horner form). Example: {4, 321} with counts {5,
            // 1000} gives 4*1000 + 321 = 4321.
            ulong result = 0;
            for (int i = 0; i < m_seqs.Length; ++i)
            {
                result *= m_seqs[i].GetCount();
                result += indexes[i];
            }
            return result;
        }

        /// <summary>
        /// Get the value at the given position, which must be in the range 0...(GetCount() - 1).
        /// </summary>
        public MVValue GetValue(UInt64 index)
        {
            // The value at a position is the sum of one value from each inner sequence, wrapped to
            // the configured bit length. The last inner sequence varies fastest.
            int maskInBits = GetConfig().length;
            int i = m_seqs.Length - 1;
            UInt64 partialCount = m_seqs[i].GetCount();
            MVValue result = m_seqs[i].GetValue(index % partialCount); 
            while (--i >= 0)
            {
                index /= partialCount;
                partialCount = m_seqs[i].GetCount();
                result = result.Add(m_seqs[i].GetValue(index % partialCount), maskInBits);
            }
            return result;
        }

        /// <summary>
        /// Get the ID at the given position, which must be in the range 0...(GetCount() - 1).
        /// </summary>
        public string GetId(UInt64 index)
        {
            if (m_idsFrom == -1)
                return "";
            return m_seqs[m_idsFrom].GetId(CalcIdIndex(index));
        }

        /// <summary>
        /// Get the count of values in the sequence.  Values are 0...(GetCount() - 1).
        /// </summary>
        public UInt64 GetCount()
        {
            return m_count;  
        }

        /// <summary>
        /// Create an enumerator with the given start index and count of
        /// values to enumerate.
        /// </summary>
        public MVValueSequenceEnumerator GetSubsetEnumerator(UInt64 start, UInt64 count)
        {
            return new MVNestEnumerator(this, start, count);
        }

        /// <summary>
        /// Returns a string representation of this object using the specified format.
        /// </summary>
        public string ToString(MVValueFormat format)
        {
            string result = "[Nest : ";
            string ids = (m_idsFrom == -1) ? "" : "idsFrom = " + m_idsFrom + " ";
            string values = "";
            foreach (MVValueSequence vs in m_seqs)
                values += vs.ToString(format) + " ";
            string part2 = "]";
            return result + ids + values + part2;
        }

        /// <summary>
        /// Returns a string representation of this object in kDebug format.
        /// </summary>
        public override string ToString()
        {
            return ToString(MVValueFormat.kDebug);
        }

        /// <summary>
        /// Output an XML representation of this value sequence.
        /// </summary>
        public void GenerateXML(MVXmlWriter xw, MVXmlSerializationOptions opts)
        {
            xw.WriteStartElement("nest");
            if (m_idsFrom != -1)
                xw.WriteAttributeString("idsFrom", m_idsFrom.ToString());
            foreach (MVValueSequence vs in m_seqs)
            {
                vs.GenerateXML(xw, opts);
            }
            xw.WriteEndElement();
        }

        /// <summary>
        /// Return the number of values from start up to the next point where the ID
        /// changes.  Note that the IDs do not have to be unique within a sequence.
        /// Thus it is possible that a value may be in a non-contiguous run of values
        /// all sharing the same ID.  
        /// </summary>
        public UInt64 GetCountBeforeNextId(UInt64 start)
        {
            if (m_idsFrom == -1)
                return m_count - start;
            UInt64[] startIndexes = CalcIndexes(start);

            // GetCountBeforeNextId of the id-containing sequence to find the countBeforeNextId of this Nest
            UInt64 countBeforeNextId = m_seqs[m_idsFrom].GetCountBeforeNextId(startIndexes[m_idsFrom]);

            // if we can move forward within the same sequence
            if (countBeforeNextId < m_seqs[m_idsFrom].GetCount() - startIndexes[m_idsFrom])
            {
                // return the move forward amount to get to the new countBenfore position 
                startIndexes[m_idsFrom] += countBeforeNextId;
                for (int i = m_idsFrom + 1; i < m_seqs.Length; ++i)
                {
                    startIndexes[i] = 0;
                }
                return CalcPosFromIndex(startIndexes) - start;
            }
            // With the ID sequence outermost, nothing wraps around it, so no further change
            // exists.
            if (m_idsFrom == 0)
                return m_count - start;

            // if the sequnece is non-contiguous
            if (m_seqs[m_idsFrom].GetId(m_seqs[m_idsFrom].GetCount() - 1) != m_seqs[m_idsFrom].GetId(0))
                countBeforeNextId = 0;
            else
            {
                // if the sequence starts with the same ID it ends with, 
                // find the nect countBeforeNextId value for the startIndexes at index 0
                countBeforeNextId = m_seqs[m_idsFrom].GetCountBeforeNextId(0);
            }

            if (countBeforeNextId < m_seqs[m_idsFrom].GetCount())
            {
                // if there is a next id we simply jump to that sequence in the nest 
                // and return the relative move
                startIndexes[m_idsFrom] = countBeforeNextId;
                for (int i = m_idsFrom + 1; i < m_seqs.Length; ++i)
                {
                    startIndexes[i] = 0;
                }
                // Carry into the slower-varying digits to move to the next repetition of the ID
                // sequence. A carry out of digit 0 means the end of the nest.
                for (int i = m_idsFrom - 1; i >= 0; --i)
                {
                    if (++startIndexes[i] < m_seqs[i].GetCount())
                        break;
                    if (i == 0)
                        return m_count - start;
                    startIndexes[i] = 0;
                }
                return CalcPosFromIndex(startIndexes) - start;
            }
            else
            {
                return m_count - start;
            }
        }

        private UInt64 InternalGetCountUsingValueRange(UInt64 start, MVValue low, MVValue high, bool isBefore)
        {
            // The idea here is to iterate over combinations of our child sequences,
            // where the sum of the values is in the specified range.  The child sequences
            // other than the topmost one are at an essentially constant value during
            // the search on the topmost child.  For each combination of the lower values,
            // we invoke the two value comparison functions on the topmost child to either
            // stop in the range or just before/after the range.

            if (low.IsZero() && high.Equals(high.GetMax(GetConfig().length)))
            {
                // We don't need to go any further because all values are in range (aka matching)
                if (isBefore)
                    return 0;
                else
                    return m_count - start;
            }

            int topSeqIdx = m_seqs.Length - 1;
            MVValueSequence topSeq = m_seqs[topSeqIdx];
            // A nest of one sequence holds that sequence's values, with nothing above to add.
            if (topSeqIdx == 0)
                return isBefore ? topSeq.GetCountBeforeValueRange(start, low, high) : topSeq.GetCountInValueRange(start, low, high);
            MVValueSequenceEnumerator[] innerEnums = new MVValueSequenceEnumerator[topSeqIdx];
            UInt64 topSeqCountLeft;
            MVValue[] aboveValues;
            UInt64 totalCount;

            // Initialize the enumerators on the inner sequences and
            // read one value from each one.
            UInt64[] indexesOfStart = CalcIndexes(start);
            for (int i = 0; i < topSeqIdx; ++i)
            {
                innerEnums[i] = m_seqs[i].GetSubsetEnumerator(
                    indexesOfStart[i],
                    m_seqs[i].GetCount() - indexesOfStart[i]);
                innerEnums[i].MoveNext();
            }
            // Despite its name, this holds the starting index within the topmost child, not a
            // count of what remains.
            topSeqCountLeft = indexesOfStart[topSeqIdx];
            aboveValues = new MVValue[topSeqIdx];

            // Calculate the sums of child sequences not including the topmost
            // child sequence.  These are the "above" sequences.
            aboveValues[0] = innerEnums[0].Current;
            for (int i = 1; i < topSeqIdx; ++i)
            {
                aboveValues[i] = aboveValues[i - 1].Add(innerEnums[i].Current, GetConfig().length);
            }

            // Traverse the combinations of lower sequences and find
            // how many values in the topmost child sequence fall in the
            // specified region, leave the pointer on the topmost sequence
            // after the matching range.
            totalCount = start;
            while (totalCount < m_count)
            {
                // Subtracting the running sum of the above sequences moves the target range onto
                // the topmost child alone. The subtraction wraps modulo the configured bit length.
                MVValue newLow = low.Subtract(aboveValues[aboveValues.Length - 1], GetConfig().length);
                MVValue newHigh = high.Subtract(aboveValues[aboveValues.Length - 1], GetConfig().length);
                UInt64 amt;

                // When newHigh is below newLow after subtraction, the shifted range has wrapped
                // past the maximum. Its complement (newHigh+1 .. newLow-1) is then a single
                // contiguous range, so the "in" and "before" queries swap roles.
                if (newHigh.LessThan(newLow))
                {
                    newHigh = newHigh.Add(newHigh.GetOne(), GetConfig().length);
                    newLow = newLow.Subtract(newLow.GetOne(), GetConfig().length);
                    if (isBefore)
                        amt = topSeq.GetCountInValueRange(topSeqCountLeft, newHigh, newLow);
                    else
                        amt = topSeq.GetCountBeforeValueRange(topSeqCountLeft, newHigh, newLow);
                }
                else
                {
                    if (isBefore)
                        amt = topSeq.GetCountBeforeValueRange(topSeqCountLeft, newLow, newHigh);
                    else
                        amt = topSeq.GetCountInValueRange(topSeqCountLeft, newLow, newHigh);
                }

                // If the match on the topmost child ends before that child's last value, the
                // answer is found inside the current combination of the above sequences.
                if (amt + topSeqCountLeft < topSeq.GetCount())
                {
                    return totalCount - start + amt;
                }
                else
                {
                    // Otherwise the whole rest of the topmost child matched, and the search
                    // continues with the next combination of the above sequences, starting at
                    // topmost index 0.
                    totalCount += amt;
                    if (totalCount >= m_count)
                        break;
                    topSeqCountLeft = 0;
                    int seqIdx = topSeqIdx - 1;
                    // Advance the above enumerators like an odometer. An enumerator that runs out
                    // restarts at 0 and carries into the next outer one. Only the sums from the
                    // changed level down are recomputed.
                    while (seqIdx >= 0)
                    {
                        if (innerEnums[seqIdx].MoveNext())
                            break;
                        // The inner enumerator needs to restart.
                        innerEnums[seqIdx] = m_seqs[seqIdx].GetSubsetEnumerator(0, m_seqs[seqIdx].GetCount());
                        innerEnums[seqIdx].MoveNext();
                        --seqIdx;
                    }

                    // If the carry reached level 0, or level 0 was the one that advanced, the
                    // running sums must be rebuilt from level 0.
                    if (seqIdx <= 0)
                    {
                        aboveValues[0] = innerEnums[0].Current;
                        seqIdx = 1;
                    }

                    for (; seqIdx < topSeqIdx; ++seqIdx)
                    {
                        aboveValues[seqIdx] = aboveValues[seqIdx - 1].Add(innerEnums[seqIdx].Current, GetConfig().length);
                    }
                }
            }
            return m_count - start;
        }

        public UInt64 GetCountBeforeValueRange(UInt64 start, MVValue low, MVValue high)
        {
            return InternalGetCountUsingValueRange(start, low, high, true);
        }

        public UInt64 GetCountInValueRange(UInt64 start, MVValue low, MVValue high)
        {
            return InternalGetCountUsingValueRange(start, low, high, false);
        }

        public MVConfig GetConfig()
        {
            return m_seqs[0].GetConfig();
        }

        /// <summary>
        /// Change the Ids owed to be output of remapDel, passing in the id of
        /// the value sequence as input.  Every id of value sequence is remmaped by
        /// calling remapDel(idOfvalueSequence) and the result will be the Id of
        /// the value sequence now.
        /// </summary>
        public MVValueSequence RemapIds(RemapIdsDelegate remapDel)
        {
            if (m_idsFrom == -1)
            {
                // With no IDs, the delegate is asked what to do with the empty ID. A non-empty
                // answer is given to every value by setting it on the first child and taking IDs
                // from there.
                string newId = remapDel.Invoke("");
                if (newId != "")
                {
                    MVValueSequence[] clone = (MVValueSequence[])m_seqs.Clone();
                    clone[0] = clone[0].RemapIds((new SetId(newId)).Set);
                    return new MVNest(clone, 0);
                }
                return this;
            }
            MVValueSequence[] seqs = (MVValueSequence[])m_seqs.Clone();
            seqs[m_idsFrom] = seqs[m_idsFrom].RemapIds(remapDel);
            return new MVNest(seqs, m_idsFrom);
        }

        /// <summary>
        /// Change the Ids of value sequnece into value type by delegate , call remapDel(idOfvalueSequence)
        /// make every id of value sequence remaped , argument r is the id of the value sequence.
        /// </summary>
        public MVValueSequence RemapIdToValue(RemapIdToValueDelegate remapDel, MVConfig newConfig)
        {
            if (m_idsFrom == -1)
            {
                MVValue newVal = remapDel.Invoke("");
                if (newVal == null)
                    return this;
                // With no IDs, every value maps to the single value from the delegate, so the
                // result is a constant-step counter.
                return new MVCounter(newVal, newVal.GetZero(), this.m_count, "", newConfig);
            }
            MVValueSequence newSeq = m_seqs[m_idsFrom].RemapIdToValue(remapDel, newConfig);
            // outerCount is the product of the counts faster than the ID level, which is how many
            // times each ID value repeats in a row.
            UInt64 outerCount = 1;
            for (int i = m_idsFrom + 1; i < m_seqs.Length; ++i)
                outerCount *= m_seqs[i].GetCount();
            return new MVMeshedSequence(newSeq, outerCount, m_count);
        }

        /// <summary>
        /// Change the Ids of value sequnece into value type by remapDel ,can call multiple time for recursive method.
        /// The processed id will not process again.
        /// </summary>
        public MVValueSequence RemapIdToValue2(RemapIdToValueDelegate remapDel, MVConfig newConfig)
        {
            if (m_idsFrom == -1)
            {
                MVValue newVal = remapDel.Invoke("");
                return new MVCounter(newVal, newVal.GetZero(), this.m_count, "", newConfig);
            }
            MVValueSequence newSeq = m_seqs[m_idsFrom].RemapIdToValue2(remapDel, newConfig);
            UInt64 outerCount = 1;
            for (int i = m_idsFrom + 1; i < m_seqs.Length; ++i)
                outerCount *= m_seqs[i].GetCount();
            return new MVMeshedSequence(newSeq, outerCount, this.m_count);
        }

        /// <summary>
        /// For every child sequence call RemapSequences.
        /// At the end remap this sequence using remapDel.
        /// </summary>
        public MVValueSequence RemapSequences(RemapSequencesDelegate remapDel)
        {
            MVValueSequence[] newSeqs = new MVValueSequence[m_seqs.Length];
            bool anyChanged = false;
            for (int i = 0; i < m_seqs.Length; ++i)
            {
                newSeqs[i] = m_seqs[i].RemapSequences(remapDel);
                // The nest is rebuilt only if some child is a different instance. Otherwise the
                // same object is passed to remapDel.
                if (newSeqs[i] != m_seqs[i])
                    anyChanged = true;
            }
            MVValueSequence r = (anyChanged) ? new MVNest(newSeqs, m_idsFrom) : this;
            return remapDel(r);
        }

        public MVValueSequence RemapSequences(MVRemapSequencesVisitor visitor)
        {
            return MVInternalUtils_Visitor.ProcessVisitor(this, visitor);
        }

        /// <summary>
        /// Call on every child sequence to make the child seq normalized.
        /// </summary>
        public MVValueSequence NormalizeSequence()
        {
            MVValueSequence[] newSeqs = new MVValueSequence[m_seqs.Length];
            bool anyChanged = false;
            for (int i = 0; i < m_seqs.Length; ++i)
            {
                newSeqs[i] = m_seqs[i].NormalizeSequence();
                if (newSeqs[i] != m_seqs[i])
                    anyChanged = true;
            }
            if (anyChanged)
            {
                return new MVNest(newSeqs, m_idsFrom);
            }
            return this;
        }

        public MVValueSequence LimitToTop(UInt64 count)
        {
            return Limit(0, count);
        }

        public MVValueSequence LimitToBottom(UInt64 start)
        {
            return Limit(start, m_count - start);
        }

        /// <summary>
        /// Create a new sequence consisting of a subsequence (a portion of the full sequence)
        /// of this sequence, starting at the given position and of the given length.  For
        /// example if the full sequence is "0123abcdABCDxyzw" then Limit(5, 4) would result
        /// in a sequence "bcdA".  
        /// 
        /// @param start - Position of the first value in the new sequence.
        /// @param count - Count of values in the new sequence.
        /// @return Returns a subset of the sequence.
        /// </summary>
        public MVValueSequence Limit(UInt64 start, UInt64 count)
        {
            if (start == 0 && count == GetCount())
            {
                return this;
            }

            UInt64[] newStartIndexes = CalcIndexes(start);
            // The first and last positions of the requested range, as per-level indexes. Leading
            // levels where these are equal hold a fixed value for the whole range.
            UInt64[] newEndPositions = CalcIndexes(start + count - 1);
            string id = GetId(start);
            int depth = 0;

            MVValue val = null;
            // Fold the fixed leading levels into one value, and count how many there are in depth.
            for (int i = 0; i < m_seqs.Length; ++i)
            {
                if (newStartIndexes[i] != newEndPositions[i])
                    break; // Came to depth of the sequence.

                if (depth == 0)
                    val = m_seqs[i].GetValue(newStartIndexes[i]);
                else
                    val = val.Add(m_seqs[i].GetValue(newStartIndexes[i]), GetConfig().length);
                ++depth;
            }

            // Every level is fixed, so the range is a single value.
            if (depth == m_seqs.Length)
            {
                return new MVArray(val, id, m_seqs[0].GetConfig());
            }

            MVValueSequence[] newSeqs = new MVValueSequence[m_seqs.Length - depth];
            Array.Copy(m_seqs, depth, newSeqs, 0, m_seqs.Length - depth);
            if (depth > 0)
            {
                // The fixed leading sum is added to the new outermost child, so the sums stay
                // unchanged.
                newSeqs[0] = newSeqs[0].Add(val);
            }
            if (depth > 0)
            {
                UInt64 sizeOfTopDims = 1;
                for (int j = depth; j < m_seqs.Length; ++j)
                {
                    sizeOfTopDims *= m_seqs[j].GetCount();
                }
                // Dropping the fixed outer levels re-bases start into the space of the remaining
                // levels.
                start = start % sizeOfTopDims; // Make new start correct for SOrder-limited sequences
            }

            // Trim the new outermost child to the range it actually spans. Start is then re-based
            // by the part of the range that was removed.
            if ((newStartIndexes[depth] != 0) || (newEndPositions[depth] + 1 != m_seqs[depth].GetCount()))
            {
                newSeqs[0] = newSeqs[0].Limit(
                    newStartIndexes[depth],
                    newEndPositions[depth] - newStartIndexes[depth] + 1);
                if (newStartIndexes[depth] != 0)
                {
                    UInt64 sizeOfTopDims = 1;
                    for (int j = depth + 1; j < m_seqs.Length; ++j)
                    {
                        sizeOfTopDims *= m_seqs[j].GetCount();
                    }
                    start -= newStartIndexes[depth] * sizeOfTopDims; // Make new start correct for LastSOrder-limited sequences
                }
            }

            MVValueSequence result;
            if (newSeqs.Length == 1)
            {
                if (m_idsFrom == -1)
                {
                    result = MVIdMap.RemoveIds(newSeqs[0]);
                }
                else if (m_idsFrom >= depth)
                {
                    result = newSeqs[0];
                }
                else
                {
                    MVValue zero = newSeqs[0].GetValue(0).GetZero();
                    result = new MVIdMap(new MVCounter(zero, zero, newSeqs[0].GetCount(), id, newSeqs[0].GetConfig()), newSeqs[0]);
                }
            }
            else
            {
                if (m_idsFrom == -1)
                {
                    result = new MVNest(newSeqs);
                }
                else if (m_idsFrom >= depth)
                {
                    result = new MVNest(newSeqs, m_idsFrom - depth);
                }
                else
                {
                    result = new MVNest(newSeqs);
                    // Must be a counter rather than a constant to be an arithmetic progression
                    MVValue zero = result.GetValue(0).GetZero();
                    result = new MVIdMap(new MVCounter(zero, zero, result.GetCount(), id, result.GetConfig()), result);
                }
            }
            // Whatever the outer trimming left over at the inner levels is cut by a final limit.
            if (start != 0 || result.GetCount() != count)
            {
                if (newSeqs.Length == 1)
                {
                    result = result.Limit(start, count);
                }
                else
                {
                    result = new MVLimit(result, start, count);
                }
            }
            return result;
        }

        public UInt64 GetCountBeforeNextMVType(UInt64 start)
        {
            return m_count - start;
        }

        /// <summary>
        /// Find the lowest bit which is used to change any value to any other value.
        /// In other words return the index starting at 0=LS position of value such
        /// that (XOR(value) & (1 << result)) != 0.  Will return 0 if any one
        /// value of the sequence is different from any other value in the sequence.
        /// This functino operates over a range of values, start is the absolute position
        /// where search is going to start, and count is the number of values to join
        /// (not inclusive end).
        /// </summary>
        public int GetLowBitOfVariance(UInt64 start, UInt64 count)
        {
            int lowBit = Int32.MaxValue;
            MVValue firstVal = null;
            var en = GetSubsetEnumerator(start, count);
            while (en.MoveNext())
            {
                MVValue val = en.Current;
                if (firstVal == null)
                    firstVal = val;
                else
                {
                    int lowBitOfXor = firstVal.XOR(val).GetLowBit();
                    if (lowBitOfXor < lowBit)
                    {
                        lowBit = lowBitOfXor;
                        if (lowBit == 0)
                        {
                            return 0;
                        }
                    }
                }
            }
            return lowBit;
        }

        /// <summary>
        /// Determine the minimum and maximum values in the range of values specified by the
        /// positions start and start + count.  Return the results in min and max.
        /// </summary>
        public void GetMinMaxValue(UInt64 start, UInt64 count, out MVValue min, out MVValue max)
        {
            UInt64[] startIdx = CalcIndexes(start);
            UInt64[] endIdx = CalcIndexes(start + count - 1);
            GetPartialMinMax(0, null, startIdx, endIdx, out min, out max);
        }

        /// <summary>
        /// Helper function for GetMinMaxValue().  GetMinMaxValue
        /// breaks the starting and ending index values down into the parts that
        /// are used in each level of this nest.  This function is recursive and processes
        /// one nest level for each increment/decrement of seqDepth.
        /// </summary>
        private void GetPartialMinMax(int seqDepth, MVValue valAbove, UInt64[] startIdx, UInt64[] endIdx, out MVValue min, out MVValue max)
        {
            // This is the last level. Its span is contiguous, so the child computes min/max
            // directly, shifted by the sum of the levels above.
            if (seqDepth == m_seqs.Length - 1)
            {
                // At the bottom of the nest...
                if (valAbove == null)
                {
                    m_seqs[seqDepth].GetMinMaxValue( startIdx[seqDepth], endIdx[seqDepth] - startIdx[seqDepth] + 1, out min, out max);
                }
                else
                {
                    m_seqs[seqDepth].Add(valAbove).GetMinMaxValue( startIdx[seqDepth], endIdx[seqDepth] - startIdx[seqDepth] + 1, out min, out max);
                }
                return;
            }

            if (endIdx[seqDepth] == startIdx[seqDepth])
            {
                // No need to stripe along outer instances of the sequence in the nest
                // because the index into this nest level has already been resolved.
                // 
                // Just get the min and max for the current level (seqDepth) and go
                // one deeper in the nest with those values.
                MVValue atDepth = m_seqs[seqDepth].GetValue(startIdx[seqDepth]);
                if (valAbove != null)
                    atDepth = atDepth.Add(valAbove, GetConfig().length);
                GetPartialMinMax(seqDepth + 1, atDepth, startIdx, endIdx, out min, out max);
                return;
            }

            // Build up starting indexes for scan of rest
            UInt64[] startIdxEnd = new UInt64[m_seqs.Length];
            UInt64[] endIdxStart = new UInt64[m_seqs.Length];
            for (int i = seqDepth + 1; i < m_seqs.Length; ++i)
            {
                startIdxEnd[i] = m_seqs[i].GetCount() - 1;
                endIdxStart[i] = 0;
            }

            // startIdxValue is the min for the first instance of the current depth.
            MVValue startIdxValue = m_seqs[seqDepth].GetValue(startIdx[seqDepth]);
            if (valAbove != null)
                startIdxValue = startIdxValue.Add(valAbove, GetConfig().length);
            MVValue startMin, startMax;
            GetPartialMinMax(seqDepth + 1, startIdxValue, startIdx, startIdxEnd, out startMin, out startMax);

            // Go through the sequence at the current depth and find the max between
            // the start and end.
            MVValue middleMin = null;
            MVValue middleMax = null;
            // Repetitions strictly between the first and last ones cover the full inner range.
            if (endIdx[seqDepth] - startIdx[seqDepth] > 1)
            {
                var en = m_seqs[seqDepth].GetSubsetEnumerator(
                    startIdx[seqDepth] + 1,
                    endIdx[seqDepth] - startIdx[seqDepth] - 1);
                while (en.MoveNext())
                {
                    MVValue atDepth = en.Current;
                    if (valAbove != null)
                        atDepth = atDepth.Add(valAbove, GetConfig().length);
                    MVValue min2, max2;
                    GetPartialMinMax(seqDepth + 1, atDepth, endIdxStart, startIdxEnd, out min2, out max2);
                    if (middleMin == null || min2.LessThan(middleMin))
                        middleMin = min2;
                    if (middleMax == null || middleMax.LessThan(max2))
                        middleMax = max2;
                }
            }

            // endIdxValue is the min value for the last instance of the current depth.
            MVValue endIdxValue = m_seqs[seqDepth].GetValue(endIdx[seqDepth]);
            if (valAbove != null)
                endIdxValue = endIdxValue.Add(valAbove, GetConfig().length);
            MVValue endMin, endMax;
            GetPartialMinMax(seqDepth + 1, endIdxValue, endIdxStart, endIdx, out endMin, out endMax);

            MVValue resultMin = startMin;
            MVValue resultMax = startMax;
            if (middleMin != null)
            {
                if (middleMin.LessThan(resultMin))
                    resultMin = middleMin;
                if (resultMax.LessThan(middleMax))
                    resultMax = middleMax;
            }
            if (endMin.LessThan(resultMin))
                resultMin = endMin;
            if (resultMax.LessThan(endMax))
                resultMax = endMax;

            min = resultMin;
            max = resultMax;
        }

        public bool RangeEquals(
            UInt64 myStart,
            MVValueSequence other,
            UInt64 otherStart,
            UInt64 count)
        {
            MVNest otherNest = other as MVNest;
            // A shortcut applies when the other nest has the same children and start: the ranges
            // are then equal. Otherwise values are compared one by one.
            if (otherNest != null && myStart == otherStart
                && m_seqs.Length == otherNest.m_seqs.Length)
            {
                int i = 0;
                for (i = 0; i < m_seqs.Length; ++i)
                {
                    if (!m_seqs[i].Equals(otherNest.m_seqs[i]))
                        break;
                }
                if (i == m_seqs.Length)
                    return true;
            }
            var myEn = GetSubsetEnumerator(myStart, count);
            var otherEn = other.GetSubsetEnumerator(otherStart, count);
            while (myEn.MoveNext() && otherEn.MoveNext())
            {
                if (!myEn.Current.Equals(otherEn.Current))
                {
                    return false;
                }
            }
            return true;
        }

        public MVValueSequence Add(MVValue amount)
        {
            MVValueSequence[] newSeqs = (MVValueSequence[])m_seqs.Clone();
            // A constant added to one level is added to every sum, so only the first child
            // changes.
            newSeqs[0] = newSeqs[0].Add(amount);
            return new MVNest(newSeqs, m_idsFrom);
        }

        public MVValueSequence Multiply(UInt64 amount)
        {
            MVValueSequence[] newSeqs = new MVValueSequence[m_seqs.Length];
            for (int j = 0; j < m_seqs.Length; ++j)
            {
                newSeqs[j] = m_seqs[j].Multiply(amount);
            }
            return new MVNest(newSeqs, m_idsFrom);
        }

        public MVValueSequence Add(MVValueSequence other)
        {
            return MVInternalUtils_AddSequence.AddSeq(this, other);
        }

        public bool IsConst()
        {
            for (int i = 0; i < m_seqs.Length; ++i)
            {
                if (!m_seqs[i].IsConst())
                    return false;
            }
            return true;
        }

        public bool IsValueAndIdConst()
        {
            for (int i = 0; i < m_seqs.Length; ++i)
            {
                if (m_idsFrom == i)
                {
                    if (!m_seqs[i].IsValueAndIdConst())
                        return false;
                }
                else
                {
                    if (!m_seqs[i].IsConst())
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Helper function for IsNondecreasing().  IsNondecreasing breaks the starting and ending 
        /// index values down into the parts that are used in each level of this nest.  
        /// This function is recursive and processes one nest level for
        /// each increment/decrement of seqDepth.
        /// </summary>
        private bool GetPartialMinMaxOrder(int seqDepth, MVValue valAbove, UInt64[] startIdx, UInt64[] endIdx, bool wantMinMax, out MVValue min, out MVValue max)
        {
            min = null;
            max = null;
            if (seqDepth == m_seqs.Length - 1)
            {
                // At the bottom of the nest...
                if (endIdx[seqDepth] == startIdx[seqDepth])
                {
                    if (wantMinMax)
                    {
                        min = max = m_seqs[seqDepth].GetValue(startIdx[seqDepth]).Add(valAbove, GetConfig().length);
                    }
                    return true;
                }
                MVValueSequence addResult = m_seqs[seqDepth].Add(valAbove);
                // At the last level, the values are nondecreasing over a contiguous span of the
                // child once it is shifted by the sum above.
                if (!addResult.IsNondecreasing(startIdx[seqDepth], endIdx[seqDepth] - startIdx[seqDepth] + 1))
                    return false;
                if (wantMinMax)
                {
                    min = addResult.GetValue(startIdx[seqDepth]);
                    max = addResult.GetValue(endIdx[seqDepth]);
                }
                return true;
            }

            if (endIdx[seqDepth] == startIdx[seqDepth])
            {
                // No need to stripe along outer instances of the sequence in the nest
                // because the index into this nest level has already been resolved.
                // 
                // Just get the min and max for the current level (seqDepth) and go
                // one deeper in the nest with those values.
                MVValue atDepth = m_seqs[seqDepth].GetValue(startIdx[seqDepth]);
                if (valAbove != null)
                    atDepth = atDepth.Add(valAbove, GetConfig().length);
                return GetPartialMinMaxOrder(seqDepth + 1, atDepth, startIdx, endIdx, wantMinMax, out min, out max);
            }


            // Build up starting indexes for scan of rest
            UInt64[] startIdxEnd = new UInt64[m_seqs.Length];
            UInt64[] endIdxStart = new UInt64[m_seqs.Length];
            bool startAtZeroes = true;
            bool endAtLimit = true;
            for (int i = seqDepth + 1; i < m_seqs.Length; ++i)
            {
                startIdxEnd[i] = m_seqs[i].GetCount() - 1;
                if (startIdx[i] != 0)
                    startAtZeroes = false;
                if (endIdx[i] != startIdxEnd[i])
                    endAtLimit = false;
            }

            MVValue startMin = null;
            MVValue startMax = null;

            // After the start, only start at 0 when a new value is encountered.
            if (!startAtZeroes)
            {
                MVValue atDepth = m_seqs[seqDepth].GetValue(startIdx[seqDepth]);
                if (valAbove != null)
                    atDepth = atDepth.Add(valAbove, GetConfig().length);
                if (!GetPartialMinMaxOrder(seqDepth + 1, atDepth, startIdx, startIdxEnd, true, out startMin, out startMax))
                    return false;
            }

            UInt64 startIdxMiddle = startIdx[seqDepth] + ((startAtZeroes) ? (UInt64)0 : (UInt64)1);
            // The last repetition is counted in the middle only when it runs to the end of the
            // inner levels. Otherwise it is handled separately below.
            UInt64 countInMiddle = endIdx[seqDepth] - startIdxMiddle + 1 - ((endAtLimit) ? (UInt64)0 : (UInt64)1);

            if (countInMiddle > 0)
            {
                var en = m_seqs[seqDepth].GetSubsetEnumerator(
                    startIdxMiddle,
                    countInMiddle);
                while (en.MoveNext())
                {
                    MVValue atDepth = en.Current;
                    if (valAbove != null)
                        atDepth = atDepth.Add(valAbove, GetConfig().length);
                    MVValue min2, max2;
                    if (!GetPartialMinMaxOrder(seqDepth + 1, atDepth, endIdxStart, startIdxEnd, true, out min2, out max2))
                        return false;
                    // Order holds across repetitions only if each one starts no lower than the
                    // previous one ended.
                    if (startMax != null && min2.LessThan(startMax))
                        return false;
                    startMax = max2;
                    if (startMin == null)
                        startMin = min2;
                }
            }

            // Only change from the value below us at the end of our span (unless we ran through it all)
            if (!endAtLimit)
            {
                MVValue atDepth = m_seqs[seqDepth].GetValue(endIdx[seqDepth]);
                if (valAbove != null)
                    atDepth = atDepth.Add(valAbove, GetConfig().length);
                MVValue min2, max2;
                if (!GetPartialMinMaxOrder(seqDepth + 1, atDepth, endIdxStart, endIdx, true, out min2, out max2))
                    return false;
                if (startMax != null && min2.LessThan(startMax))
                    return false;
                startMax = max2;
                if (startMin == null)
                    startMin = min2;
            }

            min = startMin;
            max = startMax;
            return true;
        }

        /// <summary>
        /// Returns true If the sequence is non-decreasing over the indicated range and false otherwise.
        /// Note that the word "increasing" is interpreted as "nondecreasing", that is "not decreasing".
        /// </summary>
        public bool IsNondecreasing(UInt64 start, UInt64 count)
        {
            // A single inner sequence is the whole nest, so the check is delegated to it.
            if (m_seqs.Length == 1)
                return m_seqs[0].IsNondecreasing(start, count);
            UInt64[] startIdx = CalcIndexes(start);
            UInt64[] endIdx = CalcIndexes(start + count - 1);
            MVValue min, max;
            return GetPartialMinMaxOrder(0, null, startIdx, endIdx, false, out min, out max);
        }

        /// <summary>
        /// Return true if seq is equal to this sequence, and false otherwise.
        /// </summary>
        public override bool Equals(object obj)
        {
            return MVInternalUtils_Equality.Equals(this, obj);
        }

        public override int GetHashCode()
        {
            return MVInternalUtils_Equality.GetHashCode(this);
        }

        public MVValueSequence ReverseLens(MVValueSequence childSequence, MVValueSequence childIndexes)
        {
            MVValueSequence[] newSeqs = new MVValueSequence[m_seqs.Length];
            UInt64 mult = 1;
            // Build the positions in this nest that correspond to childIndexes in the matching
            // child. mult is the stride of level i, which is the product of the counts of the
            // faster levels.
            for (int i = m_seqs.Length - 1; i >= 0; --i)
            {
                if (childSequence.Equals(m_seqs[i]))
                {
                    if (mult > 1)
                        newSeqs[i] = childIndexes.Multiply(mult);
                    else
                        newSeqs[i] = childIndexes;
                }
                else
                {
                    // A level that does not match contributes every index, scaled by its stride.
                    newSeqs[i] = new MVCounter(
                        new MVInt64(0),
                        new MVInt64(mult),
                        m_seqs[i].GetCount(),
                        "", childIndexes.GetConfig());
                }
                mult *= m_seqs[i].GetCount();
            }
            MVValueSequence result = new MVNest(newSeqs);
            result = MVSequenceOptimizer.Optimize(result, false);
            return result;
        }

        public MVValueSequence CreateSortedIndex(UInt64 start, UInt64 count)
        {
            MVValue[] origValues = new MVValue[count];
            int[] indexes = new int[count];
            int i = 0;
            var en = GetSubsetEnumerator(start, count);
            while (en.MoveNext())
            {
                origValues[i] = en.Current;
                indexes[i] = i;
                ++i;
            }
            // The tie-break on the original position makes the sort stable. Equal values keep
            // their order, so the output is deterministic even though Array.Sort is not stable.
            Array.Sort(indexes, (int a, int b) =>
            {
                int compResult = origValues[a].CompareTo(origValues[b]);
                if (compResult != 0)
                    return compResult;
                else
                    return a - b;
            });
            MVSequenceBuilder sb = new MVSequenceBuilder(new MVConfig(MVValueFormat.kDecimal, 64));
            // Each index in the sorted result is an absolute position, start plus the offset of
            // the value within the range.
            for (i = 0; i < (int)count; ++i)
                sb.Add(new MVInt64(start + (UInt64)indexes[i]), "");
            return sb.Get();
        }

        public MVValueSequence CreateSortedIndexWithDupStatus(UInt64 start, UInt64 count, out MVValueSequence dupStatus)
        {
            MVValue[] origValues = new MVValue[count];
            int[] indexes = new int[count];
            int i = 0;
            var en = GetSubsetEnumerator(start, count);
            while (en.MoveNext())
            {
                origValues[i] = en.Current;
                indexes[i] = i;
                ++i;
            }
            Array.Sort(indexes, (int a, int b) =>
            {
                int compResult = origValues[a].CompareTo(origValues[b]);
                if (compResult != 0)
                    return compResult;
                else
                    return a - b;
            });
            MVSequenceBuilder sb = new MVSequenceBuilder(new MVConfig(MVValueFormat.kDecimal, 64));
            MVSequenceBuilder ssb = new MVSequenceBuilder(new MVConfig(MVValueFormat.kDecimal, 32));
            bool wasDup = false;
            for (i = 0; i < (int)count; ++i)
            {
                sb.Add(new MVInt64(start + (UInt64)indexes[i]), "");
                if (i > 0)
                {
                    // Each entry is 1 if its value equals the value before it in sorted order. The
                    // first entry is always 0.
                    wasDup = origValues[indexes[i]].Equals(origValues[indexes[i - 1]]);
                }
                ssb.Add(wasDup ? MVInt32.One : MVInt32.Zero, "");
            }
            dupStatus = ssb.Get();
            return sb.Get();
        }

        public MVValueSequence ExtractValues(MVValueSequence indexes)
        {
            return MVInternalUtils_ExtractValues.ExtractValues(this, indexes);
        }

        public MVValueSequence ReverseOrder()
        {
            MVValueSequence[] newSeqs = new MVValueSequence[m_seqs.Length];
            for (int i = 0; i < m_seqs.Length; ++i)
            {
                newSeqs[i] = m_seqs[i].ReverseOrder();
            }
            return new MVNest(newSeqs, m_idsFrom);
        }

        public MVValueSequence LogicalNot(MVValue other)
        {
            UInt64 start = 0;
            MVValue zeroVal = other.GetZero();
            MVSequenceBuilder sb = new MVSequenceBuilder(m_seqs[0].GetConfig());
            // Alternate runs of zero and non-zero values. Zeros become other, and non-zeros become
            // zero.
            bool wasZeroes = GetValue(start).IsZero();
            while (start < m_count)
            {
                if (wasZeroes)
                {
                    UInt64 len = GetCountInValueRange(start, zeroVal, zeroVal);
                    sb.AddMultiple(other, "", len);
                    start += len;
                    wasZeroes = false;
                }
                else
                {
                    UInt64 len = GetCountBeforeValueRange(start, zeroVal, zeroVal);
                    sb.AddMultiple(zeroVal, "", len);
                    start += len;
                    wasZeroes = true;
                }
            }

            return sb.Get();
        }

        private MVValue noChangeDel(MVValue val)
        {
            return val;
        }

        public MVValueSequence ConvertValueType(ValueTypeConvertDelegate convertDel, MVConfig newConfig)
        {
            bool convertingAll = false;
            ValueTypeConvertDelegate del = (convertDel == null) ? new ValueTypeConvertDelegate(noChangeDel) : convertDel;

            // Convert nested child sequences
            if (convertDel != null || (GetConfig().length != newConfig.length))
            {
                // Fast convert assumes that the operation is a linear scalar multiply or bit mask operation.
                MVValue sumBeforeMyMask = m_seqs[0].GetValue(0).GetZero();
                MVValue sumBeforeNewMask = del(sumBeforeMyMask);
                for (int i = 0; i < m_seqs.Length; ++i)
                {
                    MVValue minVal, biggestVal;
                    m_seqs[i].GetMinMaxValue(0, m_seqs[i].GetCount(), out minVal, out biggestVal);
                    sumBeforeMyMask = sumBeforeMyMask.Add(biggestVal, GetConfig().length);
                    sumBeforeNewMask = sumBeforeNewMask.Add(del(biggestVal), newConfig.length);
                    if (!del(sumBeforeMyMask).Equals(sumBeforeNewMask))
                    {
                        convertingAll = true; // Failed to guarantee fast conversion would work
                        break;
                    }
                }
            }
            if (!convertingAll)
            {
                MVValueSequence[] newSeqs = new MVValueSequence[m_seqs.Length];
                for (int i = 0; i < m_seqs.Length; ++i)
                    newSeqs[i] = m_seqs[i].ConvertValueType(convertDel, newConfig);
                return new MVNest(newSeqs, m_idsFrom);
            }

            // Do a slow conversion funciton
            MVSequenceBuilder sb = new MVSequenceBuilder(newConfig);
            var en = GetSubsetEnumerator(0, GetCount());
            while (en.MoveNext())
            {
                sb.Add(del(en.Current), en.TrafficId);
            }
            return sb.Get();
        }

        public bool BinarySearchValueRange(
            MVValue searchLow, MVValue searchHigh,
            UInt64 searchStart, UInt64 searchCount,
            out UInt64 matchStart, out UInt64 matchCount)
        {
            return MVInternalUtils_BinarySearchValueRange.BinarySearchValueRange(
                this, searchLow, searchHigh, searchStart, searchCount, out matchStart, out matchCount);
        }

        /// <summary>
        /// Create a new sequence containing the negative value of each value in this sequence.
        /// </summary>
        public MVValueSequence Negate()
        {
            MVValueSequence[] newSeqs = new MVValueSequence[m_seqs.Length];
            for (int j = 0; j < m_seqs.Length; ++j)
            {
                newSeqs[j] = m_seqs[j].Negate();
            }
            return new MVNest(newSeqs, m_idsFrom);
        }

        public MVValueSequence Subtract(MVValueSequence other)
        {
            return MVInternalUtils_AddSequence.SubtractSeq (this, other);
        }

        /// <summary>
        /// An enumerator for a subset of the values in a MVNest value sequence.
        /// </summary>
        public class MVNestEnumerator : MVValueSequenceEnumerator
        {
            public MVNestEnumerator(MVNest nest, UInt64 startIdx, UInt64 count)
            {
                this.nest = nest;
                this.enums = null;
                this.start = startIdx;
                this.remaining = count;
                this.sums = null;
            }

            /// <summary>
            /// Advance the enumerator to the next element of the collection.
            /// </summary>
            public bool MoveNext()
            {
                if (remaining == 0)
                {
                    return false;
                }
                // The first call positions each child enumerator at the digits of start and builds
                // the prefix sums. Later calls advance like an odometer, with the last level
                // fastest.
                if (enums == null)
                {
                    enums = new MVValueSequenceEnumerator[nest.m_seqs.Length];
                    UInt64[] indexes = nest.CalcIndexes(start);
                    for (int i = 0; i < nest.m_seqs.Length; ++i)
                    {
                        enums[i] = nest.m_seqs[i].GetSubsetEnumerator(indexes[i], nest.m_seqs[i].GetCount() - indexes[i]);
                        enums[i].MoveNext();
                    }
                    sums = new MVValue[enums.Length];
                    sums[0] = enums[0].Current;
                    for (int i = 1; i < sums.Length; ++i)
                    {
                        sums[i] = sums[i - 1].Add(enums[i].Current, nest.GetConfig().length);
                    }
                }
                else
                {
                    int i = nest.m_seqs.Length - 1;
                    while (i >= 0)
                    {
                        if (enums[i].MoveNext())
                            break;
                        enums[i] = nest.m_seqs[i].GetSubsetEnumerator(0, nest.m_seqs[i].GetCount());
                        enums[i].MoveNext();
                        --i;
                    }

                    // Level 0 changed, so the prefix sums are rebuilt from the first level.
                    if (i <= 0)
                    {
                        sums[0] = enums[0].Current;
                        i = 1;
                    }

                    while (i < sums.Length)
                    {
                        sums[i] = sums[i - 1].Add(enums[i].Current, nest.GetConfig().length);
                        ++i;
                    }
                }
                remaining -= 1;
                return true;
            }

            /// <summary>
            /// Gets the element in the collection at the current position of the enumerator.
            /// </summary>
            public MVValue Current
            {
                get
                {
                    return sums[sums.Length - 1];
                }
            }

            public string TrafficId
            {
                get
                {
                    if (nest.m_idsFrom == -1)
                        return "";
                    return enums[nest.m_idsFrom].TrafficId;
                }
            }

            private MVNest nest;
            private UInt64 start;
            private UInt64 remaining;
            private MVValueSequenceEnumerator[] enums;
            private MVValue[] sums;
        }

        private class SetId
        {
            string m_newId;

            public SetId(string newId)
            {
                m_newId = newId;
            }

            public string Set(string oldId)
            {
                return m_newId;
            }
        }
    }
}
