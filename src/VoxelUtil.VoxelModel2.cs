/*
 * Builds a mesh from a dense voxel grid, adding a face through addSurface2 for each side of a
 * solid cell whose neighbour is transparent in pal or lies outside the grid. CreateVoxelModel2
 * walks cells in z, y, x order and tracks each cell's position in a grid of corners one larger on
 * every axis. It hands that position, a per-call scratch array and the growing vertex and index
 * lists to addSurface2. It also adds block and face colour totals into shapeStatusTemp. The mesh
 * is then either uploaded to new GPU buffers or left in the caller's lists, and an optional
 * hit-test bound is built from the vertices this call added.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace VelroRa
{
    internal partial class VoxelUtil
    {
        /// <summary>Create vertexbuffer, indexbuffer by specified voxel data array</summary>
        /// <param name="g">Target graphics device</param>
        /// <param name="width">Voxel data size</param>
        /// <param name="vdat">Size-1 voxel data arrangement ( pal[vdat[x+y*width.X+z*width.X*width.Y]] )</param>
        /// <param name="pal">Palette. if pal[i].A==0 , then i is transparent.</param>
        /// <param name="vertexBuffer">Created vertex buffer</param>
        /// <param name="indexBuffer">Created index buffer</param>
        /// <param name="offsetX">Offset</param><param name="offsetY">Offset</param><param name="offsetZ">Offset</param>
        /// <param name="zoom">Model scale ratio (Default:1)</param>
        /// <param name="ovBuf">Vertex buffer append destination. If not specified (null), then generate vertex buffer newly.</param>
        /// <param name="oiBuf">Index buffer append destination. If not specified (null), then generate index buffer newly.</param>
        public static bool CreateVoxelModel2(
            GraphicsDevice g, VectorInt3 width, byte[] vdat, Color[] pal, out VertexBuffer vertexBuffer, out IndexBuffer indexBuffer,
            HitTest.HitTestBound hb = null, float offsetX = 0, float offsetY = 0, float offsetZ = 0, float zoom = 1, List<VertexPositionNormalTexture> ovBuf = null, List<ushort> oiBuf = null)
        {
            // With ovBuf given, vertices are appended after whatever the list already holds, so
            // several models can share one list.
            List<VertexPositionNormalTexture> vpnt = (ovBuf == null) ? new List<VertexPositionNormalTexture>() : ovBuf;
            List<ushort> sorting = (oiBuf == null) ? new List<ushort>() : oiBuf;

            // Vertex count before this call; together with numUpdateSV it marks the range added
            // here, which is what the hit-test bound is built from.
            int numbeforeSV = vpnt.Count;
            // Running vertex count, replaced by each addSurface2 return value.
            int numUpdateSV = numbeforeSV;
            Vector3 vtemp;

            // Corner grid is (X+1)*(Y+1)*(Z+1) points with a stride of 3 per point; e.g. width
            // (2,2,2) gives 27 points and nai = 81.
            int nai = (width.X + 1) * (width.Y + 1) * (width.Z + 1) * 3;
            // Scratch array of six blocks of nai entries, allocated fresh for each call and passed
            // to every addSurface2 call.
            int[] naibu = new int[nai*6];
            int x1;
            // Turns each of the 24 (x,y,z) triplets in verticesOpt into a flat offset in the
            // corner grid. It is refilled on every call because the offsets depend on width.
            for (int x=0;x< 24; x++)
            {
                // Row-major corner index: (z*(Y+1)+y)*(X+1)+x; e.g. with width (2,2,2) the triplet
                // (1,0,1) gives (1*3+0)*3+1 = 10.
                optPointOffset[x] = (verticesOpt[x * 3 + 2] * (width.Y + 1) + verticesOpt[x * 3 + 1]) * (width.X + 1) + verticesOpt[x * 3 + 0];
                // Scaled by 3 to match the stride used by x1, so the example above becomes 30.
                optPointOffset[x] *= 3;
            }
            for (int z = 0; z < width.Z; z++)
            {
                vtemp.Z = z + offsetZ;
                for (int y = 0; y < width.Y; y++)
                {
                    vtemp.Y = y + offsetY;

                    // Start of the (y,z) row in vdat, using the cell stride width.X and
                    // width.X*width.Y.
                    int pAll = (z * width.Y + y) * width.X;
                    // Corner-grid offset (times 3) of cell (0,y,z); rows in the corner grid are
                    // width.X+1 wide, so this is recomputed per row rather than carried over.
                    x1 = (z * (width.Y + 1) + y) * (width.X + 1) * 3;
                    for (int x = 0; x < width.X; x++)
                    {
                        vtemp.X = x + offsetX;

                        // A cell counts as solid when its byte is nonzero, whatever its palette
                        // alpha; only the neighbour tests below consult pal.
                        if (vdat[pAll + x] != 0)
                        {   //ブロックが置いてある
                            int colIndex = vdat[pAll + x];
                            if (colIndex != 0)
                            {
                                // Colour statistics read defaultPalette, not the pal argument used
                                // for the transparency tests.
                                float c0 = defaultPalette[colIndex].R;
                                float c1 = defaultPalette[colIndex].G;
                                float c2 = defaultPalette[colIndex].B;
                                // These totals are only added to here and never zeroed in this
                                // method, so they build up across calls until reset elsewhere.
                                shapeStatusTemp.numberBox++;
                                shapeStatusTemp.rgbSolid.X += c0;
                                shapeStatusTemp.rgbSolid.Y += c1;
                                shapeStatusTemp.rgbSolid.Z += c2;
                                //隣のブロックの状態を調べて、面を生成
                                if (x > 0)
                                {   //壁を生成するときに、生成する壁の向こうにブロックがあることを確認
                                    // An empty neighbour holds index 0, so a face appears against
                                    // empty space only if pal[0].A is 0. A nonzero neighbour whose
                                    // palette entry has alpha 0 also exposes the face.
                                    if (pal[vdat[pAll + x - 1]].A == 0)
                                    {   //ブロックがなかった場合は（ブロックはパレット番号0で透明か、描画範囲外）
                                        // Each addSurface2 call returns the new vertex count,
                                        // which must be threaded into the next call.
                                        numUpdateSV = addSurface2(numUpdateSV, vpnt, sorting, EnumSurface.Left, vtemp, colIndex, zoom, naibu, nai, x1);
                                        shapeStatusTemp.numberSurface++;
                                        shapeStatusTemp.rgbSurface.X += c0;
                                        shapeStatusTemp.rgbSurface.Y += c1;
                                        shapeStatusTemp.rgbSurface.Z += c2;
                                    }
                                }
                                else
                                {
                                    // On the grid boundary the face is always added, since there
                                    // is no neighbour to hide it.
                                    numUpdateSV = addSurface2(numUpdateSV, vpnt, sorting, EnumSurface.Left, vtemp, colIndex, zoom, naibu, nai, x1);
                                    shapeStatusTemp.numberSurface++;
                                    shapeStatusTemp.rgbSurface.X += c0;
                                    shapeStatusTemp.rgbSurface.Y += c1;
                                    shapeStatusTemp.rgbSurface.Z += c2;
                                }
                                // The same pattern repeats for the +x neighbour (Right), using
                                // index x+1.
                                if (x < (width.X - 1))
                                {
                                    if (pal[vdat[pAll + x + 1]].A == 0)
                                    {
                                        numUpdateSV = addSurface2(numUpdateSV, vpnt, sorting, EnumSurface.Right, vtemp, colIndex, zoom, naibu, nai, x1);
                                        shapeStatusTemp.numberSurface++;
                                        shapeStatusTemp.rgbSurface.X += c0;
                                        shapeStatusTemp.rgbSurface.Y += c1;
                                        shapeStatusTemp.rgbSurface.Z += c2;
                                    }
                                }
                                else
                                {
                                    numUpdateSV = addSurface2(numUpdateSV, vpnt, sorting, EnumSurface.Right, vtemp, colIndex, zoom, naibu, nai, x1);
                                    shapeStatusTemp.numberSurface++;
                                    shapeStatusTemp.rgbSurface.X += c0;
                                    shapeStatusTemp.rgbSurface.Y += c1;
                                    shapeStatusTemp.rgbSurface.Z += c2;
                                }
                                // y neighbours are one row apart (±width.X): y-1 gives Front, y+1
                                // gives Back.
                                if (y > 0)
                                {
                                    if (pal[vdat[pAll + x - width.X]].A == 0)
                                    {
                                        numUpdateSV = addSurface2(numUpdateSV, vpnt, sorting, EnumSurface.Front, vtemp, colIndex, zoom, naibu, nai, x1);
                                        shapeStatusTemp.numberSurface++;
                                        shapeStatusTemp.rgbSurface.X += c0;
                                        shapeStatusTemp.rgbSurface.Y += c1;
                                        shapeStatusTemp.rgbSurface.Z += c2;
                                    }
                                }
                                else
                                {
                                    numUpdateSV = addSurface2(numUpdateSV, vpnt, sorting, EnumSurface.Front, vtemp, colIndex, zoom, naibu, nai, x1);
                                    shapeStatusTemp.numberSurface++;
                                    shapeStatusTemp.rgbSurface.X += c0;
                                    shapeStatusTemp.rgbSurface.Y += c1;
                                    shapeStatusTemp.rgbSurface.Z += c2;
                                }
                                if (y < (width.Y - 1))
                                {
                                    if (pal[vdat[pAll + x + width.X]].A == 0)
                                    {
                                        numUpdateSV = addSurface2(numUpdateSV, vpnt, sorting, EnumSurface.Back, vtemp, colIndex, zoom, naibu, nai, x1);
                                        shapeStatusTemp.numberSurface++;
                                        shapeStatusTemp.rgbSurface.X += c0;
                                        shapeStatusTemp.rgbSurface.Y += c1;
                                        shapeStatusTemp.rgbSurface.Z += c2;
                                    }
                                }
                                else
                                {
                                    numUpdateSV = addSurface2(numUpdateSV, vpnt, sorting, EnumSurface.Back, vtemp, colIndex, zoom, naibu, nai, x1);
                                    shapeStatusTemp.numberSurface++;
                                    shapeStatusTemp.rgbSurface.X += c0;
                                    shapeStatusTemp.rgbSurface.Y += c1;
                                    shapeStatusTemp.rgbSurface.Z += c2;
                                }
                                // z neighbours are one slice apart (±width.X*width.Y): z-1 gives
                                // Bottom, z+1 gives Top.
                                if (z > 0)
                                {
                                    if (pal[vdat[pAll + x - width.X * width.Y]].A == 0)
                                    {
                                        numUpdateSV = addSurface2(numUpdateSV, vpnt, sorting, EnumSurface.Bottom, vtemp, colIndex, zoom, naibu, nai, x1);
                                        shapeStatusTemp.numberSurface++;
                                        shapeStatusTemp.rgbSurface.X += c0;
                                        shapeStatusTemp.rgbSurface.Y += c1;
                                        shapeStatusTemp.rgbSurface.Z += c2;
                                    }
                                }
                                else
                                {
                                    numUpdateSV = addSurface2(numUpdateSV, vpnt, sorting, EnumSurface.Bottom, vtemp, colIndex, zoom, naibu, nai, x1);
                                    shapeStatusTemp.numberSurface++;
                                    shapeStatusTemp.rgbSurface.X += c0;
                                    shapeStatusTemp.rgbSurface.Y += c1;
                                    shapeStatusTemp.rgbSurface.Z += c2;
                                }
                                if (z < (width.Z - 1))
                                {
                                    if (pal[vdat[pAll + x + width.X * width.Y]].A == 0)
                                    {
                                        numUpdateSV = addSurface2(numUpdateSV, vpnt, sorting, EnumSurface.Top, vtemp, colIndex, zoom, naibu, nai, x1);
                                        shapeStatusTemp.numberSurface++;
                                        shapeStatusTemp.rgbSurface.X += c0;
                                        shapeStatusTemp.rgbSurface.Y += c1;
                                        shapeStatusTemp.rgbSurface.Z += c2;
                                    }
                                }
                                else
                                {
                                    numUpdateSV = addSurface2(numUpdateSV, vpnt, sorting, EnumSurface.Top, vtemp, colIndex, zoom, naibu, nai, x1);
                                    shapeStatusTemp.numberSurface++;
                                    shapeStatusTemp.rgbSurface.X += c0;
                                    shapeStatusTemp.rgbSurface.Y += c1;
                                    shapeStatusTemp.rgbSurface.Z += c2;
                                }
                            }
                        }
                        // Advanced for every cell, solid or not, so x1 stays aligned with the
                        // corner of (x,y,z).
                        x1 += 3;
                    }
                }
            }
            // Complement totals: count*255 minus the summed channel; e.g. one box with R = 200
            // gives cmySolid.X = 255 - 200 = 55.
            float fNum = shapeStatusTemp.numberBox * 255f;
            shapeStatusTemp.cmySolid.X = fNum - shapeStatusTemp.rgbSolid.X;
            shapeStatusTemp.cmySolid.Y = fNum - shapeStatusTemp.rgbSolid.Y;
            shapeStatusTemp.cmySolid.Z = fNum - shapeStatusTemp.rgbSolid.Z;
            // The same complement for exposed faces, using the face count in place of the box
            // count.
            fNum = shapeStatusTemp.numberSurface * 255f;
            shapeStatusTemp.cmySurface.X = fNum - shapeStatusTemp.rgbSurface.X;
            shapeStatusTemp.cmySurface.Y = fNum - shapeStatusTemp.rgbSurface.Y;
            shapeStatusTemp.cmySurface.Z = fNum - shapeStatusTemp.rgbSurface.Z;
            naibu = null;
            // Append mode: the mesh stays in the caller's lists and no GPU buffers are created, so
            // both out parameters are null.
            if (ovBuf != null)
            {   //バッファ転写かどうか
                vertexBuffer = null;
                indexBuffer = null;

                // The bound covers only the vertices added by this call, starting at numbeforeSV.
                if(hb!=null) hb.CreateBoundFromVertexPositionNormalTexture(vpnt, numbeforeSV, numUpdateSV - numbeforeSV);
                return true;
            }
            // Uploads every vertex in the list, including any that were already in it.
            vertexBuffer = new VertexBuffer(g, typeof(VertexPositionNormalTexture), vpnt.Count, BufferUsage.None);
            vertexBuffer.SetData(vpnt.ToArray());
            // The index list holds ushort values, matching the 16-bit element size, so vertex
            // numbers used as indices must fit in 0..65535.
            indexBuffer = new IndexBuffer(g, IndexElementSize.SixteenBits, sorting.Count, BufferUsage.None);
            indexBuffer.SetData(sorting.ToArray());

            // The result is always true on both paths; the bound is built the same way as in
            // append mode.
            if (hb != null) hb.CreateBoundFromVertexPositionNormalTexture(vpnt, numbeforeSV, numUpdateSV - numbeforeSV);
            return true;
        }
    }

}
