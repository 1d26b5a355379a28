/*
 * Draws a text label with an optional background colour, image and nine-patch insets, either on
 * one line shortened with an ellipsis or wrapped to the content width. Attributes from the XML
 * definition set the wrapping, line cap, ellipsis, disabled colour and nine-patch values. Each
 * setter calls UIChanged so the cached drawing is rebuilt. Drawing stores the height it used,
 * which MeasuredHeight then reports.
 */
using System;

namespace JalvoVan.Framework
{
    public class XFormsCaption : XFormsControl
    {
        private int mX1, mX2, mY1, mY2;
        private string mPatch9 = "";
        private string mLabel = "";
        private bool mEllipsis = true;
        private bool mMultiline;
        private int mLineCount;
        private uint mDisableColor = 0xFF666666;
        /// <summary>
        /// Height used by the last drawing, made of the style spacing plus all drawn lines; it
        /// stays 0 until the label is first drawn.
        /// </summary>
        private int mMeasuredHeight = 0;

        /// <summary>
        /// Spaces are removed and four comma-separated integers are stored in order, so "1, 2, 3,
        /// 4" gives mX1=1, mX2=2, mY1=3, mY2=4. Any other count keeps the previous numbers, and
        /// non-numeric parts make int.Parse throw.
        /// </summary>
        public void Patch9(string value)
        {
            mPatch9 = value.Trim().Replace(" ", "");
            string[] strValues = mPatch9.Split(',');
            if (strValues.Length == 4)
            {
                mX1 = int.Parse(strValues[0]);
                mX2 = int.Parse(strValues[1]);
                mY1 = int.Parse(strValues[2]);
                mY2 = int.Parse(strValues[3]);
            }
        }
        public string Patch9()
        {
            return mPatch9;
        }
        public string Label()
        {
            return mLabel;
        }
        public void Label(string value)
        {
            mLabel = value;
            UIChanged();
        }
        public override object Value()
        {
            return Label();
        }
        public override void Value(object value)
        {
            Label(value.ToString());
        }
        public bool Ellipsis()
        {
            return mEllipsis;
        }
        public void Ellipsis(bool value)
        {
            mEllipsis = value;
            UIChanged();
        }
        public bool Multiline()
        {
            return mMultiline;
        }
        public void Multiline(bool value)
        {
            mMultiline = value;
            UIChanged();
        }
        public int LineCount()
        {
            return mLineCount;
        }
        public void LineCount(int value)
        {
            mLineCount = value;
            UIChanged();
        }
        public int MeasuredHeight()
        {
            return mMeasuredHeight;
        }
        public uint DisableColor()
        {
            return mDisableColor;
        }
        public void DisableColor(uint value)
        {
            mDisableColor = value;
            UIChanged();
        }
        /// <summary>
        /// Measures the label wrapped to the display width with unlimited height on the window's
        /// shared canvas and returns the number of lines it fills. It needs no prior drawing.
        /// </summary>
        public int MeasuredLineCount()
        {
            Rect r = DisplayRect();
            int w = r.width();
            MFont font = MFontManager.GetFont(Style().FontFamily, Style().FontSize, Style().FontBold, Style().FontItalic);

            string txt = this.Label();
            int charactersFitted = 0;
            int linesFilled = 0;
            System.Drawing.SizeF sf = new System.Drawing.SizeF(w, Int32.MaxValue);
            MGraphics g = Window().AppWindow().Graphics();
            g.Canvas().MeasureString(txt, font.ToDevFont(), sf, System.Drawing.StringFormat.GenericDefault, out charactersFitted, out linesFilled);
            return linesFilled;
        }
        
