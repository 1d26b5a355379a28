/*
 * A scrolling list whose rows are built from the <item> templates written inside the <repeat> in
 * the markup. When the markup is loaded, the templates are taken out of the list, and their markup
 * is kept. Each data item of the MDataProvider then gets its own row, built from the template that
 * MData.Item() names, bound by MData.Bind and stacked below the previous row by its height.
 * A press on a row sets the click index, its release selects the row and sends "OnSelect", and
 * the controls of a row send the item click events with that index. The repeat follows its
 * provider as a consumer: whole changes rebuild the rows, refreshes bind them again. After every
 * layout pass the rows are bound and stacked again, since layout resets sizes that Bind computed.
 */
using System;
using System.Xml;

namespace JalvoVan.Framework
{
	public class XFormsRepeat : XFormsGroup, IDataConsumer
	{
		/// <summary>
		/// One row: a group that keeps the ids and refs of its own controls, so every row can be
		/// filled on its own.
		/// </summary>
		public class Item : XFormsGroup
		{
			private HashMap<string, XFormsControl>	mIds = new HashMap<string, XFormsControl>();
			private HashMap<string, XFormsControl>	mRefs = new HashMap<string, XFormsControl>();

			public Item()
			{
				Style().BackgroundColor = 0;
			}

			public void				SetId(string id, XFormsControl control)		{ mIds.put(id, control); }
			public void				SetRef(string r, XFormsControl control)		{ mRefs.put(r, control); }
			public XFormsControl	ById(string id)								{ return mIds.get(id); }

			// A press on the row itself, outside its controls, counts as a press on the row.
			public override void	OnClick()
			{
				XFormsRepeat	repeat = Parent() as XFormsRepeat;
				if (repeat == null)	{ base.OnClick(); return; }
				repeat.PostDispatchEvent(MEvent.ON_ITEM_CLICK, repeat.ClickIndex());
			}

			public override void	OnDblClick()
			{
				XFormsRepeat	repeat = Parent() as XFormsRepeat;
				if (repeat == null)	{ base.OnDblClick(); return; }
				repeat.PostDispatchEvent(MEvent.ON_ITEM_DBLCLICK, repeat.ClickIndex());
			}

			public override void	OnClickRight()
			{
				XFormsRepeat	repeat = Parent() as XFormsRepeat;
				if (repeat == null)	{ base.OnClickRight(); return; }
				repeat.PostDispatchEvent(MEvent.ON_ITEM_CLICK_RIGHT, repeat.ClickIndex());
			}
		}

		private HashMap<string, XmlElement>		mTemplates = new HashMap<string, XmlElement>();
		private MDataProvider<object>			mProvider;
		private int		mSelectedIndex = -1;
		private int		mClickIndex = -1;

		public XFormsRepeat()
		{
			mScroll = SCROLL_VERT;
		}

		public int		SelectedIndex()		{ return mSelectedIndex; }
		public int		ClickIndex()		{ return mClickIndex; }

		/// <summary>
		/// Selects a row and binds the old and the new selected row again.
		/// </summary>
		public void		SelectedIndex(int index)
		{
			int		old = mSelectedIndex;
			mSelectedIndex = index;
			if (old != index)	BindRow(old, false);
			BindRow(index, false);
			Redraw();
		}

		public void		DataProvider(MDataProvider<object> provider)
		{
			if (mProvider != null)	mProvider.RemoveConsumer(this);
			mProvider = provider;
			if (mProvider != null)	mProvider.AddConsumer(this);

			mSelectedIndex = -1;
			mClickIndex = -1;
			ScrollY(0);
			BuildRows();
			Redraw();
		}

		public void		DataChanged(int flag, int index)
		{
			if (flag == MDataProvider<object>.DATA_REFRESH) {
				if (index == -1)	Refresh();
				else				BindRow(index, true);
			} else {
				if (mSelectedIndex >= RowCount())	mSelectedIndex = -1;
				BuildRows();
			}
			Redraw();
		}

		/// <summary>
		/// Binds every row again with its values, for example after its pictures were downloaded.
		/// </summary>
		public void		Refresh()
		{
			for (int i = 0; i < ChildCount(); i++)	BindRow(i, true);
			StackRows();
		}

		private int		RowCount()
		{
			return mProvider == null ? 0 : mProvider.VisibleArray().size();
		}

		//----------------------------------------------------------------------------
		// templates and rows
		public override void	OnLoad()
		{
			base.OnLoad();
			ReadTemplates();
			RemoveAllChild(true);
		}

		/// <summary>
		/// Reads this repeat's <item> elements from the window's markup file, found by the
		/// repeat's id, or the first repeat of the file when it has none.
		/// </summary>
		private void	ReadTemplates()
		{
			try {
				XmlDocument		doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(Window().Src());

				XmlElement		found = null;
				foreach (XmlNode node in doc.GetElementsByTagName("*")) {
					XmlElement	e = node as XmlElement;
					if (e == null || e.Name != "repeat")	continue;
					if (e.GetAttribute("id") == Id()) {
						found = e;
						break;
					}
					if (found == null && Id().Length == 0)	found = e;
				}
				if (found == null)	return;

				foreach (XmlNode node in found.ChildNodes) {
					XmlElement	e = node as XmlElement;
					if (e != null && e.Name == "item")	mTemplates.put(e.GetAttribute("id"), e);
				}
			} catch (Exception e) {
				MUtils.WriteLog("XFormsRepeat::ReadTemplates", e);
			}
		}

