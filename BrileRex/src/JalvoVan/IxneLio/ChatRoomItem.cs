/*
 * Lays out one row of a chat-room list for the repeat-list framework. A ChatRoomItem is either a
 * group header or a message: Item picks the row template, and Bind fills in and sizes that
 * template's controls. For messages, Bind reads the "type" code to choose between text-like
 * content (text, feed notices, voice) and a media or emoticon branch, and the ME flag decides
 * whether the "My" or the "Friend" controls are used. Text bubbles are sized by measuring the text
 * and counting wrapped lines at 17 px each. Media bubbles are sized from the thumbnail dimensions
 * by the four Set*Position helpers, and IsHttp colours text that contains a link blue.
 */
using JalvoVan.Framework;
using static JalvoVan.Framework.XFormsRepeat;
using System;
using System.Drawing;
using System.Collections.Generic;
using JalvoVan.IxneLio;
using BrileRex;
using Common;         

namespace JalvoVan.IxneLio
{
    public class ChatRoomItem : MData
    {
        /// <summary>
        /// When non-null the row is a group header: Bind shows only this text and never reads Data.
        /// </summary>
        public string Group;
        /// <summary>
        /// Message fields parsed from JSON; Bind reads "type", "message", "attachment" and
        /// "sendAt", casting nested objects to Dictionary&lt;string, object&gt; and arrays to
        /// List&lt;object&gt;, so a missing key or a differently shaped value throws during
        /// binding.
        /// </summary>
        public Dictionary<string, object> Data;
        /// <summary>
        /// Shown only on friend rows, together with IMG_PATH as the profile picture.
        /// </summary>
        public string NAME;
        public string IMG_PATH;
        /// <summary>
        /// Selects the own-message template and its "My" controls; false selects the friend
        /// template.
        /// </summary>
        public bool ME;
        public bool HTTP;

        /// <summary>
        /// Friend message: Group stays null, so the row binds as a message with the given name and
        /// picture.
        /// </summary>
        public ChatRoomItem(Dictionary<string, object> data, string name, string img_path)
        {
            Data = data;
            NAME = name;
            IMG_PATH = img_path;
            ME = false;
        }

        /// <summary>
        /// Own message: name and picture are blank because own rows never display them.
        /// </summary>
        public ChatRoomItem(Dictionary<string, object> data)
        {
            Data = data;
            NAME = "";
            IMG_PATH = "";
            ME = true;
        }
        /// <summary>
        /// Header row: Data stays null, which is harmless because Bind touches Data only when Group
        /// is null.
        /// </summary>
        public ChatRoomItem(string group)
        {
            Group = group;
        }

