/*
 * Small file utilities: a byte-sum check, extension and name extraction from a path string, and a
 * test for whether a file can be opened exclusively.
 */
using System;
using System.IO;
using System.Linq;

namespace Tool
{
    public static class FileHelper
    {
        /// <summary>
        /// 计算文件内容，累加和
        /// </summary>
        public static bool CheckFileSum(byte[] file,int sum)
        {
            // Adds every byte as an unsigned value, so an empty array sums to 0.
            int tempSum = 0;
            foreach (byte b in file)
            {
                tempSum += b;
            }
            return (tempSum == sum);
        }
        public static string GetFileExtensionName(string fileName)
        {
            if(fileName.Contains("."))
            {
                // Uses the last dot and keeps it, lowercased, so "a.tar.GZ" gives ".gz".
                int index = fileName.LastIndexOf(".");
                return fileName.Substring(index, fileName.Length - index).ToLower();
            }
            else
            {
                return "";
            }
        }
        public static string GetFileName(string fileName)
        {
            // A backslash is tried before a slash, and the name is lowercased. A bare name with no
            // separator returns an empty string.
            if (fileName.Contains("\\"))
            {
                int index = fileName.LastIndexOf("\\");
                return fileName.Substring(index + 1, fileName.Length - index - 1).ToLower();
            }
            else if(fileName.Contains("/"))
            {
                int index = fileName.LastIndexOf("/");
                return fileName.Substring(index + 1, fileName.Length - index - 1).ToLower();
            }
            else
            {
                return "";
            }
        }

        public static bool IsFileInUse(string fileName)
        {
            bool inUse = true;

            FileStream fs = null;
            try
            {

                // FileShare.None makes the open fail while another handle holds the file. Any
                // exception, including a missing file, leaves inUse true.
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None);

                inUse = false;
            }
            catch
            {
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
            return inUse; //true表示正在使用,false没有使用
        }
    }

}
