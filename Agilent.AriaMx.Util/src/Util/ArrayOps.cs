using System;

namespace Agilent.AriaMx.Util
{   
    /// <summary>
    /// Static array helpers: concatenation, subarrays and random selection.
    /// </summary>
    public class ArrayOps
    {
        /// <summary>
        /// Performs a concatenation of the dataA and dataB arrays
        /// such that concatenate(dataA, dataB)[0] = dataA[0] and
        /// concatenate(dataA, dataB)[dataA.Length-1] = dataA[dataA.Length-1]
        /// whereas concatenate(dataA, dataB)[dataA.Length] = dataB[0] and
        /// concatenate(dataA, dataB)[dataB.Lenth-1] = dataB[dataB.Length-1].
        /// </summary>
        /// <param name="dataA">[0..N-1] array of values of Type T</param>
        /// <param name="dataB">[0..M-1] array of values of Type T</param>
        /// <returns>[0..N-1,N-M-1] array of values of Type T</returns>
        public static T[] Concatenate<T>(T[] dataA, T[] dataB)
        {
            // Both arrays go through the jagged overload; a null array throws there when its
            // Length is read.
            var data2D = new[]
                {
                    dataA,
                    dataB
                };

            return Concatenate(data2D);
        }

        /// <summary>
        /// Performs a concatenation of an array of arrays.  Useful when processing
        /// data in chunks to build a single array of results.  Each array is copied
        /// to the "flattened" array of values such that flattened[0]=data2D[0][0] and
        /// and flattened[data2D.Length-1]=data2D[data2D.Length-1][data2D[data2D.Length-1].length].
        /// </summary>
        /// <param name="data2D">[0..data2D.Length-1][0..data2D[i].Length] array of values of Type T</param>
        /// <returns>[0..flattened.Length-1] array of values of Type T</returns>
        public static T[] Concatenate<T>(T[][] data2D)
        {
            // get total length
            int totalLength = 0;
            int i;
            // First pass sums the lengths so the result is allocated exactly once, for example
            // lengths 3 and 2 give 5.
            for (i = 0; i < data2D.Length; i++)
            {
                totalLength += data2D[i].Length;
            }

            // create a single array of the Type provided by caller
            var data = new T[totalLength];

            // process each "row" of 2D array by copying it to the single dimensional array
            int index = 0;
            for (int row = 0; row < data2D.Length; row++)
            {
                int count = data2D[row].Length;
                for (int j = 0; j < count; j++)
                {
                    data[index + j] = data2D[row][j];
                }

                // The offset moves by the row length, so empty rows add nothing and leave no gaps.
                index += count;
            }

            return data;
        }

        /// <summary>
        ///  Returns a subarray of data[start..end] which represents an array
        ///  of length 1+(end-start) such that newArray[0] = data[start] until
        ///  newArray[newArray.Length-1] = data[end].  Full error checking is used
        ///  for indexing the input array.
        /// </summary>
        /// <param name="data">[0..N] array of values of Type T.</param>
        /// <param name="start">Starting index of subarray.</param>
        /// <param name="end">Ending element of subarray.</param>
        /// <returns>[0..end-start+1] array of values of Type T</returns>
        public static T[] Subarray<T>(T[] data, int start, int end)
        {
            // Both ends are inclusive: start 2 and end 4 give 3 elements. end = start - 1 yields
            // an empty array; smaller ends throw when the array is allocated.
            int subarrayLength = end - start + 1;
            var subarray = new T[subarrayLength];
            // Indices are not checked here; an out-of-range start or end throws
            // IndexOutOfRangeException from the indexing.
            for (int i = start; i <= end; i++)
            {
                subarray[i - start] = data[i];
            }

            return subarray;
        }

        /// <summary>
        /// Returns a random item from the available considering
        /// that availables type defines equivalence for its items.
        /// </summary>
        /// <param name="available">[0..N-1] array of available items of type T.</param>
        /// <param name="random">for performance reasons, we choose to create a Random instance and re-use it.</param>
        /// <returns>One of the array items of type T.</returns>
        public static T GetRandom<T>(T[] available, Random random)
        {
            // can return [0..N-1]
            int randomIndex = (int)(random.NextDouble() * 0.9999 * available.Length);
            // Indexing an empty array throws, since the index is always 0.
            return available[randomIndex];
        }

        /// <summary>
        /// For convenience only. Not intended for production use.
        /// Convenience method to cause GetRandom(T[] available, Random random) to construct its own
        /// Random instead of caller providing one.
        /// </summary>
        /// <param name="available">[0..N-1] array of available items of type T.</param>
        /// <returns>One of the array items of type T.</returns>
        public static T GetRandom<T>(T[] available)
        {
            // A fresh Random per call; calls made close together may pick the same item, since
            // seeds come from the clock.
            var random = new Random();
            return GetRandom(available, random);
        }

        /// <summary>
        /// Generates an array containing the requested number of items selected
        /// randomly from the available array of type t.
        /// </summary>
        /// <param name="available">[0..N-1] array of available items of type T.</param>
        /// <param name="count">Number of desired members of type T.</param>
        /// <param name="random">Random instance supplied for performance purposes.</param>
        /// <returns>[0..count-1] array of randomly selected items of type T.</returns>
        public static T[] GetRandom<T>(T[] available, int count, Random random)
        {
            // Picks are made independently, so duplicates are possible and count may exceed the
            // array length.
            var members = new T[count];

            for (int i = 0; i < count; i++)
            {
                members[i] = GetRandom(available, random);
            }

            return members;
        }

        /// <summary>
        /// For convenience only. Not intended for production use.
        /// Convenience method to cause GetRandom(T[] available, int count, Random random)
        /// to construct its own Random instead of caller providing one.
        /// </summary>
        /// <param name="available">[0..N-1] array of available items of type T.</param>
        /// <param name="count">Desired quantity of available items.</param>
        /// <returns>[0..count-1] array of randomly selected items of type T.</returns>
        public static T[] GetRandom<T>(T[] available, int count)
        {
            // Uses one Random for all picks in this call.
            var random = new Random();
            return GetRandom(available, count, random);
        }
    }
}
