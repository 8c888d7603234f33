/*
 * Compares ints by value for hashed collections and uses the value itself as the hash; the private
 * constructor leaves Instance as the only object.
 */
using System.Collections.Generic;
using UnityEngine;


namespace CollectionUtils
{
    public class IntComparer : IEqualityComparer<int>
    {
        private IntComparer()
        {
            
        }
        public static readonly IntComparer Instance = new IntComparer();
        public bool Equals(int x, int y)
        {
            return x == y;
        }

        public int GetHashCode(int obj)
        {
            return obj;
        }


    }

}
