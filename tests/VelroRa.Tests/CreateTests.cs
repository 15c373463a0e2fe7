using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App.Backup;
using Microsoft.Xna.Framework;
using VelroRa;
using Xunit;

namespace VelroRa.Tests
{
	// The creature editor's jobs as a player does them: the title's Create button, taps on the tool bar
	// and on the model, the stage menu, the file menu's slot and its save / load button; QR pages filmed by the
	// camera stand-in (VELRORA_CAMERA_PNG); the .dae export. Then the rules they rest on: QR pages decode back in
	// any order, foreign or mixed-up pages are refused with the code's errors, a one-voxel .dae holds its cube, the
	// backup agent (MyBackupData) puts the saves back only where no save file is.
	[Collection("Game")]
	public class CreateTests
	{
		const int SLOT = 5;
		/// <summary>
		/// E voxels per edge of the edit grid; C is its middle, the core block. A voxel's index is
		/// (z * E + y) * E + x.
		/// </summary>
		const int E = StageEditModel.EDIT_BLOCKS, C = E / 2;

		readonly GameHost host;

		public CreateTests(GameHost host)
		{
			this.host = host;
		}

		static T Get<T>(object o, string name)
		{
			return (T)Screen.Field(o, name);
		}

		// Taps a menu's item where the menu lays it out (MenuObject.GetTouchItem, in DP).
		void TapMenu(MenuObject menu, MenuObject.EnumMenuItems item)
		{
			Vector2 p = host.Do(() =>
			{
				var items = Get<List<MenuObject.EnumMenuItems>>(menu, "items");
				Vector2 pos = Get<Vector2>(menu, "menuPosReal"), wh = Get<Vector2>(menu, "itemWH");
				int i = items.IndexOf(item);
				switch (Get<EnumDirection>(menu, "itemDir"))
				{
				// Left and Up lay items out from the far end. With 4 items and Left, item 0 sits
				// 3.5 item widths from menuPosReal.
				case EnumDirection.Left: pos.X += (items.Count - 1 - i + 0.5f) * wh.X; pos.Y += wh.Y / 2; break;
				case EnumDirection.Right: pos.X += (i + 0.5f) * wh.X; pos.Y += wh.Y / 2; break;
				case EnumDirection.Down: pos.X += wh.X / 2; pos.Y += (i + 0.5f) * wh.Y; break;
				default: pos.X += wh.X / 2; pos.Y += (items.Count - 1 - i + 0.5f) * wh.Y; break;
				}
				Utils u = Game1.instance.util;
				return new Vector2(u.DPtoPix(pos.X), u.DPtoPix(pos.Y));
			});
			host.Tap(p);
			// Two frames so the menu acts on the tap before the next one.
			host.RunUntil(() => false, 2);
		}

		// The stage menu's item, through its sub menu for the file and share items.
		void TapStageMenu(StageEditModel stage, MenuObject.EnumMenuItems item)
		{
			MenuObject root = host.Do(() => Get<MenuObject>(stage, "stageMenu"));
			Assert.True(host.RunUntil(() => root.isOpen(), 30), "stage menu closed");
			// Undo sits on the root menu; every other item is behind the ButtonMenu sub menu.
			if (item == MenuObject.EnumMenuItems.ButtonUndo)
			{
				TapMenu(root, item);
				return;
			}
			TapMenu(root, MenuObject.EnumMenuItems.ButtonMenu);
			TapMenu(root.GetSubMenu(MenuObject.EnumMenuItems.ButtonMenu), item);
		}

		// The editor's tool bar: 0 put, 1 erase, 2 function block, 3 paint (EditPalette.Update).
		void TapTool(StageEditModel stage, int tool)
		{
			Vector2 p = host.Do(() =>
			{
				Rectangle r = Get<Rectangle>(Get<EditPalette>(stage, "palette"), "toolMenuRect");
				float m = Game1.instance.util.marginPX / 2;
				// The bar is seven equal cells. With a width of 700, tool 2 is tapped at r.X + 250
				// - m.
				return new Vector2(r.X + (tool + 0.5f) * r.Width / 7 - m, r.Center.Y - m);
			});
			host.Tap(p);
		}

