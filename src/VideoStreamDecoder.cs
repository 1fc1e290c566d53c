using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using FFmpeg.AutoGen;

namespace VideoLive
{
    /// <summary>
    /// Opens a url with FFmpeg and decodes the frames of its video stream one by one.
    /// </summary>
    public sealed unsafe class VideoStreamDecoder : IDisposable
    {
        private readonly AVFormatContext* _formatContext;
        private readonly AVCodecContext* _codecContext;
        private readonly AVPacket* _packet;
        private readonly AVFrame* _frame;
        private readonly int _streamIndex;

        static VideoStreamDecoder()
        {
            // An empty root lets the system find FFmpeg's libraries by name (the default, the exe's
            // folder, holds none under Mono).
            ffmpeg.RootPath = "";
        }

        public VideoStreamDecoder(string url)
        {
            AVFormatContext* formatContext = null;
            Check(ffmpeg.avformat_open_input(&formatContext, url, null, null));
            _formatContext = formatContext;
            Check(ffmpeg.avformat_find_stream_info(_formatContext, null));
            AVCodec* codec = null;
            _streamIndex = Check(ffmpeg.av_find_best_stream(_formatContext, AVMediaType.AVMEDIA_TYPE_VIDEO, -1, -1, &codec, 0));
            _codecContext = ffmpeg.avcodec_alloc_context3(codec);
            Check(ffmpeg.avcodec_parameters_to_context(_codecContext, _formatContext->streams[_streamIndex]->codecpar));
            Check(ffmpeg.avcodec_open2(_codecContext, codec, null));
            CodecName = ffmpeg.avcodec_get_name(codec->id);
            FrameSize = new Size(_codecContext->width, _codecContext->height);
            PixelFormat = _codecContext->pix_fmt;
            _packet = ffmpeg.av_packet_alloc();
            _frame = ffmpeg.av_frame_alloc();
        }

        public string CodecName { get; }

        public Size FrameSize { get; }

        public AVPixelFormat PixelFormat { get; }

        /// <summary>
        /// The stream's metadata, such as its encoder.
        /// </summary>
        public IDictionary<string, string> GetContextInfo()
        {
            var info = new Dictionary<string, string>();
            AVDictionaryEntry* tag = null;
            while ((tag = ffmpeg.av_dict_get(_formatContext->metadata, "", tag, ffmpeg.AV_DICT_IGNORE_SUFFIX)) != null)
            {
                info[Marshal.PtrToStringAnsi((IntPtr)tag->key)] = Marshal.PtrToStringAnsi((IntPtr)tag->value);
            }
            return info;
        }

        /// <summary>
        /// Reads packets of the video stream until the decoder gives a frame; false once the stream
        /// has ended and the decoder holds no more frames. The frame is valid until the next call.
        /// </summary>
        public bool TryDecodeNextFrame(out AVFrame frame)
        {
            ffmpeg.av_frame_unref(_frame);
            int error;
            while ((error = ffmpeg.avcodec_receive_frame(_codecContext, _frame)) == ffmpeg.AVERROR(ffmpeg.EAGAIN))
            {
                ffmpeg.av_packet_unref(_packet);
                error = ffmpeg.av_read_frame(_formatContext, _packet);
                if (error == ffmpeg.AVERROR_EOF)
                {
                    // A null packet drains the frames the decoder still holds.
                    ffmpeg.avcodec_send_packet(_codecContext, null);
                }
                else
                {
                    Check(error);
                    if (_packet->stream_index == _streamIndex)
                    {
                        Check(ffmpeg.avcodec_send_packet(_codecContext, _packet));
                    }
                }
            }
            frame = *_frame;
            if (error == ffmpeg.AVERROR_EOF) { return false; }
            Check(error);
            return true;
        }

        public void Dispose()
        {
            var packet = _packet;
            ffmpeg.av_packet_free(&packet);
            var frame = _frame;
            ffmpeg.av_frame_free(&frame);
            var codecContext = _codecContext;
            ffmpeg.avcodec_free_context(&codecContext);
            var formatContext = _formatContext;
            ffmpeg.avformat_close_input(&formatContext);
        }

        /// <summary>
        /// Throws FFmpeg's message for a negative result, else returns it.
        /// </summary>
        internal static int Check(int result)
        {
            if (result >= 0) { return result; }
            var message = stackalloc byte[1024];
            ffmpeg.av_strerror(result, message, 1024);
            throw new ApplicationException(Marshal.PtrToStringAnsi((IntPtr)message));
        }
    }
}
