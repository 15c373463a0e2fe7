// Stand-in for Xamarin.Android's Android.Net (Mono.Android): a standalone device with no active network,
// and Uri.
namespace Android.Net
{
	public class ConnectivityManager : Java.Lang.Object
	{
		public NetworkInfo ActiveNetworkInfo
		{
			get { return null; }
		}
	}

	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnected
		{
			get { return false; }
		}
	}

	public class Uri : Java.Lang.Object
	{
		string uriString;

		public static Uri Parse(string uriString)
		{
			return new Uri { uriString = uriString };
		}

		public override string ToString()
		{
			return uriString;
		}
	}
}
