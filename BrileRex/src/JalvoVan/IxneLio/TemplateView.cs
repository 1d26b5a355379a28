/*
 * Drives a form that lists Android theme templates, found as subfolders of theme/template under
 * the application path, and shows details of the selected one. OnLoad captures the window, its
 * "Page" sub-window and its "List" repeat, then calls RefreshTemplateList. That method fills a new
 * data provider from GetPackageInfo results, binds it to the repeat and selects the first entry,
 * so List_OnSelect fills the caption controls and the icon. Each tab click swaps the tab strip
 * image and reloads the page form. TemplateListItem binds either a template's dictionary or a
 * group title into one repeat row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using JalvoVan.Framework;
using Common;

namespace JalvoVan.IxneLio
{
	/// <summary>
	/// Ixnelio
	/// </summary>
	public class TemplateView
	{
		public XFormsWindow mWindow;
		public XFormsWindow mPage;
		private XFormsRepeat mRepeat;
		private MDataProvider<object> mTemplateListItems;

		/// <summary>
		/// Per-folder dictionaries in folder order. The list is cleared and refilled on each load,
		/// then copied into mTemplateListItems.
		/// </summary>
		List<object> mPackageList;

		public void OnLoad( MEvent e )
		{
			mWindow = (XFormsWindow)e.Target();
			mPage = (XFormsWindow)mWindow.All("Page");
			mRepeat = (XFormsRepeat)mWindow.All("List");

			RefreshTemplateList();
		}

		/// <summary>
		/// 템플릿 리스트 읽기
		/// </summary>
		private void RefreshTemplateList()
		{
			// A new provider is made each time, so no entries from an earlier load remain. mRepeat
			// must already be set by OnLoad.
			mTemplateListItems = new MDataProvider<object>();
			LoadTemplateList();
			mRepeat.DataProvider( mTemplateListItems );

			// 선택 초기화
			if(  mTemplateListItems.GetCount() > 0 )
			{
				mRepeat.SelectedIndex( 0 );
				// List_OnSelect reads the index from mRepeat, so it does not need an event and
				// null is passed.
				List_OnSelect( null );
				mRepeat.Refresh();
			}
		}

		/// <summary>
		/// 템플릿 리스트 읽기
		/// </summary>
		private void LoadTemplateList()
		{
			if( mPackageList == null )
			{
				// 목록 초기화
				mPackageList = new List<object>();
			}
			else
			{
				// 목록 지우기
				mPackageList.Clear();
			}

			// If listing the folders throws, nothing reaches mTemplateListItems, because items are
			// added only after the folder loop. The exception is swallowed and the list stays
			// empty.
			try
			{
				// 디렉토리 읽기
				DirectoryInfo dir = new System.IO.DirectoryInfo( Common.Path.AppPath + "/theme/template");
				DirectoryInfo[] dirInfo = dir.GetDirectories();
				Dictionary<string, object> pack;

				foreach( DirectoryInfo dinfo in dirInfo )
				{
					//1.템플릿 정보 가져오기 
					pack = GetPackageInfo(dinfo.Name, dinfo.FullName);
					//2.템플릿 feed에 첨부 (정보를 읽지 못한 폴더는 뺀다)
					if( pack != null )
					{
						mPackageList.Add( pack );
					}
				}
			
				for( int i=0;i<mPackageList.Count;i++ )
				{
					mTemplateListItems.Add( new TemplateListItem( ( Dictionary<string, object> )mPackageList[i] ) );
				}
			}
			catch( Exception )
			{
			}
		}

		/// <summary>
		/// Get Application Version, Android theme name, title 
		/// </summary>
		/// <returns>null when the manifest or strings file is missing or malformed</returns>
		Dictionary<string, object> GetPackageInfo( string dir, string path )
		{
			// On success, all six keys are present: package, version_code, version_name, theme,
			// app and icon. List_OnSelect and Bind index Data by these keys.
			Dictionary<string, object> pack = new Dictionary<string, object>();

			try
			{
				// Android Application Information(AndroidManifest.xml)
				{
					XmlDocument doc = new XmlDocument();
					// A null XmlResolver stops the loader from fetching external DTDs or entities
					// referenced by the file.
					doc.XmlResolver = null;
					doc.Load( path + "/AndroidManifest.xml" );

					XmlNamespaceManager nsmgr = new XmlNamespaceManager( doc.NameTable );
					// The android prefix must be bound here for the android:versionCode and
					// android:versionName XPath expressions to resolve.
					nsmgr.AddNamespace( "android", "http://schemas.android.com/apk/res/android" );

					string packageName = Util.GetXPathValue( doc, "/manifest/@package", "", nsmgr );
					string versionCode = Util.GetXPathValue( doc, "/manifest/@android:versionCode", "", nsmgr );
					string versionName = Util.GetXPathValue( doc, "/manifest/@android:versionName", "", nsmgr );

					pack.Add( "package", packageName );
					pack.Add( "version_code", versionCode );
					pack.Add( "version_name", versionName );
				}

				// Android Theme Information
				{
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.Load( path + "/res/values/strings.xml" );

					XmlNamespaceManager nsmgr = new XmlNamespaceManager( doc.NameTable );
					nsmgr.AddNamespace( "android", "http://schemas.android.com/apk/res/android" );

					string theme = Util.GetXPathValue( doc, "/resources/string[@name = 'theme_title']/text()", "", nsmgr );
					string app = Util.GetXPathValue( doc, "/resources/string[@name = 'app_name']/text()", "", nsmgr );

					pack.Add( "theme", theme );
					pack.Add( "app", app );
				}

				// Android pack Icon Image
				{
					// The candidates are checked in a fixed order, and each one that exists
					// overwrites iconSrc, so the last match wins. For example,
					// drawable-hdpi-v4/ic_launcher.png beats drawable-hdpi/icon.png. The stored
					// path is relative ("theme/template/" + folder name), not the absolute path
					// that was tested.
					string iconPath = "/res/drawable/icon.png";
					string iconSrc = "";
					if( IsFileExist( path + iconPath ) )
					{
						iconSrc = "theme/template/" + dir + iconPath;
					}

					iconPath = "/res/drawable/ic_launcher.png";
					if( IsFileExist( path + iconPath ) )
					{
						iconSrc = "theme/template/" + dir + iconPath;
					}

					iconPath = "/res/drawable-hdpi/icon.png";
					if( IsFileExist( path + iconPath ) )
					{
						iconSrc = "theme/template/" + dir + iconPath;
					}

					iconPath = "/res/drawable-hdpi/ic_launcher.png";
					if( IsFileExist( path + iconPath ) )
					{
						iconSrc = "theme/template/" + dir + iconPath;
					}
					iconPath = "/res/drawable-hdpi-v4/icon.png";
					if( IsFileExist( path + iconPath ) )
					{
						iconSrc = "theme/template/" + dir + iconPath;
					}

					iconPath = "/res/drawable-hdpi-v4/ic_launcher.png";
					if( IsFileExist( path + iconPath ) )
					{
						iconSrc = "theme/template/" + dir + iconPath;
					}

					// Default Image
					if( iconSrc.Equals( "" ) )
					{
						// With no candidate found, the default img/icon.png is used.
						pack.Add( "icon", "img/icon.png" );
					}
					// Exist Image
					else
					{
						pack.Add( "icon", iconSrc );
					}
				}
			}
			catch( Exception )
			{
				// Any read or parse error throws away the partly filled dictionary and returns
				// null, and LoadTemplateList then skips that folder.
				return null;
			}

			return pack;
		}

		/// <summary>
		/// 파일 존재여부
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		bool IsFileExist( string path )
		{
			FileInfo fileInfo = new System.IO.FileInfo( path );

			return fileInfo.Exists;
		}

		/// <summary>
		/// 테마 정보 출력
		/// </summary>
		/// <param name="e"></param>
		public void List_OnSelect( MEvent e )
		{
			int index = mRepeat.SelectedIndex();
			// If info is null, every caption and the icon are left as they are.
			TemplateListItem info = ( TemplateListItem )mTemplateListItems.GetAt( index );

			// Android Template Title and start Page Change
			if( info != null )
			{
				// 텍스트 컨트롤
				XFormsControl capPackage = mWindow.All("capPackage");
				XFormsControl capVerCode = mWindow.All("capVerCode");
				XFormsControl capVerName = mWindow.All("capVerName");
				XFormsControl capTheme = mWindow.All("capTheme");
				XFormsControl capApp = mWindow.All("capApp");
				XFormsControl iconPage = mWindow.All("iconPage");

				//패키지
				{
					// Each caption shows a Korean label followed by the value stored by
					// GetPackageInfo, which may be empty.
					string mstring = info.Data["package"].ToString();
					capPackage.Value("패키지이름 : " + mstring);
					capPackage.Redraw();
				}
				//버전코드
				{
					string mstring = info.Data["version_code"].ToString();
					capVerCode.Value("버전코드 : " + mstring);
					capVerCode.Redraw();
				}
				//버전이름
				{
					string mstring = info.Data["version_name"].ToString();
					capVerName.Value("버전이름 : " + mstring);
					capVerName.Redraw();
				}
				//테마이름
				{
					string mstring = info.Data["theme"].ToString();
					capTheme.Value("테마이름 : " + mstring);
					capTheme.Redraw();
				}
				//앱이름
				{
					string mstring = info.Data["app"].ToString();
					capApp.Value("앱이름 : " + mstring);
					capApp.Redraw();
				}
				//아이콘 이미지
				iconPage.Value(info.Data["icon"]);
				iconPage.Redraw();
			}
		}


		#region 템플릿 선택 버튼

		/// <summary>
		/// Each of the eleven tab handlers changes only the tab strip image. All of them load the
		/// same form/Emot.jalsafen into the Page window and redraw it.
		/// </summary>
		public void TemplateTab1_OnClick( MEvent e )
		{
			mWindow.All("template_tab_img").Value("../img/tab_t_normal.png");
			mWindow.All("template_tab_img").Redraw();

			mPage.Load("form/Emot.jalsafen");
			mPage.Redraw();
		}

		public void TemplateTab2_OnClick( MEvent e )
		{
			mWindow.All("template_tab_img").Value("../img/tab_t_main.png");
			mWindow.All("template_tab_img").Redraw();

			mPage.Load("form/Emot.jalsafen");
			mPage.Redraw();
		}

		public void TemplateTab3_OnClick( MEvent e )
		{
			mWindow.All("template_tab_img").Value("../img/tab_t_chatroom.png");
			mWindow.All("template_tab_img").Redraw();

			mPage.Load("form/Emot.jalsafen");
			mPage.Redraw();
		}

		public void TemplateTab4_OnClick( MEvent e )
		{
			mWindow.All("template_tab_img").Value("../img/tab_t_media.png");
			mWindow.All("template_tab_img").Redraw();

			mPage.Load("form/Emot.jalsafen");
			mPage.Redraw();
		}

		public void TemplateTab5_OnClick( MEvent e )
		{
			mWindow.All("template_tab_img").Value("../img/tab_t_chat_list.png");
			mWindow.All("template_tab_img").Redraw();

			mPage.Load("form/Emot.jalsafen");
			mPage.Redraw();
		}

		public void TemplateTab6_OnClick( MEvent e )
		{
			mWindow.All("template_tab_img").Value("../img/tab_t_friend_list.png");
			mWindow.All("template_tab_img").Redraw();

			mPage.Load("form/Emot.jalsafen");
			mPage.Redraw();
		}

		public void TemplateTab7_OnClick( MEvent e )
		{
			mWindow.All("template_tab_img").Value("../img/tab_t_mini_profile.png");
			mWindow.All("template_tab_img").Redraw();

			mPage.Load("form/Emot.jalsafen");
			mPage.Redraw();
		}

		public void TemplateTab8_OnClick( MEvent e )
		{
			mWindow.All("template_tab_img").Value("../img/tab_t_friend_reco.png");
			mWindow.All("template_tab_img").Redraw();

			mPage.Load("form/Emot.jalsafen");
			mPage.Redraw();
		}

		public void TemplateTab9_OnClick( MEvent e )
		{
			mWindow.All("template_tab_img").Value("../img/tab_t_setting.png");
			mWindow.All("template_tab_img").Redraw();

			mPage.Load("form/Emot.jalsafen");
			mPage.Redraw();
		}

		public void TemplateTab10_OnClick( MEvent e )
		{
			mWindow.All("template_tab_img").Value("../img/tab_t_lock.png");
			mWindow.All("template_tab_img").Redraw();

			mPage.Load("form/Emot.jalsafen");
			mPage.Redraw();
		}

		public void TemplateTab11_OnClick( MEvent e )
		{
			mWindow.All("template_tab_img").Value("../img/tab_t_more.png");
			mWindow.All("template_tab_img").Redraw();

			mPage.Load("form/Emot.jalsafen");
			mPage.Redraw();
		}

		#endregion


		#region 템플릿 리스트 클래스

		/// <summary>
		/// 개별 템플릿 리스트 아이템 클래스
		/// </summary>
		public class TemplateListItem : MData
		{
			/// <summary>
			/// A row has either Group set, making it a header row, or Data set, making it a
			/// template row. Each constructor sets only one of the two.
			/// </summary>
			public string Group;
			public Dictionary<string, object> Data;

			public TemplateListItem( Dictionary<string, object> data )
			{
				Data = data;
			}

			public TemplateListItem( string group )
			{
				Group = group;
			}

			/// <summary>
			/// Bind fills the row's controls only when clean is true. The background of a template
			/// row is set on every call, even when clean is false.
			/// </summary>
			public override int Bind( XFormsRepeat.Item item, int index, bool clean, bool selected )
			{
				if( clean )
				{
					if( Group == null )
					{
						item.ById( "ItemName" ).Value( Data[ "theme" ] );
						item.ById( "ItemPackage" ).Value( Data[ "package" ] );
						// The version shows as "v" followed by version_name.
						item.ById( "ItemVer" ).Value( "v" + Data[ "version_name" ] );
						item.ById( "ItemIcon" ).Value( Data[ "icon" ] );
					}
					else
					{
						item.ById( "GroupName" ).Value( Group );
					}
				}

				if( Group == null )
				{
					if( selected )
					{
						// The selected template row gets a color whose alpha byte is 0x33, which
						// makes it partly transparent.
						item.ById( "ItemSelection" ).Style().BackgroundColor = 0x33009DC3;
					}
					else
					{
						// Unselected rows get background 0x00000000 whether their index is even or
						// odd.
						if( index % 2 == 0 )
						{
							item.ById( "ItemSelection" ).Style().BackgroundColor = 0x00000000;
						}
						else
						{
							item.ById( "ItemSelection" ).Style().BackgroundColor = 0x00000000;
						}

					}
				}
				return -1;
			}

			/// <summary>
			/// Names the repeat template used for this row: ItemTemplate for a template row,
			/// ItemGroup for a group header.
			/// </summary>
			public override string Item()
			{
				if( Group == null )
				{
					return "ItemTemplate";
				}
				else
				{
					return "ItemGroup";
				}
			}
		}

		#endregion
	}	
}
