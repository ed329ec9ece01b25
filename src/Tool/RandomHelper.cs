using System;

namespace Tool
{
    /// <summary>
    /// 随机数 String：大写字母+数字
    /// </summary>
    public static class RandomHelper
    {
        /// <summary>
        /// 最大32位，大写字母+数字
        /// </summary>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string GenerateRandomName(int length)
        {
            if (length > 32)
                length = 32;
            // The "N" format gives 32 hex digits, which is why length is capped at 32. The
            // characters are therefore 0-9 and A-F only, and a negative length throws.
            return Guid.NewGuid().ToString("N").Substring(0, length).ToUpper();
        }
    }
}
