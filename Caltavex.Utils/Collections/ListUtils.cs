using System;
using System.Collections;

namespace Caltavex.Utils.Collections
{
    /// <summary>Helpers over arrays and lists.</summary>
    public static class ListUtils
    {
        /// <summary>A new array of the first array's element type holding the elements of first, then those of second.</summary>
        public static Array Merge(Array first, Array second)
        {
            if (first == null)
            {
                throw new ArgumentNullException("first");
            }
            if (second == null)
            {
                throw new ArgumentNullException("second");
            }
            Array merged = Array.CreateInstance(first.GetType().GetElementType(), first.Length + second.Length);
            Array.Copy(first, 0, merged, 0, first.Length);
            Array.Copy(second, 0, merged, first.Length, second.Length);
            return merged;
        }

        /// <summary>The byte arrays joined in order into one new array.</summary>
        public static byte[] MergeBytes(params byte[][] parts)
        {
            if (parts == null)
            {
                throw new ArgumentNullException("parts");
            }
            int length = 0;
            foreach (byte[] part in parts)
            {
                length += part.Length;
            }
            byte[] merged = new byte[length];
            int offset = 0;
            foreach (byte[] part in parts)
            {
                Buffer.BlockCopy(part, 0, merged, offset, part.Length);
                offset += part.Length;
            }
            return merged;
        }

        /// <summary>Exchanges the two values.</summary>
        public static void Swap<T>(ref T first, ref T second)
        {
            T temp = first;
            first = second;
            second = temp;
        }

        /// <summary>Whether the list holds an element equal (Object.Equals) to item.</summary>
        public static bool Contains(IEnumerable list, object item)
        {
            foreach (object element in list)
            {
                if (Object.Equals(element, item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The elements of first that second holds too, in first's order.</summary>
        public static System.Collections.Generic.IList<T> GetOverlappingElements<T>(System.Collections.Generic.IEnumerable<T> first, System.Collections.Generic.IEnumerable<T> second)
        {
            if (first == null)
            {
                throw new ArgumentNullException("first");
            }
            if (second == null)
            {
                throw new ArgumentNullException("second");
            }
            System.Collections.Generic.List<T> overlap = new System.Collections.Generic.List<T>();
            foreach (T element in first)
            {
                if (Contains(second, element))
                {
                    overlap.Add(element);
                }
            }
            return overlap;
        }
    }
}
