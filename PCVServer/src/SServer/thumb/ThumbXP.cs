/*
 * Thumbnails of pictures with System.Drawing: the picture scaled into reqWidth x reqHeight keeping
 * its aspect, saved as JPEG.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace SServer.thumb
{
    internal class ThumbXP : IThumbExtractor
    {
        /// <summary>
        /// Any failure, from reading the picture to saving the JPEG, is logged and gives false
        /// instead of an exception.
        /// </summary>
        public bool SaveThumbnail(string src, string target, int reqWidth, int reqHeight)
        {
            try
            {
                using (Image image = Image.FromFile(src))
                {
                    // The smaller ratio makes both sides fit: 1600x1200 into 160x160 gives
                    // min(0.1, 0.133) = 0.1, so 160x120; a picture smaller than the box is
                    // enlarged.
                    float scale = Math.Min((float)reqWidth / image.Width, (float)reqHeight / image.Height);
                    // Adding 0.5 rounds to the nearest pixel, and Max keeps a very thin side at
                    // least one pixel.
                    int width = Math.Max(1, (int)(image.Width * scale + 0.5f));
                    int height = Math.Max(1, (int)(image.Height * scale + 0.5f));

                    using (Bitmap thumb = new Bitmap(width, height))
                    {
                        using (Graphics g = Graphics.FromImage(thumb))
                        {
                            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            g.DrawImage(image, 0, 0, width, height);
                        }
                        thumb.Save(target, ImageFormat.Jpeg);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Program.Log.WriteLine("THUMB {0}: {1}", src, ex.Message);
                return false;
            }
        }
    }
}
