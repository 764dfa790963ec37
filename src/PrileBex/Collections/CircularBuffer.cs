/*
 * Stores items in an array used as a ring, with _head at the newest end and _tail at the oldest,
 * so logical index 0 sits at _tail and Count-1 at _head. PushHead and PushTail move one of these
 * indices through GetNextIndex or GetPreviousIndex, and when the ring is full that index runs into
 * the other end and pushes it along, so the item at the opposite end is overwritten. Pops, peeks
 * and the indexer read the two indices, and removal from the middle shifts items toward the tail
 * and then drops the head. Both indices are -1 together whenever the buffer is empty.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using JetBrains.Annotations;

namespace PrileBex.Collections
{
   /// <summary>
   /// A circular buffer (a.k.a. ring buffer or circular queue), that allows fast getting from both edges (head/tail)
   /// </summary>
   /// <typeparam name="T"></typeparam>
   internal class CircularBuffer<T> : IEnumerable<T>
   {
      private T[] _buffer;

      /// <summary>
      /// Head == -1 buffer is empty.
      /// </summary>
      private int _head = -1;

      /// <summary>
      /// Tail == -1 buffer is empty.
      /// </summary>
      private int _tail = -1;

      public CircularBuffer(int capacity)
      {
         _buffer = new T[capacity];
      }

      public int Capacity
      {
         get { return _buffer.Length; }
         set
         {
            var newBuffer = new T[value];
            var minCount = Math.Min(Count, value);
            // Pops newest first and fills the new array from the back, so the kept items stay in
            // order with the oldest at 0. When shrinking, only the newest items survive: 5 items
            // into capacity 3 keeps the 3 newest.
            for (int i = minCount - 1; i >= 0; i--)
               newBuffer[i] = PopHead();

            _head = minCount - 1;
            // An empty buffer keeps both indices at -1.
            _tail = minCount > 0 ? 0 : -1;
            _buffer = newBuffer;
         }
      }

      /// <summary>
      /// Current count of the entries from 0 to Capacity
      /// </summary>
      public int Count
      {
         get
         {
            if (_head == -1)
               return 0;

            // Not wrapped: tail 1 and head 3 give 3 items.
            if (_head > _tail)
               return _head - _tail + 1;

            // Wrapped: with capacity 5, tail 3 and head 1, slots 3, 4, 0 and 1 give 5 - 3 + 1 + 1
            // = 4. Equal indices mean one item, because the empty case was caught by -1.
            if (_tail > _head)
               return _buffer.Length - _tail + _head + 1;

            return 1;
         }
      }

      public bool IsEmpty
      {
         get { return _head == -1; }
      }

      public T this[int index]
      {
         get
         {
            if (index < 0 || index >= Count)
               throw new ArgumentOutOfRangeException("index");

            // Since index < Count ≤ length, one subtraction is enough to wrap: with capacity 4,
            // tail 3 and index 2, the sum 5 becomes slot 1.
            index += _tail;
            if (index >= _buffer.Length)
               index -= _buffer.Length;

            return _buffer[index];
         }

         set
         {
            if (index < 0 || index >= Count)
               throw new ArgumentOutOfRangeException("index");

            index += _tail;
            if (index >= _buffer.Length)
               index -= _buffer.Length;

            _buffer[index] = value;
         }
      }

      public void Clear()
      {
         RemoveRange(0, Count);
      }

      private int GetPreviousIndex()
      {
         if (_head == -1)
            _head = _tail = 0;
         else
         {
            if (--_tail == -1)
               _tail = _buffer.Length - 1;

            // The tail has stepped onto the head's slot in a full ring, so the head moves back one
            // and the newest item is overwritten by the caller's write.
            if (_head == _tail)
               if (--_head == -1)
                  _head = _buffer.Length - 1;
         }

         return _tail;
      }

      private int GetNextIndex()
      {
         if (_head == -1)
            _head = _tail = 0;
         else
         {
            if (++_head == _buffer.Length)
               _head = 0;

            // The head has stepped onto the tail's slot in a full ring, so the tail moves forward
            // and the oldest item is overwritten.
            if (_head == _tail)
               if (++_tail == _buffer.Length)
                  _tail = 0;
         }

         return _head;
      }

      public void PushHead(T item)
      {
         _buffer[GetNextIndex()] = item;
      }

      public void PushTail(T item)
      {
         _buffer[GetPreviousIndex()] = item;
      }

      public void PushHead([NotNull] IEnumerable<T> items)
      {
         foreach (var item in items)
            PushHead(item);
      }

      public void PushTail([NotNull] IEnumerable<T> items)
      {
         foreach (var item in items)
            PushTail(item);
      }

      public T PopTail()
      {
         if (_tail == -1)
            throw new InvalidOperationException("buffer is empty.");

         var item = _buffer[_tail];

         if (_tail == _head)
         {
            _head = _tail = -1; //buffer is empty.
            return item;
         }

         if (++_tail == _buffer.Length)
            _tail = 0;

         return item;
      }

      public T PopHead()
      {
         if (_head == -1)
            throw new InvalidOperationException("buffer is empty.");

         var item = _buffer[_head];
         _buffer[_head] = default(T);

         if (_tail == _head)
         {
            _head = _tail = -1;  //buffer is empty.
            return item;
         }

         if (--_head == -1)
            _head = _buffer.Length - 1;

         return item;
      }

      public void RemoveAt(int index)
      {
         var count = Count;
         // On an empty buffer, any index ≥ 0 fails here, before the negative check.
         if (index >= count)
            throw new InvalidOperationException("index must be less then count.");

         if (index < 0)
            throw new ArgumentOutOfRangeException("index", "index must not be less then zero.");

         // Copies each later item one slot toward the tail, wrapping with modulo, which leaves a
         // duplicate at the head for PopHead to drop and clear. For example, with capacity 4, tail
         // 2, head 1 and RemoveAt(1), slot 3 takes slot 0, slot 0 takes slot 1, and the head
         // becomes 0.
         for (int i = index + _tail; i < _tail + count - 1; i++)
         {
            var idx = i % _buffer.Length;
            var nextIdx = idx + 1;

            nextIdx = nextIdx >= _buffer.Length ? 0 : nextIdx;
            _buffer[idx] = _buffer[nextIdx];
         }

         PopHead();
      }

      public void RemoveRange(int index, int count)
      {
         var totalCount = Count;
         if (index + count > totalCount)
            throw new InvalidOperationException("index + count must not be greater then totalCount");

         if (index < 0)
            throw new ArgumentOutOfRangeException("index", "index must not be less then zero");

         if (count < 0)
            throw new ArgumentOutOfRangeException("count", "count must not be less then zero");

         // Removing at the same index each time works because the following items slide into it.
         for (int i = 0; i < count; i++)
            RemoveAt(index);
      }

      public T PeekHead()
      {
         if (_head == -1)
            throw new InvalidOperationException("buffer is empty.");

         return _buffer[_head];
      }

      public T PeekTail()
      {
         if (_head == -1)
            throw new InvalidOperationException("buffer is empty.");

         return _buffer[_tail];
      }

      public IEnumerator<T> GetEnumerator()
      {
         // Count is read again on every step, so the loop follows the buffer as it changes.
         // Nothing detects changes made during enumeration.
         for (int i = 0; i < Count; i++)
            yield return this[i];
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }
   }
}
