/*
 * Switches of the friend tab. __TEST_MODE__ makes MainForm show the friend list at start without
 * asking the talk service for the chat rooms.
 */
namespace JalvoVan.IxneLio
{
    public class Tab1
    {
        public static bool __TEST_MODE__ = false;
    }
}
