/*
 * An event sent through a window to its code-behind. The ON_ constants are the method-name
 * suffixes of the handlers: a control with id "ok" raising ON_CLICK calls "ok_OnClick".
 */
namespace JalvoVan.Framework
{
	public class MEvent
	{
		public static string	ON_LOAD				= "OnLoad";
		public static string	ON_RELOAD			= "OnReload";
		public static string	ON_CLOSE			= "OnClose";
		public static string	ON_WINDOW_RESIZE	= "OnWindowResize";
		public static string	ON_CLICK			= "OnClick";
		public static string	ON_DBLCLICK			= "OnDblClick";
		public static string	ON_CLICK_RIGHT		= "OnClickRight";
		public static string	ON_ITEM_CLICK		= "OnItemClick";
		public static string	ON_ITEM_DBLCLICK	= "OnItemDblClick";
		public static string	ON_ITEM_CLICK_RIGHT	= "OnItemClickRight";
		public static string	ON_SELECT			= "OnSelect";
		public static string	ON_FOCUS			= "OnFocus";
		public static string	ON_BLUR				= "OnBlur";
		public static string	ON_KEYDOWN			= "OnKeyDown";
		public static string	ON_KEYPRESS			= "OnKeyPress";
		public static string	ON_VALUECHANGED		= "OnValueChanged";
		public static string	ON_DRAGDROP			= "OnDragDrop";

		private string			mName;
		private XFormsControl	mTarget;
		private object			mParameter;
		private bool			mPreventDefault;

		public MEvent(string name, XFormsControl target, object parameter)
		{
			mName = name;
			mTarget = target;
			mParameter = parameter;
		}

		public string			Name()		{ return mName; }
		public XFormsControl	Target()	{ return mTarget; }
		public object			Parameter()	{ return mParameter; }

		/// <summary>
		/// A handler sets it to keep the control from doing its default work, such as taking a
		/// key.
		/// </summary>
		public bool				PreventDefault()			{ return mPreventDefault; }
		public void				PreventDefault(bool value)	{ mPreventDefault = value; }
	}
}
