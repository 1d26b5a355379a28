/*
 * Shows the picture whose path is its value, scaled to the control. A relative path is mapped
 * under the program folder through the window, as "../img/a.png" or "temp/default/123"; a path
 * whose file is missing shows only the background.
 */
namespace JalvoVan.Framework
{
	public class XFormsImg : XFormsControl
	{
		private string	mSrc = "";

		public XFormsImg()
		{
			Style().BackgroundColor = 0;
		}

		public override object	Value()		{ return mSrc; }

		public override void	Value(object value)
		{
			mSrc = value == null ? "" : value.ToString();
			UIChanged();
		}

		protected override void	OnDrawCached(MGraphics g, MRenderer r)
		{
			Rect	rect = DisplayRect();
			r.FillRect(rect, Style().BackgroundColor, Style().BorderColor);
			if (mSrc.Length == 0)	return;

			System.Drawing.Bitmap	bmp = MImageManager.GetImageFromAssets(Window().MapPath(mSrc), AppWindow().Context());
			r.DrawImage(bmp, Style().DeflateBorder(rect));
		}

		protected override bool	OnSetAttribute(string name, string value)
		{
			if (name.Equals("src")) {
				Value(value);
				return true;
			}
			return base.OnSetAttribute(name, value);
		}
	}
}
