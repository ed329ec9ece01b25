/*
 * Tests the custom controls on a 900x700 host form that is shown for each test and disposed after
 * it. Every access to a control passes through Ui.Run. Mouse and paint events are raised by
 * calling the controls' protected On... handlers through reflection, so no real input or
 * window-system repaint is involved. The checks cover the image cutter's frame, the effect
 * chooser, the zoomable displayer, notices, the list dialog, the window helpers and small
 * controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CustomView;
using Tool;
using Xunit;

namespace FirmwareCenter.Tests
{
    /// <summary>The controls the engraving program places on its forms.</summary>
    public class ControlTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh host form.
        /// </summary>
        readonly Form form = Ui.Run(() => { var f = new Form { ClientSize = new Size(900, 700) }; f.Show(); return f; });

        /// <summary>
        /// Disposing the host also disposes every control placed on it.
        /// </summary>
        public void Dispose() => Ui.Run(() => form.Dispose());

        /// <summary>
        /// Sets the size before adding the control, then returns the control so a test can place it
        /// and keep it in one expression.
        /// </summary>
        T Place<T>(T control, int w, int h) where T : Control
        {
            Ui.Run(() => { control.Size = new Size(w, h); form.Controls.Add(control); });
            return control;
        }

        /// <summary>
        /// Calls the protected handler named by what, such as OnMouseMove, with a click count of 1
        /// and the given wheel delta.
        /// </summary>
        static void Mouse(Control c, string what, MouseButtons button, int x, int y, int delta = 0) =>
            Ui.Run(() => c.GetType().GetMethod(what, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(c, new object[] { new MouseEventArgs(button, 1, x, y, delta) }));

        /// <summary>
        /// Follows a real drag: hover at the start point, press, move, then release at the end
        /// point.
        /// </summary>
        static void Drag(Control c, int x0, int y0, int x1, int y1)
        {
            Mouse(c, "OnMouseMove", MouseButtons.None, x0, y0);
            Mouse(c, "OnMouseDown", MouseButtons.Left, x0, y0);
            Mouse(c, "OnMouseMove", MouseButtons.Left, x1, y1);
            Mouse(c, "OnMouseUp", MouseButtons.Left, x1, y1);
        }

        /// <summary>
        /// Renders OnPaint into a bitmap of the control's size so that colours can be checked pixel
        /// by pixel.
        /// </summary>
        static Bitmap Paint(Control c) => Ui.Run(() =>
        {
            var b = new Bitmap(c.Width, c.Height);
            using (var g = Graphics.FromImage(b))
                c.GetType().GetMethod("OnPaint", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(c, new object[] { new PaintEventArgs(g, new Rectangle(Point.Empty, c.Size)) });
            return b;
        });

        [Fact]
        public void CutterFramesTheImageAndCutsWhatIsFramed()
        {
            var cutter = Place(new ImageCutter(), 500, 400);
            // 1000x500 shown at 0.4 in (50, 100, 400, 200); a black block at 200..600 x 100..400.
            Ui.Run(() => cutter.LoadImage(BitmapTests.Drawing(1000, 500, new Rectangle(200, 100, 400, 300))));
            Rectangle Frame() => Ui.Run(() => Ui.Field<Rectangle>(cutter, "rectCutter"));
            // The image is shown at 50..450 x 100..300, and the frame starts just outside it, at
            // 38..463 x 88..313.
            Assert.Equal(new Rectangle(38, 88, 425, 225), Frame());

            Drag(cutter, 38, 200, 100, 200);                 // left edge
            // Only the left side moves; the right side stays at 463, so the width becomes 463 -
            // 100 = 363.
            Assert.Equal(new Rectangle(100, 88, 363, 225), Frame());
            Drag(cutter, 463, 313, 400, 280);                // bottom-right corner
            // The corner drag moves the right and bottom sides: 100 + 300 = 400 and 88 + 192 =
            // 280.
            Assert.Equal(new Rectangle(100, 88, 300, 192), Frame());
            Drag(cutter, 200, 150, 210, 160);                // the whole frame
            // A drag that starts inside the frame shifts it by (10,10) and keeps its size.
            Assert.Equal(new Rectangle(110, 98, 300, 192), Frame());
            Drag(cutter, 110, 200, 450, 200);                // left edge past the right one: turned back
            // The left edge dragged to 450 passes the right edge at 410, so the frame becomes
            // 410..450, width 40.
            Assert.Equal(new Rectangle(410, 98, 40, 192), Frame());

            Drag(cutter, 410, 200, 100, 200);
            Drag(cutter, 300, 98, 300, 140);                 // top edge down to the image's row 100
            var cut = Ui.Run(() => cutter.GetImage(new Size(100, 100), false));
            // The left edge is back at 100, and the top at 140 is image row (140 - 100) / 0.4 =
            // 100; the 400x300 block fitted into 100x100 keeps its 4:3 shape.
            Assert.Equal(new Size(100, 75), cut.Size);       // the black block, white edges removed, fitted
            // (50,37) is the middle of the cut, inside the block.
            Assert.Equal(0, cut.GetPixel(50, 37).R);

            Drag(cutter, 450, 290, 150, 170);
            Drag(cutter, 120, 150, 20, 10);                  // moved off the image
            // The frame is first cut down to 100..150 x 140..170, then moved by (-100,-140) to
            // 0..50 x 0..30, which lies outside the shown image.
            Assert.Null(Ui.Run(() => cutter.GetImage(new Size(100, 100), false)));

            // Shrunk to nothing, as in a minimized window, the frame still cuts the same; given a
            // size again, laid out again. Off any window, so no late answer of the window system
            // resizes it between the steps.
            var apart = Ui.Run(() => new ImageCutter { Size = new Size(500, 400) });
            Ui.Run(() => apart.LoadImage(BitmapTests.Drawing(1000, 500, new Rectangle(200, 100, 400, 300))));
            Ui.Run(() => apart.Height = 0);
            // At height 0 the cut is still 100x75, so it does not depend on the current layout.
            Assert.Equal(new Size(100, 75), Ui.Run(() => apart.GetImage(new Size(100, 100), false)).Size);
            Ui.Run(() => apart.Height = 300);
            // At height 300 the image sits at y 50, and the frame is laid out fresh with the same
            // 12-pixel margin around it.
            Assert.Equal(new Rectangle(38, 38, 425, 225), Ui.Run(() => Ui.Field<Rectangle>(apart, "rectCutter")));
        }

        [Fact]
        public void EffectDisplayerOffersThreeEffectsAtFullSize()
        {
            var shown = Place(new ImageEffectDisplayer(), 664, 300);
            var chosen = new List<Bitmap>();
            shown.OnImageChosen += chosen.Add;
            Mouse(shown, "OnMouseClick", MouseButtons.Left, 30, 30);   // nothing loaded yet
            Ui.Run(() => shown.LoadImage(BitmapTests.Gradient(300, 200)));
            var cells = Ui.Run(() => Ui.Field<Rectangle[]>(shown, "cells"));
            // The three cells across the 664-wide control start at x 16, 216 pixels apart.
            Assert.Equal(new[] { 16, 232, 448 }, cells.Select(c => c.X));
            foreach (var c in cells)
                Mouse(shown, "OnMouseClick", MouseButtons.Left, c.X + 10, c.Y + 10);
            Assert.Equal(3, chosen.Count);
            // Each chosen image keeps the source's 300x200 size and is in Rgb565.
            Assert.All(chosen, b => Assert.Equal((new Size(300, 200), BitmapHelper.Rgb565), (b.Size, b.PixelFormat)));
            // Threshold, edge and dither: three different images.
            Assert.Equal(3, chosen.Select(b => Enumerable.Range(0, 600).Count(i => b.GetPixel(i % 30 * 10, i / 30 * 10).R == 0)).Distinct().Count());

            var bw = Place(new ImageEffectDisplayer(), 664, 300);
            bw.OnImageChosen += chosen.Add;
            Ui.Run(() => bw.LoadImage(BitmapTests.Drawing(300, 200, new Rectangle(50, 50, 100, 100))));
            var tracks = Ui.Run(() => Ui.Field<TrackBar[]>(bw, "tracks"));
            // For a black-and-white source, track 0 is disabled and track 2 is hidden.
            Assert.Equal((false, false), Ui.Run(() => (tracks[0].Enabled, tracks[2].Visible)));
            Mouse(bw, "OnMouseClick", MouseButtons.Left, cells[2].X + 10, cells[2].Y + 10);
            Assert.Equal(3, chosen.Count);
            // Clicking the third cell adds no image, and that cell paints white.
            Assert.Equal(Color.White.ToArgb(), Paint(bw).GetPixel(cells[2].X + 5, cells[2].Y + 5).ToArgb());
        }

        [Fact]
        public void DisplayerPlacesZoomsAndDragsTheImage()
        {
            var d = Place(new ImageDisplayer(), 800, 600);
            var image = BitmapTests.Drawing(400, 300, new Rectangle(0, 0, 400, 300));
            Ui.Run(() => d.LoadImage(image, new Size(1600, 1200), 0.1f));
            // The 400x300 image sits on a 1600x1200 device; zoom 0.475 is 760/1600 = 570/1200, and
            // the device area is centred at (20,15).
            Assert.Equal((0.475, new Rectangle(20, 15, 760, 570), new Point(600, 450)), Ui.Run(() => (d.zoom, d.maxRect, d.offset)));

            var zooms = new List<double>();
            var previews = new List<Rectangle>();
            var points = new List<Point>();
            d.OnZoomChange += zooms.Add;
            d.OnPreviewUpdate += previews.Add;
            d.OnAnyPointUpdate += points.Add;

            Ui.Run(() => d.mode = ImageDisplayer.Mode.Normal);
            Mouse(d, "OnMouseWheel", MouseButtons.None, 400, 300, 120);
            // One wheel notch (delta 120) multiplies the zoom by 1.1 and raises OnZoomChange once.
            Assert.Equal(0.475 * 1.1, zooms.Single(), 6);
            // The device point under the cursor stays there.
            Assert.InRange((400 - Ui.Run(() => d.maxRect.X)) / d.zoom, 797, 803);
            Assert.InRange((300 - Ui.Run(() => d.maxRect.Y)) / d.zoom, 597, 603);

            Ui.Run(() => d.mode = ImageDisplayer.Mode.PreviewMode);
            Mouse(d, "OnMouseWheel", MouseButtons.None, 400, 300, 120);
            // In PreviewMode the wheel does not zoom, so the list still holds one value.
            Assert.Single(zooms);
            Ui.Run(() => d.LoadImage(image, new Size(1600, 1200), 0.1f, null, 0.5));
            Mouse(d, "OnMouseDown", MouseButtons.Left, 400, 300);
            Mouse(d, "OnMouseMove", MouseButtons.Left, 450, 320);
            // At zoom 0.5 a screen drag of (50,20) moves the preview by (100,40) device units from
            // (600,450).
            Assert.Equal(new Rectangle(700, 490, 400, 300), previews.Last());
            Mouse(d, "OnMouseMove", MouseButtons.Left, 2000, 2000);
            // A drag far past the device stops the 400x300 preview at 1600 - 400 and 1200 - 300.
            Assert.Equal(new Rectangle(1200, 900, 400, 300), previews.Last());
            Mouse(d, "OnMouseUp", MouseButtons.Left, 0, 0);

            Ui.Run(() => d.mode = ImageDisplayer.Mode.AnyPointMode);
            Ui.Run(() => d.LoadImage(image, new Size(1600, 1200), 0.1f, null, 0.5, new Point(0, 0)));
            Mouse(d, "OnMouseDown", MouseButtons.Left, 100, 50);
            // At zoom 0.5, the screen point (100,50) gives the device point (200,100).
            Assert.Equal(new Point(200, 100), points.Last());
            Ui.Run(() => d.MoveLittle(new Point(-500, 5000)));
            // MoveLittle keeps the point inside 0..1600 x 0..1200, giving (0,1200).
            Assert.Equal((new Point(0, 1200), new Point(100, 900)), (points.Last(), Ui.Run(() => d.offset)));

            // The veil covers the image below the progress row.
            Ui.Run(() => d.UpdateProgressPoint(new Point(0, 100)));
            var painted = Paint(d);
            // The image reads black just above the veil's edge and 230 just below it.
            Assert.Equal((0, 230), (painted.GetPixel(100, 450 + 40).R, (int)painted.GetPixel(100, 450 + 60).R));
        }

        [Fact]
        public void NoticesTablesAndWindowHelpers()
        {
            Ui.Run(() => Toast.Show(form, Toast.MsgType.Warning, "first", 0.2f));
            Ui.Run(() => Toast.Show(form, Toast.MsgType.Error, "second", 0.2f));
            // Both notices share one borderless topmost form, and its labels are static fields of
            // Toast.
            Form toast = Ui.OpenForms().Single(f => f.FormBorderStyle == FormBorderStyle.None && f.TopMost);
            var title = Ui.Field<Label>(typeof(Toast), "labelTitle");
            // Read right after the second Show, the first notice is still up: the Error notice
            // waits for its turn.
            Assert.Equal(("Warning", "first"), Ui.Run(() => (title.Text, Ui.Field<Label>(typeof(Toast), "labelMessage").Text)));
            Assert.True(Ui.WaitFor(() => title.Text == "Error"));
            Assert.True(Ui.WaitFor(() => !toast.Visible, 5000));
            // A notice whose caller is closed while it shows still ends, and the next one appears.
            var caller = Ui.Run(() => { var f = new Form(); f.Show(); return f; });
            Ui.Run(() => Toast.Show(caller, Toast.MsgType.Message, "gone", 0.2f));
            Ui.Run(() => caller.Dispose());
            Ui.Run(() => Toast.Show(form, Toast.MsgType.Warning, "next", 0.2f));
            Assert.True(Ui.WaitFor(() => Ui.Field<Label>(typeof(Toast), "labelMessage").Text == "next", 5000));
            Assert.True(Ui.WaitFor(() => !toast.Visible, 5000));

            var cells = new List<ListViewItem> { new ListViewItem(new[] { "COM3", "MASTER 2" }) };
            // ShowListView opens a modal dialog, so the call is posted, and the test waits for the
            // form to appear instead of blocking on it.
            Ui.Post(() => ViewHelper.ShowListView(form, "Devices", new List<Tuple<string, int>> { Tuple.Create("Port", 80), Tuple.Create("Model", 120) }, cells));
            Assert.True(Ui.WaitFor(() => Ui.OpenForms().Any(f => f.Text == "Information")));
            var table = Ui.OpenForms().Single(f => f.Text == "Information");
            Assert.True(Ui.Run(() => table.Modal));
            var list = Ui.Run(() => table.Controls.OfType<DoubleBufferListView>().Single());
            // The dialog has two columns of 80 and 120, one row, and a list sized 210x50.
            Assert.Equal((2, 1, new Size(210, 50)), Ui.Run(() => (list.Columns.Count, list.Items.Count, list.Size)));
            Ui.Run(() => table.Controls.OfType<Button>().Single().PerformClick());
            // The dialog's only button closes it and disposes it.
            Assert.True(Ui.WaitFor(() => table.IsDisposed));

            var child = Ui.Run(() => new Form { Size = new Size(540, 300) });
            Ui.Run(() => { form.Location = new Point(100, 50); WindowHelper.MoveWindowToCenter(child, form); });
            // With the host at (100,50), the 540x300 child is placed 270 left of and 150 above the
            // host's centre.
            Assert.Equal(new Point(100 + form.Width / 2 - 270, 50 + form.Height / 2 - 150), Ui.Run(() => child.Location));
            Assert.True(WindowHelper.IsWindowShowing(child));
            // The shown host can take focus; the call reads CanFocus through Invoke.
            Assert.True(WindowHelper.IsWindowShowingDialog(form));
            Ui.Run(() => child.Dispose());
            // Once disposed, the child no longer counts as showing, even though the reference is
            // not null.
            Assert.False(WindowHelper.IsWindowShowing(child));
            Assert.False(WindowHelper.IsWindowShowing(null));
        }

        [Fact]
        public void SmallControlsPaintAndBatchText()
        {
            var bar = Place(new CustomView.ProgressBar(), 300, 30);
            // A bar whose progress has never been set paints white.
            Assert.Equal(Color.White.ToArgb(), Paint(bar).GetPixel(10, 15).ToArgb());
            Ui.Run(() => bar.SetProgress(45));
            var painted = Paint(bar);
            // At 45 the green fill covers 45% of 300 = 135 pixels, so x 130 is green and x 140 is
            // still white.
            Assert.Equal((Color.FromArgb(6, 176, 37).ToArgb(), Color.White.ToArgb()), (painted.GetPixel(130, 3).ToArgb(), painted.GetPixel(140, 3).ToArgb()));
            Ui.Run(() => bar.ResetView());
            // ResetView sets progress back to -1.
            Assert.Equal(-1, bar.progress);

            var text = Place(new TextBoxPro(), 300, 100);
            int appends = 0;
            Ui.Run(() => text.TextChanged += (s, e) => appends++);
            Ui.Run(() => { text.AddText("a\r\n"); text.AddText("b\r\n"); });
            // AddText does not change Text at once; the two lines are held and appear later.
            Assert.Equal("", Ui.Run(() => text.Text));
            Assert.True(Ui.WaitFor(() => text.Text == "a\r\nb\r\n"));
            // Both lines arrive in a single TextChanged.
            Assert.Equal(1, appends);

            var panel = Place(new DisplayPanel(), 50, 50);
            var list = Place(new DoubleBufferListView(), 50, 50);
            // DisplayPanel has a white background, and the list view gets a handle once it is
            // placed on the shown form.
            Assert.True(Ui.Run(() => panel.BackColor == Color.White && list.IsHandleCreated));
        }
    }
}
