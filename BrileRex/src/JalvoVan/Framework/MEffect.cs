/*
 * Collects animated effects on controls and plays them together as one animation. Each Add method
 * queues an item. Play wraps the queue in a Player, which MAnimation drives through
 * onStartAnimation, one onFrame per tick and onEndAnimation. Items compute a per-frame increment
 * from the duration in OnStart, advance by it in OnFrame and set their exact final state in OnEnd,
 * after which the application window is redrawn. The static flag read by Animating and the
 * window's mAnimating are true only between the start and end of a playback.
 */
namespace JalvoVan.Framework
{
    using System.Collections;
    using System.Drawing;
    using System.Windows.Forms;

    public class MEffect
    {
        /// <summary>
        /// Shared by all instances: Player sets it when any playback starts and clears it when that
        /// playback ends.
        /// </summary>
        private static bool mAnimating;
        private ArrayList<IEffectItem> mItems;

        public MEffect()
        {
            this.mItems = new ArrayList<IEffectItem>();
        }

        public void AddAlphaEffect(XFormsControl target, int start, int end)
        {
            this.mItems.add(new AlphaEffectItem(target, start, end));
        }

        public void AddDisableEffect(XFormsControl target, string tempId, int alpha)
        {
            this.mItems.add(new DisableEffectItem(target, tempId, alpha));
        }

        public void AddEnableEffect(XFormsControl target, string tempId, int alpha)
        {
            this.mItems.add(new EnableEffectItem(target, tempId, alpha));
        }

        public void AddFlipEffect(XFormsWindow target, string path, int dir)
        {
            this.mItems.add(new FlipEffectItem(target, path, dir));
        }

        public void AddLayoutEffect(XFormsControl target, int xMove, int yMove, int xResize, int yResize)
        {
            this.mItems.add(new LayoutEffectItem(target, xMove, yMove, xResize, yResize));
        }

        public static bool Animating()
        {
            return mAnimating;
        }

        /// <summary>
        /// duration is counted in frames. Each onFrame lowers it by one and stops the animation at
        /// 1 or below, so 1000f gives 999 frames. Player keeps the same item list. At least one
        /// item must be queued, because the application window is taken from the first item's
        /// target.
        /// </summary>
        public void Play(float duration, Listener listener)
        {
            new MAnimation(new Player(this.mItems, duration, listener)).Start();
        }

        public interface Listener
        {
            void OnStartEffect();
            void OnEndEffect();
        }

        /// <summary>
        /// Fades the target's alpha linearly from start to end; for example, 0 to 255 over 1000
        /// frames adds 0.255 per frame.
        /// </summary>
        private class AlphaEffectItem : MEffect.IEffectItem
        {
            private float mEnd;
            private float mInc;
            private float mStart;
            private XFormsControl mTarget;

            public AlphaEffectItem(XFormsControl target, int start, int end)
            {
                this.mTarget = target;
                this.mStart = start;
                this.mEnd = end;
            }

            /// <summary>
            /// The float sum, truncated each frame, can stop short of mEnd, so the exact end value
            /// is set here.
            /// </summary>
            public void OnEnd()
            {
                this.mTarget.AlphaBlend((int) this.mEnd);
                this.mTarget.UIChanged();
            }

            public void OnFrame()
            {
                this.mStart += this.mInc;
                this.mTarget.AlphaBlend((int) this.mStart);
            }

            public void OnStart(float duration)
            {
                this.mTarget.AlphaBlend((int) this.mStart);
                this.mInc = (this.mEnd - this.mStart) / duration;
            }

            public XFormsControl Target()
            {
                return this.mTarget;
            }
        }

        /// <summary>
        /// Dims a control by laying a dummy control over it and fading the dummy's alpha from 0 up
        /// to the given value. The dummy is found by tempId or created as a caption. It stays in
        /// place afterwards, so an EnableEffectItem with the same tempId can remove it.
        /// </summary>
        private class DisableEffectItem : MEffect.IEffectItem
        {
            private XFormsControl mDummy;
            private float mEnd;
            private float mInc;
            private float mStart;
            private string mTempId;
            private XFormsControl mTarget;

            public DisableEffectItem(XFormsControl target, string tempId, int end)
            {
                this.mTarget = target;
                this.mStart = 0f;
                this.mEnd = end;
                this.mTempId = tempId;
            }

