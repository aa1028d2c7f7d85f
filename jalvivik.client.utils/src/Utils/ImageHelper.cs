/*
 * Scans the installed GDI+ encoders and returns the first one whose FormatID equals the requested
 * format's Guid.
 */
using System;
using System.Drawing.Imaging;

namespace jalvivik.client.Utils
{
    public static class ImageHelper
    {
        /// <summary>
        /// 取图片格式的编码器，没有时为 null
        /// </summary>
        public static ImageCodecInfo GetImageCodecInfo(ImageFormat format)
        {
            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
            {
                if (codec.FormatID == format.Guid)
                    return codec;
            }
            return null;
        }
    }
}
