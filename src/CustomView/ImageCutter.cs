/*
 * A panel that shows a bitmap scaled to fit and lets the user drag a blue crop frame over it, then
 * returns the framed part at source resolution. LoadImage computes the scale and the displayed
 * image rectangle, pre-renders the background and places the frame just outside the image. OnPaint
 * draws that background and dims everything outside the frame. Mouse move hit-tests which edges
 * are under the pointer, mouse down snapshots the frame, move with the left button held resizes or
 * moves it, and mouse up normalizes negative sizes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CustomView{
    public class ImageCutter: Panel{
        readonly Brush brush = new SolidBrush(Color.FromArgb(128,Color.Black));

        /// <summary>
        /// Display pixels per source pixel, set by LoadImage and never above 1, so small images are
        /// not enlarged.
        /// </summary>
        double zoom;
        Bitmap bitmapBackground;
        Bitmap bitmapSource;

        Rectangle rectContent; // 显示的原图图像起始位置
        Rectangle rectCutter; // Cutter的位置

        int dispW; // 显示区大小
        int dispH;
        int imgW; // 原图大小
        int imgH;

        /// <summary>
        /// Hit-test result from OnMouseMove: a mix of U, D, L and R for the edges near the pointer,
        /// ALL inside the frame, or empty.
        /// </summary>
        string whichEdges;
        /// <summary>
        /// Offset between the pointer and the grabbed edge at mouse down, so the edge keeps its
        /// distance from the pointer instead of jumping to it.
        /// </summary>
        int gapX;
        int gapY;
        /// <summary>
        /// Pointer position and frame at mouse down; during a drag the new size is computed from
        /// these, not from the previous move.
        /// </summary>
        Point startPoint;
        Rectangle rectangleLast;
        
        public ImageCutter(){
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            BackColor = Color.White;
        }

        /// <summary>
        /// 加载图像
        /// </summary>
        /// <param name="bitmap"></param>
        public void LoadImage(Bitmap bitmap){
            // The bitmap is referenced, not copied; only the background pre-rendered by the
            // previous load is disposed here.
            this.bitmapSource = bitmap;
            this.bitmapBackground?.Dispose();

            dispW = Width;
            dispH = Height;
            imgW = bitmap.Width;
            imgH = bitmap.Height;
            // Fits the image into 80% of the panel without enlarging it. Example: a 500 by 400
            // panel and a 1000 by 500 image give min(0.4, 0.64, 1) = 0.4.
            zoom = Tool.MathHelper.Min(dispW*0.8/imgW,dispH*0.8/imgH,1);

            int rectX = (int)(imgW*zoom);
            int rectY = (int)(imgH*zoom);
            // Centres the scaled image inside the 10% margin: in the example, 400 by 200 placed at
            // left 50 + 0 = 50 and top 40 + 60 = 100.
            int rectL = (int)(0.1*dispW+(0.8*dispW-rectX)/2);
            int rectT = (int)(0.1*dispH+(0.8*dispH-rectY)/2);
            rectContent = new Rectangle(rectL,rectT,rectX,rectY);

            bitmapBackground = new Bitmap(dispW,dispH);
            Graphics g = Graphics.FromImage(bitmapBackground);
            g.Clear(Color.White);
            g.DrawImage(bitmapSource,rectContent);
            g.Dispose();

            // Starts the frame just outside the image, padded on every side by 2.5% of the panel
            // width, vertically too; the example frame is (38, 88, 425, 225).
            rectCutter = new Rectangle(
                rectContent.X-(int)(dispW*0.025),
                rectContent.Y-(int)(dispW*0.025),
                rectContent.Width+(int)(dispW*0.05),
                rectContent.Height+(int)(dispW*0.05));
            this.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e){
            if(bitmapSource==null)return;
            var graphics = e.Graphics;
            graphics.DrawImage(bitmapBackground,0,0);
            graphics.DrawRectangle(Pens.Blue,rectCutter);

            // Four strips above, below, left and right of the frame are dimmed; the +1 offsets
            // start them past the outline, which DrawRectangle also draws on the Right and Bottom
            // coordinates.
            var rects = new Rectangle[]{
                new Rectangle(0,0,dispW,rectCutter.Top),
                new Rectangle(0,rectCutter.Bottom+1,dispW,dispH),
                new Rectangle(0,rectCutter.Top,rectCutter.Left,rectCutter.Height+1),
                new Rectangle(rectCutter.Right+1,rectCutter.Top,dispW-rectCutter.Right,rectCutter.Height+1),
            };
            graphics.FillRectangles(brush,rects);
        }

        protected override void OnMouseDown(MouseEventArgs e){
            // Each case snapshots the pointer and the frame and, for each grabbed edge, the
            // pointer-to-edge gap on that axis. A pointer outside the frame leaves the code empty
            // (or null before any move), so no case matches and no drag starts.
            switch(whichEdges){
                case "U":
                    gapY = e.Y - rectCutter.Y;
                    startPoint = e.Location;
                    rectangleLast = new Rectangle (rectCutter.Location, rectCutter.Size);
                    break;
                case "D":
                    gapY = e.Y - rectCutter.Bottom;
                    startPoint = e.Location;
                    rectangleLast = new Rectangle (rectCutter.Location, rectCutter.Size);
                    break;
                case "L":
                    gapX = e.X - rectCutter.X;
                    startPoint = e.Location;
                    rectangleLast = new Rectangle (rectCutter.Location, rectCutter.Size);
                    break;
                case "R":
                    gapX = e.X - rectCutter.Right;
                    startPoint = e.Location;
                    rectangleLast = new Rectangle (rectCutter.Location, rectCutter.Size);
                    break;
                case "UL":
                    gapY = e.Y - rectCutter.Y;
                    startPoint = e.Location;
                    rectangleLast = new Rectangle (rectCutter.Location, rectCutter.Size);
                    gapX = e.X - rectCutter.X;
                    startPoint = e.Location;
                    rectangleLast = new Rectangle (rectCutter.Location, rectCutter.Size);
                    break;
                case "UR":
                    gapY = e.Y - rectCutter.Y;
                    startPoint = e.Location;
                    rectangleLast = new Rectangle (rectCutter.Location, rectCutter.Size);
                    gapX = e.X - rectCutter.Right;
                    startPoint = e.Location;
                    rectangleLast = new Rectangle (rectCutter.Location, rectCutter.Size);
                    break;
                case "DL":
                    gapY = e.Y - rectCutter.Bottom;
                    startPoint = e.Location;
                    rectangleLast = new Rectangle (rectCutter.Location, rectCutter.Size);
                    gapX = e.X - rectCutter.X;
                    startPoint = e.Location;
                    rectangleLast = new Rectangle (rectCutter.Location, rectCutter.Size);
                    break;
                case "DR":
                    gapX = e.X - rectCutter.Right;
                    gapY = e.Y - rectCutter.Bottom;
                    startPoint = e.Location;
                    rectangleLast = new Rectangle (rectCutter.Location, rectCutter.Size);
                    break;
                case "ALL":
                    startPoint = e.Location;
                    rectangleLast = new Rectangle (rectCutter.Location, rectCutter.Size);
                    break;
            }
        }


        protected override void OnMouseMove(MouseEventArgs e){
            // Distances from the pointer to the lines through each edge; anything within 10 px
            // counts as on that edge.
            var edgeUp = Math.Abs(e.Y-rectCutter.Y);
            var edgeDow = Math.Abs(e.Y-rectCutter.Bottom);
            var edgeLef = Math.Abs(e.X-rectCutter.X);
            var edgeRgh = Math.Abs(e.X-rectCutter.Right);

            // The code is recomputed only while the left button is up, so during a drag the
            // grabbed edges stay fixed. Letters are added in U, D, L, R order to match the case
            // labels; a frame under 20 px tall or wide can yield UD or LR, which no case handles,
            // so no drag happens.
            if(e.Button != MouseButtons.Left){
                whichEdges = "";
                if(edgeUp<10){whichEdges+="U";}
                if(edgeDow<10){whichEdges+="D";}
                if(edgeLef<10){whichEdges+="L";}
                if(edgeRgh<10){whichEdges+="R";}
            }
            switch(whichEdges){
                case "U":
                case "D":
                    Cursor = Cursors.SizeNS;
                    break;
                case "L":
                case "R":
                    Cursor = Cursors.SizeWE;
                    break;
                case "UL":
                case "DR":
                    Cursor = Cursors.SizeNWSE;
                    break;
                case "UR":
                case "DL":
                    Cursor = Cursors.SizeNESW;
                    break;
                case "":
                    if(rectCutter.Contains(e.Location)){
                        whichEdges = "ALL";
                        Cursor = Cursors.SizeAll;
                    }else{
                        Cursor = Cursors.Default;
                    }
                    break;
            }
            if(e.Button==MouseButtons.Left){
                // Moves that would put the grabbed edge left of or above the panel, or past its
                // last pixel, are ignored rather than clamped.
                if(e.X-gapX<0||e.Y-gapY<0){return;}
                if(e.X>Width-1+gapX){return;}
                if(e.Y>Height-1+gapY){return;}
                switch(whichEdges){
                    case "U":
                        // The top edge follows the pointer while Height grows by the upward
                        // travel, so the bottom stays put. Example: Y 88, Height 225, pressed at
                        // 90 (gap 2), moved to 60: Y 58, Height 255, bottom still 313. Passing the
                        // bottom makes Height negative until OnMouseUp.
                        rectCutter.Y = e.Y-gapY;
                        rectCutter.Height=rectangleLast.Height+startPoint.Y-e.Y;
                        break;

                    case "D":
                        rectCutter.Height=rectangleLast.Height+e.Y-startPoint.Y;
                        break;
                    case "L":
                        rectCutter.X = e.X-gapX;
                        rectCutter.Width=rectangleLast.Width+startPoint.X-e.X;
                        break;
                    case "R":
                        rectCutter.Width=rectangleLast.Width+e.X-startPoint.X;
                        break;
                    case "UL":
                        rectCutter.Y = e.Y-gapY;
                        rectCutter.Height=rectangleLast.Height+startPoint.Y-e.Y;
                        rectCutter.X = e.X-gapX;
                        rectCutter.Width=rectangleLast.Width+startPoint.X-e.X;
                        break;
                    case "UR":
                        rectCutter.Y = e.Y-gapY;
                        rectCutter.Height=rectangleLast.Height+startPoint.Y-e.Y;
                        rectCutter.Width=rectangleLast.Width+e.X-startPoint.X;
                        break;
                    case "DL":
                        rectCutter.Height=rectangleLast.Height+e.Y-startPoint.Y;
                        rectCutter.X = e.X-gapX;
                        rectCutter.Width=rectangleLast.Width+startPoint.X-e.X;
                        break;
                    case "DR":
                        rectCutter.Width=rectangleLast.Width+e.X-startPoint.X;
                        rectCutter.Height=rectangleLast.Height+e.Y-startPoint.Y;
                        break;
                    case "ALL":
                        rectCutter.X=rectangleLast.X+e.X-startPoint.X;
                        rectCutter.Y=rectangleLast.Y+e.Y-startPoint.Y;
                        break;
                }
                // Keeps the frame inside the panel by shifting it, never by shrinking it.
                if(rectCutter.X<0)rectCutter.X=0;
                if(rectCutter.Y<0)rectCutter.Y=0;
                if((rectCutter.X+rectCutter.Width)>Width-1){rectCutter.X=Width-rectCutter.Width-1;}
                if((rectCutter.Y+rectCutter.Height)>Height-1){rectCutter.Y=Height-rectCutter.Height-1;}
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e){
            if (e.Button==MouseButtons.Left){
                // Turns a frame flipped by dragging one edge past the other back into a positive
                // size. Example: X 100, Width -30 becomes X 70, Width 30.
                if (rectCutter.Width<0){
                    rectCutter.X=rectCutter.X+rectCutter.Width;
                    rectCutter.Width=-rectCutter.Width;
                }
                if (rectCutter.Height<0){
                    rectCutter.Y=rectCutter.Y+rectCutter.Height;
                    rectCutter.Height=-rectCutter.Height;
                }
                Invalidate();
            }
        }
        
        /// <summary>
        /// A resize rebuilds the layout, and that resets the frame around the image, dropping the
        /// user's frame. Shrunk to nothing (a minimized window), the layout is kept.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e){
            if(bitmapSource==null||Width==0||Height==0)return;
            LoadImage(bitmapSource);
        }
        
        public Bitmap GetImage(Size sizeLimit, bool disposeSource){
            // Only the part of the frame that lies over the displayed image counts, so the padding
            // outside it is dropped; with no overlap the result is null.
            var rcntInImg = Rectangle.Intersect(rectCutter,rectContent);
            if(rcntInImg == Rectangle.Empty)return null;
            // Maps display pixels back to source pixels. Example: zoom 0.5, image drawn at (50,
            // 100) and overlap (150, 120, 100, 60) give the source region (200, 40, 200, 120).
            rcntInImg.X = (int)((rcntInImg.X-rectContent.X)/zoom);
            rcntInImg.Y = (int)((rcntInImg.Y-rectContent.Y)/zoom);
            rcntInImg.Width = (int)(rcntInImg.Width/zoom);
            rcntInImg.Height = (int)(rcntInImg.Height/zoom);

            Bitmap bitmap = Tool.BitmapHelper.CreatBlankBitmap(
                rcntInImg.Width,
                rcntInImg.Height,
                System.Drawing.Imaging.PixelFormat.Format24bppRgb
                );
            Graphics g = Graphics.FromImage(bitmap);
            // Copies that source region 1:1 into a new 24-bit RGB bitmap, which then goes to
            // RemoveWhiteEdge with the caller's size limit.
            g.DrawImage(bitmapSource,new Rectangle(0,0,rcntInImg.Width,rcntInImg.Height),rcntInImg,GraphicsUnit.Pixel);
            g.Dispose();

            Bitmap result = Tool.BitmapHelper.RemoveWhiteEdge(bitmap,sizeLimit,disposeSource);
            // After a non-null result with disposeSource set, the source and background are
            // disposed while the fields still refer to them, so LoadImage must get a new image
            // before the control paints or resizes again.
            if(result!=null & disposeSource){
                bitmapSource?.Dispose();
                bitmapBackground?.Dispose();
            }
            return result;
        }


    }
}
