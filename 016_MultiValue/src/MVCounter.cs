using System;

namespace MultiValue {
	// A memory-efficient representation of a sequence, in which
	// all values are known at compile-time, and are related to each other
	// through simple addition.  Used where the number of values would
	// otherwise be too great to run the generation script.
	public class MVCounter : MVValueSequence {
		private readonly MVValue m_start;
		private readonly MVValue m_step;
		private readonly ulong m_stepCount;
		private readonly string m_trafficId;
		private readonly MVConfig m_config;
		// The position of the first rollover is cached, for performance.
		// If it is zero, the generator has not been cached.
		private readonly ulong m_firstRollover;

		// Factory constructor, which assumes steps are up.
		public MVCounter(MVValue start, MVValue step, ulong stepCount, string trafficId, MVConfig config)
			: this(start, step, stepCount, true, trafficId, config) {
		}

		// Pre-constructor
		public MVCounter(MVValue start, MVValue step, ulong stepCount, bool inc, string trafficId, MVConfig config) {
			// An invalid start or step overrides both fields so every value stays that invalid
			// value.
			if (start.GetValueType() != MVValueType.kNormal) {
				m_start = start;
				m_step = start;
			} else if (step.GetValueType() != MVValueType.kNormal) {
				m_start = step;
				m_step = step;
			} else {
				// Valid values are trimmed to the field width so later arithmetic stays within
				// config.length bits.
				m_start = start.TrimToBits(config.length);
				m_step = step.TrimToBits(config.length);
			}
			m_stepCount = stepCount;
			m_trafficId = trafficId;
			m_config = config;
			m_firstRollover = 0;

			// A downward step is stored as its two's-complement negation, so GetValue only ever
			// adds.
			if (!inc)
				m_step = step.GetZero().Subtract(step, config.length);

			// The rollover cache is filled only when it can be measured; it is assigned after all
			// other fields because GetCountBeforeRollover reads them.
			if (!this.IsConst() && m_start.SupportsDivision()) {
				m_firstRollover = GetCountBeforeRollover(0);
			}
		}

		// Returns the random-access value at the slot.  Demand-computed.
		public MVValue GetValue(ulong index) {
			// Index 0, zero step and invalid start all return the start unchanged without
			// multiplying.
			if (index == 0 || m_step.IsZero() || m_start.GetValueType() != MVValueType.kNormal)
				return m_start;

			// Multiplication and addition both wrap at the field width, so values past the top
			// roll over.
			return m_start.Add(m_step.Multiply(index, m_config.length), m_config.length);
		}

		// Returns the traffic ID at the slot.
		public string GetId(ulong index) {
			return m_trafficId;
		}

		// Create an enumerator for a subset of this range.  Memory-efficient.
		public MVCounterEnumeratorWrapper EnumerateSubset(ulong startingIndex, ulong count) {
			return new MVCounterEnumeratorWrapper(new MVCounterEnumerator(this, startingIndex, count));
		}

		// Create an enumerator for a subset of this range.  Memory-efficient.
		public MVValueSequenceEnumerator GetSubsetEnumerator(ulong startingIndex, ulong count) {
			return new MVCounterEnumerator(this, startingIndex, count);
		}

		// Create an enumerator, from the beginning of valid data.
		public MVCounterEnumeratorWrapper EnumerateSubset(ulong startingIndex) {
			// Count is taken relative to startIdx, so startingIndex must not exceed GetCount.
			return new MVCounterEnumeratorWrapper(new MVCounterEnumerator(this, startingIndex, GetCount() - startingIndex));
		}

		// Create an enumerator, for the whole list.
		public MVValueSequenceEnumerator GetSubsetEnumerator(ulong startingIndex) {
			return new MVCounterEnumerator(this, startingIndex, GetCount() - startingIndex);
		}

		// Retrieve the number of items in this sequence.
		public ulong GetCount() {
			return m_stepCount;
		}

		// Copy this sequence.  The contents of the sequence are allowed to be shared,
		// so no deep copy is done.
		public MVValueSequence Clone() {		// covariant
			return this.MemberwiseClone() as MVValueSequence;
		}

		public string ToString(MVValueFormat format) {
			return "[Range: " +
				"start=" + m_start.Format(format) + ", " +
				"step=" + m_step.Format(format) + ", " +
				"stepCount=" + m_stepCount + ", " +
				"trafficId=" + m_trafficId + "]";
		}

		public override string ToString() {
			return ToString(MVValueFormat.kDebug);
		}

