/*
 * A Panel that paints entirely in its paint handler with double buffering, so redraws skip the
 * separate background erase and avoid flicker; its background starts white.
 */
using System.Windows.Forms;

namespace CustomView
{
    /// <summary>
    /// 自定义Panel: 无闪烁重绘
    /// </summary>
    public class DisplayPanel : Panel
    {
        /// <summary>
        /// 无闪烁重绘
        /// </summary>
        public DisplayPanel()
        {
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true); // 禁止擦除背景
            this.SetStyle(ControlStyles.DoubleBuffer, true); // 双缓冲
            this.BackColor = System.Drawing.Color.White;
        }
    }
}
