using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;

namespace BrileRex
{
    public partial class MainForm : Form
    {
        [DllImport("kernel32.dll")]
        internal static extern IntPtr GetCurrentProcess();

        static Http.Config config;
        static Http.HttpServer httpServer = null;

        static Common.LogFile log;
        JalvoVan.Framework.XFormsAppWindow mWindow;

        string mVersion = "v2.7";

        public ProfileForm mProfile;
        public EmotForm mEmotForm;
        public ImportThemeForm mImportThemeForm;
        public ProjectThemeForm mProjectThemeForm;

        JalvoVan.Framework.Context mContext = new JalvoVan.Framework.Context();    

        public int mTab1_Y;
        public int mTab2_Y;

        public Hashtable mAddress;

        Thread mPollThread = null;
        bool mIsPoll = false;  
        bool mStopPoll = false;

        public int mPollingTime_Chat = 1500;
        public int mPollingTime_Default = 5000;
        public int mPollingTime = 5000;

        int mNewMessage = 0; // 최근 받은 메시지 수
        int mNewAlertMessage = 0; // 푸시 알림창에 보여준 메시지 수

        public List<Object> mGroupChatList = new List<Object>(); // 현재 보이는 채팅방 리스트
        public bool mNotSave = false;

        List<Object> mFriendsList;

        public static Http.Config Config
        {
            get
            {
                return config;
            }
        }

        public static Common.LogFile Log
        {
            get
            {
                return log;
            }
        }

        public MainForm()
        {
            mWindow = new JalvoVan.Framework.XFormsAppWindow(mContext);
            mWindow.Load("form/Main.jalsafen");
            this.Controls.Add(mWindow.NativeView());

            InitializeComponent();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            
            this.Width = 276;
            // 최소화된 창의 높이는 기억하지 않는다.
            if (FormWindowState.Minimized != this.WindowState)
            {
                mHeightWindow = this.Height;
            }
            if (mWindow != null)
            {
                Panel panel = (Panel)mWindow.NativeView();
                panel.Width = this.ClientSize.Width;
                panel.Height = this.ClientSize.Height;
            }
        }

        int mHeightWindow = 0;
        int mLeftWindow = 0;
        int mTopWindow = 0;

        void OnLoad(object sender, EventArgs e)
        {           
            this.Text = "BrileRex " + mVersion;

            string serverPath = "/Server.log";
            serverPath = Common.Path.MapPath(serverPath);
            log = new Common.LogFile(serverPath);
            log.m_main = this;
            log.ConsoleOut = false;

            serverPath = Common.Path.MapPath("/Server.xml");
            Log.WriteLine("Load config file '{0}'", serverPath);

            Common.Util.LoadEmot();
            mAddress = Common.Util.ReadHashtable(Common.Path.MapPath("/config.cfg"));

            List<Object> ls = Common.Util.ReadList(Common.Path.MapPath("/group.cfg"));
            if (ls != null)
            {
                mGroupChatList = ls;
            }

            config = new Http.Config();
            config.Load(serverPath);
            FileInfo file = new FileInfo(Common.Path.MapPath("/config.cfg"));
            if (file.Exists == false)
            {
                StartServer();
            }

            if (JalvoVan.IxneLio.Tab1.__TEST_MODE__)
            {
                FriendsList("");
            }
            if (mAddress != null)
            {
                Config.AD_A = (string)mAddress["a"];
                Config.AD_S = (string)mAddress["s"];
                Config.AD_UA = (string)mAddress["ua"];

                StartPolling(); // polling 시작

                FriendsList("config");

                string _wheight_ = (string)mAddress["_wheight_"];
                if (_wheight_ != null && _wheight_.Equals("") == false)
                {
                    this.Width = 276;

                    mHeightWindow = int.Parse(_wheight_);
                    this.Height = mHeightWindow;

                    if (mAddress["_wleft_"] != null)
                    {
                        mLeftWindow = int.Parse(mAddress["_wleft_"].ToString());
                        this.Left = mLeftWindow;
                    }

                    if (mAddress["_wtop_"] != null)
                    {
                        mTopWindow = int.Parse(mAddress["_wtop_"].ToString());
                        this.Top = mTopWindow;
                    }

                    if (mWindow != null)
                    {
                        Panel panel = (Panel)mWindow.NativeView();
                        panel.Width = this.ClientSize.Width;
                        panel.Height = this.ClientSize.Height;
                    }
                }
            }
        }   

