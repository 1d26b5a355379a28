/*
 * The namespace of the framework's native drawing helpers, which XFormsInput, XFormsRadio and
 * ProjectThemeForm import. Drawing itself goes through MGraphics on System.Drawing; this holds the
 * one conversion the helpers share: a framework ARGB colour to a System.Drawing colour.
 */
namespace JalvoVan.Graphics.Native
{
	public static class NativeColor
	{
		public static System.Drawing.Color	FromArgb(uint argb)
		{
			return System.Drawing.Color.FromArgb(unchecked((int)argb));
		}
	}
}
