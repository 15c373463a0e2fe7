using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using VelroRa;
using VelroRa.Character.Creature;
using VelroRa.Menu;
using Xunit;

namespace VelroRa.Tests
{
	// The Garden, its map editor and screen recording as a player uses them, from the title's
	// Garden button: taps on the stage menu, the file menu, the icon panes and the floor; then the rules they
	// rest on (a creature from the same file follows the first, at most 15, Clear; the level pen's holes and
	// limits; leaving the editor with unsaved edits; a stage change ends a recording).
	[Collection("Game")]
	public class GardenTests
	{
		readonly GameHost game;

		public GardenTests(GameHost game)
		{
			this.game = game;
		}

		T Get<T>(object o, string name)
		{
			return game.Do(() => (T)Screen.Field(o, name));
		}

		void TapIcon(object pane, int n)
		{
			game.Tap(game.Do(() => Screen.Center(((List<ActionIcon>)Screen.Field(pane, "iconList"))[n])));
		}

		// the stage menu's button, then item n of its sub menu
		void Choose(MenuObject root, int n)
		{
			game.Tap(Screen.MenuItem(game, root, 0));
			game.Tap(Screen.MenuItem(game, game.Do(() => root.GetSubMenu(MenuObject.EnumMenuItems.ButtonMenu)), n));
		}

		// The stage menu keeps the finger it was chosen with until it sees one lift (MenuObject.controlTouch):
		// the first tap after a choice goes to it.
		void Lift()
		{
			game.Tap(new Vector2(10, 300));
		}

		StageGarden EnterGarden()
		{
			game.RunUntil(() => Game1.instance.stage != null, 1);
			if (!game.Do(() => Game1.instance.stage is StageTitle))
				game.Do(() => { Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToTitle; });
			game.RunUntil(() => Game1.instance.stage is StageTitle);
			game.Tap(game.Do(() => Screen.Center((ButtonObject)Screen.Field(Game1.instance.stage, "GardenButton"))));
			Assert.True(game.RunUntil(() => Game1.instance.stage is StageGarden && !(bool)Screen.Field(Game1.instance.stage, "loading")));
			return (StageGarden)game.Do(() => Game1.instance.stage);
		}

		StageGardenEdit EnterEditor()
		{
			Choose(Get<MenuObject>(EnterGarden(), "mainMenu"), 3);	// Edit
			Assert.True(game.RunUntil(() => Game1.instance.stage is StageGardenEdit));
			return (StageGardenEdit)game.Do(() => Game1.instance.stage);
		}

		// the middle of the top of map cell c, where the game's camera shows it
		Vector2 Cell(FloorMapData map, int c)
		{
			return game.Do(() =>
			{
				Camera cam = Game1.instance.camera;
				Vector3 pos = new Vector3((c % map.floorWidth - map.floorOffsetWidth) * 20, (c / map.floorWidth - map.floorOffsetHeight) * 20, map.levelData[c] * 4);
				Vector3 s = Game1.instance.GraphicsDevice.Viewport.Project(pos, cam.ProjectionMatrix, cam.ViewMatrix, Matrix.Identity);
				return new Vector2(s.X, s.Y);
			});
		}

		// Load from the stage menu: tap the slot in the file menu, then its Load button
		void Load(StageGarden stage, int slot)
		{
			Choose(Get<MenuObject>(stage, "mainMenu"), 0);
			FileMenu menu = Get<FileMenu>(stage, "fileMenu");
			game.RunUntil(() => (float)Screen.Field(menu, "animCount") <= 0, 60);
			game.Tap(Screen.Slot(game, menu, slot));
			Assert.True(game.RunUntil(() => menu.GetSelectedThumbNail() == slot, 60));
			game.Tap(Screen.MenuItem(game, Get<MenuObject>(menu, "saveLoadBtn"), 0));
			Assert.True(game.RunUntil(() => Screen.Field(stage, "fileMenu") == null, 60));
		}

		static string SaveFile(GameHost game, int n)
		{
			return Path.Combine(game.Personal, "savefile" + n + ".txt");
		}

