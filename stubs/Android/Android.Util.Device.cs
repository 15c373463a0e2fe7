// Stand-in for Xamarin.Android's Android.Util.Size (Mono.Android): a width and height, as the camera reports them.
namespace Android.Util
{
	public sealed class Size : Java.Lang.Object
	{
		internal Size(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; }
		public int Height { get; }
	}
}
