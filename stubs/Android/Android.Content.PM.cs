// Stand-in for Xamarin.Android's Android.Content.PM (Mono.Android): the manifest enums the activity
// attribute and the code use, and permission results (this host grants what is asked).
namespace Android.Content.PM
{
	[System.Flags]
	public enum ConfigChanges
	{
		Keyboard = 0x10,
		KeyboardHidden = 0x20,
		Orientation = 0x80,
		ScreenSize = 0x400,
	}

	public enum LaunchMode
	{
		SingleTask = 2,
	}

	public enum Permission
	{
		Denied = -1,
		Granted = 0,
	}

	public enum ScreenOrientation
	{
		Landscape = 0,
		Portrait = 1,
		ReverseLandscape = 8,
	}
}