		void TapUserColor(StageEditModel stage, int no)
		{
			Vector2 p = host.Do(() =>
			{
				Rectangle r = Get<Rectangle>(Get<EditPalette>(stage, "palette"), "userColorPaletteRect");
				// User colours sit iconPX apart from the rect's left edge.
				return new Vector2(r.X + (no + 0.5f) * Game1.instance.util.iconPX, r.Center.Y);
			});
			host.Tap(p);
		}

		// Taps the voxel at (x, y, z) from the core block where the camera shows it.
		void TapBlock(int x, int y, int z)
		{
			Vector2 p = host.Do(() =>
			{
				Camera c = Game1.instance.camera;
				// The world matrix is the identity, so (0, 0, 0) is projected where the core block
				// is drawn.
				Vector3 s = Game1.instance.GraphicsDevice.Viewport.Project(new Vector3(x, y, z), c.ProjectionMatrix, c.ViewMatrix, Matrix.Identity);
				return new Vector2(s.X, s.Y);
			});
			host.Tap(p);
		}

		void UseFileMenu(StageBase stage, int slot)
		{
			FileMenu menu = host.Do(() => Get<FileMenu>(stage, "fileMenu"));
			Assert.NotNull(menu);
			host.Do(() => menu.SetSelectedThumbNail(slot));
			host.RunUntil(() => false, 5);
			// Item 0 of the save / load button is the save or load the file menu was opened for.
			TapMenu(Get<MenuObject>(menu, "saveLoadBtn"), host.Do(() => Get<List<MenuObject.EnumMenuItems>>(Get<MenuObject>(menu, "saveLoadBtn"), "items")[0]));
			// The stage drops its fileMenu once the save or load is done.
			Assert.True(host.RunUntil(() => Get<FileMenu>(stage, "fileMenu") == null, 200), "file menu still open");
		}

		[Fact]
		public void PlayerBuildsSavesClearsAndLoadsACreatureThatTheGardenLoadsToo()
		{
			host.Do(() => { Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToTitle; });
			Assert.True(host.RunUntil(() => Game1.instance.stage is StageTitle));
			host.RunUntil(() => false, 10);
			host.Tap(host.Do(() => Screen.Center(Get<ButtonObject>(Game1.instance.stage, "CreateButton"))));
			Assert.True(host.RunUntil(() => Game1.instance.stage is StageEditModel));
			var stage = (StageEditModel)Game1.instance.stage;
			host.RunUntil(() => false, 10);
			byte[] color = host.Do(() => Get<byte[]>(stage, "colorData"));
			// at(y) reads x = C, z = C and row C + y, so negative y are the voxels toward the
			// camera.
			Func<int, byte> at = y => color[(C * E + C + y) * E + C];	// the voxels toward the camera, in front of the core

			TapTool(stage, 0);
			TapBlock(0, 0, 0);			// put: a voxel in front of the core
			TapUserColor(stage, 1);
			TapTool(stage, 3);
			TapBlock(0, -1, 0);			// paint it with the second user colour
			TapTool(stage, 2);
			TapBlock(0, -1, 0);			// a function block in front of it
			TapTool(stage, 0);
			TapBlock(0, -2, 0);			// a voxel on the function block's part
			TapTool(stage, 1);
			TapBlock(0, -3, 0);			// erase it
			Assert.Equal(0, at(-3));
			TapStageMenu(stage, MenuObject.EnumMenuItems.ButtonUndo);
			// Undo brings back the voxel erased at -3.
			Assert.Equal(new byte[] { 128, 129, 129, 129 }, new[] { at(0), at(-1), at(-2), at(-3) });
			Assert.Equal(2, host.Do(() => Get<ObjCreature>(stage, "creature").objFuncBlock[1].blockId));
			string built = host.Do(() => stage.MakeSaveString());

			TapStageMenu(stage, MenuObject.EnumMenuItems.ButtonSave);
			UseFileMenu(stage, SLOT);
			// A save lands in Personal as savefile<slot>.txt.
			string file = Path.Combine(host.Personal, "savefile" + SLOT + ".txt");
			Assert.Equal(built, File.ReadAllText(file));

			TapStageMenu(stage, MenuObject.EnumMenuItems.ButtonClear);
			Assert.NotEqual(built, host.Do(() => stage.MakeSaveString()));
			TapStageMenu(stage, MenuObject.EnumMenuItems.ButtonLoad);
			UseFileMenu(stage, SLOT);
			Assert.Equal(built, host.Do(() => stage.MakeSaveString()));

			TapStageMenu(stage, MenuObject.EnumMenuItems.ButtonExit);
			Assert.True(host.RunUntil(() => Game1.instance.stage is StageTitle));

			var garden = host.Enter<StageGarden>(EnumGameStateSignal.ChangeToStageGarden);
			host.RunUntil(() => Get<bool>(garden, "loading") == false);
			TapMenu(Get<MenuObject>(garden, "mainMenu"), MenuObject.EnumMenuItems.ButtonMenu);
			TapMenu(Get<MenuObject>(garden, "mainMenu").GetSubMenu(MenuObject.EnumMenuItems.ButtonMenu), MenuObject.EnumMenuItems.ButtonLoad);
			UseFileMenu(garden, SLOT);
			// The garden finds the loaded creature by its file's path.
			Assert.NotNull(host.Do(() => garden.GetCreature(file)));
		}

