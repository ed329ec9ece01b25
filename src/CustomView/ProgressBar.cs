/*
 * A white, bordered panel that fills a green bar in proportion to a 0 to 100 percentage and prints
 * the value near its centre, or a placeholder when the value is -1.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace CustomView{
    public class ProgressBar:Panel{
        public int progress = -1;
        Font font = new Font("Arial",10,FontStyle.Regular);
        SolidBrush greenBrush = new SolidBrush(Color.FromArgb(6,176,37));

        public ProgressBar(){
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.DoubleBuffer, true); // Double buffering can make drawing slighlty cleaner 

            Size = new Size(300,30);
            BackColor = Color.White;
            BorderStyle = BorderStyle.FixedSingle;
        }

        /// <summary>
        /// Repaints only when the value actually changes, so repeated calls with the same number
        /// trigger no redraw.
        /// </summary>
        public void SetProgress(int progress){
            if(this.progress != progress){
                this.progress = progress;
                Invalidate();
            }
        }
        public void ResetView(){
            progress = -1;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e){
            e.Graphics.Clear(Color.White); // Clears background, and helps cleanup some clowded ares
            // The multiplication comes before the division so small values still show: on a 300 px
            // bar, 1 gives a 3 px fill and 45 gives 135 px.
            e.Graphics.FillRectangle(greenBrush, new Rectangle(0,0,Width*progress/100,Height));

            string str = progress==-1?"~~~":progress.ToString()+"%";
            e.Graphics.DrawString(str,font,Brushes.Black,new Point(Width/2-10,Height/2-8));
        }
    }
}
