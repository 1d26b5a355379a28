/*
 * Command handler that runs without a thread and writes no response.
 */
using System.Web;

namespace SServer.cssp
{
    public class CmdCam : _Base
    {
        public override bool UseThread() {
            return false;
        }

        public override void PageLoad()
        {
        }
    }
}
