/*
 * Builds a creature as a tree of parts, one per numbered function block, by recursing from a block
 * into every block that names it as parent. All calls in one tree append voxel geometry to the
 * same vertex and index lists, and each call records its own index range on its model and places
 * its ObjFuncBlock. Only the call for block 1 uploads the combined lists to the GPU, marks the
 * tail part and gathers total shape status.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelroRa
{
	public class ObjCreature2 : ObjCreature
	{
		protected override void CreateVoxelModel()
		{
			model = new ModelCreature2();
		}

		public override void Initialize(bool funcBlock, int no, byte[] coldat, byte[] dat, byte[] qblock, byte[][] qbuf, byte[] userPal, ObjFuncBlock[] blk,
			VectorInt3 dataSize, VectorInt3 parentOffset, bool editModeFlag = false, DaeExporter exporter = null)
		{
			InitializeSub(funcBlock, no, coldat, dat, qblock, qbuf, userPal, blk, dataSize, parentOffset, editModeFlag);
		}

		public void InitializeSub(bool funcBlock, int no, byte[] coldat, byte[] dat, byte[] qblock, byte[][] qbuf, byte[] userPal, ObjFuncBlock[] blk,
			VectorInt3 dataSize, VectorInt3 parentOffset, bool editModeFlag = false, List<VertexPositionNormalTexture2> vBuf = null, List<ushort> iBuf = null)
		{
			if (no > MAXFUNCTIONBLOCK) return;
			// Without a supplied array, the object's own objFuncBlock is used; it is built from
			// dataSize the first time.
			if (blk == null)
			{
				if (objFuncBlock == null)
					InitFunctionBlock(dataSize);
				blk = objFuncBlock;
			}
			childList.Clear();
			partsNo = no;

			// Only the outermost call allocates these lists, and recursive calls receive the same
			// lists, so all parts share one buffer.
			if (vBuf == null) vBuf = new List<VertexPositionNormalTexture2>();
			if (iBuf == null) iBuf = new List<ushort>();

			VectorInt3 originalDataSize, offset, offset2;
			var localDat = GetLocalDat(funcBlock, coldat, dat, userPal, blk, no, dataSize, out originalDataSize, out offset, out offset2);
			VertexBuffer vertexBuffer;
			IndexBuffer indexBuffer;
			int baseFaceCount = 0;
			int baseTriangleCount = 0;

			if (model == null)
				CreateVoxelModel();

			// The current index count is where this part starts; e.g. if 300 indices exist and
			// meshing adds 120, the model gets start 300 and count 120.
			baseFaceCount = iBuf.Count;

			VoxelUtil.CreateVoxelModelTest(Game1.instance.GraphicsDevice, originalDataSize, localDat, VoxelUtil.defaultPalette, out vertexBuffer, out indexBuffer,
				HitTestBound, -offset.X, -offset.Y, -offset.Z, 1, vBuf, iBuf);
			shapeStatus.Copy(VoxelUtil.shapeStatusTemp);

			baseTriangleCount = iBuf.Count - baseFaceCount;
			model.Initialize(baseFaceCount, baseTriangleCount, false, null, null);

			// functionblock
			if (blk[no - 1] == null)
			{
				// coldat is flattened with x varying fastest, so the cell at offset2 is (z * sizeY
				// + y) * sizeX + x; values above 127 select a user palette entry, e.g. 130 reads
				// userPal[2].
				int colIndex = coldat[(offset2.Z * dataSize.Y + offset2.Y) * dataSize.X + offset2.X];
				if (colIndex > 127)
					colIndex = userPal[colIndex - 128];
				blk[no - 1] = new ObjFuncBlock(no, colIndex);
				funcObj = blk[no - 1];
			}
			else
			{
				funcObj = blk[no - 1];
				funcObj.blockId = no;
				int colIndex = coldat[(offset2.Z * dataSize.Y + offset2.Y) * dataSize.X + offset2.X];
				if (colIndex > 127)
					colIndex = userPal[colIndex - 128];
				funcObj.ChangeColor(colIndex);
			}
			shapeStatus.Copy(VoxelUtil.shapeStatusTemp);

			// The translation is relative to the parent, because each child is passed this part's
			// offset2 as its parentOffset.
			partsTrans = Matrix.CreateTranslation(offset2.X - parentOffset.X, offset2.Y - parentOffset.Y, offset2.Z - parentOffset.Z);
			funcObj.partsTranslation = partsTrans;
			funcObj.partsPosition = offset2;
			funcObj.HitTestBound.Copy(HitTestBound);


			// Every slot is scanned, and each block naming this one as parent is built as a child
			// sharing blk and the geometry lists.
			for (int i = 0; i < MAXFUNCTIONBLOCK; i++)
			{
				if (blk[i] != null && blk[i].blockId != 0 && blk[i].parentFunctionBlockId == no)
				{
					ObjCreature2 obj = new ObjCreature2();
					obj.SetSurfaceLine(GetSurfaceLine());
					obj.InitializeSub(funcBlock, blk[i].blockId, coldat, dat, qblock, qbuf, userPal, blk, dataSize, offset2, editModeFlag, vBuf, iBuf);
					childList.Add(obj);

				}
			}
			// Only the root runs this step, after every child has appended its geometry; shape
			// status here is measured over the whole dat.
			if (no == 1)
			{
				funcObj.attrib = EnumObjectAttibute.Core;
				SetVertexToModel(baseFaceCount, baseTriangleCount, vBuf, iBuf);

				if (shapeStatusTotal == null)
					shapeStatusTotal = new ShapeStatus();
				VoxelUtil.shapeStatusTemp.Clear();
				VoxelUtil.GetSize(dataSize, dat);
				shapeStatusTotal.Copy(VoxelUtil.shapeStatusTemp);
				CollectShapeStatus(shapeStatusTotal);
			}
		}

		public void SetVertexToModel(int fc, int ic, List<VertexPositionNormalTexture2> vBuf, List<ushort> iBuf)
		{
			GraphicsDevice graphicsDevice = Game1.instance.GraphicsDevice;

			VertexBuffer vertexBuffer = null;
			IndexBuffer indexBuffer = null;
			if (vBuf.Count > 0)
			{
				// Indices are ushort, so more than 65535 vertices cannot all be addressed; an
				// overflow only raises a toast, and the upload still goes ahead.
				if (vBuf.Count > 65535) Utils.Toast("VertexBuffer Overflow", true);
				vertexBuffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionNormalTexture2), vBuf.Count, BufferUsage.None);
				vertexBuffer.SetData(vBuf.ToArray());
				indexBuffer = new IndexBuffer(graphicsDevice, typeof(ushort), iBuf.Count, BufferUsage.None);
				indexBuffer.SetData(iBuf.ToArray());
			}
			else
			{
				vertexBuffer = null;
				indexBuffer = null;
			}

			// 最後尾にあるパーツは末端にしかならない
			bool hasParent = false;
			var list = childList;
			if (list.Count == 0)
				hasParent = true;
			// Follows the last child at each level down to a part with no children, whose model
			// gets -1 ranges and the end flag; hasParent is true only when the root has no
			// children.
			while (list.Count > 0)
			{
				var last = list.Last();
				list = last.childList;
				if (list.Count == 0)
				{
					last.model.Initialize(-1, -1, true, null, null);
				}
			}

			model.Initialize(fc, ic, hasParent, vertexBuffer, indexBuffer);
		}
	}
}
