/*
 * Vertical drag scrolling of a group: a press starts tracking, a move of more than a few pixels
 * turns the gesture into a scroll that follows the pointer within the group's range, and the
 * release ends it. OnTouchUp tells whether the gesture scrolled, so the release is then not a
 * click.
 */
namespace JalvoVan.Framework
{
	public class MScrollerV : MScroller
	{
		private static int	DRAG_SLOP = 4;

		private XFormsGroup		mTarget;
		private bool			mActive;
		private bool			mScrolling;
		private float			mDownY;
		private int				mDownScrollY;

		public bool	Scrolling()		{ return mScrolling; }
		public bool	Activating()	{ return mActive; }

		public void	OnTouchDown(XFormsGroup target, XFormsControl downTarget, float x, float y)
		{
			mTarget = target;
			mActive = true;
			mScrolling = false;
			mDownY = y;
			mDownScrollY = target.ScrollY();
		}

		public void	OnTouchMove(float x, float y)
		{
			if (!mActive)	return;

			int		dy = (int)(y - mDownY);
			if (!mScrolling && System.Math.Abs(dy) <= DRAG_SLOP)	return;
			mScrolling = true;

			int		scrollY = mDownScrollY - dy;
			if (scrollY > mTarget.VertScrollRange())	scrollY = mTarget.VertScrollRange();
			if (scrollY < 0)							scrollY = 0;
			mTarget.ScrollY(scrollY);
			mTarget.Redraw();
		}

		public bool	OnTouchUp(float x, float y)
		{
			bool	scrolled = mScrolling;
			mActive = false;
			mScrolling = false;
			if (scrolled)	mTarget.Redraw();
			return scrolled;
		}
	}
}