		[Fact]
		public void LoadTwoCreaturesPauseOneCycleSaveAndFindThemAgain()
		{
			string data = Path.Combine(game.Personal, "gardendata.txt");
			File.Delete(data);
			File.WriteAllText(SaveFile(game, 1), game.Do(() => Utils.GetContentFromAsset("an/cat.txt")));	// an earlier save
			game.Do(() => Game1.instance.preference.SetFilePageSave(0));	// the file menu opens on the first page
			StageGarden stage = EnterGarden();
			Load(stage, 0);
			Load(stage, 1);
			var units = Get<List<CreatureBase>>(stage, "units");
			Assert.Equal(new[] { SaveFile(game, 0), SaveFile(game, 1) }, game.Do(() => units.Select(u => u.Name).ToArray()));

			object icons = Get<object>(stage, "icons");
			Lift();
			TapIcon(icons, 0);	// target: the first
			Assert.Same(game.Do(() => units[0]), Get<CreatureBase>(stage, "focus"));
			Assert.True(game.Do(() => units[0].Stay));	// creatures come in standing
			TapIcon(icons, 1);	// play: it walks, and the garden's wall keeps it on the floor
			Vector3 start = game.Do(() => units[0].GetPosition());
			Assert.False(game.RunUntil(() => { Vector3 p = units[0].GetPosition(); return !stage.Contain(p.X, p.Y); }, 600));
			Assert.NotEqual(start, game.Do(() => units[0].GetPosition()));
			TapIcon(icons, 0);	// target: the second, which stays paused
			Assert.Same(game.Do(() => units[1]), Get<CreatureBase>(stage, "focus"));
			Assert.Equal(new[] { false, true }, game.Do(() => units.Select(u => u.Stay).ToArray()));

			Choose(Get<MenuObject>(stage, "mainMenu"), 1);	// Save
			var saved = JsonClass.FromJson<GardenSaveData>(System.Text.Encoding.ASCII.GetBytes(File.ReadAllText(data)));	// as the Garden reads it
			Assert.Equal(new[] { 0, 1 }, saved.fileno);
			Assert.Equal(new[] { false, true }, saved.stays);
			// the server upload that follows the save (no Limit check) stops at "no network": no thread, no call
			HttpPost post = Get<HttpPost>(stage, "httpPost");
			Assert.Equal(HttpPost.PostStatus.Error, game.Do(() => post.GetStatus()));
			Assert.Null(Get<object>(post, "httpThread"));

			Choose(Get<MenuObject>(stage, "mainMenu"), 4);	// Exit
			Assert.True(game.RunUntil(() => Game1.instance.stage is StageTitle));
			stage = EnterGarden();
			units = Get<List<CreatureBase>>(stage, "units");
			Assert.Equal(new[] { SaveFile(game, 0), SaveFile(game, 1) }, game.Do(() => units.Select(u => u.Name).ToArray()));
			Assert.Equal(new[] { false, true }, game.Do(() => units.Select(u => u.Stay).ToArray()));

			// the second creature's file is gone: the garden comes back with the first, and saves its number and place alone
			File.Delete(SaveFile(game, 1));
			Choose(Get<MenuObject>(stage, "mainMenu"), 4);	// Exit
			Assert.True(game.RunUntil(() => Game1.instance.stage is StageTitle));
			stage = EnterGarden();
			Choose(Get<MenuObject>(stage, "mainMenu"), 1);	// Save
			saved = JsonClass.FromJson<GardenSaveData>(System.Text.Encoding.ASCII.GetBytes(File.ReadAllText(data)));
			Assert.Equal(new[] { 0 }, saved.fileno);
			Assert.Single(saved.positions);
		}

