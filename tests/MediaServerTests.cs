// PCVServer's pages on a running media server (SServer.Program.start), with Debian's ffmpeg as
// ffmpegs.exe and the xdg-open stand-in first on PATH.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Xunit;

/// <summary>
/// Class fixture: puts the stubs folder first on PATH, fills a fresh temp folder with a 200x100
/// PNG, a file without extension, a 22 s video with sound and a 6 s video with bt709 colour tags,
/// then starts the server on a background thread and polls until it accepts a connection.
/// </summary>
public class MediaServer
{
    public int Port = Net.FreePort();
    public string Folder = Path.Combine(Path.GetTempPath(), "pcv-media-" + Guid.NewGuid().ToString("N"));

    public MediaServer()
    {
        Environment.SetEnvironmentVariable("PATH", Net.Repo("stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
        Directory.CreateDirectory(Folder);
        using (Bitmap b = new Bitmap(200, 100)) b.Save(Path.Combine(Folder, "pic.png"), ImageFormat.Png);
        File.WriteAllText(Path.Combine(Folder, "noext"), "x");
        Process.Start("ffmpeg", "-loglevel error -f lavfi -i testsrc=size=320x240:rate=25 -f lavfi -i sine -t 22 -c:v libx264 -pix_fmt yuv420p -c:a aac -y \"" + Path.Combine(Folder, "v.mp4") + "\"").WaitForExit();
        Process.Start("ffmpeg", "-loglevel error -f lavfi -i testsrc=size=320x240:rate=25 -t 6 -c:v libx264 -pix_fmt yuv420p -colorspace bt709 -color_primaries bt709 -color_trc bt709 -y \"" + Path.Combine(Folder, "c.mp4") + "\"").WaitForExit();

        // A background thread doesn't keep the test process alive at exit.
        Thread t = new Thread(() => SServer.Program.start(new[] { Common.Path.AppPath, "" + Port, Folder, "1234" }));
        t.IsBackground = true;
        t.Start();
        // Up to 100 tries 100 ms apart, about 10 s in all.
        for (int i = 0; i < 100; i++)
        {
            try { new TcpClient("127.0.0.1", Port).Close(); return; }
            catch (SocketException) { Thread.Sleep(100); }
        }
    }
}

public class MediaServerTests : IClassFixture<MediaServer>
{
    MediaServer m;

    public MediaServerTests(MediaServer m) { this.m = m; }

    [Fact]
    public void ServesFilesOfTheMediaFolder()
    {
        Assert.Equal("x", Net.Text(Net.Get(m.Port, "/noext")));
    }

    [Fact]
    public void DriveListHasTheRootMount()
    {
        string[] lines = Net.Text(Net.Get(m.Port, "/drv.cssp")).Split('\n');
        // The root mount's line starts with "/ " and has six space-separated fields.
        Assert.Contains(lines, l => l.StartsWith("/ ") && l.Split(' ').Length == 6);
    }

    [Fact]
    public void ThumbnailIsJpegInTheBoxWithTheAspect()
    {
        // The 200x100 picture fits the 120x90 box at scale min(120/200, 90/100) = 0.6, giving
        // 120x60 with the aspect kept.
        byte[] jpeg = Net.Body(Net.Get(m.Port, "/thumb.cssp?file=/pic.png&reqWidth=120&reqHeight=90"));
        using (Image thumb = Image.FromStream(new MemoryStream(jpeg)))
        {
            Assert.Equal(ImageFormat.Jpeg.Guid, thumb.RawFormat.Guid);
            Assert.Equal(120, thumb.Width);
            Assert.Equal(60, thumb.Height);
        }
    }

    [Fact]
    public void ThumbnailOfAFileWithoutExtensionAnswersNothing()
    {
        Assert.Empty(Net.Get(m.Port, "/thumb.cssp?file=/noext&reqWidth=100&reqHeight=100"));
    }

    /// <summary>
    /// Finds the PIDs of processes whose command line contains temp/&lt;id&gt;/ by scanning /proc;
    /// a process can end between the listing and the read, hence the IOException catch.
    /// </summary>
    static int[] Ffmpegs(string id)
    {
        return Directory.GetDirectories("/proc").Select(d => Path.GetFileName(d)).Where(p => p.All(char.IsDigit))
            .Where(p => { try { return File.ReadAllText("/proc/" + p + "/cmdline").Contains("temp/" + id + "/"); } catch (IOException) { return false; } })
            .Select(int.Parse).ToArray();
    }

    [Fact]
    public void LiveStreamsSegmentsAndStopLiveEndsFfmpeg()
    {
        string playlist = Net.Text(Net.Get(m.Port, "/live.cssp?file=/v.mp4&id=t1"));
        Assert.Equal(5, playlist.Split('\n').Count(l => l.StartsWith("#EXTINF"))); // 22 s: 4 x 5 s + 2 s
        Assert.Contains("/t1-1.ts", playlist);

        // MPEG-TS packets are 188 bytes and each starts with the sync byte 0x47, so bytes 0 and
        // 188 check the first two packets.
        byte[] ts = Net.Body(Net.Get(m.Port, "/t1-1.ts"));
        Assert.True(ts.Length > 188 * 10);
        Assert.Equal(0x47, ts[0]);
        Assert.Equal(0x47, ts[188]);
        Assert.NotEmpty(Ffmpegs("t1"));

        Net.Get(m.Port, "/stoplive.cssp");
        // stoplive must remove the id's temp folder at once; the ffmpeg processes then get up to
        // 15 s to end.
        Assert.False(Directory.Exists(Common.Path.MapPath("/temp/t1")));
        for (int i = 0; i < 150 && Ffmpegs("t1").Length > 0; i++) Thread.Sleep(100);
        Assert.Empty(Ffmpegs("t1"));
    }

    [Fact]
    public void AVideoWithColourTagsGetsItsPlaylist()
    {
        // ffmpeg describes it as "yuv420p(tv, bt709, progressive), 320x240": commas inside the brackets
        Assert.Contains("/t2-1.ts", Net.Text(Net.Get(m.Port, "/live.cssp?file=/c.mp4&id=t2")));
        // Stops the stream so no ffmpeg stays behind for other tests.
        Net.Get(m.Port, "/stoplive.cssp");
    }
}
