/*
 * Formats an exception as a framed block of text for logs, holding the current local time and the
 * exception's type name, message and stack trace.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Tool
{ /// <summary>
  /// 处理不可预知的异常错误日志
  /// </summary>
    public static class ExceptionHelper
    {
        public static string GetExceptionMsg(Exception ex)
        {
            StringBuilder result = new StringBuilder();
            result.AppendLine("************************Exception Info************************");
            result.AppendLine("[Time]: " + DateTime.Now.ToString());
            // A null exception still produces a framed block with the time, so the result can be
            // logged either way.
            if (ex != null)
            {
                result.AppendLine("[Type]: " + ex.GetType().Name);
                result.AppendLine("[Info]: " + ex.Message);
                result.AppendLine("[Stack]:\r\n" + ex.StackTrace);
            }
            else
            {
                result.AppendLine("[未经处理的异常 ex=null]");
            }
            result.AppendLine("*************************************************************");
            return result.ToString();
        }
    }
}