        /// <summary>
        /// All content and layout work happens only when clean is set; the selection background is
        /// reset on every call. Always returns -1.
        /// </summary>
        public override int Bind(JalvoVan.Framework.XFormsRepeat.Item item, int index, bool clean, bool selected)
        {
            if (clean)
            {

                if (Group == null)
                {
                    // Type codes handled here: 0 feed notice, 1 plain text, 51 voice, 2 photo, 3
                    // video, 4 contact, 5 a fixed icon, 6 emoticon with optional text; any other
                    // code leaves the bubble untouched but still sets the send time.
                    int nType = (int)Data["type"];
                    string strMsg = "";
                    if (ME)
                    { // from me
                        if (nType == 0 || nType == 1 || nType == 51)
                        {
                            if (nType == 0)
                            {
                                Dictionary<string, object> feedMessage = (Dictionary<string, object>)Data["message"];
                                // Feed type "1" builds an invitation notice and "2" an exit
                                // notice; any other value leaves strMsg empty, so an empty bubble
                                // is laid out.
                                String strTalkType = feedMessage["feedType"].ToString();

                                if (strTalkType.Equals("1"))
                                { // 초대
                                    Dictionary<string, object> inviter = (Dictionary<string, object>)feedMessage["inviter"];
                                    String strTalkInviter = inviter["nickName"].ToString();   

                                    List<object> members = (List<object>)feedMessage["members"];
                                    String strMembers = "";
                                    for (int n = 0; n < members.Count; n++)
                                    {
                                        Dictionary<string, object> member = (Dictionary<string, object>)members[n];

                                        // Each member is shown by their address-book name, looked
                                        // up by userId; the nickName from the message is used when
                                        // there is no address book or the lookup yields null or an
                                        // empty string.
                                        if (MainForm.Log.m_main.mAddress != null)
                                        {
                                            String strName = (String)MainForm.Log.m_main.mAddress[member["userId"].ToString()];
                                            if (strName != null && !strName.Equals(""))
                                            {
                                                strMembers += strName + ",";
                                            }
                                            else
                                            {
                                                strMembers += member["nickName"].ToString() + ",";
                                            }
                                        }
                                        else
                                        {
                                            strMembers += member["nickName"].ToString() + ",";
                                        }
                                    }

                                    // Drops the trailing comma, e.g. "A,B," becomes "A,B"; with no
                                    // members the list stays empty.
                                    if (strMembers.Length > 0) strMembers = strMembers.Substring(0, strMembers.Length - 1);

                                    // For inviter A and members B and C this gives "[A님이 B,C님을
                                    // 초대하였습니다.]".
                                    strMsg = "[" + strTalkInviter + "님이 " + strMembers + "님을 초대하였습니다.]";
                                }
                                else if (strTalkType.Equals("2"))
                                { // 퇴장
                                    strMsg = "[퇴장하셨습니다.]";
                                }
                            }
                            else if (nType == 51)
                            { // 51 : voice
                                // The displayed text for a voice note comes from Util.GetVoiceMsg
                                // applied to the raw message string.
                                strMsg = Util.GetVoiceMsg(Data["message"].ToString());
                            }
                            else
                            { // text
                                strMsg = Data["message"].ToString();
                            }

                            // A message that ends with the sentence asking the user to update to
                            // the latest version has that sentence replaced by a bracketed hint,
                            // on its own line, telling them to select the message with the mouse
                            // to see it in full.
                            if (strMsg.EndsWith("최신버전으로 업데이트 하시면 전체 메시지를 확인할 수 있습니다."))
                            {
                                strMsg = strMsg.Replace("최신버전으로 업데이트 하시면 전체 메시지를 확인할 수 있습니다.", "\r\n[마우스로 선택하시면 전체 메시지를 확인할 수 있습니다.]");
                            }
                            // The same ItemMe template also serves media rows, which make MyMedia
                            // visible, so a text row hides it.
                            item.ById("MyMedia").Visible(false);

                            // Pixel constants for own rows; every extra wrapped line adds 17 px to
                            // each height and top below.
                            int ITEM_Y_MARGIN2_LINE = 35; // define item margin from list
                            int ITEM_CHAT_MARGIN = 12;
                            int Y_MSG_INIT_MARGIN = 17;
                            int Y_DIV_MARGIN = 25;
                            int Y_CHAT_INIT_MARGIN = 17;
                            int Y_SENDAT_MARGIN = 12;

                            XFormsCaption msg = (XFormsCaption)item.ById("MyMessage");
                            msg.Value(strMsg);

                            // Own text sits in a column starting at x 135 that is at most 123 px
                            // wide; the bubble moves left as the text narrows.
                            int msg_x = 135;
                            int msg_w = 123;
                            MGraphics g = item.AppWindow().Graphics();
                            MStyle msg_style = msg.Style();
                            // Clears only the vertical alignment bits before setting middle, so
                            // the horizontal alignment is kept.
                            msg_style.TextAlign &= ~(MStyle.ALIGN_TOP | MStyle.ALIGN_MIDDLE | MStyle.ALIGN_BOTTOM);
                            msg_style.TextAlign |= MStyle.ALIGN_MIDDLE;

                            // The whole caption turns blue (ARGB 0xff0000ff) when the text
                            // contains a link anywhere, otherwise black.
                            if(IsHttp(strMsg))
                            {
                                msg_style.Color = 0xff0000ff;
                            }
                            else
                            {
                                msg_style.Color = 0xff000000;
                            }
                            msg.UIChanged();

                            MFont font = MFontManager.GetFont(msg_style.FontFamily, msg_style.FontSize, msg_style.FontBold, msg_style.FontItalic);
                            g.SetFont(font);
                            // Measures with a 123 px wrap width, so the measured width never
                            // usefully exceeds the column.
                            SizeF szF = g.MeasureText(strMsg, msg_w);
                            // Example: text measuring 80 px gives noline_w 43, Left 135 + 43 - 12
                            // = 166 and Width 123 - 43 + 8 = 88. Left + Width is always 254, so
                            // the right edge stays fixed.
                            int noline_w = msg_w - (int)szF.Width;
                            msg_style.Left = msg_x + noline_w - ITEM_CHAT_MARGIN;
                            msg_style.Width = msg_w - noline_w + 8;

                            int num_line = 0;
                            // The result is used as a count of wrapped lines.
                            num_line = msg.MeasuredLineCount();
                            // One line gives a 17 px caption, a 25 px bubble and a 45 px row;
                            // three lines give 51, 59 and 79.
                            msg.Style().Height = Y_MSG_INIT_MARGIN + (num_line - 1) * 17;
                            // The bubble reaches 10 px left of the text and 6 px past its right
                            // edge.
                            item.ById("MyChat").Style().Left = msg_style.Left - 10;
                            item.ById("MyChat").Style().Width = msg_style.Width + 16;
                            item.ById("MyChat").Style().Height = Y_DIV_MARGIN + num_line * 17 - 17;

                            item.Style().Height = ITEM_Y_MARGIN2_LINE + num_line * 17 - 17 + 10;
                            item.ById("MyItemSelection").Style().Height = item.Style().Height;
                            // The time labels follow the bubble's bottom: top 12 for one line,
                            // plus 17 for each extra line.
                            item.ById("MyTime").Style().Top = Y_SENDAT_MARGIN + num_line * 17 - 17;
                            item.ById("MySendAt").Style().Top = Y_SENDAT_MARGIN + num_line * 17 - 17 + 1;
                            // MyTime sits left of the bubble, its right edge 6 px inside the
                            // bubble's left edge; MySendAt is 4 px further right.
                            item.ById("MyTime").Style().Left = item.ById("MyChat").Style().Left - item.ById("MyTime").Style().Width + 2 + 4;
                            item.ById("MySendAt").Style().Left = item.ById("MyTime").Style().Left + 4;

                        }
                        else if (nType == 2)
                        {
                            // Photo: the thumbnail size comes from strings that int.Parse throws
                            // on if they are not numeric; an empty localPath shows the not-found
                            // placeholder instead.
                            Dictionary<string, object> attachment = (Dictionary<string, object>)Data["attachment"];
                            int nWidth = int.Parse(attachment["thumbnailWidth"].ToString());
                            int nHeight = int.Parse(attachment["thumbnailHeight"].ToString());
                            string strLocalPath = attachment["localPath"].ToString();
                            if (strLocalPath.Equals(""))
                            {
                                SetMyMediaPosition(item, nWidth, nHeight, "../img/img_photo_not_found.png");
                            }
                            else
                            {
                                SetMyMediaPosition(item, nWidth, nHeight, strLocalPath);
                            }
                        }
                        else if (nType == 3)
                        {
                            // Video, contact and type 5 rows show fixed icons at fixed sizes
                            // rather than thumbnails.
                            int width = 50;
                            int height = 40;
                            SetMyMediaPosition(item, width, height, "../img/img_chat_movie.png");
                        }
                        else if (nType == 4)
                        {
                            int width = 32;
                            int height = 32;
                            SetMyMediaPosition(item, width, height, "../img/img_chat_contact.png");
                        }
                        else if (nType == 5)
                        {
                            int width = 50;
                            int height = 35;
                            SetMyMediaPosition(item, width, height, "../img/img_ar_others_n.png");
                        }
                        else if (nType == 6)
                        { //이 타입에 한해서 onld 텍스트 emot 미리보기
                            // Emoticon rows show the image with rawMessage text beneath it; the
                            // text may be empty, which the helper handles by adding no text
                            // height.
                            Dictionary<string, object> attachment = (Dictionary<string, object>)Data["attachment"];
                            int nWidth = int.Parse(attachment["thumbnailWidth"].ToString());
                            int nHeight = int.Parse(attachment["thumbnailHeight"].ToString());
                            string strPath = attachment["localPath"].ToString();
                            // this text will be displayed with emot
                            strMsg = attachment["rawMessage"].ToString();
                            if (strPath.Equals(""))
                            {
                                SetMyEmotPosition(item, nWidth, nHeight, "../img/img_photo_not_found.png", strMsg);
                            }
                            else
                            {
                                SetMyEmotPosition(item, nWidth, nHeight, strPath, strMsg);
                            }
                        }
                        // Set for every own row whatever its type, including unrecognised codes.
                        string strSendAt = Data["sendAt"].ToString();                        
                        strSendAt = Util.GetDateTimeString(strSendAt);                        
                        item.ById("MySendAt").Value(strSendAt);
                    }
                    else
                    { // from friend
                        // Mirrors the own-message branch, but the bubble is anchored on the left
                        // at x 42 beside the profile picture instead of being right-aligned.
                        if (nType == 0 || nType == 1 || nType == 51)
                        {
                            if (nType == 0)
                            {
                                Dictionary<string, object> feedMessage = (Dictionary<string, object>)Data["message"];
                                String strTalkType = feedMessage["feedType"].ToString();

                                if (strTalkType.Equals("1"))
                                { // 초대
                                    Dictionary<string, object> inviter = (Dictionary<string, object>)feedMessage["inviter"];
                                    String strTalkInviter = inviter["nickName"].ToString();

                                    List<object> members = (List<object>)feedMessage["members"];
                                    String strMembers = "";
                                    for (int n = 0; n < members.Count; n++)
                                    {
                                        Dictionary<string, object> member = (Dictionary<string, object>)members[n];

                                        if (MainForm.Log.m_main.mAddress != null)
                                        {
                                            String strName = (String)MainForm.Log.m_main.mAddress[member["userId"].ToString()];
                                            if (strName != null && !strName.Equals(""))
                                            {
                                                strMembers += strName + ",";
                                            }
                                            else
                                            {
                                                strMembers += member["nickName"].ToString() + ",";
                                            }
                                        }
                                        else
                                        {
                                            strMembers += member["nickName"].ToString() + ",";
                                        }
                                    }

                                    if (strMembers.Length > 0) strMembers = strMembers.Substring(0, strMembers.Length - 1);

                                    strMsg = "[" + strTalkInviter + "님이 " + strMembers + "님을 초대하였습니다.]";
                                }
                                else if (strTalkType.Equals("2"))
                                { // 퇴장
                                    strMsg = "[퇴장하셨습니다.]";
                                }

                            }
                            else if (nType == 51)
                            { // 51 : voice
                                strMsg = Util.GetVoiceMsg(Data["message"].ToString());
                            }
                            else
                            { // text
                                strMsg = Data["message"].ToString();
                            }

                            if (strMsg.EndsWith("최신버전으로 업데이트 하시면 전체 메시지를 확인할 수 있습니다."))
                            {
                                strMsg = strMsg.Replace("최신버전으로 업데이트 하시면 전체 메시지를 확인할 수 있습니다.", "\r\n[마우스로 선택하시면 전체 메시지를 확인할 수 있습니다.]");
                            }

                            item.ById("FriendMedia").Visible(false);
                            
                            // Friend rows have a 50 px base height, and their text has no chat
                            // margin.
                            int ITEM_Y_MARGIN2lINE = 50; // define item margin from list
                            int ITEM_CHAT_MARGIN = 0;
                            int Y_MSG_INIT_MARGIN = 17;
                            int Y_DIV_MARGIN = 25;
                            int Y_CHAT_INIT_MARGIN = 17;
                            int Y_SENDAT_MARGIN = 20;

                            XFormsCaption msg = (XFormsCaption)item.ById("FriendMessage");
                            msg.Value(strMsg);

                            int msg_x = 42; // define position if exist member image
                            int msg_w = 123;
                            MGraphics g = item.AppWindow().Graphics();
                            MStyle msg_style = msg.Style();
                            msg_style.TextAlign &= ~(MStyle.ALIGN_TOP | MStyle.ALIGN_MIDDLE | MStyle.ALIGN_BOTTOM);
                            msg_style.TextAlign |= MStyle.ALIGN_MIDDLE;

                            if (IsHttp(strMsg))
                            {
                                msg_style.Color = 0xff0000ff;
                            }
                            else
                            {
                                msg_style.Color = 0xff000000;
                            }
                            msg.UIChanged();

                            MFont font = MFontManager.GetFont(msg_style.FontFamily, msg_style.FontSize, msg_style.FontBold, msg_style.FontItalic);
                            g.SetFont(font);
                            SizeF szF = g.MeasureText(strMsg, msg_w);                            
                            int noline_w = msg_w - (int)szF.Width;
                            // The left edge is fixed at 54 and the width grows with the text, e.g.
                            // 80 px of text gives Width 123 - 43 + 12 = 92.
                            msg_style.Left = msg_x + 12;
                            msg_style.Width = msg_w - noline_w + 12;

                            int num_line = 0;
                            num_line = msg.MeasuredLineCount();
                            msg.Style().Height = Y_MSG_INIT_MARGIN + (num_line - 1) * 17;
                            // The bubble starts 12 px left of the text and is 16 px wider than it.
                            item.ById("FriendChat").Style().Left = msg_x;
                            item.ById("FriendChat").Style().Width = msg_style.Width + 16;
                            item.ById("FriendChat").Style().Height = Y_DIV_MARGIN + num_line * 17 - 17;

                            // The row is 50 px for one line and grows by 17 px per extra line,
                            // e.g. 84 px for three lines.
                            item.Style().Height = ITEM_Y_MARGIN2lINE + num_line * 17 - 17;
                            item.ById("ItemSelection").Style().Height = ITEM_Y_MARGIN2lINE + num_line * 17 - 17;
                            // Both branches give top 20 for a single line; only extra lines push
                            // the time labels down.
                            if (num_line > 1)
                            {
                                item.ById("FriendTime").Style().Top = Y_SENDAT_MARGIN + num_line * 17 - 17;
                                item.ById("sendAt").Style().Top = Y_SENDAT_MARGIN + num_line * 17 - 17 + 1;
                            }
                            else
                            {
                                item.ById("FriendTime").Style().Top = Y_SENDAT_MARGIN;
                                item.ById("sendAt").Style().Top = Y_SENDAT_MARGIN + 1;
                            }
                            // FriendTime starts 8 px inside the bubble's right edge, and sendAt 4
                            // px left of it.
                            item.ById("FriendTime").Style().Left = item.ById("FriendChat").Style().Left + item.ById("FriendChat").Style().Width - 4 - 4;
                            item.ById("sendAt").Style().Left = item.ById("FriendTime").Style().Left - 4;
                        }
                        else if (nType == 2)
                        {
                            Dictionary<string, object> attachment = (Dictionary<string, object>)Data["attachment"];
                            int nWidth = int.Parse(attachment["thumbnailWidth"].ToString());
                            int nHeight = int.Parse(attachment["thumbnailHeight"].ToString());
                            string strLocalPath = attachment["localPath"].ToString();
                            if (strLocalPath.Equals(""))
                            {                                
                                    SetFriendMediaPosition(item, nWidth, nHeight, "../img/img_photo_not_found.png");
                            
                            }
                            else
                                SetFriendMediaPosition(item, nWidth, nHeight, strLocalPath);
                        }
                        else if (nType == 3)
                        {
                            int width = 50;
                            int height = 40;
                            SetFriendMediaPosition(item, width, height, "../img/img_chat_movie.png");
                        }
                        else if (nType == 4)
                        {
                            int width = 32;
                            int height = 32;
                            SetFriendMediaPosition(item, width, height, "../img/img_chat_contact.png");
                        }
                        else if (nType == 5)
                        {
                            int width = 50;
                            int height = 35;
                            SetFriendMediaPosition(item, width, height, "../img/img_ar_others_n.png");
                        }
                        else if (nType == 6)
                        { //이 타입에 한해서 onld 텍스트 emot 미리보기
                            Dictionary<string, object> attachment = (Dictionary<string, object>)Data["attachment"];
                            int nWidth = int.Parse(attachment["thumbnailWidth"].ToString());
                            int nHeight = int.Parse(attachment["thumbnailHeight"].ToString());
                            string strPath = attachment["localPath"].ToString();
                            // this text will be displayed with emot
                            strMsg = attachment["rawMessage"].ToString();
                            if (strPath.Equals(""))
                            {
                                SetFriendEmotPosition(item, nWidth, nHeight, "../img/img_photo_not_found.png", strMsg);
                            }
                            else
                            {
                                SetFriendEmotPosition(item, nWidth, nHeight, strPath, strMsg);
                            }
                        }

                        // Name and picture are set for every friend row, including media rows.
                        item.ById("FriendName").Value(NAME);                        
                        item.ById("FriendPicture").Value(IMG_PATH);    
                        string strSendAt = Data["sendAt"].ToString();                        
                        strSendAt = Util.GetDateTimeString(strSendAt);                        
                        item.ById("sendAt").Value(strSendAt);

                    }
                }
                else
                {
                    // A header row sets only its group name; none of the message controls exist in
                    // ItemGroup.
                    item.ById("GroupName").Value(Group);
                }
            }
            // Runs on every bind, even when clean is false, on the selection control that belongs
            // to this row's template.
            if (Group == null)
            {
                String name = "ItemSelection";
            
                if (ME)
                {
                    name = "MyItemSelection";
                }
                if (index % 2 == 0)
                {
                    item.ById(name).Style().BackgroundColor = 0x000000000;
                }
                else
                {
                    item.ById(name).Style().BackgroundColor = 0x000000000;
                }
            }
            return -1;
        }
        public override string Item()
        {
            if (Group != null) return "ItemGroup";
            if (ME) return "ItemMe";
            return "ItemFriend";
        }

