/*
 * Draws a string as camera-facing quads, one per character, cut from the font texture. Every
 * string shares one static vertex and index buffer holding a quad for each of 192 glyph cells,
 * built the first time PreDraw runs. Draw picks a glyph only by its start index in that buffer, so
 * changing characters never touches the buffers. Each character's position comes from
 * ObjText.GetWorld.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa
{
	/// <summary>文字列モデル (フォントテクスチャの文字を、カメラに向けて1文字ずつ描く)</summary>
	class ModelText : IVoxel
	{
		/// <summary>
		/// 192 quads make 768 vertices and 1152 indices, which fit the 16-bit index buffer.
		/// </summary>
		const int CHAR_NUM = 96 * 2;	// 文字コード32-127 と タブで切り替える96文字

		// 全ての文字列で共有する文字の板
		static VertexBuffer vertexBuffer_org;
		static IndexBuffer indexBuffer_org;

		public VoxelId id { get { return VoxelId.SpriteString; } }
		public VertexBuffer vertexBuffer { get { return vertexBuffer_org; } }
		public IndexBuffer indexBuffer { get { return indexBuffer_org; } }
		public Texture2D texture2D { get { return Game1.instance.GetFontTexture(); } }

		static void Initialize()
		{
			Texture2D font = Game1.instance.GetFontTexture();
			VertexPositionNormalTexture[] ver = new VertexPositionNormalTexture[CHAR_NUM * 4];
			short[] inds = new short[CHAR_NUM * 6];
			Vector3 n = new Vector3(0, 0, 1);
			for (int i = 0; i < CHAR_NUM; i++)
			{
				// Game1.DrawSpriteString と同じ並び (32x32 の升に 31x31 の文字)
				float u0 = (i % 16) * 32f / font.Width, u1 = ((i % 16) * 32f + 31) / font.Width;
				float v0 = (i / 16) * 32f / font.Height, v1 = ((i / 16) * 32f + 31) / font.Height;
				// The corners form a unit square centred on the origin, so the stringScale applied
				// in Draw sets the glyph size directly.
				ver[i * 4 + 0] = new VertexPositionNormalTexture(new Vector3(0.5f, -0.5f, 0), n, new Vector2(u1, v1));
				ver[i * 4 + 1] = new VertexPositionNormalTexture(new Vector3(0.5f, 0.5f, 0), n, new Vector2(u1, v0));
				ver[i * 4 + 2] = new VertexPositionNormalTexture(new Vector3(-0.5f, -0.5f, 0), n, new Vector2(u0, v1));
				ver[i * 4 + 3] = new VertexPositionNormalTexture(new Vector3(-0.5f, 0.5f, 0), n, new Vector2(u0, v0));
				for (int j = 0; j < 6; j++)
				{
					// triangleSurfaceBase is offset by this quad's first vertex, so glyph i owns
					// the six indices starting at i*6.
					inds[i * 6 + j] = (short)(i * 4 + VoxelUtil.triangleSurfaceBase[j]);
				}
			}
			vertexBuffer_org = new VertexBuffer(Game1.instance.GraphicsDevice, typeof(VertexPositionNormalTexture), ver.Length, BufferUsage.None);
			vertexBuffer_org.SetData(ver);
			indexBuffer_org = new IndexBuffer(Game1.instance.GraphicsDevice, IndexElementSize.SixteenBits, inds.Length, BufferUsage.None);
			indexBuffer_org.SetData(inds);
		}

		public void PreDraw()
		{
			// The buffers are built on first use, so the font texture and graphics device must be
			// ready by the first draw of any string.
			if (vertexBuffer_org == null)
			{
				Initialize();
			}
			GraphicsDevice d = Game1.instance.GraphicsDevice;
			d.SetVertexBuffer(vertexBuffer);
			d.Indices = indexBuffer;
			Game1.instance.effect.FontTexture = texture2D;
		}

		public void PostDraw()
		{
		}

		public bool Draw(Matrix world, VoxelObjectBase obj, EffectTechnique effect)
		{
			ObjText text = (ObjText)obj;
			if (effect == null)
			{
				effect = Game1.instance.effect.EffectBBText;
			}
			// カメラに向ける回転
			Matrix billboard = Matrix.Invert(Game1.instance.effect.View);
			// Inverting the view gives the camera's orientation; clearing its translation keeps
			// only the rotation that turns each quad toward the camera.
			billboard.Translation = Vector3.Zero;
			billboard = Matrix.CreateScale(text.stringScale) * billboard;
			Game1.instance.effect.SubColor1 = text.stringColor;

			bool ctrlOn = false;
			for (int i = 0; i < text.textData_.Length; i++)
			{
				Matrix mat;
				text.GetWorld(i, out mat);	// 0番目で全ての文字の位置が決まる
				int num = text.textData_[i];
				// A tab toggles between the first and second set of 96 glyphs and is not drawn,
				// but GetWorld has already been called for its index.
				if (num == '\t')
				{
					ctrlOn = !ctrlOn;
					continue;
				}
				if (num == '\n')
				{
					continue;
				}
				// Codes outside 32 to 127 draw as '*'. Example: 'A' (65) becomes glyph 33, or 129
				// after an odd number of tabs, and its indices start at 33*6 = 198.
				if (num < 32 || num > 127)
				{
					num = '*';
				}
				num -= 32;
				if (ctrlOn) num += 96;

				Game1.instance.effect.World = billboard * mat;
				foreach (EffectPass pass in effect.Passes)
				{
					pass.Apply();
					Game1.instance.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, num * 6, 2);
				}
			}
			return true;
		}
	}
}
