/*
 * Socket contract: set a name, connect by host or IP, register timeout, connect-state, byte buffer
 * and receive callbacks, send raw bytes and close.
 */
using Tools;
using Common;

namespace Sockets
{	
	/// <summary>
	/// socket 网络基础接口
	/// </summary>
	public interface ISocketBase:IDestroy
	{
		void SetSocketName(HNSocketType SocketName);
		/// <summary>
		/// 连接域名.
		/// </summary>
		void Connect (string HostNameOrIP,int Port);
        /// <summary>
        /// Takes an IP string directly, unlike Connect, whose comment covers domain names.
        /// </summary>
        void ConnectWithIp(string ipstring, int port);
        /// <summary>
        /// 关闭连接
        /// </summary>
		void Closed ();
        bool IsConnected { get; }
        void RegisterConnectTimeoutEvent(CallBack timeOutHandler);
        void RegisterConnectEvent(CallBackArg<bool> state);
        void RegisterByteBuff(IByteBuff buff);
        void RegisterReceiveUpdate(CallBack update);
        void SendData(byte[] data);
	}
}
