/*
 * Code behind the main screen (form/Main.jalsafen): the tabs load their screens into "Page"; the
 * theme buttons open the theme import and the theme maker windows.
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

        public void THEME_IMPORT_BTN_OnClick(MEvent e)
        {
            BrileRex.MainForm main = BrileRex.MainForm.Log.m_main;
            main.mImportThemeForm = new BrileRex.ImportThemeForm();
            main.mImportThemeForm.Show();
        }

        public void THEME_PROJECT_BTN_OnClick(MEvent e)
        {
            BrileRex.MainForm main = BrileRex.MainForm.Log.m_main;
            main.mProjectThemeForm = new BrileRex.ProjectThemeForm();
            main.mProjectThemeForm.Show();
        }

        private void LoadPage(MEvent e, string path)
        {
            XFormsWindow page = (XFormsWindow)e.Target().Window().All("Page");
            page.Load(path);
            page.Redraw();
        }
    }
}
