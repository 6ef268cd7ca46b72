/*
 * Registry of PrecessPackage handlers, keyed by main ID alone or by main and assistant ID, with
 * separate default handlers; broadcast receives a whole package to pass on.
 */
using Common;

namespace Sockets
{
	/// <summary>
	/// 协议处理事件关联处理接口.
	/// </summary>
	public interface IProcessListen : IDestroy
    {


        /// <summary>
        /// 向处理协议协议登记处理函数
        /// </summary>
        void AddProcess(uint MainID, PrecessPackage p);
        void AddProcess(uint MainID, uint AssID, PrecessPackage p);
        /// <summary>
        /// AssID 查不到相关的处理函数的默认处理函数注册
        /// </summary>
        void AddDefaultProcessEvent(PrecessPackage e);
        /// <summary>
        /// 取消登记
        /// </summary>
        void RemoveProcess(uint MainID);
        void RemoveProcess(uint MainID, uint AssID);

        void RemoveDefaultProcessEvent(PrecessPackage e);
        /// <summary>
        /// The package carries its own MainID and AssID, which match the keys handlers are
        /// registered under.
        /// </summary>
        void broadcast(IProtocol package);
    }


}
