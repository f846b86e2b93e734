using System;
using System.Collections.Generic;

namespace MultiValue
{
	// This class is responsible for optimizing MVSequences.

	public class MVSequenceOptimizer
	{
		private MVSequenceOptimizer()
		{
		}

        public static MVValueSequence Optimize(MVValueSequence seq)
        {
            // Default: remove symmetry, and do not build three-level nests.
            return MVSequenceOptimizer.Optimize(seq, true, false);
        }

        public static MVValueSequence Optimize(MVValueSequence seq, bool wantSymmetry)
        {
            return MVSequenceOptimizer.Optimize(seq, wantSymmetry, false);
        }

		/// <summary>
		/// Runs the passes in a fixed order. Meshed constants become counters first so the list
		/// pass can merge them. The list pass creates nests, which the nest pass then flattens and
		/// folds. Symmetry removal runs last, on normalized input. Random sequences are returned
		/// without change.
		/// </summary>
		public static MVValueSequence Optimize(MVValueSequence seq, bool wantSymmetry, bool wantThreeLevelNests)
		{
            // Jsyk, the debugger doesn't seem to be able to break on 'this =' or return statements,
            // only break statements. So if you want to trace through the optimizations for some
            // type of sequence, it can be convenient to just put some break statements in here.

            seq = seq.NormalizeSequence();

            // Random sequences cannot be optimized: they would need to forward to the internal
            // sequence of GenerateValues(), which is very fragile. In order to know if this is
            // the right thing to do, we would need to add an optimization signature to the
            // sequence. And that would be hard, because we can't put extra fields in the
            // sequence -- the object size of sequences results in our total data set fitting
            // or not.
            if (seq is MVRandom  ||  seq is MVRandomNoDups)
            {
                return seq;
            }

			// RemapSequences applies each pass throughout the sequence tree; each callback returns
			// its argument when it does not apply.
			seq = seq.RemapSequences(MVSequenceOptimizer.optimizeMeshConst);

			if (wantThreeLevelNests) {
				seq = seq.RemapSequences (MVSequenceOptimizer.optimizeListsWantThreeLevelNests);
			} else {
				seq = seq.RemapSequences (MVSequenceOptimizer.optimizeListsNormal);
			}

			seq = seq.RemapSequences(MVSequenceOptimizer.optimizeNests);

            // Normalizes again because the passes above build new wrappers and nests.
            seq = seq.NormalizeSequence();

            // Removing symmetries is pretty important, but it turns out not to be invisible
            // in the profiler. Some of the optimizations above are a lot cheaper, but they don't
            // do as good of a job, leaving a longer repeating sequence. We currently have an
            // option to enable this because it was something that the C++ side didn't want
            // to grapple with.

            if (wantSymmetry)
            {
                seq = MVSequenceOptimizer.RemoveSymmetry(seq);
                seq = seq.NormalizeSequence();
            }

            return seq;
		}

        // This merges two sequences and optimizes the result. The result is usually
        // the same as the following expression:
        //
        //   MVSequenceOptimizer.Optimize(new MVList(seq1, seq2));
        //
        // HOWEVER: any Ids in seq2 are forbidden from "mixing" with any ids in
        // seq1 -- they cannot be merged into one block with respect to those ids.
        // This is because the client will need to create an MVIdMap to
        // remap each of seq1 and seq2 into a new, distinct id space.
        // If there are no shared ids between seq1 and seq2, the needsIdMap
        // boolean will be set to false, indicating that no mapping is necessary.
        // Otherwise the flag is set to true.

        public static MVValueSequence OptimizeAppend(MVValueSequence seq1, MVValueSequence seq2, out bool needsIdMap)
        {
            return OptimizeAppend(seq1, seq2, false, out needsIdMap);
        }
		
		// Given two counters that are about to be merged, compute a new step value
		// that will allow merging. Returns null if not possible. Functions are
		// specialized for 32, 64, and 128 bits to avoid boxing.

		static MVValue CalcMergableCounterDistance32(MVCounter c1, MVCounter c2, int bits)
		{
			uint oldStep;

			// The "oldStep" out value is c1's last value, not a step. It falls back to the general
			// path when the start value is not an MVInt32.
			if (!Ctr32GetValueUnTrimmed(c1, c1.GetCount() - 1, bits, out oldStep)) {
				return CalcMergableCounterDistanceStd(c1, c2, bits);
			}

			MVInt32 c2Val = c2.GetStartValue() as MVInt32;
			uint newStep = c2Val.GetAsUInt() - oldStep;
			
            // The untrimmed arithmetic wraps at 32 bits. Masking reduces the difference to the
            // configured width so it compares equal to stored steps.
            if (bits < 32) {
                newStep &= (1U << bits) - 1U;
			}

            if (c1.GetCount() == 1 || (c1.GetStepValue() as MVInt32).GetAsUInt() == newStep) {
            	if (c2.GetCount() == 1 || (c2.GetStepValue() as MVInt32).GetAsUInt() == newStep) {
					return new MVInt32(newStep);
				}
            }
			return null;
		}

		/// <summary>
		/// Same as the 32-bit version, using 64-bit wrapping and masking.
		/// </summary>
		static MVValue CalcMergableCounterDistance64(MVCounter c1, MVCounter c2, int bits)
		{
			ulong oldStep;

			if (!Ctr64GetValueUnTrimmed(c1, c1.GetCount() - 1, bits, out oldStep)) {
				return CalcMergableCounterDistanceStd(c1, c2, bits);
			}

			MVInt64 c2Val = c2.GetStartValue() as MVInt64;
			ulong newStep = c2Val.GetAsULong() - oldStep;
			
            if (bits < 64) {
                newStep &= (1UL << bits) - 1UL;
			}

            if (c1.GetCount() == 1 || (c1.GetStepValue() as MVInt64).GetAsULong() == newStep) {
            	if (c2.GetCount() == 1 || (c2.GetStepValue() as MVInt64).GetAsULong() == newStep) {
					return new MVInt64(newStep);
				}
            }
			return null;
		}

		/// <summary>
		/// Same as the 32-bit version, using uint128 wrapping and masking.
		/// </summary>
		static MVValue CalcMergableCounterDistance128(MVCounter c1, MVCounter c2, int bits)
		{
			uint128 oldStep;

			if (!Ctr128GetValueUnTrimmed(c1, c1.GetCount() - 1, bits, out oldStep)) {
				return CalcMergableCounterDistanceStd(c1, c2, bits);
			}

			MVInt128 c2Val = c2.GetStartValue() as MVInt128;
			uint128 newStep = c2Val.GetAsUint128() - oldStep;
			
            if (bits < 128) {
                newStep &= (uint128.One << bits) - uint128.One;
			}

            if (c1.GetCount() == 1 || (c1.GetStepValue() as MVInt128).GetAsUint128() == newStep) {
            	if (c2.GetCount() == 1 || (c2.GetStepValue() as MVInt128).GetAsUint128() == newStep) {
					return new MVInt128(newStep);
				}
            }
			return null;
		}
		
		/// <summary>
		/// General path for any width or a non-integer representation. Subtract and Equals take
		/// care of width handling.
		/// </summary>
		static MVValue CalcMergableCounterDistanceStd(MVCounter c1, MVCounter c2, int bits)
		{
			MVValue newStep = c2.GetStartValue().Subtract(c1.GetValue(c1.GetCount() - 1), bits);
			
            if (c1.GetCount() == 1 || c1.GetStepValue().Equals(newStep)) {
            	if (c2.GetCount() == 1 || c2.GetStepValue().Equals(newStep)) {
					return newStep;
				}
            }
			return null;
		}


