/*
 * Builds and runs a voxel creature as a tree of parts, one node per function block numbered 1 to
 * 25, where a per-voxel number array says which part each voxel belongs to. InitializeSub starts
 * at block 1. For each part it cuts that part's voxels out into a local colour array, meshes it
 * through VoxelUtil, binds the node to its ObjFuncBlock slot and then recurses into every block
 * whose parent id matches. Outside edit mode all parts append to one shared vertex and index list
 * that the root uploads last; in edit mode each part keeps and uploads its own lists. Each frame
 * Update pushes every node's world matrix down to its children and folds switch states back up.
 */
using System;
using System.Collections.Generic;
using Java.Lang;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Linq;

namespace VelroRa
{
	/// <summary>
	/// The function block array is held by the root; child nodes built by InitializeSub or
	/// CopyFromCreatureSub reach their block only through funcObj.
	/// </summary>
	public class ObjCreature : VoxelObjectBase
	{
		/// <summary>
		/// Block ids run from 1 to this value and are stored at index id - 1 in the function block
		/// arrays.
		/// </summary>
		public const int MAXFUNCTIONBLOCK = 25;
		/// <summary>
		/// Per-part mesh lists used only in edit mode; outside it the part writes into shared lists
		/// passed down from the root.
		/// </summary>
		private List<VertexPositionNormalTexture> myVertex;
		private List<ushort> myIndex;
		/// <summary>
		/// When set, outline line geometry is appended after the surface mesh; children copy this
		/// flag when they are created, so set it before Initialize.
		/// </summary>
		private bool surfaceLine = false;
		/// <summary>
		/// Start and length, in myIndex, of the line indices that follow the surface indices.
		/// </summary>
		private int vertexLineFrom;
		private int vertexLineNum;
		/// <summary>
		/// When set, Draw also draws this part's function block object; InitializeSub gives every
		/// child the same value.
		/// </summary>
		private bool funcBlockDraw;
		public ObjFuncBlock[] objFuncBlock{ get; protected set;}
		public ModelCreature model{ get; protected set;}
		public ObjFuncBlock funcObj{ get; protected set;}
		public int partsNo{ get; protected set;}
		/// <summary>
		/// Direct child parts; the tree shape follows parentFunctionBlockId of the blocks.
		/// </summary>
		public List<ObjCreature> childList { get; protected set; } = new List<ObjCreature>();
		public ShapeStatus shapeStatus { get; protected set; } = new ShapeStatus();
		/// <summary>
		/// Filled only on the root (block 1): the whole model's size plus every part's shapeStatus
		/// gathered by CollectShapeStatus.
		/// </summary>
		public ShapeStatus shapeStatusTotal { get; protected set; } = new ShapeStatus();
		public CreatureBase.STATUS CreatureStat;
		public int coreHeartId{ get; protected set;}
		/// <summary>
		/// Cached rotation * partsTrans * worldTrans, used by world only while no function block
		/// object is bound.
		/// </summary>
		Matrix worldPosRot = Matrix.Identity;
		Matrix modelRotation = Matrix.Identity;
		Matrix worldTrans = Matrix.Identity;
		protected Matrix partsTrans = Matrix.Identity;
		Matrix rootWorld_ = Matrix.Identity;
		
		public bool AimFinished {get; protected set;}
		
		/// <summary>
		/// Applies recursively to existing children, but only meshes built afterwards show the
		/// change.
		/// </summary>
		public void SetSurfaceLine(bool tf){
			surfaceLine = tf;
			if (childList != null) {
				for (int i = 0; i < childList.Count; ++i) {
					childList [i].SetSurfaceLine (tf);
				}
			}		
					
		}
		
		public bool GetSurfaceLine(){
			
			return surfaceLine;
		}
	
		/// <summary>
		/// With a bound function block the transform setters below forward to it, so world is read
		/// back from it; otherwise the locally composed matrix is returned.
		/// </summary>
		public override Matrix world{
			get{
				if (funcObj != null) {
					return funcObj.world;
				} else {
					return worldPosRot;
				}
			}
		}
		public Matrix worldTranslation{
			get{
				return worldTrans;
			}
			set{
				worldTrans = value;
				if (funcObj != null) {
					funcObj.worldTranslation = value;
				} else {
					// With XNA row vectors this rotates the part about its own origin, moves it by
					// its offset from the parent block, then applies the parent's world.
					worldPosRot = modelRotation * partsTrans * worldTrans;
				}
			}
		}
		public Matrix partsTranslation{
			get{
				return partsTrans;
			}
			set{
				partsTrans = value;
				if (funcObj != null) {
					funcObj.partsTranslation = value;
				} else {
					worldPosRot = modelRotation * partsTrans * worldTrans;
				}
			}
		}
		public Matrix rotation{
			get{
				return modelRotation;
			}
			set{
				modelRotation = value;
				if (funcObj != null) {
					funcObj.rotation = value;
				} else {
					worldPosRot = modelRotation * partsTrans * worldTrans;
				}
			}
		}
		/// <summary>
		/// Forwarded to the function block; this class only stores and returns it.
		/// </summary>
		public Matrix rootWorld{
			get{
				return rootWorld_;
			}
			set{
				rootWorld_ = value;
				if (funcObj != null) {
					funcObj.rootWorld = value;
				}
			}
		}
		public ObjCreature(){}
		/// <summary>
		/// Prepares a fresh function block array sized for the given voxel volume before Initialize
		/// is called.
		/// </summary>
		public ObjCreature(VectorInt3 sz){
			InitFunctionBlock (sz);
		}
		public void SetCustomEffect(EffectTechnique effect){
			Effect = effect;
			if (childList.Count > 0) {
				for (int i = 0; i < childList.Count; ++i) {
					childList [i].SetCustomEffect (effect);
				}
			}
		}
		
