// Stand-in for Xamarin.Android's Android.Graphics (Mono.Android): colours, bitmaps (kept as ARGB pixels,
// not drawn; an ImageView showing one writes it as a PNG file), Paint and Rect.
namespace Android.Graphics
{
	public struct Color
	{
		public byte R, G, B, A;

		public Color(byte r, byte g, byte b, byte a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		public static Color Argb(int alpha, int red, int green, int blue)
		{
			return new Color((byte)red, (byte)green, (byte)blue, (byte)alpha);
		}

		public int ToArgb()
		{
			return A << 24 | R << 16 | G << 8 | B;
		}

		public static implicit operator int(Color c)
		{
			return c.ToArgb();
		}

		public static Color Aqua { get { return Argb(255, 0, 255, 255); } }
		public static Color Black { get { return Argb(255, 0, 0, 0); } }
		public static Color Blue { get { return Argb(255, 0, 0, 255); } }
		public static Color DarkGray { get { return Argb(255, 169, 169, 169); } }
		public static Color LightGray { get { return Argb(255, 211, 211, 211); } }
		public static Color Red { get { return Argb(255, 255, 0, 0); } }
		public static Color Transparent { get { return Argb(0, 255, 255, 255); } }
		public static Color White { get { return Argb(255, 255, 255, 255); } }
		public static Color Yellow { get { return Argb(255, 255, 255, 0); } }
	}

	public sealed class Bitmap : Java.Lang.Object
	{
		public sealed class Config : Java.Lang.Object
		{
			public static Config Argb8888 { get; } = new Config();
		}

		int width;
		int[] pixels;

		/// <summary>
		/// The Config is ignored, and every pixel is one ARGB int.
		/// </summary>
		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			return new Bitmap { width = width, pixels = new int[width * height] };
		}

		public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
		{
			// Bounds are not checked as Android checks them: a row running past the right edge
			// spills into the next row, and only leaving an array throws.
			for (int j = 0; j < height; j++)
				System.Array.Copy(pixels, offset + j * stride, this.pixels, (y + j) * this.width + x, width);
		}

		// The pixels as an 8-bit RGBA PNG file.
		internal void WritePng(string file)
		{
			int height = pixels.Length / width;
			var raw = new System.IO.MemoryStream();
			using (var z = new System.IO.Compression.ZLibStream(raw, System.IO.Compression.CompressionLevel.SmallestSize, true))
			{
				for (int y = 0; y < height; y++)
				{
					z.WriteByte(0);
					for (int x = 0; x < width; x++)
					{
						int p = pixels[y * width + x];
						// An ARGB int becomes R, G, B, A bytes, so 0x80FF0000 is written FF 00 00
						// 80.
						z.Write(new byte[] { (byte)(p >> 16), (byte)(p >> 8), (byte)p, (byte)(p >> 24) });
					}
				}
			}
			using (var png = System.IO.File.Create(file))
			{
				png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
				WriteChunk(png, "IHDR", new byte[] { (byte)(width >> 24), (byte)(width >> 16), (byte)(width >> 8), (byte)width,
					(byte)(height >> 24), (byte)(height >> 16), (byte)(height >> 8), (byte)height, 8, 6, 0, 0, 0 });
				WriteChunk(png, "IDAT", raw.ToArray());
				WriteChunk(png, "IEND", new byte[0]);
			}
		}

		static void WriteChunk(System.IO.Stream png, string type, byte[] data)
		{
			var chunk = new byte[4 + data.Length];
			System.Text.Encoding.ASCII.GetBytes(type, 0, 4, chunk, 0);
			data.CopyTo(chunk, 4);
			uint crc = 0xffffffff;
			foreach (byte b in chunk)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc >> 1) ^ (0xedb88320 & (uint)-(int)(crc & 1));
			}
			crc = ~crc;
			png.Write(new byte[] { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length });
			png.Write(chunk);
			png.Write(new byte[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc });
		}
	}

	public class Paint : Java.Lang.Object
	{
		public sealed class Style : Java.Lang.Object
		{
			public static Style Fill { get; } = new Style();
			public static Style Stroke { get; } = new Style();
		}

		public Color Color { get; set; }
		public float StrokeWidth { get; set; }

		/// <summary>
		/// The style is dropped here, whereas Android's Paint keeps it.
		/// </summary>
		public void SetStyle(Style style)
		{
		}
	}

	public class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;

		public Rect()
		{
		}

		public Rect(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public int Height()
		{
			return Bottom - Top;
		}
	}
}
