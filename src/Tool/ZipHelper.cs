/*
 * Compresses and decompresses whole byte arrays in GZip format, entirely in memory.
 */
using System.IO;
using System.IO.Compression;

namespace Tool
{
    /// <summary>
    /// 数据压缩/解压缩
    /// </summary>
    public static class ZipHelper
    {
        /// <summary>
        /// 压缩 byte[]
        /// </summary>
        /// <param name="data">压缩前的数组</param>
        /// <returns></returns>
        public static byte[] Compress(byte[] data)
        {
            MemoryStream ms = new MemoryStream();
            // leaveOpen is true, so ms can still be read after the GZip stream is closed.
            GZipStream compressedzipStream = new GZipStream(ms, CompressionMode.Compress, true);
            compressedzipStream.Write(data, 0, data.Length);
            // Closing writes the last compressed block and the GZip footer, and ms.Length is
            // complete only after this.
            compressedzipStream.Close();

            byte[] bytes = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(bytes, 0, bytes.Length);
            ms.Close();
            return bytes;
        }

        /// <summary>
        /// 解压缩 byte[]
        /// </summary>
        /// <param name="data">压缩后的数据</param>
        /// <returns></returns>
        public static byte[] Decompress(byte[] data)
        {
            MemoryStream ms = new MemoryStream(data);
            GZipStream compressedzipStream = new GZipStream(ms, CompressionMode.Decompress, true);
            MemoryStream outBuffer = new MemoryStream();
            while (true)
            {
                // Reads in 40960-byte blocks until Read returns 0, which collects output of any
                // length without knowing it in advance.
                byte[] block = new byte[40960];
                int bytesRead = compressedzipStream.Read(block, 0, block.Length);
                if (bytesRead <= 0)
                    break;
                else
                    outBuffer.Write(block, 0, bytesRead);
            }
            compressedzipStream.Close();
            ms.Close();
            outBuffer.Position = 0;

            // ToArray copies the whole stream whatever its Position.
            byte[] bytes = outBuffer.ToArray();
            outBuffer.Close();
            return bytes;

        }

    }
}
