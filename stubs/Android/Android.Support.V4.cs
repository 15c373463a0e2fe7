// Stand-in for Xamarin.Android.Support.v4 (Android.Support.V4.App Fragment, FragmentActivity, ActivityCompat
// and Android.Support.V4.Content.ContextCompat): fragments added to an activity follow its lifecycle.
// Permissions are granted as by a user who taps Allow.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
	public class Fragment : Java.Lang.Object
	{
		public FragmentActivity Activity { get; internal set; }

		public Android.Content.Res.Resources Resources
		{
			get { return new Android.Content.Res.Resources(Activity.WindowManager.DefaultDisplay); }
		}

		public virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return null;
		}

		public virtual void OnViewCreated(View view, Bundle savedInstanceState)
		{
		}

		public virtual void OnActivityCreated(Bundle savedInstanceState)
		{
		}

		public virtual void OnResume()
		{
		}

		public virtual void OnPause()
		{
		}
	}

	public class FragmentActivity : Activity
	{
		internal List<Fragment> fragments = new List<Fragment>();
		internal bool resumed;

		public FragmentManager SupportFragmentManager
		{
			get { return new FragmentManager(this); }
		}

		protected override void OnResume()
		{
			base.OnResume();
			resumed = true;
			foreach (var f in fragments.ToArray())
				f.OnResume();
		}

		protected override void OnPause()
		{
			resumed = false;
			foreach (var f in fragments.ToArray())
				f.OnPause();
			base.OnPause();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			foreach (var f in fragments)
				f.Activity = null;
			fragments.Clear();
		}
	}

	public class FragmentManager : Java.Lang.Object
	{
		FragmentActivity activity;

		internal FragmentManager(FragmentActivity activity)
		{
			this.activity = activity;
		}

		public FragmentTransaction BeginTransaction()
		{
			return new FragmentTransaction(activity);
		}
	}

	public class FragmentTransaction : Java.Lang.Object
	{
		FragmentActivity activity;
		List<KeyValuePair<int, Fragment>> replaced = new List<KeyValuePair<int, Fragment>>();

		internal FragmentTransaction(FragmentActivity activity)
		{
			this.activity = activity;
		}

		public FragmentTransaction Replace(int containerViewId, Fragment fragment)
		{
			replaced.Add(new KeyValuePair<int, Fragment>(containerViewId, fragment));
			return this;
		}

		// Puts each fragment's view into its container (the activity's content frame for
		// Android.Resource.Id.Content) and brings the fragment up to the activity's state.
		public int Commit()
		{
			// The transaction runs at once inside Commit, where Android schedules it to run later
			// on the main thread.
			foreach (var r in replaced)
			{
				var container = (ViewGroup)activity.FindViewById(r.Key);
				if (container == null && r.Key == Android.Resource.Id.Content)
				{
					container = new FrameLayout(activity) { Id = Android.Resource.Id.Content };
					activity.SetContentView(container);
				}
				// Every fragment the activity holds is removed, not only those in this container
				// as Android's Replace does.
				foreach (var old in activity.fragments.ToArray())
				{
					if (activity.resumed)
						old.OnPause();
					old.Activity = null;
					activity.fragments.Remove(old);
				}
				container.RemoveAllViews();
				var f = r.Value;
				f.Activity = activity;
				activity.fragments.Add(f);
				f.OnCreate(null);
				var view = f.OnCreateView(activity.LayoutInflater, container, null);
				if (view != null)
				{
					container.AddView(view);
					f.OnViewCreated(view, null);
				}
				f.OnActivityCreated(null);
				if (activity.resumed)
					f.OnResume();
			}
			// Android gives a negative number for a transaction not added to the back stack; here
			// it is always 0.
			return 0;
		}
	}

	public static class ActivityCompat
	{
		// The user taps Allow: the activity is told at once that every permission asked for is granted.
		public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
		{
			var results = new Permission[permissions.Length];
			for (int i = 0; i < results.Length; i++)
				results[i] = Permission.Granted;
			lock (Content.ContextCompat.granted)
				Content.ContextCompat.granted.UnionWith(permissions);
			activity.OnRequestPermissionsResult(requestCode, permissions, results);
		}
	}
}

namespace Android.Support.V4.Content
{
	public static class ContextCompat
	{
		// As on a fresh install: a permission is allowed once the app has asked for it (ActivityCompat).
		internal static readonly HashSet<string> granted = new HashSet<string>();

		public static Permission CheckSelfPermission(Android.Content.Context context, string permission)
		{
			lock (granted)
				return granted.Contains(permission) ? Permission.Granted : Permission.Denied;
		}
	}
}
