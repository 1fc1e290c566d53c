/*
 * Drives the window through its picture feed, camera feed, clock and culture, and checks that the
 * program exits once a client process does. Each test builds a Ui from command-line arguments and
 * pumps the window's own message loop until the controls show the expected state. Ui.Dispose then
 * stops the camera and the clock.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Rain.Model;
using Xunit;

namespace VideoLive.Tests
{
    /// <summary>
    /// Each picture differs only in width, so videoPlayer.Image.Width tells which file was shown
    /// last.
    /// </summary>
    public class PictureFeedTests
    {
        [Fact]
        public void PicturesAppearInOrderAndVanish()
        {
            using (var ui = new Ui("pictures", "any", ""))
            {
                var videoPlayer = ui.Get<PictureBox>("videoPlayer");
                Assert.False(ui.Get<PictureBox>("pbVideo").Visible);
                var first = Pictures.Write("0000000001.jpg", 31);
                // A shown file is deleted, so its absence proves it was consumed and not just
                // read.
                Assert.True(Ui.WaitFor(() => videoPlayer.Image?.Width == 31 && !File.Exists(first)));
                Pictures.Write("0000000003.jpg", 33);
                // With 2 missing, 3 waits: after 300 ms the image is still 31 wide.
                Ui.Pump(300);
                Assert.Equal(31, videoPlayer.Image.Width);
                Pictures.Write("0000000002.jpg", 32);
                // Writing 2 releases both pictures in order, ending on 33 with the folder emptied.
                Assert.True(Ui.WaitFor(() => videoPlayer.Image?.Width == 33 && Directory.GetFiles(Pictures.Folder, "*.jpg").Length == 0));
                // The next number is missing but 1 is there: the feed starts again from 1.
                Pictures.Write("0000000001.jpg", 34);
                Assert.True(Ui.WaitFor(() => videoPlayer.Image?.Width == 34));
                Pictures.Write("0000000002.jpg", 35);
                Assert.True(Ui.WaitFor(() => videoPlayer.Image?.Width == 35));
            }
        }

        [Fact]
        public void AFileStillBeingWrittenIsTriedAgainAtAPaceAndShownOnceWhole()
        {
            using (var ui = new Ui("pictures", "any", ""))
            {
                var path = Path.Combine(Directory.CreateDirectory(Pictures.Folder).FullName, "0000000001.jpg");
                // FileShare.None keeps the file unreadable while the stream is open, so each
                // attempt to load it fails.
                using (new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    Ui.Pump(300);
                    var cpu = Process.GetCurrentProcess().TotalProcessorTime;
                    Ui.Pump(1000);
                    // Less than 500 ms of CPU over a second of pumping shows that the failed load
                    // is retried at a pace and not in a tight loop.
                    Assert.InRange((Process.GetCurrentProcess().TotalProcessorTime - cpu).TotalMilliseconds, 0, 500);
                }
                Pictures.Write("0000000001.jpg", 36);
                Assert.True(Ui.WaitFor(() => ui.Get<PictureBox>("videoPlayer").Image?.Width == 36 && !File.Exists(path)));
            }
        }

        [Fact]
        public void PicturesShowInTheEnlargedViewThroughTheWindowsThread()
        {
            // Makes any control touched from another thread throw, so a picture set from a worker
            // thread in the enlarged view cannot pass unnoticed.
            Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                using (var ui = new Ui("pictures", "any", ""))
                {
                    Ui.Pointer(new Point(160, 200), ui.Video);
                    Ui.Pointer(new Point(10, 10), ui.Get<PictureBox>("pbMax"), "click 1");
                    var path = Pictures.Write("0000000001.jpg", 37);
                    Assert.True(Ui.WaitFor(() => ui.Get<PictureBox>("videoPlayer").Image?.Width == 37 && !File.Exists(path)));
                }
            }
            finally
            {
                // The flag is static, so it is reset for the tests that follow.
                Control.CheckForIllegalCrossThreadCalls = false;
            }
        }
    }

    public class FeedTests
    {
        [Fact]
        public void CameraStartsAtOneFrameASecondAndTheClockKeepsTime()
        {
            using (var ui = new Ui("camera", Pictures.Write("camera.png", 20)))
            {
                var watch = Stopwatch.StartNew();
                var camera = (AForge.Video.DirectShow.VideoCaptureDevice)((AForge.Controls.VideoSourcePlayer)ui.Field("videoSourcePlayer")).VideoSource;
                Assert.Equal(1, camera.DesiredFrameRate);
                Assert.False(ui.Get<PictureBox>("pbVideo").Visible);
                var frames = 0;
                camera.NewFrame += (sender, e) => frames += e.Frame.Width == 20 ? 1 : 0;
                Assert.True(Ui.WaitFor(() => ui.Get<Label>("liveTimeMin").Text == "00:00:03"));
                Assert.InRange(watch.ElapsedMilliseconds, 2500, 3500);
                // At one frame a second, the clock's three seconds should take about three
                // seconds, and the handler should see two to four frames of the 20-wide picture.
                Assert.InRange(frames, 2, 4);
            }
        }

        [Fact]
        public void AnEmptyMonikerSkipsTheCameraButStartsTheClock()
        {
            using (var ui = new Ui("camera", ""))
            {
                // An empty moniker leaves the player without a source and keeps the placeholder
                // shown, yet the clock still ticks.
                Assert.Null(((AForge.Controls.VideoSourcePlayer)ui.Field("videoSourcePlayer")).VideoSource);
                Assert.True(ui.Get<PictureBox>("pbVideo").Visible);
                Assert.True(Ui.WaitFor(() => ui.Get<Label>("liveTimeMin").Text == "00:00:01"));
            }
        }

        [Fact]
        public void TheClockPrintsEveryHourDigitFrom100HoursOn()
        {
            using (var ui = new Ui())
            {
                // Sets 100 hours and 59 seconds (360059 s); one tick gives 360060 s, which must
                // print as 100:01:00 with all three hour digits.
                typeof(VideoControl).GetField("time", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(ui.Video, 100L * 3600 + 59);
                Assert.True(Ui.WaitFor(() => ui.Get<Label>("liveTimeMax").Text == "100:01:00"));
            }
        }

        [Fact]
        public void TheLabelReadsInTheCultureGivenAndFollowsCultureChanged()
        {
            using (var ui = new Ui("pictures", "", "zh-CN"))
            {
                var lblVideo = ui.Get<Label>("lblVideo");
                Assert.Equal("暂无视频", lblVideo.Text);
                Assert.True(lblVideo.Visible);
                ui.Video.Pull2("", "en");
                // ChangeCulture raises CultureChanged synchronously, so the English text can be
                // checked without pumping messages.
                ResourcesManager.ChangeCulture("en");
                Assert.Equal("No video", lblVideo.Text);
            }
        }
    }

    /// <summary>
    /// The trait lets a run filter this test in or out, since it starts real processes from the
    /// output folder.
    /// </summary>
    [Trait("Run", "Watchdog")]
    public class WatchdogTests
    {
        [Fact]
        public void TheProgramEndsOnceTheClientEnds()
        {
            var folder = System.AppDomain.CurrentDomain.BaseDirectory;
            var client = Process.Start(Path.Combine(folder, "RainClassroom"), "sleep 3");
            var program = Process.Start("mono", Path.Combine(folder, "VideoLive.exe"));
            Assert.False(program.WaitForExit(2000));
            client.WaitForExit();
            // The program must still be running two seconds in while the client sleeps, then exit
            // within 2.5 seconds of the client ending.
            Assert.True(program.WaitForExit(2500));
        }
    }
}
