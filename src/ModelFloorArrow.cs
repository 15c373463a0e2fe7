/*
 * Flat yellow arrow laid just above the floor, pointing along +X, or along -X in mirror mode, and
 * drawn through the shared effect. Initialize must run first to build the vertex and index buffers
 * that PreDraw binds. Draw sets the effect's World, with an optional X flip, and then renders
 * every triangle once per effect pass.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa
{
	/// <summary>床の矢印 (+X向き、ミラーで-X向き)</summary>
	class ModelFloorArrow : IVoxel
	{
		private VertexBuffer vertexBuffer_org;
		private IndexBuffer indexBuffer_org;
		/// <summary>
		/// When set, Draw puts a scale of (-1,1,1) in front of the world matrix, flipping the arrow
		/// about its local YZ plane so the tip at +7 ends up at -7.
		/// </summary>
		private bool mirror;

		public VoxelId id { get { return VoxelId.FloorSingleBlock; } }
		public VertexBuffer vertexBuffer { get { return this.vertexBuffer_org; } }
		public IndexBuffer indexBuffer { get { return this.indexBuffer_org; } }
		public Texture2D texture2D { get { return null; } }

		public void PreDraw()
		{
			GraphicsDevice graphicsDevice = Game1.instance.GraphicsDevice;
			graphicsDevice.SetVertexBuffer(this.vertexBuffer);
			graphicsDevice.Indices = this.indexBuffer;
		}

		public void PostDraw()
		{
		}

		public bool Draw(Matrix world, VoxelObjectBase obj, EffectTechnique effect)
		{
			// 同じidの他のモデルの後でも描けるように、バッファはここで設定する
			PreDraw();
			// The scale comes before world so the flip happens in model space; the world's
			// translation still places the arrow at the same spot.
			Game1.instance.effect.World = mirror ? Matrix.CreateScale(-1, 1, 1) * world : world;
			if (effect == null)
			{
				effect = Game1.instance.effect.CurrentTechnique;
			}
			// One draw per pass covers the whole buffer: 30 indices / 3 gives 10 triangles, the
			// five faces in both winding orders, so the arrow shows whichever way the flip turns
			// it.
			foreach (EffectPass pass in effect.Passes)
			{
				pass.Apply();
				Game1.instance.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, indexBuffer_org.IndexCount / 3);
			}
			return false;
		}

		/// <summary>左右反転</summary>
		public void MirrorMode(bool tf)
		{
			mirror = tf;
		}

		public void Initialize(GraphicsDevice g)
		{
			Vector3 n = new Vector3(0, 0, 1);
			// Seven points at z = 0.1, just off the floor: the tip at (7,0), the head corners at
			// (0,±6), the shaft joins at (0,±2.5) and the tail at (-7,±2.5).
			VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[]{
				new VertexPositionNormalTexture(new Vector3( 7,    0, 0.1f), n, VoxelUtil.defaultTexturePalette(VoxelUtil.PALETTE_YELLOW)),
				new VertexPositionNormalTexture(new Vector3( 0,    6, 0.1f), n, VoxelUtil.defaultTexturePalette(VoxelUtil.PALETTE_YELLOW)),
				new VertexPositionNormalTexture(new Vector3( 0,  2.5f, 0.1f), n, VoxelUtil.defaultTexturePalette(VoxelUtil.PALETTE_YELLOW)),
				new VertexPositionNormalTexture(new Vector3(-7,  2.5f, 0.1f), n, VoxelUtil.defaultTexturePalette(VoxelUtil.PALETTE_YELLOW)),
				new VertexPositionNormalTexture(new Vector3(-7, -2.5f, 0.1f), n, VoxelUtil.defaultTexturePalette(VoxelUtil.PALETTE_YELLOW)),
				new VertexPositionNormalTexture(new Vector3( 0, -2.5f, 0.1f), n, VoxelUtil.defaultTexturePalette(VoxelUtil.PALETTE_YELLOW)),
				new VertexPositionNormalTexture(new Vector3( 0,   -6, 0.1f), n, VoxelUtil.defaultTexturePalette(VoxelUtil.PALETTE_YELLOW)),
			};
			// 反転しても見えるように両面
			short[] indices = new short[]{
				0,2,1,
				0,5,2,
				0,6,5,
				2,4,3,
				2,5,4,

				0,1,2,
				0,2,5,
				0,5,6,
				2,3,4,
				2,4,5,
			};
			vertexBuffer_org = new VertexBuffer(g, typeof(VertexPositionNormalTexture), vertices.Length, BufferUsage.None);
			vertexBuffer_org.SetData(vertices);
			indexBuffer_org = new IndexBuffer(g, IndexElementSize.SixteenBits, indices.Length, BufferUsage.None);
			indexBuffer_org.SetData(indices);
		}
	}
}
