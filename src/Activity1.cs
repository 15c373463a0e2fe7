/*
 * Hosts the game inside an Android activity and handles its sign-in, ads and backup. OnCreate
 * places the game's view in the layout, keeps the navigation bar hidden, and either fills a fixed
 * local login or builds a Google sign-in client. From there the client connects in OnStart and
 * disconnects in OnStop. Each connection starts the sign-in activity, whose result in
 * OnActivityResult stores the ID token and hands it to GetLoginInfo, which sends it on a
 * background thread and fills udat. VideoAd rotates through ad adapters and forwards rewards, and
 * MyBackupData backs up the save files and preferences.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
//Used for creating and connecting to Google Api Client.
using Android.Gms.Common.Apis;
using Android.Gms.Common;
using Microsoft.Xna.Framework;
using Java.Lang;
using Android.Util;
using System.IO;

using VelroRa.Ads;
using VelroRa;
using System.Text;
using System.Threading;
using Android.Content.PM;
using System.Collections.Generic;
using Android.Graphics.Drawables;
using Android.App.Backup;

namespace VelroRa
{
	/// <summary>
	/// SingleTask launch mode plus the listed ConfigurationChanges mean rotation or keyboard
	/// changes do not recreate the activity, so the game and the sign-in client survive them.
	/// </summary>
	[Activity(
		Label = "@string/ApplicationName",
		MainLauncher = true,
		Icon = "@drawable/icon",
		Theme = "@style/Theme.Splash",
		AlwaysRetainTaskState = true,
		LaunchMode = Android.Content.PM.LaunchMode.SingleTask,
		ScreenOrientation = ScreenOrientation.Portrait,
		ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.ScreenSize
	)]
	public class Activity1 : Microsoft.Xna.Framework.AndroidGameActivity, GoogleApiClient.IConnectionCallbacks, GoogleApiClient.IOnConnectionFailedListener
	{
		/// <summary>
		/// Request codes let OnActivityResult tell apart the results it receives;
		/// REQUEST_SCREEN_CAPTURE is public, and a result with this code starts the game's video
		/// recorder.
		/// </summary>
		const int REQUEST_SIGNIN = 11111;
		const int REQUEST_PLAY_SERVICE_ERROR = 11112;
		const int REQUEST_RESOLUTION_PLAY_SERVICE = 11113;
		public const int REQUEST_SCREEN_CAPTURE = 11114;
		GoogleApiClient gglClient;
		/// <summary>
		/// ID token from the latest successful sign-in, sent by GetLoginInfoThread as "idtoken";
		/// null until a sign-in succeeds.
		/// </summary>
		string gglToken;
		/// <summary>
		/// Login state: userID -2 marks a failed login, and standalone mode sets userID 1 with
		/// sessionID "0" and an empty cID.
		/// </summary>
		Game1.UserData udat;
		/// <summary>
		/// Set when a Play services error dialog is shown, so later failures open no second dialog;
		/// only the SendIntentException path clears it.
		/// </summary>
		bool intentInProgress = false;
		System.Threading.Thread loginThread;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			// The immersive-sticky, hide-navigation flags are applied before SetContentView, so
			// the game starts full screen.
			var maingame_layout = this.LayoutInflater.Inflate(Resource.Layout.maingame_layout, null);
			maingame_layout.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.HideNavigation | SystemUiFlags.ImmersiveSticky);
			SetContentView(maingame_layout);

			FrameLayout mainLayout = maingame_layout.FindViewById<FrameLayout>(Resource.Id.frameLayout);

			// The game's View comes from its services and must be added to the frame layout before
			// Run starts the loop.
			Game1 g = new Game1(this);
			View gameView = (View)g.Services.GetService(typeof(View));
			mainLayout.AddView(gameView);

			// The listener re-applies the immersive flags whenever the system UI visibility
			// changes.
			maingame_layout.SetOnSystemUiVisibilityChangeListener(new MainLayoutViewListener(maingame_layout));

			// In standalone mode no client exists and GetLoginInfo fills a fixed user at once;
			// otherwise sign-in options request an ID token and the client reports back to this
			// activity, with the connection starting in OnStart.
			if (StandaloneMode.Limit())
			{
				gglClient = null;
				GetLoginInfo();
			}
			else
			{
				var gsio = new Android.Gms.Auth.Api.SignIn.GoogleSignInOptions.Builder(Android.Gms.Auth.Api.SignIn.GoogleSignInOptions.DefaultSignIn).RequestIdToken("YOUR_GOOGLE_WEB_CLIENT_ID.apps.googleusercontent.com").Build();
				gglClient = new GoogleApiClient.Builder(this)
					.AddApi(Android.Gms.Auth.Api.Auth.GOOGLE_SIGN_IN_API, gsio)
					.AddConnectionCallbacks(this)
					.AddOnConnectionFailedListener(this)
					.Build();
			}

			g.Run();
		}

		protected override void OnResume()
		{
			base.OnResume();
			// ads may be null, so it is resumed only when present.
			if (Game1.instance.ads != null)
			{
				Game1.instance.ads.Resume();
			}
		}

		protected override void OnPause()
		{
			Game1.instance.StopRecording();
			base.OnPause();
		}
		protected override void OnStop()
		{
			// The stage is told first; disconnecting here means OnStart reconnects, and that
			// reconnection leads to OnConnected and a fresh sign-in.
			if (Game1.instance != null && Game1.instance.stage != null)
				Game1.instance.stage.OnStop();
			if (gglClient != null && gglClient.IsConnected)
			{
				gglClient.Disconnect();
			}
			base.OnStop();
		}

		protected override void OnStart()
		{
			base.OnStart();
			// A successful Connect calls OnConnected, which starts DoSignin.
			if (gglClient != null && !gglClient.IsConnected)
				gglClient.Connect();
		}

		protected override void OnDestroy()
		{
			Log.Debug("VelroRa", "OnDestroy");
			base.OnDestroy();
		}

		protected override void OnRestart()
		{
			// The flags can be lost while stopped, so the navigation bar is hidden again on
			// restart.
			if (Game1.instance != null && Game1.instance.stage != null)
				Game1.instance.stage.OnRestart();
			HideNavigation();
			base.OnRestart();
		}

		protected void HideNavigation()
		{
			var view = this.FindViewById(Resource.Id.frameLayout);
			if (view != null)
				view.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.HideNavigation | SystemUiFlags.ImmersiveSticky);
		}

		/// <summary>
		/// Every successful connection starts the sign-in activity, so each start cycle signs in
		/// again.
		/// </summary>
		public void OnConnected(Bundle connectionHint)
		{
			DoSignin();
		}
		public void OnConnectionSuspended(int cause)
		{
			if (gglClient != null && !gglClient.IsConnected)
				gglClient.Connect();
		}
		/// <summary>
		/// No resolution: an error dialog is shown under REQUEST_PLAY_SERVICE_ERROR. Otherwise the
		/// resolution activity is started, and if it cannot be sent the flag is cleared and Connect
		/// is retried.
		/// </summary>
		public void OnConnectionFailed(ConnectionResult result)
		{
			if (!intentInProgress)
			{
				if (result.IsSuccess)
					return;

				if (!result.HasResolution)
				{
					intentInProgress = true;
					GoogleApiAvailability.Instance.ShowErrorDialogFragment(this, result.ErrorCode, REQUEST_PLAY_SERVICE_ERROR);
				}
				else
				{
					try
					{
						result.StartResolutionForResult(this, REQUEST_RESOLUTION_PLAY_SERVICE);
					}
					catch (IntentSender.SendIntentException)
					{
						intentInProgress = false;
						gglClient.Connect();
					}
				}
			}
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			switch (requestCode)
			{
				case REQUEST_SIGNIN:
					// On success the token is stored, the login is fetched and navigation is
					// re-hidden, since the sign-in activity may have shown it. On failure a toast
					// and a retry dialog appear. A null result does nothing.
					Android.Gms.Auth.Api.SignIn.GoogleSignInResult result = Android.Gms.Auth.Api.Auth.GoogleSignInApi.GetSignInResultFromIntent(data);
					if (result != null)
					{
						if (result.IsSuccess)
						{
							gglToken = result.SignInAccount.IdToken;
							GetLoginInfo();
							HideNavigation();
							return;
						}
						else
						{
							Utils.Toast(Resource.String.change_ggl_account, false);
							ReSignIn();
						}
					}
					break;
				case REQUEST_SCREEN_CAPTURE:
					// Recording starts only with Result.Ok and an existing recorder; any other
					// result shows an error toast.
					if (resultCode == Result.Ok)
					{
						if (Game1.instance != null && Game1.instance.videoRecorder != null)
						{
							Game1.instance.videoRecorder.Start(resultCode, data);
						}
					}
					else
						Utils.Toast(Resource.String.video_error1, false);
					break;
				// These two codes are ignored, and the next OnStart reconnects.
				case REQUEST_PLAY_SERVICE_ERROR:
				case REQUEST_RESOLUTION_PLAY_SERVICE:
					break;
			}
		}

		/// <summary>
		/// When confirmed, sign-in starts directly if connected; otherwise Connect is called and
		/// its OnConnected starts the sign-in.
		/// </summary>
		public void ReSignIn()
		{
			Game1.instance.SetMDialog(new ConfirmDialog(Resource.String.title_disconnect_ggl, Resource.String.change_ggl_account, Resource.String.change,
				0, () =>
				  {
					  if (gglClient.IsConnected)
						  DoSignin();
					  else
						  gglClient.Connect();
				  }));
		}

		/// <summary>
		/// False in standalone mode, where gglClient is null, and whenever the client is not
		/// connected.
		/// </summary>
		public bool IsConnectGGL()
		{
			if (gglClient == null)
				return false;
			return gglClient.IsConnected;
		}

		public void DoSignin()
		{
			var i = Android.Gms.Auth.Api.Auth.GoogleSignInApi.GetSignInIntent(gglClient);
			StartActivityForResult(i, REQUEST_SIGNIN);
		}

		/// <summary>
		/// Lets the first call skip the network when udat already holds a complete login.
		/// </summary>
		bool firstTime = true;
		public Game1.UserData userData { get { return udat; } }
		/// <summary>
		/// The early return happens only on the first call, and only if userID &gt; 0 and both
		/// sessionID and cID are non-empty; every later call starts a new login thread.
		/// </summary>
		void GetLoginInfo()
		{
			if (StandaloneMode.Limit())
			{
				udat.userID = 1;
				udat.sessionID = "0";
				udat.cID = "";
				firstTime = false;
			}
			else
			{
				if (firstTime && (userData.userID > 0 && userData.sessionID != "" && userData.cID != ""))
				{
					firstTime = false;
					return;
				}
				firstTime = false;
				loginThread = new System.Threading.Thread(GetLoginInfoThread);
				loginThread.Start();
			}
		}
		/// <summary>
		/// Runs off the UI thread, blocking on HttpPost's Result there. An "Error" or empty reply
		/// sets userID to -2. A parsed reply with stat 0 copies uid, sid and cid and calls
		/// AfterLoginUser from this thread; any other reply also sets -2.
		/// </summary>
		void GetLoginInfoThread()
		{
			int n = 1;
			var urlstring = Utils.authURL;
			var reqdic = new Dictionary<string, string>();
			reqdic.Add("idtoken", gglToken);
			var ret = Utils.HttpPost(n, urlstring, reqdic).Result;
			if (ret == "Error" || ret == "")
			{
				udat.userID = -2;
				return;
			}
			ApiAuthResult resultObj = JsonClass.FromJson<ApiAuthResult>(Encoding.UTF8.GetBytes(ret));
			if (resultObj != null && resultObj.stat == 0)
			{
				udat.userID = resultObj.uid;
				udat.sessionID = resultObj.sid;
				udat.cID = resultObj.cid;
				Game1.instance.AfterLoginUser();
			}
			else
				udat.userID = -2;
		}
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

			// An empty result array, as when the request is interrupted, is ignored.
			if (grantResults == null || grantResults.Length == 0)
			{
				return;
			}

			// A single denied permission cancels the action. Only when all are granted and the
			// current stage is a StageEditModel does the code scan a QR code (camera) or build the
			// exporter (storage).
			bool isPermitted = true;
			for (int i = 0; i < grantResults.Length; i++)
			{
				if (grantResults[i] == Permission.Denied)
				{
					isPermitted = false;
				}
			}


			if (!isPermitted)
			{
				return;
			}

			if (requestCode == Activity1.PERMISSON_CODE_CAMERA)
			{
				if (Game1.instance.stage is StageEditModel)
					(Game1.instance.stage as StageEditModel).ScanQRCode();
			}
			else if (requestCode == Activity1.PERMISSON_CODE_EXTERNALSTRAGE)
			{
				if (Game1.instance.stage is StageEditModel)
					(Game1.instance.stage as StageEditModel).BuildExporter();
			}

			return;
		}

		/// <summary>
		/// Request codes matched in OnRequestPermissionsResult.
		/// </summary>
		public const int PERMISSON_CODE_EXTERNALSTRAGE = 325;
		public const int PERMISSON_CODE_CAMERA = 317;

		private class MainLayoutViewListener : Java.Lang.Object, Android.Views.View.IOnSystemUiVisibilityChangeListener
		{
			private View targetView;

			public MainLayoutViewListener(View v)
			{
				targetView = v;
			}

			public void OnSystemUiVisibilityChange(StatusBarVisibility v)
			{
				// Unless the flags are exactly HideNavigation|Immersive, they are reset to the
				// HideNavigation|ImmersiveSticky pair set in OnCreate, so the bar hides again
				// after being revealed.
				if (targetView.SystemUiVisibility != (StatusBarVisibility)(SystemUiFlags.HideNavigation | SystemUiFlags.Immersive))
				{
					targetView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.HideNavigation | SystemUiFlags.ImmersiveSticky);
				}
			}

			/// <summary>
			/// When run, sets low-profile, hide-navigation and immersive flags on the given view.
			/// </summary>
			private class HideNavi : Java.Lang.Object, IRunnable
			{
				private View targetView;

				public HideNavi(View targetView)
				{
					this.targetView = targetView;
				}

				public void Run()
				{
					targetView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.LowProfile | SystemUiFlags.HideNavigation | SystemUiFlags.Immersive);
				}
			}
		}
	}
	/// <summary>
	/// Holds ad adapters in a fixed array, where the constructor fills its single slot, and
	/// `current` marks the adapter to show next.
	/// </summary>
	public class VideoAd
	{
		IAdsAdapter[] adapterList = new IAdsAdapter[1];
		int current = 0;
		int userID = 0;

		/// <summary>
		/// The empty default delegate means invoking OnRewarded with no subscribers does nothing.
		/// </summary>
		public AdsEventHandler OnRewarded = delegate { };

		public VideoAd()
		{
			userID = Game1.instance.preference.GetUserID();
			// Reward is subscribed on each non-null adapter, so any adapter's reward reaches
			// OnRewarded.
			adapterList[0] = new VelroRa.Ads.UnityAdapter();

			for (int i = 0; i < adapterList.Length; i++)
			{
				if (adapterList[i] != null)
				{
					adapterList[i].OnRewarded += Reward;
				}
			}
		}
		/// <summary>
		/// Tries each slot at most once, starting from current and advancing past unavailable ones;
		/// on true, current is left on the available adapter.
		/// </summary>
		public bool IsAvailable()
		{
			for (int i = 0; i < adapterList.Length; i++)
			{
				if (adapterList[current] != null)
				{
					if (adapterList[current].IsAvailable())
						return true;
				}
				Next();
			}
			return false;
		}

		/// <summary>
		/// Advancing after Show rotates shows through the adapters; with one adapter Next wraps
		/// back to 0.
		/// </summary>
		public void Show()
		{
			if (adapterList[current] != null)
			{
				adapterList[current].Show();
				Next();
			}
		}

		public void Resume()
		{
			for (int i = 0; i < adapterList.Length; i++)
			{
				if (adapterList[i] != null)
					adapterList[i].Resume();
			}
		}

		/// <summary>
		/// Steps forward with wrap-around to the next non-null slot, taking at most Length steps.
		/// </summary>
		void Next()
		{
			for (int i = 0; i < adapterList.Length; i++)
			{
				current++;
				if (current >= adapterList.Length)
					current = 0;
				if (adapterList[current] != null)
					break;
			}
		}

		/// <summary>
		/// Notifies subscribers, marks the coin reward ready and shows a toast; in standalone mode
		/// it also adds 10 coins directly.
		/// </summary>
		void Reward(object sender, System.EventArgs e)
		{
			OnRewarded();
			Game1.instance.coin.RewardReady();
			Toast.MakeText(Application.Context, Application.Context.GetString(Resource.String.reward_ready), ToastLength.Short).Show();
			if (StandaloneMode.Limit())
			{
				Game1.instance.coin.SetCoin(Game1.instance.coin.GetCoinNum() + 10);
			}
		}
	}

	public class MyBackupData : BackupAgentHelper
	{
		/// <summary>
		/// Both OnBackup and OnRestore hold this public static lock.
		/// </summary>
		public static object LOCK = new object();
		public override void OnCreate()
		{
			Android.Util.Log.Debug("VelroRa", "Backup OnCreate");
			// Registers savefile0.txt to savefile29.txt under "files", and the default preferences
			// file (package name plus "_preferences") under "prefs".
			string[] datStr = new string[30];
			for (int i = 0; i < 30; i++)
			{
				datStr[i] = "savefile" + i + ".txt";
				Android.Util.Log.Debug("VelroRa", "Backup OnCreate+" + datStr[i]);
			}
			FileBackupHelper fileBackup = new FileBackupHelper(ApplicationContext, datStr);
			AddHelper("files", fileBackup);

			SharedPreferencesBackupHelper pref = new SharedPreferencesBackupHelper(ApplicationContext, new []{ApplicationContext.PackageName +"_preferences"});
			AddHelper("prefs", pref);
			base.OnCreate();
		}

		public override void OnBackup(Android.OS.ParcelFileDescriptor oldState, BackupDataOutput data, Android.OS.ParcelFileDescriptor newState)
		{
			lock (LOCK)
			{
				base.OnBackup(oldState, data, newState);
			}
		}

		public override void OnRestore(BackupDataInput data, int appVersionCode, Android.OS.ParcelFileDescriptor newState)
		{
			Android.Util.Log.Debug("VelroRa", "OnRestore+");
			// If any of the 30 save files already exists in the documents folder, the restore is
			// skipped entirely, leaving local saves untouched.
			var documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
			for (int i = 0; i < 30; i++)
			{
				if (System.IO.File.Exists(documentsPath + "/savefile" + i + ".txt"))
				{
					return;
				}
			}
			lock (LOCK)
			{
				base.OnRestore(data, appVersionCode, newState);
			}
		}
	}
}
