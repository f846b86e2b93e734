/*
 * Produces a seeded sequence of distinct values min + k*step, with k in [0, m_rangeMax], by
 * passing each logical position through a keyed permutation of that index range. Element i sits at
 * position m_start + i*m_stride. The permutation (SRS32/SRS64/SRS128 natively, SRSGetAt on MVValue
 * arithmetic) pairs the index with key - index modulo the current range size and swaps on a hash
 * bit; it then halves the range and stops once the index lands in the upper half. Keys come from
 * the generators in UniformRandom seeded with m_seed, and BuildKeys precomputes them so Flatten
 * can evaluate many positions in parallel, 128 at a time when enumerating. Transform methods
 * either build a new instance with adjusted start, stride, bounds or id, or materialize values
 * through Flatten and delegate to the resulting array.
 */
using MultiValue;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MultiValue
{
public class MVRandomNoDups : MVValueSequence
{
    /// <summary>
    /// Returns how many values fit between min and max at the given step: (max - min) / step + 1.
    /// For example, min 3, max 15 and step 4 give 12 / 4 + 1 = 4. A quotient already equal to
    /// ulong.MaxValue is returned as is, so the +1 cannot wrap to zero. A null step counts as one.
    /// </summary>
    public static ulong GetMaximumSequenceCount(MVValue min, MVValue max, MVValue step, int bits)
    {
        if (!min.SupportsDivision())
            throw new Exception("Unsupported MVValue type in MVRandomNoDups");

        MVValue stepVal = step != null ? step : min.GetOne();
        ulong res = max.Subtract(min, bits).Divide(stepVal);

        if (res == ulong.MaxValue)
            return ulong.MaxValue;

        return res + 1ul;
    }

    /// <summary>
    /// Public constructors start at position 0 with stride 1; count is not checked here against
    /// GetMaximumSequenceCount.
    /// </summary>
    public MVRandomNoDups(MVValue min, MVValue max, MVValue step, uint seed, ulong count, string id, MVConfig cfg) :
    this(min, max, step, seed, 0ul, count, 1ul, id, cfg)
    {}

    public MVRandomNoDups(MVValue min, MVValue max, MVValue step, uint seed, ulong count, MVConfig cfg) :
    this(min, max, step, seed, 0ul, count, 1ul, "", cfg)
    {}

    /// <summary>
    /// Full constructor, also used by Limit, ReverseOrder, RemapIds and the arithmetic transforms;
    /// start and stride select which positions of the permutation domain this instance exposes.
    /// </summary>
    internal MVRandomNoDups(MVValue min, MVValue max, MVValue step, uint seed, ulong start, ulong count, ulong stride, string id, MVConfig cfg)
    {
        if (step != null && step.IsZero())
            throw new Exception("Step cannot be zero in MVRandomNoDups");

        if (!min.SupportsDivision())
            throw new Exception("Unsupported MVValue type in MVRandomNoDups");

        m_min = min;
        m_max = max;
        m_seed = seed;
        m_step = step;
        m_id = id;
        m_cfg = cfg;

        m_start = start;
        m_count = count;
        m_stride = stride;

        // m_rangeMax becomes the largest step index, (max - min) / step, so the value range holds
        // m_rangeMax + 1 entries. For example, min 10, max 40 and step 5 give 6, covering 10, 15,
        // ..., 40.
        m_rangeMax = max.Subtract(min, m_cfg.length);
        if (step != null)
        {
            // A step equal to one is stored as null, so later code skips the multiply and the XML
            // omits stepValue; the plain difference is already the index range then.
            if (step.GetOne().Equals(step))
                m_step = null;
            else
                m_rangeMax = m_rangeMax.DivideSame(step);
        }
    }

    /// <summary>
    /// Swap decision for SRSGetAt: the stable hash of the pair's larger member is multiplied by
    /// (round + 1), (seed + 1) and a fixed constant, then bit 27 is tested. Callers pass the inner
    /// iteration counter as round, so each iteration of a round gets its own bit for the same pair.
    /// </summary>
    private bool GenBool(MVValue pos, int round)
    {
        return (((int)pos.GetStableHash() * (round+1) * (int)(m_seed+1) * 747796405) & (0x08000000)) == 0;
    }

    /// <summary>
    /// Native 32-bit counterpart of GenBool, multiplying the value itself instead of its stable
    /// hash.
    /// </summary>
    private bool GenBool32(UInt32 pos, int round)
    {
        return (((int)(pos * (round+1) * (int)(m_seed+1) * 747796405)) & (0x08000000)) == 0;
    }

    /// <summary>
    /// Folds the 64-bit position to 32 bits by XORing its halves, then applies the same
    /// multiply-and-test as GenBool32.
    /// </summary>
    private bool GenBool64(ulong pos, int round)
    {
        UInt32 val32 = (UInt32)(((UInt32)(pos >> 0)) ^ ((UInt32)(pos >> 32)));
        return (((int)(val32 * (round+1) * (int)(m_seed+1) * 747796405)) & (0x08000000)) == 0;
    }

    /// <summary>
    /// Folds 128 bits to 64 and then to 32 by XOR before the same test.
    /// </summary>
    private bool GenBool128(uint128 pos, int round)
    {
        ulong val64 = pos.Most ^ pos.Least;
        UInt32 val32 = (UInt32)(((UInt32)(val64 >> 0)) ^ ((UInt32)(val64 >> 32)));
        return (((int)(val32 * (round+1) * (int)(m_seed+1) * 747796405)) & (0x08000000)) == 0;
    }

    /// <summary>
    /// Wraps a raw index in the MVValue type of m_rangeMax so SRSGetAt can use MVValue arithmetic;
    /// for MVInt32 the index is truncated to 32 bits.
    /// </summary>
    private MVValue MakeValue(ulong idx)
    {
        if (m_rangeMax is MVInt32)
            return new MVInt32((UInt32)idx);

        if (m_rangeMax is MVInt48)
            return new MVInt48(idx);

        if (m_rangeMax is MVInt64)
            return new MVInt64(idx);

        if (m_rangeMax is MVInt128)
            return new MVInt128((uint128)(idx));

        throw new Exception("Unsupported type");
    }

    // Native UInt32 inner loop
    //-----------------------------------------
    private static class UniformRandom
    {
        /// <summary>
        /// Multiplier and increment shared by the 64-bit linear congruential steps below.
        /// </summary>
        private const ulong kPcgMult64 = 6364136223846793005UL;
        private const ulong kPcgInc64  = 1442695040888963407UL;  // Or an arbitrary odd constant

        /// <summary>
        /// Forces the state odd, since the multiply-only step in Get32 has no increment; seed 5
        /// gives state 11.
        /// </summary>
        private static ulong Init32(UInt32 seed)
        {
            return ((ulong)seed << 1) | 1;
        }

        /// <summary>
        /// Advances the state by multiplication alone, then XOR-shifts it and shifts right by 22
        /// plus the state's top three bits to get 32 output bits.
        /// </summary>
        private static UInt32 Get32(ref ulong state)
        {
            state = unchecked(state * kPcgMult64);

            UInt32 res = (UInt32)(((state >> 22) ^ state) >> (int)((state >> 61) + 22));

            return res;
        }

        /// <summary>
        /// Unbiased draw in [0, range): the 32-bit output times range is a 64-bit product whose
        /// high half is the result, and products whose low half is below threshold are redrawn.
        /// With threshold = 2^32 mod range (4 for range 6), every result is reached by equally many
        /// raw outputs.
        /// </summary>
        private static UInt32 GetBounded32(ref ulong state, UInt32 range, UInt32 threshold)
        {
            ulong v = Get32(ref state);
            ulong m64 = v * range;

            while ((UInt32)m64 < threshold)
            {
                v = Get32(ref state);
                m64 =  v * range;
            }

            return (UInt32)(m64 >> 32);
        }

        /// <summary>
        /// Common shape of the key sources: SetBounds fixes the inclusive maximum for the coming
        /// draws, and NextBounded returns the next key in [0, that maximum].
        /// </summary>
        public interface IUniformRandomGenerator
        {
            void SetBounds(MVValue rangeMaxValue);
            MVValue NextBounded();
        }

        private class Uniform32 : IUniformRandomGenerator
        {
            ulong m_state;
            UInt32 m_range;
            UInt32 m_threshold;

            public Uniform32(UInt32 seed)
            {
                m_state = Init32(seed);
            }

            public void SetBounds(MVValue rangeMaxValue)
            {
                // range is rangeMax + 1, and a rangeMax of 0xFFFFFFFF wraps it to 0, which marks
                // the full 32-bit range. threshold is 2^32 mod range computed through negation;
                // for example, range 6 gives 4.
                m_range = ((MVInt32)rangeMaxValue).GetAsUInt() + 1;
                m_threshold = (m_range == 0) ? 0 : (UInt32)(-(long)m_range) % m_range;
            }

            public MVValue NextBounded()
            {
                // With the full range every raw output is valid, so no rejection is needed.
                if (m_range == 0)
                    return new MVInt32(Get32(ref m_state));

                else
                    return new MVInt32(GetBounded32(ref m_state, m_range, m_threshold));
            }
        }
        //-----------------------------------------

        // Native UInt48 inner loop
        //-----------------------------------------
        private static ulong Init64(UInt32 seed)
        {
            // Seeds the 64-bit state by applying one LCG step to the seed offset by the increment.
            return unchecked((kPcgInc64 + seed) * kPcgMult64 + kPcgInc64);
        }

        /// <summary>
        /// LCG step with increment. The output is the state XORed with itself shifted right by 5
        /// plus its top five bits, then multiplied by a fixed constant, then XORed with itself
        /// shifted right by 43.
        /// </summary>
        private static ulong Get64(ref ulong state)
        {
            state = unchecked(state * kPcgMult64 + kPcgInc64);

            ulong val = unchecked((state >> (int)((state >> 59) + 5) ^ state) * 12605985483714917081ul);
            val = (val >> 43) ^ val;

            return val;
        }

        /// <summary>
        /// 64-bit form of the multiply-and-reject draw: uint128.Multiply forms the full 128-bit
        /// product of output and range, the low half is tested against threshold, and the high half
        /// is the result in [0, range).
        /// </summary>
        private static ulong GetBounded64(ref ulong state, ulong range, ulong threshold)
        {
            ulong v = Get64(ref state);

            ulong low;
            ulong high;
            uint128.Multiply(v, range, out high, out low);
            while (low < threshold)
            {
                v = Get64(ref state);
                uint128.Multiply(v, range, out high, out low);
            }

            return high;
        }

        private class Uniform48 : IUniformRandomGenerator
        {
            ulong m_state;
            ulong m_range;
            ulong m_threshold;

            public Uniform48(UInt32 seed)
            {
                m_state = Init64(seed);
            }

            public void SetBounds(MVValue rangeMaxValue)
            {
                // range and threshold follow the same rule as in Uniform64: range = rangeMax + 1
                // and threshold = 2^64 mod range.
                m_range = ((MVInt48)rangeMaxValue).GetAsULong() + 1;
                m_threshold = (ulong)(-(long)m_range) % (ulong)m_range;
            }

            public MVValue NextBounded()
            {
                return new MVInt48(GetBounded64(ref m_state, m_range, m_threshold));
            }
        }
        //-----------------------------------------

        // Native UInt64 inner loop
        //-----------------------------------------
        private class Uniform64 : IUniformRandomGenerator
        {
            ulong m_state;
            ulong m_range;
            ulong m_threshold;

            public Uniform64(UInt32 seed)
            {
                m_state = Init64(seed);
            }

            public void SetBounds(MVValue rangeMaxValue)
            {
                // A rangeMax of ulong.MaxValue wraps range to 0, meaning the full 64-bit range,
                // which NextBounded serves without rejection.
                m_range = ((MVInt64)rangeMaxValue).GetAsULong() + 1;
                m_threshold = (m_range == 0) ? 0 : (ulong)(-(long)m_range) % m_range;
            }

            public MVValue NextBounded()
            {
                if (m_range == 0)
                    return new MVInt64(Get64(ref m_state));

                else
                    return new MVInt64(GetBounded64(ref m_state, m_range, m_threshold));
            }
        }
        //-----------------------------------------

        // Native UInt128 inner loop
        //-----------------------------------------
        private static uint128 Init128(UInt32 seed)
        {
            // The high and low halves come from two LCG streams that share the multiplier but use
            // different increments and seed offsets.
            return new uint128(unchecked((kPcgInc64 + seed) * kPcgMult64 + kPcgInc64),
                               unchecked((17004049032820588208UL + seed) * kPcgMult64 + 17004049032820588208UL));
        }

        /// <summary>
        /// Steps both streams and applies the Get64 output mixing to each half separately.
        /// </summary>
        private static uint128 Get128(ref uint128 state)
        {
            state = new uint128(unchecked(state.Most * kPcgMult64 + kPcgInc64),
                                unchecked(state.Least * kPcgMult64 + 17004049032820588208UL));

            ulong m64 = unchecked((state.Most >> (int)((state.Most >> 59) + 5) ^ state.Most) * 12605985483714917081ul);
            m64 = (m64 >> 43) ^ m64;

            ulong l64 = unchecked((state.Least >> (int)((state.Least >> 59) + 5) ^ state.Least) * 12605985483714917081ul);
            l64 = (l64 >> 43) ^ l64;

            return new uint128(m64, l64);
        }

        /// <summary>
        /// Rejects raw values below threshold = 2^128 mod range, so the accepted count is a
        /// multiple of range and v % range is uniform.
        /// </summary>
        private static uint128 GetBounded128(ref uint128 state, uint128 range, uint128 threshold)
        {
            uint128 v;
            do
            {
                v = Get128(ref state);
            } while (v < threshold);

            return v % range;
        }

        private class Uniform128 : IUniformRandomGenerator
        {
            uint128 m_state;
            uint128 m_range;
            uint128 m_threshold;

            public Uniform128(UInt32 seed)
            {
                m_state = Init128(seed);
            }

            public void SetBounds(MVValue rangeMaxValue)
            {
                m_range = ((MVInt128)rangeMaxValue).GetAsUint128() + 1;
                // range 0 again means the full 128-bit width after rangeMax + 1 wrapped.
                m_threshold = (m_range == 0) ? new uint128(0, 0) : (-m_range) % m_range;
            }

            public MVValue NextBounded()
            {
                if (m_range == 0)
                    return new MVInt128(Get128(ref m_state));

                else
                    return new MVInt128(GetBounded128(ref m_state, m_range, m_threshold));
            }
        }
        //-----------------------------------------

        // Value inner loop
        //-----------------------------------------
        private class ArrayProvider : IUniformRandomGenerator
        {
            /// <summary>
            /// Replays keys precomputed by BuildKeys in order. SetBounds does nothing because the
            /// bounds were applied when the keys were drawn, so the consumer must request keys in
            /// the same round order BuildKeys used.
            /// </summary>
            MVValue[] m_vals;
            int m_idx;

            public ArrayProvider(MVValue[] vals)
            {
                m_vals = vals;
                m_idx = 0;
            }

            public void SetBounds(MVValue rangeMaxValue)
            {}

            public MVValue NextBounded()
            {
                return m_vals[m_idx++];
            }
        }

        /// <summary>
        /// A supplied key array wins over the type. Otherwise the generator's output type follows
        /// typeDesired, so the keys use the same arithmetic type as the caller.
        /// </summary>
        public static IUniformRandomGenerator CreateGenerator(MVValue typeDesired, UInt32 seed, MVValue[] vals)
        {
            if (vals != null)
                return new ArrayProvider(vals);

            if (typeDesired is MVInt32)
                return new Uniform32(seed);

            if (typeDesired is MVInt48)
                return new Uniform48(seed);

            if (typeDesired is MVInt64)
                return new Uniform64(seed);

            if (typeDesired is MVInt128)
                return new Uniform128(seed);

            throw new Exception("Unsupported type");
        }
        //-----------------------------------------
    }

    /// <summary>
    /// Native 32-bit permutation of position val within [0, rangeCount), where rangeCount 0 stands
    /// for 2^32. Each iteration pairs val with nm = (key - val) mod rangeCount; the partner of nm
    /// is val again and the swap bit depends only on the larger member, so each iteration is a
    /// bijection. After a round the range halves (floor): a val in the upper part is final and
    /// returned, otherwise the lower part is shuffled again.
    /// </summary>
    private UInt32 SRS32(UInt32 val, UInt32[] keys, UInt32 rangeCount)
    {
        int num_rounds = m_rangeMax.GetHighBit();
        // The first round uses 7 iterations per round and each later round 7 fewer, matching the
        // layout BuildKeys writes.
        int keys_for_valid_iter = 7 * num_rounds;
        int key_lookup = 0;

        for (int round = 0; round < num_rounds; round++)
        {
            for (int iters = 0; iters < keys_for_valid_iter; iters++)
            {
                // Keys are consumed strictly in order, so key_lookup always points into the slice
                // for the current round.
                UInt32 key = keys[key_lookup++];

                UInt32 nm = unchecked(key - val);
                // Wraps the difference back into [0, rangeCount): with rangeCount 10, key 3 and
                // val 7, nm is 3 - 7 + 10 = 6. With rangeCount 0 the addition changes nothing and
                // the plain 32-bit wrap already gives the right value.
                if (key < val)
                    nm = unchecked((UInt32)(nm + rangeCount));

                UInt32 test = val < nm ? nm : val;
                if (GenBool32(test, iters))
                    val = nm;
            }

            // Halving 2^32, held as 0, gives 2^31 explicitly; any other count halves with floor,
            // so 11 becomes 5.
            if (rangeCount == 0) rangeCount = 2147483648;
            else rangeCount >>= 1;
            // Positions at or above the halved count are settled. With 11 entries halved to 5, val
            // 7 is returned now while val 3 goes on to the next round.
            if (rangeCount <= val) return val;

            keys_for_valid_iter -= 7;
        }

        return val;
    }

    /// <summary>
    /// Same algorithm as SRS32 on 64-bit values, used for both MVInt48 and MVInt64 sequences.
    /// </summary>
    private UInt64 SRS64(UInt64 val, UInt64[] keys, UInt64 rangeCount)
    {
        int num_rounds = m_rangeMax.GetHighBit();
        int keys_for_valid_iter = 7 * num_rounds;
        int key_lookup = 0;

        for (int round = 0; round < num_rounds; round++)
        {
            for (int iters = 0; iters < keys_for_valid_iter; iters++)
            {
                UInt64 key = keys[key_lookup++];

                UInt64 nm = unchecked(key - val);
                if (key < val)
                    nm = unchecked(nm + rangeCount);

                UInt64 test = val < nm ? nm : val;
                if (GenBool64(test, iters))
                    val = nm;
            }

            // 0 stands for 2^64, so its half is 2^63.
            if (rangeCount == 0) rangeCount = 9223372036854775808UL;
            else rangeCount >>= 1;
            if (rangeCount <= val) return val;
            keys_for_valid_iter -= 7;
        }

        return val;
    }

    /// <summary>
    /// 128-bit form of SRS32; a zero rangeCount stands for 2^128 and halves to 2^127.
    /// </summary>
    private uint128 SRS128(uint128 val, uint128[] keys, uint128 rangeCount)
    {
        int num_rounds = m_rangeMax.GetHighBit();
        int keys_for_valid_iter = 7 * num_rounds;
        int key_lookup = 0;

        for (int round = 0; round < num_rounds; round++)
        {
            for (int iters = 0; iters < keys_for_valid_iter; iters++)
            {
                uint128 key = keys[key_lookup++];

                uint128 nm = unchecked(key - val);
                if (key < val)
                    nm = unchecked(nm + rangeCount);

                uint128 test = val < nm ? nm : val;
                if (GenBool128(test, iters))
                    val = nm;
            }

            if (rangeCount == 0) rangeCount = new uint128(9223372036854775808UL, 0UL);
            else rangeCount >>= 1;
            if (rangeCount <= val) return val;
            keys_for_valid_iter -= 7;
        }

        return val;
    }

    /// <summary>
    /// MVValue form of the permutation, used by GetValue. Here rangeCount is an inclusive maximum,
    /// not a count, so the wraparound adds rangeCount + 1. Without keys it draws them from a fresh
    /// generator seeded with m_seed and calls SetBounds each round, as BuildKeys does.
    /// </summary>
    private MVValue SRSGetAt(ulong idx, MVValue[] keys)
    {
        MVValue val = MakeValue(idx);
        MVValue rangeCount = m_rangeMax;
        MVValue one = rangeCount.GetOne();

        int cfgLength = m_cfg.length;

        UniformRandom.IUniformRandomGenerator rand = UniformRandom.CreateGenerator(val, m_seed, keys);

        int num_rounds = rangeCount.GetHighBit();
        int keys_for_valid_iter = 7 * num_rounds;

        for (int round = 0; round < num_rounds; round++)
        {
            rand.SetBounds(rangeCount);

            for (int iters = 0; iters < keys_for_valid_iter; iters++)
            {
                MVValue key = rand.NextBounded();

                MVValue nm = key.Subtract(val, cfgLength);
                if (key.LessThan(val))
                    nm = nm.Add(rangeCount, cfgLength).Add(one, cfgLength);

                MVValue test = val.LessThan(nm) ? nm : val;
                if (GenBool(test, iters))
                    val = nm;
            }

            // Halves the inclusive maximum: an even maximum m becomes m/2 - 1 and an odd one (m -
            // 1)/2, so the entry count becomes floor(count/2). For example, maximum 10 (11
            // entries) and maximum 9 (10 entries) both become 4 (5 entries).
            bool isOneMask = rangeCount.And(one).IsZero();

            rangeCount = rangeCount.Shift(-1, cfgLength);
            if (isOneMask)
                rangeCount = rangeCount.Subtract(one, cfgLength);

            // A val strictly above the new maximum lies in the settled upper part.
            if (rangeCount.LessThan(val)) return val;
            keys_for_valid_iter -= 7;
        }

        return val;
    }

    /// <summary>
    /// Draws every key the permutation will need, round by round, with the bound shrinking exactly
    /// as in SRSGetAt. The total is 7n + 7(n-1) + ... + 7 = 7n(n+1)/2 for n rounds, for example 42
    /// keys for 3 rounds.
    /// </summary>
    private MVValue[] BuildKeys()
    {
        int num_rounds = m_rangeMax.GetHighBit();
        int keys_for_valid_iter = 7 * num_rounds;
        int total_key_count = 7 * num_rounds * (num_rounds + 1) / 2;

        MVValue[] keys = new MVValue[total_key_count];
        MVValue rangeCount = m_rangeMax;

        // The generator type follows m_min and all keys come from one stream, so the array depends
        // on seed, range and type but not on any position.
        UniformRandom.IUniformRandomGenerator rand = UniformRandom.CreateGenerator(m_min, m_seed, null);

        MVValue one = rangeCount.GetOne();
        int cfgLength = m_cfg.length;

        int key_lookup = 0;
        for (int round = 0; round < num_rounds; round++)
        {
            rand.SetBounds(rangeCount);

            for (int iters = 0; iters < keys_for_valid_iter; iters++)
            {
                MVValue key = rand.NextBounded();
                keys[key_lookup++] = key;
            }

            bool isOneMask = rangeCount.And(one).IsZero();

            rangeCount = rangeCount.Shift(-1, cfgLength);
            if (isOneMask)
                rangeCount = rangeCount.Subtract(one, cfgLength);

            keys_for_valid_iter -= 7;
        }

        return keys;
    }

    /// <summary>
    /// Converts the keys to the primitive array type that the matching Flatten variant casts to,
    /// returned as object so callers can hold it without knowing the width. A type with no native
    /// variant gets the MVValue array back.
    /// </summary>
    private object BuildKeysNative()
    {
        MVValue[] keys = BuildKeys();

        if (m_rangeMax is MVInt32)
        {
            UInt32[] nativeKeys = new UInt32[keys.Length];
            for (int i=0; i<keys.Length; i++)
                nativeKeys[i] = ((MVInt32)(keys[i])).GetAsUInt();

            return nativeKeys;
        }

        if (m_rangeMax is MVInt48)
        {
            UInt64[] nativeKeys = new UInt64[keys.Length];
            for (int i=0; i<keys.Length; i++)
                nativeKeys[i] = ((MVInt48)(keys[i])).GetAsULong();

            return nativeKeys;
        }

        if (m_rangeMax is MVInt64)
        {
            UInt64[] nativeKeys = new UInt64[keys.Length];
            for (int i=0; i<keys.Length; i++)
                nativeKeys[i] = ((MVInt64)(keys[i])).GetAsULong();

            return nativeKeys;
        }

        if (m_rangeMax is MVInt128)
        {
            uint128[] nativeKeys = new uint128[keys.Length];
            for (int i=0; i<keys.Length; i++)
                nativeKeys[i] = ((MVInt128)(keys[i])).GetAsUint128();

            return nativeKeys;
        }

        return keys;
    }

    /// <summary>
    /// Each call without precomputed keys regenerates the whole key stream, so enumerating through
    /// ChunkedEnum is the cheaper way to read many values.
    /// </summary>
    public MVValue GetValue(ulong index)
    {
        return GetValue(index, null);
    }

    /// <summary>
    /// Maps the logical index to its permutation position, permutes it, scales by the step and
    /// offsets by min. For example, min 10, step 5 and a permuted index of 3 give 25.
    /// </summary>
    private MVValue GetValue(ulong index, MVValue[] keys)
    {
        var val = SRSGetAt(AdvanceIndex(m_start, index), keys);
        if (m_step != null)
            val = val.MultiplySame(m_step, m_cfg.length);

        return val.Add(m_min, m_cfg.length);
    }

    /// <summary>
    /// A single id covers every element.
    /// </summary>
    public string GetId(ulong index)
    {
        return m_id;
    }

    public ulong GetCount()
    {
        return m_count;
    }

    public MVConfig GetConfig()
    {
        return m_cfg;
    }

    public MVValue GetMinValue()
    {
        return m_min;
    }

    public MVValue GetMaxValue()
    {
        return m_max;
    }

    public MVValue GetStepValue()
    {
        return m_step;
    }

    public UInt32 GetSeed()
    {
        return m_seed;
    }

    internal ulong GetStartIndex()
    {
        return m_start;
    }

    internal ulong GetStride()
    {
        return m_stride;
    }

    /// <summary>
    /// Enumerator that builds the native keys once and materializes values 128 at a time through
    /// Flatten, so each chunk is computed in parallel and then read from an array.
    /// </summary>
    private class ChunkedEnum : MVValueSequenceEnumerator
    {
        const ulong m_chunkSize = 128;

        MVRandomNoDups m_r;
        MVValueSequenceEnumerator m_chunkEnum;
        ulong m_start;
        ulong m_remaining;
        object m_keys;

        /// <summary>
        /// start and count are logical indexes of this sequence; Flatten maps them to positions
        /// through m_start and m_stride.
        /// </summary>
        public ChunkedEnum(MVRandomNoDups r, ulong start, ulong count)
        {
            m_r = r;
            m_chunkEnum = null;
            m_start = start;
            m_remaining = count;
            m_keys = r.BuildKeysNative();
        }

        public bool MoveNext()
        {
            if (m_remaining == 0)
                return false;

            // A new chunk is made on the first call and whenever the previous one is exhausted;
            // its first MoveNext puts it on the chunk's first value.
            if (m_chunkEnum == null || !m_chunkEnum.MoveNext())
            {
                ulong subCount = m_chunkSize;
                // The last chunk is cut to what remains; for example, 300 values give chunks of
                // 128, 128 and 44.
                if (subCount > m_remaining)
                    subCount = m_remaining;

                m_chunkEnum = m_r.Flatten(m_start, subCount, m_keys).GetSubsetEnumerator(0, subCount);
                m_chunkEnum.MoveNext();

                m_start += subCount;
            }

            // Counts down once per value returned, ending the enumeration after exactly count
            // values.
            m_remaining--;

            return true;
        }

        public MVValue Current
        {
            get
            {
                return m_chunkEnum.Current;
            }
        }

        public string TrafficId
        {
            get
            {
                return m_r.GetId(0);
            }
        }
    }

    public MVValueSequenceEnumerator GetSubsetEnumerator(ulong start, ulong count)
    {
        return new ChunkedEnum(this, start, count);
    }

    /// <summary>
    /// Writes what is needed to rebuild the sequence: seed, start, count and stride as attributes,
    /// the id only when nonempty, and min, max and step as named value children. A unit step is
    /// held as null and so is omitted.
    /// </summary>
    public void GenerateXML(MVXmlWriter xw, MVXmlSerializationOptions opts)
    {
        xw.WriteStartElement("randomNoDups");
        xw.WriteAttributeString("seed", m_seed.ToString());
        xw.WriteAttributeString("start", m_start.ToString());
        xw.WriteAttributeString("count", m_count.ToString());
        xw.WriteAttributeString("stride", m_stride.ToString());
        if (m_id != "")
            xw.WriteAttributeString("id", m_id);

        xw.WriteStartElement("value");
        xw.WriteAttributeString("name", "minValue");
        xw.WriteString(m_min.Format(m_cfg.format));
        xw.WriteEndElement();

        xw.WriteStartElement("value");
        xw.WriteAttributeString("name", "maxValue");
        xw.WriteString(m_max.Format(m_cfg.format));
        xw.WriteEndElement();

        if (m_step != null)
        {
            xw.WriteStartElement("value");
            xw.WriteAttributeString("name", "stepValue");
            xw.WriteString(m_step.Format(m_cfg.format));
            xw.WriteEndElement();
        }

        xw.WriteEndElement();
    }

    /// <summary>
    /// The whole remainder shares one id.
    /// </summary>
    public ulong GetCountBeforeNextId(ulong start)
    {
        return m_count - start;
    }

    /// <summary>
    /// Scans from start and returns how many leading values lie outside [low, high], which is the
    /// offset of the first value inside; if none is inside, every scanned value is counted.
    /// </summary>
    public ulong GetCountBeforeValueRange(ulong start, MVValue low, MVValue high)
    {
        // Could do full search over entire range - should always be no-dups
        MVValueSequenceEnumerator itr = GetSubsetEnumerator(start, m_count - start);
        ulong idx = 0;
        while (itr.MoveNext())
        {
            MVValue val = itr.Current;
            if (!val.LessThan(low) && !high.LessThan(val))
                return idx;
            idx++;
        }

        return idx;
    }

    /// <summary>
    /// Counterpart of GetCountBeforeValueRange: counts the leading run of values inside [low, high]
    /// and stops at the first one outside.
    /// </summary>
    public ulong GetCountInValueRange(ulong start, MVValue low, MVValue high)
    {
        // Could do full search over entire range - should always be no-dups
        MVValueSequenceEnumerator itr = GetSubsetEnumerator(start, m_count - start);
        ulong idx = 0;
        while (itr.MoveNext())
        {
            MVValue val = itr.Current;
            if (val.LessThan(low) || high.LessThan(val))
                return idx;
            idx++;
        }

        return idx;
    }

    public ulong GetCountBeforeNextMVType(ulong start)
    {
        return m_count - start;
    }

    /// <summary>
    /// The first value seeds both min and max, so count is expected to be at least one.
    /// </summary>
    public void GetMinMaxValue(ulong start, ulong count, out MVValue min, out MVValue max)
    {
        var itr = GetSubsetEnumerator(start, count);

        itr.MoveNext();
        MVValue val = itr.Current;

        min = val;
        max = val;

        while (itr.MoveNext())
        {
            val = itr.Current;
            if (val.LessThan(min))
                min = val;

            if (max.LessThan(val))
                max = val;
        }
    }

    /// <summary>
    /// Returns the lowest bit position at which any two neighboring values differ, found by XORing
    /// consecutive values. It returns 0 early, since no lower answer exists, and int.MaxValue when
    /// fewer than two values are read.
    /// </summary>
    public int GetLowBitOfVariance(ulong start, ulong count)
    {
        var itr = GetSubsetEnumerator(start, count);

        itr.MoveNext();
        MVValue prev = itr.Current;

        int bits = int.MaxValue;
        while (itr.MoveNext())
        {
            MVValue test = itr.Current;
            int newbits = prev.XOR(test).GetLowBit();
            if (newbits < bits)
            {
                bits = newbits;
                if (bits == 0)
                    return 0;
            }
            prev = test;
        }

        return bits;
    }

    /// <summary>
    /// A null step is printed as one, the unit it stands for.
    /// </summary>
    public String ToString(MVValueFormat format)
    {
        return "[RandomNoDups" +
            " min=" + m_min.Format(format) +
            ",max=" + m_max.Format(format) +
            ",step=" + (m_step != null ? m_step.Format(format) : m_min.GetOne().Format(format)) +
        "]";
    }

    public override string ToString()
    {
        return ToString(MVValueFormat.kDebug);
    }

    /// <summary>
    /// Fast path: two instances with equal parameters whose ranges start at the same permutation
    /// position with the same stride yield the same values, so no element is compared. Otherwise
    /// both ranges are enumerated and compared pair by pair.
    /// </summary>
    public bool RangeEquals(ulong myStart, MVValueSequence other, ulong otherStart, ulong count)
    {
        MVRandomNoDups otherSeq = other as MVRandomNoDups;
        if (otherSeq != null &&
            m_min.Equals(otherSeq.m_min) &&
            m_max.Equals(otherSeq.m_max) &&
            Object.Equals(m_step, otherSeq.m_step) &&
            m_seed == otherSeq.m_seed &&
            m_cfg.Equals(otherSeq.m_cfg) &&
            AdvanceIndex(m_start, myStart) == otherSeq.AdvanceIndex(otherSeq.m_start, otherStart) &&
            m_stride == otherSeq.m_stride)
        {
            return true;
        }

        MVValueSequenceEnumerator itr = GetSubsetEnumerator(myStart, count);
        MVValueSequenceEnumerator otherItr = other.GetSubsetEnumerator(otherStart, count);
        while (itr.MoveNext() && otherItr.MoveNext())
        {
            if (!itr.Current.Equals(otherItr.Current))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Constant when the range has a single entry (m_rangeMax zero) or fewer than two elements are
    /// exposed.
    /// </summary>
    public bool IsConst()
    {
        if (m_rangeMax.IsZero() || m_count < 2)
        {
            // count may not inherently have a 0 entry, but this is a reasonable policy (exept min value is non-zero)
            return true;
        }

        return false;
    }

    public bool IsValueAndIdConst()
    {
        // There's no id, return const iff there are no values to vary
        return IsConst();
    }

    /// <summary>
    /// Scans consecutive values, and any decrease ends the scan with false.
    /// </summary>
    public bool IsNondecreasing(ulong start, ulong count)
    {
        if (IsConst())
            return true;

        var itr = GetSubsetEnumerator(start, count);

        MVValue prev = null;
        itr.MoveNext();
        prev = itr.Current;
        while (itr.MoveNext())
        {
            if (itr.Current.LessThan(prev))
                return false;

            prev = itr.Current;
        }

        return true;
    }

    public MVValueSequence ReverseLens(MVValueSequence childSequence, MVValueSequence childIndexes)
    {
        throw new Exception("MVRandomNoDups cannot use Reverse Lens (because it has no children)");
    }

    /// <summary>
    /// Materializes the first start + count values and lets the resulting array build the sorted
    /// index.
    /// </summary>
    public MVValueSequence CreateSortedIndex(ulong start, ulong count)
    {
        return Flatten(0, start + count, null).CreateSortedIndex(start, count);
    }

    public MVValueSequence CreateSortedIndexWithDupStatus(ulong start, ulong count, out MVValueSequence dupStatus)
    {
        return Flatten(0, start + count, null).CreateSortedIndexWithDupStatus(start, count, out dupStatus);
    }

    public bool BinarySearchValueRange(MVValue searchLow, MVValue searchHigh, ulong searchStart, ulong searchCount, out ulong matchStart, out ulong matchCount)
    {
        return MVInternalUtils_BinarySearchValueRange.BinarySearchValueRange(this, searchLow, searchHigh, searchStart, searchCount, out matchStart, out matchCount);
    }

    /// <summary>
    /// An unchanged id (string equality) returns this instance; otherwise a copy with the new id
    /// keeps every position parameter.
    /// </summary>
    public MVValueSequence RemapIds(RemapIdsDelegate remapDel)
    {
        string remapped = remapDel(m_id);
        if (remapped == m_id)
            return this;

        return new MVRandomNoDups(m_min, m_max, m_step, m_seed, m_start, m_count, m_stride, remapped, m_cfg);
    }

    /// <summary>
    /// A null result leaves the sequence unchanged. Otherwise it is replaced by an MVCounter built
    /// from the remapped value, its zero and m_count, keeping the id.
    /// </summary>
    public MVValueSequence RemapIdToValue(RemapIdToValueDelegate remapDel, MVConfig newConfig)
    {
        var remapped = remapDel(m_id);
        if (remapped == null)
            return this;

        return new MVCounter(remapped, remapped.GetZero(), m_count, m_id, newConfig);
    }

    /// <summary>
    /// Unlike RemapIdToValue, the result is not checked for null and the counter gets an empty id.
    /// </summary>
    public MVValueSequence RemapIdToValue2(RemapIdToValueDelegate remapDel, MVConfig newConfig)
    {
        var remapped = remapDel(m_id);
        return new MVCounter(remapped, remapped.GetZero(), m_count, "", newConfig);
    }

    public MVValueSequence RemapSequences(RemapSequencesDelegate remapDel)
    {
        return remapDel(this);
    }

    public MVValueSequence RemapSequences(MVRemapSequencesVisitor visitor)
    {
        // Visitors work on the materialized values.
        return Flatten(0, m_count, null).RemapSequences(visitor);
    }

    public MVValueSequence NormalizeSequence()
    {
        return this;
    }

    /// <summary>
    /// Shifting min and max together leaves m_rangeMax, and so the permutation, unchanged, so every
    /// value moves by amount.
    /// </summary>
    public MVValueSequence Add(MVValue amount)
    {
        return new MVRandomNoDups(m_min.Add(amount, m_cfg.length), m_max.Add(amount, m_cfg.length), m_step, m_seed, m_start, m_count, m_stride, m_id, m_cfg);
    }

    /// <summary>
    /// Scaling min, max and step keeps m_rangeMax while nothing overflows. For example, min 2, max
    /// 10 and step 2 (index range 4) times 3 give 6, 30 and 6, and 24 / 6 is again 4. An implicit
    /// unit step becomes an explicit step of amount.
    /// </summary>
    public MVValueSequence Multiply(ulong amount)
    {
        return new MVRandomNoDups(m_min.Multiply(amount, m_cfg.length),
                                  m_max.Multiply(amount, m_cfg.length),
                                  (m_step ?? m_min.GetOne()).Multiply(amount, m_cfg.length),
                                  m_seed, m_start, m_count, m_stride, m_id, m_cfg);
    }

    public MVValueSequence Add(MVValueSequence other)
    {
        return MVInternalUtils_AddSequence.AddSeq(this, other);
    }

    public MVValueSequence Negate()
    {
        return Flatten(0, m_count, null).Negate();
    }

    public MVValueSequence Subtract(MVValueSequence other)
    {
        return MVInternalUtils_AddSequence.SubtractSeq(this, other);
    }

    public MVValueSequence LimitToTop(ulong count)
    {
        return Limit(0, count);
    }

    /// <summary>
    /// Drops the first start elements and keeps the rest.
    /// </summary>
    public MVValueSequence LimitToBottom(ulong start)
    {
        return Limit(start, m_count - start);
    }

    /// <summary>
    /// The new element 0 is at this sequence's position for start, and the stride is kept, so the
    /// result reads the same positions.
    /// </summary>
    public MVValueSequence Limit(ulong start, ulong count)
    {
        ulong newStart = AdvanceIndex(m_start, start);
        return new MVRandomNoDups(m_min, m_max, m_step, m_seed, newStart, count, m_stride, m_id, m_cfg);
    }

    /// <summary>
    /// Strides compose by multiplication; for example, stride 2 limited with stride 3 reads every
    /// sixth position.
    /// </summary>
    public MVValueSequence Limit(ulong start, ulong count, ulong stride)
    {
        ulong newStart = AdvanceIndex(m_start, start);
        return new MVRandomNoDups(m_min, m_max, m_step, m_seed, newStart, count, m_stride * stride, m_id, m_cfg);
    }

    public MVValueSequence ExtractValues(MVValueSequence indexes)
    {
        return MVInternalUtils_ExtractValues.ExtractValues(this, indexes);
    }

    /// <summary>
    /// When min is nonzero and max is not below min, every value is nonzero, so the result is count
    /// zeros. Otherwise each element is checked: a zero maps to other and anything else to zero.
    /// </summary>
    public MVValueSequence LogicalNot(MVValue other)
    {
        MVValue zero = other.GetZero();

        if (m_min.IsZero() || m_max.LessThan(m_min))
        {
            var itr = GetSubsetEnumerator(0, m_count);
            MVSequenceBuilder builder = new MVSequenceBuilder(m_cfg);

            while (itr.MoveNext())
                builder.Add(itr.Current.IsZero() ? other : zero, "");

            return builder.Get();
        }

        return new MVCounter(zero, zero, m_count, "", m_cfg);
    }

    /// <summary>
    /// Starts at the last element's position and uses 1 + ~stride, the two's-complement negation,
    /// so AdvanceIndex steps backward through unsigned wraparound. For example, start 5, stride 1
    /// and count 3 give start 7 and positions 7, 6, 5.
    /// </summary>
    public MVValueSequence ReverseOrder()
    {
        ulong newStart = AdvanceIndex(m_start, m_count - 1);
        return new MVRandomNoDups(m_min, m_max, m_step, m_seed, newStart, m_count, 1 + ~m_stride, m_id, m_cfg);
    }

    public MVValueSequence ConvertValueType(ValueTypeConvertDelegate convertDel, MVConfig newConfig)
    {
        return Flatten(0, m_count, null).ConvertValueType(convertDel, newConfig);
    }

    // Internal impl.
    //-----------------------------------------
    private UInt64 AdvanceIndex(UInt64 pos, ulong dist)
    {
        // Position arithmetic wraps modulo 2^64, which ReverseOrder relies on for its negated
        // stride.
        return pos + dist * m_stride;
    }

    /// <summary>
    /// Computes the values for logical indexes start to start + count - 1 in parallel; each element
    /// is independent and only reads the shared keys. Positions and value * step + min use 32-bit
    /// arithmetic.
    /// </summary>
    private MVValueSequence Flatten32(ulong start, ulong count, UInt32[] keys)
    {
        UInt32 step = (m_step == null) ? 1 : ((MVInt32)m_step).GetAsUInt();
        UInt32 min = ((MVInt32)m_min).GetAsUInt();
        // A rangeMax of 0xFFFFFFFF wraps to 0, which SRS32 reads as 2^32.
        UInt32 rangeCount = ((MVInt32)m_rangeMax).GetAsUInt() + 1;

        UInt32[] result32 = new UInt32[count];

        Parallel.For(0, (int)count, (i) =>
        {
            // The position is m_start + index * m_stride truncated to 32 bits, so a negated stride
            // from ReverseOrder still steps back by one modulo 2^32.
            result32[i] = SRS32((UInt32)m_start + (UInt32)(start + (ulong)i) * (UInt32)m_stride, keys, rangeCount) * step + min;
        });

        return new MVArray(new List<UInt32>(result32), m_id, m_cfg);
    }

    /// <summary>
    /// Same as Flatten32 on 64-bit values; MVInt48 values also travel as UInt64.
    /// </summary>
    private MVValueSequence Flatten48(ulong start, ulong count, UInt64[] keys)
    {
        UInt64 step = (m_step == null) ? 1 : ((MVInt48)m_step).GetAsULong();
        UInt64 min = ((MVInt48)m_min).GetAsULong();
        UInt64 rangeCount = ((MVInt48)m_rangeMax).GetAsULong() + 1;

        UInt64[] result48 = new UInt64[count];

        Parallel.For(0, (int)count, (i) =>
        {
            result48[i] = SRS64(m_start + (start + (ulong)i) * m_stride, keys, rangeCount) * step + min;
        });

        return new MVArray(new List<UInt64>(result48), m_id, m_cfg);
    }

    private MVValueSequence Flatten64(ulong start, ulong count, UInt64[] keys)
    {
        UInt64 step = (m_step == null) ? 1 : ((MVInt64)m_step).GetAsULong();
        UInt64 min = ((MVInt64)m_min).GetAsULong();
        UInt64 rangeCount = ((MVInt64)m_rangeMax).GetAsULong() + 1;

        UInt64[] result64 = new UInt64[count];

        Parallel.For(0, (int)count, (i) =>
        {
            result64[i] = SRS64(m_start + (start + (ulong)i) * m_stride, keys, rangeCount) * step + min;
        });

        return new MVArray(new List<UInt64>(result64), m_id, m_cfg);
    }

    /// <summary>
    /// 128-bit form; positions are computed in ulong and widened when passed to SRS128.
    /// </summary>
    private MVValueSequence Flatten128(ulong start, ulong count, uint128[] keys)
    {
        uint128 step = (m_step == null) ? uint128.One : ((MVInt128)m_step).GetAsUint128();
        uint128 min = ((MVInt128)m_min).GetAsUint128();
        uint128 rangeCount = ((MVInt128)m_rangeMax).GetAsUint128() + 1;

        uint128[] result128 = new uint128[count];

        Parallel.For(0, (int)count, (i) =>
        {
            result128[i] = SRS128(m_start + (start + (ulong)i) * m_stride, keys, rangeCount) * step + min;
        });

        return new MVArray(new List<uint128>(result128), m_id, m_cfg);
    }

    /// <summary>
    /// Builds the keys when none are given; each cast below must match what BuildKeysNative returns
    /// for the same type.
    /// </summary>
    private MVValueSequence Flatten(ulong start, ulong count, object nativeKeys)
    {
        if (nativeKeys == null)
            nativeKeys = BuildKeysNative();

        if (m_rangeMax is MVInt32)
            return Flatten32(start, count, (UInt32[])nativeKeys);

        if (m_rangeMax is MVInt48)
            return Flatten48(start, count, (UInt64[])nativeKeys);

        if (m_rangeMax is MVInt64)
            return Flatten64(start, count, (UInt64[])nativeKeys);

        if (m_rangeMax is MVInt128)
            return Flatten128(start, count, (uint128[])nativeKeys);

        throw new Exception("Unsupported type");
    }

    MVValue m_min;
    MVValue m_max;
    /// <summary>
    /// Largest step index, (max - min) / step; the permutation domain has m_rangeMax + 1 entries.
    /// </summary>
    MVValue m_rangeMax;
    /// <summary>
    /// Null for a unit step.
    /// </summary>
    MVValue m_step;
    UInt32 m_seed;
    /// <summary>
    /// Permutation position of element 0; element i is at m_start + i * m_stride.
    /// </summary>
    ulong m_start;
    ulong m_count;
    ulong m_stride;
    string m_id;
    MVConfig m_cfg;
}
}
