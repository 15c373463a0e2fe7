/*
 * Defines a fixed catalogue of heart types, each with a display name, a sound asset and an icon
 * asset. The constructor loads one sound and one texture per entry, in table order, so the arrays
 * stay aligned with the table. IDs are table index plus one, and 0 means none. Enable flags start
 * false and are switched on by names from a server reply. That reply is fetched on a background
 * thread by CheckAPI.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using System.Threading;

namespace VelroRa
{
	/// <summary>
	/// enable always starts false; only CoreHeart.Enable turns it on.
	/// </summary>
	public struct CoreHeartData
	{
		public string name;
		public string sound_name;
		public string image_name;
		public bool enable;

		public CoreHeartData( string name, string sfn, string ifn)
		{
			this.name = name;
			this.sound_name = sfn;
			this.image_name = ifn;
			enable = false;
		}
	}

	public class CoreHeart
	{
		/// <summary>
		/// Static, so the enable flags are shared by all instances. Table order fixes the IDs:
		/// "bear" is id 1 and "ufo" is id Count().
		/// </summary>
		static CoreHeartData[] dat = new CoreHeartData[]
		{
				new CoreHeartData( "bear",		"bear",				"bear_icon"),
				new CoreHeartData( "boar",		"boar-cry1",		"boar_icon"),
				new CoreHeartData( "cat",		"cat-cry1",			"cat_icon"),
				new CoreHeartData( "cow",		"cow",				"cow_icon"),
				new CoreHeartData( "dog",		"dog1",				"dog_icon"),
				new CoreHeartData( "elephant",	"elephant2",		"elephant_icon"),
				new CoreHeartData( "goat",		"goat-cry1",		"goat_icon"),
				new CoreHeartData( "lion",		"lion2",			"lion_icon"),
				new CoreHeartData( "pig",		"pig",				"pig_icon"),
				new CoreHeartData( "rabbit",	"rabbit",			"rabbit_icon"),
				new CoreHeartData( "sea lion",	"sea-lion1",		"sea-lion_icon"),
				new CoreHeartData( "sheep",		"sheep-cry1",		"sheep_icon"),
				new CoreHeartData( "chick",		"chick-cry1",		"chick_icon"),
				new CoreHeartData( "chicken",	"chicken-cry1",		"chicken_icon"),
				new CoreHeartData( "crow",		"crow",				"crow_icon"),
				new CoreHeartData( "eagle",		"eagle",			"eagle_icon"),
				new CoreHeartData( "emu",		"emu",				"emu_icon"),
				new CoreHeartData( "peacock",	"peacock",			"peacock_icon"),
				new CoreHeartData( "penguin",	"penguin",			"penguin_icon"),
				new CoreHeartData( "frog",		"frog",				"frog_icon"),
				new CoreHeartData( "zombie",	"zombie-voice2",	"zombie_icon"),
				new CoreHeartData( "bicycle",	"bicycle-bell1",	"bicycle_icon"),
				new CoreHeartData( "cannon",	"cannon2",			"cannon_icon"),
				new CoreHeartData( "car",		"car-engine",		"car_icon"),
				new CoreHeartData( "locomotive","locomotive",		"locomotive_icon"),
				new CoreHeartData( "robot",		"robot-footstep2",	"robot_icon"),
				new CoreHeartData( "submarine",	"submarine",		"submarine_icon"),
				new CoreHeartData( "telephone",	"telephone",		"telephone_icon"),
				new CoreHeartData( "ufo",		"ufo",				"ufo_icon"),
		};

		SoundEffect[] ses;
		Texture2D[]   texs;
		Thread checkAPIThread = null;

		public CoreHeart()
		{
			int n = dat.Length;
			ses = new SoundEffect[n];
			texs = new Texture2D[n];
			
			for( int a=0 ; a<n ; a++)
			{
				// Asset paths come from the "heart/" folder, e.g. "heart/" + "bear" gives
				// "heart/bear".
				ses[a] = Utils.ContentLoad<SoundEffect>( "heart/"+dat[a].sound_name);
				texs[a] = Utils.ContentLoad<Texture2D>( "heart/"+dat[a].image_name);
			}
		}

		public int Count()
		{
			return dat.Length;
		}

		//	IDの取得
		public int GetId( string name)
		{
			// An empty or unknown name gives 0. A linear search returns the first match.
			if( name != "")
			{
				int n = dat.Length;
				for( int a=0 ; a<n ; a++)
				{
					if( dat[a].name == name)
					{
						return a+1;
					}
				}
			}
			return 0;
		}

		//	IDをくれたらそれに対応する名前をくれる
		public string GetName( int id)
		{
			// Valid IDs run from 1 to Count(); e.g. id 1 reads dat[0] and returns "bear". Anything
			// else returns an empty string.
			if( id>0 && id<=dat.Length)
			{
				return dat[id-1].name;
			}
			return "";
		}

		//	IDだけくれたらそいつが使えるかどうかを判定
		public bool IsEnable( int id)
		{
			if( id>0 && id<=dat.Length)
			{
				return dat[id-1].enable;
			}
			return false;
		}

		/// <summary>
		/// Unknown names are ignored, and nothing here ever clears a flag.
		/// </summary>
		public void Enable( string name)
		{
			int id = GetId(name);
			if( id >0)
			{
				dat[id-1].enable = true;
			}
		}

		public void UpdateEnable( string[] list)
		{
			// Only adds. Hearts missing from the list keep whatever state they had.
			foreach( string s in list)
			{
				Enable(s);
			}
		}

		// APIチェックチェックを開始（スレッド）
		public void CheckAPI()
		{
			// The thread reference is kept after the thread ends, so repeat calls do nothing until
			// CheckAPINew clears a stopped thread or the exception path clears it.
			if( checkAPIThread != null)
			{
				return;
			}

			checkAPIThread = new Thread( new ThreadStart( CheckAPIThread));
			checkAPIThread.Start();
		}
		public void CheckAPINew()
		{
			// Only clears a finished thread's reference; it does not start a new check.
			if( checkAPIThread != null && checkAPIThread.ThreadState == ThreadState.Stopped)
			{
				checkAPIThread = null;
			}

		}

		// この中でAPIチェックをしてハートを使えるようにする
		public void CheckAPIThread()
		{
			try
			{
				var smode = Game1.instance.util.hartsUrl;
				var body = new Dictionary<string, string>();

				body.Add("uid", Game1.instance.userData.userID.ToString());
				body.Add("sid", Game1.instance.userData.sessionID);
			
				String ret = Utils.HttpPost(1, smode, body).Result;

				// "Error" or an empty reply returns without changes and leaves the thread
				// reference set.
				if (ret == "Error" || ret == "")
				{
					return;
				}

				var v = JsonClass.FromJson<APIHartsResult>(Encoding.UTF8.GetBytes(ret));
				// Hearts are enabled only when stat is 0.
				if (v.stat == 0)
				{
					UpdateEnable(v.hearts);
				}
			}
			catch( Exception ex)
			{
				// A failure clears the reference so that CheckAPI can start again.
				checkAPIThread = null;
			}
		}

		public Texture2D GetTexture( int id)
		{
			if( id >0 && id<=dat.Length)
			{
				return texs[id-1];
			}
			return null;
		}

		public bool PlaySound( int id, float vol=1f, float pan=0f)
		{
			// Sound plays only when the sound-effect preference returns true. Pitch is fixed at 0.
			// Returns false when sound is off or the id is out of range.
			if( Game1.instance.preference.GetConfigSE( false))
			{
				if( id >0 && id<=dat.Length)
				{
					return ses[id-1].Play(vol,0f,pan);
				}
			}
			return false;
		}
	}
}