            public void OnEnd()
            {
                this.mDummy.Style().Left = this.mTarget.Style().Left;
                this.mDummy.Style().Top = this.mTarget.Style().Top;
                this.mDummy.Style().Width = this.mTarget.Style().Width;
                this.mDummy.Style().Height = this.mTarget.Style().Height;
                this.mDummy.AlphaBlend((int) this.mEnd);
                this.mDummy.UIChanged();
            }

            public void OnFrame()
            {
                this.mStart += this.mInc;
                // Bounds are copied every frame, so the dummy keeps covering a target that a
                // layout effect in the same playback is moving or resizing.
                this.mDummy.Style().Left = this.mTarget.Style().Left;
                this.mDummy.Style().Top = this.mTarget.Style().Top;
                this.mDummy.Style().Width = this.mTarget.Style().Width;
                this.mDummy.Style().Height = this.mTarget.Style().Height;
                this.mDummy.AlphaBlend((int) this.mStart);
                this.mDummy.UIChanged();
            }

            public void OnStart(float duration)
            {
                // A control already registered under tempId, such as one left by an earlier dim,
                // is reused as the overlay.
                this.mDummy = this.mTarget.Window().All(this.mTempId);
                if (this.mDummy == null)
                {
                    this.mDummy = new XFormsCaption();
                }
                this.mDummy.Style().BackgroundColor = 0xff000000;
                this.mDummy.Style().Left = this.mTarget.Style().Left;
                this.mDummy.Style().Top = this.mTarget.Style().Top;
                this.mDummy.Style().Width = this.mTarget.Style().Width;
                this.mDummy.Style().Height = this.mTarget.Style().Height;
                // The dummy joins the target's parent with the target's bounds. Its id is set
                // after it is attached, so later lookups by tempId, including the enable effect's,
                // find it.
                this.mTarget.Parent().AppendChild(this.mDummy);
                this.mDummy.Id(this.mTempId);
                this.mDummy.AlphaBlend((int) this.mStart);
                this.mDummy.UIChanged();
                this.mInc = (this.mEnd - this.mStart) / duration;
            }

            public XFormsControl Target()
            {
                return this.mTarget;
            }
        }

        /// <summary>
        /// Undims a control by fading the overlay registered under tempId from the given alpha down
        /// to 0, then removing it. The overlay must already exist, normally left by a
        /// DisableEffectItem with the same tempId, because OnStart does not create one.
        /// </summary>
        private class EnableEffectItem : MEffect.IEffectItem
        {
            private XFormsControl mDummy;
            private float mEnd;
            private float mInc;
            private float mStart;
            private string mTempId;
            private XFormsControl mTarget;

            public EnableEffectItem(XFormsControl target, string tempId, int end)
            {
                this.mTarget = target;
                this.mStart = end;
                this.mEnd = 0f;
                this.mTempId = tempId;
            }

            public void OnEnd()
            {
                this.mDummy.Style().Left = this.mTarget.Style().Left;
                this.mDummy.Style().Top = this.mTarget.Style().Top;
                this.mDummy.Style().Width = this.mTarget.Style().Width;
                this.mDummy.Style().Height = this.mTarget.Style().Height;
                this.mDummy.AlphaBlend((int) this.mEnd);
                this.mDummy.UIChanged();
                // Focus returns to the application window. The id is cleared so tempId no longer
                // finds the overlay, and the overlay is detached from the target's parent.
                this.mTarget.AppWindow().SetFocus();
                this.mDummy.Id("");
                this.mTarget.Parent().RemoveChild(this.mDummy);
            }

            public void OnFrame()
            {
                this.mStart += this.mInc;
                this.mDummy.Style().Left = this.mTarget.Style().Left;
                this.mDummy.Style().Top = this.mTarget.Style().Top;
                this.mDummy.Style().Width = this.mTarget.Style().Width;
                this.mDummy.Style().Height = this.mTarget.Style().Height;
                this.mDummy.AlphaBlend((int) this.mStart);
                this.mDummy.UIChanged();
            }

            public void OnStart(float duration)
            {
                this.mDummy = this.mTarget.Window().All(this.mTempId);
                this.mDummy.Style().Left = this.mTarget.Style().Left;
                this.mDummy.Style().Top = this.mTarget.Style().Top;
                this.mDummy.Style().Width = this.mTarget.Style().Width;
                this.mDummy.Style().Height = this.mTarget.Style().Height;
                this.mDummy.AlphaBlend((int) this.mStart);
                this.mDummy.UIChanged();
                this.mInc = (this.mEnd - this.mStart) / duration;
            }

