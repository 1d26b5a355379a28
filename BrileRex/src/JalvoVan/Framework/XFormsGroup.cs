/*
 * Implements a container control that owns its child list. It draws a background color, a border
 * and an optional background image, then its children, then a vertical scroll bar. When markup
 * asks for vertical scrolling, touch down, move and up go to a lazily created scroller, and wheel
 * deltas move ScrollY within its range. The scroll ranges are recomputed from the children's
 * extents whenever the cached look is rebuilt. ScrollX and ScrollY become the base class's child
 * offsets for drawing, hit testing and coordinate mapping.
 */
using System;

namespace JalvoVan.Framework
{
	#region Group
	public class XFormsGroup : XFormsControl
	{
		private	ArrayList<XFormsElement>		mChildren;
		/// <summary>
		/// Holds one of the SCROLL_ constants; markup can only set SCROLL_VERT.
		/// </summary>
		protected int			mScroll = SCROLL_NONE;
		/// <summary>
		/// Subtracted from child positions through ChildOffsetX and ChildOffsetY. The setters do
		/// not clamp; only the wheel handler does.
		/// </summary>
		protected	int			mScrollX;
		protected	int			mScrollY;
		/// <summary>
		/// Maximum scroll offsets: how far the children extend beyond the content area. Both are
		/// zero when scrolling is off.
		/// </summary>
		protected	int			mHorzScrollRange;
		protected	int			mVertScrollRange;
		protected	int			mScrollBarWidth = 4;
		protected	uint		mScrollBarColor = 0x77333333;
		protected	bool		mSmoothBackground;
		protected	bool		mStretchBackground;
		protected	bool		mTextureBrush;
		/// <summary>
		/// Created on the first touch down of a scrollable group.
		/// </summary>
		protected	MScroller	mScroller;

		public	int		ScrollX()				{ return mScrollX; }
		public	void	ScrollX(int value)		{ mScrollX = value; }
		public	int		ScrollY()				{ return mScrollY; }
		public	void	ScrollY(int value)		{ mScrollY = value; }

		/// <summary>
		/// Relative move with no clamping and no redraw.
		/// </summary>
		public void	Scroll(int x, int y)			{ mScrollX += x;			mScrollY += y; }
		public int	HorzScrollRange()				{ return mHorzScrollRange;	}
		/// <summary>
		/// The setter flags the cache; Rebuild writes the field directly because it already runs
		/// during a cache rebuild.
		/// </summary>
		protected void HorzScrollRange(int value)	{ mHorzScrollRange = value;	UIChanged(); }
		public int	VertScrollRange()				{ return mVertScrollRange;	}
		protected void VertScrollRange(int value)	{ mVertScrollRange = value;	UIChanged(); }

		public int		ScrollBarWidth()		{ return mScrollBarWidth;			}
		public void		ScrollBarWidth(int value) { mScrollBarWidth = value;		UIChanged(); }
		public uint		ScrollBarColor()		{ return mScrollBarColor;			}
		public void		ScrollBarColor(uint value)	{ mScrollBarColor = value;	UIChanged(); }

		public bool		SmoothBackground()		{ return mSmoothBackground;			}
		public void		SmoothBackground(bool value) { mSmoothBackground = value;	UIChanged();	}

		public bool		StretchBackground()		{ return mStretchBackground;		}
		public void		StretchBackground(bool value) { mStretchBackground = value;	UIChanged(); }

		public void		TextureBrush(bool value)	{ mTextureBrush = value;		UIChanged();	}
		public bool		TextureBrush()				{ return mTextureBrush;			}

		public bool		IsScrolling() { return mScroller != null && mScroller.Scrolling();	}

		// Scroll status
		public static	int		SCROLL_NONE	= 0;
		public static	int		SCROLL_VERT	= 1;
		public static	int		SCROLL_HORZ	= 2;

		public XFormsGroup()
		{
			Style().BackgroundColor = 0xff000000;
		}

		public override ArrayList<XFormsElement>	ChildList(bool alloc)
		{
			// Creates the list only when alloc is true, so read-only callers get null for a
			// childless group; drawing and hit testing check for this.
			if (alloc && mChildren == null) {
				mChildren = new ArrayList<XFormsElement>();
			}
			return mChildren;
		}

		public override void	OnInitialize()
		{
			base.OnInitialize();

			// Scrolling
			mHitable = CanScroll();
		}

		protected override void	OnDrawCached(MGraphics g, MRenderer r)
		{
			Rect		rect = DisplayRect();

			r.FillRect(rect, Style().BackgroundColor, Style().BorderColor);

			string						path = Style().BackgroundImage;
			if (path != null) {
				path = Window().MapPath(path);
				Style().DeflateBorder(rect);
				Context			context = AppWindow().Context();
				System.Drawing.Bitmap		bmp = MImageManager.GetImageFromAssets(path, AppWindow().Context());
				if (bmp != null) {
					// The image modes are exclusive in this order: the texture brush tiles, smooth
					// resizes to the exact size when it differs, stretch scales at draw time, and
					// otherwise the image is drawn at natural size at the top-left.
					if (mTextureBrush) {
						System.Drawing.TextureBrush	brush = new System.Drawing.TextureBrush(bmp);
						r.FillRect(rect, brush);
					} else if (mSmoothBackground) {
						int			w = bmp.Width;
						int			h = bmp.Height;
						if (w != rect.width() || h != rect.height()) {
							bmp = MImageManager.Resize(path, context, rect.width(), rect.height());
						}
						r.DrawImage(bmp, rect.left, rect.top);
					} else if (mStretchBackground) {
						r.DrawImage(bmp, rect);
					} else {
						r.DrawImage(bmp, rect.left, rect.top);
					}
				}
			}
			// Ranges are refreshed on every cache rebuild, so a change in child layout affects
			// scrolling only after UIChanged.
			Rebuild();
		}