		public void SetPartsColorBlack(bool tf){
			BlackFlag = tf;
			if (childList.Count > 0) {
				for (int i = 0; i < childList.Count; ++i) {
					childList [i].SetPartsColorBlack (tf);
				}
			}
		}

		public virtual void Initialize( bool funcBlock, int no, byte[] coldat, byte[] dat, byte[] qblock, byte[][] qbuf, byte[] userPal, ObjFuncBlock[] blk,
			VectorInt3 dataSize, VectorInt3 parentOffset, bool editModeFlag = false, DaeExporter exporter = null){
			InitializeSub (funcBlock, no, coldat, dat, qblock, qbuf, userPal, blk, dataSize, parentOffset, editModeFlag, exporter);

		}

		public void InitializeSub( bool funcBlock, int no, byte[] coldat, byte[] dat, byte[] qblock, byte[][] qbuf, byte[] userPal, ObjFuncBlock[] blk,
			VectorInt3 dataSize, VectorInt3 parentOffset, bool editModeFlag, DaeExporter exporter, List<VertexPositionNormalTexture> vBuf = null, List<ushort> iBuf = null){

			// Ids above 25 are ignored; an id of 0 or below would fail on blk[no - 1] below.
			if(no > MAXFUNCTIONBLOCK) return;
			// Without a caller array, the node's own array is used, created first when absent.
			if (blk == null) {
				if (objFuncBlock == null) {
					InitFunctionBlock (dataSize);
				}
				blk = objFuncBlock;
			} 

			funcBlockDraw = funcBlock;
			// Rebuilding replaces the subtree, so previous children are dropped.
			childList.Clear ();
		
			partsNo = no;
			
			// Edit mode gives each part fresh private lists; otherwise the shared lists passed by
			// the parent are reused and only the root starts new ones.
			if (editModeFlag) {
				myVertex = new List<VertexPositionNormalTexture> ();
				myIndex = new List<ushort> ();
			} else {
				if (vBuf == null) {
					vBuf = new List<VertexPositionNormalTexture> ();
				}
				if (iBuf == null) {
					iBuf = new List<ushort> ();
				}
			}

			VectorInt3 testPart;
			VectorInt3 fromPos;
			VectorInt3 toPos;
			// GetLocalDat returns the part's colours cropped to its bounding box. testPart is the
			// box size, fromPos the function block position inside the box and toPos its absolute
			// position, so toPos - fromPos below is the box's minimum corner.
			byte[] partsDat = GetLocalDat (funcBlock, coldat, dat, userPal, blk, no, dataSize,	out testPart, out fromPos, out toPos);


			VertexBuffer pVertexBuffer;
			IndexBuffer pIndexBuffer;


			int vertexFirstPos = 0;
			int poriginIndex = 0;
			int offsetVartexPos = 0;

			if (model == null) {
				CreateVoxelModel ();
			}


			if (editModeFlag) {

				// Negative fromPos offsets shift the mesh so the function block voxel lands at the
				// local origin.
				VoxelUtil.CreateVoxelModel4 (Game1.instance.GraphicsDevice, testPart, partsDat, qblock, qbuf, userPal, 
					new VectorInt3 (toPos.X - fromPos.X, toPos.Y - fromPos.Y, toPos.Z - fromPos.Z), new VectorInt3 (65, 65, 65),
					out pVertexBuffer, out pIndexBuffer, HitTestBound, -fromPos.X, -fromPos.Y, -fromPos.Z, 1f,
					myVertex, myIndex);

				// shapeStatusTemp is a shared static filled by the mesh builder, so it is copied
				// before another VoxelUtil call overwrites it.
				shapeStatus.Copy (VoxelUtil.shapeStatusTemp);

				vertexLineFrom = myIndex.Count;
				vertexLineNum = 0;

				if (surfaceLine) {
					// Remembers how many surface vertices precede the line vertices; BuildVertex
					// uses it to rebase line indices.
					offsetVartexPos = myVertex.Count;
					VoxelUtil.CreateLineModel4 (Game1.instance.GraphicsDevice, testPart, partsDat, qblock, qbuf, userPal, VoxelUtil.defaultPalette,
						new VectorInt3 (toPos.X - fromPos.X, toPos.Y - fromPos.Y, toPos.Z - fromPos.Z), new VectorInt3 (65, 65, 65),
						out pVertexBuffer, out pIndexBuffer, HitTestBound, -fromPos.X, -fromPos.Y, -fromPos.Z, 1f,
						myVertex, myIndex);
					vertexLineNum = myIndex.Count - vertexLineFrom;
				}


			} else {

				// Records where this part's indices begin in the shared list and, after meshing,
				// how many it added. For example, if earlier parts left 1200 indices and this part
				// adds 300, the model gets (1200, 300).
				vertexFirstPos = iBuf.Count;

				VoxelUtil.CreateVoxelModel4 (Game1.instance.GraphicsDevice, testPart, partsDat, qblock, qbuf, userPal, 
					new VectorInt3 (toPos.X - fromPos.X, toPos.Y - fromPos.Y, toPos.Z - fromPos.Z), dataSize,
					out pVertexBuffer, out pIndexBuffer, HitTestBound, -fromPos.X, -fromPos.Y, -fromPos.Z,1f,
					vBuf, iBuf, exporter);

				shapeStatus.Copy (VoxelUtil.shapeStatusTemp);

				poriginIndex = iBuf.Count - vertexFirstPos;

				model.Initialize (vertexFirstPos, poriginIndex, false, null, null);

			}


			// The block colour is read from the colour voxel at the block's absolute position.
			// Values above 127 index the user palette at value - 128, so 130 maps to userPal[2].
			if (blk [no - 1] == null) {
				int colNo = coldat [(toPos.Z * dataSize.Y + toPos.Y) * dataSize.X + toPos.X];
				if (colNo > 127) colNo = userPal [colNo - 128];

				blk [no - 1] = new ObjFuncBlock (no, colNo);

				this.funcObj = blk [no - 1];
			} else {
				this.funcObj = blk [no - 1];
				this.funcObj.blockId = no;
				int colNo = coldat [(toPos.Z * dataSize.Y + toPos.Y) * dataSize.X + toPos.X];
				if (colNo > 127) colNo = userPal [colNo - 128];
				funcObj.ChangeColor (colNo);
			}
			shapeStatus.Copy (VoxelUtil.shapeStatusTemp);

			// The offset is relative to the parent's block position, so the parent's world matrix
			// carries the child; the root gets whatever offset its caller passes.
			partsTrans = Matrix.CreateTranslation (toPos.X - parentOffset.X, toPos.Y - parentOffset.Y, toPos.Z - parentOffset.Z);
			funcObj.partsTranslation = partsTrans;
			funcObj.partsPosition = toPos;
			funcObj.HitTestBound.Copy (HitTestBound);

			// Children are built depth-first in slot order and receive this block's position as
			// their parent offset. In shared-buffer mode they append after this part, so their
			// index ranges follow it.
			for (int i = 0; i < ObjCreature.MAXFUNCTIONBLOCK; ++i) {
				if (blk [i] != null) {
					if (blk [i].blockId > 0 && blk [i].parentFunctionBlockId == no) {
						ObjCreature objC = new ObjCreature ();
						objC.SetSurfaceLine (GetSurfaceLine());
						objC.InitializeSub (funcBlock, blk [i].blockId, coldat, dat, qblock, qbuf, userPal, blk, dataSize,
							toPos, editModeFlag, exporter, vBuf, iBuf);
						childList.Add (objC);
					}
				}
			}

			// Runs after the children are built; it only touches this part's own lists.
			if (editModeFlag) {
				BuildVertex (offsetVartexPos);
			}


			// Only the root finishes the build: it marks its block as Core, uploads the shared
			// buffers holding every part, and recomputes the total shape statistics.
			if (no == 1) {
				this.funcObj.attrib = EnumObjectAttibute.Core;
				if (!editModeFlag) {
					SetVertexToModel (vertexFirstPos, poriginIndex, vBuf, iBuf);
					if (exporter != null) {
						exporter.SetupBuffer (vBuf, iBuf);
					}
				}

				if (shapeStatusTotal == null) {
					shapeStatusTotal = new ShapeStatus ();
				}
				VoxelUtil.shapeStatusTemp.Clear ();
				VoxelUtil.GetSize (dataSize, dat);
				shapeStatusTotal.Copy (VoxelUtil.shapeStatusTemp);
				CollectShapeStatus (shapeStatusTotal);

			}

			


		}
		protected virtual void CreateVoxelModel () {
			model = new ModelCreature();
		}
		/// <summary>
		/// Slot 0 always holds block 1, placed at the centre of the volume; with a 65-cube, 65 / 2
		/// gives position (32, 32, 32).
		/// </summary>
		protected void InitFunctionBlock (VectorInt3 blockSize) {
			this.objFuncBlock = new ObjFuncBlock[ObjCreature.MAXFUNCTIONBLOCK];
			this.objFuncBlock[0] = new ObjFuncBlock(1, 22);
			this.objFuncBlock[0].blockId = 1;
			objFuncBlock[0].partsPosition = new VectorInt3(blockSize.X / 2, blockSize.Y / 2, blockSize.Z / 2);
		}
				
