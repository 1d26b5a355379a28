/*
 * Fills a page with its request's objects and picks the page class for a path. Process stores the
 * session, its server, the request and the response, answers 400 without a Host header, and
 * otherwise calls Proc. The default Proc calls Html, which calls PageLoad, so a page overrides
 * whichever level it needs.
 */
using System;
using System.Windows.Forms;

using Http;
using DB;

namespace cssp
{
public class svrparam
{
	public HttpSession session;
	public HttpRequest request;
	public HttpResponse response;
};

public class _Base
{
	public Server server;
	public HttpSession session;
	public HttpRequest request;
	public HttpResponse response;

	public Server Server { get { return server; } }
	public HttpSession Session { get { return session; } }
	public HttpRequest Request { get { return request; } }
	public HttpResponse Response { get { return response; } }

	// true 이면 서버가 페이지를 자기 스레드에서 실행함
	public virtual bool UseThread() { return false; }

	// Proc/Html 을 두지 않은 페이지의 본문
	public virtual void PageLoad()
	{
	}
	
	public void Process( svrparam p )
	{
		try
		{
			server = p.session.server;
			session = p.session;
			request = p.request;
			response = p.response;
            
			if( request.Header["Host"] == null )
			{
				response.Status("400 Bad Request");
				return;
			}
			
			//-----------------------------------------------------------------------------------------
			Proc( response );
        }
		catch( Exception e )
		{
			// Any exception, from Proc too, is logged here instead of reaching the caller.
			Server.Log( "_Base.Process():" + e.Message );
		}
	}
	
	public virtual void Proc( HttpResponse response )
	{
		Html( response );
	}
	
	public virtual void Html( HttpResponse response )
	{
		PageLoad();
	}
};

public class _Factory
{
	public static _Base CreatePage( string name )
	{
		// Only the text before the last dot is compared: "/config.cssp" and "/config" both give
		// RegAndroid, and any unknown name gives Default.
		int pos = name.LastIndexOf('.');
		string strTarget = name;
		if( pos != -1 )
		{
			strTarget = name.Substring( 0, pos );
		}
		
		if( strTarget == "/config" )
		{
			return new RegAndroid();
		}

		else if( strTarget == "/getmsg" )
		{
			return new GetMsg();
		}
		
		else if( strTarget == "/disconnect" )
		{
			return new Disconnect();
		}

		else
		{
			return new Default();
		}
	}
	
	public static void SessionOpen( HttpSession session )
	{
	}
	
	public static void SessionClose( HttpSession session )
	{
	}
}
}
