/*
 * Monster and object definition tables kept as data-contract members and stored as zipped JSON in
 * the user's personal folder. Load returns null and Save returns false when anything inside their
 * try blocks throws, so callers see only success or failure.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace VelroRa
{
    [DataContract]
    class RgCustomizeData
    {
        [DataMember]
        public Mondef [] mon_tab;
        [DataMember]
        public Objdef [] obj_tab;

        public static string GetSaveFilePath()
        {
            var filePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var filename = "rogue_customize.txt";
            return filePath + "/" + filename;
        }

        public static bool IsSaveData()
        {
            return File.Exists(GetSaveFilePath());
        }

        public static RgCustomizeData Load()
        {
            string path = GetSaveFilePath();
            try
            {
                return JsonClass.FromJson<RgCustomizeData>(JsonClass.UnzipData(File.ReadAllBytes(path)));
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static bool Save(RgCustomizeData cd)
        {
            // Serializing and zipping happen before the try, so only the file write is covered by
            // the false result.
            var data = JsonClass.ZipData(JsonClass.ToJson<RgCustomizeData>(cd));
            string path = GetSaveFilePath();
            try
            {
                File.WriteAllBytes(path, data);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
