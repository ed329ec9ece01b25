/*
 * Adds an extension that turns one piece of a LinkLabel's text into a clickable link carrying any
 * object.
 */
using System;
using System.Windows.Forms;

namespace Tool
{
    public static class Extension
    {
        ///<summary>给LinkLabel的链接区域绑定指定对象(用于实现一个LinkLabel中插入多个Link)
        ///使用前确保一个LinkLabel的Link区域与content唯一
        ///</summary>
        ///<param name="linkLabel">目标LinkLabel</param>
        ///<param name="content">目标Link包含的字符串</param>
        ///<param name="data">目标Link内存储的对象</param>
        /// 
        public static void SetLink(this LinkLabel linkLabel,string content, Object data)
        {
            //在LinkLabel中添加链接区域
            if (linkLabel.Text.IndexOf(content) != -1)
            {
                // Only the first occurrence of content is linked. The link spans content's length
                // and stores data on the new Link.
                int a = linkLabel.Text.IndexOf(content);
                int b = content.Length;
                linkLabel.Links.Add(a, b, data);
            }
        }

    }
}
