/*
 * Imports Android theme packages from a USB-connected device into project folders under the theme
 * directory. Clicking the import button starts a worker thread. That thread pauses MainForm
 * polling, pulls a list file, then pulls each listed package through helper scripts. Each package
 * then goes through a fixed chain: unzip, resource dump, binary-XML conversion, folder creation,
 * file copying and resource-reference replacement. The worker never touches controls directly:
 * InvokeMsg and InvokeProgress marshal log lines and progress onto the UI thread, and the final
 * "DONE" message re-enables the button.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using Common;
using Path = Common.Path;

namespace BrileRex
{
	/// <summary>
	/// ImportThemeForm에 대한 요약 설명입니다.
	/// </summary>
	public class ImportThemeForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// 필수 디자이너 변수입니다.
		/// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Log pane; every message from the worker thread is appended here through
        /// ImportDoneInvoke.
        /// </summary>
        private RichTextBox richTextBox;
        private Panel panel1;
        private Panel panel2;
        private Button btnImport;
        private ProgressBar progressBar;
        private Label label1;
		
        /// <summary>
        /// Worker started by OnImport; it is not joined, so closing the form does not stop it,
        /// which is why the Invoke wrappers swallow InvalidOperationException.
        /// </summary>
        private Thread mImportThread;
		
		#region Dispose

		/// <summary>
		/// 사용중인 모든 리소스를 정리합니다.
		/// </summary>
        protected override void Dispose( bool disposing )
		{
			// Only managed components are released when called from Dispose(); the finalizer path
			// skips them.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion Dispose

		#region 팩토리
        /// <summary>
        /// Builds the layout: a top panel with the status label, progress bar and import button,
        /// over a filled log box. It wires only two handlers, OnImport for the button and OnLoad
        /// for the form.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportThemeForm));
            this.richTextBox = new System.Windows.Forms.RichTextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnImport = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // richTextBox
            // 
            this.richTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBox.Location = new System.Drawing.Point(0, 0);
            this.richTextBox.Name = "richTextBox";
            this.richTextBox.Size = new System.Drawing.Size(817, 382);
            this.richTextBox.TabIndex = 0;
            this.richTextBox.Text = "";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnImport);
            this.panel1.Controls.Add(this.progressBar);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(817, 52);
            this.panel1.TabIndex = 1;
            // 
            // btnImport
            // 
            this.btnImport.Location = new System.Drawing.Point(721, 12);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(86, 27);
            this.btnImport.TabIndex = 2;
            this.btnImport.Text = "가져오기";
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new System.EventHandler(this.OnImport);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(174, 12);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(538, 27);
            this.progressBar.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(144, 14);
            this.label1.TabIndex = 0;
            this.label1.Text = "USB 를 연결해 주십시오.";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.richTextBox);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 52);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(817, 382);
            this.panel2.TabIndex = 2;
            // 
            // ImportThemeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(817, 434);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Verdana", 9F);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ImportThemeForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "테마 추출";
            this.Load += new System.EventHandler(this.OnLoad);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

        public ImportThemeForm()
		{
			//
			// Windows 폼 디자이너 지원에 필요합니다.
			//
			InitializeComponent();
		}

        /// <summary>
        /// Starts each opening of the form with an empty log.
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
            this.richTextBox.Clear();
        }

        /// <summary>
        /// Disabling the button prevents a second worker from starting while one runs; it is
        /// re-enabled only when the "DONE" message reaches ImportDoneInvoke. This runs on the UI
        /// thread, so the progress reset calls ImportProgressInvoke directly rather than through
        /// InvokeProgress.
        /// </summary>
        private void OnImport(object sender, EventArgs e)
        {
            btnImport.Enabled = false;

            this.ImportProgressInvoke(0, 65536);
            mImportThread = new Thread(new ThreadStart(this.StartImportThread));
            mImportThread.Start();
        }

        /// <summary>
        /// Worker-thread body. It pulls the list first and pulls packages only if that succeeded.
        /// ResumePolling and the "DONE" message come after the try/catch, so they run whether the
        /// import finished or threw.
        /// </summary>
        private void StartImportThread()
        {
            MainForm.Log.m_main.SuspendPolling();

            try
            {
                Cursor.Current = Cursors.WaitCursor;
                if (this.ADBPullList() == true)
                {
                    this.ADBPullAPK();
                }
            }
            catch (Exception ex)
            {
                // 가져오기가 실패하면 그 까닭을 보이고, 폴링과 버튼은 아래에서 되살린다
                this.InvokeMsg(ex.Message);
            }

            Cursor.Current = Cursors.Arrow;

            MainForm.Log.m_main.ResumePolling();

            this.InvokeMsg("DONE");
        }

        #region 스냅샷 시작부
        /// <summary>
        /// Posts one log line to the UI thread and blocks until it has been appended. A message
        /// equal to "DONE" also re-enables the import button.
        /// </summary>
        public void InvokeMsg(string msg)
        {
            ImportDoneCallback delegateCallback = new ImportDoneCallback(ImportDoneInvoke);
            Object[] objArray = new Object[1];
            objArray[0] = msg;
            try
            {
                this.Invoke(delegateCallback, objArray);
            }
            catch (InvalidOperationException)
            {
                // 가져오는 중에 창이 닫혔다(ObjectDisposedException 포함): 가져오기는 끝까지 한다
            }
        }

        private delegate void ImportDoneCallback(string strMsg);
        /// <summary>
        /// Runs on the UI thread. "DONE" is set off by blank lines so the end of a run stands out
        /// in the log.
        /// </summary>
        private void ImportDoneInvoke(string msg)
        {
            if (msg.Equals("DONE"))
            {
                this.richTextBox.AppendText("\n"+msg+"\n");
                btnImport.Enabled = true;
            }
            else
            {
                this.richTextBox.AppendText(msg + "\n");
            }
        }
        #endregion

        #region 프로그래스바
        /// <summary>
        /// Worker-side wrapper that marshals a progress update onto the UI thread synchronously, so
        /// updates arrive in call order.
        /// </summary>
        public void InvokeProgress(int value, int max)
        {
            ImportProgressCallback delegateCallback = new ImportProgressCallback(ImportProgressInvoke);
            Object[] objArray = new Object[2];
            objArray[0] = value;
            objArray[1] = max;
            try
            {
                this.Invoke(delegateCallback, objArray);
            }
            catch (InvalidOperationException)
            {
                // 가져오는 중에 창이 닫혔다(ObjectDisposedException 포함): 가져오기는 끝까지 한다
            }
        }

        private delegate void ImportProgressCallback(int value, int max);
        /// <summary>
        /// Value is assigned before Maximum. In the sequence used here, first (0, 65536) and then
        /// (1, n+1) up to (n+1, n+1), the value never exceeds the maximum already in place.
        /// </summary>
        private void ImportProgressInvoke(int value, int max)
        {
	        this.progressBar.Value = value;
	        this.progressBar.Maximum = max;
        }
        #endregion

        #region import function
        /// <summary>
        /// Runs adbz.cmd to pull th.lst from the device into the theme folder, then reads the text
        /// the run leaves in theme/ret. Any "error:" in that text counts as failure, which stops
        /// ADBPullAPK from running.
        /// </summary>
        private bool ADBPullList()
        {
            Process ps = new Process();
			ps.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			ps.StartInfo.RedirectStandardInput = false;			
			ps.StartInfo.RedirectStandardOutput = false;
			ps.StartInfo.RedirectStandardError = false;
			ps.StartInfo.UseShellExecute = true;
            ps.StartInfo.WorkingDirectory = Path.AppPath + @"/theme";
            ps.StartInfo.FileName = Path.AppPath + @"/theme/adbz.cmd";
			ps.StartInfo.Arguments = "/sdcard/podpang/th.lst .";

            InvokeMsg("");
            InvokeMsg("pull " + ps.StartInfo.Arguments);

			// WaitForExit makes the pull synchronous; theme/ret is read only after the script has
			// finished.
			ps.Start();
			ps.WaitForExit();
			ps.Close();


            string strMsg = Util.GetTextFromFile(Path.AppPath + @"/theme/ret").Trim();
            InvokeMsg(strMsg);
            if (strMsg.IndexOf("error:") != -1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pulls and imports every package listed in th.lst. Progress runs over n+1 steps, with the
        /// first step counted as the list pull itself. For example, 3 entries give maximum 4 and
        /// progress 1, 2, 3, 4. An empty list does nothing and leaves the bar at 0 of 65536.
        /// </summary>
        private void ADBPullAPK()
        {
            string strListPath = Path.MapPath(@"/theme/") + @"th.lst";
            string strList = Util.GetTextFromFile(strListPath).Trim();
            if (!strList.Equals(""))
            {
                string[] arr = strList.Split('\n');
                InvokeProgress(1, arr.Length + 1);

                for (int i = 0; i < arr.Length; i++)
                {
                    // Trim also drops the '\r' left by Split('\n') on CRLF text.
                    string apk_fpath = arr[i].Trim();
                    // Lines containing a double quote are skipped, because the path is later
                    // wrapped in quotes on the script command line; progress still advances for
                    // them.
                    if (apk_fpath.IndexOf('"') == -1)
                    {
                        // Keeps the last path segment and strips a -1/-2/-3 suffix, turning .zip
                        // into .apk. For example, "/data/app/com.x.theme-2.zip" becomes
                        // "com.x.theme.apk", which is pulled to import/com.x.theme.apk.
                        string apk_filename = apk_fpath.Substring(apk_fpath.LastIndexOf("/") + 1).Replace("-1.apk", ".apk").Replace("-2.apk", ".apk").Replace("-3.apk", ".apk").Replace("-1.zip", ".apk").Replace("-2.zip", ".apk").Replace("-3.zip", ".apk");
                        string target = @"import/" + apk_filename;
                        // A package is imported only if its pull reported no error, so one failed
                        // pull skips just that entry.
                        if (this.ADB_Copy(apk_fpath, target))
                        {
                            string apk_target = Path.MapPath(@"/theme/") + (target);

                            this.ImportAPK(apk_target);
                        }
                    }

                    InvokeProgress(1 + i + 1, arr.Length + 1);
                }
            }
        }

        /// <summary>
        /// Pulls one file with adbz.cmd, passing source and destination as quoted arguments.
        /// Failure is judged from theme/ret: text containing "error:" or "does not exist" returns
        /// false.
        /// </summary>
        private bool ADB_Copy(string src, string des)
        {
            Process ps = new Process();
            ps.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            ps.StartInfo.RedirectStandardInput = false;
            ps.StartInfo.RedirectStandardOutput = false;
            ps.StartInfo.RedirectStandardError = false;
            ps.StartInfo.UseShellExecute = true;

			ps.StartInfo.WorkingDirectory = Path.AppPath + @"/theme";
            ps.StartInfo.FileName = Path.AppPath + @"/theme/adbz.cmd";
			ps.StartInfo.Arguments = string.Format("\"{0}\" \"{1}\"", src, des);

            InvokeMsg("");
            InvokeMsg("pull " + ps.StartInfo.Arguments);

			ps.Start();
			ps.WaitForExit();
			ps.Close();

            string strMsg = Util.GetTextFromFile(Path.AppPath + @"/theme/ret").Trim();
            InvokeMsg(strMsg);
            if (strMsg.IndexOf("error:") != -1 || strMsg.IndexOf("does not exist") != -1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs uapk.cmd on the package with the target name. The later steps read the unpacked
        /// tree under theme/temp/&lt;target&gt;, so this must run first.
        /// </summary>
        private void ImportAPK_Unzip(string fpath, string apk_path, string target)
        {
            Process ps = new Process();
			ps.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			ps.StartInfo.RedirectStandardInput = false;			
			ps.StartInfo.RedirectStandardOutput = false;			
			ps.StartInfo.UseShellExecute = true;

            ps.StartInfo.WorkingDirectory = Path.AppPath + @"/theme";
            ps.StartInfo.FileName = Path.AppPath + @"/theme/uapk.cmd";
            ps.StartInfo.Arguments = string.Format("\"{0}\" \"{1}\"", apk_path, target);

            InvokeMsg("");
            InvokeMsg("uapk " + ps.StartInfo.Arguments);

            ps.Start();
            ps.WaitForExit();
            ps.Close();
        }

        /// <summary>
        /// Runs aaptz.cmd, then returns the resource dump it reads back from
        /// temp/&lt;target&gt;/resoureces.txt as UTF-8. ParseResource turns that text into the id
        /// table.
        /// </summary>
        private string ImportAPK_AAPT(string fpath, string apk_path, string target)
        {
            Process ps = new Process();
			ps.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			ps.StartInfo.RedirectStandardInput = false;			
			ps.StartInfo.RedirectStandardOutput = false;			
			ps.StartInfo.UseShellExecute = true;

            ps.StartInfo.WorkingDirectory = Path.AppPath + @"/theme";
			ps.StartInfo.FileName = Path.AppPath + @"/theme/aaptz.cmd";
			ps.StartInfo.Arguments = string.Format("\"{0}\" \"{1}\"", apk_path, target);

            InvokeMsg("");
            InvokeMsg("aapt " + ps.StartInfo.Arguments);

            ps.Start();
            ps.WaitForExit();
            ps.Close();

            string resource_path = Path.AppPath + @"/theme/temp/" + target + @"/resoureces.txt";
            return Util.GetTextFromFile(resource_path, "UTF-8");
        }

        /// <summary>
        /// Writes xprint.cmd with one AXMLPrinter2 java command per file: AndroidManifest.xml plus
        /// every *.xml in res/color and res/drawable. Each command redirects the decoded text to
        /// the same path with .txt appended, and the script is run to completion. CopyFiles depends
        /// on those .txt outputs, the manifest one included.
        /// </summary>
        private void ImportAPK_AXMLPrinter2(string fpath, string apk_path, string target)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(string.Format("\"%JAVA_HOME%\\bin\\java\" -jar AXMLPrinter2.jar \"temp/{0}/AndroidManifest.xml\" > \"temp/{1}/AndroidManifest.xml.txt\"", target, target));
            sb.Append("\n");


            // Color 파일 풀어내기
            try
            {
                // GetFiles throws when the folder is absent; the catch below then leaves only the
                // manifest line for this folder.
                DirectoryInfo di = new DirectoryInfo(Path.AppPath + @"/theme/temp/" + target + @"/res/color");
                FileInfo[] fes = di.GetFiles("*.xml");

                foreach (FileInfo fe in fes)
                {
                    string filename = fe.Name;
                    sb.Append(string.Format("\"%JAVA_HOME%\\bin\\java\" -jar AXMLPrinter2.jar \"temp/{0}/res/color/{1}\" > \"temp/{2}/res/color/{3}.txt\"", target, filename, target, filename));
                    sb.Append("\n");
                }
            }
            catch (Exception)
            {
                // res/color 가 없는 테마: 풀어낼 파일이 없다
            }

            // Drawable 파일 풀어
            try
            {
                DirectoryInfo di = new DirectoryInfo(Path.AppPath + @"/theme/temp/" + target + @"/res/drawable");
                FileInfo[] fes = di.GetFiles("*.xml");

                foreach (FileInfo fe in fes)
                {
                    string filename = fe.Name;
                    sb.Append(string.Format("\"%JAVA_HOME%\\bin\\java\" -jar AXMLPrinter2.jar \"temp/{0}/res/drawable/{1}\" > \"temp/{2}/res/drawable/{3}.txt\"", target, filename, target, filename));
                    sb.Append("\n");
                }
            }
            catch (Exception)
            {
                // res/drawable 이 없는 테마: 풀어낼 파일이 없다
            }

            // The script is rewritten on every import, so it always holds only the current
            // package's commands.
            Util.WriteTextToFile(Path.AppPath + @"/theme/xprint.cmd", sb.ToString());

            Process ps = new Process();
			ps.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			ps.StartInfo.RedirectStandardInput = false;			
			ps.StartInfo.RedirectStandardOutput = false;			
			ps.StartInfo.UseShellExecute = true;

            ps.StartInfo.WorkingDirectory = Path.AppPath + @"/theme";
            // Mono 6.8 doesn't hand a file that isn't executable to the shell (xdg-open): name it
            ps.StartInfo.FileName = "xdg-open";
            ps.StartInfo.Arguments = "\"" + Path.AppPath + @"/theme/xprint.cmd" + "\"";

            InvokeMsg("");
            InvokeMsg("xprint " + target);

            ps.Start();
            ps.WaitForExit();
            ps.Close();
        }

        /// <summary>
        /// Creates the template/&lt;target&gt; project tree. It picks one hdpi folder:
        /// drawable-hdpi-v4 if the unpacked package has it, otherwise drawable-hdpi. The choice is
        /// returned so CopyFiles reads and writes the same variant.
        /// </summary>
        private bool ImportAPK_MakeFolder(string fpath, string apk_path, string target)
        {
            string strPath = Path.MapPath(@"/theme/template/");
            Directory.CreateDirectory(strPath + target);
            Directory.CreateDirectory(strPath + target + @"/bin");
            Directory.CreateDirectory(strPath + target + @"/libs");
            Directory.CreateDirectory(strPath + target + @"/src");
            Directory.CreateDirectory(strPath + target + @"/res");
            Directory.CreateDirectory(strPath + target + @"/res/color");
            Directory.CreateDirectory(strPath + target + @"/res/drawable");

            bool bV4 = false;
            try
            {
                // A missing res folder throws inside the try and leaves bV4 false.
                DirectoryInfo di = new DirectoryInfo(Path.AppPath + @"/theme/temp/" + target + @"/res");
                DirectoryInfo[] dis = di.GetDirectories();

                foreach (DirectoryInfo d in dis)
                {
                    string dirname = d.Name;
                    if (dirname.Equals("drawable-hdpi-v4"))
                    {
                        bV4 = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            if (bV4)
            {
                Directory.CreateDirectory(strPath + target + @"/res/drawable-hdpi-v4");
            }
            else
            {
                Directory.CreateDirectory(strPath + target + @"/res/drawable-hdpi");
            }

            Directory.CreateDirectory(strPath + target + @"/res/values");

            InvokeMsg("");
            InvokeMsg("MakeFolder " + target);

            return bV4;
        }

        /// <summary>
        /// Fills the template tree. It copies fixed project files from proto, the decoded manifest
        /// text as AndroidManifest.xml, PNGs from the chosen hdpi folder and from drawable, and
        /// decoded XML text for color and drawable. Every copy overwrites, so importing the same
        /// package again replaces the previous files.
        /// </summary>
        private void ImportAPK_CopyFiles(string fpath, string apk_path, string target, bool bV4)
        {
            string strProtoPath = Path.MapPath(@"/theme/proto/");
            string strPath = Path.MapPath(@"/theme/template/");
            string strTempPath = Path.MapPath(@"/theme/temp/");

            // 파일 복사준비
            File.Copy(strProtoPath + @".classpath", strPath + target + @"/.classpath", true);
            File.Copy(strProtoPath + @"project.properties", strPath + target + @"/project.properties", true);
            // These proto colors.xml and strings.xml are placeholders; ImportAPK_Replace
            // overwrites both with generated lists.
            File.Copy(strProtoPath + @"colors.xml", strPath + target + @"/res/values/colors.xml", true);
            File.Copy(strProtoPath + @"strings.xml", strPath + target + @"/res/values/strings.xml", true);
            // Throws if AXMLPrinter2 produced no manifest text; the exception is not caught here
            // and ends the whole import in StartImportThread.
            File.Copy(strTempPath + target + "/AndroidManifest.xml.txt", strPath + target + @"/AndroidManifest.xml", true);

            // 그림파일 복사 Part1
            try
            {
                string p = "";
                if (bV4)
                {
                    p = Path.AppPath + @"/theme/temp/" + target + @"/res/drawable-hdpi-v4";
                }
                else
                {
                    p = Path.AppPath + @"/theme/temp/" + target + @"/res/drawable-hdpi";
                }

                DirectoryInfo di = new DirectoryInfo(p);
                FileInfo[] fes = di.GetFiles("*.png");
                string path = "";
                if (bV4)
                {
                    path = strPath + target + @"/res/drawable-hdpi-v4/";
                }
                else
                {
                    path = strPath + target + @"/res/drawable-hdpi/";
                }

                foreach (FileInfo fe in fes)
                {
                    string fullname = fe.FullName;
                    File.Copy(fullname, path + fe.Name, true);
                }
            }
            catch (Exception)
            {
                // 고른 drawable-hdpi 폴더가 없는 테마: 나머지 파일은 그대로 복사한다
            }

            // 그림파일 복사 Part2
            try
            {
                string p = Path.AppPath + @"/theme/temp/" + target + @"/res/drawable";
                DirectoryInfo di = new DirectoryInfo(p);
                FileInfo[] fes = di.GetFiles("*.png");
                string path = strPath + target + @"/res/drawable/";

                foreach (FileInfo fe in fes)
                {
                    string fullname = fe.FullName;
                    File.Copy(fullname, path + fe.Name, true);
                }
            }
            catch (Exception)
            {
                // res/drawable 이 없는 테마
            }

            // Color 파일 복사
            try
            {
                string p = Path.AppPath + @"/theme/temp/" + target + @"/res/color";
                DirectoryInfo di = new DirectoryInfo(p);
                FileInfo[] fes = di.GetFiles("*.txt");
                string path = strPath + target + @"/res/color/";

                foreach (FileInfo fe in fes)
                {
                    string fullname = fe.FullName;
                    // Drops the last extension so the decoded text takes the original name, for
                    // example "button.xml.txt" becomes "button.xml".
                    string filename = fe.Name.Substring(0, fe.Name.LastIndexOf("."));
                    File.Copy(fullname, path + filename, true);
                }
            }
            catch (Exception)
            {
                // res/color 가 없는 테마
            }

            // Drawable 파일 복사
            try
            {
                string p = Path.AppPath + @"/theme/temp/" + target + @"/res/drawable";
                DirectoryInfo di = new DirectoryInfo(p);
                FileInfo[] fes = di.GetFiles("*.txt");
                string path = strPath + target + @"/res/drawable/";

                foreach (FileInfo fe in fes)
                {
                    string fullname = fe.FullName;
                    string filename = fe.Name.Substring(0, fe.Name.LastIndexOf("."));
                    File.Copy(fullname, path + filename, true);
                }
            }
            catch (Exception)
            {
                // When res/drawable is missing, the method returns here without logging
                // "CopyFiles".
                return;
            }

            InvokeMsg("");
            InvokeMsg("CopyFiles " + target);
        }

        /// <summary>
        /// Cuts the resource dump into four sections by the markers "config 0", "config 1", "type
        /// 2" and "type 3". When a section does not start with "resource", its first header line is
        /// dropped. All four sections feed one table keyed by upper-case hex id.
        /// </summary>
        private Hashtable ParseResource(string strRes)
        {
            Hashtable h = new Hashtable();
            // 리소스가 하나도 없는 덤프(aapt 가 읽지 못한 파일 등)
            if (strRes.IndexOf("config 0") == -1)
            {
                return h;
            }

            // Each section is taken between two marker strings with Http.Config.GetSubString.
            // strRes is then cut forward so the next search starts past the section just read.
            string config0 = Http.Config.GetSubString(strRes, "config 0", "config 1").Trim();
            if (!config0.StartsWith("resource"))
            {
                config0 = config0.Substring(config0.IndexOf("\n") + 1).Trim();
            }
            int n1 = strRes.IndexOf("config 1");
            strRes = strRes.Substring(Math.Max(n1, 0)); // 없는 구역(-1)이면 그대로 둔다

            string config1 = Http.Config.GetSubString(strRes, "config 1", "type 2").Trim();
            if (!config1.StartsWith("resource"))
            {
                config1 = config1.Substring(config1.IndexOf("\n") + 1).Trim();
            }
            int n2 = strRes.IndexOf("type 2");
            strRes = strRes.Substring(Math.Max(n2, 0));

            // After the cut at "type 2", "config 0" is searched again because each type block
            // restarts its config numbering in this dump.
            string config2 = Http.Config.GetSubString(strRes, "config 0", "type 3").Trim();
            if (!config2.StartsWith("resource"))
            {
                config2 = config2.Substring(config2.IndexOf("\n") + 1).Trim();
            }
            int n3 = strRes.IndexOf("type 3");
            strRes = strRes.Substring(Math.Max(n3, 0));

            // The last section runs from the next "config 0" to the end of the dump.
            string config3 = strRes.Substring(strRes.IndexOf("config 0") + "config 0".Length).Trim();
            if (!config3.StartsWith("resource"))
            {
                config3 = config3.Substring(config3.IndexOf("\n") + 1).Trim();
            }

            ParseResourceSub(config0, ref h);
            ParseResourceSub(config1, ref h);
            ParseResourceSub(config2, ref h);
            ParseResourceSub(config3, ref h);

            return h;
        }

        /// <summary>
        /// Reads lines in pairs: a "resource 0x..." line, then its value line. For example,
        /// "resource 0x7f040001 com.x:string/app_name: ..." followed by "(string8) \"Hi\"" yields
        /// ID "7F040001", PATH "string/app_name" and VALUE "Hi". A repeated id overwrites the
        /// earlier entry. An odd final line throws out of range, and the catch keeps the items
        /// already added.
        /// </summary>
        private void ParseResourceSub(string type, ref Hashtable h)
        {
            try
            {
                string[] arr = type.Split('\n');
                for (int i = 0; i < arr.Length; i += 2)
                {
                    string str = arr[i].Trim();
                    string value = arr[i + 1].Trim();
                    ResItem ri = new ResItem();
                    ri.ID = Http.Config.GetSubString(str, "resource 0x", " ").ToUpper();
                    ri.PATH = Http.Config.GetSubString(str, @":", @":");
                    ri.VALUE = value.Substring(value.IndexOf(")") + 1).Replace("\"", "").Trim();

                    h[ri.ID] = ri;
                }
            }
            catch (Exception)
            {
            }
        }

        private void ImportAPK_ReplaceSub(string path, Hashtable h)
        {
            string str = Util.GetTextFromFile(path);
            int n1 = str.IndexOf(@"@");
            int n2 = -1;

            while (n1 != -1)
            {
                n2 = str.IndexOf(@"""", n1);
                if (n2 == -1)
                {
                    break;
                }
                string orgvalue = str.Substring(n1 + 1, 8);
                ResItem ri = (ResItem)h[orgvalue];
                if (ri != null)
                {
                    str = str.Replace(orgvalue, ri.PATH);
                }
                // Resumes after the closing quote, so a path just inserted is not rescanned.
                n1 = str.IndexOf(@"@", n2);
            }

            Util.WriteTextToFile(path, str);
        }

        /// <summary>
        /// Resolves ids in the manifest, then regenerates strings.xml from "string..." entries and
        /// colors.xml from "color..." entries whose value starts with "#". It then resolves ids in
        /// every XML file of res/color and res/drawable. Hashtable enumeration order decides the
        /// order of entries in both files.
        /// </summary>
        private void ImportAPK_Replace(string fpath, string apk_path, string target, bool bV4, Hashtable h)
        {
            string strPath = Path.MapPath(@"/theme/template/");

            // AndroidManifest.xml 변수대입
            ImportAPK_ReplaceSub(strPath + target + @"/AndroidManifest.xml", h);

            ArrayList colorList = new ArrayList();
            ArrayList stringList = new ArrayList();

            IDictionaryEnumerator idm = h.GetEnumerator();
            while (idm.MoveNext())
            {
                ResItem ri = (ResItem)idm.Value;
                if (ri.PATH.StartsWith("string"))
                {
                    NameValue nv = new NameValue();
                    nv.NAME = ri.PATH.Substring(ri.PATH.IndexOf(@"/") + 1);
                    nv.VALUE = ri.VALUE;
                    stringList.Add(nv);
                }
                else if (ri.PATH.StartsWith("color") && ri.VALUE.StartsWith("#"))
                {
                    NameValue nv = new NameValue();
                    nv.NAME = ri.PATH.Substring(ri.PATH.IndexOf(@"/") + 1);
                    nv.VALUE = ri.VALUE;
                    colorList.Add(nv);
                }
            }

            // 문자열, 컬러 목록 작성
            string prefix = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" + "<resources>\r\n";
            string postfix = "</resources>";

            StringBuilder sb = new StringBuilder();

            sb.Append(prefix);
            for (int i = 0; i < stringList.Count; i++)
            {
                NameValue nv = (NameValue)stringList[i];
                // String values are XML-escaped; color values go in unescaped, since only "#..."
                // values are collected.
                sb.Append(string.Format("    <string name=\"{0}\">{1}</string>\r\n", nv.NAME, System.Security.SecurityElement.Escape(nv.VALUE)));
            }
            sb.Append(postfix);
            Util.WriteTextToFile(strPath + target + @"/res/values/strings.xml", sb.ToString(), "UTF-8");

            sb = new StringBuilder();

            sb.Append(prefix);
            for (int i = 0; i < colorList.Count; i++)
            {
                NameValue nv = (NameValue)colorList[i];
                sb.Append(string.Format("    <color name=\"{0}\">{1}</color>\r\n", nv.NAME, nv.VALUE));
            }
            sb.Append(postfix);
            Util.WriteTextToFile(strPath + target + @"/res/values/colors.xml", sb.ToString());

            // Color, Drawable 파일 변수대입
            string dir = strPath + target + @"/res/color";
            ImportAPK_Replace_XML_Dir(dir, h);

            dir = strPath + target + @"/res/drawable";
            ImportAPK_Replace_XML_Dir(dir, h);
        }

        /// <summary>
        /// A missing directory throws inside the try and is skipped silently, without logging.
        /// </summary>
        private void ImportAPK_Replace_XML_Dir(string dir, Hashtable h)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(dir);
                FileInfo[] fes = di.GetFiles("*.xml");

                foreach (FileInfo fe in fes)
                {
                    string fullname = fe.FullName;
                    ImportAPK_ReplaceSub(fullname, h);
                }

                InvokeMsg("");
                InvokeMsg("Replace_XML_Dir " + dir);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Imports one pulled package. Slashes become backslashes, and the name without ".apk"
        /// becomes the target folder name, for example ".../import/com.x.theme.apk" gives
        /// "com.x.theme". The steps must run in this order: each reads files the previous one wrote
        /// under temp/&lt;target&gt; or template/&lt;target&gt;. Only the parsed table h is passed
        /// in memory, from AAPT to Replace.
        /// </summary>
        public void ImportAPK(string fpath)
        {
            fpath =  fpath .Replace("/", @"\");
            // apk_path
            string apk_path = fpath;
            // target path
            string apk_name = apk_path.Substring(apk_path.LastIndexOf(@"\") + 1);
            // Replace removes every ".apk" in the name, not just a trailing one.
            string target = apk_name.Replace(".apk", "");

            // @1 Unzip to temp/타겟폴더
            this.ImportAPK_Unzip(fpath, apk_path, target);
            // @2 Extract resources para
            string resource = this.ImportAPK_AAPT(fpath, apk_path, target);
            Hashtable h = this.ParseResource(resource);

            // @2-1 AXMLPrinter2 uses
            this.ImportAPK_AXMLPrinter2(fpath, apk_path, target);

            // @3 Make resources Folder 
            bool bV4 = this.ImportAPK_MakeFolder(fpath, apk_path, target);

            // @4 copy resource
            this.ImportAPK_CopyFiles(fpath, apk_path, target, bV4);

            // @5 Replace
            this.ImportAPK_Replace(fpath, apk_path, target, bV4, h);
        }
        #endregion

        #region class
        /// <summary>
        /// One parsed resource: upper-case hex ID, type/name PATH, and the value text with quotes
        /// removed.
        /// </summary>
        public class ResItem
        {
            public string ID;
            public string PATH;
            public string VALUE;
        }

        /// <summary>
        /// A name/value pair written as one entry of the generated strings.xml or colors.xml.
        /// </summary>
        public class NameValue
        {
            public string NAME;
            public string VALUE;
        }
        #endregion
    }
}
