/*
 * A clickable caption. Its label comes from the <caption> written inside it, which the markup
 * parser hands over as text; while it is pressed it is drawn darker.
 */
namespace JalvoVan.Framework
{
	public class XFormsButton : XFormsCaption
	{
		public XFormsButton()
		{
			mHitable = true;
			Style().TextAlign = MStyle.ALIGN_CENTER | MStyle.ALIGN_MIDDLE;
		}

		public override void	OnTouchActivate()
		{
			Redraw();
		}

		public override void	OnTouchDownCancel()
		{
			Redraw();
		}

		protected override void	OnDraw(MGraphics g)
		{
			base.OnDraw(g);
			if (IsDown()) {
				Rect	r = DisplayRect();
				g.FillRoundRect(r.left, r.top, r.right, r.bottom, 0, 0, 0x33000000);
			}
		}
	}
}
