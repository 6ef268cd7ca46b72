/*
 * Ties one HNSocket to a byte buffer, a package fetcher, a package cache and a message observer
 * set, and gives callers connect, send and handler registration. Init wires these parts together:
 * the socket fills byteBuff, and after each chunk the receive thread calls UpdateThread, which
 * asks fetchPackage to try a fetch and hands each cached package to observers until Cache reports
 * no data. Connect results come back through ConnectSeverFinishedBroadcast and
 * ConnectSeverTimeoutBroadcast, which retry a timed-out connect three times before reporting
 * failure to the ConnectedSeverState hook. An optional heartbeat answers the server's heartbeat
 * packets and closes the connection when a package is dispatched more than 500 seconds after the
 * last heartbeat.
 */
using System;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Common;
using Garvavik.Threading;
using Tools;
using UnityEngine;

namespace Sockets
{
    public class HNSocketTemplate
    { 
        /// <summary>
        /// Set by SetSeverAddress; ConnectSever does nothing until then.
        /// </summary>
        public bool Ready = false;
        /// <summary>
        /// The last state passed to ConnectedSeverState; ConnectSeverFinishedBroadcast compares
        /// against it so the same state is not reported twice in a row.
        /// </summary>
        public bool ConnectState = false;

        protected string SeverAddress = string.Empty;
        protected int SeverPort;

        protected ISocketBase Client;
        protected IByteBuff byteBuff;
        protected IFetchPakcage fetchPackage;
        protected IPackageCache Cache;
        protected IProcessListen observers;

        #region Heart Beat 心跳包
        /// <summary>
        /// The ids the heartbeat handler answers to; these defaults apply only until
        /// RegisterHeatBeat replaces them.
        /// </summary>
        private uint Heatbeat_MainID = 0xffffFFFA;
        private uint Heatbeat_AssID = 0xffffFFFA;

        //连接 500  秒 就发送一次请求包
        private const float HeartBeatTimeout = 500;

        //分发数据包 35s后正常
        private const float BroadCastTimeout = 35; 

        /// <summary>
        /// Ticks of the last heartbeat received, or -1 before the first one, which stops
        /// CheckHeartBeat from closing a connection that never received one.
        /// </summary>
        private long HeartBeatTime = -1;
        private long BroadCastTime = -1;
        private bool IsRegisterHeartBeat = false;

        #endregion

        protected uint CheckCode = 0;
        protected HNSocketType Type = HNSocketType.None;

        /// <summary>
        /// True from the start of ConnectSever until a connect result or a timeout retry clears it.
        /// It prevents overlapping connects and briefly holds back sends.
        /// </summary>
        public bool isConnecting = false;

        protected int Priority = 0; //数据库包优先级

        #region Initialize
        /// <summary>
        /// Counts timeouts since the last reported result; it is reset to 0 whenever
        /// ConnectSeverFinishedBroadcast reports.
        /// </summary>
        private int ConnectCount = 0;

        public HNSocketTemplate(HNSocketType name)
        {
            Type = name;
            Init();
        }

		/// <summary>
		/// The socket and fetchPackage share this one byteBuff, and fetchPackage and UpdateThread
		/// share this one Cache. An override that swaps a part has to repeat the matching Register
		/// call, or the other parts keep using the old one.
		/// </summary>
		protected virtual void Init()
        {
            byteBuff = new HNArrayByteBuff();
            observers = new HNMessageObservers();
            Cache = new HNMessageCache();
            fetchPackage = new HNFetchPackage(Type);
            fetchPackage.RegisterByteBuff(byteBuff);
            fetchPackage.RegisterPackageCache(Cache);

            Client = new HNSocket();

            Client.RegisterByteBuff(byteBuff);
            Client.SetSocketName(Type);
            Client.RegisterConnectEvent(ConnectSeverFinishedBroadcast);
            Client.RegisterReceiveUpdate(UpdateThread);
            Client.RegisterConnectTimeoutEvent(ConnectSeverTimeoutBroadcast);
        }

        #endregion

        #region 数据包处理

