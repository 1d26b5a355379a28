/*
 * Code behind the main screen (form/Main.jalsafen): the tabs load their screens into "Page".
 */
using JalvoVan.Framework;

namespace JalvoVan.IxneLio
{
    public class Main
    {
        public void Tab1_OnClick(MEvent e)
        {
            LoadPage(e, "form/Tab1.jalsafen");
        }

        public void Tab2_OnClick(MEvent e)
        {
            LoadPage(e, "form/Tab2.jalsafen");
        }

        private void LoadPage(MEvent e, string path)
        {
            XFormsWindow page = (XFormsWindow)e.Target().Window().All("Page");
            page.Load(path);
            page.Redraw();
        }
    }
}
