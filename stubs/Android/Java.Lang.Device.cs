// Stand-in for Xamarin.Android's Java.Lang Class, Integer, Long and the exceptions the camera code catches
// (Mono.Android): plain .NET objects.
namespace Java.Lang
{
	public sealed class Class : Object
	{
		internal System.Type type;

		public static Class FromType(System.Type t)
		{
			return new Class { type = t };
		}
	}

	public sealed class Integer : Object
	{
		int value;

		public static Integer ValueOf(int i)
		{
			return new Integer { value = i };
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}

	public sealed class Long : Object
	{
		public static int Signum(long i)
		{
			return System.Math.Sign(i);
		}
	}

	public class InterruptedException : System.Exception
	{
	}

	public class NullPointerException : System.Exception
	{
	}
}
