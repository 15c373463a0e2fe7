// Stand-in for Xamarin.Android's Android.Manifest.Permission and Android.Resource.Id (Mono.Android): the
// names of the permissions the app asks for, and the id of an activity's content frame.
namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string Camera = "android.permission.CAMERA";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
		}
	}

	public static class Resource
	{
		public static class Id
		{
			public const int Content = 16908290;
		}
	}
}