		// The backup agent the manifest names, run after a save as FileMenu asks: a new phone (no save file) gets the
		// backup back at the start, a phone holding a save file gets nothing over it.
		[Fact]
		public void BackupComesBackOnlyWhereNoSaveFileIs()
		{
			string file = Path.Combine(host.Personal, "savefile29.txt");
			File.WriteAllText(file, "backed up");
			// The backup is taken while the file holds "backed up"; the write after it must
			// survive Restore.
			host.Do(() => new BackupManager(Android.App.Application.Context).DataChanged());
			File.WriteAllText(file, "saved since");
			BackupManager.Restore();
			Assert.Equal("saved since", File.ReadAllText(file));

			// Every save file goes, not only this one, so that no save file is left when Restore
			// runs.
			foreach (string f in Directory.GetFiles(host.Personal, "savefile*.txt"))
				File.Delete(f);
			BackupManager.Restore();
			Assert.Equal("backed up", File.ReadAllText(file));
			File.Delete(file);
		}

		// A creature of many coloured voxels, so that its QR code takes several pages.
		static void BuildBig(StageEditModel stage)
		{
			// A fixed seed gives the same creature each run, with colours 128 to 143.
			var r = new Random(7);
			// Two layers of 33 by 33 voxels with the core skipped: 2 * 33 * 33 - 1 = 2177 voxels.
			for (int z = C; z < C + 2; z++)
				for (int y = C - 16; y <= C + 16; y++)
					for (int x = C - 16; x <= C + 16; x++)
						if (z != C || y != C || x != C) stage.PutBlock((z * E + y) * E + x, (byte)(128 + r.Next(16)), 1, false);
			// One rebuild after all the puts.
			stage.RefreshCreature(null);
		}

		StageEditModel EnterCreate()
		{
			host.Do(() => { Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToTitle; });
			StageEditModel stage = host.Enter<StageEditModel>(EnumGameStateSignal.ChangeToStageEditModel);
			host.RunUntil(() => false, 5);
			return stage;
		}

