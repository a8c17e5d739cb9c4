/*
 * Fixed-capacity buffer that appends until it is full, then overwrites the oldest item.
 */
using System.Collections;
using System.Collections.Generic;

namespace Zenlator.SDK.Util {
    public class CircularBuffer<T> : IEnumerable<T> {
        private readonly List<T> _content = new List<T>();
        private int _position;
        private readonly int _size;

        public int Count => _content.Count;

        /// <summary>
        /// Index 0 is the oldest item and -1 the newest. With size 3 after adding a, b, c, d,
        /// storage is [d, b, c] at position 1, so this[0] is b and this[-1] is d. On an empty
        /// buffer, the modulo by zero throws.
        /// </summary>
        public T this[int i] => _content[(_position + i + Count) % Count];

        public CircularBuffer(int size) {
            _size = size;
            _position = 0;
        }

        public void Add(T obj) {
            if (_content.Count < _size)
                _content.Add(obj);
            else
                _content[_position] = obj;

            _position = ++_position % _size;
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator() {
            return _content.GetEnumerator();
        }

        public IEnumerator GetEnumerator() {
            return _content.GetEnumerator();
        }

        public void Clear() {
            _content.Clear();
            _position = 0;
        }
    }
}
