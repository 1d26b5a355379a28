/*
 * Serves the requested page path as a mapped local file on its own thread.
 */
using SServer;

namespace SServer.cssp
{
    public class Default : _Base
    {
		public override bool UseThread() {
			return true;
		}

		public override void PageLoad() {
			string f = Request.Page;
			f = Server.MapPath(f);

			Response.WriteFile(f, false);
			Response.Close();
		}
    }
}
