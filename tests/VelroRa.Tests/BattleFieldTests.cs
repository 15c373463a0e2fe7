using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using VelroRa;
using VelroRa.Character.Creature;
using Xunit;

namespace VelroRa.Tests
{
	// The battle field as a player plays it: the title's BattleField button, a field tapped in the TileMenu,
	// a team of two saved creatures chosen in TeamMenu (a slot on its file menu, then a member's button, then start),
	// the battle fought by the units themselves to its result, then back to the title.
	// Its rules: the side with no unit left loses; the team chosen in TeamMenu
	// (written to the game's Preference) is kept for the battle and the next start.
	[Collection("Game")]
	public class BattleFieldTests
	{
		readonly GameHost host;

		public BattleFieldTests(GameHost host)
		{
			this.host = host;
		}

		static string Scene(StageBattleField stage)
		{
			return Screen.Field(stage, "scene").ToString();
		}

		[Fact]
		public void PickAFieldAndATeamOfTwoWatchTheBattleEndAndSeeTheResult()
		{
			GameHost game = host;
			File.WriteAllText(Path.Combine(game.Personal, "savefile1.txt"), game.Do(() => Utils.GetContentFromAsset("an/cat.txt")));	// an earlier save
			game.Do(() =>
			{
				Preference preference = Game1.instance.preference;
				preference.SetFilePageSave(0);	// the file menu opens on the first page
				preference.SetSelectedTeam(0);	// team 1, empty
				preference.SetTeam(0, new[] { -1, -1, -1, -1, -1 });
			});
			StageBattleField stage = Screen.FromTitle<StageBattleField>(game, "BattleFieldButton");

			TileMenu fields = game.Do(() => (TileMenu)Screen.Field(stage, "fieldMenu"));
			game.Tap(game.Do(() => fields.GetItemRect(0).Center.ToVector2()));
			Assert.True(game.RunUntil(() => Scene(stage) == "SELECT_TEAM", 10));
			TeamMenu team = game.Do(() => (TeamMenu)Screen.Field(stage, "teamMenu"));
			FileMenu files = game.Do(() => (FileMenu)Screen.Field(team, "fileMenu"));
			ButtonObject[] members = game.Do(() => (ButtonObject[])Screen.Field(team, "btns"));
			// Waits, without asserting, for the file menu's animCount to run out (at most 60
			// steps) before the slot positions are tapped.
			game.RunUntil(() => (float)Screen.Field(files, "animCount") <= 0, 60);
			for (int n = 0; n < 2; n++)
			{
				game.Tap(Screen.Slot(game, files, n));
				// A member's button is tapped only once slot n is the selected thumbnail,
				// targetPos.X is below 0 and that button is shown.
				Assert.True(game.RunUntil(() => files.GetSelectedThumbNail() == n && ((Vector3)Screen.Field(files, "targetPos")).X < 0 && members[n].isShow(), 150));
				game.Tap(game.Do(() => Screen.Center(members[n])));	// member n of team 1: this creature
			}
			game.Tap(game.Do(() => Screen.Center(Screen.Field(team, "okBtn"))));
			Assert.True(game.RunUntil(() => Scene(stage) == "START", 10));
			var units = game.Do(() => (List<BFCreature>[])Screen.Field(stage, "units"));
			Assert.Equal(2, game.Do(() => units[0].Count));	// (with no team it would be the field's one default unit)
			// A fresh Preference reads the saved values: team 1 (index 0) holds the tapped slots,
			// 0 and 1, in tap order, and -1 marks an empty place.
			var kept = new Preference();
			Assert.Equal(0, kept.GetSelectedTeam());
			Assert.Equal(new[] { 0, 1, -1, -1, -1 }, kept.GetTeam(0));

			Assert.True(game.RunUntil(() => Scene(stage) == "OVER", 30 * 40));
			int winner = game.Do(() => (int)Screen.Field(stage, "winner"));
			Assert.Contains(winner, new[] { 0, 1, StageBattleField.DRAW });	// WIN, LOSE, DRAW
			Assert.True(game.RunUntil(() => Game1.instance.stage is StageTitle, 30 * 6));
		}

		[Fact]
		public void SideWithNoUnitLeftLoses()
		{
			// Judge takes the units left on each side, each side's losses as negative numbers, and
			// whether time is up. It gives 0 (win), 1 (lose), DRAW, or -1 while the battle goes
			// on.
			Assert.Equal(1, StageBattleField.Judge(new[] { 0, 3 }, new[] { 0, 0 }, false));
			Assert.Equal(0, StageBattleField.Judge(new[] { 1, 0 }, new[] { -8000, -1000 }, false));//whatever it lost before
			Assert.Equal(StageBattleField.DRAW, StageBattleField.Judge(new[] { 0, 0 }, new[] { 0, 0 }, false));
			Assert.Equal(-1, StageBattleField.Judge(new[] { 2, 1 }, new[] { -1000, 0 }, false));
			Assert.Equal(1, StageBattleField.Judge(new[] { 2, 1 }, new[] { -2000, -1000 }, true));//time up: fewer losses wins
		}

		[Fact]
		public void ChosenTeamIsKeptInPreference()
		{
			host.Do(() =>
			{
				Preference preference = Game1.instance.preference;
				preference.SetTeam(2, new[] { 0, 3, -1, -1, -1 });
				preference.SetSelectedTeam(2);
				preference.SaveData();

				var next = new Preference();
				Assert.Equal(2, next.GetSelectedTeam());
				Assert.Equal(new[] { 0, 3, -1, -1, -1 }, next.GetTeam(next.GetSelectedTeam()));
			});
		}
	}
}
