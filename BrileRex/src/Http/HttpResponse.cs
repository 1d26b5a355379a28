/*
 * Builds the HTTP answer for one connection in one of two ways. In the buffered way, Status and
 * Append set the text and End serializes it with fixed headers. In the direct way, the page writes
 * header lines and body straight to the stream through AddHeader, WriteHeader, Write and
 * WriteFile. headerSent records that the direct way was taken, so End skips the buffered answer.
 * After Close, closed turns every later write into a no-op.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Http
{
    public class HttpResponse
    {
        private string resStatus;
        private string resDate;
        private string resHeader;
        private string resContent;

        // 페이지가 직접 쓰는 연결 (WriteFile, WriteHeader, Write, Close)
        private Stream resStream;
        private StringBuilder resLines = new StringBuilder();
        private bool headerSent;
        private bool closed;
        
        public HttpResponse()
        {
            resStatus = "200 OK";
            resContent = "";
        }

        public HttpResponse( Stream stream ) : this()
        {
            resStream = stream;
        }

        public void Status( string statusMessage )
        {
            // Only the bare "200" gets its reason phrase added. Other values, such as "404 Not
            // Found", are sent as given.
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
            resDate = DateTime.Now.ToUniversalTime().ToString( "ddd, dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture ) + " GMT";
            
            // Content-Length counts UTF-8 bytes rather than characters, matching the encoding of
            // the body below. For example, "é" counts as 2.
            resHeader = "Date: " + resDate + "\r\n"
                      + "Server: jalvoVan Web Server/0.34 (Win32)\r\n"
                      + "ETag: \" \"\r\n"
                      + "Accept-Ranges: bytes\r\n"
                      + "Content-Length: " + Encoding.UTF8.GetByteCount( resContent ) + "\r\n"
                      + "Connection:keep-alive\r\n"
                      + "Content-Type: text/html; charset=UTF-8\r\n";
            
            return Encoding.UTF8.GetBytes( "HTTP/1.1 " + resStatus + "\r\n" + resHeader + "\r\n" + resContent );
        }
    
        /// <summary>
        /// One line of the header that the page writes itself, the status line first; an empty
        /// line ends the header.
        /// </summary>
        public void AddHeader( string line )
        {
            resLines.Append( line ).Append( "\r\n" );
        }

        public void WriteHeader()
        {
            string header = resLines.ToString();
            // The blank line is added only if it is missing. WriteFile's AddHeader("") already
            // ends the text with "\r\n\r\n", so no second blank line is added.
            if( !header.EndsWith( "\r\n\r\n" ) ) header += "\r\n";
            // Clears the buffered lines so a later WriteHeader does not send them again.
            resLines.Length = 0;
            headerSent = true;
            WriteBytes( Encoding.UTF8.GetBytes( header ) );
        }

        public void Write( string txt )
        {
            WriteBytes( Encoding.UTF8.GetBytes( txt ) );
        }

        /// <summary>
        /// Sends a file with its own header; a file that can't be read sends nothing.
        /// </summary>
        public void WriteFile( string path, bool readIntoMemory )
        {
            try
            {
                // FileShare.ReadWrite | FileShare.Delete lets the file be opened even while
                // another process has it open for writing or deleting.
                using( FileStream file = new FileStream( path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete ) )
                {
                    // The header is built here only if the page has not sent its own.
                    // Content-Length is the file's length at the moment it is opened.
                    if( !headerSent )
                    {
                        AddHeader( "HTTP/1.1 200 OK" );
                        AddHeader( "Content-Type: " + ContentType( path ) );
                        AddHeader( "Content-Length: " + file.Length );
                        AddHeader( "Connection: close" );
                        AddHeader( "" );
                        WriteHeader();
                    }
                    // Errors from opening or copying reach the catch below, where they are logged
                    // and not passed back to the page.
                    if( !closed ) file.CopyTo( resStream );
                }
            }
            catch( Exception e )
            {
                cssp.Server.Log( "WriteFile " + path + " : " + e.Message );
            }
        }

        public void Close()
        {
            // A second Close returns at once. Errors from flushing or closing the stream are
            // ignored.
            if( closed ) return;
            closed = true;
            try
            {
                resStream.Flush();
                resStream.Close();
            }
            catch( Exception )
            {
            }
        }

        /// <summary>
        /// Called by the server after the page: a page that wrote nothing itself gets the
        /// buffered answer (Status, Append).
        /// </summary>
        internal void End()
        {
            // Sends Serialize() only when the page has neither closed the response nor written a
            // header itself, then closes in every case.
            if( !closed && !headerSent ) WriteBytes( Serialize() );
            Close();
        }

        private void WriteBytes( byte[] data )
        {
            // After Close, data is dropped here instead of being written to a closed stream.
            if( closed ) return;
            resStream.Write( data, 0, data.Length );
        }

        private static string ContentType( string path )
        {
            // The extension is lowercased before matching, so ".JPG" maps like ".jpg". Unknown or
            // missing extensions fall back to application/octet-stream.
            switch( Path.GetExtension( path ).ToLower() )
            {
                case ".htm":
                case ".html": return "text/html; charset=UTF-8";
                case ".txt": return "text/plain; charset=UTF-8";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".ts": return "video/MP2T";
                case ".mp4": return "video/mp4";
                default: return "application/octet-stream";
            }
        }
    }
}
