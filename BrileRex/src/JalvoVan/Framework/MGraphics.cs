/*
 * The framework's canvas over a System.Drawing.Graphics. Controls draw relative to an offset that
 * Offset moves; BeginLayer and EndLayer clip to a rectangle and restore the previous clip; the
 * visibility test culls what lies outside the current clip. Text is measured and drawn in one
 * typographic format, so measured widths match drawn text. Between paints the canvas is a
 * measuring surface, so code that lays out rows before the first paint can still measure text.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace JalvoVan.Framework
{
	public class MGraphics
	{
		private static Bitmap	mMeasureBitmap = new Bitmap(1, 1);

		public	Rect		mClipRect = new Rect();
		public	bool		mCheckVisible = true;
		public	bool		mCheckClip = true;
		public	bool		mAnimating;

		private System.Drawing.Graphics	mCanvas;
		private int			mOffX;
		private int			mOffY;
		private MFont		mFont;
		private Rect		mLayerClip = new Rect();
		private ArrayList<object[]>	mLayers = new ArrayList<object[]>();

		public static readonly StringFormat	TEXT_FORMAT = CreateTextFormat();

		private static StringFormat	CreateTextFormat()
		{
			StringFormat	format = (StringFormat)StringFormat.GenericTypographic.Clone();
			format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
			return format;
		}

		public MGraphics()
		{
			EndCanvas();
		}

		public void		Canvas(System.Drawing.Graphics canvas, int width, int height)
		{
			mCanvas = canvas;
			mCanvas.TextRenderingHint = TextRenderingHint.AntiAlias;
			mOffX = 0;
			mOffY = 0;
			mLayers.clear();

			RectangleF	clip = canvas.IsClipEmpty ? new RectangleF(0, 0, width, height) : canvas.ClipBounds;
			mClipRect.set((int)clip.Left, (int)clip.Top, (int)Math.Ceiling(clip.Right), (int)Math.Ceiling(clip.Bottom));
			mLayerClip.set(mClipRect.left, mClipRect.top, mClipRect.right, mClipRect.bottom);
		}

		public System.Drawing.Graphics	Canvas()	{ return mCanvas; }

		/// <summary>
		/// Leaves the paint's Graphics and returns to the measuring surface.
		/// </summary>
		public void		EndCanvas()
		{
			lock (mMeasureBitmap) {
				mCanvas = System.Drawing.Graphics.FromImage(mMeasureBitmap);
			}
			mCanvas.TextRenderingHint = TextRenderingHint.AntiAlias;
			mOffX = 0;
			mOffY = 0;
			mLayers.clear();
			mLayerClip.set(0, 0, int.MaxValue / 2, int.MaxValue / 2);
		}

		public int		OffsetX()	{ return mOffX; }
		public int		OffsetY()	{ return mOffY; }

		public void		Offset(int x, int y)
		{
			mOffX += x;
			mOffY += y;
		}

		/// <summary>
		/// True when the rectangle, given relative to the current offset, meets the current clip.
		/// </summary>
		public bool		IsVisible(int left, int top, int width, int height)
		{
			if (!mCheckVisible)	return true;

			int	l = left + mOffX;
			int	t = top + mOffY;
			return l < mLayerClip.right && t < mLayerClip.bottom && l + width > mLayerClip.left && t + height > mLayerClip.top;
		}

		/// <summary>
		/// Clips to the rectangle, relative to the current offset, until the matching EndLayer.
		/// </summary>
		public void		BeginLayer(int left, int top, int width, int height, bool group)
		{
			Rect	saved = new Rect(mLayerClip.left, mLayerClip.top, mLayerClip.right, mLayerClip.bottom);
			mLayers.add(new object[] { mCanvas.Save(), saved });
			if (!mCheckClip)	return;

			int	l = left + mOffX;
			int	t = top + mOffY;
			mLayerClip.set(Math.Max(l, saved.left), Math.Max(t, saved.top), Math.Min(l + width, saved.right), Math.Min(t + height, saved.bottom));
			mCanvas.SetClip(new Rectangle(l, t, width, height), CombineMode.Intersect);
		}

		public void		EndLayer(bool group)
		{
			if (mLayers.size() == 0)	return;

			object[]	layer = mLayers.get(mLayers.size() - 1);
			mLayers.remove(mLayers.size() - 1);
			mCanvas.Restore((GraphicsState)layer[0]);
			Rect	saved = (Rect)layer[1];
			mLayerClip.set(saved.left, saved.top, saved.right, saved.bottom);
		}

		public void		DrawBitmap(Bitmap bmp, int x, int y)
		{
			if (bmp == null)	return;
			mCanvas.DrawImage(bmp, x + mOffX, y + mOffY, bmp.Width, bmp.Height);
		}

		public void		FillRoundRect(int left, int top, int right, int bottom, int rx, int ry, uint color)
		{
			using (GraphicsPath path = RoundRect(left + mOffX, top + mOffY, right - left, bottom - top, rx, ry))
			using (SolidBrush brush = new SolidBrush(Graphics.Native.NativeColor.FromArgb(color))) {
				SmoothingMode	mode = mCanvas.SmoothingMode;
				mCanvas.SmoothingMode = SmoothingMode.AntiAlias;
				mCanvas.FillPath(brush, path);
				mCanvas.SmoothingMode = mode;
			}
		}

		public static GraphicsPath	RoundRect(int x, int y, int w, int h, int rx, int ry)
		{
			GraphicsPath	path = new GraphicsPath();
			int	dx = Math.Min(rx * 2, w);
			int	dy = Math.Min(ry * 2, h);
			if (dx <= 0 || dy <= 0) {
				path.AddRectangle(new Rectangle(x, y, w, h));
				return path;
			}
			path.AddArc(x, y, dx, dy, 180, 90);
			path.AddArc(x + w - dx, y, dx, dy, 270, 90);
			path.AddArc(x + w - dx, y + h - dy, dx, dy, 0, 90);
			path.AddArc(x, y + h - dy, dx, dy, 90, 90);
			path.CloseFigure();
			return path;
		}

		//----------------------------------------------------------------------------
		// text
		public void		SetFont(MFont font)		{ mFont = font; }

		/// <summary>
		/// Width of the text on one line in the current font, rounded up.
		/// </summary>
		public int		MeasureText(string text)
		{
			if (text == null || text.Length == 0)	return 0;
			SizeF	size = mCanvas.MeasureString(text, mFont.ToDevFont(), PointF.Empty, TEXT_FORMAT);
			return (int)Math.Ceiling(size.Width);
		}

		/// <summary>
		/// Size of the text wrapped at the given width, for example a long text at width 123 gives
		/// a width of at most 123 and the height of all its lines.
		/// </summary>
		public SizeF	MeasureText(string text, int width)
		{
			if (text == null || text.Length == 0)	return new SizeF(0, mFont.LineHeight());
			return mCanvas.MeasureString(text, mFont.ToDevFont(), width);
		}

		/// <summary>
		/// Cuts the text so that it and a trailing "..." fit the width; text that fits already is
		/// returned as it is.
		/// </summary>
		public string	EllipsisString(string text, int width)
		{
			if (MeasureText(text) <= width)	return text;

			string	dots = "...";
			for (int n = text.Length - 1; n > 0; n--) {
				string	s = text.Substring(0, n).TrimEnd() + dots;
				if (MeasureText(s) <= width)	return s;
			}
			return dots;
		}

		/// <summary>
		/// Splits the text into lines no wider than the width: at line breaks, after the last space
		/// that fits, or between characters when a word alone is too wide. maxLines above 0 stops
		/// after that many lines.
		/// </summary>
		public ArrayList<string>	SplitLines(string text, int width, int maxLines)
		{
			ArrayList<string>	lines = new ArrayList<string>();
			string[]	paragraphs = (text == null ? "" : text).Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');

			foreach (string paragraph in paragraphs) {
				string	rest = paragraph;
				do {
					int		n = FitLength(rest, width);
					if (n < rest.Length) {
						int		space = rest.LastIndexOf(' ', n - 1, n);
						if (space > 0)	n = space + 1;
					}
					lines.add(rest.Substring(0, n).TrimEnd());
					rest = rest.Substring(n);
					if (maxLines > 0 && lines.size() >= maxLines)	return lines;
				} while (rest.Length > 0);
			}
			return lines;
		}

		/// <summary>
		/// Number of leading characters that fit the width, at least one.
		/// </summary>
		private int		FitLength(string text, int width)
		{
			if (MeasureText(text) <= width)	return text.Length;

			int	lo = 1;
			int	hi = text.Length;
			while (lo < hi) {
				int	mid = (lo + hi + 1) / 2;
				if (MeasureText(text.Substring(0, mid)) <= width)	lo = mid;
				else												hi = mid - 1;
			}
			return lo;
		}
	}
}
