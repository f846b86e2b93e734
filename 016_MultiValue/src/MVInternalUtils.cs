using System;
using MultiValue;

namespace MultiValue
{
    internal class MVInternalUtils_Visitor
    {
        public static MVValueSequence ProcessVisitor(MVValueSequence seq, MVRemapSequencesVisitor visitor)
        {
            // Premap may swap the node before dispatch, and the type checks below act on the
            // swapped node.
            seq = visitor.Premap(seq);

            if (seq is MVIdMap)
                seq = ProcessIdMap((seq as MVIdMap), visitor);
            else if (seq is MVLimit)
                seq = ProcessLimit((seq as MVLimit), visitor);
            else if (seq is MVList)
                seq = ProcessList((seq as MVList), visitor);
            else if (seq is MVNest)
                seq = ProcessNest((seq as MVNest), visitor);
            else if (seq is MVMeshedSequence)
                seq = ProcessMesh((seq as MVMeshedSequence), visitor);
            else if (seq is MVStrFormat)
                seq = ProcessStrFormat((seq as MVStrFormat), visitor);

            seq = visitor.Postmap(seq);
            return seq;
        }

        private static MVValueSequence ProcessList(MVList seq, MVRemapSequencesVisitor visitor)
        {
            MVValueSequence[] list = seq.GetSequences();
            MVValueSequence[] newList = null;

            // This running total is adjusted for each replaced child, since remapping can change a
            // child's length.
            ulong totalCount = seq.GetCount();

            for (int i = 0; i < list.Length; ++i)
            {
                var subseq = list[i];
                
                // Descent Info
                visitor.DescentInfo_Reset();
                visitor.DescentInfo_Parent(seq);
                visitor.DescentInfo_Child(subseq);
                visitor.DescentInfo_IsIdSeq(false);
                if (visitor.ShouldDescend())
                    subseq = subseq.RemapSequences(visitor);

                // The array is copied only on the first change, so an unchanged list returns the
                // original instance.
                if (subseq != list[i])
                {
                    if (newList == null)
                        newList = (MVValueSequence[])list.Clone();

                    newList[i] = subseq;
                    // The unsigned subtraction wraps when a child shrinks, but the wrap cancels
                    // out in the sum. For example, 10 + (3 - 5) still gives 8.
                    totalCount += subseq.GetCount() - list[i].GetCount();
                }
            }

            if (newList != null)
                seq = new MVList(newList, totalCount);
            return seq;
        }

        private static MVValueSequence ProcessLimit(MVLimit seq, MVRemapSequencesVisitor visitor)
        {
            MVValueSequence childSeq = seq.GetInnerSequence();

            visitor.DescentInfo_Reset();
            visitor.DescentInfo_Parent(seq);
            visitor.DescentInfo_Child(childSeq);
            visitor.DescentInfo_IsIdSeq(false);
            if (visitor.ShouldDescend())
                childSeq = childSeq.RemapSequences(visitor);

            if (childSeq != seq.GetInnerSequence())
                seq = new MVLimit(childSeq, seq.GetStart(), seq.GetCount());

            return seq;
        }

        private static MVValueSequence ProcessMesh(MVMeshedSequence seq, MVRemapSequencesVisitor visitor)
        {
            MVValueSequence childSeq = seq.GetInnerSequence();

            visitor.DescentInfo_Reset();
            visitor.DescentInfo_Parent(seq);
            visitor.DescentInfo_Child(childSeq);
            visitor.DescentInfo_IsIdSeq(false);
            if (visitor.ShouldDescend())
                childSeq = childSeq.RemapSequences(visitor);

            if (childSeq != seq.GetInnerSequence())
                seq = new MVMeshedSequence(childSeq, seq.GetCBS(), seq.GetCount());

            return seq;
        }

        private static MVValueSequence ProcessNest(MVNest seq, MVRemapSequencesVisitor visitor)
        {
            MVValueSequence[] list = seq.GetSequences();
            MVValueSequence[] newList = null;

            for (int i = 0; i < list.Length; ++i)
            {
                var subseq = list[i];

                visitor.DescentInfo_Reset();
                visitor.DescentInfo_Parent(seq);
                visitor.DescentInfo_Child(subseq);
                visitor.DescentInfo_IsIdSeq(false);
                if (visitor.ShouldDescend())
                    subseq = subseq.RemapSequences(visitor);

                if (subseq != list[i])
                {
                    if (newList == null)
                        newList = (MVValueSequence[])list.Clone();

                    newList[i] = subseq;
                }
            }

            if (newList != null)
                seq = new MVNest(newList);
            return seq;
        }

