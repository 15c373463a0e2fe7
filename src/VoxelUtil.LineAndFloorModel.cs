/*
 * Builds XNA/MonoGame triangle meshes from voxel data. CreateLineModel walks a 3D byte grid and
 * adds a face wherever a non-zero voxel borders a transparent palette colour or the grid edge.
 * createVoxelFloorModel walks one terrain layer and raises each cell into a column of height
 * `level`. Faces go into lists of VertexPositionNormalTexture and 16-bit indices; if the caller
 * supplies those lists, the geometry stays in them, and otherwise it is copied into GPU buffers.
 * The addSurface family appends one quad per call, and addSurface2 and addSurface4 can reuse
 * vertices through a per-corner slot array. These methods share static state: optPointOffset,
 * which each builder recomputes for its grid width before adding faces, and the four-entry
 * surfacePoint scratch.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;

namespace VelroRa
{
	/// <summary>
	/// 立方体生成アルゴリズムで使用する各種パラメーター
	/// </summary>
	internal partial class VoxelUtil
	{
		/// <summary>
		/// 地面の厚み
		/// </summary>

		/// <summary>
		/// グリッドのモデルを生成する
		/// </summary>
		/// <param name="g">グラフィックスデバイス</param>
		/// <param name="width">水平方向の座標数</param>
		/// <param name="vdat">立方体配列</param>
		/// <param name="pal">色配列</param>
		/// <param name="vertexBuffer">返却用頂点バッファ</param>
		/// <param name="indexBuffer">返却用インデックスバッファ</param>
		/// <param name="offsetX">座標X</param>
		/// <param name="offsetY">座標Y</param>
		/// <param name="offsetZ">座標Z</param>
		/// <param name="zoom">拡大率</param>
		/// <param name="ovBuf">--</param>
		/// <param name="oiBuf">--</param>
		/// <returns>true=成功,false=失敗</returns>
		public static bool CreateLineModel(GraphicsDevice g, VectorInt3 width, byte[] vdat, Color[] pal, out VertexBuffer vertexBuffer, out IndexBuffer indexBuffer,
			float offsetX = 0.0f, float offsetY = 0.0f, float offsetZ = 0.0f, float zoom = 1.0f, List<VertexPositionNormalTexture> ovBuf = null, List<UInt16> oiBuf = null)
		{
			// When the caller passes a vertex list, faces are appended to it and vertex numbering
			// continues from its Count, held in bufSize; every add call returns the next free
			// vertex number, which is fed back into the next call.
			List<VertexPositionNormalTexture> outVertices = (ovBuf == null) ? new List<VertexPositionNormalTexture>() : ovBuf;
			List<UInt16> outIndices = (oiBuf == null) ? new List<UInt16>() : oiBuf;
			int bufSize = outVertices.Count;
			Vector3 v3;
			int offsb;
			// The lattice has (X+1)(Y+1)(Z+1) corners with 3 slots each; a 2×2×2 grid gives 27
			// corners and 81 slots. pointChkBuf holds six slabs of that size, matching the dir *
			// obt slab choice in addSurface2 and addSurface4, and 0 marks an empty slot.
			int maxPointNum = (width.X + 1) * (width.Y + 1) * (width.Z + 1) * 3;
			int[] pointChkBuf = new int[maxPointNum * 6];

			// Converts each of the 24 face-corner offsets in verticesOpt into a slot offset for
			// this width. This must run before any face is added, because the add methods read
			// optPointOffset and its values depend on width. Example: with width.X=3 and
			// width.Y=2, corner (1,1,1) gives ((1*3+1)*4+1)*3 = 51.
			for (int ii = 0; ii < 24; ii++)
			{
				optPointOffset[ii] = ((verticesOpt[ii * 3 + 2] * (width.Y + 1) + verticesOpt[ii * 3 + 1]) * (width.X + 1) + verticesOpt[ii * 3 + 0]) * 3;
			}

			for (int z = 0; z < width.Z; z++)
			{
				v3.Z = (float)z + offsetZ;
				for (int y = 0; y < width.Y; y++)
				{
					v3.Y = (float)y + offsetY;
					// vdat is laid out with x fastest, then y, then z. offsb is the slot offset of
					// the lattice corner at (x,y,z), three slots per corner.
					int offs1 = ((z * width.Y) + y) * width.X;
					offsb = ((z * (width.Y + 1)) + y) * (width.X + 1) * 3;
					for (int x = 0; x < width.X; x++)
					{
						v3.X = (float)x + offsetX;
						// Voxel bytes are palette numbers, and a value of 0 produces no faces.
						if (vdat[offs1 + x] != 0)
						{ // Not a zero element
							int paletteNo = vdat[offs1 + x];
							if (paletteNo != 0)
							{
								// Each of the six faces is added only where the neighbour's
								// palette colour has alpha 0 or the voxel is on the grid edge, so
								// faces between two opaque voxels are dropped. Neighbour steps are
								// ±1 for x, ±width.X for y and ±width.X*width.Y for z, and each
								// neighbour byte must index inside pal.
								if (x > 0)
								{
									if (pal[vdat[offs1 + (x - 1)]].A == 0)
									{
										bufSize = addSurfaceLine(bufSize, outVertices, outIndices, EnumSurface.Left, v3, paletteNo, zoom, pointChkBuf, maxPointNum, offsb);
									}
								}
								else
								{ // A zero or no more
									bufSize = addSurfaceLine(bufSize, outVertices, outIndices, EnumSurface.Left, v3, paletteNo, zoom, pointChkBuf, maxPointNum, offsb);
								}
								if (x < (width.X - 1))
								{
									if (pal[vdat[offs1 + (x + 1)]].A == 0)
									{
										bufSize = addSurfaceLine(bufSize, outVertices, outIndices, EnumSurface.Right, v3, paletteNo, zoom, pointChkBuf, maxPointNum, offsb);
									}
								}
								else
								{ // A zero or no more
									bufSize = addSurfaceLine(bufSize, outVertices, outIndices, EnumSurface.Right, v3, paletteNo, zoom, pointChkBuf, maxPointNum, offsb);
								}
								if (y > 0)
								{
									if (pal[vdat[offs1 + (x - width.X)]].A == 0)
									{
										bufSize = addSurfaceLine(bufSize, outVertices, outIndices, EnumSurface.Front, v3, paletteNo, zoom, pointChkBuf, maxPointNum, offsb);
									}
								}
								else
								{ // A zero or no more
									bufSize = addSurfaceLine(bufSize, outVertices, outIndices, EnumSurface.Front, v3, paletteNo, zoom, pointChkBuf, maxPointNum, offsb);
								}
								if (y < (width.Y - 1))
								{
									if (pal[vdat[offs1 + (x + width.X)]].A == 0)
									{
										bufSize = addSurfaceLine(bufSize, outVertices, outIndices, EnumSurface.Back, v3, paletteNo, zoom, pointChkBuf, maxPointNum, offsb);
									}
								}
								else
								{ // A zero or no more
									bufSize = addSurfaceLine(bufSize, outVertices, outIndices, EnumSurface.Back, v3, paletteNo, zoom, pointChkBuf, maxPointNum, offsb);
								}
								if (z > 0)
								{
									if (pal[vdat[offs1 + (x - width.X * width.Y)]].A == 0)
									{
										bufSize = addSurfaceLine(bufSize, outVertices, outIndices, EnumSurface.Bottom, v3, paletteNo, zoom, pointChkBuf, maxPointNum, offsb);
									}
								}
								else
								{ // A zero or no more
									bufSize = addSurfaceLine(bufSize, outVertices, outIndices, EnumSurface.Bottom, v3, paletteNo, zoom, pointChkBuf, maxPointNum, offsb);
								}
								if (z < (width.Z - 1))
								{
									if (pal[vdat[offs1 + (x + width.X * width.Y)]].A == 0)
									{
										bufSize = addSurfaceLine(bufSize, outVertices, outIndices, EnumSurface.Top, v3, paletteNo, zoom, pointChkBuf, maxPointNum, offsb);
									}
								}
								else
								{ // A zero or no more
									bufSize = addSurfaceLine(bufSize, outVertices, outIndices, EnumSurface.Top, v3, paletteNo, zoom, pointChkBuf, maxPointNum, offsb);
								}
							}
						}
						// offsb advances for empty voxels too, so it stays on corner (x+1,y,z).
						// The row's extra lattice corner is passed over because offsb is
						// recomputed for every row.
						offsb += 3;
					}
				}
			}
			pointChkBuf = null;

			// With a caller-supplied vertex list, no GPU buffers are made; the faces stay in the
			// lists for the caller.
			if(ovBuf != null)
			{   // A buffer without preservation.
				vertexBuffer = null;
				indexBuffer = null;
				return true;
			}

			// An empty model yields null buffers rather than zero-length ones, and true is
			// returned either way. Indices are 16-bit, so vertex numbers above 65535 wrap when
			// cast.
			if (outVertices.Count!=0)
			{
				vertexBuffer = new VertexBuffer(g, typeof(VertexPositionNormalTexture), outVertices.Count, BufferUsage.None);
				vertexBuffer.SetData(outVertices.ToArray());

				indexBuffer = new IndexBuffer(g, IndexElementSize.SixteenBits, outIndices.Count, BufferUsage.None);
				indexBuffer.SetData(outIndices.ToArray());
			}
			else
			{
				vertexBuffer = null;
				indexBuffer = null;
			}
			return true;
		}

		/// <summary>
		/// Terrain values 0 and 1 give no geometry, and a value of 2 or more selects palette entry
		/// terrain-2. level supplies the column height h, which is passed to addSurface3.
		/// </summary>
		public static bool createVoxelFloorModel(GraphicsDevice g, VectorInt3 width, byte[] terrain, sbyte[] level,
			out VertexBuffer vertexBuffer, out IndexBuffer indexBuffer, float offsetX = 0.0f, float offsetY = 0.0f, float offsetZ = 0.0f, float zoom = 1.0f,
			bool optimize = true, List<VertexPositionNormalTexture> ovBuf = null, List<UInt16> oiBuf = null)
		{
			List<VertexPositionNormalTexture> outVertices = (ovBuf == null) ? new List<VertexPositionNormalTexture>() : ovBuf;
			List<UInt16> outIndices = (oiBuf == null) ? new List<UInt16>() : oiBuf;
			int bufSize = outVertices.Count;
			Vector3 v3;
			int offsb;
			int maxPointNum = (width.X + 1) * (width.Y + 1) * (width.Z + 1) * 3;
			int[] pointChkBuf = new int[maxPointNum * 6];

			for (int ii = 0; ii < 24; ii++)
			{
				optPointOffset[ii] = ((verticesOpt[ii * 3 + 2] * (width.Y + 1) + verticesOpt[ii * 3 + 1]) * (width.X + 1) + verticesOpt[ii * 3 + 0]) * 3;
			}

			// Only the z = 0 layer is read. width.Z still sizes the slot array and decides which
			// Top branch runs.
			for (int z = 0; z < 1; z++)
			{
				v3.Z = (float)z + offsetZ;
				for (int y = 0; y < width.Y; y++)
				{
					v3.Y = (float)y + offsetY;
					int offs1 = ((z * width.Y) + y) * width.X;
					offsb = ((z * (width.Y + 1)) + y) * (width.X + 1) * 3;
					for (int x = 0; x < width.X; x++)
					{
						v3.X = (float)x + offsetX;
						if ((terrain[offs1 + x]!=0) && (terrain[offs1 + x] > 1) )
						{
							// Example: a terrain value of 5 selects palette entry 3.
							int paletteNo = terrain[offs1 + x] - 2;
							int h = level[offs1+x];
							// A side is built when the neighbour has no floor (terrain below 2) or
							// a lower level; an equal or higher neighbour hides it. No Bottom face
							// is ever added.
							if (x > 0)
							{
								if (terrain[offs1 + (x - 1)] < 2|| level[offs1 + (x - 1)]<h)
								{
									bufSize = addSurface3(bufSize, outVertices, outIndices, EnumSurface.Left, v3, paletteNo, h, zoom, pointChkBuf, maxPointNum, offsb);
								}
							}
							else
							{ // A zero or no more
								bufSize = addSurface3(bufSize, outVertices, outIndices, EnumSurface.Left, v3, paletteNo, h, zoom, pointChkBuf, maxPointNum, offsb);
							}
							if (x < (width.X - 1))
							{
								if (terrain[offs1 + (x + 1)] < 2 || level[offs1 + (x + 1)]<h)
								{
									bufSize = addSurface3(bufSize, outVertices, outIndices, EnumSurface.Right, v3, paletteNo, h, zoom, pointChkBuf, maxPointNum, offsb);
								}
							}
							else
							{ // A zero or no more
								bufSize = addSurface3(bufSize, outVertices, outIndices, EnumSurface.Right, v3, paletteNo, h, zoom, pointChkBuf, maxPointNum, offsb);
							}
							if (y > 0)
							{
								if (terrain[offs1 + (x - width.X)] < 2 || level[offs1 + (x - width.X)]<h)
								{
									bufSize = addSurface3(bufSize, outVertices, outIndices, EnumSurface.Front, v3, paletteNo, h, zoom, pointChkBuf, maxPointNum, offsb);
								}
							}
							else
							{ // A zero or no more
								bufSize = addSurface3(bufSize, outVertices, outIndices, EnumSurface.Front, v3, paletteNo, h, zoom, pointChkBuf, maxPointNum, offsb);
							}
							if (y < (width.Y - 1))
							{
								if (terrain[offs1 + (x + width.X)] < 2 || level[offs1 + (x + width.X)]<h)
								{
									bufSize = addSurface3(bufSize, outVertices, outIndices, EnumSurface.Back, v3, paletteNo, h, zoom, pointChkBuf, maxPointNum, offsb);
								}
							}
							else
							{ // A zero or no more
								bufSize = addSurface3(bufSize, outVertices, outIndices, EnumSurface.Back, v3, paletteNo, h, zoom, pointChkBuf, maxPointNum, offsb);
							}
							// Both branches add Top, so every floor cell gets a top face.
							if (z < (width.Z - 1))
							{
								{
									bufSize = addSurface3(bufSize, outVertices, outIndices, EnumSurface.Top, v3, paletteNo, h, zoom, pointChkBuf, maxPointNum, offsb);
								}
							}
							else
							{ // A zero or no more
								bufSize = addSurface3(bufSize, outVertices, outIndices, EnumSurface.Top, v3, paletteNo, h, zoom, pointChkBuf, maxPointNum, offsb);
							}
						}
						offsb += 3;
					}
				}
			}
			pointChkBuf = null;
			if(ovBuf != null)
			{   // A buffer without preservation.
				vertexBuffer = null;
				indexBuffer = null;
				return true;
			}

			if (outVertices.Count == 0)
			{
				vertexBuffer = null;
				indexBuffer = null;
				return true;
			}

			vertexBuffer = new VertexBuffer(g, typeof(VertexPositionNormalTexture), outVertices.Count, BufferUsage.None);
			vertexBuffer.SetData(outVertices.ToArray());

			indexBuffer = new IndexBuffer(g, IndexElementSize.SixteenBits, outIndices.Count, BufferUsage.None);
			indexBuffer.SetData(outIndices.ToArray());
			return true;
		}


		/// <summary>
		/// Appends one face as a fresh quad. The four vertices come from verticesNo for this
		/// direction; each is a verticesBase corner halved, plus offs, times zoom.
		/// triangleSurfaceBase holds corner numbers 0–3, which are shifted by no. Example: no=8
		/// adds vertices 8–11 and returns 12.
		/// </summary>
		public static int addSurface(int no, List<VertexPositionNormalTexture> vBuf, List<UInt16> iBuf, EnumSurface surfaceDir, Vector3 offs, int pal, float zoom)
		{
			int dir = (int)surfaceDir;
			for (int p = 0; p < 4; p++)
			{
				int point = verticesNo[p + dir * 4];
				vBuf.Add(new VertexPositionNormalTexture(
					new Vector3((verticesBase[point * 3 + 0] / 2.0f + offs.X) * zoom,
								(verticesBase[point * 3 + 1] / 2.0f + offs.Y) * zoom,
								(verticesBase[point * 3 + 2] / 2.0f + offs.Z) * zoom),
					new Vector3(normalsBase[point * 3 + 0], normalsBase[point * 3 + 1], normalsBase[point * 3 + 2]),
					defaultTexturePalette(pal)));
			}
			for (int i = 0; i < 6; i++)
			{
				UInt16 idx = (UInt16)(no + triangleSurfaceBase[6 * dir + i]);
				iBuf.Add(idx);
			}
			return no + 4;
		}
		
		public static int addSurface2(int no, List<VertexPositionNormalTexture> vBuf, List<UInt16> iBuf, EnumSurface surfaceDir, Vector3 offs, int pal, float zoom, int[] optimizeBuf,int obt,int ooffs)
		{
			int dir = (int)surfaceDir;
			// obt is the slab size per direction and ooffs is the voxel's lattice slot, so ofsb is
			// the base for this direction. Adding optPointOffset then selects the corner of this
			// face.
			int ofsb = dir * obt + ooffs;
			int ii = dir * 4;
			for (int p = 0; p < 4; p++)
			{
				bool isNew = true;
				bool isChk = true;
				int ofs = ofsb + optPointOffset[ii + p];
				// Each corner has up to three slots holding vertex number + 1. The slots are
				// checked in turn, and a stored vertex whose texture coordinate matches this
				// palette is reused. ofs is left on the first empty slot, where the new vertex
				// will be recorded; if all three slots hold other colours, isChk goes false and
				// the new vertex is not recorded.
				if (optimizeBuf[ofs]!=0)
				{
					float fx = defaultTexturePaletteX(pal);
					float fy = (float)defaultTexturePaletteY(pal);

					int tst = optimizeBuf[ofs]-1;
					if (vBuf[tst].TextureCoordinate.X == fx && vBuf[tst].TextureCoordinate.Y == fy)
					{
						surfacePoint[p] = tst;
						isNew = false;
					}
					else
					{
						ofs++;
						if (optimizeBuf[ofs] != 0)
						{
							tst = optimizeBuf[ofs] - 1;
							if (vBuf[tst].TextureCoordinate.X == fx && vBuf[tst].TextureCoordinate.Y == fy)
							{
								surfacePoint[p] = tst;
								isNew = false;
							}
							else
							{
								ofs++;
								if (optimizeBuf[ofs] != 0)
								{
									tst = optimizeBuf[ofs] - 1;
									if (vBuf[tst].TextureCoordinate.X == fx && vBuf[tst].TextureCoordinate.Y == fy)
									{
										surfacePoint[p] = tst;
										isNew = false;
									}
									else
									{
										isChk = false;
									}
								}
							}
						}
					}
				}
				if(isNew)
				{
					int point = verticesNo[p + dir * 4];
					vBuf.Add(new VertexPositionNormalTexture(
						new Vector3((verticesBase[point * 3 + 0] / 2.0f + offs.X) * zoom,
									(verticesBase[point * 3 + 1] / 2.0f + offs.Y) * zoom,
									(verticesBase[point * 3 + 2] / 2.0f + offs.Z) * zoom),
						new Vector3(normalsBase[point * 3 + 0], normalsBase[point * 3 + 1], normalsBase[point * 3 + 2]),
						defaultTexturePalette(pal)));
					// surfacePoint is static scratch holding the four vertex numbers of the
					// current quad, and the index loop below reads them. Overlapping calls would
					// overwrite it.
					surfacePoint[p] = no;
					no++;
					if(isChk)
					{
						// no has already been incremented, so the slot stores vertex number + 1,
						// which keeps 0 meaning empty.
						optimizeBuf[ofs] = no;
					}
				}
			}
			for (int i = 0; i < 6; i++)
			{
				// triangleSurfaceBase entries are corner numbers 0–3. They are mapped through
				// surfacePoint because a corner may be a reused vertex.
				UInt16 idx = (UInt16)(surfacePoint[triangleSurfaceBase[6 * dir + i]]);
				iBuf.Add(idx);
			}
			return no;
		}

		/// <summary>
		/// Appends a column side or top as a stack of quads, each at most one unit high, running
		/// from hf = h*FLOOR_HEIGHT + 1 down to 0. No vertices are shared, and the slot arguments
		/// are not read.
		/// </summary>
		public static int addSurface3(int no, List<VertexPositionNormalTexture> vBuf, List<UInt16> iBuf, EnumSurface surfaceDir, Vector3 offs, int pal,int h, float zoom, int[] optimizeBuf, int obt, int ooffs)
		{
			int dir = (int)surfaceDir;
			float hf = (float)h* FLOOR_HEIGHT+1.0f;
			float hn = hf;

			// h of 0 or direction 3 gives one quad spanning hf-1 to hf. Otherwise quads repeat
			// while hn stays above 0, so when hf is 0 or below and the direction isn't 3, no quad
			// is added.
			if(h == 0 || dir == 3)
			{
				hn = 1.0f;
			}
			// Example with hf = 2.5: the quads span 1.5–2.5, then 0.5–1.5, then 0–0.5 with hb
			// clamped to 0, and the loop ends with hn at -0.5.
			while(hn > 0.0f)
			{ 
				hn -= 1.0f;
				float hb = hf - 1.0f;
				if (hb < 0.0f) hb = 0.0f;
				for (int p = 0; p < 4; p++)
				{
					int point = verticesNo[p + dir * 4];
					// Corners whose verticesBase z is positive take the top height hf and the
					// others take hb. z is shifted by verticsBaseLengthHalf before zoom and by 0.5
					// after it, and the texture comes per corner from defaultTextureVector.
					vBuf.Add(new VertexPositionNormalTexture(
						new Vector3((verticesBase[point * 3 + 0] / 2.0f + offs.X) * zoom,
									(verticesBase[point * 3 + 1] / 2.0f + offs.Y) * zoom,
									(-verticsBaseLengthHalf + offs.Z + (verticesBase[point * 3 + 2] > 0 ? hf : hb)) * zoom+ 0.5f),
						new Vector3(normalsBase[point * 3 + 0], normalsBase[point * 3 + 1], normalsBase[point * 3 + 2]),
						defaultTextureVector(pal, dir * 4 + p)));
					surfacePoint[p] = no;
					no++;
				}

				for (int i = 0; i < 6; i++)
				{
					UInt16 idx = (UInt16)(surfacePoint[triangleSurfaceBase[6 * dir + i]]);
					iBuf.Add(idx);
				}
				hf -= 1.0f;
			}
			return no;
		}

		/// <summary>
		/// Appends one face whose corners can be moved and shaded, depending on fc, darkpoint and
		/// rot. Vertices are shared through slots, as in addSurface2, only when darkpoint and fc
		/// are both 0, and a match means texture coordinate (0, pal+1). Returns the next free
		/// vertex number as UInt16.
		/// </summary>
		public static UInt16 addSurface4(UInt16 no, List<VertexPositionNormalTexture> vBuf, List<UInt16> iBuf, EnumSurface surfaceDir, Vector3 offs, int pal, int darkpoint, int fc, int rot, float zoom, int[] optimizeBuf, int obt, int ooffs)
		{
			int dir = (int)surfaceDir;
			int ofsb = dir * obt + ooffs;
			int ii = dir * 4;

			Vector3[] optv = new Vector3[8];
			Vector3[] optn = new Vector3[4];
			Vector2[] optt = new Vector2[4];
			UInt16[] optp = new UInt16[4];

			Vector2 defv = defaultTexturePalette(pal);
			for (int p = 0; p < 4; p++)
			{
				bool isNew = true;
				bool isChk = true;
				int ofs = ofsb + optPointOffset[ii + p];
				float fx = 0.0f;
				float fy = pal + 1;

				// When sharing is skipped, isChk stays true and ofs stays on the first slot, so
				// the new vertex overwrites that slot.
				if (optimizeBuf[ofs] != 0 && darkpoint == 0 && fc == 0)
				{
					int tst = optimizeBuf[ofs] - 1;
					if (vBuf[tst].TextureCoordinate.X == fx && vBuf[tst].TextureCoordinate.Y == fy)
					{
						surfacePoint[p] = tst;
						isNew = false;
					}
					else
					{
						ofs++;
						if (optimizeBuf[ofs] != 0)
						{
							tst = optimizeBuf[ofs] - 1;
							if (vBuf[tst].TextureCoordinate.X == fx && vBuf[tst].TextureCoordinate.Y == fy)
							{
								surfacePoint[p] = tst;
								isNew = false;
							}
							else
							{
								ofs++;
								if (optimizeBuf[ofs] != 0)
								{
									tst = optimizeBuf[ofs] - 1;
									if (vBuf[tst].TextureCoordinate.X == fx && vBuf[tst].TextureCoordinate.Y == fy)
									{
										surfacePoint[p] = tst;
										isNew = false;
									}
									else
									{
										isChk = false;
									}
								}
							}
						}
					}
				}
				if (isNew)
				{
					Vector2 vecT;
					Vector3 posn;

					int point = verticesNo[p + dir * 4];
					Vector3 normal = new Vector3(normalsBase[point * 3 + 0], normalsBase[point * 3 + 1], normalsBase[point * 3 + 2]);

					// When fc's low byte is non-zero, the corner moves by the sum of its two
					// surfaceXYVector entries times cornerR. Its texture comes from
					// GetTextureVector with cornerR, offset in Y by pal+1.
					if ((fc & 0xff)!=0 )
					{
						Vector3 v1 = surfaceXYVector[dir * 8 + p * 2];
						Vector3 v2 = surfaceXYVector[dir * 8 + p*2+1];

						float fx1 = (v1.X + v2.X) ;
						float fy1 = (v1.Y + v2.Y) ;
						float fz1 = (v1.Z + v2.Z) ;
						fx1 *= cornerR;
						fy1 *= cornerR;
						fz1 *= cornerR;

						vecT = GetTextureVector(p, p, darkpoint, rot, cornerR, cornerR);
						vecT.Y+=pal + 1;
						posn = new Vector3((verticesBase[point * 3 + 0] / 2.0f + offs.X + fx1) * zoom,
										(verticesBase[point * 3 + 1] / 2.0f + offs.Y + fy1) * zoom,
										(verticesBase[point * 3 + 2] / 2.0f + offs.Z + fz1) * zoom);
					}
					else
					{
						// For an unmoved corner, darkpoint 0 uses the plain palette texture, and
						// any other value takes GetTextureVector with no inset, offset in Y by
						// pal+1.
						if(darkpoint==0)
							vecT = defv;
						else
						{
							vecT = GetTextureVector(p, p, darkpoint, rot, 0.0f, 0.0f);
							vecT.Y += pal + 1;
						}
						posn = new Vector3((verticesBase[point * 3 + 0] / 2.0f + offs.X ) * zoom,
										(verticesBase[point * 3 + 1] / 2.0f + offs.Y ) * zoom,
										(verticesBase[point * 3 + 2] / 2.0f + offs.Z ) * zoom);
					}


					vBuf.Add(new VertexPositionNormalTexture(posn, normal, vecT));

					// For flagged faces, optv stores each corner twice: the moved position at p*2
					// and the unmoved one at p*2+1. optt, optn and optp keep its texture, normal
					// and vertex number for addSurface4Sub.
					if ((fc & 0xff)!=0)
					{
						optv[p * 2] = posn;
						optt[p] = vecT;
						optv[p * 2+1] = new Vector3((verticesBase[point * 3 + 0] / 2.0f + offs.X) * zoom,
									(verticesBase[point * 3 + 1] / 2.0f + offs.Y) * zoom,
									(verticesBase[point * 3 + 2] / 2.0f + offs.Z) * zoom);
						optp[p] = no;
						optn[p] = normal;
					}
					surfacePoint[p] = no;
					no++;
					if (isChk)
					{
						optimizeBuf[ofs] = no;
					}
				}
			}
			for (int i = 0; i < 6; i++)
			{
				UInt16 idx = (UInt16)(surfacePoint[triangleSurfaceBase[6 * dir + i]]);
				iBuf.Add(idx);
			}


			// fc packs six 4-bit fields: bits 0–3 stay in fc, and fa, fb, fd, ff and fg take bits
			// 4–7, 8–11, 12–15, 16–19 and 20–23. The four addSurface4Sub calls get corner pairs
			// (0,2), (1,0), (3,1) and (2,3), each returning the next vertex number.
			if ((fc & 0xff)!=0)
			{
				int fa = (fc >> 4) & 0xf;
				int fb = (fc >> 8) & 0xf;
				int fd = (fc >> 12) & 0xf;
				int ff = (fc >> 16) & 0xf;
				int fg = (fc >> 20) & 0xf;
				fc &= 0xf;
				no = addSurface4Sub(fc,fa,fb,fd,ff,fg,0,2, darkpoint, rot,pal,no,dir, vBuf, iBuf, optv, optn, optt, optp);
				// v/2 + (v&1)*8 rotates a 4-bit field right by one: 1 (0001) becomes 8 (1000), and
				// 6 (0110) becomes 3. As a result, the second, third and fourth calls see original
				// bits 1, 2 and 3 in bit 0.
				fc = fc / 2 + (fc & 1) * 8;
				fa = fa / 2 + (fa & 1) * 8;
				fb = fb / 2 + (fb & 1) * 8;
				fd = fd / 2 + (fd & 1) * 8;
				ff = ff / 2 + (ff & 1) * 8;
				fg = fg / 2 + (fg & 1) * 8;
				no = addSurface4Sub(fc, fa, fb, fd, ff, fg,1,0, darkpoint, rot, pal, no,dir, vBuf, iBuf, optv, optn, optt, optp);
				fc = fc / 2 + (fc & 1) * 8;
				fa = fa / 2 + (fa & 1) * 8;
				fb = fb / 2 + (fb & 1) * 8;
				fd = fd / 2 + (fd & 1) * 8;
				ff = ff / 2 + (ff & 1) * 8;
				fg = fg / 2 + (fg & 1) * 8;
				no = addSurface4Sub(fc, fa, fb, fd, ff, fg,3,1, darkpoint, rot, pal, no,dir, vBuf, iBuf, optv, optn, optt, optp);
				fc = fc / 2 + (fc & 1) * 8;
				fa = fa / 2 + (fa & 1) * 8;
				fb = fb / 2 + (fb & 1) * 8;
				fd = fd / 2 + (fd & 1) * 8;
				ff = ff / 2 + (ff & 1) * 8;
				fg = fg / 2 + (fg & 1) * 8;
				no = addSurface4Sub(fc, fa, fb, fd, ff, fg,2,3, darkpoint, rot, pal, no,dir, vBuf, iBuf, optv, optn, optt, optp);
			}

			return no;
		}
	}
}
