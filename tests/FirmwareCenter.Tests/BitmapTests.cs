/*
 * Tests the BitmapHelper image steps used for engraving. These are gray conversion with channel
 * weights and size fitting; threshold, blur, edge and dither effects; blank checks and white-edge
 * trimming; text rendering, black-white reversal and binarization; carve data packing; and loading
 * from a file. The builders Drawing and Gradient make 24-bit test images and are shared with
 * ControlTests.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Tool;
using Xunit;

namespace FirmwareCenter.Tests
{
    /// <summary>Bitmap processing for engraving.</summary>
    public class BitmapTests
    {
        /// <summary>
        /// Makes a white canvas with one black rectangle; Rectangle.Empty fills nothing, so the
        /// image stays all white.
        /// </summary>
        public static Bitmap Drawing(int w, int h, Rectangle black)
        {
            var b = new Bitmap(w, h, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(b))
            {
                g.Clear(Color.White);
                g.FillRectangle(Brushes.Black, black);
            }
            return b;
        }

        /// <summary>
        /// Red rises and blue falls across x while green stays 128, so no pixel is pure black or
        /// white; with w 200, x 100 gives (127, 128, 128).
        /// </summary>
        public static Bitmap Gradient(int w, int h)
        {
            var b = new Bitmap(w, h, PixelFormat.Format24bppRgb);
            for (int x = 0; x < w; x++)
                for (int y = 0; y < h; y++)
                    b.SetPixel(x, y, Color.FromArgb(x * 255 / w, 128, 255 - x * 255 / w));
            return b;
        }

        [Fact]
        public void GrayDataWeighsTheChannelsAndFitsTheLimit()
        {
            var b = new Bitmap(4, 2, PixelFormat.Format24bppRgb);
            b.SetPixel(0, 0, Color.FromArgb(0, 255, 0));
            b.SetPixel(1, 0, Color.FromArgb(255, 0, 0));
            b.SetPixel(2, 0, Color.FromArgb(0, 0, 255));
            b.SetPixel(3, 1, Color.White);
            var gray = BitmapHelper.CreatImageGrayData(b, Size.Empty);
            // Full green, red and blue come out 150, 77 and 28, which sum to 255 for white; the
            // pixel (0,1) was never set and reads 0.
            Assert.Equal((150, 77, 28, 255, 0), (gray[0, 0], gray[1, 0], gray[2, 0], gray[3, 1], gray[0, 1]));

            var fitted = BitmapHelper.CreatImageGrayData(Gradient(200, 100), new Size(50, 50));
            // A 200x100 image fitted into 50x50 keeps its 2:1 shape and becomes 50x25; the array
            // is indexed [x, y], so dimension 0 is the width.
            Assert.Equal((50, 25), (fitted.GetLength(0), fitted.GetLength(1)));
            // A limit larger than the image leaves the width at 20, so fitting only shrinks; only
            // the width is checked here.
            Assert.Equal((20, 10), (BitmapHelper.CreatImageGrayData(Gradient(20, 10), new Size(500, 500)).GetLength(0), 10));
        }

        [Fact]
        public void EffectsThresholdEdgeDitherAndBlur()
        {
            var drawing = BitmapHelper.CreatImageGrayData(Drawing(40, 40, new Rectangle(10, 10, 20, 20)), Size.Empty);
            Assert.True(BitmapHelper.IsBinaryImage(drawing));
            Assert.False(BitmapHelper.IsBinaryImage(BitmapHelper.CreatImageGrayData(Gradient(40, 40), Size.Empty)));

            var binary = BitmapHelper.CreatBinaryImage(drawing, 127);
            // With threshold 127 the white margin stays 255 and the square covering 10..29 gives
            // 0.
            Assert.Equal((255, 0), (binary.GetPixel(2, 2).R, binary.GetPixel(20, 20).R));

            var blur = BitmapHelper.CreateGossBypassData(drawing);
            // Blur leaves flat areas as they were and smears the square's left edge: column 9 just
            // outside reads 191 (about three quarters white), and column 10 just inside reads 63.
            Assert.Equal((255, 0, 191, 63), (blur[0, 0], blur[20, 20], blur[9, 20], blur[10, 20]));
            var edge = BitmapHelper.CreatEdgeeeImage(blur, 30);
            // With threshold 30 the edge image marks the blurred boundary at column 9 black and
            // leaves the square's interior and the far corner white.
            Assert.Equal((0, 255, 255), (edge.GetPixel(9, 20).R, edge.GetPixel(20, 20).R, edge.GetPixel(39, 39).R));

            // Mid grey dithers to about half black, half white.
            var grey = new byte[20, 20];
            for (int x = 0; x < 20; x++)
                for (int y = 0; y < 20; y++)
                    grey[x, y] = 128;
            var dither = BitmapHelper.CreatDitherImage(grey, 0);
            int white = Enumerable.Range(0, 400).Count(i => dither.GetPixel(i % 20, i / 20).R == 255);
            // The range accepts any pattern that is roughly half white over the 400 pixels.
            Assert.InRange(white, 150, 250);
            // With 200 as the second argument, all 400 mid-grey pixels come out white.
            Assert.Equal(400, Enumerable.Range(0, 400).Count(i => BitmapHelper.CreatDitherImage(grey, 200).GetPixel(i % 20, i / 20).R == 255));
        }

        [Fact]
        public void BlankAndWhiteEdges()
        {
            // A new blank Rgb565 bitmap counts as blank, while a single 2x2 black spot makes a
            // 32x20 drawing count as not blank.
            Assert.True(BitmapHelper.IsBlankImage(BitmapHelper.CreatBlankBitmap(30, 20, BitmapHelper.Rgb565)));
            Assert.False(BitmapHelper.IsBlankImage(Drawing(32, 20, new Rectangle(5, 5, 2, 2))));
            // A bitmap with no black pixel still counts as available; only null does not.
            Assert.True(BitmapHelper.IsBitmapAvaiable(Drawing(2, 2, Rectangle.Empty)));
            Assert.False(BitmapHelper.IsBitmapAvaiable(null));

            var trimmed = BitmapHelper.RemoveWhiteEdge(Drawing(100, 80, new Rectangle(20, 10, 40, 30)));
            Assert.Equal(new Size(40, 30), trimmed.Size);
            Assert.Equal(BitmapHelper.Rgb565, trimmed.PixelFormat);
            var limited = BitmapHelper.RemoveWhiteEdge(Drawing(100, 80, new Rectangle(20, 10, 40, 30)), new Size(20, 20), false, 3);
            // With a 20x20 limit, the 40x30 content is fitted to 20x15, and a 3-pixel margin on
            // every side adds 6 to each dimension; the margin pixel (1,1) is white and (10,10)
            // inside the content is black.
            Assert.Equal(new Size(20 + 6, 15 + 6), limited.Size);
            Assert.Equal((255, 0), (limited.GetPixel(1, 1).R, limited.GetPixel(10, 10).R));
            // An all-white image leaves nothing to keep, so trimming returns null.
            Assert.Null(BitmapHelper.RemoveWhiteEdge(Drawing(50, 50, Rectangle.Empty)));
        }

        [Fact]
        public void TextReverseBinaryAndCarveData()
        {
            var text = BitmapHelper.GenerateImageFromString("BRALADEX", new Font("Arial", 20));
            Assert.True(text.Width > 60 && text.Height > 15);
            var gray = BitmapHelper.CreatImageGrayData(text, Size.Empty);
            Assert.True(BitmapHelper.IsBinaryImage(gray));
            Assert.Contains((byte)0, gray.Cast<byte>());

            var b = Drawing(4, 2, new Rectangle(0, 0, 1, 1));
            // ReverseBW swaps the colours in place: the black pixel (0,0) turns white and the
            // white pixel (3,1) turns black.
            b.ReverseBW();
            Assert.Equal((255, 0), (b.GetPixel(0, 0).R, b.GetPixel(3, 1).R));

            var colour = new Bitmap(2, 1, PixelFormat.Format24bppRgb);
            colour.SetPixel(0, 0, Color.FromArgb(255, 255, 100));
            colour.SetPixel(1, 0, Color.FromArgb(0, 0, 101));
            var bin = BitmapHelper.ConventBitmapToBinary(colour, 100);
            // With threshold 100, the pixel (255,255,100) is expected black and (0,0,101) white.
            Assert.Equal((Color.FromArgb(0, 0, 0).ToArgb(), Color.White.ToArgb()), (bin.GetPixel(0, 0).ToArgb(), bin.GetPixel(1, 0).ToArgb()));

            // 10 wide: 2 bytes a row; even rows left to right from the top bit, odd rows mirrored.
            var carve = BitmapHelper.CreatCarveDataFromBitmap(BitmapHelper.CreatBitmapWithBitmap(Drawing(10, 2, new Rectangle(0, 0, 2, 2))));
            // Columns 0-1 are black. Row 0 packs them into the top bits of its first byte, giving
            // 0xC0 0x00; row 1 is mirrored, so they land in the low bits of its second byte,
            // giving 0x00 0x03.
            Assert.Equal(new byte[] { 0xC0, 0x00, 0x00, 0x03 }, carve);
            carve = BitmapHelper.CreatCarveDataFromBitmap(BitmapHelper.CreatBitmapWithBitmap(Drawing(10, 2, new Rectangle(8, 0, 2, 2))));
            // Columns 8-9 give 0xC0 in the second byte of row 0; mirrored, row 1 puts them in the
            // low bits of its first byte, 0x03.
            Assert.Equal(new byte[] { 0x00, 0xC0, 0x03, 0x00 }, carve);
        }

        [Fact]
        public void LoadingLeavesTheFileFree()
        {
            Ui.NewWorkDir();
            Drawing(8, 6, new Rectangle(1, 1, 2, 2)).Save("a.png", ImageFormat.Png);
            var loaded = BitmapHelper.LoadBitmapFromFile("a.png");
            Assert.Equal(new Size(8, 6), loaded.Size);
            File.Delete("a.png");
            // The file is deleted before the pixel is read, so the loaded bitmap must not keep the
            // file open or depend on it.
            Assert.Equal(0, loaded.GetPixel(1, 1).R);
        }
    }
}
