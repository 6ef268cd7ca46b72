/*
 * Wraps one TCP client socket: it resolves and connects, runs a background thread that reads the
 * stream, and sends bytes asynchronously. A connect goes from Connect or ConnectWithIp through
 * SetClientSocket to the private Connect, which starts BeginConnect and blocks its caller for up
 * to NET_TIME_OUT. connectCallback then either starts the receive thread and reports true, or
 * reports false. The receive thread copies each chunk into the registered IByteBuff and then
 * invokes the registered fetch callback, so that callback runs on the receive thread. Every
 * failure path goes through Closed, and most also report false through ErrorHandle.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Common;
using Tools;

namespace Sockets
{
  public class HNSocket : ISocketBase,IDestroy
  {
    /// <summary>
    /// Receives true once a connection is up and false on a reported failure; a later Register call
    /// replaces the handler rather than adding another.
    /// </summary>
    private CallBackArg<bool> ConnectStateEvent;
    private CallBack ConnectTimeoutEvent;
    private IByteBuff byteBuff;
    private CallBack fetchPackage;
    private Socket clientSocket = null;
    private Thread ReceiveThread = null;
    /// <summary>
    /// Receive_BUFF sizes both the reused read array and, through SetOption, the socket's receive
    /// buffer; Send_Buff sizes only the send buffer.
    /// </summary>
    private const int Receive_BUFF = 1*16400;
    private const int Send_Buff = 1*12400;
    /// <summary>
    /// 10 * 1000 ms = 10 seconds, the longest the private Connect waits for BeginConnect to
    /// complete.
    /// </summary>
    private const int NET_TIME_OUT = 1000*10; //网络超时时间

    /// <summary>
    /// The receive thread reads this on every loop, and Closed clears it from other threads;
    /// StartListen sets it back to true for each new connection.
    /// </summary>
    private bool ReceiveFlag = true;
    /// <summary>
    /// Every Receive call reuses this array, so PushBytes copies out of it before the next read
    /// overwrites it.
    /// </summary>
    private byte[] bytes = new byte[Receive_BUFF];
    private HNSocketType name;
    /// <summary>
    /// Static, so a Closed call on any HNSocket instance waits for Closed on every other instance,
    /// not only its own.
    /// </summary>
    private static readonly object lockObject = new object();

    public void RegisterConnectEvent(CallBackArg<bool> state)
    {
      ConnectStateEvent = state;
    }

    public void RegisterConnectTimeoutEvent(CallBack timeOutHandler)
    {
      ConnectTimeoutEvent = timeOutHandler;
    }

    public void RegisterByteBuff(IByteBuff buff)
    {
      byteBuff = buff;
    }

    public void RegisterReceiveUpdate(CallBack fetch)
    {
      fetchPackage = fetch;
    }

    public void SetSocketName(HNSocketType SocketName)
    {
      name = SocketName;
    }

    #region 连接服务器

    /// <summary>
    /// Reports a failed or lost connection as ConnectStateEvent(false); with no handler registered
    /// it only logs.
    /// </summary>
    private void ErrorHandle()
    {
      if (ConnectStateEvent != null)
      {
        ConnectStateEvent(false);
      }
      else
      {
        var info = String.Format("name:{0},ConnectStateEvent==null", name);
        HNLogger.WarningInfo(info, null, null);
      }
    }

    private void TimeOutHandler()
    {
      if (ConnectTimeoutEvent != null)
      {
        ConnectTimeoutEvent();
      }
      else
      {
        var info = String.Format("name:{0},没有注册连接超时通知事件: ConnectTimeoutEvent==null", name);
        HNLogger.WarningInfo(info, "HNSocket", "ErrorHandle");
      }
    }

    private void SucessConnectHandle()
    {
      HNLogger.Log("成功连接:" + name, "RBSocket", "SucessConnectHandle");
      if (ConnectStateEvent != null)
      {
        ConnectStateEvent(true);
      }
      else
      {
        var info = String.Format("name:{0},ConnectStateEvent==null", name);
        HNLogger.WarningInfo(info, null, null);
      }
    }

    /// get address and ip 
    public string SetClientSocket(string oldIp, string serverPorts, out AddressFamily newAddressFamily)
    {
      var origionIP = oldIp;
      //初始化成IPV4
      newAddressFamily = AddressFamily.InterNetwork;
      var ipaddress = oldIp;
      // HNIpv6.getIPType may return a different address string and address family for the same
      // server. A null or empty returned address keeps the one passed in, and the family it sets
      // is the one the caller creates its socket with.
      HNIpv6.getIPType(ipaddress, serverPorts, out oldIp, out newAddressFamily);
      if (!string.IsNullOrEmpty(oldIp)) origionIP = oldIp;
      HNLogger.Log("网络类型:" + newAddressFamily, null, null);

      return origionIP;
    }

    /// <summary>
    /// Resolves the name through DNS and uses the first IPv4 address returned, as the socket is
    /// IPv4 off iOS, else the first address; resolution or parse errors are reported as a failed
    /// connection.
    /// </summary>
    public void Connect(string HostNameOrIP, int Port)
    {
      // Returns without raising any event, so a caller waiting on ConnectStateEvent receives
      // nothing for this call.
      if (IsConnected)
      {
        HNLogger.WarningInfo("already start socket !!!", "RBSocket", "Connect");
        return;
      }

      string info = string.Format("分析ip：{0}", name);
      HNLogger.Log(info, "RBSocket", "Connect");
      try
      {
        IPHostEntry initHostEntry = Dns.GetHostEntry(HostNameOrIP);
        // If the list holds no address at all, AddressList[0] throws IndexOutOfRangeException, and
        // the catch below treats it like any other failure.
        IPAddress initAddress = Array.Find(initHostEntry.AddressList, a => a.AddressFamily == AddressFamily.InterNetwork);
        string initIp = (initAddress ?? initHostEntry.AddressList[0]).ToString();
        HNLogger.Log("分析得到的ip:" + initIp, null, null);

        //初始化成IPV4
        AddressFamily newAddressFamily = AddressFamily.InterNetwork;
        string serverIp = SetClientSocket(initIp, Port.ToString(), out newAddressFamily);

        IPAddress newServerAddress = IPAddress.Parse(serverIp);
        IPEndPoint newServerEndPoint = new IPEndPoint(newServerAddress, Port);

        Connect(newServerEndPoint, newAddressFamily);
      }
      catch (Exception e)
      {
        HNLogger.Log(e.Message, null, null);
        ErrorHandle();
      }
    }

    // Socket 默认使用IPv4
    private void Connect(IPEndPoint ipEndpoint, AddressFamily addressType = AddressFamily.InterNetwork)
    {
      // Creates a new socket for each attempt. The field is set before BeginConnect so that
      // connectCallback can match this attempt by reference.
      clientSocket = new Socket(addressType, SocketType.Stream, ProtocolType.Tcp);

      IAsyncResult result = null;
      try
      {
        string info = string.Format("{0},开始连接服务器", name);
        HNLogger.Log(info, "RBSocket", "Connect");
        result = clientSocket.BeginConnect(ipEndpoint, connectCallback, clientSocket);
      }
      catch (Exception e)
      {
        HNLogger.ErrorInfo(e.ToString(), "RBSocket", "Connect");
        Closed();
        ErrorHandle();
        return;
      }
      // Blocks the calling thread until the connect completes or 10 s pass. A refused connect
      // completes quickly, so this returns true and connectCallback reports the failure; only a
      // connect that hangs reaches the timeout branch.
      bool success = result.AsyncWaitHandle.WaitOne(NET_TIME_OUT, true);
      if (!success)
      {
        HNLogger.WarningInfo("connect Time Out", "RBSocket", "Connect");
        // Closed clears clientSocket before closing it, so the callback this close triggers is
        // ignored and only TimeOutHandler reports the outcome.
        Closed();
        TimeOutHandler();
      }
    }

    /// <summary>
    /// Skips DNS. A string that IPAddress.Parse cannot read throws straight to the caller, since
    /// this path has no catch.
    /// </summary>
    public void ConnectWithIp(string ip, int port)
    {
      if (IsConnected)
      {
        HNLogger.WarningInfo("already start socket !!!", "RBSocket", "Connect");
      }
      else
      {
        AddressFamily newAddressFamily = AddressFamily.InterNetwork;
        string serverIp = SetClientSocket(ip, port.ToString(), out newAddressFamily);

        //这里需要特别注意:使用IP和端口号需要构造一个IPEndPoint的对象
        IPAddress serverAddress = IPAddress.Parse(serverIp);
        IPEndPoint serverEndPoint = new IPEndPoint(serverAddress, port);
        Connect(serverEndPoint, newAddressFamily);
      }
    }

    private void SetOption()
    {
      clientSocket.SendBufferSize = Send_Buff;
      clientSocket.ReceiveBufferSize = Receive_BUFF;
    }

    /// <summary>
    /// The thread is a background thread, so it does not keep the process alive at exit.
    /// ReceiveFlag is reset first because Closed leaves it false.
    /// </summary>
    private void StartListen()
    {
      ReceiveFlag = true;
      ReceiveThread = new Thread(ReceiveSorket);
      ReceiveThread.IsBackground = true;
      ReceiveThread.Name = "ReceiveSocketThread";
      ReceiveThread.Start();
      HNLogger.Log(name + ", 启动 Socket 接受线程!!!", "RBSocket", "connectCallback");
    }

    /// <summary>
    /// Runs on a thread-pool thread. An attempt that Closed has already closed is ignored;
    /// otherwise byteBuff is cleared first so bytes left from an earlier connection cannot mix
    /// into the new stream.
    /// </summary>
    private void connectCallback(IAsyncResult asyncConnect)
    {
      if (asyncConnect.AsyncState != clientSocket) return;
      byteBuff.Clear();
      Socket client = (Socket)asyncConnect.AsyncState;
      try
      {
        // A failed EndConnect is only logged here; IsConnected below then reads false, and the
        // failure is reported once, through ErrorHandle.
        client.EndConnect(asyncConnect);
      }
      catch (Exception e)
      {
        HNLogger.ErrorInfo(e.ToString(), "RBSocket", "connectCallback");
      }

      if (IsConnected)
      {
        // Options are set before anything can close the socket. Starts the receive thread before
        // raising the success event, so data can arrive while the handler is still running.
        SetOption();
        StartListen();
        SucessConnectHandle();
        HNLogger.Log("connect success!!!", "RBSocket", "connectCallback");
      }
      else
      {
        HNLogger.Log("connect failed!!!", "RBSocket", "connectCallback");
        ErrorHandle();
      }
    }

    #endregion

    #region 监听

    /// <summary>
    /// Loops until ReceiveFlag is cleared, clientSocket becomes null, or a fatal case breaks out.
    /// Receive blocks, so a stop requested by Closed takes effect once the close makes Receive
    /// return or throw. Exceptions with no specific clause below are logged, and the loop reads
    /// again.
    /// </summary>
    private void ReceiveSorket()
    {
      string startInfo = string.Format("{0}接受线程开始!", name);
      HNLogger.Log(startInfo, "RBSocket", "ReceiveSorket");

      while (ReceiveFlag)
      {
        if (clientSocket == null)
        {
          break;
        }
        // Catches a socket that an earlier failed operation has already marked as disconnected.
        if (!clientSocket.Connected)
        {
          HNLogger.Log(name + "-->Failed to clientSocket server.", "RBSocket", "ReceiveSorket");

          Closed();
          ErrorHandle();
          break;
        }

        try
        {
          int receBytes = clientSocket.Receive(bytes, 0, bytes.Length, SocketFlags.None);

          if (receBytes > 0)
          {
            PushBytes(bytes, receBytes);
            FetchPakcage();
          }
          else
          {
            //Socket异常或者连接断开 或者 performentNET强制中断（程序退出） ，该接受线程应该显式关闭
            // 0 bytes means the server closed the connection (Socket.Connected stays true after an
            // orderly close) or Closed() shut the socket down, so the thread closes and reports it.
            Closed();
            ErrorHandle();
            break;
          }
        }

        catch (ArgumentNullException e)
        {
          string info = string.Format("[{0}],buffer==null,{1},\n\n {2}", name, e.Message, e.StackTrace);
          HNLogger.Log(info, "RBSocket", "ReceiveSorket");

          Closed();
          ErrorHandle();
          break;
        }
        catch (ArgumentOutOfRangeException e)
        {
          string info = string.Format("[{0}],{1},\n\n,{2}", name, e.Message, e.StackTrace);
          HNLogger.Log(info, "RBSocket", "ReceiveSorket");

          //接收数据缓冲区超长:强行退出不清空 ByteBuffer（此时报错前接收成功会clear())
          Closed();
          ErrorHandle();
          break;
        }
        catch (SocketException e)
        {
          string info = string.Format("[{0}]ErrorCode:{1};\n {2},\n{3}", name, e.ErrorCode, e.Message, e.StackTrace);
          HNLogger.Log(info, "RBSocket", "ReceiveSorket");

          // Reports before closing, the reverse of the other branches, so the handler runs while
          // clientSocket is still set.
          ErrorHandle();
          Closed(); 
          break;
        }
        catch (ObjectDisposedException e)
        {
          string info = string.Format("[{0}] socket is closeed;\n {1};\n{2}", name, e.Message, e.StackTrace);
          HNLogger.Log(info, "RBSocket", "ReceiveSorket");

          // Only closes; unlike the other failure branches this raises no ConnectStateEvent.
          Closed();
          break;
        }
        catch (ThreadAbortException e)
        {
          string info = string.Format("{2}接受线程中断异常.\n{0},\n{1}", e.Message, e.StackTrace, name);
          HNLogger.Log(info, "RBSocket", "ReceiveSorket");

          // Only stops the loop: the socket is left open and no event is raised.
          ReceiveFlag = false;
          break; 
        }
        catch (ThreadInterruptedException e)
        {
          string info = string.Format("{2}接受线程中断异常.\n{0},\n{1}", e.Message, e.StackTrace, name);
          HNLogger.Log(info, "RBSocket", "ReceiveSorket");

          ReceiveFlag = false;
          break;
        }
        catch (Exception e)
        {
          HNLogger.Log(e.Message + e.StackTrace, null, null);
        }
      }
      string info0 = string.Format("{0}接受线程正常执行完毕", name);
      HNLogger.Log(info0, "RBSocket", "ReceiveSorket");
    }

    /// <summary>
    /// Example: a 300-byte read produces a new 300-byte array holding bytes[0..299], which the
    /// queue keeps while bytes is reused by the next read.
    /// </summary>
    private void PushBytes(byte[] buff, int datasize)
    {
      var tmp = new byte[datasize];
      Array.Copy(buff, tmp, datasize);
      string info = string.Format("name:{0},push byte data length:{1}", name, tmp.Length);
      HNLogger.Log(info, "RBSocket", "PushBytes");
      byteBuff.Enqueue(tmp);
    }

    /// <summary>
    /// Runs the fetch callback on the receive thread after every chunk, so a slow callback delays
    /// the next Receive.
    /// </summary>
    private void FetchPakcage()
    {
      if (fetchPackage != null)
      {
        fetchPackage.Invoke();
      }
    }
    #endregion

    private void sendCallback(IAsyncResult asyncSend)
    {
      if (asyncSend.IsCompleted)
      {
        HNLogger.Log(name + "-> send data completed!!", "RBSocket", "sendCallback");
      }
    }
    #region socket API
    /// <summary>
    /// 发送socket数据
    /// </summary>
    /// <param name="data"></param>
    public void SendData(byte[] data)
    {

      // A null socket, which is the state after Closed, drops the data with a warning and raises
      // no event.
      if (clientSocket == null)
      {
        HNLogger.WarningInfo("socket is null,send data failed!!!", "RBSocket", "SendData");
      }
      else if (!clientSocket.Connected)
      {
        // Closes the socket object but leaves the field set and raises no event; the data is
        // dropped.
        clientSocket.Close();
        HNLogger.WarningInfo(name + "- socket is closeed!!!", "RBSocket", "SendData");

      }
      else
      {
        try
        {
          int size = data.Length;
          // BeginSend returns at once; an error thrown while starting the send is caught below and
          // reported as a failed connection.
          clientSocket.BeginSend(data, 0, size, SocketFlags.None, sendCallback,
                                 clientSocket);
        }
        catch (Exception e)
        {
          HNLogger.ErrorInfo(e.ToString(), "RBSocket", "SendData");
          clientSocket.Close();
          ErrorHandle();
        }
      }
    }

    /// <summary>
    /// Sets ReceiveFlag to false so the receive thread stops on its next check, and closes the
    /// socket, which also wakes a thread blocked in Receive or ends a pending connect.
    /// </summary>
    public void Closed()
    {
      //为保证关闭套接字线程安全 执行原子操作
      lock (lockObject)
      {
        string info = string.Format("关闭套接字！name:{0}", name);
        HNLogger.Log(info, "RBSocket", "Closed");

        //禁用某些接受服务
        if (ReceiveThread != null)
        {
          //跳出接受线程
          ReceiveFlag = false;
          ReceiveThread = null;
        }

        if (clientSocket != null)
        {
          // Shutdown throws SocketException on a socket that is not connected, so it is only
          // called while Connected is true.
          if (clientSocket.Connected)
          {
            clientSocket.Shutdown(SocketShutdown.Both);
          }
          // The field is cleared before Close, so the callback that Close fires for a pending
          // connect already sees this attempt as closed.
          Socket closing = clientSocket;
          clientSocket = null;
          closing.Close();
        }
      }
    }

    public void DestroySelf()
    {
      HNLogger.Log("销毁连接" + name, "RBSocket", "DestroySelf");
      // Closes the socket, then also destroys the registered byte buffer and drops the fetch and
      // connect-state callbacks.
      Closed();

      if (byteBuff != null)
      {
        byteBuff.DestroySelf();
        byteBuff = null;
      }

      fetchPackage = null;
      clientSocket = null;
      ConnectStateEvent = null;
    }

    public bool IsConnected
    {
      get
      {
        // Reads false whenever clientSocket is null, which is the case after every Closed call.
        if (clientSocket == null) return false;
        return clientSocket.Connected;
      }
    }

    #endregion

  }
}