		[Fact]
		public void CreatureShownAsQRPagesComesBackThroughTheCamera()
		{
			StageEditModel stage = EnterCreate();
			host.Do(() => BuildBig(stage));
			string built = host.Do(() => stage.MakeSaveString());

			// each page shown is printed as the path of its PNG file
			TextWriter stdout = Console.Out;
			var seen = new StringWriter();
			Console.SetOut(seen);
			try
			{
				TapStageMenu(stage, MenuObject.EnumMenuItems.ButtonBuildQRCode);
				// The close button shows the next page; the loop ends when bitmapView is gone, or
				// after 20 taps.
				for (int i = 0; i < 20 && host.Do(() => Get<VelroRa.Menu.BitmapView>(stage, "bitmapView")) is VelroRa.Menu.BitmapView view; i++)
					host.Tap(host.Do(() => Screen.Center(Get<ButtonObject>(view, "closeButton"))));	// next page
			}
			finally
			{
				Console.SetOut(stdout);
			}
			Assert.Null(host.Do(() => Get<VelroRa.Menu.BitmapView>(stage, "bitmapView")));
			// Substring(8) drops the 8 characters of "[image] ".
			var files = seen.ToString().Split('\n').Where(l => l.StartsWith("[image] ")).Select(l => l.Substring(8).Trim()).ToList();
			Assert.True(files.Count > 1, files.Count + " page");

			TapStageMenu(stage, MenuObject.EnumMenuItems.ButtonClear);
			Assert.NotEqual(built, host.Do(() => stage.MakeSaveString()));
			// The camera films these PNG files, given as one list joined by the path separator.
			Environment.SetEnvironmentVariable("VELRORA_CAMERA_PNG", string.Join(Path.PathSeparator, files));
			try
			{
				TapStageMenu(stage, MenuObject.EnumMenuItems.ButtonScanQRCode);
				Assert.True(host.RunUntil(() => stage.MakeSaveString() == built, 1200), "creature not read back");
			}
			finally
			{
				// Cleared so that later scans find no camera;
				// WithoutACameraTheScanEndsInCameraNotFound depends on it.
				Environment.SetEnvironmentVariable("VELRORA_CAMERA_PNG", null);
			}
		}

		[Fact]
		public void WithoutACameraTheScanEndsInCameraNotFound()
		{
			StageEditModel stage = EnterCreate();
			string built = host.Do(() => stage.MakeSaveString());
			// Toasts are printed as "[toast] <text>".
			string camera_unfound = host.Do(() => Game1.Activity.GetString(Resource.String.camera_unfound));
			TextWriter stdout = Console.Out;
			var seen = new StringWriter();
			Console.SetOut(seen);
			try
			{
				TapStageMenu(stage, MenuObject.EnumMenuItems.ButtonScanQRCode);
				Assert.True(host.RunUntil(() => seen.ToString().Contains("[toast] " + camera_unfound), 300), seen.ToString());
			}
			finally
			{
				Console.SetOut(stdout);
			}
			Assert.Same(stage, host.Do(() => Game1.instance.stage));
			Assert.Equal(built, host.Do(() => stage.MakeSaveString()));
		}

