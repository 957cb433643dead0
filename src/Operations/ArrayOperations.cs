/*
 * Returns a new array one element shorter than the source, with the element at index left out; the
 * source array is not changed.
 */
using System;


namespace WelsaTro.Operations
{
    public static class ArrayOperations
    {
        public static T[] RemoveAt<T>(this T[] source, int index)
        {
            T[] dest = new T[source.Length - 1];
            if (index > 0)
                Array.Copy(source, 0, dest, 0, index);

            if (index < source.Length - 1)
                Array.Copy(source, index + 1, dest, index, source.Length - index - 1);

            return dest;
        }
    }
}
