using System;
using System.Collections;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using VelroRa;
using VelroRa.Character.Creature.Frog;
using Xunit;

namespace VelroRa.Tests
{
	// Frog and Runner as a player plays them from the title: the title's button, the creature picked
	// in the file menu (the seed savefile0.txt), a finger held left or right to steer; then the rules the rounds
	// rest on: a frog scores once, the runner's goal.
	[Collection("Game")]
	public class GameTests
	{
		/// <summary>
		/// Every read and write of game state below goes through game.Do, and the frames are
		/// advanced with RunUntil.
		/// </summary>
		readonly GameHost game;

		public GameTests(GameHost game)
		{
			this.game = game;
		}

		static string Scene(StageBase stage)
		{
			return Screen.Field(stage, "scene").ToString();
		}

		// The file menu: a tap on savefile0's thumbnail (the first on its floor), then on its Load button.
		void LoadFirstFile(StageBase stage)
		{
			Func<FileMenu> menu = () => (FileMenu)Screen.Field(stage, "fileMenu");
			// Wait until the menu exists, has a thumbnail and its opening animation (animCount)
			// has run down, so the tap lands where the thumbnail is drawn.
			Assert.True(game.RunUntil(() => menu() != null && ((IList)Screen.Field(menu(), "thList")).Count > 0 && (float)Screen.Field(menu(), "animCount") <= 0, 300), "no thumbnail");
			game.Tap(game.Do(() =>
			{
				Rectangle r = (Rectangle)Screen.Field(menu(), "vpRect");
				Camera cam = (Camera)Screen.Field(menu(), "cam1");
				// Projecting the world origin through the menu's own camera and viewport (vpRect)
				// gives the screen pixel of the thumbnail standing there.
				Vector3 p = new Viewport(r).Project(Vector3.Zero, cam.ProjectionMatrix, cam.ViewMatrix, Matrix.Identity);
				return new Vector2(p.X, p.Y);
			}));
			Assert.True(game.RunUntil(() => menu().GetSelectedThumbNail() == 0, 120), "savefile0 not selected");
			game.Tap(game.Do(() =>
			{
				MenuObject load = (MenuObject)Screen.Field(menu(), "saveLoadBtn");
				// itemWH is in dp; DPtoPix(1) scales it to pixels, and half of it added to the
				// top-left corner is the button's centre.
				Vector2 wh = Game1.instance.util.DPtoPix(1) * (Vector2)Screen.Field(load, "itemWH");
				return new Vector2(load.X_PX, load.Y_PX) + wh / 2;
			}));
		}

		// Holds a finger at the left (-1) or right (+1) edge as steer() says (0: no finger) until done() holds.
		bool Steer(Func<int> steer, Func<bool> done, int maxFrames)
		{
			float w = game.Do(() => Game1.instance.util.screenWidthPX), h = game.Do(() => Game1.instance.util.screenHeightPX);
			bool down = false;
			// Each pass runs two frames, so maxFrames counts frames, not passes.
			for (int i = 0; i < maxFrames; i += 2)
			{
				int s = game.Do(steer);
				// s < 0 puts the finger on pixel 1 at the left edge; otherwise it goes on the last
				// pixel at the right. When s is 0, the point is only used to release.
				Vector2 at = new Vector2(s < 0 ? 1 : w - 1, h / 2);
				// The first frame with a finger sends Pressed and later ones Moved, so the game
				// sees one held touch and not a string of taps.
				if (s != 0) game.Touch(down ? TouchLocationState.Moved : TouchLocationState.Pressed, at);
				else if (down) game.Touch(TouchLocationState.Released, at);
				down = s != 0;
				if (game.RunUntil(done, 2))
					break;
			}
			// A finger still down at the end is lifted, and one more frame runs so the game sees
			// the release before the next test.
			if (down) game.Touch(TouchLocationState.Released, new Vector2(w - 1, h / 2));
			game.RunUntil(() => false, 1);
			return game.Do(done);
		}

		// how far the target lies off the creature's heading (radians)
		static float Angle(CreatureBase pc, Vector3 target)
		{
			Vector3 d = target - pc.GetPosition();
			Matrix r = (Matrix)Screen.Field(pc, "rotation");
			// This is Atan2 of the cross and dot products of the heading (M12, -M22) and the
			// offset, folded to 0..π. A target dead ahead gives 0 and one behind gives π.
			return (float)Math.Abs(Math.Atan2(r.M12 * d.Y + r.M22 * d.X, r.M12 * d.X - r.M22 * d.Y));
		}

		// the side of the creature's heading (forward = rotation M12, -M22, as it walks) the target lies on
		static int Side(CreatureBase pc, Vector3 target)
		{
			Vector3 d = target - pc.GetPosition();
			Matrix r = (Matrix)Screen.Field(pc, "rotation");
			// A positive cross product of the heading and the offset steers with the left finger
			// (-1); zero or negative steers right.
			return r.M12 * d.Y + r.M22 * d.X > 0 ? -1 : 1;
		}

