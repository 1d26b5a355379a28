// The talk-service stand-in (stubs/talk) on a free loopback port, with its own copy of the data.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;

public class TalkService : IDisposable
{
    public readonly string Url;
    public readonly string DataFile = Path.GetTempFileName();
    private readonly Process process;

    public TalkService()
    {
        int port = Net.FreePort();
        Url = "http://127.0.0.1:" + port;
        process = Net.StandIn("stubs/talk/talk.py", port + " \"" + DataFile + "\"");
    }

    /// <summary>
    /// Starts the talk data afresh and pairs BrileRex with the account: the phone stand-in (stubs/phone) writes config.cfg; extra
    /// entries then replace its values.
    /// </summary>
    public void Pair(Hashtable extra = null)
    {
        File.Copy(Net.Repo("stubs/talk/talk-data.json"), DataFile, true);
        Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Ui.AppPath, "PairedPhone.exe") + "\" " + Url + " \"" + Ui.AppPath + "\"") { UseShellExecute = false }).WaitForExit();
        if (extra == null) return;
        string path = Path.Combine(Ui.AppPath, "config.cfg");
        Hashtable config = Common.Util.ReadHashtable(path);
        foreach (DictionaryEntry e in extra) config[e.Key] = e.Value;
        Common.Util.WriteHashtable(path, config);
    }

    public void Dispose()
    {
        process.Kill();
        process.WaitForExit();
        File.Delete(DataFile);
    }
}
