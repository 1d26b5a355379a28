/*
 * Serves as the base for every drawable control. It keeps visibility, enabled state, style and a
 * cached renderer, and walks the parent chain to reach its window and app window. Draw shifts the
 * graphics to the control's position and rebuilds the cached renderer through OnDrawCached only
 * when UIChanged has flagged it. It then calls OnDraw and OnDrawChildren, which recurse into
 * children inside a layer shifted by the scroll offset. HitTarget walks the same tree in reverse
 * child order to find the deepest control under a point. Click callbacks post events, and inside a
 * repeat item the enclosing repeat posts them with its click index.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace JalvoVan.Framework
{
	public class XFormsControl : XFormsElement
	{
		/// <summary>
		/// Empty by default, so the Length checks in OnInitialize skip registration.
		/// </summary>
		protected string mRef = "";

		public	string	Ref()					{ return mRef; }
		public	void	Ref(string value)		{ mRef = value; }

		/// <summary>
		/// Starts from this control itself and returns the first XFormsAppWindow on the way up, or
		/// null when the chain has none.
		/// </summary>
		public XFormsAppWindow	AppWindow()
		{
			XFormsElement	window;
			for (window = this; window != null; window = window.Parent())	{
				if (window is XFormsAppWindow)	return (XFormsAppWindow)window;
			}
			return null;
		}

		/// <summary>
		/// Only an XFormsAppWindow returns itself; any other control, including a nested
		/// XFormsWindow, searches from its parent, so a nested window gets its enclosing window.
		/// </summary>
		public XFormsWindow	Window()
		{
			if (this is XFormsAppWindow)	return (XFormsWindow)this;

			XFormsElement	window;
			for (window = Parent(); window != null; window = window.Parent())	{
				if (window is XFormsWindow)	return (XFormsWindow)window;
			}
			return null;
		}

		protected	bool		mVisible = true;
		protected	bool		mEnable = true;
		/// <summary>
		/// When set, Redraw asks the app window to repaint only this control's window rectangle
		/// instead of the whole window.
		/// </summary>
		protected	bool		mRedrawClip;
		protected	MStyle		mStyle = new MStyle();
		public		bool		mHitable = true;
		/// <summary>
		/// Dirty flag for the cached renderer. It starts true so the first Draw builds the cache,
		/// and Enable, AlphaBlend and the group setters raise it through UIChanged.
		/// </summary>
		protected	bool		mUIChanged = true;
		/// <summary>
		/// While true, Draw returns at once and skips this control and all its children.
		/// </summary>
		public		bool		mLockDraw = false;
		/// <summary>
		/// Optional hook around drawing. PreDraw returning true suppresses the renderer, OnDraw and
		/// the children pass, but PostDraw still runs.
		/// </summary>
		public		IDrawingCapture	mCapture = null;

		public interface IDrawingCapture
		{
			bool	PreDraw(MGraphics g, XFormsControl target);
			void	PreRenderer(MRenderer r, XFormsControl target);
			void	PostDraw(MGraphics g, XFormsControl target);
		}

		protected	object					mData;
		protected	MRenderer			mRenderer;

		public		bool					Visible()			{ return mVisible;	}
		public virtual void				Visible(bool value)
		{
			mVisible = value;
			// The layout notification runs only once the element has loaded, and it recurses
			// through the children.
			if (mLoaded)	OnLayouted(true);
		}

		public		bool					Enable()			{ return mEnable;	}
		/// <summary>
		/// Flags the cache so the next Draw rebuilds the look for the new state.
		/// </summary>
		public		void					Enable(bool value)	{ mEnable = value;	UIChanged(); }

		public virtual Control		NativeView()	{ return null; }

		/// <summary>
		/// A hidden ancestor hides this control even when its own flag is true. Each parent is cast
		/// to XFormsControl on the way up.
		/// </summary>
		public bool	IsVisible()
		{
			if (!Visible())	return false;

			XFormsControl	c = (XFormsControl)mParent;
			while (c != null) {
				if (!c.Visible())	return false;
				c = (XFormsControl)c.mParent;
			}
			return true;
		}

		public bool	IsEnable()
		{
			if (!Enable())	return false;

			XFormsControl	c = (XFormsControl)mParent;
			while (c != null) {
				if (!c.Enable())	return false;
				c = (XFormsControl)c.mParent;
			}
			return true;
		}

		public MEvent		DispatchEvent(string name)
		{
			return DispatchEvent(name, null);
		}

		/// <summary>
		/// Sends the event synchronously, with this control as its source, through the owning
		/// window; a window sends it to itself. PostDispatchEvent below follows the same routing
		/// but queues the event.
		/// </summary>
		public MEvent		DispatchEvent(string name, Object param)
		{
			if (this is XFormsWindow)	return ((XFormsWindow)this).DispatchEvent(new MEvent(name, this, param));

			return Window().DispatchEvent(new MEvent(name, this, param));
		}

		public void			PostDispatchEvent(string name)
		{
			PostDispatchEvent(name, null);
		}

		public void			PostDispatchEvent(string name, Object param)
		{
			if (this is XFormsWindow) {
				((XFormsWindow)this).PostDispatchEvent(new MEvent(name, this, param));
				return;
			}

			Window().PostDispatchEvent(new MEvent(name, this, param));
		}

		public virtual void	Redraw()
		{
			if (!ValidElement())	return;

			// WindowRect(null) gives this control's full area in window coordinates, so only that
			// area is repainted.
			if (!mRedrawClip)	AppWindow().Redraw();
			else				AppWindow().Redraw(this, WindowRect(null));
		}

		public virtual object		Value()				{ return null; }
		public virtual void		Value(Object value)	{ }
		public object				Data()				{ return mData; }
		public void				Data(object value)	{ mData = value; }
		public		MStyle			Style()				{ return mStyle; }
		public		bool			FastRedraw()		{ return mRedrawClip; }
		public		void			RedrawClip(bool value)	{ mRedrawClip = value; }

		/// <summary>
		/// Renders this control and its children at the bitmap origin into a new 32-bit ARGB bitmap
		/// sized from the style. It returns null when the width or height is zero or negative, and
		/// it rebuilds the cached renderer only if it is flagged.
		/// </summary>
		public System.Drawing.Bitmap		Capture(bool useAlpha)
		{
			System.Drawing.Bitmap	bmp = null;
			int	width = Style().Width;
			int	height = Style().Height;

			if (width <= 0 || height <= 0)	return null;

			bmp = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			MGraphics				g = new MGraphics();
			g.Canvas(System.Drawing.Graphics.FromImage(bmp), Style().Width, Style().Height);

			if (mRenderer == null)	mRenderer = new MRenderer();

			if (mUIChanged) {
				mRenderer.Clean();
				OnDrawCached(g, mRenderer);
				mUIChanged = false;
			}
			mRenderer.Draw(g);
			OnDraw(g);

			OnDrawChildren(g);
			g.Canvas().Dispose();
			return bmp;
		}

		public void		SetFocus()
		{
			AppWindow().Focus(this);
		}

		public void		KillFocus()
		{
			// Losing focus means handing focus to the app window itself.
			AppWindow().Focus(AppWindow());
		}

		public XFormsControl()
		{
		}

		/// <summary>
		/// Moves the entry in the window's id table: the old id is mapped to null before the new id
		/// is mapped to this control, and empty ids are never registered.
		/// </summary>
		public override void	Id(string value)
		{
			if (mId.Length > 0)	Window().SetId(mId, null);
			mId = value;
			if (mId.Length > 0)	Window().SetId(mId, this);
		}

		public override void	OnInitialize()
		{
			base.OnInitialize();
			// Inside a repeat item, the id and ref are also registered on that item, so each
			// repeated copy can be looked up on its own.
			XFormsRepeat.Item		item = RepeatItem();
			if (item != null) {
				if (mId.Length > 0)		item.SetId(mId, this);
				if (mRef.Length > 0)	item.SetRef(mRef, this);
			}
		}

		protected bool IsDown()
		{
			return AppWindow().DownTarget() == this;
		}

		public void Draw(MGraphics g)
		{
			if (mLockDraw)	return;

			int	offX = g.OffsetX();
			int	offY = g.OffsetY();
			try {
				if (!IsVisible())	return;
				// Culls by the style rectangle at the current graphics offset, skipping controls
				// outside the visible area.
				if (!g.IsVisible(mStyle.Left, mStyle.Top, mStyle.Width, mStyle.Height))	return;
				
				int	x = mStyle.Left;
				int	y = mStyle.Top;

				// Cached drawing and children use coordinates relative to this control, and the
				// offset is undone after PostDraw, so these two steps must stay paired.
				g.Offset(x, y);

				bool	draw = true;
				if (mCapture != null)	draw = !mCapture.PreDraw(g, this);

				if (draw) {
					// ValidElement(false) can drop the renderer, so recreating it here also forces
					// a rebuild.
					if (mRenderer == null) {
						mRenderer = new MRenderer();
						mUIChanged = true;
					}
					if (mUIChanged) {
						// Clears the old drawing commands before OnDrawCached records new ones.
						mRenderer.Clean();
						OnDrawCached(g, mRenderer);

						// Alpha is applied after recording so that it covers everything the
						// subclass drew.
						if (Style().AlphaBlend != 255)	mRenderer.SetAlpha(mStyle.AlphaBlend);

						mUIChanged = false;
					}
					if (mCapture != null)	mCapture.PreRenderer(mRenderer, this);

					mRenderer.Draw(g);

					OnDraw(g);

					OnDrawChildren(g);
				}
				if (mCapture != null) mCapture.PostDraw(g, this);

				g.Offset(-x, -y);

			} catch (Exception e) {
				// Any exception in this control's drawing or its subtree is logged and not
				// rethrown, so the caller goes on drawing the remaining siblings; the offset goes
				// back to where it was before this control, so they draw in their places.
				MUtils.WriteLog("XFormsControl::Draw", e);
				g.Offset(offX - g.OffsetX(), offY - g.OffsetY());
			}
		}

		// Override
		protected virtual void	OnDraw(MGraphics g)
		{
		}

		/// <summary>
		/// Records this control's static look into the renderer. Draw calls it only when the cache
		/// is flagged, so per-frame drawing belongs in OnDraw.
		/// </summary>
		protected virtual void	OnDrawCached(MGraphics g, MRenderer r)
		{
		}

		/// <summary>
		/// Draws children in a layer sized to the content rectangle, shifted by the content origin
		/// and by minus the scroll offset. For example, with content top 10 and scroll Y 100, a
		/// child at Top 150 lands 60 pixels below this control's top.
		/// </summary>
		protected virtual	void	OnDrawChildren(MGraphics g)
		{
			ArrayList<XFormsElement>	list = ChildList(false);
			if (list == null)	return;

			int	count = list.size();
			if (count == 0)		return;

			Rect	clip = ContentRect();
			int		scrollX = ChildOffsetX();
			int		scrollY = ChildOffsetY();

			int		x = clip.left;
			int		y = clip.top;
			int		w = clip.width();
			int		h = clip.height();

			g.Offset(x, y);
			bool	group = this is XFormsGroup;
			g.BeginLayer(0, 0, w, h, group);

			g.Offset(-scrollX, -scrollY);

			// Children whose top lies below the scroll position plus the content height are
			// skipped without drawing.
			int		scrollBottom = scrollY + h;
			for (int i = 0; i < count; i++) {
				XFormsControl	c = (XFormsControl)list.get(i);

				if (c.Visible())	{
					int	top = c.Style().Top;
					int	bottom = top + c.Style().Height;
					if (bottom >= 0 && top <= scrollBottom)	c.Draw(g);	// Check Culling
				}
			}
			// Offsets are undone in the reverse order of their application.
			g.Offset(scrollX, scrollY);

			g.EndLayer(group);
			g.Offset(-x, -y);
		}

		// Calc
		public Rect	ContentRect()
		{
			// Strips margin, then border, then padding from the client rectangle, giving the area
			// where children are placed, relative to this control's top-left.
			MStyle	style = Style();
			return style.DeflatePadding(style.DeflateBorder(style.DeflateMargin(ClientRect())));
		}

		public Rect	DisplayRect()
		{
			return Style().DeflateMargin(ClientRect());
		}

		public Rect	ClientRect()
		{
			// Returns the shared static mTempRect, so the next ClientRect, WindowRect or HitTest
			// call anywhere overwrites the result; copy it if it must live longer.
			mTempRect.set(0, 0, Style().Width, Style().Height);
			return mTempRect;
		}

		/// <summary>
		/// With null, maps this whole control; otherwise maps the given rectangle, taken in this
		/// control's own coordinates, into window coordinates. The result is the shared mTempRect
		/// as well.
		/// </summary>
		public	Rect	WindowRect(Rect retRect)
		{
			int		width, height;

			if (retRect == null) {
				width = Style().Width;
				height = Style().Height;
				mTempPoint.set(0, 0);
			} else {
				width = retRect.width();
				height = retRect.height();
				mTempPoint.set(retRect.left, retRect.top);
			}
			ClientToWindow(mTempPoint);
			mTempRect.set(mTempPoint.x, mTempPoint.y, mTempPoint.x + width, mTempPoint.y + height);

			return mTempRect;
		}

		protected static	Point					mTempPoint = new Point();
		protected static	Rect					mTempRect = new Rect();

		/// <summary>
		/// Adds this control's position, then for each ancestor adds its position plus its content
		/// origin minus its scroll offset. For example, Left 10 inside a group at Left 20 with
		/// content left 5 and ScrollX 30 gives 10 + 20 + 5 - 30 = 5.
		/// </summary>
		protected void ClientToWindow(Point point)
		{
			point.x += Style().Left;
			point.y += Style().Top;

			XFormsControl	c;
			for (c = (XFormsControl)Parent(); c != null; c = (XFormsControl)c.Parent())
			{
				Rect	r = c.ContentRect();
				int		l = c.Style().Left + r.left - c.ChildOffsetX();
				int		t = c.Style().Top  + r.top  - c.ChildOffsetY();

				point.x += l;
				point.y += t;
			}
		}

		/// <summary>
		/// Inverse of ClientToWindow: it subtracts the same terms.
		/// </summary>
		protected void WindowToClient(Point point)
		{
			point.x -= Style().Left;
			point.y -= Style().Top;
			for (XFormsControl c = (XFormsControl)Parent(); c != null; c = (XFormsControl)c.Parent()) {
				Rect	r = c.ContentRect();
				int		l = c.Style().Left + r.left   - c.ChildOffsetX();
				int		t = c.Style().Top  + r.top    - c.ChildOffsetY();

				point.x -= l;
				point.y -= t;
			}
		}

		// Hit Test
		protected	bool	HitTest(int x, int y)
		{
			// Checks only this control's own flags, not its ancestors', and tests the point
			// against the style rectangle in parent content coordinates. It overwrites mTempRect.
			if (!Visible() || !Enable())	return false;

			mTempRect.left =	Style().Left;
			mTempRect.top =		Style().Top;
			mTempRect.right = mTempRect.left + Style().Width;
			mTempRect.bottom = mTempRect.top + Style().Height;
		
			return mTempRect.contains(x, y);
		}

		/// <summary>
		/// Expects x and y in the parent's content coordinates. On a hit, it converts them into
		/// this control's child coordinates and asks the children from last to first, so the child
		/// drawn on top wins. It returns the deepest hit, or this control when no child matches.
		/// </summary>
		public virtual XFormsControl	HitTarget(int x, int y)
		{
			if (!IsVisible())	return null;

			bool	hit = HitTest(x, y);
			if (!hit)			return null;

			// Transform client
			ArrayList<XFormsElement>	list = ChildList(false);
			if (list != null) {
				Rect	cr = ContentRect();
				int		offL = Style().Left + cr.left - ChildOffsetX();
				int		offT = Style().Top + cr.top - ChildOffsetY();

				x -= offL;
				y -= offT;

				OnChildHitTarget(x, y);

				int		scrollX = 0;
				int		scrollY = 0;
				// Only groups have a scroll position; other controls cull against an unscrolled
				// window.
				if (this is XFormsGroup) {
					XFormsGroup		group = (XFormsGroup)this;
					scrollX = group.ScrollX();
					scrollY = group.ScrollY();
				}

				int		culTop = scrollY - 0;
				int		culBottom = Style().Height + scrollY + 0;
				int		culLeft = scrollX - 0;
				int		culRight = Style().Width + scrollX + 0;

				int	count = list.size();
				// Children lying wholly outside the window of this control's size, shifted by the
				// scroll position, are skipped before recursing.
				for (int i = count - 1; i >= 0; i--) {
					XFormsControl	c = (XFormsControl)list.get(i);

					// Culling
					if (c.Style().Top + c.Style().Height < culTop)		continue;
					if (c.Style().Top > culBottom)						continue;
					if (c.Style().Left + c.Style().Width < culLeft)		continue;
					if (c.Style().Left > culRight)						continue;

					XFormsControl		child = c.HitTarget(x, y);
					if (child != null)	return child;
				}

				x += offL;
				y += offT;
			}
			return this;
		}

		// Override virtual func
		protected virtual void					OnChildHitTarget(int x, int y)	{}

		public virtual void			OnTouchActivate()													{}
		public virtual void			OnTouchDown(XFormsControl target, int x, int y)					{}
		public virtual void			OnTouchUp(XFormsControl target, int x, int y)						{}
		public virtual void			OnTouchDownRight(XFormsControl target, int x, int y)				{}
		public virtual void			OnTouchUpRight(XFormsControl target, int x, int y)				{}
		public virtual void			OnTouchDownRightCancel()												{}
		public virtual void			OnClickRight()
		{
			// Outside a repeat, the plain event is posted from this control. Inside one, the
			// item's parent repeat posts the item event with its ClickIndex, so handlers see which
			// row was hit; OnClick and OnDblClick follow the same rule.
			XFormsRepeat.Item		item = RepeatItem();
			if (item == null) {
				PostDispatchEvent(MEvent.ON_CLICK_RIGHT);
				return;
			}

			XFormsRepeat	group = (XFormsRepeat)item.Parent();
			int				clickIndex = group.ClickIndex();
			group.PostDispatchEvent(MEvent.ON_ITEM_CLICK_RIGHT, clickIndex);
		}
		public virtual void			OnTouchMove(XFormsControl target, int x, int y)					{}
		public virtual void			OnTouchWheel(XFormsControl target, int x, int y, int delta)		{}
		public virtual void			OnTouchDownCancel()													{}
		public virtual void			OnTouchScrollPause()													{}
		public virtual void			OnTouchScrollPauseCancel()											{}
		public virtual void			OnClick()
		{
			XFormsRepeat.Item		item = RepeatItem();
			if (item == null) {
				PostDispatchEvent(MEvent.ON_CLICK);
				return;
			}

			XFormsRepeat	group = (XFormsRepeat)item.Parent();
			int				clickIndex = group.ClickIndex();
			group.PostDispatchEvent(MEvent.ON_ITEM_CLICK, clickIndex);
		}
		public virtual void			OnDblClick()
		{
			XFormsRepeat.Item		item = RepeatItem();
			if (item == null) {
				PostDispatchEvent(MEvent.ON_DBLCLICK);
				return;
			}

			XFormsRepeat	group = (XFormsRepeat)item.Parent();
			int				clickIndex = group.ClickIndex();
			group.PostDispatchEvent(MEvent.ON_ITEM_DBLCLICK, clickIndex);
		}

		public virtual void			OnFocus(XFormsControl prev)													{
			// Focus and blur are dispatched synchronously, unlike clicks, which are posted; the
			// parameter carries the other control in the focus change.
			MEvent			evt = new MEvent(MEvent.ON_FOCUS, this, prev);
			if (this is XFormsWindow)	((XFormsWindow)this).DispatchEvent(evt);
			else						Window().DispatchEvent(evt);
		}

		public virtual void			OnBlur(XFormsControl next)													{
			MEvent			evt = new MEvent(MEvent.ON_BLUR, this, next);
			if (this is XFormsWindow)	((XFormsWindow)this).DispatchEvent(evt);
			else						Window().DispatchEvent(evt);
		}

		public virtual	void			OnScroll(int	status, XFormsControl container)
		{
			// Status 1 stops at this control; every other status is passed to each child.
			if (status == 1)	return;
			ArrayList<XFormsElement>	list = ChildList(false);
			if (list == null)			return;

			for (int i = 0, n = list.size(); i < n; i++) {
				XFormsControl	fc = (XFormsControl)list.get(i);
				fc.OnScroll(status, container);
			}
		}

		protected void	OnCached(bool cached)
		{
			// Marks the subtree invalid while cached and valid again when restored. Windows keep
			// their own state but still recurse, and invalidating drops each renderer through
			// ValidElement.
			if (!(this is XFormsWindow)) {
				if (cached)	ValidElement(false);
				else		ValidElement(true);
			}

			ArrayList<XFormsElement>	list = ChildList(false);
			if (list == null)				return;

			for (int i = 0, n = list.size(); i < n; i++) {
				XFormsControl	fc = (XFormsControl)list.get(i);
				fc.OnCached(cached);
			}
		}

		protected virtual bool	CanScroll() { return false; }

		public XFormsControl	ScrollContainer()
		{
			// Nearest control that can scroll, starting with this one, or null when there is none.
			for (XFormsControl ret = this; ret != null; ret = (XFormsControl)ret.Parent()) {
				if (ret.CanScroll())	return ret;
			}
			return null;
		}

		protected virtual int	ChildOffsetX() { return 0; }
		protected virtual int	ChildOffsetY() { return 0; }

		public void		UIChanged()					{ mUIChanged = true; }

		public override void	ValidElement(bool value)
		{
			base.ValidElement(value);
			// Dropping the renderer frees the cached drawing; Draw recreates it and forces a
			// rebuild.
			if (!value)	mRenderer = null;
		}

		protected XFormsRepeat.Item	RepeatItem()
		{
			for (XFormsElement c = Parent(); c != null; c = c.Parent()) {
				if (c is XFormsRepeat.Item)	return (XFormsRepeat.Item)c;
			}
			return null;
		}

		/// <summary>
		/// Builds a depth-first chain of renderers for the subtree, each moved to its absolute
		/// offset and linked with Next. Without a parent it returns the head; otherwise it returns
		/// the last renderer added, so the caller can chain the next sibling after it. Hidden
		/// controls still get an empty renderer.
		/// </summary>
		public	MRenderer	Renderer(MGraphics g, MRenderer parent, int offX, int offY)	{
			MRenderer	ret = null;

			MRenderer	r = new MRenderer();

			if (Visible()) {
				OnDrawCached(g, r);
			}
			r.Move(offX, offY);

			// Children sit inside the content area, so the left and top spacing is added to their
			// base offset.
			offX += Style().SpaceLeft(0);
			offY += Style().SpaceTop(0);

			if (parent != null)	parent.Next(r);
			ret = r;

			ArrayList<XFormsElement>		list = ChildList(false);
			int		count = ChildCount();
			for (int i = 0; i < count; i++) {
				XFormsControl	c = (XFormsControl)list.get(i);
				ret = c.Renderer(g, ret, offX + c.Style().Left, offY + c.Style().Top);
			}
			if (parent == null)	return r;
			return ret;
		}

		public virtual void			OnLayouted(bool deep)		{
			// Does nothing unless deep; then the call is passed to every child.
			if (!deep)	return;

			ArrayList<XFormsElement>		list = ChildList(false);
			int		count = ChildCount();
			for (int i = 0; i < count; i++) {
				XFormsControl	c = (XFormsControl)list.get(i);
				c.OnLayouted(deep);
			}
		}

		/// <summary>
		/// Applies the same alpha to the whole subtree and flags each cache, because alpha is baked
		/// into renderers during the rebuild.
		/// </summary>
		public virtual void			AlphaBlend(int value)		{
			Style().AlphaBlend = value;
			UIChanged();

			ArrayList<XFormsElement>		list = ChildList(false);
			int		count = ChildCount();
			for (int i = 0; i < count; i++) {
				XFormsControl	c = (XFormsControl)list.get(i);
				c.AlphaBlend(value);
			}
		}

		protected override bool	OnSetAttribute(string name, string value)
		{
			// Any visibility value containing hidden hides the control. Handled names still fall
			// through to the base; only a style match returns true directly.
			if (name.Equals("visibility")) {
				Visible(value.IndexOf("hidden") == -1);
			} else if (name.Equals("disabled")) {
				Enable(!MUtils.ToBoolean(value));
			} else if (name.Equals("ref")) {
				Ref(value);
			} else if (name.Equals("redrawclip")) {
				RedrawClip(MUtils.ToBoolean(value));
			} else if (Style().SetAttribute(name, value)) {
				return true;
			}
			return base.OnSetAttribute(name, value);
		}
	}
}