		/// <summary>
		/// Picks the fixed-width version by the config bit length, falling back to the general
		/// MVValue arithmetic above 128 bits.
		/// </summary>
		static MVValue CalcMergableCounterDistance(MVCounter c1, MVCounter c2)
		{
			int bits = c1.GetConfig().length;
			
			if (bits <= 32) {
				return CalcMergableCounterDistance32(c1, c2, bits);
			}
			
			if (bits <= 64) {
				return CalcMergableCounterDistance64(c1, c2, bits);
			}
			
			if (bits <= 128) {
				return CalcMergableCounterDistance128(c1, c2, bits);
			}
			
			return CalcMergableCounterDistanceStd(c1, c2, bits);
		}

		
		// The IsMergable functions work alike CalcMergableDistance, they special case
		// 32, 64, and 128 bit versions of the same type of code to run faster.
		// 
		
		static bool Ctr32GetValueUnTrimmed(MVCounter ctr, ulong idx, int bits, out uint val)
		{
			MVInt32 startVal = ctr.GetStartValue() as MVInt32;
			if (startVal == null) {
				val = 0;
				return false;
			}
			
			MVInt32 stepVal = ctr.GetStepValue() as MVInt32;
			val = startVal.GetAsUInt() + stepVal.GetAsUInt() * (uint)idx;

			return true;
		}

		static bool Ctr64GetValueUnTrimmed(MVCounter ctr, ulong idx, int bits, out ulong val)
		{
			MVInt64 startVal = ctr.GetStartValue() as MVInt64;
			if (startVal == null) {
				val = 0;
				return false;
			}
			
			MVInt64 stepVal = ctr.GetStepValue() as MVInt64;
			val = startVal.GetAsULong() + stepVal.GetAsULong() * idx;
			
			return true;
		}

		static bool Ctr128GetValueUnTrimmed(MVCounter ctr, ulong idx, int bits, out uint128 val)
		{
			MVInt128 startVal = ctr.GetStartValue() as MVInt128;
			if (startVal == null) {
				val = uint128.Zero;
				return false;
			}
			
			MVInt128 stepVal = ctr.GetStepValue() as MVInt128;
			val = startVal.GetAsUint128() + stepVal.GetAsUint128() * idx;
			
			return true;
		}
		
		/// <summary>
		/// True when the value one past c1's end, reduced to the width, equals c2's start, meaning
		/// c2 continues c1 with c1's step. Example: start 0, step 3, count 2 gives 6. The index
		/// passed is the count itself, not count - 1.
		/// </summary>
		static bool IsMergable32(MVCounter c1, MVCounter c2, int bits)
		{
			uint c1Val;
			
			if (!Ctr32GetValueUnTrimmed(c1, c1.GetCount(), bits, out c1Val)) {
				return IsMergableStd(c1, c2, bits);
			}
			
            if (bits < 32) {
                c1Val &= (1U << bits) - 1U;
			}

			return c1Val == (c2.GetStartValue() as MVInt32).GetAsUInt();
		}

		static bool IsMergable64(MVCounter c1, MVCounter c2, int bits)
		{
			ulong c1Val;
			
			if (!Ctr64GetValueUnTrimmed(c1, c1.GetCount(), bits, out c1Val)) {
				return IsMergableStd(c1, c2, bits);
			}
			
            if (bits < 64) {
                c1Val &= (1UL << bits) - 1UL;
			}

			return c1Val == (c2.GetStartValue() as MVInt64).GetAsULong();
		}

		static bool IsMergable128(MVCounter c1, MVCounter c2, int bits)
		{
			uint128 c1Val;
			
			if (!Ctr128GetValueUnTrimmed(c1, c1.GetCount(), bits, out c1Val)) {
				return IsMergableStd(c1, c2, bits);
			}
			
            if (bits < 128) {
                c1Val &= (uint128.One << bits) - uint128.One;
			}

			return c1Val == (c2.GetStartValue() as MVInt128).GetAsUint128();
		}
		
		/// <summary>
		/// General form: the last value of c1 plus its step, compared with c2's start.
		/// </summary>
		static bool IsMergableStd(MVCounter c1, MVCounter c2, int bits)
		{
			return c1.GetValue(c1.GetCount() - 1).Add(c1.GetStepValue(), bits).Equals(c2.GetStartValue());
		}
		
		static bool IsMergable(MVCounter c1, MVCounter c2)
		{
			int bits = c1.GetConfig().length;
			
			if (bits <= 32) {
				return IsMergable32(c1, c2, bits);
			}
			
			if (bits <= 64) {
				return IsMergable64(c1, c2, bits);
			}
			
			if (bits <= 128) {
				return IsMergable128(c1, c2, bits);
			}
			
			return IsMergableStd(c1, c2, bits);
		}

