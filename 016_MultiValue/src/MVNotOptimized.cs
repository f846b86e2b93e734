using System;

namespace MultiValue {
	// Archetypal implementation of MVValueSequence, when no optimizations
	// are possible.  Intended to be dispatched to, in MVValueSequence.
	// This interface is effectively defined in its entirety by MVValueSequence,
	// and does not strictly need to be implemented.
	internal static class MVNotOptimized {
		/// <summary>
		/// Fallback operations for any sequence type; a type with a better form of an operation can
		/// use its own instead.
		/// </summary>
		internal static bool Equals(MVValueSequence _this, object obj) {
			return MVInternalUtils_Equality.Equals(_this, obj);
		}

		internal static int GetHashCode(MVValueSequence _this) {
			return MVInternalUtils_Equality.GetHashCode(_this);
		}

		// Run the delegate on each subsequence in the sequence.
		internal static MVValueSequence RemapSequences(MVValueSequence _this, RemapSequencesDelegate remapDel) {
			// A sequence with no subsequences hands itself to the delegate once.
			return remapDel(_this);
		}

		// Run the visitor to modify this sequence and/or its subsequences.
		internal static MVValueSequence RemapSequences(MVValueSequence _this, MVRemapSequencesVisitor visitor) {
			return MVInternalUtils_Visitor.ProcessVisitor(_this, visitor);
		}

		// Return a sequence which is the result of adding "other" to this sequence.  Some sequence types can propagate
		// this operation to subsequences; others will simply make a list which wraps this and "other".
		internal static MVValueSequence Add(MVValueSequence _this, MVValueSequence other) {
			// return type: same as "other"
			return MVInternalUtils_AddSequence.AddSeq(_this, other);
		}

		// Subtract other from this.
		internal static MVValueSequence Subtract(MVValueSequence _this, MVValueSequence other) {
			return MVInternalUtils_AddSequence.SubtractSeq(_this, other);
		}

		// Return a new range, minus elements past "count".
		internal static MVValueSequence LimitToTop(MVValueSequence _this, ulong count) {
			// Both limit helpers reduce to Limit, which wraps the sequence in a view rather than
			// copying values.
			return Limit(_this, 0, count);
		}

		// Return a new range, minus elements before "start".
		internal static MVValueSequence LimitToBottom(MVValueSequence _this, ulong start) {
			// start must not exceed GetCount, or the unsigned count wraps around.
			return Limit(_this, start, _this.GetCount()-start);
		}

		// Return a new range, minus elements outside "start" and "count".
		internal static MVValueSequence Limit(MVValueSequence _this, ulong start, ulong count) {
			// The view keeps a reference to the source sequence, so it reflects that sequence and
			// adds no values of its own.
			return new MVLimit(_this, start, count);
		}

		// extract the values accorsing to the provided indexes sequence
		internal static MVValueSequence ExtractValues(MVValueSequence _this, MVValueSequence indexes) {
			return MVInternalUtils_ExtractValues.ExtractValues(_this, indexes);
		}

		// Search a range of the sequence for the values in [searchLow, searchHigh].
		internal static bool BinarySearchValueRange(MVValueSequence _this, MVValue searchLow, MVValue searchHigh,
			ulong searchStart, ulong searchCount,
			out ulong matchStart, out ulong matchCount) {
			return MVInternalUtils_BinarySearchValueRange.BinarySearchValueRange(_this, searchLow, searchHigh,
				searchStart, searchCount, out matchStart, out matchCount);
		}
	}
}
