/*
 * Contract for items that take an alpha value and bounds and draw onto a Graphics.
 */
namespace JalvoVan.Framework
{
	public interface Drawable
	{
		void setAlpha( int alpha );
		void draw( System.Drawing.Graphics g );
		void setBounds( Rect rect );
	}
}
