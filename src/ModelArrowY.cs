/*
 * Builds and draws a flat arrow model: an outline 12 units wide and 14 tall, with a head pointing
 * toward negative Y and a notched tail, extruded 2.4 units along Z. Initialize fills a vertex
 * buffer and an index buffer on the game's graphics device. PreDraw binds those buffers to the
 * device. Draw sets the shared effect's world matrix and issues one indexed triangle-list call per
 * effect pass. The required order is therefore Initialize once, then PreDraw before each Draw. No
 * texture is supplied, and the vertices carry texture coordinates taken from palette entries 58 to
 * 60.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa
{
    //=================================================================================================
    class ModelArrowY : IVoxel
    {
        /// <summary>
        /// Created in Initialize and null until then, so PreDraw and Draw need Initialize to have
        /// run first.
        /// </summary>
        private VertexBuffer vertexBuffer_org;
        private IndexBuffer indexBuffer_org;

        public VoxelId id
        {
            get { return VoxelId.ModelArrow; }
        }

        public VertexBuffer vertexBuffer
        {
            get { return this.vertexBuffer_org; }
        }

        public IndexBuffer indexBuffer
        {
            get { return this.indexBuffer_org; }
        }

        /// <summary>
        /// Always null; the model supplies no texture of its own.
        /// </summary>
        public Texture2D texture2D
        {
            get { return null; }
        }

        /// <summary>
        /// Draw does not bind any buffers itself, so this must run before it, with nothing
        /// rebinding the device's buffers in between.
        /// </summary>
        public void PreDraw()
        {
            GraphicsDevice graphicsDevice = Game1.instance.GraphicsDevice;
            graphicsDevice.SetVertexBuffer(this.vertexBuffer);
            graphicsDevice.Indices = this.indexBuffer;
        }

        public void PostDraw()
        {
        }

        /// <summary>
        /// Points the shared effect's World at the given matrix and falls back to the effect's
        /// current technique when none is passed. It then draws all 28 triangles once per pass (84
        /// indices / 3) and always returns true.
        /// </summary>
        public bool Draw(Matrix world, VoxelObjectBase obj, EffectTechnique effect)
        {
            Game1.instance.effect.World = world;

            if (effect == null)
            {
                effect = Game1.instance.effect.CurrentTechnique;
            }
            foreach (EffectPass pass in effect.Passes)
            {
                pass.Apply();
                Game1.instance.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, indexBuffer_org.IndexCount / 3);
            }
            return true;
        }

        public void Dispose()
        {
        }

        public void Initialize()
        {
            // Two copies of the same eight-point outline: indices 0-7 lie at z = -1.2 with normals
            // facing -Z, and 8-15 lie at z = +1.2 facing +Z. Point 0 (0,-7) is the tip, 1 and 7
            // are the wing ends at x = ±6, and 2 and 6 are where the shaft meets the head at x =
            // ±2.5. Points 3 and 5 are the tail corners at y = 7, and 4 (0,5) is the tail notch.
            VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[]{
                new VertexPositionNormalTexture(new Vector3(0,-7,-1.2f),new Vector3(0,0,-1),VoxelUtil.defaultTexturePalette(60)),
                new VertexPositionNormalTexture(new Vector3(-6,  0,-1.2f),new Vector3(0,0,-1),VoxelUtil.defaultTexturePalette(59)),
                new VertexPositionNormalTexture(new Vector3(-2.5f,0,-1.2f),new Vector3(0,0,-1),VoxelUtil.defaultTexturePalette(59)),
                new VertexPositionNormalTexture(new Vector3(-2.5f, 7,-1.2f),new Vector3(0,0,-1),VoxelUtil.defaultTexturePalette(58)),
                new VertexPositionNormalTexture(new Vector3(   0, 5,-1.2f),new Vector3(0,0,-1),VoxelUtil.defaultTexturePalette(58)),
                new VertexPositionNormalTexture(new Vector3( 2.5f, 7,-1.2f),new Vector3(0,0,-1),VoxelUtil.defaultTexturePalette(58)),
                new VertexPositionNormalTexture(new Vector3( 2.5f,0,-1.2f),new Vector3(0,0,-1),VoxelUtil.defaultTexturePalette(59)),
                new VertexPositionNormalTexture(new Vector3(  6,  0,-1.2f),new Vector3(0,0,-1),VoxelUtil.defaultTexturePalette(59)),

                new VertexPositionNormalTexture(new Vector3(0,-7, 1.2f),new Vector3(0,0, 1),VoxelUtil.defaultTexturePalette(60)),
                new VertexPositionNormalTexture(new Vector3(-6,  0, 1.2f),new Vector3(0,0, 1),VoxelUtil.defaultTexturePalette(59)),
                new VertexPositionNormalTexture(new Vector3(-2.5f,0, 1.2f),new Vector3(0,0, 1),VoxelUtil.defaultTexturePalette(59)),
                new VertexPositionNormalTexture(new Vector3(-2.5f, 7, 1.2f),new Vector3(0,0, 1),VoxelUtil.defaultTexturePalette(58)),
                new VertexPositionNormalTexture(new Vector3(   0, 5, 1.2f),new Vector3(0,0, 1),VoxelUtil.defaultTexturePalette(58)),
                new VertexPositionNormalTexture(new Vector3( 2.5f, 7, 1.2f),new Vector3(0,0, 1),VoxelUtil.defaultTexturePalette(58)),
                new VertexPositionNormalTexture(new Vector3( 2.5f,0, 1.2f),new Vector3(0,0, 1),VoxelUtil.defaultTexturePalette(59)),
                new VertexPositionNormalTexture(new Vector3(  6,  0, 1.2f),new Vector3(0,0, 1),VoxelUtil.defaultTexturePalette(59)),
            };

            // Six triangles fill each face, and the +Z face lists them with reversed winding so
            // both faces point outward; for example 0,2,1 becomes 8,9,10. The last 16 triangles
            // join each outline edge i to i+1, wrapping 7 back to 0, with two triangles spanning
            // both faces to form the side walls.
            short[] indices = new short[]{
                0,2,1,
                0,6,2,
                0,7,6,
                2,4,3,
                2,6,4,
                4,6,5,

                0+8,1+8,2+8,
                0+8,2+8,6+8,
                0+8,6+8,7+8,
                2+8,3+8,4+8,
                2+8,4+8,6+8,
                4+8,5+8,6+8,

                0,1,1+8,
                0,1+8,0+8,
                1,2+8,1+8,
                1,2,2+8,
                2,3+8,2+8,
                2,3,3+8,
                3,4,3+8,
                4,4+8,3+8,
                4,5,5+8,
                4,5+8,4+8,
                5,6,5+8,
                6,6+8,5+8,
                6,7,6+8,
                7,7+8,6+8,
                0,0+8,7,
                7,0+8,7+8
            };

            // Buffer sizes come from the array lengths, and Draw takes its triangle count from the
            // index buffer, so changing the arrays needs no other edit.
            this.vertexBuffer_org = new VertexBuffer(Game1.instance.GraphicsDevice, typeof(VertexPositionNormalTexture), vertices.Length, BufferUsage.None);
            this.vertexBuffer.SetData<VertexPositionNormalTexture>(vertices);
            // Sixteen-bit indices suffice because the highest index used is 15.
            this.indexBuffer_org = new IndexBuffer(Game1.instance.GraphicsDevice, IndexElementSize.SixteenBits, indices.Length, BufferUsage.None);
            this.indexBuffer.SetData<short>(indices);
        }
    }
}
