/*
 * Builds three effect previews of one image (threshold, edge, dither), each driven by a slider
 * along the bottom of its cell. LoadImage computes grey data at two sizes, fullData and a
 * thumbnail sized to the area above a slider, and also caches the thumbnail's Goss data for the
 * edge preview. Painting re-renders only the cells that meet the clip from the thumbnail data, and
 * moving a slider invalidates just its own cell. While the host form is resizing, cells show
 * placeholders; at ResizeEnd the thumbnails are rebuilt at the new cell size. Clicks rebuild the
 * chosen effect from fullData instead.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Tool;

namespace CustomView
{
    /// <summary>
    /// Panel showing three processed previews of one image side by side, each with its own slider:
    /// black-and-white threshold, edge and dither. Clicking a preview rebuilds that effect from the
    /// full-size data and raises OnImageChosen with a new BitmapHelper.Rgb565 bitmap the handler
    /// receives.
    /// </summary>
    public class ImageEffectDisplayer : System.Windows.Forms.Panel
    {
        private Font font = new Font("Arial", 13);
        private StringFormat format = new StringFormat();

        /// <summary>
        /// Set by LoadImage. When true, the threshold slider is disabled, the dither slider is
        /// hidden, and the dither cell shows a notice instead of a preview.
        /// </summary>
        private bool binaryImage;
        private bool resizing;
        private Bitmap bitmap;
        /// <summary>
        /// Grey data indexed as [x, y]. OnPaint reads dimension 0 as width and dimension 1 as
        /// height.
        /// </summary>
        private byte[,] fullData;
        private byte[,] thumbData;
        /// <summary>
        /// Cached so that moving the edge slider does not recompute this data on every paint.
        /// </summary>
        private short[,] thumbGoss;

        /// <summary>
        /// Entries share indices with tracks: 0 threshold, 1 edge, 2 dither.
        /// </summary>
        private Rectangle[] cells;
        private TrackBar[] tracks;


        public event Action<Bitmap> OnImageChosen;


        /// <summary>
        /// All sliders run 0..255, with ticks only at the ends. The edge and dither sliders are
        /// mirrored with RightToLeft, and they start at 30 and 0 while the threshold starts at 127.
        /// </summary>
        public ImageEffectDisplayer()
        {
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.Opaque, true);

            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Far;

            tracks = new TrackBar[3];
            tracks[0] = new TrackBar();
            tracks[0].Maximum = 255;
            tracks[0].TickFrequency = 255;
            tracks[0].RightToLeft = RightToLeft.No;
            tracks[0].Value = 127;
            tracks[1] = new TrackBar();
            tracks[1].Maximum = 255;
            tracks[1].TickFrequency = 255;
            tracks[1].RightToLeft = RightToLeft.Yes;
            tracks[1].Value = 30;
            tracks[2] = new TrackBar();
            tracks[2].Maximum = 255;
            tracks[2].TickFrequency = 255;
            tracks[2].RightToLeft = RightToLeft.Yes;
            tracks[2].Value = 0;

            this.Controls.Add(tracks[0]);
            this.Controls.Add(tracks[1]);
            this.Controls.Add(tracks[2]);

            tracks[0].Scroll += TrackScoll;
            tracks[1].Scroll += TrackScoll;
            tracks[2].Scroll += TrackScoll;
        }
        /// <summary>
        /// Invalidates only the matching cell. OnPaint skips cells outside the clip, so the other
        /// two previews are not recomputed.
        /// </summary>
        private void TrackScoll(object sender, EventArgs e)
        {
            TrackBar t = (TrackBar)sender;

            if (t == tracks[0])
            {
                this.Invalidate(cells[0]);
            }
            if (t == tracks[1])
            {
                this.Invalidate(cells[1]);
            }
            if (t == tracks[2])
            {
                this.Invalidate(cells[2]);
            }
        }
        /// <summary>
        /// The control must be hosted on a form when this is called, because the resize handlers
        /// attach to FindForm's result.
        /// </summary>
        public void LoadImage(Bitmap bitmap)
        {
            this.bitmap = bitmap;
            fullData = BitmapHelper.CreatImageGrayData(this.bitmap, Size.Empty);
            binaryImage = BitmapHelper.IsBinaryImage(fullData);

            if (binaryImage)
            {
                tracks[0].Enabled = false;
                tracks[2].Visible = false;
            }

            cells = CreatCells(this.Width, this.Height);
            // The thumbnail target is a cell's width by its height minus the slider height, so the
            // preview fits above the slider.
            thumbData = BitmapHelper.CreatImageGrayData(this.bitmap, new Size(cells[0].Width, cells[0].Height - tracks[0].Height));
            thumbGoss = BitmapHelper.CreateGossBypassData(thumbData);
            RefreshTrackBarLocationAndSize();

            Form f = this.FindForm();
            f.ResizeBegin += Form_ResizeBegin;
            f.ResizeEnd += Form_ResizeEnd;

            this.Invalidate();
        }

        /// <summary>
        /// Cells do not overlap, so one click raises at most one OnImageChosen. The intermediate
        /// effect bitmap is disposed after conversion, and the handler receives the converted copy.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (bitmap == null) return;

            if (cells[0].Contains(e.Location))
            {
                Bitmap bg = BitmapHelper.CreatBinaryImage(fullData, tracks[0].Value);
                Bitmap bg2 = BitmapHelper.CreatBitmapWithBitmap(bg, 1, BitmapHelper.Rgb565);
                bg?.Dispose();
                OnImageChosen?.Invoke(bg2);
            }
            if (cells[1].Contains(e.Location))
            {
                // Unlike the preview, this recomputes Goss data from fullData on every click
                // rather than using the thumbnail cache.
                Bitmap eg = BitmapHelper.CreatEdgeeeImage(BitmapHelper.CreateGossBypassData(fullData), tracks[1].Value);
                Bitmap eg2 = BitmapHelper.CreatBitmapWithBitmap(eg, 1, BitmapHelper.Rgb565);
                eg?.Dispose();
                OnImageChosen?.Invoke(eg2);
            }
            if (cells[2].Contains(e.Location) && !binaryImage)
            {
                Bitmap dg = BitmapHelper.CreatDitherImage(fullData, tracks[2].Value);
                Bitmap dg2 = BitmapHelper.CreatBitmapWithBitmap(dg, 1, BitmapHelper.Rgb565);
                dg?.Dispose();
                OnImageChosen?.Invoke(dg2);
            }
        }
        /// <summary>
        /// Each preview is centred in the area above its slider. For example, a 200-wide cell with
        /// a 180-wide thumbnail draws at cell.X + 10.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            Rectangle clip = e.ClipRectangle;
            g.Clear(Color.White);

            if (bitmap == null) return;
            if (resizing)
            {
                g.DrawString("loading...", font, Brushes.Blue, cells[0].X + cells[0].Width / 2, cells[0].Y + cells[0].Height / 2, format);
                g.DrawString("loading...", font, Brushes.Blue, cells[1].X + cells[1].Width / 2, cells[1].Y + cells[1].Height / 2, format);
                g.DrawString("loading...", font, Brushes.Blue, cells[2].X + cells[2].Width / 2, cells[2].Y + cells[2].Height / 2, format);
                g.DrawRectangles(Pens.Blue, cells);
                return;
            }

            if (cells[0].IntersectsWith(clip))
            {
                // For black-and-white input the threshold is applied to fullData, then scaled down
                // to the thumbnail's size by the width and height arguments.
                Bitmap bg = BitmapHelper.CreatBinaryImage(binaryImage ? fullData : thumbData, tracks[0].Value);
                g.DrawImage(bg,
                cells[0].X + (cells[0].Width - thumbData.GetLength(0)) / 2,
                cells[0].Y + (cells[0].Height - tracks[0].Height - thumbData.GetLength(1)) / 2,
                thumbData.GetLength(0),
                thumbData.GetLength(1));
                bg.Dispose();
                g.DrawRectangle(Pens.Blue, cells[0]);
            }
            if (cells[1].IntersectsWith(clip))
            {
                Bitmap eg = BitmapHelper.CreatEdgeeeImage(thumbGoss, tracks[1].Value);
                g.DrawImage(eg,
                cells[1].X + (cells[1].Width - thumbData.GetLength(0)) / 2,
                cells[1].Y + (cells[1].Height - tracks[0].Height - thumbData.GetLength(1)) / 2);
                eg.Dispose();
                g.DrawRectangle(Pens.Blue, cells[1]);
            }
            if (cells[2].IntersectsWith(clip))
            {
                if (binaryImage)
                {
                    g.DrawString("Not Available For\r\nBlack & White Image", font, Brushes.Blue, cells[2].X + cells[2].Width / 2, cells[2].Y + cells[2].Height / 2, format);
                }
                else
                {
                    Bitmap dg = BitmapHelper.CreatDitherImage(thumbData, tracks[2].Value);
                    g.DrawImage(dg,
                    cells[2].X + (cells[2].Width - thumbData.GetLength(0)) / 2,
                    cells[2].Y + (cells[2].Height - tracks[0].Height - thumbData.GetLength(1)) / 2);
                    dg.Dispose();
                }
                g.DrawRectangle(Pens.Blue, cells[2]);
            }
        }
        /// <summary>
        /// Makes OnPaint draw placeholders instead of rebuilding previews on every size step.
        /// </summary>
        private void Form_ResizeBegin(object sender, EventArgs e)
        {
            resizing = true;
        }
        /// <summary>
        /// Rebuilds the thumbnail and its Goss data for the cell size set by the last
        /// OnSizeChanged.
        /// </summary>
        private void Form_ResizeEnd(object sender, EventArgs e)
        {
            resizing = false;
            thumbData = BitmapHelper.CreatImageGrayData(bitmap, new Size(cells[0].Width, cells[0].Height - tracks[0].Height));
            thumbGoss = BitmapHelper.CreateGossBypassData(thumbData);
            this.Invalidate();
        }
        /// <summary>
        /// Cells and sliders move immediately, but the thumbnails keep their old size until
        /// Form_ResizeEnd.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            cells = CreatCells(this.Width, this.Height);
            RefreshTrackBarLocationAndSize();
            this.Invalidate();
        }
        /// <summary>
        /// Each slider sits at the bottom of its cell, one pixel in from the left and one pixel
        /// narrower, so the cell's left border stays visible.
        /// </summary>
        private void RefreshTrackBarLocationAndSize()
        {
            tracks[0].Location = new Point(cells[0].X + 1, cells[0].Bottom - tracks[0].Height);
            tracks[0].Width = cells[0].Width - 1;
            tracks[1].Location = new Point(cells[1].X + 1, cells[1].Bottom - tracks[1].Height);
            tracks[1].Width = cells[1].Width - 1;
            tracks[2].Location = new Point(cells[2].X + 1, cells[2].Bottom - tracks[2].Height);
            tracks[2].Width = cells[2].Width - 1;
        }
        /// <summary>
        /// Uses 16-pixel margins: four horizontal gaps total 64. For example, w = 664 and h = 300
        /// give cells 200 wide and 268 high at x = 16, 232 and 448.
        /// </summary>
        private Rectangle[] CreatCells(int w, int h)
        {
            Rectangle[] cs = new Rectangle[3];
            int cw = (w - 64) / 3;
            int ch = h - 32;
            cs[0] = new Rectangle(16, 16, cw, ch);
            cs[1] = new Rectangle(32 + cw, 16, cw, ch);
            cs[2] = new Rectangle(48 + cw * 2, 16, cw, ch);
            return cs;
        }
    }
}
