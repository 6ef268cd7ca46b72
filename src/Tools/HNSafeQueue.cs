/*
 * Wraps Queue<T> so each operation runs under a lock on the inner queue, letting producer and
 * consumer threads share it.
 */
using System.Collections.Generic;

namespace Tools
{
    public class HNSafeQueue<T>
    {
        private Queue<T> list = new Queue<T>();

        public void Clear()
        {
            lock (list)
            {
                list.Clear();
            }
        }

        public int Count
        {
            get { lock (list) { return list.Count; } }
        }

        public T Dequeue()
        {
            lock (list)
            {
                // Queue<T>.Dequeue and Peek throw on an empty queue, so callers such as
                // HNMessageCache check a count first.
                return list.Dequeue();
            }
        }

        public void Enqueue(T t)
        {
            lock (list)
            {
                list.Enqueue(t);
            }
        }

        public T Peek()
        {
            lock (list)
            {
                return list.Peek();
            }
        }

        public void DestroySelf()
        {
            if (list != null)
            {
                this.Clear();
                // Once the queue is null, any later lock(list) throws, so the instance is
                // unusable.
                list = null;
            }
        }
    }
}
