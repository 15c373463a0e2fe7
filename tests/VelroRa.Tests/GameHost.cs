using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using Android.App;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace VelroRa.Tests
{
	// The game as the start program joins it: the host stand-in launches Activity1, whose OnCreate makes Game1.
	// The host cuts Game.Run short after its first frame, and the tests step the frames themselves
	// (Game.RunOneFrame). MonoGame and its GL context belong to one thread, so everything that touches the game
	// runs on the game's own thread through Do. The game keeps its files in a scratch HOME.
	public class GameHost : IDisposable
	{
		readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
		readonly Thread thread;
		Activity1 activity;

		public string Personal { get; }

		public GameHost()
		{
			// A fresh directory per run, so no save from an earlier run is seen.
			string home = Path.Combine(Path.GetTempPath(), "velrora-test-" + Guid.NewGuid().ToString("N"));
			Personal = Path.Combine(home, "Documents");
			Directory.CreateDirectory(Personal);
			// Set before the game is launched, so its files land under this HOME.
			Environment.SetEnvironmentVariable("HOME", home);

			// The one thread the game lives on; it runs queued work in order until CompleteAdding.
			thread = new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); });
			thread.Start();
			Do(() =>
			{
				// Exiting once the view is added cuts Run short after its first frame; the tests
				// then step frames themselves.
				ActivityHost.GameViewAdded = game => game.Exit();
				activity = ActivityHost.Launch<Activity1>();
			});
		}

		// Runs the action on the game's thread and waits for it; an exception thrown there is thrown here.
		public void Do(Action action)
		{
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				// The exception is kept rather than thrown on the worker, so the thread lives on
				// and done is always set.
				work.Add(() => { try { action(); } catch (Exception e) { error = e; } done.Set(); });
				done.Wait();
			}
			if (error != null)
				throw new Exception("on the game's thread: " + error.Message, error);
		}

		public T Do<T>(Func<T> func)
		{
			T result = default(T);
			Do(() => { result = func(); });
			return result;
		}

		// Steps the game loop until the condition holds (checked after each frame) or the frames run out.
		public bool RunUntil(Func<bool> condition, int maxFrames = 600)
		{
			// The whole loop is one Do, so the condition runs on the game's thread and must not
			// call Do itself: the worker is busy with this loop and would wait on itself.
			return Do(() =>
			{
				for (int i = 0; i < maxFrames; i++)
				{
					Game1.instance.RunOneFrame();
					if (condition())
						return true;
				}
				return false;
			});
		}

		// A finger on the touch screen: MonoGame's touch panel takes the event as the phone's view hands it on.
		public void Touch(TouchLocationState state, Vector2 position)
		{
			// Touch id 1 each time: one finger.
			Do(() => addTouch.Invoke(null, new object[] { 1, state, position }));
		}

		// A tap: the finger goes down and up within a frame or two, and the frames after it let the game see it.
		public void Tap(Vector2 position)
		{
			Touch(TouchLocationState.Pressed, position);
			// One frame with the finger down so the game sees the press before the release.
			RunUntil(() => false, 1);
			Touch(TouchLocationState.Released, position);
			RunUntil(() => false, 2);
		}

		/// <summary>
		/// MonoGame's AddEvent is not public, so it is reached by reflection, looked up once.
		/// </summary>
		static readonly MethodInfo addTouch = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static,
			new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) });

		// Goes to a stage the way the stages do it (the signal Game1.Update acts on) and waits until it runs.
		public T Enter<T>(EnumGameStateSignal signal) where T : StageBase
		{
			// Stage changes here always start from the title.
			RunUntil(() => Game1.instance.stage is StageTitle);
			Do(() => { Game1.instance.gameStateSignal = signal; });
			Assert.True(RunUntil(() => Game1.instance.stage is T), "stage " + typeof(T).Name + " not reached");
			return (T)Game1.instance.stage;
		}

		public void Dispose()
		{
			Do(() => ActivityHost.Close(activity));
			// CompleteAdding ends the worker's loop once queued work is done; Join waits for it.
			work.CompleteAdding();
			thread.Join();
		}
	}

	// Where a player touches: the game's buttons and menu items (their fields are the game's own)
	static class Screen
	{
		public static object Field(object o, string name)
		{
			// Walks the base types, since GetField does not return private fields declared on a
			// base class.
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
				if (f != null) return f.GetValue(o);
			}
			throw new MissingFieldException(o.GetType().Name, name);
		}

		public static Vector2 Center(object button)
		{
			ButtonObject b = (ButtonObject)button;
			return new Vector2(b.X + b.Width / 2, b.Y + b.Height / 2);
		}

		// back to the title, and a tap on its button: the stage it opens
		public static T FromTitle<T>(GameHost game, string button) where T : StageBase
		{
			game.Do(() => { Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToTitle; });
			game.RunUntil(() => Game1.instance.stage is StageTitle);
			game.RunUntil(() => false, 30);
			game.Tap(game.Do(() => Center(Field(Game1.instance.stage, button))));
			Assert.True(game.RunUntil(() => Game1.instance.stage is T), typeof(T).Name + " not reached");
			return (T)game.Do(() => Game1.instance.stage);
		}

		// slot n of an open file menu, where its camera shows it
		public static Vector2 Slot(GameHost game, FileMenu menu, int n)
		{
			return game.Do(() =>
			{
				Camera cam = (Camera)Field(menu, "cam1");
				Rectangle r = (Rectangle)Field(menu, "vpRect");
				Viewport vp = Game1.instance.GraphicsDevice.Viewport;
				// The viewport is narrowed to the menu's vpRect so the projection matches what its
				// camera draws.
				vp.X = r.X; vp.Y = r.Y; vp.Width = r.Width; vp.Height = r.Height;
				// Three slots per row, 40 apart, rows going down: slot 4 is at (40, -40).
				Vector3 s = vp.Project(new Vector3((n % 3) * 40, (n / 3) * -40, 0), cam.ProjectionMatrix, cam.ViewMatrix, Matrix.Identity);
				return new Vector2(s.X, s.Y);
			});
		}

		// the middle of item n of an open menu, laid out (in DP) as MenuObject lays it out
		public static Vector2 MenuItem(GameHost game, MenuObject menu, int n)
		{
			return game.Do(() =>
			{
				Vector2 p = (Vector2)Field(menu, "menuPosReal"), wh = (Vector2)Field(menu, "itemWH");
				EnumDirection dir = (EnumDirection)Field(menu, "itemDir");
				// Left and Up count items from the far end.
				int k = (dir == EnumDirection.Left || dir == EnumDirection.Up) ? ((System.Collections.IList)Field(menu, "items")).Count - 1 - n : n;
				Vector2 at = p + wh / 2 + ((dir == EnumDirection.Down || dir == EnumDirection.Up) ? new Vector2(0, wh.Y * k) : new Vector2(wh.X * k, 0));
				return new Vector2(Game1.instance.util.DPtoPix(at.X), Game1.instance.util.DPtoPix(at.Y));
			});
		}
	}

	/// <summary>
	/// All test classes in "Game" share one GameHost and run one after another.
	/// </summary>
	[CollectionDefinition("Game")]
	public class GameCollection : ICollectionFixture<GameHost>
	{
	}
}
