/*
 * Tests the RpFramework communication layer. ZipChunkStream must carry compressed chunks across a
 * pipe or memory stream and report a stream cut inside a chunk. PushPullMemoryStream must release
 * a blocked writer when closed, and RpfConvert must convert between bytes and hex text.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using Ixlevik.RpFramework;
using Ixlevik.RpFramework.Communication;
using Xunit;

namespace Tests.RpFramework
{
    public class CommunicationTests
    {
        [Fact]
        public void ZipChunkStreamCarriesDataThroughAPipeInChunks()
        {
            StringBuilder text = new StringBuilder();
            // 3000 near-identical XML lines compress well, which the rate check at the end relies
            // on.
            for (int i = 0; i < 3000; i++)
                text.AppendFormat("<argument name=\"a{0}\">{1}</argument>", i, i * 7);
            byte[] sent = Encoding.UTF8.GetBytes(text.ToString());

            using (var server = new AnonymousPipeServerStream(PipeDirection.Out))
            using (var client = new AnonymousPipeClientStream(PipeDirection.In, server.ClientSafePipeHandle))
            {
                var reader = new ZipChunkStream(client, 4096, true);
                var received = new MemoryStream();
                var done = new ManualResetEvent(false);
                byte[] buffer = new byte[65536];
                AsyncCallback onRead = null;
                onRead = ar =>
                {
                    int n = reader.EndRead(ar);
                    // A read of zero bytes means the writer has closed the stream; this ends the
                    // callback chain.
                    if (n == 0) { done.Set(); return; }
                    received.Write(buffer, 0, n);
                    reader.BeginRead(buffer, 0, buffer.Length, onRead, null);
                };
                // The reader runs as a chain of BeginRead callbacks on other threads, so the
                // writes below cannot stall on a full pipe with nobody reading.
                reader.BeginRead(buffer, 0, buffer.Length, onRead, null);

                var writer = new ZipChunkStream(server, 4096, true);
                for (int offset = 0; offset < sent.Length; offset += 1000)
                {
                    writer.Write(sent, offset, Math.Min(1000, sent.Length - offset));
                    // Flushes at offsets 0, 7000, 14000 and so on, forcing chunk boundaries in the
                    // middle of the data.
                    if (offset % 7000 == 0)
                        writer.Flush();
                }
                writer.Close();

                Assert.True(done.WaitOne(10000));
                Assert.Equal(sent, received.ToArray());
                Assert.Equal(sent.Length, writer.WriteTotalDecompressed);
                Assert.Equal(sent.Length, reader.ReadTotalDecompressed);
                // Both ends count the same number of compressed bytes on the wire.
                Assert.Equal(writer.WriteTotalCompressed, reader.ReadTotalCompressed);
                Assert.True(writer.WriteCompressionRate > 2);
            }
        }

        [Fact]
        public void ZipChunkStreamCutInsideAChunkIsAnError()
        {
            var wire = new MemoryStream();
            using (var writer = new ZipChunkStream(wire, 4096, false))
                writer.Write(new byte[100], 0, 100);
            byte[] bytes = wire.ToArray();

            var whole = new ZipChunkStream(new MemoryStream(bytes), 4096, true);
            Assert.Equal(100, whole.Read(new byte[200], 0, 200));
            // Once the one chunk has been read, the next read returns 0 at the clean end of the
            // stream.
            Assert.Equal(0, whole.Read(new byte[200], 0, 200));

            var cut = new ZipChunkStream(new MemoryStream(bytes, 0, bytes.Length - 1), 4096, true);
            // Dropping the last byte cuts the chunk short; the reader throws instead of returning
            // a short read.
            Assert.Throws<EndOfStreamException>(() => cut.Read(new byte[200], 0, 200));
        }

        [Fact]
        public void ClosingAFullChunkStreamEndsTheWaitingWriter()
        {
            PushPullMemoryStream stream = new ChunkReader(Stream.Null, null).GetOrCreateInputStream(1, true);
            Exception error = null;
            Thread writer = new Thread(() =>
            {
                try { stream.Write(new byte[20000], 0, 20000); }
                catch (Exception e) { error = e; }
            }) { IsBackground = true };
            writer.Start();
            // The pause gives the writer time to block before Close is called.
            Thread.Sleep(200);
            stream.Close();
            Assert.True(writer.Join(5000));
            // Close wakes the blocked Write with an IOException rather than leaving it waiting.
            Assert.IsType<IOException>(error);
        }

        [Fact]
        public void RpfConvertHexBothWays()
        {
            byte[] bytes = { 0x00, 0xAB, 0x7F, 0x10 };
            Assert.Equal("00AB7F10", RpfConvert.ByteArrayToString(bytes));
            Assert.Equal(bytes, RpfConvert.StringToByteArray("00ab7F10"));
            // An odd number of hex digits cannot form whole bytes.
            Assert.Throws<FormatException>(() => RpfConvert.StringToByteArray("ABC"));
        }
    }
}
