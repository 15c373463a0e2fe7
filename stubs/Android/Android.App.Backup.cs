// Stand-in for Xamarin.Android's Android.App.Backup (Mono.Android): the backup agent classes the game
// derives from and BackupManager. This machine has no backup transport: DataChanged schedules nothing,
// and no backup or restore is ever run.
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.App.Backup
{
	public interface IBackupHelper : Android.Runtime.IJavaObject
	{
	}

	public class BackupDataInput : Java.Lang.Object
	{
	}

	public class BackupDataOutput : Java.Lang.Object
	{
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
	}

	public class FileBackupHelper : Java.Lang.Object, IBackupHelper
	{
		public FileBackupHelper(Context context, params string[] files)
		{
		}
	}

	public class SharedPreferencesBackupHelper : Java.Lang.Object, IBackupHelper
	{
		public SharedPreferencesBackupHelper(Context context, params string[] prefGroups)
		{
		}
	}

	public class BackupManager : Java.Lang.Object
	{
		public BackupManager(Context context)
		{
		}

		public void DataChanged()
		{
		}
	}
}
