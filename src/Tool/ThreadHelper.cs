/*
 * Posts actions to a form's UI thread with BeginInvoke, at once or after a delay, and skips them
 * when the form has no window handle.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Tool
{
    public static class ThreadHelper
    {
        public static void RunOnUiThread(Action action, System.Windows.Forms.Form context)
        {
            //主窗口还未创建，或已关闭时不要执行，有时会报错
            if (context.IsHandleCreated)
            {
                context.BeginInvoke(action);
            }
        }
        public static async void RunOnUiThreadDelayed(Action action, int ms, System.Windows.Forms.Form context)
        {
            await Task.Delay(ms);
            // Checked after the delay because the form may have closed meanwhile. The
            // null-conditional test also covers a null form.
            if (context?.IsHandleCreated == true)
            {
                context.BeginInvoke(action);
            }
        }
    }
}
