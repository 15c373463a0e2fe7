// Stand-in for Xamarin.Android's Android.Hardware.Display (Mono.Android): the virtual display a screen
// capture shows the screen on.
using Android.Views;

namespace Android.Hardware.Display
{
	public enum DisplayFlags
	{
		Presentation = 2,
	}

	public class VirtualDisplay : Java.Lang.Object
	{
		public abstract class Callback : Java.Lang.Object
		{
		}

		Surface surface;

		internal VirtualDisplay(Surface surface)
		{
			this.surface = surface;
		}

		public void Release()
		{
			surface = null;
		}
	}
}