		/// <summary>
		/// Returns a zero-based slot index, not a block id. An empty slot is created on the spot,
		/// and -1 means all 25 slots hold blocks with non-zero ids.
		/// </summary>
		public int GetUnusedFunctionBlock(){
			for (int i = 0; i < MAXFUNCTIONBLOCK; ++i) {
				if (objFuncBlock [i] == null) {
					objFuncBlock [i] = new ObjFuncBlock (0, 22);
					return i;
				} else if (objFuncBlock [i].blockId == 0) {
					return i;
				}	
			}
			return -1;
		}
		/// <summary>
		/// Counts the same slots GetUnusedFunctionBlock would accept, without creating any.
		/// </summary>
		public int GetUnusedFunctionBlockCount(){
			int cnt = 0;
			for (int i = 0; i < MAXFUNCTIONBLOCK; ++i) {
				if (objFuncBlock [i] == null || objFuncBlock [i].blockId == 0) {
					++cnt;
				}	
			}
			return cnt;
		}
		
		/// <summary>
		/// Takes a zero-based index; an out-of-range index returns null, and an empty slot is
		/// filled with a new block with id 0 so the caller can configure it.
		/// </summary>
		public ObjFuncBlock GetFunctionBlock(int t){
			if (t < 0 || t >= MAXFUNCTIONBLOCK) {
				return null;
			}
			if (objFuncBlock [t] == null) {
				objFuncBlock [t] = new ObjFuncBlock (0,22);
			}
			return objFuncBlock [t];
		}
		

