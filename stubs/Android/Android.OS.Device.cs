// Stand-in for Xamarin.Android's Android.OS Handler, HandlerThread, Looper and Environment (Mono.Android):
// a HandlerThread is a .NET thread running the tasks posted to its Looper in order; external storage is
// the folder .NET's Environment.SpecialFolder.Personal names (as on Xamarin), always mounted.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
	public sealed class Looper : Java.Lang.Object
	{
		Queue<Action> queue = new Queue<Action>();
		bool quitting;

		internal void Post(Action action)
		{
			lock (queue)
			{
				if (quitting)
					return;
				queue.Enqueue(action);
				Monitor.Pulse(queue);
			}
		}

		internal void Loop()
		{
			while (true)
			{
				Action action;
				lock (queue)
				{
					while (queue.Count == 0 && !quitting)
						Monitor.Wait(queue);
					if (queue.Count == 0)
						return;
					action = queue.Dequeue();
				}
				action();
			}
		}

		// Runs what is queued, then ends the loop.
		internal void QuitSafely()
		{
			lock (queue)
			{
				quitting = true;
				Monitor.Pulse(queue);
			}
		}
	}

	public class Handler : Java.Lang.Object
	{
		Looper looper;

		public Handler(Looper looper)
		{
			this.looper = looper;
		}

		// Runs an action on the handler's thread, or (no handler) on the calling thread.
		internal static void Run(Handler handler, Action action)
		{
			if (handler == null)
				action();
			else
				handler.looper.Post(action);
		}
	}

	public class HandlerThread : Java.Lang.Object
	{
		Thread thread;

		public HandlerThread(string name)
		{
			thread = new Thread(() => Looper.Loop()) { IsBackground = true, Name = name };
		}

		public Looper Looper { get; } = new Looper();

		public void Start()
		{
			thread.Start();
		}

		public bool QuitSafely()
		{
			Looper.QuitSafely();
			return true;
		}

		// Android finishes an activity later, on its UI thread; here Finish runs at once, so a task of this
		// thread can end up stopping it: that one does not wait for itself.
		public void Join()
		{
			if (Thread.CurrentThread != thread)
				thread.Join();
		}
	}

	public static class Environment
	{
		public static string MediaMounted
		{
			get { return "mounted"; }
		}

		public static string DirectoryMovies
		{
			get { return "Movies"; }
		}

		public static string ExternalStorageState
		{
			get { return MediaMounted; }
		}

		public static Java.IO.File ExternalStorageDirectory
		{
			get { return new Java.IO.File(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)); }
		}

		public static Java.IO.File GetExternalStoragePublicDirectory(string type)
		{
			return new Java.IO.File(ExternalStorageDirectory, type);
		}
	}
}