        /// <summary>
        /// HNSocket's receive thread calls this after each chunk, so every observer handler runs on
        /// that thread. It loops because one chunk can complete several packages; each availability
        /// check makes another fetch attempt.
        /// </summary>
        public void UpdateThread()
        {        
            //如果存在数据包就分发他
            while (PackageIsAvailbe)
            {
                BroadcastPackage();
            }
        }

        /// <summary>
        /// Returns false once DestroySelf has cleared Cache, so a late call from the receive thread
        /// does nothing.
        /// </summary>
        public bool PackageIsAvailbe
        {
            get
            {
                if (Cache == null) return false;
                fetchPackage.TryFetchPackage();
                return Cache.Havedata;
            }
        }

        /// <summary>
        /// A null package ends the call without a heartbeat check. The heartbeat timeout is checked
        /// only here, after a package is dispatched, so a connection that receives nothing at all
        /// is never closed by it.
        /// </summary>
        public void BroadcastPackage()
        {
            BroadCastTime = DateTime.Now.Ticks;
            IProtocol package = Cache.GetPackage();

            if (package == null) return;

            //如果存在数据包就分发他
            observers.broadcast(package);
            CheckHeartBeat();
        }

        #endregion

        #region 设置IP Address
        public void SetSeverAddress(string address, int port)
        {
            SeverAddress = address;
            SeverPort = port;
            Ready = true;       
        }

        #endregion

        #region Connect Sever

        //设置连接服务器

        public void ConnectSever()
        {

            string info = string.Format("Start connect sever -=>name:{0},address:{1},port:{2}", Type, SeverAddress , SeverPort);
            HNLogger.Log(info, "SocketTemplate", "ConnectSever");

            if (!Ready)
            {
                var warn = Type + ":not ready to connect sever please set sever address and port first!";
                HNLogger.WarningInfo(warn, "SocketTemplate", "ConnectSever");
                return;
            }
            if (Client.IsConnected)
            {
                var warn = Type + ":connect  is already created !";
                HNLogger.WarningInfo(warn, "SocketTemplate", "ConnectSever");
                return;
            }

            if (isConnecting)
            {
                var warn = Type + ":正在连接中。。。";
                HNLogger.WarningInfo(warn, "SocketTemplate", "ConnectSever");
                return;
            }
            // Set before the work is handed off, so a second ConnectSever call made before the
            // result arrives stops at the guard above.
            isConnecting = true;
            // The lambda does the blocking work: the DNS lookup and HNSocket's wait of up to 10
            // seconds for the connect. A dotted IPv4 string skips DNS; anything else, an IPv6
            // literal included, is resolved by name.
            Loom.StartSingleThread(() =>
            {
                if (IsCorrectIP(SeverAddress))
                {
                    Client.ConnectWithIp(SeverAddress, SeverPort);     
                }
                else
                {
                    Client.Connect(SeverAddress, SeverPort);
                }
                
            },System.Threading.ThreadPriority.Normal, true);
           

        }

        //检测ip 是不是标准的IP
        public bool IsCorrectIP(string ip)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(ip, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
        }



        //关闭连接
        public void Close()
        {
            if (Client != null)
            {
                // HNSocket.Closed raises no connect event itself.
                Client.Closed();

            }
        }
        public bool isConnected
        {
            get
            {
                return Client.IsConnected;
            }
        }

        #endregion

        #region MessageObservers 订阅/移除/取消订阅函数选择器/ 分发函数

        /// <summary>
        /// A pair is refused, with only a logged warning, if its main id already has a main-id
        /// handler or the pair is already registered.
        /// </summary>
        public void AddProcess(uint MainID, uint AssistantID, PrecessPackage selector)
        {
            observers.AddProcess(MainID, AssistantID, selector);
        }

        public void RemoveProcess(uint MainID, uint AssistantID)
        {
            if (observers != null) observers.RemoveProcess(MainID, AssistantID);
        }

        /// <summary>
        /// Takes every assistant id under MainID; broadcast then sends those packages here ahead of
        /// any pair handler.
        /// </summary>
        public void AddProcess(uint MainID, PrecessPackage selector)
        {
            if (observers != null) observers.AddProcess(MainID, selector);
        }