		// Write testplan XML.
		public void GenerateXML(MVXmlWriter xw, MVXmlSerializationOptions opts) {
			bool increment;
			// The step is written as a magnitude plus a direction flag rather than the raw
			// two's-complement value.
			MVValue directedStep = GetDirectedStepValue(out increment);
			xw.WriteStartElement("counter");
			xw.WriteAttributeString("id", m_trafficId);
			xw.WriteStartElement("value");
			xw.WriteAttributeString("name", "startValue");
			xw.WriteString(m_start.Serialize(m_config.format));
			xw.WriteEndElement();
			xw.WriteStartElement("value");
			xw.WriteAttributeString("name", "stepValue");
			xw.WriteString(directedStep.Serialize(m_config.format));
			xw.WriteEndElement();
			xw.WriteStartElement("value");
			xw.WriteAttributeString("name", "stepCount");
			xw.WriteString(m_stepCount.ToString());
			xw.WriteEndElement();
			xw.WriteStartElement("value");
			xw.WriteAttributeString("name", "increment");
			xw.WriteString(increment.ToString());
			xw.WriteEndElement();
			xw.WriteEndElement();
		}

		// Get the step value of the sequence, which by definition must be constant.
		public MVValue GetStepValue() {
			return m_step;
		}

		public MVValue GetDirectedStepValue(out bool increment) {
			MVValue negStep = m_step.GetZero().Subtract(m_step, m_config.length);
			// A step whose negation is smaller is treated as a decrement and written as that
			// magnitude with increment false.
			if (negStep.LessThan(m_step)) {
				// Pubplan XML has a bug which requires the sign bit but not the magnitude to be inverted.
				increment = false;
				return negStep;
			}
			else {
				increment = true;
				return m_step;
			}
		}

		// Get the number of steps in the sequence.
		public ulong GetStepCount() {
			return m_stepCount;
		}

		// Get the start value of the sequence.
		public MVValue GetStartValue() {
			return m_start;
		}

		public string GetId() {
			return m_trafficId;
		}

		// Get the config of the sequence.
		public MVConfig GetConfig() {
			return m_config;
		}

		// Run the delegate to remap the seq's ID, and return the result.
		public MVValueSequence RemapIds(RemapIdsDelegate remapDel) {
			String result = remapDel(m_trafficId);
			// A new counter is built only when the ID changed, so an unchanged ID keeps the same
			// instance.
			if (result != m_trafficId) {
				// make a new counter
				return new MVCounter(m_start, m_step, m_stepCount, result, m_config);
			}
			else {
				// return seq unmodified
				return this;
			}
		}

		// Run the delegate on each subsequence in the sequence.
		// The counter has no subsequences.
		public MVValueSequence RemapSequences(RemapSequencesDelegate remapDel) {
			return remapDel(this);
		}

		// Run the visitor to modify this sequence.
		// Counter has no visitPre.
		public MVValueSequence RemapSequences(MVRemapSequencesVisitor visitor) {
			return MVInternalUtils_Visitor.ProcessVisitor(this, visitor);
		}

		// Counter doesn't need optimizing, because it's minimal.
		public MVValueSequence NormalizeSequence() {
			return this;
		}

		// Return a new range, minus elements past "count".
		public MVValueSequence LimitToTop(ulong count) {
			return new MVCounter(m_start, m_step, count, m_trafficId, m_config);
		}

		// Return a new range, minus elements before "start".
		public MVValueSequence LimitToBottom(ulong start) {
			MVValue newStart = m_start.Add(m_step.Multiply(start, m_config.length), m_config.length);
			// start must not exceed the step count or the unsigned subtraction wraps.
			return new MVCounter(newStart, m_step, m_stepCount - start,
				m_trafficId, m_config);
		}

		// Return a new range, minus elements outside "start" and "count".
		public MVValueSequence Limit(ulong start, ulong count) {
			MVValue newStart = m_start.Add(m_step.Multiply(start, m_config.length), m_config.length);
			return new MVCounter(newStart, m_step, count,
				m_trafficId, m_config);
		}

		// Following methods are part of the "execution" API.

		// Return the number of items up to the traffic ID's limit.
		// Counter always returns the remaining count, because all counters are same-id.
		public ulong GetCountBeforeNextId(ulong start) {
			// parameter type: MVIndex
			// return type: MVIndex
			return m_stepCount - start;
		}

