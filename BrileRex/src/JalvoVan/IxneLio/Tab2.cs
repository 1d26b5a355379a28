/*
 * Builds the chat-list rows for one tab from JSON strings held in shared application state, merged
 * with the chat rooms returned by an HTTP POST, and binds them to a repeat control. OnLoad and
 * REFRESH_OnClick both call RefreshFriends. RefreshFriends hands off to RefreshFriends_Elfa
 * whenever Config.AD_MyID is non-empty. Both refresh paths follow the same order: fetch and merge
 * server rooms, which fills mChatRooms; fill each entry's display keys; sort newest first; rebuild
 * mChatListItems; set the title; bind the list; then start a thread that downloads missing profile
 * images. Clicks read the selected row back from mChatListItems by index, so the rows and the
 * bound provider must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using JalvoVan.Framework;

namespace JalvoVan.IxneLio
{
    /// <summary>
    /// Event handlers such as OnLoad, REFRESH_OnClick and the List_/FriendPicture_ handlers are
    /// public so the window can reach them; the rest is private helpers sharing the fields below.
    /// </summary>
    public class Tab2
	{
        /// <summary>
        /// The window that raised OnLoad; used to map relative image paths to disk and to load the
        /// chat form.
        /// </summary>
        private XFormsWindow mWindow;
        /// <summary>
        /// The "List" repeat control that displays mChatListItems.
        /// </summary>
        private XFormsRepeat mRepeat;
        /// <summary>
        /// Rebuilt on every refresh and bound to mRepeat, so mRepeat.SelectedIndex() indexes
        /// straight into it.
        /// </summary>
        private MDataProvider<object> mChatListItems;
        /// <summary>
        /// The "chatInfos" array from the last successful server chat-list call. It is kept from an
        /// earlier refresh when a later call returns early, and is what GetMessageAndTime searches.
        /// </summary>
        private List<System.Object> mChatRooms;
        /// <summary>
        /// Each entry is {image URL, hashed file name, full local path}; filled during a refresh
        /// and consumed by DownloadThread.
        /// </summary>
        private List<string[]> mDownloadList;
        /// <summary>
        /// The "friends" array parsed from Common.Util.mFriendsList, or null when that string is
        /// empty, unparsable or lacks the key; SetFriendsData reads it.
        /// </summary>
        private List<System.Object> mFriendsList;

        /// <summary>
        /// Order matters: mRepeat must be set before RefreshFriends binds to it, and mFriendsList
        /// must be loaded before RefreshFriends copies profile fields from it.
        /// </summary>
        public void OnLoad(MEvent e)
		{
            Common.Util.mChatID = "Tab2";
            mWindow = (XFormsWindow)e.Target();
            // Each visit to this tab resets the shared polling interval to its default value.
            BrileRex.MainForm.Log.m_main.mPollingTime = BrileRex.MainForm.Log.m_main.mPollingTime_Default;
            mRepeat = (XFormsRepeat)mWindow.All("List");

            LoadFriendsList();
            RefreshFriends();
            // Restores the scroll offset saved by List_OnItemDblClick, so returning from a chat
            // keeps the list position.
            mRepeat.ScrollY(BrileRex.MainForm.Log.m_main.mTab2_Y);
		}

        /// <summary>
        /// Rebuilds the list from scratch and reapplies the saved scroll offset, because rebinding
        /// the provider resets the view.
        /// </summary>
        public void REFRESH_OnClick(MEvent e)
        {
            RefreshFriends();
            mRepeat.ScrollY(BrileRex.MainForm.Log.m_main.mTab2_Y);
        }

        /// <summary>
        /// An empty string or a null parse result leaves mFriendsList null; a missing "friends" key
        /// or a wrong type is caught by the try below and gives the same result.
        /// </summary>
        private void LoadFriendsList()
        {
            string strList = Common.Util.mFriendsList;
            if (strList.Equals(""))
            {
                mFriendsList = null;
                return;
            }

            Dictionary<string, object> result = (Dictionary<string, object>)MJson.Parse(strList.Trim());
            if (result == null)
            {
                mFriendsList = null;
                return;
            }

            try
            {
                mFriendsList = (List<object>)result["friends"];
            }
            catch (Exception)
            {
                mFriendsList = null;
            }
        }

        /// <summary>
        /// Overwrites profileImageUrl, fullProfileImageUrl and statusMessage on newFriend with the
        /// values from the first cached friend whose userId matches. Nothing changes when the cache
        /// is null or holds no match, and newFriend must already have a "userId" key.
        /// </summary>
        private void SetFriendsData(Dictionary<string, object> newFriend)
        {
            if (mFriendsList == null)
            {
                return;
            }

            string userId = newFriend["userId"].ToString();

            for (int i = 0; i < mFriendsList.Count; i++)
            {
                Dictionary<string, object> friend = (Dictionary<string, object>)mFriendsList[i];
                if (userId.Equals(friend["userId"].ToString()))
                {
                    newFriend["profileImageUrl"] = friend["profileImageUrl"];
                    newFriend["fullProfileImageUrl"] = friend["fullProfileImageUrl"];
                    newFriend["statusMessage"] = friend["statusMessage"];
                    return;
                }
            }
        }

        /// <summary>
        /// Fetches the server's room list and merges every room into friends. A room whose chatId
        /// equals an entry's "id" replaces that entry; any other room is appended. The same data is
        /// also written into the shared mGroupChatList cache, which RefreshFriends merges back in
        /// on the next refresh.
        /// </summary>
        private void ChatList(List<System.Object> friends)
        {
            string strChatList = Common.Util.HttpPost("https://ch-talk.kakao.com:443/android/chats/nlist.json", "");
            BrileRex.MainForm.Log.WriteLine(strChatList);

            Dictionary<string, object> result = (Dictionary<string, object>)MJson.Parse(strChatList.Trim());
            if (result == null)
            {
                return;
            }

            // A negative status or a zero total returns before mChatRooms is assigned, so the
            // previous refresh's rooms stay in use.
            int status = (int)result["status"];
            if (status < 0)
            {
                return;
            }

            int total = (int)result["total"];
            if (total == 0)
            {
                return;
            }

            mChatRooms = (List<object>)result["chatInfos"];

            for (int i = 0; i < mChatRooms.Count; i++)
            {
                Dictionary<string, object> chatRoom = (Dictionary<string, object>)mChatRooms[i];

                Dictionary<string, object> find = CheckFind(chatRoom["chatId"].ToString(), friends);

                Dictionary<string, object> data = new Dictionary<string, object>();
                List<object> members = (List<object>)chatRoom["displayMembers"];
                // Group rooms get the "group" marker instead of an image URL; RefreshFriends later
                // maps that marker to the bundled group icon.
                if (chatRoom["type"].ToString().Equals("MultiChat"))
                {
                    data["profileImageUrl"] = "group";

                    string temp = "";
                    int iTotal = 0;
                    // Only the first one or two display members are named: one when the room lists
                    // a single member, two otherwise.
                    if(members.Count == 1)
                    {
                        iTotal = 1;
                    }
                    else
                    {
                        iTotal = 2;
                    }
                    for (int k = 0; k < iTotal; k++)
                    {
                        Dictionary<string, object> member = (Dictionary<string, object>)members[k];

                        temp = temp + member["nickName"].ToString() + ",";
                    }

                    // Drops the trailing comma and appends the display-member count plus one. For
                    // example, members A, B and C give "A,B (4" followed by the fixed suffix and
                    // ")".
                    data["nickName"] = temp.Substring(0, temp.Length - 1) + " (" + (members.Count + 1) + "명)";
                    data["userId"] = "";
                    data["fullProfileImageUrl"] = "";
                    data["statusMessage"] = "";
                }
                else
                {
                    Dictionary<string, object> member = (Dictionary<string, object>)members[0];
                    data["profileImageUrl"] = member["profileImageUrl"];
                    data["fullProfileImageUrl"] = member["fullProfileImageUrl"];
                    data["statusMessage"] = member["statusMessage"];
                    data["nickName"] = member["nickName"];
                    data["userId"] = member["userId"];

                    // For one-to-one rooms this runs after the member fields are set, so the
                    // cached friend's image and status win over the room's copy.
                    SetFriendsData(data);
                }
                
                // Marks entries built here so the normalising loop in RefreshFriends skips them;
                // they lack raw keys such as "members" and "last_message" that the loop would
                // read.
                data["save"] = "true";
                data["directChatId"] = chatRoom["chatId"];
                data["id"] = chatRoom["chatId"];
                data["lastUpdatedAt"] = chatRoom["lastUpdatedAt"].ToString();
                data["localMessage"] = chatRoom["lastMessage"].ToString();
                // A room matched in friends is swapped for the fresh data. The cache entry with
                // the same directChatId is then replaced, or the data is appended when the cache
                // has none.
                if (find == null)
                {
                    friends.Add(data);
                    BrileRex.MainForm.Log.m_main.mGroupChatList.Add(data);
                }
                else
                {
                    friends.Remove(find);
                    friends.Add(data);

                    bool bFind = false;
                    for (int k = 0; k < BrileRex.MainForm.Log.m_main.mGroupChatList.Count; k++)
                    {
                        Dictionary<string, object> pre = (Dictionary<string, object>)BrileRex.MainForm.Log.m_main.mGroupChatList[k];
                        if (pre["directChatId"].ToString().Equals(data["directChatId"].ToString()))
                        {
                            BrileRex.MainForm.Log.m_main.mGroupChatList.Remove(pre);
                            BrileRex.MainForm.Log.m_main.mGroupChatList.Add(data);
                            bFind = true;
                            break;
                        }
                    }
                    if (bFind == false)
                    {
                        BrileRex.MainForm.Log.m_main.mGroupChatList.Add(data);
                    }
                }


            }
        }

        /// <summary>
        /// Orders entries by the "lastUpdatedAt" text in descending order. An entry missing the key
        /// compares as an empty string and sorts after every non-empty value.
        /// </summary>
        private int FriendSortDelegate(object x, object y)
        {
            Dictionary<string, object> CX = (Dictionary<string, object>)x;
            Dictionary<string, object> CY = (Dictionary<string, object>)y;

            string vX = "";
            string vY = "";
            try
            {
                vX = CX["lastUpdatedAt"].ToString();
            }
            catch (Exception)
            {
            }
            try
            {
                vY = CY["lastUpdatedAt"].ToString();
            }
            catch (Exception)
            {
            }
            // The values are compared as strings, not numbers. For example, x="1500000200" and
            // y="1500000100" make CompareTo return a positive number, which the negation turns
            // negative, so x is placed before y.
            return (-1) * vX.CompareTo(vY);
        }

        /// <summary>
        /// Linear search on the "id" key; returns the first matching entry or null. Every entry
        /// must have an "id" key.
        /// </summary>
        private Dictionary<string, object> CheckFind(string strChatID, List<System.Object> friends)
        {
            for (int i = 0; i < friends.Count; i++)
            {
                Dictionary<string, object> data = (Dictionary<string, object>)friends[i];

                if (data["id"].ToString().Equals(strChatID))
                {
                    return data;
                }
            }

            return null;
        }

        /// <summary>
        /// Linear search of mChatRooms by chatId. It returns the room's lastMessage, lastUpdatedAt
        /// and newMessageCount, or three empty strings when no room matches. Callers check that
        /// mChatRooms is non-null before calling.
        /// </summary>
        private void GetMessageAndTime(string strChatID, out string message, out string date_time, out string newMessageCount)
        {
            if (mChatRooms == null)
            {
                message = "";
                date_time = "";
                newMessageCount = "";
            }
            for (int i = 0; i < mChatRooms.Count; i++)
            {
                Dictionary<string, object> chatRoom = (Dictionary<string, object>)mChatRooms[i];

                if (chatRoom["chatId"].ToString().Equals(strChatID))
                {
                    message = chatRoom["lastMessage"].ToString();
                    date_time = chatRoom["lastUpdatedAt"].ToString();
                    newMessageCount = chatRoom["newMessageCount"].ToString();
                    return;
                }
            }
            message = "";
            date_time = "";
            newMessageCount = "";
        }

        /// <summary>
        /// Builds the list from the "chat_rooms" JSON stored in m_main.mAddress under the same key.
        /// When that JSON is null or empty, the list is first bound empty and then
        /// RefreshFriends_Elfa rebuilds it. A missing mAddress or unparsable JSON leaves the list
        /// bound empty, with no download thread started.
        /// </summary>
        private void RefreshFriends()
        {
            if(!BrileRex.MainForm.Config.AD_MyID.Equals(""))
            {
                RefreshFriends_Elfa();
                return;
            }

            // Fresh collections on every refresh keep rows and download jobs from the previous run
            // out of this one.
            mDownloadList = new List<string[]>();
            mChatListItems = new MDataProvider<object>();

            if (BrileRex.MainForm.Log.m_main.mAddress == null)
            {
                mRepeat.DataProvider(mChatListItems);
                return;
            }

            string strFriendsList = (string)BrileRex.MainForm.Log.m_main.mAddress["chat_rooms"];
            if (strFriendsList == null)
            {
                mRepeat.DataProvider(mChatListItems);
                RefreshFriends_Elfa();
                return;
            }
            if (strFriendsList.Equals(""))
            {
                mRepeat.DataProvider(mChatListItems);
                RefreshFriends_Elfa();
                return;
            }

            Dictionary<string, object> friendsList = null;
            try
            {
                friendsList = (Dictionary<string, object>)MJson.Parse(strFriendsList.Trim());
            }
            catch (Exception)
            {
            }
            if (friendsList == null)
            {
                mRepeat.DataProvider(mChatListItems);
                return;
            }

            // friends is mutated in place from here on: cached group entries and server rooms are
            // merged into it before display.
            List<System.Object> friends = (List<object>)friendsList["chat_rooms"];

            // Cached entries are matched by their directChatId against the JSON entries' "id"; a
            // match is replaced by the cached copy.
            for (int i = 0; i < BrileRex.MainForm.Log.m_main.mGroupChatList.Count; i++)
            {
                Dictionary<string, object> data = (Dictionary<string, object>)BrileRex.MainForm.Log.m_main.mGroupChatList[i];

                Dictionary<string, object> find = CheckFind(data["directChatId"].ToString(), friends);
                if (find == null)
                {
                    friends.Add(data);
                }
                else
                {
                    friends.Remove(find);
                    friends.Add(data);
                }
            }

            // Must run before the loop below, because it sets mChatRooms, which the message, time
            // and unread lookups depend on.
            ChatList(friends);

            int iTotal = 0;
            try
            {
                for (int i = 0; i < friends.Count; i++)
                {
                    Dictionary<string, object> data = (Dictionary<string, object>)friends[i];

                    string id = data["id"].ToString();

                    // Entries with an empty or "0" id are not counted in iTotal, which becomes the
                    // title count; the display loop drops them separately by directChatId.
                    if (id.Equals("") || id.Equals("0"))
                    {
                        continue;
                    }

                    iTotal++;

                    string bChat = "";
                    try
                    {
                        bChat = data["save"].ToString();
                    }
                    catch (Exception)
                    {
                    }

                    // Only raw JSON entries reach this block; it copies fields from the "members"
                    // list into the display keys the row binder expects.
                    if (!bChat.Equals("true"))
                    {
						List<System.Object> members = (List<object>)data["members"];
						
                        if (!data["type"].ToString().Equals("MultiChat"))
                        {
                            Dictionary<string, object> member = (Dictionary<string, object>)members[0];
							
                            // A non-empty name stored in mAddress under the member's userId
                            // replaces the member's own nickName.
                            string simpleName = (string)BrileRex.MainForm.Log.m_main.mAddress[member["userId"].ToString()];
                            if(simpleName != null)
                            {
                                if(!simpleName.Equals(""))
                                {
                                    data["nickName"] = simpleName;
                                }
                                else
                                {
                                    data["nickName"] = member["nickName"];
                                }
                            }
                            else
                            {
                                data["nickName"] = member["nickName"];
                            }
                            
                            data["userId"] = member["userId"];
                            data["profileImageUrl"] = member["profileImageUrl"];
                            data["fullProfileImageUrl"] = member["fullProfileImageUrl"];
                            data["statusMessage"] = member["statusMessage"];

                            SetFriendsData(data);
                        }
                        else
                        {
                            // Built the same way as MultiChat rooms in ChatList: the first one or
                            // two member names followed by the member count plus one.
                            data["fullProfileImageUrl"] = "";
                            data["statusMessage"] = "";
                            data["profileImageUrl"] = "group";
							
                            string temp = "";
                            int iTotal2 = 0;
                            if (members.Count == 1)
                            {
                                iTotal2 = 1;
                            }
                            else
                            {
                                iTotal2 = 2;
                            }
                            for (int k = 0; k < iTotal2; k++)
                            {
                                Dictionary<string, object> member = (Dictionary<string, object>)members[k];

                                temp = temp + member["nickName"].ToString() + ",";
                            }

                            data["nickName"] = temp.Substring(0, temp.Length - 1) + " (" + (members.Count + 1) + "명)";
                            data["userId"] = "";
                        }

                        // Copies the raw keys into the names shared with server-built entries, so
                        // sorting and display treat both kinds alike.
                        data["directChatId"] = data["id"];
                        data["lastUpdatedAt"] = data["last_updated_at"];
                        string localMessage = data["last_message"].ToString();
                        // A last message containing "'csIP':" is replaced by the text
                        // Common.Util.GetVoiceMsg returns for it.
                        if(localMessage.IndexOf("'csIP':") != -1)
                        {
                            localMessage = Common.Util.GetVoiceMsg(localMessage);
                        }

                        // All three meta values are read before any is assigned, so a missing key
                        // or a parse failure leaves the earlier name and images untouched rather
                        // than half-replaced.
                        try
                        {
                            string private_meta = data["private_meta"].ToString();
                            if(private_meta != null && !private_meta.Equals(""))
                            {
                                Dictionary<string, object> meta = (Dictionary<string, object>)MJson.Parse(private_meta.Trim());
                                if (meta != null)
                                {
                                    string imageUrl = meta["imageUrl"].ToString();
                                    string name = meta["name"].ToString();
                                    string fullImageUrl = meta["fullImageUrl"].ToString();

                                    data["nickName"] = name;
                                    data["profileImageUrl"] = imageUrl;
                                    data["fullProfileImageUrl"] = fullImageUrl;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                        
                        data["localMessage"] = localMessage;
                        data["localDateTime"] = Common.Util.GetDateTimeString(data["last_updated_at"].ToString());
                    }

                    string message = "";
                    string date_time = "";
                    string newMessageCount = "";

                    // The image URL picks the row picture. An empty URL means no picture, the
                    // "group" marker means the bundled group icon, and any other value means a
                    // cached download.
                    string p = (string)data["profileImageUrl"];
                    // Server values replace message and time only when non-empty, while the unread
                    // count is always taken, which may be an empty string.
                    if (p.Length == 0)
                    {
                        data["localPath"] = "";

                        if (mChatRooms != null)
                        {
                            GetMessageAndTime(id, out message, out date_time, out newMessageCount);
                        }
                        if (!message.Equals(""))
                        {
                            data["localMessage"] = message;
                        }
                        if (!date_time.Equals(""))
                        {
                            date_time = Common.Util.GetDateTimeString(date_time);
                            data["localDateTime"] = date_time;
                        }
                        data["newMessageCount"] = newMessageCount;
                    }
                    else if (p.Equals("group"))
                    {
                        // Group entries keep the server's unread count only when the server
                        // returned a message for them.
                        data["localPath"] = "img/img_group_chat.png";

                        if (mChatRooms != null)
                        {
                            GetMessageAndTime(id, out message, out date_time, out newMessageCount);
                        }

                        if (!message.Equals(""))
                        {
                            data["localMessage"] = message;
                            if (!date_time.Equals(""))
                            {
                                date_time = Common.Util.GetDateTimeString(date_time);
                            }
                            data["localDateTime"] = date_time;
                            data["newMessageCount"] = newMessageCount;
						}
						else
						{
                            // Without a server message, the time comes from the entry's own
                            // lastUpdatedAt and the unread badge is cleared.
                            date_time = data["lastUpdatedAt"].ToString();
                            if (!date_time.Equals(""))
							{
                                date_time = Common.Util.GetDateTimeString(date_time);
                            }
							data["localDateTime"] = date_time;
							data["newMessageCount"] = "";
						}
                    }
                    else
                    {
                        // The cache file name is the image URL's hash cast to an unsigned int, in
                        // decimal, so it is never negative. List_OnItemClick derives the same name
                        // from the full-size image URL.
                        string fname = ((uint)p.GetHashCode()).ToString();
                        string path = mWindow.MapPath("temp/default/" + fname);
                        string r_path = "temp/default/" + fname;
                        data["localPath"] = r_path;

                        try
                        {
                            System.IO.FileInfo fi = new System.IO.FileInfo(path);
                            // Only images not already on disk are queued; the row gets its
                            // relative path now and shows the picture once DownloadThread saves
                            // it.
                            if (!fi.Exists)
                            {
                                string[] strTemp = new string[3];
                                strTemp[0] = p;
                                strTemp[1] = fname;
                                strTemp[2] = path;
                                mDownloadList.Add(strTemp);
                            }
                        }
                        catch (Exception)
                        {
                        }

                        if (mChatRooms != null)
                        {
                            GetMessageAndTime(id, out message, out date_time, out newMessageCount);
                        }
                        if (!message.Equals(""))
                        {
                            data["localMessage"] = message;
                        }
                        if (!date_time.Equals(""))
                        {
                            date_time = Common.Util.GetDateTimeString(date_time);
                            data["localDateTime"] = date_time;
                        }
                        data["newMessageCount"] = newMessageCount;
                    }
                }
            }
            catch (Exception e)
            {
            }

            // Sorting happens after all display keys are set, because the comparer reads
            // "lastUpdatedAt", which the loop above fills for raw entries.
            friends.Sort(new Comparison<object>(FriendSortDelegate));

            // An exception in the normalising loop stops work on the remaining entries, but
            // sorting and binding still run with whatever was prepared.
            try
            {
                for (int i = 0; i < friends.Count; i++)
                {
                    Dictionary<string, object> data = (Dictionary<string, object>)friends[i];

                    string directChatId = "";
                    try
                    {
                        directChatId = data["directChatId"].ToString();
                    }
                    catch (Exception ev)
                    {
                    }

                    // Entries without a usable directChatId are not shown, though some may already
                    // have been counted in the title.
                    if (directChatId.Equals("0") || directChatId.Equals(""))
                    {
                        continue;
                    }

                    mChatListItems.Add(new ChatListItem(data));
                }
            }
            catch (Exception e)
            {
            }

            // Sets the window title to a fixed prefix plus the iTotal count in parentheses.
            BrileRex.MainForm.Log.m_main.SetTitle("채팅 (" + iTotal + ")");

            BrileRex.MainForm.Log.m_main.HideDeleteButton();
            BrileRex.MainForm.Log.m_main.HideUploadButton();
            
			mRepeat.DataProvider(mChatListItems);

            // Downloads run off the UI thread so binding is not delayed; each finished image
            // triggers a list redraw.
            Thread download = new Thread(new ParameterizedThreadStart(DownloadThread));
            download.Start(mDownloadList);
        }

        /// <summary>
        /// Posts "since=" plus the given value to the room-specific endpoint and returns the raw
        /// response text unparsed.
        /// </summary>
        internal static string ChatRoom(string chatid, string since)
        {
            string request = "since=" + since;
            return Common.Util.HttpPost("https://ch-talk.kakao.com:443/android/chats/" + chatid + ".json", request);
        }

        /// <summary>
        /// Works through the mDownloadList of the refresh that started it, in order, so a later
        /// refresh's new list is left alone. A non-null result from MImageManager.Download
        /// refreshes and redraws the list on the UI thread. A failure is logged and the loop moves on to the next
        /// image.
        /// </summary>
        private void DownloadThread(object list)
        {
            List<string[]> downloadList = (List<string[]>)list;
            for (int i = 0; i < downloadList.Count; i++)
            {
                try
                {
                    string[] info = downloadList[i];
                    string filename = MImageManager.Download(info[0], info[1], info[2]);
                    if (filename != null)
                    {
                        // The list is rebound and drawn on the UI thread, not beside its painting.
                        BrileRex.MainForm.Log.m_main.Invoke((System.Windows.Forms.MethodInvoker)delegate
                        {
                            mRepeat.Refresh();
                            mRepeat.Redraw();
                        });
                    }
                }
                catch (Exception e)
                {
                    MUtils.WriteLog("Download", e);
                }
            }
        }

		/// <summary>
		/// Saves the scroll offset before leaving so OnLoad can restore it, then passes the row's
		/// dictionary to the window as data for the chat form it loads.
		/// </summary>
		public void List_OnItemDblClick(MEvent e)
		{
            int i = mRepeat.SelectedIndex();
            ChatListItem selected = (ChatListItem)mChatListItems.GetAt(i);
            BrileRex.MainForm.Log.WriteLine((string)selected.Data["nickName"]);
            BrileRex.MainForm.Log.m_main.mTab2_Y = mRepeat.ScrollY();
			mWindow.Data(selected.Data);
			mWindow.Load("form/Chat.jalsafen");
			mWindow.Redraw();
		}

        /// <summary>
        /// Set by the picture's focus event and cleared by the other focus handlers, so
        /// List_OnItemClick can tell whether the picture was the part clicked.
        /// </summary>
        private bool mFocusImg = false;
        public void FriendPicture_OnFocus(MEvent e)
        {
            mFocusImg = true;
        }

        public void FriendName_OnFocus(MEvent e)
        {
            mFocusImg = false;
        }

        public void ItemSelection_OnFocus(MEvent e)
        {
            mFocusImg = false;
        }

        public void List_OnFocus(MEvent e)
        {
            mFocusImg = false;
        }

        /// <summary>
        /// Relies on the focus events firing before the click. The flag is cleared at once, so each
        /// picture focus opens the profile at most once.
        /// </summary>
        public void List_OnItemClick(MEvent e)
        {
            if (mFocusImg)
            {
                mFocusImg = false;

                int i = mRepeat.SelectedIndex();
                ChatListItem selected = (ChatListItem)mChatListItems.GetAt(i);

                // Only one profile form is kept: any open one is disposed before a new one is
                // made.
                if (BrileRex.MainForm.Log.m_main.mProfile != null)
                {
                    BrileRex.MainForm.Log.m_main.mProfile.Dispose();
                    BrileRex.MainForm.Log.m_main.mProfile = null;
                }

                BrileRex.MainForm.Log.m_main.mProfile = new BrileRex.ProfileForm();
                string imageUrl = selected.Data["fullProfileImageUrl"].ToString();
                // With no full-size image URL the new form is left unshown.
                if (imageUrl.Equals(""))
                {
                    return;
                }
                // Same hashing as the list thumbnails, giving the local file name the profile form
                // uses for the full-size picture.
                string fileName = ((uint)imageUrl.GetHashCode()).ToString();

                BrileRex.MainForm.Log.m_main.mProfile.SetXY(BrileRex.MainForm.Log.m_main.Left, BrileRex.MainForm.Log.m_main.Top);
                BrileRex.MainForm.Log.m_main.mProfile.SetStatus(selected.Data["nickName"].ToString(), selected.Data["statusMessage"].ToString());
                BrileRex.MainForm.Log.m_main.mProfile.SetPicture(imageUrl, fileName);
                BrileRex.MainForm.Log.m_main.mProfile.Show();

                // Returns focus to the main window after showing the profile form.
                BrileRex.MainForm.Log.m_main.Focus();
            }
        }

        public void List_OnSelect(MEvent e)
        {
        }

        public void List_OnItemClickRight(MEvent e)
        {
        }

        /// <summary>
        /// Builds the list from the friends JSON in Common.Util.mFriendsList instead of the stored
        /// chat_rooms. Server one-to-one rooms are added by ChatList_Elfa. An empty string, null
        /// parse or negative status leaves the list bound empty, with no download thread started.
        /// </summary>
        private void RefreshFriends_Elfa()
        {
            mDownloadList = new List<string[]>();
            mChatListItems = new MDataProvider<object>();

            string strList = Common.Util.mFriendsList;
            if (strList.Equals(""))
            {
                mRepeat.DataProvider(mChatListItems);
                return;
            }

            Dictionary<string, object> result = (Dictionary<string, object>)MJson.Parse(strList.Trim());
            if (result == null)
            {
                mRepeat.DataProvider(mChatListItems);
                return;
            }

            // The JSON must contain an integer "status"; a missing key or a different type throws
            // out of this method.
            int status = (int)result["status"];
            if (status < 0)
            {
                mRepeat.DataProvider(mChatListItems);
                return;
            }

            List<System.Object> friends = (List<object>)result["friends"];

            // Must run before the loop below, because it sets mChatRooms, which the message, time
            // and unread lookups depend on.
            ChatList_Elfa(friends);
            
            int iTotal = 0;

            for (int i = 0; i < friends.Count; i++)
            {
                Dictionary<string, object> data = (Dictionary<string, object>)friends[i];

                // 선톡은 제외
                string directChatId = data["directChatId"].ToString();
                if (directChatId.Equals("0"))
                {
                    data["localDateTime"] = "";
                    continue;
                }

                // Only entries with a directChatId other than "0" count toward the title.
                iTotal++;

                // When mAddress exists, a non-empty name stored under the entry's userId replaces
                // its nickName.
                if (BrileRex.MainForm.Log.m_main.mAddress != null)
                {
                    string simpleName = (string)BrileRex.MainForm.Log.m_main.mAddress[data["userId"].ToString()];
                    if (simpleName != null)
                    {
                        if (!simpleName.Equals(""))
                        {
                            data["nickName"] = simpleName;
                        }
                    }
                }

                string message = "";
                string date_time = "";
                string newMessageCount = "";

                // Unlike RefreshFriends, message, time and unread are always written, so an entry
                // with no matching server room shows empty values.
                string p = (string)data["profileImageUrl"];
                if (p.Length == 0)
                {
                    data["localPath"] = "";

                    if (mChatRooms != null)
                    {
                        GetMessageAndTime(directChatId, out message, out date_time, out newMessageCount);
                    }
                    data["localMessage"] = message;
                    if (!date_time.Equals(""))
                    {
                        date_time = Common.Util.GetDateTimeString(date_time);
                    }
                    data["localDateTime"] = date_time;
                    data["newMessageCount"] = newMessageCount;
                }
                else
                {
                    string fname = ((uint)p.GetHashCode()).ToString();
                    string path = mWindow.MapPath("temp/default/" + fname);
                    string r_path = "temp/default/" + fname;
                    data["localPath"] = r_path;

                    try
                    {
                        System.IO.FileInfo fi = new System.IO.FileInfo(path);
                        if (!fi.Exists)
                        {
                            string[] strTemp = new string[3];
                            strTemp[0] = p;
                            strTemp[1] = fname;
                            strTemp[2] = path;
                            mDownloadList.Add(strTemp);
                        }
                    }
                    catch (Exception)
                    {
                    }

                    if (mChatRooms != null)
                    {
                        GetMessageAndTime(directChatId, out message, out date_time, out newMessageCount);
                    }
                    data["localMessage"] = message;
                    if (!date_time.Equals(""))
                    {
                        date_time = Common.Util.GetDateTimeString(date_time);
                    }
                    data["localDateTime"] = date_time;
                    data["newMessageCount"] = newMessageCount;
                }
            }

            // Entries skipped above lack display keys but still sort, by their lastUpdatedAt or as
            // empty, and are dropped just below.
            friends.Sort(new Comparison<object>(FriendSortDelegate));

            for (int i = 0; i < friends.Count; i++)
            {
                Dictionary<string, object> data = (Dictionary<string, object>)friends[i];

                string directChatId = data["directChatId"].ToString();
                if (directChatId.Equals("0"))
                {
                    // 선톡은 제외
                    continue;
                }
                mChatListItems.Add(new ChatListItem(data));
            }

            // Sets the window title to a fixed prefix plus the iTotal count in parentheses.
            BrileRex.MainForm.Log.m_main.SetTitle("채팅 (" + iTotal + ")");

            BrileRex.MainForm.Log.m_main.HideDeleteButton();
            BrileRex.MainForm.Log.m_main.HideUploadButton();

            mRepeat.DataProvider(mChatListItems);

            Thread download = new Thread(new ParameterizedThreadStart(DownloadThread));
            download.Start(mDownloadList);
        }

        /// <summary>
        /// Same request and early returns as ChatList, including leaving mChatRooms unchanged on an
        /// early return. Rooms already present by directChatId are left alone, MultiChat rooms are
        /// skipped, and only new one-to-one rooms are appended with their basic fields.
        /// </summary>
        private void ChatList_Elfa(List<System.Object> friends)
        {
            string strChatList = Common.Util.HttpPost("https://ch-talk.kakao.com:443/android/chats/nlist.json", "");
            BrileRex.MainForm.Log.WriteLine(strChatList);

            Dictionary<string, object> result = (Dictionary<string, object>)MJson.Parse(strChatList.Trim());
            if (result == null)
            {
                return;
            }

            int status = (int)result["status"];
            if (status < 0)
            {
                return;
            }

            int total = (int)result["total"];
            if (total == 0)
            {
                return;
            }

            mChatRooms = (List<object>)result["chatInfos"];

            for (int i = 0; i < mChatRooms.Count; i++)
            {
                Dictionary<string, object> chatRoom = (Dictionary<string, object>)mChatRooms[i];

                // Matches on directChatId, whereas CheckFind matches on "id".
                bool bFind = CheckFind_Elfa(chatRoom["chatId"].ToString(), friends);
                if (bFind)
                {
                    continue;
                }

                Dictionary<string, object> data = new Dictionary<string, object>();
                List<object> members = (List<object>)chatRoom["displayMembers"];
                if (chatRoom["type"].ToString().Equals("MultiChat"))
                {
                    continue;
                }

                Dictionary<string, object> member = (Dictionary<string, object>)members[0];
                data["profileImageUrl"] = member["profileImageUrl"];
                data["fullProfileImageUrl"] = member["fullProfileImageUrl"];
                data["statusMessage"] = member["statusMessage"];
                data["nickName"] = member["nickName"];
                data["userId"] = member["userId"];

                data["directChatId"] = chatRoom["chatId"];
                data["id"] = chatRoom["chatId"];
                data["lastUpdatedAt"] = chatRoom["lastUpdatedAt"].ToString();
                data["localMessage"] = chatRoom["lastMessage"].ToString();
                friends.Add(data);
            }
        }

        /// <summary>
        /// Returns true as soon as any entry's directChatId equals the chat id; every entry must
        /// have that key.
        /// </summary>
        private bool CheckFind_Elfa(string strChatID, List<System.Object> friends)
        {
            for (int i = 0; i < friends.Count; i++)
            {
                Dictionary<string, object> data = (Dictionary<string, object>)friends[i];

                if (data["directChatId"].ToString().Equals(strChatID))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// A list row is either a chat entry, built from a dictionary, or a group header, built from a
    /// name. Group is null for chat entries, and that null decides which template and which fields
    /// are used.
    /// </summary>
    public class ChatListItem : MData
    {
        public string Group;
        public Dictionary<string, object> Data;
        public ChatListItem(Dictionary<string, object> data)
        {
            Data = data;
        }
        public ChatListItem(string group)
        {
            Group = group;
        }
        /// <summary>
        /// Controls are filled only when clean is set, while the selection background is set on
        /// every call. UNREAD is hidden when the count is empty or "0". Selected chat rows get a
        /// highlight colour and other rows get colour 0.
        /// </summary>
        public override int Bind(XFormsRepeat.Item item, int index, bool clean, bool selected)
        {
            if (clean)
            {
                if (Group == null)
                {
                    item.ById("FriendName").Value(Data["nickName"]);
                    item.ById("MESSAGE").Value(Data["localMessage"]);
                    item.ById("DATE").Value(Data["localDateTime"]);
                    item.ById("FriendPicture").Value(Data["localPath"]);
                    item.ById("UNREAD").Value(Data["newMessageCount"]);
                    if (Data["newMessageCount"].ToString().Equals("") || Data["newMessageCount"].ToString().Equals("0"))
                    {
                        item.ById("UNREAD").Visible(false);
                    }
                    else
                    {
                        item.ById("UNREAD").Visible(true);
                    }
                }
                else
                {
                    item.ById("GroupName").Value(Group);
                }
            }
            if (Group == null)
            {
                if (selected)
                {
                    item.ById("ItemSelection").Style().BackgroundColor = 0x33009DC3;
                }
                else
                {
                    if (index % 2 == 0)
                    {
                        item.ById("ItemSelection").Style().BackgroundColor = 0;
                    }   
                    else
                    {
                        item.ById("ItemSelection").Style().BackgroundColor = 0;
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Names the row template: "ItemFriend" for chat entries, "ItemGroup" for headers.
        /// </summary>
        public override string Item()
        {
            if (Group == null)
            {
                return "ItemFriend";
            }
            return "ItemGroup";
        }
    }
}
