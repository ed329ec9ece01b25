/*
 * Wraps LINQ Min and Max over a params list, so RemoveWhiteEdge can take the smallest of three
 * floats in one call.
 */
using System.Linq;

namespace Tool
{
    public static class MathHelper
    {
        /// <summary>
        /// 返回最小值
        /// </summary>
        public static T Min<T>(params T[] data)
        {
            return data.Min();
        }
        public static T Max<T>(params T[] data)
        {
            return data.Max();
        }
    }
}
