/*
 * Shows a fixed-size window for building themes and turns a project folder into a built theme on a
 * remote service. The constructor loads the form's XForms screen, and OnResize keeps that screen's
 * panel sized to the client area. BuildTheme checks that the path is a folder and pauses the main
 * form's polling while SendProjectZip runs. SendProjectZip has a command script zip the folder
 * into a GUID-named archive in the temp folder, uploads it, and on a success reply asks a service
 * where to build. It then requests the build with the GUID and the user's id and shows the
 * returned text in a message box.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Management;
using System.Diagnostics;
using System.IO;

using JalvoVan.IxneLio;

using JalvoVan.Graphics.Native;
using JalvoVan.Framework;

namespace BrileRex
{
	/// <summary>
	/// ProjectThemeForm에 대한 요약 설명입니다.
	/// </summary>
	public class ProjectThemeForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
        private XFormsAppWindow mWindow;
        private Context mContext = new Context();


        public ProjectThemeForm()
		{
            // The screen is loaded and its native view added before InitializeComponent, so it is
            // already in Controls when the form's size is applied.
            mWindow = new XFormsAppWindow(mContext);
            mWindow.Load("form/ThemeMain.jalsafen");
            this.Controls.Add(mWindow.NativeView());
            // 프로젝트 폴더를 끌어 놓으면 빌드
            mWindow.NativeView().AllowDrop = true;
            mWindow.NativeView().DragEnter += (s, e) => e.Effect = DragDropEffects.Copy;
            mWindow.NativeView().DragDrop += (s, e) => BuildTheme(((string[])e.Data.GetData(DataFormats.FileDrop))[0]);
			InitializeComponent();
		}

		/// <summary>
		/// 사용중인 모든 리소스를 정리합니다.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The null check covers resizes that arrive while mWindow is still unassigned; the
            // cast requires the native view to be a Panel.
            if (mWindow != null)
            {
                Panel panel = (Panel)mWindow.NativeView();
                panel.Width = ClientSize.Width;
                panel.Height = ClientSize.Height;
            }
        }

		#region Windows Form Designer generated code

        /// <summary>
        /// 디자이너 지원에 필요한 메서드입니다. 
        /// 이 메서드의 내용을 코드 편집기로 수정하지 마십시오.
        /// </summary>
        private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProjectThemeForm));
			this.SuspendLayout();
			// 
			// ProjectThemeForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 14F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1152, 772);
			this.Font = new System.Drawing.Font("Verdana", 9F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "ProjectThemeForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "테마 만들기";
			this.Load += new System.EventHandler(this.OnLoad);
			this.ResumeLayout(false);

		}
		#endregion

        private void OnLoad(object sender, EventArgs e)
        {
        }

        private void BuildTheme(String path)
        {
            // An empty path or a path that is not a folder does nothing and shows no message.
            if (!path.Equals(""))
            {
                if (Chat.IsFolder(path))
                {
                    // The upload and build calls run synchronously, so polling is paused and the
                    // wait cursor shown until they return.
                    MainForm.Log.m_main.SuspendPolling();
                    Cursor.Current = Cursors.WaitCursor;

                    SendProjectZip(path);
                    
                    Cursor.Current = Cursors.Arrow;
                    MainForm.Log.m_main.ResumePolling();
                }
            }
        }

        private void ZipProject(String fpath, String strGuid)
        {
            Process CallP = new Process();
            CallP.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            CallP.StartInfo.RedirectStandardInput = false;
            CallP.StartInfo.RedirectStandardOutput = false;
            CallP.StartInfo.UseShellExecute = true;

            CallP.StartInfo.WorkingDirectory = Common.Path.AppPath + "/theme" ;
            CallP.StartInfo.FileName = Common.Path.AppPath + "/theme/zt.cmd" ;

            String strZip = Common.Path.AppPath + "/theme/zip";
            // Paths are converted to backslashes because they are passed as arguments to a cmd
            // script.
            strZip = strZip.Replace("/", "\\");
            
            String strTemp = Common.Path.MapPath("/temp/") + strGuid;
            strTemp = strTemp.Replace("/", "\\");
            
            String strPath = fpath.Replace("/", "\\");
            
            // The script gets three quoted arguments: the zip tool folder, the output path without
            // extension, and the project folder.
            CallP.StartInfo.Arguments = string.Format("\"{0}\" \"{1}\" \"{2}\"", strZip, strTemp, strPath);

            CallP.Start();
            // Waiting for the script to exit ensures the archive is finished before SendProjectZip
            // uploads it.
            CallP.WaitForExit();
            CallP.Close();
        }

        public void SendProjectZip(String fpath)
        {
            String strGuid = Guid.NewGuid().ToString();
            ZipProject(fpath, strGuid);

            // The upload expects the script to have written its output as the GUID plus ".zip"
            // inside the temp folder.
            fpath = Common.Path.MapPath("/temp/") + strGuid + ".zip";

            string message = Common.Util.HttpPostUpload(MainForm.Config.THEME_BUILD_URL + "/uproj.php?id=" + strGuid, fpath, strGuid, "zip");
            File.Delete(fpath);
            // Any reply other than "Success", after trimming, ends the method without showing
            // anything.
            if (message.Trim().Equals("Success"))
            {
                string strIps = Common.Util.GetHtml(MainForm.Config.THEME_BUILD_URL + "/cserv.php?id=theme").Trim();
                // An empty reply from the server lookup sends the build request to a local
                // endpoint; otherwise the host and port are cut from the ip and port tags.
                if (strIps.Equals(""))
                {
                    message = Common.Util.GetHtml("http://localhost:9288/build.cssp?id=" + strGuid + "&ktid=" + MainForm.Log.m_main.mAddress["myid"].ToString());
                }
                else
                {
                    string ip = Http.Config.GetSubString(strIps, "<ip>", "</ip>").Trim();
                    string port = Http.Config.GetSubString(strIps, "<port>", "</port>").Trim();
                    message = Common.Util.GetHtml("http://" + ip + ":" + port + "/build.cssp?id=" + strGuid + "&ktid=" + MainForm.Log.m_main.mAddress["myid"].ToString());
                }

                // An empty build reply is replaced by a fixed server-error text so the box is
                // never blank.
                if (message.Equals("")) message = "테마빌드 서버오류 입니다.";
                MessageBox.Show(MainForm.Log.m_main, message);
            }
        }
    }
}