		[Fact]
		public void FrogCatchFrogsAndKeepTheHighScore()
		{
			StageFrog stage = Screen.FromTitle<StageFrog>(game, "FroggerButton");
			LoadFirstFile(stage);
			Assert.True(game.RunUntil(() => Scene(stage) == "GAME", 300), "the round did not start");
			int record = game.Do(() => Game1.instance.preference.GetHighScore(Preference.GameName.FrogGame));

			// turn towards the frog nearest to reach (its distance, and the turn to face it) until the record is beaten
			Func<int> toFrog = () =>
			{
				CreatureBase pc = (CreatureBase)Screen.Field(stage, "pc");
				Frog target = null;
				float best = float.MaxValue;
				foreach (Frog f in (Frog[])Screen.Field(stage, "frog"))
				{
					// Each radian of turn counts as 60 units of distance, so a frog a quarter turn
					// off (1.571 rad) costs about 94 more than one dead ahead.
					float cost = (f.GetPosition() - pc.GetPosition()).Length() + 60 * Angle(pc, f.GetPosition());
					// Every frog is costed, but only active ones with Hp left can be picked.
					if (f.Active && f.Hp > 0 && cost < best) { target = f; best = cost; }
				}
				// Within 0.1 rad of the target, or with no frog left, no finger is held and the
				// creature walks straight on.
				return target == null || Angle(pc, target.GetPosition()) < 0.1f ? 0 : Side(pc, target.GetPosition());
			};
			// Beating the record read at the start makes the end-of-round check compare against a
			// new high score.
			Assert.True(Steer(toFrog, () => (int)Screen.Field(stage, "score") > record, 600), "no frog caught");

			// then away from the middle, where it started, off the pond: its fall ends the round (or the tanks' shots do)
			Func<int> away = () =>
			{
				CreatureBase pc = (CreatureBase)Screen.Field(stage, "pc");
				// Doubling the position gives a point on the line from the middle through the
				// creature, further out, so heading there leads away from the middle.
				return Angle(pc, pc.GetPosition() * 2) < 0.2f ? 0 : Side(pc, pc.GetPosition() * 2);
			};
			Assert.True(Steer(away, () => Scene(stage) == "OVER", 600), "the round did not end");
			int score = game.Do(() => (int)Screen.Field(stage, "score"));
			Assert.Equal(score, game.Do(() => Game1.instance.preference.GetHighScore(Preference.GameName.FrogGame)));
			// A new Preference reads the stored record, not the one in memory, so this checks that
			// the score was written.
			Assert.Equal(score, game.Do(() => new Preference().GetHighScore(Preference.GameName.FrogGame)));
			Assert.True(game.RunUntil(() => Game1.instance.stage is StageTitle, 300));
		}

		// The runner's stage select (IconMenu): stage 1's icon, then the file menu; the round starts.
		StageRun StartStage1()
		{
			StageRun stage = Screen.FromTitle<StageRun>(game, "RunnerButton");
			Assert.True(game.RunUntil(() => Scene(stage) == "SELECT_STAGE" && (float)Screen.Field(stage, "fade") <= 0, 60));
			game.Tap(game.Do(() =>
			{
				var icon = (VelroRa.Menu.ActionIcon)((IList)Screen.Field(Screen.Field(stage, "stageMenu"), "iconList"))[0];
				return new Vector2(icon.X + icon.Width / 2, icon.Y + icon.RealHeight / 2);
			}));
			Assert.True(game.RunUntil(() => Scene(stage) == "SELECT", 60), "stage 1 not picked");
			LoadFirstFile(stage);
			Assert.True(game.RunUntil(() => Scene(stage) == "GAME", 300), "the run did not start");
			return stage;
		}

		[Fact]
		public void RunnerStage1FailedKeepsNothing()
		{
			StageRun stage = StartStage1();
			int cleared = game.Do(() => (int)Screen.Field(stage, "clearStage"));

			// a finger right of the runner moves it a lane over; then it takes a fatal hit (as a crash or a shot deals
			// it), and the run is over short of the goal
			float w = game.Do(() => Game1.instance.util.screenWidthPX);
			// The finger is held on the right edge for 15 frames, then lifted.
			game.Touch(TouchLocationState.Pressed, new Vector2(w - 1, 300));
			game.RunUntil(() => false, 15);
			game.Touch(TouchLocationState.Released, new Vector2(w - 1, 300));
			Assert.True(game.Do(() => ((CreatureBase)Screen.Field(stage, "pc")).GetPosition().X) > 10);
			// Damage equal to the current Hp brings it to zero.
			game.Do(() => { CreatureBase pc = (CreatureBase)Screen.Field(stage, "pc"); pc.Notify(CreatureBase.SIGNAL.DEAL_DAMAGE, pc.Hp); });
			Assert.True(game.RunUntil(() => Scene(stage) == "OVER", 60), "the run did not end");
			Assert.True(game.Do(() => ((CreatureBase)Screen.Field(stage, "pc")).Hp) <= 0);
			Assert.True(game.Do(() => (float)Screen.Field(stage, "distance")) > 0);	// FAILED
			// A failed run leaves the stored stage record where it was before the run.
			Assert.Equal(cleared, game.Do(() => new Preference().GetHighScore(Preference.GameName.RunGame)));
			Assert.True(game.RunUntil(() => Scene(stage) == "SELECT_STAGE", 300), "not back at the stage select");
		}