		public int CoreHeartId {
			set { this.coreHeartId = value; }
			get { return this.coreHeartId; }
		}

		/// <summary>
		/// Uploads this part's edit-mode lists to its own GPU buffers. The index buffer is 16-bit,
		/// so counts above 65535 only raise a warning toast and the build continues.
		/// </summary>
		private void BuildVertex( int vertexLinePos)
		{
			if (myIndex.Count > 0) {
				if (vertexLinePos > 65535) {
					Utils.Toast ("VertexBuffer Overflow", true);
				}
				VertexBuffer pVertexBuffer_;
				IndexBuffer pIndexBuffer_;
		
				// Line indices were written against the combined vertex list; subtracting the
				// surface vertex count makes them count from the first line vertex, whose position
				// InitializeLine receives. For example, with 100 surface vertices, line index 105
				// becomes 5.
				if (surfaceLine) {
					for (int i = 0; i < vertexLineNum; ++i) {
						myIndex [vertexLineFrom + i] -= (ushort)vertexLinePos;
					}
				}
				
				GraphicsDevice gd = Game1.instance.GraphicsDevice;
	
				pVertexBuffer_ = new VertexBuffer (gd, typeof(VertexPositionNormalTexture), myVertex.Count, BufferUsage.None);
				pVertexBuffer_.SetData<VertexPositionNormalTexture> (myVertex.ToArray ());
				pIndexBuffer_ = new IndexBuffer (gd, IndexElementSize.SixteenBits, myIndex.Count, BufferUsage.None);
				pIndexBuffer_.SetData<ushort> (myIndex.ToArray ());

				model.Initialize (0, vertexLineFrom, true, pVertexBuffer_, pIndexBuffer_);
				model.InitializeLine (vertexLinePos, vertexLineFrom, vertexLineNum);

			}else{
				// An empty part still initializes its model, with no buffers and zero ranges.
				model.Initialize (0, 0, true, null, null);
				model.InitializeLine (0, 0, 0);
			}
		}
		
		/// <summary>
		/// Called on the root after every part has appended to the shared lists; fc and ic are the
		/// root's own first index and index count.
		/// </summary>
		public void SetVertexToModel(int fc, int ic, List<VertexPositionNormalTexture> vBuf, List<ushort> iBuf){

			GraphicsDevice gd = Game1.instance.GraphicsDevice;

			VertexBuffer pVertexBuffer;
			IndexBuffer pIndexBuffer;

			if (vBuf.Count > 0) {
				if (vBuf.Count > 65535) {
					Utils.Toast ("VertexBuffer Overflow", true);
				}
				pVertexBuffer = new VertexBuffer (gd, typeof(VertexPositionNormalTexture), vBuf.Count, BufferUsage.None);
				pVertexBuffer.SetData<VertexPositionNormalTexture> (vBuf.ToArray ());
				pIndexBuffer = new IndexBuffer (gd, IndexElementSize.SixteenBits, iBuf.Count, BufferUsage.None);
				pIndexBuffer.SetData<ushort> (iBuf.ToArray ());
			}else{
				pVertexBuffer = null;
				pIndexBuffer = null;
			}

			// Unless the root has no children, this follows the last child at each level down to a
			// leaf and initializes that leaf's model with -1 ranges and the flag set; fin is true
			// only for a root without children.
			bool fin = false;
			List<ObjCreature> list = childList;
			if (list.Count == 0) {
				fin = true;
			} else {
				while (list.Count > 0) {
					
					ObjCreature child = list.Last ();
					list = child.childList;
					if (list.Count == 0) {
						child.model.Initialize (-1, -1, true, null, null);
					}

				}
			}

			model.Initialize (fc, ic, fin, pVertexBuffer, pIndexBuffer);
		}

		/// <summary>
		/// Sets both counters of this part to its direct child count, then adds this part and every
		/// descendant into s, in pre-order.
		/// </summary>
		protected void CollectShapeStatus (ShapeStatus s) {
			shapeStatus.numberFuncBlock = childList.Count;
			shapeStatus.numberJointBlock = childList.Count;

			s.Collect (shapeStatus);

			if (childList.Count > 0) {
				for (int i = 0; i < childList.Count; ++i) {
					childList [i].CollectShapeStatus (s);
				}
			}
  
		}

