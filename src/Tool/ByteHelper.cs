/*
 * Builds a new byte array from all of an existing array followed by the first addLength bytes of a
 * second array.
 */
using System;

namespace Tool
{
    public static class ByteHelper
    {
        /// <summary>
        /// 增加数组长度
        /// </summary>
        /// <param name="a"></param>
        /// <param name="addArray"></param>
        /// <param name="addLength"></param>
        /// <returns></returns>
        public static byte[] Add(this Array a, byte[] addArray, int addLength)
        {
            // For example, a of length 3 and addLength 2 give a 5-byte result with addArray[0] and
            // addArray[1] at indexes 3 and 4.
            byte[] data = new byte[a.Length + addLength];
            Array.Copy(a, data, a.Length);
            Array.Copy(addArray, 0, data, a.Length, addLength);
            return data;
        }
    }
}
