using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VideoLive.Tests
{
    /// <summary>
    /// Shows VideoForm as the program does and drives it with the real pointer (xdotool) under X.
    /// </summary>
    internal sealed class Ui : IDisposable
    {
        public readonly VideoForm Form;
        public readonly VideoControl Video;

        static Ui()
        {
            // A handler that throws fails the test instead of being dropped by the message loop.
            Application.ThreadException += (sender, e) => ExceptionDispatchInfo.Capture(e.Exception).Throw();
        }

        public Ui(params string[] args)
        {
            Pointer(new Point(1270, 710));
            Form = new VideoForm(args) { StartPosition = FormStartPosition.Manual, Location = new Point(100, 100) };
            Video = Form.Controls.OfType<VideoControl>().Single();
            Form.Show();
            WaitFor(() => Form.Visible);
        }

        public T Get<T>(string name) where T : Control => (T)Form.Controls.Find(name, true).Single();

        public object Field(string name) => typeof(VideoControl).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Video);

        /// <summary>Pumps the window's messages until the condition holds; false after the timeout.</summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds) { return false; }
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        public static void Pump(int milliseconds) => WaitFor(() => false, milliseconds);

        /// <summary>
        /// Moves the pointer to a point of the control, or of the screen where control is null, then
        /// does what follows (such as "click 1").
        /// </summary>
        public static void Pointer(Point point, Control control = null, string then = "")
        {
            if (control != null) { point = control.PointToScreen(point); }
            Xdotool($"mousemove {point.X} {point.Y} {then}");
        }

        public static void Xdotool(string command)
        {
            Process.Start("xdotool", command).WaitForExit();
            Pump(300);
        }

        /// <summary>
        /// Stops the clock and the camera as the close buttons do, so no camera thread outlives
        /// the test.
        /// </summary>
        public void Dispose()
        {
            if (!Form.IsDisposed)
            {
                typeof(VideoControl).GetMethod("CloseCamera", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Video, null);
                Pump(300);
                Form.Dispose();
            }
        }
    }

    /// <summary>Writes pictures that tell themselves apart by their width.</summary>
    internal static class Pictures
    {
        public static string Folder => Path.Combine(RainUtils.Utils.GetLogDirectory(), "Pic");

        public static string Write(string name, int width)
        {
            var path = Path.Combine(Directory.CreateDirectory(Folder).FullName, name);
            using (var bitmap = new Bitmap(width, 10))
            {
                bitmap.Save(path + ".tmp", name.EndsWith(".jpg") ? ImageFormat.Jpeg : ImageFormat.Png);
            }
            File.Delete(path);
            File.Move(path + ".tmp", path);
            return path;
        }
    }
}
