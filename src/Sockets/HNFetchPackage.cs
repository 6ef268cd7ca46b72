/*
 * Cuts whole messages out of a shared byte stream. It peeks a fixed-size NetMessageHead, takes its
 * uMessageSize as the length of the full frame including the header, and waits until that many
 * bytes are buffered. It then dequeues them, parses a ProtocolPackage and pushes it to the
 * registered cache. RegisterByteBuff must run before TryFetchPackage, which reads the buffer's
 * Count at once; without a cache, parsed packages are logged and dropped. Each TryFetchPackage
 * call extracts at most one frame.
 */
using System;
using Common;
using Tools;

namespace Sockets
{
    public class HNFetchPackage:IFetchPakcage
    {
        private IByteBuff byteBuff;
        private ISocketCache packageCacke;
        private Common.HNSocketType name;
        /// <summary>
        /// This is the marshalled byte size of NetMessageHead, computed once in the constructor and
        /// used as the minimum frame length.
        /// </summary>
        int HeadSize;
        public HNFetchPackage(Common.HNSocketType name)
        {
            this.name = name;
            HeadSize = HNNetToolKit.Instance.ObjectSize(typeof(NetMessageHead));
            HNLogger.Log("HeadSize:" + HeadSize.ToString(), "FetchPackage", "FetchPackage");

        }

        public void RegisterByteBuff(IByteBuff buff)
        {
            this.byteBuff = buff;
        }

        public void RegisterPackageCache(IPackageCache cache)
        {
            packageCacke = cache;
        }

        public void DestroySelf()
        {
            if (byteBuff != null)
            {
                byteBuff.DestroySelf();
                byteBuff = null;
            }
            if (packageCacke != null)
            {
                packageCacke.DestroySelf();
                packageCacke = null;
            }
        }
        /// <summary>
        /// Set while a frame is dequeued and parsed, so a TryFetchPackage call made during that
        /// window returns without fetching. It is cleared in finally, even if parsing throws.
        /// </summary>
        bool FetchFlag = false;
        public void TryFetchPackage()
        {
            if (byteBuff.Count < HeadSize)//没有足够字节
            {
                return;
            }
            if (FetchFlag) return;
            this.Fetch();


        }

        bool Fetch()
        {
            int count = byteBuff.Count;
            if (count < HeadSize)//没有足够字节
            {
                return false;
            }
            // Peeking leaves the bytes buffered, so an incomplete frame stays intact until more
            // data arrives.
            byte[] head = byteBuff.Peek(HeadSize);
            if (head == null)
            {
                return false;
            }
            NetMessageHead Head = (NetMessageHead)HNNetToolKit.Instance.BytesToStruct(head, typeof(NetMessageHead));
            // If HeadSize were 20 and uMessageSize 50, Fetch would wait for 50 buffered bytes and
            // then dequeue all 50. Any bytes after them stay for the next call.
            int messageSize = (int)Head.uMessageSize;
            if (messageSize < HeadSize)
            {
                HNLogger.ErrorInfo("invalid message size:" + Head.uMessageSize.ToString(), "FetchPackage", "Fetch");
                // Every byte buffered at entry is discarded, not just the header. Otherwise the
                // same bad header would be peeked again on every call.
                byteBuff.Dequeue(count);
                return false;
            }
            if (count < messageSize)
            {
                return false;
            }

            FetchFlag = true;
            try
            {
                byte[] data = byteBuff.Dequeue(messageSize);
                // Both early returns come after the bytes were dequeued, so that frame is gone.
                if (data == null) return false;
                if (data.Length < HeadSize) return false;
                // An exception from parsing leaves Fetch and TryFetchPackage after the frame was
                // consumed; the finally still resets FetchFlag.
                IProtocol package = new ProtocolPackage();
                package.ParsePackage(data);
                OnPushPackage(package);
            }
            finally
            {
                FetchFlag = false;
            }
            return true;
        }

        void OnPushPackage(IProtocol package)
        {
            uint mainid = package.MainID;
            uint assid = package.AssID;
            string str = string.Format("{0}, OnPushPackage->mainid:{1},assid:{2}, package size:{3}",this.name,mainid,assid,package.GetPackageSize());
            HNLogger.Log(str, "FetchPackage", "OnPushPackage");
         
            if (packageCacke == null)
            {
                HNLogger.ErrorInfo("packageCacke is not set value", null, null);
                return;
            }
            packageCacke.OnPushPackage(package);
        }
    }
}
