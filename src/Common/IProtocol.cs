using System;

namespace Common
{
    /// <summary>
    /// Header accessors come from INetHead; the members below add payload access and building.
    /// </summary>
    public interface IProtocol : INetHead
    {
        int GetPackageSize();
        /// <summary>
        /// 获取总的数据包 Head + Package
        /// </summary>
        Byte[] Getpackage();
        /// <summary>
        /// 获取一个背解析为数据的包，以供客户端程序使用
        /// </summary>
        Byte[] GetData();
        /// <summary>
        /// 获取子模块数据包长度
        /// </summary>
        int GetDataSize();
        /// <summary>
        /// Raw bytes come in here; CreatPackage is the outgoing direction.
        /// </summary>
        void ParsePackage(Byte[] indata);
        /// <summary>
        /// 根据数据包制作成Package包
        /// </summary>
        /// <param name="bMainID">数据包主ID代号</param>
        /// <param name="bAssistantID">数据包辅助ID代号</param>
        /// <param name="bHandleCode">数据包处理代号</param>
        /// <param name="inbReserve">数据包保留字</param>
        /// <param name="structobj">要制作的数据包内容</param>
        void CreatPackage(uint bMainID, uint bAssistantID,uint bHandleCode,uint inbReserve, object structobj);
        /// <summary>
        /// 根据数据包制作成包，数据包为零字节的时候
        /// </summary>
        void CreatPackage(uint bMainID, uint bAssistantID, uint bHandleCode, uint inbReserve);
    }
    /// <summary>
    /// Handler type that IProcessListen stores per MainID or per MainID/AssID pair.
    /// </summary>
    public delegate void PrecessPackage(IProtocol package);
}
