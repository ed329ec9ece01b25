/*
 * Helpers for forms. One places a child form so that its center falls on the parent's center. The
 * other two report whether a form can still be used: one checks only that it is not disposed, and
 * the other reads CanFocus on the form's own thread.
 */
using System;
using System.Windows.Forms;

namespace Tool
{
    public static class WindowHelper
    {
        /// <summary>
        /// 菌菌菌菌窗口居中p！
        /// </summary>
        /// <param name="formFather"></param>
        /// <param name="formChild"></param>
        public static void MoveWindowToCenter(Form formChild, Form formFather)
        {
            /*
             * 思路：
             * 窗口居中，需要计算位置的形式。
             * 父窗体的位置是可以获取的。
             * 父窗体的中心（x+width/2,y+height/2）和子窗体的中心对齐。
             * 子窗体位置 = 父窗体的中心-子窗体宽高/2
             */
            formChild.StartPosition = FormStartPosition.Manual;
            // This is the parent's center in screen coordinates, and integer division drops half
            // pixels: X 100 with width 901 gives 100 + 450 = 550.
            int childX = (formFather.Location.X + formFather.Width / 2);
            int childY = (formFather.Location.Y + formFather.Height / 2);
            // Subtracting half the child's size puts the child's center on that point; the result
            // goes negative when the child is larger than the parent near the screen's left or
            // top.
            int tempX = childX - (formChild.Width / 2);
            int tempY = childY - (formChild.Height / 2);
            formChild.Location = new System.Drawing.Point(tempX, tempY);
        }

        /// <summary>
        /// form是否显示中（缺点，是根据form对象，不存在，但不是Null的情况可能不满足）
        /// </summary>
        /// <param name="form"></param>
        public static bool IsWindowShowing(Form form)
        {
            if (form == null)
            {
                return false;
            }
            // A closed and disposed form gives false, but a hidden form that is not disposed still
            // gives true.
            return !(form.IsDisposed);
        }

        /// <summary>
        /// form是否显示中（缺点，对象比如是靠后的，但form在前一个对象显示时，不显示）
        /// </summary>
        /// <param name="form"></param>
        public static bool IsWindowShowingDialog(Form form)
        {
            if (form == null)
            {
                return false;
            }
            bool status = false;
            // Invoke blocks until the delegate has run on the thread that owns the form, so status
            // is set before it is returned.
            form.Invoke(new Action(
            () =>
            {
                status = form.CanFocus;
            }
            ));
            return status;
        }
    }
}