        private static MVValueSequence ProcessIdMap(MVIdMap seq, MVRemapSequencesVisitor visitor)
        {
            MVValueSequence idSeq = seq.GetIdSequence();
            MVValueSequence valSeq = seq.GetValueSequence();

            visitor.DescentInfo_Reset();
            visitor.DescentInfo_Parent(seq);
            visitor.DescentInfo_Child(idSeq);
            // The flag marks the id side, so the visitor can tell ids from values within the same
            // map.
            visitor.DescentInfo_IsIdSeq(true);
            if (visitor.ShouldDescend())
                idSeq = idSeq.RemapSequences(visitor);

            visitor.DescentInfo_Reset();
            visitor.DescentInfo_Parent(seq);
            visitor.DescentInfo_Child(valSeq);
            visitor.DescentInfo_IsIdSeq(false);
            if (visitor.ShouldDescend())
                valSeq = valSeq.RemapSequences(visitor);

            if (idSeq != seq.GetIdSequence() ||
                valSeq != seq.GetValueSequence())
                seq = new MVIdMap(idSeq, valSeq);

            return seq;
        }

        private static MVValueSequence ProcessStrFormat(MVStrFormat seq, MVRemapSequencesVisitor visitor)
        {
            MVValueSequence[] list = seq.GetValueSequences();
            MVValueSequence[] newList = null;

            for (int i = 0; i < list.Length; ++i)
            {
                var subseq = list[i];

                visitor.DescentInfo_Reset();
                visitor.DescentInfo_Parent(seq);
                visitor.DescentInfo_Child(subseq);
                // The value sequences of a string format are flagged as id sequences.
                visitor.DescentInfo_IsIdSeq(true);
                if (visitor.ShouldDescend())
                    subseq = subseq.RemapSequences(visitor);

                if (subseq != list[i])
                {
                    if (newList == null)
                        newList = (MVValueSequence[])list.Clone();

                    newList[i] = subseq;
                }
            }

            if (newList != null)
                seq = new MVStrFormat(seq.GetFormat(), newList, seq.GetValue(0), seq.GetConfig());

            return seq;
        }
    }

    internal class MVInternalUtils_AddSequence
    {
        public static ulong GCD(ulong a, ulong b)
        {
            while (b != 0)
            {
                var r = b;
                b = a % b;
                a = r;
            }
            return a;
        }

        public static ulong LCM(ulong a, ulong b)
        {
            // Dividing before multiplying keeps the intermediate small. For example, LCM(4, 6) = 4
            // / 2 * 6 = 12.
            return (a / MVInternalUtils_AddSequence.GCD(a, b) * b);
        }

        //sa A - B = A - B = A + -B
        public static MVValueSequence SubtractSeq(MVValueSequence a, MVValueSequence b)
        {
            //negate b then add it to a
            return MVInternalUtils_AddSequence.AddSeq(a, b.Negate());
        }

