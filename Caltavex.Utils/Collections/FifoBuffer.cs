using System;

namespace Caltavex.Utils.Collections
{
    /// <summary>
    /// A window of a fixed number of slots: Add puts an item at the newest end (the last index) and drops
    /// the oldest (index 0). Slots nothing was added to yet hold default(T), so Count is always Size.
    /// </summary>
    public class FifoBuffer<T>
    {
        private readonly T[] items_;
        private int oldest_;

        public FifoBuffer(int size)
        {
            if (size < 1)
            {
                throw new ArgumentOutOfRangeException("size");
            }
            items_ = new T[size];
        }

        /// <summary>The number of slots.</summary>
        public int Size
        {
            get { return items_.Length; }
        }

        /// <summary>The number of slots that may be read, which is Size.</summary>
        public int Count
        {
            get { return items_.Length; }
        }

        /// <summary>The item at index, 0 being the oldest and Size - 1 the newest.</summary>
        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= items_.Length)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                return items_[(oldest_ + index) % items_.Length];
            }
        }

        /// <summary>Adds item as the newest and drops the oldest.</summary>
        public void Add(T item)
        {
            items_[oldest_] = item;
            oldest_ = (oldest_ + 1) % items_.Length;
        }

        /// <summary>Empties every slot.</summary>
        public void Clear()
        {
            Array.Clear(items_, 0, items_.Length);
            oldest_ = 0;
        }
    }
}
