/*
 * Tests the receive and routing path without a network. FeedTemplate pushes byte chunks into the
 * template's byteBuff and runs UpdateThread, and the tests check which whole packets reach the
 * handlers. Other tests drive HNMessageCache from two threads and call HNMessageObservers' routing
 * directly. Sharing the HNMessageCache collection with SocketTests means xUnit does not run the
 * two classes in parallel.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Common;
using Sockets;
using Xunit;

namespace HNNet.Tests
{
    /// <summary>
    /// Feeds received chunks into the template's own buffer and runs its dispatch, as HNSocket's
    /// receive thread does.
    /// </summary>
    public class FeedTemplate : HNSocketTemplate
    {
        public FeedTemplate() : base(HNSocketType.Room)
        {
        }

        /// <summary>
        /// The chunk is enqueued before UpdateThread runs, so the dispatch that follows already
        /// sees it, as it would after a socket read.
        /// </summary>
        public void Receive(byte[] chunk)
        {
            byteBuff.Enqueue(chunk);
            UpdateThread();
        }

        public int Buffered
        {
            get { return byteBuff.Count; }
        }
    }

    [Collection("HNMessageCache")]
    public class FramingTests
    {
        /// <summary>
        /// The payload is the bytes 0, 1, 2, … (wrapping past 255) at the given length, so a
        /// payloadSize of 8 gives a 20 + 8 = 28-byte packet.
        /// </summary>
        private static byte[] Packet(uint mainId, uint assId, int payloadSize)
        {
            var package = new ProtocolPackage();
            package.CreatPackage(mainId, assId, 0, 0, Enumerable.Range(0, payloadSize).Select(i => (byte)i).ToArray());
            return package.Getpackage();
        }

        [Fact]
        public void UnevenChunksComeOutAsWholePacketsInOrder()
        {
            var template = new FeedTemplate();
            var got = new List<byte[]>();
            template.AddDefaultProcess(p => got.Add(p.Getpackage()));
            // The last payload is 70000 bytes, so the final chunk alone carries over 70000 bytes
            // and must still come out as one packet.
            byte[][] sent = { Packet(1, 1, 8), Packet(1, 2, 0), Packet(1, 3, 70000) };
            byte[] stream = sent.SelectMany(b => b).ToArray();

            // Ten bytes are half of a 20-byte header, so nothing can be dispatched yet.
            template.Receive(stream.Take(10).ToArray());
            Assert.Empty(got);
            // The stream now holds 10 + 53 = 63 bytes: the 28-byte first packet, the 20-byte
            // header-only second one and 5 bytes of the third, so exactly two packets come out.
            template.Receive(stream.Skip(10).Take(28 + 20 + 5).ToArray());
            Assert.Equal(2, got.Count);
            template.Receive(stream.Skip(10 + 28 + 20 + 5).ToArray());

            // Comparing the byte arrays checks order as well as content, since each handler call's
            // Getpackage must equal the packet as sent.
            Assert.Equal(sent, got);
            Assert.Equal(0, template.Buffered);
        }

        [Fact]
        public void SizeBelowHeaderDropsBufferedBytes()
        {
            var template = new FeedTemplate();
            var got = new List<IProtocol>();
            template.AddDefaultProcess(got.Add);
            byte[] bad = Packet(1, 1, 8);
            // Byte 16 is the low byte of uMessageSize, the fifth little-endian 4-byte field; for a
            // 28-byte packet the higher bytes are 0, so this sets a size of 10, below the 20-byte
            // header.
            bad[16] = 10;

            template.Receive(bad);

            // The bad packet must not be dispatched, and the test expects every buffered byte to
            // be dropped rather than kept.
            Assert.Empty(got);
            Assert.Equal(0, template.Buffered);
        }

        [Fact]
        public void CacheGivesBackEveryPackagePushedWhileItIsRead()
        {
            var cache = new HNMessageCache();
            var package = new ProtocolPackage();
            const int total = 1000000;
            // One thread pushes the same package a million times while this thread polls
            // GetPackage, so pushes and takes overlap; a lost entry leaves the count short, and an
            // extra one leaves Havedata true.
            var push = new Thread(() =>
            {
                for (int i = 0; i < total; i++) cache.OnPushPackage(package);
            });
            push.Start();

            int got = 0;
            var watch = Stopwatch.StartNew();
            // The 20-second stopwatch bounds the poll, so a lost package fails the test instead of
            // hanging it.
            while (got < total && watch.ElapsedMilliseconds < 20000)
            {
                if (cache.GetPackage() != null) got++;
            }

            Assert.True(push.Join(5000));
            Assert.Equal(total, got);
            Assert.False(cache.Havedata);
        }

        [Fact]
        public void ObserversRouteByMainIdThenPairThenDefault()
        {
            var observers = new HNMessageObservers();
            var got = new List<string>();
            observers.AddProcess(7, p => got.Add("main " + p.AssID));
            observers.AddProcess(8, 1, p => got.Add("pair " + p.AssID));
            observers.AddDefaultProcessEvent(p => got.Add("default " + p.MainID + "/" + p.AssID));

            // 7/1 and 7/9 both go to the MainID-7 handler whatever the AssID, 8/1 matches the
            // registered pair, and 8/2 and 9/1 match neither, so they fall to the default.
            foreach (var ids in new[] { new uint[] { 7, 1 }, new uint[] { 7, 9 }, new uint[] { 8, 1 }, new uint[] { 8, 2 }, new uint[] { 9, 1 } })
            {
                var package = new ProtocolPackage();
                package.CreatPackage(ids[0], ids[1], 0, 0);
                observers.broadcast(package);
            }

            Assert.Equal(new[] { "main 1", "main 9", "pair 1", "default 8/2", "default 9/1" }, got);
        }
    }
}
