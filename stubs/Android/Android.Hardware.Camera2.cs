// Stand-in for Xamarin.Android's Android.Hardware.Camera2 (Mono.Android): the phone's camera. This host has
// a camera only when the setting VELRORA_CAMERA_PNG (an environment variable) names PNG files, several
// separated by the path separator (':' on Linux); the camera then films those pictures, one after another
// (a page shown to the camera, then the next), about ten frames a second. With no setting, or a picture
// that can't be read, the camera list is empty and the code's own "camera not found" path runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Android.Media;
using Android.OS;
using Android.Views;

namespace Android.Hardware.Camera2
{
	public class CameraAccessException : Exception
	{
		public CameraAccessException(string message) : base(message)
		{
		}
	}

	public enum CameraError
	{
		CameraInUse = 1,
		MaxCamerasInUse = 2,
		CameraDisabled = 3,
		CameraDevice = 4,
		CameraService = 5,
	}

	public enum LensFacing
	{
		Front = 0,
		Back = 1,
	}

	public enum CameraTemplate
	{
		Preview = 1,
	}

	public class CameraManager : Java.Lang.Object
	{
		public string[] GetCameraIdList()
		{
			return CameraPictures.Load() == null ? new string[0] : new string[] { CameraPictures.Id };
		}

		// An id the list does not hold describes no camera: it has no stream configuration.
		public CameraCharacteristics GetCameraCharacteristics(string cameraId)
		{
			// Android throws IllegalArgumentException for an id it does not list, but here such an
			// id gives characteristics whose every key reads null.
			return new CameraCharacteristics(cameraId == CameraPictures.Id ? CameraPictures.Load() : null);
		}

		public void OpenCamera(string cameraId, CameraDevice.StateCallback callback, Handler handler)
		{
			// No CAMERA permission is checked here, where Android throws SecurityException without
			// it; an unlisted id gives CameraAccessException where Android throws
			// IllegalArgumentException.
			var pictures = cameraId == CameraPictures.Id ? CameraPictures.Load() : null;
			if (pictures == null)
				throw new CameraAccessException("no camera " + cameraId);
			var device = new CameraDevice(pictures);
			Handler.Run(handler, () => callback.OnOpened(device));
		}
	}

	public class CameraCharacteristics : Java.Lang.Object
	{
		public class Key : Java.Lang.Object
		{
		}

		public static Key LensFacing { get; } = new Key();
		public static Key ScalerStreamConfigurationMap { get; } = new Key();
		public static Key SensorOrientation { get; } = new Key();

		CameraPictures pictures;

		internal CameraCharacteristics(CameraPictures pictures)
		{
			this.pictures = pictures;
		}

		public Java.Lang.Object Get(Key key)
		{
			if (pictures == null)
				return null;
			if (key == LensFacing)
				return Java.Lang.Integer.ValueOf((int)Camera2.LensFacing.Back);
			if (key == ScalerStreamConfigurationMap)
				return new Params.StreamConfigurationMap(pictures.Width, pictures.Height);
			// the sensor is upright: frames need no rotation
			return Java.Lang.Integer.ValueOf(0);
		}
	}

	public class CameraDevice : Java.Lang.Object
	{
		public abstract class StateCallback : Java.Lang.Object
		{
			public abstract void OnOpened(CameraDevice camera);
			public abstract void OnDisconnected(CameraDevice camera);
			public abstract void OnError(CameraDevice camera, CameraError error);
		}

		internal CameraPictures pictures;
		internal CameraCaptureSession session;

		internal CameraDevice(CameraPictures pictures)
		{
			this.pictures = pictures;
		}

		public CaptureRequest.Builder CreateCaptureRequest(CameraTemplate templateType)
		{
			// The template is ignored: the builder starts with no settings, where Android fills in
			// the template's defaults.
			return new CaptureRequest.Builder();
		}

