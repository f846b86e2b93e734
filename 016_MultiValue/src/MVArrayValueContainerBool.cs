/*
 * Stores booleans packed 32 per uint, element i at bit (i & 31) of word i >> 5, with m_count
 * giving how many bits are valid. GetPieces splits a range into a right-aligned leading piece, a
 * run of whole words and a masked trailing piece. GetValueStatus, IsNondecreasing and Limit work
 * on those pieces instead of bit by bit. New containers are assembled through the nested
 * BitAppender, which packs bits onto the end of a zeroed word array. Arithmetic follows one-bit
 * rules: adding true flips every bit, multiplying by an even number clears all bits, and negation
 * changes nothing.
 */
using System.Collections.Generic;

namespace MultiValue
{
    internal class MVArrayValueContainerBool : MVArrayValueContainer
    {
        // internal primitives that provide direct conversion without
        // any allocations or copies:
        private readonly uint[] m_list;
        /// <summary>
        /// Number of valid bits; the last word may hold unused high bits, so m_list.Length alone
        /// does not give the count.
        /// </summary>
        private readonly int m_count;
     
        /// <summary>
        /// Keeps vals as given; callers must pass enough words to hold count bits.
        /// </summary>
        private MVArrayValueContainerBool(uint[] vals, int count)
        {
            m_list = vals;
            m_count = count;
        }

        /// <summary>
        /// Stores the caller's array reference itself, so later writes to vals show through this
        /// container.
        /// </summary>
        public static MVArrayValueContainerBool CreateFrom32(uint[] vals, int count)
        {
            return new MVArrayValueContainerBool(vals, count);
        }

        /// <summary>
        /// Allocates (n + 31) &gt;&gt; 5 words, so 33 bools take 2 words. dataMask walks bits 0 to
        /// 31; shifting past bit 31 makes it 0, which moves writing to the next word.
        /// </summary>
        public static MVArrayValueContainerBool Create(bool[] vals)
        {
            uint [] data = new uint[(vals.Length+31)>>5];
            uint dataMask = 1;
            int dataIdx = 0;

            for (int i = 0; i < vals.Length; i++)
            {
                if (vals[i])
                {
                    data[dataIdx] |= dataMask;
                }

                dataMask <<= 1;
                if (dataMask == 0)
                {
                    dataMask = 1;
                    dataIdx++;
                }
            }
            return new MVArrayValueContainerBool(data, vals.Length);
        }

        public MVArrayValueContainer Trim(int length)
        {
            // bool containers ignore length
            return this;
        }



        internal uint[] InternalGetListReadOnly()
        {
            return m_list;
        }

        /// <summary>
        /// Shifts the word so element index sits at bit 0 before passing it to MVBool; the word's
        /// higher bits are still present in that argument.
        /// </summary>
        public MVValue GetValue(ulong index)
        {
            return new MVBool((m_list[index >> 5] >> (int)(index & 31)));
        }

        public ulong GetCount()
        {
            return (ulong)m_count;
        }

        /// <summary>
        /// Every element has the same type, so the run lasts to the end.
        /// </summary>
        public ulong GetCountBeforeNextMVType(ulong start)
        {
            return ((ulong)m_count) - start;
        }