		private void	BuildRows()
		{
			XFormsAppWindow		app = AppWindow();
			if (app != null)	app.LockDraw(true);
			try {
				RemoveAllChild(true);
				ArrayList<object>	list = mProvider == null ? null : mProvider.VisibleArray();
				int		count = list == null ? 0 : list.size();
				for (int i = 0; i < count; i++) {
					MData		data = (MData)list.get(i);
					XmlElement	template = mTemplates.get(data.Item());
					if (template == null || Build(template, this) == null) {
						// A row without a template keeps its place as an empty row.
						AppendChild(new Item());
					}
					BindRow(i, true);
				}
				StackRows();
				// New rows get the window's layout scaling, which binds and stacks them again.
				if (app != null)	app.RecalcLayoutAll();
			} finally {
				if (app != null)	app.LockDraw(false);
			}
		}

		/// <summary>
		/// Creates the element and its children as the markup parser does: create, attributes,
		/// initialize, children and text, then load. An element the factory doesn't know is skipped
		/// and its children go to the nearest created parent.
		/// </summary>
		private XFormsElement	Build(XmlElement node, XFormsElement parent)
		{
			string	fullName = node.Name;
			string	type = node.GetAttribute("type");
			if (type.Length > 0)	fullName = fullName + ":" + type;

			XFormsElement	element = null;
			if (!(fullName == "caption" && parent is XFormsButton)) {
				element = (XFormsElement)MClassFactory.CreateInstance("xforms." + fullName);
			}
			if (element != null && parent.AppendChild(element) == null)	element = null;

			if (element != null) {
				element.OnCreate();
				foreach (XmlAttribute attr in node.Attributes)	element.SetAttribute(attr.Name, attr.Value);
				element.OnInitialize();
			}

			XFormsElement	current = element != null ? element : parent;
			foreach (XmlNode child in node.ChildNodes) {
				if (child is XmlElement) {
					Build((XmlElement)child, current);
				} else if (child.NodeType == XmlNodeType.CDATA) {
					current.Text(node.Name, child.Value);
				} else if (child.NodeType == XmlNodeType.Text && child.Value.Trim().Length > 0) {
					current.Text(node.Name, child.Value.Trim());
				}
			}

			if (element != null)	element.OnLoad();
			return element;
		}

		private void	BindRow(int index, bool clean)
		{
			if (index < 0 || index >= ChildCount() || index >= RowCount())	return;

			Item	item = (Item)ChildAt(index);
			MData	data = (MData)mProvider.VisibleArray().get(index);
			int		height = data.Bind(item, index, clean, index == mSelectedIndex);
			if (height >= 0)	item.Style().Height = height;
			Changed(item);
		}

		private static void		Changed(XFormsControl control)
		{
			control.UIChanged();
			ArrayList<XFormsElement>	list = control.ChildList(false);
			if (list == null)	return;
			for (int i = 0; i < list.size(); i++)	Changed((XFormsControl)list.get(i));
		}

		/// <summary>
		/// Puts each row below the one before it, as wide as the list.
		/// </summary>
		private void	StackRows()
		{
			int		width = ContentRect().width();
			int		top = 0;
			for (int i = 0; i < ChildCount(); i++) {
				XFormsControl	row = (XFormsControl)ChildAt(i);
				row.Style().Left = 0;
				row.Style().Top = top;
				row.Style().Width = width;
				top += row.Style().Height;
			}
			UIChanged();
		}

		public override void	OnLayouted(bool deep)
		{
			base.OnLayouted(deep);
			for (int i = 0; i < ChildCount(); i++)	BindRow(i, true);
			StackRows();
		}

		//----------------------------------------------------------------------------
		// touch
		private int		RowIndexOf(XFormsControl target)
		{
			XFormsElement	e = target;
			while (e != null && e.Parent() != this)	e = e.Parent();
			if (e == null)	return -1;

			ArrayList<XFormsElement>	list = ChildList(false);
			return list == null ? -1 : list.IndexOf(e);
		}

		public override void	OnTouchDown(XFormsControl target, int x, int y)
		{
			mClickIndex = RowIndexOf(target);
			base.OnTouchDown(target, x, y);
		}

		public override void	OnTouchDownRight(XFormsControl target, int x, int y)
		{
			mClickIndex = RowIndexOf(target);
			base.OnTouchDownRight(target, x, y);
		}

		public override void	OnTouchUp(XFormsControl target, int x, int y)
		{
			bool	scrolled = IsScrolling();
			base.OnTouchUp(target, x, y);
			if (scrolled || mClickIndex == -1)	return;

			SelectedIndex(mClickIndex);
			PostDispatchEvent(MEvent.ON_SELECT, mClickIndex);
		}
	}
}
