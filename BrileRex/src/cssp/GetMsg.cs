/*
 * /getmsg: a message from the paired phone. Passes the request's name and msg to the main window
 * (MainForm.GetMessage) and answers {"result":"1"}, or {"result":"-1"} when there is no message or
 * no window.
 */
using System;

using Http;

namespace cssp
{
public class GetMsg : _Base
{
	public override bool UseThread() { return true; }

	public override void Proc( HttpResponse response )
	{
		int result = -1;

		if( request.Param["msg"] != null )
		{
			try
			{
				string name = request.Param["name"] != null ? request.Param["name"].ToString() : "";
				Server.Log( "GETMSG (" + name + ")" );

				BrileRex.MainForm.Log.m_main.GetMessage( name, request.Param["msg"].ToString() );
				result = 1;
			}
			catch( Exception e )
			{
				Server.Log( "GETMSG ERROR " + e.Message );
			}
		}

		response.Append( "{\"result\":\"" + result + "\"}" );
	}
}
}
