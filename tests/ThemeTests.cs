// The theme import from the phone (ImportThemeForm, theme/*.cmd) and the theme maker
// (ProjectThemeForm, TemplateView, the build through the stand-in theme-build service).
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using BrileRex;
using JalvoVan.Framework;
using Xunit;

[Collection("ui")]
public class ThemeTests
{
    /// <summary>
    /// The APK's path on the phone; it also names the file aapt writes under the phone folder.
    /// </summary>
    const string Apk = "/data/app/com.test.theme.blue-1.apk";
    /// <summary>
    /// Ends in a slash so test paths can be appended by concatenation.
    /// </summary>
    static readonly string Template = Theme("template/com.test.theme.blue/");

    public ThemeTests()
    {
        // xUnit builds the class for each test, so each one starts with a new config.cfg, PATH and
        // JAVA_HOME and without the template, temp and import folders a previous import left.
        Ui.WriteConfig();
        // the xdg-open stand-in runs the xprint.cmd that the import writes, with the java stand-in
        Environment.SetEnvironmentVariable("PATH", Net.Repo("stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("JAVA_HOME", Net.Repo("stubs/java"));
        foreach (string d in new[] { "template", "temp", "import" })
            if (Directory.Exists(Theme(d))) Directory.Delete(Theme(d), true);
    }

    static string Theme(string path)
    {
        return Path.Combine(Ui.AppPath, "theme", path);
    }

    static string NewFolder(string name)
    {
        // The Guid suffix gives every call its own folder under the temp path.
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid())).FullName;
    }

    /// <summary>
    /// The phone's storage (the folder ADB_PHONE names) with th.lst naming the theme APK, and that
    /// APK unless left out: aapt packs two drawables, two colors (one a color file) and three strings
    /// (one with markup characters). A plain theme has only its default drawable and its strings: no
    /// res/color, no colors and no drawable-hdpi.
    /// </summary>
    static void MakePhone(bool withApk, bool plain = false)
    {
        string phone = NewFolder("phone"), src = NewFolder("apk");
        // The phone folder mirrors the phone's file system: th.lst under sdcard/podpang, the APK
        // under data/app.
        Directory.CreateDirectory(phone + "/sdcard/podpang");
        Directory.CreateDirectory(phone + "/data/app");
        File.WriteAllText(phone + "/sdcard/podpang/th.lst", Apk + "\n");
        Directory.CreateDirectory(src + "/res/drawable");
        Directory.CreateDirectory(src + "/res/drawable-hdpi-v4");
        Directory.CreateDirectory(src + "/res/values");
        Directory.CreateDirectory(src + "/res/color");
        File.WriteAllText(src + "/res/color/text_color.xml", "<selector><item/></selector>");
        using (Bitmap b = new Bitmap(8, 8))
        {
            b.Save(src + "/res/drawable/icon.png", ImageFormat.Png);
            b.Save(src + "/res/drawable-hdpi-v4/bg_main.png", ImageFormat.Png);
        }
        File.WriteAllText(src + "/AndroidManifest.xml", "<manifest package=\"com.test.theme.blue\"/>");
        File.WriteAllText(src + "/res/values/strings.xml", "<resources><string name=\"app_name\">테마앱</string><string name=\"theme_title\">파란 테마</string><string name=\"tagline\">Kim\\'s sky &amp; sea &lt;3</string></resources>");
        File.WriteAllText(src + "/res/values/colors.xml", "<resources><color name=\"title_color\">#ff336699</color></resources>");
        if (plain)
        {
            Directory.Delete(src + "/res/color", true);
            Directory.Delete(src + "/res/drawable-hdpi-v4", true);
            File.Delete(src + "/res/values/colors.xml");
        }
        if (withApk)
        {
            // aapt packs the manifest and res folder into the APK at phone + Apk; a nonzero exit
            // code fails the test here rather than later in the import.
            Process aapt = Process.Start(new ProcessStartInfo("aapt", "package -M " + src + "/AndroidManifest.xml -S " + src + "/res -F " + phone + Apk) { UseShellExecute = false });
            aapt.WaitForExit();
            Assert.Equal(0, aapt.ExitCode);
        }
        // Set last, so the folder is complete before ADB_PHONE names it.
        Environment.SetEnvironmentVariable("ADB_PHONE", phone);
    }

    /// <summary>
    /// Opens the theme import from the main screen and runs it to its end; returns what it showed.
    /// </summary>
    static string Import(MainForm form)
    {
        Ui.Click(form, Ui.Window(form).All("THEME_IMPORT_BTN"));
        // The wait covers both the form field being set and the form being shown.
        Ui.Until(() => form.mImportThemeForm != null && form.mImportThemeForm.Visible);
        RichTextBox text = Ui.Field<RichTextBox>(form.mImportThemeForm, "richTextBox");
        Ui.Field<Button>(form.mImportThemeForm, "btnImport").PerformClick();
        // Up to 60 s is allowed for DONE to appear in the log box.
        Ui.Until(() => text.Text.Contains("DONE"), 60000);
        string shown = text.Text;
        form.mImportThemeForm.Close();
        return shown;
    }

