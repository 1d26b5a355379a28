/*
 * Code behind the chat room screen (form/Chat.jalsafen). The window's data is the chat list row that
 * was opened. On load, and on REFRESH, the room's messages are fetched from the talk service and
 * shown as one ChatRoomItem each: own messages (by the account's myid) on the right, others with
 * the sender's name and picture, and a date row whenever the day changes. Pictures that are not yet
 * in the temp folder are downloaded by a thread, and the list is bound again after each one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BrileRex;
using Common;
using JalvoVan.Framework;

namespace JalvoVan.IxneLio
{
    public class Chat
    {
        private XFormsWindow mWindow;
        private XFormsRepeat mRepeat;
        private string mChatId;
        private List<string[]> mDownloadList;

        /// <summary>
        /// True when the path names an existing folder, as a dropped project folder does.
        /// </summary>
        public static bool IsFolder(string path)
        {
            return Directory.Exists(path);
        }

        public void OnLoad(MEvent e)
        {
            mWindow = (XFormsWindow)e.Target();
            mRepeat = (XFormsRepeat)mWindow.All("List");
            Dictionary<string, object> room = (Dictionary<string, object>)mWindow.Data();
            mChatId = room["directChatId"].ToString();

            // 폴링은 열린 채팅방을 새로 고치고, 배지는 이 방을 빼고 센다.
            Util.mChatID = mChatId;
            MainForm.Log.m_main.mPollingTime = MainForm.Log.m_main.mPollingTime_Chat;
            MainForm.Log.m_main.SetTitle(room["nickName"].ToString());

            LoadMessages();
        }

        public void REFRESH_OnClick(MEvent e)
        {
            LoadMessages();
        }

        private void LoadMessages()
        {
            string json = Tab2.ChatRoom(mChatId, "0");
            Dictionary<string, object> result = (Dictionary<string, object>)MJson.Parse(json.Trim());
            if (result == null || (int)result["status"] < 0)
            {
                return;
            }

            string myId = (string)MainForm.Log.m_main.mAddress["myid"];
            mDownloadList = new List<string[]>();
            MDataProvider<object> items = new MDataProvider<object>();
            DateTime day = DateTime.MinValue;

            foreach (object o in (List<object>)result["chatLogs"])
            {
                Dictionary<string, object> log = (Dictionary<string, object>)o;
                DateTime sendAt = Util.GetDateTime(log["sendAt"].ToString());
                if (!Util.CompareDateTime(day, sendAt))
                {
                    items.Add(new ChatRoomItem(Util.GetYMDWeek(sendAt)));
                    day = sendAt;
                }

                PrepareAttachment(log);

                Dictionary<string, object> author = (Dictionary<string, object>)log["author"];
                string userId = author["userId"].ToString();
                if (userId.Equals(myId))
                {
                    items.Add(new ChatRoomItem(log));
                    continue;
                }
                string name = (string)MainForm.Log.m_main.mAddress[userId];
                if (name == null || name.Equals(""))
                {
                    name = author["nickName"].ToString();
                }
                string url = author["profileImageUrl"].ToString();
                items.Add(new ChatRoomItem(log, name, Local(url, "temp/default/" + ((uint)url.GetHashCode()).ToString())));
            }

            mRepeat.DataProvider(items);
            int count = mRepeat.ChildCount();
            if (count > 0)
            {
                XFormsControl last = (XFormsControl)mRepeat.ChildAt(count - 1);
                mRepeat.ScrollY(Math.Max(0, last.Style().Top + last.Style().Height - mRepeat.ContentRect().height()));
            }
            MainForm.Log.m_main.WaitDone("");

            new Thread(new ThreadStart(DownloadThread)).Start();
        }

        /// <summary>
        /// Gives a photo its thumbnail under temp/chatId and an emoticon its picture under img/emot,
        /// in the "localPath" of the attachment, as ChatRoomItem reads it.
        /// </summary>
        private void PrepareAttachment(Dictionary<string, object> log)
        {
            int type = (int)log["type"];
            Dictionary<string, object> attachment = log["attachment"] as Dictionary<string, object>;
            if (type == 2)
            {
                string url = attachment["thumbnailUrl"].ToString();
                Directory.CreateDirectory(mWindow.MapPath("temp/" + mChatId));
                attachment["localPath"] = Local(url, "temp/" + mChatId + "/" + ((uint)url.GetHashCode()).ToString());
            }
            else if (type == 6)
            {
                object emot;
                attachment["localPath"] = Util.mEmot.TryGetValue(attachment["path"].ToString(), out emot) ? ((EmotiItem)emot).LOCAL_PATH : "";
            }
        }

        /// <summary>
        /// The path under the program folder that a picture is kept at, put on the download list
        /// when the file is not there yet.
        /// </summary>
        private string Local(string url, string path)
        {
            if (!url.Equals("") && !File.Exists(mWindow.MapPath(path)) && !mDownloadList.Exists(d => d[1] == path))
            {
                mDownloadList.Add(new string[] { url, path, mWindow.MapPath(path) });
            }
            return path;
        }

        /// <summary>
        /// Downloads the pictures of the list; each one that arrives has the room rebound and drawn
        /// on the UI thread. A failure (the window gone meanwhile) is logged.
        /// </summary>
        private void DownloadThread()
        {
            try
            {
                foreach (string[] info in mDownloadList)
                {
                    if (MImageManager.Download(info[0], info[1], info[2]) != null)
                    {
                        MainForm.Log.m_main.Invoke((System.Windows.Forms.MethodInvoker)delegate
                        {
                            mRepeat.Refresh();
                            mRepeat.Redraw();
                        });
                    }
                }
            }
            catch (Exception e)
            {
                MUtils.WriteLog("Download", e);
            }
        }
    }
}
