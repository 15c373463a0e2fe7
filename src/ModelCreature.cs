/*
 * Builds and draws voxel meshes with MonoGame: creature parts that draw a slice of a buffer, a
 * floor mesh built from terrain data, function blocks with selectable texture variants, and single
 * blocks that index into one shared cube buffer. Each class follows the same protocol: PreDraw
 * binds buffers on Game1.instance.GraphicsDevice, then Draw sets the effect's World matrix, picks
 * a technique when none is passed, and issues DrawIndexedPrimitives per pass before returning a
 * bool. ModelSingleBlockGlobal.Initialize must run before any ModelSingleBlock draws, because
 * those blocks read its buffers and address cubes by fixed 36-index strides.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa
{
	/// <summary>生物用3Dモデルデータ</summary>
    public class ModelCreature : IVoxel
    {
		/// <summary>
		/// Start of this part's triangle range in the index buffer; indexNum_ holds its index
		/// count, and LineOnly flips that count's sign, so a negative value hides the triangles and
		/// leaves only lines.
		/// </summary>
		public int indexFrom { get { return indexFrom_; } }
		public int indexNum { get { return indexNum_; } }
        // VertexとIndexのBufferは使えない場合がある！
        // そのときVertexなどは保持しないからね。
        VertexBuffer vertexBuffer_org;
        IndexBuffer indexBuffer_org;
		/// <summary>
		/// Any id other than ModelCreature makes Draw return true even for the last model.
		/// </summary>
		public void ChangeVoxelId(VoxelId v) { vid = v; }
		protected VoxelId vid = VoxelId.ModelCreature;
        public ModelCreature()
        {
        }
        public VoxelId id { get { return vid; } }
        public VertexBuffer vertexBuffer { get { return vertexBuffer_org; } }
        public IndexBuffer indexBuffer { get { return indexBuffer_org; } }
        public Texture2D texture2D { get { return null; } }
        // VertexBufferやIndexBufferが使えない時はnullにして保持しない
        protected int indexFrom_, indexNum_;
        /// <summary>
        /// The buffers are replaced as a pair: a null vb clears both, even when ib is given. A
        /// negative f keeps the previous range, so a call can update only the buffers and the last
        /// flag; for example, Initialize(-1, 0, true) marks the part as last without touching its
        /// range.
        /// </summary>
        public void Initialize(int f, int num, bool last = false, VertexBuffer vb = null, IndexBuffer ib = null)
        {
            if (vb != null)
            {
                vertexBuffer_org = vb;
                indexBuffer_org = ib;
            }
            else
            {
                vertexBuffer_org = null;
                indexBuffer_org = null;
            }
            if (f >= 0)
            {
                indexFrom_ = f;
                indexNum_ = num;
            }
            lastModel = last;
        }
        private int vertexFrom_Line, indexFrom_Line, indexNum_Line;
        protected bool lastModel;
        /// <summary>
        /// vf is the base vertex added to each line index, and num counts indices at two per line,
        /// so num 24 draws 12 lines.
        /// </summary>
        public void InitializeLine(int vf, int f, int num)
        {
            vertexFrom_Line = vf;
            indexFrom_Line = f;
            indexNum_Line = num;
        }
        public void PreDraw()
        {
            if (vertexBuffer != null)
            {
                GraphicsDevice d = Game1.instance.GraphicsDevice;
                d.SetVertexBuffer(vertexBuffer);
                d.Indices = indexBuffer;
            }
        }
        public void PostDraw() { }
        /// <summary>
        /// Toggles the sign of the triangle count and can be repeated: 36 becomes -36 on true,
        /// stays -36 on a second true, and returns to 36 on false. A zero count never changes.
        /// </summary>
        public void LineOnly(bool tf)
        {
            if (indexNum_ > 0)
            {
                if (tf) indexNum_ = -indexNum_;
            }
            else
            {
                if (!tf) indexNum_ = -indexNum_;
            }
        }
        public bool Draw(Matrix world, VoxelObjectBase obj, EffectTechnique effect = null)
        {
            Game1.instance.effect.World = world;
            // technique
            if (effect == null)
            {
                // Precedence is the black technique first, then the object's own technique, then
                // the effect's current technique.
                if (obj.BlackFlag)
                { effect = Game1.instance.effect.EffectBlack; }
                else if(obj.Effect != null)
                { effect = obj.Effect; }
                else
                { effect = Game1.instance.effect.CurrentTechnique; }
            }
			// Draw
            if (indexNum_ > 0)
            {
                // indexNum_ / 3 triangles are drawn from indexFrom with base vertex 0, so the
                // stored indices are absolute; 36 indices draw 12 triangles.
                foreach (EffectPass pass in effect.Passes)
                {
                    pass.Apply();
                    Game1.instance.GraphicsDevice.DrawIndexedPrimitives(
                        PrimitiveType.TriangleList, 0, indexFrom, indexNum_ / 3);
                }
                // Lines are drawn once after the loop with no Apply of their own, so they use the
                // state of the last pass applied, and they are skipped during the shadow pass.
                if (indexNum_Line > 0 && !Game1.instance.shadow)
                {
                    Game1.instance.GraphicsDevice.DrawIndexedPrimitives(
                        PrimitiveType.LineList, vertexFrom_Line, indexFrom_Line, indexNum_Line / 2);
				}
            }
            else
            {
                // In line-only mode the lines are drawn through every pass, and the shadow flag is
                // not checked.
                if (indexNum_ < 0 && indexNum_Line > 0)
                {
                    foreach (EffectPass pass in effect.Passes)
                    {
                        pass.Apply();
                        Game1.instance.GraphicsDevice.DrawIndexedPrimitives(
                            PrimitiveType.LineList, vertexFrom_Line, indexFrom_Line, indexNum_Line / 2);
                    }
                }
            }
			// next
			if (vid == VoxelId.ModelCreature)
			{
				// False is returned only for the last part while the id is still ModelCreature;
				// every other path returns true.
				if (lastModel)
					return false;
			}
			return true;
        }
    }

    /// <summary>床用モデルデータ</summary>
    public class ModelFloor : IVoxel
    {
        /// <summary>モデル可視範囲</summary>
        VectorInt3 dataSize;
        // VertexとIndexのBufferは使えない場合がある！
        // そのときVertexなどは保持しないからね。
        VertexBuffer vertexBuffer_org;
        IndexBuffer indexBuffer_org;

        public VoxelId id { get { return VoxelId.StandardVoxels; } }
        public VertexBuffer vertexBuffer { get { return vertexBuffer_org; } }
        public IndexBuffer indexBuffer { get { return indexBuffer_org; } }
        public Texture2D texture2D { get { return null; } }

        /// <summary>
        /// Binds without a null check, so it must not run before Initialize has created the
        /// buffers.
        /// </summary>
        public void PreDraw()
        {
            GraphicsDevice d = Game1.instance.GraphicsDevice;
            d.SetVertexBuffer(vertexBuffer);
            d.Indices = indexBuffer;
        }
        public void PostDraw() { }
        public bool Draw(Matrix world, VoxelObjectBase obj, EffectTechnique effect)
        {
            // Before Initialize there is no index buffer, so nothing is drawn. Every path of this
            // method returns false.
            if (indexBuffer == null) return false;
            Game1.instance.effect.World = world;
            // technique
            if (effect == null)
            { effect = Game1.instance.effect.CurrentTechnique; }
			// draw
            foreach (EffectPass pass in effect.Passes)
            {
                pass.Apply();
                // The whole index buffer is drawn from index 0 as triangles.
                Game1.instance.GraphicsDevice.DrawIndexedPrimitives(
                    PrimitiveType.TriangleList, 0, 0, indexBuffer.IndexCount / 3);
            }
			// next
			return false;
        }

        public ModelFloor()
        {
            vertexBuffer_org = null;
            indexBuffer_org = null;
        }
        /// <summary>床用ModelData初期化(軽量化あり) width:可視範囲、zoom:回転用拡大率、optimize:解体・フレーム生成の可否</summary>
        public void Initialize(GraphicsDevice g, VectorInt3 width, byte[] terrain, sbyte[] level,
            float offsetX = 0, float offsetY = 0, float offsetZ = 0, float zoom = 1f, bool optimize = false)
        {
            // createVoxelFloorModel writes new buffers through the out parameters, replacing any
            // from an earlier call.
            dataSize.X = width.X; dataSize.Y = width.Y; dataSize.Z = width.Z;
            VoxelUtil.createVoxelFloorModel(g, dataSize,
                terrain, level,
                out vertexBuffer_org, out indexBuffer_org,
                offsetX, offsetY, offsetZ, zoom, optimize);
        }
        public void Dispose() {}
    }

    /// <summary>特殊ブロック用モデルデータ</summary>
    public class ModelFuncBlock : IVoxel
    {
        // VertexとIndexのBufferは使えない場合がある！
        // そのときVertexなどは保持しないからね。
        VertexBuffer vertexBuffer_org;
        IndexBuffer indexBuffer_org;
        bool viewMode = false;
        const int FuncBlockTexNum = 5;

        public VoxelId id { get { return VoxelId.ModelFuncBlock; } }
        public VertexBuffer vertexBuffer { get { return vertexBuffer_org; } }
        public IndexBuffer indexBuffer { get { return indexBuffer_org; } }
        public Texture2D texture2D { get { return null; } }

        /// <summary>
        /// Returns the previous mode so a caller can restore it. While the mode is on, Draw halves
        /// the triangle count.
        /// </summary>
        public bool SetViewMode(bool tf)
        {
            bool ret = viewMode;
            viewMode = tf;
            return ret;
        }
        /// <summary>FuncBlockTexNum より小さい値 (-1は使用しない)</summary>
        public void SetFunctionBlockTexture(int t) { textureMode = t; }
		/// <summary>
		/// Only the indices are bound here, because Draw sets the vertex buffer itself on each
		/// call.
		/// </summary>
		public void PreDraw() { Game1.instance.GraphicsDevice.Indices = indexBuffer; }
        public void PostDraw() { }
        public bool Draw(Matrix world, VoxelObjectBase obj, EffectTechnique effect)
        {
            Game1.instance.GraphicsDevice.SetVertexBuffer(vertexBuffer);
            // textureMode selects one of the variants built by Refreash; any value outside 0 to
            // FuncBlockTexNum - 1 throws on these array lookups.
            int f = textureIndex[textureMode], n = textureIndexNum[textureMode];
            // Each variant has 24 triangles, and halving leaves the first 12, which form the inner
            // palette cube, so the textured shell is dropped.
            if(viewMode) { n /= 2; }
            Game1.instance.effect.World = world;
            // technique
            if (effect == null)
            {
                effect = Game1.instance.effect.CurrentTechnique;
            }
            // draw
			foreach (EffectPass pass in effect.Passes)
            {
                pass.Apply();
                Game1.instance.GraphicsDevice.DrawIndexedPrimitives(
                    PrimitiveType.TriangleList, 0, f, n);
            }
			return true;
        }
        int paletteNo = 1;
        /// <summary>
        /// Per-variant start index and triangle count, both filled by Refreash.
        /// </summary>
        int[] textureIndex = new int[FuncBlockTexNum], textureIndexNum = new int[FuncBlockTexNum];
        int textureMode = FuncBlockTexNum - 1; //パレットのみ
        public ModelFuncBlock() { }
        /// <summary>
        /// Builds FuncBlockTexNum variants, each an inner cube with palette coordinates plus a
        /// slightly larger textured shell. Every variant writes 48 vertices and 72 indices, so five
        /// variants fill the 360-entry index array exactly.
        /// </summary>
        public void Refreash(int palette)
        {
            int vn = 6 * 4, inx = 6 * 6;
            // 超直方体Vertex
            VertexPositionNormalTexture[] ver = new VertexPositionNormalTexture[(vn+48) * FuncBlockTexNum];
            // 超直方体index
            short[] inds = new short[inx + 12 * 24 + inx];
            // 地面& 地面他のoffsetx&y
            float[] u = new float[] { 64, 64, 0, 0 };
            // Corner coordinates in pixels on a 512-pixel atlas. Variant q shifts u by 64 * q; for
            // q = 1, u becomes 128 or 64 (0.25 or 0.125), and v becomes 224 or 160 (0.4375 or
            // 0.3125).
            float[] v = new float[] { 224, 160, 224, 160 };
            // 超Index番地
            short indof = 0; int vi = 0, ii = 0;
            // indof keeps counting across all variants, so the indices are absolute and Draw can
            // use base vertex 0.
            for (int q = 0; q < FuncBlockTexNum; q++)
            {
                // データ準備完了後各ブロックのIndex開始番地を測るためにindexGenの値を変更してはならない
                int indexGen = ii;
                textureIndex[q] = ii;
                // ブロックを取る
                for (int j = 0; j < 6; j++)
                {
                    //共通部分頂点
                    for (int i = 0; i < 4; i++)
                    {
                        int verno = VoxelUtil.verticesNo[j * 4 + i];
                        ver[vi] = new VertexPositionNormalTexture(
                            new Vector3(VoxelUtil.verticesBase[verno * 3] / 2f,
                                VoxelUtil.verticesBase[verno * 3 + 1] / 2f,
                                VoxelUtil.verticesBase[verno * 3 + 2] / 2f),
                            new Vector3(VoxelUtil.normalsBase[verno * 3],
                                VoxelUtil.normalsBase[verno * 3 + 1],
                                VoxelUtil.normalsBase[verno * 3 + 2]),
                            VoxelUtil.defaultTexturePalette(palette));
                        vi++;
                    }
                    // Index
                    for (int i = 0; i < 6; i++)
                    {
                        // triangleSurfaceBase gives face j's six local corner numbers, and indof
                        // moves them onto this face's four vertices.
                        inds[ii] = (short)(VoxelUtil.triangleSurfaceBase[j * 6 + i] + indof);
                        ii++;
                    }
                    indof += 4;
                }
                for (int j = 0; j < 6; j++)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        int verno = VoxelUtil.verticesNo[j * 4 + i];
                        // Dividing by 1.98 instead of 2 makes the shell about 1% larger, so it
                        // sits just outside the inner cube.
                        ver[vi] = new VertexPositionNormalTexture(
                            new Vector3(VoxelUtil.verticesBase[verno * 3] / 1.98f,
                                VoxelUtil.verticesBase[verno * 3 + 1] / 1.98f,
                                VoxelUtil.verticesBase[verno * 3 + 2] / 1.98f),
                            new Vector3(VoxelUtil.normalsBase[verno * 3],
                                VoxelUtil.normalsBase[verno * 3 + 1],
                                VoxelUtil.normalsBase[verno * 3 + 2]),
                            new Vector2((u[i] + 64 * q) / 512f, v[i] / 512f));
                        vi++;
                    }
                    // Index
                    for (int i = 0; i < 6; i++)
                    {
                        inds[ii] = (short)(VoxelUtil.triangleSurfaceBase[j * 6 + i] + indof);
                        ii++;
                    }
                    indof += 4;
                }
                // 三角形の数で格納
                textureIndexNum[q] = (ii - indexGen) / 3;
            }
            // Every call creates new buffers, so Refreash (through Initialize) must run before
            // Draw.
            vertexBuffer_org = new VertexBuffer(Game1.instance.GraphicsDevice,
				typeof(VertexPositionNormalTexture), ver.Length, BufferUsage.None);
            vertexBuffer.SetData(ver);
            indexBuffer_org = new IndexBuffer(Game1.instance.GraphicsDevice,
                IndexElementSize.SixteenBits, inds.Length, BufferUsage.None);
            indexBuffer.SetData(inds);
            // パレットをメモ
            paletteNo = palette;
        }
        public void Dispose() { }
		public void Initialize(int palno)
		{
			Refreash(palno);
		}
    }

    /// <summary>1ブロック用モデルデータ</summary>
    public class ModelSingleBlock : IVoxel
	{
		private int paletteNo = 1;
		private int indexFrom = 0;
		private int indexCount = 12;
		public bool drawShadowFlag = true;


		public VoxelId id { get { return VoxelId.SingleVoxel; } }
		/// <summary>
		/// Has no buffers of its own and reads the shared ones from
		/// Game1.instance.modelSingleBlockGlobal.
		/// </summary>
		public VertexBuffer vertexBuffer { get { return Game1.instance.modelSingleBlockGlobal.vertexBuffer; } }
        public IndexBuffer indexBuffer { get { return Game1.instance.modelSingleBlockGlobal.indexBuffer; } }
        public Texture2D texture2D { get { return null; } }
		/// <summary>1ブロックだけの床</summary>
		public void DrawFloorOnly(bool tf)
		{
			// The start is recomputed from paletteNo, so a textured offset is kept. With tf set,
			// drawing starts 18 indices into the cube, which is its fourth face at six indices per
			// face, and covers 2 triangles.
			indexFrom = paletteNo * 6 * 6;
			indexCount = 12;
			if ( tf ) {
				indexFrom += 18;
				indexCount = 2;
			}
		}

		public void PreDraw()
		{
			// With drawShadowFlag off, the shadow pass binds nothing here and Draw draws nothing.
			if(!drawShadowFlag && Game1.instance.shadow){
				return;
			}
			GraphicsDevice d = Game1.instance.GraphicsDevice;
			d.SetVertexBuffer(vertexBuffer);
			d.Indices = indexBuffer;
		}
		public void PostDraw() { }
		public bool Draw(Matrix world, VoxelObjectBase obj, EffectTechnique effect)
		{
			if(!drawShadowFlag && Game1.instance.shadow){ // 影を付けない
				return true;
			}
			Game1.instance.effect.World = world;
			// technique
			if (effect == null) {
				effect = Game1.instance.effect.CurrentTechnique;
			}
			// draw
			foreach (EffectPass pass in effect.Passes)
			{
				pass.Apply();
				// indexCount is a triangle count: 12 covers all six faces of a cube.
				Game1.instance.GraphicsDevice.DrawIndexedPrimitives(
					PrimitiveType.TriangleList, 0, indexFrom, indexCount);
			}

			return true;
		}
		public void Dispose() {}
        public void Initialize(int palno, bool texturedBlock = false)
        {
            paletteNo = palno;
            // Textured cubes follow all the palette cubes in the shared buffer. For example, with
            // palno 3 and N palette entries, paletteNo becomes N + 3 and the start index is 36 *
            // (N + 3).
            if (texturedBlock) { paletteNo += VoxelUtil.defaultPalette.Length; }
            indexFrom = paletteNo * 6 * 6;
            indexCount = 12;
        }
    }


    /// <summary>1ブロック用モデルデータ</summary>
    public class ModelSingleBlockGlobal : IVoxel
    {
        VertexBuffer vertexBuffer_org;
        IndexBuffer indexBuffer_org;

        public VoxelId id { get { return VoxelId.SingleVoxel; } }
        public VertexBuffer vertexBuffer { get { return vertexBuffer_org; } }
        public IndexBuffer indexBuffer { get { return indexBuffer_org; } }
        public Texture2D texture2D { get { return null; } }
        public void PreDraw()
        {
            GraphicsDevice d = Game1.instance.GraphicsDevice;
            d.SetVertexBuffer(vertexBuffer);
            d.Indices = indexBuffer;
        }
        public void PostDraw() { }
        public bool Draw(Matrix world, VoxelObjectBase obj,EffectTechnique effect)
        {
            Game1.instance.effect.World = world;
            // technique
            if (effect == null)
            {
                effect = Game1.instance.effect.CurrentTechnique;
            }
            // draw
            foreach (EffectPass pass in effect.Passes)
            {
                pass.Apply();
                // Draws every cube in the buffer at the same world matrix.
                Game1.instance.GraphicsDevice.DrawIndexedPrimitives(
                    PrimitiveType.TriangleList, 0, 0, indexBuffer.IndexCount / 3);
            }

            return true;
        }
        public ModelSingleBlockGlobal(){
			vertexBuffer_org = null;
			indexBuffer_org = null;
		}
		/// <summary>
		/// Lays out one 24-vertex, 36-index cube per palette entry and then 16 textured cubes. This
		/// order and stride are what ModelSingleBlock relies on when it computes paletteNo * 36.
		/// </summary>
		public void Initialize()
		{
            // 超直方体Vertex
            VertexPositionNormalTexture[] ver = new VertexPositionNormalTexture[
                24 * VoxelUtil.defaultPalette.Length + 24 * 16];
            // 超直方体index
            short[] inds = new short[36 * VoxelUtil.defaultPalette.Length + 36 * 16];
            // 超Index番地
            short indof = 0; int vi = 0, ii = 0;
			// non textured block
            for (int k = 0; k < VoxelUtil.defaultPalette.Length; k++)
            {
                for (int j = 0; j < 6; j++)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        int verno = VoxelUtil.verticesNo[j * 4 + i];
                        ver[vi] = new VertexPositionNormalTexture(
                            new Vector3(VoxelUtil.verticesBase[verno * 3] / 2f,
                                VoxelUtil.verticesBase[verno * 3 + 1] / 2f,
                                VoxelUtil.verticesBase[verno * 3 + 2] / 2f),
                            new Vector3(VoxelUtil.normalsBase[verno * 3],
                                VoxelUtil.normalsBase[verno * 3 + 1],
                                VoxelUtil.normalsBase[verno * 3 + 2]),
                            VoxelUtil.defaultTexturePalette(k));
                        vi++;
                    }
                    // Index
                    for (int i = 0; i < 6; i++)
                    {
                        inds[ii] = (short)(VoxelUtil.triangleSurfaceBase[j * 6 + i] + indof);
                        ii++;
                    }
                    indof += 4;
                }
            }
			// textured block
            for (int k = 0; k < 16; k++) {
                for (int j = 0; j < 6; j++) {
                    for (int i = 0; i < 4; i++) {
                        int verno = VoxelUtil.verticesNo[j * 4 + i];
                        // Multiplying by 20 before halving makes these cubes 20 times the size of
                        // the palette cubes. Texture coordinates come per corner from
                        // defaultTextureVector.
                        ver[vi] = new VertexPositionNormalTexture(
                            new Vector3(VoxelUtil.verticesBase[verno * 3] * 20 / 2f,
                                VoxelUtil.verticesBase[verno * 3 + 1] * 20 / 2f,
                                VoxelUtil.verticesBase[verno * 3 + 2] * 20 / 2f),
                            new Vector3(VoxelUtil.normalsBase[verno * 3],
                                VoxelUtil.normalsBase[verno * 3 + 1],
                                VoxelUtil.normalsBase[verno * 3 + 2]),
                            VoxelUtil.defaultTextureVector(k, j * 4 + i));
                        vi++;
                    }
                    // Index
                    for (int i = 0; i < 6; i++) {
                        inds[ii] = (short)(VoxelUtil.triangleSurfaceBase[j * 6 + i] + indof);
                        ii++;
                    }
                    indof += 4;
                }
            }
            // Every call replaces the buffers that the ModelSingleBlock instances read.
            vertexBuffer_org = new VertexBuffer(Game1.instance.GraphicsDevice,
				typeof(VertexPositionNormalTexture), ver.Length, BufferUsage.None);
            vertexBuffer.SetData(ver);
            indexBuffer_org = new IndexBuffer(Game1.instance.GraphicsDevice,
                IndexElementSize.SixteenBits, inds.Length, BufferUsage.None);
            indexBuffer.SetData(inds);
        }
        public void Dispose() { }
    }
}
