/*
 * Holds a fixed number of team member slots, each a save file number or -1 for empty, and caches
 * each member's save text. Load fills the cache and GetData then reads from it.
 */
using System;
using System.IO;
using System.Text;

namespace VelroRa
{
	// チームのメンバー（セーブファイル番号、-1は空き）とそのデータ
	public class Team
	{
		private string[] data;

		public int[] Member { get; set; }

		public Team(int members)
		{
			Member = new int[members];
			for (int i = 0; i < members; i++)
			{
				Member[i] = -1;
			}
			data = new string[members];
		}

		// メンバーのセーブファイルを読む
		public void Load()
		{
			// The cache is rebuilt at Member's current length. An empty slot, an unreadable file,
			// or text that CheckLoadData rejects each leaves that entry null.
			data = new string[Member.Length];
			for (int i = 0; i < Member.Length; i++)
			{
				if (Member[i] < 0)
				{
					continue;
				}
				try
				{
					string txt;
					lock (MyBackupData.LOCK)
					{
						txt = File.ReadAllText(Utils.MakeFileNameInFile(Member[i]), Encoding.UTF8);
					}
					VoxelCharacterData dchr;
					if (Utils.CheckLoadData(txt, out dchr))
					{
						data[i] = txt;
					}
				}
				catch (Exception)
				{
					data[i] = null;
				}
			}
		}

		public string GetData(int i)
		{
			return data[i];
		}
	}
}