        /// <summary>
        /// Lays out an own photo or icon with no text, reusing the caption's box as the image
        /// frame.
        /// </summary>
        private void SetMyMediaPosition(JalvoVan.Framework.XFormsRepeat.Item item, int nPicWidth, int nPicHeight, string png)
        {
            item.ById("MyMedia").Visible(true);
            item.ById("MyMedia").Value(png);
            int ITEM_Y_MARGIN2lINE = 35; // define item margin from list
            int ITEM_CHAT_MARGIN = 12;
            int Y_MSG_INIT_MARGIN = 17;
            int Y_DIV_MARGIN = 25;
            int Y_CHAT_INIT_MARGIN = 17;
            int Y_SENDAT_MARGIN = 12;

            XFormsCaption msg = (XFormsCaption)item.ById("MyMessage");
            msg.Value("");

            int msg_x = 135;
            int msg_w = 123;
            MStyle msg_style = msg.Style();
            // The bubble width is capped at the 123 px column, while MyMedia itself keeps the full
            // nPicWidth. Example: width 60 gives Left 189 and Width 65; width 200 gives Left 126
            // and Width 128. Either way Left + Width is 254, the same right edge as text rows.
            int real_w = Math.Min(nPicWidth, msg_w);
            int noline_w = msg_w - real_w;
            msg_style.Left = msg_x + noline_w - ITEM_CHAT_MARGIN + 3;
           
            msg_style.Width = msg_w - noline_w + 8 - 3;
            
            // The image is placed at the caption's top-left, so it fills the caption area.
            item.ById("MyMedia").Style().Left = msg_style.Left;
            item.ById("MyMedia").Style().Top = msg_style.Top;
            item.ById("MyMedia").Style().Width = nPicWidth;
            item.ById("MyMedia").Style().Height = nPicHeight;


            // For a 40 px image: caption 57, bubble 25 + 40 - 17 + 3 = 51, row 35 + 40 - 10 + 5 =
            // 70, MyTime top 38.
            msg_style.Height = Y_MSG_INIT_MARGIN + nPicHeight;

            item.ById("MyChat").Style().Left = msg_style.Left - 10;
            item.ById("MyChat").Style().Width = msg_style.Width + 16;
            item.ById("MyChat").Style().Height = Y_DIV_MARGIN + nPicHeight - Y_CHAT_INIT_MARGIN + 3;

            item.Style().Height = ITEM_Y_MARGIN2lINE + nPicHeight - (Y_MSG_INIT_MARGIN - 7) + 5;
            item.ById("MyItemSelection").Style().Height = item.Style().Height;
            item.ById("MyTime").Style().Top = Y_SENDAT_MARGIN + nPicHeight - Y_CHAT_INIT_MARGIN + 3;
            item.ById("MySendAt").Style().Top = Y_SENDAT_MARGIN + nPicHeight + 1 - Y_CHAT_INIT_MARGIN + 3;
            item.ById("MyTime").Style().Left = item.ById("MyChat").Style().Left - item.ById("MyTime").Style().Width + 2 + 4;
            item.ById("MySendAt").Style().Left = item.ById("MyTime").Style().Left + 4;
        }

