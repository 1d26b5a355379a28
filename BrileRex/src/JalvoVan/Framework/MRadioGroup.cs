/*
 * Keeps radio controls that share a group name on one window and enforces single selection among
 * them. XFormsWindow.RadioGroup creates one group per name on first request. Controls join by
 * being added to Items, and selecting one deselects the rest.
 */
namespace JalvoVan.Framework
{
    public class MRadioGroup
    {
        public interface IRadio
        {
            bool Selected();
            void Selected(bool value);
        }

        private string mName;
        private ArrayList<IRadio> mRadios;
        private XFormsWindow mWindow;

        public MRadioGroup(XFormsWindow window, string name)
        {
            mWindow = window;
            mName = name;
            mRadios = new ArrayList<IRadio>();
        }
        public string Name()
        {
            return mName;
        }
        public ArrayList<IRadio> Items()
        {
            return mRadios;
        }
        /// <summary>
        /// Compares by reference: the given control is selected and every other member deselected,
        /// and only members whose state changes are updated. A control outside the group deselects
        /// all of them. The window is always redrawn.
        /// </summary>
        public void Select(XFormsControl radio)
        {
            int len = mRadios.size();
            for (int i = 0; i < len; i++)
            {
                IRadio child = mRadios.get(i);
                bool oldVal = child.Selected();
                bool newVal = (child == radio);
                if (oldVal != newVal)
                {
                    child.Selected(newVal);
                }
            }
            mWindow.Redraw();
        }
        /// <summary>
        /// Returns the first selected member in list order, or null when none is selected.
        /// </summary>
        public XFormsControl Select()
        {
            int len = mRadios.size();
            for (int i = 0; i < len; i++)
            {
                IRadio child = mRadios.get(i);
                if (child.Selected())
                {
                    return (XFormsControl)child;
                }
            }
            return null;
        }
    }
}
