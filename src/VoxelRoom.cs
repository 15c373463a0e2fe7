/*
 * Draws a textured box around the voxel space from a single square quad. The constructor builds
 * that quad as the floor at y = -blocks/2, spanning ±blocks/2 in X and Z. It also stores rotations
 * that carry the quad onto the other faces. PreDraw binds the quad's buffers and the frame texture
 * to the shared unlit effect, so it must run before Draw. Draw redraws the quad once per face and
 * turns the whole box one more degree about Z on each call.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa {
	class VoxelRoom : IVoxel {
		public VoxelId id { get { return VoxelId.VoxelRoom; } }
		/// <summary>
		/// The interface buffers report null; the real buffers are the _org fields, which PreDraw
		/// binds itself.
		/// </summary>
		public VertexBuffer vertexBuffer { get { return null; } }
		public IndexBuffer indexBuffer { get { return null; } }
		public Texture2D texture2D { get { return null; } }

		VertexBuffer vertexBuffer_org;
		IndexBuffer indexBuffer_org;

		Matrix[] surfaceMat = new Matrix[5];
		Texture2D wakuTex;
		int count;

		public VoxelRoom(GraphicsDevice g, int blocks) {
			float fv = (float)blocks / 2f;
			wakuTex = Utils.ContentLoad<Texture2D>("waku");
			// Texture coordinates run from 0 to blocks, giving one texture unit per block across
			// the face.
			VertexPositionTexture[] vertices = new VertexPositionTexture[] {
				new VertexPositionTexture(new Vector3(-fv, -fv, -fv), new Vector2(0, blocks)),
				new VertexPositionTexture(new Vector3(-fv, -fv, fv), new Vector2(0, 0)),
				new VertexPositionTexture(new Vector3(fv, -fv, fv), new Vector2(blocks, 0)),
				new VertexPositionTexture(new Vector3(fv, -fv, -fv), new Vector2(blocks, blocks)),
			};
			short[] indexz = new short[] { 0, 2, 1, 0, 3, 2, };
			vertexBuffer_org = new VertexBuffer(g, VertexPositionTexture.VertexDeclaration, vertices.Length, BufferUsage.None);
			vertexBuffer_org.SetData(vertices);
			indexBuffer_org = new IndexBuffer(g, IndexElementSize.SixteenBits, indexz.Length, BufferUsage.None);
			indexBuffer_org.SetData(indexz);

			// Rotations of 90, 180 and 270 degrees about X move the floor onto a wall, the ceiling
			// and the opposite wall. The two Z rotations are combined in Draw to give the
			// remaining walls.
			surfaceMat[0] = Matrix.CreateRotationX((float)(90 *  (Math.PI/ 180)));
			surfaceMat[1] = Matrix.CreateRotationX((float)(180 *  (Math.PI/ 180)));
			surfaceMat[2] = Matrix.CreateRotationX((float)(270 *  (Math.PI/ 180)));
			surfaceMat[3] = Matrix.CreateRotationZ((float)(90 *  (Math.PI/ 180)));
			surfaceMat[4] = Matrix.CreateRotationZ((float)(180 *  (Math.PI/ 180)));
		}

		public void Dispose() {
			
		}

		public void PreDraw() {
			var dev = Game1.instance.GraphicsDevice;
			BasicEffect effect = Game1.instance.noLightningEffect;
			effect.TextureEnabled = true;
			effect.Texture = wakuTex;
			dev.SetVertexBuffer(vertexBuffer_org);
			dev.Indices = indexBuffer_org;
		}

		public void PostDraw() {
			
		}


		public bool Draw(Matrix world, VoxelObjectBase obj, EffectTechnique effect) {
			var dev = Game1.instance.GraphicsDevice;
			BasicEffect basicEffect = Game1.instance.noLightningEffect;

			Vector3 dir;
			dir.X = 0;
			dir.Y = 0;
			dir.Z = 0;
			// count grows by one per Draw call, and 0.0174532925... is pi/180. The box therefore
			// turns count degrees about Z, for example 90 degrees on the 90th call.
			count++;
			Matrix rot = Matrix.CreateRotationZ((float)(0.017453292519943295 * count));
			Matrix pos = Matrix.CreateTranslation(dir);
			Matrix mat = Matrix.Identity;
			foreach ( var pass in basicEffect.CurrentTechnique.Passes ) {
				basicEffect.World = mat * rot * pos;
				pass.Apply();
				// The quad has 6 indices, so each draw emits 6 / 3 = 2 triangles.
				dev.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, indexBuffer_org.IndexCount / 3);
			}
			mat = surfaceMat[0];
			foreach ( var pass in basicEffect.CurrentTechnique.Passes ) {
				basicEffect.World = mat * rot * pos;
				pass.Apply();
				dev.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, indexBuffer_org.IndexCount / 3);
			}

			mat = surfaceMat[1];
			foreach ( var pass in basicEffect.CurrentTechnique.Passes ) {
				basicEffect.World = mat * rot * pos;
				pass.Apply();
				dev.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, indexBuffer_org.IndexCount / 3);
			}

			mat = surfaceMat[2];
			foreach ( var pass in basicEffect.CurrentTechnique.Passes ) {
				basicEffect.World = mat * rot * pos;
				pass.Apply();
				dev.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, indexBuffer_org.IndexCount / 3);
			}

			mat = surfaceMat[3];
			foreach ( var pass in basicEffect.CurrentTechnique.Passes ) {
				basicEffect.World = mat * rot * pos;
				pass.Apply();
				dev.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, indexBuffer_org.IndexCount / 3);
			}

			// mat still holds surfaceMat[3] here, so this applies 180 degrees and then 90 degrees
			// about Z, 270 in total. That reaches the wall opposite the one surfaceMat[3] gives.
			mat = surfaceMat[4] * mat;
			foreach ( var pass in basicEffect.CurrentTechnique.Passes ) {
				basicEffect.World = mat * rot * pos;
				pass.Apply();
				dev.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, indexBuffer_org.IndexCount / 3);
			}

			return true;

		}
	}
}