    static XFormsAppWindow OpenThemeMaker(MainForm form)
    {
        Ui.Click(form, Ui.Window(form).All("THEME_PROJECT_BTN"));
        Ui.Until(() => form.mProjectThemeForm != null && form.mProjectThemeForm.Visible);
        // Pumps 300 ms of messages so the maker's window can finish loading before its controls
        // are read.
        Ui.Pump(300);
        return Ui.Field<XFormsAppWindow>(form.mProjectThemeForm, "mWindow");
    }

    /// <summary>
    /// Drops the folder on the theme maker as the desktop does; returns the text of the message box
    /// shown meanwhile (answered at once), or null when none showed.
    /// </summary>
    static string Drop(XFormsAppWindow window, string folder)
    {
        // A WinForms timer ticks on this thread; while a modal box runs its own message loop
        // inside the drop handler, the tick finds the box, reads its private msgbox_text field and
        // sets DialogResult to OK to close it.
        string shown = null;
        Timer timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            foreach (Form f in Application.OpenForms)
            {
                // Only a modal form counts, which leaves the main form and the theme maker alone.
                if (!f.Modal) continue;
                shown = (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                f.DialogResult = DialogResult.OK;
                return;
            }
        };
        timer.Start();
        DataObject data = new DataObject(DataFormats.FileDrop, new[] { folder });
        // OnDragDrop is protected, so it is called by reflection on the window's native view with
        // a file-drop DataObject holding the one folder.
        typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(window.NativeView(), new object[] { new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });
        // Stopped after the drop returns, so only a box shown during the handler is answered;
        // shown stays null if none was.
        timer.Stop();
        return shown;
    }

    static string Project()
    {
        // The project folder holds only a manifest with the theme's package name.
        string project = NewFolder("project");
        File.WriteAllText(project + "/AndroidManifest.xml", "<manifest package=\"com.test.theme.blue\"/>");
        return project;
    }

    [Fact]
    public void ImportFromThePhoneBuildsTheTemplate()
    {
        MakePhone(true);
        Ui.Run(form => Import(form));
        // The import must copy both drawables and add a .classpath to the template.
        Assert.True(File.Exists(Template + "res/drawable/icon.png"));
        Assert.True(File.Exists(Template + "res/drawable-hdpi-v4/bg_main.png"));
        Assert.True(File.Exists(Template + ".classpath"));
        string strings = File.ReadAllText(Template + "res/values/strings.xml");
        Assert.Contains("<string name=\"app_name\">테마앱</string>", strings);
        Assert.Contains("<string name=\"theme_title\">파란 테마</string>", strings);
        Assert.Contains("<color name=\"title_color\">#ff336699</color>", File.ReadAllText(Template + "res/values/colors.xml"));
        // decoded from the APK's binary XML (xprint.cmd)
        XmlDocument manifest = new XmlDocument();
        manifest.Load(Template + "AndroidManifest.xml");
        Assert.Equal("com.test.theme.blue", manifest.DocumentElement.GetAttribute("package"));
        XmlDocument color = new XmlDocument();
        color.Load(Template + "res/color/text_color.xml");
        Assert.Equal("item", color.DocumentElement.FirstChild.Name);
        XmlDocument values = new XmlDocument();
        values.Load(Template + "res/values/strings.xml");
        // The markup in the source string, an escaped quote and entities, must come back as plain
        // text after parsing.
        Assert.Equal("Kim's sky & sea <3", values.SelectSingleNode("/resources/string[@name='tagline']").InnerText);
    }

    [Fact]
    public void AThemeWithoutColorsOrHdpiPicturesIsImported()
    {
        // The plain theme has no res/color, colors.xml or drawable-hdpi-v4; the import must still
        // produce the manifest and strings.
        MakePhone(true, true);
        Ui.Run(form => Import(form));
        Assert.True(File.Exists(Template + "res/drawable/icon.png"));
        XmlDocument manifest = new XmlDocument();
        manifest.Load(Template + "AndroidManifest.xml");
        Assert.Equal("com.test.theme.blue", manifest.DocumentElement.GetAttribute("package"));
        Assert.Contains("<string name=\"theme_title\">파란 테마</string>", File.ReadAllText(Template + "res/values/strings.xml"));
    }

