using System;
using System.IO;
using System.Runtime.Serialization;

namespace VelroRa
{
	// The running rogue game, saved from the game menu and taken up again by the next start
	[DataContract]
	class RgSaveData
	{
		[DataMember]
		public int cur_level;
		[DataMember]
		public int hp;
		[DataMember]
		public int hp_max;
		[DataMember]
		public RgUserData udat;
		[DataMember]
		public RgObjId[] id_potions;
		[DataMember]
		public RgObjId[] id_rings;
		[DataMember]
		public RgObjId[] id_scrolls;
		[DataMember]
		public RgObjId[] id_wands;
		[DataMember]
		public RgObjPack[] pack;

		public static string GetSaveFilePath()
		{
			var filePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			var filename = "rogue_save.txt";
			return filePath + "/" + filename;
		}

		public static bool IsSaveData()
		{
			return File.Exists(GetSaveFilePath());
		}

		// read the saved game; as in rogue, a game taken up is no longer saved
		public static RgSaveData Load()
		{
			string path = GetSaveFilePath();
			RgSaveData data = null;
			try
			{
				data = JsonClass.FromJson<RgSaveData>(JsonClass.UnzipData(File.ReadAllBytes(path)));
			}
			catch (Exception)
			{
			}
			Delete();
			return data;
		}

		public static bool Save(RgSaveData data)
		{
			var zip = JsonClass.ZipData(JsonClass.ToJson<RgSaveData>(data));
			string path = GetSaveFilePath();
			try
			{
				File.WriteAllBytes(path, zip);
				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}

		public static void Delete()
		{
			try
			{
				File.Delete(GetSaveFilePath());
			}
			catch (Exception)
			{
			}
		}
	}
}
