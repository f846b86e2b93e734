/*
 * Keeps a source sequence, a destination sequence and a table of named additional sequences, and
 * reshapes them with mesh equations so their values line up position by position. Each mesh call
 * parses the equation text into an Equation. DoSrcDestMesh and/or DoAdditionalMesh then wrap the
 * sequences with MVMeshedSequence, and the call stores the results back into the fields. Two
 * derived views, the index view and the port view, are built lazily from the current source and
 * destination and cached. Every mesh call clears that cache so the views are rebuilt from the new
 * sequences. Names in an equation's tail are looked up in the named table, so they must be added
 * before Mesh or MeshAdditional uses them.
 */
using System;
using System.Collections;

namespace MultiValue
{
    public class MVTable
    {
        /// <summary>
        /// Starts with no named sequences and no cached views; src and dest are the sequences every
        /// later mesh call reshapes.
        /// </summary>
        public MVTable(MVValueSequence src, MVValueSequence dest)
        {
            m_src = src;
            m_dest = dest;
            m_srcIndex = null;
            m_destPort = null;
            m_mv = new Hashtable();
        }

        public ICollection GetAdditionalNames()
        {
            return m_mv.Keys;
        }

        public void Add(string name, MVValueSequence mv)
        {
            // Hashtable.Add throws on a name that is already present, while the mesh methods
            // overwrite entries through the indexer.
            m_mv.Add(name, mv);
        }

        public void Remove(string name)
        {
            m_mv.Remove(name);
        }

        public MVValueSequence GetSourceMV()
        {
            return m_src;
        }

        public MVValueSequence GetDestMV()
        {
            return m_dest;
        }

        /// <summary>
        /// Built on the first call by mapping the source's sub-sequences through remapIdx, then
        /// reused until a mesh call clears the cache.
        /// </summary>
        public MVValueSequence GetSrcIndexMV()
        {
            if (m_srcIndex == null)
            {
                m_srcIndex = m_src.RemapSequences(remapIdx);
            }
            return m_srcIndex;
        }

        /// <summary>
        /// Built on the first call by mapping each destination id through remapPort into decimal
        /// 32-bit values, then cached until the next mesh call.
        /// </summary>
        public MVValueSequence GetDestPortMV()
        {
            if (m_destPort == null)
            {
                m_destPort = m_dest.RemapIdToValue(remapPort, new MVConfig(MVValueFormat.kDecimal, 32));
            }
            return m_destPort;
        }

        public MVValueSequence GetMV(string name)
        {
            // Hashtable returns null for an unknown name, and the as cast also gives null for an
            // entry that is not a sequence.
            return m_mv[name] as MVValueSequence;
        }