		/// <summary>
		/// The outputs are ignored: frames go to whatever surfaces a request targets, and nothing
		/// checks that those surfaces were configured, whereas Android rejects such a request with
		/// IllegalArgumentException.
		/// </summary>
		public void CreateCaptureSession(IList<Surface> outputs, CameraCaptureSession.StateCallback callback, Handler handler)
		{
			if (session != null)
				session.Close();
			session = new CameraCaptureSession(this);
			var s = session;
			Handler.Run(handler, () => callback.OnConfigured(s));
		}

		public void Close()
		{
			if (session != null)
				session.Close();
			session = null;
		}
	}

	public class CameraCaptureSession : Java.Lang.Object
	{
		public abstract class StateCallback : Java.Lang.Object
		{
			public abstract void OnConfigured(CameraCaptureSession session);
			public abstract void OnConfigureFailed(CameraCaptureSession session);
		}

		public abstract class CaptureCallback : Java.Lang.Object
		{
		}

		CameraDevice device;
		Thread repeating;
		volatile bool closed;

		internal CameraCaptureSession(CameraDevice device)
		{
			this.device = device;
		}

		// Films the pictures into the request's ImageReader surfaces until the session or camera is closed.
		public int SetRepeatingRequest(CaptureRequest request, CaptureCallback listener, Handler handler)
		{
			// A second call leaves the first request filming and returns 0, where Android replaces
			// the repeating request with the new one; the listener and handler are never used.
			if (repeating != null)
				return 0;
			repeating = new Thread(() =>
			{
				for (int frame = 0; !closed; frame++)
				{
					var picture = device.pictures.Frames[frame % device.pictures.Frames.Count];
					foreach (var target in request.targets)
					{
						if (target.reader != null)
							target.reader.Deliver(picture);
					}
					Thread.Sleep(100);
				}
			}) { IsBackground = true, Name = "camera" };
			repeating.Start();
			return 1;
		}

		public void Close()
		{
			closed = true;
		}
	}

	public class CaptureRequest : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			List<Surface> targets = new List<Surface>();

			public void AddTarget(Surface outputTarget)
			{
				targets.Add(outputTarget);
			}

