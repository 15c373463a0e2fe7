// Stand-in for Xamarin.Android's Android.Content.Res Resources and Configuration (Mono.Android): the
// orientation of the screen, read from the game window's size.
namespace Android.Content.Res
{
	public enum Orientation
	{
		Undefined = 0,
		Portrait = 1,
		Landscape = 2,
	}

	public sealed class Configuration : Java.Lang.Object
	{
		public Orientation Orientation { get; set; }
	}

	public class Resources : Java.Lang.Object
	{
		internal Resources(Android.Views.Display display)
		{
			var size = new Android.Graphics.Point();
			display.GetSize(size);
			Configuration = new Configuration { Orientation = size.X > size.Y ? Orientation.Landscape : Orientation.Portrait };
		}

		public Configuration Configuration { get; }
	}
}