        public void RemoveProcess(uint MainID)
        {
            if (observers != null) observers.RemoveProcess(MainID);
        }

        public void AddDefaultProcess(PrecessPackage selector)
        {
           observers.AddDefaultProcessEvent(selector);
        }

        public void RemoveDefaultProcess(PrecessPackage selector)
        {
           observers.RemoveDefaultProcessEvent(selector);
        }

        #endregion

        /// <summary>
        /// Hook for subclasses. It is called on whichever thread produced the result: the connect
        /// callback, the receive thread, or the thread that ran the connect.
        /// </summary>
        protected virtual void ConnectedSeverState(bool State)
        {

        }

        #region socket 回调
        /// <summary>
        /// Acts only when a connect was pending or the state has changed. Example: after a
        /// successful connect (ConnectState true, isConnecting false), a dropped connection reports
        /// false and passes the check. A second false report then finds both conditions false and
        /// is ignored.
        /// </summary>
        protected void ConnectSeverFinishedBroadcast(bool state)
        {

            var info = string.Format("name:{0},address:{1},port:{2},connect state:{3}", Type, SeverAddress, SeverPort, state);
            HNLogger.Log(info, "SocketTemplate", "ConnectSeverFinishedBroadcast");

            if (isConnecting || ConnectState!=state)
            {
                ConnectState = state;
                isConnecting = false;
                ConnectCount = 0;
                ConnectedSeverState(state);
            }
        }

        protected void ConnectSeverTimeoutBroadcast()
        {
           
            ConnectState = false;

            var info = string.Format("name:{0},address:{1},port:{2},connect state:{3}", Type, SeverAddress, SeverPort, "连接超时");
            HNLogger.Log(info, "SocketTemplate", "ConnectSeverTimeoutBroadcast");

            // Trace: the first timeout takes ConnectCount from 0 to 1 and retries, the second to
            // 2, the third to 3. The fourth finds 3 and reports false, so there is one attempt
            // plus three retries. isConnecting is cleared first because ConnectSever refuses to
            // start while it is true.
            if (ConnectCount < 3)
            {
                ConnectCount++;
                isConnecting = false;
                ConnectSever();
            }
            else
            {
                ConnectSeverFinishedBroadcast(false);
            }
            
        }
        #endregion

        #region 数据发送 封包 加密

        #region 封包/加密

        /// <summary>
        /// The overloads without an inbReserve argument put CheckCode into the reserve field of
        /// every packet they build.
        /// </summary>
        public void SendData(uint bMainID, uint bAssistantID, uint bHandleCode, object structobj)
        {
            SendData(bMainID, bAssistantID, bHandleCode, CheckCode, structobj);
        }

        /// <summary>
        /// Sends first and registers p afterwards; if that pair already has a handler, the old
        /// handler is kept.
        /// </summary>
        public void SendData(uint bMainID, uint bAssistantID, uint bHandleCode, object structobj, PrecessPackage p)
        {
            SendData(bMainID, bAssistantID, bHandleCode, CheckCode, structobj);
            AddProcess(bMainID, bAssistantID, p);
        }

        public void SendData(uint bMainID, uint bAssistantID, object structobj)
        {
            SendData(bMainID, bAssistantID, 0, CheckCode, structobj);
        }

        public void SendData(uint bMainID, uint bAssistantID, byte[] structobj)
        {
            SendData(bMainID, bAssistantID, 0, CheckCode, structobj);
        }

        public void SendData(uint bMainID, uint bAssistantID, object structobj, PrecessPackage p)
        {
            var info = string.Format("send data-->mainid:{0},assid:{1}", bMainID, bAssistantID);
            HNLogger.Log(info, "SocketTemplate", "SendData");
            SendData(bMainID, bAssistantID, 0, CheckCode, structobj);
            AddProcess(bMainID, bAssistantID, p);
        }

        public void SendData(uint bMainID, uint bAssistantID)
        {
            SendData(bMainID, bAssistantID, 0, CheckCode);
        }

        public void SendData(uint bMainID, uint bAssistantID, PrecessPackage p)
        {
            SendData(bMainID, bAssistantID);
            AddProcess(bMainID, bAssistantID, p);
        }