        /// <summary>
        /// 프로세스에서 한글/영문 변경하기
        /// </summary>
        public void ToggleHangul()
        {
            ToggleHangulCallback d = new ToggleHangulCallback(ToggleHangulInvoke);
            this.Invoke(d, new object[] { "" });
        }

        /// <summary>
        /// 프로세스에서 한글/영문 변경하기
        /// </summary>
        /// <param name="msg"></param>
        private void ToggleHangulInvoke(string msg)
        {
            JalvoVan.Framework.XFormsWindow w = (JalvoVan.Framework.XFormsWindow)mWindow.All("Page");
            if (w != null)
            {
                JalvoVan.Framework.XFormsInput input = (JalvoVan.Framework.XFormsInput)w.All("TEXT_MSG");
                if (input != null)
                {
                    TextBox textbox = (TextBox)input.NativeView();
                    if (Config.AD_A.IndexOf("/ko") != -1)
                    {
                        textbox.ImeMode = ImeMode.Hangul;
                    }
                }
            }
        }

        /// <summary>
        /// 윈도우 focus 를 맞추기
        /// </summary>
        public void ActivateDone(string msg)
        {
            ActivateDoneCallback d = new ActivateDoneCallback(ActivateDoneInvoke);
            this.Invoke(d, new object[] { msg });
        }

        /// <summary>
        /// 윈도우 focus 를 맞추기
        /// </summary>
        /// <param name="msg"></param>
        private void ActivateDoneInvoke(string msg)
        {
            Activate();
        }

        /// <summary>
        /// 탭 2 리스트 스크롤시키기
        /// </summary>
        /// <param name="repeat"></param>
        /// <param name="y"></param>
        public void RepeatY(Object repeat, int y)
        {
            RepeatDoneCallback d = new RepeatDoneCallback(RepeatYInvoke);
            this.Invoke(d, new object[] { repeat, y });
        }

        /// <summary>
        /// 탭 2 리스트 스크롤시키기
        /// </summary>
        /// <param name="repeat"></param>
        /// <param name="y"></param>
        private void RepeatYInvoke(Object repeat, int y)
        {
            JalvoVan.Framework.XFormsRepeat tab2 = (JalvoVan.Framework.XFormsRepeat)repeat;
            tab2.ScrollY(y);
            tab2.Redraw();
        }

        /// <summary>
        /// 대기창 닫기
        /// </summary>
        public void WaitDone(string msg)
        {
            WaitDoneCallback d = new WaitDoneCallback(WaitDoneInvoke);
            this.Invoke(d, new object[] { msg });
        }

        /// <summary>
        /// 대기창 닫기
        /// </summary>
        /// <param name="msg"></param>
        private void WaitDoneInvoke(string msg)
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
            JalvoVan.Framework.XFormsWindow w = (JalvoVan.Framework.XFormsWindow)mWindow.All("Page");
            if (w != null)
            {
                JalvoVan.Framework.XFormsControl c = w.All("WAIT_LABEL");
                c.Visible(false);
                c.Redraw();
            }
        }

        public void CallUpload(string msg, Object arr)
        {
            UploadCallback d = new UploadCallback(CallUploadInvoke);
            this.Invoke(d, new object[] { msg, arr });
        }

        /// <summary>
        /// drag & drop 이벤트 호출
        /// </summary>
        private void CallUploadInvoke(string msg, Object arr)
        {
            if (msg.Equals("upload"))
            {
                JalvoVan.Framework.XFormsWindow w = (JalvoVan.Framework.XFormsWindow)mWindow.All("Page");
                if (w != null)
                {
                    JalvoVan.Framework.XFormsControl input = w.All("TEXT_MSG");
                    if (input != null)
                    {
                        input.DispatchEvent(JalvoVan.Framework.MEvent.ON_DRAGDROP, arr);
                    }
                }
            }
        }

        public void FriendsList(string msg)
        {
            ConnectDoneCallback d = new ConnectDoneCallback(FriendsListInvoke);
            this.Invoke(d, new object[] { msg });
        }

