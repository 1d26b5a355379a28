/*
 * Loads and caches the bitmaps the controls draw, by full path. A file that is missing or not an
 * image gives null and is not cached, so a picture that is downloaded later shows on the next draw.
 */
using System;
using System.Drawing;
using System.IO;

namespace JalvoVan.Framework
{
	public class MImageManager
	{
		private static HashMap<string, Bitmap>	mImages = new HashMap<string, Bitmap>();

		public static Bitmap	GetImageFromAssets(string path, Context context)
		{
			if (path == null || path.Length == 0)	return null;
			lock (mImages) {
				Bitmap	bmp = mImages.get(path);
				if (bmp != null)	return bmp;

				try {
					if (!File.Exists(path))	return null;
					using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(path)))
					using (Image image = Image.FromStream(stream)) {
						bmp = new Bitmap(image);
					}
					mImages.put(path, bmp);
				} catch (Exception e) {
					MUtils.WriteLog("MImageManager::GetImageFromAssets", path + " " + e.Message);
				}
				return bmp;
			}
		}

		/// <summary>
		/// The image scaled to width x height, kept in the cache beside the original.
		/// </summary>
		public static Bitmap	Resize(string path, Context context, int width, int height)
		{
			Bitmap	src = GetImageFromAssets(path, context);
			if (src == null || width <= 0 || height <= 0)	return src;

			string	key = path + "|" + width + "x" + height;
			lock (mImages) {
				Bitmap	bmp = mImages.get(key);
				if (bmp == null) {
					bmp = new Bitmap(width, height);
					using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp)) {
						g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
						lock (src)	g.DrawImage(src, 0, 0, width, height);
					}
					mImages.put(key, bmp);
				}
				return bmp;
			}
		}

		/// <summary>
		/// Downloads url to path (Common.Util.DownloadFile) and drops what the cache held for
		/// that path; gives id, or null when the download failed.
		/// </summary>
		public static string	Download(string url, string id, string path)
		{
			string	result = Common.Util.DownloadFile(url, id, path);
			lock (mImages) {
				mImages.Remove(path);
			}
			return result;
		}
	}
}
