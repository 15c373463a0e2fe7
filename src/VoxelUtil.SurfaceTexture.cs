/*
 * Builds mesh geometry for voxel shapes, with bevelled corner strips and flat cube faces, and
 * computes the texture coordinates they use in a 512-pixel atlas. addSurface4Sub and
 * addSurfaceLine append VertexPositionNormalTexture entries to a caller-owned vertex list and
 * 16-bit indices to its index list. Each takes the next free vertex index and returns the advanced
 * value, so successive calls chain onto one buffer pair. Both read static tables of the class, and
 * addSurfaceLine also writes the class-level surfacePoint array as scratch on every call. GetSize
 * measures the occupied extent of a voxel byte grid and stores it in shapeStatusTemp.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa
{
    partial class VoxelUtil
	{

		/// <summary>
		/// Emits one bevelled strip between corners sf0 and sf2 and returns the next free vertex
		/// index. bevelVector holds two points per corner (sf*2 and sf*2+1), and surfaceXYVector
		/// holds eight vectors per surface, two per corner. fc bit 1 picks contour geometry, and fc
		/// bits 2 and 8 choose a simple or rounded cap at the sf0 and sf2 ends. kd bits 1 and 8
		/// pick short or long caps, and the mbb/mba masks decide extra occlusion triangles.
		/// Increments of no match the vertices added in each branch. Because no is a ushort, going
		/// past 65535 wraps.
		/// </summary>
		public static ushort addSurface4Sub(int fc, int kd, int mbb1, int mbb2, int mba1, int mba2, int sf0, int sf2, int darkpoint, int rot,
			int pal, ushort no, int surface, List<VertexPositionNormalTexture> vBuf, List<ushort> iBuf,
			Vector3[] bevelVector, Vector3[] bevelNormal, Vector2[] bevelTex, ushort[] bevelVectorNo)
		{
			Vector3 a = bevelNormal[sf0];
			Vector3 b, c, d, e, f, g;
			Vector2 v2a, v2b, tex2, tex2or4,  tex6, v26;
			ushort no4;

			// fc bit 1 set means contour geometry; the else branch builds flat geometry that
			// shares existing vertices through bevelVectorNo.
			if ((fc & 1) == 1) { // Line or point
				if ((fc & PALETTE_RED) == PALETTE_RED) { // Draw as a line becouse red (= active) face
					a = bevelNormal[sf0];
					// The midpoint of the corner's two bevel points, pulled back along the face
					// normal by half of cornerR.
					b = (bevelVector[sf0 * 2 + 1] + bevelVector[sf0 * 2]) / 2 - a * cornerR / 2;
					c = (bevelVector[sf2 * 2 + 1] + bevelVector[sf2 * 2]) / 2 - a * cornerR / 2;

					v2a = GetTextureVector(sf0, 0, darkpoint, rot, 0.025f, 0.025f);
					// Adds the whole number pal + 1 to V. The fractional part still holds the
					// atlas position, and the integer part carries the palette.
					v2a.Y += pal + 1;
					v2b = GetTextureVector(sf2, 2, darkpoint, rot, 0.025f, 0.025f);
					v2b.Y += pal + 1;
					// One normal from the quad's plane is shared by every vertex in this group, so
					// the strip shades flat.
					g = Vector3.Cross(bevelVector[sf0 * 2] - b, c - b);
					g.Normalize();
					vBuf.Add(new VertexPositionNormalTexture(b, g, v2a));
					vBuf.Add(new VertexPositionNormalTexture(c, g, v2b));
					vBuf.Add(new VertexPositionNormalTexture(bevelVector[sf0 * 2], g, bevelTex[sf0]));
					vBuf.Add(new VertexPositionNormalTexture(bevelVector[sf2 * 2], g, bevelTex[sf2]));
					// Two triangles, (b, bevel sf2, bevel sf0) and (bevel sf2, b, c), cover the
					// four vertices just added.
					iBuf.Add(no);
					iBuf.Add((ushort)(no + 3));
					iBuf.Add((ushort)(no + 2));
					iBuf.Add((ushort)(no + 3));
					iBuf.Add(no);
					iBuf.Add((ushort)(no + 1));
					no += 4;
				} else { // Draw as a surface
					// Each surface has 8 vectors, so surface * 8 + sf * 2 is the pair for this
					// corner. This limits sf0 and sf2 to 0..3.
					Vector3 avec = surfaceXYVector[surface * 8 + sf0 * 2];
					Vector3 avec1 = surfaceXYVector[surface * 8 + sf0 * 2 + 1];
					Vector3 cvec = surfaceXYVector[surface * 8 + sf2 * 2];
					Vector3 cvec1 = surfaceXYVector[surface * 8 + sf2 * 2 + 1];

					a = bevelNormal[sf0];
					b = bevelVector[sf0 * 2 + 1] - a * cornerR / 2;
					// Unlike the red case, b is pushed out along the surface vectors by cornerR,
					// so the strip widens at its rounded ends.
					b += cornerR * (avec + avec1 / 2);
					c = bevelVector[sf2 * 2 + 1] - a * cornerR / 2;
					c += cornerR * (cvec1 + cvec / 2);

					v2a = GetTextureVector(sf0, 0, darkpoint, rot, cornerR, 0.025f);
					v2a.Y += pal + 1;
					v2b = GetTextureVector(sf2, 2, darkpoint, rot, cornerR, 0.025f);
					v2b.Y += pal + 1;

					g = Vector3.Cross(bevelVector[sf0 * 2] - b, c - b);
					g.Normalize();
					vBuf.Add(new VertexPositionNormalTexture(b, g, v2a));
					vBuf.Add(new VertexPositionNormalTexture(c, g, v2b));
					vBuf.Add(new VertexPositionNormalTexture(bevelVector[sf0 * 2], g, bevelTex[sf0]));
					vBuf.Add(new VertexPositionNormalTexture(bevelVector[sf2 * 2], g, bevelTex[sf2]));
					iBuf.Add(no);
					iBuf.Add((ushort)(no + 3));
					iBuf.Add((ushort)(no + 2));
					iBuf.Add((ushort)(no + 3));
					iBuf.Add(no);
					iBuf.Add((ushort)(no + 1));
					// no4 keeps the index of b, so later caps can reach b (no4), c (no4+1), bevel
					// sf0 (no4+2) and bevel sf2 (no4+3).
					no4 = no;
					no += 4;

					//main
					if ((fc & 2) == 2) {
						// With fc bit 2 set, a single triangle (d, b, bevel sf0) closes the start,
						// costing one vertex.
						d = (bevelVector[sf0 * 2 + 1] + bevelVector[sf0 * 2]) / 2 - a * cornerR / 2;
						tex2 = GetTextureVector(sf0, 0, darkpoint, rot, 0.025f, 0.025f);
						tex2.Y += pal + 1;
						vBuf.Add(new VertexPositionNormalTexture(d, g, tex2));
						iBuf.Add(no);
						iBuf.Add(no4);
						iBuf.Add((ushort)(no4 + 2));
						no += 1;
					} else {  // something more round
						// kd bit 1 selects the short cap at the midpoint. Otherwise the long cap
						// reaches half of cornerR along avec1.
						if ((kd & 1) != 0) {  // short
							d = (bevelVector[sf0 * 2 + 1] + bevelVector[sf0 * 2]) / 2 - a * cornerR / 2;
							tex2 = GetTextureVector(sf0, 0, darkpoint, rot, 0.025f, 0.025f);
						} else {  // long
							d = bevelVector[sf0 * 2 + 1] - a * cornerR / 2 + cornerR * avec1 / 2;
							tex2 = GetTextureVector(sf0, 0, darkpoint, rot, 0, 0.025f);
						}
						tex2.Y += pal + 1;
						vBuf.Add(new VertexPositionNormalTexture(d, g, tex2));
						iBuf.Add(no);
						iBuf.Add(no4);
						iBuf.Add((ushort)(no4 + 2));

						//hem
						e = bevelVector[sf0 * 2 + 1] + cornerR * avec1;
						// The hem vertex lies a full cornerR along avec1, and its texture offset
						// of cornerR along y matches that distance.
						tex2or4 = GetTextureVector(sf0, 0, darkpoint, rot, 0, cornerR);
						tex2or4.Y += pal + 1;
						vBuf.Add(new VertexPositionNormalTexture(e, g, tex2or4));
						iBuf.Add((ushort)(no + 1));
						iBuf.Add(no);
						iBuf.Add((ushort)(no4 + 2));

						// If all three neighbour bits are set, two occlusion vertices fill a quad
						// beside the hem. Together with d and e that makes four new vertices,
						// hence no += 4.
						if ((mbb1 & 2) != 0 && (mba1 & 2) != 0 && (mba2 & 1) != 0) {  // occulusion
							f = d - cornerR * avec / 2;
							vBuf.Add(new VertexPositionNormalTexture(f, g, tex2));
							iBuf.Add(no);
							iBuf.Add((ushort)(no + 1));
							iBuf.Add((ushort)(no + 2));
							f = bevelVector[sf0 * 2 + 1] - cornerR * avec / 2 + cornerR * avec1;
							vBuf.Add(new VertexPositionNormalTexture(f, g, tex2));
							iBuf.Add((ushort)(no + 3));
							iBuf.Add((ushort)(no + 2));
							iBuf.Add((ushort)(no + 1));
							no += 4;
						} else if ((mbb1 & 2) != 0 && ((mba1 & 2) != 0 || (mbb2 & 1) != 0) ||
							((mbb1 & 2) == 0 && (mba1 & 2) != 0 && (mbb2 & 1) != 0) ||
							((mbb1 & 2) != 0 && (mbb2 & 1) == 0 && (mba1 & 2) == 0 && (mba2 & 1) != 0)) {  // occulusion
							// Only one occlusion triangle (d, e, f) here, so d, e and f account
							// for the three steps of no.
							f = d - cornerR * avec / 2;
							vBuf.Add(new VertexPositionNormalTexture(f, g, tex2));
							iBuf.Add(no);
							iBuf.Add((ushort)(no + 1));
							iBuf.Add((ushort)(no + 2));
							no++;
							no += 2;
						} else {
							// Only d and e were added.
							no += 2;
						}
					}

					//where 3 or 4 corners gathered
					if ((fc & 8) == 8) {
						// Mirrors the start cap for sf2, using bit 8 of fc, kd and the neighbour
						// masks, with the roles of cvec and cvec1 swapped.
						d = (bevelVector[sf2 * 2 + 1] + bevelVector[sf2 * 2]) / 2 - a * cornerR / 2;
						tex6 = GetTextureVector(sf2, 2, darkpoint, rot, 0.025f, 0.025f);
						tex6.Y += pal + 1;
						vBuf.Add(new VertexPositionNormalTexture(d, g, tex6));
						iBuf.Add(no);
						iBuf.Add((ushort)(no4 + 3));
						iBuf.Add((ushort)(no4 + 1));
						no += 1;
					} else {//something more round
						if ((kd & 8) != 0) {//short
							d = (bevelVector[sf2 * 2 + 1] + bevelVector[sf2 * 2]) / 2 - a * cornerR / 2;
							tex6 = GetTextureVector(sf2, 2, darkpoint, rot, 0.025f, 0.025f);
						} else {
							d = bevelVector[sf2 * 2 + 1] - a * cornerR / 2 + cornerR * cvec / 2;
							tex6 = GetTextureVector(sf2, 2, darkpoint, rot, 0, 0.025f);
						}
						tex6.Y += pal + 1;
						vBuf.Add(new VertexPositionNormalTexture(d, g, tex6));
						iBuf.Add(no);
						iBuf.Add((ushort)(no4 + 3));
						iBuf.Add((ushort)(no4 + 1));

						e = bevelVector[sf2 * 2 + 1] + cornerR * cvec;
						v26 = GetTextureVector(sf2, 2, darkpoint, rot, 0, cornerR);
						v26.Y += pal + 1;
						vBuf.Add(new VertexPositionNormalTexture(e, g, v26));
						iBuf.Add(no);
						iBuf.Add((ushort)(no + 1));
						iBuf.Add((ushort)(no4 + 3));

						// Unlike the start side, all three mask tests here use bit 8.
						if ((mbb1 & 8) != 0 && (mba1 & 8) != 0 && (mba2 & 8) != 0) {
							f = d - cornerR * cvec1 / 2;
							vBuf.Add(new VertexPositionNormalTexture(f, g, tex6));
							iBuf.Add((ushort)(no + 1));
							iBuf.Add(no);
							iBuf.Add((ushort)(no + 2));
							f = bevelVector[sf2 * 2 + 1] - cornerR * cvec1 / 2 + cornerR * cvec;
							vBuf.Add(new VertexPositionNormalTexture(f, g, tex6));
							iBuf.Add((ushort)(no + 2));
							iBuf.Add((ushort)(no + 3));
							iBuf.Add((ushort)(no + 1));
							no += 4;
						} else if ((mbb1 & 8) != 0 && ((mba1 & 8) != 0 || (mbb2 & 8) != 0) ||
							((mbb1 & 8) == 0 && (mba1 & 8) != 0 && (mbb2 & 8) != 0) ||
							((mbb1 & 8) != 0 && (mbb2 & 8) == 0 && (mba1 & 8) == 0 && (mba2 & 8) != 0)) {
							f = d - cornerR * cvec1 / 2;
							vBuf.Add(new VertexPositionNormalTexture(f, g, tex6));
							iBuf.Add((ushort)(no + 1));
							iBuf.Add(no);
							iBuf.Add((ushort)(no + 2));
							no++;
							no += 2;
						} else {
							no += 2;
						}
					}
				}
			} else {  // no contours
				// (kd & 9) == 0 means both kd bits 1 and 8 are clear. Without a red face, the
				// strip needs only two new vertices at the inner bevel points.
				if ((kd & 9) == 0 && (fc & PALETTE_RED) == 0) {
					b = bevelVector[sf0 * 2 + 1];
					c = bevelVector[sf2 * 2 + 1];
					v2a = GetTextureVector(sf0, 0, darkpoint, rot, 0, 0);
					v2a.Y += pal + 1;
					v2b = GetTextureVector(sf2, 2, darkpoint, rot, 0, 0);
					v2b.Y += pal + 1;
					g = bevelNormal[sf0];
					vBuf.Add(new VertexPositionNormalTexture(b, g, v2a));
					vBuf.Add(new VertexPositionNormalTexture(c, g, v2b));
					iBuf.Add(no);
					// bevelVectorNo gives indices of corner vertices already in vBuf, so these
					// triangles join the new vertices to shared ones without duplicating them.
					iBuf.Add(bevelVectorNo[sf2]);
					iBuf.Add(bevelVectorNo[sf0]);
					iBuf.Add(bevelVectorNo[sf2]);
					iBuf.Add(no);
					iBuf.Add((ushort)(no + 1));
					no += 2;
				} else {
					Vector3 avec = surfaceXYVector[surface * 8 + sf0 * 2];
					Vector3 cvec1 = surfaceXYVector[surface * 8 + sf2 * 2 + 1];

					b = bevelVector[sf0 * 2 + 1];
					c = bevelVector[sf2 * 2 + 1];
					// Here b and c move out by cornerR along avec and cvec1, and their texture x
					// offset of cornerR keeps them aligned.
					b += cornerR * avec;
					c += cornerR * cvec1;
					v2a = GetTextureVector(sf0, 0, darkpoint, rot, cornerR, 0);
					v2b = GetTextureVector(sf2, 2, darkpoint, rot, cornerR, 0);
					v2a.Y += pal + 1;
					v2b.Y += pal + 1;
					g = bevelNormal[sf0];
					vBuf.Add(new VertexPositionNormalTexture(b, g, v2a));
					vBuf.Add(new VertexPositionNormalTexture(c, g, v2b));
					iBuf.Add(no);
					iBuf.Add(bevelVectorNo[sf2]);
					iBuf.Add(bevelVectorNo[sf0]);
					iBuf.Add(bevelVectorNo[sf2]);
					iBuf.Add(no);
					iBuf.Add((ushort)(no + 1));
					// no4 is the index of the shifted b; no4 + 1 is c.
					no4 = no;
					no += 2;

					// In this branch a clear fc bit 2 means the start gap must be closed.
					if ((fc & 2) == 0) { // main
						// Straight case: a vertex at the unshifted inner bevel point with the face
						// normal forms triangle (d, b, bevel sf0) with the existing vertex.
						if ((kd & 1) == 0) { // straight
							g = bevelNormal[sf0];
							d = bevelVector[sf0 * 2 + 1];
							tex2 = GetTextureVector(sf0, 0, darkpoint, rot, 0, 0);
							tex2.Y += pal + 1;
							vBuf.Add(new VertexPositionNormalTexture(d, g, tex2));
							iBuf.Add(no);
							iBuf.Add(no4);
							iBuf.Add(bevelVectorNo[sf0]);
							no++;
						} else if ((mbb1 & 1) != 0 && (mba1 & 1) != 0 &&
							(mbb1 & 2) != 0 && (mba1 & 2) == 0 && (mbb2 & 1) == 0 && (mba2 & 1) == 0) { // round
							// Round case: d is pulled back a full cornerR along the normal. The
							// triangle has its own normal, so b and bevel sf0 are added again with
							// it, three vertices in all.
							d = bevelVector[sf0 * 2 + 1] - a * cornerR;
							tex2 = GetTextureVector(sf0, 0, darkpoint, rot, 0, 0);
							tex2.Y += pal + 1;
							g = Vector3.Cross(bevelVector[sf0 * 2] - d, b - d);
							g.Normalize();
							vBuf.Add(new VertexPositionNormalTexture(d, g, tex2));
							vBuf.Add(new VertexPositionNormalTexture(b, g, v2a));
							vBuf.Add(new VertexPositionNormalTexture(bevelVector[sf0 * 2], g, bevelTex[sf0]));
							iBuf.Add(no);
							iBuf.Add((ushort)(no + 1));
							iBuf.Add((ushort)(no + 2));
							no += 3;
						} else {
							d = (bevelVector[sf0 * 2 + 1] + bevelVector[sf0 * 2]) / 2 - a * cornerR / 2;
							tex2 = GetTextureVector(sf0, 0, darkpoint, rot, 0.025f, 0.025f);
							tex2.Y += pal + 1;
							g = Vector3.Cross(bevelVector[sf0 * 2] - d, b - d);
							g.Normalize();
							vBuf.Add(new VertexPositionNormalTexture(d, g, tex2));
							vBuf.Add(new VertexPositionNormalTexture(b, g, v2a));
							vBuf.Add(new VertexPositionNormalTexture(bevelVector[sf0 * 2], g, bevelTex[sf0]));
							iBuf.Add(no);
							iBuf.Add((ushort)(no + 1));
							iBuf.Add((ushort)(no + 2));
							no += 3;
						}
					} else if ((mba1 & 1) != 0 && (mba2 & 1) != 0 && (mbb2 & 1) != 0) { // fill fan corner
						d = bevelVector[sf0 * 2 + 1];
						tex2 = GetTextureVector(sf0, 0, darkpoint, rot, 0, 0);
						tex2.Y += pal + 1;
						e = bevelVector[sf0 * 2 + 1] - a * cornerR;
						g = Vector3.Cross(e - d, b - d);
						g.Normalize();
						vBuf.Add(new VertexPositionNormalTexture(b, g, v2a));
						vBuf.Add(new VertexPositionNormalTexture(e, g, v2a));
						vBuf.Add(new VertexPositionNormalTexture(d, g, tex2));
						iBuf.Add(no);
						iBuf.Add((ushort)(no + 1));
						iBuf.Add((ushort)(no + 2));
						no += 3;
					}

					if ((fc & 8) == 0) {
						if ((kd & 8) == 0) {
							g = bevelNormal[sf2];
							d = bevelVector[sf2 * 2 + 1];
							v2a = GetTextureVector(sf2, 2, darkpoint, rot, 0, 0);
							v2a.Y += pal + 1;
							vBuf.Add(new VertexPositionNormalTexture(d, g, v2a));
							iBuf.Add(no);
							iBuf.Add(bevelVectorNo[sf2]);
							iBuf.Add((ushort)(no4 + 1));
							no++;

						} else if ((mbb1 & 1) != 0 && (mba1 & 1) != 0 &&
							(mbb1 & 8) != 0 && (mba1 & 8) == 0 && (mbb2 & 8) == 0 && (mba2 & 8) == 0) {
							d = bevelVector[sf2 * 2 + 1] - a * cornerR;
							v2a = GetTextureVector(sf2, 0, darkpoint, rot, 0, 0);
							v2a.Y += pal + 1;
							// The cross operands are reversed relative to the start side because
							// the vertex order is mirrored. This keeps the normal's sense
							// consistent with the winding.
							g = Vector3.Cross(c - d, bevelVector[sf2 * 2] - d);
							g.Normalize();
							vBuf.Add(new VertexPositionNormalTexture(d, g, v2a));
							vBuf.Add(new VertexPositionNormalTexture(bevelVector[sf2 * 2], g, bevelTex[sf2]));
							vBuf.Add(new VertexPositionNormalTexture(c, g, v2b));
							iBuf.Add(no);
							iBuf.Add((ushort)(no + 1));
							iBuf.Add((ushort)(no + 2));
							no += 3;
						} else {
							d = (bevelVector[sf2 * 2 + 1] + bevelVector[sf2 * 2]) / 2 - a * cornerR / 2;
							v2a = GetTextureVector(sf2, 2, darkpoint, rot, 0.025f, 0.025f);
							v2a.Y += pal + 1;
							g = Vector3.Cross(c - d, bevelVector[sf2 * 2] - d);
							g.Normalize();
							vBuf.Add(new VertexPositionNormalTexture(d, g, v2a));
							vBuf.Add(new VertexPositionNormalTexture(bevelVector[sf2 * 2], g, bevelTex[sf2]));
							vBuf.Add(new VertexPositionNormalTexture(c, g, v2b));
							iBuf.Add(no);
							iBuf.Add((ushort)(no + 1));
							iBuf.Add((ushort)(no + 2));
							no += 3;
						}
					}
				}
			}
			// The caller passes this value as no in its next call on the same buffers.
			return no;
		}

		/// <summary>
		/// Maps a corner to atlas UVs in the 32-pixel tile at column tex of the row starting at
		/// pixel 128. x and y are tile fractions scaled by 31, so 1 spans the tile interior between
		/// the 0.5 insets. pointRot has four entries per texRot.
		/// </summary>
		static public Vector2 GetTextureVector(int point, int apoint, int tex, int texRot, float x, float y) {
			float fx = x * 31;
			float fy = y * 31;
			Vector2 v;
			int rot = pointRot[point + texRot * 4]; // point, arot, faceTex->rot
			// x and y are swapped only when apoint and rot differ and do not sum to 3. For
			// example, apoint 0 with rot 1 swaps, but apoint 0 with rot 3 does not.
			if (apoint != rot) {
				if ((apoint == 0 && rot != 3) ||
					(apoint == 1 && rot != 2) ||
					(apoint == 2 && rot != 1) ||
					(apoint == 3 && rot != 0)) {
					float swap = fx;
					fx = fy;
					fy = swap;
				}
			}
			// rot picks the tile corner the offsets grow from. 3 is left-top, 2 left-bottom, 1
			// right-top, and 0 or any other value right-bottom. For example, tex 2, rot 3, x = y =
			// 0.025 gives fx = 0.775, X = 65.275/512 and Y = 129.275/512.
			switch (rot) {
				case 3:
					v.X = (tex * 32 + 0.5f + fx) / 512;
					v.Y = (128.5f + fy) / 512;
					break;
				case 2:
					v.X = (tex * 32 + 0.5f + fx) / 512;
					v.Y = (159.5f - fy) / 512;
					break;
				case 1:
					v.X = ((tex + 1) * 32 - 0.5f - fx) / 512;
					v.Y = (128.5f + fy) / 512;
					break;
				case 0:
				default:
					v.X = ((tex + 1) * 32 - 0.5f - fx) / 512;
					v.Y = (159.5f - fy) / 512;
					break;
			}
			return v;
		}

		/// <summary>
		/// Adds one cube face in direction surfaceDir, reusing vertices recorded in optimizeBuf,
		/// and returns the next free vertex index. Each corner point has three consecutive slots in
		/// optimizeBuf, each holding a vertex index plus one, with 0 meaning empty.
		/// </summary>
		public static int addSurfaceLine(int no, List<VertexPositionNormalTexture> vBuf,List<ushort>iBuf,EnumSurface surfaceDir,Vector3 offs,int pal,float zoom,
			int[] optimizeBuf,int obt,int ooffs) {//obt:width of bulfer(bw+1)*2,ooffs:(bdir)*(bw+1)*2+bx*2+by+1)*2
			int ne=(int)surfaceDir;
			// bo is the slot base for this direction, and optPointOffset holds four entries per
			// direction.
			int bo=ne*obt+ooffs;
			int hoffs=ne*4;
			// pal is remapped to palette entry 150 when it is at most 112 and to entry 1
			// otherwise, so only two colours ever reach the vertices.
			if (pal <= 112) { pal = 150; } else { pal = 1; }
			for (int i=0;i<4;i++) {
				bool apply=true,optimizeBufApply=true;
				int op=bo+optPointOffset[hoffs+i];
				if (optimizeBuf[op]!=0) {  // Opt
					float paletteX=VoxelUtil.defaultTexturePaletteX(pal);
					float paletteY=VoxelUtil.defaultTexturePaletteY(pal);
					int a=optimizeBuf[op]-1;
					// A recorded vertex is reused only if its UV equals the palette UV, computed
					// with the same arithmetic as the vertex creation below. Exact float
					// comparison therefore matches.
					if (vBuf[a].TextureCoordinate.X==paletteX && vBuf[a].TextureCoordinate.Y==paletteY) {  // same Texture
						surfacePoint[i]=a;apply=false;
					} else {
						op++;
						if (optimizeBuf[op]!=0) {  // Opt2
							a=optimizeBuf[op]-1;
							if (vBuf[a].TextureCoordinate.X==paletteX && vBuf[a].TextureCoordinate.Y==paletteY) {
								apply=false;
								surfacePoint[i]=a;
							} else {
								op++;
								if (optimizeBuf[op]!=0) {  // Opt3
									a=optimizeBuf[op]-1;
									if (vBuf[a].TextureCoordinate.X==paletteX && vBuf[a].TextureCoordinate.Y==paletteY) {
										apply=false;
										surfacePoint[i]=a;
									} else { optimizeBufApply = false; }
								}
							}
						}
					}
				}
				if (apply) {
					int no1=verticesNo[i+ne*4];
					// verticesBase is in half units. Each coordinate is halved, shifted by offs,
					// then scaled by zoom.
					vBuf.Add(new VertexPositionNormalTexture(new Vector3((verticesBase[no1 * 3] / 2.0f + offs.X) * zoom,
						(verticesBase[no1 * 3 + 1] / 2.0f + offs.Y) * zoom,
						(verticesBase[no1 * 3 + 2] / 2.0f + offs.Z) * zoom),
						new Vector3(normalsBase[no1 * 3], normalsBase[no1 * 3 + 1], normalsBase[no1 * 3 + 2]),
						VoxelUtil.defaultTexturePalette(pal)));
					surfacePoint[i]=no;
					no++;
					// op is the first empty slot reached, and storing no after the increment gives
					// index plus one.
					if (optimizeBufApply) { optimizeBuf[op]=no; }
				}
			}
			// Eight indices come from this direction's row of lineSurfaceBase, with each entry
			// picking one of the four corners in surfacePoint.
			for (int i=0;i<8;i++) {
				iBuf.Add((ushort)surfacePoint[lineSurfaceBase[8*ne+i]]);
			}
			return no;
		}

		/// <summary>
		/// Finds the first and last non-empty layer along each axis of a grid stored as dat[z * X *
		/// Y + y * X + x]. Each size is last - first + 1.
		/// </summary>
		static public void GetSize(VectorInt3 w, byte[] dat) {
			int wa, wb, wm;
			int wx, wy, wz;
			wb = w.X*w.Y; wm = w.X; wa = w.Z-1;
			for (wz = 0; wz < w.Z; wz++) {
				for (wx = 0; wx < wb; wx++) {
					// Setting the outer loop variable past its bound after break ends both loops
					// at the first hit.
					if (dat[wz*wb + wx] != 0) { wa = wz; wz = w.Z; break; }
				}
			}
			int sa=0;
			for (wz = w.Z - 1; wz >= 0; wz--) {
				for (wx = 0; wx < wb; wx++) {
					if (dat[wz * wb + wx] != 0) { sa = wz; wz = 0; break; }
				}
			}
			// With no nonzero byte, first stays at w.Z - 1 and last at 0, so w.Z = 4 gives sizeZ =
			// -2. The Y and X passes behave the same way.
			shapeStatusTemp.sizeZ = sa-wa+1;

			int wo=w.Y-1;
			for (int ny = 0; ny < w.Y; ny++) {
				for (int nx = 0; nx < w.X; nx++) {
					for (int nz = 0; nz < w.Z; nz++) {
						if (dat[nz*wb + ny*wm + nx] != 0) { wo=ny; ny = w.Y; nx = w.X;break; }
					}
				}
			}
			wb = w.X*w.Y; wm = w.X;
			int wn=0;
			for (wy = w.Y-1; wy >= 0; wy--) {
				for (int nx = 0; nx < w.X; nx++) {
					for (int nz = 0; nz < w.Z; nz++) {
						if (dat[nz*wb + wy*wm + nx] != 0) { wn=wy; wy = 0;nx = w.X;break; }
					}
				}
			}
			shapeStatusTemp.sizeY=wn-wo+1;

			wo=w.X-1;
			for (int nx = 0; nx < w.X; nx++) {
				for (int ny = 0; ny < w.Y; ny++) {
					for (int nz = 0; nz < w.Z; nz++) {
						if (dat[nz*wb + ny*wm + nx] != 0) { wo=nx;nx = w.X;ny = w.Y; break; }
					}
				}
			}
			wn=0;
			for (wx = w.X-1; wx >= 0; wx--) {
				for (int ny = 0; ny < w.Y; ny++) {
					for (int nz = 0; nz < w.Z; nz++) {
						if (dat[nz*wb + ny*wm + wx] != 0) { wn=wx;ny = w.Y;wx=0;break; }
					}
				}
			}
			// For example, with nonzero voxels only at x = 1 and x = 3, first is 1, last is 3 and
			// sizeX = 3.
			shapeStatusTemp.sizeX=wn-wo+1;
		}

		/// <summary>
		/// The palette index is 1-based. i - 1 splits into column (low 7 bits) and row (the rest),
		/// with each cell 4 pixels wide. 0.00390625 = 2/512 centres the UV in the cell. For
		/// example, i = 150 gives 149, column 21 and row 1, so UV = (86/512, 6/512).
		/// </summary>
		public static Vector2 defaultTexturePalette(int i) {
			float paX, paY;
			i--;
			paY = i >> 7;
			paX = (i & 127);
			return new Vector2(paX * 4 / 512 + 0.00390625f, paY * 4 / 512 + 0.00390625f);
		}

		/// <summary>
		/// Matches the X and Y of defaultTexturePalette exactly, so addSurfaceLine can compare UVs
		/// without building a Vector2.
		/// </summary>
		public static float defaultTexturePaletteX(int i) {
			float paX;
			i--;
			paX = (i & 127);
			return paX * 4 / 512 + 0.00390625f;
		}

		public static float defaultTexturePaletteY(int i) {
			float paY;
			i--;
			paY = i >> 7;
			return paY * 4 / 512 + 0.00390625f;
		}

		/// <summary>
		/// defaultTextureVector_[p] gives a pixel offset inside tile column no of the row starting
		/// at pixel 32, with a half-pixel inset.
		/// </summary>
		public static Vector2 defaultTextureVector(int no, int p) {
			Vector2 v = defaultTextureVector_[p];
			v.X = (v.X + no * 32 + 0.5f) / 512;
			v.Y = (v.Y + 32.5f) / 512;
			return v;
		}
		/// <summary>
		/// Same result as defaultTextureVector, returned as two floats.
		/// </summary>
		public static void defaultTextureVectorXY(int no, int p,out float px,out float py) {
			px = defaultTextureVector_[p].X;
			py = defaultTextureVector_[p].Y;
			px = (px + no * 32 + 0.5f) / 512;
			py = (py + 32.5f) / 512;
		}
	}
}
