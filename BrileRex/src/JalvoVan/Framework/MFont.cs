/*
 * A font of the framework: family, size and style over a System.Drawing font, shared through
 * MFontManager so that each combination is created once.
 */
using System.Drawing;

namespace JalvoVan.Framework
{
	public class MFont
	{
		private Font	mFont;
		private int		mLineHeight;

		public MFont(string family, float size, bool bold, bool italic)
		{
			FontStyle	style = FontStyle.Regular;
			if (bold)	style |= FontStyle.Bold;
			if (italic)	style |= FontStyle.Italic;

			if (family == null || family.Length == 0)	family = SystemFonts.DefaultFont.FontFamily.Name;
			mFont = new Font(family, size, style);
			mLineHeight = mFont.Height;
		}

		public Font	ToDevFont()		{ return mFont; }
		public int	LineHeight()	{ return mLineHeight; }
	}

	public class MFontManager
	{
		private static HashMap<string, MFont>	mFonts = new HashMap<string, MFont>();

		public static MFont	GetFont(string family, float size, bool bold, bool italic)
		{
			string	key = family + "|" + size + "|" + bold + "|" + italic;
			lock (mFonts) {
				MFont	font = mFonts.get(key);
				if (font == null) {
					font = new MFont(family, size, bold, italic);
					mFonts.put(key, font);
				}
				return font;
			}
		}
	}
}
