/*
 * Queues parsed packages between the fetching side and a consumer that polls Havedata and
 * GetPackage. A separate counter goes up only after the item is enqueued and down before it is
 * dequeued. The static flag is raised during any AddPackage on any instance. While it is above
 * zero, Havedata reports false and GetPackage returns null, so the consumer waits for its next
 * poll.
 */
using System;
using Common;
using Tools;

namespace Sockets
{
    public class HNMessageCache:IPackageCache,ISocketCache
    {
        HNSafeQueue<IProtocol> PackageCache = new HNSafeQueue<IProtocol>();
        /// <summary>
        /// Static, so an add in progress on one cache also pauses reads on every other instance.
        /// </summary>
        static long flag = 0;
        int count = 0;
        public bool Havedata
        {
            get 
            {
                if (this.IsEnqueue) return false;
                if (PackageCache == null) return false;
                return count>0;
            }
        }

        public void OnPushPackage(IProtocol package)
        {
            AddPackage(package);
        }

        void AddPackage(IProtocol package)
        {
            if (PackageCache == null)
            {
                HNLogger.ErrorInfo("PackageCache is Destroyed", "MessageCache", "AddPackage");
                return;
            }
            try
            {
                System.Threading.Interlocked.Increment(ref HNMessageCache.flag);
                PackageCache.Enqueue(package);
                System.Threading.Interlocked.Increment(ref count);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log(e.Message + "\n\n" + e.StackTrace);
            }
            finally
            {
                System.Threading.Interlocked.Decrement(ref HNMessageCache.flag);
            }
        }

        public IProtocol GetPackage()
        {
            if (this.IsEnqueue) return null;
            // This guard keeps Dequeue from running on an empty queue, which would throw.
            if (count < 1) return null;
            System.Threading.Interlocked.Decrement(ref count);
            return PackageCache.Dequeue();
        }

        bool IsEnqueue
        {
            get { return (HNMessageCache.flag > 0)  ; }
        }

        public void DestroySelf()
        {
            if (PackageCache != null)
            {
                PackageCache.DestroySelf();
                // After this, AddPackage logs and returns and Havedata is false.
                PackageCache = null;
            }
        }
    }
}
