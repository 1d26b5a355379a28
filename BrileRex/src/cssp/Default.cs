/*
 * Serves a requested file from the site root. It maps the page path to a full disk path, writes
 * the file only if it exists and lies under the root directory, and closes the response in every
 * case.
 */
using System;
using System.IO;
using System.Web;
using System.Net.Mail;

namespace cssp
{
	public class Default : _Base
	{
		public override bool UseThread() { return true; } //graph.aspx 가 아닌 모든 aspx는 true
			
		public override void PageLoad() 
		{
			string page = Request.Page;
            page = Path.GetFullPath(Server.MapPath(page));

			string root = Path.GetFullPath(Server.MapPath("/"));
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
				root += Path.DirectorySeparatorChar;

			FileInfo fi = new FileInfo(page);

			if (page.StartsWith(root, StringComparison.OrdinalIgnoreCase) && fi.Exists) Response.WriteFile(page, false);

			Response.Close();
		}
	}


}
