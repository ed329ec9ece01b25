using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Linq;

namespace Tool
{
    public static class BitmapHelper
    {
        /// <summary>
        /// The format of the images handed to carving: RGB565 on Windows. Mono's libgdiplus can
        /// neither lock nor draw on Format16bppRgb565 bitmaps, so off Windows they are 24-bit RGB.
        /// </summary>
#if WINDOWS
        public const PixelFormat Rgb565 = PixelFormat.Format16bppRgb565;
#else
        public const PixelFormat Rgb565 = PixelFormat.Format24bppRgb;
#endif
        //静态成员：判断字符串占用空间大小
        private static Bitmap bitmapForGraphics;
        /// <summary>
        /// Shared by all callers without locking. GDI+ Graphics is not thread-safe, so
        /// GenerateImageFromString must not run concurrently.
        /// </summary>
        private static Graphics graphicsStatic;
        /// <summary>
        /// 打开图片并复制后释放掉，不占用文件
        /// </summary>
        /// <returns></returns>
        public static Bitmap LoadBitmapFromFile(string fileName)
        {
            // Copying into a new Bitmap and then disposing the original releases the lock GDI+
            // keeps on the source file.
            var bitmap = new Bitmap(fileName);
            var result = new Bitmap(bitmap);
            bitmap.Dispose();
            return result;
        }
        public static Bitmap CreatBlankBitmap(int w, int h, PixelFormat pixelFormat)
        {
            Bitmap bitmap = new Bitmap(w, h, pixelFormat);
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite, pixelFormat);
            unsafe
            {
                int i = 0;
                // Fills the buffer as 32-bit words: Stride*Height/4 words cover every row, padding
                // included, because Stride is a multiple of 4. Every bit is set to 1, which is
                // white in 16-, 24- and 32-bit formats.
                int len = bitmapData.Stride * bitmapData.Height / 4;
                uint* ptr = (uint*)bitmapData.Scan0;
                for (; i < len; i++)
                {
                    ptr[i] = 0xffffffff;
                }
            }
            bitmap.UnlockBits(bitmapData);

            return bitmap;
        }
        /// <summary>
        /// 缩放图像
        /// </summary>
        public static Bitmap CreatBitmapWithBitmap(Bitmap source, float zoom = 1, PixelFormat pixelFormat = Rgb565)
        {
            // The size is truncated, so a zoom below 1 can produce a zero width or height, and the
            // Bitmap constructor throws.
            Bitmap bitmap = CreatBlankBitmap((int)(source.Width * zoom), (int)(source.Height * zoom), pixelFormat);
            Graphics g = Graphics.FromImage(bitmap);
            g.DrawImage(source, 0, 0, bitmap.Width, bitmap.Height);
            g.Dispose();
            return bitmap;

        }
        /// <summary>
        /// 判断Bitmap是否存在
        /// </summary>
        public static bool IsBitmapAvaiable(Bitmap bitmap)
        {
            if (bitmap == null)
                return false;
            if (bitmap.PixelFormat == PixelFormat.Undefined)
                return false;
            return true;
        }
        /// <summary>
        /// 判断Bitmap是否为空白图像（全白）
        /// </summary>