		/// <summary>
		/// Returns the merged sequence, or null when seq1 and seq2 cannot be combined, in which
		/// case callers keep them as separate list entries. needsIdMap is set whenever the two
		/// inputs carry different ids inside the merged result.
		/// </summary>
		public static MVValueSequence OptimizeAppend(MVValueSequence seq1, MVValueSequence seq2, bool wantThreeLevelNests, out bool needsIdMap)
		{
			// There are a few properties that we need to verify for sequences we append.
			// The config must be the same and so must the type. Grouping the same
			// types of sequences together is simpler and ensures that we're compatible
			// with any enhancements that may get implemented later on.
			// 
			// Finally, we do not want to merge two sequences that will use ids from
			// the same traffic id space -- and so the following code will explicitly
			// set the needsIdMap, which forces the user to remap sequences to unique
			// id spaces.
			
			needsIdMap = false;

			MVArray seqA1 = seq1 as MVArray;
			MVArray seqA2 = seq2 as MVArray;
			
			if (seqA1 != null  &&  seqA2 != null) {
				// Only the first id of each array is compared.
				if (seqA1.GetId(0) != seqA2.GetId(0)) {
					// Each array should be an independent block of data with its
					// own unique id space.
					needsIdMap = true;
				}
				
				MVArrayBuilder builder = new MVArrayBuilder(seqA1.GetId(), seqA1.GetConfig());
				
				builder.SetCapacity(seqA1.GetCount() + seqA2.GetCount());
				builder.Add(seqA1);
				builder.Add(seqA2);
				
				return builder.Get();
			}
			
			MVCounter seqC1 = seq1 as MVCounter;
			MVCounter seqC2 = seq2 as MVCounter;
			
			if (seqC1 != null  &&  seqC2 != null) {
				// If the start values are directly mergable, great.
				// This is true for things like Counter(Const(0), 3) and Counter(Const(6), 6).

				// When either step value is const, we need to figure out a new
				// step value that can join the two counters. We'll do this by trying
				// to figure out how to make them joinable; a matching step value is
				// required to do that.

				if (seqC1.GetStartValue().GetValueType() == MVValueType.kNormal  &&  seqC2.GetStartValue().GetValueType() == MVValueType.kNormal) {
					MVValue newStep = CalcMergableCounterDistance(seqC1, seqC2);
					
					if (newStep != null) {
						if (seqC1.GetId(0) != seqC2.GetId(0)) {
							// Each counter should be an independent block of data 
							// with its own unique id space.
							needsIdMap = true;
						}

						MVCounter newCounter = new MVCounter(
							seqC1.GetStartValue(),
							newStep,
							seqC1.GetCount() + seqC2.GetCount(),
							seqC1.GetId(0),
							seqC1.GetConfig());
						return newCounter;
					}
				} else if (seqC1.GetStartValue().Equals(seqC2.GetStartValue())) {
					if (seqC1.GetId(0) != seqC2.GetId(0)) {
						// Each counter should be an independent block of data with
						// its own unique id space.
						needsIdMap = true;
					}

					MVCounter newCounter = new MVCounter(
						seqC1.GetStartValue(),
						seqC1.GetStepValue(),
						seqC1.GetCount() + seqC2.GetCount(),
						seqC1.GetId(0),
						seqC1.GetConfig());
					return newCounter;
				}

				// Two differently blocked counters that have matching step values
				// can be promoted to a nested sequences. This is good because
				// it can allow these to be merged with other sequences later.
				
				if (seqC1.GetStepValue().Equals(seqC2.GetStepValue())) {
					// The big case is where start value for the two counters are
					// mergable.
					
					if (IsMergable(seqC1, seqC2)) {
						if (seqC1.GetId(0) != seqC2.GetId(0)) {
							// Each counter should be an independent block of data with
							// its own unique id space.
							needsIdMap = true;
						}

						MVCounter newCounter = new MVCounter(
							seqC1.GetStartValue(),
							seqC1.GetStepValue(),
							seqC1.GetCount() + seqC2.GetCount(),
							seqC1.GetId(0),
							seqC1.GetConfig());
						return newCounter;
					}

					
					// We check to see if counters have the same length. We continue
					// to check the start value and determine if a a third-level
					// nest is appropriate. A third level nest is attempted if the
					// delta between counters (when a delta is needed) is equal to
					// the length of one counter (i.e. the application to a nest).
					
					if (seqC1.GetCount() == seqC2.GetCount()) {
						// Build a shared delta part of the nest...
						
						MVCounter delta = new MVCounter(
							seqC1.GetStartValue(),
							seqC2.GetStartValue().Subtract(seqC1.GetStartValue(), seqC1.GetConfig().length),
							2,
							true,
							seqC1.GetId(),
							seqC1.GetConfig());
						
                        MVValue newStepVal = seqC1.GetStartValue().GetZero();

						// Build a shared seed part of the nest...
						
						MVCounter seed = new MVCounter(
                            newStepVal,
							seqC1.GetStepValue(),
							seqC1.GetCount(),
							seqC1.GetId(),
							seqC1.GetConfig());

						// Join the two ...
						
						MVNest nest;

                        if (seqC1.GetId() == seqC2.GetId()) {
                            // An empty id means no id source (-1). Otherwise the ids come from the
                            // delta part at index 0.
                            int idsFrom = (seqC1.GetId() != "") ? 0 : -1;

                            nest = new MVNest(new MVValueSequence[] { delta, seed }, idsFrom);
						} else {
							nest = new MVNest(new MVValueSequence[] { delta, seed });
							needsIdMap = true;
						}
						
						return nest;
					}
				}
				
				// the general case for AppendOptimize requires a third nest level.
				// which we are not promoting by default.				
			}

			
			MVNest seqN1 = seq1 as MVNest;
			MVCounter seqN1C2 = seq2 as MVCounter;
			
			if (seqN1 != null  &&  seqN1C2 != null) {
				MVValueSequence[] seqs = seqN1.GetSequences();
				
				if (seqs.Length == 2) {
					MVCounter sub1 = seqs[0] as MVCounter;
					MVCounter sub2 = seqs[1] as MVCounter;

					// Extends an existing Nest(outer, seed) by one more copy. seq2 must have the
					// same length and step as the seed, and must start exactly where outer's next
					// value would be. Then outer's count grows by one.
					if (sub1 != null  &&  sub2 != null  &&
							sub2.GetStartValue().IsZero() &&
							sub2.GetStepValue().Equals(seqN1C2.GetStepValue()) &&
							sub2.GetCount() == seqN1C2.GetCount() &&
							sub1.GetValue(sub1.GetCount() - 1).Add(sub1.GetStepValue(), sub1.GetConfig().length).Equals(seqN1C2.GetStartValue())) {
						sub1 = new MVCounter(
							sub1.GetStartValue(),
							sub1.GetStepValue(),
							sub1.GetCount() + 1,
							true,
							sub1.GetId(),
							sub1.GetConfig());

						MVNest nest;

						// The ids can stay shared only when all three pieces carry seq2's id.
						// Otherwise the nest gets no id source and the caller has to remap.
						if (sub1.GetId() == seqN1C2.GetId() && sub2.GetId() == seqN1C2.GetId()) {
                            int seqN1C2IdsFrom = seqN1C2.GetId() != "" ? 0 : -1;
							nest = new MVNest(new MVValueSequence[] { sub1, sub2 }, seqN1C2IdsFrom);
						} else {
							nest = new MVNest(new MVValueSequence[] { sub1, sub2 });
							needsIdMap = true;
						}
						return nest;
					}
				}
			}

            // A third level is not promoted by default, it will only happen if requested, because there
            // are a lot of circumstances where two of these can be combined, but that hurts profiling.

            if (wantThreeLevelNests && seq1 is MVNest && seq2 is MVNest)
            {
                MVNest seq1Nest = seq1 as MVNest;
                MVNest seq2Nest = seq2 as MVNest;
                MVValueSequence[] seq1N = seq1Nest.GetSequences();
                MVValueSequence[] seq2N = seq2Nest.GetSequences();

                if (seq1N.Length == 2  &&  seq2N.Length == 2) {
                    MVCounter nestDelta1 = seq1N[0] as MVCounter;
                    MVCounter nestDelta2 = seq1N[1] as MVCounter;
                    MVCounter nestDelta3 = seq2N[0] as MVCounter;
                    MVCounter nestDelta4 = seq2N[1] as MVCounter;

                    // Two nests with the same inner counter and equal-length, equal-step outer
                    // counters become a three-level nest. The new top counter steps from the first
                    // outer start to the second.
                    if (nestDelta1 != null  &&  nestDelta2 != null
                            &&  nestDelta3 != null  &&  nestDelta4 != null
                            &&  nestDelta2.GetStartValue().IsZero()
                            &&  nestDelta2.Equals(nestDelta4)
                            &&  nestDelta1.GetCount() == nestDelta3.GetCount()
                            &&  nestDelta1.GetStepValue().Equals(nestDelta3.GetStepValue()))
                    {
                        MVCounter thirdNest = new MVCounter(
                            nestDelta1.GetStartValue(),
                            nestDelta3.GetStartValue().Subtract(nestDelta1.GetStartValue(), nestDelta1.GetConfig().length),
                            2,
                            true,
                            nestDelta1.GetId(),
                            nestDelta1.GetConfig());
                        
                        MVCounter fourthNest = new MVCounter(
                            nestDelta1.GetStartValue().GetZero(),
                            nestDelta1.GetStepValue(),
                            nestDelta1.GetStepCount(),
                            true,
                            "",
                            nestDelta1.GetConfig());

                        MVNest newNest = new MVNest(
                             new MVValueSequence[] { thirdNest, fourthNest, nestDelta2 }
                             );

                        // -1 means a nest has no id source. If either input has one, the merged
                        // result mixes ids.
                        if (seq1Nest.GetIdsFrom() != -1  ||  seq2Nest.GetIdsFrom() != -1) {
                            needsIdMap = true;
                        }
                        
                        return newNest;
                    }
                } else if (seq1N.Length == 3  &&  seq2N.Length == 2) {
                    MVCounter nestDelta1 = seq1N[0] as MVCounter;
                    MVCounter nestDelta2 = seq1N[1] as MVCounter;
                    MVCounter nestDelta3 = seq1N[2] as MVCounter;
                    MVCounter nestDelta4 = seq2N[0] as MVCounter;
                    MVCounter nestDelta5 = seq2N[1] as MVCounter;

                    // Extends an existing three-level nest by another two-level nest whose outer
                    // start continues the top-level sequence. The middle and inner parts must
                    // match.
                    if (nestDelta1 != null  &&  nestDelta2 != null  &&  nestDelta3 != null
                            &&  nestDelta4 != null  &&  nestDelta5 != null
                            &&  nestDelta3.GetStartValue().IsZero()
                            &&  nestDelta3.Equals(nestDelta5)
                            &&  nestDelta2.GetStartValue().IsZero()
                            &&  nestDelta2.GetStepValue().Equals(nestDelta4.GetStepValue())
                            &&  nestDelta2.GetStepCount() == nestDelta4.GetStepCount()
                            &&  nestDelta1.GetValue(nestDelta1.GetCount() - 1).Add(nestDelta1.GetStepValue(), nestDelta1.GetConfig().length).Equals(nestDelta4.GetStartValue()))
                    {
                        MVCounter newNest1 = new MVCounter(
                            nestDelta1.GetStartValue(),
                            nestDelta1.GetStepValue(),
                            nestDelta1.GetCount() + 1,
                            true,
                            nestDelta1.GetId(),
                            nestDelta1.GetConfig()
                            );

                        MVNest newNest = new MVNest(
                            new MVValueSequence[] { newNest1, nestDelta2, nestDelta3 }
                        );

                        if (seq1Nest.GetIdsFrom() != -1  ||  seq2Nest.GetIdsFrom() != -1) {
                            needsIdMap = true;
                        }

                        return newNest;
                    }
                }
            }

			return null;
		}


