/*
 * Static GDI+ helpers that reshape, crop, scale, mirror, outline and merge images, either from
 * file to file or on bitmaps held in memory. Most file-based methods load the source with
 * Image.FromFile, draw into a new Bitmap, dispose the source and only then save, picking the save
 * format from the source extension. Because the source is released first, those methods accept the
 * same path as source and target, and CreateSquareMiniImage and CutSquareMiniImage rely on that to
 * run their second step on the file the first one wrote. The in-memory methods either return a new
 * bitmap owned by the caller or, for GrayProcess and Binarize, rewrite the passed bitmap. The
 * outline code shares TransparencyThreshold to split pixels into opaque and transparent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;

namespace Ixleren.App.Utility
{
    public class ImageHelper
    {
        #region 图像处理

        /// <summary>
        /// 透明度阈值
        /// </summary>
        private const int TransparencyThreshold = 200;


        /// <summary>
        /// 生成白色背景的正方形图片
        /// </summary>
        /// <param name="imageFilePath">图片路径</param>
        public static void ToSquare(string imageFilePath)
        {
            // Overwrites the input file with its squared version; this works because the two-path
            // overload disposes the source image before saving.
            ToSquare(imageFilePath, imageFilePath);
        }

        /// <summary>
        /// 生成正方形图片，以大边为参照
        /// </summary>
        /// <param name="sourceImageFilePath">源图片</param>
        /// <param name="targetImageFilePath">目标图片</param>

        public static void ToSquare(string sourceImageFilePath,
          string targetImageFilePath)
        {
            // A null or empty path on either side makes the call return quietly without touching
            // any file.
            if (string.IsNullOrEmpty(sourceImageFilePath)
                || string.IsNullOrEmpty(targetImageFilePath))
            {
                return;
            }

            // Image.FromFile keeps the file open until the image is disposed, which is why the
            // source is released before the save further down.
            Image srcImage = Image.FromFile(sourceImageFilePath);

            // The longer side sets the square, so nothing is cropped: a 300x200 source gives a
            // 300x300 canvas.
            int sideLength = Math.Max(srcImage.Width, srcImage.Height);

            Bitmap bmp = new Bitmap(sideLength, sideLength);

            Graphics g = Graphics.FromImage(bmp);

            // The white fill shows in the padding bands and also behind any transparent source
            // pixels, since the source is drawn over it.
            g.FillRectangle(Brushes.White, 0, 0, sideLength,
              sideLength);

            // Centres the source: for 300x200 on a 300x300 canvas, x = 0 and y = (300 - 200) / 2 =
            // 50, leaving 50-pixel white bands above and below; an odd difference puts the extra
            // pixel below or to the right.
            int x = (bmp.Width - srcImage.Width) / 2;
            int y = (bmp.Height - srcImage.Height) / 2;
            // Source and destination rectangles have the same pixel size, so the image is copied
            // without scaling.
            g.DrawImage(srcImage, new Rectangle(x, y, srcImage.Width,
              srcImage.Height), new Rectangle(0, 0, srcImage.Width,
              srcImage.Height), GraphicsUnit.Pixel);
            g.Dispose();

            // Disposing before bmp.Save releases the source file, so the target may be the same
            // path as the source.
            srcImage.Dispose();
            srcImage = null;
            Thread.Sleep(1);

            // The format follows the source extension, not the target's, so a .jpg source saved to
            // a target named .png still gets JPEG data.
            string sourceExt = Path.GetExtension(sourceImageFilePath)
              .TrimStart('.');

            // Same mapping as GetImageFormat: comparison is case-insensitive through ToLower, and
            // any extension not listed, such as tif or an empty extension, falls back to PNG.
            ImageFormat imgFormat = ImageFormat.Png;

            if (sourceExt.ToLower() == "jpg" || sourceExt.ToLower() == "jpeg")
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
            }
            else if (sourceExt.ToLower() == "gif")
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Gif;
            }
            else if (sourceExt.ToLower() == "bmp")
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Bmp;
            }
            else if (sourceExt.ToLower() == "emf")
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Emf;
            }
            else if (sourceExt.ToLower() == "exif")
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Exif;
            }
            else if (sourceExt.ToLower() == "icon")
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Icon;
            }
            else if (sourceExt.ToLower() == "png")
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Png;
            }
            else if (sourceExt.ToLower() == "tiff")
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Tiff;
            }
            else if (sourceExt.ToLower() == "wmf")
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Wmf;
            }

            // Clearing attributes such as read-only lets Save overwrite an existing target file.
            if (File.Exists(targetImageFilePath))
            {
                File.SetAttributes(targetImageFilePath,
                  FileAttributes.Normal);
            }

            bmp.Save(targetImageFilePath, imgFormat);
            bmp.Dispose();
            bmp = null;
        }

        /// <summary>
        /// 生成正方形图片，以小边为参照
        /// </summary>
        /// <param name="sourceImageFilePath">源图片</param>
        /// <param name="targetImageFilePath">目标图片</param>

        public static void CutSquare(string sourceImageFilePath,
          string targetImageFilePath)
        {
            if (string.IsNullOrEmpty(sourceImageFilePath)
                || string.IsNullOrEmpty(targetImageFilePath))
            {
                return;
            }

            Image srcImage = Image.FromFile(sourceImageFilePath);

            // The shorter side sets the square, so the longer dimension is cropped: a 300x200
            // source gives a 200x200 result.
            int sideLength = Math.Min(srcImage.Width, srcImage.Height);

            Bitmap bmp = new Bitmap(sideLength, sideLength);

            Graphics g = Graphics.FromImage(bmp);

            g.FillRectangle(Brushes.White, 0, 0, sideLength,
              sideLength);

            // Here the offsets point into the source to pick its centre: for 300x200, x = 50 and y
            // = 0, so columns 50 to 249 are kept.
            int x = (srcImage.Width - bmp.Width) / 2;
            int y = (srcImage.Height - bmp.Height) / 2;
            // Drawing the source rectangle (x, y, side, side) into (0, 0, side, side) crops
            // without scaling.
            g.DrawImage(srcImage, new Rectangle(0, 0, sideLength, sideLength),
              new Rectangle(x, y, sideLength, sideLength),
              GraphicsUnit.Pixel);
            g.Dispose();

            srcImage.Dispose();
            srcImage = null;
            Thread.Sleep(1);

            string sourceExt = Path.GetExtension(sourceImageFilePath)
              .TrimStart('.');

            ImageFormat imgFormat = GetImageFormat(sourceExt);

            if (File.Exists(targetImageFilePath))
            {
                File.SetAttributes(targetImageFilePath,
                  FileAttributes.Normal);
            }

            bmp.Save(targetImageFilePath, imgFormat);
            bmp.Dispose();
            bmp = null;
        }


        /// <summary>
        /// 获取图片格式
        /// </summary>
        /// <param name="ext"></param>
        /// <returns></returns>
        private static ImageFormat GetImageFormat(string ext)
        {
            // PNG is returned for any extension not matched below, including the empty string from
            // a path with no extension.
            ImageFormat imgFormat = ImageFormat.Png;

            if (ext.ToLower() == "jpg" || ext.ToLower() == "jpeg")
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
            }
            else if (ext.ToLower() == "gif")
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Gif;
            }
            else if (ext.ToLower() == "bmp")
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Bmp;
            }
            else if (ext.ToLower() == "emf")
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Emf;
            }
            else if (ext.ToLower() == "exif")
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Exif;
            }
            else if (ext.ToLower() == "icon")
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Icon;
            }
            else if (ext.ToLower() == "png")
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Png;
            }
            else if (ext.ToLower() == "tiff")
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Tiff;
            }
            else if (ext.ToLower() == "wmf")
            {
                imgFormat = System.Drawing.Imaging.ImageFormat.Wmf;
            }
            return imgFormat;
        }

        /// <summary>
        /// 生成缩略图
        /// </summary>
        /// <param name="sourceImageFilePath">原始图片</param>
        /// <param name="targetImageFilePath">新图片</param>
        /// <param name="targetImageWidth">目标宽度</param>
        /// <param name="targetImageHeight">目标高度</param>
        public static void GreateMiniImage(
          string sourceImageFilePath,
          string targetImageFilePath,
          int targetImageWidth,
          int targetImageHeight)
        {
            Image srcImage = Image.FromFile(sourceImageFilePath);

            // ratio divides both source sides. Every branch below picks it so the result fits
            // inside targetImageWidth x targetImageHeight, keeps the aspect ratio and has one side
            // equal to its target after rounding; a source smaller than the target gets a ratio
            // below 1 and is enlarged.
            double ratio = 1;

            // Portrait or square source into a landscape or square box: scaling by height alone
            // fits, because the resulting width is at most the target height and so at most the
            // target width.
            if (srcImage.Width <= srcImage.Height && targetImageWidth >= targetImageHeight)
            {
                ratio = Convert.ToDouble(srcImage.Height) / Convert.ToDouble(targetImageHeight);
            }
            else if (srcImage.Width > srcImage.Height && targetImageWidth < targetImageHeight)
            {
                // Landscape source into a portrait box: scaling by width alone fits, since the
                // resulting height stays below the target width and so below the target height.
                ratio = Convert.ToDouble(srcImage.Width) / Convert.ToDouble(targetImageWidth);
            }
            else if (srcImage.Width <= srcImage.Height && targetImageWidth <= targetImageHeight)
            {
                // Both portrait or square: the larger of the two ratios is taken so neither side
                // overflows.
                if (Convert.ToDouble(srcImage.Height) / targetImageHeight > Convert.ToDouble(srcImage.Width) / targetImageWidth)
                {
                    ratio = Convert.ToDouble(srcImage.Height) / Convert.ToDouble(targetImageHeight);
                }
                else
                {
                    ratio = Convert.ToDouble(srcImage.Width) / Convert.ToDouble(targetImageWidth);
                }
            }
            else
            {
                // The remaining case, a landscape source into a landscape or square box, also
                // takes the larger ratio: a 400x300 source with a 200x200 target has height ratio
                // 1.5 and width ratio 2, so ratio is 2 and the thumbnail is 200x150.
                if (Convert.ToDouble(srcImage.Height) / targetImageHeight < Convert.ToDouble(srcImage.Width) / targetImageWidth)
                {
                    ratio = Convert.ToDouble(srcImage.Width) / Convert.ToDouble(targetImageWidth);
                }
                else
                {
                    ratio = Convert.ToDouble(srcImage.Height) / Convert.ToDouble(targetImageHeight);
                }
            }

            // The Bitmap(Image, int, int) constructor does the rescaling; Convert.ToInt32 rounds
            // each quotient to the nearest integer, with halves going to the even value.
            Bitmap bitmap = new Bitmap(srcImage,
                      Convert.ToInt32(srcImage.Width / ratio),
                      Convert.ToInt32(srcImage.Height / ratio));

            // Released before saving so the same path can be both source and target, as
            // CutSquareMiniImage uses it.
            srcImage.Dispose();
            srcImage = null;
            Thread.Sleep(1);

            string sourceExt = Path.GetExtension(sourceImageFilePath)
              .TrimStart('.');

            ImageFormat imgFormat = GetImageFormat(sourceExt);

            if (File.Exists(targetImageFilePath))
            {
                File.SetAttributes(targetImageFilePath,
                  FileAttributes.Normal);
            }

            bitmap.Save(targetImageFilePath, imgFormat);
            bitmap.Dispose();
            bitmap = null;
        }

        /// <summary>
        /// 生成正方形的缩略图
        /// </summary>
        /// <param name="sourceImageFilePath">原始图片</param>
        /// <param name="targetImageFilePath">新图片</param>
        /// <param name="size">尺寸</param>
        public static void CreateSquareMiniImage(
          string sourceImageFilePath,
          string targetImageFilePath,
          int size)
        {
            // Fits the source into size x size, then pads that file in place to a white square: a
            // 400x300 source with size 200 becomes 200x150, then 200x200 with 25-pixel bands above
            // and below.
            GreateMiniImage(sourceImageFilePath, targetImageFilePath, size, size);
            Thread.Sleep(1);
            ToSquare(targetImageFilePath, targetImageFilePath);
        }

        /// <summary>
        /// 切割为指定尺寸的正方形缩略图
        /// </summary>
        /// <param name="sourceImageFilePath">原始图片</param>
        /// <param name="targetImageFilePath">新图片</param>
        /// <param name="size">尺寸</param>
        public static void CutSquareMiniImage(
         string sourceImageFilePath,
         string targetImageFilePath,
         int size)
        {
            // Crops the centre square into the target file and then rescales that file in place: a
            // 400x300 source with size 100 is cut to 300x300 from columns 50 to 349, then divided
            // by 3 to 100x100.
            CutSquare(sourceImageFilePath, targetImageFilePath);

            Thread.Sleep(1);
            // This step takes its save format from the target path's extension, since the target
            // is now its source.
            GreateMiniImage(targetImageFilePath, targetImageFilePath, size,
              size);
        }

        /// <summary>
        /// 从指定位置切割图片
        /// </summary>
        /// <param name="sourceImageFilePath">原始图片</param>
        /// <param name="targetImageFilePath">新图片</param>
        /// <param name="x">起始横坐标</param>
        /// <param name="y">起始纵坐标</param>
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        public static void CutImage(
          string sourceImageFilePath,
          string targetImageFilePath,
          int x,
          int y,
          int width,
          int height)
        {
            // Cuts the width x height region starting at (x, y) by drawing the whole source
            // shifted left by x and up by y; pixels landing outside the new canvas are dropped,
            // and canvas areas past the source edge stay undrawn.
            Image srcImage = Image.FromFile(sourceImageFilePath);

            Image newImage = new Bitmap(width, height);

            Graphics g = Graphics.FromImage(newImage);

            g.DrawImage(srcImage, -1 * x, -1 * y, srcImage.Width,
              srcImage.Height);
            g.Dispose();

            srcImage.Dispose();
            srcImage = null;
            Thread.Sleep(1);

            // Save is called without a format, so the target's extension does not choose the
            // encoding.
            newImage.Save(targetImageFilePath);
            newImage.Dispose();
            newImage = null;
            GC.Collect();
        }

        #endregion 图像处理

        #region 白描法提取轮廓

        /// <summary>
        /// 图像灰度化
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        private static Int32 GetGrayValue(Color color)
        {
            // The three weights add up to 65536, so the shift by 16 divides them back out and the
            // result stays within 0 to 255: pure white gives (255 x 65536) >> 16 = 255. Green
            // weighs most and blue least.
            return (color.R * 19595 + color.G * 38469 + color.B * 7472) >> 16;
        }

        /// <summary>
        /// 灰度化
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static Bitmap GrayProcess(Bitmap image)
        {
            // Rewrites the passed bitmap pixel by pixel and returns that same instance, so the
            // caller's original colours are lost. Color.FromArgb with three components sets alpha
            // to 255, so transparent areas become opaque.
            for (int i = 0; i < image.Width; i++)
            {
                for (int j = 0; j < image.Height; j++)
                {
                    Color color = image.GetPixel(i, j);
                    int gray = GetGrayValue(color);

                    image.SetPixel(i, j, Color.FromArgb(gray, gray, gray));
                }
            }
            return image;
        }

        /// <summary>
        /// 二值化
        /// </summary>
        /// <param name="image"></param>
        /// <param name="threshold">阀值</param>
        /// <returns></returns>
        public static Bitmap Binarize(Bitmap image, int threshold)
        {
            // Works in place like GrayProcess. A pixel turns black if its gray value is below
            // threshold and white otherwise: with threshold 128, gray 127 becomes black and gray
            // 128 white; threshold 0 makes every pixel white and any threshold above 255 makes
            // every pixel black.
            for (int i = 0; i < image.Width; i++)
            {
                for (int j = 0; j < image.Height; j++)
                {
                    Color color = image.GetPixel(i, j);
                    int gray = GetGrayValue(color);
                    if (gray < threshold)//阈值
                    {
                        gray = 0;
                    }
                    else
                    {
                        gray = 255;
                    }
                    image.SetPixel(i, j, Color.FromArgb(gray, gray, gray));
                }
            }

            return image;
        }

        /// <summary>
        /// 图片水平镜像
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static Bitmap ReverseHorizontal(Bitmap image)
        {
            // Writes into a new bitmap and leaves the input untouched; for width 5 the loop runs i
            // = 0, 1, 2, mirroring columns 0 and 4, 1 and 3, and 2 onto itself.
            Bitmap newImage = new Bitmap(image.Width, image.Height);
            // Each step swaps a column pair; for an odd width the middle column is copied onto
            // itself.
            for (int i = 0; i < (image.Width + 1) / 2; i++)
            {
                for (int j = 0; j < image.Height; j++)
                {
                    Color color = image.GetPixel(i, j);
                    Color color1 = image.GetPixel(image.Width - i - 1, j);
                    newImage.SetPixel(i, j, color1);
                    newImage.SetPixel(image.Width - i - 1, j, color);
                }
            }
            return newImage;
        }

        /// <summary>
        /// 图片垂直镜像
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static Bitmap ReverseVertical(Bitmap image)
        {
            // Same approach as ReverseHorizontal applied to rows, again into a new bitmap: for
            // height 4 the loop runs j = 0, 1, swapping rows 0 and 3, then rows 1 and 2.
            Bitmap newImage = new Bitmap(image.Width, image.Height);
            for (int i = 0; i < image.Width; i++)
            {
                // For an odd height the middle row is copied onto itself.
                for (int j = 0; j < (image.Height + 1) / 2; j++)
                {
                    Color color = image.GetPixel(i, j);

                    Color color1 = image.GetPixel(i, image.Height - j - 1);
                    newImage.SetPixel(i, j, color1);
                    newImage.SetPixel(i, image.Height - j - 1, color);
                }
            }
            return newImage;
        }

        /// <summary>
        /// 添加边框
        /// </summary>
        /// <param name="image"></param>
        /// <param name="edgeColor"></param>
        /// <param name="edgeWidth"></param>
        /// <returns></returns>
        public static Bitmap AddEdge(Bitmap image, Color edgeColor, int edgeWidth)
        {
            // Paints an outline of edgeColor around the opaque shape: each transparent pixel lying
            // within edgeWidth pixels, in both x and y, of an opaque edge pixel is recoloured, so
            // the outline is a square-cornered band rather than a rounded one.
            try
            {
                Tracer.WriteLine("AddEdge start..." + image.Width + "," + image.Height);

                Tracer.WriteLine("Image Width:" + image.Width);
                Tracer.WriteLine("Image Height" + image.Height);
                var stopWatch = new Stopwatch();
                stopWatch.Start();

                // The work happens on a copy, so the caller's bitmap keeps its pixels and the
                // outline appears only in the returned image.
                var newImage = new Bitmap(image.Width, image.Height);
                Graphics g = Graphics.FromImage(newImage);
                g.DrawImage(image, 0, 0, image.Width, image.Height);

                // Keyed by point so each outline pixel is stored once even where windows of
                // neighbouring edge pixels overlap. Painting waits until the scan ends so pixels
                // already recoloured cannot change the alpha tests for pixels scanned later.
                Dictionary<Point, Point> dicEdgePointList = new Dictionary<Point, Point>();

                List<Point> lstPx = new List<Point>();
                var edgeCount = 0;

                for (int i = 0; i < newImage.Width; i++)
                {
                    for (int j = 0; j < newImage.Height; j++)
                    {
                        var px = newImage.GetPixel(i, j);

                        if (px.A <= TransparencyThreshold)
                        {
                            continue;
                        }

                        // An opaque pixel counts as an edge only when one of its four direct
                        // neighbours is transparent; interior pixels are skipped.
                        bool isEdgePixel = IsEdgePixel(newImage, i, j);
                        if (!isEdgePixel)
                        {
                            continue;
                        }

                        edgeCount++;

                        // The window reaches edgeWidth pixels each way, clamped to the image: with
                        // edgeWidth 2 at i = 1 it covers columns 0 to 3 rather than -1 to 3.
                        int xBegin = i - edgeWidth;
                        if (xBegin < 0)
                        {
                            xBegin = 0;
                        }

                        int xEnd = i + edgeWidth;
                        if (xEnd > newImage.Width - 1)
                        {
                            xEnd = newImage.Width - 1;
                        }

                        for (int m = xBegin; m <= xEnd; m++)
                        {
                            int yBegin = j - edgeWidth;
                            if (yBegin < 0)
                            {
                                yBegin = 0;
                            }

                            int yEnd = j + edgeWidth;
                            if (yEnd > newImage.Height - 1)
                            {
                                yEnd = newImage.Height - 1;
                            }

                            for (int n = yBegin; n <= yEnd; n++)
                            {
                                var pxEdge = newImage.GetPixel(m, n);
                                // Only transparent pixels in the window are collected, so the
                                // outline grows outward into the background and never covers the
                                // shape itself.
                                if (pxEdge.A > TransparencyThreshold)
                                {
                                    continue;
                                }

                                var point = new Point(m, n);
                                if (!dicEdgePointList.ContainsKey(point))
                                {
                                    dicEdgePointList.Add(point, point);
                                }
                            }
                        }
                    }
                }

                Tracer.WriteLine("Edge Pixel Count:" + edgeCount);
                Tracer.WriteLine("Edge Point Count:" + dicEdgePointList.Keys.Count);

                Tracer.WriteLine("Get Edge Pixel Finished:" + stopWatch.ElapsedMilliseconds);

                foreach (var point in dicEdgePointList.Keys)
                {
                    newImage.SetPixel(point.X, point.Y, edgeColor);
                }

                stopWatch.Stop();
                Tracer.WriteLine("Add Edge Finished:" + stopWatch.ElapsedMilliseconds);

                return newImage;
            }
            catch (Exception ex)
            {
                // The message is written through Logger and the exception is thrown again, so
                // callers still see the failure.
                Logger.WriteLine(ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// 取边缘像素
        /// </summary>
        /// <param name="image"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="edgeWidth"></param>
        /// <returns></returns>
        private static List<Point> GetEdgePixelList(Bitmap image, int x, int y, int edgeWidth)
        {
            // Collects transparent pixels in the half-open window from x - edgeWidth up to x +
            // edgeWidth - 1 on each axis, skipping coordinates outside the image: with edgeWidth 2
            // around x = 10 it tests columns 8 to 11.
            List<Point> lstPx = new List<Point>();

            for (int i = x - edgeWidth; i < x + edgeWidth; i++)
            {
                if (i < 0 || i > image.Width - 1)
                {
                    continue;
                }

                for (int j = y - edgeWidth; j < y + edgeWidth; j++)
                {
                    if (j < 0 || j > image.Height - 1)
                    {
                        continue;
                    }
                    if (image.GetPixel(i, j).A <= TransparencyThreshold)
                    {
                        lstPx.Add(new Point(i, j));
                    }
                }
            }

            return lstPx;
        }

        /// <summary>
        /// 按照指定的角度翻转图像，顺时针为正，逆时针为负
        /// </summary>
        /// <param name="srcImage">原图象</param>
        /// <param name="angle">角度（顺时针为正），最好是90的倍数</param>
        /// <returns></returns>
        public static Bitmap Rotate(Image srcImage, float angle)
        {
            // The C# remainder keeps the sign, so 450 becomes 90 and -450 becomes -90.
            angle = angle % 360; //角度小于等于360度
            int width = srcImage.Width;
            int height = srcImage.Height;

            // The canvas is sized to the rotated bounding box so no corner of the source is
            // clipped.
            Rectangle rotateRectangle = GetRotateRectangle(width, height, angle);
            int rotateWidth = rotateRectangle.Width;     //旋转后的宽度
            int rotateHeight = rotateRectangle.Height;   //旋转后的高度

            //创建目标旋转位图                               
            Bitmap resultBitmap = null;
            Graphics graphics = null;
            try
            {
                resultBitmap = new Bitmap(rotateWidth, rotateHeight);
                graphics = Graphics.FromImage(resultBitmap); //画板
                //使图像中心与画板中心重合
                Point center = new Point(rotateWidth / 2, rotateHeight / 2);
                graphics.TranslateTransform(center.X, center.Y);
                graphics.RotateTransform(angle); //旋转角度
                //恢复图像在水平和垂直方向的平移
                graphics.TranslateTransform(-center.X, -center.Y);
                //获取图像显示在新位图上的坐标
                Point showPoint = new Point((rotateWidth - width) / 2, (rotateHeight - height) / 2);
                // Under the rotation about the canvas centre, drawing the source at its own size
                // centred on the canvas keeps its centre there: for 100x50 turned 90 degrees onto
                // a 50x100 canvas, the rectangle starts at (-25, 25).
                graphics.DrawImage(srcImage, new Rectangle(showPoint.X, showPoint.Y, width, height));

                //重至绘图的所有变换
                graphics.ResetTransform();
                graphics.Save();
            }
            catch (Exception ex)
            {
                // A failure propagates after the finally block disposes the Graphics; on success
                // the caller owns the returned bitmap, and the source image is not disposed.
                throw ex;
            }
            finally
            {
                if (graphics != null) graphics.Dispose();
            }

            return resultBitmap;
        }

        /// <summary>
        /// 得到旋转后的 区域
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static Rectangle GetRotateRectangle(int width, int height, float angle)
        {
            // Computes the axis-aligned box around the rotated rectangle: at 45 degrees a 100x50
            // image gives |70.7 - 35.4| and |70.7 + 35.4| for both sides, so the box is 106x106
            // once the int cast truncates 106.07; at 90 degrees 100x50 becomes 50x100.
            double radian = angle * Math.PI / 180.0;
            double cos = Math.Cos(radian);
            double sin = Math.Sin(radian);

            //计算新位图的宽和高
            int newWidth = (int)Math.Max(Math.Abs(width * cos - height * sin), Math.Abs(width * cos + height * sin));
            int newHeight = (int)Math.Max(Math.Abs(width * sin - height * cos), Math.Abs(width * sin + height * cos));

            return new Rectangle(0, 0, newWidth, newHeight);
        }

        /// <summary>
        /// 等比例缩放
        /// </summary>
        /// <param name="imgSource"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public static Bitmap Scale(Image imgSource, double scale)
        {
            // Convert.ToInt32 rounds to the nearest integer with halves to even: a 101-pixel side
            // at scale 0.5 gives 50.5, which becomes 50. A scale that rounds a side to 0 makes the
            // Bitmap constructor throw.
            int width = Convert.ToInt32(imgSource.Width * scale);
            int height = Convert.ToInt32(imgSource.Height * scale);
            Bitmap newImage = new Bitmap(width, height);
            // Drawing into an explicit width x height rectangle stretches the source to fill the
            // new bitmap; the source is not disposed.
            Graphics graphics = Graphics.FromImage(newImage);
            graphics.DrawImage(imgSource, 0, 0, width, height);
            graphics.Dispose();
            return newImage;
        }

        /// <summary>
        /// 清除背景
        /// </summary>
        /// <param name="imgSource">原图片</param>
        /// <param name="bgColor">要清除的背景颜色</param>
        public static Bitmap ClearBackground(Image imgSource, Color bgColor)
        {
            Bitmap newImage = new Bitmap(imgSource.Width, imgSource.Height);
            Graphics graphics = Graphics.FromImage(newImage);
            graphics.DrawImage(imgSource, 0, 0, imgSource.Width, imgSource.Height);
            // Only exact ARGB matches are cleared, alpha included, so a slightly different shade
            // or a semi-transparent version of bgColor stays.
            for (int i = 0; i < newImage.Width; i++)
            {
                for (int j = 0; j < newImage.Height; j++)
                {
                    Color color = newImage.GetPixel(i, j);
                    if (color.ToArgb() == bgColor.ToArgb())
                    {
                        newImage.SetPixel(i, j, Color.Transparent);
                    }
                }
            }
            return newImage;
        }

        /// <summary>
        /// 是否为边缘像素
        /// </summary>
        /// <param name="newImage"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private static bool IsEdgePixel(Bitmap newImage, int x, int y)
        {
            // A transparent pixel is never an edge, whatever surrounds it.
            if (newImage.GetPixel(x, y).A <= TransparencyThreshold)
            {
                return false;
            }

            // Neighbour indices are clamped at the border, so at x = 0 the left neighbour is the
            // pixel itself, which is opaque; the image frame therefore never makes a pixel an
            // edge, only transparency does. Diagonal neighbours are not checked.
            if (newImage.GetPixel(x > 0 ? x - 1 : 0, y).A <= TransparencyThreshold)
            {
                return true;
            }

            if (newImage.GetPixel(x < newImage.Width - 1 ? x + 1 : newImage.Width - 1, y).A <= TransparencyThreshold)
            {
                return true;
            }

            if (newImage.GetPixel(x, y > 0 ? y - 1 : 0).A <= TransparencyThreshold)
            {
                return true;
            }

            if (newImage.GetPixel(x, y < newImage.Height - 1 ? y + 1 : newImage.Height - 1).A <= TransparencyThreshold)
            {
                return true;
            }

            return false;
        }


        #endregion 白描法提取轮廓

        /// <summary>
        /// 裁剪图片
        /// </summary>
        /// <param name="sourceImage"></param>
        /// <param name="startX"></param>
        /// <param name="startY"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static Image CropImage(Image sourceImage, int startX, int startY, int width, int height)
        {
            // Copies the width x height region starting at (startX, startY) without scaling; any
            // part of the region outside the source is left undrawn. The caller keeps ownership of
            // the source and owns the result.
            Image image = new Bitmap(width, height);
            Graphics g = Graphics.FromImage(image);
            g.DrawImage(sourceImage, new Rectangle(0, 0, width, height), new Rectangle(startX, startY, width, height), GraphicsUnit.Pixel);
            g.Dispose();
            return image;
        }

        /// <summary>
        /// The save format comes from the source extension through GetImageFormat, and the source
        /// image is disposed only after the target has been saved, so the source file stays open
        /// during the save.
        /// </summary>
        public static void CropImage(string sourceImageFilePath, string targetImageFilePath, int startX, int startY, int width, int height)
        {
            var srcImage = Image.FromFile(sourceImageFilePath);
            var targetImage = CropImage(srcImage, startX, startY, width, height);
            var sourceExt = Path.GetExtension(sourceImageFilePath)
              .TrimStart('.');
            var imgFormat = GetImageFormat(sourceExt);
            targetImage.Save(targetImageFilePath, imgFormat);
            srcImage.Dispose();
            targetImage.Dispose();
        }

        /// <summary>
        /// 拼接图片
        /// </summary>
        /// <param name="lstFilePath"></param>
        /// <param name="targetFilePath"></param>
        /// <param name="vertical">是否垂直拼接</param>
        public static void MergeImage(List<string> lstFilePath, string targetFilePath, bool vertical = true)
        {
            // Every source image stays loaded until the merged image is saved, and all are
            // disposed together at the end. The result is always written as PNG, whatever the
            // target extension.
            List<Image> lstImage = new List<Image>();
            foreach (var file in lstFilePath)
            {
                Image srcImage = Image.FromFile(file);
                lstImage.Add(srcImage);
            }

            Image newImage = MergeImage(lstImage, vertical);

            newImage.Save(targetFilePath, ImageFormat.Png);
            newImage.Dispose();
            lstImage.ForEach(srcImage => srcImage.Dispose());
        }

        /// <summary>
        /// 拼接图片
        /// </summary>
        /// <param name="lstImage"></param>
        /// <param name="vertical">是否垂直拼接</param>
        /// <returns></returns>
        public static Image MergeImage(List<Image> lstImage, bool vertical = true)
        {
            // Vertical stacking: height is the sum of the heights, width the largest width, and
            // images go top to bottom at x = 0 in list order. For 100x50 and 80x30 the canvas is
            // 100x80, the second image starts at y = 50, and a 20-pixel strip beside it stays
            // undrawn.
            if (vertical)
            {
                // Because width starts at -1, an empty list reaches new Bitmap(-1, 0), which
                // throws.
                int width = -1;
                int height = 0;

                foreach (System.Drawing.Image img in lstImage)
                {
                    height += img.Height;

                    if (img.Width > width)
                    {
                        width = img.Width;
                    }
                }

                Image newImage = new Bitmap(width, height);

                Graphics g = System.Drawing.Graphics.FromImage(newImage);

                int tmpHeight = 0;
                foreach (System.Drawing.Image img in lstImage)
                {
                    g.DrawImage(img, new Point(0, tmpHeight));
                    tmpHeight += img.Height;
                }
                g.Dispose();

                return newImage;
            }
            else
            {
                // Horizontal joining mirrors the vertical case: widths are summed, the tallest
                // height is used, and images go left to right at y = 0.
                int height = -1;
                int width = 0;

                foreach (System.Drawing.Image img in lstImage)
                {
                    width += img.Width;

                    if (img.Height > height)
                    {
                        height = img.Height;
                    }
                }

                Image newImage = new Bitmap(width, height);

                Graphics g = System.Drawing.Graphics.FromImage(newImage);

                int tmpWidth = 0;
                foreach (System.Drawing.Image img in lstImage)
                {
                    g.DrawImage(img, new Point(tmpWidth, 0));
                    tmpWidth += img.Width;
                }
                g.Dispose();

                return newImage;
            }
        }
    }
}