    [Fact]
    public void ClosingTheImportWhileItRunsLetsItFinish()
    {
        MakePhone(true);
        Ui.Run(form =>
        {
            Ui.Click(form, Ui.Window(form).All("THEME_IMPORT_BTN"));
            Ui.Until(() => form.mImportThemeForm != null && form.mImportThemeForm.Visible);
            Ui.Field<Button>(form.mImportThemeForm, "btnImport").PerformClick();
            // Closed right after the import starts; the import thread is read from the closed form
            // and the test waits up to 60 s for it to end.
            form.mImportThemeForm.Close();
            System.Threading.Thread import = Ui.Field<System.Threading.Thread>(form.mImportThemeForm, "mImportThread");
            Ui.Until(() => !import.IsAlive, 60000);
        });
        // The manifest in the template shows the import ran to its end after the close.
        Assert.True(File.Exists(Template + "AndroidManifest.xml"));
    }

    [Fact]
    public void AnApkMissingOnThePhoneStopsWithItsMessage()
    {
        MakePhone(false);
        string shown = null;
        Ui.Run(form => shown = Import(form));
        // th.lst still names the APK but no file was packed, so the import must show the
        // missing-object message and leave no template folder.
        Assert.Contains("remote object '" + Apk + "' does not exist", shown);
        Assert.False(Directory.Exists(Template));
    }

    [Fact]
    public void TheThemeMakerListsTheImportedTemplate()
    {
        MakePhone(true);
        Ui.Run(form =>
        {
            Import(form);
            // an import that stopped before the manifest leaves a folder that is no template
            Directory.CreateDirectory(Theme("template/com.test.theme.half/res/values"));
            File.Copy(Theme("proto/strings.xml"), Theme("template/com.test.theme.half/res/values/strings.xml"));
            XFormsAppWindow w = OpenThemeMaker(form);
            Assert.Equal("패키지이름 : com.test.theme.blue", w.All("capPackage").Value());
            // Debian's aapt can't give the APK android:versionCode or versionName (no android.jar).
            Assert.Equal("버전코드 : ", w.All("capVerCode").Value());
            Assert.Equal("테마이름 : 파란 테마", w.All("capTheme").Value());
            Assert.Equal("앱이름 : 테마앱", w.All("capApp").Value());
            XFormsRepeat list = (XFormsRepeat)w.All("List");
            Assert.Equal(1, list.ChildCount());
            Assert.Equal("파란 테마", ((XFormsRepeat.Item)list.ChildAt(0)).ById("ItemName").Value());

            // each tab shows its picture and opens its screen (the first tab's picture shows at first)
            for (int tab = 11; tab >= 1; tab--)
            {
                object before = w.All("template_tab_img").Value();
                Rect r = w.All("TemplateTab" + tab).WindowRect(null);
                int x = r.left + r.width() / 2, y = r.top + r.height() / 2;
                // A press and release at the tab's centre, fed straight to the window's touch
                // handler.
                w.nativeTouchEvent(new MotionEvent(MotionEvent.ACTION_DOWN, x, y, 0));
                w.nativeTouchEvent(new MotionEvent(MotionEvent.ACTION_UP, x, y, 0));
                Ui.Until(() => !before.Equals(w.All("template_tab_img").Value()));
            }
            Assert.True(form.mProjectThemeForm.Visible);
            form.mProjectThemeForm.Close();
        });
    }

    [Fact]
    public void ADroppedProjectIsBuiltAndTheAnswerShown()
    {
        int port = Net.FreePort();
        // The theme-build script gets its own free port and a fresh folder; the program's
        // THEME_BUILD_URL is pointed at it inside the run.
        Process service = Net.StandIn("stubs/themebuild.py", port + " " + NewFolder("themebuild"));
        try
        {
            Ui.Run(form =>
            {
                MainForm.Config.THEME_BUILD_URL = "http://127.0.0.1:" + port;
                string shown = Drop(OpenThemeMaker(form), Project());
                // The shown text must start with the build-done text and end with the file and
                // user counts.
                Assert.StartsWith("테마 빌드 완료: ", shown);
                Assert.EndsWith("(파일 1개, 사용자 1)", shown);
                form.mProjectThemeForm.Close();
            });
        }
        finally
        {
            // Killed in finally so the script doesn't outlive a failing test.
            service.Kill();
        }
    }

    [Fact]
    public void AFailedUploadShowsNothing()
    {
        Ui.Run(form =>
        {
            // A free port with nothing listening, so the upload's connection is refused.
            MainForm.Config.THEME_BUILD_URL = "http://127.0.0.1:" + Net.FreePort(); // nothing listens
            // Null means the failure showed no message box.
            Assert.Null(Drop(OpenThemeMaker(form), Project()));
            form.mProjectThemeForm.Close();
        });
    }
}