        /// <summary>
        /// Same geometry as SetMyMediaPosition, plus optional text below the image that adds h
        /// pixels to every height and top.
        /// </summary>
        private void SetMyEmotPosition(JalvoVan.Framework.XFormsRepeat.Item item, int nPicWidth, int nPicHeight, string png, string strMsg)
        {
            item.ById("MyMedia").Visible(true);
            item.ById("MyMedia").Value(png);
            int ITEM_Y_MARGIN2lINE = 35; // define item margin from list
            int ITEM_CHAT_MARGIN = 12;
            int Y_MSG_INIT_MARGIN = 17;
            int Y_DIV_MARGIN = 25;
            int Y_CHAT_INIT_MARGIN = 17;
            int Y_SENDAT_MARGIN = 12;

            XFormsCaption msg = (XFormsCaption)item.ById("MyMessage");
            msg.Value(strMsg);
            MStyle msg_style = msg.Style();
            msg_style.TextAlign &= ~(MStyle.ALIGN_TOP | MStyle.ALIGN_MIDDLE | MStyle.ALIGN_BOTTOM);
            // Bottom alignment puts the text under the image, which sits at the caption's top.
            msg_style.TextAlign |= MStyle.ALIGN_BOTTOM;

            if (IsHttp(strMsg))
            {
                msg_style.Color = 0xff0000ff;
            }
            else
            {
                msg_style.Color = 0xff000000;
            }
            msg.UIChanged();
            
            int msg_x = 135;
            int msg_w = 123;
            
            int real_w = Math.Min(nPicWidth, msg_w);
            int noline_w = msg_w - real_w;
            msg_style.Left = msg_x + noline_w - ITEM_CHAT_MARGIN + 3;
            msg_style.Width = msg_w - noline_w + 8 - 3;
            
            // h stays 0 for empty text; otherwise it is 17 for one line plus 17 per extra line.
            int h = 0;
            if (!strMsg.Equals(""))
            {
                MGraphics g = item.AppWindow().Graphics();
                MFont font = MFontManager.GetFont(msg_style.FontFamily, msg_style.FontSize, msg_style.FontBold, msg_style.FontItalic);
                g.SetFont(font);

                int num_line = 0;
                num_line = msg.MeasuredLineCount();

                h = Y_MSG_INIT_MARGIN + (num_line - 1) * 17;
            }

            item.ById("MyMedia").Style().Left = msg_style.Left;
            item.ById("MyMedia").Style().Top = msg_style.Top;
            item.ById("MyMedia").Style().Width = nPicWidth;
            item.ById("MyMedia").Style().Height = nPicHeight;


            // Without text the caption height matches a plain media row.
            if (h == 0)//텍스트가 존재하지 않다면
                msg_style.Height = Y_MSG_INIT_MARGIN + nPicHeight;
            else
            {
                // Example: a 60 px image with two text lines gives h 34, caption 94, bubble 25 +
                // 60 + 34 - 14 = 105 and row 124.
                msg_style.Height = nPicHeight + h;
                
            }

            item.ById("MyChat").Style().Left = msg_style.Left - 10;
            item.ById("MyChat").Style().Width = msg_style.Width + 16;
            item.ById("MyChat").Style().Height = Y_DIV_MARGIN + nPicHeight + h - Y_CHAT_INIT_MARGIN + 3;

            item.Style().Height = ITEM_Y_MARGIN2lINE + nPicHeight + h - (Y_MSG_INIT_MARGIN - 7) + 5;
            item.ById("MyItemSelection").Style().Height = ITEM_Y_MARGIN2lINE + nPicHeight + h - (Y_MSG_INIT_MARGIN - 7);
            item.ById("MyTime").Style().Top = Y_SENDAT_MARGIN + nPicHeight + h - Y_CHAT_INIT_MARGIN + 3;
            item.ById("MySendAt").Style().Top = Y_SENDAT_MARGIN + nPicHeight + h + 1 - Y_CHAT_INIT_MARGIN + 3;
            item.ById("MyTime").Style().Left = item.ById("MyChat").Style().Left - item.ById("MyTime").Style().Width + 2 + 4;
            item.ById("MySendAt").Style().Left = item.ById("MyTime").Style().Left + 4;
        }

