// Stand-in for Xamarin.Android's Android.Content (Mono.Android): Context (string resources read from
// Resources/values/Strings.xml beside the program, assets, system services, starting activities) and Intent.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		public const string CameraService = "camera";
		public const string ConnectivityService = "connectivity";
		public const string MediaProjectionService = "media_projection";
		public const string WindowService = "window";

		static Dictionary<string, string> strings;

		public Context ApplicationContext
		{
			get { return Android.App.Application.Context; }
		}

		public string PackageName
		{
			// The package name is fixed here, whereas Android reads it from the installed app.
			get { return "com.velrora.velrora"; }
		}

		public Android.Content.Res.AssetManager Assets
		{
			get { return new Android.Content.Res.AssetManager(); }
		}

		public string GetString(int resId)
		{
			if (strings == null)
			{
				var dic = new Dictionary<string, string>();
				var xml = XDocument.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "values", "Strings.xml"));
				foreach (var e in xml.Root.Elements("string"))
					dic[(string)e.Attribute("name")] = e.Value.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
				strings = dic;
			}
			foreach (var f in typeof(VelroRa.Resource.String).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				if ((int)f.GetValue(null) == resId)
					return strings[f.Name];
			}
			// An unknown id throws KeyNotFoundException here, where Android throws
			// Resources.NotFoundException.
			throw new KeyNotFoundException("String resource ID #0x" + resId.ToString("x"));
		}

		public Java.Lang.Object GetSystemService(string name)
		{
			switch (name)
			{
				case WindowService:
					return new Android.Views.WindowManager();
				case ConnectivityService:
					return new Android.Net.ConnectivityManager();
				case CameraService:
					return new Android.Hardware.Camera2.CameraManager();
				case MediaProjectionService:
					return new Android.Media.Projection.MediaProjectionManager();
			}
			// Only these four services exist here, and any other name gives null.
			return null;
		}

		public virtual void StartActivity(Intent intent)
		{
			Android.App.Activity.Start(intent, null, 0);
		}
	}

	[Flags]
	public enum ActivityFlags
	{
		NewTask = 0x10000000,
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";

		public string Action { get; }
		public Android.Net.Uri Data { get; }
		public Type Component { get; }
		public ActivityFlags Flags { get; private set; }

		public Intent(Context packageContext, Type type)
		{
			Component = type;
		}

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}
	}

	public class IntentSender : Java.Lang.Object
	{
		public class SendIntentException : Exception
		{
		}
	}
}
