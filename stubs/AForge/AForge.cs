// Stand-in for the parts of the AForge.NET camera library that VideoControl uses (no registry serves
// AForge): a camera whose frames are a picture file, and the player control that shows them.
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace AForge.Video
{
    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame) { Frame = frame; }

        /// <summary>The frame, disposed once the handlers return.</summary>
        public Bitmap Frame { get; }
    }

    public interface IVideoSource
    {
        event NewFrameEventHandler NewFrame;

        void Start();

        void SignalToStop();

        void WaitForStop();
    }
}

namespace AForge.Video.DirectShow
{
    using AForge.Video;

    /// <summary>
    /// Stand-in camera: once started, raises NewFrame DesiredFrameRate times a second on its own
    /// thread until stopped, each frame the picture file that the moniker names.
    /// </summary>
    public class VideoCaptureDevice : IVideoSource
    {
        private readonly string moniker;
        private readonly ManualResetEvent stop = new ManualResetEvent(false);
        private Thread thread;

        public VideoCaptureDevice(string deviceMoniker) { moniker = deviceMoniker; }

        public event NewFrameEventHandler NewFrame;

        public int DesiredFrameRate { get; set; }

        public void Start()
        {
            stop.Reset();
            thread = new Thread(() =>
            {
                do
                {
                    using (var frame = new Bitmap(moniker))
                    {
                        NewFrame?.Invoke(this, new NewFrameEventArgs(frame));
                    }
                }
                while (!stop.WaitOne(1000 / DesiredFrameRate));
            }) { IsBackground = true };
            thread.Start();
        }

        public void SignalToStop() => stop.Set();

        public void WaitForStop() => thread?.Join();
    }
}

namespace AForge.Controls
{
    using AForge.Video;

    /// <summary>
    /// Stand-in player: starts its VideoSource, keeps the latest frame and paints it.
    /// </summary>
    public class VideoSourcePlayer : Control
    {
        private IVideoSource videoSource;
        private Bitmap frame;

        public Color BorderColor { get; set; }

        public IVideoSource VideoSource
        {
            get => videoSource;
            set
            {
                videoSource = value;
                if (value != null) { value.NewFrame += OnNewFrame; }
            }
        }

        public void Start() => videoSource?.Start();

        public void SignalToStop() => videoSource?.SignalToStop();

        public void WaitForStop() => videoSource?.WaitForStop();

        private void OnNewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            lock (this)
            {
                frame?.Dispose();
                frame = (Bitmap)eventArgs.Frame.Clone();
            }
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            lock (this)
            {
                if (frame != null) { e.Graphics.DrawImage(frame, ClientRectangle); }
            }
            base.OnPaint(e);
        }
    }
}
