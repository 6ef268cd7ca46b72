/*
 * Exercises HNSocketTemplate and HNSocket against a real loopback listener on a port the system
 * picks. StateTemplate queues each connect state the template reports so a test can wait for it.
 * Connect pairs the client with the accepted server-side Socket, and each test then drives one
 * side and checks the other. Dispose closes both sides and the listener after each test, since
 * xUnit builds a new instance per test.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Common;
using Sockets;
using Tools;
using Xunit;

namespace HNNet.Tests
{
    /// <summary>
    /// A game script's connection: it queues each state that ConnectedSeverState reports.
    /// </summary>
    public class StateTemplate : HNSocketTemplate
    {
        /// <summary>
        /// The blocking queue lets NextState wait, up to its timeout, for a state reported from any
        /// thread.
        /// </summary>
        private readonly BlockingCollection<bool> states = new BlockingCollection<bool>();

        public StateTemplate() : base(HNSocketType.Room)
        {
        }

        protected override void ConnectedSeverState(bool State)
        {
            states.Add(State);
        }

        public bool NextState(int timeout = 15000)
        {
            // Fails with a message when no state arrives in time, instead of hanging the test.
            Assert.True(states.TryTake(out bool state, timeout), "no connect state reported");
            return state;
        }
    }

    [Collection("HNMessageCache")]
    public sealed class SocketTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, which Port reads back after Start.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly StateTemplate client = new StateTemplate();
        private Socket server;

        public SocketTests()
        {
            listener.Start();
        }

        public void Dispose()
        {
            client.Close();
            client.DestroySelf();
            // server stays null in tests that never call Connect.
            if (server != null) server.Close();
            listener.Stop();
        }

        private int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        private void Connect(string host)
        {
            client.SetSeverAddress(host, Port);
            client.ConnectSever();
            // The client's true state is awaited first, so the accept below only picks up a
            // connection that already exists.
            Assert.True(client.NextState());
            var accept = listener.AcceptSocketAsync();
            Assert.True(accept.Wait(5000));
            server = accept.Result;
            // A 5 s receive timeout makes ServerReceive throw rather than hang when the client
            // sends too little.
            server.ReceiveTimeout = 5000;
        }

        /// <summary>
        /// Loops because one Receive may return fewer bytes than asked for; a 0 means the client
        /// closed.
        /// </summary>
        private byte[] ServerReceive(int size)
        {
            byte[] data = new byte[size];
            for (int got = 0; got < size;)
            {
                int n = server.Receive(data, got, size - got, SocketFlags.None);
                Assert.True(n > 0, "server side closed");
                got += n;
            }
            return data;
        }

        private static byte[] Packet(uint mainId, uint assId, byte[] payload)
        {
            var package = new ProtocolPackage();
            package.CreatPackage(mainId, assId, 0, 0, payload);
            return package.Getpackage();
        }

        [Fact]
        public void ConnectsByIpAndByHostName()
        {
            Connect("127.0.0.1");

            var byName = new StateTemplate();
            byName.SetSeverAddress("localhost", Port);
            byName.ConnectSever();
            // The second client connects by host name and must also report true; it is destroyed
            // here because Dispose only cleans up client.
            Assert.True(byName.NextState());
            byName.DestroySelf();
        }

        [Fact]
        public void PortWithoutListenerReportsFalse()
        {
            int port = Port;
            // The port is read before stopping, leaving a port that nothing listens on, and the
            // test expects false.
            listener.Stop();

            client.SetSeverAddress("127.0.0.1", port);
            client.ConnectSever();

            Assert.False(client.NextState());
        }

        [Fact]
        public void ConnectThatCannotStartReportsFalse()
        {
            // A bare HNSocket with a buffer and a connect callback registered, so the result of
            // ConnectWithIp arrives in states.
            var socket = new HNSocket();
            var states = new BlockingCollection<bool>();
            socket.RegisterByteBuff(new HNArrayByteBuff());
            socket.RegisterConnectEvent(states.Add);

            socket.ConnectWithIp("::1", Port);

            Assert.True(states.TryTake(out bool state, 5000));
            Assert.False(state);
            socket.DestroySelf();
        }

        /// <summary>
        /// A full backlog holds each connect until HNSocket's 10 s timeout. Once the backlog is
        /// free, an attempt left open would get through.
        /// </summary>
        [Fact]
        public void TimeoutReportsFalseAfterThreeRetries()
        {
            var full = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            full.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            full.Listen(0);
            var waiting = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // waiting takes the single backlog place of the listener that never accepts, so the
            // connects from slow get no answer.
            waiting.Connect(full.LocalEndPoint);
            var slow = new StateTemplate();
            var started = DateTime.Now;

            slow.SetSeverAddress("127.0.0.1", ((IPEndPoint)full.LocalEndPoint).Port);
            slow.ConnectSever();

            Assert.False(slow.NextState(60000));
            // Over 39 s means each attempt ran to the 10 s limit: the first try plus three retries
            // take about 4 × 10 = 40 s.
            Assert.True(DateTime.Now - started > TimeSpan.FromSeconds(39));
            // Accepting waiting frees the backlog. A timed-out attempt still open would then
            // complete and make the listener readable within the 10,000,000 µs (10 s) poll.
            full.Accept().Close();
            Assert.False(full.Poll(10000000, SelectMode.SelectRead), "a timed-out attempt is still open");
            slow.DestroySelf();
            waiting.Close();
            full.Close();
        }

        [Fact]
        public void ServerCloseReportsFalse()
        {
            Connect("127.0.0.1");

            server.Shutdown(SocketShutdown.Both);
            server.Close();

            // After the server side closes, the client must report false and clear isConnected.
            Assert.False(client.NextState());
            Assert.False(client.isConnected);
        }

        [Fact]
        public void SentPacketsArriveBehindTheirHeaders()
        {
            Connect("127.0.0.1");

            client.SendData(10, 11, new Score { UserID = 3, Points = 4 });

            byte[] head = ServerReceive(20);
            var header = (NetMessageHead)HNNetToolKit.Instance.BytesToStruct(head, typeof(NetMessageHead));
            // uMessageSize is 28 = 20-byte header + 8-byte Score, and handle code and reserve are
            // 0 because this SendData overload takes no values for them.
            Assert.Equal(new uint[] { 10, 11, 0, 0, 28 }, new[] { header.bMainID, header.bAssistantID, header.bHandleCode, header.inbReserve, header.uMessageSize });
            Assert.Equal(new Score { UserID = 3, Points = 4 }, (Score)HNNetToolKit.Instance.BytesToStruct(ServerReceive(8), typeof(Score)));

            var headerOnly = new ProtocolPackage();
            headerOnly.CreatPackage(12, 13, 0, 0);
            client.SendData(headerOnly);

            var got = new ProtocolPackage();
            got.ParsePackage(ServerReceive(20));
            Assert.Equal(new uint[] { 12, 13 }, new[] { got.MainID, got.AssID });

            for (uint i = 0; i < 1000; i++) client.SendData(14, i);
            byte[] burst = ServerReceive(1000 * 20);
            // Bytes 4 to 7 of each 20-byte packet hold bAssistantID, so reading at i * 20 + 4
            // checks that the 1000 header-only packets arrived in send order, with none lost or
            // merged.
            var order = Enumerable.Range(0, 1000).Select(i => BitConverter.ToUInt32(burst, i * 20 + 4));
            Assert.Equal(Enumerable.Range(0, 1000).Select(i => (uint)i), order);
        }

        [Fact]
        public void ReceivedPacketsReachTheirHandlers()
        {
            var pair = new BlockingCollection<byte[]>();
            var other = new BlockingCollection<IProtocol>();
            client.AddProcess(20, 21, p => pair.Add(p.GetData()));
            client.AddDefaultProcess(other.Add);
            Connect("127.0.0.1");
            byte[] packet = Packet(20, 21, new byte[] { 1, 2, 3, 4, 5 });

            // The split after 12 bytes falls inside the header, so the client must join two reads
            // to frame the first packet.
            server.Send(packet.Take(12).ToArray());
            server.Send(packet.Skip(12).ToArray());
            // No registered pair matches 30/31, so this header-only packet goes to the default
            // handler.
            server.Send(Packet(30, 31, null));

            Assert.True(pair.TryTake(out byte[] data, 5000));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, data);
            Assert.True(other.TryTake(out IProtocol unmatched, 5000));
            Assert.Equal(new uint[] { 30, 31 }, new[] { unmatched.MainID, unmatched.AssID });
        }

        [Fact]
        public void HeartbeatIsAnsweredWithTheSameIds()
        {
            client.RegisterHeatBeat(40, 41);
            Connect("127.0.0.1");

            // The server sends a packet with the registered heartbeat IDs and expects a 20-byte
            // reply with the same IDs.
            server.Send(Packet(40, 41, null));

            var answer = new ProtocolPackage();
            answer.ParsePackage(ServerReceive(20));
            Assert.Equal(new uint[] { 40, 41 }, new[] { answer.MainID, answer.AssID });
            // -1 confirms the reply carries no payload.
            Assert.Equal(-1, answer.GetDataSize());
        }
    }
}
