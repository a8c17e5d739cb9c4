using System;
using System.Collections.Generic;

namespace QuanoNix.Util
{
    /// <summary>
    /// Equality from a lambda. The hash code is constant, so set operations such as Union always
    /// reach the lambda.
    /// </summary>
    public class LambdaEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equals;

        public LambdaEqualityComparer(Func<T, T, bool> equals)
        {
            _equals = equals;
        }

        public bool Equals(T x, T y)
        {
            return _equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return 0;
        }
    }
}
