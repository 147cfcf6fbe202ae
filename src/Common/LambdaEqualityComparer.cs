/*
 * Two IEqualityComparer types built from delegates. One compares items by a key taken out by a
 * function, and the other by a given equality function with an optional hash function. Both treat
 * reference-equal items as equal, and a null against a non-null as unequal, before any delegate
 * runs.
 */
using System;
using System.Collections.Generic;

namespace CALBEREL.Common
{
    internal class LambdaEqualityComparer<TSource, TComparable> : IEqualityComparer<TSource>
    {
        private readonly Func<TSource, TComparable> _keyGetter;
        public LambdaEqualityComparer(Func<TSource, TComparable> keyGetter)
        {
            _keyGetter = keyGetter;
        }

        public bool Equals(TSource x, TSource y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null)) return false;

            // This is the static object.Equals on the keys, so two null keys compare equal.
            return Equals(_keyGetter(x), _keyGetter(y));
        }

        public int GetHashCode(TSource obj)
        {
            if (ReferenceEquals(obj, null)) return int.MinValue;

            TComparable key = _keyGetter(obj);
            if (ReferenceEquals(key, null)) return int.MaxValue;

            return key.GetHashCode();
        }
    }
    internal class LambdaEqualityComparer<TSource> : IEqualityComparer<TSource>
    {
        private readonly Func<TSource, TSource, bool> _equals;
        private readonly Func<TSource, int> _haschcode;
        public LambdaEqualityComparer(Func<TSource, TSource, bool> equals, Func<TSource, int> hashcode = null)
        {
            _equals = equals;
            _haschcode = hashcode;
        }

        public bool Equals(TSource x, TSource y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null)) return false;

            return _equals(x, y);
        }

        public int GetHashCode(TSource obj)
        {
            if (_haschcode != null)
                return _haschcode(obj);

            if (ReferenceEquals(obj, null)) return 0;

            // With no hash delegate, every non-null item hashes to 1. Hash collections then put
            // all items in one bucket and call the equality delegate for each lookup.
            return 1;
        }
    }
}
