/*
 * Wraps an already encoded JSON string so that it is written verbatim, without parsing or
 * escaping.
 */
using System.IO;

namespace JalvoVan.Framework
{
    public class JSONGenericObject : IJSONEncoder
    {
        protected string json;
     
        public JSONGenericObject(string json)
        {
            this.json = json;
        }

        public void WriteJSON(StringWriter writer)
        {
            writer.Write(this.json);
        }

    }
}