        /// <summary>
        /// Splits bits [start, start + count) into three parts: startPiece (startCount
        /// right-aligned bits), whole words from fullStart up to but not including fullPastEnd, and
        /// endPiece (endCount low bits, masked). A range of 32 bits or fewer goes entirely into
        /// startPiece; start 30 with count 5 takes 2 bits of word 0 and 3 of word 1.
        /// </summary>
        private void GetPieces(ulong start, ulong count, out uint startPiece, out int startCount, out uint endPiece, out int endCount, out int fullStart, out int fullPastEnd)
        {
            if (count <= 32)
            {
                uint dataVal1 = m_list[start >> 5] >> (int)(start & 31);
                int havelCount1 = 32 - (int)(start & 31);
                if (havelCount1 >= (int)count)
                {
                    // Masking is needed only when more than count bits remain; with exactly count
                    // left, the right shift has already cleared the bits above them.
                    if (havelCount1 > (int)count)
                    {
                        dataVal1 &= ((1u << (int)count) - 1);
                        // mask off high bits
                    }

                    startPiece = dataVal1;
                    startCount = (int)count;
                    endPiece = 0;
                    endCount = 0;
                    fullStart = 0;
                    fullPastEnd = 0;
                    return;
                }

                // The range crosses into the next word, so that word's low count - havelCount1
                // bits are placed above the bits taken from the first word.
                uint dataVal2 = m_list[(start >> 5)+1];
                dataVal2 &= ((1u << ((int)count-havelCount1)) - 1);
                dataVal1 =  dataVal1 | (dataVal2 << havelCount1);

                startPiece = dataVal1;
                startCount = (int)count;
                endPiece = 0;
                endCount = 0;
                fullStart = 0;
                fullPastEnd = 0;
                return;
            }

            // For longer ranges the leading piece runs to the end of start's word, so it holds 32
            // bits when start is word-aligned. With start 5 and count 70, startCount is 27, word 1
            // is whole and endCount is 11 from word 2, totalling 70.
            startPiece = m_list[start >> 5] >> (int)(start & 31);
            startCount = 32 - ((int)start & 31);

            start += (ulong)startCount;
            count -= (ulong)startCount;

            fullStart = (int)start >> 5;
            fullPastEnd = (int)(start + count) >> 5;

            // Skips past the whole words, leaving fewer than 32 bits for the trailing piece.
            start += (count & 0xFFFFFFE0);
            count -= (count & 0xFFFFFFE0);

            endCount = (int)count & 31;
            // A range that ends on a word boundary has no trailing piece.
            if (endCount == 0)
            {
                endPiece = 0;
                return;
            }

            endPiece = m_list[start >> 5] & ((1u<<endCount) - 1);
        }

        /// <summary>
        /// Returns 0 for an empty range, 1 if every bit is 0, 2 if every bit is 1 and 3 when both
        /// occur. The codes are bit flags, so OR-ing 1 and 2 gives 3. It returns early as soon as
        /// any piece is mixed.
        /// </summary>
        private int GetValueStatus(ulong start, ulong count)
        {
            uint startPiece;
            int startCount;
            uint endPiece;
            int endCount;
            int fullStart;
            int fullPastEnd;

            if (count == 0)
            {
                return 0;
            }

            GetPieces(start, count, out startPiece, out startCount, out endPiece, out endCount, out fullStart, out fullPastEnd);

            const int kHadZero = 1;
            const int kHadOne = 2;
            const int kVaries = 3;
            int status = 0;
            if (startCount > 0)
            {
                // mask off high bits
                uint highBits = (startCount == 32) ? 0xFFFFFFFF : (uint)((1 << startCount) - 1);
                // A piece is uniform only if it is all zeros or equals the mask of its low
                // startCount bits.
                if (startPiece == 0)
                {
                    status = kHadZero;
                }
                else if (startPiece == highBits)
                {
                    status = kHadOne;
                }
                else
                {
                    return kVaries;
                }
            }

            if (endCount > 0)
            {
                uint highBits = (endCount == 32) ? 0xFFFFFFFF : (uint)((1 << endCount) - 1);
                if (endPiece == 0)
                {
                    status |= kHadZero;
                }
                else if (endPiece == highBits)
                {
                    status |= kHadOne;
                }
                else
                {
                    return kVaries;
                }
            }

            // A zero leading piece and a one trailing piece already mean the range varies, so the
            // whole words are not read.
            if (status == kVaries)
            {
                return kVaries;
            }

            for (int i = fullStart; i < fullPastEnd; ++i)
            {
                uint val = m_list[i];
                if (val == 0)
                {
                    status |= kHadZero;
                }
                else if (val == 0xFFFFFFFF)
                {
                    status |= kHadOne;
                }
                else
                {
                    return kVaries;
                }
                
                if (status == kVaries)
                {
                    return kVaries;
                }
            }

            return status;
        }

        /// <summary>
        /// Maps the status to results: an empty range gives null for both, a uniform range gives
        /// that value twice, and a mixed range gives False and True.
        /// </summary>
        public void GetMinMaxValue(ulong start, ulong count, out MVValue min, out MVValue max)
        {
            int status = GetValueStatus(start, count);

            const int kHadZero = 1;
            const int kHadOne = 2;

            if (status == 0)
            {
                min = null;
                max = null;
                return;
            }

            if (status == kHadZero)
            {
                min = MVBool.False;
                max = MVBool.False;
                return;
            }

            if (status == kHadOne)
            {
                min = MVBool.True;
                max = MVBool.True;
                return;
            }

            min = MVBool.False;
            max = MVBool.True;
        }