		private ulong BinarySearch(ulong lowIndex, ulong tooHighIndex, MVValue goal, bool isDec) {
			while (lowIndex < tooHighIndex) {
				// The midpoint sum can exceed ulong for indexes above half of MaxValue.
				ulong middleIndex = (tooHighIndex + lowIndex) / 2;
				MVValue middleValue = GetValue(middleIndex);
				if (middleValue.Equals(goal))
					return middleIndex;
				else if (middleValue.LessThan(goal) ^ isDec)
					lowIndex = middleIndex + 1;
				else
					tooHighIndex = middleIndex;
			}
			// When the goal is absent, this is the first index past it in run order.
			return lowIndex;
		}

		// Return the number of items before the value range becomes false again.
		public ulong GetCountBeforeValueRange(ulong start, MVValue low, MVValue high) {
			// only perform this optimization if we haven't reached a rollover yet.
			if (ContainsRollover(start, m_stepCount - start)) {
				MVValueSequence seq = InternalGetSequenceWithoutRollover(start, m_stepCount - start);
				return seq.GetCountBeforeValueRange(0, low, high);
			}

			MVValue value = GetValue(start);
			// Direction is taken from one step at the current position, which is valid only
			// because the range holds no rollover.
			bool isDec = value.Add(m_step, m_config.length).LessThan(value);
			// parameter type: MVIndex, MVValue, MVValue
			// return type: MVIndex
			if (isDec) {
				// decreasing range
				if (value.LessThan(low))
					return GetCount() - start;
				else if (value.LessThan(high) || value.Equals(high))
					return 0;
				ulong index = BinarySearch(start, GetCount(), high, isDec);
				// Past high and already below low means the range is skipped entirely, so the
				// whole remainder counts.
				if (index < GetCount() && GetValue(index).LessThan(low))
					index = GetCount();
				return index - start;
			}
			else {
				// increasing range
				if (high.LessThan(value))
					return GetCount() - start;
				else if (low.LessThan(value) || low.Equals(value)) 
					return 0;
				ulong index = BinarySearch(start, GetCount(), low, isDec);
				if (index < GetCount() && high.LessThan(GetValue(index)))
					index = GetCount();
				return index - start;
			}
		}

		// Return the number of values in this range, starting at "start",
		// that lie in the value range [low,high].
		public ulong GetCountInValueRange(ulong start, MVValue low, MVValue high) {
			// A single-value query is answered directly: zero matches, one match for a moving run,
			// or the rest for a constant run.
			if (low.Equals(high))
				if (!GetValue(start).Equals(low))
					return 0;
				else if (!m_step.IsZero())
					return 1;
				else
					return m_stepCount - start;

			// only perform this optimization if we haven't reached a rollover yet.
			if (ContainsRollover(start, m_stepCount - start)) {
				MVValueSequence seq = InternalGetSequenceWithoutRollover(start, m_stepCount - start);
				return seq.GetCountInValueRange(0, low, high);
			}

			MVValue value = GetValue(start);
			bool isDec = value.Add(m_step, m_config.length).LessThan(value);
			if (value.LessThan(low) || high.LessThan(value))
				return 0;
			else if (m_step.IsZero())
				return m_stepCount - start;
			else if (isDec) {
				// decreasing range
				ulong index = BinarySearch(start, GetCount(), low, isDec);
				if (index < GetCount()) {
					MVValue atIndex = GetValue(index);
					// The search stops at the equal element; it is included because the range is
					// inclusive.
					if (atIndex.Equals(low))
						++index;
				}
				return index - start;
			}
			else {
				// increasing range
				ulong index = BinarySearch(start, GetCount(), high, isDec);
				if (index < GetCount()) {
					MVValue atIndex = GetValue(index);
					if (high.Equals(atIndex))
						++index;
				}
				return index - start;
			}
		}

		// Run a delegate for every set of values that comes from the same traffic ID.
		public MVValueSequence RemapIdToValue(RemapIdToValueDelegate remapDel, MVConfig newConfig) {
			MVValue mag = remapDel(m_trafficId);
			if (mag == null)
				return this;
			// The counter becomes constant at the mapped value, with a zero step and the new
			// config.
			return new MVCounter(mag, mag.GetZero(), m_stepCount, true, m_trafficId, newConfig);
		}
		public MVValueSequence RemapIdToValue2(RemapIdToValueDelegate remapDel, MVConfig newConfig) {
			MVValue mag = remapDel(m_trafficId);
			return new MVCounter(mag, mag.GetZero(), m_stepCount, true, "", newConfig);
		}

		// Return the number of same-type elements left.
		// Always the remaining count, because we have no subsequences.
		public ulong GetCountBeforeNextMVType(ulong start) {
			// parameter type: MVIndex
			// return type: MVIndex

			// one type only.
			return m_stepCount - start;
		}

