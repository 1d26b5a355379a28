/*
 * Records a control's drawing commands once and replays them on every paint. Draw replays the
 * commands at the canvas offset moved by Move, then the renderers chained with NextItem (further
 * parts of the same control, such as the lines of a caption), then those chained with Next. The
 * alpha set by SetAlpha scales every colour and image of the renderer and of its NextItem chain.
 * Rectangles are copied when recorded, since callers pass shared scratch rectangles.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace JalvoVan.Framework
{
	/// <summary>
	/// Recording calls only append; Clean empties the renderer so it can record a new set of
	/// commands.
	/// </summary>
	public class MRenderer
	{
		private abstract class Command
		{
			/// <summary>
			/// x and y are the renderer's origin on the canvas and alpha its 0..255 opacity, all
			/// supplied at replay.
			/// </summary>
			public abstract void	Draw(System.Drawing.Graphics g, int x, int y, int alpha);
		}

		private ArrayList<Command>	mCommands = new ArrayList<Command>();
		private MRenderer	mNext;
		private MRenderer	mNextItem;
		private int			mMoveX;
		private int			mMoveY;
		/// <summary>
		/// At 255 colours and images draw as recorded; BrushCommand ignores this value.
		/// </summary>
		private int			mAlpha = 255;

		public void		Clean()
		{
			// A recorded brush (a group's texture brush) is the renderer's: it goes with its command.
			for (int i = 0; i < mCommands.size(); i++)
			{
				BrushCommand	command = mCommands.get(i) as BrushCommand;
				if (command != null)	command.mBrush.Dispose();
			}
			mCommands.clear();
			mNext = null;
			mNextItem = null;
			mMoveX = 0;
			mMoveY = 0;
			mAlpha = 255;
		}

		/// <summary>
		/// Moves add up until Clean and are applied on top of the canvas offset read at each Draw,
		/// so a recording follows its control when only the offset changes.
		/// </summary>
		public void		Move(int x, int y)			{ mMoveX += x;	mMoveY += y; }
		public void		Next(MRenderer r)			{ mNext = r; }
		public void		NextItem(MRenderer r)		{ mNextItem = r; }

		public void		SetAlpha(int alpha)
		{
			// Only the NextItem chain takes the alpha; renderers linked by Next keep their own.
			for (MRenderer r = this; r != null; r = r.mNextItem)	r.mAlpha = alpha;
		}

		public void		Draw(MGraphics g)
		{
			// With A.Next = B and A.NextItem = A2 the order is A, A2, B, then B's items; a Next
			// set on A2 itself is not followed.
			for (MRenderer r = this; r != null; r = r.mNext) {
				for (MRenderer item = r; item != null; item = item.mNextItem) {
					// Each item adds only its own move to the canvas offset, so moves do not
					// accumulate along a chain.
					int		x = g.OffsetX() + item.mMoveX;
					int		y = g.OffsetY() + item.mMoveY;
					for (int i = 0; i < item.mCommands.size(); i++)	item.mCommands.get(i).Draw(g.Canvas(), x, y, item.mAlpha);
				}
			}
		}

		//----------------------------------------------------------------------------
		// recording
		public void		FillRect(Rect rect, uint color, uint borderColor)
		{
			mCommands.add(new FillCommand(rect, color, borderColor));
		}

		/// <summary>
		/// The renderer takes over the brush: Clean disposes it, so the caller must not dispose it
		/// or give it to another renderer.
		/// </summary>
		public void		FillRect(Rect rect, Brush brush)
		{
			mCommands.add(new BrushCommand(rect, brush));
		}

		public void		DrawImage(Bitmap image, int x, int y)
		{
			if (image == null)	return;
			mCommands.add(new ImageCommand(image, new Rectangle(0, 0, image.Width, image.Height), new Rectangle(x, y, image.Width, image.Height)));
		}

		public void		DrawImage(Bitmap image, Rect rect)
		{
			if (image == null)	return;
			mCommands.add(new ImageCommand(image, new Rectangle(0, 0, image.Width, image.Height), rect.toRectangle()));
		}

		/// <summary>
		/// Nine-patch: the image's columns x1..x2 and rows y1..y2 stretch to fill the rectangle,
		/// while the corners keep their size.
		/// </summary>
		public void		DrawImage(Bitmap image, Rect rect, int x1, int x2, int y1, int y2)
		{
			if (image == null)	return;
			int[]	sx = { 0, x1, x2, image.Width };
			int[]	sy = { 0, y1, y2, image.Height };
			// A 30-pixel-wide image with x1 = 10 and x2 = 20 in a rectangle from 0 to 100 gives
			// destination columns at 0, 10, 90 and 100, so source columns 10..20 stretch over 80
			// pixels.
			int[]	dx = { rect.left, rect.left + x1, rect.right - (image.Width - x2), rect.right };
			int[]	dy = { rect.top, rect.top + y1, rect.bottom - (image.Height - y2), rect.bottom };
			for (int row = 0; row < 3; row++) {
				for (int col = 0; col < 3; col++) {
					Rectangle	src = Rectangle.FromLTRB(sx[col], sy[row], sx[col + 1], sy[row + 1]);
					Rectangle	dst = Rectangle.FromLTRB(dx[col], dy[row], dx[col + 1], dy[row + 1]);
					// Empty pieces are skipped, such as the whole left column when x1 is 0, or the
					// middle when the rectangle is no larger than the corners.
					if (src.Width > 0 && src.Height > 0 && dst.Width > 0 && dst.Height > 0)
						mCommands.add(new ImageCommand(image, src, dst));
				}
			}
		}

		public void		DrawText(MFont font, int x, int y, string text, uint color)
		{
			if (text == null || text.Length == 0)	return;
			mCommands.add(new TextCommand(font, x, y, text, color));
		}

		//----------------------------------------------------------------------------
		// commands
		private static Color	ToColor(uint argb, int alpha)
		{
			// The colour's own alpha byte is scaled by the renderer's: 128 at alpha 128 gives 128
			// * 128 / 255 = 64.
			int		a = (int)(argb >> 24) * alpha / 255;
			return Color.FromArgb(a, Graphics.Native.NativeColor.FromArgb(argb));
		}

		private class FillCommand : Command
		{
			private Rectangle	mRect;
			private uint		mColor;
			private uint		mBorder;

			public FillCommand(Rect rect, uint color, uint border)
			{
				mRect = rect.toRectangle();
				mColor = color;
				mBorder = border;
			}

			public override void	Draw(System.Drawing.Graphics g, int x, int y, int alpha)
			{
				Rectangle	r = mRect;
				r.Offset(x, y);
				// A colour whose alpha byte is 0 draws nothing, so a border colour of 0 turns the
				// border off; the test uses the recorded byte before scaling.
				if ((mColor & 0xff000000) != 0) {
					using (SolidBrush brush = new SolidBrush(ToColor(mColor, alpha)))	g.FillRectangle(brush, r);
				}
				if ((mBorder & 0xff000000) != 0 && r.Width > 0 && r.Height > 0) {
					// Width and height less one keep the one-pixel outline inside the rectangle,
					// since DrawRectangle covers width + 1 pixels.
					using (Pen pen = new Pen(ToColor(mBorder, alpha)))	g.DrawRectangle(pen, r.X, r.Y, r.Width - 1, r.Height - 1);
				}
			}
		}

		private class BrushCommand : Command
		{
			private Rectangle	mRect;
			public Brush		mBrush;

			public BrushCommand(Rect rect, Brush brush)
			{
				mRect = rect.toRectangle();
				mBrush = brush;
			}

			public override void	Draw(System.Drawing.Graphics g, int x, int y, int alpha)
			{
				Rectangle	r = mRect;
				r.Offset(x, y);
				TextureBrush	texture = mBrush as TextureBrush;
				if (texture != null) {
					// Resetting before translating anchors the texture at the rectangle's top-left
					// on every replay instead of adding offsets across paints.
					texture.ResetTransform();
					texture.TranslateTransform(r.X, r.Y);
				}
				g.FillRectangle(mBrush, r);
			}
		}

		private class ImageCommand : Command
		{
			private Bitmap		mImage;
			private Rectangle	mSrc;
			private Rectangle	mDst;

			public ImageCommand(Bitmap image, Rectangle src, Rectangle dst)
			{
				mImage = image;
				mSrc = src;
				mDst = dst;
			}

			public override void	Draw(System.Drawing.Graphics g, int x, int y, int alpha)
			{
				Rectangle	r = mDst;
				r.Offset(x, y);
				// MImageManager.Resize takes the same lock on the bitmap, so a cached bitmap is
				// not drawn from by two threads at once.
				lock (mImage) {
					if (alpha >= 255) {
						g.DrawImage(mImage, r, mSrc, GraphicsUnit.Pixel);
						return;
					}
					if (alpha <= 0)	return;
					ColorMatrix		matrix = new ColorMatrix();
					// Matrix33 multiplies each pixel's alpha, so alpha 51 draws the image at 0.2
					// of its opacity.
					matrix.Matrix33 = alpha / 255f;
					using (ImageAttributes attributes = new ImageAttributes()) {
						attributes.SetColorMatrix(matrix);
						g.DrawImage(mImage, r, mSrc.X, mSrc.Y, mSrc.Width, mSrc.Height, GraphicsUnit.Pixel, attributes);
					}
				}
			}
		}

		private class TextCommand : Command
		{
			private MFont	mFont;
			private int		mX;
			private int		mY;
			private string	mText;
			private uint	mColor;

			public TextCommand(MFont font, int x, int y, string text, uint color)
			{
				mFont = font;
				mX = x;
				mY = y;
				mText = text;
				mColor = color;
			}

			public override void	Draw(System.Drawing.Graphics g, int x, int y, int alpha)
			{
				// mX and mY are relative to the renderer's origin; TEXT_FORMAT is the format
				// MGraphics.MeasureText uses, so measured widths match the drawn text.
				using (SolidBrush brush = new SolidBrush(ToColor(mColor, alpha)))
					g.DrawString(mText, mFont.ToDevFont(), brush, mX + x, mY + y, MGraphics.TEXT_FORMAT);
			}
		}
	}
}
