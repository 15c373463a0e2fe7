using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using VelroRa;
using Xunit;

namespace VelroRa.Tests
{
	// The creature editor's rules, on StageEditModel as the title's Create button opens it: undo puts
	// the voxel data back; the saved text passes Utils.CheckLoadData, builds a creature as the Garden
	// builds one, and loads back into the editor as it was saved; every asset creature loads with its user palette;
	// the back key asks before unsaved edits are left; the edit room draws the same whatever the effect held before.
	[Collection("Game")]
	public class EditModelTests
	{
		const int E = StageEditModel.EDIT_BLOCKS;
		const int C = E / 2;	// the core block

		readonly GameHost host;

		public EditModelTests(GameHost host)
		{
			this.host = host;
		}

		static int At(int x, int y, int z)
		{
			return (z * E + y) * E + x;
		}

		StageEditModel Enter()
		{
			host.Do(() => { Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToTitle; });
			return host.Enter<StageEditModel>(EnumGameStateSignal.ChangeToStageEditModel);
		}

		// A body block on the core, a function block on top of it, and an arm block on the function block.
		static void Build(StageEditModel stage)
		{
			Assert.True(stage.PutBlock(At(C + 1, C, C), 129, 1, false));
			Assert.True(stage.PutBlock(At(C + 1, C, C + 1), 130, 1, true));
			Assert.True(stage.PutBlock(At(C + 1, C, C + 2), 131, 2, false));
		}

		[Fact]
		public void UndoRestoresTheVoxelData()
		{
			StageEditModel stage = Enter();
			host.Do(() =>
			{
				Build(stage);
				string before = stage.MakeSaveString();

				Assert.True(stage.PaintBlock(At(C + 1, C, C), 0, 132));
				Assert.True(stage.SawBlock(At(C + 1, C, C + 2), 0));
				Assert.True(stage.SawBlock(At(C + 1, C, C + 2), 3));
				Assert.True(stage.EraseBlock(At(C + 1, C, C + 1)));	// the function block: its arm goes to the core
				stage.DataRotationZ(1, true);
				Assert.True(stage.PutBlock(At(C - 1, C, C), 133, 1, false));
				Assert.NotEqual(before, stage.MakeSaveString());

				for (int i = 0; i < 6; i++) stage.Undo();
				Assert.Equal(before, stage.MakeSaveString());

				Assert.False(stage.EraseBlock(At(C, C, C)));	// the core stays
			});
		}

		[Fact]
		public void BackKeyWithUnsavedEditsAsksBeforeLeaving()
		{
			StageEditModel stage = Enter();
			host.Do(() =>
			{
				stage.IsEdit = true;	// an edit not saved yet
				// the phone's back key, as MonoGame hands it on: the pad's Back button
				typeof(Game1).GetProperty("padStatus").SetValue(Game1.instance, new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(Buttons.Back), new GamePadDPad()));
				stage.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 30.0)));
			});
			host.Do(() => Android.App.ActivityHost.ClickDialogButton(2));	// No
			Assert.False(host.RunUntil(() => !(Game1.instance.stage is StageEditModel), 30));
		}

		[Fact]
		public void SavedCreaturePassesCheckLoadDataAndLoadsBackEqual()
		{
			StageEditModel stage = Enter();
			host.Do(() =>
			{
				Build(stage);
				Assert.True(stage.SawBlock(At(C + 1, C, C), 0));
				string saved = stage.MakeSaveString();

				VoxelCharacterData dchr;
				Assert.True(Utils.CheckLoadData(saved, out dchr));
				Assert.Equal(StageEditModel.MODEL_BLOCKS * StageEditModel.MODEL_BLOCKS * StageEditModel.MODEL_BLOCKS, dchr.Data1.Length);
				Assert.Equal(4, dchr.Data1.Count(b => b != 0));
				Assert.Equal(new[] { 1, 2 }, dchr.fb.Select(f => f.no).OrderBy(n => n).ToArray());
				Assert.Equal(12, dchr.Data3.Length);

				// the Garden builds it: the core part with the function block's part as its child
				ObjCreature garden = new ObjCreature();
				garden.InitializeFromSaveData(VoxelId.ModelCreature, dchr);
				Assert.Single(garden.childList);

				Assert.True(stage.PutBlock(At(C, C + 1, C), 140, 1, false));
				Assert.True(stage.LoadString(saved));
				Assert.Equal(saved, stage.MakeSaveString());
			});
		}

		[Fact]
		public void AssetCreaturesLoadWithTheirUserPalette()
		{
			StageEditModel stage = Enter();
			string assets = Path.Combine(AppContext.BaseDirectory, "Assets");
			host.Do(() =>
			{
				EditPalette palette = (EditPalette)Screen.Field(stage, "palette");
				foreach (string file in Directory.GetFiles(assets, "*.txt", SearchOption.AllDirectories).Where(f => !f.Contains("map" + Path.DirectorySeparatorChar)))
				{
					Assert.True(stage.LoadString(Utils.GetContentFromAsset(Path.GetRelativePath(assets, file))), file);
					Assert.DoesNotContain(0, Enumerable.Range(0, EditPalette.MAXUSERPALETTE).Select(palette.GetUserColor));	// an empty user colour bar
				}
			});
		}

		// The edit room's faces are placed by their own matrices, whatever world the effect held before (the axis sets one).
		[Fact]
		public void RoomDrawsTheSameWhateverWorldTheEffectHeldBefore()
		{
			StageEditModel stage = Enter();
			host.Do(() =>
			{
				VoxelRoom room = (VoxelRoom)Screen.Field(stage, "room");
				GraphicsDevice dev = Game1.instance.GraphicsDevice;
				RenderTarget2D target = new RenderTarget2D(dev, 64, 64, false, SurfaceFormat.Color, DepthFormat.Depth24);
				Func<Matrix, Color[]> draw = before =>
				{
					typeof(VoxelRoom).GetField("count", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(room, 0);
					dev.SetRenderTarget(target);
					dev.Clear(Color.Black);
					Game1.instance.noLightningEffect.World = before;
					room.PreDraw();
					room.Draw(Matrix.Identity, null, null);
					dev.SetRenderTarget(null);
					Color[] pixels = new Color[64 * 64];
					target.GetData(pixels);
					return pixels;
				};
				RasterizerState cull = dev.RasterizerState;
				dev.RasterizerState = RasterizerState.CullNone;	// every face counts, seen from either side
				Color[] none = draw(Matrix.CreateScale(0)), large = draw(Matrix.CreateScale(5));
				dev.RasterizerState = cull;
				Assert.Equal(none, large);
			});
		}
	}
}
