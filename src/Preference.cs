/*
 * Keeps settings and records in Android's default SharedPreferences, with a copy of each in a
 * field. The constructor reads every key once. The setters only change fields, so nothing is
 * stored until SaveData writes all the keys and applies them. Most getters reread their key by
 * default, with the field as fallback, so pass load false to read a value that has been set but
 * not yet saved.
 */
using System;
using Android.App;
using Android.Content;
using Android.Preferences;

namespace VelroRa
{
	/// <summary>
	/// 設定・記録の保存 (SharedPreferences)
	/// </summary>
	public class Preference
	{
		public enum GameName
		{
			FrogGame,
			RunGame,
		}

		const int GACHA_MAX = 16;
		const int TEAM_MEMBER = 5;

		ISharedPreferences pref;

		bool configMusic;
		bool configSE;
		bool config3D;
		float videoScaling;
		int filePageSave;
		int serverPageSave;
		int userID;
		string userName;
		int coin;
		int selectedTeam;
		int[] gacha;
		/// <summary>
		/// TEAM_MEMBER teams, each an array of TEAM_MEMBER entries, stored under the keys team0,
		/// team1 and so on.
		/// </summary>
		int[][] team = new int[TEAM_MEMBER][];
		/// <summary>
		/// One high score per GameName, indexed by the enum's int value, under "highScore" plus the
		/// enum name, for example highScoreFrogGame.
		/// </summary>
		int[] highScore = new int[Enum.GetValues(typeof(GameName)).Length];

		public Preference()
		{
			pref = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
			LoadData();
		}

		void LoadData()
		{
			configMusic = pref.GetBoolean("configMusic", true);
			configSE = pref.GetBoolean("configSE", true);
			config3D = pref.GetBoolean("config3D", false);
			videoScaling = pref.GetFloat("videoScaling", 0.5f);
			filePageSave = pref.GetInt("filePageSave", 0);
			serverPageSave = pref.GetInt("serverPageSave", 0);
			userID = pref.GetInt("userID", 0);
			userName = pref.GetString("userName", "");
			coin = pref.GetInt("coin", 0);
			selectedTeam = pref.GetInt("selectedTeam", 0);
			// A missing gacha key reads as 16 zeros, and each missing team reads as five entries
			// of -1.
			gacha = StringToArray(pref.GetString("gacha", ""), GACHA_MAX, 0);
			for (int i = 0; i < team.Length; i++)
			{
				team[i] = StringToArray(pref.GetString("team" + i, ""), TEAM_MEMBER, -1);
			}
			foreach (GameName g in Enum.GetValues(typeof(GameName)))
			{
				highScore[(int)g] = pref.GetInt("highScore" + g, 0);
			}
		}

		public void SaveData()
		{
			ISharedPreferencesEditor e = pref.Edit();
			e.PutBoolean("configMusic", configMusic);
			e.PutBoolean("configSE", configSE);
			e.PutBoolean("config3D", config3D);
			e.PutFloat("videoScaling", videoScaling);
			e.PutInt("filePageSave", filePageSave);
			e.PutInt("serverPageSave", serverPageSave);
			e.PutInt("userID", userID);
			e.PutString("userName", userName);
			e.PutInt("coin", coin);
			e.PutInt("selectedTeam", selectedTeam);
			// Arrays are stored as comma-joined text in the form that StringToArray reads back.
			e.PutString("gacha", string.Join(",", gacha));
			for (int i = 0; i < team.Length; i++)
			{
				e.PutString("team" + i, string.Join(",", team[i]));
			}
			foreach (GameName g in Enum.GetValues(typeof(GameName)))
			{
				e.PutInt("highScore" + g, highScore[(int)g]);
			}
			// Apply updates the in-memory preferences at once and writes them to disk in the
			// background.
			e.Apply();
		}

		/// <summary>
		/// Parses comma-separated ints into an array of exactly size entries, filling gaps with
		/// def. Example: "3,,7" with size 4 and def -1 gives {3,-1,7,-1}. Items past size are
		/// ignored, and an item that is not a number makes int.Parse throw.
		/// </summary>
		static int[] StringToArray(string s, int size, int def)
		{
			int[] ret = new int[size];
			string[] items = s.Split(',');
			for (int i = 0; i < size; i++)
			{
				ret[i] = def;
				if (i < items.Length && items[i] != "")
				{
					ret[i] = int.Parse(items[i]);
				}
			}
			return ret;
		}

		/// <summary>設定をゲームに反映する</summary>
		public void ApplyConfig()
		{
			Game1.instance.SongVolume(configMusic);
			Game1.instance.effect.EnableShawow(!config3D);
		}

		public bool GetConfigMusic(bool load = true)
		{
			if (load) configMusic = pref.GetBoolean("configMusic", configMusic);
			return configMusic;
		}
		public void SetConfigMusic(bool tf) { configMusic = tf; }

		public bool GetConfigSE(bool load = true)
		{
			if (load) configSE = pref.GetBoolean("configSE", configSE);
			return configSE;
		}
		public void SetConfigSE(bool tf) { configSE = tf; }

		public bool GetConfig3D(bool load = true)
		{
			if (load) config3D = pref.GetBoolean("config3D", config3D);
			return config3D;
		}
		public void SetConfig3D(bool tf) { config3D = tf; }

		public float GetVideoScaling(bool load = true)
		{
			if (load) videoScaling = pref.GetFloat("videoScaling", videoScaling);
			return videoScaling;
		}
		public void SetVideoScaling(float scale) { videoScaling = scale; }

		public int GetFilePageSave(bool load = true)
		{
			if (load) filePageSave = pref.GetInt("filePageSave", filePageSave);
			return filePageSave;
		}
		public void SetFilePageSave(int page) { filePageSave = page; }

		public int GetServerPageSave(bool load = true)
		{
			if (load) serverPageSave = pref.GetInt("serverPageSave", serverPageSave);
			return serverPageSave;
		}
		public void SetServerPageSave(int page) { serverPageSave = page; }

		public int GetUserID(bool load = true)
		{
			if (load) userID = pref.GetInt("userID", userID);
			return userID;
		}
		public void SetUserID(int id) { userID = id; }

		/// <summary>ユーザー名 (未設定ならユーザーのcID)</summary>
		public string GetUserName(string cid, bool load = true)
		{
			if (load) userName = pref.GetString("userName", userName);
			// An empty or missing name falls back to the cid passed in.
			if (string.IsNullOrEmpty(userName)) return cid;
			return userName;
		}
		public void SetUserName(string name) { userName = name; }

		public void SetCoin(int coin) { this.coin = coin; }

		public int[] GetGacha(bool load = true)
		{
			// The current array, joined, is the fallback only when the key is missing; a stored
			// value replaces the field.
			if (load) gacha = StringToArray(pref.GetString("gacha", string.Join(",", gacha)), GACHA_MAX, 0);
			return gacha;
		}
		public void SetGacha(int[] gacha) { this.gacha = gacha; }

		public int GetSelectedTeam() { return selectedTeam; }
		public void SetSelectedTeam(int team) { selectedTeam = team; }

		/// <summary>
		/// Both the getter and the setter copy the array, so a caller cannot change a stored team
		/// except through SetTeam. The gacha array, by contrast, is handed out and taken in by
		/// reference.
		/// </summary>
		public int[] GetTeam(int team) { return (int[])this.team[team].Clone(); }
		public void SetTeam(int team, int[] member) { this.team[team] = (int[])member.Clone(); }

		public int GetHighScore(GameName game) { return highScore[(int)game]; }
		public void SetHighScore(GameName game, int score) { highScore[(int)game] = score; }
	}
}
