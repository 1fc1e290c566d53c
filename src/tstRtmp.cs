using System;
using System.Drawing;
using System.Drawing.Imaging;
using FFmpeg.AutoGen;

namespace VideoLive
{
    /// <summary>
    /// Pulls a live stream with FFmpeg and hands on each decoded frame.
    /// </summary>
    public class tstRtmp
    {
        public delegate void ShowBitmap(Bitmap bmp);

        /// <summary>
        /// Decodes url until the stream ends. Each frame reaches show as a Bitmap of its own, which
        /// show then owns.
        /// </summary>
        public unsafe void Start(ShowBitmap show, string url)
        {
            using (var decoder = new VideoStreamDecoder(url))
            using (var converter = new VideoFrameConverter(decoder.FrameSize, decoder.PixelFormat, decoder.FrameSize, AVPixelFormat.AV_PIX_FMT_BGRA))
            {
                while (decoder.TryDecodeNextFrame(out var frame))
                {
                    var converted = converter.Convert(frame);
                    // The converter reuses its buffer, so the pixels are copied out of it. 32 bits a
                    // pixel, since libgdiplus under Mono draws 24-bit bitmaps blank.
                    using (var view = new Bitmap(converted.width, converted.height, converted.linesize[0], PixelFormat.Format32bppArgb, (IntPtr)converted.data[0]))
                    {
                        show(new Bitmap(view));
                    }
                }
            }
        }
    }
}
