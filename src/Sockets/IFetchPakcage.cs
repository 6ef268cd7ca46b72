/*
 * Links a byte buffer to a package cache; TryFetchPackage takes no arguments, so it relies on both
 * registrations.
 */
using Common;

namespace Sockets
{   
	/// <summary>
	/// 从基础包缓冲区查找相关特定的数据包.
	/// </summary>
    public interface IFetchPakcage : IDestroy
    {
        void RegisterByteBuff(IByteBuff buff);
        void RegisterPackageCache(IPackageCache cache);
        void TryFetchPackage();
    }
}