        /// <summary>
        /// Splits the text at '[' and ']'. The first bracket body holds the source sequence number
        /// after ':'. The text between the two bracket pairs starts with two flag characters ('x'
        /// for full traffic, then 'x' for full route). The second bracket body holds the
        /// destination number, and the tail after the last ']' lists additional meshes.
        /// </summary>
        private Equation ParseEquation(string equation)
        {
            string[] parts = equation.Split(new char[] { '[', ']' });
            // Each number stays -1 when its bracket body has no ':'.
            int sw = -1, dw = -1;
            int colon = parts[1].IndexOf(':');
            if (colon != -1)
            {
                sw = int.Parse(parts[1].Substring(colon + 1));
            }
            colon = parts[3].IndexOf(':');
            if (colon != -1)
            {
                dw = int.Parse(parts[3].Substring(colon + 1));
            }
            Equation eq = new Equation();
            eq.src = m_src;
            eq.dest = m_dest;
            eq.srcSeq = sw;
            // Equal numbers, including both missing, give false, which sends the mesh down the
            // destination-first paths.
            eq.srcBeforeDestOrdering = sw < dw;
            eq.trafficFully = (parts[2][0] == 'x');
            eq.routeFully = (parts[2][1] == 'x');
            // Any other part count leaves no additional meshes; two bracket pairs with an empty
            // tail also end with none, because the loop below never runs.
            if (parts.Length != 5)
            {
                eq.mvs = new Equation.AdditionalMesh[0];
                return eq;
            }

            ArrayList alist = new ArrayList();
            int j = 0;
            // Each tail entry is a mesh character ('=' already meshed, 'x' fully mesh, '+' repeat
            // as needed), then a name, ':' and a sequence number. For example, "=a:1+b:2" yields a
            // as kAlreadyMeshed with seq 1 and b as kRepeatAsNeeded with seq 2.
            while (j < parts[4].Length)
            {
                Equation.AdditionalMesh am = new Equation.AdditionalMesh();
                char mt = parts[4][j++];
                if (mt == '=')
                {
                    am.meshType = Equation.AdditionalMesh.MeshType.kAlreadyMeshed;
                }
                else if (mt == 'x')
                {
                    am.meshType = Equation.AdditionalMesh.MeshType.kFullyMesh;
                }
                else if (mt == '+')
                {
                    am.meshType = Equation.AdditionalMesh.MeshType.kRepeatAsNeeded;
                }

                colon = parts[4].IndexOf(':', j);
                string name = parts[4].Substring(j, colon - j);
                am.name = name;
                am.mv = m_mv[name] as MVValueSequence;

                j = colon + 1;
                // The number runs until the next mesh character or the end of the tail.
                while (j < parts[4].Length && parts[4][j] != 'x'
                    && parts[4][j] != '=' && parts[4][j] != '+')
                {
                    j++;
                }
                am.seq = int.Parse(parts[4].Substring(colon + 1, j - colon - 1));

                alist.Add(am);
            }
            eq.mvs = (Equation.AdditionalMesh[])alist.ToArray(typeof(Equation.AdditionalMesh));
            return eq;
        }

        /// <summary>
        /// Reads the second '.'-separated field of an id as an unsigned number, so "a.7.b" gives 7;
        /// an id without '.' or with a field that does not parse gives 0.
        /// </summary>
        private MVValue remapPort(string id)
        {
            // The limit of three pieces keeps any later dots inside the third piece, where they
            // never affect the result.
            string[] parts = id.Split(new char[] { '.' }, 3);         
            if (parts.Length >= 2)
            {
                try
                {
                    return new MVInt32(uint.Parse(parts[1]));
                }
                catch (Exception)
                {
                }
            }
            return new MVInt32(0);
        }

        /// <summary>
        /// A counter or array is replaced by a new MVCounter built from 0 and 1 with the old count,
        /// id and config, so each sub-sequence keeps its length; any other sequence kind passes
        /// through unchanged.
        /// </summary>
        private MVValueSequence remapIdx(MVValueSequence oldSeq)
        {
            if (oldSeq is MVCounter)
            {
                MVCounter oldSeqCounter = oldSeq as MVCounter;
                return new MVCounter(new MVInt32(0), new MVInt32(1),
                    oldSeqCounter.GetCount(), true,
                    oldSeqCounter.GetId(), oldSeqCounter.GetConfig());
            }
            else if (oldSeq is MVArray)
            {
                MVArray oldSeqArray = oldSeq as MVArray;
                return new MVCounter(new MVInt32(0), new MVInt32(1),
                    oldSeqArray.GetCount(), true,
                    oldSeqArray.GetId(), oldSeqArray.GetConfig());
            }
            return oldSeq;
        }

        /// <summary>
        /// Reshapes only the source and destination; the named sequences in the table are not
        /// touched.
        /// </summary>
        public void MeshSrcDest(string equation)
        {
            Equation eq = ParseEquation(equation);
            DoSrcDestMesh(eq);
            m_src = eq.src;
            m_dest = eq.dest;
            // The cached views were built from the old sequences and are rebuilt on the next
            // request.
            m_srcIndex = null;
            m_destPort = null;
        }

