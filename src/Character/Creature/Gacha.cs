/*
 * Gacha is a voxel creature whose per-frame behavior depends on a phase set through SetPhase. It
 * starts with animation off, phase 1 turns animation on, and Draw is skipped once Hp reaches zero.
 * GachaCreature only loads a named voxel model.
 */
using Microsoft.Xna.Framework;

namespace VelroRa.Character.Creature
{
	public class Gacha : CreatureBase
	{
		int pnum;

		int phase;			// 0:待機, 1:スタート, 2:死亡

		public Gacha()
		{
			SetupVoxelObjectFromAsset(VoxelId.ModelCreature, "gacha.txt", 0);
			Analyze();
			Initialize();

			SetAngle(0);
			SetPosition(Vector3.Zero);
		}


		public override void Initialize()
		{
			base.Initialize();

			SetAnimation(false);

		}


		public void SetPhase(int n)
		{
			phase = n;

			if (phase == 1)
			{
				SetAnimation(true);
			}
		}


		public override void Update(float dt)
		{
			switch (phase)
			{
				case 0:
					// Phase 0 holds the model at the origin and resets function block 16's counter
					// every frame, before base.Update runs.
					position = Vector3.Zero;
					parts.GetFunctionBlock(16).ResetCounter();
					break;

				case 1:             // スタート
					break;

				case 2:
					break;
			}


			base.Update(dt);
		}


		public override void Draw()
		{
			if (Hp > 0)
				base.Draw();
		}
	}


	public class GachaCreature : CreatureBase
	{
		public GachaCreature(string assetName)
		{
			SetupVoxelObjectFromAsset(VoxelId.ModelCreature, assetName + ".txt", 0);
			Initialize();
		}
	}
}
