using System.Collections.Generic;
using UnityEngine;

namespace DordaTra.LCC
{
    public static class DictionaryExtension
    {
        /// <returns>The values, in the dictionary's enumeration order</returns>
        public static List<Vector3> GetValues(this Dictionary<int, Vector3> dictionary)
        {
            return new List<Vector3>(dictionary.Values);
        }
    }
}