		/// <summary>
		/// Turns a mesh over a single-id constant into a zero-step counter of the mesh's full
		/// count. Empty meshes, and constants whose id changes, are left unchanged.
		/// </summary>
		static MVValueSequence optimizeMeshConst(MVValueSequence seq)
		{
			// a meshed sequence where the inner sequence is a const will
			// be converted to a counter, which is generally direct to
			// work with.
			
			MVMeshedSequence meshedSeq = seq as MVMeshedSequence;
			
			if (meshedSeq == null) {
				return seq;
			}

            ulong seqCnt = seq.GetCount();

            if (seqCnt == 0)
            {
                return seq;
            }
			
			MVValueSequence inner = meshedSeq.GetInnerSequence();

            // Normalize sequences with ids, too, plugging the counter id
            // into the corresponding slot instead of just blanking it out.
            // This will allow us to still get some optimizations from these.

            if (inner.IsConst()  &&  inner.GetCountBeforeNextId(0) == inner.GetCount())
            {
				MVValue val = inner.GetValue(0);
				
                // move into a counter with proper multiplier. For a sequence like
                // new MVMeshedSequense(new MVConst(7), 4) we need it to work like a counter..
				
				return new MVCounter(val, val.GetZero(), meshedSeq.GetCount(), inner.GetId(0), inner.GetConfig());
			}
			
			return seq;
		}

