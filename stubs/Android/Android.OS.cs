// Stand-in for Xamarin.Android's Android.OS (Mono.Android): Bundle, the build version (a fixed recent
// API level) and ParcelFileDescriptor.
namespace Android.OS
{
	public sealed class Bundle : Java.Lang.Object
	{
	}

	public enum BuildVersionCodes
	{
		R = 30,
	}

	public static class Build
	{
		public static class VERSION
		{
			public static BuildVersionCodes SdkInt
			{
				get { return BuildVersionCodes.R; }
			}
		}
	}

	public class ParcelFileDescriptor : Java.Lang.Object
	{
	}
}
