/*
 * Minimal cache contract taking one IProtocol package per OnPushPackage call.
 */
using Common;
namespace Sockets
{
    public interface ISocketCache:IDestroy
    {
        void OnPushPackage(IProtocol package);
    }
}
