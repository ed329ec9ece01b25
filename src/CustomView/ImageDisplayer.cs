/*
 * Shows a bitmap inside a scaled frame that stands for a device area, with zooming, dragging and
 * click reporting. maxRect is the frame on screen (deviceSize times zoom), and minRect is the
 * image on screen, rebuilt from maxRect, offset and zoom. Every change to those three recomputes
 * minRect before painting. LoadImage sets the starting state, and the mouse handlers and
 * MoveLittle change it afterwards. SetMode switches flags that decide whether the wheel zooms,
 * whether dragging moves the frame or the image, what OnPaint overlays, and which events fire.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Tool;

namespace CustomView
{
    public class ImageDisplayer : System.Windows.Forms.Panel
    {
        /// <summary>
        /// Null matches no branch in SetMode, so selecting it leaves the previous flags and cursor
        /// unchanged.
        /// </summary>
        public enum Mode
        {
            Null,
            Normal,
            AnyPointMode,
            PreviewMode,
            SetSizeMode,
            EditMode,
        }

        /// <summary>
        /// When trigger is set, OnPaint covers the image from row progressPoint (device pixels)
        /// downward. LoadImage clears it and UpdateProgressPoint sets it.
        /// </summary>
        private (bool trigger, int progressPoint) dispProgress = (false, 0);

        /// <summary>
        /// Screen pixels per device pixel. The wheel keeps it between 0.05 and 1.
        /// </summary>
        public double zoom = 1;

        private Font font = new Font("Arial", 13);
        private StringFormat format = new StringFormat();
        /// <summary>
        /// Image top-left in device pixels, relative to the device area.
        /// </summary>
        public Point offset;
        public Rectangle maxRect;
        private Rectangle minRect;
        private int imageW;
        private int imageH;
        private bool mouseDown;
        private Point lastMouseDownPoint;
        /// <summary>
        /// Last clicked point in device pixels, drawn as a marker when drawLastClickPoint is set.
        /// </summary>
        private Point lastLocationPoint = new Point(-100, 100);
        public event Action<Point> OnAnyPointUpdate;
        public event Action<Rectangle> OnPreviewUpdate;
        public event Action<double> OnZoomChange;
        /// <summary>
        /// White at alpha 230, so the image stays faintly visible under the progress overlay.
        /// </summary>
        private readonly Brush brush = new SolidBrush(System.Drawing.Color.FromArgb(230, 255, 255, 255));
        public string DefaultString { get; set; }
        public Bitmap bitmap { get; private set; }

        /// <summary>
        /// Because the control is Opaque with UserPaint, Windows paints no background, so OnPaint
        /// clears the surface itself. The format centres text horizontally and places it above its
        /// anchor point.
        /// </summary>
        public ImageDisplayer()
        {
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.Opaque, true);
            this.BackColor = Color.White;
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Far;
        }

        /// <summary>
        /// Any value left null falls back to a default. The offset centres the image in the device
        /// area, the zoom fits 95% of the panel capped at 1.0 through MathHelper.Min, and the frame
        /// is centred in the panel.
        /// </summary>
        public void LoadImage(Bitmap bitmap, Size maxPixelSize, float mmPerPixel, Point? setOffset = null, double? setZoom = null, Point? setMaxRectLocation = null)
        {
            dispProgress.trigger = false;
            this.bitmap = bitmap;
            this.mmPerPixel = mmPerPixel;
            deviceSize = maxPixelSize;
            // With a null bitmap, imageW and imageH keep their previous values and minRect is
            // built from them.
            if (bitmap != null)
            {
                imageW = bitmap.Width;
                imageH = bitmap.Height;
            }

            if (setOffset.HasValue)
            {
                offset = setOffset.Value;
            }
            else
            {
                // Uses integer centring. For example, a 1000x800 device with a 400x200 image gives
                // an offset of (300,300). The offset goes negative when the image is larger than
                // the device.
                offset = new Point((maxPixelSize.Width - imageW) / 2, (maxPixelSize.Height - imageH) / 2);
            }

            if (setZoom.HasValue)
            {
                zoom = setZoom.Value;
            }
            else
            {
                zoom = MathHelper.Min(this.Width * 0.95 / maxPixelSize.Width, this.Height * 0.95 / maxPixelSize.Height, 1.0);
            }

            int w = (int)(maxPixelSize.Width * zoom);
            int h = (int)(maxPixelSize.Height * zoom);
            if (setMaxRectLocation.HasValue)
            {
                maxRect = new Rectangle(setMaxRectLocation.Value.X, setMaxRectLocation.Value.Y, w, h);
            }
            else
            {
                maxRect = new Rectangle((this.Width - w) / 2, (this.Height - h) / 2, w, h);
            }
            minRect = new Rectangle((int)(maxRect.X + offset.X * zoom), (int)(maxRect.Y + offset.Y * zoom), (int)(imageW * zoom), (int)(imageH * zoom));
            this.Invalidate();
        }
        /// <summary>
        /// Disposes the bitmap passed to LoadImage, so the caller must not use that instance
        /// afterwards.
        /// </summary>
        public void DisposeImage()
        {
            bitmap?.Dispose();
            bitmap = null;
            this.Invalidate();
        }
        /// <summary>
        /// Each wheel notch scales zoom by 1.1 or 0.9, clamped to 0.05..1, and moves the frame so
        /// the screen point under the cursor stays put.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!enZoom) return;
            double tempZoom = zoom * (e.Delta > 0 ? 1.1 : 0.9);
            if (tempZoom > 1) tempZoom = 1;
            if (tempZoom < 0.05) tempZoom = 0.05;
            double scale = tempZoom / zoom;
            // The frame edge moves away from the cursor by the zoom ratio. For example, with the
            // cursor at x 200, the frame at x 100 and a scale of 1.1, the new X is 200 - 100*1.1 =
            // 90.
            maxRect.X = (int)(e.Location.X - (e.Location.X - maxRect.X) * scale);
            maxRect.Y = (int)(e.Location.Y - (e.Location.Y - maxRect.Y) * scale);
            // Size is taken from deviceSize rather than by scaling the old width, so integer
            // truncation does not build up over repeated notches.
            maxRect.Width = (int)(deviceSize.Width * tempZoom);
            maxRect.Height = (int)(deviceSize.Height * tempZoom);

            // Uses tempZoom because zoom is only updated on the next line.
            minRect = new Rectangle((int)(maxRect.X + offset.X * tempZoom), (int)(maxRect.Y + offset.Y * tempZoom), (int)(imageW * tempZoom), (int)(imageH * tempZoom));
            zoom = tempZoom;
            // At a clamp limit the scale is 1, so no zoom event fires.
            if (scale != 1)
            {
                OnZoomChange?.Invoke(tempZoom);
            }

            this.Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                mouseDown = true;
                lastMouseDownPoint = e.Location;
                // Converts the click to device pixels. For example, a click at (150,110) with the
                // frame at (100,60) and zoom 0.5 gives (100,100). Clicks outside the frame keep
                // the previous point.
                if (trigAnyPointUpdateEvent)
                {
                    if (maxRect.Contains(e.Location))
                    {
                        lastLocationPoint = new Point((int)((e.X - maxRect.X) / zoom), (int)((e.Y - maxRect.Y) / zoom));
                        OnAnyPointUpdate?.Invoke(lastLocationPoint);
                    }

                    this.Invalidate();
                }
            }
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            mouseDown = false;
        }
        /// <summary>
        /// Deltas are measured from the previous move event, because lastMouseDownPoint is advanced
        /// at the end. Each event therefore applies only the new movement.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (mouseDown)
            {
                int X = e.X - lastMouseDownPoint.X;
                int Y = e.Y - lastMouseDownPoint.Y;

                // Moves the frame and the image together, clamped so at least 50 pixels of the
                // frame stay inside the panel on every side.
                if (enDragShow)
                {
                    if (maxRect.X + X > this.Width - 50) X = this.Width - 50 - maxRect.X;
                    if (maxRect.Right + X < 50) X = 50 - maxRect.X - maxRect.Width;
                    if (maxRect.Y + Y > this.Height - 50) Y = this.Height - 50 - maxRect.Y;
                    if (maxRect.Bottom + Y < 50) Y = 50 - maxRect.Y - maxRect.Height;

                    minRect.X += X;
                    minRect.Y += Y;

                    maxRect.X += X;
                    maxRect.Y += Y;
                }
                // Moves only the image within the frame, converting the screen delta to device
                // pixels. At zoom 0.5, a 3-pixel drag moves the image 6 device pixels.
                if (enDrawEdit)
                {
                    bool xOut = false;
                    bool yOut = false;

                    offset.X += (int)(X / zoom);
                    offset.Y += (int)(Y / zoom);

                    // Keeps the image inside the device area. The far-edge clamps set xOut and
                    // yOut.
                    if (offset.X <= 0) offset.X = 0;
                    if (offset.Y <= 0) offset.Y = 0;
                    if (offset.X + imageW >= deviceSize.Width)
                    {
                        offset.X = deviceSize.Width - imageW;
                        xOut = true;
                    }
                    if (offset.Y + imageH >= deviceSize.Height)
                    {
                        offset.Y = deviceSize.Height - imageH;
                        yOut = true;
                    }

                    minRect = new Rectangle((int)(maxRect.X + offset.X * zoom), (int)(maxRect.Y + offset.Y * zoom), (int)(imageW * zoom), (int)(imageH * zoom));

                    // At a far edge, snaps minRect flush with the frame so truncation does not
                    // leave a gap or overlap on screen.
                    if (xOut) minRect.X = maxRect.Right - minRect.Width;
                    if (yOut) minRect.Y = maxRect.Bottom - minRect.Height;

                    if (trigPreviewUpdateEvent)
                    {
                        // Reports the image placement in device pixels, not screen pixels.
                        OnPreviewUpdate?.Invoke(new Rectangle(offset.X, offset.Y, imageW, imageH));
                    }
                }
                if (enDragShow || enDrawEdit)
                {
                    this.Invalidate();
                }
                lastMouseDownPoint = e.Location;
            }
        }

        /// <summary>
        /// Paints in this order: image, progress overlay, frame and image outlines, millimetre
        /// labels, click marker. Each overlay depends on a mode flag.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            e.Graphics.Clear(System.Drawing.Color.White);

            // With no usable bitmap according to BitmapHelper.IsBitmapAvaiable, shows
            // DefaultString centred horizontally and just above the panel's middle.
            if (!BitmapHelper.IsBitmapAvaiable(bitmap))
            {
                g.DrawString(DefaultString, font, Brushes.LightGray, this.Width / 2, this.Height / 2, format);
                return;
            }

            g.DrawImage(bitmap, minRect);

            if (dispProgress.trigger)
            {
                // Converts the progress row to screen pixels. For example, row 100 at zoom 0.5
                // leaves the top 50 screen rows uncovered.
                int p = (int)(dispProgress.progressPoint * zoom);
                g.FillRectangle(brush, new Rectangle(minRect.X, minRect.Y + p, minRect.Width, minRect.Height - p));
            }

            if (drawRectangle)
            {
                // The outlines sit one pixel outside each rectangle so they do not cover image
                // pixels.
                g.DrawRectangle(Pens.Red, maxRect.X - 1, maxRect.Y - 1, maxRect.Width + 1, maxRect.Height + 1);
                g.DrawRectangle(Pens.Blue, minRect.X - 1, minRect.Y - 1, minRect.Width + 1, minRect.Height + 1);
            }

            if (drawMeasurement)
            {
                System.Drawing.Drawing2D.GraphicsState state = g.Save();
                // The width label sits centred above the image. For example, 400 pixels at 0.1 mm
                // per pixel reads "40.00mm".
                g.DrawString((imageW * mmPerPixel).ToString("0.00") + "mm", font, Brushes.Blue, minRect.X + minRect.Width / 2, minRect.Y, format);
                // After a 90-degree rotation, drawing at (y, -x) puts the height label along the
                // image's right edge, reading downward. Restore undoes the rotation for later
                // drawing.
                g.RotateTransform(90);
                g.DrawString((imageH * mmPerPixel).ToString("0.00") + "mm", font, Brushes.Blue, minRect.Y + minRect.Height / 2, -minRect.Right, format);
                g.Restore(state);
            }

            if (drawLastClickPoint)
            {
                // Maps the stored device point back to the screen through the current zoom and
                // frame, so the marker follows zooming and dragging.
                g.DrawRectangle(Pens.Red, new Rectangle((int)(lastLocationPoint.X * zoom) + maxRect.X, (int)(lastLocationPoint.Y * zoom) + maxRect.Y, 1, 1));
            }
        }
        /// <summary>
        /// Nudges the image and the last click point by the same device-pixel amount. The click
        /// point is clamped to 0..deviceSize inclusive and the image to the device area. Unlike
        /// dragging, this can raise both events, after requesting a repaint.
        /// </summary>
        public void MoveLittle(Point offsetValue)
        {
            offset.Offset(offsetValue);
            lastLocationPoint.Offset(offsetValue);
            if (lastLocationPoint.X < 0) lastLocationPoint.X = 0;
            if (lastLocationPoint.Y < 0) lastLocationPoint.Y = 0;
            if (lastLocationPoint.X > deviceSize.Width) lastLocationPoint.X = deviceSize.Width;
            if (lastLocationPoint.Y > deviceSize.Height) lastLocationPoint.Y = deviceSize.Height;

            if (offset.X < 0) offset.X = 0;
            if (offset.Y < 0) offset.Y = 0;
            if (offset.X + imageW > deviceSize.Width) offset.X = deviceSize.Width - imageW;
            if (offset.Y + imageH > deviceSize.Height) offset.Y = deviceSize.Height - imageH;
            minRect = new Rectangle((int)(maxRect.X + offset.X * zoom), (int)(maxRect.Y + offset.Y * zoom), (int)(imageW * zoom), (int)(imageH * zoom));

            this.Invalidate();
            if (trigAnyPointUpdateEvent)
            {
                OnAnyPointUpdate?.Invoke(lastLocationPoint);
            }
            if (trigPreviewUpdateEvent)
            {
                OnPreviewUpdate?.Invoke(new Rectangle(offset.X, offset.Y, imageW, imageH));
            }
        }
        /// <summary>
        /// Only the Y coordinate is used. The overlay stays on until the next LoadImage.
        /// </summary>
        public void UpdateProgressPoint(Point p)
        {
            dispProgress.trigger = true;
            dispProgress.progressPoint = p.Y;
            this.Invalidate();
        }

        private bool enZoom;
        private bool enDragShow;
        private bool enDrawEdit;
        private bool drawRectangle;
        private bool drawMeasurement;
        private bool drawLastClickPoint;
        private bool trigPreviewUpdateEvent;
        private bool trigAnyPointUpdateEvent;
        private Size deviceSize;
        private float mmPerPixel;
        private Mode _mode;
        /// <summary>
        /// Setting this property applies the mode. Calling SetMode directly changes the flags
        /// without updating this value.
        /// </summary>
        public Mode mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                SetMode(value);
            }
        }
        /// <summary>
        /// Each matching branch assigns all eight flags and the cursor. Until a mode is set, every
        /// flag is false, so nothing responds to the wheel or to dragging.
        /// </summary>
        public void SetMode(Mode mode)
        {
            if (mode == Mode.Normal)
            {
                enZoom = true;
                enDragShow = true;
                enDrawEdit = false;
                drawRectangle = true;
                drawMeasurement = true;
                drawLastClickPoint = false;
                trigPreviewUpdateEvent = false;
                trigAnyPointUpdateEvent = false;
                this.Cursor = Cursors.Default;
            }
            if (mode == Mode.AnyPointMode)
            {
                enZoom = true;
                enDragShow = false;
                enDrawEdit = false;
                drawRectangle = true;
                drawMeasurement = false;
                drawLastClickPoint = true;
                trigPreviewUpdateEvent = false;
                trigAnyPointUpdateEvent = true;
                this.Cursor = Cursors.Cross;
            }
            // Dragging moves the image inside a fixed frame and reports its placement. The wheel
            // does nothing in this mode.
            if (mode == Mode.PreviewMode)
            {
                enZoom = false;
                enDragShow = false;
                enDrawEdit = true;
                drawRectangle = true;
                drawMeasurement = false;
                drawLastClickPoint = false;
                trigPreviewUpdateEvent = true;
                trigAnyPointUpdateEvent = false;
                this.Cursor = Cursors.SizeAll;
            }
            if (mode == Mode.SetSizeMode)
            {
                enZoom = true;
                enDragShow = true;
                enDrawEdit = false;
                drawRectangle = true;
                drawMeasurement = true;
                drawLastClickPoint = false;
                trigPreviewUpdateEvent = false;
                trigAnyPointUpdateEvent = false;
                this.Cursor = Cursors.Default;
            }
            // Matches Normal, except that clicks inside the frame also raise OnAnyPointUpdate,
            // without drawing the marker.
            if (mode == Mode.EditMode)
            {
                enZoom = true;
                enDragShow = true;
                enDrawEdit = false;
                drawRectangle = true;
                drawMeasurement = true;
                drawLastClickPoint = false;
                trigPreviewUpdateEvent = false;
                trigAnyPointUpdateEvent = true;
                this.Cursor = Cursors.Default;
            }
        }
    }
}
