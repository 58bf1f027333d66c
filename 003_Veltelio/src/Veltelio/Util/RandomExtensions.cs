/*
 * Picks a random int from a band spread by a percentage around a base value.
 */
using System;

namespace Veltelio.Util
{
    public static class RandomExtensions
    {
        public static int NextPercent(this Random random, int baseValue, uint percentVariance)
        {
            if (percentVariance > 100)
            {
                throw new ArgumentException(string.Format("Variance must be 0<=percentVariance<=100 ({0})", percentVariance));
            }

            if (percentVariance == 0)
            {
                return baseValue;
            }

            unchecked
            {
                // Example: base 1000 at 10 percent gives min 100, lower bound 900, and a result
                // from 900 to 1099, because Next excludes its upper bound of 200.
                var min = baseValue * (long) (ulong) percentVariance / 100;
                var lowerBound = baseValue - min;
                var value = random.Next((int) min * 2);
                return (int) (lowerBound + value);
            }
        }
    }
}