        /// <summary>
        /// Keeps the existing source/destination pairing and only spreads source, destination and
        /// the named sequences over each other in sequence-number order.
        /// </summary>
        public void MeshAdditional(string equation)
        {
            Equation eq = ParseEquation(equation);
            if (eq.mvs.Length > 0)
            {
                DoAdditionalMesh(eq);
            }

            m_src = eq.src;
            m_dest = eq.dest;
            m_srcIndex = null;
            m_destPort = null;

            // Stores the wrapped sequences back under their names; the indexer replaces existing
            // entries instead of throwing like Add.
            foreach (Equation.AdditionalMesh am in eq.mvs)
            {
                m_mv[am.name] = am.mv;
            }
        }

        /// <summary>
        /// Source and destination are meshed first, so the additional step groups sequences against
        /// the already meshed source length.
        /// </summary>
        public void Mesh(string equation)
        {
            Equation eq = ParseEquation(equation);
            DoSrcDestMesh(eq);
            if (eq.mvs.Length > 0)
            {
                DoAdditionalMesh(eq);
            }

            m_src = eq.src;
            m_dest = eq.dest;
            m_srcIndex = null;
            m_destPort = null;

            foreach (Equation.AdditionalMesh am in eq.mvs)
            {
                m_mv[am.name] = am.mv;
            }
        }

        /// <summary>
        /// Parsed form of one equation; src, dest and each entry's mv start as the table's current
        /// sequences and are replaced by the mesh steps.
        /// </summary>
        private class Equation
        {
            // whether src sequence is sorted before the dest sequence
            public bool srcBeforeDestOrdering;

            // whether traffic needs to fully mesh
            public bool trafficFully;
            public bool routeFully;

            public MVValueSequence src;
            public MVValueSequence dest;

            /// <summary>
            /// Sequence number of the source, which orders the source group against the additional
            /// groups.
            /// </summary>
            public int srcSeq;

            public AdditionalMesh[] mvs;

            public class AdditionalMesh
            {
                public enum MeshType
                {
                    kAlreadyMeshed = 0,
                    kFullyMesh,
                    kRepeatAsNeeded
                }

                public string name;
                public MVValueSequence mv;
                public MeshType meshType;
                /// <summary>
                /// Ordering key among groups; only an 'x' entry's number places a new group.
                /// </summary>
                public int seq;
            }

            public Equation()
            {
            }
        }

        /// <summary>
        /// Sequences that mesh together as one unit. A null entry in am stands for the source and
        /// destination pair, and selfCount is the group's length. cbs and repeat end up as the
        /// products of the lengths of the groups ordered after and before this one.
        /// </summary>
        private class MeshingGroup
        {
            public MeshingGroup()
            {
                am = new ArrayList();
                needsIncrease = false;
            }
            public ArrayList am;
            public ulong selfCount;
            public int seq;
            public ulong cbs;
            public ulong repeat;
            public bool needsIncrease;
        }