		/// <summary>
		/// Searches the tree for the part whose partsNo equals tgt and rebuilds only its mesh into
		/// its own edit-mode buffers. Children are called with tgt as no, so the total statistics
		/// are recomputed only when the caller passes no == 1.
		/// </summary>
		public bool ModifySingleParts(bool funcBlock, int no, int tgt, byte[] coldat, byte[] dat, byte[] qblock, byte[][] qbuf, byte[] userPal, ObjFuncBlock[] blk,
			VectorInt3 dataSize){
			bool ret = false;


			if(tgt > MAXFUNCTIONBLOCK) return false;

			VectorInt3 testPart;
			VectorInt3 fromPos;
			VectorInt3 toPos;
			byte[] partsDat;

			// Stops at the first child subtree that reports success.
			if (tgt != this.partsNo) {
				if (childList.Count > 0) {
					for (int i = 0; i < childList.Count; ++i) {
						ret = childList [i].ModifySingleParts (funcBlock, tgt, tgt, coldat, dat, qblock, qbuf, userPal, blk, dataSize);
						if (ret) {
							break;
						}
					}
				}
			} else {
				partsDat = GetLocalDat (funcBlock, coldat, dat, userPal, blk, tgt, dataSize,	out testPart, out fromPos, out toPos);
				myVertex = new List<VertexPositionNormalTexture> ();
				myIndex = new List<ushort> ();	
				// When no voxels carry this id, it returns true after clearing the lists, without
				// rebuilding the model's buffers.
				if (partsDat == null) {
					return true;
				}

				VertexBuffer vb;
				IndexBuffer ib;

				VoxelUtil.CreateVoxelModel4 (Game1.instance.GraphicsDevice, testPart, partsDat, qblock, qbuf, userPal, 
					new VectorInt3 (toPos.X - fromPos.X, toPos.Y - fromPos.Y, toPos.Z - fromPos.Z), new VectorInt3 (65, 65, 65),
					out vb, out ib, HitTestBound, -fromPos.X, -fromPos.Y, -fromPos.Z,1f,
					myVertex, myIndex);

				shapeStatus.Copy (VoxelUtil.shapeStatusTemp);

				vertexLineFrom = myIndex.Count;
				vertexLineNum = 0;

				int offsetPos = 0;

				if (surfaceLine) {					
					offsetPos = myVertex.Count;
					VoxelUtil.CreateLineModel4 (Game1.instance.GraphicsDevice, testPart, partsDat, qblock, qbuf, userPal, VoxelUtil.defaultPalette,
						new VectorInt3 (toPos.X - fromPos.X, toPos.Y - fromPos.Y, toPos.Z - fromPos.Z), new VectorInt3 (65, 65, 65),
						out vb, out ib, HitTestBound, -fromPos.X, -fromPos.Y, -fromPos.Z, 1f,
						myVertex, myIndex);
					vertexLineNum = myIndex.Count - vertexLineFrom;
				}
				ret = true;
				BuildVertex (offsetPos);

			}
			if (no == 1) {
				if (shapeStatusTotal == null) {
					shapeStatusTotal = new ShapeStatus ();
				}
				VoxelUtil.shapeStatusTemp.Clear ();
				VoxelUtil.GetSize (dataSize, dat);
				shapeStatusTotal.Copy (VoxelUtil.shapeStatusTemp);
				CollectShapeStatus (shapeStatusTotal);
				ret = true;
			}

			return ret;
		}
		
		/// <summary>
		/// tgt is a block id whose slot already names its parent. The new part is attached under
		/// that parent before Initialize, then built in edit mode with the parent's block position
		/// as offset, including any children already linked to tgt.
		/// </summary>
		public void AddSingleFuncBlock(bool funcBlock, int tgt, byte[] coldat, byte[] dat, byte[] qblock, byte[][] qbuf, byte[] userPal, ObjFuncBlock[] blk,
			VectorInt3 dataSize){

			ObjCreature objC = new ObjCreature ();
			objC.SetSurfaceLine (GetSurfaceLine ());
			AddSingleFuncBlockSub (objC, objFuncBlock [tgt - 1].parentFunctionBlockId);
			objC.Initialize (funcBlock, tgt, coldat, dat, qblock, qbuf, userPal, blk, dataSize,
				objFuncBlock [objFuncBlock [tgt - 1].parentFunctionBlockId - 1].partsPosition, true);
		}
		
		/// <summary>
		/// Adds nc to every node in the subtree whose block id equals tgt, searching below nodes
		/// that do not match.
		/// </summary>
		public void AddSingleFuncBlockSub(ObjCreature nc, int tgt){

			if (funcObj.blockId == tgt) {
				childList.Add (nc);
			} else {
				if (childList.Count > 0) {
					for (int i = 0; i < childList.Count; ++i) {
						childList [i].AddSingleFuncBlockSub (nc, tgt);
					}
				}
			}
		}

		
		/// <summary>
		/// At each level, detaches the first child with block id tgt, taking its whole subtree;
		/// each non-matching child is searched before moving to the next.
		/// </summary>
		public void RemoveSingleFuncBlock(int tgt){

			if (childList.Count > 0) {
				for (int i = 0; i < childList.Count; ++i) {
					if (childList [i].funcObj.blockId == tgt) {
						childList.RemoveAt (i);
						break;
					} else {
						childList [i].RemoveSingleFuncBlock (tgt);
					}
				}
			}
		}
		
		/// <summary>
		/// AimFinished is true unless some slot holds an Aim block that has not finished; empty
		/// slots are skipped.
		/// </summary>
		public override void Update (float dt){	
			
			UpdateChild (dt, null);
			AimFinished = true;
			foreach (ObjFuncBlock f in objFuncBlock) {
				if (f != null && f.attrib == EnumObjectAttibute.Aim && !f.AimFinished) {
					AimFinished = false;
				}
			}
			
		}
		
