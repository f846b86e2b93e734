/*
 * Encodes a tree of MultiValue sequences into a compact binary stream and decodes it back. The
 * writer emits an ASCII "MV00" signature, a status byte whose bit 0 selects little-endian target
 * order, and the value bit length. It then recurses through the tree: Process dispatches on the
 * runtime type, and each Process method writes a one-byte type tag followed by its fields and
 * children; Extract reads the tag and calls the matching Extract method, which reads the fields in
 * the same order. List and nest nodes reserve a table of child sizes and seek back to fill it, so
 * output needs a seekable stream, and size estimation runs the same writer against a stream that
 * only counts bytes. The byte order and bit length are read or written once in the header and then
 * shared by every value afterward.
 */
using System;
using System.Text;
using System.IO;

// This is useful for VHDL-based implementations of MultiValue generators.
// It is a format that is easy to write code to, data in this format requires simple
//  state machines and registers for the HDL representation.
// A generator initializes the state machines and registers and raises a signal that
//  the data in the registers should be registered at the next clock edge when ready.
// This allows an FPGA or ASIC to have an interface that is better than the clocked
//  history approach used for FDIR or the approach of just setting the top-level sequence
//  parameters used for the regular MultiValue Lite format.
// This can also be implemented straightforwardly in a serial form for writing to a
//  stream, so code that can decode a stream and generate values is straightforward.
//  For VHDL implementations the regular MultiValue Lite is probably the best option for
//  writing to a memory-mapped interface with status bits available.

namespace MultiValue
{
    public class MVLiteSerializer
    {
        /// <summary>
        /// Carries the byte order of the target, the one encoding choice that travels with the
        /// data; decoding recovers it from the header status byte.
        /// </summary>
        public class Options
        {
            private bool m_targetIsLittleEndian;
            public bool TargetIsLittleEndian { get { return m_targetIsLittleEndian; } }
            public Options(bool targetIsLittleEndian)
            {
                m_targetIsLittleEndian = targetIsLittleEndian;
            }
        }

        /// <summary>
        /// Writes the header and the whole tree at the current position of output; output must
        /// allow setting Position because list and nest nodes patch their size tables after writing
        /// their children.
        /// </summary>
        public static void    GenerateMVLite(Stream output, MVValueSequence seq, Options opts)
        {
            MVLiteSerializer ser = new MVLiteSerializer(output, opts.TargetIsLittleEndian);

            ser.ProcessTop(seq);
        }
        /// <summary>
        /// Runs the full encoder against a FindSizeStream that discards the bytes and only tracks
        /// the furthest position written, so the result equals the number of bytes GenerateMVLite
        /// would write, header included.
        /// </summary>
        public static ulong   EstimateSizeMVLite(MVValueSequence seq, Options opts)
        {
            FindSizeStream stream = new FindSizeStream();
            MVLiteSerializer ser = new MVLiteSerializer(stream, opts.TargetIsLittleEndian);

            ser.ProcessTop(seq);

            return (ulong)stream.Length;
        }
        public static MVValueSequence DecodeMVLite(Stream input, out Options optsUsedForEncoding)
        {
            MVLiteSerializer ser = new MVLiteSerializer(input);

            MVValueSequence  seq = ser.ExtractTop();

            // m_useLittleEndian is only known after ExtractTop has read the status byte, so the
            // options are built afterward.
            optsUsedForEncoding = new Options(ser.m_useLittleEndian);

            return seq;
        }

        /// <summary>
        /// Encoder constructor; the bit length is filled in later by ProcessTop from the sequence
        /// config.
        /// </summary>
        private MVLiteSerializer(Stream output, bool useLittleEndian)
        {
            m_stream = output;
            m_useLittleEndian = useLittleEndian;
        }
        /// <summary>
        /// Decoder constructor; byte order, bit length and m_cfg stay unset until ExtractTop reads
        /// the header.
        /// </summary>
        private MVLiteSerializer(Stream input)
        {
            m_stream = input;
        }

        //----------------------------------------------------------
        // Basic representation methods
        //----------------------------------------------------------

