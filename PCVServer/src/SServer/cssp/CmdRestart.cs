/*
 * Command handler with no thread and an empty page body, producing no output.
 */
using System.Web;


namespace SServer.cssp
{
    public class CmdRestart : _Base
    {
        public override bool UseThread() {
            return false;
        }

        public override void PageLoad()
        {
        }
    }
}