        /// <summary>
        /// Friend counterpart of SetMyMediaPosition, anchored on the left at x 53 instead of the
        /// fixed right edge.
        /// </summary>
        private void SetFriendMediaPosition(JalvoVan.Framework.XFormsRepeat.Item item, int nPicWidth, int nPicHeight, string png)
        {
            item.ById("FriendMedia").Visible(true);
            item.ById("FriendMedia").Value(png);
            int ITEM_Y_MARGIN2lINE = 50; // define item margin from list
            int ITEM_CHAT_MARGIN = 0;
            int Y_MSG_INIT_MARGIN = 17;
            int Y_DIV_MARGIN = 25;
            int Y_CHAT_INIT_MARGIN = 17;
            int Y_SENDAT_MARGIN = 20;

            XFormsCaption msg = (XFormsCaption)item.ById("FriendMessage");
            msg.Value("");

            int msg_x = 42; // define position if exist member image
            int msg_w = 123;
            MStyle msg_style = msg.Style();
            int real_w = Math.Min(nPicWidth, msg_w);
            int noline_w = msg_w - real_w;
            msg_style.Left = msg_x + 12 - 1;
            // The width is the capped image width plus 4, e.g. 64 for a 60 px image and 127 for
            // anything 123 px or wider.
            msg_style.Width = msg_w - noline_w + 12 - 8;

            item.ById("FriendMedia").Style().Left = msg_style.Left;
            item.ById("FriendMedia").Style().Top = msg_style.Top;
            item.ById("FriendMedia").Style().Width = nPicWidth;
            item.ById("FriendMedia").Style().Height = nPicHeight;

            msg_style.Height = Y_MSG_INIT_MARGIN + nPicHeight;

            item.ById("FriendChat").Style().Left = msg_x;
            item.ById("FriendChat").Style().Width = msg_style.Width + 16;
            // The bubble height is the image height plus 13, e.g. 53 for a 40 px image.
            item.ById("FriendChat").Style().Height = Y_DIV_MARGIN + nPicHeight - Y_CHAT_INIT_MARGIN + 3 + 2;

            // The row height is the image height plus 40, e.g. 80 for a 40 px image.
            item.Style().Height = ITEM_Y_MARGIN2lINE + nPicHeight - (Y_MSG_INIT_MARGIN - 7);
            item.ById("ItemSelection").Style().Height = item.Style().Height;
            item.ById("FriendTime").Style().Top = Y_SENDAT_MARGIN + nPicHeight - Y_CHAT_INIT_MARGIN + 3;
            item.ById("sendAt").Style().Top = Y_SENDAT_MARGIN + nPicHeight + 1 - Y_CHAT_INIT_MARGIN + 3;
            item.ById("FriendTime").Style().Left = item.ById("FriendChat").Style().Left + item.ById("FriendChat").Style().Width - 4 - 4;
            item.ById("sendAt").Style().Left = item.ById("FriendTime").Style().Left - 4;
        }

