/*
 * Resizes, crops, rotates, grayscales, brightens and saves images with GDI+. Each transform draws
 * its input onto a new Bitmap through a Graphics object, disposes the input and returns the new
 * bitmap, so results can be chained but an argument must not be used after the call. The
 * two-argument constructor loads an image file, fits it into 268×201 and writes the result as a
 * JPEG to the thumbnail path. ScaleBitmap also stores its resize factor in ScaleNumber, which
 * holds the value from the most recent call.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;

namespace jalvivik.client
{
    class ImageFilter
    {
        private string fileName;
        public string FileName
        {
            set { this.fileName = value; }
            get { return fileName; }
        }

        /// <summary>
        /// Set by ScaleBitmap to the new width divided by the original width; stays 0 until
        /// ScaleBitmap runs.
        /// </summary>
        private double scaleNumber = 0;
        public double ScaleNumber
        {
            get { return scaleNumber; }
            set { scaleNumber = value; }
        }


        /// <summary>
        /// Does nothing, so the transform methods can be called without writing a thumbnail.
        /// </summary>
        public ImageFilter()
        {

        }

        /// <summary>
        /// FileName ends up holding the thumbnail path, not the source path.
        /// </summary>
        public ImageFilter(string oriFileName, string thumbImageFilename)
        {
            FileName = thumbImageFilename;
            using (Bitmap thumbImage = ScaleBitmap(oriFileName, 268, 201))
            {
                SaveImage(thumbImage, FileName);
                thumbImage.Dispose();
            }
        }

         //缩小图片

        public Bitmap ScaleBitmap(string fileName, int w, int h)
        {
            // The loaded bitmap is disposed by the overload it is passed to.
            Bitmap originalBitmap = new Bitmap(fileName,false);
            return ScaleBitmap(originalBitmap,w,h);
        }

        /// <summary>
        /// Fits the image inside w×h while keeping its aspect ratio; nothing caps the factor at 1,
        /// so small images are enlarged. For example, 1000×500 has ratio 2, takes the width-first
        /// branch and becomes 268×134, so ScaleNumber is 0.268.
        /// </summary>
        public Bitmap ScaleBitmap(Bitmap originalBitmap, int w, int h)
        {
            int originalWidth = originalBitmap.Width;
            int originalHeight = originalBitmap.Height;
            double originalRatio = (double)originalWidth / originalHeight;
            int newWidth = 0;
            int newHeight = 0;
            if (originalWidth >= originalHeight)
            {
                newWidth = w;
                newHeight = (int)(newWidth / originalRatio);
                // Wide boxes can still overflow: 1000×900 (ratio 1.11) gives 268×241, so height is
                // clamped to 201 and width becomes (int)(201×1.11)=223.
                if (newHeight > h)
                {
                    newHeight = h;
                    newWidth  = (int)(newHeight * originalRatio);
                }
            }
            else
            {
                newHeight  = h;
                newWidth   = (int)(newHeight * originalRatio);
                // Same check for portrait images. For example, 600×900 gives a height of 201 and a
                // width of 134, which fits, so no clamp is needed.
                if (newWidth > w)
                {
                    newWidth = w;
                    newHeight = (int)(newWidth / originalRatio);
                }
            }
            //计算比
            ScaleNumber = (double)newWidth / originalWidth;
            //画布
            Bitmap newBitmap = new Bitmap(newWidth, newHeight);
            Graphics newG = Graphics.FromImage(newBitmap);
             newG.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
            newG.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            newG.Clear(Color.Transparent);
            newG.DrawImage(originalBitmap, new Rectangle(0, 0, newWidth, newHeight), new Rectangle(0, 0, originalWidth, originalHeight), GraphicsUnit.Pixel);
            newG.Dispose();
            originalBitmap.Dispose();
            return newBitmap;
        }

         //保存
        private void SaveImage(Bitmap bitmap,string fileName)
        {
            // Encodes at JPEG quality 100, using the codec that Utils.ImageHelper returns.
            // Disposes the bitmap after writing it.
            EncoderParameters encoderParams = new EncoderParameters(1);
            EncoderParameter qualityParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
            encoderParams.Param[0] = qualityParam;
            ImageCodecInfo imageEncoder = Utils.ImageHelper.GetImageCodecInfo(System.Drawing.Imaging.ImageFormat.Jpeg);
            bitmap.Save(fileName, imageEncoder, encoderParams);
            bitmap.Dispose();
        }

        //剪裁
        public Bitmap CutImage(Bitmap bitmap, Rectangle rec)
        {
            // Copies the rec region of the source at 1:1 into an output the size of rec; any part
            // of rec outside the source stays white.
            Bitmap outputBitmap = new Bitmap(rec.Width, rec.Height);
            Graphics g = Graphics.FromImage(outputBitmap);
            g.Clear(Color.White);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
            g.DrawImage(bitmap, new Rectangle(0, 0, rec.Width, rec.Height), rec, GraphicsUnit.Pixel);
            bitmap.Dispose();
            g.Dispose();
            return outputBitmap;
        }

         //旋转
        public Bitmap RotateImage(Bitmap bmp, float angle)
        {
            // The output keeps the source size, so corners rotated out of frame are clipped and
            // uncovered areas stay white.
            int w = bmp.Width;
            int h = bmp.Height;
            Bitmap tmp = new Bitmap(w, h);
            Graphics g = Graphics.FromImage(tmp);
            g.Clear(Color.White);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
            //从图像中心顺时针旋转
            g.TranslateTransform(w / 2f, h / 2f); //移动旋转中心
            // Between the two translations, this rotates around the image centre instead of the
            // top-left corner.
            g.RotateTransform(angle);
            g.TranslateTransform(-w / 2f, -h / 2f); //移动图片左上角到旋转中心
            g.DrawImageUnscaled(bmp, 0, 0);
            g.Dispose();
            bmp.Dispose();
            return tmp;
        }

        // 灰度
        public Bitmap GrayImage(Bitmap image)
        {
            ImageAttributes imgAttr = new ImageAttributes();
            int w = image.Width;
            int h = image.Height;
            Bitmap temp = new Bitmap(w, h);
            // Each output channel becomes 0.3R+0.59G+0.11B, with alpha unchanged; for example,
            // pure red (255,0,0) becomes about 76 in every channel.
            float[][] matrixItems ={ new float[]{0.3f, 0.3f, 0.3f, 0, 0}, 
            new float[]{0.59f, 0.59f, 0.59f, 0, 0}, 
            new float[]{.11f, .11f, .11f, 0, 0},
            new float[]{0,    0,    0,    1, 0}, 
            new float[]{0, 0, 0, 0, 1}}; 



            ColorMatrix colorMatrix = new ColorMatrix(matrixItems);
            imgAttr.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
            Graphics g = Graphics.FromImage(temp);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
            g.DrawImage(image, new Rectangle(0, 0, w, h), 0, 0, w, h, GraphicsUnit.Pixel, imgAttr);
            g.Dispose();
            image.Dispose();
            return temp;
        }


        /// <summary>
        /// Unlike RotateImage, this grows the canvas to the rotated image's bounding box, so no
        /// corners are cut off.
        /// </summary>
        public Bitmap RotateCanvas(Bitmap bitmap, float angle)
        {
            int oriWidth   = bitmap.Width;
            int oriHeight    = bitmap.Height;

            //生成新图相位置矩形r1
            Rectangle r1 = new Rectangle(0, 0, oriWidth, oriHeight);

            System.Drawing.Drawing2D.GraphicsPath grp = new System.Drawing.Drawing2D.GraphicsPath();
            grp.AddRectangle(r1);

            System.Drawing.Drawing2D.Matrix mat = new System.Drawing.Drawing2D.Matrix();
            //按角度旋转矩阵
            mat.Rotate(angle);
            //取图像边界  
            RectangleF r2 = grp.GetBounds(mat);
            //生成矩形r2

            int newWidth = (int)Math.Round(r2.Width);
            // For example, 200×100 at 90° gives bounds of 100×200, and 100×100 at 45° gives
            // 141.42, which rounds to 141.
            int newHeight = (int)Math.Round(r2.Height);

            //生成画布
            Bitmap newBitmap = new Bitmap(newWidth, newHeight);
            // With the default prepend order, later transforms apply to points first. A point is
            // rotated, then shifted by (-r2.X, -r2.Y), which moves the rotated bounds to the
            // origin. At 90° the bounds span x from -100 to 0, so the shift is +100.
            Graphics newG = Graphics.FromImage(newBitmap);
            //rectangle不需要抗锯齿
            newG.Clear(Color.White);
            //移动图形的显示位置至矩形中央，与直接绘制的原图比较可看矩形的中心与原图的中心不在同一位置，且中心在原图之外。
            newG.TranslateTransform(-r2.X, -r2.Y);
            //旋转画面，与上述矩阵的旋转方向相同
            newG.RotateTransform(angle);
            //绘制旋转图,绘制矩形可直观的看出矩形不会拉伸画面，尽最大可能保存原图内容。(与原图宽高相同)
            newG.DrawImage(bitmap, new Rectangle(0, 0, oriWidth, oriHeight), new Rectangle(0, 0, oriWidth, oriHeight), GraphicsUnit.Pixel);
            mat.Dispose();
            grp.Dispose();
            newG.Dispose();
            bitmap.Dispose();

            return newBitmap;
        }

        //亮度
        public Bitmap SetBrightness(Bitmap bmp, float value)
        {
            int w = bmp.Width;
            int h = bmp.Height;
            Bitmap tmp = new Bitmap(w, h);
            // The last row adds value to R, G and B in 0–1 units; value 0.2 adds about 51 to each
            // 0–255 channel, and a negative value darkens.
            float[][] matrixItems ={ new float[]{1, 0, 0, 0, 0},
                  new float[]{0, 1, 0, 0, 0}, 
                  new float[]{0, 0, 1, 0, 0}, 
                  new float[]{0, 0, 0, 1, 0},
                  new float[]{value, value,value, 0, 1}}; 
            ColorMatrix colorMatrix = new ColorMatrix(matrixItems);
            ImageAttributes imgAttr = new ImageAttributes();
            imgAttr.SetColorMatrix(colorMatrix);
            Graphics g = Graphics.FromImage(tmp);
            // The finally block frees the Graphics even if DrawImage throws. bmp is disposed only
            // after a successful draw.
            try
            {
                Rectangle rect = new Rectangle(0, 0, w, h);
                g.DrawImage(bmp, rect, 0, 0, w, h, GraphicsUnit.Pixel, imgAttr);
            }
            finally
            {
                g.Dispose();
            }
            bmp.Dispose();
            return tmp;
        }
    }
}
