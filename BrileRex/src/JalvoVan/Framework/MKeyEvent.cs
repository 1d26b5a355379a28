/*
 * Stores one keystroke's key code with whether Control and Alt were held, set once in the
 * constructor and only read afterwards.
 */
namespace JalvoVan.Framework {
    public class MKeyEvent {
		private int mKeyCode;
		private bool mControl;
		private bool mAlt;

		public MKeyEvent(int keyCode, bool control, bool alt) {
			mKeyCode = keyCode;
			mControl = control;
			mAlt = alt;
        }

		public int KeyCode() {
			return mKeyCode;
        }

		public bool Control() {
			return mControl;
        }

		public bool Alt() {
			return mAlt;
        }
    }
}
