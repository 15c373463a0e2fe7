// Stand-in for Xamarin.Android's Android.App.Backup (Mono.Android): the backup agent classes the game
// derives from and BackupManager. The backup transport (a Google server on Android) is a folder on this
// machine, $HOME/backup (beside the app's files folder, $HOME/Documents). DataChanged runs a backup at once
// through the agent the manifest names (application android:backupAgent): OnCreate, then OnBackup. Restore,
// which the start calls before the game starts (Android restores an app's backup when it is installed),
// runs the agent's OnRestore if the folder holds a backup. The helpers copy whole files of the app's files
// folder into the backup folder and back, a Log line each.
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Android.Content;
using Android.OS;

namespace Android.App.Backup
{
	public interface IBackupHelper : Android.Runtime.IJavaObject
	{
		void PerformBackup(ParcelFileDescriptor oldState, BackupDataOutput data, ParcelFileDescriptor newState);

		// Android hands each entity of the backup to RestoreEntity; here the helper restores its files at once
		void Restore(BackupDataInput data);
	}

	public class BackupDataInput : Java.Lang.Object
	{
		internal string folder;

		internal BackupDataInput(string folder)
		{
			this.folder = folder;
		}
	}

	public class BackupDataOutput : Java.Lang.Object
	{
		internal string folder;

		internal BackupDataOutput(string folder)
		{
			this.folder = folder;
		}
	}

	public class BackupAgent : Context
	{
		public virtual void OnCreate()
		{
		}

		public virtual void OnBackup(ParcelFileDescriptor oldState, BackupDataOutput data, ParcelFileDescriptor newState)
		{
		}

		public virtual void OnRestore(BackupDataInput data, int appVersionCode, ParcelFileDescriptor newState)
		{
		}
	}

	public class BackupAgentHelper : BackupAgent
	{
		Dictionary<string, IBackupHelper> helpers = new Dictionary<string, IBackupHelper>();

		public void AddHelper(string keyPrefix, IBackupHelper helper)
		{
			helpers[keyPrefix] = helper;
		}

		public override void OnBackup(ParcelFileDescriptor oldState, BackupDataOutput data, ParcelFileDescriptor newState)
		{
			foreach (var helper in helpers.Values)
				helper.PerformBackup(oldState, data, newState);
		}

		public override void OnRestore(BackupDataInput data, int appVersionCode, ParcelFileDescriptor newState)
		{
			foreach (var helper in helpers.Values)
				helper.Restore(data);
		}
	}

	// Both helpers back up whole files of the app's files folder (Personal), as Android's FileBackupHelperBase does
	public abstract class FileBackupHelperBase : Java.Lang.Object, IBackupHelper
	{
		string[] files;

		internal FileBackupHelperBase(string[] files)
		{
			this.files = files;
		}

		static string FilesDir
		{
			get { return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal); }
		}

		public void PerformBackup(ParcelFileDescriptor oldState, BackupDataOutput data, ParcelFileDescriptor newState)
		{
			foreach (string f in files)
				Copy(Path.Combine(FilesDir, f), Path.Combine(data.folder, f));
		}

		public void Restore(BackupDataInput data)
		{
			foreach (string f in files)
				Copy(Path.Combine(data.folder, f), Path.Combine(FilesDir, f));
		}

		// only the named files that exist are kept
		static void Copy(string from, string to)
		{
			if (!File.Exists(from))
				return;
			File.Copy(from, to, true);
			Android.Util.Log.Debug("BackupManager", "copied " + from + " to " + to);
		}
	}

	public class FileBackupHelper : FileBackupHelperBase
	{
		public FileBackupHelper(Context context, params string[] files) : base(files)
		{
		}
	}

	public class SharedPreferencesBackupHelper : FileBackupHelperBase
	{
		// a group's file, where PreferenceManager keeps it
		public SharedPreferencesBackupHelper(Context context, params string[] prefGroups) : base(System.Array.ConvertAll(prefGroups, g => g + ".xml"))
		{
		}
	}

	public class BackupManager : Java.Lang.Object
	{
		static string Folder
		{
			get { return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "backup"); }
		}

		static XNamespace android = "http://schemas.android.com/apk/res/android";

		public BackupManager(Context context)
		{
		}

		public void DataChanged()
		{
			Directory.CreateDirectory(Folder);
			CreateAgent(Manifest()).OnBackup(null, new BackupDataOutput(Folder), null);
		}

		// The start's call: Android restores an app's backup when it is installed, before the app first runs.
		public static void Restore()
		{
			if (!Directory.Exists(Folder) || Directory.GetFiles(Folder).Length == 0)
				return;
			XElement manifest = Manifest();
			CreateAgent(manifest).OnRestore(new BackupDataInput(Folder), (int)manifest.Attribute(android + "versionCode"), null);
		}

		static XElement Manifest()
		{
			return XDocument.Load(Path.Combine(System.AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")).Root;
		}

		// The manifest names the agent by its Java name (the namespace lowercased); it is a class of the game.
		static BackupAgent CreateAgent(XElement manifest)
		{
			string name = (string)manifest.Element("application").Attribute(android + "backupAgent");
			var agent = (BackupAgent)System.Activator.CreateInstance(typeof(BackupAgent).Assembly.GetType(name, true, true));
			agent.OnCreate();
			return agent;
		}
	}
}