			public CaptureRequest Build()
			{
				return new CaptureRequest { targets = new List<Surface>(targets) };
			}
		}

		internal List<Surface> targets;
	}

	// The pictures the camera films (the setting's PNG files, as 8-bit luminance), all of the first one's size.
	class CameraPictures
	{
		internal const string Id = "0";
		internal const string Setting = "VELRORA_CAMERA_PNG";

		internal int Width, Height;
		internal List<byte[]> Frames = new List<byte[]>();

		internal static CameraPictures Load()
		{
			string setting = System.Environment.GetEnvironmentVariable(Setting);
			if (string.IsNullOrEmpty(setting))
				return null;
			var pictures = new CameraPictures();
			foreach (var file in setting.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
			{
				int w, h;
				byte[] y;
				try
				{
					y = ReadPng(file, out w, out h);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(Setting + ": no camera, " + file + " can't be read: " + e.Message);
					return null;
				}
				if (pictures.Frames.Count == 0)
				{
					pictures.Width = w;
					pictures.Height = h;
				}
				pictures.Frames.Add(Scale(y, w, h, pictures.Width, pictures.Height));
			}
			return pictures;
		}

		static byte[] Scale(byte[] src, int w, int h, int toW, int toH)
		{
			if (w == toW && h == toH)
				return src;
			var dst = new byte[toW * toH];
			for (int y = 0; y < toH; y++)
				for (int x = 0; x < toW; x++)
					dst[y * toW + x] = src[(y * h / toH) * w + x * w / toW];
			return dst;
		}

		// A plain PNG reader (8-bit grey, grey+alpha, RGB, RGBA or palette, not interlaced) giving luminance
		// over white.
		static byte[] ReadPng(string file, out int width, out int height)
		{
			byte[] png = File.ReadAllBytes(file);
			int pos = 8, bitDepth = 0, colorType = 0, interlace = 0;
			width = height = 0;
			byte[] palette = null;
			var idat = new MemoryStream();
			while (pos + 8 <= png.Length)
			{
				int len = png[pos] << 24 | png[pos + 1] << 16 | png[pos + 2] << 8 | png[pos + 3];
				string type = System.Text.Encoding.ASCII.GetString(png, pos + 4, 4);
				int data = pos + 8;
				if (type == "IHDR")
				{
					width = png[data] << 24 | png[data + 1] << 16 | png[data + 2] << 8 | png[data + 3];
					height = png[data + 4] << 24 | png[data + 5] << 16 | png[data + 6] << 8 | png[data + 7];
					bitDepth = png[data + 8];
					colorType = png[data + 9];
					interlace = png[data + 12];
				}
				else if (type == "PLTE")
					palette = png[data..(data + len)];
				else if (type == "IDAT")
					idat.Write(png, data, len);
				else if (type == "IEND")
					break;
				pos = data + len + 4;
			}
			int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
			if (bitDepth != 8 || channels == 0 || interlace != 0)
				throw new NotSupportedException(file + ": only 8-bit, non-interlaced PNG files are read");
			idat.Position = 0;
			var raw = new MemoryStream();
			using (var z = new ZLibStream(idat, CompressionMode.Decompress))
				z.CopyTo(raw);
			byte[] d = raw.ToArray();
			int stride = width * channels;
			var pixels = new byte[height * stride];
			for (int y = 0; y < height; y++)
			{
				int filter = d[y * (stride + 1)];
				int src = y * (stride + 1) + 1, row = y * stride;
				for (int x = 0; x < stride; x++)
				{
					int a = x >= channels ? pixels[row + x - channels] : 0;
					int b = y > 0 ? pixels[row - stride + x] : 0;
					int c = x >= channels && y > 0 ? pixels[row - stride + x - channels] : 0;
					int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
					int predictor = filter switch
					{
						1 => a,
						2 => b,
						3 => (a + b) / 2,
						4 => pa <= pb && pa <= pc ? a : pb <= pc ? b : c,
						_ => 0,
					};
					pixels[row + x] = (byte)(d[src + x] + predictor);
				}
			}
			var lum = new byte[width * height];
			for (int i = 0; i < lum.Length; i++)
			{
				int r, g, bl, al = 255, k = i * channels;
				if (colorType == 3)
				{
					r = palette[pixels[k] * 3];
					g = palette[pixels[k] * 3 + 1];
					bl = palette[pixels[k] * 3 + 2];
				}
				else if (channels <= 2)
				{
					r = g = bl = pixels[k];
					if (channels == 2)
						al = pixels[k + 1];
				}
				else
				{
					r = pixels[k];
					g = pixels[k + 1];
					bl = pixels[k + 2];
					if (channels == 4)
						al = pixels[k + 3];
				}
				int l = (r * 299 + g * 587 + bl * 114) / 1000;
				lum[i] = (byte)((l * al + 255 * (255 - al)) / 255);
			}
			return lum;
		}
	}
}

namespace Android.Hardware.Camera2.Params
{
	public sealed class StreamConfigurationMap : Java.Lang.Object
	{
		Android.Util.Size[] sizes;

		// The camera films its pictures at four times their size; the code reads frames a quarter of the largest.
		internal StreamConfigurationMap(int width, int height)
		{
			sizes = new Android.Util.Size[] { new Android.Util.Size(width * 4, height * 4), new Android.Util.Size(width, height) };
		}

		/// <summary>
		/// The format is ignored, so every format gets the same two sizes, where Android lists
		/// sizes per format and gives null for a format it does not support.
		/// </summary>
		public Android.Util.Size[] GetOutputSizes(int format)
		{
			return sizes;
		}

		public Android.Util.Size[] GetOutputSizes(Java.Lang.Class klass)
		{
			return sizes;
		}
	}
}