        private void DoAdditionalMesh(Equation eq)
        {
            // preprocess MVs all with seq information
            // build MeshGroups for meshing together
            // meshing goes from lowest sequence number to highest
            
            ArrayList meshingGroups = new ArrayList();

            // The first group always holds the source/destination pair, marked by null, at the
            // source's sequence number.
            MeshingGroup current = new MeshingGroup();
            current.am.Add(null);
            current.selfCount = eq.src.GetCount();
            current.seq = eq.srcSeq;
            current.cbs = 1;
            current.repeat = 1;
            meshingGroups.Add(current);

            for (int i = 0; i < eq.mvs.Length; i++)
            {
                // An '=' entry joins the current group and must match its length exactly,
                // including any length already raised by a '+' entry.
                if (eq.mvs[i].meshType == Equation.AdditionalMesh.MeshType.kAlreadyMeshed)
                {
                    if (eq.mvs[i].mv.GetCount() != current.selfCount)
                    {
                        throw new Exception("Invalid equation: already meshed MV size mismatch");
                    }
                    current.am.Add(eq.mvs[i]);
                }
                else if (eq.mvs[i].meshType == Equation.AdditionalMesh.MeshType.kRepeatAsNeeded)
                {
                    // A '+' entry also joins the current group. A length mismatch marks the group
                    // for stretching, and the group length becomes its longest member, so a source
                    // of 4 and a '+' entry of 6 give 6.
                    if (eq.mvs[i].mv.GetCount() != current.selfCount)
                    {
                        current.needsIncrease = true;
                    }
                    if (eq.mvs[i].mv.GetCount() > current.selfCount)
                    {
                        current.selfCount = eq.mvs[i].mv.GetCount();
                    }
                    current.am.Add(eq.mvs[i]);
                }
                else
                {
                    // An 'x' entry starts a new group, so the '=' and '+' entries that follow
                    // attach to it.
                    current = new MeshingGroup();
                    current.am.Add(eq.mvs[i]);
                    current.selfCount = eq.mvs[i].mv.GetCount();
                    current.seq = eq.mvs[i].seq;
                    current.cbs = 1;
                    current.repeat = 1;
                    meshingGroups.Add(current);
                }
            }

            foreach (MeshingGroup mg in meshingGroups)
            {
                // Each member shorter than the group length is wrapped up to that length; for the
                // null entry, source and destination are both wrapped to the same length.
                if (mg.needsIncrease)
                {
                    foreach (Equation.AdditionalMesh am in mg.am)
                    {
                        ulong tempCount;
                        if (am == null)
                        {
                            tempCount = eq.src.GetCount();
                        }
                        else
                        {
                            tempCount = am.mv.GetCount();
                        }

                        if (tempCount < mg.selfCount)
                        {
                            if (am == null)
                            {
                                eq.src = new MVMeshedSequence(eq.src, 1, mg.selfCount);
                                eq.dest = new MVMeshedSequence(eq.dest, 1, mg.selfCount);
                            }
                            else
                            {
                                am.mv = new MVMeshedSequence(am.mv, 1, mg.selfCount);
                            }
                        }
                    }
                }
            }

            // Sorts the groups by ascending seq with a pairwise exchange.
            MeshingGroup[] mgs = (MeshingGroup[])meshingGroups.ToArray(typeof(MeshingGroup));
            for (int i = 0; i < mgs.Length; i++)
            {
                for (int j = i + 1; j < mgs.Length; j++)
                {
                    if (mgs[i].seq > mgs[j].seq)
                    {
                        MeshingGroup temp = mgs[i];
                        mgs[i] = mgs[j];
                        mgs[j] = temp;
                    }
                }
            }
            // cbs multiplies the lengths of all later groups and repeat those of all earlier ones.
            // With lengths 2, 3 and 4 in order, cbs is 12, 4, 1 and repeat is 1, 2, 6, so each
            // group's length times cbs times repeat is 24.
            for (int i = 0; i < mgs.Length; i++)
            {
                for (int j = i + 1; j < mgs.Length; j++)
                {
                    mgs[i].cbs *= mgs[j].selfCount;
                }
                for (int j = 0; j < i; j++)
                {
                    mgs[i].repeat *= mgs[j].selfCount;
                }
            }

            // Every member of a group, source and destination included, is full-meshed with the
            // same cbs and repeat, so members of one group stay aligned with each other.
            for (int i = 0; i < mgs.Length; i++)
            {
                foreach (Equation.AdditionalMesh am in mgs[i].am)
                {
                    if (am == null)
                    {
                        eq.src = MVMeshedSequence.AddFullMesh(
                            eq.src, mgs[i].cbs, mgs[i].repeat);
                        eq.dest = MVMeshedSequence.AddFullMesh(
                            eq.dest, mgs[i].cbs, mgs[i].repeat);
                    }
                    else
                    {
                        am.mv = MVMeshedSequence.AddFullMesh(am.mv, mgs[i].cbs, mgs[i].repeat);
                    }
                }
            }

        }