		/// <summary>
		/// Returns 1 for a switch that is on and 0 for other nodes. It returns -1 for a switch that
		/// is off, or one where no child reported 1 and some child reported -1. For example, a
		/// block whose two switch children are both off returns 0 but gets Enable false; one on and
		/// one off leaves it enabled.
		/// </summary>
		public int UpdateChild (float dt, ObjCreature parent) {

			int childCond = 0;
			
			// Children take the parent's world as their translation, so parent motion reaches the
			// whole subtree in this single pass; the root instead uses its own parts offset as the
			// root world.
			if (parent != null) {
				worldTranslation = parent.world;
				rootWorld = parent.rootWorld;
				CreatureStat = parent.CreatureStat;
			} else {
				rootWorld = this.partsTrans;
			}

			if (funcObj != null) {
				switch (funcObj.attrib) {
				case EnumObjectAttibute.Switch:
					funcObj.Update (dt, true);
					funcObj.UpdateSwitch (this.CreatureStat);
					if (funcObj.SwitchOn) {
						childCond = 1;
					} else {
						childCond = -1;
					}
					break;
				default:
					funcObj.Update (dt, true);
					break;
				}
			}

			if (childList.Count > 0) {
				int normalCnt = 0;
				int brokenCnt = 0;

				for (int i = 0; i < childList.Count; ++i) {				
					int childState = childList [i].UpdateChild (dt, this);	
	
					if (childState > 0) {
						++normalCnt;
					}else if(childState < 0){
						++brokenCnt;
					}
				}

				// Enable is reset to true each frame and cleared only when no child reported 1 and
				// at least one reported -1; a switch passes that state up instead of disabling
				// itself.
				if (funcObj != null) {
					funcObj.Enable = true;

					if (normalCnt == 0 && brokenCnt > 0) {
						if (funcObj.attrib == EnumObjectAttibute.Switch) {
							childCond = -1;
						} else {
							funcObj.Enable = false;
						}
					}
				}
			}

			return childCond;

		}		
		
		/// <summary>
		/// Propagates world matrices to all descendants again, without running block updates or
		/// switch logic.
		/// </summary>
		public void UpdateTranslation () {			
			if (childList.Count > 0) {
				for (int i = 0; i < childList.Count; ++i) {
					childList [i].UpdateTranslationChild (this);
				}
			}
		}
		
		public void UpdateTranslationChild (ObjCreature parent) {
			worldTranslation = parent.world;
			if (funcObj != null) {
				funcObj.UpdateTranslation ();
			}
			if (childList.Count > 0) {
				for (int i = 0; i < childList.Count; ++i) {
					childList [i].UpdateTranslationChild (this);
				}
			}
		}
		
		/// <summary>
		/// Queues each part with its world matrix rather than drawing immediately.
		/// </summary>
		public override void Draw(){

			Game1.instance.AddDrawModel (world, model, this);

			if (funcBlockDraw) {
				funcObj.Draw ();
			}
			if(childList.Count > 0){
				for (int i = 0; i < childList.Count; ++i) {
					childList [i].Draw ();
				}
			}
		}
		
		/// <summary>
		/// PreDraw runs once on this node's model before the recursive draws; every part is drawn
		/// with its world multiplied by w.
		/// </summary>
		public void DrawDirect(Matrix w, EffectTechnique ef = null){
			model.PreDraw ();
			DrawDirectSub (w,ef);
		}
		
		public void DrawDirectSub(Matrix w, EffectTechnique ef){
			
			model.Draw (world * w, this, ef);

			if (childList.Count > 0) {
				for (int i = 0; i < childList.Count; ++i) {
					childList [i].DrawDirectSub (w,ef);
				}
			}
		}

		public override bool Alive () {
			return false;
		}
	

		public void DrawForExporter (DaeExporter exporter) {
			exporter.DrawCallBack (world, model, partsNo);
			if (childList.Count > 0) {
				for (int i = 0; i < childList.Count; ++i) {
					childList [i].DrawForExporter (exporter);
				}
			}
		
		}

