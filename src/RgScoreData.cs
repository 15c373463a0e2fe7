using System;
using System.IO;

namespace VelroRa
{
	// The rogue's top ten: score (gold), level, the monster that killed (mon_tab no) or the other cause
	static class RgScoreData
	{
		public const int SCORES = 10;

		public static string GetSaveFilePath()
		{
			var filePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			var filename = "rogue_score.txt";
			return filePath + "/" + filename;
		}

		public static RgScore[] Load()
		{
			RgScore[] scores = null;
			try
			{
				scores = JsonClass.FromJson<RgScore[]>(JsonClass.UnzipData(File.ReadAllBytes(GetSaveFilePath())));
			}
			catch (Exception)
			{
			}
			if(scores == null || scores.Length != SCORES){
				scores = new RgScore[SCORES];
			}
			return scores;
		}

		// put a finished game in its place in the list, the lowest falls out
		public static RgScore[] PutScore(int gold, int level, int kill_by, int other)
		{
			RgScore[] scores = Load();
			int i = SCORES;
			while(i > 0 && (scores[i - 1].level == 0 || scores[i - 1].score < gold)){
				i--;
			}
			if(i < SCORES){
				for(int j = SCORES - 1; j > i; j--){
					scores[j] = scores[j - 1];
				}
				scores[i].score = gold;
				scores[i].level = level;
				scores[i].kill_by = kill_by;
				scores[i].other = other;
				try
				{
					File.WriteAllBytes(GetSaveFilePath(), JsonClass.ZipData(JsonClass.ToJson<RgScore[]>(scores)));
				}
				catch (Exception)
				{
				}
			}
			return scores;
		}
	}
}
