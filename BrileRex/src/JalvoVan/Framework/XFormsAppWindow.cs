/*
 * Acts as the root window on a Windows Forms panel, turning native paint, size and mouse calls
 * into drawing, layout and control events. A reference count in LockDraw suppresses painting and
 * input while layout or loading is in progress. Mouse input goes through HitTarget, which only
 * reaches the open popup when there is one, and follows a press from the control that got it to
 * its release, sending move and up events through the nearest scroll container. Layout scales
 * every control by the ratio of the panel size to the designed page size, starting again from each
 * nested window's own page size.
 */
using System;
using System.Windows.Forms;
namespace JalvoVan.Framework
{
    public class XFormsAppWindow : XFormsWindow
    {
        private Context mContext;
        private Panel mLayout;
        private XFormsControl mScrollTarget;
        private XFormsControl mDownTarget;
        private XFormsControl mFocusTarget;
        private MGraphics mGraphics;
        private MPopupManager mPopupManager;
        /// <summary>
        /// Time taken by the last completed paint; it is reset to zero at the start of each paint.
        /// </summary>
        private static long mDrawingTime = 0;
        private string mRootPath;
        /// <summary>
        /// Nesting count for LockDraw; drawing and input resume only when every lock has been
        /// released.
        /// </summary>
        public int mLockDrawRef;
        public bool mAppInitialized;
        public bool mAnimating;
        public bool mLockLayout;
        private int mViewWidth;
        private int mViewHeight;
        /// <summary>
        /// Control asked for a partial repaint by Redraw(target, rect); it is cleared after every
        /// paint, so each request covers one paint at most.
        /// </summary>
        private XFormsControl mCliped;