        /// <summary>
        /// 친구목록 보이기
        /// </summary>
        /// <param name="msg"></param>
        private void FriendsListInvoke(string msg)
        {
            if (msg.Equals("emot")) // 클라우드 이모티콘
            {
                JalvoVan.Framework.XFormsWindow w = (JalvoVan.Framework.XFormsWindow)mWindow.All("Page");
                if (w != null)
                {
                    JalvoVan.Framework.XFormsControl input = w.All("TEXT_MSG");
                    if (input != null)
                    {
                        String[] emot = { "emot" };
                        input.DispatchEvent(JalvoVan.Framework.MEvent.ON_DRAGDROP, emot);
                    }
                }
                return;
            }

            if (msg.Equals("cloud_off"))
            {
                StopServer();

                this.Text = "BrileRex " + mVersion;
                return;
            }

            if (msg.Equals("disconnect"))
            {
                FileInfo file = new FileInfo(Common.Path.MapPath("/config.cfg"));
                try
                {
                    if (file.Exists)
                        file.Delete();
                }
                catch (Exception)
                {

                }

                this.Close();
                return;
            }

            this.Activate(); // focus

            StartPolling(); // polling 시작

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            // 채팅방으로 강제 이동
            JalvoVan.Framework.XFormsControl tab1tab = mWindow.All("Tab1");
            if (tab1tab != null)
            {
                tab1tab.DispatchEvent("OnClick");
            }

            if (!JalvoVan.IxneLio.Tab1.__TEST_MODE__)
            {
                RefreshChatRoom(false);
            }

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
        }

        public void GetMessage(string name, string msg)
        {
            GetMessageCallback d = new GetMessageCallback(GetMessageInvoke);
            this.Invoke(d, new object[] { name, msg });
        }

        private void GetMessageInvoke(string name, string msg)
        {

        }  

        delegate void ActivateDoneCallback(string strMsg);
        delegate void WaitDoneCallback(string strMsg);
        delegate void ConnectDoneCallback(string strMsg);
        delegate void GetMessageCallback(string name, string msg);       
        delegate void UploadCallback(string msg, Object arr);
        delegate void ToggleHangulCallback(string strMsg);
        delegate void RepeatDoneCallback(Object repeat, int y);

        /// <summary>
        /// 채팅방 목록을 가져와 메세지 수를 표시함
        /// bRefresh : 현재 방의 콘텐츠를 자동으로 갱신하는 여부
        /// </summary>
        public void RefreshChatRoom(bool bRefresh)
        {
            // 채팅방 목록 가져오기
            String postData = "";

            string json = Common.Util.HttpPost("https://ch-talk.kakao.com:443/android/chats/nlist.json", postData);
            Log.WriteLine(json);

            Dictionary<string, object> dic = (Dictionary<string, object>)JalvoVan.Framework.MJson.Parse(json.Trim());
            if (dic == null) return;

            int status = (int)dic["status"];
            if (status < 0) return;

            int total = (int)dic["total"];
            if (total == 0)
            {
                this.RefreshBadge(total);
                return; // 메시지 없음
            }

            total = 0;

            List<Object> chatList = (List<Object>)dic["chatInfos"];
            for (int i = 0; i < chatList.Count; i++)
            {
                Dictionary<string, object> obj = (Dictionary<string, object>)chatList[i];
                total += (int)obj["newMessageCount"];
            }

            // 새로받은 메신저 수 표시
            for (int i = 0; i < chatList.Count; i++)
            {
                Dictionary<string, object> obj = (Dictionary<string, object>)chatList[i];
                if (obj["chatId"].ToString().Equals(Common.Util.mChatID))
                {
                    if (bRefresh)
                    {
                        JalvoVan.Framework.XFormsWindow w = (JalvoVan.Framework.XFormsWindow)mWindow.All("Page");
                        if (w != null)
                        {
                            JalvoVan.Framework.XFormsControl rf = w.All("REFRESH");
                            if (rf != null)
                            {
                                rf.DispatchEvent("OnClick");
                            }
                        }
                    }

                    int count = (int)obj["newMessageCount"];
                    this.RefreshBadge(total - count);
                    return;
                }
            }

            this.RefreshBadge(total);
            if (Common.Util.mChatID.Equals("Tab2"))
            {
                JalvoVan.Framework.XFormsControl tab2tab = mWindow.All("Tab2");
                if (tab2tab != null)
                {
                    tab2tab.DispatchEvent("OnClick");
                }
            }
        }

