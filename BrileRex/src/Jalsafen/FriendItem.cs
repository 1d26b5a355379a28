/*
 * Describes one row of the friend list and binds it into a repeat item. A row is either a group
 * header or a friend with name, picture and status, and each kind names its own row template.
 */
namespace Jalsafen
{
    using JalvoVan.Framework;

    public class FriendItem : MData
    {
        private string GROUP;
        private string NAME;
        private string PICTURE;
        private string STATUS;

        public FriendItem(string name, string picture, string status)
        {
            this.NAME = name;
            this.PICTURE = picture;
            this.STATUS = status;
        }

        public FriendItem(string group)
        {
            this.GROUP = group;
        }

        /// <summary>
        /// Values go into the template's named controls only when clean is true. The background of
        /// friend rows is set on every call: one color when selected, otherwise alternating by the
        /// parity of index. Header rows get no background change.
        /// </summary>
        public override int Bind(XFormsRepeat.Item item, int index, bool clean, bool selected)
        {
            if (clean)
            {
                if (this.GROUP == null)
                {
                    item.ById("FriendName").Value(this.NAME);
                    item.ById("FriendPicture").Value(this.PICTURE);
                    item.ById("FriendStatus").Value(this.STATUS);
                }
                else
                {
                    item.ById("FriendGroup").Value(this.GROUP);
                }
            }
            if (this.GROUP == null)
            {
                if (selected)
                {
                    item.ById("ItemBg").Style().BackgroundColor = 0x660000FF;
                }
                else if ((index % 2) == 0)
                {
                    item.ById("ItemBg").Style().BackgroundColor = 0xFFFFEEEE;
                }
                else
                {
                    item.ById("ItemBg").Style().BackgroundColor = 0xFFEEEEFF;
                }
            }
            return -1;
        }

        /// <summary>
        /// A non-null group marks a header, so the one-argument constructor always yields the group
        /// template.
        /// </summary>
        public override string Item()
        {
            if (this.GROUP != null)
            {
                return "FriendItemGroup";
            }
            return "FriendItemDefault";
        }
    }
}
