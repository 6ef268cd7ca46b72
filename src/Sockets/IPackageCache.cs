/*
 * Package store fed through the inherited OnPushPackage; Havedata and GetPackage read packages
 * out.
 */
using Common;

namespace Sockets
{	
	/// <summary>
	/// 数据包缓冲区.
	/// </summary>
	public interface IPackageCache : ISocketCache
	{
        bool Havedata { get; }
        IProtocol GetPackage();
    }
}
