/*
 * Integer rectangle (left, top, right, bottom) and point with public fields, in the style of the
 * Android graphics classes the framework follows.
 */
namespace JalvoVan.Framework
{
	public class Rect
	{
		public int	left;
		public int	top;
		public int	right;
		public int	bottom;

		public Rect()	{}

		public Rect(int l, int t, int r, int b)	{ set(l, t, r, b); }

		public int	width()		{ return right - left; }
		public int	height()	{ return bottom - top; }

		public void	set(int l, int t, int r, int b)
		{
			left = l;	top = t;	right = r;	bottom = b;
		}

		/// <summary>
		/// A rectangle whose right is not beyond left, or whose bottom is not below top, contains
		/// nothing. The right and bottom edges are excluded, so Rect(0, 0, 10, 10) contains (9, 9)
		/// but not (10, 5).
		/// </summary>
		public bool	contains(int x, int y)
		{
			return left < right && top < bottom && x >= left && x < right && y >= top && y < bottom;
		}

		/// <summary>
		/// The size comes from the edges, so an inverted rectangle gives a negative width or
		/// height.
		/// </summary>
		public System.Drawing.Rectangle	toRectangle()
		{
			return new System.Drawing.Rectangle(left, top, width(), height());
		}

		public override bool	Equals(object obj)
		{
			Rect	r = obj as Rect;
			return r != null && r.left == left && r.top == top && r.right == right && r.bottom == bottom;
		}

		public override int	GetHashCode()
		{
			// Each edge is shifted 8 bits further before the XOR. Equal rectangles therefore hash
			// alike, matching Equals.
			return left ^ (top << 8) ^ (right << 16) ^ (bottom << 24);
		}
	}

	public class Point
	{
		public int	x;
		public int	y;

		public void	set(int x, int y)	{ this.x = x;	this.y = y; }
	}
}
