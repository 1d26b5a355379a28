/*
 * Parses a raw HTTP request string into a header table, a URL-decoded page path and a parameter
 * table. The constructor reads header lines until it meets a blank line or a line without a colon.
 * It then takes the request target from the first line and splits any query string into
 * parameters. SetUrlEncodedPostData can later add form-encoded body fields to the same table, and
 * equal keys overwrite the query values.
 */
using System;
using System.Collections;
using System.Text;

namespace Http
{	
	public class HttpRequest
	{
		private Hashtable reqHeader = new Hashtable();
		private Hashtable reqParam = new Hashtable();
		private string reqPage = "";

		public Hashtable Header { get { return reqHeader; } }
		public Hashtable Param { get { return reqParam; } }
		
		public string Page
		{
			get { return reqPage; }
		}
		
		public string this[string key]
		{
			get { return ( string )reqParam[key]; }
		}
		
		public HttpRequest( string reqData )
		{
			string requestLine = null;
			int pos1 = 0;
			
			// parse http header
			for( ;; )
			{
				// Find '\n' (not '\r')
				int pos2 = reqData.IndexOf( '\n', pos1 + 1 );
				if( pos2 == -1 ) break;
				string headerLine = reqData.Substring( pos1, pos2 - pos1 ).Trim();
				
				if( requestLine == null )
				{
					requestLine = headerLine;
				}
				else
				{
					// A blank line ends the header. A line without ':' also stops parsing, so any
					// header lines after it are dropped.
					if( headerLine.Length == 0 ) break;
										
					int pos3 = headerLine.IndexOf( ':' );
					if( pos3 == -1 ) break;
					
					string key = headerLine.Substring( 0, pos3 ).Trim();
					string val = headerLine.Substring( pos3 + 1 ).Trim();
					reqHeader[ key ] = val;
				}
				
				pos1 = pos2 + 1;
			}

			// parse http request-line
			
			// Process "HTTP/#.# ...."
			int pos = requestLine.IndexOf( "HTTP/" );
			if( pos != -1 ) requestLine = requestLine.Substring( 0, pos );
			
			requestLine = requestLine.Trim();
			pos = requestLine.IndexOf( ' ' );
			if( pos == -1 ) throw new Exception( "ERROR : Http header parsing error!" );
			
			string reqAddr = requestLine.Substring( pos + 1 );
			
			pos = reqAddr.IndexOf( '?' );

			if( pos == -1 )
			{
				// xxx.jalsafen 
				reqPage = System.Web.HttpUtility.UrlDecode( reqAddr, Encoding.UTF8 );
				return;
			}
			else
			{
				// xxx.jalsafen?param0=val0&param1=val1&...&param#=val#
				reqPage = System.Web.HttpUtility.UrlDecode( reqAddr.Substring( 0, pos ), Encoding.UTF8 );
				reqAddr = reqAddr.Substring( pos + 1 );
				
				string[] substrs = reqAddr.Split( '&' );
				foreach( string substr in substrs )
				{
					// The split happens at the first '=' only, so "a=b=c" gives key "a" and value
					// "b=c". Pieces without '=' are dropped, and keys are not URL-decoded.
					string[] param = substr.Split( new char[] { '=' }, 2 );
					if( param.Length == 2 )
					{
						string key = param[0].Trim();
						string val = param[1].Trim();
						reqParam[ key ] = System.Web.HttpUtility.UrlDecode( val, Encoding.UTF8 );
					}
				}
			}
		}
		
		public void SetUrlEncodedPostData( string postData )
		{
			postData = postData.Trim();

			string[] substrs = postData.Split( '&' );
			foreach( string substr in substrs )
			{
				string[] param = substr.Split( new char[] { '=' }, 2 );
				if( param.Length == 2 )
				{
					string key = param[0].Trim();
					string val = param[1].Trim();

					reqParam[ key ] = System.Web.HttpUtility.UrlDecode( val, Encoding.UTF8 );
				}
			}
		}
	}
}
