/*
 * Picks the values of a sequence at the positions listed in an index sequence and returns them as
 * a new sequence. The public entry calls a private recursive worker, which also carries an
 * optional array of piece start positions used when the values are a list. The worker tries
 * shape-specific cases in a fixed order: counter indexes, format sequences, constant values or
 * indexes, then (for non-array indexes) random, id-map, meshed, list and nested shapes. Each case
 * either builds a compact result directly or splits the work and recurses on smaller parts.
 * Anything left over falls through to a loop that reads each index one at a time into a sequence
 * builder.
 */
using System;

namespace MultiValue
{
    // Internal utility for extracting values

    class MVInternalUtils_ExtractValues
    {
        // if we have a counter and a counter, simplify it ...
        private static MVValueSequence CtrCtr(MVCounter values, MVCounter indexes)
        {
            // Only the first two indexes are read; their difference is the index step. The
            // counter's second argument is its step, so the result steps by values[idx1] -
            // values[idx0]. Example: values 10,13,16,... and indexes 2,4,6 give firstVal 16 and
            // step 22 - 16 = 6, so the result is 16,22,28.
            ulong idx0 = ((MVInt64)indexes.GetValue(0)).GetAsULong();
            ulong idx1 = ((MVInt64)indexes.GetValue(1)).GetAsULong();
            MVValue firstVal = values.GetValue(idx0);
            MVValue lastVal = values.GetValue(idx1).Subtract(firstVal, values.GetConfig().length);
            return new MVCounter(firstVal, lastVal, indexes.GetCount(), values.GetId(), values.GetConfig());
        }

        // if we have a counter and a nest, simplify it ...
        private static MVValueSequence CtrNest(MVCounter values, MVNest indexes)
        {
            // Position k of a counter is values[0] + k*step. Each nest sequence is scaled by the
            // step, and the start is added once, which reproduces the same sums.
            MVValue stepValue = values.GetStepValue();
            MVValueSequence[] seqArray = indexes.GetSequences();
            for (int i = 0; i < seqArray.Length; i++)
            {
                // Only the first translated sequence keeps the values' id; the others get an empty
                // id.
                seqArray[i] = SequenceMultiplier.TranslateSequence(seqArray[i], stepValue, values.GetConfig(), (i == 0) ? values.GetId() : "");
            }
            // The start is added to one sequence only. The nested loop in the worker sums one
            // element from every inner sequence, so adding it to each would count it once per
            // sequence.
            seqArray[0] = seqArray[0].Add(values.GetValue(0));
            return new MVNest(seqArray, 0);
        }

        public static MVValueSequence ExtractValues(MVValueSequence values, MVValueSequence indexes)
        {
            // A null start array means list piece positions have not been computed yet.
            return ExtractValues(values, indexes, null);
        }

