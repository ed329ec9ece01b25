/*
 * Wraps WebClient for downloading text and files and for uploading a file by POST. Each failure
 * becomes a plain return value instead of an exception. Every call builds a fresh WebClient
 * through the webClient property.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Tool
{
    public static class WebHelper
    {
        /// <summary>
        /// Each call gets its own WebClient, since WebClient does not allow overlapping requests.
        /// </summary>
        private static WebClient webClient => new WebClient();

        /// <summary>
        /// 在线下载字符串文字，失败返回空字符串
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string DownloadString(string url)
        {
            string content = "";
            try
            {
                // Any exception yields an empty string, so a failed request and an empty response
                // look the same to the caller.
                content = webClient.DownloadString(url);
            }
            catch
            {
                content = "";
            }
            return content;
        }
        /// <summary>
        /// 异步在线下载字符串文字，失败返回空字符串
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static async Task<string> DownloadStringAsync(string url)
        {
            string content = "";
            try
            {
                // The async variant awaits the download and handles failures the same way.
                content = await webClient.DownloadStringTaskAsync(url);
            }
            catch
            {
                content = "";
            }
            return content;
        }
        /// <summary>
        /// 下载文件，失败返回false
        /// </summary>
        /// <param name="remotePath"></param>
        /// <param name="localPath"></param>
        /// <returns></returns>
        public static bool DownloadFile(string remotePath, string localPath)
        {
            try
            {
                // Any exception during the download makes the method return false.
                webClient.DownloadFile(remotePath, localPath);
                return true;
            }
            catch
            {  
                return false;
            }
        }

        /// <summary>
        /// 上传文件。
        /// </summary>
        /// <param name="remotePage">上传文件的页面</param>
        /// <param name="localFileName">本地文件名，包含全路径名</param>
        /// <returns>是否上传成功？返回的文本</returns>
        public static (bool, string) UploadFile(string remotePage, string localFileName)
        {
            try
            {
                // The server's response is decoded as UTF-8. On failure, the second value holds
                // the exception's full text instead.
                Byte[] responseArray = webClient.UploadFile(remotePage, "POST", localFileName);
                return (true, Encoding.UTF8.GetString(responseArray));
            }
            catch (Exception e)
            {
                return (false, e.ToString());
            }
        }

    }
}
