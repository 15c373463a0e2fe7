// Stand-in for Xamarin.Android's Android.App (Mono.Android): Activity with its lifecycle, Application,
// and AlertDialog. Dialogs are not drawn: a shown dialog is printed on standard output, and its buttons
// are clicked by typing the button's number on standard input (or through ActivityHost.ClickDialogButton).
// A resumed activity's views with click listeners (the camera screen's close button) are pressed the same way.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public class Activity : Context
	{
		View contentView;
		Activity caller;
		int callerRequestCode;
		bool finished;

		public LayoutInflater LayoutInflater
		{
			get { return new LayoutInflater(this); }
		}

		public IWindowManager WindowManager
		{
			get { return new Android.Views.WindowManager(); }
		}

		public ScreenOrientation RequestedOrientation { get; set; }

		public bool HasWindowFocus
		{
			// Always true in this stub; on Android it is false while another window, such as a
			// dialog, holds focus.
			get { return true; }
		}

		public void SetContentView(View view)
		{
			contentView = view;
		}

		public View FindViewById(int id)
		{
			return contentView == null ? null : contentView.FindViewById(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)FindViewById(id);
		}

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnRestart()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnStop()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
		}

		/// <summary>
		/// Runs the action at once on the calling thread; Android queues it on the UI thread when
		/// called from another thread.
		/// </summary>
		public void RunOnUiThread(Java.Lang.IRunnable action)
		{
			action.Run();
		}

		public void RunOnUiThread(Action action)
		{
			action();
		}

		public void StartActivityForResult(Intent intent, int requestCode)
		{
			Start(intent, this, requestCode);
		}

		public void Finish()
		{
			if (finished)
				return;
			finished = true;
			ActivityHost.Close(this);
			// The caller gets Canceled with no data at once; Android reports the result set with
			// SetResult later, when the caller comes back.
			if (caller != null)
				caller.OnActivityResult(callerRequestCode, Result.Canceled, null);
		}

		// How Android answers an intent: the app's own activity is created and started; a view intent
		// (a web page) is printed; any other system intent (e.g. a consent screen) answers OK at once.
		internal static void Start(Intent intent, Activity caller, int requestCode)
		{
			if (intent.Component != null)
			{
				var activity = (Activity)System.Activator.CreateInstance(intent.Component);
				activity.caller = caller;
				activity.callerRequestCode = requestCode;
				ActivityHost.Launch(activity);
			}
			else if (intent.Action == Intent.ActionView)
				Console.WriteLine("[view] " + intent.Data);
			else if (caller != null)
				caller.OnActivityResult(requestCode, Result.Ok, intent);
		}

		internal void PerformCreate()
		{
			// Saved state is always null in this stub; Android passes the saved Bundle when it
			// recreates an activity.
			OnCreate(null);
		}

		internal void PerformStart()
		{
			OnStart();
			OnResume();
			// its views with click listeners are on screen now (unless it finished on the way), pressed by number
			var views = new List<View>();
			if (contentView != null && !finished)
				contentView.FindClickable(views);
			if (views.Count == 0)
				return;
			string line = "[button]";
			for (int i = 0; i < views.Count; i++)
				line += (i == 0 ? " " : "  ") + (i + 1) + "=" + views[i].Label;
			Buttons.Show(this, line, number =>
			{
				if (number >= 1 && number <= views.Count)
					views[number - 1].PerformClick();
			});
		}

		internal void PerformStop()
		{
			Buttons.Hide(this);
			OnPause();
			OnStop();
		}

		internal void PerformDestroy()
		{
			OnDestroy();
		}
	}

	// The host's side of the stand-in: what Android does to an app's activities. The start program
	// and the tests use it to launch an activity and later to close it.
	public static class ActivityHost
	{
		// Called with MonoGame's game when the game's view is added to the activity's layout (Activity1.OnCreate,
		// after the game is made and before Game.Run): the host's moment to give the game what the phone's view
		// gives it. The start program makes the mouse the touch screen here. On a phone Game.Run returns at once
		// and the view runs the frames; on DesktopGL Run runs them until the window closes, so a test that runs
		// the frames itself (Game.RunOneFrame) calls game.Exit() here: Run then returns after the first frame.
		public static Action<Microsoft.Xna.Framework.Game> GameViewAdded;

		// Creates the activity and runs OnCreate(null), OnStart and OnResume.
		public static T Launch<T>() where T : Activity, new()
		{
			return (T)Launch(new T());
		}

		public static Activity Launch(Activity activity)
		{
			Create(activity);
			Resume(activity);
			return activity;
		}

		public static void Create(Activity activity)
		{
			activity.PerformCreate();
		}

		public static void Resume(Activity activity)
		{
			activity.PerformStart();
		}

		// Runs OnPause, OnStop and OnDestroy.
		public static void Close(Activity activity)
		{
			activity.PerformStop();
			activity.PerformDestroy();
		}

		internal static void OnGameViewAdded()
		{
			// The phone's screen is the game's window (a full screen game fills it): the display's size, upright.
			var graphics = (Microsoft.Xna.Framework.GraphicsDeviceManager)RunningGame().Services.GetService(typeof(Microsoft.Xna.Framework.IGraphicsDeviceManager));
			graphics.IsFullScreen = false;
			graphics.PreferredBackBufferWidth = Android.Views.WindowManager.ScreenWidth;
			graphics.PreferredBackBufferHeight = Android.Views.WindowManager.ScreenHeight;
			if (GameViewAdded != null)
				GameViewAdded(RunningGame());
		}

		// MonoGame's running game (on Android MonoGame's platform hands it to the activity; here it is read from MonoGame).
		internal static Microsoft.Xna.Framework.Game RunningGame()
		{
			return (Microsoft.Xna.Framework.Game)typeof(Microsoft.Xna.Framework.Game).GetProperty("Instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
		}

		// Clicks button number `number` (as printed, from 1) of the dialog on screen.
		public static void ClickDialogButton(int number)
		{
			Buttons.Press(number);
		}
	}

	// What the user presses by number: the numbered buttons printed last (a dialog's, or a resumed activity's
	// views) that are still on screen; the ones they cover are pressable again when they go.
	static class Buttons
	{
		static List<KeyValuePair<object, Action<int>>> shown = new List<KeyValuePair<object, Action<int>>>();
		static System.Threading.Thread stdinReader;

		internal static void Show(object owner, string line, Action<int> press)
		{
			Console.WriteLine(line);
			lock (shown)
			{
				shown.Add(new KeyValuePair<object, Action<int>>(owner, press));
				if (stdinReader == null)
				{
					stdinReader = new System.Threading.Thread(ReadStdin) { IsBackground = true };
					stdinReader.Start();
				}
			}
		}

		internal static void Hide(object owner)
		{
			lock (shown)
				shown.RemoveAll(b => b.Key == owner);
		}

		static void ReadStdin()
		{
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				int number;
				if (int.TryParse(line.Trim(), out number))
					Press(number);
			}
		}

		internal static void Press(int number)
		{
			Action<int> press;
			lock (shown)
			{
				if (shown.Count == 0)
					return;
				press = shown[shown.Count - 1].Value;
			}
			press(number);
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool AlwaysRetainTaskState { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
	}

	public class Application : Context
	{
		public static Context Context { get; } = new Application();
	}

	public enum Result
	{
		Canceled = 0,
		Ok = -1,
	}

	public class Dialog : Java.Lang.Object
	{
		public bool IsShowing { get; private set; }

		public virtual void Show()
		{
			IsShowing = true;
		}

		public void Dismiss()
		{
			IsShowing = false;
			Buttons.Hide(this);
		}
	}

	public class DialogClickEventArgs : EventArgs
	{
		public int Which { get; }

		public DialogClickEventArgs(int which)
		{
			Which = which;
		}
	}

	public class AlertDialog : Dialog
	{
		const int ButtonPositive = -1;
		const int ButtonNegative = -2;

		string title, message;
		string[] buttonText = new string[2];
		EventHandler<DialogClickEventArgs>[] buttonHandler = new EventHandler<DialogClickEventArgs>[2];

		public override void Show()
		{
			base.Show();
			string line = "[dialog] " + title + ": " + message;
			for (int i = 0; i < 2; i++)
			{
				if (buttonText[i] != null)
					line += "  " + (i + 1) + "=" + buttonText[i];
			}
			Buttons.Show(this, line, Click);
		}

		void Click(int number)
		{
			if (!IsShowing || number < 1 || number > 2 || buttonHandler[number - 1] == null)
				return;
			Dismiss();
			buttonHandler[number - 1](this, new DialogClickEventArgs(number == 1 ? ButtonPositive : ButtonNegative));
		}

		public class Builder
		{
			Context context;
			AlertDialog dialog = new AlertDialog();

			public Builder(Context context)
			{
				this.context = context;
			}

			public Builder SetTitle(int titleId)
			{
				dialog.title = context.GetString(titleId);
				return this;
			}

			public Builder SetMessage(int messageId)
			{
				dialog.message = context.GetString(messageId);
				return this;
			}

			public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler)
			{
				dialog.buttonText[0] = context.GetString(textId);
				dialog.buttonHandler[0] = handler;
				return this;
			}

			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler)
			{
				dialog.buttonText[1] = context.GetString(textId);
				dialog.buttonHandler[1] = handler;
				return this;
			}

			public Builder SetCancelable(bool cancelable)
			{
				// The flag is ignored, so a dialog here closes only through its buttons, never by
				// the back key as on Android.
				return this;
			}

			public AlertDialog Create()
			{
				return dialog;
			}
		}
	}
}
