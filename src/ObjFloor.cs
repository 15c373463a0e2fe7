/*
 * Places the floor voxel model in the world. Initialize builds the mesh from the map's surface and
 * level data, lowers it by half a zoom step, and offsets it by the map's floor offset. Every
 * setter refreshes the cached world matrix as model transition × rotation × world translation.
 * Draw queues the floor, while DrawDirect renders it at once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa
{
	public class ObjFloor : VoxelObjectBase
	{
		private ModelFloor floorModel;

		private Matrix modelTransition;
		private Matrix modelRotation;
		private Matrix worldPosRot;
		public Vector3 worldPosition;
		public Matrix worldTransition;
		public override Matrix world { get { return worldPosRot; } }


		public Matrix rotation
		{
			get { return modelRotation; }
			set { modelRotation = value; worldPosRot = modelTransition * modelRotation * worldTransition; }
		}

		public Vector3 position
		{
			get { return worldPosition; }
			set
			{
				worldPosition = value;
				worldTransition = Matrix.CreateTranslation(worldPosition);
				worldPosRot = modelTransition * modelRotation * worldTransition;
			}
		}

		public Matrix defaultTransition { get { return modelTransition; } }



		public ObjFloor()
		{
			floorModel = new ModelFloor();
		}

		public void Initialize(FloorMapData floorMap, int zoom)
		{
			floorModel.Initialize(
					Game1.instance.GraphicsDevice,
					new VectorInt3(floorMap.floorWidth, floorMap.floorHeight, 2),
					floorMap.surfaceData,
					floorMap.levelData,
					0.0f, 0.0f, 0.0f, zoom, true);

			// Example: zoom 8 lowers the model by 4.501.
			modelTransition = Matrix.CreateTranslation(0.0f, 0.0f, 0.0f) * Matrix.CreateTranslation(0.0f, 0.0f, -((float)zoom / 2.0f + 0.501f));

			Vector3 p;
			p.X = -floorMap.floorOffsetWidth * zoom;
			p.Y = -floorMap.floorOffsetHeight * zoom;
			p.Z = 0.0f;
			position = p;

			// modelRotation holds the default matrix until this assignment, so the world matrix is
			// valid only from here.
			rotation = Matrix.Identity;


		}

		public void SetModelTransition(Vector3 trans, float scale)
		{
			// Translation comes before scale, so the offset is scaled too: trans (1,0,0) with
			// scale 2 moves the origin to (2,0,0).
			modelTransition = Matrix.CreateTranslation(trans) * Matrix.CreateScale(scale);
			worldPosRot = modelTransition * modelRotation * worldTransition;
		}


		public override void Update(float dt)
		{

		}

		public override void Draw()
		{
			Game1.instance.AddDrawModel(world, floorModel, this);
		}

		public void DrawDirect(Matrix world, EffectTechnique effect, bool first = true)
		{
			// Callers drawing repeatedly pass false after the first call to skip PreDraw.
			if (first)
			{
				floorModel.PreDraw();
			}
			floorModel.Draw(world, this, effect);
		}


		public override bool Alive()
		{
			return false;
		}
	}
}
