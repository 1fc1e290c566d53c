/*
 * Shows a live video picture inside a small or enlarged overlay layout and runs a clock that ticks
 * once a second. Frames reach the videoPlayer picture box from a background loop reading numbered
 * JPEG files, from a decoding thread fed by tstRtmp with the address set by Pull(url,
 * cultureName), or from the camera that OpenCamera opens in the hidden AForge player. The Max
 * flag, set and cleared by overlay clicks and parent moves, decides which overlay buttons the
 * hover handlers show, and CloseClick, MinClick, MaxClick and MoveClick pass clicks and drags to
 * the host. On load the control starts the clock, a second timer that ends the process when no
 * RainClassroom process is found, the file loop and the decoder. Pull or Pull2 has to run before
 * the control loads, because Load reads the culture and stream address they store.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Management.Instrumentation;
using System.Windows.Forms;
using AForge.Video;
using AForge.Video.DirectShow;
using Rain;
using Rain.Model;
using System.Runtime.InteropServices;
using System.Configuration;

using System.IO;

namespace VideoLive
{
    using System.Threading;

    using RainUtils;

    using System.Diagnostics;

    using System.Globalization;

    using FFmpeg.AutoGen;

    using System.Text;

    /// <summary>
    /// unsafe is needed in DecodeAllFramesToImages, which turns the converted frame's native data
    /// pointer into an IntPtr for the Bitmap.
    /// </summary>
    public unsafe class VideoControl : UserControl
    {
        #region 事件
        /// <summary>
        /// Raised by both pbMin and pbMinScaleHover clicks. The constructor subscribes CloseCamera
        /// first, so the camera and clock stop before any host handler runs.
        /// </summary>
        public event EventHandler CloseClick;
        /// <summary>
        /// Raised when the exit button of the enlarged layout is clicked, after the control has
        /// switched back to the small layout.
        /// </summary>
        public event EventHandler MinClick;
        /// <summary>
        /// Raised by pbMax after the control has switched to the enlarged layout and set Max.
        /// </summary>
        public event EventHandler MaxClick;
        /// <summary>
        /// Raised with null EventArgs on every left-button move; the host is expected to read the
        /// Location field for the new position.
        /// </summary>
        public event EventHandler MoveClick;
        #endregion

        #region 构造函数
        public VideoControl()
        {
            InitializeComponent();
            //解决大小改变时闪烁的问题。
            this.SetStyle(ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer, true);
            // The camera player stays hidden, so videoPlayer, with the overlay buttons as its
            // children, is the surface that receives the mouse.
            videoSourcePlayer.Visible = false;
            pbMinScaleHover.Click += PbMinScaleHover_Click;
            pbExitHover.Click += PbExitHover_Click;


            pbMinScale.MouseEnter += PbMinScale_MouseEnter;
            pbMinScale.MouseHover += PbMinScale_MouseHover;
            pbMinScaleHover.MouseLeave += PbMinScaleHover_MouseLeave;


            pbExit.MouseEnter += PbExit_MouseEnter;
            pbExit.MouseHover += PbExit_MouseHover;
            pbExitHover.MouseLeave += PbExitHover_MouseLeave;


            #region MouseLeave
            // The same enter, hover and leave handlers serve both players, so the overlay reacts
            // whichever of them is under the cursor.
            videoSourcePlayer.MouseLeave += VideoSourcePlayer_MouseLeave;
            #endregion

            #region MouseHover
            videoSourcePlayer.MouseHover += VideoSourcePlayer_MouseHover;
            #endregion

            #region MouseEnter
            videoSourcePlayer.MouseEnter += VideoSourcePlayer_MouseEnter;
            #endregion

            videoPlayer.MouseLeave += VideoSourcePlayer_MouseLeave;
            videoPlayer.MouseHover += VideoSourcePlayer_MouseHover;
            videoPlayer.MouseEnter += VideoSourcePlayer_MouseEnter;
            pbVideoMin.MouseEnter += PbVideoMin_MouseEnter;
            pbVideoMin.MouseLeave += PbVideoMin_MouseLeave;
            // Subscribed here, before any host can subscribe, so CloseCamera always runs first in
            // the CloseClick list.
            CloseClick += (sender, e) => CloseCamera();

            this.Resize += VideoControl_Resize;

            // Starts in the small layout: the enlarged-layout buttons and clock are hidden, and
            // pbMin/pbMax appear only while the mouse is over the video.
            pbExit.Visible = false;
            pbExitHover.Visible = false;
            pbMinScale.Visible = false;
            pbMinScaleHover.Visible = false;
            pbVideoMax.Visible = false;
            liveTimeMax.Visible = false;

            pbMin.Visible = false;
            pbMax.Visible = false;

            // Drag handling is wired to both players, so a drag starting on either one moves the
            // control.
            videoSourcePlayer.MouseUp += MouseUp;
            videoSourcePlayer.MouseDown += MouseDown;
            videoSourcePlayer.MouseMove += MouseMove;

            videoPlayer.MouseUp += MouseUp;
            videoPlayer.MouseDown += MouseDown;
            videoPlayer.MouseMove += MouseMove;
        }
        #endregion

        #region Parent_LocationChanged
        /// <summary>
        /// True while the enlarged layout is shown. The hover handlers show pbExit/pbMinScale when
        /// it is set and pbMin/pbMax when it is not, and the frame loops read it from their worker
        /// threads.
        /// </summary>
        private bool Max = false;
        /// <summary>
        /// Subscribed in VideoControl_Load on the parent's LocationChanged, so it only works once
        /// the control has a parent.
        /// </summary>
        private void Parent_LocationChanged(object sender, EventArgs e)
        {
            // Acts only while enlarged and when the parent's left edge is not 0. It goes back to
            // the small layout the same way PbExitHover_Click does, but raises no MinClick, and
            // lets the parent, cast to VideoForm, be moved again.
            if (this.Parent.Left != 0 && Max)
            {
                Max = false;
                (this.Parent as VideoForm).CanMove = true;

                pbExit.Visible = false;
                pbExitHover.Visible = false;
                pbMinScale.Visible = false;
                pbMinScaleHover.Visible = false;
                pbVideoMax.Visible = false;
                liveTimeMax.Visible = false;

                pbVideoMin.Visible = true;
                liveTimeMin.Visible = true;

                pbMin.Visible = false;
                pbMax.Visible = false;
            }
        }
        #endregion

        #region PbVideoMin_MouseLeave
        /// <summary>
        /// Hides the pair that PbVideoMin_MouseEnter shows when the pointer leaves the small video
        /// picture.
        /// </summary>
        private void PbVideoMin_MouseLeave(object sender, EventArgs e)
        {
            pbMin.Visible = false;
            pbMax.Visible = false;
        }
        #endregion

        #region PbVideoMin_MouseEnter
        private void PbVideoMin_MouseEnter(object sender, EventArgs e)
        {
            pbMin.Visible = true;
            pbMax.Visible = true;
        }
        #endregion

        #region VideoSourcePlayer_MouseEnter
        /// <summary>
        /// Enter and hover do the same work, so the buttons still appear if an enter was missed
        /// while another control had the mouse.
        /// </summary>
        void VideoSourcePlayer_MouseEnter(object sender, EventArgs e)
        {
            if (Max)
            {
                pbExit.Visible = true;
                pbMinScale.Visible = true;
            }
            else
            {
                pbMin.Visible = true;
                pbMax.Visible = true;
            }
        }
        #endregion

        #region VideoSourcePlayer_MouseHover
        void VideoSourcePlayer_MouseHover(object sender, EventArgs e)
        {
            if (Max)
            {
                pbExit.Visible = true;
                pbMinScale.Visible = true;
            }
            else
            {
                pbMin.Visible = true;
                pbMax.Visible = true;
            }
        }
        #endregion

        #region VideoSourcePlayer_MouseLeave
        /// <summary>
        /// Moving from videoPlayer onto one of its child buttons raises MouseLeave on videoPlayer.
        /// WindowFromPoint checks whether the cursor is now over such a child, and if so the
        /// buttons stay visible so they can be clicked.
        /// </summary>
        void VideoSourcePlayer_MouseLeave(object sender, EventArgs e)
        {
            IntPtr windowUnderCursor = WindowFromPoint(Cursor.Position);
            foreach (Control ctl in videoPlayer.Controls)
            {
                if (ctl.Handle == windowUnderCursor)
                {
                    return;
                }
            }
            if (Max)
            {
                pbExit.Visible = false;
                pbMinScale.Visible = false;
            }
            else
            {
                pbMin.Visible = false;
                pbMax.Visible = false;
            }
        }
        #endregion

        #region PbExit_MouseEnter
        /// <summary>
        /// Swaps the exit button for its hover image. Clicks are handled only on the hover image,
        /// pbExitHover.
        /// </summary>
        void PbExit_MouseEnter(object sender, EventArgs e)
        {
            pbExit.Visible = false;
            pbExitHover.Visible = true;
        }
        #endregion

        #region PbMinScale_MouseEnter
        /// <summary>
        /// Swaps the min-scale button for its hover image, which carries the click handler.
        /// </summary>
        void PbMinScale_MouseEnter(object sender, EventArgs e)
        {
            pbMinScaleHover.Visible = true;
            pbMinScale.Visible = false;
        }
        #endregion

        #region VideoControl_Resize
        /// <summary>
        /// Keeps the enlarged-layout buttons 16 px from the top, with exit 72 px and min-scale 128
        /// px from the right edge. With Width 800, pbExit.Left is 728 and pbMinScale.Left is 672.
        /// </summary>
        private void VideoControl_Resize(object sender, EventArgs e)
        {
            this.pbExit.Left = this.Width - 72;
            this.pbExit.Top = 16;
            this.pbExitHover.Left = this.Width - 72;
            this.pbExitHover.Top = 16;
            this.pbMinScale.Left = this.Width - 128;
            this.pbMinScale.Top = 16;
            this.pbMinScaleHover.Left = this.Width - 128;
            this.pbMinScaleHover.Top = 16;
            this.pbVideo.Left = (this.Width - this.pbVideo.Width) / 2;
            // Puts the placeholder a little above the vertical middle: with Height 600 and
            // pbVideo.Height 120, 480 * 88 / 185 is 228 in integer math, against 240 for true
            // centring.
            this.pbVideo.Top = (this.Height - this.pbVideo.Height) * 88 / 185;
            this.lblVideo.Left = (this.Width - this.lblVideo.Width) / 2;
            this.lblVideo.Top = this.pbVideo.Bottom + 16;
        }
        #endregion

        #region PbExitHover_MouseLeave
        void PbExitHover_MouseLeave(object sender, EventArgs e)
        {
            // The Visible check means a leave that arrives after the click has hidden both images
            // does not bring pbExit back.
            if (pbExitHover.Visible)
            {
                pbExit.Visible = true;
                pbExitHover.Visible = false;
            }
        }
        #endregion

        #region PbExit_MouseHover
        void PbExit_MouseHover(object sender, EventArgs e)
        {
            pbExit.Visible = false;
            pbExitHover.Visible = true;
        }
        #endregion

        #region PbMinScaleHover_MouseLeave
        void PbMinScaleHover_MouseLeave(object sender, EventArgs e)
        {
            pbMinScaleHover.Visible = false;
            pbMinScale.Visible = true;
        }
        #endregion

        #region PbMinScale_MouseHover
        void PbMinScale_MouseHover(object sender, EventArgs e)
        {
            pbMinScaleHover.Visible = true;
            pbMinScale.Visible = false;
        }
        #endregion
        #region 鼠标按下后左右拖动摄像头
        /// <summary>
        /// Set on mouse down and cleared on mouse up; MouseMove decides by the pressed button, not
        /// by this flag.
        /// </summary>
        private bool controlMove = true;

        /// <summary>
        /// The negated press position inside the pressed control. Adding it to the cursor gives the
        /// screen point of that control's top-left corner.
        /// </summary>
        private Point mouseOffset;

        /// <summary>
        /// A public field that hides the inherited Location property, so writing it does not move
        /// the control. It holds the drag target for MoveClick handlers.
        /// </summary>
        public Point Location;

        /// <summary>
        /// Receives the ShowBitmap callback and the stream address in DeCoding.
        /// </summary>
        private tstRtmp rtmp = new tstRtmp();

        private void MouseUp(object sender, MouseEventArgs e)
        {
            if (controlMove) { controlMove = false; }
        }

        /// <summary>
        /// The difference between the point in this control and the point in the sender is the
        /// sender's offset inside this control, and it does not depend on the cursor. Example:
        /// pressed at (10,20) inside a sender at (0,0), cursor at screen (500,400), so mousePos is
        /// (490,380) and Location becomes (490,380).
        /// </summary>
        private void MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Point mousePos = Control.MousePosition;
                mousePos.Offset(mouseOffset.X, mouseOffset.Y);
                Point pointInControl = this.PointToClient(mousePos);
                Point pointInSender = (sender as Control).PointToClient(mousePos);
                this.Location = new Point(mousePos.X - (pointInControl.X - pointInSender.X),
                                                    mousePos.Y - (pointInControl.Y - pointInSender.Y));
                if (MoveClick != null)
                {
                    MoveClick.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// 鼠标按下
        /// </summary>
        private void MouseDown(object sender, MouseEventArgs e)
        {
            // Kept negated so MouseMove can use Offset to subtract the press point from the
            // cursor.
            controlMove = true;
            mouseOffset = new Point(-e.X, -e.Y);
        }
        #endregion

        #region 上下课按钮
        /// <summary>
        /// Switches to the enlarged layout. pbExit and pbMinScale stay hidden until the mouse
        /// enters, because Max is now true and the hover handlers show them.
        /// </summary>
        private void pbMax_Click(object sender, EventArgs e)
        {
            pbExitHover.Visible = false;
            pbMinScaleHover.Visible = false;
            pbVideoMax.Visible = true;
            liveTimeMax.Visible = true;

            pbVideoMin.Visible = false;
            liveTimeMin.Visible = false;

            pbMin.Visible = false;
            pbMax.Visible = false;

            Max = true;

            if (MaxClick != null)
            {
                MaxClick(sender, e);
            }
        }

        /// <summary>
        /// Only hides the hover buttons. The layout is unchanged, and CloseClick stops the camera
        /// and clock through CloseCamera.
        /// </summary>
        private void pbMin_Click(object sender, EventArgs e)
        {
            pbMin.Visible = false;
            pbMax.Visible = false;

            if (this.CloseClick != null)
            {
                CloseClick(sender, e);
            }
        }

        #endregion

        #region 最大化下的退出
        /// <summary>
        /// Leaves the enlarged layout by restoring the small picture and clock, and clears Max
        /// before raising MinClick, so handlers already see the small state.
        /// </summary>
        private void PbExitHover_Click(object sender, EventArgs e)
        {
            pbExit.Visible = false;
            pbExitHover.Visible = false;
            pbMinScale.Visible = false;
            pbMinScaleHover.Visible = false;
            pbVideoMax.Visible = false;
            liveTimeMax.Visible = false;

            pbVideoMin.Visible = true;
            liveTimeMin.Visible = true;

            pbMin.Visible = false;
            pbMax.Visible = false;

            Max = false;
            if (MinClick != null)
            {
                MinClick(sender, e);
            }
        }

        /// <summary>
        /// Closes from the enlarged layout without changing it. The layout is left to CloseClick
        /// handlers.
        /// </summary>
        private void PbMinScaleHover_Click(object sender, EventArgs e)
        {
            if (this.CloseClick != null)
            {
                CloseClick(sender, e);
            }
        }
        #endregion

        #region 摄像头

        /// <summary>
        /// Seconds elapsed since the clock was last started, advanced by CallBack and reset to 0 by
        /// CloseCamera.
        /// </summary>
        private long time;

        private Thread _Thread;

        /// <summary>
        /// Culture used by ApplyResources, set by Pull and Pull2 even when their url is empty.
        /// </summary>
        private string _CultureName = string.Empty;

        /// <summary>
        /// 打开摄像头
        /// </summary>
        public void OpenCamera(string deviceMoniker)
        {
            // With a moniker, the placeholder picture and text are hidden and the AForge player is
            // fed from that capture device at one frame per second.
            if (!string.IsNullOrEmpty(deviceMoniker))
            {
                pbVideo.Visible = false;
                lblVideo.Visible = false;
                videoSourcePlayer.VideoSource = new VideoCaptureDevice(deviceMoniker)
                {
                    DesiredFrameRate = 1,
                };
                videoSourcePlayer.Start();
            }
            Max = false;
            // An empty moniker skips the camera, but the small layout and the clock are still
            // reset and started. The timer before it is disposed, so the clock keeps one tick a second.
            timer?.Dispose();
            timer = new Timer(new TimerCallback(CallBack), null, 1000, 1000);
        }

        /// <summary>
        /// 视频拉流 
        /// </summary>
        /// <param name="url"></param>
        public void Pull(string url, string cultureName)
        {
            // The culture is stored before the empty check, so it applies even when no stream
            // address is given.
            _CultureName = cultureName;
            if (string.IsNullOrEmpty(url)) { return; }
            string filter = "evtarenlive/";
            // Keeps the part of url after the marker and appends it to the LiveBase setting, whose
            // default is the base below. Decoding starts only when Pull() runs.
            int index = url.IndexOf(filter) + filter.Length;
            _Url = (ConfigurationManager.AppSettings["LiveBase"] ?? "https://vdn-flv.example/evtarenlive/") + url.Substring(index);
            pbVideo.Visible = false;
            lblVideo.Visible = false;
        }

        public void Pull2(string url, string cultureName)
        {
            _CultureName = cultureName;
            // The url is only tested for emptiness. A non-empty one hides the placeholder so the
            // images Pull2() draws into videoPlayer can be seen.
            if (string.IsNullOrEmpty(url)) { return; }
            pbVideo.Visible = false;
            lblVideo.Visible = false;
        }

        /// <summary>
        /// Shows numbered JPEG files from the Pic folder under the log directory, in order,
        /// deleting each one after display. The background thread does not keep the process alive,
        /// and ends once the control is disposed. A file that can't be read yet is tried again after
        /// 50 ms.
        /// </summary>
        private void Pull2()
        {
            // The counter lives outside the thread delegate and only that thread changes it.
            int imgNo = 1;
            new Thread(delegate ()
            {
                string path = Path.Combine(RainUtils.Utils.GetLogDirectory(), "Pic");
                while (!this.IsDisposed)
                {
                    try
                    {
                        // Names are the counter padded to ten digits: imgNo 42 looks for
                        // 0000000042.jpg in the Pic folder.
                        string fileName = string.Format(Path.Combine(path, "{0}.jpg"), imgNo.ToString("0000000000"));
                        if (File.Exists(fileName))
                        {
                            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                            {
                                // The picture reads from a copy in memory, rewound to its start, which
                                // stays open as long as the picture does, so the file can be closed
                                // and deleted.
                                MemoryStream ms = new MemoryStream();
                                fs.CopyTo(ms);
                                ms.Position = 0;
                                if (!this.Max)
                                {
                                    // Invoke blocks until the UI thread has set the image, so
                                    // files are shown strictly one after another.
                                    this.videoPlayer.Invoke(new MethodInvoker(delegate ()
                                    {
                                        this.videoPlayer.Image = System.Drawing.Image.FromStream(ms);
                                    }));
                                }
                                else
                                {
                                    this.videoPlayer.Invoke(new MethodInvoker(delegate ()
                                    {
                                        this.videoPlayer.Image = System.Drawing.Image.FromStream(ms);
                                    }));
                                }
                            }
                            // The delete comes before the increment. If deleting throws, the catch
                            // waits and the same number is tried again.
                            File.Delete(fileName);
                            imgNo++;
                        }
                        else
                        {
                            //判断是不是存在1.jpg;解决200万张之后的置换问题。
                            fileName = string.Format(Path.Combine(path, "{0}.jpg"), 1.ToString("0000000000"));
                            if (File.Exists(fileName))
                            {
                                // Restarting at 1 here means the next file looked for is
                                // 0000000002.jpg once this one is shown and deleted.
                                imgNo = 1;
                                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                                {
                                    MemoryStream ms = new MemoryStream();
                                    fs.CopyTo(ms);
                                    ms.Position = 0;
                                    if (!this.Max)
                                    {
                                        this.videoPlayer.Invoke(new MethodInvoker(delegate ()
                                        {
                                            this.videoPlayer.Image = System.Drawing.Image.FromStream(ms);
                                        }));
                                    }
                                    else
                                    {
                                        this.videoPlayer.Invoke(new MethodInvoker(delegate ()
                                        {
                                            this.videoPlayer.Image = System.Drawing.Image.FromStream(ms);
                                        }));
                                    }
                                }
                                File.Delete(fileName);
                                imgNo++;
                            }
                            else
                            {
                                // Neither the expected file nor the first file exists yet, so the
                                // loop polls again after 50 ms.
                                Thread.Sleep(50);
                            }
                        }
                    }
                    catch { Thread.Sleep(50); }
                }
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Decodes every frame from the address in obj. Each frame is converted to BGR24 at its
        /// source size, whose byte order matches GDI+ Format24bppRgb, and shown in videoPlayer; the
        /// bitmap shown before is disposed only after the new one replaces it. Any failure ends
        /// decoding without a message.
        /// </summary>
        private void DecodeAllFramesToImages(object obj)
        {
            try
            {
                using (var vsd = new VideoStreamDecoder(obj.ToString()))
                {
                    Console.WriteLine($"codec name: {vsd.CodecName}");

                    var info = vsd.GetContextInfo();
                    info.ToList().ForEach(x => Console.WriteLine($"{x.Key} = {x.Value}"));
                    var sourceSize = vsd.FrameSize;
                    var sourcePixelFormat = vsd.PixelFormat;
                    var destinationSize = sourceSize;
                    var destinationPixelFormat = AVPixelFormat.AV_PIX_FMT_BGR24;

                    using (var vfc = new VideoFrameConverter(sourceSize, sourcePixelFormat, destinationSize, destinationPixelFormat))
                    {
                        var frameNumber = 0;
                        Bitmap oldMap = null;
                        while (vsd.TryDecodeNextFrame(out var frame))
                        {
                            var convertedFrame = vfc.Convert(frame);
                            try
                            {
                                // The Bitmap wraps the converted frame's native buffer, using its
                                // first-plane stride, rather than copying the pixels.
                                var bitmap = new Bitmap(convertedFrame.width, convertedFrame.height, convertedFrame.linesize[0], System.Drawing.Imaging.PixelFormat.Format24bppRgb, (IntPtr)convertedFrame.data[0]);
                                this.videoPlayer.Image = bitmap;

                                if (oldMap != null)
                                {
                                    oldMap.Dispose();
                                }
                                oldMap = bitmap;
                            }
                            catch
                            {
                                // Assigning the image from this worker thread can throw, so the
                                // fallback builds the bitmap again and sets it on the UI thread.
                                this.videoPlayer.Invoke(new MethodInvoker(delegate ()
                                {
                                    var bitmap = new Bitmap(convertedFrame.width, convertedFrame.height, convertedFrame.linesize[0], System.Drawing.Imaging.PixelFormat.Format24bppRgb, (IntPtr)convertedFrame.data[0]);
                                    this.videoPlayer.Image = bitmap;

                                    if (oldMap != null)
                                    {
                                        oldMap.Dispose();
                                    }
                                    oldMap = bitmap;
                                }));
                            }

                            Console.WriteLine($"frame: {frameNumber}");
                            frameNumber++;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread once a second. Overlay refreshes and label updates are
        /// marshalled to the UI thread, and the count is advanced here. Example: time 3725 gives
        /// h=1, m=62%60=2, s=5, shown as 01:02:05.
        /// </summary>
        private void CallBack(object state)
        {
            this.Invoke(new Action(() =>
            {
                pbVideoMax.Refresh();
                liveTimeMax.Refresh();
                pbMinScale.Refresh();
                pbMinScaleHover.Refresh();
                pbExit.Refresh();
                pbExitHover.Refresh();
            }));
            time++;
            long s = time % 60;//取模
            long m = time / 60 % 60;//取整
            long h = time / 60 / 60;//取整
            // Hours below 100 are padded to two digits and larger ones are printed in full, so the
            // text can widen past eight characters.
            string now = (h < 100 ? h.ToString().PadLeft(2, '0') : h.ToString()) + ":" + m.ToString().PadLeft(2, '0') + ":" + (s.ToString().PadLeft(2, '0'));
            liveTimeMin.Invoke(new Action(() => { liveTimeMin.Text = now; }));
            liveTimeMax.Invoke(new Action(() => { liveTimeMax.Text = now; }));
        }

        #region 判断是否有学生端正常运行
        /// <summary>
        /// Watchdog timer for CallBack1, created on load and disposed with the control.
        /// </summary>
        private Timer timer1;

        /// <summary>
        /// Clock timer for CallBack. OpenCamera and Load dispose any older one before making a new
        /// one, and CloseCamera only pauses it.
        /// </summary>
        private Timer timer;

        private const int SW_HIDE = 0;

        private const int SW_RESTORE = 9;

        /// <summary>
        /// Used by VideoSourcePlayer_MouseLeave to find which window lies under the cursor in
        /// screen coordinates.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern IntPtr WindowFromPoint(Point p);

        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern int ShowWindow(int hwnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern int FindWindow(string lpClassName, string lpWindowName);
        /// <summary>
        /// Shell_TrayWnd is the window class of the Windows taskbar; SW_RESTORE shows it again.
        /// </summary>
        public static void showtask()//显示任务栏
        {
            ShowWindow(FindWindow("Shell_TrayWnd", null), SW_RESTORE);
        }
        /// <summary>
        /// Hides the taskbar window found by the same class name, using SW_HIDE.
        /// </summary>
        public static void Hidetask()//隐藏任务栏
        {
            ShowWindow(FindWindow("Shell_TrayWnd", null), SW_HIDE);
        }
        /// <summary>
        /// Checked every second. When no process named RainClassroom exists, each ffmpeg process is
        /// killed, ignoring any that can't be, and then the current process is killed.
        /// </summary>
        private void CallBack1(object state)
        {
            if (Process.GetProcessesByName("RainClassroom").Length == 0)
            {
                foreach (var p in Process.GetProcessesByName("ffmpeg"))
                {
                    try
                    {
                        p.Kill();
                    }
                    catch { }
                }
                Process.GetCurrentProcess().Kill();
            }
        }
        #endregion

        /// <summary>
        /// 关闭摄像头
        /// </summary>
        private void CloseCamera()
        {
            // The labels show zero at once, but the count is reset only if a clock timer exists.
            liveTimeMax.Text = "00:00:00";
            liveTimeMin.Text = "00:00:00";
            if (timer != null)
            {
                // Timeout.Infinite stops the timer without disposing it, so it can be restarted.
                timer.Change(Timeout.Infinite, Timeout.Infinite);
                time = 0;
            }

            // Stopping the AForge player waits for its capture thread. Any exception, such as one
            // from a player that was never started, is ignored.
            try
            {
                videoSourcePlayer.SignalToStop();
                videoSourcePlayer.WaitForStop();
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Needs a parent, because it subscribes the parent's LocationChanged.
        /// </summary>
        private void VideoControl_Load(object sender, EventArgs e)
        {
            // Starts the clock and the watchdog, each ticking once a second after a one-second
            // delay.
            this.Parent.LocationChanged += Parent_LocationChanged;
            Max = false;
            timer?.Dispose();
            timer = new Timer(new TimerCallback(CallBack), null, 1000, 1000);
            timer1 = new Timer(new TimerCallback(CallBack1), null, 1000, 1000);
            videoPlayer.Refresh();

            ApplyResources();
            // Removing the handler before adding it keeps a single subscription to the static
            // event if Load runs more than once.
            ResourcesManager.CultureChanged -= ResourcesManager_CultureChanged;
            ResourcesManager.CultureChanged += ResourcesManager_CultureChanged;
            // The file loop always starts. The stream decoder starts only if Pull(url,
            // cultureName) has set an address.
            Pull2();
            Pull();
        }

        private void ResourcesManager_CultureChanged(object sender, EventArgs e)
        {
            ApplyResources();
        }

        /// <summary>
        /// 应用资源
        /// </summary>
        private void ApplyResources()
        {
            // Invoke runs the update on the UI thread, since CultureChanged may be raised from
            // another thread. It requires the control's handle to exist.
            this.Invoke(new MethodInvoker(delegate ()
            {
                // Reloads every localized property stored under each control's name in this
                // control's resources for _CultureName. BeginInit/EndInit and Suspend/ResumeLayout
                // mirror InitializeComponent so layout runs once, at the end.
                ComponentResourceManager resources = new ComponentResourceManager(typeof(VideoControl));
                CultureInfo culture = new CultureInfo(_CultureName);
                (this.pbVideo as ISupportInitialize).BeginInit();
                (this.pbVideoMin as ISupportInitialize).BeginInit();
                (this.pbMin as ISupportInitialize).BeginInit();
                (this.pbMax as ISupportInitialize).BeginInit();
                (this.pbMinScale as ISupportInitialize).BeginInit();
                (this.pbExitHover as ISupportInitialize).BeginInit();
                (this.pbExit as ISupportInitialize).BeginInit();
                (this.pbMinScaleHover as ISupportInitialize).BeginInit();
                (this.pbVideoMax as ISupportInitialize).BeginInit();
                (this.videoPlayer as ISupportInitialize).BeginInit();
                this.videoPlayer.SuspendLayout();
                this.SuspendLayout();
                resources.ApplyResources(this.videoSourcePlayer, "videoSourcePlayer", culture);
                resources.ApplyResources(this.pbVideo, "pbVideo", culture);
                resources.ApplyResources(this.pbVideoMin, "pbVideoMin", culture);
                resources.ApplyResources(this.pbMin, "pbMin", culture);
                resources.ApplyResources(this.pbMax, "pbMax", culture);
                resources.ApplyResources(this.pbMinScale, "pbMinScale", culture);
                resources.ApplyResources(this.pbExitHover, "pbExitHover", culture);
                resources.ApplyResources(this.pbExit, "pbExit", culture);
                resources.ApplyResources(this.pbMinScaleHover, "pbMinScaleHover", culture);
                resources.ApplyResources(this.pbVideoMax, "pbVideoMax", culture);
                resources.ApplyResources(this.liveTimeMin, "liveTimeMin", culture);
                resources.ApplyResources(this.liveTimeMax, "liveTimeMax", culture);
                resources.ApplyResources(this.lblVideo, "lblVideo", culture);
                resources.ApplyResources(this.videoPlayer, "videoPlayer", culture);
                resources.ApplyResources(this, "$this", culture);
                (this.pbVideo as ISupportInitialize).EndInit();
                (this.pbVideoMin as ISupportInitialize).EndInit();
                (this.pbMin as ISupportInitialize).EndInit();
                (this.pbMax as ISupportInitialize).EndInit();
                (this.pbMinScale as ISupportInitialize).EndInit();
                (this.pbExitHover as ISupportInitialize).EndInit();
                (this.pbExit as ISupportInitialize).EndInit();
                (this.pbMinScaleHover as ISupportInitialize).EndInit();
                (this.pbVideoMax as ISupportInitialize).EndInit();
                (this.videoPlayer as ISupportInitialize).EndInit();
                this.videoPlayer.ResumeLayout(false);
                this.videoPlayer.PerformLayout();
                this.ResumeLayout(false);
            }));
        }
        #region
        /// <summary>
        /// 处理推流
        /// </summary>
        private string _Url;

        private Thread thPlayer;

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this returns when a decoder thread is still alive
        /// or when no address is set. A second call can't start a second decoder.
        /// </summary>
        private void Pull()
        {
            if (thPlayer != null && thPlayer.IsAlive || string.IsNullOrEmpty(_Url)) { return; }

            thPlayer = new Thread(DeCoding);
            // A background thread does not keep the process running after the forms close.
            thPlayer.IsBackground = true;
            thPlayer.Start();
        }
        #endregion
        /// <summary>
        /// 解码
        /// </summary>
        private void DeCoding()
        {
            try
            {
                System.Console.WriteLine("DeCoding run...");
                Bitmap oldBmp = null;
                // Called with each new frame. The image is set on the UI thread and the previous
                // bitmap is disposed only after it has been replaced, so the picture box never
                // paints a disposed bitmap.
                tstRtmp.ShowBitmap show = delegate (Bitmap bmp)
                {
                    if (this.Max)
                    {

                        try
                        {
                            this.Invoke(new MethodInvoker(delegate ()
                            {
                                this.videoPlayer.Image = bmp;
                                if (oldBmp != null)
                                    oldBmp.Dispose();
                                oldBmp = bmp;
                            }));
                        }
                        catch (Exception)
                        {
                            // If the first Invoke throws, the same assignment is tried once more.
                            // A second failure leaves the delegate and goes to the caller.
                            this.Invoke(new MethodInvoker(delegate ()
                            {
                                this.videoPlayer.Image = bmp;
                                if (oldBmp != null)
                                    oldBmp.Dispose();
                                oldBmp = bmp;
                            }));
                        }
                    }
                    else
                    {
                        this.Invoke(new MethodInvoker(delegate ()
                        {
                            this.videoPlayer.Image = bmp;
                            if (oldBmp != null)
                                oldBmp.Dispose();
                            oldBmp = bmp;
                        }));
                    }
                };
                // Hands the frame callback and the address stored by Pull(url, cultureName) to
                // tstRtmp. Exceptions from it are only written to the console.
                rtmp.Start(show, _Url);
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e);
            }
            finally
            {
                // Printed whether Start returns or throws, so the console shows when the decoder
                // thread ends.
                System.Console.WriteLine("DeCoding exit");
            }
        }

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The file loop checks IsDisposed and stops once this has run.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing)
            {
                // The clock invokes on this control, and CultureChanged is static.
                timer?.Dispose();
                timer1?.Dispose();
                ResourcesManager.CultureChanged -= ResourcesManager_CultureChanged;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// All overlay buttons, labels and the placeholder are children of videoPlayer, which is
        /// the collection VideoSourcePlayer_MouseLeave walks. videoPlayer and the camera player sit
        /// directly on this control, and pbMin, pbMax and Load are wired here rather than in the
        /// constructor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VideoControl));
            this.videoSourcePlayer = new AForge.Controls.VideoSourcePlayer();
            this.pbVideo = new System.Windows.Forms.PictureBox();
            this.pbVideoMin = new System.Windows.Forms.PictureBox();
            this.pbMin = new System.Windows.Forms.PictureBox();
            this.pbMax = new System.Windows.Forms.PictureBox();
            this.pbMinScale = new System.Windows.Forms.PictureBox();
            this.pbExitHover = new System.Windows.Forms.PictureBox();
            this.pbExit = new System.Windows.Forms.PictureBox();
            this.pbMinScaleHover = new System.Windows.Forms.PictureBox();
            this.pbVideoMax = new System.Windows.Forms.PictureBox();
            this.liveTimeMin = new System.Windows.Forms.Label();
            this.liveTimeMax = new System.Windows.Forms.Label();
            this.lblVideo = new System.Windows.Forms.Label();
            this.videoPlayer = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbVideo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbVideoMin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbMin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbMax)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbMinScale)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbExitHover)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbExit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbMinScaleHover)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbVideoMax)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.videoPlayer)).BeginInit();
            this.videoPlayer.SuspendLayout();
            this.SuspendLayout();
            // 
            // videoSourcePlayer
            // 
            this.videoSourcePlayer.BackColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.videoSourcePlayer.BorderColor = System.Drawing.Color.Empty;
            resources.ApplyResources(this.videoSourcePlayer, "videoSourcePlayer");
            this.videoSourcePlayer.Name = "videoSourcePlayer";
            this.videoSourcePlayer.VideoSource = null;
            // 
            // pbVideo
            // 
            this.pbVideo.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.pbVideo, "pbVideo");
            this.pbVideo.Name = "pbVideo";
            this.pbVideo.TabStop = false;
            // 
            // pbVideoMin
            // 
            this.pbVideoMin.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.pbVideoMin, "pbVideoMin");
            this.pbVideoMin.Name = "pbVideoMin";
            this.pbVideoMin.TabStop = false;
            // 
            // pbMin
            // 
            this.pbMin.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.pbMin, "pbMin");
            this.pbMin.Name = "pbMin";
            this.pbMin.TabStop = false;
            this.pbMin.Click += new System.EventHandler(this.pbMin_Click);
            // 
            // pbMax
            // 
            this.pbMax.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.pbMax, "pbMax");
            this.pbMax.Name = "pbMax";
            this.pbMax.TabStop = false;
            this.pbMax.Click += new System.EventHandler(this.pbMax_Click);
            // 
            // pbMinScale
            // 
            this.pbMinScale.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.pbMinScale, "pbMinScale");
            this.pbMinScale.Name = "pbMinScale";
            this.pbMinScale.TabStop = false;
            // 
            // pbExitHover
            // 
            this.pbExitHover.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.pbExitHover, "pbExitHover");
            this.pbExitHover.Name = "pbExitHover";
            this.pbExitHover.TabStop = false;
            // 
            // pbExit
            // 
            this.pbExit.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.pbExit, "pbExit");
            this.pbExit.Name = "pbExit";
            this.pbExit.TabStop = false;
            // 
            // pbMinScaleHover
            // 
            this.pbMinScaleHover.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.pbMinScaleHover, "pbMinScaleHover");
            this.pbMinScaleHover.Name = "pbMinScaleHover";
            this.pbMinScaleHover.TabStop = false;
            // 
            // pbVideoMax
            // 
            this.pbVideoMax.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.pbVideoMax, "pbVideoMax");
            this.pbVideoMax.Name = "pbVideoMax";
            this.pbVideoMax.TabStop = false;
            // 
            // liveTimeMin
            // 
            resources.ApplyResources(this.liveTimeMin, "liveTimeMin");
            this.liveTimeMin.BackColor = System.Drawing.Color.Transparent;
            this.liveTimeMin.ForeColor = System.Drawing.Color.White;
            this.liveTimeMin.Name = "liveTimeMin";
            // 
            // liveTimeMax
            // 
            resources.ApplyResources(this.liveTimeMax, "liveTimeMax");
            this.liveTimeMax.BackColor = System.Drawing.Color.Transparent;
            this.liveTimeMax.ForeColor = System.Drawing.Color.White;
            this.liveTimeMax.Name = "liveTimeMax";
            // 
            // lblVideo
            // 
            resources.ApplyResources(this.lblVideo, "lblVideo");
            this.lblVideo.BackColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.lblVideo.ForeColor = System.Drawing.Color.FromArgb(170, 170, 170);
            this.lblVideo.Name = "lblVideo";
            // 
            // videoPlayer
            // 
            this.videoPlayer.BackColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.videoPlayer.Controls.Add(this.pbVideo);
            this.videoPlayer.Controls.Add(this.pbVideoMin);
            this.videoPlayer.Controls.Add(this.pbMin);
            this.videoPlayer.Controls.Add(this.pbMax);
            this.videoPlayer.Controls.Add(this.pbMinScale);
            this.videoPlayer.Controls.Add(this.pbExitHover);
            this.videoPlayer.Controls.Add(this.pbExit);
            this.videoPlayer.Controls.Add(this.pbMinScaleHover);
            this.videoPlayer.Controls.Add(this.pbVideoMax);
            this.videoPlayer.Controls.Add(this.liveTimeMin);
            this.videoPlayer.Controls.Add(this.liveTimeMax);
            this.videoPlayer.Controls.Add(this.lblVideo);
            resources.ApplyResources(this.videoPlayer, "videoPlayer");
            this.videoPlayer.Name = "videoPlayer";
            this.videoPlayer.TabStop = false;
            // 
            // VideoControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.videoPlayer);
            this.Controls.Add(this.videoSourcePlayer);
            this.Name = "VideoControl";
            resources.ApplyResources(this, "$this");
            this.Load += new System.EventHandler(this.VideoControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbVideo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbVideoMin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbMin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbMax)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbMinScale)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbExitHover)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbExit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbMinScaleHover)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbVideoMax)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.videoPlayer)).EndInit();
            this.videoPlayer.ResumeLayout(false);
            this.videoPlayer.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Camera player started by OpenCamera and stopped by CloseCamera; the constructor hides
        /// it.
        /// </summary>
        private AForge.Controls.VideoSourcePlayer videoSourcePlayer;
        private System.Windows.Forms.PictureBox pbVideo;
        private System.Windows.Forms.PictureBox pbVideoMin;
        private Label liveTimeMin;
        private PictureBox pbMax;
        private PictureBox pbMin;
        private Label lblVideo;
        private PictureBox pbMinScale;
        private PictureBox pbMinScaleHover;
        private PictureBox pbExit;
        private PictureBox pbExitHover;
        private PictureBox pbVideoMax;
        private Label liveTimeMax;
        /// <summary>
        /// Picture box that every frame path writes into, and parent of the overlay controls.
        /// </summary>
        private PictureBox videoPlayer;
    }
}
