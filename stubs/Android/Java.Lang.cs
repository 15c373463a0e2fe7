// Stand-in for Xamarin.Android's Java.Lang (Mono.Android): the base Java object and the few
// java.lang types the game uses. Nothing here talks to a Java VM; objects are plain .NET objects.
namespace Java.Lang
{
	public class Object : Android.Runtime.IJavaObject
	{
		public static explicit operator int(Object value)
		{
			return int.Parse(value.ToString());
		}
	}

	public interface ICharSequence : Android.Runtime.IJavaObject
	{
	}

	public interface IRunnable : Android.Runtime.IJavaObject
	{
		void Run();
	}

	public sealed class String : Object, ICharSequence
	{
		string s;

		public String(string s)
		{
			this.s = s;
		}

		public override string ToString()
		{
			return s;
		}
	}
}
