/*
 * Code behind the friend list screen. OnLoad runs with the window as the event target, finds the
 * repeat with id "FriendList", fills a data provider with sample rows and hands it to the repeat.
 * The repeat binds each row through FriendItem. Clicking a user picture fades that picture from
 * alpha 0 to 0xff with MEffect.
 */
namespace Jalsafen
{
    using JalvoVan.Framework;

    public class MainView
    {
        /// <summary>
        /// Created with the view, so OnLoad appends to it; a second OnLoad would add every row
        /// again.
        /// </summary>
        private MDataProvider<object> mFriendItems = new MDataProvider<object>();
        private XFormsRepeat mRepeat;
        private XFormsWindow mWindow;

        public void OnLoad(MEvent e)
        {
            // The cast needs the load event to be raised on an XFormsWindow, and the control with
            // id "FriendList" must exist in it and be an XFormsRepeat.
            this.mWindow = (XFormsWindow) e.Target();
            this.mRepeat = (XFormsRepeat) this.mWindow.All("FriendList");
            // Ten groups, A to J, each a header followed by the same four friend rows, for 50 rows
            // in all. Picture paths are relative strings passed unchanged to the picture controls.
            this.mFriendItems.Add(new FriendItem("Group A"));
            this.mFriendItems.Add(new FriendItem("한도윤", "../img/user1.jpg", "졸 려~~~~~~"));
            this.mFriendItems.Add(new FriendItem("서예린", "../img/user2.jpg", "난 나!"));
            this.mFriendItems.Add(new FriendItem("문태호", "../img/user1.jpg", "졸 려~~~~~~"));
            this.mFriendItems.Add(new FriendItem("윤가람", "../img/user2.jpg", "난 나!"));
            this.mFriendItems.Add(new FriendItem("Group B"));
            this.mFriendItems.Add(new FriendItem("한도윤", "../img/user1.jpg", "졸 려~~~~~~"));
            this.mFriendItems.Add(new FriendItem("서예린", "../img/user2.jpg", "난 나!"));
            this.mFriendItems.Add(new FriendItem("문태호", "../img/user1.jpg", "졸 려~~~~~~"));
            this.mFriendItems.Add(new FriendItem("윤가람", "../img/user2.jpg", "난 나!"));
            this.mFriendItems.Add(new FriendItem("Group C"));
            this.mFriendItems.Add(new FriendItem("한도윤", "../img/user1.jpg", "졸 려~~~~~~"));
            this.mFriendItems.Add(new FriendItem("서예린", "../img/user2.jpg", "난 나!"));
            this.mFriendItems.Add(new FriendItem("문태호", "../img/user1.jpg", "졸 려~~~~~~"));
            this.mFriendItems.Add(new FriendItem("윤가람", "../img/user2.jpg", "난 나!"));
            this.mFriendItems.Add(new FriendItem("Group D"));
            this.mFriendItems.Add(new FriendItem("한도윤", "../img/user1.jpg", "졸 려~~~~~~"));
            this.mFriendItems.Add(new FriendItem("서예린", "../img/user2.jpg", "난 나!"));
            this.mFriendItems.Add(new FriendItem("문태호", "../img/user1.jpg", "졸 려~~~~~~"));
            this.mFriendItems.Add(new FriendItem("윤가람", "../img/user2.jpg", "난 나!"));
            this.mFriendItems.Add(new FriendItem("Group E"));
            this.mFriendItems.Add(new FriendItem("한도윤", "../img/user1.jpg", "졸 려~~~~~~"));
            this.mFriendItems.Add(new FriendItem("서예린", "../img/user2.jpg", "난 나!"));
            this.mFriendItems.Add(new FriendItem("문태호", "../img/user1.jpg", "졸 려~~~~~~"));
            this.mFriendItems.Add(new FriendItem("윤가람", "../img/user2.jpg", "난 나!"));
            this.mFriendItems.Add(new FriendItem("Group F"));
            this.mFriendItems.Add(new FriendItem("한도윤", "../img/user1.jpg", "졸 려~~~~~~"));
            this.mFriendItems.Add(new FriendItem("서예린", "../img/user2.jpg", "난 나!"));
            this.mFriendItems.Add(new FriendItem("문태호", "../img/user1.jpg", "졸 려~~~~~~"));
            this.mFriendItems.Add(new FriendItem("윤가람", "../img/user2.jpg", "난 나!"));
            this.mFriendItems.Add(new FriendItem("Group G"));
            this.mFriendItems.Add(new FriendItem("한도윤", "../img/user1.jpg", "졸 려~~~~~~"));
            this.mFriendItems.Add(new FriendItem("서예린", "../img/user2.jpg", "난 나!"));
            this.mFriendItems.Add(new FriendItem("문태호", "../img/user1.jpg", "졸 려~~~~~~"));
            this.mFriendItems.Add(new FriendItem("윤가람", "../img/user2.jpg", "난 나!"));
            this.mFriendItems.Add(new FriendItem("Group H"));
            this.mFriendItems.Add(new FriendItem("한도윤", "../img/user1.jpg", "졸 려~~~~~~"));
            this.mFriendItems.Add(new FriendItem("서예린", "../img/user2.jpg", "난 나!"));
            this.mFriendItems.Add(new FriendItem("문태호", "../img/user1.jpg", "졸 려~~~~~~"));
            this.mFriendItems.Add(new FriendItem("윤가람", "../img/user2.jpg", "난 나!"));
            this.mFriendItems.Add(new FriendItem("Group I"));
            this.mFriendItems.Add(new FriendItem("한도윤", "../img/user1.jpg", "졸 려~~~~~~"));
            this.mFriendItems.Add(new FriendItem("서예린", "../img/user2.jpg", "난 나!"));
            this.mFriendItems.Add(new FriendItem("문태호", "../img/user1.jpg", "졸 려~~~~~~"));
            this.mFriendItems.Add(new FriendItem("윤가람", "../img/user2.jpg", "난 나!"));
            this.mFriendItems.Add(new FriendItem("Group J"));
            this.mFriendItems.Add(new FriendItem("한도윤", "../img/user1.jpg", "졸 려~~~~~~"));
            this.mFriendItems.Add(new FriendItem("서예린", "../img/user2.jpg", "난 나!"));
            this.mFriendItems.Add(new FriendItem("문태호", "../img/user1.jpg", "졸 려~~~~~~"));
            this.mFriendItems.Add(new FriendItem("윤가람", "../img/user2.jpg", "난 나!"));
            // The provider is handed over only after it is completely filled.
            this.mRepeat.DataProvider(this.mFriendItems);
        }

        /// <summary>
        /// Click handler for a picture; e.Target() must be an XFormsControl, since the fade acts on
        /// it.
        /// </summary>
        public void UserPicture_OnClick(MEvent e)
        {
            MEffect effect = new MEffect();
            effect.AddAlphaEffect(e.Target(), 0, 0xff);
            // Player counts 1000 as frames, so alpha rises 0.255 per frame and OnEnd sets exactly
            // 0xff. With a null listener, no one is notified when the fade starts or ends.
            effect.Play(1000f, null);
        }
    }
}