		[Fact]
		public void ExportWritesADaeHoldingTheCreaturesVertices()
		{
			StageEditModel stage = EnterCreate();
			host.Do(() =>
			{
				// A function block on the core, and a part-2 voxel on it: two parts, so two nodes
				// in the .dae.
				stage.PutBlock(((C + 1) * E + C) * E + C, 130, 1, true);
				stage.PutBlock(((C + 2) * E + C) * E + C, 131, 2, false);
			});
			string built = host.Do(() => stage.MakeSaveString());
			string dir = Path.Combine(host.Personal, "VelroRa");
			// An earlier export is removed so that Single finds only this one.
			if (Directory.Exists(dir)) Directory.Delete(dir, true);

			TapStageMenu(stage, MenuObject.EnumMenuItems.ButtonExport);

			string dae = Directory.GetFiles(dir, "*.dae").Single();
			var xml = System.Xml.Linq.XDocument.Load(dae);
			System.Xml.Linq.XNamespace ns = "http://www.collada.org/2005/11/COLLADASchema";
			// The position counts of all parts together must equal the vertex count of the
			// creature the Garden builds from the same save.
			int vertices = xml.Descendants(ns + "source").Where(e => e.Attribute("id").Value.EndsWith("-position"))
				.Sum(e => int.Parse(e.Descendants(ns + "accessor").Single().Attribute("count").Value));
			int expected = host.Do(() =>
			{
				VoxelCharacterData d;
				Assert.True(Utils.CheckLoadData(built, out d));
				var garden = new ObjCreature();
				garden.InitializeFromSaveData(VoxelId.ModelCreature, d);
				return garden.model.vertexBuffer.VertexCount;
			});
			Assert.Equal(expected, vertices);
			Assert.Equal(2, xml.Descendants(ns + "node").Count());
			// the game's coordinates are Z-up (Camera's up vector; a creature's z is its height)
			Assert.Equal("Z_UP", xml.Descendants(ns + "up_axis").Single().Value);
		}

		[Fact]
		public void DaeOfOneVoxelHoldsItsCube()
		{
			string dae = host.Do(() =>
			{
				var exporter = new DaeExporter();
				var obj = new ObjCreature();
				// A 3 by 3 by 3 grid; index 13 = 1 * 9 + 1 * 3 + 1 is its centre.
				byte[] color = new byte[27], parts = new byte[27];
				color[13] = 129;
				parts[13] = 1;
				// Every user colour is 10, so the voxel's colour is defaultPalette[10] whichever
				// user slot it names.
				obj.Initialize(false, 1, color, parts, new byte[27], new byte[27][], Enumerable.Repeat((byte)10, EditPalette.MAXUSERPALETTE).ToArray(), null,
					new VectorInt3(3, 3, 3), new VectorInt3(1, 1, 1), false, exporter);
				obj.worldTranslation = Matrix.Identity;
				obj.UpdateTranslation();
				obj.DrawForExporter(exporter);
				return exporter.Export("one");
			});
			var xml = System.Xml.Linq.XDocument.Load(dae);
			System.Xml.Linq.XNamespace ns = "http://www.collada.org/2005/11/COLLADASchema";
			Func<string, float[]> floats = id => xml.Descendants(ns + "float_array").Single(e => e.Attribute("id").Value == "part1-" + id + "-array")
				.Value.Split(' ').Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
			float[] pos = floats("position");
			Assert.Equal(24 * 3, pos.Length);	// 6 faces of 4 corners
			// A unit cube centred on the origin: every coordinate is +0.5 or -0.5.
			Assert.All(pos, v => Assert.Equal(0.5f, Math.Abs(v)));
			// The 24 corners are only 8 distinct points; each face keeps its own 4 vertices.
			Assert.Equal(8, Enumerable.Range(0, 24).Select(i => (pos[i * 3], pos[i * 3 + 1], pos[i * 3 + 2])).Distinct().Count());
			// 6 faces of 2 triangles.
			Assert.Equal("12", xml.Descendants(ns + "triangles").Single().Attribute("count").Value);
			Assert.All(xml.Descendants(ns + "p").Single().Value.Split(' '), i => Assert.InRange(int.Parse(i), 0, 23));
			Color c = VoxelUtil.defaultPalette[10];
			Assert.Equal(new[] { c.R / 255f, c.G / 255f, c.B / 255f, 1f }, floats("color").Take(4));
		}

		// The luminance a camera frame of the page has, read the way QRCamImageAvailableListener reads it.
		static Com.Google.Zxing.BinaryBitmap Frame(Android.Graphics.Bitmap page)
		{
			int w = Get<int>(page, "width");
			// The low byte of each ARGB pixel is taken as its luminance; on a black and white page
			// that is 0 or 255.
			byte[] y = Get<int[]>(page, "pixels").Select(p => (byte)p).ToArray();
			return new Com.Google.Zxing.BinaryBitmap(new Com.Google.Zxing.Common.HybridBinarizer(
				new Com.Google.Zxing.PlanarYUVLuminanceSource(y, w, y.Length / w, 0, 0, w, y.Length / w, false)));
		}

