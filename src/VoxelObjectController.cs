/*
 * Keeps up to maxObj voxel objects in a fixed array of slots, linked into a ring by index. Live
 * objects fill the run from objectStackPositionFirst up to objectStackPositionNext, not including
 * it. A removed slot is relinked after objectStackPositionLast, so it is reused once the free
 * slots before it run out. Update and Draw walk the live run with First and Next, which share the
 * cursor objectStackPositionWork, so a walk nested inside another would move the outer walk's
 * position. Each object stores its slot in StackNo for RemoveVoxelObject.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VelroRa.HitTest;

namespace VelroRa{
	public abstract class VoxelObjectBase{
		/// <summary>
		/// Stays -1 until AddVoxelObject assigns a slot; RemoveVoxelObject ignores objects with a
		/// negative value.
		/// </summary>
		public int StackNo{ get; set; } = -1;
		public HitTestBound HitTestBound{ get; protected set; } = new HitTestBound();
		public EffectTechnique Effect{ get; protected set; }
		public bool BlackFlag{ get; protected set; }

		public virtual Matrix world{
			get{
				return Matrix.Identity;
			}
		}
		public abstract void Update(float dt);
		public abstract void Draw();
		public abstract bool Alive();

		protected VoxelObjectBase(){
		}

	}

	public class VoxelObjectController{
		public const int OBJECT_MAX = 3000;

		/// <summary>
		/// prev and next are slot indices into objectStack, not object references.
		/// </summary>
		private struct ObjectStack{
			public int next, prev; //ステック用隣接先番号
			public VoxelObjectBase obj; //オブジェクト実体へのポインタ
		}

		/// <summary>
		/// While this is true, AddVoxelObject rejects every object.
		/// </summary>
		public bool inhibit = false;

		private int objectCount; //オブジェクト数

		//オブジェクト使いまわし用のスタック
		private ObjectStack[] objectStack;
		private int objectStackPositionFirst; //オブジェクトのステック位置：最初
		private int objectStackPositionNext; //オブジェクトのステック位置：次に使えるオブジェクト
		private int objectStackPositionLast; //オブジェクトのステック位置：最後
		private int objectStackPositionWork; //オブジェクトのステック位置：利用中
		private int maxObject = 1;

		public VoxelObjectController(int maxObj){
			maxObject = maxObj;
			objectStack = new ObjectStack[maxObj];
			InitObjectStack();
		}

		public int Count{ get{ return objectCount; } }

		/// <summary>
		/// The next object is fetched before a dead one is removed, because removal moves that slot
		/// to the end of the ring and its next link then leads into free slots.
		/// </summary>
		public void Update(float dt){
			//オブジェクトをすべて更新
			VoxelObjectBase obj = First();
			while (obj != null) {
				obj.Update(dt);
				if( obj.Alive() == false ){
					VoxelObjectBase tmp = Next();
					RemoveVoxelObject(obj);
					obj = tmp;
				}else{
					obj = Next();
				}
			}
		}
		public void Draw() {
			//オブジェクトをすべて表示
			VoxelObjectBase obj = First();
			while (obj != null) {
				obj.Draw();
				obj = Next();
			}
		}

		/// <summary>
		/// With no objects, First equals Next and that slot's obj is null, so the walk ends at
		/// once.
		/// </summary>
		public VoxelObjectBase First(){
			objectStackPositionWork = objectStackPositionFirst; //オブジェクトのスタック位置を設定
			return objectStack[objectStackPositionFirst].obj;
		}

		/// <summary>
		/// The walk stops when the following slot is objectStackPositionNext, the first free slot.
		/// </summary>
		public VoxelObjectBase Next(){
			if( objectStack[objectStackPositionWork].next == objectStackPositionNext )
				return null;
			objectStackPositionWork = objectStack[objectStackPositionWork].next;  //オブジェクトのスタック位置を更新
			return objectStack[objectStackPositionWork].obj;
		}



		//オブジェクトのスタックを初期化
		public void InitObjectStack(){
			// Example with maxObject 4: prev becomes 3,0,1,2 and next becomes 1,2,3,0, which
			// closes the ring.
			for( int i = 0; i < maxObject; i++ ){
				objectStack[i].obj = null;
				objectStack[i].prev = i - 1;
				objectStack[i].next = i + 1;
			}
			objectStack[0].prev = maxObject - 1; //先頭要素はprevを最終要素へ
			objectStack[maxObject - 1].next = 0; //最終要素はnextを先頭要素へ
			objectStackPositionFirst = 0;
			objectStackPositionNext = 0; //次に使うオブジェクト番号
			objectStackPositionLast = maxObject - 1;
			objectCount = 0; //オブジェクト数の初期化
		}

		//オブジェクトの実体をスタックに追加する
		public bool AddVoxelObject(VoxelObjectBase obj){
			if (inhibit == true) {
				return false;
			}

			//オブジェクトのスタックを検索
			if( objectStack[objectStackPositionNext].next == objectStackPositionLast ){//１周してしまった
				return false;
			}

			//オブジェクトを設定
			objectStack[objectStackPositionNext].obj = obj;
			obj.StackNo = objectStackPositionNext;

			//次に使うスタック番号を設定
			objectStackPositionNext = objectStack[objectStackPositionNext].next;

			objectCount += 1;
			return true;
		}

		//オブジェクトの実体をプール内から削除化
		public void RemoveVoxelObject(VoxelObjectBase obj){

			//PlayerのStackは削除対象外
			if (obj.StackNo < 0)
				return;

			//削除指定されたオブジェクトがworkなら、workのprevからスキャンしないといけない
			if( objectStackPositionWork == obj.StackNo ){
				if( objectStackPositionWork != objectStackPositionFirst ){
					// Stepping back one slot lets a later Next continue from the predecessor,
					// whose next link is rewired below to the removed slot's successor.
					objectStackPositionWork = objectStack[obj.StackNo].prev;
				}
			}

			if( obj.StackNo == objectStackPositionFirst ){
				// When the first live slot is removed, its successor becomes the start of the
				// walk.
				objectStackPositionFirst = objectStack[obj.StackNo].next;
			}

			//postからpost
			int prev, next;
			prev = objectStack[obj.StackNo].prev;
			next = objectStack[obj.StackNo].next;
			objectStack[obj.StackNo].obj = null;
			// Links the neighbours to each other so the slot leaves the live run.
			objectStack[prev].next = next;
			objectStack[next].prev = prev;

			//一番後に回す
			objectStack[obj.StackNo].prev = objectStackPositionLast;
			// Example: with 4 slots, live slots 0 and 1, and Last 3, removing 0 gives the ring
			// 1→2→3→0 with Last 0, and First moves to 1.
			objectStack[obj.StackNo].next = objectStack[objectStackPositionLast].next;
			objectStack[objectStackPositionLast].next = obj.StackNo;
			objectStackPositionLast = obj.StackNo;

			// Sets the back link from the slot that follows, so both directions stay consistent.
			objectStack[objectStack[obj.StackNo].next].prev = obj.StackNo;


			objectCount -= 1;

		}

	}
}
