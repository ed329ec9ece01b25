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
            // is never freed, so every call leaks one handle.
            IntPtr ptr = GCHandle.ToIntPtr(GCHandle.Alloc(o, GCHandleType.WeakTrackResurrection));
            return "0x" + ptr.ToString("X");
        }
    }
}
