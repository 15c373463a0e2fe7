using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using VelroRa;
using Xunit;

namespace VelroRa.Tests
{
	// The Rogue job as a player plays it: the title's Rogue button, the rogue title's start button, a flick
	// and steps over the first floor down its stairs, the pack opened and closed, the play menu's Save
	// (Personal/rogue_save.txt), then start again: the saved game goes on at its floor with its pack.
	[Collection("Game")]
	public class RogueJobTests
	{
		readonly GameHost game;

		public RogueJobTests(GameHost game)
		{
			this.game = game;
		}

		static string State(StageRogue stage)
		{
			return Screen.Field(stage, "state").ToString();
		}

		[Fact]
		public void GoDownTheStairsSaveAndResume()
		{
			StageRogue stage = Screen.FromTitle<StageRogue>(game, "RogueButton");
			string save = Path.Combine(game.Personal, "rogue_save.txt");
			// With no save, the start button begins a new game.
			File.Delete(save);

			game.Tap(game.Do(() => Screen.Center(Screen.Field(stage, "btnStart"))));
			Assert.True(game.RunUntil(() => State(stage) == "PLAY", 60));
			RgFighter rogue = (RgFighter)game.Do(() => Screen.Field(stage, "rogue"));
			// A new game starts on floor 0 at row 24, column 27.
			Assert.Equal((0, 24, 27), game.Do(() => (rogue.cur_level, rogue.Row, rogue.Col)));

			// flick to the right: the hero faces the stairs of the first floor (24,33); each tap is a step
			Vector2 floor = game.Do(() => new Vector2(Game1.instance.util.screenWidthPX / 2, Game1.instance.util.screenHeightPX / 2));
			game.Touch(TouchLocationState.Pressed, floor);
			game.RunUntil(() => false, 1);
			// A 150 px drag to the right turns the hero to face dir 2.
			game.Touch(TouchLocationState.Moved, floor + new Vector2(150, 0));
			game.RunUntil(() => false, 1);
			game.Touch(TouchLocationState.Released, floor + new Vector2(150, 0));
			game.RunUntil(() => false, 2);
			Assert.Equal(2, game.Do(() => rogue.dir));
			// a hasted hero's step takes one turn off the haste, so the monsters skip every other turn
			game.Do(() => rogue.udat.haste_self = 13);
			game.Tap(floor);
			game.RunUntil(() => State(stage) == "PLAY", 120);
			// One step moves the hero to column 28 and takes haste from 13 to 12.
			Assert.Equal((28, 12), game.Do(() => (rogue.Col, rogue.udat.haste_self)));
			// At most twelve more steps; the loop stops as soon as the floor changes.
			for (int i = 0; i < 12 && game.Do(() => rogue.cur_level) == 0; i++)
			{
				game.Tap(floor);
				// Stop waiting either when play resumes or when the level changes mid-turn.
				game.RunUntil(() => State(stage) == "PLAY" || rogue.cur_level > 0, 120);
			}
			Assert.Equal(1, game.Do(() => rogue.cur_level));
			game.RunUntil(() => State(stage) == "PLAY", 120);
			// The pack as it is on floor 1, for comparison after resuming.
			RgObjPack[] pack = game.Do(() => ((RgPack)Screen.Field(stage, "pack")).GetSavePack());

			// the pack opens with its button and closes with its own
			game.Tap(game.Do(() => Screen.Center(Screen.Field(stage, "btnPack"))));
			Assert.True(game.RunUntil(() => State(stage) == "PACK", 10));
			game.Tap(game.Do(() => Screen.Center(Screen.Field(Screen.Field(stage, "pack"), "btnClose"))));
			Assert.True(game.RunUntil(() => State(stage) == "PLAY", 10));

			// the play menu: its button, then Save
			MenuObject menu = game.Do(() => (MenuObject)Screen.Field(stage, "mainMenu"));
			game.Tap(Screen.MenuItem(game, menu, 0));
			game.Tap(Screen.MenuItem(game, game.Do(() => menu.GetSubMenu(MenuObject.EnumMenuItems.ButtonMenu)), 0));
			// Save returns to the rogue title and writes rogue_save.txt.
			Assert.True(game.RunUntil(() => State(stage) == "TITLE", 10));
			Assert.True(File.Exists(save));

			// start again: the saved game goes on at its floor
			game.Tap(game.Do(() => Screen.Center(Screen.Field(stage, "btnStart"))));
			Assert.True(game.RunUntil(() => State(stage) == "PLAY", 60));
			Assert.Equal(1, game.Do(() => ((RgFighter)Screen.Field(stage, "rogue")).cur_level));
			Assert.Equal(pack, game.Do(() => ((RgPack)Screen.Field(stage, "pack")).GetSavePack()));
			// Resuming deletes the save.
			Assert.False(File.Exists(save));
		}

