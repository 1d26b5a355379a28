/*
 * A base node for a tree of form-markup elements: each holds an id, a parent link, its position
 * among siblings, and valid and loaded flags. Subclasses supply the child list through ChildList,
 * which returns null here, so on this class every child operation returns null, zero or nothing.
 * Append, insert, replace and remove keep a child's parent link in step with list membership and
 * mark sibling positions stale, and Index renumbers the children from the parent's list when it is
 * asked. PrepareLoad runs the create, initialize and load hooks in that order, Destroy tears an
 * element down along with its children, and SetAttribute sends id and style through an overridable
 * handler.
 */
namespace JalvoVan.Framework
{
    using System;

    /// <summary>
    /// XFormsELement
    /// </summary>
    public class XFormsElement
    {
        /// <summary>
        /// Position in the parent's child list; -1 until assigned, and possibly stale after an
        /// insert or removal until the parent renumbers.
        /// </summary>
        protected int mIndex = -1;
        protected string mId = "";
        protected XFormsElement mParent;

        /// <summary>
        /// True when children may hold stale mIndex values; it starts true, so the first Index call
        /// renumbers.
        /// </summary>
        protected bool mInvalidChildList = true;

        /// <summary>
        /// Cleared by Destroy; mLoaded is set by the base OnLoad.
        /// </summary>
        protected bool mValid = true;
        protected bool mLoaded;

        /// <summary>
        /// Constructor
        /// </summary>
        public XFormsElement()
        {
        }

        /// <summary>
        /// Prepare to load
        /// </summary>
        public void PrepareLoad()
        {
            // --------------------------------
            OnCreate();

            // --------------------------------
            OnInitialize();

            // --------------------------------
            OnLoad();
        }

        /// <summary>
        /// Set Text
        /// </summary>
        /// <param name="nodeName"></param>
        /// <param name="value"></param>
        public virtual void Text(string nodeName, string value)
        {
        }

        /// <summary>
        /// Destroy
        /// </summary>
        public void Destroy()
        {
            // OnDestroy runs while the id is still set; children are then destroyed depth first
            // and the list cleared, but this element stays in its own parent's list.
            OnDestroy();

            ValidElement(false);
            Id("");

            RemoveAllChild(true);
        }

        /// <summary>
        /// Get Index
        /// </summary>
        /// <returns></returns>
        protected int Index()
        {
            // An element with no parent reports -1 whatever mIndex holds; otherwise the parent
            // renumbers its children before mIndex is read.
            if (Parent() == null)
                return -1;
            Parent().ValidateChildList();
            return mIndex;
        }

        /// <summary>
        /// Set Index
        /// </summary>
        /// <param name="index"></param>
        private void Index(int index)
        {
            mIndex = index;
        }


        // ------------------------------------------------------------
        // マップ
        // ------------------------------------------------------------

        /// <summary>
        /// Get Id
        /// </summary>
        /// <returns></returns>
        public string Id()
        {
            return mId;
        }

        /// <summary>
        /// Set Id
        /// </summary>
        /// <param name="value"></param>
        public virtual void Id(string value)
        {
            mId = value;
        }

        /// <summary>
        /// Get Parent
        /// </summary>
        /// <returns></returns>
        public XFormsElement Parent()
        {
            return mParent;
        }

        /// <summary>
        /// Set Parent
        /// </summary>
        /// <param name="parent"></param>
        public void Parent(XFormsElement parent)
        {
            mParent = parent;
        }

        /// <summary>
        /// ChildList
        /// </summary>
        /// <param name="alloc"></param>
        /// <returns></returns>
        public virtual ArrayList<XFormsElement> ChildList(bool alloc)
        {
            // Subclasses that hold children override this; alloc true asks for the list to be
            // created when absent, false asks only for an existing one.
            return null;
        }

        /// <summary>
        /// Invalidate ChildList
        /// </summary>
        protected void InvalidateChildList()
        {
            mInvalidChildList = true;
        }

        /// <summary>
        /// Validate ChildList
        /// </summary>
        protected void ValidateChildList()
        {
            if (!mInvalidChildList)
                return;

            // Sets each child's mIndex to its list position; for example, inserting c at 0 into
            // [a, b] gives [c, a, b], and a and b move from 0 and 1 to 1 and 2.
            ArrayList<XFormsElement> list = ChildList(false);
            if (list == null)
                return;

            int size = list.size();
            for (int i = 0; i < size; i++)
            {
                XFormsElement child = list[i];
                child.Index(i);
            }
            mInvalidChildList = true;
        }

        /// <summary>
        /// Get Child At
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public XFormsElement ChildAt(int index)
        {
            ArrayList<XFormsElement> childList = ChildList(false);
            if (childList == null)
                return null;
            // The index is not range-checked here.
            return childList[index];
        }

        /// <summary>
        /// Get child count
        /// </summary>
        /// <returns></returns>
        public int ChildCount()
        {
            ArrayList<XFormsElement> childList = ChildList(false);
            if (childList == null)
                return 0;
            return childList.size();
        }

        /// <summary>
        /// Append Child
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        public XFormsElement AppendChild(XFormsElement child)
        {
            // A child already attached to any parent is refused with null; detach it first with
            // RemoveChild.
            if (child.Parent() != null)
                return null;

            ArrayList<XFormsElement> list = ChildList(true);
            if (list == null)
                return null;

            list.add(child);
            // An appended child is always last, so its index is known without renumbering.
            int index = list.size() - 1;

            child.Parent(this);
            child.Index(index);
            InvalidateChildList();

            return child;
        }

