using System;
using System.Globalization;
using System.Text;

namespace Http
{
    public class HttpResponse
    {
        private string resStatus;
        private string resDate;
        private string resHeader;
        private string resContent;
        
        public HttpResponse()
        {
            resStatus = "200 OK";
            resContent = "";
        }

        public void Status( string statusMessage )
        {
            resStatus = statusMessage == "200" ? "200 OK" : statusMessage;
        }

        public void Append( string txt )
        {
            resContent += txt;
        }
        
        public byte[] Serialize()
        {
            //--------- HttpDataFormat -----------
            //@status
            //@header
            //@contents
            //---------------------------------------
            resDate = DateTime.Now.ToUniversalTime().ToString( "ddd, d MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture ) + " GMT";
            
            resHeader = "Date: " + resDate + "\r\n"
                      + "Server: jalvoVan Web Server/0.34 (Win32)\r\n"
                      + "ETag: \" \"\r\n"
                      + "Accept-Ranges: bytes\r\n"
                      + "Content-Length: " + Encoding.UTF8.GetByteCount( resContent ) + "\r\n"
                      + "Connection:keep-alive\r\n"
                      + "Content-Type: text/html; charset=UTF-8\r\n";
            
            return Encoding.UTF8.GetBytes( "HTTP/1.1 " + resStatus + "\r\n" + resHeader + "\r\n" + resContent );
        }
    }
}