		class Completed : QRCodeUtil.IDecodeCompletedListener
		{
			public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
			public QRCodeUtil.Result Result;

			public void OnDecodeCompleted(QRCodeUtil.Result result)
			{
				Result = result;
				Done.Set();
			}
		}

		string BigCreature(int color)
		{
			StageEditModel stage = EnterCreate();
			return host.Do(() =>
			{
				BuildBig(stage);
				// Only the voxel next to the core differs, so creatures of different colours keep
				// the same layout and page count.
				stage.PaintBlock((C * E + C) * E + C + 1, 0, (byte)(128 + color));
				return stage.MakeSaveString();
			});
		}

		[Fact]
		public void QRPagesReadInAnyOrderGiveTheCreatureBack()
		{
			string text = BigCreature(0);
			var pages = new QRCodeUtil().Encode(text, 300);
			Assert.True(pages.Count > 1);

			var reader = new QRCodeUtil();
			var done = new Completed();
			// One bit per page: 3 pages give 0b111.
			uint all = (1u << pages.Count) - 1;
			// The pages are read last first, to show that order does not matter.
			for (int i = pages.Count - 1; i >= 0; i--)
			{
				QRCodeUtil.Result r = reader.Decode(Frame(pages[i]), done);
				// index is 1-based; error 0 means the page was taken.
				Assert.Equal((i + 1, pages.Count, 0), (r.index, r.page, r.error));
				// After pages i and above are read, only their bits are set: with 3 pages and i =
				// 1, progress is 0b110.
				Assert.Equal(all & ~((1u << i) - 1), r.progress);
			}
			// A page already read gives index 0.
			Assert.Equal(0, reader.Decode(Frame(pages[0]), new Completed()).index);	// a page read again is no news
			Assert.True(done.Done.Wait(10000));
			Assert.Equal((text, 0), (done.Result.data, done.Result.error));
		}

		[Fact]
		public void ForeignOrDamagedPagesAreRefused()
		{
			var writer = new Com.Google.Zxing.Qrcode.QRCodeWriter();
			var matrix = writer.Encode("https://example.com/", Com.Google.Zxing.BarcodeFormat.QrCode, 200, 200, new Dictionary<Com.Google.Zxing.EncodeHintType, object>());
			var foreign = Android.Graphics.Bitmap.CreateBitmap(matrix.Width, matrix.Height, Android.Graphics.Bitmap.Config.Argb8888);
			// Dark modules become 0 (black), the others -1 (white).
			foreign.SetPixels(Enumerable.Range(0, matrix.Width * matrix.Height).Select(i => matrix.Get(i % matrix.Width, i / matrix.Width) ? 0 : -1).ToArray(),
				0, matrix.Width, 0, 0, matrix.Width, matrix.Height);
			// A QR code that is not one of this game's pages is refused with toast_qrerror.
			Assert.Equal(Resource.String.toast_qrerror, new QRCodeUtil().Decode(Frame(foreign), new Completed()).error);

			// the first page of one creature with the other pages of another: the joined data does not unzip
			var one = new QRCodeUtil().Encode(BigCreature(1), 300);
			var other = new QRCodeUtil().Encode(BigCreature(2), 300);
			// Both creatures must take the same number of pages, so the mixed set looks complete
			// to the reader.
			Assert.Equal(one.Count, other.Count);
			var reader = new QRCodeUtil();
			var done = new Completed();
			reader.Decode(Frame(one[0]), done);
			for (int i = 1; i < other.Count; i++) reader.Decode(Frame(other[i]), done);
			Assert.True(done.Done.Wait(10000));
			Assert.Equal((null, Resource.String.toast_qrerror2), (done.Result.data, done.Result.error));
		}
	}
}