        /// <summary>
        /// Only bit 0 can vary in a bool, so a mixed range reports 0, and a uniform or empty range
        /// reports int.MaxValue.
        /// </summary>
        public int GetLowBitOfVariance(ulong start, ulong count)
        {
            int status = GetValueStatus(start, count);

            if (status == 3)
            {
                return 0;
            }

            return int.MaxValue;
        }

        /// <summary>
        /// Addition is modulo 2: false returns this container, and true inverts every word, turning
        /// 1, 0, 1 into 0, 1, 0. amount must be an MVBool because of the cast.
        /// </summary>
        public MVArrayValueContainer Add(MVValue amount, int length)
        {
            // only need to look at low bit:
            bool val = ((MVBool)amount).GetAsBool();
            if (val == false)
            {
                return this;
            }

            uint[] newData = new uint[m_list.Length];
            for (int i = 0; i < newData.Length; ++i)
            {
                newData[i] = ~m_list[i];
            }
            return new MVArrayValueContainerBool(newData, m_count);
        }

        /// <summary>
        /// An even amount gives all zeros, built from a freshly zeroed array of the same size. An
        /// odd amount leaves every bit unchanged, so this is returned.
        /// </summary>
        public MVArrayValueContainer Multiply(ulong amount, int length)
        {
            // only need to look at low bit:
            if ((amount & 1) == 0)
            {
                uint[] newData = new uint[m_list.Length];
                return new MVArrayValueContainerBool(newData, m_count);
            }
            return this;
        }

        public bool IsConst()
        {
            const int kVaries = 3;

            // An empty container gives status 0, which counts as constant.
            int status = GetValueStatus(0, (uint)m_count);

            return status != kVaries;
        }

        /// <summary>
        /// Advances a state over the next count bits, lowest bit first: 0 nothing seen, 1 only
        /// zeros so far, 2 a one has been seen, 3 a zero followed a one. In state 2 the piece must
        /// be all ones; otherwise it may be zeros followed by ones.
        /// </summary>
        private int IsNonDec(int startingStatus, uint piece, int count)
        {
            const int kZeros = 1;
            const int kOnes = 2;
            const int kVaries = 3;

            if (count == 0 || startingStatus == kVaries)
            {
                return startingStatus;
            }
            uint pieceMask = (count == 32) ? 0xFFFFFFFF : (uint)(1 << count) - 1;
            if (startingStatus == kOnes)
            {
                if (piece == pieceMask)
                {
                    return kOnes;
                }
                return kVaries;
            }

            // cool trick to get lowest bit set:
            uint low1 = piece & (~piece + 1);
            // piece & -piece keeps only the lowest set bit, so zero means the piece has no ones
            // and the state becomes zeros.
            if (low1 == 0)
            {
                return kZeros;
            }

            // number of lowest zeros (some may be beyond count, mask later if needed):
            uint lowZeros = piece^(~piece + 1);
            // piece XOR -piece sets every bit above the lowest set bit, and masking to count bits
            // leaves the positions that must all be ones. For count 5, piece 11100 gives 11000,
            // which is fully set, so the state becomes ones. Piece 10100 gives the same mask, but
            // only 10000 is set, so the range varies.
            lowZeros &= pieceMask;

            if ((piece & lowZeros) != lowZeros)
            {
                return kVaries;
            }

            return kOnes;
        }