		/// <summary>
		/// Simplifies a nest in stages: folds single-value parts into the first remaining part,
		/// flattens sub-nests, pulls a trailing mesh outward, and merges the last counter into a
		/// neighbour. idsFrom is the index of the part that supplies ids, or -1 for none, and it
		/// has to be kept in step with every removal or insertion.
		/// </summary>
		static MVValueSequence optimizeNests(MVValueSequence seq)
		{
            // Ok then, here's the real kicker. Nests are where the real work is at.
            MVNest nest = seq as MVNest;

            if (nest == null)
            {
                return seq;
            }

            MVValueSequence[] nestSeqs = nest.GetSequences();

            if (nestSeqs.Length > 1)
            {
                // I.e. delta needs to be added
                MVValue newStepVal = null;
                int idsFrom = nest.GetIdsFrom();

                // We can take a counter out of the Nest block if it is a singleton and used
                // in a right-most nest position.

                bool [] isSingleton = new bool[nestSeqs.Length];
                int singletonCount = 0;

                for(int i = 0; i < nestSeqs.Length; ++i)
                {
                    // The id source part is never removed, even when it holds a single value,
                    // because it is needed for ids.
                    if (nestSeqs[i].GetCount() == 1  &&  idsFrom != i)
                    {
                        isSingleton[i] = true;
                        ++singletonCount;

                        // Values of all single-value parts are summed with wrapping at each part's
                        // bit width. The total is added to the first surviving part.
                        if (newStepVal == null) {
                            newStepVal = nestSeqs[i].GetValue(0);
                        } else {
                            newStepVal = newStepVal.Add(nestSeqs[i].GetValue(0), nestSeqs[i].GetConfig().length);
                        }
                    }
                }

                // Every part has one value, so the nest yields one value, the sum of them all.
                if (singletonCount == nestSeqs.Length) {
                    // all singletons means the nest is collapsed.
                    return new MVCounter(newStepVal, newStepVal.GetZero(), 1, nest.GetId(0), nest.GetConfig());
                } else if (singletonCount > 0) {
                    // the sequence can be optimized. copy the new values
                    MVValueSequence[] newSeqs = new MVValueSequence[nestSeqs.Length  - singletonCount];
                    int newIdx = 0;

                    for(int i = 0; i < nestSeqs.Length; ++i) {
                        if (!isSingleton[i]) {
                            newSeqs[newIdx++] = nestSeqs[i];
                        } else if (idsFrom > i) {
                            --idsFrom;
                        }
                    }
                    
                    // and patch in the computed delta value
                    if (newStepVal.IsZero() == false) {
                        newSeqs[0] = newSeqs[0].Add(newStepVal);
                    }

                    nest = new MVNest(newSeqs, idsFrom);
                    seq = nest;
                    nestSeqs = newSeqs;
                }
            }

            // now, check for nests (degenerate or recursive)

            if (nestSeqs.Length == 1)
            {
                // A single remaining part with no id source loses its ids, as the nest would have
                // given it none.
                if (nest.GetIdsFrom() == -1) {
                    return MVIdMap.RemoveIds(nestSeqs[0]);
                }
                return nestSeqs[0];
            }
            else if (nestSeqs.Length == 0)
            {
                return seq;
            }
            
            bool wantAnotherOptimize = false;
            int newIdsFrom = nest.GetIdsFrom();

            // Each sub-nest is spliced in place of itself. Decrementing i revisits the spliced
            // position, so a sub-nest that begins with another nest is flattened too.
            for (int i = 0; i < nestSeqs.Length; ++i)
            {
                if (nestSeqs[i] is MVNest)
                {
                    MVNest subNest = nestSeqs[i] as MVNest;
                    MVValueSequence[] subSeqs = subNest.GetSequences();

                    MVValueSequence[] newNestSeqs = new MVValueSequence[nestSeqs.Length - 1 + subSeqs.Length];

                    if (i > 0) {
                        System.Array.Copy(nestSeqs, newNestSeqs, i);
                    }
                    System.Array.Copy(subSeqs, 0, newNestSeqs, i, subSeqs.Length);
                    // Copies the parts after the sub-nest, if there are any, to the end of the new
                    // array.
                    if (nestSeqs.Length - i - 1 > 0) {
                        System.Array.Copy(nestSeqs, i + 1, newNestSeqs, i + subSeqs.Length, nestSeqs.Length - i - 1);
                    }

                    // The IdsFrom has to be patched, this is trickier than you might think.. there
                    // are four cases to deal with
                    if (newIdsFrom == i) {
                        // If the ids are coming from the nest we are collapsing, the new ids from is fully
                        // determined by the sub-nest we are removing.
                        newIdsFrom = subNest.GetIdsFrom();

                        // need to adjust by the with of the range we are copying
                        if (newIdsFrom != -1) {
                            newIdsFrom += i;
                        }
                    } else if(newIdsFrom > i) {
                        // If ids come from a nest after the one we are collapsing, we need to skip past
                        // the new stuff we are inserting.
                        newIdsFrom += subSeqs.Length - 1;
                    } else {
                        // otherwise we have a copy of the outer-nested sequence, 
                        // and don't need to change anything
                        System.Diagnostics.Debug.Assert(-1 <= newIdsFrom  &&  newIdsFrom <= i);
                    }

                    nestSeqs = newNestSeqs;
                    wantAnotherOptimize = true;
                    --i;
                }
            }


            if (wantAnotherOptimize)
            {
                nest = new MVNest(nestSeqs, newIdsFrom);
                seq = nest;
            }

			// If the last item is a meshed sequence that collapses (we know the inner
			// sequence is the same), we want to fold it into the higher level block,
			// because the other optimizations cannot see through meshed sequences.

			MVValueSequence lastItem = nestSeqs[nestSeqs.Length - 1];
			
			// For the purpose of folding, we want to convert a normalized meshed sequence
			// into a MVMeshedSequence so we can pull it out. This will allow things like Id(counter)
			// (strFormat)mesh(strFormat) etc.. to fold neatly.
			
			if (lastItem is MVMeshedSequence) {
				MVMeshedSequence meshSeq = lastItem as MVMeshedSequence;
				
				// Pulled out only when the count is a whole number of CBS blocks and CBS is above
				// 1.
				if (meshSeq.GetCBS() > 1  &&  meshSeq.GetCount() % meshSeq.GetCBS() == 0) {
					// Yay! We want to pull the mesh sequence out of the nest.
					// Not only do we need to modify our inner sequences, outer sequences
					// need to wrapped with Mesh(seq, n), or the cost goes through the roof
					// and the C++ importer will barf.
					
					MVValueSequence strippedInner = meshSeq.GetInnerSequence();
					
					// The mesh here is an exact repeat of its inner sequence, so it can be
					// replaced by that sequence. Otherwise a CBS-1 mesh keeps the shorter length.
					if (strippedInner.GetCount() * meshSeq.GetCBS() == meshSeq.GetCount()) {
						nestSeqs[nestSeqs.Length - 1] = strippedInner;
					} else {
						nestSeqs[nestSeqs.Length - 1] = new MVMeshedSequence(
                            strippedInner, 1, meshSeq.GetCount() / meshSeq.GetCBS());
					}
					
					MVValueSequence newNest = new MVNest(nestSeqs, nest.GetIdsFrom());
					// Recursing lets the other rules see the nest now that the mesh is gone.
					newNest = optimizeNests(newNest);
					
					return MVMeshedSequence.AddCBS(newNest, meshSeq.GetCBS());
				}
			}

			
            // Last thing to consider is combining the last nest item with a previous one.

            MVCounter lastCounter = nestSeqs[nestSeqs.Length - 1] as MVCounter;

            if (nestSeqs.Length > 1 && lastCounter != null) {
                // A zero-step last counter means each value repeats a constant: its start is added
                // to the first part, and its count becomes a repeat wrapper outside the rest.
                if (lastCounter.GetStepValue().IsZero()) {
                    // Can merge if the new count equals the count of the sub sequence that it is being merged into.
                    // In other words, lastCounter.GetCount()  % nestSeqs[nestSeqs.Length - 2].GetCount() == 0

                    int idsFrom = nest.GetIdsFrom();

                    // If the last counter supplied ids, its single id is copied onto every value
                    // of the first part, which then becomes the id source.
                    if (idsFrom == nestSeqs.Length - 1) {
                        string trafficId = lastCounter.GetId();
                        idsFrom = 0;

                        nestSeqs[0] = nestSeqs[0].RemapIds(delegate(string oldId) {
                            return trafficId;
                        });
                    }

                    MVValue val = lastCounter.GetStartValue();
                    if (val.IsZero() == false) {
                        nestSeqs[0] = nestSeqs[0].Add(val);
                    }

                    MVValueSequence remaining;

                    if (nestSeqs.Length == 2) {
                        remaining = nestSeqs[0];

                        if (idsFrom == -1) {
                            remaining = MVIdMap.RemoveIds(remaining);
                        }
                    } else {
                        MVValueSequence[] remainingSeqs = new MVValueSequence[nestSeqs.Length - 1];
                        System.Array.Copy(nestSeqs, remainingSeqs, remainingSeqs.Length);

                        remaining = new MVNest(remainingSeqs, idsFrom);
                    }

                    if (lastCounter.GetStepCount() == 1) {
                        return remaining;
                    } else {
                        // A step count above 1 repeats each remaining value that many times, so
                        // the total is remaining.GetCount() * step count.
                        return new MVMeshedSequence(remaining, lastCounter.GetStepCount(), remaining.GetCount() * lastCounter.GetStepCount());
                    }
                } else {
                    // See if first sequence... but beware, with a bit of extra handling the following code could try to
                    // do work on a single-item nest, which would be wrong, we would rather just fold the item into
                    // the nested sequence.

                    MVCounter firstCounter = nestSeqs[0] as MVCounter;

                    if (firstCounter != null && firstCounter.GetStepValue().IsZero()) {
                        // The first counter has step zero. Its start is folded into the last
                        // counter, and its id too when it supplied ids. A zero start with no ids
                        // needs no fold.
                        if (nest.GetIdsFrom() == 0 || !firstCounter.GetStartValue().IsZero()) {
                            // we need to fold the first counter into the new block count.

                            string id = "";

                            if (nest.GetIdsFrom() == 0) {
                                id = firstCounter.GetId();
                            } else {
                                id = lastCounter.GetId();
                            }

                            // Cloned because nestSeqs may still be the array returned by
                            // GetSequences.
                            nestSeqs = (MVValueSequence[])nestSeqs.Clone();
                            nestSeqs[nestSeqs.Length - 1] = new MVCounter(
                                lastCounter.GetStartValue().Add(firstCounter.GetStartValue(), lastCounter.GetConfig().length),
                                lastCounter.GetStepValue(),
                                lastCounter.GetStepCount(),
                                id,
                                lastCounter.GetConfig() );
                        }

                        MVValueSequence remaining;

                        if (nestSeqs.Length == 2) {
                            remaining = nestSeqs[1];

                            if (nest.GetIdsFrom() == -1) {
                                remaining = MVIdMap.RemoveIds(remaining);
                            }
                        } else {
                            MVValueSequence[] remainingSeqs = new MVValueSequence[nestSeqs.Length - 1];
                            System.Array.Copy(nestSeqs, 1, remainingSeqs, 0, remainingSeqs.Length);

                            // adjust nest from to be in the new array if necessary

                            int idsFrom = nest.GetIdsFrom();
                            // The first part is removed. Ids from it now come from the last part,
                            // which took over its id, and other id indexes shift down by one.
                            if (idsFrom == 0) {
                                idsFrom = remainingSeqs.Length - 1;
                            } else if (idsFrom > 0) {
                                --idsFrom;
                            }

                            remaining = new MVNest(remainingSeqs, idsFrom);
                        }

                        if (firstCounter.GetStepCount() == 1) {
                            return remaining;
                        } else {
                            // CBS 1 with a larger count repeats the whole remaining block
                            // firstCounter.GetStepCount() times.
                            return new MVMeshedSequence(remaining, 1, remaining.GetCount() * firstCounter.GetStepCount());
                        }
                    } else {
                        MVCounter nextLastCounter = nestSeqs[nestSeqs.Length - 2] as MVCounter;

                        // Two trailing counters fuse into one when the last starts at zero and the
                        // one before steps by exactly the last's step times its count. Example:
                        // {0,4,8} then {0,1,2,3} gives the counter 0..11 with step 1.
                        if (nextLastCounter != null  &&  lastCounter.GetStartValue().IsZero() &&  nextLastCounter.GetStepValue().Equals(lastCounter.GetStepValue().Multiply(lastCounter.GetCount(), lastCounter.GetConfig().length)))
                        {
                            string id = "";
                            int idsFrom = nest.GetIdsFrom();

                            if (nest.GetIdsFrom() == nestSeqs.Length - 1) {
                                id = lastCounter.GetId();
                                --idsFrom;
                            } else {
                                id = nextLastCounter.GetId();
                            }

                            nestSeqs[nestSeqs.Length - 2] =
                                    new MVCounter(
                                    nextLastCounter.GetStartValue(),
                                    lastCounter.GetStepValue(),
                                    nextLastCounter.GetCount() * lastCounter.GetCount(),
                                    id,
                                    nest.GetConfig());

                            MVValueSequence remaining;

                            if (nestSeqs.Length == 2) {
                                remaining = nestSeqs[0];

                                if (nest.GetIdsFrom() == -1) {
                                    remaining = MVIdMap.RemoveIds(remaining);
                                }
                            } else {
                                MVValueSequence[] remainingSeqs = new MVValueSequence[nestSeqs.Length - 1];
                                System.Array.Copy(nestSeqs, remainingSeqs, remainingSeqs.Length);

                                remaining = new MVNest(remainingSeqs, idsFrom);
                            }

                            return remaining;
                        }
                    }
                }
            }
    		
            return seq;		
        }