        /// <summary>
        /// Chooses the pairing from the two flags. Full traffic plus full route meshes the whole
        /// sequences against each other. Every other case treats source and destination as lists of
        /// sub-sequences and rebuilds them pair by pair into new lists.
        /// </summary>
        private void DoSrcDestMesh(Equation eq)
        {
            if (eq.trafficFully && eq.routeFully)
            {
                if (eq.srcBeforeDestOrdering)
                {
                    // The side ordered first is passed as first, so it receives the other side's
                    // length as its cbs, the same convention DoAdditionalMesh uses.
                    DoFullyFully(ref eq.src, ref eq.dest);
                }
                else
                {
                    DoFullyFully(ref eq.dest, ref eq.src);
                }
                return;
            }

            // The list paths read the table's fields, which ParseEquation copied into eq; both
            // must be MVList, since as yields null otherwise.
            MVList src = m_src as MVList;

            MVList dest = m_dest as MVList;

            MVListBuilder newSrc = new MVListBuilder();
            MVListBuilder newDest = new MVListBuilder();

            if (eq.trafficFully && !eq.routeFully)
            {
                if (!eq.srcBeforeDestOrdering)
                {
                    throw new Exception("Fully-One mesh is not supported for destBeforeSource ordering");
                }
                // The first sub-sequence's length is the reference, and min and max move only when
                // another length differs from it.
                ulong normalSrcCount = src.GetSequence(0).GetCount();
                ulong normalDestCount = dest.GetSequence(0).GetCount();
                ulong minSrcCount = normalSrcCount;
                ulong maxSrcCount = normalSrcCount;
                ulong minDestCount = normalDestCount;
                ulong maxDestCount = normalDestCount;
                bool allSrcHasNormalCount = true;
                bool allDestHasNormalCount = true;
                foreach (MVValueSequence seq in src.EnumerateSequences())
                {
                    ulong count = seq.GetCount();
                    if (count != normalSrcCount)
                    {
                        allSrcHasNormalCount = false;
                        if (count < minSrcCount)
                        {
                            minSrcCount = count;
                        }
                        if (count > maxSrcCount)
                        {
                            maxSrcCount = count;
                        }
                    }
                }

                foreach (MVValueSequence seq in dest.EnumerateSequences())
                {
                    ulong count = seq.GetCount();
                    if (count != normalDestCount)
                    {
                        allDestHasNormalCount = false;
                        if (count < minDestCount)
                        {
                            minDestCount = count;
                        }
                        if (count > maxDestCount)
                        {
                            maxDestCount = count;
                        }
                    }
                }

                // When no source sub-sequence is shorter than the longest destination one, each
                // source sub-sequence is repeated once per destination sub-sequence.
                if (minSrcCount >= maxDestCount)
                {
                    foreach (MVValueSequence seq in src.EnumerateSequences())
                    {
                        newSrc.Add(MVMeshedSequence.AddRepeat(
                            seq, (ulong)dest.GetSequenceCount()));
                    }
                }
                else if (allDestHasNormalCount)
                {
                    // All destination lengths agree here, so a shorter source sub-sequence is
                    // first stretched one-to-one to that length, then repeated.
                    foreach (MVValueSequence seq in src.EnumerateSequences())
                    {
                        MVValueSequence realSeq = seq;
                        if (seq.GetCount() < normalDestCount)
                        {
                            realSeq = MVMeshedSequence.AddOTOMesh(seq, normalDestCount);
                        }
                        newSrc.Add(MVMeshedSequence.AddRepeat(
                            realSeq, (ulong)dest.GetSequenceCount()));
                    }
                }
                else
                {
                    // With mixed lengths, each source sub-sequence is stretched against every
                    // destination sub-sequence in turn, and only the source side is kept.
                    foreach (MVValueSequence seqA in src.EnumerateSequences())
                    {
                        foreach (MVValueSequence seqB in dest.EnumerateSequences())
                        {
                            DoRouteOTO(seqA, seqB, newSrc, null);
                        }
                    }
                }
                // The destination side mirrors the source side but repeats the whole destination
                // list once per source sub-sequence rather than repeating each sub-sequence.
                if (minDestCount >= maxSrcCount)
                {
                    newDest.Add(MVMeshedSequence.AddRepeat(
                        dest, (ulong)src.GetSequenceCount()));
                }
                else if (allSrcHasNormalCount)
                {
                    // Stretched sub-sequences are collected into one sequence first so that the
                    // whole list can be repeated.
                    MVListBuilder tempDest = new MVListBuilder();
                    foreach (MVValueSequence seq in dest.EnumerateSequences())
                    {
                        MVValueSequence realSeq = seq;
                        if (seq.GetCount() < normalSrcCount)
                        {
                            realSeq = MVMeshedSequence.AddOTOMesh(seq, normalSrcCount);
                        }
                        tempDest.Add(realSeq);
                    }
                    newDest.Add(MVMeshedSequence.AddRepeat(
                        tempDest.GetSingle(), (ulong)src.GetSequenceCount()));
                }
                else
                {
                    foreach (MVValueSequence seqA in src.EnumerateSequences())
                    {
                        foreach (MVValueSequence seqB in dest.EnumerateSequences())
                        {
                            DoRouteOTO(seqA, seqB, null, newDest);
                        }
                    }
                }
            }
            else if (!eq.trafficFully && eq.routeFully)
            {
                // one to one mesh, the shortest sequence follows the longest
                OneToOneWalker w = new OneToOneWalker(src.GetSequenceCount(), dest.GetSequenceCount(),
                    eq.srcBeforeDestOrdering);
                while (w.MoveNext())
                {
                    MVValueSequence srcSeq = src.GetSequence(w.GetSrcIdx());
                    MVValueSequence destSeq = dest.GetSequence(w.GetDestIdx());
                    // In each walker pair, the side ordered first gets the other side's length as
                    // its cbs, and the other side gets the first side's length as its repeat.
                    if (eq.srcBeforeDestOrdering)
                    {
                        // The source length is saved because srcSeq is replaced before destSeq
                        // needs it.
                        ulong temp = srcSeq.GetCount();
                        srcSeq = MVMeshedSequence.AddFullMesh(srcSeq, destSeq.GetCount(), 1);
                        destSeq = MVMeshedSequence.AddFullMesh(destSeq, 1, temp);
                    }
                    else
                    {
                        ulong temp = srcSeq.GetCount();
                        srcSeq = MVMeshedSequence.AddFullMesh(srcSeq, 1, destSeq.GetCount());
                        destSeq = MVMeshedSequence.AddFullMesh(destSeq, temp, 1);
                    }
                    newSrc.Add(srcSeq);
                    newDest.Add(destSeq);
                }
            }
            else
            {
                // With neither flag set, each walker pair is stretched one-to-one to the longer of
                // its two lengths.
                OneToOneWalker w = new OneToOneWalker(src.GetSequenceCount(), dest.GetSequenceCount(),
                    eq.srcBeforeDestOrdering);
                while (w.MoveNext())
                {
                    MVValueSequence srcSeq = src.GetSequence(w.GetSrcIdx());
                    MVValueSequence destSeq = dest.GetSequence(w.GetDestIdx());
                    DoRouteOTO(srcSeq, destSeq, newSrc, newDest);
                }
            }

            // GetSingle turns each set of collected sub-sequences into the new source and
            // destination.
            eq.src = newSrc.GetSingle();
            eq.dest = newDest.GetSingle();
        }

