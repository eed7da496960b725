/*
 * Wraps a single process-wide Random that is created once in the static constructor and seeded
 * from a GUID hash. Every call shares that one generator. Next(min, max) also accepts reversed or
 * equal bounds.
 */
using System;

namespace quaravel.IntegratedMarketing.Core.Util
{
    public static class ExRandom
    {
        private static Random rd;

        static ExRandom()
        {
            rd = new Random(Guid.NewGuid().GetHashCode());
        }

        public static int Next()
        {
            return rd.Next();
        }

        public static int Next(int maxValue)
        {
            return rd.Next(maxValue);
        }

        /// <summary>
        /// Reversed bounds are swapped, so Next(10, 3) returns a value from 3 to 9. Equal bounds
        /// return that value, so Next(5, 5) is 5. Otherwise the upper bound is excluded, as in
        /// Random.Next.
        /// </summary>
        public static int Next(int minValue, int maxValue)
        {
            if (minValue > maxValue)
            {
                int temp = minValue;
                minValue = maxValue;
                maxValue = temp;
            }
            if (minValue == 0 && maxValue == 0)
            {
                return 0;
            }
            else if (minValue == maxValue)
            {
                return maxValue;
            }
            else if (minValue == 0)
            {
                return Next(maxValue);
            }
            else
            {
                return rd.Next(minValue, maxValue);
            }
        }

        public static void NextBytes(byte[] buffer)
        {
            rd.NextBytes(buffer);
        }

        public static double NextDouble()
        {
            return rd.NextDouble();
        }
    }
}