		/// <summary>
		/// Scans dat, a dataSize.X by Y by Z array indexed (z * Y + y) * X + x, for voxels equal to
		/// no to find their bounding box, then copies their colours into a cropped array with the
		/// same layout. For example, part 3 spanning x 10 to 12 gives x1 = 10 and partsSize.X = 3.
		/// </summary>
		protected byte[] GetLocalDat (bool funcBlock, byte[] coldat, byte[] dat, byte[] userPal, ObjFuncBlock[] blk, int no, VectorInt3 dataSize,
			out VectorInt3 partsSize, out VectorInt3 funcBlockPos, out VectorInt3 funcBlockPosOrg){

			int sxy = dataSize.X * dataSize.Y;
			int sx = dataSize.X;

			// Bounds start inverted, so with no matching voxel the X and Y sizes come out below 1
			// for volumes two or more voxels wide, and null is returned.
			int z1 = dataSize.Z - 1;
			int z2 = 0;
			int y1 = dataSize.Y - 1;
			int y2 = 0;
			int x1 = dataSize.X - 1;
			int x2 = 0;


			// Each of the six scans walks one axis from one end and stops at the first slice
			// containing the part, giving that minimum or maximum.
			for (int k = 0; k < dataSize.Z; ++k) {
				for (int j = 0; j < dataSize.Y; ++j) {
					for (int i = 0; i < dataSize.X; ++i) {
						if (dat [k * sxy + j * sx + i] == no) {
							z1 = k;
							k = dataSize.Z;
							j = dataSize.Y;
							break;
						}
					}
				}
			}

			for (int k = dataSize.Z - 1; k >= 0; --k) {
				for (int j = 0; j < dataSize.Y; ++j) {
					for (int i = 0; i < dataSize.X; ++i) {
						if (dat [k * sxy + j * sx + i] == no) {
							z2 = k;
							k = -1;
							j = dataSize.Y;
							break;
						}
					}			
				}
			}

			for (int j = 0; j < dataSize.Y; ++j) {
				for (int i = 0; i < dataSize.X; ++i) {
					for (int k = 0; k < dataSize.Z; ++k) {
						if (dat [k * sxy + j * sx + i] == no) {
							y1 = j;
							i = dataSize.X;
							j = dataSize.Y;
							break;
						}
					}
				}
			}

			for (int j = dataSize.Y - 1; j >= 0; --j) {
				for (int i = 0; i < dataSize.X; ++i) {
					for (int k = 0; k < dataSize.Z; ++k) {
						if (dat [k * sxy + j * sx + i] == no) {
							y2 = j;
							i = dataSize.X;
							j = -1;
							break;
						}
					}			
				}
			}		


			for (int i = 0; i < dataSize.X; ++i) {
				for (int j = 0; j < dataSize.Y; ++j) {
					for (int k = 0; k < dataSize.Z; ++k) {
						if (dat [k * sxy + j * sx + i] == no) {
							x1 = i;
							j = sx;
							i = sxy;
							break;
						}
					}
				}
			}

			for (int i = dataSize.X - 1; i >= 0; --i) {
				for (int j = 0; j < dataSize.Y; ++j) {
					for (int k = 0; k < dataSize.Z; ++k) {
						if (dat [k * sxy + j * sx + i] == no) {
							x2 = i;
							j = sx;
							i = 0;
							break;
						}
					}			
				}
			}		


			funcBlockPosOrg.X = -1;
			funcBlockPosOrg.Y = -1;
			funcBlockPosOrg.Z = -1;

			if (blk [no - 1] != null) {

				funcBlockPosOrg = blk [no - 1].partsPosition;

				// Emitter and Weapon blocks always have their own voxel removed from the mesh,
				// whatever the caller passed.
				if (blk [no - 1].attrib == EnumObjectAttibute.Emitter || blk [no - 1].attrib == EnumObjectAttibute.Weapon) {
					funcBlock = true;
				}
			}

			partsSize.X = x2 - x1 + 1;
			partsSize.Y = y2 - y1 + 1;
			partsSize.Z = z2 - z1 + 1;

			if (partsSize.X < 1 || partsSize.Y < 1 || partsSize.Z < 0) {
				funcBlockPos.X = 0;
				funcBlockPos.Y = 0;
				funcBlockPos.Z = 0;			
				return null;
			}

			byte[] partsDat = new byte[partsSize.X * partsSize.Y * partsSize.Z];

			for (int i = 0; i < dataSize.X; ++i) {
				for (int j = 0; j < dataSize.Y; ++j) {
					for (int k = 0; k < dataSize.Z; ++k) {
						if (dat [k * sxy + j * sx + i] == no) {
							byte c = coldat [k * sxy + j * sx + i];
							// Colours above 127 are mapped through the user palette by their low 7
							// bits when the palette is long enough; otherwise the raw value is
							// kept.
							if (c > 127 && userPal.Length > (c & 127) ) {
								c = userPal [c & 127];
							}
							partsDat [((k - z1) * partsSize.Y + (j - y1)) * partsSize.X + (i - x1)] = c;
						}
					}
				}
			}
			funcBlockPos.X = funcBlockPosOrg.X - x1;
			funcBlockPos.Y = funcBlockPosOrg.Y - y1;
			funcBlockPos.Z = funcBlockPosOrg.Z - z1;

			// Clears the voxel at the function block position so it is not meshed into the part.
			if (funcBlock) {
				partsDat [(funcBlockPos.Z * partsSize.Y + funcBlockPos.Y) * partsSize.X + funcBlockPos.X] = 0;
			}

			return partsDat;

		}