		[Fact]
		public void FrogScoresOnceAndTheRecordFollowsTheScore()
		{
			game.Do(() => { Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToTitle; });
			// The signal goes from the title straight into the frog stage, with no file menu, so
			// the round is driven only by the calls below.
			StageFrog stage = game.Enter<StageFrog>(EnumGameStateSignal.ChangeToStageFrog);
			game.Do(() =>
			{
				int record = Game1.instance.preference.GetHighScore(Preference.GameName.FrogGame);
				Frog[] frog = (Frog[])Screen.Field(stage, "frog");
				frog[0].Notify(CreatureBase.SIGNAL.DEAL_DAMAGE, 1);	// the gold frog
				frog[0].Notify(CreatureBase.SIGNAL.DEAL_DAMAGE, 1);	// already caught
				frog[1].Notify(CreatureBase.SIGNAL.DEAL_DAMAGE, 1);
				// The gold frog is worth 500 and the other 100; the second hit on the caught frog
				// adds nothing.
				Assert.Equal(500 + 100, (int)Screen.Field(stage, "score"));
				Assert.False(frog[0].Active);
				// The record follows the score at once, without waiting for the round to end.
				Assert.Equal(Math.Max(record, 600), Game1.instance.preference.GetHighScore(Preference.GameName.FrogGame));
			});
		}

		[Fact]
		public void FrogRecordOfARoundThatRunsOutOfTimeIsSaved()
		{
			StageFrog stage = Screen.FromTitle<StageFrog>(game, "FroggerButton");
			LoadFirstFile(stage);
			Assert.True(game.RunUntil(() => Scene(stage) == "GAME", 300), "the round did not start");
			int record = game.Do(() => Game1.instance.preference.GetHighScore(Preference.GameName.FrogGame));
			game.Do(() =>
			{
				stage.Notify(StageBase.SIGNAL.ADD_SCORE, record + 100);	// a new record, as caught frogs add it
				// timer is private, so it is set by reflection.
				typeof(StageFrog).GetField("timer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(stage, 0f);	// the time limit is reached
			});
			// Running out of time ends the round within two frames.
			Assert.True(game.RunUntil(() => Scene(stage) == "OVER", 2));
			Assert.True(game.Do(() => new Preference().GetHighScore(Preference.GameName.FrogGame)) >= record + 100);	// as the next start reads it
		}

		[Fact]
		public void RunnerGoalClearsTheStageAndOpensTheNext()
		{
			StageRun stage = StartStage1();
			int cleared = game.Do(() => (int)Screen.Field(stage, "clearStage"));
			Assert.Equal(0, cleared);
			// near the end of the course: the rows laid from here on are the goal
			game.Do(() => typeof(StageRunBase).GetField("distance", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(stage, 75f));
			// the course is random and walls in the runner's lane crush it; it is kept whole so that only the goal ends the run
			CreatureBase pc = game.Do(() => (CreatureBase)Screen.Field(stage, "pc"));
			// Hp is refilled every frame for up to 450 frames, so no hit can end the run before
			// the goal.
			Assert.True(game.RunUntil(() => { pc.Hp = pc.Maxhp; return Scene(stage) == "OVER"; }, 450), "the goal was not reached");
			Assert.True(game.Do(() => (bool)Screen.Field(stage, "goal")));
			Assert.Equal(0f, game.Do(() => (float)Screen.Field(stage, "distance")));	// CLEAR
			// The stored runner record is the number of stages cleared: 1 after stage one.
			Assert.Equal(1, game.Do(() => new Preference().GetHighScore(Preference.GameName.RunGame)));
			Assert.True(game.RunUntil(() => Scene(stage) == "SELECT_STAGE", 300), "not back at the stage select");
			// Clearing stage one enables the second icon, stage 2.
			Assert.True(game.Do(() => ((VelroRa.Menu.ActionIcon)((IList)Screen.Field(Screen.Field(stage, "stageMenu"), "iconList"))[1]).Enable));
		}
	}
}