		// Calculate the minimum and maximum values in a range.
		// Because counter is monotonic, we need to calculate only the first and
		// last value.
		public void GetMinMaxValue(ulong start, ulong count, out MVValue min, out MVValue max) {
			// parameter type: MVIndex, MVIndex, MVIndex
			// return type: MVValue, MVValue

			// first check if we have a rollover in this range.
			if (ContainsRollover(start, count)) {
				// our range has a rollover.
				MVValueSequence seq = InternalGetSequenceWithoutRollover(start, count);
				// The split sequence is rebased to index 0, so the same count is queried from 0.
				seq.GetMinMaxValue(0, count, out min, out max);
				return;
			}
			MVValue firstValue;
			if (start > 0)
				firstValue = m_start.Add(m_step.Multiply(start, m_config.length), m_config.length);
			else {
				firstValue = m_start;
			}
			// The last value is computed from the base start; since the range has no rollover it
			// is the other extreme.
			MVValue lastValue = m_start.Add(m_step.Multiply(start + count - 1, m_config.length), m_config.length);

			if (firstValue.LessThan(lastValue)) {
				min = firstValue;
				max = lastValue;
			}
			else {
				min = lastValue;
				max = firstValue;
			}
		}

		// Return the minimum number of low bits which are guaranteed to vary over the given range.
		// Always returns MaxValue for length=1; otherwise returns the step, because we are
		// strictly monotonic.
		public int GetLowBitOfVariance(ulong start, ulong count) {
			// A single value varies in no bit, so MaxValue is returned.
			if (count == 1)
				return int.MaxValue;
			else
				return m_step.GetLowBit();
		}

		// Return true if a range of this sequence holds the same values as a range of "other".
		public bool RangeEquals(ulong myStart, MVValueSequence other, ulong otherStart, ulong count) {
			if (other as MVCounter == null) {
				// A non-counter clipped to the range may become a counter, allowing the
				// constant-time comparison below.
				MVValueSequence otherClipped = other.Limit(otherStart, count);
				if (otherClipped as MVCounter == null) {
					// tough luck.  run through the enumerators and compare the values.
					MVCounterEnumerator myE = this.GetSubsetEnumerator(myStart, count) as MVCounterEnumerator;
					MVValueSequenceEnumerator otherE = other.GetSubsetEnumerator(otherStart, count);
					while (myE.MoveNext() && otherE.MoveNext())
						if (!myE.Current.Equals(otherE.Current))
							return false;
					return true;	// no omissions
				}
				else {
					otherStart = 0;
					other = otherClipped;
				}
			}
			MVCounter otherM = other as MVCounter;
			
			// For one element the steps need not match; otherwise equal steps and equal first
			// values make the ranges equal.
			return (count == 1 || m_step.Equals(otherM.m_step)) &&
			GetValue(myStart).Equals(otherM.GetValue(otherStart));
		}

		// Return a sequence which is the result of adding a constant number to each value in this sequence.
		// This has the opposite effect as "remapidtovalue()".
		public MVValueSequence Add(MVValue amount) {
			// return type: same as this
			return new MVCounter(m_start.Add(amount, m_config.length), m_step, m_stepCount, m_trafficId, m_config);
		}

		// Return a sequence which is the result of multiplying each value in this sequence by a constant number.
		// This has the opposite effect as "remapidtovalue()".
		public MVValueSequence Multiply(ulong amount) {
			// return type: same as this
			return new MVCounter(m_start.Multiply(amount, m_config.length), m_step.Multiply(amount, m_config.length),
				m_stepCount, m_trafficId, m_config);
		}

		// Return a sequence which is the result of adding "other" to this sequence.  Some sequence types can propagate
		// this operation to subsequences; others will simply make a list which wraps this and "other".
		public MVValueSequence Add(MVValueSequence other) {
			// return type: same as "other"
			return MVInternalUtils_AddSequence.AddSeq(this, other);
		}

		public bool IsConst() {
			// An invalid start counts as constant because GetValue returns it for every index.
			return m_stepCount == 1 || m_step.IsZero() || m_start.GetValueType() != MVValueType.kNormal;
		}

		public bool IsValueAndIdConst() {
			return IsConst();
		}

		public bool IsNondecreasing(ulong start, ulong count) {
			// parameter type: MVIndex, MVIndex
			if (count < 2 || m_step.IsZero())
				return true;
			// A non-wrapping run with an upward step is nondecreasing.
			bool isIncreasing = !m_start.Add(m_step, m_config.length).LessThan(m_start);
			return isIncreasing && !ContainsRollover(start, count);
		}

