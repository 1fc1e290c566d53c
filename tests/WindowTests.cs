/*
 * Checks the window's layouts and pointer behaviour with real pointer moves. It covers the
 * placeholder's starting position, the hover buttons, enlarging to the primary screen and back,
 * dragging, and closing. A point given to Ui.Pointer with a control is in that control's
 * coordinates, and the form starts at (100, 100) with a 320x240 client area.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace VideoLive.Tests
{
    public class WindowTests
    {
        [Fact]
        public void StartsWithThePlaceholderCentredAndTheSmallClock()
        {
            using (var ui = new Ui())
            {
                var pbVideo = ui.Get<PictureBox>("pbVideo");
                Assert.True(pbVideo.Visible);
                Assert.NotNull(pbVideo.Image);
                // Across: (320 - 80) / 2 = 120; down: 180 * 88 / 185 = 85 with integer division,
                // so the expected point is (120, 85).
                Assert.Equal(new Point((320 - 80) / 2, (240 - 60) * 88 / 185), pbVideo.Location);
                Assert.Equal("No video", ui.Get<Label>("lblVideo").Text);
                Assert.True(ui.Get<Label>("liveTimeMin").Visible);
                Assert.False(ui.Get<Label>("liveTimeMax").Visible);
            }
        }

        [Fact]
        public void HoverShowsTheSmallPairAndKeepsItOverAButton()
        {
            using (var ui = new Ui())
            {
                var pbMax = ui.Get<PictureBox>("pbMax");
                var pbMin = ui.Get<PictureBox>("pbMin");
                Ui.Pointer(new Point(160, 200), ui.Video);
                // Hovering the small window shows the small pair only; the enlarged view's exit
                // button stays hidden.
                Assert.True(pbMax.Visible && pbMin.Visible);
                Assert.False(ui.Get<PictureBox>("pbExit").Visible);
                Ui.Pointer(new Point(10, 10), pbMax);
                Assert.True(pbMax.Visible && pbMin.Visible);
                Ui.Pointer(new Point(160, 200), ui.Video);
                // Screen point (600, 600) lies outside the window at (100, 100) sized 320x240, so
                // leaving the window hides the pair.
                Ui.Pointer(new Point(600, 600));
                Assert.False(pbMax.Visible || pbMin.Visible);
            }
        }

        [Fact]
        public void EnlargeFillsTheScreenLaysOutTheButtonsAndRestoreComesBack()
        {
            using (var ui = new Ui())
            {
                var small = ui.Form.Bounds;
                Ui.Pointer(new Point(160, 200), ui.Video);
                Ui.Pointer(new Point(10, 10), ui.Get<PictureBox>("pbMax"), "click 1");
                // Clicking pbMax saves the small bounds, fills the primary screen and stops
                // dragging from moving the window.
                Assert.Equal(Screen.PrimaryScreen.Bounds, ui.Form.Bounds);
                Assert.False(ui.Form.CanMove);
                Assert.True(ui.Get<PictureBox>("pbVideoMax").Visible);

                var width = ui.Video.Width;
                var pbVideo = ui.Get<PictureBox>("pbVideo");
                var pbExit = ui.Get<PictureBox>("pbExit");
                Assert.Equal(width - 72, pbExit.Left);
                Assert.Equal(width - 128, ui.Get<PictureBox>("pbMinScale").Left);
                // The enlarged layout uses the control's current size, so these positions follow
                // the screen's width and height.
                Assert.Equal((ui.Video.Height - 60) * 88 / 185, pbVideo.Top);
                Assert.Equal(pbVideo.Bottom + 16, ui.Get<Label>("lblVideo").Top);

                Ui.Pointer(new Point(600, 400), ui.Video);
                Assert.True(pbExit.Visible);
                Assert.False(ui.Get<PictureBox>("pbMax").Visible);
                Ui.Pointer(new Point(10, 10), pbExit);
                var pbExitHover = ui.Get<PictureBox>("pbExitHover");
                Assert.True(pbExitHover.Visible);
                // The hover image takes the click, and restoring puts back the bounds saved when
                // the window was enlarged.
                Ui.Pointer(new Point(10, 10), pbExitHover, "click 1");
                Assert.Equal(small, ui.Form.Bounds);
                Assert.True(ui.Form.CanMove);
                Assert.True(ui.Get<PictureBox>("pbVideoMin").Visible);
            }
        }

        [Fact]
        public void MovingTheEnlargedWindowOffLeftZeroBringsTheSmallLayoutBack()
        {
            using (var ui = new Ui())
            {
                Ui.Pointer(new Point(160, 200), ui.Video);
                Ui.Pointer(new Point(10, 10), ui.Get<PictureBox>("pbMax"), "click 1");
                // Moving the enlarged window to Left 50 must by itself restore dragging and the
                // small layout.
                ui.Form.Left = 50;
                Assert.True(ui.Form.CanMove);
                Assert.True(ui.Get<PictureBox>("pbVideoMin").Visible);
                Assert.False(ui.Get<PictureBox>("pbVideoMax").Visible);
            }
        }

        [Fact]
        public void DragMovesTheWindowOnlyWhileItCanMove()
        {
            using (var ui = new Ui())
            {
                Ui.Pointer(new Point(100, 120), ui.Video, "mousedown 1");
                Ui.Pointer(new Point(140, 150), ui.Video);
                Ui.Xdotool("mouseup 1");
                // The drag is (40, 30) in control coordinates, so the form moves from (100, 100)
                // to (140, 130).
                Assert.Equal(new Point(140, 130), ui.Form.Location);

                ui.Form.CanMove = false;
                Ui.Pointer(new Point(100, 120), ui.Video, "mousedown 1");
                Ui.Pointer(new Point(160, 190), ui.Video);
                Ui.Xdotool("mouseup 1");
                // With CanMove false, the (60, 70) drag leaves the window where it was.
                Assert.Equal(new Point(140, 130), ui.Form.Location);
            }
        }

        [Fact]
        public void CloseStopsTheCameraAndTheClockAndClosesTheWindow()
        {
            using (var ui = new Ui("camera", Pictures.Write("camera.png", 20)))
            {
                var frames = 0;
                var liveTimeMin = ui.Get<Label>("liveTimeMin");
                ((AForge.Controls.VideoSourcePlayer)ui.Field("videoSourcePlayer")).VideoSource.NewFrame += (sender, e) => frames++;
                Assert.True(Ui.WaitFor(() => frames > 0 && liveTimeMin.Text != "00:00:00"));
                Ui.Pointer(new Point(160, 200), ui.Video);
                Ui.Pointer(new Point(10, 10), ui.Get<PictureBox>("pbMin"), "click 1");
                // In the small layout pbMin closes the window, so Ui.Dispose skips its own
                // CloseCamera call and only the button's shutdown is tested.
                Assert.True(ui.Form.IsDisposed);
                var time = liveTimeMin.Text;
                var stopped = frames;
                Ui.Pump(1500);
                Assert.Equal(time, liveTimeMin.Text);
                // A second and a half later, neither the clock text nor the frame count has
                // changed, so both stopped with the window.
                Assert.Equal(stopped, frames);
            }
        }
    }
}
