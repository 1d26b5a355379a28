/*
 * Provides a text input backed by a borderless native TextBox. OnCreateNative builds the box, and
 * OnInitialize copies font, color and the multiline flag from the style. It then wires the box's
 * events so that focus, clicks, keys, text changes and file drops are re-dispatched as framework
 * events. The current value is always read from the TextBox text, while mValue keeps a copy that
 * is updated on blur and on every Value(object) call.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using Microsoft.Win32;

using BrileRex;
using JalvoVan.Graphics.Native;

namespace JalvoVan.Framework
{
	//========================================================================================
	// class XFormsInput
	//========================================================================================
	public class XFormsInput : XFormsNativeImpl
	{
		public static String NORMAL_IMAGE = "";

		private String mInputType = "";
		private object mValue = "";
		private bool mMultiline = false;
		private String mHint;
		

		//----------------------------------------------------------------------------
		// constructor
		public XFormsInput()
		{
			Style().BackgroundImage = NORMAL_IMAGE;
			Style().Padding(10, 5, 10, 5);
		}
		
		//----------------------------------------------------------------------------
		// event
		protected override void OnCreateNative()
		{
			TextBox inp = new TextBox();
			inp.BorderStyle = BorderStyle.None;
			mView = inp;
		}

        public override void OnInitialize()
		{
            // The cast assumes OnCreateNative already ran, so this must follow OnCreate.
            TextBox inp = (TextBox)mView;
            inp.Text = mValue.ToString();
			inp.Font = new Font(Style().FontFamily, Style().FontSize);
			inp.ForeColor = System.Drawing.Color.FromArgb((int)Style().Color);
			// Multiline is read only here, so the "multiline" attribute must be set before
			// initialization to reach the TextBox.
			inp.Multiline = Multiline();
			
			// The base class also routes GotFocus, so OnNativeOnFocus runs twice per focus; its
			// focus check keeps the repeat from refocusing.
			inp.GotFocus += new EventHandler(edit_GotFocus);
			inp.MouseClick += new MouseEventHandler(edit_MouseClick);
			inp.KeyDown += new KeyEventHandler(edit_KeyDown);
			inp.KeyPress += new KeyPressEventHandler(edit_KeyPress);
            inp.TextChanged += new EventHandler(edit_TextChanged);
            inp.DragEnter += new DragEventHandler(edit_DragEnter);
            inp.DragDrop += new DragEventHandler(edit_DragDrop);
            inp.AllowDrop = true;
			base.OnInitialize();
		}

        void edit_DragEnter(object sender, DragEventArgs e)
        {
            // Only file drops are accepted, shown with the copy cursor; text or other data is
            // refused.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Copy;
            else
                e.Effect = DragDropEffects.None;
        }

        void edit_DragDrop(object sender, DragEventArgs e)
        {
            // FileDrop data is an array of path strings, passed unchanged as the event argument.
            Array dropItems = (System.Array)e.Data.GetData(DataFormats.FileDrop);
            if (dropItems != null)
                this.DispatchEvent(MEvent.ON_DRAGDROP, dropItems);
        }

        void edit_TextChanged(object sender, EventArgs e)
        {
            // TextChanged also fires when Value(object) assigns new text, so programmatic changes
            // raise ON_VALUECHANGED too.
            DispatchEvent(MEvent.ON_VALUECHANGED);
        }

		void edit_KeyPress(object sender, KeyPressEventArgs e)
		{
			DispatchEvent(MEvent.ON_KEYPRESS, new MKeyEvent(e.KeyChar,false,false));
		}

		void edit_KeyDown(object sender, KeyEventArgs e)
		{
			MEvent evt = DispatchEvent(MEvent.ON_KEYDOWN, new MKeyEvent((int)e.KeyCode, e.Control, e.Alt));
			// A handler that calls PreventDefault suppresses the key, and SuppressKeyPress also
			// keeps the matching KeyPress from being raised.
			e.SuppressKeyPress = evt.PreventDefault();
		}

		void edit_MouseClick(object sender, MouseEventArgs e)
		{
			// Clicks on the native box are forwarded so framework click handling still runs for
			// this control.
			OnClick();
		}

		void edit_GotFocus(object sender, EventArgs e)
		{
			OnNativeOnFocus();
		}

		protected override void OnNativeOnBlur() // native event handler
		{
			base.OnNativeOnBlur();
			if (mView != null)
			{
                TextBox inp = (TextBox)mView;
                mValue = inp.Text;
				UIChanged();
			}
		}

		public override object Value()
		{
            return ((TextBox)mView).Text;
		}

        public override void Visible(bool value)
        {
            base.Visible(value);
            if(value)
                mView.Show();
            else
                mView.Hide();
        }

        /// <summary>
        /// Before the native view exists the value is only cached in mValue; OnInitialize then puts
        /// it into the TextBox.
        /// </summary>
        public override void Value(object value)
		{
			mValue = value;
			if (mView!=null)
                ((TextBox)mView).Text = mValue.ToString();
		}

        protected override void OnDraw(MGraphics g)
        {
            base.OnDraw(g);
        }


		protected override void OnDrawCached(MGraphics g, MRenderer r)
		{
            base.OnDrawCached(g, r);
		}

		//--- readable -----------------------------------------------
		protected
	override bool OnSetAttribute(String name, String value)
		{
			// These attributes are only stored; hint and input type do not touch the TextBox in
			// this class.
			if (name.Equals("multiline"))
			{
				mMultiline = MUtils.ToBoolean(value);
			}
			else if (name.Equals("hint"))
				Hint(value);
			else if (name.Equals("inputtype"))
				mInputType = value;
			else
				return base.OnSetAttribute(name, value);
			return true;
		}

		public String Hint()
		{
			return mHint;
		}

		public void Hint(String value)
		{
			mHint = value;
			UIChanged();
		}

		public bool Multiline()
		{
			return mMultiline;
		}

		public String InputType()
		{
			return mInputType;
		}
	}

}
