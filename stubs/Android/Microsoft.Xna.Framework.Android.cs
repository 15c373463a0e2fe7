// Stand-in for the Android-only part of MonoGame (MonoGame.Framework.Android): AndroidGameActivity,
// AndroidGameWindow and Game.Activity. The game itself runs on MonoGame DesktopGL, in its own SDL window.
using Android.OS;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework
{
	public class AndroidGameActivity : Android.App.Activity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			Game.Activity = this;
			base.OnCreate(savedInstanceState);
		}
	}

	public abstract class AndroidGameWindow : GameWindow
	{
	}
}

// Game.Activity (a static property of MonoGame's Game on Android). Declared in the global namespace so
// that `Microsoft.Xna.Framework.Game.Activity` also compiles in files that do not import Microsoft.Xna.Framework.
public static class AndroidGameActivityExtensions
{
	static AndroidGameActivity activity;

	extension(Game)
	{
		public static AndroidGameActivity Activity
		{
			get { return activity; }
			set { activity = value; }
		}
	}
}