		public override bool Equals(object obj) {
			return MVInternalUtils_Equality.Equals(this, obj);
		}

		public override int GetHashCode() {
			return MVInternalUtils_Equality.GetHashCode(this);
		}

		// Multi has no lens!
		public MVValueSequence ReverseLens(MVValueSequence childSequence, MVValueSequence childIndexes) {
			throw new Exception("MVCounter cannot use Reverse Lens (because it has no children)");
		}

		// Return a sequence representing the answers to the question, "What is the N-th smallest value in this
		// sequence, in the range [start, start+count)?"
		// This sequence is *always* 64-bit regardless of the original sequence.
		// Counter always returns an ascending sequence.
		public MVValueSequence CreateSortedIndex(ulong start, ulong count) {
			MVValueSequence result;

			// first check if we have a rollover in this range.
			if (ContainsRollover(start, count)) {
				// our range has a rollover.
				MVValueSequence seq = InternalGetSequenceWithoutRollover(start, count);
				MVValueSequence seq2 = seq.CreateSortedIndex(0, count);
				// Indexes from the split sequence start at 0, so start is added back to make them
				// absolute.
				return seq2.Add(new MVInt64(start));
			}

			if (IsNondecreasing(start, count)) {
				result = new MVCounter(new MVInt64(start), new MVInt64(1UL), count,
					"", new MVConfig(MVValueFormat.kDecimal, 64));
			}
			else {
				// A step of UInt64.MaxValue in 64 bits is -1, so indexes run from start+count-1
				// down to start.
				result = new MVCounter(new MVInt64(start+count-1), new MVInt64(UInt64.MaxValue), count,
					"", new MVConfig(MVValueFormat.kDecimal, 64));
			}
			return result;
		}

		// Return a sequence representing the answers to the question, "What is the N-th smallest value in this
		// sequence, in the range [start, start+count)?", along with a "duplicate" bit for the Nth index.
		// This sequence is *always* 64-bit regardless of the original sequence.
		// Counter always returns an ascending sequence.
		// "dupStatus" always returns an all-zero sequence for a counter with a nonzero step; with a
		// zero step, every element after the first is flagged as a duplicate.
		public MVValueSequence CreateSortedIndexWithDupStatus(ulong start, ulong count,
				out MVValueSequence dupStatus) {
			MVValueSequence result;

			// first check if we have a rollover in this range.
			if (ContainsRollover(start, count)) {
				// our range has a rollover.
				MVValueSequence seq = InternalGetSequenceWithoutRollover(start, count);
				MVValueSequence seq2 = seq.CreateSortedIndexWithDupStatus(0, count, out dupStatus);
				return seq2.Add(new MVInt64(start));
			}

			if (IsNondecreasing(start, count)) {
				result = new MVCounter(new MVInt64(start), new MVInt64(1UL), count,
					"", new MVConfig(MVValueFormat.kDecimal, 64));
			}
			else {
				result = new MVCounter(new MVInt64(start + count - 1), new MVInt64(UInt64.MaxValue), count,
					"", new MVConfig(MVValueFormat.kDecimal, 64));
			}

			// With a zero step all values are equal, so only the first index is not a duplicate.
			if (count > 1 && m_step.IsZero()) {
				if (count == 2)
					dupStatus = new MVCounter(MVInt32.Zero, MVInt32.One, 2,
						"", new MVConfig(MVValueFormat.kDecimal, 32));
				else
					dupStatus = new MVList(new MVValueSequence[] {
						new MVCounter(MVInt32.Zero, MVInt32.Zero, 1,
						"", new MVConfig(MVValueFormat.kDecimal, 32)),
						new MVCounter(MVInt32.One, MVInt32.Zero, count-1,
						"", new MVConfig(MVValueFormat.kDecimal, 32)) });
			}
			else
				dupStatus = new MVCounter(MVInt32.Zero, MVInt32.Zero, count,
					"", new MVConfig(MVValueFormat.kDecimal, 32));

			return result;
		}

		// extract the values accorsing to the provided indexes sequence
		public MVValueSequence ExtractValues(MVValueSequence indexes) {
			return MVInternalUtils_ExtractValues.ExtractValues(this, indexes);
		}