        /// <summary>
        /// 채팅방 리스트를 업데이트한다.
        /// </summary>
        private void UpdateSaveChatList(Dictionary<string, object> r)
        {
            Dictionary<string, object> chat = new Dictionary<string, object>();
            List<Object> displayMembers = (List<Object>)r["displayMembers"];
            if (r["type"].ToString().Equals("MultiChat")) // group
            {
                chat["profileImageUrl"] = "group";
                String nickName = "";
                for (int i = 0; i < displayMembers.Count; i++)
                {
                    Dictionary<string, object> friends = (Dictionary<string, object>)displayMembers[i];
                    nickName += friends["nickName"].ToString() + ",";
                }
                chat["nickName"] = nickName.Substring(0, nickName.Length - 1) + " (" + (displayMembers.Count + 1) + "명)";
                chat["userId"] = "";

                chat["fullProfileImageUrl"] = "";
                chat["statusMessage"] = "";
            }
            else
            {
                Dictionary<string, object> friends = (Dictionary<string, object>)displayMembers[0];
                chat["profileImageUrl"] = friends["profileImageUrl"];
                chat["nickName"] = friends["nickName"];
                chat["userId"] = friends["userId"];

                SetFriendsData(chat);
            }

            chat["save"] = "true";
            chat["directChatId"] = r["chatId"];
            chat["id"] = r["chatId"];

            String lastUpdatedAt = r["lastUpdatedAt"].ToString();
            chat["lastUpdatedAt"] = lastUpdatedAt;
            chat["localMessage"] = r["lastMessage"].ToString();
                       
            bool found = false;
            lock (this)
            {
                for (int i = 0; i < Log.m_main.mGroupChatList.Count; i++)
                {
                    Dictionary<string, object> cr = (Dictionary<string, object>)Log.m_main.mGroupChatList[i];
                    if (cr["directChatId"].ToString().Equals(chat["directChatId"].ToString()))
                    {
                        Log.m_main.mGroupChatList.Remove(cr);
                        Log.m_main.mGroupChatList.Add(chat);
                        found = true;
                        break;
                    }
                }
                if (found == false)
                {
                    Log.m_main.mGroupChatList.Add(chat); // 처음 채팅한 채팅방이면 추가
                }
            }
        }

        private void SetFriendsData(Dictionary<string, object> newFriend)
        {
            if (mFriendsList == null)
            {
                return;
            }

            String userId = newFriend["userId"].ToString();
            lock (this)
            {
                for (int i = 0; i < mFriendsList.Count; i++)
                {
                    Dictionary<string, object> obj = (Dictionary<string, object>)mFriendsList[i];
                    if (userId.Equals(obj["userId"].ToString()))
                    {
                        newFriend["profileImageUrl"] = obj["profileImageUrl"];
                        newFriend["fullProfileImageUrl"] = obj["fullProfileImageUrl"];
                        newFriend["statusMessage"] = obj["statusMessage"];
                        return;
                    }
                }
            }
        }

        private void LoadFriendsList()
        {
            String mFriends = Common.Util.mFriendsList;
            if (mFriends.Equals(""))
            {
                mFriendsList = null;
                return;
            }

            Dictionary<string, object> dic = (Dictionary<string, object>)JalvoVan.Framework.MJson.Parse(mFriends.Trim());
            if (dic == null)
            {
                mFriendsList = null;
                return;
            }

            try
            {
                mFriendsList = (List<Object>)dic["friends"];
            }
            catch (Exception)
            {
                mFriendsList = null;
            }
        }

        /// <summary>
        /// 채팅방 메세지 수 표시
        /// </summary>
        /// <param name="nCount"></param>
        private void RefreshBadge(int nCount)
        {
            JalvoVan.Framework.XFormsControl n = mWindow.All("BADGE");
            if (n != null)
            {
                if (nCount == 0)
                {
                    n.Visible(false);
                }
                else
                {
                    n.Visible(true);
                    n.Value("" + nCount);
                }
                n.Redraw();
            }
        }

        /// <summary>
        /// 타이틀바 변경
        /// </summary>
        /// <param name="title"></param>
        public void SetTitle(String title)
        {
            mWindow.All("TitleLabel").Value(title);
            mWindow.All("TitleLabel").Redraw();
        }

        /// <summary>
        /// [X] 삭제 버튼과 타이틀바를 표시함
        /// </summary>
        public void ShowDeleteButton(String title)
        {
            mWindow.All("DELETE_BTN").Visible(true);
            mWindow.All("DELETE_BTN").Value(title);
            mWindow.All("DELETE_BTN").Redraw();

            mWindow.All("TitleLabel").Style().Width = 225;
            mWindow.All("TitleLabel").Style().Left = 0;
            mWindow.All("TitleLabel").Style().FontSize = 12f;

            mWindow.All("TitleLabel").Redraw();
        }

