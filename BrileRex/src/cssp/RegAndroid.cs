/*
 * Handles a phone's /config request: it parses the phone's IP, takes its install id and version,
 * records the number on the Server, updates that phone's User row and answers {"result":"1"}, or
 * "-1" when phone is absent or any step throws.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Data;

using Http;
using DB;

namespace cssp
{
public class RegAndroid : _Base
{
	public override void Html( HttpResponse response )
	{
		response.Append("");
		return;
	}
	public override void Proc( HttpResponse response )
	{
		int ip1,ip2,ip3,ip4;
		ip1 = 0; ip2 = 0; ip3 = 0; ip4 = 0;
		string ipstring;	

        int regResult = -1;

		if( request.Param["phone"] != null )
		{
			try
			{
				//ip 파싱
				ipstring = request.Param["androidip"].ToString();
				if(ipstring.Length > 0)
				{
					//' '를 '.'으로 치환함.(문자열에 '+' 있으면 ' '로 치환되는 문제발생.)
					ipstring = ipstring.Replace(" ", ".");

					string[] ips = ipstring.Split('.');
					ip1 = int.Parse(ips[0]);
					ip2 = int.Parse(ips[1]);
					ip3 = int.Parse(ips[2]);
					ip4 = int.Parse(ips[3]);
				}
				
				//installId갱신
				string installId;

				if( request.Param["installId"] != null )
				{
					installId = request.Param["installId"].ToString();
				}
				else
				{
					installId = "0.0.0";
				}
				Server.Log("ANDROID CONNECT ("+ipstring+") (installId :"+ installId +") (Version:"+request.Param["version"]+")");
				
				//회원 핸드폰 번호 저장
				if( request.Param["phone"] != null )
				{
					// Setting androidPhone also calls userTable.Register with the number, before
					// the UPDATE below runs.
					server.androidPhone = request.Param["phone"].ToString();
				}
				else
				{
					server.androidPhone = "0";
				}
				
				//개인정보 db 갱신

				lock(server.userTable)
				{
					string sqlUpdate = "UPDATE User SET AndroidVer='"+SqlText(request.Param["version"])+"', installId='"+SqlText(installId)
										+"', RecentIP = '"+ip1+"."+ip2+"."+ip3+"."+ip4
										+"', RecentConnTime = '" + DateTime.Now.AddHours(9) + "'"
										+" WHERE PhoneNumber='"+SqlText(request.Param["phone"])+"'";

					server.userTable.Update( sqlUpdate );
				}

                regResult = 1;
			}
			catch(Exception e)
			{
				Server.Log("REGANDROID ERROR " + e.Message);
			}
		}
		
		string responseText = "{\"result\":\""+regResult+"\"}";

        Server.Log("Android Response : " + responseText);

		response.Append(responseText);
		return;
	}

	/// <summary>
	/// Doubles each single quote, as SQL string literals require (O'Neil becomes O''Neil); null
	/// gives an empty string.
	/// </summary>
	private static string SqlText( object value )
	{
		return value == null ? "" : value.ToString().Replace( "'", "''" );
	}
}
}
