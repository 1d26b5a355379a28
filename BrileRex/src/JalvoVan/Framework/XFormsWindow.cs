/*
 * Hosts one XML-defined screen: loads its definition through MXFormsParser, keeps its controls,
 * radio groups and handler object in a swappable WindowData, and dispatches events to handler
 * methods by name. Load tells the old handler the screen is closing, then either parks the current
 * data in a per-path cache or discards its children, then reuses cached data or parses the file
 * again. Attributes read during parsing fill the fresh WindowData through OnSetAttribute, and
 * "javaclass" builds the handler and its method table through InitClass. Events can be dispatched
 * at once through DispatchEvent or queued through PostDispatchEvent and handleMessage.
 */
using System;
using Common;

namespace JalvoVan.Framework
{
    public class XFormsWindow : XFormsGroup, JHandlerCallback
    {
        /// <summary>
        /// Holds the state that belongs to one loaded screen, so a whole screen can be cached and
        /// restored by swapping a single reference.
        /// </summary>
        public class WindowData
        {
            public ArrayList<XFormsElement> mChildren = new ArrayList<XFormsElement>();
            public HashMap<string, XFormsControl> mAll = new HashMap<string, XFormsControl>();
            public HashMap<string, MRadioGroup> mRadioGroups = new HashMap<string, MRadioGroup>();
            /// <summary>
            /// Handler methods keyed by method name, filled by InitClass and looked up by
            /// DispatchEvent.
            /// </summary>
            public HashMap<string, System.Reflection.MethodInfo> mEventMethods = new HashMap<string, System.Reflection.MethodInfo>();
            public string mJavaClassName = "";
            public Object mClassInstance = null;
            public string mSrc = "";
            public string mFormPath = "";
            public bool mPersist;
            public bool mLoaded;
            public int mPageWidth;
            public int mPageHeight;
        }
        /// <summary>
        /// Saved WindowData for screens marked persist, keyed by mapped path, so returning to such
        /// a screen restores it instead of parsing it again.
        /// </summary>
        private HashMap<string, WindowData> mCachedWindow = new HashMap<string, WindowData>();
        public WindowData mWindowData = new WindowData();
        public bool mPopup;
        /// <summary>
        /// Created only in Load(string), so PostDispatchEvent needs that call to have run first.
        /// </summary>
        private JHandler mPostEventHandler;
        public string Src()
        {
            return mWindowData.mSrc;
        }
        public void Src(string value)
        {
            Load(value);
        }
        public Object ClassInstance()
        {
            return mWindowData.mClassInstance;
        }
        public bool Load(string path)
        {
            mPostEventHandler = new JHandler(this);
            return Load(AppWindow().MapPath(path), true);
        }
        public void Load(string path, int flipDir)
        {
            MEffect effect = new MEffect();
            effect.AddFlipEffect(this, path, flipDir);
            effect.Play(10f, null);
        }
        /// <summary>
        /// Only popups close, and only when this window is the popup currently shown; otherwise
        /// nothing happens.
        /// </summary>
        public virtual void Close()
        {
            if (!mPopup)
            {
                return;
            }
            XFormsWindow pop = AppWindow().PopupManager().Popup();
            if (pop == this)
            {
                AppWindow().PopupManager().Close();
            }
        }
        public void Reload()
        {
            this.Load(Src(), true);
        }
        /// <summary>
        /// Drops everything up to and including the first "../" and prefixes the application root;
        /// for example "img/../a.png" becomes root + "a.png", while "../../a.png" only loses its
        /// first "../".
        /// </summary>
        public string MapPath(string path)
        {
            int n = path.IndexOf("../");
            if (n != -1)
            {
                path = path.Substring(n + 3);
            }
            path = AppWindow().RootPath() + path;

            return path;
        }
        public HashMap<string, XFormsControl> All()
        {
            return mWindowData.mAll;
        }
        public XFormsControl All(string id)
        {
            return mWindowData.mAll.get(id);
        }
        /// <summary>
        /// Groups are created on first request and then reused, so every radio control naming the
        /// same group shares one instance.
        /// </summary>
        public MRadioGroup RadioGroup(string name)
        {
            MRadioGroup rg = mWindowData.mRadioGroups.get(name);
            if (rg == null)
            {
                rg = new MRadioGroup(this, name);
                mWindowData.mRadioGroups.put(name, rg);
            }
            return rg;
        }
        /// <summary>
        /// Builds the handler method name from the event: the bare event name when the window
        /// itself is the target, otherwise target id + "_" + event name, so a control with id "ok"
        /// raising "click" calls "ok_click". Targets without an id and windows without a handler
        /// object are skipped. Missing methods are ignored, and exceptions from the handler are
        /// logged rather than rethrown. The same event is returned in every case.
        /// </summary>
        public MEvent DispatchEvent(MEvent e)
        {
            if (e.Target() != null)
            {
                MUtils.WriteLog("Event", e.Name().PadRight(20) + e.Target().GetType().Name.PadRight(20) + e.Target().Id());
            }
            if (mWindowData.mClassInstance == null)
            {
                return e;
            }
            string method = "";
            try
            {
                XFormsElement target = e.Target();
                if (target == this)
                {
                    method = e.Name();
                }
                else
                {
                    if (target.Id().Length == 0)
                    {
                        return e;
                    }
                    method = target.Id() + "_" + e.Name();
                }
                var mm = mWindowData.mEventMethods.get(method);
                if (mm != null)
                {
                    mm.Invoke(mWindowData.mClassInstance, new Object[] { e });
                }
            }
            catch (Exception ex)
            {
                MUtils.WriteLog("XFormsWindow::DispatchEvent",
                        mWindowData.mJavaClassName + "::" + method + "() Error - " + ex.Message);
            }
            return e;
        }
        /// <summary>
        /// Queues the event as a message with a delay of 10; handleMessage later passes it to
        /// DispatchEvent, so the handler runs after the current call stack unwinds.
        /// </summary>
        public void PostDispatchEvent(MEvent e)
        {
            JMessage msg = new JMessage();
            msg.what = 1;
            msg.obj = e;
            mPostEventHandler.sendMessageDelayed(msg, 10);
        }
        public void SetId(string id, XFormsControl control)
        {
            mWindowData.mAll.put(id, control);
        }
        /// <summary>
        /// Creates the handler object by its fully qualified name from the running assembly, then
        /// records every public method that takes exactly one MEvent parameter. If anything fails,
        /// the WindowData is replaced with an empty one, which drops the ids, groups and children
        /// gathered so far for this screen.
        /// </summary>
        protected void InitClass(string className)
        {
            try
            {
                mWindowData.mJavaClassName = className;
                mWindowData.mClassInstance = System.Reflection.Assembly.GetExecutingAssembly().CreateInstance(className);
                Type t = mWindowData.mClassInstance.GetType();
                Type type = System.Reflection.Assembly.GetExecutingAssembly().GetType("JalvoVan.Framework.MEvent");
                foreach (var method in t.GetMethods())
                {
                    System.Reflection.ParameterInfo[] args = method.GetParameters();
                    if (args != null && args.Length == 1 && args[0].ParameterType == type)
                    {
                        mWindowData.mEventMethods.put(method.Name, method);
                    }
                }
            }
            catch (Exception e)
            {
                MUtils.WriteLog("XFormsWindow::InitClass", e);
                mWindowData = new WindowData();
            }
        }
        public void handleMessage(JMessage msg)
        {
            MEvent e = (MEvent)msg.obj;
            DispatchEvent(e);
        }
        public override void OnLoad()
        {
            base.OnLoad();
        }
        /// <summary>
        /// Returns the live child list of the current WindowData whatever alloc says, so changes
        /// made to it change the screen.
        /// </summary>
        public override ArrayList<XFormsElement> ChildList(bool alloc) {
            if (mWindowData == null)
            {
                return null;
            }
            return mWindowData.mChildren;
        }
        /// <summary>
        /// Drawing stays locked for the whole load and is unlocked exactly once in finally, keeping
        /// the LockDraw count balanced. Returns the result of the parser, or false when the data
        /// came from the cache or loading stopped early.
        /// </summary>
        public bool Load(string path, bool dispathLoad)
        {
            XFormsAppWindow app = AppWindow();
            bool loaded = false;
            app.LockDraw(true);
            try
            {
                // The old handler must hear ON_CLOSE before mWindowData is switched to the new
                // screen; a persistent screen loaded again stays, so its handler does not.
                if (mWindowData != null && mWindowData.mClassInstance != null && !(mWindowData.mPersist && mWindowData.mSrc.Equals(path)))
                {
                    DispatchEvent(MEvent.ON_CLOSE);
                }
                if (mWindowData != null && mWindowData.mPersist)
                {
                    // Loading the path that is already shown for a persistent screen keeps it and
                    // sends ON_RELOAD once: here, or with dispathLoad from DispatchLoadEvent in
                    // finally. The exception with an empty message jumps straight to finally
                    // without being logged.
                    if (mWindowData.mSrc.Equals(path))
                    {
                        if (!dispathLoad)
                        {
                            DispatchEvent(MEvent.ON_RELOAD);
                        }
                        throw new Exception("");
                    }
                    // A persistent screen hands its current tree to OnCached(true) instead of
                    // removing it, because its WindowData is put into mCachedWindow in finally.
                    OnCached(true);
                }
                else
                {
                    RemoveAllChild(true);
                }
                mWindowData = mCachedWindow.get(path);
                if (mWindowData == null)
                {
                    mWindowData = new WindowData();
                    mWindowData.mSrc = path;
                    String formPath = path;
                    // Keeps the folder part including the trailing slash, so "forms/main.xml"
                    // gives "forms/"; a path without a slash is kept whole.
                    int pos = formPath.LastIndexOf('/');
                    if (pos != -1)
                    {
                        formPath = formPath.Substring(0, pos + 1);
                    }
                    mWindowData.mFormPath = formPath;
                    MXFormsParser parser = new MXFormsParser();
                    loaded = parser.Load(path, this);
                }
                else
                {
                    OnCached(false);
                }
            }
            catch (Exception e)
            {
                if (!e.Message.Equals(""))
                {
                    MUtils.WriteLog("XFormsWindow::Load", e.Message);
                }
            }
            finally {
                // Saving happens here so that a screen is cached even when parsing threw.
                if (mWindowData.mPersist) {
                    mCachedWindow.put(path, mWindowData);
                }
                // The application window takes the page size as its default box, and a popup is
                // sized to its page, before any layout runs.
                if (app == this)
                {
                    app.Style().DefaultLeft = 0;
                    app.Style().DefaultTop = 0;
                    app.Style().DefaultWidth = app.mWindowData.mPageWidth;
                    app.Style().DefaultHeight = app.mWindowData.mPageHeight;
                }
                if (mPopup)
                {
                    Style().Width = Style().DefaultWidth = mWindowData.mPageWidth;
                    Style().Height = Style().DefaultHeight = mWindowData.mPageHeight;
                }
                // Layout is recalculated only when the root itself loaded or the root is already
                // loaded; a child loading inside a root that has not loaded yet waits for it.
                if (app == this || app.mWindowData.mLoaded) {
                    app.RecalcLayoutAll();
                }
                // With dispathLoad the load handler runs while drawing is still locked; only the
                // other branch asks for a Redraw after unlocking.
                if (dispathLoad)
                {
                    DispatchLoadEvent();
                    app.LockDraw(false);
                }
                else
                {
                    app.LockDraw(false);
                    app.Redraw();
                }
            }
            return loaded;
        }
        /// <summary>
        /// Only the first call sends ON_LOAD and every later call sends ON_RELOAD. For the
        /// application window that is not initialised yet, ON_LOAD is left to nativeSize, which
        /// sends it on the first size change.
        /// </summary>
        public void DispatchLoadEvent()
        {
            if (mWindowData.mLoaded)
            {
                DispatchEvent(MEvent.ON_RELOAD);
                return;
            }
            mWindowData.mLoaded = true;
            if (this is XFormsAppWindow && !((XFormsAppWindow)this).mAppInitialized)
            {
                return;
            }
            DispatchEvent(MEvent.ON_LOAD);
        }
        protected override bool OnSetAttribute(string name, string value)
        {
            if (name.Equals("src"))
            {
                Src(value);
            }
            else if (name.Equals("javaclass"))
            {
                InitClass(value);
            }
            else if (name.Equals("pagewidth"))
            {
                mWindowData.mPageWidth = MUtils.ToCoord(value);
            }
            else if (name.Equals("pageheight"))
            {
                mWindowData.mPageHeight = MUtils.ToCoord(value);
            }
            else if (name.Equals("persist"))
            {
                // The application window is never cached; only other windows honour the persist
                // attribute.
                if (this is XFormsAppWindow)
                {
                    mWindowData.mPersist = false;
                }
                else
                {
                    mWindowData.mPersist = MUtils.ToBoolean(value);
                }
            }
            else
            {
                return base.OnSetAttribute(name, value);
            }
            return true;
        }
    }
}
