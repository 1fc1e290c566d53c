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
                Assert.Equal(new Point((320 - 80) / 2, (240 - 60) * 88 / 185), pbVideo.Location);
                Assert.Equal("No video", ui.Get<Label>("lblVideo").Text);
                Assert.True(ui.Get<Label>("liveTimeMin").Visible);
                Assert.False(ui.Get<Label>("liveTimeMax").Visible);
            }
        }
    }
}
