// The start: plays Android's part for VelroRa and no more. It starts the MainLauncher activity (Activity1)
// as Android does: OnCreate, in which the game runs (MonoGame DesktopGL's Game.Run, until its window is
// closed), then OnPause, OnStop and OnDestroy. The mouse is the touch screen.
using Android.App;
using Microsoft.Xna.Framework.Input.Touch;

namespace VelroRa.Start
{
	static class Program
	{
		static void Main()
		{
			// Android gives the app its own files folder (Personal); .NET finds it as $HOME/Documents only once it exists.
			System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "Documents"));
			ActivityHost.GameViewAdded = game =>
			{
				TouchPanel.EnableMouseTouchPoint = true;
				TouchPanel.EnableMouseGestures = true;
			};
			var activity = new Activity1();
			ActivityHost.Create(activity);
			ActivityHost.Close(activity);
		}
	}
}
