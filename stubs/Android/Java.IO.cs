// Stand-in for Xamarin.Android's Java.IO.FileNotFoundException (Mono.Android), thrown by AssetManager.Open
// for an asset that does not exist.
namespace Java.IO
{
	public class FileNotFoundException : System.Exception
	{
		public FileNotFoundException(string detailMessage) : base(detailMessage)
		{
		}
	}
}
