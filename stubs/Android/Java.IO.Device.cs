// Stand-in for Xamarin.Android's Java.IO.File (Mono.Android): a path on this machine's file system.
namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		string path;

		internal File(string path)
		{
			this.path = path;
		}

		public File(File dir, string name)
		{
			path = System.IO.Path.Combine(dir.path, name);
		}

		public string AbsolutePath
		{
			get { return System.IO.Path.GetFullPath(path); }
		}

		public bool Exists()
		{
			return System.IO.File.Exists(path) || System.IO.Directory.Exists(path);
		}

		// Like java.io.File.mkdirs: false when nothing was made.
		public bool Mkdirs()
		{
			if (Exists())
				return false;
			System.IO.Directory.CreateDirectory(path);
			return true;
		}
	}
}
