/*
 * Timer capability range, one-shot or periodic mode values, and a scroller contract fed with touch
 * down, move and up coordinates.
 */
namespace JalvoVan.Framework
{
	public struct TimerCaps
	{
		public int periodMin;
		public int periodMax;
	}
	
	public enum TimerMode
	{
		OneShot = 0,
		Periodic = 1,
	}
	
	public interface MScroller
	{
		bool Scrolling();
		bool Activating();
		void OnTouchDown( XFormsGroup target, XFormsControl downTarget, float x, float y );
		bool OnTouchUp( float x, float y );
		void OnTouchMove( float x, float y );
	}
}
