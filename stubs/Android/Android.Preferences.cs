// Stand-in for Xamarin.Android's Android.Preferences.PreferenceManager and the SharedPreferences behind
// Android.Content.ISharedPreferences (Mono.Android): the default preferences are kept in the file
// <PackageName>_preferences.xml in the folder where the app keeps its files (Environment.SpecialFolder.Personal).
using System.Collections.Generic;
using System.Xml.Linq;
using Android.Content;

namespace Android.Preferences
{
	public static class PreferenceManager
	{
		public static ISharedPreferences GetDefaultSharedPreferences(Context context)
		{
			// Each call makes a new object that reads the file once, where Android hands back one
			// shared instance per file, so a commit through one object is not seen by another made
			// earlier.
			return new SharedPreferences(context.PackageName + "_preferences");
		}

		class SharedPreferences : Java.Lang.Object, ISharedPreferences
		{
			string path;
			Dictionary<string, object> values = new Dictionary<string, object>();

			public SharedPreferences(string name)
			{
				path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), name + ".xml");
				if (System.IO.File.Exists(path))
				{
					foreach (var e in XDocument.Load(path).Root.Elements())
					{
						string v = (string)e.Attribute("value");
						switch (e.Name.LocalName)
						{
							case "int": values[(string)e.Attribute("name")] = int.Parse(v); break;
							case "float": values[(string)e.Attribute("name")] = float.Parse(v, System.Globalization.CultureInfo.InvariantCulture); break;
							case "boolean": values[(string)e.Attribute("name")] = bool.Parse(v); break;
							case "string": values[(string)e.Attribute("name")] = e.Value; break;
						}
					}
				}
			}

			T Get<T>(string key, T defValue)
			{
				object v;
				return values.TryGetValue(key, out v) ? (T)v : defValue;
			}

			public int GetInt(string key, int defValue) { return Get(key, defValue); }
			public float GetFloat(string key, float defValue) { return Get(key, defValue); }
			public bool GetBoolean(string key, bool defValue) { return Get(key, defValue); }
			public string GetString(string key, string defValue) { return Get(key, defValue); }

			public ISharedPreferencesEditor Edit()
			{
				return new Editor(this);
			}

			class Editor : Java.Lang.Object, ISharedPreferencesEditor
			{
				SharedPreferences prefs;
				Dictionary<string, object> edits = new Dictionary<string, object>();

				public Editor(SharedPreferences prefs)
				{
					this.prefs = prefs;
				}

				public ISharedPreferencesEditor PutInt(string key, int value) { edits[key] = value; return this; }
				public ISharedPreferencesEditor PutFloat(string key, float value) { edits[key] = value; return this; }
				public ISharedPreferencesEditor PutBoolean(string key, bool value) { edits[key] = value; return this; }
				public ISharedPreferencesEditor PutString(string key, string value) { edits[key] = value; return this; }

				public void Apply()
				{
					// The file is written at once on the calling thread, where Android updates
					// memory at once and writes to disk in the background.
					Commit();
				}

				public bool Commit()
				{
					lock (prefs)
					{
						foreach (var e in edits)
							prefs.values[e.Key] = e.Value;
						var map = new XElement("map");
						foreach (var v in prefs.values)
						{
							if (v.Value is string)
								map.Add(new XElement("string", new XAttribute("name", v.Key), v.Value));
							else
								map.Add(new XElement(v.Value is int ? "int" : v.Value is float ? "float" : "boolean", new XAttribute("name", v.Key),
									new XAttribute("value", System.Convert.ToString(v.Value, System.Globalization.CultureInfo.InvariantCulture).ToLowerInvariant())));
						}
						new XDocument(map).Save(prefs.path);
					}
					return true;
				}
			}
		}
	}
}

namespace Android.Content
{
	public interface ISharedPreferences : Android.Runtime.IJavaObject
	{
		int GetInt(string key, int defValue);
		float GetFloat(string key, float defValue);
		bool GetBoolean(string key, bool defValue);
		string GetString(string key, string defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
	{
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutFloat(string key, float value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutString(string key, string value);
		void Apply();
		bool Commit();
	}
}