		static MVValueSequence optimizeListsNormal(MVValueSequence seq)
		{
			return optimizeLists(seq, false);
		}
		
		static MVValueSequence optimizeListsWantThreeLevelNests(MVValueSequence seq)
		{
			return optimizeLists(seq, true);
		}
		
		/// <summary>
		/// Merges neighbouring list entries through OptimizeAppend. If every non-empty entry is a
		/// same-length single-id constant or a fully expanded mesh with the same CBS
		/// (mixConstraints), the inner sequences are merged instead and the CBS mesh is put back
		/// around the result. Entries whose ids differ are wrapped in an id map built from the
		/// original list.
		/// </summary>
		static MVValueSequence optimizeLists(MVValueSequence seq, bool wantThreeLevelNests)
		{
            MVList list = seq as MVList;

            if (list == null)
            {
                return seq;
            }

            bool mixConstraints = true;

            // First thing to do is verify that we can optimize this list
            ulong cbs = 0;
            MVValueSequence[] seqs = list.GetSequences();
            bool[] constFlags = null;

            for (int i = 0; i < seqs.Length; ++i)
            {
                ulong seqCount = seqs[i].GetCount();

                if (seqCount == 0)
                {
                    continue;
                }


                // A constant qualifies when it is first, which then sets cbs to its length, or
                // when its length equals the cbs already set.
                if ((i == 0  ||  cbs == seqCount) &&  seqs[i].IsValueAndIdConst())
                {
                    if (i == 0) {
                        cbs = seqs[i].GetCount();
                    }

                    if (constFlags == null) {
                        constFlags = new bool[seqs.Length];
                    }

                    constFlags[i] = true;
                    continue;
                }

                MVMeshedSequence meshSeq = seqs[i] as MVMeshedSequence;

                if (meshSeq == null)
                {
                    mixConstraints = false;
                    break;
                }

                // The mesh must cover a whole number of inner repetitions. A mesh cut off partway
                // cannot be reduced to its inner sequence.
                if (seqCount != meshSeq.GetInnerSequence().GetCount() * meshSeq.GetCBS()) {
                    // all mesh sequences needs to be fully expanded for this logic to work..
                    mixConstraints = false;
                    break;
                }

                if (i == 0) {
                    cbs = meshSeq.GetCBS();
                } else if (meshSeq.GetCBS() != cbs) {
                    mixConstraints = false;
                    break;
                }
            }

            List<MVValueSequence> newSeqs = new List<MVValueSequence>(seqs.Length);
            bool hasIdMap = false;
            bool optimized = false;

            // Create an array builder ,when we hit three array's in a row
            // that may be merged, this builder object will be created, and
            // if additional arrays need to be merged, it will be used
            MVArrayBuilder arrayBuilder = null;

            for(int i = 0; i < seqs.Length; ++i)
            {
                if (seqs[i].GetCount() == 0)
                {
                    continue;
                }

                MVValueSequence innerSeq;

                if (mixConstraints)
                {
                    if (constFlags != null  &&  constFlags[i]) 
                    {
                        // A constant of length cbs becomes a single value, which the outer CBS
                        // mesh expands back to cbs copies.
                        MVCounter innerCounter = new MVCounter(
                            seqs[i].GetValue(0),
                            seqs[i].GetValue(0).GetZero(),
                            1,
                            seqs[i].GetId(0),
                            seqs[i].GetConfig());

                        innerSeq = innerCounter;
                    }
                    else
                    {
                        MVMeshedSequence meshSeq = seqs[i] as MVMeshedSequence;
                        innerSeq = meshSeq.GetInnerSequence();
                    }
                }
                else
                {
                    innerSeq = seqs[i];
                }

                if (newSeqs.Count > 0)
                {
                    MVValueSequence newLastInnerSeq = newSeqs[newSeqs.Count - 1];
                    
                    // Similar to Optimize append.., only in this case we set
                    // some flags for a complete optimization.
                    if (innerSeq is MVArray)
                    {
                        if (newLastInnerSeq is MVArray)
                        {
                            // If there is only two sequences that can be merged by the OptimizeAppend check below..
                            // then we still want to allow that to be optimized, create a builder object
                            // so we can merge further data into the appended sequence

                            arrayBuilder = new MVArrayBuilder(newLastInnerSeq.GetId(0), newLastInnerSeq.GetConfig());
                            arrayBuilder.Add((MVArray)newLastInnerSeq);

                            // trick the code below to append to our array builder
                            newSeqs[newSeqs.Count - 1] = null;
                            newLastInnerSeq = null;
                        }

                        if (newLastInnerSeq == null)
                        {
                            if (arrayBuilder.GetId() != innerSeq.GetId(0))
                            {
                                hasIdMap = true;
                            }

                            arrayBuilder.Add((MVArray)innerSeq);
                            optimized = true;
                            continue;
                        }
                    }
                    
                    if (newLastInnerSeq == null)
                    {
                        // data will no longer match existing array's arrangement- finish
                        // up the array object being built here

                        newSeqs[newSeqs.Count - 1] = arrayBuilder.Get();
                        arrayBuilder = null;
                    }

                    bool idMap;
                    
                    // When no merge is possible, a null result keeps the entry as a separate part.
                    MVValueSequence optimizedResult = OptimizeAppend(newSeqs[newSeqs.Count - 1], innerSeq, wantThreeLevelNests, out idMap);
                    
                    if (optimizedResult != null)
                    {
                        newSeqs[newSeqs.Count - 1] = optimizedResult;
                        hasIdMap |= idMap;
                        optimized = true;
                    }
                    else
                    {
                        newSeqs.Add(innerSeq);
                    }
                }
                else
                {
                    newSeqs.Add(innerSeq);
                }
            }

            // handle an outstanding array builder object
            if (newSeqs.Count > 0  &&  newSeqs[newSeqs.Count - 1] == null)
            {
                newSeqs[newSeqs.Count - 1] = arrayBuilder.Get();
                arrayBuilder = null;        
            }
            
            // While we are here, consider opportunities to merge consecutive sequences.
            // For now, the rule is to try to merge up to three together

            int seqLimit = wantThreeLevelNests ? 3 : 2;

            // Repeats the greedy merge: one pass normally, two when three-level nests are allowed,
            // since the first pass's output may merge again.
            for (int seqSetE = 1; seqSetE < seqLimit; ++seqSetE)
            {
                for (int i = 1; i < newSeqs.Count; ++i)
                {
                    bool hasIdMapMerge = false;

                    MVValueSequence seq1 = newSeqs[i - 1];
                    int srcCount = 0;

                    // try progressive foldings before doing any destructive replace ops.
                    for (int j = i; j < newSeqs.Count; ++j)
                    {
                        bool idMap;

                        MVValueSequence optimizedResult = OptimizeAppend(seq1, newSeqs[j], wantThreeLevelNests, out idMap);

                        if (optimizedResult == null) {
                            break;
                        }

                        seq1 = optimizedResult;
                        hasIdMapMerge |= idMap;
                        ++srcCount;
                    }

                    if (srcCount > 0)
                    {
                        newSeqs[i - 1] = seq1;
                        newSeqs.RemoveRange(i, srcCount);
                        // Revisits the same position, since the merged entry may now merge with
                        // what follows.
                        --i;
                        optimized = true;
                        hasIdMap |= hasIdMapMerge;
                    }
                }
            }

            // A rebuilt sequence is needed when entries merged, empty entries were dropped, or the
            // mesh form applies.
            if (optimized || mixConstraints || newSeqs.Count < seqs.Length)
            {
                MVValueSequence newSeq;

                if (newSeqs.Count == 1)
                {
                    newSeq = newSeqs[0];
                }
                else
                {
                    newSeq = new MVList(newSeqs);
                }

                if (mixConstraints) {
                    newSeq = new MVMeshedSequence(newSeq, cbs, newSeq.GetCount() * cbs);
                }

                if (hasIdMap) {
                    newSeq = new MVIdMap(MVIdMap.GenerateIdSequence(seq), newSeq);
                }

                return newSeq;
            }

            return seq;
		}