        public static MVValueSequence AddSeq(MVValueSequence a, MVValueSequence b)
        {
            // Both checks come before the id maps are unwrapped, so the result never carries ids.
            if (a.GetCount() != b.GetCount())
                throw new Exception("Sequences must have same count to be added");

            if (a.GetConfig().length != b.GetConfig().length)
                throw new Exception("Sequences must have same bit length to be added");

            //If sequence is idmap then just add the values of the idmap
            if (a is MVIdMap)
                a = (a as MVIdMap).GetValueSequence();
            if (b is MVIdMap)
                b = (b as MVIdMap).GetValueSequence();

            // if a is constant
            // return b with constant added
            if (a.IsConst())
            {
                MVValue aValue = a.GetValue(0);
                // Adding a constant zero returns the other sequence instance itself.
                if (aValue.IsZero())
                    return b;
                else
                    return b.Add(aValue);
            }
            else if (b.IsConst())
            {
                MVValue bValue = b.GetValue(0);
                if (bValue.IsZero())
                    return a;
                else
                    return a.Add(bValue);
            }

            // A and B are both counters
            if (a is MVCounter && b is MVCounter)
            {
                MVCounter ca = a as MVCounter;
                MVCounter cb = b as MVCounter;

                // Is running out of virtual bits an issue?
                // Hmm, hopefully not...
                var sumStart = ca.GetStartValue().Add(cb.GetStartValue(), a.GetConfig().length);
                var sumStep = ca.GetStepValue().Add(cb.GetStepValue(), a.GetConfig().length);
                return new MVCounter(sumStart, sumStep, ca.GetCount(), "", ca.GetConfig());
            }

            // Mesh Checks
            if (a is MVMeshedSequence && b is MVMeshedSequence)
            {
                var ma = a as MVMeshedSequence;
                var mb = b as MVMeshedSequence;

                var innerA = ma.GetInnerSequence();
                var innerB = mb.GetInnerSequence();

                var cbsA = ma.GetCBS();
                var cbsB = mb.GetCBS();

                // If the cbs's are the same and the counts cancel
                // Let sum of both in to be a new mesh
                if (cbsA == cbsB && innerA.GetCount() == innerB.GetCount())
                {
                    return new MVMeshedSequence(AddSeq(innerA, innerB), cbsA, ma.GetCount());
                }

                // Otherwise, nest both meshes into GCD(cbsA, cbsB) CBS
                ulong gcd = GCD(cbsA, cbsB);
                // This is the smallest span at which both inner patterns are back at their
                // starting offsets.
                ulong lcm = LCM(innerA.GetCount() * cbsA, innerB.GetCount() * cbsB);

                // This is suboptimial, much more efficienty could form (by forcing GCD higher) to make ranges divisible between them 
                if(gcd > 1 || lcm < a.GetCount())
                {
                    ulong aRatio = cbsA / gcd;
                    ulong bRatio = cbsB / gcd;
                    ulong count = lcm / gcd;

                    var expandA = innerA;
                    var expandB = innerB;
                    if (count != innerA.GetCount()*aRatio || aRatio != 1)
                        expandA = new MVMeshedSequence(innerA, aRatio, count);

                    if(count != innerB.GetCount()*bRatio || bRatio != 1)
                        expandB = new MVMeshedSequence(innerB, bRatio, count);

                    var meshSum = AddSeq(expandA, expandB);
                    return new MVMeshedSequence(meshSum, gcd, a.GetCount());
                }
                else
                {
                    // If the CBS of a (or b) is the entire extent of b (or a), then we can slice the sequence
                    if(cbsA == innerB.GetCount() * cbsB)
                    {
                        // X, X, X...,  Y, Y, Y, Y..., 
                        //  no wrap values?... it's a nest (+TopLimit)
                        // Padding after wrap?.... it's a nest (+ TopLimit)
                        MVValueSequence nest = new MVNest(new MVValueSequence[]{innerA, innerB});
                        // The nest is trimmed when it would run past the mesh length.
                        if(cbsA * innerA.GetCount() > ma.GetCount())
                            nest = nest.LimitToTop(ma.GetCount());
                        return nest;
                    }
                    else if (cbsB == innerA.GetCount() * cbsA)
                    {
                        MVValueSequence nest = new MVNest(new MVValueSequence[]{innerB, innerA});
                        if(cbsB * innerB.GetCount() > mb.GetCount())
                            nest = nest.LimitToTop(mb.GetCount());
                        return nest;
                    }
                }
            }

            // try to detect a nest and try to perform a pairwise addition
            if(a is MVNest && b is MVNest)
            {
                var seqA = (a as MVNest).GetSequences();
                var seqB = (b as MVNest).GetSequences();

                // If all sequences lenghts are the same (and bases as well)
                // Let this call be pairwise sumed
                if(seqA.Length == seqB.Length)
                {
                    bool allSame = true;
                    // A pairwise sum needs every level to match in length. Note that seqA is
                    // overwritten in place below.
                    for (int i = 0; i < seqA.Length; i++)
                    {
                        if (seqA[i].GetCount() != seqB[i].GetCount())
                        {
                            allSame = false;
                            break;
                        }
                    }   

                    if (allSame)
                    {
                        for (int i = 0; i < seqA.Length; i++)
                            seqA[i] = seqA[i].Add(seqB[i]);

                        return new MVNest(seqA);
                    }
                }
            }

            // Checks for assymetric cases
            MVValueSequence vRet = AsymmetricCases(a, b);
            if (vRet != null)
                return vRet;

            // The asymmetric cases are tried in both argument orders, because each one only checks
            // its first argument's type.
            vRet = AsymmetricCases(b, a);
            if (vRet != null)
                return vRet;

            // Add two sequence byte by byte
            MVSequenceBuilder builder = new MVSequenceBuilder(a.GetConfig());
            var subsA = a.GetSubsetEnumerator(0, a.GetCount());
            var subsB = b.GetSubsetEnumerator(0, b.GetCount());

            // This is the general fallback: an element-by-element sum that produces no ids.
            while (subsA.MoveNext() && subsB.MoveNext())
            {
                builder.Add(subsA.Current.Add(subsB.Current, a.GetConfig().length), "");
            }
            return builder.Get();
        }