        /// <summary>
        /// [X] 삭제 버튼을 숨김
        /// </summary>
        public void HideDeleteButton()
        {
            mWindow.All("DELETE_BTN").Visible(false);
            mWindow.All("DELETE_BTN").Redraw();

            mWindow.All("TitleLabel").Style().Width = 260;
            mWindow.All("TitleLabel").Style().Left = 0;
            mWindow.All("TitleLabel").Style().FontSize = 12f;

            mWindow.All("TitleLabel").Redraw();
        }

        /// <summary>
        /// [업로드] 버튼과 타이틀바를 표시함
        /// </summary>
        public void ShowUploadButton(String title)
        {
            mWindow.All("UPLOAD_BTN").Visible(true);
            mWindow.All("UPLOAD_BTN").Value(title);
            mWindow.All("UPLOAD_BTN").Redraw();

            mWindow.All("TitleLabel").Style().Width = 225;
            mWindow.All("TitleLabel").Style().Left = 17;
            mWindow.All("TitleLabel").Style().FontSize = 9f;

            mWindow.All("TitleLabel").Redraw();
        }

        /// <summary>
        /// [업로드] 버튼을 숨김
        /// </summary>
        public void HideUploadButton()
        {
            mWindow.All("UPLOAD_BTN").Visible(false);
            mWindow.All("UPLOAD_BTN").Redraw();

            mWindow.All("TitleLabel").Style().Width = 260;
            mWindow.All("TitleLabel").Style().Left = 0;
            mWindow.All("TitleLabel").Style().FontSize = 12f;

            mWindow.All("TitleLabel").Redraw();
        }

        /// <summary>
        /// 로컬 서버 및 Talk Proxy 서버 시작함
        /// </summary>
        void StartServer()
        {
            System.IO.Directory.CreateDirectory(Common.Path.MapPath("/temp"));
            System.IO.Directory.CreateDirectory(Common.Path.MapPath("/temp/default"));
            System.IO.Directory.CreateDirectory(Common.Path.MapPath("/temp/full"));

            Config.CONTENT_PATH = Common.Path.AppPath;

            // PIN 코드 발생
            Common.Util.GetMAC();
            this.Text = Http.HttpCloudClient.GetPINCode();

            // 로컬 http 서버 시작

            httpServer = new Http.HttpServer();
            httpServer.Start(config.SERVER_PORT);
        }

        /// <summary>
        /// 로컬 서버 및 Talk Proxy 서버를 멈춤
        /// </summary>
        void StopServer()
        {
            if (httpServer != null)
            {
                httpServer.Close();

                if (httpServer.proxyClient != null && httpServer.proxyClient.thread != null)
                {
                    try
                    {
                        httpServer.proxyClient.thread.Abort();
                        httpServer.proxyClient.thread = null;
                    }
                    catch (Exception)
                    {
                    }
                }

                httpServer = null;
            }
        }

        /// <summary>
        /// 프로그램 종료 시 로컬 서버를 멈춤
        /// </summary>
        void OnClosing(object sender, FormClosingEventArgs e)
        {
            DialogResult d = MessageBox.Show("BrileRex를 종료하시겠습니까?", "종료", MessageBoxButtons.OKCancel);
            if (DialogResult.Cancel == d)
            {
                e.Cancel = true;
                return;
            }

            if (mAddress != null && mAddress.Count > 3 && mHeightWindow != 0 && mNotSave == false)
            {
                mAddress["_wheight_"] = "" + mHeightWindow;
                mAddress["_wleft_"] = "" + mLeftWindow;
                mAddress["_wtop_"] = "" + mTopWindow;

                Common.Util.WriteHashtable(Common.Path.MapPath("/config.cfg"), mAddress);
            }

            if(mGroupChatList.Count > 0 && mNotSave == false)
            {
                Common.Util.WriteList(Common.Path.MapPath("/group.cfg"), mGroupChatList);
            }

            if (mProfile != null)
            {
                mProfile.Dispose();
                mProfile = null;
            }
            if (mEmotForm != null)
            {
                mEmotForm.Dispose();
                mEmotForm = null;
            }

            this.Hide();
            notifyIcon1.Dispose();

            StopServer(); // 로컬 서버 멈춤
            StopPolling(); // polling 멈춤

            Common.Util.KillProcess(Process.GetCurrentProcess().Id);
        }

