/*
 * Pulls a short FFmpeg test clip served over HTTP on the loopback address and checks what the
 * window shows. LiveServer renders two seconds of a 160x120 pattern at five frames a second into a
 * temp folder and serves that folder. As a class fixture, it is built once for all LiveTests and
 * killed afterwards.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace VideoLive.Tests
{
    /// <summary>
    /// The live server's stand-in: python3's http.server on the address that App.config's LiveBase
    /// names, holding two seconds of FFmpeg's test pattern.
    /// </summary>
    public sealed class LiveServer : IDisposable
    {
        private readonly Process server;

        public LiveServer()
        {
            var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "videolive-live", "evtarenlive")).Parent.FullName;
            Process.Start("ffmpeg", "-loglevel error -y -f lavfi -i testsrc=size=160x120:rate=5 -t 2 -c:v flv1 " + Path.Combine(root, "evtarenlive", "test.flv")).WaitForExit();
            server = Process.Start(new ProcessStartInfo("python3", $"-m http.server 8765 --bind 127.0.0.1 --directory {root}") { UseShellExecute = false, RedirectStandardError = true });
            // Gives the server a second to start listening before the first pull.
            Thread.Sleep(1000);
        }

        public void Dispose() => server.Kill();
    }

    public class LiveTests : IClassFixture<LiveServer>
    {
        [Fact]
        public void PullShowsTheStreamsFramesFromTheStart()
        {
            using (var ui = new Ui("pull", "rtmp://any/evtarenlive/test.flv", "zh-CN"))
            {
                var videoPlayer = ui.Get<PictureBox>("videoPlayer");
                Assert.False(ui.Get<PictureBox>("pbVideo").Visible);
                // The player thread ends once the clip is fully decoded, so the image left in the
                // player is a frame from it.
                Assert.True(Ui.WaitFor(() => !((Thread)ui.Field("thPlayer")).IsAlive));
                var frame = (Bitmap)videoPlayer.Image;
                Assert.Equal(new Size(160, 120), frame.Size);
                // The test pattern's colour bars: red at the left, then green further on.
                Assert.Equal(Color.FromArgb(255, 0, 255, 0).ToArgb(), frame.GetPixel(100, 30).ToArgb());
            }
        }

        [Fact]
        public void PullPutsTheNameAfterEvtarenliveOnTheConfiguredBase()
        {
            using (var ui = new Ui())
            {
                ui.Video.Pull("rtmp://other.host/app/evtarenlive/room 7", "");
                // Host and application are dropped: everything after evtarenlive/ is kept, space
                // included, and appended to the base address.
                Assert.Equal("http://127.0.0.1:8765/evtarenlive/room 7", ui.Field("_Url"));
                Assert.False(ui.Get<PictureBox>("pbVideo").Visible);
            }
        }

        [Fact]
        public void AnEmptyUrlStartsNothingAndAMissingStreamEndsDecodingOnly()
        {
            using (var ui = new Ui("pull", "", "zh-CN"))
            {
                // An empty URL creates no player thread and leaves the placeholder shown.
                Assert.Null(ui.Field("thPlayer"));
                Assert.True(ui.Get<PictureBox>("pbVideo").Visible);
            }
            using (var ui = new Ui("pull", "rtmp://any/evtarenlive/missing.flv", "zh-CN"))
            {
                Assert.True(Ui.WaitFor(() => !((Thread)ui.Field("thPlayer")).IsAlive));
                Ui.Pump(500);
                // A stream that cannot be opened ends the player thread, but the window stays open
                // and no image is set.
                Assert.True(ui.Form.Visible);
                Assert.Null(ui.Get<PictureBox>("videoPlayer").Image);
            }
        }
    }
}