        // use indexes[] to extract subset of values
        private static MVValueSequence ExtractValues(MVValueSequence values, MVValueSequence indexes, ulong[] valuesStart)
        {
            // No indexes gives an empty result. An empty input is returned as is; otherwise a
            // zero-length constant counter keeps the first value's type, id and config.
            if (indexes.GetCount() == 0)
            {
                MVValue v;
                if (values.GetCount() == 0)
                    return values;
                v = values.GetValue(0);
                return new MVCounter(v, v.GetZero(), 0, values.GetId(0), values.GetConfig());
            }

            if (indexes is MVCounter)
            {
                MVCounter ctrIdx = indexes as MVCounter;
                // The step is read as unsigned, so a step of -1 arrives as ulong.MaxValue.
                ulong stepVal = (ctrIdx.GetStepValue() as MVInt64).GetAsULong();
                if (stepVal == 1)
                {
                    // Step 1 selects a contiguous range. Example: start 5, count 3 is Limit(5,3),
                    // which gives positions 5,6,7.
                    ulong startVal = (ctrIdx.GetStartValue() as MVInt64).GetAsULong();
                    // When the list start positions were already computed by a caller, they are
                    // reused.
                    if (valuesStart != null && values is MVList)
                        return (values as MVList).Limit(startVal, ctrIdx.GetCount(), valuesStart);
                    return values.Limit(startVal, ctrIdx.GetCount());
                }
                else if (stepVal == ulong.MaxValue)
                {
                    // A step of ulong.MaxValue is the bit pattern of -1, so the indexes descend.
                    // The last index is the lowest. Example: start 7, count 3 gives indexes 7,6,5,
                    // so Limit(5,3) is taken and then reversed.
                    ulong lastVal = (ctrIdx.GetValue(ctrIdx.GetCount() - 1) as MVInt64).GetAsULong();
                    if (valuesStart != null && values is MVList)
                        return (values as MVList).Limit(lastVal, ctrIdx.GetCount(), valuesStart).ReverseOrder();
                    return values.Limit(lastVal, ctrIdx.GetCount()).ReverseOrder();
                }
                else if (stepVal != 0 && values is MVMeshedSequence)
                {
                    MVMeshedSequence meshSeq = values as MVMeshedSequence;
                    ulong cbs = meshSeq.GetCBS();

                    // When the meshed sequence's CBS is a multiple of the step, picking every
                    // step-th element gives another meshed sequence over the same inner sequence,
                    // with CBS/step and count/step.
                    if (cbs % stepVal == 0)
                    {
                        // Position of the first pick in the reduced sequence.
                        ulong startIdx = (ctrIdx.GetStartValue() as MVInt64).GetAsULong() / stepVal;
                        MVValueSequence newSeq;
                        // When CBS equals the step, the reduced CBS would be 1. If the picks stay
                        // inside the inner count, the inner sequence can be limited directly.
                        // Example: cbs 4, step 4, start 8 gives startIdx 2, and count 3 needs an
                        // inner count of at least 5.
                        if (cbs == stepVal && startIdx + ctrIdx.GetCount() <= meshSeq.GetInnerSequence().GetCount())
                            newSeq = meshSeq.GetInnerSequence();
                        else
                            newSeq = new MVMeshedSequence(meshSeq.GetInnerSequence(), (cbs / stepVal), meshSeq.GetCount() / stepVal);
                        return newSeq.Limit(startIdx, ctrIdx.GetCount());
                    }
                    else if (cbs == 1 && meshSeq.GetInnerSequence().GetCount() % stepVal == 0)
                    {
                        // The inner sequence can be minimally overlapped and meshed on top.
                        ulong innerCount = meshSeq.GetInnerSequence().GetCount();
                        // Example: inner count 6, step 2, start 9, count 5. Then innerChunkSize is
                        // 3 and offset is (9%6)/2 = 1; 1+5 > 3, so no shrink happens.
                        ulong startIdx = (ctrIdx.GetStartValue() as MVInt64).GetAsULong();
                        ulong innerChunkSize = innerCount / stepVal;
                        // Position of the first pick within the period that starts at the lowest
                        // inner index.
                        ulong offset = (startIdx % innerCount) / stepVal;
                        // Picks that fit in the rest of the period only need that many inner values.
                        if (offset + ctrIdx.GetCount() <= innerChunkSize)
                        {
                            // Example: start 9, count 2 gives offset 1 and 1+2 <= 3, so exactly 2
                            // picks are taken starting at inner 3, which gives 3,5.
                            innerChunkSize = ctrIdx.GetCount();
                            offset = 0;
                        }

                        // Continuing start 9, count 5: the inner start is 3 - 1*2 = 1, with step 2
                        // and count 3, which picks inner 1,3,5.
                        MVCounter innerEval = new MVCounter(
                            new MVInt64(startIdx % innerCount - offset * stepVal),
                            ctrIdx.GetStepValue(),
                            innerChunkSize,
                            true /*setIdConst*/,
                            "",
                            indexes.GetConfig());

                        // The inner index counter is not a list, so no start array is passed.
                        MVValueSequence innerValue = ExtractValues(meshSeq.GetInnerSequence(), innerEval);

                        // No repetition or offset is needed, so the extracted inner values are the
                        // result.
                        if (innerChunkSize == ctrIdx.GetCount() && offset == 0)
                            return innerValue;
                        // The one period that was extracted is repeated to reach the requested
                        // count, starting at the first pick.
                        return new MVMeshedSequence(innerValue, 1, ctrIdx.GetCount() + offset).Limit(offset, ctrIdx.GetCount());
                    }
                }
                else if (stepVal != 0 && values is MVRandomNoDups)
                {
                    // The step is passed to the sequence's own strided Limit.
                    ulong startVal = (ctrIdx.GetStartValue() as MVInt64).GetAsULong();
                    ulong stepValal = (ctrIdx.GetStepValue() as MVInt64).GetAsULong();
                    return (values as MVRandomNoDups).Limit(startVal, ctrIdx.GetCount(), stepValal);
                }
                else if (stepVal != 0 && values is MVArray)
                {
                    // Arrays also take the strided Limit directly with start, count and step.
                    ulong startVal = (ctrIdx.GetStartValue() as MVInt64).GetAsULong();
                    ulong stepValal = (ctrIdx.GetStepValue() as MVInt64).GetAsULong();
                    return (values as MVArray).Limit(startVal, ctrIdx.GetCount(), stepValal);
                }
            }

            // Pass indexes down into MVStrFormat sequences.
            if (values is MVStrFormat)
            {
                // Each component sequence takes the same indexes. The result is rebuilt with the
                // original format and fixed value.
                MVStrFormat fmtSeq = values as MVStrFormat;
                MVValueSequence[] seqs = fmtSeq.GetValueSequences();
                MVValueSequence[] newSeqs = new MVValueSequence[seqs.Length];
                for (int i = 0; i < seqs.Length; i++)
                {
                    // Components are recursed without the list start array.
                    newSeqs[i] = ExtractValues(seqs[i], indexes);
                }

                return new MVStrFormat(fmtSeq.GetFormat(), newSeqs, fmtSeq.GetFixedValue(), fmtSeq.GetConfig());
            }

            // When every value and id is the same, the indexes never need reading. A zero-step
            // counter of the index count is returned.
            if (values.IsValueAndIdConst())
            {
                MVValue value = values.GetValue(0);
                return new MVCounter(value, value.GetZero(), indexes.GetCount(), values.GetId(0), values.GetConfig());
            }

            // Constant indexes all pick one element, so it is read once and repeated with a zero
            // step.
            if (indexes.IsConst())
            {
                ulong idx = (indexes.GetValue(0) as MVInt64).GetAsULong();
                MVValue value;
                string idString;
                if (valuesStart != null && values is MVList)
                {
                    value = (values as MVList).GetValue(idx, valuesStart);
                    idString = (values as MVList).GetId(idx, valuesStart);
                } 
                else
                {
                    value = values.GetValue(idx);
                    idString = values.GetId(idx);
                }
                return new MVCounter(value, value.GetZero(), indexes.GetCount(), idString, values.GetConfig());
            }

            // Array indexes skip these structural cases and go straight to the per-index loop at
            // the end.
            if (!(indexes is MVArray))
            {
                if (values is MVRandom)
                {
                    MVRandom rndVals = (MVRandom)values;
                    // Only the random index sequence is extracted. Fixed bits, mask, seed and id
                    // are carried over unchanged.
                    MVValueSequence newHis = ExtractValues(rndVals.GetRandomIndexSequence(), indexes);
                    return new MVRandom(rndVals.GetFixedBits(), rndVals.GetRandomMask(), rndVals.GetConfig(), rndVals.GetId(0), rndVals.GetSeed(), newHis);
                }

                if (values is MVIdMap)
                {
                    MVIdMap mapVals = values as MVIdMap;
                    // Ids and values are extracted with the same indexes so they stay paired.
                    MVValueSequence newIdSeq = ExtractValues(mapVals.GetIdSequence(), indexes);
                    MVValueSequence newValSeq = ExtractValues(mapVals.GetValueSequence(), indexes);
                    return new MVIdMap(newIdSeq, newValSeq);
                }

                if (indexes is MVMeshedSequence)
                {
                    MVMeshedSequence idxSeq = indexes as MVMeshedSequence;
                    // Normalizing may turn the meshed indexes into another shape; any shape other
                    // than meshed is retried from the top.
                    MVValueSequence newIdx = idxSeq.NormalizeSequence();
                    if (!(newIdx is MVMeshedSequence))
                        return ExtractValues(values, newIdx, valuesStart);

                    idxSeq = newIdx as MVMeshedSequence;
                    // Only the inner indexes are extracted. The result is meshed with the same CBS
                    // and count as the index sequence.
                    MVValueSequence changedValues = ExtractValues(values, idxSeq.GetInnerSequence(), valuesStart);
                    return new MVMeshedSequence(changedValues, idxSeq.GetCBS(), idxSeq.GetCount());
                }

                if (indexes is MVIdMap) // Ignore the id sequence on the index
                    return ExtractValues(values, ((MVIdMap)indexes).GetValueSequence(), valuesStart);

                if (indexes is MVList)
                {
                    // Do an outer loop on the sequences of the index list.
                    // For each sequence, invoke our algorithm on it, and concatenate the results.
                    MVListBuilder builder = new MVListBuilder();

                    // List start positions are computed once here and shared by every piece's
                    // recursive call.
                    ulong[] eStart = valuesStart;
                    if (valuesStart == null && values is MVList)
                    {
                        eStart = (values as MVList).GetSequenceStartIndexes();
                    }

                    foreach (MVValueSequence curSequence in (indexes as MVList).EnumerateSequences())
                    {
                        // Empty index pieces add nothing and are skipped.
                        if (curSequence.GetCount() == 0)
                            continue;

                        MVValueSequence newSeq = ExtractValues(values, curSequence, eStart);

                        // AddOptimized may merge this result into the previous piece.
                        builder.AddOptimized(newSeq);
                    }
                    // A single piece is returned unwrapped rather than as a one-element list.
                    return builder.GetSingle();
                }

                if (values is MVCounter)
                {
                    // Other index shapes over a counter fall through to the per-index loop.
                    if (indexes is MVCounter)
                        return CtrCtr((values as MVCounter), (indexes as MVCounter));
                    if (indexes is MVNest)
                        return CtrNest((values as MVCounter), (indexes as MVNest));
                }
                else if (values is MVList)
                {
                    // Sorted indexes are consumed in order, walking the list pieces once.
                    if (indexes.IsNondecreasing(0, indexes.GetCount()))
                    {
                        // Do an outer loop on the sequences of the list.
                        // Pull the indexes out of the index list.
                        // Remap them into the sequence space and invoke our algorithm.
                        ulong searchStart = 0; // start index value, in the list, of the current sequence
                        ulong indexStart = 0; // start index of the part of the index list that matches existing values
                        MVListBuilder builder = new MVListBuilder();
                        foreach (MVValueSequence curSequence in (values as MVList).EnumerateSequences())
                        {
                            // An empty piece leaves searchStart unchanged, since it covers no
                            // positions.
                            ulong seqCount = curSequence.GetCount();
                            if (seqCount == 0)
                                continue;
                            // Counts the run of indexes from indexStart that lie in this piece's
                            // position range. Example: pieces of 3 and 4 values with indexes
                            // 1,2,5: the first piece (0..2) matches 2 indexes, and the second
                            // (3..6) matches index 5.
                            ulong matchCount = indexes.GetCountInValueRange(indexStart, new MVInt64(searchStart), new MVInt64(searchStart + seqCount - 1));
                            if (matchCount > 0)
                            {
                                // 0 - searchStart wraps to the unsigned pattern of -searchStart,
                                // so adding it shifts the indexes to piece-local positions, for
                                // example 5 becomes 2.
                                MVValueSequence newIdx = indexes.Limit(indexStart, matchCount).Add(new MVInt64(0 - searchStart));
                                MVValueSequence newSeq = ExtractValues(curSequence, newIdx);
                                builder.AddOptimized(newSeq);
                                indexStart += matchCount;
                                // Stops once every index has been used, so the remaining pieces
                                // are not visited.
                                if (indexStart == indexes.GetCount())
                                    break;
                            }
                            searchStart += seqCount;
                        }
                        return builder.GetSingle();
                    }
                    else
                    {
                        // Do an outer loop on the sequences of the list.
                        // For each sequence, search for the subset within the index list that is defined on it.
                        // Pull those indexes out of the index list.
                        // Remap then into the sequence space and invoke our algorithm.
                        ulong indexStart = 0; // start index of the part of the index list that matches existing values
                        MVValueSequence[] builderSeqs = (values as MVList).GetSequences();
                        ulong[] searchStart = valuesStart;
                        if (searchStart == null)
                            searchStart = (values as MVList).GetSequenceStartIndexes();
                        MVListBuilder builder = new MVListBuilder();
                        while (indexStart < indexes.GetCount())
                        {
                            // The piece holding the index at indexStart is found by binary search
                            // over the sorted start positions. A miss returns the complement of
                            // the insert point, and subtracting 1 gives the preceding piece.
                            // Example: starts 0,3,7 and index 5 give ~2, so piece 1.
                            int seqIdx = Array.BinarySearch(searchStart, (indexes.GetValue(indexStart) as MVInt64).GetAsULong());
                            if (seqIdx < 0)
                                seqIdx = ~seqIdx - 1;
                            // An empty piece shares its start with the following piece, so a hit
                            // on it is moved forward to the piece that really holds the index.
                            while (builderSeqs[seqIdx].GetCount() == 0)
                            {
                                seqIdx++;
                            }
                            ulong seqEnd = searchStart[seqIdx] + builderSeqs[seqIdx].GetCount() - 1;
                            // Only the consecutive run inside this piece is taken, so unsorted
                            // indexes that jump between pieces produce several extractions.
                            ulong matchCount = indexes.GetCountInValueRange(indexStart, new MVInt64(searchStart[seqIdx]), new MVInt64(seqEnd));
                            MVValueSequence newIdx = indexes.Limit(indexStart, matchCount);
                            // A shift is needed only when the piece does not start at position 0.
                            if (searchStart[seqIdx] != 0)
                                newIdx = newIdx.Add(new MVInt64(0 - searchStart[seqIdx]));
                            MVValueSequence newSeq = ExtractValues(builderSeqs[seqIdx], newIdx);
                            builder.AddOptimized(newSeq);
                            // matchCount is at least 1, because the index at indexStart lies in
                            // the chosen piece, so the loop always advances.
                            indexStart += matchCount;
                        }
                        return builder.GetSingle();
                    }
                }
                else if (indexes is MVNest)
                {
                    // Outer loop defines pattern over the inner sequences.
                    // Inner loop is the product over the inner sequences.
                    MVValueSequence[] seqs = (indexes as MVNest).GetSequences();
                    // A one-sequence nest is that sequence.
                    if (seqs.Length == 1)
                        return ExtractValues(values, seqs[0], valuesStart);
                    if (values is MVMeshedSequence && seqs[0] is MVCounter)
                    {
                        MVMeshedSequence vMS = values as MVMeshedSequence;
                        // vCount is CBS times the inner count.
                        ulong vCount = vMS.GetCBS() * vMS.GetInnerSequence().GetCount();

                        MVCounter firstSeq = seqs[0] as MVCounter;
                        ulong stepVal = ((MVInt64)firstSeq.GetStepValue()).GetAsULong();
                        if (stepVal != 0)
                        {
                            // Example: vCount 12 and step 8 give gcd 4 and overlapSize 3. After 3
                            // steps the first counter has advanced 24, a multiple of vCount.
                            ulong firstSeqGcd = MVInternalUtils_AddSequence.GCD(vCount, stepVal);
                            ulong overlapSize = vCount / firstSeqGcd;
                            if (overlapSize < firstSeq.GetCount())
                            {
                                // The first sequence will overlap; reduce and push it down.
                                // Bonus arises when we know the values on the inner sequence.
                                MVValueSequence[] subSeqs;
                                // With overlapSize above 1, the first counter is shortened to
                                // overlapSize. With overlapSize 1, the step is a multiple of
                                // vCount, so the counter is dropped and its start is folded into
                                // the next sequence.
                                if (overlapSize > 1)
                                {
                                    subSeqs = new MVValueSequence[seqs.Length];
                                    Array.Copy(seqs, 1, subSeqs, 1, subSeqs.Length - 1);
                                    subSeqs[0] = new MVCounter(firstSeq.GetStartValue(), firstSeq.GetStepValue(), overlapSize, "", firstSeq.GetConfig());
                                }
                                else
                                {
                                    subSeqs = new MVValueSequence[seqs.Length - 1];
                                    Array.Copy(seqs, 1, subSeqs, 0, subSeqs.Length);
                                    if (!firstSeq.GetStartValue().IsZero())
                                        subSeqs[0] = subSeqs[0].Add(firstSeq.GetStartValue());
                                }
                                // A single remaining sequence is used directly instead of a nest.
                                MVValueSequence newSeqs = (subSeqs.Length == 1) ? subSeqs[0] : (new MVNest(subSeqs));
                                MVValueSequence newValues = ExtractValues(values, newSeqs, valuesStart);
                                // The reduced result is meshed with CBS 1 out to the full index
                                // count.
                                return new MVMeshedSequence(newValues, 1, indexes.GetCount());
                            }
                        }
                    }
                    // The nest is treated like an odometer. The last sequence is the fastest
                    // digit, and it is extracted whole, shifted by indextot, the sum of the
                    // current elements of the other sequences.
                    MVValueSequenceEnumerator[] enumerators = new MVValueSequenceEnumerator[seqs.Length - 1];
                    MVValue indextot = null;
                    for (int j = 0; j < seqs.Length - 1; j++)
                    {
                        enumerators[j] = seqs[j].GetSubsetEnumerator(0, seqs[j].GetCount());
                        enumerators[j].MoveNext();
                        MVValue firstValue = enumerators[j].Current;
                        // Sums are taken at 64-bit width.
                        indextot = (j == 0) ? firstValue : indextot.Add(firstValue, 64);
                    }
                    MVSequenceBuilder sequenceAppender = new MVSequenceBuilder(values.GetConfig());

                    while (true)
                    {
                        sequenceAppender.Add(ExtractValues(values, seqs[seqs.Length - 1].Add(indextot), valuesStart));
                        // This advances the rightmost outer digit. An exhausted digit is reset to
                        // its first element and carries to the left, and exhausting digit 0 ends
                        // the walk. Example: outer sequences 0,100 and 0,10 give offsets 0, 10,
                        // 100, 110 in that order.
                        for (int j = seqs.Length - 2; j >= 0; j--)
                        {
                            indextot = indextot.Subtract(enumerators[j].Current, 64);
                            if (enumerators[j].MoveNext())
                            {
                                indextot = indextot.Add(enumerators[j].Current, 64);
                                // go back to the top of the outer "while" loop
                                break;
                            }
                            else if (j == 0)
                            {
                                return sequenceAppender.Get();
                            }
                            enumerators[j] = seqs[j].GetSubsetEnumerator(0, seqs[j].GetCount());
                            enumerators[j].MoveNext();
                            indextot = indextot.Add(enumerators[j].Current, 64);
                        }
                    }
                }
            }

            // The fallback reads one index at a time, in index order.
            MVSequenceBuilder seqBld = new MVSequenceBuilder(values.GetConfig());
            MVValueSequenceEnumerator en = indexes.GetSubsetEnumerator(0, indexes.GetCount());

            MVList lVal = values as MVList;
            // For a list, start positions let each read find its piece directly.
            if (lVal != null && valuesStart == null)
                valuesStart = lVal.GetSequenceStartIndexes();

            while (en.MoveNext())
            {
                ulong curidx = (en.Current as MVInt64).GetAsULong();
                if (valuesStart != null)
                    seqBld.Add(lVal.GetValue(curidx, valuesStart), lVal.GetId(curidx, valuesStart));
                else
                    seqBld.Add(values.GetValue(curidx), values.GetId(curidx));
            }
            return seqBld.Get();
        }

