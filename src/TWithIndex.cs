/*
 * Read-only wrapper over an array that indexes it from the end, by int or by numeric string;
 * invalid indexes yield default.
 */
using System;

namespace Lic3Conf
{
    public class TWithIndex<T>
    {
        T[] data;
        public TWithIndex(T[] content)
        {
            data = content;
        }
        public int Length { get { return data.Length; } }
        public T this[int value] { get {
                // Index 0 maps to the last element; with length 3, index 2 gives data[0].
                if (value >= 0 && value < data.Length)
                    return data[data.Length - 1 - value];
                return default; } }
        public T this[string index]
        {
            get
            {
                int value;
                if (Int32.TryParse(index, out value) == false)
                    return default;

                return this[value];
            }
        }
    }
}
