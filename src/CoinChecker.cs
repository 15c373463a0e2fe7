/*
 * Keeps the player's coin balance, fetched from the server on a background thread.
 * gachaRewardCount is a static budget of poll attempts: RewardReady and PayCoin set it to 3. While
 * it is positive, GetCoinNum starts one polling thread if the user is logged in or in standalone
 * mode. The thread stops once the balance changes or the budget runs out. A coin value of -1 means
 * not yet fetched.
 */
using System;
using System.Text;
using System.Collections.Generic;

using System.Threading;

namespace VelroRa
{
	public class CoinChecker
	{
		private int coin = -1;
		private static int gachaRewardCount = 0;

		Thread coinThread = null;

		public CoinChecker()
		{
			coin = -1;
		}

		public int GetCoinNum()
		{
			// Drops the reference to a finished thread so that a later call can start a new one.
			if( coinThread != null && coinThread.ThreadState == System.Threading.ThreadState.Stopped)
			{
				coinThread = null;
			}

			if( gachaRewardCount > 0)
			{
				if( coinThread == null)
				{
					if( Game1.instance.userData.userID > 0 || StandaloneMode.Limit())
					{
						coinThread = new Thread( new ThreadStart( GetCoinThread));
						coinThread.Start();
					}
				}
			}
			// With no logged-in user the balance is forced to 0 and any pending polls are
			// cancelled.
			if( Game1.instance.userData.userID < 1)
			{
				coin = 0;
				gachaRewardCount = 0;
			}
			// Returns at once with the last known value; a poll may still be running.
			return coin;
		}

		public bool IsCoinChecked()
		{
			// True only after a value has arrived and no polls are pending.
			if (coin == -1 || gachaRewardCount > 0)
			{
				return false;
			}
			return true;
		}

		public int CheckCoin()
		{
			RewardReady();
			return GetCoinNum();
		}

		public void RewardReady()
		{
			gachaRewardCount = 3;
		}

		public void PayCoin()
		{
			gachaRewardCount = 3;
		}

		public void SetCoin( int c)
		{
			coin = c;
			Game1.instance.preference.SetCoin(c);
			Game1.instance.preference.SaveData();
		}

		void GetCoinThread()
		{
			if (StandaloneMode.Limit())
			{
				// Standalone mode sets 1000 coins directly, without SetCoin, so nothing is saved
				// to preferences.
				coin = 1000;
				gachaRewardCount = 0;
				return;
			}

			while (gachaRewardCount>0)
			{
				var smode = Game1.instance.util.coinURL;
				var body = new Dictionary<string, string>();

				body.Add("uid", Game1.instance.userData.userID.ToString());
				body.Add("sid", Game1.instance.userData.sessionID);

				String rt = Utils.HttpPost(0, smode, body).Result;
								
				// An empty reply retries after 100 ms without using up an attempt.
				if (rt == "")
				{
					Thread.Sleep(100);
					continue;
				}

				try
				{
					{
						var v = JsonClass.FromJson<APICoin>(Encoding.UTF8.GetBytes(rt));
						if (v.stat == 0)
						{
							if (coin != v.coin)
							{
								SetCoin(v.coin);
								// A changed balance sets the budget to 1, so the decrement below
								// ends the loop. For example, the count goes from 3 to 1 to 0
								// after the first changed reply.
								gachaRewardCount = 1;
							}
							else
							{
								Thread.Sleep(5);
							}
						}
						else
						{
							Thread.Sleep(100);
						}
					}
				}
				catch (Exception e)
				{
					Thread.Sleep(100);
				}

				// Every non-empty reply, whether it succeeds, fails or throws, uses up one
				// attempt.
				gachaRewardCount--;
			}
		}
	}
}
