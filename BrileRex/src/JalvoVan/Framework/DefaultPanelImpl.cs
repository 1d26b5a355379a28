/*
 * The Windows Forms panel an application window draws on: it hands its paint, size and mouse
 * events to the window's nativeDraw, nativeSize and nativeTouchEvent.
 */
using System;
using System.Windows.Forms;

namespace JalvoVan.Framework
{
	public class DefaultPanelImpl : Panel
	{
		private XFormsAppWindow	mWindow;

		public DefaultPanelImpl(XFormsAppWindow window)
		{
			mWindow = window;
			DoubleBuffered = true;
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.Selectable, true);
		}

		/// <summary>
		/// The host sets the panel's size itself, so the form's font scaling leaves it alone.
		/// </summary>
		protected override void	ScaleControl(System.Drawing.SizeF factor, BoundsSpecified specified)
		{
		}

		protected override void	OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			mWindow.nativeDraw(e.Graphics);
		}

		protected override void	OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			mWindow.nativeSize(0, 0, Width, Height);
		}

		protected override void	OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Touch(e.Button == MouseButtons.Right ? MotionEvent.ACTION_DOWN_RIGHT : MotionEvent.ACTION_DOWN, e);
		}

		protected override void	OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			Touch(e.Button == MouseButtons.Right ? MotionEvent.ACTION_UP_RIGHT : MotionEvent.ACTION_UP, e);
		}

		protected override void	OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			Touch(MotionEvent.ACTION_MOVE, e);
		}

		protected override void	OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			Touch(MotionEvent.ACTION_WHEEL, e);
		}

		protected override void	OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			if (e.Button == MouseButtons.Left)	Touch(MotionEvent.ACTION_DBLCLICK, e);
		}

		/// <summary>
		/// The wheel goes to the control under the cursor, so the panel takes the focus when the
		/// mouse enters it.
		/// </summary>
		protected override void	OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			if (!ContainsFocus)	Focus();
		}

		private void	Touch(int action, MouseEventArgs e)
		{
			mWindow.nativeTouchEvent(new MotionEvent(action, e.X, e.Y, e.Delta));
		}
	}
}
