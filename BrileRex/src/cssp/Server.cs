/*
 * The environment the pages of one HttpServer see: where their files lie (MapPath, TempPath), the
 * phone that registered last and the User table, and the log.
 */
using System.IO;

namespace cssp
{
public class Server
{
	private string root;
	private string tempPath;
	private string phone;

	public DB.Table userTable = new DB.Table( Common.Path.MapPath( "/User.db" ), Common.Path.MapPath( "/User.sql" ) );

	/// <summary>
	/// root: the folder that page paths map into; tempPath: the folder for files made on request.
	/// </summary>
	public Server( string root, string tempPath )
	{
		this.root = root;
		this.tempPath = tempPath;
	}

	/// <summary>
	/// The phone that sent /config last; setting it registers the phone in the User table.
	/// </summary>
	public string androidPhone
	{
		get { return phone; }
		set
		{
			phone = value;
			userTable.Register( value );
		}
	}

	public string MapPath( string path )
	{
		return Common.Path.MapPath( path, root );
	}

	public string TempPath()
	{
		Directory.CreateDirectory( tempPath );
		return tempPath;
	}

	public static void Log( string msg )
	{
		Common.LogFile log = BrileRex.MainForm.Log != null ? BrileRex.MainForm.Log : SServer.Program.Log;
		if( log != null ) log.WriteLine( msg );
	}
}
}
