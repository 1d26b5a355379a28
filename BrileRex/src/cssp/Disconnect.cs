/*
 * /disconnect: the paired phone ends the pairing. The main window (MainForm.FriendsList
 * "disconnect") deletes config.cfg and closes; the answer is {"result":"1"}, or {"result":"-1"} when
 * there is no window.
 */
using System;

using Http;

namespace cssp
{
public class Disconnect : _Base
{
	public override bool UseThread() { return true; }

	public override void Proc( HttpResponse response )
	{
		int result = -1;

		try
		{
			Server.Log( "DISCONNECT" );

			BrileRex.MainForm.Log.m_main.FriendsList( "disconnect" );
			result = 1;
		}
		catch( Exception e )
		{
			Server.Log( "DISCONNECT ERROR " + e.Message );
		}

		response.Append( "{\"result\":\"" + result + "\"}" );
	}
}
}