        /// <summary>
        /// Looks for repetition in seq and rewrites it as a smaller sequence under a repeat (CBS)
        /// wrapper. Constants become zero-step counters. Wrapper kinds (mesh, id map, string
        /// format) are handled by recursing into their inner sequences. Returns seq itself (the
        /// same reference) when nothing changed, and callers compare references to detect that.
        /// </summary>
        public static MVValueSequence RemoveSymmetry(MVValueSequence seq)
        {
            // If we have a 4 Byte Mesh, this could be two symmetries, but we will find that on a second pass

            MVMeshedSequence meshSeq = seq as MVMeshedSequence;

            if (meshSeq != null) {
                // we need to special case when the mesh sequence covers the twilight width, we can
                // still remove symmetry in that case, but we may not touch the mesh sequence yet.
                // This is because conversion to Counter may be useful later.

                ulong innerWidth = meshSeq.GetInnerSequence().GetCount() * meshSeq.GetCBS();
                // The mesh count is not a whole multiple of the inner width, so the mesh ends
                // partway through a repetition.
                bool isTwilight = (meshSeq.GetCount() % innerWidth) != 0;

                if (!isTwilight) {
                    MVValueSequence newInner = RemoveSymmetry(meshSeq.GetInnerSequence());

                    // A reference comparison, relying on RemoveSymmetry returning its argument
                    // unchanged when nothing was found.
                    if (newInner != meshSeq.GetInnerSequence()) {
                        return new MVMeshedSequence(newInner, meshSeq.GetCBS(), meshSeq.GetCount());
                    }

                    return seq;
                }

                // When the count is shorter and they in CBS.. then don't optomize at this level, as it wont be profitable
                if (meshSeq.GetCount() > innerWidth) {
                    return seq;
                }
            }

            // Pull ids out for now, since we are just looking for symmetry at this point. They don't need to be a barrier
            MVIdMap idMap = seq as MVIdMap;

            if (idMap != null) {
                MVValueSequence inner = idMap.GetValueSequence();
                MVValueSequence newInner = RemoveSymmetry(inner);

                if (newInner != inner) {
                    // An id map produced by the recursion is unwrapped so that the outer id
                    // sequence alone decides ids, instead of two id maps being stacked.
                    if (newInner is MVIdMap) {
                        newInner = (newInner as MVIdMap).GetValueSequence();
                    }

                    return new MVIdMap(idMap.GetIdSequence(), newInner);
                }

                return seq;
            }
            
            // StrFormat is currently special cased as a format of constants, so we need to pick it up separately,
            // we apply the same change to a normalized const/counter sequence and don't break up the id or
            // the const sequence, since they are constant
            
            MVStrFormat strFormat = seq as MVStrFormat;

            if (strFormat != null) {
                MVValueSequence[] oldValSeqs = strFormat.GetValueSequences();
                MVValueSequence[] newValSeqs = new MVValueSequence[oldValSeqs.Length];
                
                bool newValSeqIsValid = false;
                
                // Each value sequence of the format is treated on its own. A new MVStrFormat is
                // built only if at least one of them changed.
                for(int i = 0; i < newValSeqs.Length; ++i) {
                    newValSeqs[i] = RemoveSymmetry(oldValSeqs[i]);
                    if (newValSeqs[i] != oldValSeqs[i]) {
                        newValSeqIsValid = true;
                    }
                }
                
                if (newValSeqIsValid) {
                    return new MVStrFormat(strFormat.GetFormat(), strFormat.GetFormatOptions(), newValSeqs, strFormat.GetFixedValue(), strFormat.GetConfig());
                }
                
                return seq;
            }

            MVCounter counter = seq as MVCounter;
            
            // A counter with a non-zero step has distinct consecutive values, so it has no value
            // symmetry to remove.
            if (counter != null && !counter.GetStepValue().IsZero()) {
            	return seq;
            }

            // The change we make now is to attempt to convert constant sequences to counters.

            ulong cbs = 1;
            MVValueSequence newSeq = seq;

            // If we have a non-empty normalized counter that can be converted to a normal counter, 
            // do so now and quit (converted as ---> 0, CBS).

            // Only do innner id checking when we can't do outter stuff
            if (seq.GetCount() > 1  &&  seq.IsConst()) {
                // A constant whose id never changes becomes a zero-step counter of the same count.
                // Example: seven copies of 5 become Counter(start 5, step 0, count 7).
                if (seq.GetCountBeforeNextId(0) == seq.GetCount()) {
                    return new MVCounter(seq.GetValue(0), seq.GetValue(0).GetZero(), seq.GetCount(), seq.GetId(0), seq.GetConfig());
                } else {
                    // Case for counters with inner id's, we won't do mesh/IdMap order swaps or anything like that, but we
                    // will be able to normalize $CBS($Id(X)) --> $Id(X($CBS)), which is a good optimization for unit resource files

                    newSeq = new MVCounter(seq.GetValue(0), seq.GetValue(0).GetZero(), seq.GetCount(), "", seq.GetConfig());
                    newSeq = new MVIdMap(MVIdMap.GenerateIdSequence(seq), newSeq);

                    return newSeq;
                }
            }

            // Consider counters offset by, split again in this direction.

            MVList list = seq as MVList;
            
            if (list != null) {
                int seqCount = list.GetSequenceCount();
                int[,] primeFactors = MVSequenceOptimizer.PrimeFactorize(seqCount);

                int cbsCand = 1;

                // Greedy search for the largest repeat factor. cbsCand grows by one prime at a
                // time. A prime is multiplied in again as long as the list still splits into that
                // many identical blocks. Once it fails, its multiplicity is zeroed so the loop
                // moves on to the next prime. Example: 12 parts, where halves match but quarters
                // do not: the candidates are 2 (accepted), 4 (rejected), then 2*3 = 6 (tested).
                for (int seqFactorIdx = 0; primeFactors[seqFactorIdx, 1] != 0;) {
                    int cand = cbsCand * primeFactors[seqFactorIdx, 0];

                    // BlockMatch is told the factor already proven (cbsCand), so it only has to
                    // compare the new copies against the first block.
                    if (MVSequenceOptimizer.BlockMatch(seqCount, cand, cbsCand, list)) {
                        cbsCand = cand;
                        primeFactors[seqFactorIdx, 1]--;
                    } else {
                        primeFactors[seqFactorIdx, 1] = 0;
                    }

                    if (primeFactors[seqFactorIdx, 1] == 0) {
                        ++seqFactorIdx;
                    }
                }

                if (cbsCand != 1) {
                    MVListBuilder listBuilder = new MVListBuilder();
                    // The first seqCount / cbsCand parts form the repeating block. The repetition
                    // moves into cbs and is applied later as a repeat wrapper.
                    int seqCount2 = seqCount / cbsCand;

                    for (int i = 0; i < seqCount2; ++i) {
                        listBuilder.Add(list.GetSequence(i));
                    }

                    newSeq = listBuilder.Get();
                    cbs *= (ulong)cbsCand;
                }
            }

            // Now compare the inner values, relating back to the value in sequence, not the int index...

            if (newSeq.GetCount() > 1  &&  newSeq.GetCount() < int.MaxValue)
            {
                int seqCount = (int)newSeq.GetCount();

                int[,] primeFactors = MVSequenceOptimizer.PrimeFactorize(seqCount);
                int cbsCand = 1;

                // Same greedy prime search as above, but over individual values of newSeq instead
                // of list parts. It runs after the list split, so any factor found here multiplies
                // into cbs.
                for (int seqFactorIdx = 0; primeFactors[seqFactorIdx, 1] != 0;)
                {
                    int cand = cbsCand * primeFactors[seqFactorIdx, 0];

                    if (MVSequenceOptimizer.ValueMatch(seqCount, cand, cbsCand, newSeq))
                    {
                        cbsCand = cand;
                        primeFactors[seqFactorIdx, 1]--;
                    }
                    else
                    {
                        primeFactors[seqFactorIdx, 1] = 0;
                    }

                    if (primeFactors[seqFactorIdx, 1] == 0)
                    {
                        ++seqFactorIdx;
                    }
                }

                if (cbsCand != 1)
                {
                    MVSequenceBuilder builder = new MVSequenceBuilder(newSeq.GetConfig(), false);

                    // Only the first block of seqCount / cbsCand values is kept. Ids are rebuilt
                    // with "", and the outer id map below restores them when needed.
                    MVValueSequenceEnumerator enumerator = newSeq.GetSubsetEnumerator(0, (ulong)(seqCount / cbsCand));

                    while (enumerator.MoveNext())
                    {
                        builder.Add(enumerator.Current, "");
                    }

                    newSeq = builder.Get();
                    cbs *= (uint)cbsCand;
                }
            }

            // cbs collects the product of the list-level and value-level repeat factors found
            // above.
            if (cbs != 1)
            {
                newSeq = MVMeshedSequence.AddRepeat(newSeq, cbs);

                // We removed an id optimization on the name outer block optimization, in
                // that case we are aggressively looking to remove ids first, then we can
                // Even though we must check that we don't have an array, or an inner repeated id,
                // in which case, the counter is no longer Id normal. If either of these to checks
                // are true, we must add the ID=0 (change) wrapper back on.

                if (seq.GetId(0) != "" || seq.GetCountBeforeNextId(0) != seq.GetCount()) {
                    newSeq = new MVIdMap(MVIdMap.GenerateIdSequence(seq), newSeq);
                }
            }
            
            return newSeq;
        }