        public Context Context()
        {
            return mContext;
        }
        public XFormsControl Focus()
        {
            return mFocusTarget;
        }
        /// <summary>
        /// The old control is blurred before the new one is focused, and each is told about the
        /// other. Controls other than XFormsNativeImpl have no native window, so keyboard focus is
        /// moved to the hosting panel for them.
        /// </summary>
        public void Focus(XFormsControl target)
        {
            XFormsControl old = mFocusTarget;
            if (target == old)
            {
                return;
            }
            mFocusTarget = target;
            if (old != null)
            {
                old.OnBlur(target);
            }
            if (target != null)
            {
                target.OnFocus(old);
                if (!(target is XFormsNativeImpl))
                {
                    mLayout.Focus();
                }
            }
            Redraw();
        }
        public override void Close()
        {
        }
        public XFormsAppWindow(Context context)
        {
            mContext = context;
            mLayout = new DefaultPanelImpl(this);

            mGraphics = new MGraphics();
            Style().LayoutWidth = 1;
            Style().LayoutHeight = 1;
            mPopupManager = new MPopupManager(this);

            // The root is the folder of the running assembly with forward slashes and a trailing
            // slash, for example "C:\App\m.exe" becomes "C:/App/".
            String fp = System.Reflection.Assembly.GetExecutingAssembly().Location;
            fp = fp.Replace("\\", "/");
            int n = fp.LastIndexOf('/');
            if (n != -1)
            {
                fp = fp.Substring(0, n);
            }
            mRootPath = fp + "/";
        }
        public string RootPath()
        {
            return mRootPath;
        }
        override public System.Windows.Forms.Control NativeView()
        {
            return mLayout;
        }
        public MGraphics Graphics()
        {
            return mGraphics;
        }
        public MPopupManager PopupManager()
        {
            return mPopupManager;
        }
        public bool LockLayout()
        {
            return mLockLayout;
        }
        public void LockLayout(bool value)
        {
            mLockLayout = value;
        }
        public XFormsControl DownTarget()
        {
            return mDownTarget;
        }
        /// <summary>
        /// A non-null target is told it is pressed; passing null only clears the press.
        /// </summary>
        public void DownTarget(XFormsControl target)
        {
            mDownTarget = target;
            if (mDownTarget != null)
            {
                mDownTarget.OnTouchActivate();
            }
        }
        public void LockDraw(bool value)
        {
            mLockDrawRef += value ? 1 : -1;
        }
        public bool LockDraw()
        {
            return mLockDrawRef != 0;
        }
        public override void Redraw()
        {
            if (LockDraw())
            {
                return;
            }
            mCliped = null;
            mLayout.Invalidate();
        }
        public void Redraw(Rect rect)
        {
            if (LockDraw())
            {
                return;
            }
            mCliped = null;
            if (rect == null)
            {
                mLayout.Invalidate();
            }
            else
            {
                mLayout.Invalidate(rect.toRectangle());
            }
        }
        /// <summary>
        /// mCliped is set after Redraw(rect) has cleared it, so the next paint may draw only this
        /// control.
        /// </summary>
        public void Redraw(XFormsControl target, Rect rect)
        {
            Redraw(rect);
            mCliped = target;
        }        
        /// <summary>
        /// Draws only the clipped control when the clip area of the paint matches that control's
        /// window rectangle, with the visibility and clip checks turned off for that one draw;
        /// otherwise the whole tree is drawn. Errors are logged, and mCliped is cleared in every
        /// case.
        /// </summary>
        public void nativeDraw(System.Drawing.Graphics canvas)
        {
            try
            {
                mDrawingTime = 0;

                if (LockDraw()) // for refrash...
                {
                    return;
                }

                long begin = JSystem.currentTimeMillis();
                
                mGraphics.Canvas(canvas, mViewWidth, mViewHeight);
                mGraphics.mAnimating = mAnimating;

                bool clipMode = false;
                if (mCliped != null)
                {
                    XFormsControl.mTempRect = mCliped.WindowRect(null);
                    if (mGraphics.mClipRect.Equals(XFormsControl.mTempRect))
                    {
                        clipMode = true;
                    }
                }
                if (!clipMode)
                {
                    Draw(mGraphics);
                }
                else
                {
                    mGraphics.mCheckVisible = false;
                    mGraphics.mCheckClip = false;
                    mCliped.Draw(mGraphics);
                    mGraphics.mCheckClip = true;
                    mGraphics.mCheckVisible = true;
                }
                mGraphics.EndCanvas();
                mDrawingTime = JSystem.currentTimeMillis() - begin;
                mCliped = null;
            }
            catch (Exception e)
            {
                MUtils.WriteLog("XFormsAppWindow::nativeDraw", e);
            }
            finally
            {
                mCliped = null;
            }
        }
        /// <summary>
        /// Stores the new view size, scales the layout, then sends ON_WINDOW_RESIZE. The first call
        /// also sends ON_LOAD, which DispatchLoadEvent holds back for the root until this point.
        /// </summary>
        public void nativeSize(int l, int t, int w, int h)
        {
            try
            {
                mViewWidth = w;
                mViewHeight = h;
                RecalcLayoutAll();
                DispatchEvent(MEvent.ON_WINDOW_RESIZE);
                if (!mAppInitialized)
                {
                    DispatchEvent(MEvent.ON_LOAD);
                    mAppInitialized = true;
                }
            }
            catch (Exception e)
            {
                MUtils.WriteLog("XFormsAppWindow::nativeDraw", e);
            }
        }
        /// <summary>
        /// Input is swallowed while drawing is locked. The wheel delta keeps only its sign, so 240
        /// becomes 60, -15 becomes -60 and 0 stays 0. The method always reports the event as
        /// handled.
        /// </summary>
        public bool nativeTouchEvent(MotionEvent e)
        {
            try
            {
                if (LockDraw())
                {
                    return (true);
                }
                float fx = e.getX();
                float fy = e.getY();
                int delta = e.getDelta();

                if (delta > 0)
                    delta = 60;
                if (delta < 0)
                    delta = -60;

                RelayTouchEvent(e.getAction(), (int)fx, (int)fy, delta);
            }
            catch (Exception er)
            {
                MUtils.WriteLog("XFormsAppWindow::nativeDraw", er);
            }
            return (true);
        }
        private void RelayTouchEvent(int action, int x, int y, int delta)
        {
            switch (action)
            {
                case MotionEvent.ACTION_DOWN:
                    OnTouchDown(x, y);
                    break;
                case MotionEvent.ACTION_UP:
                    OnTouchUp(x, y);
                    break;
                case MotionEvent.ACTION_MOVE:
                    OnTouchMove(x, y);
                    break;
                case MotionEvent.ACTION_WHEEL:
                    OnTouchWheel(x, y, delta);
                    break;
                case MotionEvent.ACTION_DBLCLICK:
                    OnTouchDblClk(x, y);
                    break;
                case MotionEvent.ACTION_DOWN_RIGHT:
                    OnTouchDownRight(x, y);
                    break;
                case MotionEvent.ACTION_UP_RIGHT:
                    OnTouchUpRight(x, y);
                    break;
            }
        }
        /// <summary>
        /// While a popup is open, hit testing looks only at the popup, so controls underneath get
        /// no mouse input.
        /// </summary>
        public override XFormsControl HitTarget(int x, int y)
        {
            XFormsControl popup = mPopupManager.Popup();
            if (popup == null)
            {
                return base.HitTarget(x, y);
            }
            return popup.HitTarget(x, y);
        }
        /// <summary>
        /// The control under the cursor becomes the pressed control, but focus and the down event
        /// go to its scroll container when it has one. Later move and up events are sent through
        /// that same container.
        /// </summary>
        private void OnTouchDown(int x, int y)
        {
            XFormsControl control = HitTarget(x, y);
            if (control != null)
            {
                DownTarget(control);
                mScrollTarget = control.ScrollContainer();
                if (mScrollTarget == null)
                {
                    mScrollTarget = control;
                }
                Focus(mScrollTarget);
                mScrollTarget.OnTouchDown(control, x, y);
            }
        }
        /// <summary>
        /// A click fires only when the release happens over the control that was pressed; otherwise
        /// that control gets a cancel. The press is always cleared afterwards.
        /// </summary>
        private void OnTouchUp(int x, int y)
        {
            XFormsControl state = DownTarget();
            XFormsControl control = HitTarget(x, y);
            if (state != null)
            {
                if (mScrollTarget != null)
                {
                    mScrollTarget.OnTouchUp(state, x, y);
                }
                else
                {
                    MUtils.WriteLog("XFormsAppWindow::OnTouchUp", "???");
                }
                if (control == state)
                {
                    this.Focus(control);
                    control.OnClick();
                }
                else
                {
                    state.OnTouchDownCancel();
                }
            }
            DownTarget(null);
        }
        private void OnTouchDownRight(int x, int y)
        {
            XFormsControl control = HitTarget(x, y);
            if (control != null)
            {
                DownTarget(control);
                mScrollTarget = control.ScrollContainer();
                if (mScrollTarget == null)
                {
                    mScrollTarget = control;
                }
                this.Focus(mScrollTarget);
                mScrollTarget.OnTouchDownRight(control, x, y);
            }
        }
        private void OnTouchUpRight(int x, int y)
        {
            XFormsControl state = DownTarget();
            XFormsControl control = HitTarget(x, y);
            if (state != null)
            {
                if (mScrollTarget != null)
                {
                    mScrollTarget.OnTouchUpRight(state, x, y);
                }
                else
                {
                    MUtils.WriteLog("XFormsAppWindow::OnTouchUpRight", "???");
                }
                if (control == state)
                {
                    this.Focus(control);
                    control.OnClickRight();
                }
                else
                {
                    state.OnTouchDownRightCancel();
                }
            }
            DownTarget(null);
        }
        /// <summary>
        /// Moves are forwarded only while a press is active.
        /// </summary>
        private void OnTouchMove(int x, int y)
        {
            XFormsControl state = DownTarget();
            if (state != null)
            {
                if (mScrollTarget != null)
                {
                    mScrollTarget.OnTouchMove(state, x, y);
                }
                else
                {
                    MUtils.WriteLog("XFormsAppWindow::OnTouchMove", "???");
                }
            }
        }
        static ArrayList<XFormsControl> tempArray = new ArrayList<XFormsControl>();
        /// <summary>
        /// The wheel goes only to the scroll container of the control under the cursor; controls
        /// without a container ignore it.
        /// </summary>
        private void OnTouchWheel(int x, int y, int delta)
        {
            XFormsControl control = HitTarget(x, y);
            if (control != null)
            {
                XFormsControl scrollContainer = control.ScrollContainer();
                if (scrollContainer != null)
                {
                    scrollContainer.OnTouchWheel(control, x, y, delta);
                }
            }
        }
        private void OnTouchDblClk(int x, int y)
        {
            XFormsControl control = HitTarget(x, y);
            if (control != null)
            {
                control.OnDblClick();
            }
        }
        /// <summary>
        /// Resizes each style from the current scale factors and then recurses into the children.
        /// When a nested window such as a popup is reached, the factors are reset to its new size
        /// over its own page size, for example a 400x300 page sized to 600x450 gives 1.5 for its
        /// children. With mLockLayout set, sizes are left alone but UIChanged and OnLayouted still
        /// run on every node.
        /// </summary>
        private void RecalcLayout(XFormsControl pThis, float fw, float fh,
                int designedWidth, int designedHeight, int curWidth,
                int curHeight)
        {
            if (!mLockLayout)
            {
                MStyle style = pThis.Style();
                style.Resize(fw, fh, designedWidth, designedHeight, curWidth, curHeight);
                if (pThis != this && pThis is XFormsWindow)
                {
                    XFormsWindow popup = (XFormsWindow)pThis;
                    curWidth = style.Width;
                    curHeight = style.Height;
                    designedWidth = popup.mWindowData.mPageWidth;
                    designedHeight = popup.mWindowData.mPageHeight;
                    fw = (float)curWidth / designedWidth;
                    fh = (float)curHeight / designedHeight;
                }
            }

            ArrayList<XFormsElement> children = pThis.ChildList(false);
            if (children != null)
            {
                int l = children.size();
                for (int i = 0; i < l; i++)
                {
                    XFormsControl child = (XFormsControl)children.get(i);
                    RecalcLayout(child, fw, fh, designedWidth, designedHeight, curWidth, curHeight);
                }
            }
            pThis.UIChanged();
            pThis.OnLayouted(false);
        }
        public void RecalcLayoutAll()
        {
            // A zero view size means nativeSize has not run yet, so scaling is skipped.
            if (mViewWidth == 0 || mViewHeight == 0)
            {
                return;
            }
            try
            {
                LockDraw(true);
                // For example a 800x600 page in a 1200x900 view gives fw = fh = 1.5.
                float fw = (float)mViewWidth / mWindowData.mPageWidth;
                float fh = (float)mViewHeight / mWindowData.mPageHeight;
                RecalcLayout(this, fw, fh, mWindowData.mPageWidth,
                        mWindowData.mPageHeight, mViewWidth, mViewHeight);
            }
            finally
            {
                LockDraw(false);
                Redraw();
            }
        }
        public override void ValidElement(bool value)
        {
            base.ValidElement(value);
        }
        public void Pause()
        {
            ValidElement(this, false);
        }
        public void Resume()
        {
            ValidElement(this, true);
        }
        /// <summary>
        /// Sets the valid flag on the target and then on every descendant, depth first.
        /// </summary>
        private void ValidElement(XFormsElement target, bool valid)
        {
            target.ValidElement(valid);

            ArrayList<XFormsElement> children = target.ChildList(false);
            int childCount = target.ChildCount();
            for (int i = 0; i < childCount; i++)
            {
                XFormsControl child = (XFormsControl)children.get(i);
                ValidElement(child, valid);
            }
        }
    }
}