		/// <summary>
		/// Rebuilds the whole creature from saved data: it finds the cube side from the array
		/// lengths, fills block slots from the saved block list, prepares half-block data, then
		/// runs Initialize from block 1.
		/// </summary>
		public void InitializeFromSaveData(VoxelId modelId, VoxelCharacterData dchr){

			// lockObj is static, so loads on all instances run one at a time.
			lock (lockObj) {
				// Any exception, including the size checks below, is caught and discarded; by then
				// childList and funcObj may already be cleared.
				try {
					
					this.childList = new List<ObjCreature> ();
					this.funcObj = null;
					this.coreHeartId = Game1.instance.coreHeart.GetId (dchr.CHId);

					// Pow can land just below an exact root, so sz, sz + 1 and sz - 1 are tried:
					// 64000 may give 39, and 40 then matches. Data1 is the colour array and Data2
					// the part-id array; both must fill that cube.
					int sz = (int)System.Math.Pow (dchr.Data1.Length, 1.0 / 3.0);

					if (sz * sz * sz != dchr.Data1.Length) {
						sz += 1;
						if (sz * sz * sz != dchr.Data1.Length) {
							sz -= 2;
							if (sz * sz * sz != dchr.Data1.Length) {
								throw new System.Exception ("Data destroyed");
							}
						}
					}
					if (sz * sz * sz != dchr.Data2.Length) {
						throw new System.Exception ("Data destroyed");
					}

					VectorInt3 dsize;

					dsize.X = dsize.Y = dsize.Z = sz;
					InitFunctionBlock (dsize);


					// The core block's saved position. The root offset below uses only its X and
					// Y, so the core part sits at X = Y = 0 but keeps its Z offset.
					int startX = 0;
					int startY = 0;
					int startZ = 0;
					for (int i = 0; i < dchr.fb.Count; ++i) {
						if (dchr.fb [i].no == 1) {
							startX = dchr.fb [i].x;
							startY = dchr.fb [i].y;
							startZ = dchr.fb [i].z;
							break;
						}
					}

					// Only the first 16 user palette entries are kept; missing ones stay 0.
					byte[] palette3 = new byte[16];
					if (dchr.UPal != null) {
						for (int i = 0; i < dchr.UPal.Length && i < 16; ++i) {
							palette3 [i] = dchr.UPal [i];
						}
					} 

					for (int i = 0; i < dchr.fb.Count; ++i) {
						// Saved ids map to slot id - 1; ids outside 1 to 25 give null and are
						// skipped.
						ObjFuncBlock p = this.GetFunctionBlock (dchr.fb [i].no - 1);
						if (p != null) {
							int j = dchr.fb [i].x;
							int k = dchr.fb [i].y;
							int k2 = dchr.fb [i].z;
							p.partsPosition = new VectorInt3 (j, k, k2);
							p.blockId = dchr.fb [i].no;
							p.parentFunctionBlockId = dchr.fb [i].parent;
							int a = (int)dchr.Data1 [(k2 * sz + k) * sz + j];
							p.ChangeColor (a);
							p.SetParams (dchr.fb [i].param, 0);
							p.SetParams (dchr.fb [i].param2, 1);
						}
					}


					byte[] qblocks = null;
					byte[][] qbuffers = null;
					VoxelUtil.MakeHalfBlockData (dchr.Data3,sz , startX, startY, startZ, out qblocks, out qbuffers);

					this.Initialize (false, 1, dchr.Data1, dchr.Data2, qblocks, qbuffers, palette3, null, dsize, new VectorInt3(startX,startY,0), false);

					this.ChangeVoxelId (modelId);

				} catch(System.Exception) { 
				}

			}
		}

		public void ChangeVoxelId(VoxelId modelId){
			model.ChangeVoxelId (modelId);
			if (childList.Count > 0) {
				for (int i = 0; i < childList.Count; ++i) {
					childList [i].ChangeVoxelId (modelId);
				}
			}
		}

		/// <summary>
		/// Deep-copies the function block array but shares each part's ModelCreature with src, so
		/// GPU buffers are not duplicated.
		/// </summary>
		public void CopyFromCreature(ObjCreature src){
			HitTestBound.Copy (src.HitTestBound);
			partsTranslation = src.partsTranslation;
			coreHeartId = src.coreHeartId;
			
			CopyFuncBlock (src);
			CopyFromCreatureSub (src, src.objFuncBlock, objFuncBlock);
		}

		public void CopyFuncBlock(ObjCreature src){
			objFuncBlock = new ObjFuncBlock[ObjCreature.MAXFUNCTIONBLOCK];
			for (int i = 0; i < ObjCreature.MAXFUNCTIONBLOCK; ++i) {
				if (src.objFuncBlock[i] != null) {
					objFuncBlock[i] = new ObjFuncBlock(src.objFuncBlock[i].blockId, src.objFuncBlock[i].paletteNo);
					objFuncBlock[i].parentFunctionBlockId = src.objFuncBlock[i].parentFunctionBlockId;
					objFuncBlock[i].partsPosition = src.objFuncBlock[i].partsPosition;
					objFuncBlock[i].CopyParams(src.objFuncBlock[i]);
					objFuncBlock[i].partsTranslation = src.objFuncBlock[i].partsTranslation;
					objFuncBlock[i].HitTestBound.Copy (src.objFuncBlock[i].HitTestBound);
				}
			}
		}
		
		/// <summary>
		/// Each new node finds its block by locating src's block in srcblk with Equals and taking
		/// the same index in dstblk; child nodes get no array of their own.
		/// </summary>
		public void CopyFromCreatureSub(ObjCreature src, ObjFuncBlock[] srcblk, ObjFuncBlock[] dstblk){
			childList.Clear ();
			partsNo = src.partsNo;
			model = src.model;

			shapeStatus.Copy (src.shapeStatus);
			shapeStatusTotal.Copy (src.shapeStatusTotal);
			HitTestBound.Copy (src.HitTestBound);

			for (int i = 0; i < MAXFUNCTIONBLOCK; ++i) {
				if (src.funcObj.Equals (srcblk [i])) {
					this.funcObj = dstblk [i];
					break;
				}
			}

			for (int i = 0; i < src.childList.Count; ++i) {
				ObjCreature objC = new ObjCreature ();
				objC.objFuncBlock = null;
				childList.Add (objC);
				objC.CopyFromCreatureSub (src.childList [i], srcblk, dstblk);
			}
		}
		
		/// <summary>
		/// Affects only this node; unlike SetSurfaceLine it is not passed to children.
		/// </summary>
		public void SetFuncBlockDraw(bool tf){
			funcBlockDraw = tf;
		}
		
		static System.Object lockObj = new System.Object ();
	}
}
