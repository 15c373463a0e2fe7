/*
 * Builds display meshes from voxel arrays of palette indices. It provides a 256-entry default
 * palette, decodes half-block records into per-block sub-block masks and colors, and offers two
 * builders: one makes triangle meshes and one makes LineList outlines. Both builders walk a part's
 * blocks in z, y, x order and emit a face only where no solid neighbour covers it. They then
 * either append to caller lists or upload new 16-bit-indexed GPU buffers. The qblocks/qbuffers
 * from MakeHalfBlockData span the whole data and are read through start/dataSize offsets.
 * optPointOffset and shapeStatusTemp are static and rewritten on every build, so builds running at
 * once would clash over them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VelroRa.HitTest;

namespace VelroRa
{
	partial class VoxelUtil
	{
		public const float FLOOR_HEIGHT = 0.2f;
		/// <summary>
		/// Item sizes for the tables below: 3 floats per vertex in verticesBase, 6 indices (two
		/// triangles) per face in triangleSurfaceBase, 8 indices (four line segments) per face in
		/// lineSurfaceBase, and 3 floats per normal.
		/// </summary>
		public const int verticesBaseItemSize = 3;
		public const int triangleSurfaceBaseItemSize = 6;
		public const int lineSurfaceBaseItemSize = 8;
		public const int normalsItemSize = 3;
		/// <summary>
		/// Indices into defaultPalette, traced through MakeDefaultPalette: 3 is hue step 0 (60°,
		/// yellow), 11 is step 8 (0°, red), 27 is step 24 (240°, blue), 43 is step 40 (120°,
		/// green), 1 and 170 are the grays 255 and 0, and 113 is the gray 128.
		/// </summary>
		public const int PALETTE_BLACK = 170, PALETTE_RED = 11, PALETTE_GREEN = 43, PALETTE_BLUE = 27, PALETTE_YELLOW = 3, PALETTE_WHITE = 1, PALETTE_GRAY = 113;
		const float cornerR = 0.05f;
		static int cm3OffsX, cm3OffsY, cm3OffsZ;

		/// <summary>立方体の頂点(面ごとに4点、外から見て 0:右下 1:右上 2:左下 3:左上、一辺2)</summary>
		public static readonly float[] verticesBase = {
			-1, 1, -1, -1, 1, 1, 1, 1, -1, 1, 1, 1,	// Back
			1, -1, -1, 1, -1, 1, -1, -1, -1, -1, -1, 1,	// Front
			-1, -1, -1, -1, -1, 1, -1, 1, -1, -1, 1, 1,	// Left
			1, -1, 1, 1, 1, 1, -1, -1, 1, -1, 1, 1,	// Top
			1, 1, -1, 1, 1, 1, 1, -1, -1, 1, -1, 1,	// Right
			-1, -1, -1, -1, 1, -1, 1, -1, -1, 1, 1, -1,	// Bottom
		};
		/// <summary>立方体の半分の長さ</summary>
		public const float verticsBaseLengthHalf = 0.5f;
		/// <summary>面の頂点番号 (面*4+点 → verticesBase の点)</summary>
		public static readonly int[] verticesNo = {
			0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23
		};
		/// <summary>頂点の法線</summary>
		public static readonly float[] normalsBase = {
			0, 1, 0, 0, 1, 0, 0, 1, 0, 0, 1, 0,	// Back
			0, -1, 0, 0, -1, 0, 0, -1, 0, 0, -1, 0,	// Front
			-1, 0, 0, -1, 0, 0, -1, 0, 0, -1, 0, 0,	// Left
			0, 0, 1, 0, 0, 1, 0, 0, 1, 0, 0, 1,	// Top
			1, 0, 0, 1, 0, 0, 1, 0, 0, 1, 0, 0,	// Right
			0, 0, -1, 0, 0, -1, 0, 0, -1, 0, 0, -1,	// Bottom
		};
		/// <summary>頂点のコーナー法線1 (隣のブロックが無い時に足す)</summary>
		public static readonly float[] normalsBase2 = {
			-1, 0, 0, -1, 0, 0, 1, 0, 0, 1, 0, 0,	// Back
			1, 0, 0, 1, 0, 0, -1, 0, 0, -1, 0, 0,	// Front
			0, -1, 0, 0, -1, 0, 0, 1, 0, 0, 1, 0,	// Left
			1, 0, 0, 1, 0, 0, -1, 0, 0, -1, 0, 0,	// Top
			0, 0, -1, 0, 0, 1, 0, 0, -1, 0, 0, 1,	// Right
			-1, 0, 0, -1, 0, 0, 1, 0, 0, 1, 0, 0,	// Bottom
		};
		/// <summary>頂点のコーナー法線2 (隣のブロックが無い時に足す)</summary>
		public static readonly float[] normalsBase3 = {
			0, 0, -1, 0, 0, 1, 0, 0, -1, 0, 0, 1,	// Back
			0, 0, -1, 0, 0, 1, 0, 0, -1, 0, 0, 1,	// Front
			0, 0, -1, 0, 0, 1, 0, 0, -1, 0, 0, 1,	// Left
			0, -1, 0, 0, 1, 0, 0, -1, 0, 0, 1, 0,	// Top
			0, 1, 0, 0, 1, 0, 0, -1, 0, 0, -1, 0,	// Right
			0, -1, 0, 0, 1, 0, 0, -1, 0, 0, 1, 0,	// Bottom
		};
		/// <summary>面の三角形 (面の4点の番号)</summary>
		public static readonly int[] triangleSurfaceBase = {
			0, 2, 1, 1, 2, 3,	// Back
			0, 2, 1, 1, 2, 3,	// Front
			0, 2, 1, 1, 2, 3,	// Left
			0, 2, 1, 1, 2, 3,	// Top
			0, 2, 1, 1, 2, 3,	// Right
			0, 2, 1, 1, 2, 3,	// Bottom
		};
		/// <summary>面の枠線 (面の4点の番号、2点で1本)</summary>
		public static readonly int[] lineSurfaceBase = {
			0, 2, 2, 3, 3, 1, 1, 0,	// Back
			0, 2, 2, 3, 3, 1, 1, 0,	// Front
			0, 2, 2, 3, 3, 1, 1, 0,	// Left
			0, 2, 2, 3, 3, 1, 1, 0,	// Top
			0, 2, 2, 3, 3, 1, 1, 0,	// Right
			0, 2, 2, 3, 3, 1, 1, 0,	// Bottom
		};
		/// <summary>頂点の格子上の位置 (ブロックの原点からの 0/1)</summary>
		public static readonly int[] verticesOpt = {
			0, 1, 0, 0, 1, 1, 1, 1, 0, 1, 1, 1,	// Back
			1, 0, 0, 1, 0, 1, 0, 0, 0, 0, 0, 1,	// Front
			0, 0, 0, 0, 0, 1, 0, 1, 0, 0, 1, 1,	// Left
			1, 0, 1, 1, 1, 1, 0, 0, 1, 0, 1, 1,	// Top
			1, 1, 0, 1, 1, 1, 1, 0, 0, 1, 0, 1,	// Right
			0, 0, 0, 0, 1, 0, 1, 0, 0, 1, 1, 0,	// Bottom
		};
		/// <summary>頂点の最適化バッファ上のオフセット (verticesOpt から作る)</summary>
		public static int[] optPointOffset = new int[24];
		/// <summary>作成中の面の4点の頂点番号</summary>
		public static int[] surfacePoint = new int[4];
		/// <summary>テクスチャ回転時の点の入れ替え (回転*4+点)</summary>
		public static readonly int[] pointRot = {
			0, 1, 2, 3,
			1, 3, 0, 2,
			3, 2, 1, 0,
			2, 0, 3, 1
		};
		/// <summary>面の点から隣の点への向き (面*8+点*2: 次の点へ、+1: 前の点へ)</summary>
		public static readonly Vector3[] surfaceXYVector = {
			new Vector3(1, 0, 0), new Vector3(0, 0, 1), new Vector3(0, 0, -1), new Vector3(1, 0, 0), new Vector3(0, 0, 1), new Vector3(-1, 0, 0), new Vector3(-1, 0, 0), new Vector3(0, 0, -1),	// Back
			new Vector3(-1, 0, 0), new Vector3(0, 0, 1), new Vector3(0, 0, -1), new Vector3(-1, 0, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 0, -1),	// Front
			new Vector3(0, 1, 0), new Vector3(0, 0, 1), new Vector3(0, 0, -1), new Vector3(0, 1, 0), new Vector3(0, 0, 1), new Vector3(0, -1, 0), new Vector3(0, -1, 0), new Vector3(0, 0, -1),	// Left
			new Vector3(-1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, -1, 0), new Vector3(-1, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 0, 0), new Vector3(1, 0, 0), new Vector3(0, -1, 0),	// Top
			new Vector3(0, -1, 0), new Vector3(0, 0, 1), new Vector3(0, 0, -1), new Vector3(0, -1, 0), new Vector3(0, 0, 1), new Vector3(0, 1, 0), new Vector3(0, 1, 0), new Vector3(0, 0, -1),	// Right
			new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, -1, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(-1, 0, 0), new Vector3(-1, 0, 0), new Vector3(0, -1, 0),	// Bottom
		};
		/// <summary>テクスチャ1枚(32x32)の中の面の4点の位置</summary>
		public static readonly Vector2[] defaultTextureVector_ = {
			new Vector2(31, 31), new Vector2(31, 0), new Vector2(0, 31), new Vector2(0, 0),
			new Vector2(31, 31), new Vector2(31, 0), new Vector2(0, 31), new Vector2(0, 0),
			new Vector2(31, 31), new Vector2(31, 0), new Vector2(0, 31), new Vector2(0, 0),
			new Vector2(31, 31), new Vector2(31, 0), new Vector2(0, 31), new Vector2(0, 0),
			new Vector2(31, 31), new Vector2(31, 0), new Vector2(0, 31), new Vector2(0, 0),
			new Vector2(31, 31), new Vector2(31, 0), new Vector2(0, 31), new Vector2(0, 0),
		};
		/// <summary>形状の集計 (モデル作成ごとに書き換わる)</summary>
		public static ShapeStatus shapeStatusTemp = new ShapeStatus();
		/// <summary>標準パレット (0:透明)</summary>
		public static readonly Color[] defaultPalette = MakeDefaultPalette();

		/// <summary>
		/// 標準パレットを作る
		/// 1-56:鮮やか 57-112:淡い 113-168:暗い 169-224:より暗い (各組 0,1:無彩色 2-49:色相 50-55:灰色)、225-255:灰色
		/// 色相は黄(3)から赤(11)、青(27)、緑(43)の順に7.5度ずつ
		/// </summary>
		static Color[] MakeDefaultPalette()
		{
			Color[] pal = new Color[256];
			// Per band g = 0..3, these give the saturation and value for the 48 hues and the two
			// grays in the band's first two slots: band 0 is vivid, 1 pale, 2 dark and 3 darker.
			float[] sat = { 1f, 0.4f, 1f, 1f };
			float[] val = { 1f, 1f, 0.6f, 0.3f };
			int[] gray0 = { 255, 240, 128, 64 };
			int[] gray1 = { 224, 208, 96, 0 };
			// Index 0 is transparent, and the builders treat a voxel value of 0 as an empty block.
			pal[0] = Color.Transparent;
			for (int g = 0; g < 4; g++)
			{
				// Band g starts at 1 + 56g, so bands begin at 1, 57, 113 and 169; slots b+2..b+49
				// hold hues and b+50..b+55 hold grays.
				int b = 1 + g * 56;
				pal[b] = new Color(gray0[g], gray0[g], gray0[g]);
				pal[b + 1] = new Color(gray1[g], gray1[g], gray1[g]);
				for (int i = 0; i < 48; i++)
				{
					// Hue in 60° sextants, starting at 60° and falling 7.5° per step, wrapped into
					// [0,6); e.g. i = 8 gives (60 − 60 + 360) % 360 / 60 = 0 (pure red), and i =
					// 47 gives 67.5°, which is 1.125.
					float h = (60f - i * 7.5f + 360f) % 360f / 60f;
					int hi = (int)h;
					float f = h - hi;
					float v = val[g];
					// These are the usual HSV-to-RGB terms; the switch picks the channel order for
					// sextant hi, using float Color components in 0..1.
					float p = v * (1 - sat[g]), q = v * (1 - sat[g] * f), t = v * (1 - sat[g] * (1 - f));
					switch (hi)
					{
						case 0: pal[b + 2 + i] = new Color(v, t, p); break;
						case 1: pal[b + 2 + i] = new Color(q, v, p); break;
						case 2: pal[b + 2 + i] = new Color(p, v, t); break;
						case 3: pal[b + 2 + i] = new Color(p, q, v); break;
						case 4: pal[b + 2 + i] = new Color(t, p, v); break;
						default: pal[b + 2 + i] = new Color(v, p, q); break;
					}
				}
				for (int i = 0; i < 6; i++)
				{
					// Six grays per band, stepping down by 10 across all bands: band 0 gets
					// 255..205 and band 3 gets 75..25.
					int c = 255 - (g * 6 + i) * 10;
					pal[b + 50 + i] = new Color(c, c, c);
				}
			}
			for (int i = 225; i < 256; i++)
			{
				// The last 31 entries ramp from 255 at index 225 to 0 at index 255 using integer
				// division; e.g. i = 240 gives 255 − 3825/30 = 255 − 127 = 128.
				int c = 255 - (i - 225) * 255 / 30;
				pal[i] = new Color(c, c, c);
			}
			return pal;
		}

		/// <summary>
		/// 半分ブロック情報を作る
		/// data3 はコアブロックからの位置 x,y,z (sbyte)、8つの小ブロックの有無 (bit: x + y*2 + z*4)、8つの小ブロックの色 (0:ブロックの色) の12バイトの並び
		/// </summary>
		/// <param name="data3">半分ブロックデータ (null:なし)</param>
		/// <param name="size">立方体データの一辺</param>
		/// <param name="startX">コアブロックの位置</param><param name="startY">コアブロックの位置</param><param name="startZ">コアブロックの位置</param>
		/// <param name="qblocks">ブロックごとの小ブロックの有無 (0:普通のブロック)</param>
		/// <param name="qbuffers">ブロックごとの小ブロックの色 (null:ブロックの色)</param>
		public static void MakeHalfBlockData(byte[] data3, int size, int startX, int startY, int startZ, out byte[] qblocks, out byte[][] qbuffers)
		{
			// Both outputs are allocated over the whole size³ cube even when data3 is null, so the
			// builders can index them directly; a qbuffers entry stays null unless a record
			// carries a color.
			qblocks = new byte[size * size * size];
			qbuffers = new byte[size * size * size][];
			if (data3 == null) return;
			// Walks whole 12-byte records only, so a trailing partial record is ignored.
			for (int p = 0; p + 12 <= data3.Length; p += 12)
			{
				// Offsets are signed bytes relative to the core block (−128..127); records that
				// land outside the cube are skipped.
				int x = startX + (sbyte)data3[p];
				int y = startY + (sbyte)data3[p + 1];
				int z = startZ + (sbyte)data3[p + 2];
				if (x < 0 || y < 0 || z < 0 || x >= size || y >= size || z >= size) continue;
				// Same x-fastest layout as the voxel arrays: (z·size + y)·size + x.
				int n = (z * size + y) * size + x;
				// A later record for the same block overwrites the mask, but it replaces the color
				// buffer only if it has a non-zero color byte.
				qblocks[n] = data3[p + 3];
				// The eight color bytes are copied only if at least one is non-zero, so an
				// all-zero record leaves qbuffers[n] null and the block color is used instead.
				for (int i = 0; i < 8; i++)
				{
					if (data3[p + 4 + i] != 0)
					{
						qbuffers[n] = new byte[8];
						Array.Copy(data3, p + 4, qbuffers[n], 0, 8);
						break;
					}
				}
			}
		}

		/// <summary>半分ブロック(小ブロック)の位置を調べるための面の向き (EnumSurface順)</summary>
		static readonly int[] surfaceDirection = { 0, 1, 0, 0, -1, 0, -1, 0, 0, 0, 0, 1, 1, 0, 0, 0, 0, -1 };

		/// <summary>小ブロックで見たときにブロックがあるか (x,y,z は小ブロック単位)</summary>
		static bool chkHalfBlk(byte[] vdat, byte[] qblock, VectorInt3 width, VectorInt3 start, VectorInt3 dataSize, int x, int y, int z)
		{
			// x, y, z are sub-block coordinates, two per block per axis; anything outside the part
			// counts as empty, so faces on the part boundary are drawn.
			if (x < 0 || y < 0 || z < 0 || x >= width.X * 2 || y >= width.Y * 2 || z >= width.Z * 2) return false;
			// Example: sub-block (3,0,1) lies in block (1,0,0) and is tested against bit 1 + 0·2 +
			// 1·4 = 5 of that block's mask.
			int bx = x / 2, by = y / 2, bz = z / 2;
			// vdat is part-local; an empty block has no solid sub-blocks.
			if (vdat[(bz * width.Y + by) * width.X + bx] == 0) return false;
			int q = getHalfBlk(qblock, start, dataSize, bx, by, bz);
			// A mask of 0 marks an ordinary full block, so every sub-block position in it reads as
			// solid.
			return q == 0 || (q & (1 << ((x & 1) + (y & 1) * 2 + (z & 1) * 4))) != 0;
		}

		/// <summary>ブロックの小ブロックの有無 (0:普通のブロック)</summary>
		static int getHalfBlk(byte[] qblock, VectorInt3 start, VectorInt3 dataSize, int x, int y, int z)
		{
			if (qblock == null) return 0;
			// qblock spans the whole data, so part-local coordinates are shifted by start and laid
			// out with dataSize's dimensions.
			return qblock[((z + start.Z) * dataSize.Y + y + start.Y) * dataSize.X + x + start.X];
		}

		/// <summary>小ブロックの色</summary>
		static int getHalfBlkColor(byte[][] qbuf, byte[] userPal, VectorInt3 start, VectorInt3 dataSize, int x, int y, int z, int qp, int col)
		{
			if (qbuf == null) return col;
			byte[] b = qbuf[((z + start.Z) * dataSize.Y + y + start.Y) * dataSize.X + x + start.X];
			// A missing buffer or a zero color byte means the sub-block inherits the block's
			// palette index col.
			if (b == null || b[qp] == 0) return col;
			int c = b[qp];
			// Values above 127 select user palette entry c & 127 when it exists (e.g. 130 →
			// userPal[2]); otherwise the raw byte is returned as the index.
			if (c > 127 && userPal.Length > (c & 127))
			{
				c = userPal[c & 127];
			}
			return c;
		}

		/// <summary>
		/// 半分ブロックを含む立方体配列からモデルを作る (パーツ単位)
		/// </summary>
		/// <param name="g">グラフィックスデバイス</param>
		/// <param name="width">パーツの大きさ</param>
		/// <param name="vdat">パーツの立方体配列 (色)</param>
		/// <param name="qblock">全体の小ブロックの有無 (MakeHalfBlockData)</param>
		/// <param name="qbuf">全体の小ブロックの色 (MakeHalfBlockData)</param>
		/// <param name="userPal">ユーザーパレット</param>
		/// <param name="start">パーツの全体での位置</param>
		/// <param name="dataSize">全体の大きさ</param>
		/// <param name="vertexBuffer">返却用頂点バッファ</param>
		/// <param name="indexBuffer">返却用インデックスバッファ</param>
		/// <param name="hb">当たり判定</param>
		/// <param name="offsetX">座標X</param><param name="offsetY">座標Y</param><param name="offsetZ">座標Z</param>
		/// <param name="zoom">拡大率</param>
		/// <param name="ovBuf">追加先頂点 (null:バッファを作る)</param>
		/// <param name="oiBuf">追加先インデックス</param>
		/// <param name="exporter">出力用 (頂点はObjCreatureがSetupBufferで渡す)</param>
		public static bool CreateVoxelModel4(GraphicsDevice g, VectorInt3 width, byte[] vdat, byte[] qblock, byte[][] qbuf, byte[] userPal, VectorInt3 start, VectorInt3 dataSize,
			out VertexBuffer vertexBuffer, out IndexBuffer indexBuffer, HitTestBound hb, int offsetX, int offsetY, int offsetZ, float zoom,
			List<VertexPositionNormalTexture> ovBuf = null, List<ushort> oiBuf = null, DaeExporter exporter = null)
		{
			// shapeStatusTemp is static and reset here, so its totals describe only the most
			// recent call.
			shapeStatusTemp.Clear();
			shapeStatusTemp.sizeX = width.X;
			shapeStatusTemp.sizeY = width.Y;
			shapeStatusTemp.sizeZ = width.Z;

			// In append mode, new vertices follow those already in ovBuf. vertexNo holds the next
			// vertex index and is replaced by the value addSurface/addSurface2 return.
			List<VertexPositionNormalTexture> vBuf = (ovBuf == null) ? new List<VertexPositionNormalTexture>() : ovBuf;
			List<ushort> iBuf = (oiBuf == null) ? new List<ushort>() : oiBuf;
			int originalPt = vBuf.Count;
			int vertexNo = originalPt;

			// obt is the number of lattice corners ((W+1)(H+1)(D+1)) times 3. The scratch buffer
			// handed to addSurface2 holds six such slices and is created fresh for each call.
			int obt = (width.X + 1) * (width.Y + 1) * (width.Z + 1) * 3;
			int[] optimizationBuf = new int[obt * 6];
			// optPointOffset depends on the part size and is shared statically, so it is refilled
			// here before addSurface2 reads it; e.g. with width 4×3 the corner (1,1,0) maps to
			// ((0·4 + 1)·5 + 1)·3 = 18.
			for (int i = 0; i < 24; i++)
			{
				optPointOffset[i] = ((verticesOpt[i * 3 + 2] * (width.Y + 1) + verticesOpt[i * 3 + 1]) * (width.X + 1) + verticesOpt[i * 3 + 0]) * 3;
			}

			Vector3 p;
			for (int k = 0; k < width.Z; k++)
			{
				p.Z = k + offsetZ;
				for (int j = 0; j < width.Y; j++)
				{
					p.Y = j + offsetY;
					int n = (k * width.Y + j) * width.X;
					// Lattice offset of the block's (i,j,k) corner, advanced by 3 per x step in
					// step with i.
					int optOffset = ((k * (width.Y + 1) + j) * (width.X + 1)) * 3;
					for (int i = 0; i < width.X; ++i, optOffset += 3)
					{
						p.X = i + offsetX;
						int d = vdat[n + i];
						if (d == 0) continue;

						// Solid statistics count every non-empty block with its own palette color,
						// whether it is full or half.
						shapeStatusTemp.numberBox++;
						shapeStatusTemp.rgbSolid.X += defaultPalette[d].R;
						shapeStatusTemp.rgbSolid.Y += defaultPalette[d].G;
						shapeStatusTemp.rgbSolid.Z += defaultPalette[d].B;

						int q = getHalfBlk(qblock, start, dataSize, i, j, k);
						if (q == 0)
						{//普通のブロック:隣が普通のブロックでない面を作る
							for (int s = 0; s < 6; s++)
							{
								int x1 = i + surfaceDirection[s * 3], y1 = j + surfaceDirection[s * 3 + 1], z1 = k + surfaceDirection[s * 3 + 2];
								// A face of a full block is hidden only by a non-empty full block
								// inside this part; a half-block neighbour or a neighbour outside
								// the part leaves the face drawn.
								if (x1 >= 0 && y1 >= 0 && z1 >= 0 && x1 < width.X && y1 < width.Y && z1 < width.Z &&
									vdat[(z1 * width.Y + y1) * width.X + x1] != 0 && getHalfBlk(qblock, start, dataSize, x1, y1, z1) == 0) continue;
								vertexNo = addSurface2(vertexNo, vBuf, iBuf, (EnumSurface)s, p, d, zoom, optimizationBuf, obt, optOffset);
								shapeStatusTemp.numberSurface++;
								shapeStatusTemp.rgbSurface.X += defaultPalette[d].R;
								shapeStatusTemp.rgbSurface.Y += defaultPalette[d].G;
								shapeStatusTemp.rgbSurface.Z += defaultPalette[d].B;
							}
							continue;
						}
						//半分ブロック:小ブロックごとに隣に小ブロックがない面を作る
						for (int qp = 0; qp < 8; qp++)
						{
							if ((q & (1 << qp)) == 0) continue;
							// Bit qp encodes the sub-block's offset as x + 2y + 4z; e.g. qp = 6 is
							// offset (0,1,1), giving sx = 2i, sy = 2j + 1, sz = 2k + 1.
							int sx = i * 2 + (qp & 1), sy = j * 2 + ((qp >> 1) & 1), sz = k * 2 + ((qp >> 2) & 1);
							int c = getHalfBlkColor(qbuf, userPal, start, dataSize, i, j, k, qp, d);
							// Position in half-block units shifted by −0.5; e.g. i = 0, sx = 1 and
							// offsetX = 0 give hp.X = 0.5. addSurface is passed zoom/2 to match
							// this finer unit.
							Vector3 hp = new Vector3((sx + offsetX * 2) - 0.5f, (sy + offsetY * 2) - 0.5f, (sz + offsetZ * 2) - 0.5f);
							for (int s = 0; s < 6; s++)
							{
								// The face is skipped when the adjoining sub-block, which may be
								// in a neighbouring block, is solid according to chkHalfBlk.
								if (chkHalfBlk(vdat, qblock, width, start, dataSize, sx + surfaceDirection[s * 3], sy + surfaceDirection[s * 3 + 1], sz + surfaceDirection[s * 3 + 2])) continue;
								vertexNo = addSurface(vertexNo, vBuf, iBuf, (EnumSurface)s, hp, c, zoom / 2);
								shapeStatusTemp.numberSurface++;
								shapeStatusTemp.rgbSurface.X += defaultPalette[c].R;
								shapeStatusTemp.rgbSurface.Y += defaultPalette[c].G;
								shapeStatusTemp.rgbSurface.Z += defaultPalette[c].B;
							}
						}
					}
				}
			}
			// The cmy totals are complements of the rgb totals, count·255 minus each sum; e.g. one
			// pure red box gives rgb (255,0,0) and cmy (0,255,255).
			float t = shapeStatusTemp.numberBox * 255f;
			shapeStatusTemp.cmySolid.X = t - shapeStatusTemp.rgbSolid.X;
			shapeStatusTemp.cmySolid.Y = t - shapeStatusTemp.rgbSolid.Y;
			shapeStatusTemp.cmySolid.Z = t - shapeStatusTemp.rgbSolid.Z;
			t = shapeStatusTemp.numberSurface * 255f;
			shapeStatusTemp.cmySurface.X = t - shapeStatusTemp.rgbSurface.X;
			shapeStatusTemp.cmySurface.Y = t - shapeStatusTemp.rgbSurface.Y;
			shapeStatusTemp.cmySurface.Z = t - shapeStatusTemp.rgbSurface.Z;
			optimizationBuf = null;

			// With caller lists, nothing is uploaded, and the hit bound covers only the vertices
			// this call appended.
			if (ovBuf != null)
			{
				vertexBuffer = null;
				indexBuffer = null;
				if (hb != null) hb.CreateBoundFromVertexPositionNormalTexture(vBuf, originalPt, vertexNo - originalPt);
				return true;
			}
			// A model with no visible faces yields null buffers but still returns true.
			if (vBuf.Count != 0)
			{
				vertexBuffer = new VertexBuffer(g, typeof(VertexPositionNormalTexture), vBuf.Count, BufferUsage.None);
				vertexBuffer.SetData(vBuf.ToArray());
				// Indices are stored as 16-bit ushort values to match
				// IndexElementSize.SixteenBits.
				indexBuffer = new IndexBuffer(g, IndexElementSize.SixteenBits, iBuf.Count, BufferUsage.None);
				indexBuffer.SetData(iBuf.ToArray());
			}
			else
			{
				vertexBuffer = null;
				indexBuffer = null;
			}
			// The bound is built from the range originalPt .. vertexNo of the vertex list.
			if (hb != null) hb.CreateBoundFromVertexPositionNormalTexture(vBuf, originalPt, vertexNo - originalPt);
			return true;
		}

		/// <summary>
		/// 半分ブロックを含む立方体配列から枠線のモデルを作る (パーツ単位、LineList)
		/// </summary>
		public static bool CreateLineModel4(GraphicsDevice g, VectorInt3 width, byte[] vdat, byte[] qblock, byte[][] qbuf, byte[] userPal, Color[] pal, VectorInt3 start, VectorInt3 dataSize,
			out VertexBuffer vertexBuffer, out IndexBuffer indexBuffer, HitTestBound hb, int offsetX, int offsetY, int offsetZ, float zoom,
			List<VertexPositionNormalTexture> ovBuf = null, List<ushort> oiBuf = null)
		{
			List<VertexPositionNormalTexture> outVertices = (ovBuf == null) ? new List<VertexPositionNormalTexture>() : ovBuf;
			List<ushort> outIndices = (oiBuf == null) ? new List<ushort>() : oiBuf;
			int bufSize = outVertices.Count;
			// Same lattice sizing as the triangle builder, used as addSurfaceLine's scratch space.
			int maxPointNum = (width.X + 1) * (width.Y + 1) * (width.Z + 1) * 3;
			int[] pointChkBuf = new int[maxPointNum * 6];
			// Refilled for this part's size for the same reason as in CreateVoxelModel4, since the
			// table is static.
			for (int ii = 0; ii < 24; ii++)
			{
				optPointOffset[ii] = ((verticesOpt[ii * 3 + 2] * (width.Y + 1) + verticesOpt[ii * 3 + 1]) * (width.X + 1) + verticesOpt[ii * 3 + 0]) * 3;
			}

			Vector3 v3;
			for (int z = 0; z < width.Z; z++)
			{
				v3.Z = z + offsetZ;
				for (int y = 0; y < width.Y; y++)
				{
					v3.Y = y + offsetY;
					int offs1 = (z * width.Y + y) * width.X;
					int offsb = ((z * (width.Y + 1)) + y) * (width.X + 1) * 3;
					for (int x = 0; x < width.X; x++, offsb += 3)
					{
						v3.X = x + offsetX;
						int paletteNo = vdat[offs1 + x];
						if (paletteNo == 0) continue;
						int q = getHalfBlk(qblock, start, dataSize, x, y, z);
						if (q == 0)
						{
							for (int s = 0; s < 6; s++)
							{
								int x1 = x + surfaceDirection[s * 3], y1 = y + surfaceDirection[s * 3 + 1], z1 = z + surfaceDirection[s * 3 + 2];
								// Unlike the triangle builder, the neighbour is tested through its
								// alpha in pal, so a block whose color is transparent in pal does
								// not hide the face.
								if (x1 >= 0 && y1 >= 0 && z1 >= 0 && x1 < width.X && y1 < width.Y && z1 < width.Z &&
									pal[vdat[(z1 * width.Y + y1) * width.X + x1]].A != 0 && getHalfBlk(qblock, start, dataSize, x1, y1, z1) == 0) continue;
								bufSize = addSurfaceLine(bufSize, outVertices, outIndices, (EnumSurface)s, v3, paletteNo, zoom, pointChkBuf, maxPointNum, offsb);
							}
							continue;
						}
						for (int qp = 0; qp < 8; qp++)
						{
							if ((q & (1 << qp)) == 0) continue;
							int sx = x * 2 + (qp & 1), sy = y * 2 + ((qp >> 1) & 1), sz = z * 2 + ((qp >> 2) & 1);
							int c = getHalfBlkColor(qbuf, userPal, start, dataSize, x, y, z, qp, paletteNo);
							Vector3 hp = new Vector3((sx + offsetX * 2) - 0.5f, (sy + offsetY * 2) - 0.5f, (sz + offsetZ * 2) - 0.5f);
							for (int s = 0; s < 6; s++)
							{
								if (chkHalfBlk(vdat, qblock, width, start, dataSize, sx + surfaceDirection[s * 3], sy + surfaceDirection[s * 3 + 1], sz + surfaceDirection[s * 3 + 2])) continue;
								//小ブロックの枠線 (addSurfaceLine と同じ色、頂点は共有しない)
								Vector2 tex = defaultTexturePalette(c <= 112 ? 150 : 1);
								// Sub-block outlines are built inline with four unshared vertices
								// per face. Their texture comes from palette index 150 (dark band)
								// for colors up to 112 (vivid and pale bands) and from index 1
								// (white in the default palette) for darker colors.
								for (int i = 0; i < 4; i++)
								{
									int no1 = verticesNo[i + s * 4];
									// verticesBase is ±1, so halving gives ±0.5 around hp before
									// scaling by zoom/2; e.g. sx = 1 at offsetX = 0 spans 0..1,
									// which becomes 0..zoom/2.
									outVertices.Add(new VertexPositionNormalTexture(new Vector3((verticesBase[no1 * 3] / 2.0f + hp.X) * zoom / 2,
										(verticesBase[no1 * 3 + 1] / 2.0f + hp.Y) * zoom / 2,
										(verticesBase[no1 * 3 + 2] / 2.0f + hp.Z) * zoom / 2),
										new Vector3(normalsBase[no1 * 3], normalsBase[no1 * 3 + 1], normalsBase[no1 * 3 + 2]), tex));
								}
								// lineSurfaceBase gives the edges 0–2, 2–3, 3–1 and 1–0, offset
								// from this face's first vertex bufSize.
								for (int i = 0; i < 8; i++)
								{
									outIndices.Add((ushort)(bufSize + lineSurfaceBase[8 * s + i]));
								}
								bufSize += 4;
							}
						}
					}
				}
			}
			pointChkBuf = null;

			// In append mode the outline stays in the caller's lists and no GPU buffers are
			// created.
			if (ovBuf != null)
			{
				vertexBuffer = null;
				indexBuffer = null;
				return true;
			}
			// As with the triangle builder, an empty outline gives null buffers and a true result.
			if (outVertices.Count != 0)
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
	}
}
