/*
 * Wraps the Unity Ads SDK behind IAdsAdapter. The constructor initializes the SDK with this object
 * as its listener. Show writes the player's user ID into server-side player metadata, then plays
 * an ad if one is ready. The finish callback raises OnRewarded for any outcome other than a skip.
 * Handlers are added and removed under a lock.
 */
using System;
using Android.App;
using Com.Unity3d.Ads;
using Com.Unity3d.Ads.Metadata;

namespace VelroRa.Ads
{
    class UnityAdapter : Java.Lang.Object, IAdsAdapter, IUnityAdsListener
    {
        private static string GAME_ID = "YOUR_UNITY_GAME_ID";

        private EventHandler rewarded;

        private object lck = new object();

        /// <summary>
        /// Implemented explicitly, so subscribers need an IAdsAdapter reference; both accessors
        /// lock on lck.
        /// </summary>
        event EventHandler IAdsAdapter.OnRewarded
        {
            add{lock(lck) rewarded += value;}
            remove{lock(lck) rewarded -= value;}
        }

        internal UnityAdapter()
        {
            UnityAds.Initialize(Microsoft.Xna.Framework.Game.Activity, GAME_ID, this, false);
            UnityAds.DebugMode = false;
        }

        public bool IsAvailable()
        {
            return UnityAds.IsReady;
        }

        public bool Show()
        {
            // When no ad is ready it returns false and writes no metadata.
            if(UnityAds.IsReady)
            {
                var metaData = new PlayerMetaData(Microsoft.Xna.Framework.Game.Activity.ApplicationContext);
                var user = Game1.instance.userData;
                metaData.SetServerId(user.userID.ToString());
                metaData.Commit();

                UnityAds.Show(Microsoft.Xna.Framework.Game.Activity);
                return true;
            }

            return false;
        }

        public void Resume()
        {}

        public void OnUnityAdsError(UnityAds.UnityAdsError error, string message)
        {
        }

        public void OnUnityAdsFinish(string placementId, UnityAds.FinishState result)
        {
            // Any finish state other than Skipped raises the reward event; a skipped ad raises
            // nothing.
            if(result != UnityAds.FinishState.Skipped && rewarded != null)
            {
                rewarded(this, new EventArgs());
            }
        }

        public void OnUnityAdsReady(string placementId)
        {}

        public void OnUnityAdsStart(string placementId)
        {}
    }
}