        /// <summary>
        /// Checks that a list of count parts is made of cand identical blocks, each count / cand
        /// parts long. sym is the factor already verified, so only copies j = 1 .. cand/sym - 1,
        /// spaced count/cand apart, are compared with the first block. Parts must match in both
        /// length and contents.
        /// </summary>
        private static bool BlockMatch(int count, int cand, int sym, MVList list)
        {
            for (int i = 0; i < (count / cand); ++i)
            {
                MVValueSequence seq = list.GetSequence(i);

                for (int j = 1; j < (cand / sym); ++j)
                {
                    MVValueSequence seqCmp = list.GetSequence(i + j * count / cand);

                    if (seq.GetCount() != seqCmp.GetCount())
                    {
                        return false;
                    }

                    if (!seq.RangeEquals(0, seqCmp, 0, seq.GetCount()))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Checks that seq consists of cand repeats of its first count / cand values, given that
        /// sym repeats are already known to hold. Only the leading count / sym values are examined,
        /// since the rest repeat them.
        /// </summary>
        private static bool ValueMatch(int count, int cand, int sym, MVValueSequence seq)
        {
            // A block of one value repeated over the whole sequence means every value is equal.
            if (cand == count  &&  sym == 1)
            {
                return seq.IsConst();
            }

            // Long blocks are compared as ranges, one copy at a time. Short blocks are cached and
            // checked value by value, wrapping around the cache.
            if (count / cand > 16)
            {
                ulong blockSize = (ulong)(count / cand);
                ulong idx = blockSize;

                for (int j = 1; j < (cand / sym); ++j)
                {
                    if (!seq.RangeEquals(0, seq, idx, blockSize))
                    {
                        return false;
                    }

                    idx += blockSize;
                }
            }
            else
            {
                MVValue[] cmpVals = new MVValue[count / cand];
                MVValueSequenceEnumerator enumerator =
                    seq.GetSubsetEnumerator(0, (ulong)(count / sym));

                for (int i = 0; i < (count / cand); ++i)
                {
                    enumerator.MoveNext();
                    cmpVals[i] = enumerator.Current;
                }

                int modOverflow = 0;

                while (enumerator.MoveNext())
                {
                    if (!enumerator.Current.Equals(cmpVals[modOverflow]))
                    {
                        return false;
                    }

                    // Walks the cached block cyclically. Example: a block size of 3 compares value
                    // 3 with 0, value 4 with 1, and so on.
                    modOverflow = (modOverflow + 1) % (count / cand);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns a table of (prime, multiplicity) rows in ascending prime order. A row whose
        /// multiplicity is zero ends the table, and the callers loop until they reach one. Ten rows
        /// are always enough: an int has at most nine distinct prime factors, because
        /// 2*3*5*7*11*13*17*19*23 = 223092870 and multiplying that by 29 overflows. That leaves at
        /// least one all-zero row to stop the loop. A number of 0 or 1 gives an all-zero table, so
        /// callers skip their search entirely. Example: 12 gives rows {2,2}, {3,1}, then zeros.
        /// </summary>
        private static int[,] PrimeFactorize(int number)
        {
            int[,] primeFactors = new int[10, 2];
            int factorCount = 0;

            while (number > 1)
            {
                int factor = FindFactor(number);
                number = number / factor;

                // FindFactor returns the smallest factor, so equal primes arrive one after
                // another. Only the previous row needs checking to bump a multiplicity.
                if (factorCount > 0  &&  factor == primeFactors[factorCount - 1, 0]) {
                    primeFactors[factorCount - 1, 1]++;
                } else {
                    primeFactors[factorCount, 0] = factor;
                    primeFactors[factorCount, 1] = 1;;
                    factorCount++;
                }
            }

            return primeFactors;
        }

        /// <summary>
        /// Returns the smallest prime factor of number, or number itself when it is prime. Even
        /// numbers return 2 at once; otherwise only odd divisors up to the square root are tried.
        /// Example: 45 gives 3, and 49 gives 7. Callers only pass values above 1.
        /// </summary>
        private static int FindFactor(int number)
        {
            if ((number & 0x1) == 0)
            {
                return 2;
            }

            int idx = 3;

            for (;;)
            {
                // No divisor at or below the square root means number is prime.
                if (idx * idx > number) {
                    return number;
                }

                if (number % idx == 0) {
                    return idx;
                }

                idx += 2;
            }
        }
	}
}
