// A plain stand-in for the game server, not a rebuilt one: it listens on 127.0.0.1, cuts what
// arrives into packets by the header's uMessageSize, prints each, echoes it back to its sender
// (a heartbeat it only prints as answered) and sends every client a heartbeat each 2 seconds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Common;
using Tools;

namespace GameServer
{
    /// <summary>
    /// Runs until stopped; the first argument is the port.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// HNSocketTemplate's default heartbeat MainID and AssID.
        /// </summary>
        private const uint HeartBeatID = 0xFFFFFFFA;
        private static readonly int HeadSize = HNNetToolKit.Instance.ObjectSize(typeof(NetMessageHead));
        private static readonly List<NetworkStream> clients = new List<NetworkStream>();
        private static Timer heartbeatTimer;

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("game server stand-in listening on 127.0.0.1:" + port);

            var heartbeat = new ProtocolPackage();
            heartbeat.CreatPackage(HeartBeatID, HeartBeatID, 0, 0);
            heartbeatTimer = new Timer(state =>
            {
                lock (clients)
                {
                    foreach (NetworkStream client in clients)
                    {
                        Send(client, heartbeat.Getpackage());
                    }
                }
            }, null, 2000, 2000);

            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            Console.WriteLine("client connected: " + client.Client.RemoteEndPoint);
            lock (clients) clients.Add(stream);
            try
            {
                byte[] head;
                while ((head = ReadExact(stream, HeadSize)) != null)
                {
                    var header = (NetMessageHead)HNNetToolKit.Instance.BytesToStruct(head, typeof(NetMessageHead));
                    int size = (int)header.uMessageSize;
                    byte[] packet = new byte[Math.Max(size, HeadSize)];
                    Array.Copy(head, packet, HeadSize);
                    byte[] body = ReadExact(stream, packet.Length - HeadSize);
                    if (body == null) break;
                    Array.Copy(body, 0, packet, HeadSize, body.Length);

                    var package = new ProtocolPackage();
                    package.ParsePackage(packet);
                    Console.WriteLine("packet MainID:{0} AssID:{1} size:{2}", package.MainID, package.AssID, size);
                    if (package.MainID == HeartBeatID && package.AssID == HeartBeatID)
                    {
                        Console.WriteLine("heartbeat answered by the client");
                    }
                    else
                    {
                        Send(stream, packet);
                    }
                }
            }
            catch (IOException)
            {
            }
            lock (clients) clients.Remove(stream);
            client.Close();
            Console.WriteLine("client closed");
        }

        /// <summary>
        /// Exactly size bytes, or null when the client closed first.
        /// </summary>
        private static byte[] ReadExact(NetworkStream stream, int size)
        {
            byte[] data = new byte[size];
            for (int got = 0; got < size;)
            {
                int n = stream.Read(data, got, size - got);
                if (n == 0) return null;
                got += n;
            }
            return data;
        }

        private static void Send(NetworkStream stream, byte[] packet)
        {
            lock (stream)
            {
                try
                {
                    stream.Write(packet, 0, packet.Length);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
