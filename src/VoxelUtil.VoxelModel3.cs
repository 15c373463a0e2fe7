/*
 * Builds a textured triangle mesh from a dense voxel grid, emitting one quad per exposed face of
 * each nonzero voxel and tallying color statistics into shapeStatusTemp. CreateVoxelModel3 walks
 * the grid in z, y, x order. For each visible face it reads the occupancy of the cells around that
 * face with chkBlk, classifies them with getDKRot (which rotates the ring and calls getDKRotSub)
 * and packs them with getFc, then passes the results to addSurface4. chkBlk reads the static
 * cm3Offs fields, so they must be set from the offsets before the walk. The geometry either stays
 * in caller-supplied lists or is uploaded into new vertex and index buffers, and an optional
 * hit-test bound is built from the vertices this call added.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VelroRa.HitTest;
using System.Collections.Generic;
namespace VelroRa
{
partial class VoxelUtil
{

/// <summary>
/// Creates the voxel model 3.
/// </summary>
/// <returns><c>true</c>, if voxel model 3 was created, <c>false</c> otherwise.</returns>
/// <param name="g">The graphic device.</param>
/// <param name="width">Width.</param>
/// <param name="vdat">Dat.</param>
/// <param name="pal">Pal.</param>
/// <param name="hb">Hit test.</param>
/// <param name="offsetX">Offset x.</param>
/// <param name="offsetY">Offset y.</param>
/// <param name="offsetZ">Offset z.</param>
/// <param name="zoom">Zoom.</param>
public static bool CreateVoxelModel3(GraphicsDevice g,VectorInt3 width,byte[] vdat,Color[] pal,out VertexBuffer vertexBuffer,out IndexBuffer indexBuffer,HitTestBound hb=null
	,float offsetX=0,float offsetY=0,float offsetZ=0,float zoom=1,List<VertexPositionNormalTexture> ovBuf=null,List<ushort> oiBuf=null)
{
	// When ovBuf is given, vertices are appended to the caller's list and no GPU buffers are made;
	// oiBuf does the same for indices, so several models can be collected into one pair of lists.
	List<VertexPositionNormalTexture> vertices;
	if(ovBuf==null)
		vertices=new List<VertexPositionNormalTexture>();
	else
		vertices=ovBuf;
	List<ushort> indices;
	if(oiBuf==null)
		indices=new List<ushort>();
	else
		indices=oiBuf;
	// Number of vertices already in the list before this call. vertexCount advances from it with
	// each addSurface4, and their difference is the range handed to the hit-test bound. Both are
	// ushort, matching the 16-bit index buffer made at the end.
	ushort vertexOffset=(ushort)vertices.Count;
	ushort vertexCount=vertexOffset;
	// chkBlk reads these static fields to find the cell at world origin, so they must be set
	// before any neighbor test. The cast truncates, so an offset of 1.7 becomes 1.
	cm3OffsX=(int)offsetX;
	cm3OffsY=(int)offsetY;
	cm3OffsZ=(int)offsetZ;
	Vector3 vp;
	int optOfst=0;
	
	int normOffsX=0;
	// Entry count of a corner lattice one larger than the grid on each axis, three entries per
	// lattice point; for a 2x2x2 grid that is 3*3*3*3 = 81. optIndex holds six times that and
	// lives only for this call.
	int optIndexTotal=(width.X+1)*(width.Y+1)*(width.Z+1)*3;
	int[] optIndex=new int[optIndexTotal*6];
	// Turns each of the 24 triples in verticesOpt, read as x, y, z steps, into an offset in that
	// lattice. With width 2,2,2 the triple (1,0,1) gives ((1*3+0)*3+1)*3 = 30.
	for(int i = 0;i<24;i++){
		optPointOffset[i]=((verticesOpt[i*3+2]*(width.Y+1)+verticesOpt[i*3+1])*(width.X+1)+verticesOpt[i*3])*3;
	}
	for(int z=0;z<width.Z;z++){
		vp.Z =z+offsetZ;
		for(int y=0;y<width.Y;y++){
			vp.Y =y+offsetY;
			// Voxel data is laid out x fastest, then y, then z: cell (x,y,z) sits at
			// (z*width.Y+y)*width.X+x.
			int cubeOffsZY=(z*width.Y+y)*width.X;
			// Lattice offset of the current voxel's low corner; it is advanced by 3 per x at the
			// end of the x loop.
			optOfst=(z*(width.Y+1)+y)*(width.X+1)*3;
			for(int x=0;x<width.X;x++){
				vp.X =x+offsetX;
				byte pnt;
				pnt=vdat[cubeOffsZY+x];
				// A byte of 0 marks an empty cell; any other byte is a palette index.
				if(pnt!=0){
					
					int clr=vdat[cubeOffsZY+x];
					if(clr!=0)
					{
						// The color sums come from defaultPalette, while face visibility below
						// tests the alpha of pal.
						float rC=defaultPalette[clr].R;
						float gC=defaultPalette[clr].G;
						float bC=defaultPalette[clr].B;
						
						// Every solid voxel adds one to the box count and its color to rgbSolid;
						// each emitted face below adds to numberSurface and rgbSurface in the same
						// way.
						shapeStatusTemp.numberBox++;
						shapeStatusTemp.rgbSolid.X+=rC;
						shapeStatusTemp.rgbSolid.Y+=gC;
						shapeStatusTemp.rgbSolid.Z+=bC;
							
						// Inside the grid a face is drawn only when the neighbor's entry in pal
						// has alpha 0; on the grid edge the face is always drawn. The same
						// two-branch pattern repeats for the other five faces.
						if (x > 0  ) {//Left
							int normOffsL=0;int rotL=0;int fcL=0;
							if(pal[vdat[cubeOffsZY+x-1]].A==0)
							{
								// The ba ring holds the eight cells around the neighbor in the
								// layer beyond the face, walked in order so that odd numbers are
								// edge neighbors and even numbers are corners. The bb ring below
								// holds the same eight positions in the voxel's own layer.
								bool ba1=chkBlk(vdat,width,x-1,y,z-1);
								bool ba2=chkBlk(vdat,width,x-1,y-1,z-1);
								bool ba3=chkBlk(vdat,width,x-1,y-1,z);
								bool ba4=chkBlk(vdat,width,x-1,y-1,z+1);
								bool ba5=chkBlk(vdat,width,x-1,y,z+1);
								bool ba6=chkBlk(vdat,width,x-1,y+1,z+1);
								bool ba7=chkBlk(vdat,width,x-1,y+1,z);
								bool ba8=chkBlk(vdat,width,x-1,y+1,z-1);

								bool bb1=chkBlk(vdat,width,x,y,z-1);
								bool bb2=chkBlk(vdat,width,x,y-1,z-1);
								bool bb3=chkBlk(vdat,width,x,y-1,z);
								bool bb4=chkBlk(vdat,width,x,y-1,z+1);
								bool bb5=chkBlk(vdat,width,x,y,z+1);
								bool bb6=chkBlk(vdat,width,x,y+1,z+1);
								bool bb7=chkBlk(vdat,width,x,y+1,z);
								bool bb8=chkBlk(vdat,width,x,y+1,z-1);
								
								// Only the four edge cells of the own-layer ring feed the pattern
								// match, while getFc takes all sixteen cells.
								getDKRot(out normOffsL,out rotL,ba1,ba2,ba3, ba4, ba5, ba6, ba7, ba8, bb1,bb3,bb5,bb7);
								getFc(out fcL,ba1,ba2,ba3,ba4,ba5,ba6,ba7,ba8,bb1,bb2,bb3,bb4,bb5,bb6,bb7,bb8);
								// The running vertex count goes in and the updated one comes back,
								// so every call must store its result here.
								vertexCount=
									addSurface4(vertexCount,vertices,indices,EnumSurface.Left,vp,
									            clr,normOffsL,fcL,rotL,zoom
									            ,optIndex,optIndexTotal,optOfst);
								shapeStatusTemp.numberSurface++;
								shapeStatusTemp.rgbSurface.X+=rC;
								shapeStatusTemp.rgbSurface.Y+=gC;
								shapeStatusTemp.rgbSurface.Z+=bC;
							}
						} else {
							
							// On the grid edge the outer layer lies outside the grid, so all eight
							// ba values are passed as false and getDKRot is skipped, leaving
							// pattern and rotation at 0.
							int fcL=0;
							bool bb2=chkBlk(vdat,width,x,y,z-1);
							
							bool ba8=chkBlk(vdat,width,x,y-1,z-1);
							bool bb4=chkBlk(vdat,width,x,y-1,z);
							bool ba6=chkBlk(vdat,width,x,y-1,z+1);
							bool bb5=chkBlk(vdat,width,x,y,z+1);
							
							bool bb7=chkBlk(vdat,width,x,y+1,z+1);
							bool bb3=chkBlk(vdat,width,x,y+1,z);
							bool ba5=chkBlk(vdat,width,x,y+1,z-1);
							// Arguments are positional: these local names differ from the slots
							// they fill, but the cells follow the same ring order as the interior
							// Left case, starting at (y, z-1).
							getFc(out fcL,false,false,false,false,false,false,false,false,bb2,ba8,bb4,ba6,bb5,bb7,bb3,ba5);
							
							// normOffsX is never changed from 0, so grid-edge faces always get
							// pattern 0 and rotation 0.
							vertexCount=
								addSurface4(vertexCount,vertices,indices,EnumSurface.Left,vp,
								            clr,normOffsX,fcL,0,zoom
								            ,optIndex,optIndexTotal,optOfst);
							shapeStatusTemp.numberSurface++;
							shapeStatusTemp.rgbSurface.X+=rC;
							shapeStatusTemp.rgbSurface.Y+=gC;
							shapeStatusTemp.rgbSurface.Z+=bC;
						}
						if (x < width.X - 1) {//Right
							int normOffsR=0;int rotR=0;int fcR=0;
							// The Right neighbor is the next index. Its ring runs the other way
							// around the x axis, with y+1 before y-1, compared with Left.
							if(pal[vdat[cubeOffsZY+x+1]].A==0)
							{
								bool ba1=chkBlk(vdat,width,x+1,y,z-1);
								bool ba2=chkBlk(vdat,width,x+1,y+1,z-1);
								bool ba3=chkBlk(vdat,width,x+1,y+1,z);
								bool ba4=chkBlk(vdat,width,x+1,y+1,z+1);
								bool ba5=chkBlk(vdat,width,x+1,y,z+1);
								bool ba6=chkBlk(vdat,width,x+1,y-1,z+1);
								bool ba7=chkBlk(vdat,width,x+1,y-1,z);
								bool ba8=chkBlk(vdat,width,x+1,y-1,z-1);
								
								bool bb1=chkBlk(vdat,width,x,y,z-1);
								bool bb2=chkBlk(vdat,width,x,y+1,z-1);
								bool bb3=chkBlk(vdat,width,x,y+1,z);
								bool bb4=chkBlk(vdat,width,x,y+1,z+1);
								bool bb5=chkBlk(vdat,width,x,y,z+1);
								bool bb6=chkBlk(vdat,width,x,y-1,z+1);
								bool bb7=chkBlk(vdat,width,x,y-1,z);
								bool bb8=chkBlk(vdat,width,x,y-1,z-1);
								
								getDKRot(out normOffsR,out rotR,ba1,ba2,ba3, ba4, ba5, ba6, ba7, ba8, bb1,bb3,bb5,bb7);
								getFc(out fcR,ba1,ba2,ba3,ba4,ba5,ba6,ba7,ba8,bb1,bb2,bb3,bb4,bb5,bb6,bb7,bb8);
								vertexCount=
									addSurface4(vertexCount,vertices,indices,EnumSurface.Right,vp,
									            clr,normOffsR,fcR,rotR,zoom
									            ,optIndex,optIndexTotal,optOfst);
								shapeStatusTemp.numberSurface++;
								shapeStatusTemp.rgbSurface.X+=rC;
								shapeStatusTemp.rgbSurface.Y+=gC;
								shapeStatusTemp.rgbSurface.Z+=bC;
							}
						}else{
							int fcR=0;
							bool bb2=chkBlk(vdat,width,x,y,z-1);
							bool bb6=chkBlk(vdat,width,x,y+1,z-1);
							bool bb7=chkBlk(vdat,width,x,y+1,z);
							bool bb8=chkBlk(vdat,width,x,y+1,z+1);
							bool bb5=chkBlk(vdat,width,x,y,z+1);
							bool bb1=chkBlk(vdat,width,x,y-1,z+1);
							bool bb4=chkBlk(vdat,width,x,y-1,z);
							bool bb3=chkBlk(vdat,width,x,y-1,z-1);
							getFc(out fcR,false,false,false,false,false,false,false,false,bb2,bb6,bb7,bb8,bb5,bb1,bb4,bb3);
							vertexCount=
								addSurface4(vertexCount,vertices,indices,EnumSurface.Right,vp,
								            clr,normOffsX,fcR,0,zoom
								            ,optIndex,optIndexTotal,optOfst);
							shapeStatusTemp.numberSurface++;
							shapeStatusTemp.rgbSurface.X+=rC;
							shapeStatusTemp.rgbSurface.Y+=gC;
							shapeStatusTemp.rgbSurface.Z+=bC;
						}
						// Front and Back neighbors lie one row, width.X cells, away in y; both
						// rings circle the y axis.
						if (y > 0) {//Front
							int normOffsU=0;int rotU=0;int fcU=0;
							
							if(pal[vdat[cubeOffsZY+x-width.X]].A==0)
							{
								bool ba1=chkBlk(vdat,width,x,y-1,z-1);
								bool ba2=chkBlk(vdat,width,x+1,y-1,z-1);
								bool ba3=chkBlk(vdat,width,x+1,y-1,z);
								bool ba4=chkBlk(vdat,width,x+1,y-1,z+1);
								bool ba5=chkBlk(vdat,width,x,y-1,z+1);
								bool ba6=chkBlk(vdat,width,x-1,y-1,z+1);
								bool ba7=chkBlk(vdat,width,x-1,y-1,z);
								bool ba8=chkBlk(vdat,width,x-1,y-1,z-1);
								
								bool bb1=chkBlk(vdat,width,x,y,z-1);
								bool bb2=chkBlk(vdat,width,x+1,y,z-1);
								bool bb3=chkBlk(vdat,width,x+1,y,z);
								bool bb4=chkBlk(vdat,width,x+1,y,z+1);
								bool bb5=chkBlk(vdat,width,x,y,z+1);
								bool bb6=chkBlk(vdat,width,x-1,y,z+1);
								bool bb7=chkBlk(vdat,width,x-1,y,z);
								bool bb8=chkBlk(vdat,width,x-1,y,z-1);
								
								getDKRot(out normOffsU,out rotU,ba1,ba2,ba3, ba4, ba5, ba6, ba7, ba8, bb1,bb3,bb5,bb7);
								getFc(out fcU,ba1,ba2,ba3,ba4,ba5,ba6,ba7,ba8,bb1,bb2,bb3,bb4,bb5,bb6,bb7,bb8);
								
								vertexCount=
									addSurface4(vertexCount,vertices,indices,EnumSurface.Front,vp,
									            clr,normOffsU,fcU,rotU,zoom
									            ,optIndex,optIndexTotal,optOfst);
								shapeStatusTemp.numberSurface++;
								shapeStatusTemp.rgbSurface.X+=rC;
								shapeStatusTemp.rgbSurface.Y+=gC;
								shapeStatusTemp.rgbSurface.Z+=bC;
							}
						}else{
							int fcU=0;
							bool bb1=chkBlk(vdat,width,x,y,z-1);
							
							bool bb2=chkBlk(vdat,width,x+1,y,z-1);
							bool bb3=chkBlk(vdat,width,x+1,y,z);
							bool bb4=chkBlk(vdat,width,x+1,y,z+1);
							bool bb5=chkBlk(vdat,width,x,y,z+1);
							bool bb6=chkBlk(vdat,width,x-1,y,z+1);
							bool bb7=chkBlk(vdat,width,x-1,y,z);
							bool bb8=chkBlk(vdat,width,x-1,y,z-1);
							
							getFc(out fcU,false,false,false,false,false,false,false,false,bb1,bb2,bb3,bb4,bb5,bb6,bb7,bb8);
							vertexCount=
								addSurface4(vertexCount,vertices,indices,EnumSurface.Front,vp,
								            clr,normOffsX,fcU,0,zoom
								            ,optIndex,optIndexTotal,optOfst);
							shapeStatusTemp.numberSurface++;
							shapeStatusTemp.rgbSurface.X+=rC;
							shapeStatusTemp.rgbSurface.Y+=gC;
							shapeStatusTemp.rgbSurface.Z+=bC;
						}
						if (y < width.Y - 1) {//Back
							int normOffsD=0;int rotD=0;int fcD=0;
							if(pal[vdat[cubeOffsZY+x+width.X]].A==0)
							{
								bool ba1=chkBlk(vdat,width,x,y+1,z-1);
					
								
								bool ba2=chkBlk(vdat,width,x-1,y+1,z-1);
								bool ba3=chkBlk(vdat,width,x-1,y+1,z);
								bool ba4=chkBlk(vdat,width,x-1,y+1,z+1);
								bool ba5=chkBlk(vdat,width,x,y+1,z+1);
								bool ba6=chkBlk(vdat,width,x+1,y+1,z+1);
								bool ba7=chkBlk(vdat,width,x+1,y+1,z);
								bool ba8=chkBlk(vdat,width,x+1,y+1,z-1);
								
								bool bb1=chkBlk(vdat,width,x,y,z-1);
								bool bb2=chkBlk(vdat,width,x-1,y,z-1);
								bool bb3=chkBlk(vdat,width,x-1,y,z);
								bool bb4=chkBlk(vdat,width,x-1,y,z+1);
								bool bb5=chkBlk(vdat,width,x,y,z+1);
								bool bb6=chkBlk(vdat,width,x+1,y,z+1);
								bool bb7=chkBlk(vdat,width,x+1,y,z);
								bool bb8=chkBlk(vdat,width,x+1,y,z-1);
								
								getDKRot(out normOffsD,out rotD,ba1,ba2,ba3, ba4, ba5, ba6, ba7, ba8, bb1,bb3,bb5,bb7);
								getFc(out fcD,ba1,ba2,ba3,ba4,ba5,ba6,ba7,ba8,bb1,bb2,bb3,bb4,bb5,bb6,bb7,bb8);
								vertexCount=
									addSurface4(vertexCount,vertices,indices,EnumSurface.Back,vp,
									            clr,normOffsD,fcD,rotD,zoom
									            ,optIndex,optIndexTotal,optOfst);
								shapeStatusTemp.numberSurface++;
								shapeStatusTemp.rgbSurface.X+=rC;
								shapeStatusTemp.rgbSurface.Y+=gC;
								shapeStatusTemp.rgbSurface.Z+=bC;
							}
						}else{
							int fcD=0;
							bool bb1=chkBlk(vdat,width,x,y,z-1);
							bool bb2=chkBlk(vdat,width,x-1,y,z-1);
							bool bb3=chkBlk(vdat,width,x-1,y,z);
							bool bb4=chkBlk(vdat,width,x-1,y,z+1);
							bool bb5=chkBlk(vdat,width,x,y,z+1);
							bool bb6=chkBlk(vdat,width,x+1,y,z+1);
							bool bb7=chkBlk(vdat,width,x+1,y,z);
							bool bb8=chkBlk(vdat,width,x+1,y,z-1);
							getFc(out fcD,false,false,false,false,false,false,false,false,bb1,bb2,bb3,bb4,bb5,bb6,bb7,bb8);
							vertexCount=
								addSurface4(vertexCount,vertices,indices,EnumSurface.Back,vp,
								            clr,normOffsX,fcD,0,zoom
								            ,optIndex,optIndexTotal,optOfst);
							shapeStatusTemp.numberSurface++;
							shapeStatusTemp.rgbSurface.X+=rC;
							shapeStatusTemp.rgbSurface.Y+=gC;
							shapeStatusTemp.rgbSurface.Z+=bC;
						}
						// Bottom and Top neighbors lie one slice, width.X*width.Y cells, away in
						// z.
						if ( z > 0 ) {//Bottom
							int normOffsF=0;int rotF=0;int fcF=0;
							if(pal[vdat[cubeOffsZY+x-width.X*width.Y]].A==0)
							{
								bool ba1=chkBlk(vdat,width,x,y-1,z-1);
								bool ba2=chkBlk(vdat,width,x-1,y-1,z-1);
								bool ba3=chkBlk(vdat,width,x-1,y,z-1);
								bool ba4=chkBlk(vdat,width,x-1,y+1,z-1);
								bool ba5=chkBlk(vdat,width,x,y+1,z-1);
								bool ba6=chkBlk(vdat,width,x+1,y+1,z-1);
								bool ba7=chkBlk(vdat,width,x+1,y,z-1);
								bool ba8=chkBlk(vdat,width,x+1,y-1,z-1);
								
								bool bb1=chkBlk(vdat,width,x,y-1,z);
								bool bb2=chkBlk(vdat,width,x-1,y-1,z);
								bool bb3=chkBlk(vdat,width,x-1,y,z);
								bool bb4=chkBlk(vdat,width,x-1,y+1,z);
								bool bb5=chkBlk(vdat,width,x,y+1,z);
								bool bb6=chkBlk(vdat,width,x+1,y+1,z);
								bool bb7=chkBlk(vdat,width,x+1,y,z);
								bool bb8=chkBlk(vdat,width,x+1,y-1,z);
								
								getDKRot(out normOffsF,out rotF,ba1,ba2,ba3, ba4, ba5, ba6, ba7, ba8, bb1,bb3,bb5,bb7);
								getFc(out fcF,ba1,ba2,ba3,ba4,ba5,ba6,ba7,ba8,bb1,bb2,bb3,bb4,bb5,bb6,bb7,bb8);
								vertexCount=
									addSurface4(vertexCount,vertices,indices,EnumSurface.Bottom,vp,
									            clr,normOffsF,fcF,rotF,zoom
									            ,optIndex,optIndexTotal,optOfst);
								shapeStatusTemp.numberSurface++;
								shapeStatusTemp.rgbSurface.X+=rC;
								shapeStatusTemp.rgbSurface.Y+=gC;
								shapeStatusTemp.rgbSurface.Z+=bC;
							}
						}else{
							int fcF=0;
							bool bb1=chkBlk(vdat,width,x,y-1,z);
							bool bb2=chkBlk(vdat,width,x-1,y-1,z);
							bool bb3=chkBlk(vdat,width,x-1,y,z);
							bool bb4=chkBlk(vdat,width,x-1,y+1,z);
							bool bb5=chkBlk(vdat,width,x,y+1,z);
							bool bb6=chkBlk(vdat,width,x+1,y+1,z);
							bool bb7=chkBlk(vdat,width,x+1,y,z);
							bool bb8=chkBlk(vdat,width,x+1,y-1,z);
							getFc(out fcF,false,false,false,false,false,false,false,false,bb1,bb2,bb3,bb4,bb5,bb6,bb7,bb8);
							vertexCount=
								addSurface4(vertexCount,vertices,indices,EnumSurface.Bottom,vp,
								            clr,normOffsX,fcF,0,zoom
								            ,optIndex,optIndexTotal,optOfst);
							shapeStatusTemp.numberSurface++;
							shapeStatusTemp.rgbSurface.X+=rC;
							shapeStatusTemp.rgbSurface.Y+=gC;
							shapeStatusTemp.rgbSurface.Z+=bC;
						}
						
						if (z < width.Z - 1) {//Top
							int normOffsB=0;int rotB=0;int fcB=0;
							if(pal[vdat[cubeOffsZY+x+width.X*width.Y]].A==0)
							{
								bool ba1=chkBlk(vdat,width,x,y-1,z+1);
								bool ba2=chkBlk(vdat,width,x+1,y-1,z+1);
								bool ba3=chkBlk(vdat,width,x+1,y,z+1);
								bool ba4=chkBlk(vdat,width,x+1,y+1,z+1);
								bool ba5=chkBlk(vdat,width,x,y+1,z+1);
								bool ba6=chkBlk(vdat,width,x-1,y+1,z+1);
								bool ba7=chkBlk(vdat,width,x-1,y,z+1);
								bool ba8=chkBlk(vdat,width,x-1,y-1,z+1);
								
								bool bb1=chkBlk(vdat,width,x,y-1,z);
								bool bb2=chkBlk(vdat,width,x+1,y-1,z);
								bool bb3=chkBlk(vdat,width,x+1,y,z);
								bool bb4=chkBlk(vdat,width,x+1,y+1,z);
								bool bb5=chkBlk(vdat,width,x,y+1,z);
								bool bb6=chkBlk(vdat,width,x-1,y+1,z);
								bool bb7=chkBlk(vdat,width,x-1,y,z);
								bool bb8=chkBlk(vdat,width,x-1,y-1,z);
								
								getDKRot(out normOffsB,out rotB,ba1,ba2,ba3, ba4, ba5, ba6, ba7, ba8, bb1,bb3,bb5,bb7);
								getFc(out fcB,ba1,ba2,ba3,ba4,ba5,ba6,ba7,ba8,bb1,bb2,bb3,bb4,bb5,bb6,bb7,bb8);
								vertexCount=
									addSurface4(vertexCount,vertices,indices,EnumSurface.Top,vp,
									            clr,normOffsB,fcB,rotB,zoom
									            ,optIndex,optIndexTotal,optOfst);
								shapeStatusTemp.numberSurface++;
								shapeStatusTemp.rgbSurface.X+=rC;
								shapeStatusTemp.rgbSurface.Y+=gC;
								shapeStatusTemp.rgbSurface.Z+=bC;
							}
						}else{
							int fcB=0;
							bool bb1=chkBlk(vdat,width,x,y-1,z);
							bool bb2=chkBlk(vdat,width,x+1,y-1,z);
							bool bb3=chkBlk(vdat,width,x+1,y,z);
							bool bb4=chkBlk(vdat,width,x+1,y+1,z);
							bool bb5=chkBlk(vdat,width,x,y+1,z);
							bool bb6=chkBlk(vdat,width,x-1,y+1,z);
							bool bb7=chkBlk(vdat,width,x-1,y,z);
							bool bb8=chkBlk(vdat,width,x-1,y-1,z);
							getFc(out fcB,false,false,false,false,false,false,false,false,bb1,bb2,bb3,bb4,bb5,bb6,bb7,bb8);
							vertexCount=
								addSurface4(vertexCount,vertices,indices,EnumSurface.Top,vp,
								            clr,normOffsX,fcB,0,zoom
								            ,optIndex,optIndexTotal,optOfst);
							shapeStatusTemp.numberSurface++;
							shapeStatusTemp.rgbSurface.X+=rC;
							shapeStatusTemp.rgbSurface.Y+=gC;
							shapeStatusTemp.rgbSurface.Z+=bC;
						}
					}
				}
				// Advanced for every x, including empty cells, so optOfst stays tied to the
				// lattice position of the cell.
				optOfst+=3;
			}
		}
	}

	// Each channel's inverse total is count*255 minus the summed channel: two boxes with red 255
	// and 0 give 510-255 = 255 in cmySolid.X. With no boxes all three are 0.
	float invCount=shapeStatusTemp.numberBox*255f;
	shapeStatusTemp.cmySolid.X=invCount-shapeStatusTemp.rgbSolid.X;
	shapeStatusTemp.cmySolid.Y=invCount-shapeStatusTemp.rgbSolid.Y;
	shapeStatusTemp.cmySolid.Z=invCount-shapeStatusTemp.rgbSolid.Z;
	invCount=shapeStatusTemp.numberSurface*255f;
	shapeStatusTemp.cmySurface.X=invCount-shapeStatusTemp.rgbSurface.X;
	shapeStatusTemp.cmySurface.Y=invCount-shapeStatusTemp.rgbSurface.Y;
	shapeStatusTemp.cmySurface.Z=invCount-shapeStatusTemp.rgbSurface.Z;
	optIndex=null;
	// With a caller vertex list, the geometry stays in the lists and both out buffers are null;
	// the bound still covers only the vertices this call added. Both return paths report true.
	if(ovBuf!=null)
	{
		vertexBuffer=null;
		indexBuffer=null;
		if(hb!=null)
		{
			hb.CreateBoundFromVertexPositionNormalTexture(vertices,vertexOffset,vertexCount-vertexOffset);
		}
		return true;
	}
	// The vertex list was created by this call in this branch, so vertexOffset is 0 and the whole
	// list is uploaded.
	vertexBuffer = new VertexBuffer(g, typeof(VertexPositionNormalTexture),vertices.Count, BufferUsage.None);
	vertexBuffer.SetData(vertices.ToArray ());
	indexBuffer = new IndexBuffer(g, IndexElementSize.SixteenBits, indices.Count, BufferUsage.None);
	indexBuffer.SetData(indices.ToArray());
	if(hb!=null)
	{
		hb.CreateBoundFromVertexPositionNormalTexture(vertices,vertexOffset,vertexCount-vertexOffset);
	}
	return true;
}
/// <summary>
/// Tells whether a cell counts as occupied for the ring tests: false outside the grid, true for the
/// cell at world origin, otherwise true for any nonzero byte. Palette alpha is not consulted here.
/// </summary>
private static bool chkBlk(byte[] vdat,VectorInt3 width,int x1,int y1,int z1)
{
	if(x1<0||y1<0||z1<0||x1>=width.X||y1>=width.Y||z1>=width.Z)
	{
		return false;
	}
	// Example: with offsets (-2,-3,0) the cell (2,3,0) counts as occupied even when its byte is 0.
	// The range check comes first, so an origin outside the grid has no effect.
	if(cm3OffsX+x1==0&&cm3OffsY+y1==0&&cm3OffsZ+z1==0)
	{
		return true;
	}

	if(vdat[(z1*width.Y+y1)*width.X+x1]!=0)
	{
		return true;
	}
	return false;
}
//ba₁∈A bb₁∈B
static void getDKRot(out int dk,out int rot,bool ba1,bool ba2,bool ba3,bool ba4,bool ba5,bool ba6,bool ba7,bool ba8,bool bb1,bool bb3,bool bb5,bool bb7)
{
	int _dk=0;
	int _rot=0;
	// Tries the ring in up to four quarter turns and returns the first nonzero pattern from
	// getDKRotSub together with the turn count. If no turn matches, both outputs are 0.
	for(int r=0;r<4;r++){
		getDKRotSub(out _dk,ba1,ba2,ba3,ba4,ba5,ba6,ba7,ba8,bb1,bb3,bb5,bb7);
		if(_dk!=0)
		{
			_rot=r;
			break;
		}
		// Each turn moves every value two ring positions forward: ba1 to ba3, ba3 to ba5, ba5 to
		// ba7, ba7 to ba1, with the corners and bb edges moved the same way. Example: with only
		// ba5 set, turns 0 to 2 match nothing and turn 3 brings it to ba3, giving pattern 4 with
		// rot 3.
		bool _ba1=ba1;
		ba1=ba7;
		ba7=ba5;
		ba5=ba3;
		ba3=_ba1;
		bool _ba2=ba2;
		ba2=ba8;
		ba8=ba6;
		ba6=ba4;
		ba4=_ba2;

		bool _bb1=bb1;
		bb1=bb7;
		bb7=bb5;
		bb5=bb3;
		bb3=_bb1;
	}
	dk=_dk;
	rot=_rot;
}
//ba₁∈A bb₁∈B
static void getFc(out int fc,bool ba1,bool ba2,bool ba3,bool ba4,bool ba5,bool ba6,bool ba7,bool ba8,bool bb1,bool bb2,bool bb3,bool bb4,bool bb5,bool bb6,bool bb7,bool bb8)
{
	// Low four bits: a bit is set for each edge position 1, 3, 5, 7 whose cell is empty in both
	// rings.
	fc=0;
	if(!bb1&&!ba1)
	{
		fc=1;
	}
	if(!bb3&&!ba3)
	{
		fc|=2;
	}
	if(!bb5&&!ba5)
	{
		fc|=4;
	}
	if(!bb7&&!ba7)
	{
		fc|=8;
	}
	// Bits 4 to 7 mark each ring corner 2, 4, 6, 8 whose neighboring edge and corner cells match
	// one of the listed arrangements; each corner test has the same shape, shifted two positions
	// around the ring.
	int fc2=0;
	if((bb1&&bb3&&!bb2&&!ba2)||(!bb1&&bb3&&ba1&&!ba3&&!bb2&&!ba2)||(!bb1&&bb2&&!bb3&&!ba3)||((bb1&&!bb2&&!bb3&&!ba1&&!ba2)&&ba3)
	   ||((!bb1&&!bb2&&!bb3)&&((ba1&&!ba3)||(!ba1&&ba3))||(!bb1&&bb2&&!bb3&&!ba3)))
	{
		fc2=1;
	}

	if((bb3&&bb5&&!bb4&&!ba4)||(!bb3&&bb5&&ba3&&!ba5&&!bb4&&!ba4)||(!bb3&&bb4&&!bb5&&!ba5)||((bb3&&!bb4&&!bb5&&!ba3&&!ba4)&&ba5)
	   ||((!bb3&&!bb4&&!bb5)&&((ba3&&!ba5)||(!ba3&&ba5))||(!bb3&&bb4&&!bb5&&!ba5)))
	{
		fc2|=2;
	}
	if((bb5&&bb7&&!bb6&&!ba6)||(!bb5&&bb7&&ba5&&!ba7&&!bb6&&!ba6)||(!bb5&&bb6&&!bb7&&!ba7)||((bb5&&!bb6&&!bb7&&!ba5&&!ba6)&&ba7)
	   ||((!bb5&&!bb6&&!bb7)&&((ba5&&!ba7)||(!ba5&&ba7))||(!bb5&&bb6&&!bb7&&!ba7)))
	{
		fc2|=4;
	}
	if((bb7&&bb1&&!bb8&&!ba8)||(!bb7&&bb1&&ba7&&!ba1&&!bb8&&!ba8)||(!bb7&&bb8&&!bb1&&!ba1)||((bb7&&!bb8&&!bb1&&!ba7&&!ba8)&&ba1)
	   ||((!bb7&&!bb8&&!bb1)&&((ba7&&!ba1)||(!ba7&&ba1))||(!bb7&&bb8&&!bb1&&!ba1)))
	{
		fc2|=8;
	}
	// The remaining fields copy raw occupancy, four bits each: own-layer edges, own-layer corners,
	// outer edges, outer corners.
	int bb1i=0;
	if(bb1)
	{
		bb1i=1;
	}
	if(bb3)
	{
		bb1i|=2;
	}
	if(bb5)
	{
		bb1i|=4;
	}
	if(bb7)
	{
		bb1i|=8;
	}
	int bb2i=0;
	if(bb2)
	{
		bb2i=1;
	}
	if(bb4)
	{
		bb2i|=2;
	}
	if(bb6)
	{
		bb2i|=4;
	}
	if(bb8)
	{
		bb2i|=8;
	}
	int ba1i=0;
	if(ba1)
	{
		ba1i=1;
	}
	if(ba3)
	{
		ba1i|=2;
	}
	if(ba5)
	{
		ba1i|=4;
	}
	if(ba7)
	{
		ba1i|=8;
	}
	int ba2i=0;
	if(ba2)
	{
		ba2i=1;
	}
	if(ba4)
	{
		ba2i|=2;
	}
	if(ba6)
	{
		ba2i|=4;
	}
	if(ba8)
	{
		ba2i|=8;
	}
	// Every part is under 16, so multiplying by 16, 256, 4096, 65536 and 1048576 places them in
	// separate four-bit fields from bit 4 to bit 23. Example: with only bb1 set, fc is 2+4+8 = 14,
	// fc2 is 0 and bb1i is 1, so the result is 14+256 = 270.
	fc|=fc2*16+bb1i*256+bb2i*4096+ba1i*65536+ba2i*1048576;
}
/// <summary>
/// Checks an ordered list of 14 arrangements of the outer ring and returns the number of the first
/// that matches, or 0; earlier tests win, so reordering them changes results.
/// </summary>
static void getDKRotSub(out int dk,bool ba1,bool ba2,bool ba3,bool ba4,bool ba5,bool ba6,bool ba7,bool ba8,bool bb1,bool bb3,bool bb5,bool bb7)
{
	// Patterns 1, 2, 3, 5 and 9 need all four outer edges empty, and each filled outer corner they
	// use counts only when an own-layer edge next to it is filled.
	if((!ba1&&!ba3&&!ba5&&!ba7)&&ba2&&(!ba4&&!ba6&&!ba8)&&(bb1||bb3))
	{
		dk=1;
		return;
	}
	if((!ba1&&!ba3&&!ba5&&!ba7)&&ba2&&ba4&&(!ba6&&!ba8)&&(bb1||bb3)&&(bb3||bb5))
	{
		dk=2;
		return;
	}
	if((!ba1&&!ba3&&!ba5&&!ba7)&&ba2&&!ba4&&ba6&&!ba8&&(bb1||bb3)&&(bb5||bb7))
	{
		dk=3;
		return;
	}
	// Pattern 4: outer edge 3 filled with edges 1, 5, 7 and corners 6, 8 empty; corners 2 and 4
	// and the own layer are not tested.
	if((!ba1&&ba3)&&!ba5&&!ba7&&!ba6&&!ba8)
	{
		dk=4;
		return;
	}
	if((!ba1&&!ba3&&!ba5&&!ba7)&&ba2&&ba4&&ba6&&(!ba8)&&(bb1||bb3)&&(bb3||bb5)&&(bb5||bb7))
	{
		dk=5;
		return;
	}
	if((!ba1&&ba3&&!ba5&&!ba7)&&ba6&&(!ba8)&&(bb5||bb7))
	{
		dk=6;
		return;
	}
	if((!ba1&&ba3&&!ba5&&!ba7&&!ba6)&&ba8&&(bb1||bb7))
	{
		dk=7;
		return;
	}
	if((!ba1&&ba3)&&ba5&&(!ba7)&&(!ba8))
	{
		dk=8;
		return;
	}
	if((!ba1&&!ba3&&!ba5&&!ba7)&&ba2&&ba4&&ba6&&ba8&&(bb1||bb3)&&(bb3||bb5)&&(bb5||bb7)&&(bb7||bb1))
	{
		dk=9;
		return;
	}
	if((!ba1&&ba3&&!ba5&&!ba7)&&ba6&&ba8&&(bb5||bb7)&&(bb7||bb1))
	{
		dk=10;
		return;
	}
	if((!ba1&&ba3&&ba5&&!ba7)&&ba8&&(bb5||bb7)&&(bb7||bb1))
	{
		dk=11;
		return;
	}
	if((!ba1&&ba3&&!ba5)&&ba7)
	{
		dk=12;
		return;
	}
	// Patterns 13 and 14 need three or all four outer edges filled and ignore the corners and the
	// own layer. Every earlier pattern needs edge 1 empty and 13 needs edge 7 empty, so a ring
	// with all edges filled always gives 14 at the first turn.
	if(ba1&&ba3&&ba5&&!ba7)
	{
		dk=13;
		return;
	}
	if(ba1&&ba3&&ba5&&ba7)
	{
		dk=14;
		return;
	}
	dk=0;
}
}
}
