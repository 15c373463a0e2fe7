// Stand-in for Xamarin.Android's Android.Media.Projection (Mono.Android): screen capture. The consent
// intent is answered OK by the host (the result comes back through the activity's OnActivityResult, as on
// a phone); the projection's virtual display shows the screen on the recorder's surface.
using Android.Content;
using Android.Hardware.Display;
using Android.OS;
using Android.Views;

namespace Android.Media.Projection
{
	public class MediaProjectionManager : Java.Lang.Object
	{
		const string ActionCapture = "android.media.projection.action.MEDIA_PROJECTION_PERMISSION";

		public Intent CreateScreenCaptureIntent()
		{
			return new Intent(ActionCapture, null);
		}

		// Only a consent the user gave (result OK to the capture intent) makes a projection.
		public MediaProjection GetMediaProjection(int resultCode, Intent resultData)
		{
			if (resultCode != (int)Android.App.Result.Ok || resultData == null || resultData.Action != ActionCapture)
				return null;
			return new MediaProjection();
		}
	}

	public class MediaProjection : Java.Lang.Object
	{
		bool stopped;

		public VirtualDisplay CreateVirtualDisplay(string name, int width, int height, int dpi, DisplayFlags flags, Surface surface, VirtualDisplay.Callback callback, Handler handler)
		{
			if (stopped)
				return null;
			return new VirtualDisplay(surface);
		}

		public void Stop()
		{
			stopped = true;
		}
	}
}
