/*
 * Ring of floor-only yellow blocks around a centre point, turning slowly about Z. The constructor
 * works out each block's local transform once. Update advances the angle by the frame time, one
 * radian per second, and Draw submits each block with its local transform followed by the shared
 * rotation and translation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa
{
	/// <summary>
	/// 床の上の円 (ブロックを円形に並べる、ゆっくり回る)
	/// </summary>
	public class ObjCircle : VoxelObjectBase
	{
		ModelSingleBlock model = new ModelSingleBlock();
		Matrix[] blockTrans;        // 個々のブロックの位置
		float angle;
		bool alive_ = true;

		public Vector3 position;

		public override Matrix world { get { return Matrix.CreateRotationZ(angle) * Matrix.CreateTranslation(position); } }

		public ObjCircle(Vector3 center, float radius, int divisions)
		{
			model.Initialize(VoxelUtil.PALETTE_YELLOW);
			model.DrawFloorOnly(true);
			model.drawShadowFlag = false;
			position = center;
			// ブロックの大きさは間隔の半分
			float size = (float)(Math.PI * radius / divisions);
			blockTrans = new Matrix[divisions];
			for (int i = 0; i < divisions; i++)
			{
				float a = MathHelper.TwoPi * i / divisions;
				blockTrans[i] = Matrix.CreateScale(size) * Matrix.CreateRotationZ(a) * Matrix.CreateTranslation((float)Math.Cos(a) * radius, (float)Math.Sin(a) * radius, 0);
			}
		}

		public override void Update(float dt)
		{
			angle += dt;
			// Wrapping keeps the angle between 0 and about 2π instead of letting it grow without
			// bound.
			if (angle > MathHelper.TwoPi) angle -= MathHelper.TwoPi;
		}

		public override void Draw()
		{
			Matrix w = world;
			for (int i = 0; i < blockTrans.Length; i++)
			{
				Game1.instance.AddDrawModel(blockTrans[i] * w, model, this);
			}
		}

		public override bool Alive()
		{
			return alive_;
		}
	}
}
