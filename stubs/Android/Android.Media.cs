// Stand-in for Xamarin.Android's Android.Media (Mono.Android): ImageReader (receives the camera stand-in's
// frames as the Y plane of a YUV image), the screen recorder and the media scanner. MediaRecorder has no
// video encoder here: it writes the output file it is given as a plain file (a line with what it was set
// to record). MediaScannerConnection calls back at once.
using System;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;

namespace Android.Media
{
	public class Image : Java.Lang.Object
	{
		public class Plane : Java.Lang.Object
		{
			internal Plane(byte[] data, int rowStride)
			{
				Buffer = Java.Nio.ByteBuffer.Wrap(data);
				RowStride = rowStride;
			}

			public Java.Nio.ByteBuffer Buffer { get; }
			public int RowStride { get; }
		}

		ImageReader reader;
		Plane[] planes;

		internal Image(ImageReader reader, byte[] luminance)
		{
			this.reader = reader;
			Width = reader.width;
			Height = reader.height;
			// Only one plane, the luminance, is given whatever format the reader was made with,
			// where an Android YUV_420_888 image has three planes (Y, U and V).
			planes = new Plane[] { new Plane(luminance, reader.width) };
		}

		public int Width { get; }
		public int Height { get; }

		public Plane[] GetPlanes()
		{
			return planes;
		}

		public void Close()
		{
			reader.Release(this);
		}
	}

	public class ImageReader : Java.Lang.Object
	{
		public interface IOnImageAvailableListener : Android.Runtime.IJavaObject
		{
			void OnImageAvailable(ImageReader reader);
		}

		internal int width, height;
		int maxImages;
		int acquired;
		Image next;
		IOnImageAvailableListener listener;
		Handler handler;
		bool closed;

		public static ImageReader NewInstance(int width, int height, ImageFormatType format, int maxImages)
		{
			var reader = new ImageReader { width = width, height = height, maxImages = maxImages };
			reader.Surface = new Surface(reader);
			return reader;
		}

		public Surface Surface { get; private set; }

		public void SetOnImageAvailableListener(IOnImageAvailableListener listener, Handler handler)
		{
			this.listener = listener;
			this.handler = handler;
		}

		public Image AcquireNextImage()
		{
			// With maxImages already acquired this gives null, since Deliver keeps no frame then,
			// where Android throws IllegalStateException.
			lock (this)
			{
				var image = next;
				next = null;
				if (image != null)
					acquired++;
				return image;
			}
		}

		public void Close()
		{
			lock (this)
				closed = true;
		}

		// A frame from the camera: dropped while the reader still holds as many images as it may.
		internal void Deliver(byte[] luminance)
		{
			lock (this)
			{
				if (closed || next != null || acquired >= maxImages || luminance.Length != width * height)
					return;
				next = new Image(this, luminance);
			}
			if (listener != null)
				Handler.Run(handler, () => listener.OnImageAvailable(this));
		}

		internal void Release(Image image)
		{
			lock (this)
				acquired--;
		}
	}

	public enum OutputFormat
	{
		Mpeg4 = 2,
	}

	public enum VideoEncoder
	{
		H264 = 2,
	}

	public enum VideoSource
	{
		Surface = 2,
	}

	public enum MediaRecorderError
	{
		Unknown = 1,
	}

	public enum MediaRecorderInfo
	{
		Unknown = 1,
		MaxDurationReached = 800,
	}

	public class MediaRecorder : Java.Lang.Object
	{
		public interface IOnErrorListener : Android.Runtime.IJavaObject
		{
			void OnError(MediaRecorder mr, MediaRecorderError what, int extra);
		}

		public interface IOnInfoListener : Android.Runtime.IJavaObject
		{
			void OnInfo(MediaRecorder mr, MediaRecorderInfo what, int extra);
		}

		IOnInfoListener infoListener;
		IOnErrorListener errorListener;
		VideoSource source;
		OutputFormat format;
		VideoEncoder encoder;
		int frameRate, width, height, bitRate;
		string path;
		DateTime started;

		public Surface Surface { get; } = new Surface();

		public void SetOnInfoListener(IOnInfoListener listener)
		{
			infoListener = listener;
		}

		public void SetOnErrorListener(IOnErrorListener listener)
		{
			errorListener = listener;
		}

		/// <summary>
		/// No call order is checked in any setter, unlike Android, which throws
		/// IllegalStateException when a setter comes in the wrong state (the source before the
		/// format, the encoder after it).
		/// </summary>
		public void SetVideoSource(VideoSource videoSource)
		{
			source = videoSource;
		}

		public void SetOutputFormat(OutputFormat outputFormat)
		{
			format = outputFormat;
		}

		public void SetVideoFrameRate(int rate)
		{
			frameRate = rate;
		}

		public void SetVideoEncoder(VideoEncoder videoEncoder)
		{
			encoder = videoEncoder;
		}

		public void SetVideoSize(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public void SetVideoEncodingBitRate(int bitRate)
		{
			this.bitRate = bitRate;
		}

		public void SetOutputFile(string path)
		{
			this.path = path;
		}

		// As on Android, preparing opens (creates) the output file.
		public void Prepare()
		{
			File.WriteAllText(path, "");
		}

		public void Start()
		{
			started = DateTime.Now;
		}

		public void Stop()
		{
			File.WriteAllText(path, string.Format("{0} {1} {2}x{3} {4}fps {5}bps from {6}, {7:0.0}s\n",
				format, encoder, width, height, frameRate, bitRate, source, (DateTime.Now - started).TotalSeconds));
		}

		public void Reset()
		{
			source = 0;
			format = 0;
			encoder = 0;
			frameRate = width = height = bitRate = 0;
			path = null;
		}

		public void Release()
		{
			infoListener = null;
			errorListener = null;
		}
	}

	public class MediaScannerConnection : Java.Lang.Object
	{
		public interface IOnScanCompletedListener : Android.Runtime.IJavaObject
		{
			void OnScanCompleted(string path, Android.Net.Uri uri);
		}

		/// <summary>
		/// The URI handed back is a file one built from the path, where Android passes the content
		/// URI the scanner gave the file.
		/// </summary>
		public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
		{
			foreach (var path in paths)
				callback.OnScanCompleted(path, Android.Net.Uri.Parse("file://" + path));
		}
	}
}
