/*
 * Hosts a Windows Forms control inside a framework control and keeps the two in step. A subclass
 * builds the control in OnCreateNative. OnCreate then adds it to the application window's native
 * view and routes its focus events back into the framework's focus handling. OnLayouted and
 * OnScroll copy the framework control's display rectangle, converted to window coordinates, onto
 * the native bounds. OnDestroy removes the control again.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

using BrileRex;

namespace JalvoVan.Framework
{
	//========================================================================================
	// class XFormsNativeImpl
	//========================================================================================
	public class XFormsNativeImpl : XFormsControl
	{
		protected System.Windows.Forms.Control mView;

		//========================================
		// Constructors
		//
		public XFormsNativeImpl()
		{
		}

		//--------------------------------------------------------
		// properties
		public override void Visible(bool value)
		{
			base.Visible(value);
			mView.Visible = value;
		}

		//----------------------------------------------------------------------------
		// event handler
		public override System.Windows.Forms.Control NativeView()
		{
			return mView;
		}

		public override void OnCreate()
		{
			base.OnCreate();

			// mView is set only if a subclass assigns it in OnCreateNative; the base leaves it
			// null and nothing is attached.
			OnCreateNative();
			if (mView != null)
			{
				AppWindow().NativeView().Controls.Add(mView);
				
				mView.GotFocus += new EventHandler(mView_GotFocus);
				mView.LostFocus += new EventHandler(mView_LostFocus);
			}
		}

		private void mView_LostFocus(object sender, EventArgs e)
		{
			OnNativeOnBlur();
		}

		private void mView_GotFocus(object sender, EventArgs e)
		{
			OnNativeOnFocus();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (mView != null)
			{
				AppWindow().NativeView().Controls.Remove(mView);
				mView = null;
			}
		}

		protected virtual void OnCreateNative()
		{
		}

		public override void OnScroll(int status, XFormsControl container)
		{
			// Scroll notices about this control itself are ignored; only containers scrolling
			// around it move the native view.
			if (container != this && mView != null)
			{
				if (status == 1)
				{
					Rect rect = DisplayRect();
					int w = rect.width();
					int h = rect.height();
					// The shared static scratch point avoids an allocation per call, so it must be
					// read before any other code reuses it.
					XFormsControl.mTempPoint.set(rect.left, rect.top);
					ClientToWindow(XFormsControl.mTempPoint);

					mView.Left = XFormsControl.mTempPoint.x;
					mView.Top = XFormsControl.mTempPoint.y;
					mView.Width = w;
					mView.Height = h;
				}
				else if (status == 2)
				{
					// Status 2 runs the full layout, which also syncs visibility and enabled
					// state, while status 1 only moves and sizes the view.
					OnLayouted(true);
				}
			}
			base.OnScroll(status, container);
		}

		protected virtual void OnNativeOnFocus()
		{
			// The check keeps a native focus event that follows a framework focus change from
			// calling Focus again for a control that already has it.
			if (AppWindow().Focus() != this)
				AppWindow().Focus(this);
		}

		protected virtual void OnNativeOnBlur()
		{
		}

        public override void OnFocus(XFormsControl prev)
		{
			base.OnFocus(prev);
			if (mView != null) mView.Focus();
		}

        public override void OnBlur(XFormsControl next)
		{
			base.OnBlur(next);
		}

        public override void ValidElement(bool value)
		{
			base.ValidElement(value);
		}

        public override void OnLayouted(bool deep)
		{
			if (mView == null) return;

			// A hidden framework control hides its native view and skips positioning, so bounds
			// are refreshed only once it is visible.
			if (!Visible())
			{
				mView.Visible = false;
				return;
			}
			mView.Visible = true;
			mView.Enabled = Enable();
			Rect rect = DisplayRect();
			int w = rect.width();
			int h = rect.height();
            mTempPoint.set(rect.left, rect.top);
			ClientToWindow(mTempPoint);

			mView.Left = mTempPoint.x;
			mView.Top = mTempPoint.y;
			mView.Width = w;
			mView.Height = h;
		}

	}
}
