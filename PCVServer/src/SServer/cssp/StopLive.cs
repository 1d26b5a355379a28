/*
 * Ends a streaming session: removes it from the session, stops the encoder, deletes its segments,
 * folder and batch file, then replies 200 with no body.
 */
namespace SServer.cssp
{
    public class StopLive : _Base
    {
        public override bool UseThread() {
            return false;
        }

        public override void PageLoad()
        {
            var ms = (HttpStreaming)Session["HttpStreaming"];
            if (ms != null)
            {
                // Cleared before cleanup so later requests in this session no longer find the
                // stream being torn down.
                Session["HttpStreaming"] = null;
                    ms.Quit();
                    ms.DeleteTS_DirBat();
            }
            Response.AddHeader("HTTP/1.1 200 OK");
            Response.WriteHeader();
            Response.Close();
        }
    }
}
