// Stand-in for Xamarin.GooglePlayServices (Auth and Base): Google sign-in. It never connects: the client
// stays disconnected and no sign-in succeeds (the game runs standalone).
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.OS;

namespace Android.Gms.Common.Apis
{
	public sealed class Api : Java.Lang.Object
	{
		public interface IApiOptionsHasOptions : Android.Runtime.IJavaObject
		{
		}
	}

	public class GoogleApiClient : Java.Lang.Object
	{
		public interface IConnectionCallbacks : Android.Runtime.IJavaObject
		{
			void OnConnected(Bundle connectionHint);
			void OnConnectionSuspended(int cause);
		}

		public interface IOnConnectionFailedListener : Android.Runtime.IJavaObject
		{
			void OnConnectionFailed(ConnectionResult result);
		}

		public class Builder : Java.Lang.Object
		{
			GoogleApiClient client = new GoogleApiClient();

			public Builder(Context context)
			{
			}

			public Builder AddApi(Api api, Api.IApiOptionsHasOptions options)
			{
				return this;
			}

			public Builder AddConnectionCallbacks(IConnectionCallbacks listener)
			{
				// The listener is dropped, so OnConnected is never called here, unlike a real
				// client that reports a successful connection.
				return this;
			}

			public Builder AddOnConnectionFailedListener(IOnConnectionFailedListener listener)
			{
				client.failedListener = listener;
				return this;
			}

			public GoogleApiClient Build()
			{
				return client;
			}
		}

		IOnConnectionFailedListener failedListener;

		public bool IsConnected
		{
			get { return false; }
		}

		// There is no Google Play here: a connection fails at once, with no resolution.
		public void Connect()
		{
			if (failedListener != null)
				failedListener.OnConnectionFailed(new ConnectionResult());
		}

		public void Disconnect()
		{
		}
	}
}

namespace Android.Gms.Common
{
	public class ConnectionResult : Java.Lang.Object
	{
		const int ServiceMissing = 1;

		public bool IsSuccess
		{
			get { return false; }
		}

		public bool HasResolution
		{
			get { return false; }
		}

		public int ErrorCode
		{
			get { return ServiceMissing; }
		}

		public void StartResolutionForResult(Activity activity, int requestCode)
		{
			// This always throws here, where Android starts the resolution's activity.
			throw new IntentSender.SendIntentException();
		}
	}

	public class GoogleApiAvailability : Java.Lang.Object
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

		// No dialog can help: Google Play services are missing.
		public bool ShowErrorDialogFragment(Activity activity, int errorCode, int requestCode)
		{
			return false;
		}
	}
}

namespace Android.Gms.Auth.Api
{
	public static class Auth
	{
		public static global::Android.Gms.Common.Apis.Api GOOGLE_SIGN_IN_API { get; } = new global::Android.Gms.Common.Apis.Api();
		public static IGoogleSignInApi GoogleSignInApi { get; } = new GoogleSignIn();

		class GoogleSignIn : Java.Lang.Object, IGoogleSignInApi
		{
			const string ActionSignIn = "com.google.android.gms.auth.GOOGLE_SIGN_IN";

			public Intent GetSignInIntent(GoogleApiClient client)
			{
				return new Intent(ActionSignIn, null);
			}

			public GoogleSignInResult GetSignInResultFromIntent(Intent data)
			{
				// Every result here fails with no account, whatever intent comes back.
				return new GoogleSignInResult();
			}
		}
	}
}

namespace Android.Gms.Auth.Api.SignIn
{
	public interface IGoogleSignInApi : Android.Runtime.IJavaObject
	{
		Intent GetSignInIntent(GoogleApiClient client);
		GoogleSignInResult GetSignInResultFromIntent(Intent data);
	}

	public class GoogleSignInAccount : Java.Lang.Object
	{
		public string IdToken
		{
			get { return null; }
		}
	}

	public class GoogleSignInResult : Java.Lang.Object
	{
		public bool IsSuccess
		{
			get { return false; }
		}

		public GoogleSignInAccount SignInAccount
		{
			get { return null; }
		}
	}

	public class GoogleSignInOptions : Java.Lang.Object, global::Android.Gms.Common.Apis.Api.IApiOptionsHasOptions
	{
		public static GoogleSignInOptions DefaultSignIn { get; } = new GoogleSignInOptions();

		public class Builder : Java.Lang.Object
		{
			public Builder(GoogleSignInOptions options)
			{
			}

			public Builder RequestIdToken(string serverClientId)
			{
				return this;
			}

			public GoogleSignInOptions Build()
			{
				// The builder's settings are ignored and a bare options object is returned.
				return new GoogleSignInOptions();
			}
		}
	}
}
