/*
 * A caption with a box in front of it that a click checks or clears; its value is the checked
 * state.
 */
namespace JalvoVan.Framework
{
	public class XFormsCheckBox : XFormsCaption
	{
		private bool	mChecked;
		/// <summary>
		/// Side of the square box in pixels; the label starts after the box plus mLabelSpace.
		/// </summary>
		private int		mBoxSize = 13;
		private int		mLabelSpace = 6;

		public XFormsCheckBox()
		{
			mHitable = true;
			Style().BackgroundColor = 0;
			Style().TextAlign = MStyle.ALIGN_LEFT | MStyle.ALIGN_MIDDLE;
		}

		public bool		Checked()				{ return mChecked; }
		/// <summary>
		/// Flagging the cache makes the next Draw re-record the box with or without its mark.
		/// </summary>
		public void		Checked(bool value)		{ mChecked = value;	UIChanged(); }

		public override object	Value()			{ return mChecked; }

		public override void	Value(object value)
		{
			// Non-bool values are parsed from their string form, and bool.Parse throws on anything
			// but true or false.
			Checked(value is bool ? (bool)value : bool.Parse(value.ToString()));
		}

		public override void	OnClick()
		{
			// The state flips before the base posts the click event, so handlers read the new
			// value.
			Checked(!mChecked);
			Redraw();
			base.OnClick();
		}

		protected override void	OnDrawCached(MGraphics g, MRenderer r)
		{
			r.FillRect(DisplayRect(), Style().BackgroundColor, Style().BorderColor);

			Rect	content = ContentRect();
			Rect	box = MUtils.AlignedRect(MStyle.ALIGN_LEFT | MStyle.ALIGN_MIDDLE, content, mBoxSize, mBoxSize);
			Rect	boxCopy = new Rect(box.left, box.top, box.right, box.bottom);
			r.FillRect(boxCopy, 0xFFFFFFFF, 0xFF666666);
			if (mChecked) {
				// The mark is inset 3 pixels on each side, so the default 13-pixel box gets a
				// 7-pixel square.
				r.FillRect(new Rect(boxCopy.left + 3, boxCopy.top + 3, boxCopy.right - 3, boxCopy.bottom - 3), 0xFF333333, 0);
			}
			// The label moves right by 13 + 6 = 19 pixels with the defaults.
			content.left += mBoxSize + mLabelSpace;
			DrawCachedLabel(g, r, content);
		}

		protected override bool	OnSetAttribute(string name, string value)
		{
			if (name.Equals("checked")) {
				Checked(MUtils.ToBoolean(value));
				return true;
			}
			return base.OnSetAttribute(name, value);
		}
	}
}
