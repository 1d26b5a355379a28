/*
 * A mouse event of the hosting panel as the application window reads it. The action codes are the
 * ones XFormsAppWindow.RelayTouchEvent switches on.
 */
namespace JalvoVan.Framework
{
	public class MotionEvent
	{
		public const int	ACTION_DOWN			= 1;
		public const int	ACTION_UP			= 2;
		public const int	ACTION_MOVE			= 3;
		public const int	ACTION_WHEEL		= 5;
		public const int	ACTION_DBLCLICK		= 6;
		public const int	ACTION_DOWN_RIGHT	= 7;
		public const int	ACTION_UP_RIGHT		= 8;

		private int		mAction;
		private float	mX;
		private float	mY;
		private int		mDelta;

		public MotionEvent(int action, float x, float y, int delta)
		{
			mAction = action;
			mX = x;
			mY = y;
			mDelta = delta;
		}

		public int		getAction()	{ return mAction; }
		public float	getX()		{ return mX; }
		public float	getY()		{ return mY; }
		public int		getDelta()	{ return mDelta; }
	}
}
