/*
 * Draws a selectable radio control as a state image followed by a text label, and links it to a
 * named radio group held by its window. Joining or leaving a group goes through Group(value),
 * which removes the control from the old group's item list before adding it to the new one. A
 * click asks the group to choose this control. Each redraw picks the normal or selected image from
 * mSelected, so Selected(bool) only has to store the flag and request a redraw.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using BrileRex;

using JalvoVan.Graphics.Native;
using JalvoVan.Framework;

namespace JalvoVan.Framework
{
	//========================================================================================
	// class XFormsRadio
	//========================================================================================
    public class XFormsRadio : XFormsCaption, MRadioGroup.IRadio
	{
		public static String NORMAL_IMAGE = "";
		public static String SELECTED_IMAGE = "";

		/// <summary>
		/// The instance fields copy the static defaults when the object is built, so a later change
		/// to NORMAL_IMAGE or SELECTED_IMAGE affects only radios created afterwards.
		/// </summary>
		private String mImage = NORMAL_IMAGE;
		private String mSelectedImage = SELECTED_IMAGE;
		private bool mSelected = false;
		private int mLabelSpace = 10;
		private String mGroup = "";

		public XFormsRadio()
		{
			mHitable = true;
			Style().BackgroundColor = 0x00ffffff;
			Style().BackgroundImage = mImage;
			Style().TextAlign = MStyle.ALIGN_LEFT | MStyle.ALIGN_MIDDLE;
		}

        protected override void OnDestroy()
		{
			// Leaving the group on destroy keeps the group's item list from holding a destroyed
			// control.
			Group("");
			base.OnDestroy();
		}

		public bool Selected()
		{
			return mSelected;
		}

		//----------------------------------------------------------------------------
		// event handler
		public override void OnClick()
		{
			// This method never sets mSelected itself; without a group, the selection does not
			// change here.
			MRadioGroup group = RadioGroup();
			if (group != null)RadioGroup().Select(this);
			base.OnClick();
		}

        protected override void OnDrawCached(MGraphics g, MRenderer r)
		{
			Rect displayRect = DisplayRect();
			r.FillRect(displayRect, Style().BackgroundColor, Style().BorderColor);
			Rect contentRect = ContentRect();
			// The background image is rewritten on every draw, so it always matches the current
			// selection state.
			String bgImage = mSelected ? mSelectedImage : mImage;
			Style().BackgroundImage = bgImage;
			// The label is drawn only when an image path is set; a missing bitmap just leaves the
			// label at the content's left edge.
			if (bgImage != null)
			{
				bgImage = Window().MapPath(bgImage);
				Bitmap img = MImageManager.GetImageFromAssets(bgImage, AppWindow().Context());
				if (img != null)
				{
					int w = img.Width;
					int h = img.Height;

					Rect imgRect = MUtils.AlignedRect(MStyle.ALIGN_LEFT | MStyle.ALIGN_MIDDLE, contentRect, w, h);
					r.DrawImage(img, imgRect);

					// The label starts after the image plus the gap, e.g. content left 0, a
					// 16-pixel image and LabelSpace 10 put the label at 26.
					contentRect.left += mLabelSpace + imgRect.width();
				}

				DrawCachedLabel(g, r, contentRect);
			}
		}
		//----------------------------------------------------------------------------
		// attribute
		public void Selected(bool value)
		{
			mSelected = value;
			if (!value)
				Style().BackgroundImage = mImage;
			else Style().BackgroundImage = mSelectedImage;
			UIChanged();
		}

		public String Group()
		{
			return mGroup;
		}

		public void Group(String value)
		{
			// Both steps run only for a non-empty name, so an empty string means "no group" and
			// Group("") simply leaves the current one.
			if (mGroup.Length > 0)
			{
				MRadioGroup group = RadioGroup();
				if (group != null)group.Items().Remove(this);
			}
			mGroup = value;
			if (mGroup.Length > 0)
			{
				MRadioGroup group = RadioGroup();
				if (group != null)group.Items().add(this);
			}
		}

		public MRadioGroup RadioGroup()
		{
			// The group is looked up by name on the window each time, so radios on the same window
			// that share a name share one group.
			if (mGroup.Length == 0)
				return null;
			return Window().RadioGroup(Group());
		}

		public String Image()
		{
			return mImage;
		}

		public void Image(String value)
		{
			mImage = value;
			UIChanged();
		}

		public String SelectedImage()
		{
			return mSelectedImage;
		}

		public void SelectImage(String value)
		{
			mSelectedImage = value;
			UIChanged();
		}

		public int LabelSpace()
		{
			return mLabelSpace;
		}

		public void LabelSpace(int value)
		{
			mLabelSpace = value;
			UIChanged();
		}

		public override Object Value()
		{
			return Selected();
		}

		public override void Value(Object value)
		{
			// Any other type goes through bool.Parse, which accepts only "true" or "false" in any
			// case and throws FormatException for other text.
			if (value is bool)
				Selected((bool)value);
			else Selected(bool.Parse(value.ToString()));
		}

		//--- readable -----------------------------------------------
		protected
	override bool OnSetAttribute(String name, String value)
		{
			// Names are matched exactly and case-sensitively; unknown ones go to the base class,
			// and true means the attribute was handled here.
			if (name.Equals("selected"))
				Selected(MUtils.ToBoolean(value));
			else if (name.Equals("group"))
				Group(value);
			else if (name.Equals("image"))
				Image(value);
			else if (name.Equals("selectedimage"))
				SelectImage(value);
			else if (name.Equals("labelspace"))
				LabelSpace(MUtils.ToInt(value));
			else
				return base.OnSetAttribute(name, value);
			return true;
		}
	}

}
