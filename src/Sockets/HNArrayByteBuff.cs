/*
 * Adapts a growable byte buffer to the IByteBuff interface used by the socket code. Writes enlarge
 * the buffer as needed, while peeks, reads, counts and clears pass straight through. After
 * DestroySelf the buffer field is null, so no other member may be called on the instance.
 */
using System;
using Common;
using Tools;
namespace Sockets
{
    public class HNArrayByteBuff:IByteBuff
    {
        HNArrayBuffer<byte> buffer = new HNArrayBuffer<byte>();
        public void Enqueue(byte[] data)
        {
            try
            {
                // A null block throws here; the handler below only logs it, so nothing is written
                // and the caller is not told.
                int count = data.Length;
                // Doubles until the block fits. For example, capacity 1024 with 100 bytes free and
                // a 300-byte block becomes 2048.
                while (buffer.Space < count)
                {
                    buffer.Capacity = buffer.Capacity * 2;
                }
                buffer.Write(data);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log(e.Message + "\n\n" + e.StackTrace);
            }
        }

        public byte[] Peek(int size)
        {
             return buffer.Peek(size);

        }

        public byte[] Dequeue(int size)
        {
            return buffer.Read(size);
        }

        public int Count
        {
            // This is the number of unread bytes, not the capacity. HNFetchPackage compares it
            // with header and frame sizes.
            get { return buffer.Available; }
        }

        public void Clear()
        {
            buffer.Clear();
        }

        public void DestroySelf()
        {
            if (buffer!=null)
            {
                buffer.DestroySelf();
                // Setting the field to null makes a second DestroySelf call do nothing.
                buffer = null;
            }
        }
    }
}