        /// <summary>
        /// second's length is read before second is replaced, and first's length is still the
        /// original when second is built. For example, lengths 3 and 4 give first
        /// AddFullMesh(first, 4, 1) and second AddFullMesh(second, 1, 3).
        /// </summary>
        private void DoFullyFully(ref MVValueSequence first, ref MVValueSequence second)
        {
            ulong temp = second.GetCount();
            second = MVMeshedSequence.AddFullMesh(second, 1, first.GetCount());
            first = MVMeshedSequence.AddFullMesh(first, temp, 1);
        }

        /// <summary>
        /// Stretches both to the longer length, so 3 and 5 both become 5. A null builder skips that
        /// side, which lets the Fully-One paths build one side at a time.
        /// </summary>
        private void DoRouteOTO(MVValueSequence srcSeq, MVValueSequence destSeq,
            MVListBuilder newSrc, MVListBuilder newDest)
        {
            ulong srcCount = srcSeq.GetCount();
            ulong destCount = destSeq.GetCount();
            ulong combinedCount = srcCount;
            if (combinedCount < destCount)
            {
                combinedCount = destCount;
            }
            if (newSrc != null)
            {
                newSrc.Add(MVMeshedSequence.AddOTOMesh(srcSeq, combinedCount));
            }
            if (newDest != null)
            {
                newDest.Add(MVMeshedSequence.AddOTOMesh(destSeq, combinedCount));
            }
        }

