// Stand-in for Xamarin.Android's Android.Graphics.Drawables (Mono.Android): the gradient background the
// game gives its text balloons (not drawn).
namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
	}

	public class GradientDrawable : Drawable
	{
		public enum Orientation
		{
			LeftRight,
		}

		public GradientDrawable(Orientation orientation, int[] colors)
		{
		}

		public void SetCornerRadius(float radius)
		{
		}

		public void SetStroke(int width, Color color)
		{
		}
	}
}