		// Produce the same values, but in the opposite order.
		public MVValueSequence ReverseOrder() {
			// The new start is the last value; passing false stores the negated step so the order
			// reverses.
			return new MVCounter(m_start.Add(m_step.Multiply(m_stepCount-1,
				m_config.length), m_config.length), m_step, m_stepCount, false, m_trafficId, m_config);
		}

		// Logical-not all of the values in the sequence.
		public MVValueSequence LogicalNot(MVValue other) {
			// A constant run maps to other where the value is zero and to zero elsewhere.
			if (IsConst()) {
				if (m_start.IsZero())
					return new MVCounter(other, other.GetZero(), m_stepCount, m_trafficId, m_config);
				else
					return new MVCounter(other.GetZero(), other.GetZero(), m_stepCount, m_trafficId, m_config);
			}
			else if (ContainsRollover(0, m_stepCount)) {
				// split the sequence at its rollovers first.
				MVValueSequence seqNoRo = InternalGetSequenceWithoutRollover(0, m_stepCount);
				return seqNoRo.LogicalNot(other);
			}
			else if (m_start.IsZero()) {
				// create a special list with the following components:
				// count 1, not(start)
				// count m_step-1, other.getZero()
				MVSequenceBuilder builder = new MVSequenceBuilder(m_config);
				builder.Add(other, m_trafficId);
				builder.AddMultiple(other.GetZero(), m_trafficId, m_stepCount - 1);
				return builder.Get();
			}
			else if (GetValue(m_stepCount-1).IsZero()) {
				// create a special list with the following components:
				// count m_step-1, other.getZero()
				// count 1, not(start+(step*(stepCount-1)))
				MVSequenceBuilder builder = new MVSequenceBuilder(m_config);
				builder.AddMultiple(other.GetZero(), m_trafficId, m_stepCount - 1);
				builder.Add(other, m_trafficId);
				return builder.Get();
			}
			else
				return new MVCounter(other.GetZero(), other.GetZero(), m_stepCount, m_trafficId, m_config);
		}

		// Convert this sequence from one value type to another, such as for "tmpz = header[2:0]".
		private MVValue noChangeDel(MVValue val) { return val; }
		public MVValueSequence ConvertValueType(ValueTypeConvertDelegate convertDel, MVConfig newConfig) {
			// Same width and no conversion keep the values; only the config changes.
			if (convertDel == null && m_config.length == newConfig.length)
				return new MVCounter(m_start, m_step, m_stepCount, true, m_trafficId, newConfig);
			else if (m_config.length != newConfig.length && ContainsRollover(0, m_stepCount)) {
				// we must cut off any rollovers due to the lens.
				return InternalGetSequenceWithoutRollover(0, m_stepCount).
					ConvertValueType(convertDel, newConfig);
			}

			ValueTypeConvertDelegate del = convertDel != null ? convertDel : noChangeDel;
			MVValue v0 = del(m_start);

			MVValue v1 = del(m_start.Add(m_step, m_config.length));

			// The new step is taken from the first two converted values, so the conversion must be
			// affine over the run.
			MVValue newStep = v1.Subtract(v0, newConfig.length);
			return new MVCounter(v0, newStep, m_stepCount, true, m_trafficId, newConfig);
		}
	
		// This is a specialized version of GetCountBeforeRollover() for MVInt32,
		// which performs arithmetic faster without using virtual methods.
		private ulong GetCountBeforeRollover32(ulong startIdx, int bits) {
			uint start = ((MVInt32)m_start).GetAsUInt();
			uint step = ((MVInt32)m_step).GetAsUInt();
			// With bits=32 the shift would wrap, so the all-ones mask is chosen directly; for
			// bits=8 the mask is 0xFF.
			uint mask = (uint)((bits >= 32) ? -1 : (1 << bits)-1);
			uint value0 = (start + (uint)(step * startIdx)) & mask;
			// Direction is read from one step: if adding the step leaves the masked value smaller,
			// the step is treated as a negative (two's-complement) decrement.
			bool isInc = ((value0 + step) & mask) >= value0;
			uint abs_step;
			uint rollover;
			if (isInc) {
				abs_step = step;
				// Distance to the top of the field; for an 8-bit field starting at 250, rollover
				// is 5, so with step 2 the run holds 250,252,254 and wraps after index 2.
				rollover = (~value0) & mask;
			}
			else {
				// Two's-complement magnitude of a downward step, so step 0xFE in 8 bits gives
				// abs_step 2.
				abs_step = (~step+1) & mask;
				rollover = value0;
			}
			// Clamped to the remaining count so a run that never wraps reports its full length
			// plus one rather than a larger value.
			ulong firstRolloverDelta = Math.Min((ulong)(rollover / abs_step),
				GetCount() - startIdx);
			return firstRolloverDelta + 1;
		}

