// Stand-in for Xamarin.Android's Android.Content.Res.AssetManager (Mono.Android): the app's assets are the
// files of the "Assets" folder beside the program.
namespace Android.Content.Res
{
	public sealed class AssetManager : Java.Lang.Object
	{
		public System.IO.Stream Open(string fileName)
		{
			string path = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Assets", fileName);
			if (!System.IO.File.Exists(path))
				throw new Java.IO.FileNotFoundException(fileName);
			return System.IO.File.OpenRead(path);
		}
	}
}
