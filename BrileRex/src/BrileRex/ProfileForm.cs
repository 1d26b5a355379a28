/*
 * Shows one photo enlarged, with a name-and-status caption, placed to the left of a given screen
 * point. SetPicture and SetChatPicture look for a cached file under the application's temp folder.
 * When the file is missing and a URL is given, they store the URL, id and target path in fields
 * and start a background thread with them that downloads to that path and then, on the UI thread,
 * points the picture box at it if that photo is still the one on show.
 * Otherwise they show the cached file or a placeholder. The stored fields later drive the
 * right-click menu, and SetXY records the anchor that OnVisibleChanged reapplies.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using JalvoVan.Framework;
using System.IO;
using System.Diagnostics;

namespace BrileRex
{
    public partial class ProfileForm : Form
    {

        public ProfileForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// URL, id and local path of the photo on show; set by SetPicture or SetChatPicture and
        /// read by Save As and Image Search.
        /// </summary>
        string mUrl;
        string mID;
        string mPath;
        /// <summary>
        /// Anchor point from SetXY; the form's right edge is kept 12 pixels left of mLeft.
        /// </summary>
        int mTop;
        int mLeft;

        /// <summary>
        /// Profile photos are cached as temp/full/&lt;id&gt;; with no cached file and a null or
        /// empty URL, mPath becomes the default profile image, so Save As would copy that image.
        /// </summary>
        public void SetPicture( string url,string id) {

			string path = Common.Path.AppPath + "/temp/full/" + id;
			FileInfo fi = new FileInfo(path);
			if (fi.Exists == false)
			{
				if (url != null && url.Equals("") == false)
				{
                    mUrl = url;
                    mID = id;
                    mPath = path;

                    // Returning here leaves the picture box unchanged until the download finishes.
                    Thread th = new Thread(() => DownloadThread(url, id, path));
                    th.Start();
					return;
				}
				path = Common.Path.AppPath + "/img/img_profile_default_110.png";
			}
			pic.ImageLocation = path;

            mUrl = url;
            mID = id;
            mPath = path;
		}

		/// <summary>
		/// Chat photos are cached per chat as temp/&lt;chatid&gt;/&lt;id&gt;; a missing file with
		/// no URL falls back to the not-found image instead of the default profile image.
		/// </summary>
		public void SetChatPicture(string url,string chatid,string id) {

			string path = Common.Path.AppPath + "/temp/"+ chatid + "/"+ id;
            FileInfo fi = new FileInfo(path);
            if (fi.Exists == false)
            {
                if (url != null && url.Equals("") == false)
                {
                    mUrl = url;
                    mID = id;
                    mPath = path;

                    Thread th = new Thread(() => DownloadThread(url, id, path));
                    th.Start();
                    return;
                }
				path = Common.Path.AppPath + "/img/img_photo_not_found.png";
            }
			
			pic.ImageLocation = path;

            mUrl = url;
            mID = id;
            mPath = path;
        }

        private void DownloadThread(string url, string id, string path)
        {
             Common.Util.DownloadFile(url, id, path);
             // On the UI thread, through the main window, whose handle exists even before this form
             // is shown; a later SetPicture may have put another photo on show meanwhile.
             MainForm.Log.m_main.Invoke((MethodInvoker)delegate
             {
                 if (path.Equals(mPath))
                 {
                     pic.ImageLocation = path;
                 }
             });
        }

        public void SetStatus( string name, string s )
        {            
            // Trim throws on a null status; a blank or whitespace-only status shows just the name,
            // otherwise "name : status".
            s = s.Trim();
            if (s.Equals(""))
            {
                status_label.Text = name;
                return;
            }
            status_label.Text = name+" : "+s;
        }

        public void SetChatStatus(string name, string s)
        {
            // Same rule as SetStatus, joined with " - " instead of " : ".
            s = s.Trim();
            if (s.Equals(""))
            {
                status_label.Text = name;
                return;
            }
            status_label.Text = name + " - " + s;
        }

        private void OnPicSizeChanged(object sender, EventArgs e)
        {
             
        }

        private void OnLoad(object sender, EventArgs e)
        {
            this.BackColor = Color.FromArgb(255, 252, 208);
            status_label.ForeColor = Color.FromArgb(97, 77, 47);
        }

        public void SetXY( int left, int top)
        {
            mLeft = left;
            mTop = top;
            this.Top = mTop;
            // Places the form left of the anchor, for example left 800 and Width 500 give Left
            // 288.
            this.Left = mLeft - this.Width-12;

            
        }

        private void OnImageSearch(object sender, EventArgs e)
        {
            if (mUrl != null && mUrl.Equals("")==false)
            {
                // mUrl is escaped so its own query characters stay inside the image_url parameter;
                // Process.Start hands the URL to the system's default browser.
                string url = "http://www.google.co.kr/searchbyimage?image_url=" + Uri.EscapeDataString(mUrl) + 
                    "&encoded_image=&image_content=&filename=&num=10&hl=ko&newwindow=1&bih=821&biw=1242";
                // Mono 6.8 doesn't hand a URL to the shell (xdg-open) itself: name the shell
                System.Diagnostics.Process.Start("xdg-open", "\"" + url + "\"");
            	
            }
        }

        private void OnSaveAs(object sender, EventArgs e)
        {
            // Nothing to save before a photo is set or while its download is running or has failed.
            if (mPath == null || File.Exists(mPath) == false)
                return;

            using (SaveFileDialog fileDlg = new SaveFileDialog())
            {
                // The suggested name is always the id plus .jpg, whatever format the cached file has.
                fileDlg.FileName = mID + ".jpg";
                fileDlg.Title = "Save Image as...";
                fileDlg.Filter = "JPG file (*.jpg)|*.jpg";
                fileDlg.FilterIndex = 1;
                if (fileDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;

                FileInfo fi = new FileInfo(mPath);         
                // Copies the file at mPath, which may be a placeholder image, overwriting any existing
                // file of the chosen name.
                fi.CopyTo(fileDlg.FileName,true);
            }
        }

        private void OnMouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // open the pop up menu
                ImgPopupMenu.Show(this, e.Location);
            }
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            base.OnResize(e);
        }

        private void OnVisibleChanged(object sender, EventArgs e)
        {
            // Reapplies the SetXY placement on every visibility change, so the form reappears
            // beside the anchor after being moved.
            this.Top = mTop;
            this.Left = mLeft - this.Width - 12;
        }

     }
}
