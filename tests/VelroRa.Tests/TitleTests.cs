/*
 * Tests of the title screen, driven by taps through the shared GameHost and reading private fields
 * by reflection. Title() waits for the title stage and forces a change to it if it does not
 * appear. The tests check that every title button lies on screen, that the music checkbox sets the
 * volume and persists, that the first start left a readable character in savefile0.txt, and that a
 * user ID of 0 blocks taps.
 */
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using VelroRa;
using Xunit;

namespace VelroRa.Tests
{
	// The title and its Settings, tapped as a player does, and the creature the first start seeds.
	[Collection("Game")]
	public class TitleTests
	{
		readonly GameHost game;

		public TitleTests(GameHost game)
		{
			this.game = game;
		}

		/// <summary>
		/// Reads a private instance field by name; a wrong name makes GetField return null, and the
		/// call then throws.
		/// </summary>
		static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		StageTitle Title()
		{
			// If the title does not appear within 60 runs, a ChangeToTitle signal is sent before
			// waiting again.
			if (!game.RunUntil(() => Game1.instance.stage is StageTitle, 60))
				game.Do(() => { Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToTitle; });
			Assert.True(game.RunUntil(() => Game1.instance.stage is StageTitle), "title not reached");
			return game.Do(() => (StageTitle)Game1.instance.stage);
		}

		// The user the sign-in left (Activity1's user data; under StandaloneMode.Limit user 1 at once).
		static void SignIn(int userID)
		{
			var activity = (Activity1)Microsoft.Xna.Framework.Game.Activity;
			Game1.UserData user = activity.userData;
			user.userID = userID;
			// Writes the changed user data back into Activity1's private udat field.
			typeof(Activity1).GetField("udat", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(activity, user);
		}

		[Fact]
		public void SettingsTappedOnTheTitleKeepsTheChangedSettingAndClosesBackToTheTitle()
		{
			StageTitle title = Title();
			// every button the title shows lies on the phone's screen
			game.Do(() =>
			{
				Rectangle screen = Game1.instance.GraphicsDevice.Viewport.Bounds;
				foreach (FieldInfo f in typeof(StageTitle).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
				{
					// Only fields that hold a ButtonObject are checked.
					if (f.GetValue(title) is ButtonObject b)
						Assert.True(screen.Contains(new Rectangle((int)b.X, (int)b.Y, (int)b.Width, (int)b.Height)), f.Name + " off the screen");
				}
			});
			game.Tap(game.Do(() => Screen.Center(Field<ButtonObject>(title, "SettingButton"))));
			Assert.True(game.RunUntil(() => Game1.instance.stage is StageSetting), "settings not opened");

			var setting = game.Do(() => Game1.instance.stage);
			CheckBoxObject music = game.Do(() => Field<CheckBoxObject>(setting, "cbMusic"));
			bool before = game.Do(() => music.Checked);
			game.Tap(game.Do(() => new Vector2((music.X + music.Right) / 2, (music.Y + music.Bottom) / 2)));
			Assert.Equal(!before, game.Do(() => music.Checked));
			// Music off sets the volume to 0 and music on sets it to 1.
			Assert.Equal(before ? 0f : 1f, game.Do(() => MediaPlayer.Volume));

			game.Tap(game.Do(() => Screen.Center(Field<ButtonObject>(setting, "btnClose"))));
			Assert.True(game.RunUntil(() => Game1.instance.stage is StageTitle), "title not reached");
			// A fresh Preference reads the saved setting back, as it would be read at the next
			// start.
			Assert.Equal(!before, game.Do(() => new Preference().GetConfigMusic()));//read back as at the next start
		}

		[Fact]
		public void FirstStartSeedsSlotZeroWithTheBearFromTheAssets()
		{
			string path = Path.Combine(game.Personal, "savefile0.txt");
			Assert.True(File.Exists(path));
			Assert.True(game.Do(() => Utils.CheckLoadData(File.ReadAllText(path), out VoxelCharacterData bear)));
		}

		[Fact]
		public void TitleTakesNoTapUntilTheUserIsSignedIn()
		{
			StageTitle title = Title();
			Vector2 settings = game.Do(() => Screen.Center(Field<ButtonObject>(title, "SettingButton")));
			game.Do(() => SignIn(0));
			try
			{
				game.Tap(settings);
				// A false result means the stage stayed on this title for all 30 runs.
				Assert.False(game.RunUntil(() => Game1.instance.stage != title, 30));
			}
			finally
			{
				// Restores user 1 even if the test fails, so later tests in the collection start
				// signed in.
				game.Do(() => SignIn(1));
			}
		}
	}
}
