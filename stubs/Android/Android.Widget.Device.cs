// Stand-in for Xamarin.Android's Android.Widget.ImageButton (Mono.Android): a clickable image (not drawn).
using Android.Content;

namespace Android.Widget
{
	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context)
		{
		}
	}
}
