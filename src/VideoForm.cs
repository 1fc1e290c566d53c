using System.Drawing;
using System.Windows.Forms;

namespace VideoLive
{
    /// <summary>
    /// The program's window: a borderless frame around one VideoControl that follows the control's
    /// buttons and drag.
    /// </summary>
    public class VideoForm : Form
    {
        private readonly VideoControl videoControl = new VideoControl { Dock = DockStyle.Fill };

        private Rectangle smallBounds;

        /// <summary>
        /// False while enlarged, so a drag does not move the window.
        /// </summary>
        public bool CanMove { get; set; } = true;

        /// <summary>
        /// args: camera MONIKER, pull URL CULTURE or pictures URL CULTURE. They are handed on before
        /// the control's Load, which applies the culture's resources.
        /// </summary>
        public VideoForm(string[] args)
        {
            FormBorderStyle = FormBorderStyle.None;
            ClientSize = new Size(320, 240);
            Controls.Add(videoControl);
            videoControl.MaxClick += (sender, e) =>
            {
                smallBounds = Bounds;
                CanMove = false;
                Bounds = Screen.PrimaryScreen.Bounds;
                VideoControl.Hidetask();
            };
            videoControl.MinClick += (sender, e) =>
            {
                Bounds = smallBounds;
                CanMove = true;
                VideoControl.showtask();
            };
            videoControl.CloseClick += (sender, e) => Close();
            videoControl.MoveClick += (sender, e) =>
            {
                if (CanMove) { Location = videoControl.Location; }
            };

            string Arg(int i) => i < args.Length ? args[i] : string.Empty;
            switch (Arg(0))
            {
                case "camera": videoControl.OpenCamera(Arg(1)); break;
                case "pull": videoControl.Pull(Arg(1), Arg(2)); break;
                case "pictures": videoControl.Pull2(Arg(1), Arg(2)); break;
            }
        }
    }
}
