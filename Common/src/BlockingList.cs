/*
 * Wraps a List<T> behind the IList<T> interface. Each call that touches the list holds one private
 * lock, so single operations from different threads do not interleave. Two calls in a row, such as
 * Contains then Add or Count then an index, are separate lock holds, and another thread can change
 * the list between them.
 */
using System.Collections;
using System.Collections.Generic;

namespace Common
{
    public class BlockingList<T> : IList<T>
    {
        private readonly List<T> _list;
        /// <summary>
        /// Private lock object, so no outside code can take it and hold up these methods.
        /// </summary>
        private readonly object _lock = new object();

        public BlockingList()
        {
            _list = new List<T>();
        }

        /// <summary>
        /// The lock covers only fetching the enumerator; the loop that uses it runs after the lock
        /// is released.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            lock (_lock)
            {
                return _list.GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(T item)
        {
            lock (_lock)
            {
                _list.Add(item);
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _list.Clear();
            }
        }

        public bool Contains(T item)
        {
            lock (_lock)
            {
                return _list.Contains(item);
            }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (_lock)
            {
                _list.CopyTo(array, arrayIndex);
            }
        }

        public bool Remove(T item)
        {
            lock (_lock)
            {
                return _list.Remove(item);
            }
        }

        public int Count
        {
            get
            {
                lock (_lock)
                {
                    return _list.Count;
                }
            }
        }

        /// <summary>
        /// Constant false, so it needs no lock.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        public int IndexOf(T item)
        {
            lock (_lock)
            {
                return _list.IndexOf(item);
            }
        }

        /// <summary>
        /// Index may be 0 through Count inclusive; any other value throws from the inner List and
        /// leaves it unchanged.
        /// </summary>
        public void Insert(int index, T item)
        {
            lock (_lock)
            {
                _list.Insert(index, item);
            }
        }

        public void RemoveAt(int index)
        {
            lock (_lock)
            {
                _list.RemoveAt(index);
            }
        }

        /// <summary>
        /// Reads and writes each take the lock; an index outside 0..Count-1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public T this[int index]
        {
            get
            {
                lock (_lock)
                {
                    return _list[index];
                }
            }
            set
            {
                lock (_lock)
                {
                    _list[index] = value;
                }
            }
        }
    }
}