        // Checks for two assymetric sums:
        // 1) an MVList and an MVCounter
        // 2) an MVMeshedSequence and an MVCounter
        private static MVValueSequence AsymmetricCases(MVValueSequence a, MVValueSequence b)
        {
            // MeshedSequence + MVCounter -> so general it may not optimize sometimes, but practically...
            if (a is MVMeshedSequence && b is MVCounter)
            {
                var ret = CtrMesh(b as MVCounter, a as MVMeshedSequence);
                if (ret != null)
                    return ret;
            }

            // MVList
            // assign each MVCounter its own 
            if (a is MVList)
            {
                var children = (a as MVList).GetSequences();
                var listBuilder = new MVListBuilder();
                ulong startIdx = 0;

                ulong[] bIndices = null;
                var bList = b as MVList;
                if (bList != null)
                {
                    // When b is a list, its start indexes are computed once and reused for every
                    // slice.
                    bIndices = bList.GetSequenceStartIndexes();
                }

                for (int i = 0; i < children.Length; ++i)
                {
                    // Empty children are skipped and add nothing to the running offset.
                    ulong sectionCount = children[i].GetCount();

                    // Continue if I have count, otherwise keep going
                    if (sectionCount > 0)
                    {
                        if (bIndices == null)
                        {
                            // The slice of b that matches each child is added to that child, so
                            // list boundaries are kept.
                            listBuilder.Add(b.Limit(startIdx, sectionCount).Add(children[i]));
                        }
                        else
                        {
                            listBuilder.Add(bList.Limit(startIdx, sectionCount, bIndices).Add(children[i]));
                        }

                        startIdx += sectionCount;
                    }
                }

                return listBuilder.Get();
            }

            return null;
        }

        //if mesh is 1x10000000 and counter is 10000000 at 10000000 step (mvcounter will stop counting)
        private static MVValueSequence CtrMesh(MVCounter a, MVMeshedSequence b)
        {
            var range = b.GetInnerSequence();

            // use constant zero
            MVValue zero = a.GetValue(0).GetZero();

            // The repeats *might* be irregular, but the wraps will be regular.  So, this
            // mod term won't make much sense when applied to a full mesh, but it will accurately
            // wrap the mesh into number-of-repeats divided by number-of-wraps x the larger mesh.
            ulong repeats = ((b.GetCount() - 1) / range.GetCount()) / b.GetCBS() + 1;

            // Inside one pass, position j of the range sits cbs*j steps into the counter.
            MVValueSequence zeroWrapper = new MVCounter(a.GetStartValue(), a.GetStepValue().Multiply(b.GetCBS(), a.GetConfig().length), range.GetCount(), "", a.GetConfig());
            MVValueSequence[] nested = new MVValueSequence[] {
                new MVCounter(zero, a.GetStepValue().Multiply(b.GetCBS() * range.GetCount(), a.GetConfig().length), repeats, "", a.GetConfig()),
                range.Add(zeroWrapper),
                new MVCounter(zero, a.GetStepValue(), b.GetCBS(), "", a.GetConfig())
            };
            // Our Nest now emulates a cut off nest.
            MVValueSequence nest = new MVNest(nested);
            // Optimize the nest, and it will make it very lean.
            nest = MVSequenceOptimizer.Optimize(nest, false);

            // The nest may run past the end, so it is cut to the counter's length.
            return nest.Limit(0, a.GetCount());
        }
    }

    internal class MVInternalUtils_Equality
    {
        public static bool Equals(MVValueSequence seq, object obj)
        {
            // Reference equality is checked first, so a sequence equals itself without a scan.
            if (seq == obj)
            {
                return true;
            }
            MVValueSequence other = obj as MVValueSequence;
            if (other == null)
            {
                return false;
            }
            ulong count0 = seq.GetCount();
            ulong count1 = other.GetCount();
            if (count0 != count1)
            {
                return false;
            }
            // Returning here keeps GetValue(0) from being called on an empty sequence.
            if (count0 == 0)  // Several interface objects don't handle count 0, from seq.GetValue(0)
            {
                return true;  // However, implicit nullness makes them all logically identical
            }
            if (seq.GetConfig().length != other.GetConfig().length)  // value equality
            {
                return false;
            }
            if (seq.GetConfig().format != other.GetConfig().format)  // format (hex/dec) equality
            {
                return false;
            }

            // Counts, bit length and format all match by this point, so only the values decide the
            // result.
            return seq.RangeEquals(0, other, 0, count0);
        }

        // In lieu of a real hash, this will rarely get beyond the quick test of list counts :)
        public static int GetHashCode(MVValueSequence seq)
        {
            ulong count = seq.GetCount();
            // Sequences that compare equal have the same count and first value, so their hash
            // codes agree.
            int result = count.GetHashCode();
            if (count > 0)
                result ^= seq.GetValue(0).GetHashCode();
            return result;
        } 
    }
}