            public XFormsControl Target()
            {
                return this.mTarget;
            }
        }

        /// <summary>
        /// Slides the window's current page out and a page loaded from path in. OnStart captures
        /// the window to a bitmap, loads the new page into the same window and captures again. It
        /// then installs itself as the window's drawing capture, so PreDraw paints the two bitmaps.
        /// </summary>
        private class FlipEffectItem : MEffect.IEffectItem, XFormsControl.IDrawingCapture
        {
            private Bitmap mFlip1;
            private Bitmap mFlip2;
            private float mInc;
            private int mDir;
            private float mEnd;
            private string mPath;
            private float mStart;
            private XFormsWindow mTarget;

            public FlipEffectItem(XFormsWindow target, string path, int dir)
            {
                this.mPath = path;
                this.mDir = dir;
                this.mTarget = target;
                this.mStart = 0f;
                // The slide offset runs from 0 to the window width read at construction.
                this.mEnd = this.mTarget.Style().Width;
                this.mInc = 0f;
            }

            public bool BitmapCache()
            {
                return true;
            }

            public void OnEnd()
            {
                // The capture is removed before the bitmaps are disposed. The new page's load
                // event is dispatched only now, after the slide.
                this.mTarget.mCapture = null;
                this.mFlip1.Dispose();
                this.mFlip2.Dispose();
                this.mTarget.DispatchLoadEvent();
            }

            public void OnFrame()
            {
                this.mStart += this.mInc;
            }

            public void OnStart(float duration)
            {
                this.mInc = (this.mEnd - this.mStart) / duration;
                this.mFlip1 = this.mTarget.Capture(false);
                this.mTarget.Load(this.mPath, false);
                this.mFlip2 = this.mTarget.Capture(false);
                this.mTarget.mCapture = this;
            }

            public void PostDraw(MGraphics g, XFormsControl target)
            {
            }

            public bool PreDraw(MGraphics g, XFormsControl target)
            {
                int width = this.mTarget.Style().Width;
                int height = this.mTarget.Style().Height;
                // Example with width 320 and mStart 80: with dir -1 the old page is drawn at x -80
                // and the new one at 240, sliding left. With any other dir the old page is at 80
                // and the new one at -240.
                g.BeginLayer(0, 0, width, height, true);
                if (this.mDir == -1)
                {
                    g.DrawBitmap(this.mFlip1, -((int) this.mStart), 0);
                    g.DrawBitmap(this.mFlip2, (-((int) this.mStart) + width), 0);
                }
                else
                {
                    g.DrawBitmap(this.mFlip1, (int) this.mStart, 0);
                    g.DrawBitmap(this.mFlip2, ((int) this.mStart - width), 0);
                }
                g.EndLayer(true);
                return true;
            }

            public void PreRenderer(MRenderer r, XFormsControl target)
            {
            }

            public XFormsControl Target()
            {
                return this.mTarget;
            }
        }

        private interface IEffectItem
        {
            void OnEnd();
            void OnFrame();
            void OnStart(float duration);
            XFormsControl Target();
        }

        /// <summary>
        /// Moves and resizes a control by the given deltas; for example, xMove 100 over 10 frames
        /// adds 10 to Left each frame. Negative deltas move left or up, or shrink.
        /// </summary>
        private class LayoutEffectItem : MEffect.IEffectItem
        {
            private float mH;
            private float mH2;
            private float mIncH;
            private float mIncW;
            private float mIncX;
            private float mIncY;
            private float mW;
            private float mW2;
            /// <summary>
            /// Current bounds are kept as floats so fractional increments accumulate; the fields
            /// ending in 2 hold the final bounds.
            /// </summary>
            private float mX;
            private float mX2;
            private float mXMove;
            private float mXResize;
            private float mY;
            private float mY2;
            private float mYMove;
            private float mYResize;
            private XFormsControl mTarget;

            public LayoutEffectItem(XFormsControl target, int xMove, int yMove, int xResize, int yResize)
            {
                this.mTarget = target;
                this.mXMove = xMove;
                this.mYMove = yMove;
                this.mXResize = xResize;
                this.mYResize = yResize;
            }