		[Fact]
		public void PaintPlaceRaiseSaveAndSeeItInTheGarden()
		{
			File.Delete(Path.Combine(game.Personal, "garden.map"));
			StageGardenEdit stage = EnterEditor();
			var map = Get<FloorMapData>(stage, "mapData");
			object tabs = Get<object>(stage, "functions");
			var pens = Get<IList>(tabs, "menuList");
			int sand = 14 * 32 + 15, tree = 16 * 32 + 17, hill = 17 * 32 + 14;

			TapIcon(tabs, 0);	// surface pen
			TapIcon(pens[0], (int)StageBase.SURFACE.Sand - 2);
			game.Tap(Cell(map, sand));
			TapIcon(tabs, 1);	// object pen
			TapIcon(pens[1], (int)MapObjectBase.TYPE.TREE);
			game.Tap(Cell(map, tree));
			TapIcon(tabs, 2);	// level pen
			TapIcon(pens[2], 1);	// up
			game.Tap(Cell(map, hill));
			Assert.Equal((byte)StageBase.SURFACE.Sand, game.Do(() => map.surfaceData[sand]));
			Assert.Equal((byte)MapObjectBase.TYPE.TREE, game.Do(() => map.objectData[tree]));
			Assert.Equal(1, game.Do(() => map.levelData[hill]));

			MenuObject menu = Get<MenuObject>(stage, "stageMenu");
			Choose(menu, 1);	// Save
			Choose(menu, 3);	// Exit
			Assert.True(game.RunUntil(() => Game1.instance.stage is StageGarden));
			var garden = (StageGarden)game.Do(() => Game1.instance.stage);
			var seen = JsonClass.FromJson<FloorMapData>(JsonClass.UnzipData(Get<byte[]>(garden, "mapData")));
			Assert.Equal((byte)StageBase.SURFACE.Sand, seen.surfaceData[sand]);
			Assert.Equal(1, Get<int>(garden, "mapObjectNum"));
			Assert.Equal(new Vector3(20, 0, 0), game.Do(() => ((MapObjectBase[])Screen.Field(garden, "mapObjectList"))[0].GetPosition()));
			Assert.Equal(4.01f, game.Do(() => garden.GetFloorHeight(new Vector3(-40, 20, 50))));
			Assert.Equal(0f, game.Do(() => garden.GetFloorHeight(new Vector3(-20, 20, 50))));
		}

		[Fact]
		public void RecordAndStopLeavesAMovie()
		{
			string movies = Path.Combine(game.Personal, "Movies", "VelroRa");
			if (Directory.Exists(movies)) Directory.Delete(movies, true);
			StageGarden stage = EnterGarden();
			object icons = Get<object>(stage, "icons");

			TapIcon(icons, 2);	// rec
			Assert.True(game.Do(() => Game1.instance.IsRecording()));
			game.RunUntil(() => false, 30);
			Assert.True(game.Do(() => Game1.instance.RecordingTime()) > 0.9f);
			TapIcon(icons, 2);	// stop
			Assert.False(game.Do(() => Game1.instance.IsRecording()));

			string movie = Assert.Single(Directory.GetFiles(movies, "*.mp4"));
			Assert.Matches(@"^\d{4}_\d\d_\d\d_\d\d_\d\d_\d\d\.mp4$", Path.GetFileName(movie));
			Assert.StartsWith("Mpeg4 H264", File.ReadAllText(movie));	// what the stand-in's MediaRecorder writes on Stop
		}

		// Rules

		[Fact]
		public void CreaturesOfOneFileFollowTheFirstLoadStopsAtFifteenAndClearEmptiesTheGarden()
		{
			string data = Path.Combine(game.Personal, "gardendata.txt");
			var layout = new GardenSaveData { fileno = Enumerable.Repeat(0, 15).ToList(), positions = Enumerable.Repeat(Vector3.Zero, 15).ToList(), angles = Enumerable.Repeat(0f, 15).ToList(), stays = Enumerable.Repeat(true, 15).ToList() };
			File.WriteAllBytes(data, JsonClass.ToJson(layout));
			StageGarden stage = EnterGarden();
			var units = Get<List<CreatureBase>>(stage, "units");
			MenuObject sub = game.Do(() => ((MenuObject)Screen.Field(stage, "mainMenu")).GetSubMenu(MenuObject.EnumMenuItems.ButtonMenu));
			Func<MenuObjParam.EnumDisplayStatus> load = () => game.Do(() => ((MenuObjParam)((IList)Screen.Field(sub, "itemsParam"))[0]).displayStatus);

			Assert.Equal(15, game.Do(() => units.Count));
			Assert.Null(game.Do(() => ((GardenCreature)units[0]).Leader));
			Assert.All(game.Do(() => units.Skip(1).Select(u => ((GardenCreature)u).Leader).ToList()), l => Assert.Same(game.Do(() => units[0]), l));
			Assert.Equal(MenuObjParam.EnumDisplayStatus.Disable, load());

			byte[] before = File.ReadAllBytes(data);
			Choose(Get<MenuObject>(stage, "mainMenu"), 2);	// Clear
			Assert.Empty(game.Do(() => units.ToList()));
			Assert.Equal(MenuObjParam.EnumDisplayStatus.Enable, load());
			Assert.Equal(before, File.ReadAllBytes(data));	// nothing written
			File.Delete(data);
		}