        public static bool IsBlankImage(Bitmap bitmap)
        {
            int w = bitmap.Width;
            int h = bitmap.Height;
            BitmapData imgData = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            unsafe
            {
                // Compares the pixel bytes of each row, not the row padding, which GDI+ need not
                // keep (libgdiplus does not).
                int rowBytes = w * Image.GetPixelFormatSize(bitmap.PixelFormat) / 8;
                byte* ptr = (byte*)imgData.Scan0;
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < rowBytes; x++)
                    {
                        if (ptr[y * imgData.Stride + x] != 0xff)
                        {
                            bitmap.UnlockBits(imgData);
                            return false;
                        }
                    }
                }
            }
            bitmap.UnlockBits(imgData);
            return true;
        }
        /// <summary>
        /// 判断是否为二值化图像（只有黑色和白色）
        /// </summary>
        public static bool IsBinaryImage(byte[,] data)
        {
            int w = data.GetLength(0);
            int h = data.GetLength(1);

            ulong areaInspect = 0;
            uint[] grayArray = new uint[256];

            // Samples every 5th pixel in each direction and skips the last row and column. An
            // image 1 pixel wide or high samples nothing, gives 0/0 = NaN, and returns false.
            for (int y = 0; y < h - 1; y += 5)
            {
                for (int x = 0; x < w - 1; x += 5)
                {
                    areaInspect++;
                    grayArray[data[x, y]]++;
                }
            }

            ulong grayOutOf10 = 0;

            // Counts samples within 10 levels of pure black (0-9) or pure white (246-255). If more
            // than 80% of samples fall there, the image is treated as binary.
            for (int i = 0; i < 10; i++)
                grayOutOf10 += (grayArray[i] + grayArray[255 - i]);

            return ((double)grayOutOf10 / areaInspect > 0.8) ? true : false;

        }
        ///<summary>
        ///图像灰度转换
        ///</summary>
        ///<param name="bitmap">原图像</param>
        ///<returns>灰度化后图像</returns>
        public static unsafe byte[,] CreatImageGrayData(Bitmap bitmap, Size limit)
        {
            Bitmap source;
            int w;
            int h;
            byte[,] data;

            if (limit == Size.Empty)
            {
                source = bitmap;
                w = bitmap.Width;
                h = bitmap.Height;
            }
            else
            {
                // Fits the image inside limit while keeping its aspect ratio, and never enlarges
                // it (zoom is at most 1).
                float zoom = Math.Min(limit.Width / (float)bitmap.Width, limit.Height / (float)bitmap.Height);
                zoom = Math.Min(zoom, 1);

                source = CreatBitmapWithBitmap(bitmap, zoom, PixelFormat.Format24bppRgb);
                w = source.Width;
                h = source.Height;

            }
            data = new byte[w, h];
            BitmapData sourceData = source.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            byte* ptr = (byte*)sourceData.Scan0;
            for (int i = 0; i < h; i++)
            {
                for (int j = 0; j < w; j++)
                {
                    // Byte 0 of a 24bpp pixel is blue, so the weights work out as 0.11B + 0.59G +
                    // 0.30R, with +50 rounding before dividing by 100. For example B=0, G=255, R=0
                    // gives (15045+50)/100 = 150.
                    int blue = ptr[i * sourceData.Stride + j * 3] * 11;
                    int green = ptr[i * sourceData.Stride + j * 3 + 1] * 59;
                    // The array is indexed [x, y], unlike the row-by-row loop order.
                    data[j, i] = (byte)(((ptr[i * sourceData.Stride + j * 3 + 2] * 30) + green + blue + 50) / 100);
                }
            }
            source.UnlockBits(sourceData);
            if (limit != Size.Empty)
            {
                // Only the scaled copy made here is disposed; the caller's bitmap is left alone.
                source.Dispose();
            }
            return data;
        }

        /// <summary>
        /// 高斯模糊,20191127
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static short[,] CreateGossBypassData(byte[,] data)
        {
            int w = data.GetLength(0);
            int h = data.GetLength(1);

            short[,] resultData = new short[w, h];
            // Array.Copy copies the border pixels, widening byte to short, so edges keep their
            // original values. The loop below rewrites only the interior.
            Array.Copy(data, resultData, data.Length);

            for (int y = 1; y < h - 1; y++)
            {
                for (int x = 1; x < w - 1; x++)
                {
                    // 3x3 kernel with weights 1-2-1 / 2-4-2 / 1-2-1, which sum to 16. Dividing by
                    // 16 keeps the result in 0..255.
                    int avg = 0;
                    avg += data[x - 1, y - 1];
                    avg += data[x - 1, y] * 2;
                    avg += data[x - 1, y + 1];
                    avg += data[x, y - 1] * 2;
                    avg += data[x, y] * 4;
                    avg += data[x, y + 1] * 2;
                    avg += data[x + 1, y - 1];
                    avg += data[x + 1, y] * 2;
                    avg += data[x + 1, y + 1];
                    avg /= 16;
                    resultData[x, y] = (byte)avg;
                }
            }
            return resultData;
        }

        public static unsafe Bitmap CreatBinaryImage(byte[,] data,int para)
        {
            int w = data.GetLength(0);
            int h = data.GetLength(1);
            // A new 8bpp indexed bitmap starts all zeros, so every pixel not set below stays index
            // 0. This relies on the default palette mapping 0 to black and 255 to white.
            Bitmap bitmap = new Bitmap(w, h, PixelFormat.Format8bppIndexed);
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
            int stride = bitmapData.Stride;
            byte* ptr = (byte*)bitmapData.Scan0;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    //白色背景黑色文字
                    if (data[x,y] > para)
                        ptr[y * stride + x] = 0xff;
                }
            }
            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }
        public static unsafe Bitmap CreatDitherImage(byte[,] data, int para)
        {
            int w = data.GetLength(0);
            int h = data.GetLength(1);
            Bitmap bitmap = new Bitmap(w, h, PixelFormat.Format8bppIndexed);
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
            int stride = bitmapData.Stride;
            // Each pixel byte is used as a signed accumulator for carried-over error before it is
            // overwritten with its final value. -1 stored through sbyte is byte 0xFF, which is
            // white.
            sbyte* ptr = (sbyte*)bitmapData.Scan0;

            for (int y = 0; y < h - 1; y++)
            {
                for (int x = 0; x < w - 1; x++)
                {

                    int tmp_val = data[x, y] + para;
                    // For inputs above 255 the pixel is clamped to 255 and then the carried error
                    // is added.
                    tmp_val = tmp_val > 0xff ? ptr[y * stride + x] + 0xff : tmp_val + ptr[y * stride + x];
                    int tmp;
                    //白色背景黑色文字
                    if (tmp_val > 127)
                    {
                        ptr[y * stride + x] = -1;
                        // The error is spread 3/8 to the right, 3/8 below and 1/4 diagonally. The
                        // sbyte additions can wrap when the error is large.
                        tmp = tmp_val - 255;
                    }
                    else
                    {
                        ptr[y * stride + x] = 0;
                        tmp = tmp_val;
                    }
                    ptr[y * stride + (x + 1)] += (sbyte)(tmp * 3 / 8);
                    ptr[(y + 1) * stride + x] += (sbyte)(tmp * 3 / 8);
                    ptr[(y + 1) * stride + (x + 1)] += (sbyte)(tmp / 4);
                }
            }
            //最下行
            for (int x = 0; x < w; x++)
            {
                // The last row and column skip error spreading and are only thresholded at 127,
                // with the carried error included.
                ptr[(h - 1) * stride + x] = (data[x, h - 1] + para + ptr[(h - 1) * stride + x] > 127) ? (sbyte)-1 : (sbyte)0;
            }

            //最右列
            for (int y = 0; y < h; y++)
            {

                ptr[y * stride + (w - 1)] = (data[w - 1, y] + para + ptr[y * stride + (w - 1)] > 127) ? (sbyte)-1 : (sbyte)0;
            }

            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }

        public static unsafe Bitmap CreatEdgeeeImage(short[,] data, int para)
        {
            int w = data.GetLength(0);
            int h = data.GetLength(1);
            Bitmap bitmap = new Bitmap(w, h, PixelFormat.Format8bppIndexed);
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
            int stride = bitmapData.Stride;
            byte* ptr = (byte*)bitmapData.Scan0;

            for (int y = 0; y < h - 1; y++)
            {
                for (int x = 0; x < w - 1; x++)
                {
                    // Roberts cross gradient: the sum of the absolute differences along the two
                    // diagonals. When it exceeds para the pixel becomes black (an edge).
                    int a = data[x + 1, y + 1] - data[x, y];
                    int b = data[x, y + 1] - data[x + 1, y];
                    //白色背景黑色文字
                    if (Math.Abs(a) + Math.Abs(b) > para)
                    {
                        ptr[y * stride + x] = 0x00;
                    }
                    else
                    {
                        ptr[y * stride + x] = 0xff;
                    }
                }
            }
            //最下行置白
            for (int x = 0; x < w; x++)
            {
                // The last row and column have no neighbour to compare with, so they are forced to
                // white.
                ptr[(h - 1) * stride + x] = 0xff;
            }
            //最右列置白
            for (int y = 0; y < h; y++)
            {
                ptr[y * stride + (w - 1)] = 0xff;
            }

            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }

        /// <summary>
        /// 转二值化图像
        /// </summary>
        public static unsafe Bitmap ConventBitmapToBinary(Bitmap source, byte para, bool disposeSource = false)
        {
            // Locks the source as 24bpp whatever its actual format, so GDI+ converts it. Only byte
            // 0 (blue) is compared with para.
            BitmapData bitmapData = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            // The new bitmap starts all zero (black). Only pixels whose blue value is above para
            // are set to white.
            Bitmap bitmap = new Bitmap(source.Width, source.Height, PixelFormat.Format24bppRgb);
            BitmapData bitmapData1 = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            int w = source.Width;
            int h = source.Height;
            int stride0 = bitmapData.Stride;
            byte* point0 = (byte*)bitmapData.Scan0;
            byte* point1 = (byte*)bitmapData1.Scan0;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // stride0 is also used to index the destination; both are 24bpp bitmaps of the
                    // same width, so their strides are equal.
                    int index = y * stride0 + x * 3;
                    if (point0[index] > para)
                    {
                        point1[index] = 0xff; point1[index + 1] = 0xff; point1[index + 2] = 0xff;
                    }
                }
            }
            source.UnlockBits(bitmapData);
            bitmap.UnlockBits(bitmapData1);
            if (disposeSource)
                source.Dispose();

            return bitmap;
        }

        /// <summary>
        /// 根据字符串产生二值化图片，可用于汉字显示
        /// </summary>
        public static Bitmap GenerateImageFromString(string s, Font font)
        {
            if (bitmapForGraphics == null)
            {
                bitmapForGraphics = new Bitmap(1, 1);
                graphicsStatic = Graphics.FromImage(bitmapForGraphics);
            }
            SizeF sizeF = graphicsStatic.MeasureString(s, font);
            // The measured size is truncated to int, and an empty string can measure 0 wide, which
            // makes the Bitmap constructor throw.
            Bitmap bitmap = CreatBlankBitmap((int)sizeF.Width, (int)sizeF.Height, Rgb565);
            Graphics g = Graphics.FromImage(bitmap);

            g.DrawString(s, font, Brushes.Black, 0, 0);
            // 220 turns anti-aliased grey edges into black and keeps only near-white as
            // background. The source is disposed inside this call, so the Graphics g still points
            // at a disposed bitmap until the Dispose below.
            var b1 = ConventBitmapToBinary(bitmap, 220, true);

            g.Dispose();
            return b1;
        }
        /// <summary>
        /// 反色
        /// </summary>
        public static unsafe void ReverseBW(this Bitmap source)
        {
            int w = source.Width;
            int h = source.Height;
            // Inverts through a 24bpp lock. For other formats GDI+ converts the pixels and writes
            // them back when unlocked.
            BitmapData bitmapData = source.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            byte* ptr = (byte*)bitmapData.Scan0;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    ptr[y * bitmapData.Stride + x * 3] = (byte)(255 - ptr[y * bitmapData.Stride + x * 3]);
                    ptr[y * bitmapData.Stride + x * 3 + 1] = (byte)(255 - ptr[y * bitmapData.Stride + x * 3 + 1]);
                    ptr[y * bitmapData.Stride + x * 3 + 2] = (byte)(255 - ptr[y * bitmapData.Stride + x * 3 + 2]);
                }
            }
            source.UnlockBits(bitmapData);
        }

        /// <summary>
        /// 去除白边，缩放图像，可留白
        /// </summary>
        public static unsafe Bitmap RemoveWhiteEdge(Bitmap source, Size? sizeLimit = null, bool dispose = false, int leaveWhiteEdge = 0)
        {
            // A pixel counts as background when its green byte (offset 1) is above 225, so light
            // greys are trimmed as well.
            int threshold = 225;

            BitmapData bitmapData = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            Rectangle rectangle = new Rectangle(0, 0, 0, 0);
            int w = source.Width;
            int h = source.Height;
            int stride = bitmapData.Stride;
            int x = 0;
            int y = 0;
            float zoom;
            Bitmap bitmap;
            byte* ptr = (byte*)bitmapData.Scan0;

            //上
            while (ptr[y * stride + x * 3 + 1] > threshold)
            {
                x++;
                if (x > w - 1)
                {
                    x = 0;
                    y++;
                    if (y == source.Height)
                    {
                        break;
                    }
                }
            }
            // For an all-light image y is Height here, so later the Height or Width becomes 0 or
            // negative and the method returns null.
            rectangle.Y = y;
            //下
            x = source.Width - 1;
            y = source.Height - 1;
            // Scans backwards from the bottom-right; the row where it stops is the last dark row.
            while (ptr[y * stride + x * 3 + 1] > threshold)
            {
                x--;
                if (x < 0)
                {
                    x = w - 1;
                    y--;
                    if (y < 0)
                    {
                        y = 0;
                        break;
                    }
                }
            }
            rectangle.Height = y - rectangle.Y + 1;
            //左
            x = 0;
            y = 0;
            // Scans column by column to find the first dark column.
            while (ptr[y * stride + x * 3 + 1] > threshold)
            {
                y++;
                if (y > h - 1)
                {
                    y = 0;
                    x++;
                    if (x == source.Width)
                    {
                        break;
                    }
                }
            }
            rectangle.X = x;
            //右
            x = source.Width - 1;
            y = source.Height - 1;
            while (ptr[y * stride + x * 3 + 1] > threshold)
            {
                y--;
                if (y < 0)
                {
                    y = h - 1;
                    x--;
                    if (x < 0)
                    {
                        x = 0;
                        break;
                    }
                }
            }
            rectangle.Width = x - rectangle.X + 1;
            source.UnlockBits(bitmapData);
            if (rectangle.Width <= 0 || rectangle.Height <= 0)
            {
                if (dispose)
                    source.Dispose();
                return null;
            }
            // The crop is scaled to fit sizeLimit and never enlarged. leaveWhiteEdge adds that
            // many white pixels on each side, outside the scaled area.
            zoom = sizeLimit == null ? 1 : MathHelper.Min(sizeLimit.Value.Width / (float)rectangle.Width, sizeLimit.Value.Height / (float)rectangle.Height, 1f);
            bitmap = CreatBlankBitmap((int)(rectangle.Width * zoom) + leaveWhiteEdge * 2, (int)(rectangle.Height * zoom) + leaveWhiteEdge * 2, Rgb565);
            Graphics g = Graphics.FromImage(bitmap);
            g.DrawImage(
                source,
                new Rectangle(leaveWhiteEdge, leaveWhiteEdge, bitmap.Width - leaveWhiteEdge * 2, bitmap.Height - leaveWhiteEdge * 2),
                rectangle,
                GraphicsUnit.Pixel);

            g.Dispose();
            if (dispose)
                source.Dispose();

            return bitmap;

        }

        /// <summary>
        /// bitmap1C8数据转buffer
        /// </summary>
        public static unsafe byte[] CreatCarveDataFromBitmap(Bitmap bitmap)
        {
            // Each row is packed into whole bytes, rounding up: a width of 10 takes (10+7)/8 = 2
            // bytes per row.
            int length = (bitmap.Width + 7) / 8;
            byte[] data = new byte[length * bitmap.Height];

            int w = bitmap.Width;
            int h = bitmap.Height;
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, Rgb565);
            int bytesPerPixel = Image.GetPixelFormatSize(Rgb565) / 8;
            byte* ptr = (byte*)bitmapData.Scan0;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // Rows alternate direction (serpentine). Even rows go left to right with the
                    // MSB first; odd rows are stored mirrored from the end of the row with the LSB
                    // first, so the data can be consumed in a back-and-forth scan.
                    if (y % 2 == 0)
                    {
                        // Only the low byte of each pixel (blue) is tested; a 0 there marks a dark
                        // pixel to carve.
                        if (ptr[y * bitmapData.Stride + x * bytesPerPixel] == 0x00)
                            data[y * length + x / 8] |= (byte)(128 >> (x % 8));
                    }
                    else
                    {
                        if (ptr[y * bitmapData.Stride + x * bytesPerPixel] == 0x00)
                            data[(y + 1) * length - x / 8 - 1] |= (byte)(1 << (x % 8));
                    }
                }
            }
            bitmap.UnlockBits(bitmapData);
            return data;
        }
    }
}
