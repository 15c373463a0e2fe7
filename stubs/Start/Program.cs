// The start: plays Android's part for VelroRa and no more. It restores the app's backup (BackupManager), then
// starts the MainLauncher activity (Activity1) as Android does: OnCreate, in which the game runs (MonoGame
// DesktopGL's Game.Run, until its window is closed), then OnPause, OnStop and OnDestroy. The mouse is the touch screen.
using System.Reflection;
using Android.App;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace VelroRa.Start
{
	static class Program
	{
		static void Main()
		{
			// Android gives the app its own files folder (Personal); .NET finds it as $HOME/Documents only once it exists.
			System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "Documents"));
			// Android restores the app's backup when it is installed; the backup agent decides what comes back.
			Android.App.Backup.BackupManager.Restore();
			ActivityHost.GameViewAdded = game =>
			{
				TouchPanel.EnableMouseTouchPoint = true;
				TouchPanel.EnableMouseGestures = true;
				game.Components.Add(new MouseTouch(game));
			};
			var activity = new Activity1();
			ActivityHost.Create(activity);
			ActivityHost.Close(activity);
		}
	}

	// MonoGame DesktopGL makes no touches of the mouse (EnableMouseTouchPoint alone does nothing there): the left
	// button is the finger, handed on to the touch panel each frame as the phone's view hands on its touches.
	class MouseTouch : GameComponent
	{
		static readonly MethodInfo addEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static,
			new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) });
		bool down;

		public MouseTouch(Game game) : base(game)
		{
		}

		public override void Update(GameTime gameTime)
		{
			MouseState mouse = Mouse.GetState();
			bool pressed = mouse.LeftButton == ButtonState.Pressed;
			if (pressed || down)
				addEvent.Invoke(null, new object[] { 1, !pressed ? TouchLocationState.Released : down ? TouchLocationState.Moved : TouchLocationState.Pressed, new Vector2(mouse.X, mouse.Y) });
			down = pressed;
		}
	}
}
