/*
 * The emoticon window that sits beside the main window; MainForm keeps it next to itself through
 * SetXY and closes it with the main window.
 */
using System.Windows.Forms;

namespace BrileRex
{
    public class EmotForm : Form
    {
        /// <summary>
        /// Places the window to the left of the given point, as the photo viewer is placed.
        /// </summary>
        public void SetXY(int left, int top)
        {
            this.Top = top;
            this.Left = left - this.Width - 12;
        }
    }
}