            public void OnEnd()
            {
                // Sets the exact final bounds, since the truncated per-frame values can fall short
                // of them.
                this.mTarget.Style().Left = (int) this.mX2;
                this.mTarget.Style().Top = (int) this.mY2;
                this.mTarget.Style().Width = (int) this.mW2;
                this.mTarget.Style().Height = (int) this.mH2;
                this.mTarget.UIChanged();
                this.mTarget.OnLayouted(true);
            }

            public void OnFrame()
            {
                this.mX += this.mIncX;
                this.mY += this.mIncY;
                this.mW += this.mIncW;
                this.mH += this.mIncH;
                this.mTarget.Style().Left = (int) this.mX;
                this.mTarget.Style().Top = (int) this.mY;
                this.mTarget.Style().Width = (int) this.mW;
                this.mTarget.Style().Height = (int) this.mH;
                this.mTarget.UIChanged();
                this.mTarget.OnLayouted(true);
            }

            public void OnStart(float duration)
            {
                this.mX = this.mTarget.Style().Left;
                this.mY = this.mTarget.Style().Top;
                this.mW = this.mTarget.Style().Width;
                this.mH = this.mTarget.Style().Height;
                this.mX2 = this.mX + this.mXMove;
                this.mY2 = this.mY + this.mYMove;
                this.mW2 = this.mW + this.mXResize;
                this.mH2 = this.mH + this.mYResize;
                this.mTarget.UIChanged();
                this.mTarget.OnLayouted(true);
                this.mIncX = (this.mX2 - this.mX) / duration;
                this.mIncY = (this.mY2 - this.mY) / duration;
                this.mIncW = (this.mW2 - this.mW) / duration;
                this.mIncH = (this.mH2 - this.mH) / duration;
            }

            public XFormsControl Target()
            {
                return this.mTarget;
            }
        }

        /// <summary>
        /// Drives the items as MAnimation's callback; mDuration is the remaining frame count.
        /// </summary>
        private class Player : MAnimation.Callback
        {
            private XFormsAppWindow mAppWindow;
            private MEffect.Listener mListener;
            private ArrayList<MEffect.IEffectItem> mItems;
            private float mDuration;

            public Player(ArrayList<MEffect.IEffectItem> items, float duration, MEffect.Listener listener)
            {
                this.mItems = items;
                this.mDuration = duration;
                this.mListener = listener;
            }

            /// <summary>
            /// OnEnd runs for every item before the flags clear and the listener gets OnEndEffect,
            /// so the listener sees the final states.
            /// </summary>
            public void onEndAnimation(MAnimation a)
            {
                for (int i = 0; i < this.mItems.size(); i++)
                {
                    MEffect.IEffectItem item = this.mItems.get(i);
                    item.OnEnd();
                }
                this.mAppWindow.mAnimating = false;
                if (this.mListener != null)
                {
                    this.mListener.OnEndEffect();
                }
                this.mAppWindow.Redraw();
                MEffect.mAnimating = false;
            }

            public void onFrame(MAnimation a)
            {
                int count = this.mItems.size();
                for (int i = 0; i < count; i++)
                {
                    MEffect.IEffectItem item = this.mItems.get(i);
                    item.OnFrame();
                }
                this.mDuration--;
                // Starting from 10, the stop comes after the ninth frame; OnEnd then supplies the
                // exact final state.
                if (this.mDuration <= 1f)
                {
                    a.Stop();
                }
                this.mAppWindow.Redraw();
            }

            /// <summary>
            /// Each target and the window stay locked while the listener runs. Then each target is
            /// unlocked and gets OnStart, and the window is unlocked only after every item has its
            /// starting state.
            /// </summary>
            public void onStartAnimation(MAnimation a)
            {
                MEffect.mAnimating = true;
                int count = this.mItems.size();
                for (int i = 0; i < count; i++)
                {
                    MEffect.IEffectItem item = this.mItems.get(i);
                    item.Target().mLockDraw = true;
                    if (this.mAppWindow == null)
                    {
                        // The first item's target decides which application window is used for
                        // locking, flags and redraws.
                        this.mAppWindow = item.Target().AppWindow();
                    }
                }
                this.mAppWindow.LockDraw(true);
                this.mAppWindow.mAnimating = true;
                if (this.mListener != null)
                {
                    this.mListener.OnStartEffect();
                }
                for (int j = 0; j < count; j++)
                {
                    MEffect.IEffectItem item2 = this.mItems.get(j);
                    item2.Target().mLockDraw = false;
                    item2.OnStart(this.mDuration);
                }
                this.mAppWindow.LockDraw(false);
            }
        }
    }
}