        /// <summary>
        /// 윈도우 보이지 않게 하기
        /// </summary>
        public void HideControl()
        {
            mPollingTime = mPollingTime_Default;
            this.Hide();
        }

        /// <summary>
        /// 트레이로 이동한다.
        /// </summary>
        void OnResize(object sender, EventArgs e)
        {
            if (FormWindowState.Minimized == this.WindowState)
            {
                mPollingTime = mPollingTime_Default;
                if (mProfile != null)
                {
                    mProfile.Dispose();
                }
                if (mEmotForm != null)
                {
                    mEmotForm.Dispose();
                }
                this.Hide();
            }
        }

        /// <summary>
        /// 윈도우 형태로 보여준다.
        /// </summary>
        void OnTrayDoubleClick(object sender, EventArgs e)
        {
            BringToFront();
            this.Show();
            this.WindowState = FormWindowState.Normal;

            JalvoVan.Framework.XFormsWindow w = (JalvoVan.Framework.XFormsWindow)mWindow.All("Page");
            if (w != null)
            {
                JalvoVan.Framework.XFormsInput input = (JalvoVan.Framework.XFormsInput)w.All("TEXT_MSG");
                if (input != null)
                {
                    TextBox textbox = (TextBox)input.NativeView();
                    textbox.Focus();
                }
            }
        }

        /// <summary>
        /// 윈도우 위치를 기억한다.
        /// </summary>
        private void OnMove(object sender, EventArgs e)
        {
            // 최소화된 창의 위치는 기억하지 않는다.
            if (FormWindowState.Minimized != this.WindowState)
            {
                mLeftWindow = this.Left;
                mTopWindow = this.Top;
            }

            if (mProfile != null)
            {
                mProfile.SetXY(this.Left, this.Top);
            }
            if (mEmotForm != null)
            {
                mEmotForm.SetXY(this.Left, this.Top);
            }
        }

        /// <summary>
        /// 윈도우 OnActivated 호출 시 처리한다.
        /// </summary>
        private void OnActivated(object sender, EventArgs e)
        {
            JalvoVan.Framework.XFormsWindow w = (JalvoVan.Framework.XFormsWindow)mWindow.All("Page");
            if (w != null)
            {
                JalvoVan.Framework.XFormsControl c = w.All("TEXT_MSG");
                if (c != null)
                {
                    mPollingTime = mPollingTime_Chat;
                }
                else
                {
                    mPollingTime = mPollingTime_Default;
                }
            }
            else
            {
                mPollingTime = mPollingTime_Default;
            }        
        }

        /// <summary>
        /// 윈도우 형태로 보여준다.
        /// </summary>
        void toolStripMenuItemOpen_Click(object sender, EventArgs e)
        {
            BringToFront();
            this.Show();
            this.WindowState = FormWindowState.Normal;

            JalvoVan.Framework.XFormsWindow w = (JalvoVan.Framework.XFormsWindow)mWindow.All("Page");
            if (w != null)
            {
                JalvoVan.Framework.XFormsInput input = (JalvoVan.Framework.XFormsInput)w.All("TEXT_MSG");
                if (input != null)
                {
                    TextBox textbox = (TextBox)input.NativeView();
                    textbox.Focus();
                }
            }           
        }

        /// <summary>
        /// 프로그램을 종료한다.
        /// </summary>
        void toolStripMenuItemClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Polling 을 멈춘다.  
        /// </summary>
        public void StopPolling()
        {
            if (mPollThread != null)
            {
                mStopPoll = true;
                mPollThread.Abort();
                mIsPoll = false;
            }
        }

        /// <summary>
        /// Polling 을 일시 정지한다.  
        /// </summary>
        public void SuspendPolling()
        {
            if (mPollThread != null)
            {
                mPollThread.Suspend();
            }
        }

        /// <summary>
        /// Polling 을 다시 시작한다.  
        /// </summary>
        public void ResumePolling()
        {
            if (mPollThread != null)
            {
                mPollThread.Resume();
            }
        }

        /// <summary>
        /// Polling 을 시작한다.  
        /// </summary>
        public void StartPolling()
        {
            if (mIsPoll)
            {
                return;
            }
            mIsPoll = true;
            mStopPoll = false;

            mPollThread = new Thread(new ThreadStart(this.StartPollThread));
            mPollThread.Start();
        }

