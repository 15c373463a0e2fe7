// Stand-in for Xamarin.Android's Android.Runtime (Mono.Android): the Java object interface,
// JavaCast (here a plain .NET cast) and the GeneratedEnum marker attribute.
namespace Android.Runtime
{
	public interface IJavaObject
	{
	}

	public static class Extensions
	{
		public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
		{
			return (TResult)instance;
		}
	}

	[System.AttributeUsage(System.AttributeTargets.Parameter | System.AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : System.Attribute
	{
	}
}