		// 64-bit version.  Furthermore, it takes into account max-value overflow!!
		private ulong GetCountBeforeRollover64(ulong startIdx, int bits) {
			ulong start = ((MVInt64)m_start).GetAsULong();
			ulong step = ((MVInt64)m_step).GetAsULong();
			ulong mask = (ulong)((bits >= 64) ? -1L : (1L << bits)-1);
			ulong value0 = (start + step * startIdx) & mask;
			bool isInc = ((value0 + step) & mask) >= value0;
			ulong abs_step;
			ulong rollover;
			if (isInc) {
				abs_step = step;
				rollover = (~value0) & mask;
			}
			else {
				abs_step = (~step+1) & mask;
				rollover = value0;
			}
			ulong firstRolloverDelta = Math.Min(rollover / abs_step,
				GetCount() - startIdx);
			// Guards the +1 below from wrapping to zero when the clamp left ulong.MaxValue.
			if (firstRolloverDelta == ulong.MaxValue)
				return ulong.MaxValue;
			return firstRolloverDelta + 1;
		}

		// 128-bit version.  Furthermore, it takes into account max-value overflow!!
		private ulong GetCountBeforeRollover128(ulong startIdx, int bits) {
			uint128 start = ((MVInt128)m_start).GetAsUint128();
			uint128 step = ((MVInt128)m_step).GetAsUint128();
			uint128 mask = (bits >= 128) ? uint128.MaxValue
				: (((uint128.One << bits)) - uint128.One);
			uint128 value0 = (start + step * startIdx) & mask;
			bool isInc = ((value0 + step) & mask) >= value0;
			uint128 abs_step;
			uint128 rollover;
			if (isInc) {
				abs_step = step;
				rollover = (~value0) & mask;
			}
			else {
				abs_step = (~step + uint128.One) & mask;
				rollover = value0;
			}
			ulong firstRolloverDelta;
			// When the step fits in 64 bits and rollover is at least step shifted by 64, the
			// quotient exceeds 64 bits, so it is saturated to MaxValue instead of truncated.
			if (abs_step.Most == 0 && rollover >= (abs_step << 64))
				firstRolloverDelta = UInt64.MaxValue;
			else {
				// note that we cannot simply divide by abs_step.Least; we also have to compare
				// the result to abs_step.Most.
				firstRolloverDelta = (rollover / abs_step).Least;
			}
			ulong ret = Math.Min(firstRolloverDelta, GetCount() - startIdx);
			if (ret == ulong.MaxValue) {
				return ulong.MaxValue;
			}
			return ret + 1;
		}

		// Return the number of items before this sequence begins to roll over.
		private ulong GetCountBeforeRollover(ulong startIdx) {
			// The cached first rollover answers any index before it without arithmetic; a zero
			// cache never matches because startIdx is unsigned.
			if (startIdx < m_firstRollover) {
				return m_firstRollover - startIdx;
			}

			if (m_start is MVInt32) {
				return GetCountBeforeRollover32(startIdx, m_config.length);
			}
			if (m_start is MVInt64) {
				return GetCountBeforeRollover64(startIdx, m_config.length);
			}
			if (m_start is MVInt128) {
				return GetCountBeforeRollover128(startIdx, m_config.length);
			}
			// Generic path for value types without a specialized version; relies on Divide and
			// Invert of the value type.
			MVValue start = GetValue(startIdx);
			bool isInc = !start.Add(m_step, m_config.length).LessThan(start);
			MVValue absStep = isInc ? m_step : m_step.GetZero().Subtract(m_step, m_config.length);
			MVValue startOrInvertStart = isInc ? start.Invert(m_config.length) : start;
			ulong firstRolloverDelta = Math.Min(startOrInvertStart.Divide(absStep),
				GetCount() - startIdx);	// clamp to count, not rollover, because GetCount() handles all-same-value case
			if (firstRolloverDelta == ulong.MaxValue) {
				return ulong.MaxValue;
			}
			return firstRolloverDelta + 1;
		}

		// Return true if the sequence contains a rollover.
		private bool ContainsRollover(ulong start, ulong count) {
			// Constant runs never wrap, and types without division cannot be measured, so both
			// report no rollover.
			if (IsConst()) {
				return false;
			}
			if (!m_start.SupportsDivision()) {
				return false;
			}
			// A count before rollover that is smaller than the requested count means the values
			// wrap inside the range.
			return GetCountBeforeRollover(start) < count;
		}

