// Stand-in for Xamarin.Android's Android.Util (Mono.Android): display metrics (filled by the display from
// the game window's size; a window pixel counts as a baseline 160 dpi pixel) and Log, written to standard error.
namespace Android.Util
{
	public enum ComplexUnitType
	{
		Px = 0,
	}

	public enum DisplayMetricsDensity
	{
		Medium = 160,
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels;
		public int HeightPixels;
		public float Density = 1f;
		public float ScaledDensity = 1f;
		public float Xdpi = 160f;
		public DisplayMetricsDensity DensityDpi = DisplayMetricsDensity.Medium;
	}

	public static class Log
	{
		public static int Debug(string tag, string msg)
		{
			return Write("D", tag, msg);
		}

		public static int Error(string tag, string msg)
		{
			return Write("E", tag, msg);
		}

		static int Write(string priority, string tag, string msg)
		{
			string line = priority + "/" + tag + ": " + msg;
			System.Console.Error.WriteLine(line);
			return line.Length;
		}
	}
}
