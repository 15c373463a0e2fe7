// Stand-in for the Unity Ads Android binding (Com.Unity3d.Ads, Com.Unity3d.Ads.Metadata): there is no ad
// network here and the game is unpaid, so no ad is ever ready and none is shown.
using Android.App;
using Android.Content;

namespace Com.Unity3d.Ads
{
	public interface IUnityAdsListener : Android.Runtime.IJavaObject
	{
		void OnUnityAdsError(UnityAds.UnityAdsError error, string message);
		void OnUnityAdsFinish(string placementId, UnityAds.FinishState result);
		void OnUnityAdsReady(string placementId);
		void OnUnityAdsStart(string placementId);
	}

	public static class UnityAds
	{
		public sealed class FinishState : Java.Lang.Object
		{
			public static FinishState Skipped { get; } = new FinishState();
		}

		public sealed class UnityAdsError : Java.Lang.Object
		{
		}

		public static bool DebugMode { get; set; }

		public static bool IsReady
		{
			get { return false; }
		}

		public static void Initialize(Activity activity, string gameId, IUnityAdsListener listener, bool testMode)
		{
		}

		public static void Show(Activity activity)
		{
		}
	}
}

namespace Com.Unity3d.Ads.Metadata
{
	public class MetaData : Java.Lang.Object
	{
		public void Commit()
		{
		}
	}

	public class PlayerMetaData : MetaData
	{
		public PlayerMetaData(Context context)
		{
		}

		public void SetServerId(string serverId)
		{
		}
	}
}
