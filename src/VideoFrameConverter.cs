using System;
using System.Drawing;
using System.Runtime.InteropServices;
using FFmpeg.AutoGen;

namespace VideoLive
{
    /// <summary>
    /// Converts decoded frames to another size and pixel format with swscale, into one buffer that
    /// every call reuses.
    /// </summary>
    public sealed unsafe class VideoFrameConverter : IDisposable
    {
        private readonly SwsContext* _context;
        private readonly IntPtr _buffer;
        private readonly byte_ptrArray4 _data;
        private readonly int_array4 _linesize;
        private readonly Size _destinationSize;

        public VideoFrameConverter(Size sourceSize, AVPixelFormat sourcePixelFormat, Size destinationSize, AVPixelFormat destinationPixelFormat)
        {
            _destinationSize = destinationSize;
            _context = ffmpeg.sws_getContext(sourceSize.Width, sourceSize.Height, sourcePixelFormat,
                destinationSize.Width, destinationSize.Height, destinationPixelFormat, ffmpeg.SWS_FAST_BILINEAR, null, null, null);
            if (_context == null) { throw new ApplicationException("Could not initialize the conversion context."); }
            // Rows aligned to 4 bytes, as a Bitmap's stride must be.
            _buffer = Marshal.AllocHGlobal(ffmpeg.av_image_get_buffer_size(destinationPixelFormat, destinationSize.Width, destinationSize.Height, 4));
            ffmpeg.av_image_fill_arrays(ref _data, ref _linesize, (byte*)_buffer, destinationPixelFormat, destinationSize.Width, destinationSize.Height, 4);
        }

        /// <summary>
        /// The converted frame: its data points into the reused buffer.
        /// </summary>
        public AVFrame Convert(AVFrame sourceFrame)
        {
            ffmpeg.sws_scale(_context, sourceFrame.data, sourceFrame.linesize, 0, sourceFrame.height, _data, _linesize);
            var data = new byte_ptrArray8();
            data.UpdateFrom(_data);
            var linesize = new int_array8();
            linesize.UpdateFrom(_linesize);
            return new AVFrame { data = data, linesize = linesize, width = _destinationSize.Width, height = _destinationSize.Height };
        }

        public void Dispose()
        {
            Marshal.FreeHGlobal(_buffer);
            ffmpeg.sws_freeContext(_context);
        }
    }
}
