/*
 * Builds an axis-aligned bounding box from a range of vertex positions, then derives a world-space
 * box by transforming its eight corners through a world matrix and boxing them again. wholeBox
 * holds the overall local/world pair, and boxList holds the per-part pairs, which after a build is
 * one entry copied from wholeBox. A CreateBound overload must run before MakeBoundingDetail,
 * because that method reads boxList. MakeBoundingDetail skips its work when called again with the
 * same number, and Copy clears that cached number.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa.HitTest {
	public class HitTestBound : Java.Lang.Object {
	    /// <summary>
	    /// before is the box in local space; after is the box enclosing the eight corners of before
	    /// once they are transformed by a world matrix, and afterCorner holds those corners.
	    /// </summary>
	    public struct BoundingBoxBeforeAfter {
			public BoundingBox before, after;
			public Vector3[] afterCorner;
			public Matrix tempWorld;
		}

		public BoundingBoxBeforeAfter wholeBox;
		private BoundingBoxBeforeAfter[] boxList;

		//1つ前の情報をキャッシュしておく
		int hitTestNo;

		/// <summary>
		/// Starting at -1 makes the first MakeBoundingDetail call recompute for any number other
		/// than -1.
		/// </summary>
		public HitTestBound(){
			hitTestNo = -1;
			if( wholeBox.afterCorner == null ){
				wholeBox.afterCorner = new Vector3[8];
			}
		}

		//音電量テクスチャのバウンディング
		//start番目から、count数 加算する
		public void CreateBoundFromVertexPositionNormalTexture(List<VertexPositionNormalTexture> vBuf, int start, int count) {
			// A zero count returns early, so the boxes from an earlier build stay as they were.
			if (count == 0) {
				return;
			}


			List<BoundingBoxBeforeAfter> bl = new List<BoundingBoxBeforeAfter>();

			// Reads vertices start through start+count-1; for example, start 4 and count 3 read
			// vertices 4, 5 and 6.
			Vector3[] pos = new Vector3[count];
			for (int i = 0; i < count; i++) {
				pos[i] = vBuf[start + i].Position;
			}
			if (vBuf.Count > 0) {
				wholeBox.before = BoundingBox.CreateFromPoints(pos);
			} else {
				wholeBox = new BoundingBoxBeforeAfter();
			}

			// Struct assignment in Copy shares this array with the source, so a new array here
			// stops MakeBoundingWhole writing into the source's corners.
			this.wholeBox.afterCorner = new Vector3[8];
			BoundingBoxBeforeAfter b = new BoundingBoxBeforeAfter();
			b.before = wholeBox.before;
			// after starts out equal to before, so the box is usable before any transform has been
			// applied.
			b.after = wholeBox.before;
			if (b.afterCorner == null) {
				b.afterCorner = new Vector3[8];
			}
			bl.Add(b);

			boxList = new BoundingBoxBeforeAfter[bl.Count];
			for (int i = 0; i < boxList.Length; i++) {
				boxList[i] = bl[i];
			}
		}

		//頂点カラーのバウンディング
		//start番目から、count数 加算する
		public void CreateBoundFromVertexPositionNormalTexture(List<VertexPositionNormalTexture2> vBuf, int start, int count) {
			if (count == 0) {
				return;
			}


			List<BoundingBoxBeforeAfter> bl = new List<BoundingBoxBeforeAfter>();

			Vector3[] pos = new Vector3[count];
			for (int i = 0; i < count; i++) {
				pos[i] = vBuf[start + i].Position;
			}
			if (vBuf.Count > 0) {
				wholeBox.before = BoundingBox.CreateFromPoints(pos);
			} else {
				wholeBox = new BoundingBoxBeforeAfter();
			}

			this.wholeBox.afterCorner = new Vector3[8];
			BoundingBoxBeforeAfter b = new BoundingBoxBeforeAfter();
			b.before = wholeBox.before;
			b.after = wholeBox.before;
			if (b.afterCorner == null) {
				b.afterCorner = new Vector3[8];
			}
			bl.Add(b);

			boxList = new BoundingBoxBeforeAfter[bl.Count];
			for (int i = 0; i < boxList.Length; i++) {
				boxList[i] = bl[i];
			}
		}

		/// <summary>
		/// Overwrites afterCorner in place, so it needs the eight-element array that the
		/// constructor or a build allocates. The box that results can be larger than the rotated
		/// box it encloses.
		/// </summary>
		public void MakeBoundingWhole(ref Matrix world) {
			wholeBox.before.GetCorners(wholeBox.afterCorner);
			Vector3.Transform(wholeBox.afterCorner, 0, ref world, wholeBox.afterCorner, 0, wholeBox.afterCorner.Length);
			wholeBox.after = BoundingBox.CreateFromPoints(wholeBox.afterCorner);
			wholeBox.tempWorld = world;
		}

		/// <summary>
		/// Each entry gets a newly allocated corner array from GetCorners. boxList must already
		/// exist, either from a build or from a Copy of a built source.
		/// </summary>
		public void MakeBoundingDetail(ref Matrix world, int no) {
			if( hitTestNo == no ){
				return;
			}

			for (int i = 0; i < boxList.Length; i++) {
				boxList[i].afterCorner = boxList[i].before.GetCorners();
				Vector3.Transform(boxList[i].afterCorner, 0, ref world, boxList[i].afterCorner, 0, boxList[i].afterCorner.Length);
				boxList[i].after = BoundingBox.CreateFromPoints(boxList[i].afterCorner);
			}
			hitTestNo = no;
		}

		public void Copy(HitTestBound src) {
			// Copies before, after and tempWorld by value, but afterCorner still refers to the
			// source's array.
			wholeBox = src.wholeBox;

			// If the source has no boxList, this instance keeps its own.
			if (src.boxList != null) {
				boxList = new BoundingBoxBeforeAfter[src.boxList.Length];
				for (int i = 0; i < src.boxList.Length; i++) {
					boxList[i] = src.boxList[i];
				}
			}

			// Resetting the cache makes the next MakeBoundingDetail recompute the copied boxes for
			// the new world.
			hitTestNo = -1;
		}

	}
}
