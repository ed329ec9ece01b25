/*
 * Shows queued pop-up notices one at a time in a single borderless, top-most window. Show appends
 * a (caller form, type, message, seconds) entry and calls Next, which returns while a notice is
 * visible. Otherwise Next builds the window once, fills it from the head of the queue, places it
 * 100 px below the caller's centre and starts a background task. That task slides the window up,
 * waits, fades it out, and then on the UI thread hides it, drops the head entry and calls Next for
 * any remaining entries.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System;


namespace CustomView{
    class Toast{
        public enum MsgType{ Message, Warning, Error }
        /// <summary>
        /// Queue of pending notices; index 0 is the one on screen, and it is removed only when its
        /// animation ends.
        /// </summary>
        static List<Tuple<Form,MsgType,string,float>> list = new List<Tuple<Form, MsgType, string,float>>();

        /// <summary>
        /// The duration is in seconds, so the default of 1 holds the notice for 1000 ms between the
        /// slide and the fade.
        /// </summary>
        public static void Show(Form context, MsgType type, string message ,float duration = 1){
            list.Add(new Tuple<Form, MsgType, string, float>(context, type, message, duration));
            Next();
        }

        static Form form;
        static Label labelTitle;
        static Label labelMessage;
        static Task dispTask;

        static void Next(){
            // A visible window means a notice is still running; its task calls Next again when it
            // finishes, so the new entry simply waits.
            if(form != null && form.Visible)return;

            // The window and labels are built on first use and reused; the labels auto-size, so
            // their widths are known as soon as text is set.
            if(form == null){
                form = new Form();
                labelTitle = new Label();
                labelMessage = new Label();

                form.AutoScaleMode = AutoScaleMode.None;
                form.StartPosition = FormStartPosition.Manual;
                form.TopMost = true;
                form.ControlBox = false;
                form.ShowInTaskbar = false;
                form.FormBorderStyle = FormBorderStyle.None;
                form.Controls.Add(labelMessage);
                form.Controls.Add(labelTitle);


                labelTitle.AutoSize = true;
                labelTitle.TextAlign = ContentAlignment.MiddleCenter;
                labelTitle.Font = new Font("Arial", 15, FontStyle.Bold, GraphicsUnit.Point, 0);
                labelMessage.AutoSize = true;
                labelMessage.TextAlign = ContentAlignment.MiddleCenter;
                labelMessage.Font = new Font("Arial", 9, FontStyle.Regular, GraphicsUnit.Point, 0);
            }

            form.ClientSize = new Size(220, 220);
            form.BackColor = Color.AliceBlue;
            if(list[0].Item2==MsgType.Message){
                labelTitle.Text = "Message";
                labelTitle.ForeColor = Color.FromArgb(28, 143, 253);
            }
            if(list[0].Item2 == MsgType.Warning){
                labelTitle.Text = "Warning";
                labelTitle.ForeColor = Color.FromArgb(254, 212, 42);
            }
            if(list[0].Item2 == MsgType.Error){
                labelTitle.Text = "Error";
                labelTitle.ForeColor = Color.Red;
            }
            // Both labels are centred using their auto-sized widths, and the window height then
            // follows the message label's bottom plus 16 px.
            labelTitle.Location = new Point((form.Width - labelTitle.Width)/2, 8);
            labelMessage.Text = list[0].Item3;
            labelMessage.Location = new Point((form.Width - labelMessage.Width)/2, labelTitle.Bottom+10);
            form.Height = labelMessage.Bottom+16;

            // Centre of the caller form in screen coordinates; the window starts 100 px lower, and
            // the slide moves it up toward this point.
            var X = list[0].Item1.Location.X+list[0].Item1.Width/2-form.Width/2;
            var Y = list[0].Item1.Location.Y+list[0].Item1.Height/2-form.Height/2;

            form.Location = new Point(X, Y+100);

            GraphicsPath roundPath = new GraphicsPath();//建立构造Region需要的GraphicsPath
            Rectangle rect = new Rectangle(0, 0, form.Width, form.Height);//窗口的大小范围矩形
            int d = 20;//椭圆的直径
            Rectangle a = new Rectangle(rect.Location, new Size(d, d));//椭圆矩形
            roundPath.AddArc(a, 180, 90);//左上角绘制180至270度的曲线
            a.X = rect.Right - d;//设定坐标至右上角
            roundPath.AddArc(a, 270, 90);//右上角绘制270至360度的曲线
            a.Y = rect.Bottom - d;//设定坐标至右下角
            roundPath.AddArc(a, 0, 90);//右下角绘制0至90度的曲线
            a.X = rect.Left;//设定坐标至左下角
            roundPath.AddArc(a, 90, 90);//左下角绘制90至180度的曲线
            roundPath.CloseFigure();//闭合曲线

            // The old region is replaced each time because the window height depends on the
            // message text.
            form.Region?.Dispose();
            form.Region = new Region(roundPath);//创建圆角矩形窗口
            roundPath.Dispose();

            form.Show();
            form.Visible = true;
            form.Opacity = 1;
            // Focus is handed back to the caller form after Show.
            list[0].Item1.Focus();

            // The animation runs off the UI thread. Every change to the form is posted with
            // BeginInvoke on the notice's own form, which outlives the caller's.
            dispTask = new Task(()=>{
                {
                    // 34 steps of 3 px from offset 100 down to 1, each posted to the UI thread
                    // with a 1 ms pause, so the slide ends 1 px short of the target.
                    for(var i=0;i<=100;i+=3){//播放上浮动画
                        // Stops once the caller's handle is gone; the notice still ends below.
                        if(!list[0].Item1.IsHandleCreated)break;//如果发起召唤的窗口已经被释放则取消动画
                        var k=i;
                        var action=new Action(()=>{form.Location=new Point(X,Y+(100-k));});
                        form.BeginInvoke(action);
                        Thread.Sleep(1);
                    }
                }
                Thread.Sleep((int)(list[0].Item4*1000));

                {
                    // Opacity steps from 1.00 down to 0.01; the window is hidden only by the
                    // closing action below.
                    for(var i=100;i>0;i-=1){//播放淡出动画
                        if(!list[0].Item1.IsHandleCreated)break;
                        var k=i;
                        var action=new Action(()=>{form.Opacity=k/100.0f;});
                        form.BeginInvoke(action);
                        Thread.Sleep(1);//总延时100ms
                    }
                }

                {
                    // Hiding, dequeuing and starting the next notice all run on the UI thread,
                    // after the animation steps already posted.
                    var action=new Action(()=>{//终结
                        form.Visible = false;
                        list.RemoveAt(0);
                        if(list.Count!=0)Next();
                });
                    form.BeginInvoke(action);
                }
            }); 
            dispTask.Start();
        }
    }
}