        /// <summary>
        /// Insert Child
        /// </summary>
        /// <param name="child"></param>
        /// <param name="refChild"></param>
        /// <returns></returns>
        public XFormsElement InsertChild(XFormsElement child, XFormsElement refChild)
        {
            // refChild must be a child of this element; its freshly renumbered index becomes the
            // position passed to InsertChildAt.
            if (refChild.Parent() != this)
                return null;

            int index = refChild.Index();
            return InsertChildAt(index, child);
        }

        /// <summary>
        /// Insert Child At
        /// </summary>
        /// <param name="index"></param>
        /// <param name="child"></param>
        /// <returns></returns>
        public XFormsElement InsertChildAt(int index, XFormsElement child)
        {
            if (child.Parent() != null)
                return null;

            ArrayList<XFormsElement> list = ChildList(true);
            if (list == null)
                return null;

            // The new child's mIndex is not set here; it is refreshed when Index is next called
            // through this parent.
            list.add(index, child);
            child.Parent(this);
            InvalidateChildList();
            return child;
        }

        /// <summary>
        /// Replace Child
        /// </summary>
        /// <param name="child"></param>
        /// <param name="refChild"></param>
        /// <returns></returns>
        public XFormsElement ReplaceChild(XFormsElement child, XFormsElement refChild)
        {
            // Both checks must pass: child is unattached and refChild belongs to this element.
            if (child.Parent() != null)
                return null;

            if (refChild.Parent() != this)
                return null;

            ArrayList<XFormsElement> list = ChildList(false);
            if (list == null)
                return null;

            int index = refChild.Index();
            // refChild is detached but keeps its old mIndex; child takes the same slot.
            refChild.Parent(null);

            child.Parent(this);
            list.set(index, child);
            InvalidateChildList();
            return child;
        }

        /// <summary>
        /// Remove Child
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        public XFormsElement RemoveChild(XFormsElement child)
        {
            if (child.Parent() != this)
                return null;
            // child.Index renumbers through this element, so the removed position matches the
            // current list.
            return RemoveChildAt(child.Index());
        }

        /// <summary>
        /// Remove Child At
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public XFormsElement RemoveChildAt(int index)
        {
            ArrayList<XFormsElement> list = ChildList(false);
            if (list == null)
                return null;

            XFormsElement child = list.get(index);
            // The child at index must still name this element as parent; otherwise nothing is
            // removed.
            if (child.Parent() != this)
                return null;

            list.remove(index);

            child.Parent(null);
            InvalidateChildList();

            return child;
        }

        /// <summary>
        /// Remove All Child
        /// </summary>
        public void RemoveAllChild(bool destroyAll)
        {
            ArrayList<XFormsElement> list = ChildList(false);
            if (list == null)
                return;

            int size = list.size();
            // With destroyAll, children are destroyed from last to first before clearing and keep
            // their parent link, which input still arriving for them follows to their window;
            // without it, they are detached as RemoveChild does, so they can be appended again.
            if (destroyAll)
            {
                for (int i = size - 1; i >= 0; i--)
                {
                    XFormsElement child = list.get(i);
                    child.Destroy();
                }
            }
            else
            {
                for (int i = 0; i < size; i++)
                    list.get(i).Parent(null);
            }
            list.clear();

            InvalidateChildList();
        }

        /// <summary>
        /// indication whether the specified element is a descendant of the element on which it is invoked.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public bool IsDescendants(XFormsElement element)
        {
            if (element == null)
                return false;

            // Walks up the parent chain from element; returns true on reaching this element, so an
            // element counts as its own descendant.
            XFormsElement child = element;
            while (child != null)
            {
                if (child == this)
                    return true;

                child = child.Parent();
            }
            return false;
        }


        // ------------------------------------------------------------
        // virtual
        // ------------------------------------------------------------

        /// <summary>
        /// OnCreate
        /// </summary>
        public virtual void OnCreate()
        {
        }

        /// <summary>
        /// OnInitialize
        /// </summary>
        public virtual void OnInitialize()
        {
        }

        /// <summary>
        /// OnLoad
        /// </summary>
        public virtual void OnLoad()
        {
            // An override that does not call the base leaves mLoaded false.
            mLoaded = true;
        }

        /// <summary>
        /// OnDestroy
        /// </summary>
        protected virtual void OnDestroy()
        {
        }


        // ------------------------------------------------------------
        // Attribute
        // ------------------------------------------------------------

        /// <summary>
        /// Set an attribute.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetAttribute(String name, String value)
        {
            // The handler's result, true when the name was recognized, is discarded here.
            OnSetAttribute(name, value);
        }

        /// <summary>
        /// OnSetAttribute
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected virtual bool OnSetAttribute(String name, String value)
        {
            // Names are matched case-sensitively.
            if (name.Equals("id"))
            {
                Id(value);
            }
            else if (name.Equals("style"))
            {
                // Style is split on ';' into declarations, and each of them on ':' into a name and
                // a value. The trimmed name and the untrimmed value go back through
                // OnSetAttribute, so overrides see style properties as plain attributes. For
                // example, "color: red;width:10" gives ("color", " red") and ("width", "10"). A
                // part with no colon or several colons is skipped.
                string[] list = value.Split( new char[]{';'});
                foreach( string s in list){
                    string[] s2 = s.Split( new char[]{':'});
                    if(s2.Length==2){
                        OnSetAttribute(s2[0].Trim(),s2[1]);
                    }
                }
            }
            else
            {
                // Unrecognized names return false, so overrides can tell whether the base handled
                // them.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Set element valid flag.
        /// </summary>
        /// <param name="value"></param>
        public virtual void ValidElement(bool value)
        {
            // Virtual so subclasses can react; Destroy calls it with false.
            mValid = value;
        }

        /// <summary>
        /// Get element valid flag
        /// </summary>
        /// <returns></returns>
        public bool ValidElement()
        {
            return mValid;
        }

    }
}
