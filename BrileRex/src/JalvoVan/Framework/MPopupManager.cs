/*
 * Keeps the popup window shown over an application window, if any. While one is open the
 * application window sends its mouse input only to the popup.
 */
namespace JalvoVan.Framework
{
	public class MPopupManager
	{
		private XFormsAppWindow	mAppWindow;
		private XFormsWindow	mPopup;

		public MPopupManager(XFormsAppWindow appWindow)
		{
			mAppWindow = appWindow;
		}

		public XFormsWindow	Popup()
		{
			return mPopup;
		}

		public void	Close()
		{
			mPopup = null;
			mAppWindow.Redraw();
		}
	}
}
