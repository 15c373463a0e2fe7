// Stand-in for Xamarin.Android's Java.Util Arrays, Collections and IComparator and Java.Util.Concurrent
// Semaphore and TimeUnit (Mono.Android): plain .NET collections and a .NET semaphore.
using System.Collections;

namespace Java.Util
{
	public interface IComparator : Android.Runtime.IJavaObject
	{
		int Compare(Java.Lang.Object lhs, Java.Lang.Object rhs);
	}

	public static class Arrays
	{
		public static IList AsList(params Java.Lang.Object[] a)
		{
			return new ArrayList(a);
		}
	}

	public static class Collections
	{
		public static Java.Lang.Object Max(ICollection coll, IComparator comp)
		{
			// An empty collection gives null here, where Java's Collections.max and min throw
			// NoSuchElementException.
			Java.Lang.Object max = null;
			foreach (Java.Lang.Object o in coll)
			{
				if (max == null || comp.Compare(o, max) > 0)
					max = o;
			}
			return max;
		}

		public static Java.Lang.Object Min(ICollection coll, IComparator comp)
		{
			Java.Lang.Object min = null;
			foreach (Java.Lang.Object o in coll)
			{
				if (min == null || comp.Compare(o, min) < 0)
					min = o;
			}
			return min;
		}
	}
}

namespace Java.Util.Concurrent
{
	public sealed class TimeUnit : Java.Lang.Object
	{
		internal long ticksPerUnit;

		public static TimeUnit Microseconds { get; } = new TimeUnit { ticksPerUnit = System.TimeSpan.TicksPerMillisecond / 1000 };
	}

	public class Semaphore : Java.Lang.Object
	{
		System.Threading.SemaphoreSlim semaphore;

		public Semaphore(int permits)
		{
			semaphore = new System.Threading.SemaphoreSlim(permits);
		}

		public void Acquire()
		{
			semaphore.Wait();
		}

		public bool TryAcquire(long timeout, TimeUnit unit)
		{
			return semaphore.Wait(new System.TimeSpan(timeout * unit.ticksPerUnit));
		}

		public void Release()
		{
			semaphore.Release();
		}
	}
}
