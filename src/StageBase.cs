/*
 * Holds the shared state of one game stage and passes most work to four parts: a floor object, a
 * fixed-size list of placed map objects, a creature controller and a hit-test field. Update steps
 * the floor, the map objects and the creatures in that order, and Draw renders them the same way,
 * but only in phase 0. InitFloorData builds the floor-side parts from one FloorMapData, and Close
 * or RemoveAllCreatures reset them. Derived stages override the virtual hooks and call the base
 * versions so the floor and creatures keep running. Sounds go through the game's core player,
 * optionally attenuated by distance from the camera look-at point.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace VelroRa
{
	public class StageBase : IStage
    {
		/// <summary>
		/// Axis-aligned rectangle in world X/Y units covering the floor; InitFloorData fills it
		/// from the map size and zoom.
		/// </summary>
		public struct FloorRange
		{
			internal float X;
			internal float Y;
			internal float Width;
			internal float Height;

			/// <summary>
			/// Half-open test: the left and top edges count as inside, the right and bottom edges
			/// do not. For example, X=-210 and Width=640 accept x from -210 up to but excluding
			/// 430.
			/// </summary>
			public bool Contain(float x, float y)
			{
				if ((x < X) || (x >= (X + Width))) return false;
				if ((y < Y) || (y >= (Y + Height))) return false;
				return true;
			}
		}

		public enum SIGNAL:int
		{
			GAME_END,
			ADD_SCORE,
			CREATURE_DAMAGED
		}

		#region StageのBackColorプロパティを実装
        private Color backgroundColor_;

        /// <summary>
        /// Setting the color also copies it to the shared effect's fog color, so distant geometry
        /// fades into the background.
        /// </summary>
        public Color backgroundColor
		{
			get { return backgroundColor_; }
            set { 
				backgroundColor_ = value;
				Game1.instance.effect.FogColor = value.ToVector4();
            }
		}
		#endregion
		#region 環境描画

		// マップオブジェクトクラスの最大数
		private const int MAP_OBJECT_MAX = 300;

		protected ObjFloor cm;					// 床	
		/// <summary>
		/// The array always has MAP_OBJECT_MAX slots, but only the first mapObjectNum are filled
		/// and read.
		/// </summary>
		protected MapObjectBase[] mapObjectList;	// マップ上オブジェクトリスト
		protected int mapObjectNum;					// マップ上オブジェクト数
		protected FloorRange floorRange;			// 床の位置範囲

        #endregion		
		#region キャラクター投入管理
        private CreatureController creatureController = new CreatureController(300);
		#endregion
		#region ヒットテスト管理
		private VelroRa.HitTest.HitTestField		hitTestField = new VelroRa.HitTest.HitTestField();
        #endregion		
		#region 音再生　距離減衰定数
		/// <summary>
		/// Positional sounds at or beyond this distance from the camera look-at point are not
		/// played; within SOUND_FULL_DISTANCE they play at full volume.
		/// </summary>
		private const float SOUND_CUTOFF_DISTANCE = 300.0f;
		private const float SOUND_FULL_DISTANCE = 30.0f;
		#endregion
		#region  土の種類
		public enum SURFACE:int
		{
			None=0,
			InvisibleWall,
			Grass,
			Rock,
			Sand,
			Water,
			StoneRoad,
			StoneWall,
			SandRoad,
			Black,
			MAX,
			GOAL
		}
		#endregion
#region ゲーム制御
		// 初期化（シーン移行の初期化がInitialize）
		public StageBase() {}
		
		// 制御
		public virtual void Update(GameTime gameTime)
		{
			float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
			// 地形の制御
			if(cm != null){cm.Update(elapsedTime);}
			// Only the first mapObjectNum slots are touched, so a null list with a count of zero,
			// as left by Close, is never indexed.
			int i=0;int imax = mapObjectNum;
			for(i=0;i<imax;++i){mapObjectList[i].Update(elapsedTime);}
			// 敵の位置を制御
			creatureController.Update(elapsedTime);
		}
		// 描画
		public virtual void Draw(int phase)
		{
			if(phase == 0){
				// マップの描画
				if(cm != null){cm.Draw();}
				int i=0;int imax = mapObjectNum;
				for(i=0;i<imax;++i){mapObjectList[i].Draw();}
				// クリーチャ描画
				creatureController.Draw();
			}
		}
		// シーン開始時の初期化
		public virtual void Initialize()
		{
		}
		// シーン終了時の後始末
		public virtual void Close()
		{
			Game1.instance.SongStop();						// BGM停止
			cm=null;										// FLOORの解除
			// The count is zeroed together with the list so Update and Draw do not index the null
			// array.
			mapObjectList = null;mapObjectNum = 0;
			// RemoveAllCreatures already reinitializes the hit-test field; the next line repeats
			// that reset.
			RemoveAllCreatures();							// 全キャラを削除
			hitTestField.Initialize();						// ヒットテストオブジェクトの解除
		}
		// ステートメニュー受信
		public virtual void MenuSelected(MenuObject menu)
		{
		}
		// 別ステート移行による系統再開と終了 廃止 
		public virtual void OnStop()
		{
		}
		public virtual void OnRestart()
		{
		}
		#endregion
		#region キャラクタ管理
		// 基本処理
		public virtual int AddCreature(CreatureBase cb)
		{
			return creatureController.AddCreature(cb);
		}
        public CreatureBase GetCreature(int no)
        {
            return creatureController.GetCreature(no);
        }
        public CreatureBase GetCreature(string name)
        {
            return creatureController.SearchCreature(name);
        }
		// 位置指定検索
		public virtual CreatureBase GetCreature(Vector3 pos, float maxd, ref Matrix rotation, float da, int hitTestMask = -1)
		{
			return creatureController.SearchCreature(pos, maxd, ref rotation, da, hitTestMask);
		}
		// 削除
		public virtual void RemoveCreature(int no)
		{
			// ヒットテスト除去
			hitTestField.RemoveCreature(creatureController.GetCreature(no));
			// キャラクターからの削除
            creatureController.RemoveCreature(no);
		}
		// 全キャラクタ削除
		public void RemoveAllCreatures()
		{
			// Clears the hit-test registrations first, then lets the controller drop its
			// creatures.
			hitTestField.Initialize();
			creatureController.Clear();
		}
		// キャラクタ初期化
		public virtual void InitAllCreatures()
		{
			// Same hit-test reset as RemoveAllCreatures, but the controller is reinitialized
			// instead of cleared.
			hitTestField.Initialize();
			creatureController.Initialize();
		}
		#endregion
		#region 床関連
		public FloorRange FloorMapRange{ get{ return floorRange; } }
		/// <summary>
		/// Builds a new floor, the floor range, the placed-object list and the hit-test terrain
		/// from fmap at the given zoom, and modifies fmap.levelData in place. The new floor is
		/// assigned to cm only at the end, so the previous floor stays drawn until everything else
		/// is built.
		/// </summary>
		public void InitFloorData(FloorMapData fmap,int zoom)
		{
			ObjFloor newFloor = new ObjFloor();
			newFloor.Initialize(fmap, zoom);

			// Shifts by the map offset and half a cell so that cell centres fall on multiples of
			// zoom. For example, floorOffsetWidth 10 and zoom 20 give X = -200 - 10 = -210. zoom/2
			// is integer division, so zoom 21 also subtracts 10.
			floorRange.X = (float)(-fmap.floorOffsetWidth * zoom ) - (float)(zoom / 2);
			floorRange.Y = (float)(-fmap.floorOffsetHeight * zoom ) - (float)(zoom / 2);
			floorRange.Width = (float)fmap.floorWidth * zoom;
			floorRange.Height =(float)fmap.floorHeight * zoom;

			// マップオブジェクト列挙
			mapObjectList = new MapObjectBase[MAP_OBJECT_MAX];
			mapObjectNum=0;
			int index = 0;
			// Cells are scanned row by row, so index equals depth * floorWidth + width.
			for(int depth = 0; depth < fmap.floorHeight; ++depth)
			{
				for(int width = 0; width < fmap.floorWidth; ++width)
				{
					// Object code 0 marks an empty cell; a code that MapObjectBase.Create turns
					// into null is skipped below as well.
					if(fmap.objectData[index] > 0)
					{
						Vector3 vpos;
						vpos.X = (float)(width - fmap.floorOffsetWidth)* (float)zoom;
						vpos.Y = (float)(depth - fmap.floorOffsetHeight)* (float)zoom;
						// Height comes from the cell's level before the object's own height is
						// added further down.
						vpos.Z = (float)(fmap.levelData[index])*(float)zoom * VoxelUtil.FLOOR_HEIGHT;

						MapObjectBase  objBase = MapObjectBase.Create((int)fmap.objectData[index]);
						if(objBase != null){
							objBase.SetPosition(vpos);
							// Objects past MAP_OBJECT_MAX are not stored in the list, but the
							// height step on the next line still runs for them.
							if(mapObjectNum < MAP_OBJECT_MAX){mapObjectList[mapObjectNum++] = objBase;}
							// Raises the cell's level by the object's height in level units,
							// truncated by the sbyte cast. The hit-test floor built next therefore
							// treats the object as raised ground.
							fmap.levelData[index] += (sbyte)(objBase.Height / ((float)zoom * VoxelUtil.FLOOR_HEIGHT));								// 地形高さにオブジェクト高さを反映
						}
					}
					++index;
				}
			}

			// ヒットテスト地形準備
			hitTestField.Initialize();
			// 地形ヒットテストデータ作成
			SetFloorHitData(fmap, zoom);

			// 地形オブジェクト適用
			cm = newFloor;																									// 地形反映
		}
		/// <summary>
		/// Drops only the floor drawing object; the floor range, map objects and hit-test terrain
		/// are left as they were.
		/// </summary>
		public void RemoveFloorData()
		{
			cm = null;
		}

		// 床座標格納チェック
		public bool Contain(float x, float y)
		{
			return floorRange.Contain(x, y);
		}
		#endregion
		#region 衝突判定処理＆＆地形＆＆物体による高さ
		// ヒットテストの位置y高さ補正用取得
		public Vector3 HitPosition { get { return hitTestField.hitPos; } }
		// キャラクターをヒットテストへ設定
        public void SetHitTest(CreatureBase ch)
        {
            hitTestField.SetCreature(ch);
        }
		// ヒットテストから設定を解除
		public void RemoveHitTest(CreatureBase ch)
		{
			hitTestField.RemoveCreature(ch);
		}
		// 地形ヒットテストデータ設定
		public void SetFloorHitData(byte[] surfaceData, sbyte[] levelData, int width, int height, int zoom, Vector3 offset)
		{
			hitTestField.SetFloor(surfaceData, levelData, width, height, zoom, offset);
		}
		/// <summary>
		/// The FloorMapData form is the one InitFloorData uses, after object heights have been
		/// folded into levelData.
		/// </summary>
		public void SetFloorHitData(FloorMapData floorMap, int zoom)
		{
			hitTestField.SetFloor(floorMap, zoom);
		}
		// 床面ヒットテスト
		public bool HitTestFloor(CreatureBase cb, Vector3 newPos, Matrix newRotation)
		{
			return hitTestField.HitTestFloor(cb, newPos, newRotation);
		}

		// 移動時の床面、境界補正処理 ChrController
        public bool HitTestFloor(
            CreatureBase ch,
            Vector3 newPos, float newRotationZ,
            Vector3 oldPos, float oldRotationZ,
			out Vector3 correctedVector)
        {
			return hitTestField.HitTestFloor(ch, newPos, newRotationZ, oldPos, oldRotationZ, out correctedVector);
		}
		// 地形のみの高さ情報を取得
		public bool HitTestFloor(Vector3 pos)
		{
			return hitTestField.HitTestFloor(pos);
		}
		// 地形と配置オブジェクトの高さ情報を取得　カメラ用等　位置Zは参照しない
		public virtual float GetFloorHeight(Vector3 pos)
		{
			return hitTestField.GetFloorHeight(pos);
		}
		// 衝突判定
		public bool CheckCollision(
			Vector3 centerPos, Vector3 boxSize, Vector3 direction,
			int targetGroup, List<VelroRa.HitTest.HitTestChain> resultList)
		{
			// The hit-test field takes the vectors by ref, but these are this method's own copies,
			// so the caller's arguments are unchanged.
			return hitTestField.CheckCollision(ref centerPos, ref boxSize, ref direction, targetGroup, resultList);
		}
		public bool CheckCollision(float cube_size, Matrix mat, int targetGroup, List<VelroRa.HitTest.HitTestChain> lst)
		{
			return hitTestField.CheckCollision(cube_size, mat, targetGroup, lst);
		}
		// ヒット判定
		public void ExecuteHitTest()
		{
			hitTestField.ExecuteHitTest();
		}
		// 指定座標、指定方向へ伸ばした線分に接触するチャックの検索
        public CreatureBase CheckCollisionByLine(CreatureBase ch, Vector3 pos, float rotationZRad, Vector3 xyz, int hitTestMask)
        {
            return hitTestField.CheckCollisionByLine(ch, pos, rotationZRad, xyz, hitTestMask);
        }
		// 指定座標、指定方向へ伸ばした線分に接触する地面判定
        public bool HitTestFloorByLine(Vector3 pos, float rotationZRad, Vector3 xyz, out Vector3 result)
        {
            return hitTestField.HitTestFloorByLine(pos, rotationZRad, xyz, out result);
        }
		#endregion
		#region キャラクター判定補助
		// 対象の中で一番手前にいるキャラクターを得る
		public CreatureBase TapCreature(Vector3 pos, int hitTestGroup = -1)
		{
			// Casts a long thin box (5 x 1000 x 5) from the camera position, along the direction
			// from pos toward the camera. It returns the character of the first entry in the
			// result list, or null when nothing is hit.
			List<VelroRa.HitTest.HitTestChain> lst = new List<VelroRa.HitTest.HitTestChain>();
			Vector3 pos1 = Game1.instance.camera.CameraPosition;
			Vector3 cubeSize;
			cubeSize.X = 5.0f;
			cubeSize.Y = 1000.0f;
			cubeSize.Z = 5.0f;

			Vector3 dir = pos1 - pos;
			// If pos coincides with the camera there is no direction, so straight -Y is used
			// instead of normalizing a zero vector.
			if(dir.Length() > 0.0f){
				dir.Normalize();
			}else{
				dir = -Vector3.UnitY;
			}

			if(!Game1.instance.stage.CheckCollision(pos1, cubeSize, dir, hitTestGroup, lst)){return null;}
			return lst[0].character;
		}
		#endregion
        #region 音再生
		public void PlaySound(int id,float vol=1.0f,float pan=0.0f)					// 基本再生
		{
			Game1.instance.coreHeart.PlaySound(id, vol, pan);
		}
		public bool PlaySound(int id, Vector3 pos)									// カメラからの距離に応じて減衰
		{
		    // Worked example: at distance 165, len becomes 135, so vol = 1 - 135/270 = 0.5, and
		    // after squaring it is 0.25. Any distance up to 30 gives 1.0.
		    float len = (pos - Game1.instance.camera.CameraLookAt).Length();
		    if(len < SOUND_CUTOFF_DISTANCE){
		        len -= SOUND_FULL_DISTANCE;
		        if(len < 0.0f){ len = 0.0f; }
		        float vol = 1.0f - ((len)/(SOUND_CUTOFF_DISTANCE-SOUND_FULL_DISTANCE));
		        vol *= vol;
		        // Positional sounds are always centred; distance only affects volume.
		        float pan = 0.0f;
		        return Game1.instance.coreHeart.PlaySound(id, vol, pan);
		    }
		    // Reports false without playing when the sound is at or beyond the cutoff distance.
		    return false;
		}
		#endregion
		
        /// <summary>
        /// Empty hooks; derived stages override whichever signal overloads they react to.
        /// </summary>
        public virtual void Notify(SIGNAL signal) {}
        public virtual void Notify(SIGNAL signal, int value) {}
        public virtual void Notify(SIGNAL signal, int v1, int v2) {}
        public virtual void Notify(SIGNAL signal, CreatureBase cb) {}
    }
}