        public void SendData(uint bMainID, uint bAssistantID, uint bHandleCode, uint inbReserve, object structobj)
        {
            ProtocolPackage pack = new ProtocolPackage();
            pack.CreatPackage(bMainID, bAssistantID, bHandleCode, inbReserve, structobj);
            var malloc = pack.Getpackage();

            HNLogger.Log(string.Format("发送数据包> bMainID：{0}，bAssistantID：{1}，数据大小:{2}",bMainID,bAssistantID,malloc.Length), "HNSocketTemplate","SendData");
            SendData(malloc);
        }

        public void SendData(uint bMainID, uint bAssistantID, uint bHandleCode, uint inbReserve, byte[] structobj)
        {
         
            ProtocolPackage pack = new ProtocolPackage();
            pack.CreatPackage(bMainID, bAssistantID, bHandleCode, inbReserve, structobj);
            var malloc = pack.Getpackage();
            HNLogger.Log(string.Format("发送数据包> bMainID：{0}，bAssistantID：{1}，数据大小:{2}", bMainID, bAssistantID,malloc.Length),"HNSocketTemplate","SendData");
            SendData(malloc);
        }

        /// <summary>
        /// Re-packs only the body returned by GetData, with handle code 0 and CheckCode as the
        /// reserve field.
        /// </summary>
        public void SendData(IProtocol package)
        {
            var mainid = package.MainID;
            var assid = package.AssID;
            byte[] data = package.GetData();

            SendData(mainid, assid, data);
        }

        /// <summary>
        /// Sends a header with no body. uMessageSize is set to the header's own size as reported by
        /// HNNetToolKit, since the header is the whole message.
        /// </summary>
        public void SendData(uint bMainID, uint bAssistantID, uint bHandleCode, uint inbReserve)
        {

            HNLogger.Log(string.Format("发送空包> bMainID:{0},bAssistantID:{1}",bMainID,bAssistantID), "HNSocketTemplate", "SendData");
            NetMessageHead pack = new NetMessageHead();
            pack.bMainID = bMainID;
            pack.bAssistantID = bAssistantID;
            pack.bHandleCode = bHandleCode;
            pack.inbReserve = inbReserve;
            pack.uMessageSize = (uint) HNNetToolKit.Instance.ObjectSize(pack.GetType());

            byte[] malloc = HNNetToolKit.Instance.StructToBytes(pack);
            SendData(malloc);
        }

        /// <summary>
        /// Hands the packet to the socket's asynchronous send on the caller's thread, so several
        /// sends reach the socket in the order they were made.
        /// </summary>
        private void SendData(byte[] data)
        {
            AsyncSendData(data);
        }

        /// <summary>
        /// Runs on the sender's thread. While a connect is in progress it waits at most three times
        /// through Loom.WaitForSeconds(0.01f), then checks the connection again and sends if it is
        /// up. Only a byte array is sent; any other object is logged and dropped.
        /// </summary>
        private void AsyncSendData(object data)
        {
            string info;
            if (!Client.IsConnected)
            {
                info = string.Format("{0},服务器处于断线状态,中止发送数据", Type);
                HNLogger.ErrorInfo(info, "SocketTemplate", "AsyncSendData");
                return;
            }
            int count = 0;
            while (isConnecting && count<3)
            {
                Loom.WaitForSeconds(0.01f);
                count++;
            }
            if (Client.IsConnected)
            {
                //SendData 需要接受一个 byte[..]  --> 比如 ProtocoPackage.GetPackage()
                if (!(data is byte[]))
                {
                    HNLogger.ErrorInfo("强制转换成字节流失败", "SocketTemplate", "AsyncSendData");

                    return;    
                }

                //强制转换
                var package = (byte[])data;

                info = string.Format("{0},发送{1} 字节", Type, package.Length);
                HNLogger.ErrorInfo(info, "SocketTemplate", "AsyncSendData");

                Client.SendData(package);
            }
            else
            {
                info = string.Format("{0},服务器处于断线状态,中止发送数据", Type);
                HNLogger.ErrorInfo(info, "SocketTemplate", "AsyncSendData");
            }        
        }