        /// <summary>
        /// Polling Start~~
        /// </summary>
        private void StartPollThread()
        {
            while (mStopPoll == false)
            {
                System.Threading.Thread.Sleep(mPollingTime);
                this.PollingRefreshChatRoom();
            }
        }

        private void PollingRefreshChatRoom()
        {
            bool bRefresh = true; // 채팅창에 할 때만 갱신           

            // 채팅방 목록 가져오기
            String postData = "";
            String json = Common.Util.HttpPost("https://ch-talk.kakao.com:443/android/chats/nlist.json", postData);

            Log.WriteLine(json);
            if (json.Equals(""))
            {
                return;
            }

            Dictionary<string, object> dic = (Dictionary<string, object>)JalvoVan.Framework.MJson.Parse(json.Trim());
            if (dic == null) return;

            int status = -1;
            int total = 0;
            try
            {
                status = (int)dic["status"];
            }
            catch (Exception)
            {
                return;
            }
            if (status < 0) return;

            try
            {
                total = (int)dic["total"];
            }
            catch (Exception)
            {
                return;
            }
            if (total == 0)
            {
                mNewMessage = 0;
                mNewAlertMessage = 0;

                // polling 스레드에서 UI 를 바꿀 때는 UI 스레드로 넘긴다.
                this.Invoke((MethodInvoker)delegate { this.RefreshBadge(total); });
                return; // 메시지 없음
            }

            total = 0;

            List<Object> chatList = (List<Object>)dic["chatInfos"];
            for (int i = 0; i < chatList.Count; i++)
            {
                Dictionary<string, object> obj = (Dictionary<string, object>)chatList[i];
                total += (int)obj["newMessageCount"];
            }

            if (total > 0 && total > mNewAlertMessage)
            {
                this.Invoke((MethodInvoker)delegate { notifyIcon1.ShowBalloonTip(1, "카톡", "메시지가 도착하였습니다.", ToolTipIcon.None); });
                mNewAlertMessage = total;
            }

            // 새로받은 메신저 수 표시
            for (int i = 0; i < chatList.Count; i++)
            {
                Dictionary<string, object> obj = (Dictionary<string, object>)chatList[i];
                if (obj["chatId"].ToString().Equals(Common.Util.mChatID))
                {
                    int count = (int)obj["newMessageCount"];
                    this.Invoke((MethodInvoker)delegate
                    {
                        if (bRefresh)
                        {
                            JalvoVan.Framework.XFormsWindow w = (JalvoVan.Framework.XFormsWindow)mWindow.All("Page");
                            if (w != null)
                            {
                                JalvoVan.Framework.XFormsControl rf = w.All("REFRESH");
                                if (rf != null)
                                {
                                    rf.DispatchEvent("OnClick");
                                }
                            }
                        }
                        this.RefreshBadge(total - count);
                    });
                    mNewMessage = total - count;
                    mNewAlertMessage = mNewMessage;
                    return;
                }
            }

            this.Invoke((MethodInvoker)delegate
            {
                this.RefreshBadge(total);
                if (Common.Util.mChatID.Equals("Tab2"))
                {
                    JalvoVan.Framework.XFormsWindow w = (JalvoVan.Framework.XFormsWindow)mWindow.All("Page");
                    if (w != null)
                    {
                        JalvoVan.Framework.XFormsControl rf = w.All("REFRESH");
                        if (rf != null)
                        {
                            if (total > mNewMessage)
                            {
                                rf.DispatchEvent("OnClick");
                                mNewMessage = total;
                            }
                        }
                    }
                }
            });
        }

        private void OnBalloonTipClicked(object sender, EventArgs e)
        {
            OnTrayDoubleClick(sender, e);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == NativeMethods.WM_SHOWME)
            {
                ShowMe();
            }

            base.WndProc(ref m);
        }

        private void ShowMe()
        {
            BringToFront();
            this.Show();
            this.WindowState = FormWindowState.Normal;

            JalvoVan.Framework.XFormsWindow w = (JalvoVan.Framework.XFormsWindow)mWindow.All("Page");
            if (w != null)
            {
                JalvoVan.Framework.XFormsInput input = (JalvoVan.Framework.XFormsInput)w.All("TEXT_MSG");
                if (input != null)
                {
                    TextBox textbox = (TextBox)input.NativeView();
                    textbox.Focus();
                }
            }
        }
    }
}
