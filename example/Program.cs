// Does what a game script does with the library: connect, answer heartbeats, send a struct and a
// header-only packet, and print what comes back. Arguments: host and port.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Common;
using Sockets;
using Tools;

namespace Example
{
    /// <summary>
    /// The payload: a user ID and a GB2312 name ended by 0.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Greeting
    {
        public int UserID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public sbyte[] Name;
    }

    /// <summary>
    /// A game script's connection; it prints each state it gets.
    /// </summary>
    public class GameSocket : HNSocketTemplate
    {
        public readonly ManualResetEventSlim Connected = new ManualResetEventSlim();

        public GameSocket() : base(HNSocketType.Room)
        {
        }

        protected override void ConnectedSeverState(bool State)
        {
            Console.WriteLine("connect state: " + State);
            if (State) Connected.Set();
        }
    }

    /// <summary>
    /// Runs the example once.
    /// </summary>
    public static class Program
    {
        private const uint GreetingMainID = 100;
        private const uint GreetingAssID = 1;
        private const uint HeartBeatID = 0xFFFFFFFA;

        public static int Main(string[] args)
        {
            HNNetToolKit kit = HNNetToolKit.Instance;
            var greetingBack = new ManualResetEventSlim();
            var otherBack = new ManualResetEventSlim();
            var socket = new GameSocket();
            socket.RegisterHeatBeat(HeartBeatID, HeartBeatID);
            socket.AddProcess(GreetingMainID, GreetingAssID, package =>
            {
                var greeting = (Greeting)kit.BytesToStruct(package.GetData(), typeof(Greeting));
                Console.WriteLine("greeting: user {0}, name {1}", greeting.UserID, kit.SbyteArrayToString(greeting.Name));
                greetingBack.Set();
            });
            socket.AddDefaultProcess(package =>
            {
                Console.WriteLine("default handler: MainID {0}, AssID {1}, size {2}", package.MainID, package.AssID, package.MessageSize);
                otherBack.Set();
            });
            socket.SetSeverAddress(args[0], int.Parse(args[1]));
            socket.ConnectSever();
            if (!socket.Connected.Wait(15000))
            {
                Console.WriteLine("no connection");
                socket.DestroySelf();
                return 1;
            }

            var sent = new Greeting { UserID = 7, Name = new sbyte[32] };
            sbyte[] name = kit.StringToSbyteArray("你好");
            Array.Copy(name, sent.Name, name.Length);
            socket.SendData(GreetingMainID, GreetingAssID, sent);
            socket.SendData(GreetingMainID, 2);
            bool echoed = greetingBack.Wait(5000) && otherBack.Wait(5000);
            // The stand-in sends a heartbeat every 2 seconds; this gives it time to come and be
            // answered.
            Thread.Sleep(3000);

            socket.Close();
            socket.DestroySelf();
            return echoed ? 0 : 1;
        }
    }
}