        /// <summary>
        /// Yields index pairs into the source and destination lists, one step per element of the
        /// longer list, so each index of the longer list appears exactly once.
        /// </summary>
        private class OneToOneWalker
        {
            private int remaining;
            private int srcIdx;
            private int destIdx;
            private int srcCount;
            private int destCount;

            private int innerRemaining;
            private int srcInnerInc;
            private int destInnerInc;

            private int innerBase;
            private int innerBonus;

            public OneToOneWalker(int srcListSize, int destListSize, bool srcBeforeDest)
            {
                srcCount = srcListSize;
                destCount = destListSize;

                remaining = srcListSize;
                if (remaining < destListSize)
                {
                    remaining = destListSize;
                }

                // Starting at -1 makes both modes land on index 0 at the first MoveNext.
                srcIdx = -1;
                destIdx = -1;

                // Cyclic mode applies to equal sizes or when the longer list is ordered first.
                // Step i gives i modulo each size, so the shorter list wraps; sizes 2 and 3 give
                // (0,0), (1,1), (0,2).
                if ((srcBeforeDest == (srcListSize > destListSize))
                    || (srcListSize == destListSize))
                {
                    innerRemaining = remaining;
                    srcInnerInc = 1;
                    destInnerInc = 1;
                }
                else
                {
                    // Block mode applies when the shorter list is ordered first. Each shorter
                    // index holds for a run of base steps, with the first bonus runs one step
                    // longer, while the longer index advances by the shorter size. For example,
                    // src 2 and dest 5 give (0,0), (0,2), (0,4), (1,1), (1,3).
                    if (srcListSize < destListSize)
                    {
                        // src is shorter
                        srcInnerInc = 0;
                        destInnerInc = srcListSize;
                        innerBase = destListSize / srcListSize;
                        innerBonus = destListSize % srcListSize;
                    }
                    else
                    {
                        // src is longer
                        srcInnerInc = destListSize;
                        destInnerInc = 0;
                        innerBase = srcListSize / destListSize;
                        innerBonus = srcListSize % destListSize;
                    }
                    innerRemaining = 0;
                }
            }

            public bool MoveNext()
            {
                if (remaining == 0)
                {
                    return false;
                }
                if (innerRemaining > 0)
                {
                    srcIdx = (srcIdx + srcInnerInc) % srcCount;
                    destIdx = (destIdx + destInnerInc) % destCount;
                    --innerRemaining;
                }
                else
                {
                    if (srcCount < destCount)
                    {
                        ++srcIdx;
                        destIdx = srcIdx;
                    }
                    else
                    {
                        ++destIdx;
                        srcIdx = destIdx;
                    }
                    // A new run starts here; innerRemaining counts the steps after this one, so it
                    // is base minus one, or base while bonus runs remain.
                    innerRemaining = innerBase;
                    if (innerBonus == 0)
                    {
                        --innerRemaining;
                    }
                    else
                    {
                        --innerBonus;
                    }
                }
                --remaining;
                return true;
            }

            public int GetSrcIdx()
            {
                return srcIdx;
            }

            public int GetDestIdx()
            {
                return destIdx;
            }
        }

        private MVValueSequence m_src;
        private MVValueSequence m_dest;
        /// <summary>
        /// Caches for GetSrcIndexMV and GetDestPortMV; null means the view has not been built for
        /// the current sequences.
        /// </summary>
        private MVValueSequence m_srcIndex;
        private MVValueSequence m_destPort;
        /// <summary>
        /// Named sequences; Mesh and MeshAdditional replace the entries they touch with the meshed
        /// versions.
        /// </summary>
        private Hashtable m_mv;
    }
}