		// Customise: the customise button, the kestrel's page (the table's second monster), its INVISIBLE and STATIONARY
		// check boxes ticked, the menu's Exit; after a new start (the monster table afresh) the customise button reads
		// them back from Personal/rogue_customize.txt and the page shows them ticked.
		[Fact]
		public void TickedMonsterFlagsAreSavedAndShownAgain()
		{
			StageRogue stage = Screen.FromTitle<StageRogue>(game, "RogueButton");
			string file = Path.Combine(game.Personal, "rogue_customize.txt");
			File.Delete(file);
			// Resetting the monster table makes the expected flags start from the defaults.
			game.Do(() => RgUnit.MonstersInit());
			// The expected flags are the defaults with the two ticked flags added.
			int ticked = game.Do(() => RgUnit.mon_tab[1].flags) | RgUnit.INVISIBLE | RgUnit.STATIONARY;
			Func<CheckBoxObject[]> kestrel = () =>
			{
				game.Tap(game.Do(() => Screen.Center(Screen.Field(stage, "btnCustomize"))));
				Assert.True(game.RunUntil(() => State(stage) == "CUSTOM_MENU", 10));
				game.Tap(game.Do(() =>
				{
					Rectangle table = (Rectangle)typeof(StageRogue).GetMethod("getCharacterTableRect", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(stage, new object[] { 4, 7 });
					float cell = Game1.instance.util.iconPX + Game1.instance.util.marginPX;
					// A cell is one icon plus one margin wide, so 1.5 cells in and half a cell
					// down is the middle of the second cell in the first row.
					return new Vector2(table.X + cell * 1.5f, table.Y + cell / 2);
				}));
				Assert.True(game.RunUntil(() => State(stage) == "CUSTOM_CHAR", 10));
				return game.Do(() => (CheckBoxObject[])Screen.Field(stage, "checkbox"));
			};
			CheckBoxObject[] boxes = kestrel();
			foreach (int i in new[] { 0, 16 })
				game.Tap(game.Do(() => new Vector2(boxes[i].X + Game1.instance.util.iconPX / 2, boxes[i].Y + Game1.instance.util.iconPX / 2)));
			MenuObject menu = game.Do(() => (MenuObject)Screen.Field(stage, "customizeMenu"));
			MenuObject sub = game.Do(() => menu.GetSubMenu(MenuObject.EnumMenuItems.ButtonMenu));
			game.Tap(Screen.MenuItem(game, menu, 0));
			game.Tap(Screen.MenuItem(game, sub, game.Do(() => ((IList)Screen.Field(sub, "items")).Count) - 1));	// Exit
			Assert.True(game.RunUntil(() => State(stage) == "CUSTOM_MENU", 10));
			// Exit writes the flags, and loading the file reads them back.
			Assert.Equal(ticked, game.Do(() => RgCustomizeData.Load().mon_tab[1].flags));

			game.Tap(game.Do(() => Screen.Center(Screen.Field(stage, "btnClose"))));
			Assert.True(game.RunUntil(() => State(stage) == "TITLE", 10));
			// Resetting the table again makes the ticks shown next come from the file, not from
			// memory.
			game.Do(() => RgUnit.MonstersInit());
			boxes = kestrel();
			Assert.True(game.Do(() => boxes[0].Checked && boxes[16].Checked));
			Assert.Equal(ticked, game.Do(() => RgUnit.mon_tab[1].flags));
			File.Delete(file);
		}
	}
}