		protected virtual void	Rebuild()
		{
			// For example, children reaching bottom 500 in a content height of 300 give a vertical
			// range of 200; content smaller than the area gives 0.
			if (mScroll != SCROLL_NONE) {
				// Extents start at 0, so children at negative positions never reduce the range.
				int			maxRight = 0;
				int			maxBottom = 0;

				ArrayList<XFormsElement>	list = ChildList(false);
				int			count = 0;
				if (list != null)	count = list.size();

				for (int i = 0; i < count; i++) {
					XFormsControl		c = (XFormsControl)list.get(i);
					int		right = c.Style().Left + c.Style().Width;
					int		bottom = c.Style().Top + c.Style().Height;
					if (right > maxRight)			maxRight = right;
					if (bottom > maxBottom)			maxBottom = bottom;
				}
				Rect		rect = ContentRect();
				mHorzScrollRange = Math.Max(0, maxRight - rect.width());
				mVertScrollRange = Math.Max(0, maxBottom - rect.height());
				return;
			}
			mHorzScrollRange = 0;
			mVertScrollRange = 0;
		}

		protected override bool CanScroll()
		{
			return !(mScroll == SCROLL_NONE);
		}

		protected	MScroller		CreateScroller()
		{
			return new MScrollerV();
		}

		// Touch event
		public override void OnTouchDown(XFormsControl target, int x, int y)
		{
			if (CanScroll()) {
				// The scroller is created lazily and receives this group and the original target.
				if (mScroller == null) {
					mScroller = CreateScroller();
				}
				mScroller.OnTouchDown(this, target, x, y);
			}
		}

		public override void OnTouchUp(XFormsControl target, int x, int y)
		{
			if (CanScroll()) {
				// Relies on OnTouchDown having created mScroller earlier in the same gesture;
				// OnTouchMove relies on it too.
				mScroller.OnTouchUp(x, y);
			}
		}

		public override void OnTouchMove(XFormsControl target, int x, int y)
		{
			if (CanScroll()) {
				mScroller.OnTouchMove(x, y);
			}
		}

		public override	void OnTouchWheel(XFormsControl target, int x, int y, int delta)
		{
			if (CanScroll()) {
				// A positive delta scrolls toward 0, and the result is clamped to 0 through
				// mVertScrollRange. For example, with range 200, ScrollY 180 and delta -120 gives
				// 300, clamped to 200.
				ScrollY(ScrollY() - delta);
				if (ScrollY() < 0) {
					ScrollY(0);
				} else if (ScrollY() > mVertScrollRange) {
					ScrollY(mVertScrollRange);
				}
				Redraw();
			}
		}

		public override	void OnTouchDownCancel()
		{
		}

		protected override	int ChildOffsetX()
		{
			// The scroll offsets become the child offsets used by base drawing, hit testing and
			// coordinate conversion.
			return mScrollX;
		}

		protected override	int ChildOffsetY()
		{
			return mScrollY;
		}

		// Drawing
		protected override void	OnDraw(MGraphics g)
		{
			base.OnDraw(g);
		}

		protected override void	OnDrawChildren(MGraphics g)
		{
			// The scroll bar is drawn after the children so that it sits on top.
			base.OnDrawChildren(g);
			OnDrawScrollBar(g);
		}

		protected	void	OnDrawScrollBar(MGraphics g)
		{
			// Shown only while the scroller is active and only for vertical content.
			if (mScroller == null || !mScroller.Scrolling())	return;

			int		pad = mScrollBarWidth / 2;

			Rect		rect = DisplayRect();
			if (VertScrollRange() <= 0)				return;

			rect.top += pad;
			rect.bottom -= pad;

			int		rectHeight = rect.height();
			int		range = VertScrollRange();
			int		maxSize = rectHeight + range;
			int		curPos = ScrollY();

			// The bar height is proportional to the visible share, with a minimum of 48. For
			// example, height 300 and range 200 give 300 * 300 / 500 = 180; at ScrollY 100, the
			// bar top is 120 * 100 / 200 = 60.
			int		barH = Math.Max(48, (int)(rectHeight * ((float)rectHeight / maxSize)));
			int		barTop = (int)(((float)(rectHeight-barH) * curPos / range) + 0.5f);
			int		top = rect.top + barTop;
			int		bottom = rect.top + barTop + barH;

			// Clamps the bar inside the padded rectangle.
			if (top < rect.top)			top = rect.top;
			if (bottom > rect.bottom)	bottom = rect.bottom;
			g.FillRoundRect(rect.right-mScrollBarWidth-3, top, rect.right-3, bottom, pad, pad, mScrollBarColor);
		}

		protected override bool OnSetAttribute(string name, string value)
		{
			if (name.Equals("scroll")) {
				// Scroll values without vertical leave the mode unchanged; every name handled here
				// returns true.
				if (value.IndexOf("vertical") != -1) {
					mScroll = SCROLL_VERT;
				}
			} else if (name.Equals("scrollbarcolor")) {
				ScrollBarColor(MUtils.ToColor(value));
			} else if (name.Equals("scrollbarwidth")) {
				ScrollBarWidth(MUtils.ToInt(value));
			} else if (name.Equals("smoothbackground")) {
				SmoothBackground(MUtils.ToBoolean(value));
			} else if (name.Equals("stretchbackground")) {
				StretchBackground(MUtils.ToBoolean(value));
			} else if (name.Equals("texturebrush")) {
				TextureBrush(MUtils.ToBoolean(value));
			} else {
				return base.OnSetAttribute(name, value);
			}
			return true;
		}
	}
	#endregion // Group
}
