/*
 * Runs an interactive editor for a garden map. The player picks a pen mode and palette entry from
 * icon menus, taps floor cells to change their surface, placed object or height, and loads, saves
 * or clears the map from a stage menu. Each tap becomes a cell index by casting a camera ray
 * against boxMap, one box per cell whose top follows the cell height. mapData holds the editable
 * grid, objMap holds per-cell clones of objTemplate, and the base floor cm is rebuilt after each
 * surface or height edit. Initialize must fill objTemplate before LoadData clones from it, and
 * isEdit tracks unsaved changes so leaving can ask first.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using VelroRa.Menu;

namespace VelroRa
{
	internal class StageGardenEdit:StageBase
	{
		//////////////////////////////////////////
		// 編集モード
		private enum PEN : int
		{
			Null,
			Surface,
			Object,
			Level
		}
/////////////////////////////////////////////
// Initialize
		private	ModelViewCamera	camera;
							// カメラ
		private MenuObject		stageMenu = null;		// 背景メニュー
		private IconSelector	functions = null;		// 機能メニュー　基本構造
		private ModelView		modelview = null;		// 配置モデルのビュー
		private FileMenu		fileMenu = null;		// 装飾ファイル指定用メニュー

		private FloorMapData	mapData;				// マップデータ
		private MapObjectBase[]	objTemplate;			// 編集可能オブジェクトのテンプレート
		/// <summary>
		/// Indexed by cell, in the same layout as the mapData arrays; null means the cell has no
		/// object.
		/// </summary>
		private MapObjectBase[]	objMap;					// 配置モデル
		/// <summary>
		/// One box per cell, used only for picking taps in GetTouchFloor.
		/// </summary>
		private BoundingBox[]	boxMap;					// 配置モデルのヒットテスト修飾等
		private ToggleIcon3D[]	objIcons;				// 装飾モデルのアイコン群

/////////////////////////////////////////////
// 編集 pen --> screen の関連性
		private int	surfacePen = 0;		// 地形設定のパレット
		/// <summary>
		/// 0 selects removal; 1 up to TYPE.MAX-1 select an object template.
		/// </summary>
		private int	objectPen = 0;		// 配置物のパレット
		/// <summary>
		/// -1 lowers and +1 raises the tapped cell by one level; 0 until a level icon is chosen.
		/// </summary>
		private int	levelPen = 0;		// 高低差調整
		/// <summary>
		/// Each function icon passes its id, which is a PEN value, to its callback, and that id is
		/// stored here; with Null, taps edit nothing.
		/// </summary>
		private int	pen = (int)PEN.Null;// 編集モード

		private bool isEdit = false;	// 編集が行われた時セーブ要請をだす

/////////////////////////////////////////////
		//初期化
		public StageGardenEdit()
		{}
		public override void Initialize()
		{
			Utils util = Game1.instance.util;
			util.ReCalcWindowSize();
			stageMenu = new MenuObject("stageMenu", null);
			stageMenu.Initialize(EnumPosition.TopRight, EnumDirection.Left, util.marginDP, util.marginDP, MenuObject.EnumMenuAnimation.NoAnimation, MenuObject.EnumMenuAnimation.NoAnimation, MenuObject.EnumMenuItems.ButtonMenu);
			MenuObject stageSubMenu = stageMenu.AddSubMenu(MenuObject.EnumMenuItems.ButtonMenu, "stageSubMenu");
			stageSubMenu.Initialize(EnumPosition.BottomCenter, EnumDirection.Down, 0, 0, MenuObject.EnumMenuAnimation.NoAnimation, MenuObject.EnumMenuAnimation.NoAnimation, MenuObject.EnumMenuItems.ButtonLoad, MenuObject.EnumMenuItems.ButtonSave, MenuObject.EnumMenuItems.ButtonClear, MenuObject.EnumMenuItems.ButtonExit);
			stageSubMenu.SetModal(true);
			stageSubMenu.SetAutoHide(true);

			Game1.instance.AddRootMenu(stageMenu);
			stageMenu.OpenMenu();

			Texture2D selectedIcon = Utils.ContentLoad<Texture2D>("EditMenu/iconselected");

			// 機能メニューの構築
			functions = new IconSelector(ALIGN.BOTTOM_LEFT,true);				// ボタン型のメニュー拡張
			// The model preview is three function-icon sizes wide and high, in pixels.
			int dp = (int)util.DPtoPix(util.iconDP)*3;													// 機能メニューアイコンのサイズ×３ＤＰ
			modelview = new ModelView(ALIGN.TOP_LEFT, dp, dp, null, null);

			IconSelector	sfc = new IconSelector(ALIGN.BOTTOM_LEFT, true);
			// Starts at 2 because PEN.Surface is 1, so surface values 0 and 1 are never offered.
			// Each icon's id is the value a tap stores in surfaceData.
			for(int i=(int)PEN.Surface+1;i<(int)(SURFACE.MAX);++i){
				sfc.Add(new ToggleIcon(i, "EditMap/srf_"+i, selectedIcon, 1.0f, (int n)=>{surfacePen = n;}));
			}
			functions.Add(new ToggleIcon((int)PEN.Surface, "EditMenu/et_paint", selectedIcon, 1.0f, (int n)=>{pen = n; modelview.Enable = false;}), sfc);

			IconSelector	obj = new IconSelector(ALIGN.BOTTOM_LEFT, true);	// オブジェクトメニュー
			// Slot 0 of objTemplate stays empty because icon 0 is the eraser with no model. Slots
			// 1 to TYPE.MAX-1 hold the templates that LoadData, taps and Update clone from or
			// update.
			objTemplate = new MapObjectBase[(int)(MapObjectBase.TYPE.MAX)];
			objIcons = new ToggleIcon3D[(int)(MapObjectBase.TYPE.MAX)];
			objIcons[0] = new ToggleIcon3D(0, null, selectedIcon, 1.0f, (int n)=>{objectPen = n; modelview.Enable = false;});
			obj.Add(objIcons[0]);
			for(int i=1;i<(int)(MapObjectBase.TYPE.MAX);++i){
				// 配置モデルの整備
				objTemplate[i] = MapObjectBase.Create(i);
				// オブジェクトメニュー
				objIcons[i] = new ToggleIcon3D(i, objTemplate[i], selectedIcon, 1.0f, (int n)=>{objectPen = n;modelview.Model = objTemplate[n];modelview.Align();modelview.Enable = true;});
				obj.Add(objIcons[i]);
			}
			functions.Add(new ToggleIcon((int)PEN.Object, "EditMenu/iconvoxel2", selectedIcon, 1.0f, (int n)=>{pen= n;}), obj);

			IconSelector	lvl = new IconSelector(ALIGN.BOTTOM_LEFT, true);					// 高低メニュー
			lvl.Add(new ToggleIcon(-1, "EditMenu/btn_down", selectedIcon, 1.0f, (int n)=>{levelPen = n;}));
			lvl.Add(new ToggleIcon(1, "EditMenu/btn_up", selectedIcon, 1.0f, (int n)=>{levelPen = n;}));
			functions.Add(new ToggleIcon((int)PEN.Level, "EditMenu/et_hammer", selectedIcon, 1.0f, (int n)=>{pen= n; modelview.Enable = false;}), lvl);

			functions.Align();

			// 光源の向き
			Game1.instance.effect.DirectionalLight = new Vector3(0.2f, 0.2f, -1.0f);

			// 地形＆オブジェクト地図
			LoadData("garden.map");

            // カメラ
			StageBase.FloorRange camR;
			// Uses the same extent formula as StageBase.InitFloorData, halving zoom as a float. It
			// needs mapData, so it must follow LoadData.
			float zoom = Game1.FLOOR_ZOOM;
            camR.X = (float)(-mapData.floorOffsetWidth * zoom ) - (zoom / 2.0f);
            camR.Y = (float)(-mapData.floorOffsetHeight * zoom ) - (zoom / 2.0f);
            camR.Width = (float)mapData.floorWidth * zoom;
            camR.Height =(float)mapData.floorHeight * zoom;
			camera = new ModelViewCamera(camR);
            camera.Reset();

			// Realigns the function menu when the window size or orientation changes; Close
			// removes this handler.
			Game1.instance.Window.ClientSizeChanged += OnClientSizeChanged;
			Game1.instance.UnlockOrientation();
			backgroundColor = Color.SkyBlue;
			base.Initialize();
		}
		// 
		// 　終了処理
		//
		public override void Close()
		{
			Game1.instance.Window.ClientSizeChanged -= OnClientSizeChanged;
			if(functions != null){functions.Close();}
			base.Close();
		}
		public override void MenuSelected(MenuObject menu)
		{
			if(menu.name == "stageSubMenu"){
				switch(menu.selectedItem){
				case MenuObject.EnumMenuItems.ButtonExit:
					// With unsaved edits, leaving asks first; answering no does nothing.
					if(isEdit){
						Game1.instance.SetMDialog(new ConfirmDialog(Resource.String.escapeGaredn, Resource.String.message, Resource.String.comYES, Resource.String.comNO,
							()=>{Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToStageGarden;},
							()=>{}));
					}else{
						Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToStageGarden;
					}
					break;
				case MenuObject.EnumMenuItems.ButtonLoad:
					// Reloading replaces the current map, including any unsaved edits, without
					// asking.
					LoadData("garden.map");
					break;
				case MenuObject.EnumMenuItems.ButtonSave:
					SaveData("garden.map");
					break;
				case MenuObject.EnumMenuItems.ButtonClear:
					ResetData();
					break;
				}
			}

		}

		/////////////  Rotation変更時
		private void OnClientSizeChanged(object sender, EventArgs e)
		{
			if(functions != null){functions.Align();}
		}
/////////////////////////////////////////////
// Update  毎フレームｘ１回
		public override void Update(GameTime gameTime)
		{
			float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
			// While a file menu is open, taps, drags and pinches are not handled; only the file
			// menu updates until it loads data or is disabled.
			if(fileMenu != null){
				// 装飾ファイル指定
				fileMenu.Update(elapsedTime);
				if(fileMenu.IsSetLoadData()){
					// データが組み込まれたら反映
					int ptn = objectPen;
					// The loaded file replaces the template for the currently selected object
					// type. Every cell already holding that type gets a fresh clone, so existing
					// placements switch to the new model.
					objTemplate[ptn] = MapObjectBase.Create(ptn, fileMenu.GetFileName(), fileMenu.GetFileDataBytes());
					int max = mapData.floorWidth * mapData.floorHeight;
					for(int i = 0;i < max;i++){
						if(mapData.objectData[i] == ptn){
							Vector3	pos = CalcObjPosition(i);
							MapObjectBase b = MapObjectBase.Clone(objTemplate[ptn]);
							b.SetPosition(pos);
							objMap[i] = b;
						}
					}
					objIcons[ptn].Model = objTemplate[ptn];
					modelview.Model = objTemplate[ptn];
					// 装飾ファイル指定モードを解除
					fileMenu = null;
					stageMenu.OpenMenu();
				}else if(!fileMenu.Enabled){
					// unexpected
					fileMenu = null;
					stageMenu.OpenMenu();
				}
			}else{
				// 通常処理
				TouchStatus ts = Game1.instance.touchStatus;
				Vector2 p1, p2, vd;float vl;float vv;float va;bool multiFinger;
				// 単独タップ判定
				if(ts.TapStat(out p1)){
					// Taps over the preview or the function menu are consumed so they do not also
					// edit the map.
					if(modelview.Contain(p1) || functions.Contain(p1)){
						ts.IgnoreTouchStatus();	// 他の処理で反応しないように
					}else{
						// 判定補完座標を RayのVectorで指定する渋いやり方がなじむが時間もないので
						// カメラ位置、タッチ座標、地上マスを直線的に配置し Intersects
						int place = GetTouchFloor(p1.X, p1.Y);
						// -1 means the ray hit no cell box.
						if(place >= 0){
							int level = mapData.levelData[place];
							switch(pen){
							case (int)PEN.Surface:
								// Cells at level -1 are left untouched by the surface and object
								// pens.
								if(level < 0){break;}
								// Only values strictly between 0 and SURFACE.MAX are written; the
								// whole floor is rebuilt after the change.
								if((surfacePen > (int)(PEN.Null))&&(surfacePen < (int)(SURFACE.MAX))){
									mapData.surfaceData[place] = (byte)(surfacePen);
									cm.Initialize(mapData, Game1.FLOOR_ZOOM);
									isEdit = true;
								}
								break;
							case (int)PEN.Object:
								if(level < 0){break;}
								if(objectPen == 0){
									mapData.objectData[place] = 0;
									objMap[place] = null;
									isEdit = true;
								}else if((objectPen > 0)&&(objectPen < (int)(MapObjectBase.TYPE.MAX))){
									mapData.objectData[place] = (byte)objectPen;
									// Each placement gets its own clone, so cells never share an
									// instance with the template or with each other.
									objMap[place] = MapObjectBase.Clone(objTemplate[objectPen]);
									Vector3 pos = CalcObjPosition(place);
									objMap[place].SetPosition(pos);
									isEdit = true;
								}
								break;
							case (int)PEN.Level:
								// A zero levelPen, before any level icon is chosen, changes
								// nothing.
								if((levelPen > 0)||(levelPen < 0)){
									// Lowering a level-0 cell gives -1, which forces surface 1 and
									// removes the object. Raising such a cell back to 0 turns
									// surface 1 into 2. Levels are capped at 10.
									level += levelPen;
									if(level < 0){
										level = -1;
										mapData.surfaceData[place] = 1;
										mapData.objectData[place] = 0;
										objMap[place] = null;
									}else{
										if(level > 10) {level = 10;}
										if(mapData.surfaceData[place] == 1){mapData.surfaceData[place] = 2;}
									}
									mapData.levelData[place] = (sbyte)level;
									Vector3 newPos = CalcObjPosition(place);
									// Keeps the picking box top at the new height so later taps
									// land on the raised or lowered cell.
									boxMap[place].Max.Z = newPos.Z;
									if(objMap[place]!= null){objMap[place].SetPosition(newPos);}
									cm.Initialize(mapData, Game1.FLOOR_ZOOM);
									isEdit = true;
								}
								break;
							}
						}
					}
				}
				// カメラ移動操作
				if(ts.DragStat(out p1, out p2, out vd, out multiFinger)){
					// A drag goes to the preview or the menu first; only otherwise does it move
					// the camera.
					if(modelview.Drag(p1, vd)||functions.Drag(p1, vd)){
						// 当たっていた対象にリソース利用を移す
						ts.IgnoreTouchStatus();
					}else{
						camera.Drag(vd);
					}
				}
				if(ts.PinchStat(out p1, out vl, out vv, out va, out vd)){
					// ピンチは２点のタッチ状態　　オブジェクトにあたっても特殊操作
					camera.Pinch(vv,va,vd);
				}else{
					camera.Pinch();
				}
				functions.Update(elapsedTime);
				if(modelview.Model != null){
					modelview.Update(elapsedTime);
				}
			}

			int t=0;
			// Templates are updated each frame along with the placed clones; index 0 is skipped
			// because it has no template.
			for(t=1;t<(int)(MapObjectBase.TYPE.MAX);++t){objTemplate[t].Update(elapsedTime);}			// オブジェクトのリソース制御
			int objMax = objMap.Length;
			for(t=0;t<objMax;++t){if(objMap[t] != null){objMap[t].Update(elapsedTime);}}
			// This class never fills the base map-object list, so placed objects are stepped only
			// by the loop above; the base steps cm and the creatures.
			base.Update(gameTime);
			camera.Update(gameTime);
		}
		// 描画 ( ゲームエンジン.Drawから呼び出し当60fps？）
		public override void Draw(int phase)
		{
			if(phase == 0){
				// ３Ｄ描画
				Game1.instance.stageLoader.Cancel(0);
				// Phase 0 draws the placed objects; base.Draw below then draws the floor and
				// creatures in the same phase.
				int i=0;int imax = objMap.Length;
				for(i=0;i<imax;++i)
				{
					if(objMap[i]!=null){objMap[i].Draw();}
				}
			}else if(phase == 1){
				// 背景描画　ＧＬクリア
				Game1.instance.GraphicsDevice.Clear(backgroundColor);
			}else if(phase == 2){
				// ２Ｄ描画
				functions.Draw();
				if(modelview.Model != null){modelview.Draw();}
				if(fileMenu != null){fileMenu.Draw();}
			}
			// Called for every phase; the base does work only in phase 0.
			base.Draw(phase);								// 地形・キャラクタ
		}

/////////////////////////////////////////////
/// utils
		////　地形データ加工
		// 物体表示位置計算
		private Vector3 CalcObjPosition(int c)
		{
			// Inverts row-major indexing. For example, with floorWidth 32, index 70 gives width 6
			// and depth 2, then offset and zoom scaling give world X and Y.
			int width = c % mapData.floorWidth;
			int depth = c / mapData.floorWidth;
			int level = mapData.levelData[c];
            Vector3 vpos;
            vpos.X = (float)(width - mapData.floorOffsetWidth)* Game1.FLOOR_ZOOM;
            vpos.Y = (float)(depth - mapData.floorOffsetHeight)* Game1.FLOOR_ZOOM;
            vpos.Z = (float)(level)* Game1.FLOOR_ZOOM * VoxelUtil.FLOOR_HEIGHT;
			return vpos;
		}
		// 物体表示位置判定
		private int GetTouchFloor(float x, float y)
		{
			// カメラの向き
			Viewport vp = Game1.instance.GraphicsDevice.Viewport;
			Camera camera = Game1.instance.camera;

			Vector3 v1;
			v1.X = x;
			v1.Y = y;
			v1.Z = 0f;
			// Unprojecting the screen point at depth 0 and depth 1 gives points on the near and
			// far planes; their difference is the ray direction.
			Vector3 p1 = vp.Unproject(v1, camera.ProjectionMatrix, camera.ViewMatrix, Matrix.Identity);
			v1.Z = 1f;
			Vector3 d1 = vp.Unproject(v1, camera.ProjectionMatrix, camera.ViewMatrix, Matrix.Identity) - p1;
			d1.Normalize();
			Microsoft.Xna.Framework.Ray r = new Microsoft.Xna.Framework.Ray(p1,d1);

			// 返却値
			int hitIndex = -1;
			// Every cell box is tested and the nearest hit is kept; because the start distance is
			// 10000, hits at that distance or farther are ignored.
			int max = mapData.floorWidth * mapData.floorHeight;
			float?	hitDistance = 10000;
			for(int i = 0;i < max;i++)
			{
				float? dd = r.Intersects(boxMap[i]);
				if(dd != null){
					float? h = (hitDistance ?? 10000f);
					if((dd ?? 0) < (float)h){
						hitDistance = dd;
						hitIndex = i;
					}
				}
			}
			return hitIndex;
		}
		////　ファイルデータ読み書き
		// userdirからまでのパスを組み立てて返す
		private string FilePath{ get{ return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)+"/";} }

		private void LoadData(string fileName)
		{
			// mapData is cleared first so that a missing, unreadable or unparsable file all fall
			// through to the bundled asset; read and parse exceptions are swallowed.
			mapData = null;
			string fullPath = FilePath + fileName;
			// ファイル取り込み
			if(File.Exists(fullPath)){
				try{
					byte[] j = File.ReadAllBytes(fullPath);
					mapData = JsonClass.FromJson<FloorMapData>(JsonClass.UnzipData(j));
				}catch(Exception){
				}
			}
			// 代替
			if(mapData == null){
				string jj = Utils.GetContentFromAsset("map/garden.txt");
				// The asset text is converted to UTF-16 bytes before parsing.
				mapData = JsonClass.FromJson<FloorMapData>(Encoding.Unicode.GetBytes(jj));
			}
			// まず床
			cm = new ObjFloor();
			cm.Initialize(mapData, Game1.FLOOR_ZOOM);
			// 一時使用配列に読み出し
			int max = mapData.floorWidth * mapData.floorHeight;
			// Both arrays are sized to the map, so they match the mapData arrays index for index.
			objMap = new MapObjectBase[max];
			boxMap = new BoundingBox[max];
			int j1 = 0;
			for(int depth = 0;depth < mapData.floorHeight;depth++)
			{
				for(int width = 0;width < mapData.floorWidth; width++)
				{
					Vector3 pos = CalcObjPosition(j1);
					// オブジェクト
					int ptn = mapData.objectData[j1];
					// Codes outside 1 to TYPE.MAX-1 leave the objMap slot empty, while mapData
					// keeps the code.
					if((ptn >0)&&(ptn < (int)(MapObjectBase.TYPE.MAX))){
						MapObjectBase b = MapObjectBase.Clone(objTemplate[ptn]);
						b.SetPosition(pos);
						objMap[j1] = b;
					}else{
						objMap[j1] = null;
					}
					// ヒットテスト
					if((width == 0)||(depth == 0)||(width == mapData.floorWidth-1)||(depth == mapData.floorHeight-1)){
						boxMap[j1] = new BoundingBox(Vector3.Zero, Vector3.Zero);
					}else{
						Vector3[] v1=new Vector3[2];
						// Interior boxes span 10 units either side of the cell centre in X and Y,
						// and run from Z -20 up to the cell's height.
						v1[0] = pos - new Vector3(10,10,0);
						v1[0].Z = -20;
						v1[1] = pos + new Vector3(10,10,0);
						boxMap[j1] = new BoundingBox(v1[0],v1[1]);
					}
					j1++;
				}
				
			}
			// A freshly loaded map starts with no unsaved edits.
			isEdit = false;
		}
		private void SaveData(string fileName)
		{
			// Serialization happens outside the try, so only the write is guarded; if writing
			// fails, isEdit stays set.
			byte[] j = JsonClass.ZipData(JsonClass.ToJson<FloorMapData>(mapData));
			string fullPath = FilePath + fileName;
			try{
				File.WriteAllBytes(fullPath, j);
				isEdit = false;
			}catch(Exception){
			}
		}
		private void ResetData()
		{
			// Restores default templates and icons, and the preview when it shows the type being
			// reset.
			for(int i=1;i<(int)(MapObjectBase.TYPE.MAX);++i){ objTemplate[i] = MapObjectBase.Create(i); objIcons[i].Model = objTemplate[i];
				if(objectPen == i){modelview.Model = objTemplate[i];}
				}
			// Only interior cells are reset, to surface 2, no object and level 0; border cells and
			// their boxes keep their data.
			for(int j=1;j<(mapData.floorHeight-1);++j){
				for(int k=1;k<(mapData.floorWidth-1);++k){
					int index = j * mapData.floorWidth + k;
					Vector3 pos = CalcObjPosition(index);
					mapData.surfaceData[index] = 2;
					mapData.objectData[index] = 0;
					mapData.levelData[index] = 0;
					objMap[index] = null;
					// Puts the picking box top back at ground level to match the reset level.
					boxMap[index].Max.Z = 0;
				}
			}
			cm.Initialize(mapData, Game1.FLOOR_ZOOM);
		}
		/// <summary>
		/// Hides the stage menu and opens a file menu in load mode. Update then routes all input to
		/// it until a file is loaded into the current object type.
		/// </summary>
		private void ModelChange()
		{
			stageMenu.CloseMenu(true);
			fileMenu = new FileMenu();
			fileMenu.Initialize(FileMenu.MODE.LOAD, 0, false, true, true, false, 0);
		}
	}
}
