// Stand-in for the Xamarin binding of the Java zxing core (Com.Google.Zxing, .Common, .Qrcode,
// .Qrcode.Decoder): each member hands on to the real ZXing.Net package, which encodes and decodes.
using System.Collections.Generic;

namespace Com.Google.Zxing
{
	public sealed class BarcodeFormat : Java.Lang.Object
	{
		internal global::ZXing.BarcodeFormat format;

		public static BarcodeFormat QrCode { get; } = new BarcodeFormat { format = global::ZXing.BarcodeFormat.QR_CODE };
	}

	public sealed class EncodeHintType : Java.Lang.Object
	{
		internal global::ZXing.EncodeHintType hint;

		public static EncodeHintType CharacterSet { get; } = new EncodeHintType { hint = global::ZXing.EncodeHintType.CHARACTER_SET };
		public static EncodeHintType ErrorCorrection { get; } = new EncodeHintType { hint = global::ZXing.EncodeHintType.ERROR_CORRECTION };
		public static EncodeHintType QrVersion { get; } = new EncodeHintType { hint = global::ZXing.EncodeHintType.QR_VERSION };
	}

	public sealed class DecodeHintType : Java.Lang.Object
	{
		internal global::ZXing.DecodeHintType hint;

		public static DecodeHintType CharacterSet { get; } = new DecodeHintType { hint = global::ZXing.DecodeHintType.CHARACTER_SET };
	}

	public abstract class LuminanceSource : Java.Lang.Object
	{
		internal global::ZXing.LuminanceSource source;
	}

	public sealed class PlanarYUVLuminanceSource : LuminanceSource
	{
		public PlanarYUVLuminanceSource(byte[] yuvData, int dataWidth, int dataHeight, int left, int top, int width, int height, bool reverseHorizontal)
		{
			source = new global::ZXing.PlanarYUVLuminanceSource(yuvData, dataWidth, dataHeight, left, top, width, height, reverseHorizontal);
		}
	}

	public abstract class Binarizer : Java.Lang.Object
	{
		internal global::ZXing.Binarizer binarizer;
	}

	public sealed class BinaryBitmap : Java.Lang.Object
	{
		internal global::ZXing.BinaryBitmap bitmap;

		public BinaryBitmap(Binarizer binarizer)
		{
			bitmap = new global::ZXing.BinaryBitmap(binarizer.binarizer);
		}
	}

	public sealed class Result : Java.Lang.Object
	{
		internal Result(string text)
		{
			Text = text;
		}

		public string Text { get; }
	}
}

namespace Com.Google.Zxing.Common
{
	public sealed class HybridBinarizer : Binarizer
	{
		public HybridBinarizer(LuminanceSource source)
		{
			binarizer = new global::ZXing.Common.HybridBinarizer(source.source);
		}
	}

	public sealed class BitMatrix : Java.Lang.Object
	{
		global::ZXing.Common.BitMatrix matrix;

		internal BitMatrix(global::ZXing.Common.BitMatrix matrix)
		{
			this.matrix = matrix;
		}

		public int Width
		{
			get { return matrix.Width; }
		}

		public int Height
		{
			get { return matrix.Height; }
		}

		public bool Get(int x, int y)
		{
			return matrix[x, y];
		}
	}
}

namespace Com.Google.Zxing.Qrcode
{
	public sealed class QRCodeWriter : Java.Lang.Object
	{
		global::ZXing.QrCode.QRCodeWriter writer = new global::ZXing.QrCode.QRCodeWriter();

		public Common.BitMatrix Encode(string contents, BarcodeFormat format, int width, int height, IDictionary<EncodeHintType, object> hints)
		{
			var h = new Dictionary<global::ZXing.EncodeHintType, object>();
			// A null hints map throws here, where Java zxing's encode takes null as no hints.
			foreach (var kv in hints)
			{
				var level = kv.Value as Decoder.ErrorCorrectionLevel;
				h.Add(kv.Key.hint, level != null ? level.level : kv.Value);
			}
			return new Common.BitMatrix(writer.encode(contents, format.format, width, height, h));
		}
	}

	public sealed class QRCodeReader : Java.Lang.Object
	{
		global::ZXing.QrCode.QRCodeReader reader = new global::ZXing.QrCode.QRCodeReader();

		// ZXing.Net answers null where no code is found.
		public Result Decode(BinaryBitmap image, IDictionary<DecodeHintType, object> hints)
		{
			var h = new Dictionary<global::ZXing.DecodeHintType, object>();
			// As in Encode, null hints throw here, where Java zxing's decode takes them.
			foreach (var kv in hints)
				h.Add(kv.Key.hint, kv.Value);
			var result = reader.decode(image.bitmap, h);
			// When no code is found, this returns null, where the Java binding's Decode throws
			// NotFoundException.
			return result == null ? null : new Result(result.Text);
		}
	}
}

namespace Com.Google.Zxing.Qrcode.Decoder
{
	public sealed class ErrorCorrectionLevel : Java.Lang.Object
	{
		internal global::ZXing.QrCode.Internal.ErrorCorrectionLevel level;

		public static ErrorCorrectionLevel L { get; } = new ErrorCorrectionLevel { level = global::ZXing.QrCode.Internal.ErrorCorrectionLevel.L };
	}
}