		// Return a range in this sequence, without overflow past the max value.
		private MVValueSequence InternalGetSequenceWithoutRollover(ulong start,
				ulong count) {
			// All-ones value for the field width, used to find its highest bit.
			MVValue maxValueToStep = m_step.GetZero().Subtract(m_step.GetOne(), m_config.length);
			// Number of bits the step can move through before the pattern of low bits repeats.
			int bitsToChange = maxValueToStep.GetHighBit() - m_step.GetLowBit();
			if (bitsToChange < 63) {
				// generate a meshed sequence for subsequences of length (1 << (bitsToChange+1)) or greater.
				ulong subseqLength = (ulong)2 << bitsToChange;
				if (count > subseqLength) {
					MVCounter testRange = new MVCounter(GetValue(start), m_step, subseqLength,
						m_trafficId, m_config);
					// The period itself is split only if it wraps; otherwise it is meshed as is.
					if (testRange.GetCountBeforeRollover(0) < subseqLength) {
						return new MVMeshedSequence(
							testRange.InternalGetSequenceWithoutRollover(0, subseqLength), 1, count);
					}
					else
						return new MVMeshedSequence(testRange, 1, count);
				}
			}

			// generate a list for short sequences.
			MVListBuilder builder = new MVListBuilder();
			ulong countDown = start;
			while (countDown < start+count) {
				// get contiguous subsequences of increasing values.  We do this by calling
				// "GetCountBeforeRollover" repeatedly.
				ulong subsequenceLen = GetCountBeforeRollover(countDown);
				// The last run is cut so the pieces sum exactly to count.
				if (countDown + subsequenceLen > start+count) {
					subsequenceLen = start+count - countDown;
				}
				MVCounter seq = new MVCounter(GetValue(countDown), m_step, subsequenceLen,
					m_trafficId, m_config);
				builder.Add(seq);
				countDown += subsequenceLen;
			}
			return builder.Get();
		}

		// If a range in the sequence contains a rollover (i.e. the value would exceed what the field allows),
		// return a modified version of the sequence in which the rollover is split into two subsequences.
		public MVValueSequence GetSequenceWithoutRollover(ulong start, ulong count) {
			if (!ContainsRollover(start, count)) {
				return this;
			}
			return InternalGetSequenceWithoutRollover(start, count);
		}

		// Search a range of this sequence for the values in [searchLow, searchHigh].
		public bool BinarySearchValueRange(MVValue searchLow, MVValue searchHigh, ulong searchStart, ulong searchCount,
				out ulong matchStart, out ulong matchCount) {
			return MVInternalUtils_BinarySearchValueRange.BinarySearchValueRange(this, searchLow, searchHigh,
				searchStart, searchCount, out matchStart, out matchCount);
		}

		// Negate the sequence.
		public MVValueSequence Negate() {
			return new MVCounter(m_start.Negate(m_config.length), m_step.Negate(m_config.length),
				m_stepCount, true, m_trafficId, m_config);
		}

		// Subtract other from this.
		public MVValueSequence Subtract(MVValueSequence other) {
			return MVInternalUtils_AddSequence.SubtractSeq(this, other);
		}

		// ===========================
		// nested class MVCounterEnumerator
		public class MVCounterEnumerator : MVValueSequenceEnumerator {
			private MVCounter c;
			private MVValue current;
			private ulong start;
			private ulong remaining;

			public MVCounterEnumerator(MVCounter counter, ulong startIdx, ulong count) {
				c = counter;
				current = null;
				start = startIdx;
				remaining = count;
			}

			public bool MoveNext() {
				if (remaining == 0)
					return false;

				// The first call computes the starting value; later calls add one step, wrapping
				// at the field width.
				if (current == null)
					current = c.GetValue(start);
				else
					current = current.Add(c.m_step, c.GetConfig().length);
				
				--remaining;
				return true;
			}

			public MVValue Current {
				get { return current; }
			}

			public string TrafficId {
				get { return c.m_trafficId; }
			}
		}
		public class MVCounterEnumeratorWrapper {
			private MVCounterEnumerator e;
			public MVCounterEnumeratorWrapper(MVCounterEnumerator e) { this.e = e; }

			// provide foreach() a generator
			public MVCounterEnumerator GetEnumerator() {
				// Returns the same enumerator every time, so the wrapper supports only one
				// foreach.
				return e;
			}
		}
		// end nested class MVCounterEnumerator/Wrapper
		// ===========================
	}
}
