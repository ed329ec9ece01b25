using System;
using System.Runtime.InteropServices;

namespace Tool
{
    /// <summary>
    /// 调试用工具
    /// </summary>
    public static class DebugHelper
    {
        /// <summary>
        ///  查看对象的16进制地址
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string GetAddress(Object o)
        {
            // Returns the value of the GCHandle, not where the object lives in memory. The handle
            // is freed before returning.
            GCHandle handle = GCHandle.Alloc(o, GCHandleType.WeakTrackResurrection);
            IntPtr ptr = GCHandle.ToIntPtr(handle);
            handle.Free();
            return "0x" + ptr.ToString("X");
        }
    }
}
