using System.Collections.Generic;
using System.Threading;

namespace Caltavex.Utils.Collections
{
    /// <summary>
    /// A queue shared between threads: producers enqueue, a consumer waits for items. Once
    /// DisableWait is called, waiting consumers are released and no call blocks any more.
    /// SyncRoot is the queue's own lock, so a caller holding it may enqueue atomically.
    /// </summary>
    public class SynchQueue<T>
    {
        private readonly Queue<T> items_ = new Queue<T>();
        private readonly object syncRoot_ = new object();
        private bool waitEnabled_ = true;

        public object SyncRoot
        {
            get { return syncRoot_; }
        }

        public void Enqueue(T item)
        {
            lock (syncRoot_)
            {
                items_.Enqueue(item);
                Monitor.PulseAll(syncRoot_);
            }
        }

        /// <summary>The next item, waiting for one; default(T) once waiting is disabled and the queue is empty.</summary>
        public T DequeueWait()
        {
            lock (syncRoot_)
            {
                while (items_.Count == 0 && waitEnabled_)
                {
                    Monitor.Wait(syncRoot_);
                }
                return items_.Count > 0 ? items_.Dequeue() : default(T);
            }
        }

        /// <summary>Up to maxItems items, waiting for at least one; null once waiting is disabled and the queue is empty.</summary>
        public ICollection<T> DequeueWait(int maxItems)
        {
            lock (syncRoot_)
            {
                while (items_.Count == 0 && waitEnabled_)
                {
                    Monitor.Wait(syncRoot_);
                }
                if (items_.Count == 0)
                {
                    return null;
                }
                List<T> result = new List<T>();
                while (items_.Count > 0 && result.Count < maxItems)
                {
                    result.Add(items_.Dequeue());
                }
                return result;
            }
        }

        /// <summary>Releases every waiting consumer; later waits return at once.</summary>
        public void DisableWait()
        {
            lock (syncRoot_)
            {
                waitEnabled_ = false;
                Monitor.PulseAll(syncRoot_);
            }
        }

        public bool IsEmpty()
        {
            lock (syncRoot_)
            {
                return items_.Count == 0;
            }
        }

        public bool Contains(T item)
        {
            lock (syncRoot_)
            {
                return items_.Contains(item);
            }
        }
    }
}
