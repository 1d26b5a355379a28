/*
 * Holds one control's geometry, margins, padding, border and background colors, font and text
 * alignment. SetAttribute parses these from markup attributes, and Resize rescales them.
 * SetAttribute looks each attribute name up in a static table of numeric ids and parses the text
 * into the matching field. Position and size are written both to the live field and to a Default
 * copy, and Resize recomputes the live values from those copies. The Deflate and Space helpers
 * step from an outer rectangle inward over margin, border and padding.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BrileRex;

namespace JalvoVan.Framework
{
	//========================================================================================
	// class MStyle
	//========================================================================================
	public class MStyle
	{
		/// <summary>
		/// These hold the live geometry after Resize; the Default fields keep the parsed values so
		/// that repeated resizes start from the design and do not compound.
		/// </summary>
		public int Left;
		public int Top;

		public int Width;
		public int Height;

		public int DefaultLeft;
		public int DefaultTop;

		public int DefaultWidth;
		public int DefaultHeight;

		/// <summary>
		/// Margins and paddings are bytes, so only 0–255 keep their value, and larger numbers wrap
		/// when cast.
		/// </summary>
		public byte MarginLeft;
		public byte MarginTop;
		public byte MarginRight;
		public byte MarginBottom;

		/// <summary>
		/// When the top byte of BorderColor is non-zero, DeflateBorder and the Space helpers
		/// reserve one border pixel per side.
		/// </summary>
		public uint BorderColor;

		public byte PaddingLeft;
		public byte PaddingTop;
		public byte PaddingRight;
		public byte PaddingBottom;

		public uint BackgroundColor;
		public String BackgroundImage;

		public String FontFamily;

		public float FontSize = 10.0f;
		public bool FontBold;
		public bool FontItalic;

		public uint Color;

		public int TextAlign;

		/// <summary>
		/// These are per-edge scale factors used by Resize, where 0 means the value keeps its
		/// design size.
		/// </summary>
		public float LayoutLeft;
		public float LayoutTop;
		public float LayoutWidth;
		public float LayoutHeight;

		public int AlphaBlend = 255;

		/// <summary>
		/// The name table is shared by all instances and filled by the first constructor call;
		/// later instances skip that step.
		/// </summary>
		private static bool mInitialized = false;
		private static HashMap<String, int> mNames = new HashMap<String, int>();

		public MStyle()
		{
			if (!mInitialized)
			{
				// Ids come in blocks of ten per property family, and SetAttribute switches on
				// these numbers, so a new attribute needs an entry here and a matching case there.
				mNames.put("left", 1);
				mNames.put("top", 2);
				mNames.put("width", 3);
				mNames.put("height", 4);
				mNames.put("layout-left", 5);
				mNames.put("layout-top", 6);
				mNames.put("layout-width", 7);
				mNames.put("layout-height", 8);

				mNames.put("margin", 11);
				mNames.put("margin-left", 12);
				mNames.put("margin-top", 13);
				mNames.put("margin-right", 14);
				mNames.put("margin-bottom", 15);

				mNames.put("border-color", 21);

				mNames.put("padding", 31);
				mNames.put("padding-left", 32);
				mNames.put("padding-top", 33);
				mNames.put("padding-right", 34);
				mNames.put("padding-bottom", 35);

				mNames.put("background-color", 41);
				mNames.put("background-image", 51);

				mNames.put("font-family", 61);
				mNames.put("font-size", 62);
				mNames.put("font-weight", 63);
				mNames.put("font-style", 64);

				mNames.put("color", 71);
				mNames.put("text-align", 72);
				mNames.put("vertical-align", 73);

				mNames.put("alphablend", 81);

				mInitialized = true;
			}
		}

		public void Padding(int l, int t, int r, int b)
		{
			PaddingLeft = (byte)l;
			PaddingTop = (byte)t;
			PaddingRight = (byte)r;
			PaddingBottom = (byte)b;
		}

		public int PaddingWidth()
		{
			return PaddingLeft + PaddingRight;
		}

		public int PaddingHeight()
		{
			return PaddingTop + PaddingBottom;
		}

		//-----------------------------------------------------------------------
		// layout
		public Rect DeflateMargin(Rect rect)
		{
			rect.left += MarginLeft;
			rect.top += MarginTop;

			rect.right -= MarginRight;
			rect.bottom -= MarginBottom;

			return rect;
		}

		public Rect DeflatePadding(Rect rect)
		{
			rect.left += PaddingLeft;
			rect.top += PaddingTop;

			rect.right -= PaddingRight;
			rect.bottom -= PaddingBottom;

			return rect;
		}

		public Rect DeflateBorder(Rect rect)
		{
			if ((BorderColor & 0xff000000) != 0)
			{
				rect.left++;
				rect.top++;

				rect.right--;
				rect.bottom--;
			}

			return rect;
		}

		public int SpaceLeft(int x)
		{
			return x + MarginLeft + PaddingLeft + ((BorderColor & 0xff000000) == 0 ? 0 : 1);
		}

		public int SpaceTop(int y)
		{
			return y + MarginTop + PaddingTop + ((BorderColor & 0xff000000) == 0 ? 0 : 1);
		}

		/// <summary>
		/// Margin and padding count on both edges, plus one pixel per edge for a border, e.g.
		/// margins 2+2, paddings 5+5 and a border add 16 to y.
		/// </summary>
		public int SpaceHeight(int y)
		{
			return y + MarginTop + PaddingTop + MarginBottom + PaddingBottom + ((BorderColor & 0xff000000) == 0 ? 0 : 1) * 2;
		}

		//----------------------------------------------------------------------------
		// attribute
		public bool SetAttribute(String name, String value)
		{
			int id = mNames.get(name);
			// A lookup result of 0 means the name is not a style attribute, and false tells the
			// caller that nothing was consumed.
			if (id == 0)return false;

			switch (id)
			{
				// Writing both the live and Default fields makes a later Resize scale from the
				// value given here.
				case 1: Left = DefaultLeft = MUtils.ToCoord(value); break;
				case 2: Top = DefaultTop = MUtils.ToCoord(value); break;
				case 3: Width = DefaultWidth = MUtils.ToCoord(value); break;
				case 4: Height = DefaultHeight = MUtils.ToCoord(value); break;

				case 5: LayoutLeft = MUtils.ToFloat(value); break;
				case 6: LayoutTop = MUtils.ToFloat(value); break;
				case 7: LayoutWidth = MUtils.ToFloat(value); break;
				case 8: LayoutHeight = MUtils.ToFloat(value); break;

				case 11: MarginLeft = MarginTop = MarginRight = MarginBottom = (byte)MUtils.ToCoord(value); break;
				case 12: MarginLeft = (byte)MUtils.ToCoord(value); break;
				case 13: MarginTop = (byte)MUtils.ToCoord(value); break;
				case 14: MarginRight = (byte)MUtils.ToCoord(value); break;
				case 15: MarginBottom = (byte)MUtils.ToCoord(value); break;

				case 21: BorderColor = MUtils.ToColor(value); break;

				case 31: PaddingLeft = PaddingTop = PaddingRight = PaddingBottom = (byte)MUtils.ToCoord(value); break;
				case 32: PaddingLeft = (byte)MUtils.ToCoord(value); break;
				case 33: PaddingTop = (byte)MUtils.ToCoord(value); break;
				case 34: PaddingRight = (byte)MUtils.ToCoord(value); break;
				case 35: PaddingBottom = (byte)MUtils.ToCoord(value); break;

				case 41: BackgroundColor = MUtils.ToColor(value); break;
				case 51: BackgroundImage = value; break;

				case 61: FontFamily = value; break;
				case 62: FontSize = MUtils.ToFont(value); break;
				// These are substring tests: any value containing "bold" or "italic" turns the
				// flag on, and anything else turns it off.
				case 63: FontBold = !(value.IndexOf("bold") == -1); break;
				case 64: FontItalic = !(value.IndexOf("italic") == -1); break;

				case 71: Color = MUtils.ToColor(value); break;

				case 72:
					{
						// Only the horizontal bits are cleared, so an earlier vertical-align
						// survives; the first of left, center and right found wins, and no match
						// leaves no horizontal bit.
						TextAlign &= ~(ALIGN_LEFT | ALIGN_CENTER | ALIGN_RIGHT);
						if (value.IndexOf("left") != -1) TextAlign |= MStyle.ALIGN_LEFT;
						else if (value.IndexOf("center") != -1) TextAlign |= MStyle.ALIGN_CENTER;
						else if (value.IndexOf("right") != -1) TextAlign |= MStyle.ALIGN_RIGHT;
						break;
					}
				case 73:
					{
						TextAlign &= ~(ALIGN_TOP | ALIGN_MIDDLE | ALIGN_BOTTOM);
						if (value.IndexOf("top") != -1) TextAlign |= MStyle.ALIGN_TOP;
						else if (value.IndexOf("middle") != -1) TextAlign |= MStyle.ALIGN_MIDDLE;
						else if (value.IndexOf("bottom") != -1) TextAlign |= MStyle.ALIGN_BOTTOM;
						
						break;
					}
				case 81: AlphaBlend = MUtils.ToInt(value);	break;
			}
			return true;
		}

		public void Resize(
							float fw,
							float fh,
							int designedWidth,
							int designedHeight,
							int curWidth,
							int curHeight)
		{
			// Each value is scaled only when its factor is non-zero, e.g. DefaultLeft 40, fw 1.5
			// and LayoutLeft 1 give Left 60.
			if (LayoutLeft != 0)
				Left = (int)(DefaultLeft * fw * LayoutLeft);
			else
				Left = DefaultLeft;

			if (LayoutTop != 0)
				Top = (int)(DefaultTop * fh * LayoutTop);
			else
				Top = DefaultTop;

			if (LayoutWidth != 0)
				Width = (int)(DefaultWidth * fw * LayoutWidth);
			else
				Width = DefaultWidth;

			if (LayoutHeight != 0)
				Height = (int)(DefaultHeight * fh * LayoutHeight);
			else
				Height = DefaultHeight;

			// With a top factor but no height factor, the bottom edge is scaled and the height
			// kept: DefaultTop 100, DefaultHeight 50, fh 2 and LayoutTop 1 give a bottom of 300
			// and Top 250.
			if (LayoutTop != 0 && LayoutHeight == 0)
			{
				int eTop = (int)((DefaultTop + DefaultHeight) * fh * LayoutTop);
				Top = eTop - DefaultHeight;
			}

			// With a height factor but no top factor, the top stays fixed and the gap below is
			// scaled against the current height: designedHeight 400, DefaultTop 100, DefaultHeight
			// 50, LayoutHeight 1 and curHeight 600 give Height 250.
			if (LayoutTop == 0 && LayoutHeight != 0)
			{
				int calHeight = (designedHeight - (DefaultTop + DefaultHeight));
				int curCalHeight = (int)(calHeight * LayoutHeight);
				Height = curHeight - curCalHeight - DefaultTop;
			}

			// These are the horizontal versions of the two rules above, using fw, designedWidth
			// and curWidth.
			if (LayoutLeft != 0 && LayoutWidth == 0)
			{
				int eLeft = (int)((DefaultLeft + DefaultWidth) * fw * LayoutLeft);
				Left = eLeft - DefaultWidth;
			}

			if (LayoutLeft == 0 && LayoutWidth != 0)
			{
				int calWidth = (designedWidth - (DefaultLeft + DefaultWidth));
				int curCalWidth = (int)(calWidth * LayoutWidth);
				Width = curWidth - curCalWidth - DefaultLeft;
			}
		}

		/// <summary>
		/// Horizontal and vertical flags use separate bits, so one of each can be combined with |,
		/// as the radio constructor does.
		/// </summary>
		public static int ALIGN_LEFT = 1;
		public static int ALIGN_CENTER = 2;
		public static int ALIGN_RIGHT = 4;

		public static int ALIGN_TOP = 16;
		public static int ALIGN_MIDDLE = 32;
		public static int ALIGN_BOTTOM = 64;
	}
}
