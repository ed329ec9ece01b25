/*
 * Formats bytes, byte arrays and byte lists as binary, decimal or uppercase hexadecimal text,
 * chosen by DispType. The array and list overloads use the same per-byte formatting as the
 * single-byte one and add a separator after each value.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Tool
{
    /// <summary>
    /// ToString时的转换类型
    /// </summary>
    public static class ToStringHelper
    {
        /// <summary>
        /// Chooses the radix. Dec is also the fallback in the single-byte overload for any other
        /// value.
        /// </summary>
        public enum DispType
        {
            Bin,
            Dec,
            Hex,
        }
        /// <summary>
        /// Called as b.ToString(type). No instance ToString on byte accepts a DispType, so this
        /// extension is the one chosen.
        /// </summary>
        public static string ToString(this byte b, DispType type)
        {
            // Hex pads to two digits and Bin to eight, so 10 gives "0A" and 5 gives "00000101".
            if (type == DispType.Hex)
                return Convert.ToString(b, 16).PadLeft(2, '0').ToUpper(); //改为大写
            else if (type == DispType.Bin)
                return Convert.ToString(b, 2).PadLeft(8, '0');
            else
                return b.ToString();
        }
        /// <summary>
        /// 按hex，dec，bin类型将byte数组转换为相应string类型
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="type"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        public static string ToString(this byte[] bytes, DispType type, string separator = " ")
        {
            // Each value is followed by the separator, the last one included. {1, 255} as Hex with
            // the default separator gives "01 FF ", and an empty array gives an empty string.
            StringBuilder result = new StringBuilder();
            if (type == DispType.Hex)
            {
                foreach (byte item in bytes)
                {
                    result.Append(Convert.ToString(item, 16).PadLeft(2, '0').ToUpper() + separator);//hex且大写
                }
            }
            if (type == DispType.Dec)
            {
                foreach (byte item in bytes)
                {
                    result.Append(item + separator);
                }
            }
            if (type == DispType.Bin)
            {
                foreach (byte item in bytes)
                {
                    result.Append(Convert.ToString(item, 2).PadLeft(8, '0') + separator);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// 按hex，dec，bin类型将集合byte转换为相应string类型
        /// </summary>
        /// <param name="list"></param>
        /// <param name="type"></param>
        /// <param name="separator"></param>
        /// <returns></returns>

        public static string ToString(this List<byte> list, DispType type, string separator = " ")
        {
            // Gives the same output as the array overload for the same bytes.
            StringBuilder result = new StringBuilder();
            if (type == DispType.Hex)
            {
                foreach (byte item in list)
                {
                    result.Append(Convert.ToString(item, 16).PadLeft(2, '0').ToUpper() + separator);
                }
            }
            if (type == DispType.Dec)
            {
                foreach (byte item in list)
                {
                    result.Append(item + separator);
                }
            }
            if (type == DispType.Bin)
            {
                foreach (byte item in list)
                {
                    result.Append(Convert.ToString(item, 2).PadLeft(8, '0') + separator);
                }
            }
            return result.ToString();
        }
    }
}
