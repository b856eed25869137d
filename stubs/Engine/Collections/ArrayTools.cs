// Stand-in for the in-house engine's collection helpers (DRARAVAN.Collections.ArrayTools).
using System.Collections.Generic;

namespace DRARAVAN.Collections
{
    public static class ArrayTools
    {
        /// <summary>
        /// Shuffles the list in place (Fisher-Yates).
        /// </summary>
        public static void Randomize<T>(IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = System.Random.Shared.Next(i + 1);
                T swap = list[i];
                list[i] = list[j];
                list[j] = swap;
            }
        }
    }
}