        /// <summary>
        /// Friend counterpart of SetMyEmotPosition: the same left-anchored geometry as
        /// SetFriendMediaPosition, plus h pixels for optional text under the image.
        /// </summary>
        private void SetFriendEmotPosition(JalvoVan.Framework.XFormsRepeat.Item item, int nPicWidth, int nPicHeight, string png, string strMsg)
        {
            item.ById("FriendMedia").Visible(true);
            item.ById("FriendMedia").Value(png);
            int ITEM_Y_MARGIN2lINE = 50; // define item margin from list
            int ITEM_CHAT_MARGIN = 0;
            int Y_MSG_INIT_MARGIN = 17;
            int Y_DIV_MARGIN = 25;
            int Y_CHAT_INIT_MARGIN = 17;
            int Y_SENDAT_MARGIN = 20;

            XFormsCaption msg = (XFormsCaption)item.ById("FriendMessage");
            msg.Value(strMsg);
            MStyle msg_style = msg.Style();
            msg_style.TextAlign &= ~(MStyle.ALIGN_TOP | MStyle.ALIGN_MIDDLE | MStyle.ALIGN_BOTTOM);
            msg_style.TextAlign |= MStyle.ALIGN_BOTTOM;

            if (IsHttp(strMsg))
            {
                msg_style.Color = 0xff0000ff;
            }
            else
            {
                msg_style.Color = 0xff000000;
            }
            msg.UIChanged();

            int msg_x = 42; // define position if exist member image
            int msg_w = 123;
            int real_w = Math.Min(nPicWidth, msg_w);
            int noline_w = msg_w - real_w;
            msg_style.Left = msg_x + 12 - 1;
            msg_style.Width = msg_w - noline_w + 12 - 8;


            int h = 0;
            if (!strMsg.Equals(""))
            {
                MGraphics g = item.AppWindow().Graphics();
                MFont font = MFontManager.GetFont(msg_style.FontFamily, msg_style.FontSize, msg_style.FontBold, msg_style.FontItalic);
                g.SetFont(font);

                int num_line = 0;
                num_line = msg.MeasuredLineCount();

                // As on own rows, h is 17 for one line plus 17 per extra line, and stays 0 when
                // the text is empty.
                h = Y_MSG_INIT_MARGIN + (num_line - 1) * 17;
            }

            item.ById("FriendMedia").Style().Left = msg_style.Left;
            item.ById("FriendMedia").Style().Top = msg_style.Top;
            item.ById("FriendMedia").Style().Width = nPicWidth;
            item.ById("FriendMedia").Style().Height = nPicHeight;



            if (h == 0)//텍스트가 존재하지 않다면
                msg_style.Height = Y_MSG_INIT_MARGIN + nPicHeight;
            else
            {
                msg_style.Height = nPicHeight + h;

            }

            item.ById("FriendChat").Style().Left = msg_x;
            item.ById("FriendChat").Style().Width = msg_style.Width + 16;
            item.ById("FriendChat").Style().Height = Y_DIV_MARGIN + nPicHeight + h - Y_CHAT_INIT_MARGIN + 3 + 2;

            item.Style().Height = ITEM_Y_MARGIN2lINE + nPicHeight + h - (Y_MSG_INIT_MARGIN - 7);
            item.ById("ItemSelection").Style().Height = ITEM_Y_MARGIN2lINE + nPicHeight + h - (Y_MSG_INIT_MARGIN - 7);
            item.ById("FriendTime").Style().Top = Y_SENDAT_MARGIN + nPicHeight + h - Y_CHAT_INIT_MARGIN + 3;
            item.ById("sendAt").Style().Top = Y_SENDAT_MARGIN + nPicHeight + h + 1 - Y_CHAT_INIT_MARGIN + 3;
            item.ById("FriendTime").Style().Left = item.ById("FriendChat").Style().Left + item.ById("FriendChat").Style().Width - 4 - 4;
            item.ById("sendAt").Style().Left = item.ById("FriendTime").Style().Left - 4;   

        }

        private bool IsHttp(string msg)
        {
            string lower = msg.ToLower();
            int nPos = lower.IndexOf("http://");
            if(nPos == -1)
            {
                nPos = lower.IndexOf("https://");
            }
            if(nPos != -1)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Describes one emoticon asset by name, relative path and pixel size.
    /// </summary>
    public class EmotiItem
    {
        public string NAME;
        public string PATH;
        public string LOCAL_PATH;
        public int WIDTH;
        public int HEIGHT;

        public EmotiItem(string name, string path, int width, int height)
        {
            NAME = name;
            PATH = path;
            // Derived from path, e.g. "smile.png" gives "img/emot/smile.png".
            LOCAL_PATH = "img/emot/" + path;
            WIDTH = width;
            HEIGHT = height;
        }
    }
}
