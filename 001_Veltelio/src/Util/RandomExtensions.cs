using System;

namespace Veltelio.Util
{
    public static class RandomExtensions
    {
        /// <summary>
        /// Get a value based on baseValue in the range of baseValue*(1+-percent/100)
        /// </summary>
        /// <param name="random"></param>
        /// <param name="percentVariance"></param>
        /// <param name="baseValue"></param>
        /// <returns></returns>
        public static int NextPercent(this Random random, int baseValue, uint percentVariance)
        {
            if (percentVariance > 100) {
                throw new ArgumentException($"Variance must be 0<=percentVariance<=100 ({percentVariance})");
            }

            if (percentVariance == 0) {
                return baseValue;
            }

            // Integer arithmetic: 1000 at 15 percent gives delta 150, result 850 to 1149. The
            // upper bound is exclusive, so the result is never above baseValue+delta-1.
            var delta = baseValue * percentVariance / 100;

            var min = baseValue - delta;

            //As the numbers are defined as ints, we can assume that delta*2 will fit inside an int32.
            var range = random.Next((int)delta * 2);
            return (int)(min + range);
        }
    }
}
