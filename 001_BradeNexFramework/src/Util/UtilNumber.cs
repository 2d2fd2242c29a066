using System;

namespace BradeNex.Framework.Util
{
    public static class UtilNumber
    {
        /// <summary>未设置数值的标记</summary>
        private const float NULL = -1314159f;

        private static readonly Random RANDOM = new Random();

        /// <summary>数值已设置（不等于-1314159）</summary>
        public static bool NotNULL(float value)
        {
            return value != NULL;
        }

        /// <summary>[min, max]之间的随机整数（含两端）</summary>
        public static int GetChaos(int min, int max)
        {
            lock (RANDOM)
            {
                return RANDOM.Next(min, max + 1);
            }
        }
    }
}
