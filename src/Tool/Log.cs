/*
 * Appends timestamped lines to one file that stays open for the object's lifetime, through a
 * single FileStream kept positioned at its end. Text reaches the disk only when Flush or Close is
 * called. SlimToLimit can shrink the file in place.
 */
using System;
using System.IO;
using System.Text;

namespace Tool
{
    public class Log
    {
        private FileStream fs;
        private string fileName;

        public Log(string fileName)
        {
            this.fileName = fileName;
            fs = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            // Starts at the end, so new entries are added after the existing content.
            fs.Position = fs.Length;
        }
        public void SlimToLimit(int ifReachTo, int cutTo)
        {
            if(fs.Length>ifReachTo)
            {
                byte[] keptData = new byte[cutTo];
                // Keeps the last cutTo bytes. With a length of 1200, ifReachTo 1000 and cutTo 500,
                // bytes 700 to 1199 are kept.
                fs.Position = fs.Length - cutTo ;
                fs.Read(keptData, 0,cutTo);
                fs.Position = 0;
                byte[] hint = Encoding.UTF8.GetBytes("Earlier logs have been cleaned up at "+DateTime.Now.ToString("yyyy-MM-dd")+".\r\n");
                fs.Write(hint, 0,hint.Length);
                fs.Write(keptData, 0, keptData.Length);
                // Cuts off whatever lies beyond the hint and the kept bytes, and leaves the
                // position at the end for later appends.
                fs.SetLength(fs.Position);
                fs.Flush();
            }

        }

        //记录log
        public void d(string content)
        {
            content = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "   " + content + "\r\n";
            byte[] data = Encoding.UTF8.GetBytes(content);
            fs.Write(data, 0, data.Length);
        }
        // error
        public void e(string content)
        {
            content = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "   >ERROR<   " + content + "\r\n";
            byte[] data = Encoding.UTF8.GetBytes(content);
            fs.Write(data, 0, data.Length);
        }
        public void Flush()
        {
            fs.Flush();
        }
        public void Close()
        {   d(">>>>>>>>>>>>>>>>>>LOG FILE END<<<<<<<<<<<<<<<<<<\r\n\r\n");
            fs.Close();
        }

    }
}
