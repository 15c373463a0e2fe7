/*
 * Builds a triangle mesh from a byte voxel grid. Each non-zero cell gets a quad of four vertices
 * and six indices on every side where it touches the grid edge or a neighbour whose pal colour is
 * fully transparent. CreateVoxelModel resets the shared shapeStatusTemp statistics, then either
 * hands off to CreateVoxelModel2 or CreateVoxelModel3 according to the current effect technique,
 * or runs its own scan that calls addSurface. CreateVoxelModelTest runs the same scan, but
 * MkSBlock samples each cell's 3x3x3 neighbourhood so addSurfaceTest can bend corner normals
 * toward open sides. Both scans add box counts, face counts and colour sums to shapeStatusTemp,
 * then either leave the geometry in caller lists or upload it to new GPU buffers, and can fit a
 * HitTestBound to the new vertices.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VelroRa;
using VelroRa.HitTest;

namespace VelroRa
{
	partial class VoxelUtil
	{

		/// <summary>
		/// Cell (i,j,k) is vdat[(k*width.Y + j)*width.X + i], and 0 means empty. Unlike
		/// CreateVoxelModel, this method does not clear shapeStatusTemp, so its counts and sums add
		/// to whatever is already there. It returns true on every path.
		/// </summary>
		public static bool CreateVoxelModelTest(GraphicsDevice g,VectorInt3 width, byte[] vdat, Color[] pal, out VertexBuffer vertexBuffer, out IndexBuffer indexBuffer,HitTestBound hb=null,float offsetX = 0,float offsetY = 0,float offsetZ = 0,float zoom = 1,List<VertexPositionNormalTexture2> ovBuf = null,List<ushort> oiBuf = null)
		{//ブロック描画(optオリジナル)

			// When the caller passes lists, new vertices and indices are appended after their
			// existing contents, and each new index is an absolute position in the vertex list.
			List<VertexPositionNormalTexture2> vBuf;
			if (ovBuf == null)
			{
				vBuf = new List<VertexPositionNormalTexture2>();
			}
			else
			{
				vBuf = ovBuf;
			}
			List<ushort> iBuf;
			if (oiBuf == null)
			{
				iBuf = new List<ushort>();
			}
			else
			{
				iBuf = oiBuf;
			}
			// originalPt marks where this call's vertices start, so the hit bound covers only
			// them. vertexNo is the running count returned by each addSurfaceTest call.
			int originalPt = vBuf.Count;
			int vertexNo = originalPt;

			//頂点を0個おきに計算
			for(int i = 0; i < 24; ++i)
			{
				// Turns each of the 24 face corners (6 faces x 4) from the x,y,z triples in
				// verticesOpt into a flat offset in a (width.X+1) x (width.Y+1) x (width.Z+1)
				// corner lattice with 3 ints per point. The shared optPointOffset table holds the
				// result, and addSurfaceTest reads it.
				optPointOffset[i] = ((verticesOpt[i * 3 + 2] * (width.Y + 1) + verticesOpt[i * 3 + 1]) * (width.X + 1) + verticesOpt[i * 3 + 0]) * 3;
			}

			Vector3 p;
				
			// This is one slab of the corner lattice: a 2x2x2 grid gives 3*3*3*3 = 81 ints.
			int objWorkSize = (width.X + 1) * (width.Y + 1) * (width.Z + 1) * 3;
			// There are six slabs, one per face direction, so one lattice corner has a separate
			// slot for each facing; addSurfaceTest picks the slab by the surface's enum value.
			int[] optimizationBuf = new int[objWorkSize * 6];


			// The flag is set once b has been filled for a cell, so b is wiped before the next
			// cell is examined.
			bool blockCalcFlag = false;//三次元ブロック情報を計算するかどうか
			// MkSBlock writes the occupancy of the 27 cells around the current voxel into indices
			// 0 to 26; cells outside the grid are left false.
			bool[] b = new bool[PALETTE_BLUE];//ブロックの周辺情報格納ワーク
			// There is one pair of flags per face corner: [0] enables the normalsBase2 term in
			// addSurfaceTest and [1] enables the normalsBase3 term.
			bool[][] nml = new bool[4][] { new bool[2], new bool[2], new bool[2], new bool[2] };//コーナーの法線情報の計算に使うフラグ
			for (int k=0;k< width.Z; k++)
			{
				p.Z = k + offsetZ;

				for (int j=0; j < width.Y; j++)
				{
					p.Y = j + offsetY;

					// n is the flat index of cell (0,j,k), so vdat[n+i] is cell (i,j,k); for width
					// 4x3x2 with j=1 and k=1, n = (1*3+1)*4 = 16.
					int n = ((k * width.Y + j)*width.X);
					// optOffset points at lattice corner (0,j,k) and advances by 3 per cell; for
					// width 4x3x2 with j=1 and k=1 it starts at ((1*4+1)*5)*3 = 75.
					int optOffset = ((k * (width.Y + 1) + j) * (width.X + 1) + 0) * 3;

					for (int i=0; i < width.X; ++i, optOffset += 3)
					{
						// The clear runs before the emptiness check, so an empty cell still wipes
						// what the previous cell left in b.
						if (blockCalcFlag)
						{
							for (int c = 0; c < PALETTE_BLUE; ++c)
							{//ブロックの情報クリア
								b[c] = false;
							}
						}
						blockCalcFlag = false;
						
						p.X = i + offsetX;//位置情報更新

						// An empty cell adds no faces and no statistics.
						if (vdat[n + i] == 0) continue;//ブロックがない
						//色取り出し
						int d = vdat[n + i];
						if (d == 0) continue;

						// Colour totals come from defaultPalette, while face visibility below
						// tests the alpha of the pal argument.
						var clsX = defaultPalette[d].R;
						var clsY = defaultPalette[d].G;
						var clsZ = defaultPalette[d].B;
						//ソリッド情報計算
						shapeStatusTemp.numberBox++;
						shapeStatusTemp.rgbSolid.X += clsX;
						shapeStatusTemp.rgbSolid.Y += clsY;
						shapeStatusTemp.rgbSolid.Z += clsZ;

						//ブロック描画判定
						//左
						if (i > 0)
						{
							// A face is emitted only when the neighbour's colour in pal has alpha
							// 0; an empty neighbour (value 0) counts as open only if pal[0].A is
							// 0.
							if (pal[vdat[n + i - 1]].A == 0)
							{
								// In b, index (dz*3+dy)*3+dx with each d from 0 to 2 is taken
								// around the cell, so 4 is z-1, 22 is z+1, 10 is y-1, 16 is y+1,
								// 12 is x-1 and 14 is x+1. For this face, each corner enables
								// extra normal terms where its adjacent y or z neighbour is empty.
								blockCalcFlag = MkSBlock(blockCalcFlag, b, vdat, i, j, k, width);
								nml[0][0] = !b[10];
								nml[0][1] = !b[4];
								nml[1][0] = !b[10];
								nml[1][1] = !b[22];
								nml[2][0] = !b[16];
								nml[2][1] = !b[4];
								nml[3][0] = !b[16];
								nml[3][1] = !b[22];
								vertexNo = addSurfaceTest(vertexNo, vBuf, iBuf, EnumSurface.Left, p, d, zoom, optimizationBuf, objWorkSize, optOffset, nml);
								shapeStatusTemp.numberSurface++;
								shapeStatusTemp.rgbSurface.X += clsX;
								shapeStatusTemp.rgbSurface.Y += clsY;
								shapeStatusTemp.rgbSurface.Z += clsZ;
							}
						}
						else
						{
							// At x=0 there is no neighbour to hide the left face, so it is always
							// emitted.
							blockCalcFlag = MkSBlock(blockCalcFlag, b, vdat, i, j, k, width);
							nml[0][0] = !b[10];
							nml[0][1] = !b[4];
							nml[1][0] = !b[10];
							nml[1][1] = !b[22];
							nml[2][0] = !b[16];
							nml[2][1] = !b[4];
							nml[3][0] = !b[16];
							nml[3][1] = !b[22];
							vertexNo = addSurfaceTest(vertexNo, vBuf, iBuf, EnumSurface.Left, p, d, zoom, optimizationBuf, objWorkSize, optOffset, nml);
							shapeStatusTemp.numberSurface++;
							shapeStatusTemp.rgbSurface.X += clsX;
							shapeStatusTemp.rgbSurface.Y += clsY;
							shapeStatusTemp.rgbSurface.Z += clsZ;
						}
						//右
						if (i < width.X-1)
						{
							// The right face tests cell i+1; its corner flags use z±1 (b[4],
							// b[22]) and y±1 (b[16], b[10]) in this face's own corner order.
							if (pal[vdat[n + i + 1]].A == 0)
							{
								blockCalcFlag = MkSBlock(blockCalcFlag, b, vdat, i, j, k, width);
								nml[0][0] = !b[4];
								nml[0][1] = !b[16];
								nml[1][0] = !b[22];
								nml[1][1] = !b[16];
								nml[2][0] = !b[4];
								nml[2][1] = !b[10];
								nml[3][0] = !b[22];
								nml[3][1] = !b[10];
								vertexNo = addSurfaceTest(vertexNo, vBuf, iBuf, EnumSurface.Right, p, d, zoom, optimizationBuf, objWorkSize, optOffset, nml);
								shapeStatusTemp.numberSurface++;
								shapeStatusTemp.rgbSurface.X += clsX;
								shapeStatusTemp.rgbSurface.Y += clsY;
								shapeStatusTemp.rgbSurface.Z += clsZ;
							}
						}
						else
						{
							blockCalcFlag = MkSBlock(blockCalcFlag, b, vdat, i, j, k, width);
							nml[0][0] = !b[4];
							nml[0][1] = !b[16];
							nml[1][0] = !b[22];
							nml[1][1] = !b[16];
							nml[2][0] = !b[4];
							nml[2][1] = !b[10];
							nml[3][0] = !b[22];
							nml[3][1] = !b[10];
							vertexNo = addSurfaceTest(vertexNo, vBuf, iBuf, EnumSurface.Right, p, d, zoom, optimizationBuf, objWorkSize, optOffset, nml);
							shapeStatusTemp.numberSurface++;
							shapeStatusTemp.rgbSurface.X += clsX;
							shapeStatusTemp.rgbSurface.Y += clsY;
							shapeStatusTemp.rgbSurface.Z += clsZ;
						}
						//奥
						if (j > 0)
						{
							// n+i-width.X is cell (i,j-1,k), and it decides the face tagged Front;
							// the corner flags use x±1 and z±1.
							if (pal[vdat[n + i - width.X]].A == 0)
							{
								blockCalcFlag = MkSBlock(blockCalcFlag, b, vdat, i, j, k, width);
								nml[0][0] = !b[14];
								nml[0][1] = !b[4];
								nml[1][0] = !b[14];
								nml[1][1] = !b[22];
								nml[2][0] = !b[12];
								nml[2][1] = !b[4];
								nml[3][0] = !b[12];
								nml[3][1] = !b[22];
								vertexNo = addSurfaceTest(vertexNo, vBuf, iBuf, EnumSurface.Front, p, d, zoom, optimizationBuf, objWorkSize, optOffset, nml);
								shapeStatusTemp.numberSurface++;
								shapeStatusTemp.rgbSurface.X += clsX;
								shapeStatusTemp.rgbSurface.Y += clsY;
								shapeStatusTemp.rgbSurface.Z += clsZ;
							}
						}
						else
						{
							// Cells in row j=0 always emit their Front face.
							blockCalcFlag = MkSBlock(blockCalcFlag, b, vdat, i, j, k, width);
							nml[0][0] = !b[14];
							nml[0][1] = !b[4];
							nml[1][0] = !b[14];
							nml[1][1] = !b[22];
							nml[2][0] = !b[12];
							nml[2][1] = !b[4];
							nml[3][0] = !b[12];
							nml[3][1] = !b[22];
							vertexNo = addSurfaceTest(vertexNo, vBuf, iBuf, EnumSurface.Front, p, d, zoom, optimizationBuf, objWorkSize, optOffset, nml);
							shapeStatusTemp.numberSurface++;
							shapeStatusTemp.rgbSurface.X += clsX;
							shapeStatusTemp.rgbSurface.Y += clsY;
							shapeStatusTemp.rgbSurface.Z += clsZ;
						}
						//手前
						if (j < width.Y - 1)
						{
							// n+i+width.X is cell (i,j+1,k), and it decides the Back face.
							if (pal[vdat[n + i + width.X]].A == 0)
							{
								blockCalcFlag = MkSBlock(blockCalcFlag, b, vdat, i, j, k, width);
								nml[0][0] = !b[12];
								nml[0][1] = !b[4];
								nml[1][0] = !b[12];
								nml[1][1] = !b[22];
								nml[2][0] = !b[14];
								nml[2][1] = !b[4];
								nml[3][0] = !b[14];
								nml[3][1] = !b[22];
								vertexNo = addSurfaceTest(vertexNo, vBuf, iBuf, EnumSurface.Back, p, d, zoom, optimizationBuf, objWorkSize, optOffset, nml);
								shapeStatusTemp.numberSurface++;
								shapeStatusTemp.rgbSurface.X += clsX;
								shapeStatusTemp.rgbSurface.Y += clsY;
								shapeStatusTemp.rgbSurface.Z += clsZ;
							}
						}
						else
						{
							blockCalcFlag = MkSBlock(blockCalcFlag, b, vdat, i, j, k, width);
							nml[0][0] = !b[12];
							nml[0][1] = !b[4];
							nml[1][0] = !b[12];
							nml[1][1] = !b[22];
							nml[2][0] = !b[14];
							nml[2][1] = !b[4];
							nml[3][0] = !b[14];
							nml[3][1] = !b[22];
							vertexNo = addSurfaceTest(vertexNo, vBuf, iBuf, EnumSurface.Back, p, d, zoom, optimizationBuf, objWorkSize, optOffset, nml);
							shapeStatusTemp.numberSurface++;
							shapeStatusTemp.rgbSurface.X += clsX;
							shapeStatusTemp.rgbSurface.Y += clsY;
							shapeStatusTemp.rgbSurface.Z += clsZ;
						}
						//下
						if (k > 0)
						{
							// Stepping back one layer of width.X*width.Y cells reaches (i,j,k-1)
							// for the Bottom face; the corner flags use x±1 and y±1.
							if (pal[vdat[n + i - width.X * width.Y]].A == 0)
							{
								blockCalcFlag = MkSBlock(blockCalcFlag, b, vdat, i, j, k, width);
								nml[0][0] = !b[12];
								nml[0][1] = !b[10];
								nml[1][0] = !b[12];
								nml[1][1] = !b[16];
								nml[2][0] = !b[14];
								nml[2][1] = !b[10];
								nml[3][0] = !b[14];
								nml[3][1] = !b[16];
								vertexNo = addSurfaceTest(vertexNo, vBuf, iBuf, EnumSurface.Bottom, p, d, zoom, optimizationBuf, objWorkSize, optOffset, nml);
								shapeStatusTemp.numberSurface++;
								shapeStatusTemp.rgbSurface.X += clsX;
								shapeStatusTemp.rgbSurface.Y += clsY;
								shapeStatusTemp.rgbSurface.Z += clsZ;
							}
						}
						else
						{
							blockCalcFlag = MkSBlock(blockCalcFlag, b, vdat, i, j, k, width);
							nml[0][0] = !b[12];
							nml[0][1] = !b[10];
							nml[1][0] = !b[12];
							nml[1][1] = !b[16];
							nml[2][0] = !b[14];
							nml[2][1] = !b[10];
							nml[3][0] = !b[14];
							nml[3][1] = !b[16];
							vertexNo = addSurfaceTest(vertexNo, vBuf, iBuf, EnumSurface.Bottom, p, d, zoom, optimizationBuf, objWorkSize, optOffset, nml);
							shapeStatusTemp.numberSurface++;
							shapeStatusTemp.rgbSurface.X += clsX;
							shapeStatusTemp.rgbSurface.Y += clsY;
							shapeStatusTemp.rgbSurface.Z += clsZ;
						}
						//上
						if (k < width.Z - 1)
						{
							// Stepping forward one layer reaches (i,j,k+1) for the Top face.
							if (pal[vdat[n + i + width.X * width.Y]].A == 0)
							{
								blockCalcFlag = MkSBlock(blockCalcFlag, b, vdat, i, j, k, width);
								nml[0][0] = !b[14];
								nml[0][1] = !b[10];
								nml[1][0] = !b[14];
								nml[1][1] = !b[16];
								nml[2][0] = !b[12];
								nml[2][1] = !b[10];
								nml[3][0] = !b[12];
								nml[3][1] = !b[16];
								vertexNo = addSurfaceTest(vertexNo, vBuf, iBuf, EnumSurface.Top, p, d, zoom, optimizationBuf, objWorkSize, optOffset, nml);
								shapeStatusTemp.numberSurface++;
								shapeStatusTemp.rgbSurface.X += clsX;
								shapeStatusTemp.rgbSurface.Y += clsY;
								shapeStatusTemp.rgbSurface.Z += clsZ;
							}
						}
						else
						{
							// Cells in the top layer always emit their Top face.
							blockCalcFlag = MkSBlock(blockCalcFlag, b, vdat, i, j, k, width);
							nml[0][0] = !b[14];
							nml[0][1] = !b[10];
							nml[1][0] = !b[14];
							nml[1][1] = !b[16];
							nml[2][0] = !b[12];
							nml[2][1] = !b[10];
							nml[3][0] = !b[12];
							nml[3][1] = !b[16];
							vertexNo = addSurfaceTest(vertexNo, vBuf, iBuf, EnumSurface.Top, p, d, zoom, optimizationBuf, objWorkSize, optOffset, nml);
							shapeStatusTemp.numberSurface++;
							shapeStatusTemp.rgbSurface.X += clsX;
							shapeStatusTemp.rgbSurface.Y += clsY;
							shapeStatusTemp.rgbSurface.Z += clsZ;
						}
						
					}
				}
			}
			
			// Complement totals are numberBox*255 minus each channel sum; two boxes with red 200
			// and 100 give 510 - 300 = 210.
			var t= shapeStatusTemp.numberBox * 255f;
			shapeStatusTemp.cmySolid.X = t - shapeStatusTemp.rgbSolid.X;
			shapeStatusTemp.cmySolid.Y = t - shapeStatusTemp.rgbSolid.Y;
			shapeStatusTemp.cmySolid.Z = t - shapeStatusTemp.rgbSolid.Z;
			// The same complement is taken per emitted face, using the surface count and sums.
			t = shapeStatusTemp.numberSurface * 255f;
			shapeStatusTemp.cmySurface.X = t - shapeStatusTemp.rgbSurface.X;
			shapeStatusTemp.cmySurface.Y = t - shapeStatusTemp.rgbSurface.Y;
			shapeStatusTemp.cmySurface.Z = t - shapeStatusTemp.rgbSurface.Z;

			optimizationBuf = null;
			// With a caller vertex list, no GPU buffers are made: the geometry stays in the lists
			// and both out parameters are null. Passing oiBuf alone does not choose this path.
			if (ovBuf != null)
			{
				vertexBuffer = null;
				indexBuffer = null;
				if (hb != null)
				{
					// The bound covers only this call's vertices: vertexNo-originalPt entries
					// starting at originalPt.
					hb.CreateBoundFromVertexPositionNormalTexture(vBuf, originalPt, vertexNo - originalPt);
				}
				return true;
			}
			//取り込み
			if (vBuf.Count != 0)
			{
				// The index buffer uses 16-bit indices, so every referenced vertex position must
				// be below 65536.
				vertexBuffer = new VertexBuffer(g, typeof(VertexPositionNormalTexture2), vBuf.Count, BufferUsage.None);
				vertexBuffer.SetData<VertexPositionNormalTexture2>(vBuf.ToArray());
				indexBuffer = new IndexBuffer(g, IndexElementSize.SixteenBits, iBuf.Count, BufferUsage.None);
				indexBuffer.SetData(iBuf.ToArray());
			}
			else
			{
				// An empty grid leaves both buffers null and still returns true.
				vertexBuffer = null;
				indexBuffer = null;
			}
			if (hb != null)
			{
				hb.CreateBoundFromVertexPositionNormalTexture(vBuf, originalPt, vertexNo - originalPt);
			}
			return true;
		}

		/// <summary>
		/// Fills b with whether each of the 3x3x3 cells centred on (x,y,z) is non-zero. Cells
		/// outside the grid are skipped and keep their earlier value, which is false after the
		/// caller's clear. It returns true, and the caller stores that to schedule the next clear.
		/// </summary>
		static bool MkSBlock(bool sb,bool[] b,byte[] vdat, int x, int y, int z, VectorInt3 width)
		{
			for (int k = z - 1; k < z + 2; ++k)
			{
				if (k < 0 || k >= width.Z) continue;
				for (int j = y - 1; j < y + 2; ++j)
				{
					if (j< 0||j>= width.Y) continue;
					for (int i = x - 1; i < x + 2; ++i)
					{
						if (i < 0 || i >= width.X) continue;
						// Neighbour (x-1,y,z+1) lands at (2*3+1)*3+0 = 21, and the centre cell at
						// 13.
						b[((k - (z - 1)) * 3 + (j - (y - 1))) * 3 + (i - (x - 1))] = vdat[(k * width.Y + j) * width.X + i]!=0;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Appends four vertices and six indices for one face of the voxel at offs, then returns
		/// the new vertex count. Corner j of face srf reads table entries at srf*4+j.
		/// </summary>
		public static int addSurfaceTest(int no, List<VertexPositionNormalTexture2> vBuf, List<ushort> iBuf, EnumSurface surfaceDir, Vector3 offs, int pal,float zoom, int[] optimizeBuf, int obt, int ooffs, bool[][] nml)
		{
			int srf = (int)surfaceDir;
			// This is the slab for this direction plus the lattice corner of the cell.
			int oOffs = srf * obt+ooffs;
			int os6 = srf * 4;
			for (int j = 0; j < 4; ++j)
			{
				//頂点情報登録
				int k = 1;
				bool calc = true;
				int optOffset = oOffs + optPointOffset[os6 + j];

				if (k != 0)
				{
					// pt selects the corner entry whose position and normal are read from the base
					// tables. The third vector is the face normal plus normalsBase2 and/or
					// normalsBase3 wherever this corner's nml flags are set.
					int pt = verticesNo[j + srf * 4];
					// The position is half the base coordinate plus the cell position, scaled by
					// zoom: base 1, cell x 3 and zoom 2 give (0.5+3)*2 = 7.
					vBuf.Add(new VertexPositionNormalTexture2(
						new Vector3((verticesBase[pt * 3 + 0] * 0.5f + offs.X) * zoom, (verticesBase[pt * 3 + 1] * 0.5f + offs.Y) * zoom, (verticesBase[pt * 3 + 2] * 0.5f + offs.Z) * zoom),
						new Vector3(normalsBase[pt * 3 + 0], normalsBase[pt * 3 + 1], normalsBase[pt * 3 + 2]),
						new Vector3(
							(normalsBase[pt * 3 + 0] + (nml[j][0] ? normalsBase2[pt * 3 + 0] : 0) + (nml[j][1] ? normalsBase3[pt * 3 + 0] : 0)),
							(normalsBase[pt * 3 + 1] + (nml[j][0] ? normalsBase2[pt * 3 + 1] : 0) + (nml[j][1] ? normalsBase3[pt * 3 + 1] : 0)),
							(normalsBase[pt * 3 + 2] + (nml[j][0] ? normalsBase2[pt * 3 + 2] : 0) + (nml[j][1] ? normalsBase3[pt * 3 + 2] : 0))
						),
						defaultTexturePalette(pal)
						));
				    // surfacePoint is shared static scratch that holds this face's four vertex
				    // indices for the index loop below.
				    surfacePoint[j] = no;
				    no++;
				    if (calc)
				    {
					    // The value stored is the count after the increment, which is this
					    // vertex's index plus one.
					    optimizeBuf[optOffset] = no;
				    }
				}
			}
			for (int j = 0; j < 6; ++j)
			{
				// triangleSurfaceBase maps each of the six index slots to one of the four corners,
				// so the face's two triangles share two vertices.
				ushort ix = (ushort)(surfacePoint[triangleSurfaceBase[6 * srf + j]]);
				iBuf.Add(ix);
			}
			// The returned count becomes vertexNo in the caller.
			return no;
		}




		/// <summary>
		/// Resets shapeStatusTemp and records the grid size, then builds the mesh with plain
		/// VertexPositionNormalTexture vertices. Its grid layout and visibility rules match
		/// CreateVoxelModelTest.
		/// </summary>
		public static bool CreateVoxelModel(GraphicsDevice g,VectorInt3 width, byte[] vdat, Color[] pal, out VertexBuffer vertexBuffer, out IndexBuffer indexBuffer, HitTestBound hb = null,float offsetX = 0,float offsetY = 0,float offsetZ = 0,float zoom = 1,bool optimize = true,List<VertexPositionNormalTexture> ovBuf = null,List<ushort> oiBuf = null)
		{
			shapeStatusTemp.Clear();
			shapeStatusTemp.sizeX = width.X;
			shapeStatusTemp.sizeY = width.Y;
			shapeStatusTemp.sizeZ = width.Z;
			if (optimize)
			{
				try
				{
					// Technique 0 goes to CreateVoxelModel2 and 1 goes to CreateVoxelModel3; any
					// other value leaves the switch and runs the unoptimised scan below.
					switch (Game1.instance.effect.GetCurrentTequniqueDefault())
					{
						case 0:
							return CreateVoxelModel2(g, width, vdat, pal, out vertexBuffer, out indexBuffer, hb, offsetX, offsetY, offsetZ, zoom, ovBuf, oiBuf);
						case 1:
							return CreateVoxelModel3(g, width, vdat, pal, out vertexBuffer, out indexBuffer, hb, offsetX, offsetY, offsetZ, zoom, ovBuf, oiBuf);
					}
					
				}
				catch (Exception)
				{//たまに落ちるので
					// An exception from CreateVoxelModel3 or from reading the technique leads to a
					// retry with CreateVoxelModel2; an exception thrown there propagates.
					return CreateVoxelModel2(g, width, vdat, pal, out vertexBuffer, out indexBuffer, hb, offsetX, offsetY, offsetZ, zoom, ovBuf, oiBuf);
				}
			}

			List<VertexPositionNormalTexture> vBuf;
			if (ovBuf == null)
			{
				vBuf = new List<VertexPositionNormalTexture>();
			}
			else
			{
				vBuf = ovBuf;
			}
			List<ushort> iBuf;
			if (oiBuf == null)
			{
				iBuf = new List<ushort>();
			}
			else
			{
				iBuf = oiBuf;
			}
			// As in the test scan, originalPt fixes the start of this call's vertices for the hit
			// bound.
			int originalPt = vBuf.Count;
			int vertexNo = originalPt;

			Vector3 p;
			for (int k=0;k< width.Z; k++)
			{
				p.Z = k + offsetZ;

				for (int j=0; j < width.Y; j++)
				{
					p.Y = j + offsetY;

					// j*width.X + k*width.X*width.Y equals (k*width.Y + j)*width.X, the same flat
					// layout used elsewhere.
					int n = (j*width.X + k * width.X*width.Y);

					for (int i=0; i < width.X; ++i)
					{
						p.X = i + offsetX;

						if (vdat[n + i] == 0) continue;
						//色取り出し
						int d = vdat[n + i];
						if (d == 0) continue;

						var clsX = defaultPalette[d].R;
						var clsY = defaultPalette[d].G;
						var clsZ = defaultPalette[d].B;
						//ソリッド情報計算
						shapeStatusTemp.numberBox++;
						shapeStatusTemp.rgbSolid.X += clsX;
						shapeStatusTemp.rgbSolid.Y += clsY;
						shapeStatusTemp.rgbSolid.Z += clsZ;
						//サーフェイス情報計算
						//左
						if (i > 0)
						{
							// The same transparency test decides the face, but addSurface gets no
							// neighbourhood sample, so no corner flags are computed.
							if (pal[vdat[n + i - 1]].A == 0)
							{
								vertexNo = addSurface(vertexNo, vBuf, iBuf, EnumSurface.Left, p, d, zoom);
								shapeStatusTemp.numberSurface++;
								shapeStatusTemp.rgbSurface.X += clsX;
								shapeStatusTemp.rgbSurface.Y += clsY;
								shapeStatusTemp.rgbSurface.Z += clsZ;
							}
						}
						else
						{
							// Edge cells always emit the face that points out of the grid.
							vertexNo = addSurface(vertexNo, vBuf, iBuf, EnumSurface.Left, p, d, zoom);
							shapeStatusTemp.numberSurface++;
							shapeStatusTemp.rgbSurface.X += clsX;
							shapeStatusTemp.rgbSurface.Y += clsY;
							shapeStatusTemp.rgbSurface.Z += clsZ;
						}
						//右
						if (i < width.X-1)
						{
							if (pal[vdat[n + i + 1]].A == 0)
							{
								vertexNo = addSurface(vertexNo, vBuf, iBuf, EnumSurface.Right, p, d, zoom);
								shapeStatusTemp.numberSurface++;
								shapeStatusTemp.rgbSurface.X += clsX;
								shapeStatusTemp.rgbSurface.Y += clsY;
								shapeStatusTemp.rgbSurface.Z += clsZ;
							}
						}
						else
						{
							vertexNo = addSurface(vertexNo, vBuf, iBuf, EnumSurface.Right, p, d, zoom);
							shapeStatusTemp.numberSurface++;
							shapeStatusTemp.rgbSurface.X += clsX;
							shapeStatusTemp.rgbSurface.Y += clsY;
							shapeStatusTemp.rgbSurface.Z += clsZ;
						}
						//奥
						if (j > 0)
						{
							if (pal[vdat[n + i - width.X]].A == 0)
							{
								vertexNo = addSurface(vertexNo, vBuf, iBuf, EnumSurface.Front, p, d, zoom);
								shapeStatusTemp.numberSurface++;
								shapeStatusTemp.rgbSurface.X += clsX;
								shapeStatusTemp.rgbSurface.Y += clsY;
								shapeStatusTemp.rgbSurface.Z += clsZ;
							}
						}
						else
						{
							vertexNo = addSurface(vertexNo, vBuf, iBuf, EnumSurface.Front, p, d, zoom);
							shapeStatusTemp.numberSurface++;
							shapeStatusTemp.rgbSurface.X += clsX;
							shapeStatusTemp.rgbSurface.Y += clsY;
							shapeStatusTemp.rgbSurface.Z += clsZ;
						}
						//手前
						if (j < width.Y - 1)
						{
							if (pal[vdat[n + i + width.X]].A == 0)
							{
								vertexNo = addSurface(vertexNo, vBuf, iBuf, EnumSurface.Back, p, d, zoom);
								shapeStatusTemp.numberSurface++;
								shapeStatusTemp.rgbSurface.X += clsX;
								shapeStatusTemp.rgbSurface.Y += clsY;
								shapeStatusTemp.rgbSurface.Z += clsZ;
							}
						}
						else
						{
							vertexNo = addSurface(vertexNo, vBuf, iBuf, EnumSurface.Back, p, d, zoom);
							shapeStatusTemp.numberSurface++;
							shapeStatusTemp.rgbSurface.X += clsX;
							shapeStatusTemp.rgbSurface.Y += clsY;
							shapeStatusTemp.rgbSurface.Z += clsZ;
						}
						//下
						if (k > 0)
						{
							if (pal[vdat[n + i - width.X * width.Y]].A == 0)
							{
								vertexNo = addSurface(vertexNo, vBuf, iBuf, EnumSurface.Bottom, p, d, zoom);
								shapeStatusTemp.numberSurface++;
								shapeStatusTemp.rgbSurface.X += clsX;
								shapeStatusTemp.rgbSurface.Y += clsY;
								shapeStatusTemp.rgbSurface.Z += clsZ;
							}
						}
						else
						{
							vertexNo = addSurface(vertexNo, vBuf, iBuf, EnumSurface.Bottom, p, d, zoom);
							shapeStatusTemp.numberSurface++;
							shapeStatusTemp.rgbSurface.X += clsX;
							shapeStatusTemp.rgbSurface.Y += clsY;
							shapeStatusTemp.rgbSurface.Z += clsZ;
						}
						//上
						if (k < width.Z - 1)
						{
							if (pal[vdat[n + i + width.X * width.Y]].A == 0)
							{
								vertexNo = addSurface(vertexNo, vBuf, iBuf, EnumSurface.Top, p, d, zoom);
								shapeStatusTemp.numberSurface++;
								shapeStatusTemp.rgbSurface.X += clsX;
								shapeStatusTemp.rgbSurface.Y += clsY;
								shapeStatusTemp.rgbSurface.Z += clsZ;
							}
						}
						else
						{
							vertexNo = addSurface(vertexNo, vBuf, iBuf, EnumSurface.Top, p, d, zoom);
							shapeStatusTemp.numberSurface++;
							shapeStatusTemp.rgbSurface.X += clsX;
							shapeStatusTemp.rgbSurface.Y += clsY;
							shapeStatusTemp.rgbSurface.Z += clsZ;
						}
						


					}
				}
			}
			// These complements count only this scan, since shapeStatusTemp was cleared at entry.
			var t= shapeStatusTemp.numberBox * 255f;
			shapeStatusTemp.cmySolid.X = t - shapeStatusTemp.rgbSolid.X;
			shapeStatusTemp.cmySolid.Y = t - shapeStatusTemp.rgbSolid.Y;
			shapeStatusTemp.cmySolid.Z = t - shapeStatusTemp.rgbSolid.Z;
			t = shapeStatusTemp.numberSurface * 255f;
			shapeStatusTemp.cmySurface.X = t - shapeStatusTemp.rgbSurface.X;
			shapeStatusTemp.cmySurface.Y = t - shapeStatusTemp.rgbSurface.Y;
			shapeStatusTemp.cmySurface.Z = t - shapeStatusTemp.rgbSurface.Z;

			// Caller-supplied lists keep the geometry, and both out parameters are null.
			if (ovBuf != null)
			{
				vertexBuffer = null;
				indexBuffer = null;
				if (hb != null)
				{
					hb.CreateBoundFromVertexPositionNormalTexture(vBuf, originalPt, vertexNo - originalPt);
				}
				return true;
			}
			//取り込み
			if (vBuf.Count != 0)
			{
				// Upload happens only for a non-empty mesh; indices are 16-bit, as in the test
				// scan.
				vertexBuffer = new VertexBuffer(g, typeof(VertexPositionNormalTexture), vBuf.Count, BufferUsage.None);
				vertexBuffer.SetData<VertexPositionNormalTexture>(vBuf.ToArray());
				indexBuffer = new IndexBuffer(g, IndexElementSize.SixteenBits, iBuf.Count, BufferUsage.None);
				indexBuffer.SetData<ushort>(iBuf.ToArray());
			}
			else
			{
				vertexBuffer = null;
				indexBuffer = null;
			}
			if (hb != null)
			{
				// The bound is fitted over this call's vertices only.
				hb.CreateBoundFromVertexPositionNormalTexture(vBuf, originalPt, vertexNo - originalPt);
			}
			// Returns true on every path, including an empty grid with null buffers.
			return true;
		}


	}
}
