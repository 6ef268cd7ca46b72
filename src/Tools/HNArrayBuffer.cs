using System;

namespace Tools
{
    /// <summary>
    /// First-in first-out buffer of T over one array: unread items run from head for count
    /// items, and a write that would pass the end first moves them back to the start.
    /// </summary>
    public class HNArrayBuffer<T>
    {
        /// <summary>
        /// Twice HNSocket's 16400-byte receive chunk.
        /// </summary>
        private T[] items = new T[2 * 16400];
        private int head = 0;
        private int count = 0;

        /// <summary>
        /// Setting it keeps the unread items in order.
        /// </summary>
        public int Capacity
        {
            get { return items.Length; }
            set { MoveUnreadTo(new T[value]); }
        }

        public int Available
        {
            get { return count; }
        }

        public int Space
        {
            get { return items.Length - count; }
        }

        public void Write(T[] block)
        {
            if (block.Length > Space)
            {
                throw new InvalidOperationException(string.Format("write of {0} items, space {1}", block.Length, Space));
            }
            if (head + count + block.Length > items.Length)
            {
                MoveUnreadTo(items);
            }
            Array.Copy(block, 0, items, head + count, block.Length);
            count += block.Length;
        }

        /// <summary>
        /// The first size unread items, left in the buffer; null when fewer are there.
        /// </summary>
        public T[] Peek(int size)
        {
            if (size > count) return null;
            T[] result = new T[size];
            Array.Copy(items, head, result, 0, size);
            return result;
        }

        /// <summary>
        /// The first size unread items, taken out; null when fewer are there.
        /// </summary>
        public T[] Read(int size)
        {
            T[] result = Peek(size);
            if (result != null)
            {
                head += size;
                count -= size;
            }
            return result;
        }

        /// <summary>
        /// Puts the unread items at the start of target, which may be the current array.
        /// </summary>
        private void MoveUnreadTo(T[] target)
        {
            Array.Copy(items, head, target, 0, count);
            items = target;
            head = 0;
        }

        public void Clear()
        {
            head = 0;
            count = 0;
        }

        public void DestroySelf()
        {
            Clear();
            items = null;
        }
    }
}