        public XFormsCaption()
        {
            // Captions are marked not hitable.
            mHitable = false;
            Style().Color = 0xFF000000;
            Style().FontSize = 10;
        }
        public override void Text(string nodeName, string value)
        {
            this.Label(value);
        }
        /// <summary>
        /// Fills the display rectangle, draws the background image inside the border (as a
        /// nine-patch when patch9 is set), and then draws the text in the content rectangle.
        /// </summary>
        override protected void OnDrawCached(MGraphics g, MRenderer r)
        {
            Rect displayRect = DisplayRect();
            r.FillRect(displayRect, Style().BackgroundColor, Style().BorderColor);
            // border, background image
            string bgImage = Style().BackgroundImage;
            if (bgImage != null)
            {
                bgImage = Window().MapPath(bgImage);
                System.Drawing.Bitmap image = MImageManager.GetImageFromAssets(bgImage, AppWindow().Context());
                Rect rect = Style().DeflateBorder(displayRect);
                if (!mPatch9.Equals(""))
                {
                    r.DrawImage(image, rect, mX1, mX2, mY1, mY2);
                }
                else
                {
                    r.DrawImage(image, rect);
                }
            }


            displayRect = ContentRect();
            DrawCachedLabel(g, r, displayRect);
        }
        /// <summary>
        /// A single line is shortened to the width when Ellipsis is on and the text is too wide,
        /// then aligned in the rectangle. A wrapped label is split to the width and capped at
        /// mLineCount, where 0 means no cap. The last kept line gets an ellipsis only when lines
        /// were dropped and Ellipsis is on; for example 5 lines with linecount 3 draw 3 lines and
        /// shorten the third. Each line is added to a chain of renderers.
        /// </summary>
        protected void DrawCachedLabel(MGraphics g, MRenderer r, Rect rect)
        {
            int w = rect.width();
            // The disabled colour replaces the style colour while the control is disabled.
            uint color = Enable() ? Style().Color : mDisableColor;
            string text = Label();
            MFont font = MFontManager.GetFont(Style().FontFamily, Style().FontSize, Style().FontBold, Style().FontItalic);
            g.SetFont(font);
            int textWidth = g.MeasureText(text);
            int lineHeight = font.LineHeight();

            mMeasuredHeight = Style().SpaceHeight(0);
            if (!Multiline())
            {
                if (Ellipsis() && textWidth > w)
                {
                    text = g.EllipsisString(text, w);
                    textWidth = w;
                }
                Rect r2 = MUtils.AlignedRect(Style().TextAlign, rect, textWidth, lineHeight);

                r.DrawText(font, r2.left, r2.top, text, color);
                mMeasuredHeight += lineHeight;
                return;
            }
            ArrayList<string> lines = g.SplitLines(text, w, 0);
            int lineCount = lines.size();
            bool bDot = false;
            if (mLineCount != 0 && lineCount > mLineCount)
            {
                bDot = true;
                lineCount = mLineCount;
                
            }
            if (Ellipsis() == false)
            {
                bDot = false;
            }
            mMeasuredHeight += lineCount * lineHeight;
            // The block of lines is placed as a whole; its top is then used as the start, with
            // each line getting its own row.
            Rect r3 = MUtils.AlignedRect(Style().TextAlign, rect, textWidth, lineHeight * lineCount);

            int left = rect.left;
            int top = r3.top;
            int right = rect.right;
            int bottom = r3.top + lineHeight;
            // Keeps only the horizontal alignment bits, because each line is aligned inside its
            // own row height.
            int align = Style().TextAlign & ~(MStyle.ALIGN_MIDDLE | MStyle.ALIGN_TOP | MStyle.ALIGN_BOTTOM);
            MRenderer R = r;
            for (int i = 0; i < lineCount; i++)
            {
                String s = lines.get(i);
                if (bDot && i == lineCount - 1)
                {
                    // Shortening to one pixel less than the line's own width forces an ellipsis
                    // even when the line would fit.
                    s = g.EllipsisString(s, g.MeasureText(s) - 1);
                }
                MRenderer NR = new MRenderer();
                R.NextItem(NR);
                XFormsControl.mTempRect.set(left, top, right, bottom);

                int len = g.MeasureText(s);
                r3 = MUtils.AlignedRect(align, XFormsControl.mTempRect, len, lineHeight);
                NR.DrawText(font, r3.left, r3.top, s, color);
                R = NR;

                top += lineHeight;
                bottom += lineHeight;                
            }

        }
        protected override bool OnSetAttribute(string name, string value)
        {
            if (name.Equals("ellipsis"))
            {
                Ellipsis(MUtils.ToBoolean(value));
            }
            else if (name.Equals("multiline"))
            {
                Multiline(MUtils.ToBoolean(value));
            }
            else if (name.Equals("linecount"))
            {
                LineCount(MUtils.ToInt(value));
            }
            else if (name.Equals("disablecolor"))
            {
                DisableColor(MUtils.ToColor(value));
            }
            else if (name.Equals("patch9"))
            {
                Patch9(value);
            }
            else
            {
                return base.OnSetAttribute(name, value);
            }
            return true;
        }
    }
}