        private void WriteByte(byte b)
        {
            m_stream.WriteByte(b);
        }
        private byte ReadByte()
        {
            int i = m_stream.ReadByte();

            // Stream.ReadByte returns -1 at end of stream, which is turned into an exception so a
            // truncated input never yields a partial tree.
            if (i == -1) { throw new Exception("Unexpected end of data");  }

            return (byte)i;
        }

        /// <summary>
        /// BitConverter produces host byte order; the bytes are reversed only when host and target
        /// orders differ, so the output is in target order. Example: on a little-endian host with a
        /// big-endian target, 1 becomes 00 00 00 01.
        /// </summary>
        private void WriteInt32(int val)
        {
            byte[] bytes = BitConverter.GetBytes(val);

            if (m_useLittleEndian != BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            m_stream.Write(bytes, 0, bytes.Length);
        }
        /// <summary>
        /// Mirror of WriteInt32: a short read throws, and the bytes are swapped back when the
        /// target order differs from the host.
        /// </summary>
        private int ReadInt32()
        {
            byte[] bytes = new byte[4];

            if (4 != m_stream.Read(bytes, 0, 4)) { throw new Exception("Unexpected end of data"); }

            if (m_useLittleEndian != BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            return BitConverter.ToInt32(bytes, 0);
        }
        /// <summary>
        /// Same conversion as WriteInt32 for eight bytes; used for counts, indices and 33 to 64-bit
        /// values.
        /// </summary>
        private void WriteInt64(UInt64 val)
        {
            byte[] bytes = BitConverter.GetBytes(val);

            if (m_useLittleEndian != BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            m_stream.Write(bytes, 0, bytes.Length);
        }
        private UInt64 ReadInt64()
        {
            byte[] bytes = new byte[8];

            if (8 != m_stream.Read(bytes, 0, 8)) { throw new Exception("Unexpected end of data"); }

            if (m_useLittleEndian != BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            return BitConverter.ToUInt64(bytes, 0);
        }

        /// <summary>
        /// Counts, starts and other indices always take eight bytes, whatever the value bit length.
        /// </summary>
        private void WriteIndex(UInt64 val)
        {
            WriteInt64(val);
        }
        private UInt64 ReadIndex()
        {
            return ReadInt64();
        }

        /// <summary>
        /// Values take a whole number of 32-bit words: the bit length is rounded up to a multiple
        /// of 32, so 12 bits uses 32, 33 uses 64 and 100 uses 128.
        /// </summary>
        private void WriteValue(MVValue v)
        {
            // pad to 32-bit boundary
            int bitCount = ((m_valBitLength + 31) & ~31);

            // FormatBinary is asked for big-endian bytes, so the reversals below depend only on
            // the target order, not on the host.
            byte[] bytes = v.FormatBinary(MVValueBinaryFormat.kBigEndian, bitCount);

            // One- and two-word values go out as a single integer in target order, matching what
            // ReadInt32 or ReadInt64 reads back.
            if ((bytes.Length == 4) || (bytes.Length == 8))
            {
                if (m_useLittleEndian)
                {
                    Array.Reverse(bytes);
                }

                m_stream.Write(bytes, 0, bytes.Length);
            }
            else
            {
                // Wider values go out as separate 32-bit words, least significant word first, each
                // word in target order. For 128 bits, i = 0 copies bytes 12 to 15 of the
                // big-endian array, the lowest word.
                for (int i = 0; i < (bytes.Length / 4); ++i)
                {
                    byte[] temp = new byte[4];
                    Array.Copy(bytes, bytes.Length - (i * 4) - 4, temp, 0, 4);

                    if (m_useLittleEndian)
                    {
                        Array.Reverse(temp);
                    }

                    m_stream.Write(temp, 0, temp.Length);
                }
            }
        }
        /// <summary>
        /// Chooses the value class from the shared bit length; every value in one stream has that
        /// same width.
        /// </summary>
        private MVValue ReadValue()
        {
            if (m_valBitLength <= 32)
            { 
                return new MVInt32((UInt32)(ReadInt32()), m_valBitLength);
            }
            else if (m_valBitLength <= 48)
            {
                return new MVInt48(ReadInt64(), m_valBitLength);
            }
            else if (m_valBitLength <= 64)
            {
                return new MVInt64(ReadInt64(), m_valBitLength);
            }
            else if (m_valBitLength <= 128)
            {
                // Words arrive least significant first, so x0 is the lowest word and x3 the
                // highest; the pairs form the high and low 64-bit halves.
                UInt64 x0 = (UInt32)(ReadInt32());
                UInt64 x1 = (UInt32)(ReadInt32());
                UInt64 x2 = (UInt32)(ReadInt32());
                UInt64 x3 = (UInt32)(ReadInt32());

                return new MVInt128(new uint128((x3 << 32) + x2, (x1 << 32) + x0), m_valBitLength);
            }
            else
            {
                // Rounds up to whole words, e.g. 200 bits gives (200 + 31) >> 5 = 7; the long cast
                // keeps the addition from overflowing near int.MaxValue.
                int wordCount = (int)(((long)m_valBitLength + 31) >> 5);

                // Checks that the stream holds all the words before allocating the array, so a
                // large bit length cannot force an allocation beyond the data.
                RequireBytes((ulong)wordCount, 4);

                uint[] temp = new uint[wordCount];

                // The first word read is the least significant and lands in the last slot, giving
                // the most-significant-first order that kBigEndian tells MVIntArb to expect.
                for (int i = temp.Length - 1; i >= 0; --i)
                {
                    temp[i] = (UInt32)(ReadInt32());
                }

                return new MVIntArb(temp, MVValueBinaryFormat.kBigEndian, m_valBitLength);
            }
        }

        /// <summary>
        /// Leaves a gap by moving Position without writing; the caller fills the gap later by
        /// seeking back.
        /// </summary>
        private void ReserveBytes(int count)
        {
            m_stream.Position += count;
        }
        /// <summary>
        /// Moves past data the decoder does not use, such as size tables; a position beyond the end
        /// makes the next read fail.
        /// </summary>
        private void SkipBytes(int count)
        {
            m_stream.Position += count;
        }

        /// <summary>
        /// Throws unless count items of itemSize bytes fit in the rest of the stream. Dividing
        /// remaining by itemSize avoids overflowing count * itemSize; with 10 bytes left and 4-byte
        /// items, at most 2 fit.
        /// </summary>
        private void RequireBytes(ulong count, ulong itemSize)
        {
            long remaining = m_stream.Length - m_stream.Position;

            if ((remaining < 0) || (count > ((ulong)remaining / itemSize))) { throw new Exception("Unexpected end of data"); }
        }
        /// <summary>
        /// Bytes per value as WriteValue lays it out: the bit length rounded up to 32 bits, in
        /// bytes, at least 4. Example: 12 bits gives 4, 100 bits gives 16.
        /// </summary>
        private ulong GetEncodedValueSize()
        {
            long bitCount = ((long)m_valBitLength + 31) & ~31L;

            return (ulong)Math.Max(4L, bitCount >> 3);
        }

        //---------------------------------------------------------
        // The different serialization and extraction methods
        //---------------------------------------------------------
        private void ProcessTop(MVValueSequence seq)
        {
            // This bit length applies to every value in the tree, nested ones included.
            m_valBitLength = seq.GetConfig().length;

            // Header layout: 4 signature bytes, 1 status byte, 4-byte bit length in target order;
            // ExtractTop reads the same fields in the same order.
            m_stream.Write(System.Text.Encoding.ASCII.GetBytes("MV00"), 0, 4);  // 4-byte signature

            // write other status bit fields

            byte statusBits = 0;

            // Only bit 0 is defined; the other status bits are written as zero and ignored by the
            // reader.
            if (m_useLittleEndian) { statusBits |= 0x01; }

            WriteByte(statusBits);

            WriteInt32(m_valBitLength);

            this.Process(seq);
        }
        private MVValueSequence ExtractTop()
        {
            // verify signature

            byte[] sig = new byte[4];

            if (4 != m_stream.Read(sig, 0, 4)) { throw new Exception("Unexpected end of data"); }

            if ((sig[0] != 'M') || (sig[1] != 'V') || (sig[2] != '0') || (sig[3] != '0')) { throw new Exception("Invalid MVLite signature"); }

            // The status byte must be read before the bit length, because the bit length is stored
            // in the byte order the status byte announces.
            byte b = ReadByte();

            m_useLittleEndian = ((b & 0x01) != 0);

            m_valBitLength = ReadInt32();

            // A zero or negative width has no value layout, so it is rejected before any value is
            // read.
            if (m_valBitLength <= 0) { throw new Exception("Invalid MVLite value bit length"); }

            // The value format is not stored in the stream, so decoded sequences always get hex
            // formatting with the stored bit length.
            m_cfg = new MVConfig(MVValueFormat.kHex, m_valBitLength);

            return this.Extract();
        }

        /// <summary>
        /// Tag byte written before each node, Counter = 1 through Limit = 6; a zero or larger byte
        /// is rejected by Extract as unknown.
        /// </summary>
        private enum eSequenceType { kSeqTypeCounter = 1, kSeqTypeArray, kSeqTypeList, kSeqTypeMesh, kSeqTypeNest, kSeqTypeLimit };

        /// <summary>
        /// The first matching type test wins, so if any of these types derives from another,
        /// reordering the tests changes the encoding. Only six node kinds exist on the wire; the
        /// other types are rewritten into them, so decoding returns counters, arrays and lists in
        /// their place.
        /// </summary>
        private void Process(MVValueSequence seq)
        {
            if (seq is MVIdMap)
            {
                this.ProcessIdMap(seq as MVIdMap);

                return;
            }

            if (seq is MVLimit)
            {
                this.ProcessLimit(seq as MVLimit);

                return;
            }

            if (seq is MVList)
            {
                this.ProcessList(seq as MVList);

                return;
            }

            if (seq is MVNest)
            {
                this.ProcessNest(seq as MVNest);

                return;
            }

            if (seq is MVMeshedSequence)
            {
                this.ProcessMesh(seq as MVMeshedSequence);

                return;
            }

            if (seq is MVCounter)
            {
                this.ProcessCounter(seq as MVCounter);

                return;
            }

            if (seq is MVArray)
            {
                this.ProcessArray(seq as MVArray);

                return;
            }

            if (seq is MVStrFormat)
            {
                this.ProcessStrFormat(seq as MVStrFormat);
                
                return;
            }

            if (seq is MVRandom)
            {
                this.ProcessRandom(seq as MVRandom);

                return;
            }

            if (seq is MVMinMaxFilter)
            {
                this.ProcessMinMaxFilter(seq as MVMinMaxFilter);

                return;
            }

            if (seq is MVSubset)
            {
                this.ProcessSubset(seq as MVSubset);

                return;
            }

            if (seq is MVRandomNoDups)
            {
                this.ProcessRandomNoDups(seq as MVRandomNoDups);

                return;
            }

            // A type not listed has no encoding and aborts the write, possibly after part of the
            // output has been written.
            throw new Exception("Unsupported type for MVLite serialization: " + seq.GetType());
        }
        private MVValueSequence Extract()
        {
            // Each Extract method expects the tag byte to have been consumed here.
            switch ((eSequenceType)(ReadByte()))
            {
                case eSequenceType.kSeqTypeCounter: return this.ExtractCounter(); 
                case eSequenceType.kSeqTypeArray:   return this.ExtractArray(); 
                case eSequenceType.kSeqTypeList:    return this.ExtractList(); 
                case eSequenceType.kSeqTypeMesh:    return this.ExtractMesh(); 
                case eSequenceType.kSeqTypeNest:    return this.ExtractNest(); 
                case eSequenceType.kSeqTypeLimit:   return this.ExtractLimit(); 
            }

            throw new Exception("Unknown MVLite sequence type");
        }

        private void ProcessIdMap(MVIdMap seq)
        {
            // just drop this sequence, it doesn't have an equivalent in the hardware
            this.Process(seq.GetValueSequence());
        }

        /// <summary>
        /// Layout: tag, 8-byte count, start value, step value.
        /// </summary>
        private void ProcessCounter(MVCounter seq)
        {
            this.WriteByte((byte)(eSequenceType.kSeqTypeCounter));

            this.WriteIndex(seq.GetCount());

            this.WriteValue(seq.GetStartValue());
            this.WriteValue(seq.GetStepValue());
        }

        private MVCounter ExtractCounter()
        {
            ulong count = ReadIndex();

            MVValue start = ReadValue();
            MVValue step = ReadValue();

            // The constructor takes start, step, count, while the stream stores count first.
            return new MVCounter(start, step, count, "", m_cfg);
        }

        /// <summary>
        /// Encoded as a counter whose start is the value at index 0 and whose step comes from
        /// GetZero, so the decoder returns an MVCounter, not an MVStrFormat.
        /// </summary>
        private void ProcessStrFormat(MVStrFormat seq)
        {
            this.WriteByte((byte)(eSequenceType.kSeqTypeCounter));

            this.WriteIndex(seq.GetCount());

            MVValue v = seq.GetValue(0);

            this.WriteValue(v);
            this.WriteValue(v.GetZero());
        }

        /// <summary>
        /// Layout: tag, 1-byte child count, one 4-byte offset per child, then the children in
        /// order. Each offset is the end of that child measured from the start of the first child,
        /// so children of 20 and 30 bytes store 20 and 50.
        /// </summary>
        private void ProcessNest(MVNest seq)
        {
            this.WriteByte((byte)(eSequenceType.kSeqTypeNest));

            MVValueSequence[] seqArray = seq.GetSequences();

            int[] seqSizeArray = new int[seqArray.Length];

            // The count occupies a single byte here, unlike the 4-byte count of a list.
            this.WriteByte((byte)(seqArray.Length));

            // Remembers where the offset table starts so it can be filled once the child sizes are
            // known.
            long offsetJump = m_stream.Position;

            this.ReserveBytes(seqSizeArray.Length * 4);

            long contentPos = m_stream.Position;

            for (int i = 0; i < seqArray.Length; ++i)
            {
                this.Process(seqArray[i]);

                // Measured from contentPos, not from the start of this child, so the stored values
                // accumulate.
                seqSizeArray[i] = (int)(m_stream.Position - contentPos);
            }

            long endPos = m_stream.Position;

            // Back-patching needs a seekable stream; Position is restored to endPos afterwards so
            // the next node follows the children.
            m_stream.Position = offsetJump;

            for (int i = 0; i < seqSizeArray.Length; ++i)
            {
                this.WriteInt32(seqSizeArray[i]);
            }

            m_stream.Position = endPos;
        }

        private MVNest ExtractNest()
        {
            int count = ReadByte();

            // The offset table is skipped; children are decoded one after another, since each
            // child's length follows from its own contents.
            this.SkipBytes(count * 4);

            MVValueSequence[] seqArray = new MVValueSequence[count];

            for (int i = 0; i < count; ++i)
            {
                seqArray[i] = Extract();
            }

            return new MVNest(seqArray);
        }

        /// <summary>
        /// Layout: tag, 8-byte count, then count values.
        /// </summary>
        private void ProcessArray(MVArray seq)
        {
            this.WriteByte((byte)(eSequenceType.kSeqTypeArray));

            this.WriteIndex(seq.GetCount());

            MVArrayValueContainer container = seq.InternalGetListReadOnly();

            // At exactly 32 or 64 bits with a raw integer container, values are written straight
            // out; WriteInt32 and WriteInt64 put each in target order, the layout ReadValue reads
            // for those widths.
            if ((m_valBitLength == 32) && (container is MVArrayValueContainer32))
            {
                // fast case, except when MultiValue 32-bit mode is enabled

                UInt32[] list = (container as MVArrayValueContainer32).InternalGetListReadOnly();

                for (int i = 0; i < list.Length; i++) { this.WriteInt32((int)(list[i])); }
            }
            else if ((m_valBitLength == 64) && (container is MVArrayValueContainer64))
            {
                // fast case, except when MultiValue 64-bit mode is enabled

                UInt64[] list = (container as MVArrayValueContainer64).InternalGetListReadOnly();

                for (int i = 0; i < list.Length; i++) { this.WriteInt64(list[i]); }
            }
            else
            {
                // slow case, basically just needed for 64-bit values
                for (ulong i = 0; i < seq.GetCount(); i++)
                {
                    this.WriteValue(seq.GetValue(i));
                }
            }
        }
        private MVArray ExtractArray()
        {
            ulong count = ReadIndex();

            // Rejects a count whose values cannot all fit in the remaining bytes before reserving
            // capacity for them.
            RequireBytes(count, GetEncodedValueSize());

            MVArrayBuilder builder = new MVArrayBuilder("", m_cfg);

            builder.SetCapacity(count);

            for (int i = 0; i < (int)count; ++i)
            {
                builder.Add(ReadValue());
            }

            return builder.Get();
        }

        /// <summary>
        /// Same layout and back-patched end-offset table as ProcessNest, except that the child
        /// count is a 4-byte integer.
        /// </summary>
        private void ProcessList(MVList seq)
        {
            this.WriteByte((byte)(eSequenceType.kSeqTypeList));

            MVValueSequence[] seqArray = seq.GetSequences();

            int[] seqSizeArray = new int[seqArray.Length];

            this.WriteInt32(seqArray.Length);

            long offsetJump = m_stream.Position;

            this.ReserveBytes(seqSizeArray.Length * 4);

            long contentPos = m_stream.Position;

            for (int i = 0; i < seqArray.Length; ++i)
            {
                this.Process(seqArray[i]);

                seqSizeArray[i] = (int)(m_stream.Position - contentPos);
            }

            long endPos = m_stream.Position;

            m_stream.Position = offsetJump;

            for (int i = 0; i < seqSizeArray.Length; ++i)
            {
                this.WriteInt32(seqSizeArray[i]);
            }

            m_stream.Position = endPos;
        }

        private MVList ExtractList()
        {
            int count = ReadInt32();

            // Counts above int.MaxValue come back negative from the signed read and are rejected
            // before sizing the table.
            if (count < 0) { throw new Exception("Invalid MVLite sequence count"); }

            // Confirms the offset table fits in the stream before allocating the child array.
            RequireBytes((ulong)count, 4);

            this.SkipBytes(count * 4);

            MVValueSequence[] seqArray = new MVValueSequence[count];

            for (int i = 0; i < count; ++i)
            {
                seqArray[i] = Extract();
            }

            return new MVList(seqArray);
        }

        /// <summary>
        /// Layout: tag, 8-byte start, 8-byte count, then the inner sequence as a nested node.
        /// </summary>
        private void ProcessLimit(MVLimit seq)
        {
            this.WriteByte((byte)(eSequenceType.kSeqTypeLimit));

            this.WriteIndex(seq.GetStart());
            this.WriteIndex(seq.GetCount());

            this.Process(seq.GetInnerSequence());
        }

        /// <summary>
        /// Reads start then count, mirroring ProcessLimit, before decoding the inner node.
        /// </summary>
        private MVLimit ExtractLimit()
        {
            ulong start = ReadIndex();
            ulong count = ReadIndex();

            MVValueSequence inner = Extract();

            return new MVLimit(inner, start, count);
        }

        /// <summary>
        /// Layout: tag, 8-byte value from GetCBS, 8-byte count, then the inner sequence.
        /// </summary>
        private void ProcessMesh(MVMeshedSequence seq)
        {
            this.WriteByte((byte)(eSequenceType.kSeqTypeMesh));

            this.WriteIndex(seq.GetCBS());
            this.WriteIndex(seq.GetCount());

            this.Process(seq.GetInnerSequence());
        }

        private MVMeshedSequence ExtractMesh()
        {
            ulong CBS = ReadIndex();
            ulong count = ReadIndex();

            MVValueSequence inner = Extract();

            return new MVMeshedSequence(inner, CBS, count);
        }

        /// <summary>
        /// The random output is expanded into its concrete values and stored as an array, so the
        /// decoder gets back exactly these values as an MVArray.
        /// </summary>
        private void ProcessRandom(MVRandom seq)
        {
            this.WriteByte((byte)(eSequenceType.kSeqTypeArray));

            this.WriteIndex(seq.GetCount());

            MVValueSequenceEnumerator enumerator = seq.GetSubsetEnumerator(0, seq.GetCount());

            while (enumerator.MoveNext()) { this.WriteValue(enumerator.Current); }
        }

        // Filtering sequences are basically unsupportable in an HDL implmentation.
        // We leave the helper methods here in the hope that they will be useful in the future.
        private void ProcessMinMaxFilter(MVMinMaxFilter seq)
        {
            // The filter is replaced by the sequence from CreateNoMinMaxSequence and encoded as
            // whatever type that returns.
            this.Process(seq.CreateNoMinMaxSequence(0, seq.GetCount()));
        }

        private void ProcessSubset(MVSubset seq)
        {
            // Goes through ProcessList directly, so the converted sequence always gets the list
            // tag.
            this.ProcessList(seq.ConvertToList(0, seq.GetCount()));
        }

        /// <summary>
        /// Same expansion into an array as ProcessRandom.
        /// </summary>
        private void ProcessRandomNoDups(MVRandomNoDups seq)
        {
            this.WriteByte((byte)(eSequenceType.kSeqTypeArray));

            this.WriteIndex(seq.GetCount());

            MVValueSequenceEnumerator enumerator = seq.GetSubsetEnumerator(0, seq.GetCount());

            while (enumerator.MoveNext()) { this.WriteValue(enumerator.Current); }
        }

        //---------------------

        private class FindSizeStream : Stream
        {
            /// <summary>
            /// Output stream that stores nothing: Length is the furthest position any write has
            /// reached, which is all EstimateSizeMVLite reads.
            /// </summary>
            public FindSizeStream() { }

            long m_len;
            public override bool CanRead { get { return false; } }
            public override bool CanSeek { get { return true; } }
            public override bool CanWrite { get { return true; } }
            public override long Length { get { return m_len; } }

            long m_pos;
            /// <summary>
            /// Setting Position, as ReserveBytes and the back-patching do, never changes Length;
            /// only a later write past the end does.
            /// </summary>
            public override long Position { get { return m_pos; } set { m_pos = value; } }

            public override void Flush()
            {
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // Reading is never needed, since the estimator only writes.
                throw new NotImplementedException();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                if (origin == SeekOrigin.Begin)
                {
                    m_pos = offset; 
                }
                else if (origin == SeekOrigin.Current)
                {
                    m_pos = m_pos + offset;
                }
                else if (origin == SeekOrigin.End)
                {
                    m_pos = m_len + offset;
                }
                else { throw new NotImplementedException(); }

                return m_pos;
            }

            public override void SetLength(long value)
            {
                m_len = value;

                // Shrinking the length pulls the position back so it never lies past the end.
                if (value < m_pos) { m_pos = value; }
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                // The buffer contents are ignored; only count moves the position, and the length
                // grows when a write ends beyond it, so rewriting a reserved table leaves the
                // length unchanged.
                m_pos += count;

                if (m_pos > m_len) { m_len = m_pos; }
            }
        }

        //---------------------

        private Stream m_stream;
        /// <summary>
        /// Set by the encoder constructor or by ExtractTop from the status byte; false means a
        /// big-endian target.
        /// </summary>
        private bool m_useLittleEndian;

        /// <summary>
        /// Width in bits shared by every value read or written; set once from the top config or the
        /// header.
        /// </summary>
        private int m_valBitLength;
        /// <summary>
        /// Decode-only config passed to every counter and array built during extraction.
        /// </summary>
        private MVConfig m_cfg;


    }
}