        /// <summary>
        /// True when the range is some zeros followed by ones. The state from IsNonDec is carried
        /// from the leading piece through each whole word to the trailing piece, and any step
        /// reaching 3 ends with false.
        /// </summary>
        public bool IsNondecreasing(ulong start, ulong count)
        {
            if (count == 0)
            {
                return true;
            }

            uint startPiece;
            int startCount;
            uint endPiece;
            int endCount;
            int fullStart;
            int fullPastEnd;

            GetPieces(start, count, out startPiece, out startCount, out endPiece, out endCount, out fullStart, out fullPastEnd);

            const int kEmpty = 0;
            const int kVaries = 3;
            int status = IsNonDec(kEmpty, startPiece, startCount);
            if (status == kVaries)
            {
                return false;
            }

            // small ends don't know about each other or shift-offs
            for (int i = fullStart; i < fullPastEnd; ++i)
            {
                status = IsNonDec(status, m_list[i], 32);
                if (status == kVaries)
                {
                    return false;
                }
            }
            status = IsNonDec(status, endPiece, endCount);
            if (status == kVaries)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Orders element indices by their bit, false before true, and by index among equal bits,
        /// so sorting keeps equal values in their original order.
        /// </summary>
        private int indirectCompare(int idx1, int idx2)
        {
            uint val1 = (m_list[idx1 >> 5] >> (idx1 & 31)) & 1;
            uint val2 = (m_list[idx2 >> 5] >> (idx2 & 31)) & 1;
            if (val1 == val2)
            {
                return idx1 - idx2;
            }
            if (val1 < val2)
            {
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Sorts the absolute indices start through start + count - 1 and returns them as 64-bit
        /// decimal values with empty IDs: the false elements' indices ascending, then the true
        /// ones'. Bits 1, 0, 1, 0 give 1, 3, 0, 2.
        /// </summary>
        public MVValueSequence CreateSortedIndex(ulong start, ulong count)
        {
            int[] idxs = new int[count];
            for (int i = 0; i < (int)count; ++i)
            {
                idxs[i] = i + (int)start;
            }

            System.Array.Sort<int>(idxs, indirectCompare);

            MVSequenceBuilder valSeq = new MVSequenceBuilder(new MVConfig(MVValueFormat.kDecimal, 64));
            for (int i = 0; i < (int)count; ++i)
            {
                valSeq.Add(new MVInt64((ulong)(idxs[i])), "");
            }
            return valSeq.Get();
        }

        /// <summary>
        /// Also returns dupStatus, which is 1 where a sorted element equals the one before it and 0
        /// otherwise, with the first always 0. Bits 1, 0, 1, 0 sort to 1, 3, 0, 2 with flags 0, 1,
        /// 0, 1.
        /// </summary>
        public MVValueSequence CreateSortedIndexWithDupStatus(ulong start, ulong count, out MVValueSequence dupStatus)
        {
            int[] idxs = new int[count];
            for (int i = 0; i < (int)count; ++i)
            {
                idxs[i] = i + (int)start;
            }

            System.Array.Sort<int>(idxs, indirectCompare);

            MVSequenceBuilder valSeq = new MVSequenceBuilder(new MVConfig(MVValueFormat.kDecimal, 64));

            MVSequenceBuilder dupSeq = new MVSequenceBuilder(new MVConfig(MVValueFormat.kDecimal, 32));
            bool prevWasDup = false;
            uint prevValue = 0;
            for (int i = 0; i < (int)count; ++i)
            {
                valSeq.Add(new MVInt64((ulong)(idxs[i])), "");
                int sortedIdx = idxs[i];
                uint thisValue = (m_list[sortedIdx >> 5] >> (sortedIdx & 31)) & 1;
       
                if (i > 0)
                {
                    prevWasDup = (thisValue == prevValue);
                }
                prevValue = thisValue;
                dupSeq.Add(prevWasDup ? MVInt32.One : MVInt32.Zero, "");
            }
            dupStatus = dupSeq.Get();
            return valSeq.Get();
        }

        /// <summary>
        /// Appends the last, partial word first, then the whole words from last to first, each
        /// bit-reversed. With 40 elements, the 8 bits of word 1 go first, so old element 39 becomes
        /// element 0; then reversed word 0 fills elements 8 to 39.
        /// </summary>
        public MVArrayValueContainer ReverseOrder()
        {
            BitAppender app = new BitAppender(m_count);

            if ((m_count & 31) != 0)
            {
                app.AppendReverse(m_list[m_list.Length - 1], m_count & 31);
            }

            if (m_count >= 32)
            {
                app.AppendReverse(m_list, m_count >> 5);
            }

            return new MVArrayValueContainerBool(app.Get(), m_count);
        }

        /// <summary>
        /// Appends the leading piece, the whole words and the trailing piece in order. For 32 bits
        /// or fewer, everything is in the leading piece and the word range is empty.
        /// </summary>
        public MVArrayValueContainer Limit(ulong start, ulong count)
        {
            uint startPiece;
            int startCount;
            uint endPiece;
            int endCount;
            int fullStart;
            int fullPastEnd;

            GetPieces(start, count, out startPiece, out startCount,
                out endPiece, out endCount, out fullStart, out fullPastEnd);

            BitAppender app = new BitAppender((int)count);
            app.Append(startPiece, 0, startCount);
            app.Append(m_list, fullStart, fullPastEnd);
            app.Append(endPiece, 0, endCount);

            return new MVArrayValueContainerBool(app.Get(), (int)count);
        }

        /// <summary>
        /// Takes bits start, start + stride, and so on, count times; each step shifts the wanted
        /// bit to bit 0 and appends only that one bit.
        /// </summary>
        public MVArrayValueContainer Limit(ulong start, ulong count, ulong stride)
        {
            BitAppender app = new BitAppender((int)count);

            int iStart = (int)start;

            for (int i = 0; i < (int)count; ++i)
            {
                uint data = m_list[iStart >> 5] >> (iStart & 31);
                iStart += (int)stride;

                app.Append(data, 0, 1);
            }
            return new MVArrayValueContainerBool(app.Get(), (int)count);
        }

        /// <summary>
        /// In one-bit arithmetic -x equals x, so the container is returned unchanged.
        /// </summary>
        public MVArrayValueContainer Negate(int length)
        {
            return this;
        }

        /// <summary>
        /// mask starts at 0, so the first word is loaded before the first element; each time the
        /// mask shifts past bit 31 it becomes 0 again and the next word is loaded. It yields the
        /// shared MVBool.True and MVBool.False instances.
        /// </summary>
        public IEnumerable<MVValue> GetEnum()
        {
            uint mask = 0;
            int idx = 0;
            uint val = 0;
            for (int i = 0; i < m_count; ++i)
            {
                if (mask == 0)
                {
                    mask = 1;
                    val = m_list[idx++];
                }
                yield return ((val & mask) != 0) ? MVBool.True : MVBool.False;
                mask <<= 1;
            }
        }

        /// <summary>
        /// Starting exactly at m_count yields nothing, so no word past the end is read when the
        /// count is a multiple of 32. Otherwise the mask begins at bit start &amp; 31 of word start
        /// &gt;&gt; 5.
        /// </summary>
        public IEnumerable<MVValue> GetEnum(ulong start)
        {
            // using C# 3.0 "yield" feature
            if ((long)start == m_count)
            {
                yield break;
            }

            uint mask = (uint)1 << (int)(start & 31);
            int idx = ((int)start) >> 5;
            uint val = m_list[idx++];
            for (int i = (int)start; i < m_count; ++i)
            {
                if (mask == 0)
                {
                    mask = 1;
                    val = m_list[idx++];
                }
                yield return ((val & mask) != 0) ? MVBool.True : MVBool.False;
                mask <<= 1;
            }
        }

        /// <summary>
        /// Returning false tells MVArray there is no fast answer, so it scans the values itself;
        /// count is set because out parameters must be.
        /// </summary>
        public bool GetCountBeforeValueRange(ulong start, MVValue low, MVValue high, out ulong count)
        {
            count = 0;

            return false;
        }
        public bool GetCountInValueRange(ulong start, MVValue low, MVValue high, out ulong count)
        {
            count = 0;

            return false;
        }

        /// <summary>
        /// Returning false makes MVArray compare the two ranges element by element.
        /// </summary>
        public bool RangeEquals(ulong myStart, MVArrayValueContainer other, ulong otherStart, ulong count, out bool isEqual)
        {
            isEqual = false;

            return false;
        }

        /// <summary>
        /// Writes an encoding attribute, then each word as base-64 digits, most significant first
        /// with leading zero digits dropped, followed by a comma; words are grouped into chunk
        /// elements of 1024 each. Returning true tells MVArray not to write value elements, and
        /// with no words nothing more is written.
        /// </summary>
        public bool GenerateXML(MVXmlWriter xw, MVConfig cfg)
        {
            if (m_list.Length == 0)
            {
                return true;
            }

            xw.WriteAttributeString("encoding", "bool32b64wc");

            char[] b64 = new char[7];
            b64[6] = ',';
               
            string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
            for (int i = 0; i < m_list.Length; ++i)
            {
                // Every 1024 words, the open chunk is closed if there is one and another is
                // started; the last chunk is closed after the loop.
                if ((i & 1023) == 0)
                {
                    if (i > 0)
                    {
                        xw.WriteEndElement();
                    }
                    xw.WriteStartElement("chunk");
                }

                uint m = m_list[i];
                int p = 6;
                // Digits fill b64 from index 5 downward, so p ends at the first digit, while the
                // comma stays at index 6 for every word.
                while (m != 0)
                {
                    b64[--p] = alphabet[((int)m) & 63];
                    m >>= 6;
                }

                // For 5 this writes "F," and for 0 only ",". A word needing all six digits leaves
                // p at 0, so charCount stays 6 and the comma is not included.
                int charCount = 6 - p;
                if (p != 0)
                { 
                    ++charCount;
                }

                xw.WriteString(new string(b64, p, charCount));
            }

            xw.WriteEndElement();

            return true;
        }

        // helper class to build bit-packed data:
        class BitAppender
        {
            /// <summary>
            /// Output words start zeroed and are filled by OR; idx is the word being filled, and
            /// used is how many of its low bits are taken.
            /// </summary>
            private uint[] data;
            private int idx;
            private int used;

            public BitAppender(int bitCount)
            {
                data = new uint[(bitCount + 31) >> 5];
                idx = 0;
                used = 0;
            }

            public uint[] Get()
            {
                return data;
            }

            /// <summary>
            /// Takes bitCount bits of piece from bitStart upward and places them at the current
            /// position. When they do not fit, the part that fits is stored and the call repeats
            /// for the rest: with used 28 and 8 bits, 4 fill bits 28 to 31 and 4 start the next
            /// word.
            /// </summary>
            public void Append(uint piece, int bitStart, int bitCount)
            {
                if (bitCount == 0)
                {
                    return;
                }

                // count we can store at first
                int canStore = 32 - used;
                if (bitCount < canStore)
                {
                    canStore = bitCount;
                }

                // shift data and set to store
                uint mask = (canStore == 32) ? 0xFFFFFFFF : (uint)((1 << canStore) - 1);
                uint leadData = ((piece >> bitStart) & mask);
                data[idx] |= leadData << used;

                // update used:
                used += canStore;
                if (used == 32)
                {
                    used = 0;
                    ++idx;
                }

                // update for remaining
                bitStart += canStore;
                bitCount -= canStore;

                if (bitCount > 0)
                {
                    // store remaining
                    Append(piece, bitStart, bitCount);
                }
            }

            /// <summary>
            /// Reverses the bit order of x, moving bit 0 to bit 31, using a rotation by 15 followed
            /// by three masked swaps at distances 10, 4 and 2.
            /// </summary>
            public uint Reverse(uint x)
            {
                x = (x << 15) | (x >> 17);

                uint t = ((x >> 10) ^ x) & 0x003F801F;
                x = (t | (t << 10)) ^ x;

                t = ((x >> 4) ^ x) & 0x0E038421;
                x = (t | (t << 4)) ^ x;

                t = ((x >> 2) ^ x) & 0x22488842;
                x = (t | (t << 2)) ^ x;

                return x;
            }

            /// <summary>
            /// After reversal, the low bitCount bits of piece sit in the top bitCount bits in
            /// reverse order, so they are appended from bit 32 - bitCount.
            /// </summary>
            public void AppendReverse(uint piece, int bitCount)
            {
                uint reverse = Reverse(piece);
                Append(reverse, 32-bitCount, bitCount);
            }

            /// <summary>
            /// When the output is word-aligned, the words are copied in one block. Otherwise each
            /// word is split: its low 32 - used bits complete the current word and its high used
            /// bits start the next, so used stays the same.
            /// </summary>
            public void Append(uint[] pieces, int idxStart, int idxPastEnd)
            {
                if (used == 0)
                {
                    System.Array.Copy(pieces, idxStart, data, idx, idxPastEnd - idxStart);
                    idx += idxPastEnd - idxStart;
                    return;
                }
                for (int i = idxStart; i < idxPastEnd; ++i)
                {
                    uint newVal = pieces[i] << used;
                    data[idx] |= newVal;
                    ++idx;
                    newVal = pieces[i] >> (32 - used);
                    data[idx] = newVal;
                }
            }

            /// <summary>
            /// Appends the first idxCount words from last to first, each bit-reversed, with the
            /// same aligned and split cases as Append.
            /// </summary>
            public void AppendReverse(uint[] pieces, int idxCount)
            {
                if (used == 0)
                {
                    for (int i = idxCount - 1; i >= 0; --i)
                    {
                        data[idx++] = Reverse(pieces[i]);
                    }
                    return;
                }
                for (int i = idxCount - 1; i >= 0; --i)
                {
                    uint reverse = Reverse(pieces[i]);
                    uint newVal = reverse << used;
                    data[idx] |= newVal;
                    ++idx;
                    newVal = reverse >> (32- used);
                    data[idx] = newVal;
                }
            }
        }
    }
}