		[Fact]
		public void LevelPenDigsAHoleThatTakesNoPaintAndRaisesToTenAtMost()
		{
			File.Delete(Path.Combine(game.Personal, "garden.map"));
			StageGardenEdit stage = EnterEditor();
			var map = Get<FloorMapData>(stage, "mapData");
			object tabs = Get<object>(stage, "functions");
			var pens = Get<IList>(tabs, "menuList");
			int hole = 15 * 32 + 16, top = 17 * 32 + 17;

			TapIcon(tabs, 1);	// object pen: a tree where the hole will be
			TapIcon(pens[1], (int)MapObjectBase.TYPE.TREE);
			game.Tap(Cell(map, hole));
			TapIcon(tabs, 2);	// level pen, down
			TapIcon(pens[2], 0);
			game.Tap(Cell(map, hole));
			Assert.Equal(-1, game.Do(() => map.levelData[hole]));
			Assert.Equal(1, game.Do(() => map.surfaceData[hole]));
			Assert.Equal(0, game.Do(() => map.objectData[hole]));
			Assert.Null(game.Do(() => ((MapObjectBase[])Screen.Field(stage, "objMap"))[hole]));

			TapIcon(tabs, 0);	// surface pen: a hole takes no paint
			TapIcon(pens[0], (int)StageBase.SURFACE.Rock - 2);
			game.Tap(Cell(map, hole));
			Assert.Equal(1, game.Do(() => map.surfaceData[hole]));

			TapIcon(tabs, 2);	// level pen, up
			TapIcon(pens[2], 1);
			for (int i = 0; i < 11; i++) game.Tap(Cell(map, top));
			Assert.Equal(10, game.Do(() => map.levelData[top]));
		}

		[Fact]
		public void LeavingTheEditorWithUnsavedEditsAsksAndYesLeavesThemUnsaved()
		{
			string file = Path.Combine(game.Personal, "garden.map");
			File.Delete(file);
			StageGardenEdit stage = EnterEditor();
			var map = Get<FloorMapData>(stage, "mapData");
			object tabs = Get<object>(stage, "functions");
			TapIcon(tabs, 0);
			TapIcon(Get<IList>(tabs, "menuList")[0], (int)StageBase.SURFACE.Water - 2);
			game.Tap(Cell(map, 16 * 32 + 16));
			MenuObject menu = Get<MenuObject>(stage, "stageMenu");

			Choose(menu, 3);	// Exit
			game.Do(() => Android.App.ActivityHost.ClickDialogButton(2));	// No
			Assert.False(game.RunUntil(() => !(Game1.instance.stage is StageGardenEdit), 30));
			Choose(menu, 3);
			game.Do(() => Android.App.ActivityHost.ClickDialogButton(1));	// Yes
			Assert.True(game.RunUntil(() => Game1.instance.stage is StageGarden));
			Assert.False(File.Exists(file));
		}

		[Fact]
		public void LeavingTheGardenEndsTheRecording()
		{
			string movies = Path.Combine(game.Personal, "Movies", "VelroRa");
			if (Directory.Exists(movies)) Directory.Delete(movies, true);
			StageGarden stage = EnterGarden();
			TapIcon(Get<object>(stage, "icons"), 2);
			Assert.True(game.Do(() => Game1.instance.IsRecording()));

			Choose(Get<MenuObject>(stage, "mainMenu"), 4);	// Exit
			Assert.True(game.RunUntil(() => Game1.instance.stage is StageTitle));
			Assert.False(game.Do(() => Game1.instance.IsRecording()));
			Assert.StartsWith("Mpeg4 H264", File.ReadAllText(Assert.Single(Directory.GetFiles(movies, "*.mp4"))));
		}
	}
}