        // Shared repeating instance of a multiplier routine:
        private class SequenceMultiplier
        {
            /// <summary>
            /// The multiplier applied to every element, with the config giving the width and the id
            /// given to each result.
            /// </summary>
            private MVValue m_value;
            private MVConfig m_cfg;
            private string m_id;

            public static MVValueSequence TranslateSequence(MVValueSequence uint64Multipliers, MVValue value, MVConfig cfg, string id)
            {
                SequenceMultiplier instance = new SequenceMultiplier(value, cfg, id);
                // RemapSequences hands each sub-sequence to remap, which may replace it.
                return uint64Multipliers.RemapSequences(new RemapSequencesDelegate(instance.remap));
            }

            private SequenceMultiplier(MVValue value, MVConfig cfg, string id)
            {
                m_value = value;
                m_cfg = cfg;
                m_id = id;
            }
            private MVValueSequence remap(MVValueSequence uint64Multipliers)
            {
                if (uint64Multipliers is MVCounter)
                {
                    // The first two elements give the start and the step (the difference is the
                    // step despite its name). Example: value 3 and multipliers 2,5,8 give the
                    // counter 6,15,24.
                    ulong startMultiplier = (uint64Multipliers.GetValue(0) as MVInt64).GetAsULong();
                    ulong stepMultiplier = (uint64Multipliers.GetValue(1) as MVInt64).GetAsULong();
                    ulong stopMultiplier = stepMultiplier - startMultiplier;
                    return new MVCounter(m_value.Multiply(startMultiplier, m_cfg.length),
                                         m_value.Multiply(stopMultiplier, m_cfg.length),
                                         uint64Multipliers.GetCount(), m_id, m_cfg);
                }

                // Arrays are multiplied element by element into a builder.
                if (uint64Multipliers is MVArray)
                {
                    // Note: It would require an extension to MVList to optimize;
                    //       create one to preserve MVArray in the general case.
                    MVSequenceBuilder seqBld = new MVSequenceBuilder(m_cfg);
                    MVValueSequenceEnumerator en = uint64Multipliers.GetSubsetEnumerator(0, uint64Multipliers.GetCount());
                    while (en.MoveNext())
                    {
                        ulong curidx = (en.Current as MVInt64).GetAsULong();
                        seqBld.Add(m_value.Multiply(curidx, m_cfg.length), m_id);
                    }
                    return seqBld.Get();
                }

                // Other shapes are returned unchanged.
                return uint64Multipliers;
            }
        }
    }
}
