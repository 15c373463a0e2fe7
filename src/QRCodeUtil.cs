/*
 * Splits a string into a series of QR code bitmaps and rebuilds it from scanned codes. Encode
 * compresses the UTF-8 text, maps the bytes to ISO-8859-1 characters and puts a header with the
 * page index and page count before each page. Decode checks that header and stores each page in
 * Data; once every page is present, Unzip decompresses the joined text on a worker task and
 * reports to a listener. Scan opens the camera activity and passes its result to OnScanCompleted.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Android.Content;
using Android.Graphics;

using VelroRa.Device;

using Com.Google.Zxing;
using Com.Google.Zxing.Common;
using Com.Google.Zxing.Qrcode;
using Com.Google.Zxing.Qrcode.Decoder;

namespace VelroRa
{
	class QRCodeUtil
	{
		/// <summary>
		/// ISO-8859-1 maps each byte value to exactly one character and back, so the compressed
		/// bytes survive the trip through a string.
		/// </summary>
		static Encoding Enc = Encoding.GetEncoding("iso-8859-1");
		const string Code = "VelroRa";
		const int Ver = 1;
		const int PageLimit = 1000;

		public string [] Data { get; private set; } = null;

		private string Header(int index, int page)
		{
			return Code + "/" + Ver + "/" + index + "/" + page + ":";
		}

		public List<Bitmap> Encode(string contents, int size)
		{
			int[] codeCapacity = { 17, 32, 53, 78, 106, 134, 154, 192, 230, 271, 321, 367, 425, 458, 520, 586, 644, 718, 792, 858, 929, 1003, 1091, 1171, 1273, 1367, 1465, 1528, 1628, 1732, 1840, 1952, 2068, 2188, 2303, 2431, 2563, 2699, 2809, 2953 };

			List<Bitmap> list = new List<Bitmap>();

			byte[] send = JsonClass.ZipData(Encoding.UTF8.GetBytes(contents));
			string sendData = Enc.GetString(send);

			// Each page holds at most PageLimit characters, and a length that is an exact multiple
			// gets one extra page; e.g. 2400 characters give 3 pages of 800.
			int page = (sendData.Length + PageLimit) / PageLimit;
			int pageSize = sendData.Length / page;

			QRCodeWriter writer = new QRCodeWriter();
			int start = 0;
			for (int i = 0; i < page; i++)
			{
				string data = Header(i, page) + ((start + pageSize) < sendData.Length ? sendData.Substring(start, pageSize) : sendData.Substring(start));
				start += pageSize;

				int byteCount = Enc.GetByteCount(data);
				int encodedVer;
				// The QR version is the index of the first codeCapacity entry greater than the
				// page's byte count, plus one.
				for (encodedVer = 0; encodedVer < codeCapacity.Length; encodedVer++)
				{
					if (codeCapacity[encodedVer] > byteCount)
						break;
				}

				Dictionary<EncodeHintType, object> hints = new Dictionary<EncodeHintType, object>();
				hints.Add(EncodeHintType.QrVersion, encodedVer + 1);
				hints.Add(EncodeHintType.ErrorCorrection, ErrorCorrectionLevel.L);
				hints.Add(EncodeHintType.CharacterSet, Enc.WebName);

				BitMatrix bitMatrix = writer.Encode(data, Com.Google.Zxing.BarcodeFormat.QrCode, size, size, hints);
				int width = bitMatrix.Width;
				int height = bitMatrix.Height;
				int[] pixels = new int[width * height];
				for (int y = 0; y < height; y++)
				{
					for (int x = 0; x < width; x++)
					{
						pixels[y * width + x] = bitMatrix.Get(x, y) ? Color.Black.ToArgb() : Color.White.ToArgb();
					}
				}
				Bitmap bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
				bitmap.SetPixels(pixels, 0, width, 0, 0, width, height);

				list.Add(bitmap);
			}
			return list;
		}

		Com.Google.Zxing.Qrcode.QRCodeReader reader = null;
		Dictionary<DecodeHintType, object> hints = null;

		public interface IDecodeCompletedListener
		{
			void OnDecodeCompleted(Result result);
		}

		public class Result
		{
			public int index;
			public int page;
			public uint progress;
			public string data;
			public int error;
		}
		public Result Decode(BinaryBitmap bitmap, IDecodeCompletedListener listener)
		{
			if (reader == null)
			{
				reader = new Com.Google.Zxing.Qrcode.QRCodeReader();
				hints = new Dictionary<DecodeHintType, object>();
				hints.Add(DecodeHintType.CharacterSet, Enc.WebName);
			}
			var result = reader.Decode(bitmap, hints);
			if (result == null) return null;

			Result r = new Result();
			int p = result.Text.IndexOf(':');
			// The header is the text before the first colon, split on slashes into code, version,
			// index and page count.
			String[] h = p < 0 ? new string[0] : result.Text.Substring(0, p).Split('/');
			if (h.Length < 4 || h[0] != Code)
			{
				r.error = Resource.String.toast_qrerror;
				return r;
			}
			int index, page;
			// The index must lie between 0 and page - 1, and the page count must be positive.
			if (!int.TryParse(h[2], out index) || !int.TryParse(h[3], out page) || page <= 0 || index < 0 || index >= page)
			{
				r.error = Resource.String.toast_qrerror;
				return r;
			}
			string data = result.Text.Substring(p + 1);
			// Storage is reallocated only when it is missing or shorter than the announced page
			// count.
			if (Data == null || page > Data.Length) Data = new string[page];
			// The progress fields stay zero when the same page text is already stored; otherwise
			// index becomes 1-based and bit i of progress marks page i as received.
			if (Data[index] != data)
			{   
				Data[index] = data;
				r.index = index + 1;
				r.page = page;
				uint progress = 0;
				for (int i = 0; i < page; i++) if (Data[i] != null) progress |= (uint)(1 << i);
				r.progress = progress;
			}
			int c = 0;
			string all = "";
			for (int i = 0; i < page; i++)
			{
				if (Data[i] != null)
				{
					all += Data[i];
					c++;
				}
			}
			// Pages are joined in index order and decompressed only when every page is present.
			if(c == page)
			{
				Unzip(all, listener);
			}

			return r;
		}

		/// <summary>
		/// Decompression runs on the thread pool; on failure error is set instead of data, and in
		/// either case the listener is called after the await.
		/// </summary>
		public async void Unzip(string data, IDecodeCompletedListener listener)
		{
			Result result = new Result();
			await Task.Run(() => {
				try
				{
					byte [] zip = Enc.GetBytes(data);
					byte [] unzip = JsonClass.UnzipData(zip);
					result.data = Encoding.UTF8.GetString(unzip);
				}
				catch (Exception)
				{
					result.error = Resource.String.toast_qrerror2;
				}
			});
			listener.OnDecodeCompleted(result);
		}

		public QRCodeScanResult OnScanCompleted = (a, b) => { };

		/// <summary>
		/// Starts the camera activity from a worker task and blocks that task until the activity
		/// reports it has finished. The last result it delivered then goes to OnScanCompleted,
		/// which is reset to a no-op so each assigned handler fires only once.
		/// </summary>
		public async void Scan()
		{
			string scanResult = null;
			int scanError = 0;

			await Task.Run(() => {
				ManualResetEvent waitScanResetEvent = new ManualResetEvent(false);

				Intent qrCamIntent = new Intent(Microsoft.Xna.Framework.Game.Activity, typeof(QRCamActivity));
				qrCamIntent.AddFlags(ActivityFlags.NewTask);
				QRCamActivity.ActivityFinishedHandler = () =>
				{
					waitScanResetEvent.Set();
				};
				QRCamActivity.ScanCompletedHandler = (_result, _error) =>
				{
					scanResult = _result;
					scanError = _error;
				};
				Microsoft.Xna.Framework.Game.Activity.StartActivity(qrCamIntent);
				waitScanResetEvent.WaitOne();
			});

			OnScanCompleted.Invoke(scanResult, scanError);
			OnScanCompleted = (a,b) => { };
		}
	}
}