        /// <summary>
        /// For subclasses: returns true only when the socket is connected and no connect is in
        /// progress. Unlike AsyncSendData, it does not wait.
        /// </summary>
        protected bool CheckSendData()
        {
            string info;
            if (!Client.IsConnected)
            {
                info = string.Format("{0},服务器处于断线状态,中止发送数据", Type);
                HNLogger.ErrorInfo(info, "SocketTemplate", "CheckSendData");
                return false;
            }
            if (isConnecting)
            {
                info = string.Format("{0},服务器处于正在连接状态,中止发送数据", Type);
                HNLogger.ErrorInfo(info, "SocketTemplate", "CheckSendData");
                return false;
            }
            return true;
        }
        #endregion

        #region Heart Beat lib

        //Hearbeat_MainID 与发包约定的心跳包  MainID 和 AssID

        public void RegisterHeatBeat(uint MainID, uint AssID)
        {
            Heatbeat_MainID = MainID;
            Heatbeat_AssID = AssID;

            var info = string.Format("RegisterHeatBeat-->Mainid:{0}, AssID:{1}", MainID, AssID);
            HNLogger.Log(info,"SocketTemplate","RegisterHeatBeat");
            // Registered as a pair handler, so it is refused if the main id has a main-id handler
            // or the pair is already taken; IsRegisterHeartBeat is set either way.
            AddProcess(MainID, AssID, HeartBeatMessage);
            IsRegisterHeartBeat = true;
        }

        private void HeartBeatMessage(IProtocol socketMessage)
        {
            uint mainid = socketMessage.MainID;
            uint assid = socketMessage.AssID;


            // Filters out packages for ids from an earlier RegisterHeatBeat call: the old handler
            // stays registered, but only the current ids are answered.
            if (Heatbeat_MainID == mainid && Heatbeat_AssID == assid)
            {
                HeartBeatTime = DateTime.Now.Ticks;
                // Echoes the heartbeat back as a header-only packet with the same ids.
                SendData(Heatbeat_MainID, Heatbeat_AssID);
                HNLogger.Log(Type + ",HeartBeatMessage send !!!","SocketTemplate","HeartBeatMessage");

            }
        }

        private void CheckHeartBeat()
        {
            if (!IsRegisterHeartBeat) return;
            if (HeartBeatTime < 0) return;

            var tmp = new TimeSpan(DateTime.Now.Ticks - HeartBeatTime);
            // Truncated to whole seconds before the comparison. Example: 500.9 s becomes 500,
            // which is not over the limit; 501.2 s becomes 501, which closes the connection.
            int sec = (int)tmp.TotalSeconds; 

            if (sec > HeartBeatTimeout)
            {
                HNLogger.Log(Type + "心跳超时 :" + sec + "秒","SocketTemplate","CheckHeartBeat");
                Close();
            }
        }
        #endregion

        #region  检查分发包是否正常
        private void CheckBroadCast()
        {
            if (BroadCastTime < 0) return;

            var tmp = new TimeSpan(DateTime.Now.Ticks - BroadCastTime);
            int sec = tmp.Seconds;

            if (sec > BroadCastTimeout)
            {
                HNLogger.Log(Type + "分发包超时 :" + sec + "秒", "SocketTemplate", "CheckBroadCast");
                Close();
            }
        }
        #endregion

        #endregion

        #region destroy
        #region IDestroy

        /// <summary>
        /// Tears down each part and nulls its field. The socket goes last, through
        /// Client.DestroySelf, which also closes the connection.
        /// </summary>
        public virtual void DestroySelf()
        {
            if (observers != null)
            {
                observers.DestroySelf();
                observers = null;
            }

            if (Cache != null)
            {
                Cache.DestroySelf();
                Cache = null;
            }

            if (fetchPackage != null)
            {
                fetchPackage.DestroySelf();
                fetchPackage = null;
            }

            if (byteBuff != null)
            {
                byteBuff.DestroySelf();
                byteBuff = null;
            }

            if (Client != null)
            {
                Client.DestroySelf();
                Client = null;
            }

           
        }

        #endregion
        #endregion




    }
}
