/*
 * What the server keeps for one client (one address): the server's page environment and the values
 * the pages store between requests (SServer's pages keep their HttpStreaming here).
 */
using System.Collections;

namespace Http
{
    public class HttpSession
    {
        public cssp.Server server;
        private Hashtable values = new Hashtable();

        public HttpSession( cssp.Server server )
        {
            this.server = server;
        }

        public object this[string key]
        {
            get { lock( values ) return values[key]; }
            set { lock( values ) values[key] = value; }
        }
    }
}
