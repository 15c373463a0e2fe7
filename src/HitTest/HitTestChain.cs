/*
 * Holds one node of a doubly linked hit-test chain: the character or voxel object it stands for,
 * its bounding box, group and mask numbers, and its neighbour links.
 */
using Microsoft.Xna.Framework;

namespace VelroRa.HitTest {
	public class HitTestChain : IMyList{
		public CreatureBase character;
		public VoxelObjectBase obj;
		public BoundingBox bound;
		public int hitTestGroup;
		public int hitTestMask;
		public int pos;
		private int stackNo_;
		public HitTestChain prev;
		public HitTestChain next;
		public bool test;

		public int stackNo{ get{ return stackNo_; } set{ stackNo_ = value; } }

		/// <summary>
		/// Only the references are cleared; bound, group, mask, pos, stackNo and test keep their
		/// values.
		/// </summary>
		public void ClearData() {
			character = null;
			obj = null;
			prev = null;
			next = null;
		}

		public HitTestChain() {
		}
	}
}
