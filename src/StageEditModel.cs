/*
 * A voxel creature editor. The model lives in parallel flat arrays over a 65³ edit space: colours,
 * part (function block) numbers, half-block masks and sub-block colours. The function blocks
 * themselves are held in creature.objFuncBlock. Each edit changes the arrays, records an undo
 * entry, and calls RefreshCreature, which rebuilds the creature from the arrays. Update serves one
 * layer per frame: the QR view, the core heart menu, the file menu, or palette and touch editing.
 * Saving and QR output cut the central 33³ cube through MakeCharacterData. Loading puts data back
 * with the core at the centre through SetCharacterData. QR scan results come from another thread
 * through fields guarded by scanLock.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Android.Content.PM;
using Android.Support.V4.App;
using Android.Support.V4.Content;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace VelroRa
{
	//=================================================================================================
	// モデル編集 (クリーチャーを作る)
	public class StageEditModel : StageBase
	{
		/// <summary>
		/// With 65 cells per side, CENTER is 32, MODEL_MIN is 32 − 16 = 16 and MODEL_MAX is 48.
		/// That gives 33 placeable cells per axis around the core.
		/// </summary>
		public const int EDIT_BLOCKS = 65;			// 編集空間の一辺 (ObjCreatureの編集モードの大きさ)
		public const int MODEL_BLOCKS = 33;			// 置ける範囲・保存するモデルの一辺
		const int CENTER = EDIT_BLOCKS / 2;			// コアブロックの位置
		const int MODEL_MIN = CENTER - MODEL_BLOCKS / 2;
		const int MODEL_MAX = CENTER + MODEL_BLOCKS / 2;
		/// <summary>
		/// When the undo list is full, setUndo drops the oldest entry to make room for the new one.
		/// </summary>
		const int UNDO_MAX = 300;
		const float CAMERA_DISTANCE = 100.0f;
		const float AXIS_LENGTH = 3.0f;

		private ModelViewCamera camera;
		private MenuObject stageMenu = null;		// 背景メニュー
		private EditPalette palette;				// ツールバー、パレット、機能ブロック
		private ButtonObject closeButton;			// パレット、機能ブロックを閉じる
		private FileMenu fileMenu = null;			// セーブ、ロード
		private TileMenu heartMenu = null;			// コアハートの選択
		private Menu.BitmapView bitmapView = null;	// QRコードの表示
		private List<Android.Graphics.Bitmap> qrPages;
		private int qrPageNo;

		/// <summary>
		/// colorData is the very array editVoxel.originalData (see ResetData). For that reason,
		/// rotation and loading write into it in place instead of replacing it.
		/// </summary>
		private ObjEditableVoxel editVoxel;			// 編集中のボクセルの色 (Data1)
		private byte[] colorData;
		/// <summary>
		/// Holds the function block number for each cell, where 1 is the core and 0 means none.
		/// </summary>
		private byte[] partsData;					// ボクセルのパーツ番号 (Data2)
		/// <summary>
		/// A mask of the sub-blocks present in each cell, bit x + y*2 + z*4. A value of 0 means a
		/// whole block, and 0xff means a block split with all eight sub-blocks present.
		/// </summary>
		private byte[] qblock;						// 半分ブロック
		/// <summary>
		/// Holds eight sub-block colours for each cell, or null when no sub-block has been painted.
		/// </summary>
		private byte[][] qbuf;
		/// <summary>
		/// A copy of the palette's user colours, passed to ObjCreature.Initialize and saved as
		/// UPal.
		/// </summary>
		private byte[] userPal = new byte[EditPalette.MAXUSERPALETTE];
		private ObjCreature creature;				// 編集中のクリーチャー
		private VoxelRoom room;						// 編集空間の枠

		private MyList<StageEditUndo> undoList = new MyList<StageEditUndo>(UNDO_MAX);

		/// <summary>
		/// Set by edits and by scan loads, and cleared by a save or a file load. ExitToTitle asks
		/// for confirmation while it is set.
		/// </summary>
		private bool isEdit = false;				// 編集が行われた時セーブ要請をだす
		private bool showAxis = false;
		private int axisBlockNo = -1;
		/// <summary>
		/// While this is set, a drag pans the look-at point instead of rotating the camera.
		/// </summary>
		private bool moveMode = false;				// ドラッグでカメラの注視点を動かす

		// QRコード読み込み (別スレッドから)
		private object scanLock = new object();
		private bool scanFinished = false;
		private string scanData;
		private int scanError;

		public bool IsEdit
		{
			get { return isEdit; }
			set { isEdit = value; }
		}

/////////////////////////////////////////////
		//初期化
		public StageEditModel()
		{
		}
		public override void Initialize()
		{
			Utils util = Game1.instance.util;
			util.ReCalcWindowSize();
			stageMenu = new MenuObject("stageMenu", null);
			stageMenu.Initialize(EnumPosition.TopRight, EnumDirection.Left, util.marginDP, util.marginDP, MenuObject.EnumMenuAnimation.NoAnimation, MenuObject.EnumMenuAnimation.NoAnimation,
				MenuObject.EnumMenuItems.ButtonMenu, MenuObject.EnumMenuItems.ButtonUndo, MenuObject.EnumMenuItems.ButtonViewMode, MenuObject.EnumMenuItems.ButtonMoveMode);
			MenuObject stageSubMenu = stageMenu.AddSubMenu(MenuObject.EnumMenuItems.ButtonMenu, "stageSubMenu");
			stageSubMenu.Initialize(EnumPosition.BottomCenter, EnumDirection.Down, 0, 0, MenuObject.EnumMenuAnimation.NoAnimation, MenuObject.EnumMenuAnimation.NoAnimation,
				MenuObject.EnumMenuItems.ButtonSave, MenuObject.EnumMenuItems.ButtonLoad, MenuObject.EnumMenuItems.ButtonShopLoad, MenuObject.EnumMenuItems.ButtonClear,
				MenuObject.EnumMenuItems.ButtonExport, MenuObject.EnumMenuItems.ButtonScanQRCode, MenuObject.EnumMenuItems.ButtonBuildQRCode, MenuObject.EnumMenuItems.ButtonExit);
			stageSubMenu.SetModal(true);
			stageSubMenu.SetAutoHide(true);
			Game1.instance.AddRootMenu(stageMenu);
			stageMenu.OpenMenu();

			// The palette has to exist before ResetData, because ResetData sets its core heart and
			// its function blocks.
			palette = new EditPalette();
			palette.Initialize();
			for (int i = 0; i < userPal.Length; i++)
			{
				userPal[i] = (byte)palette.GetUserColor(i);
			}
			closeButton = new ButtonObject();
			closeButton.Initialize("ui/btn_close", 0, 0, util.iconDP, util.iconDP, false);

			// 編集空間
			room = new VoxelRoom(Game1.instance.GraphicsDevice, MODEL_BLOCKS);
			// ResetData creates the arrays and the creature, and RefreshCreature(null) then builds
			// that creature's model.
			ResetData();
			RefreshCreature(null);

			// 光源の向き
			Game1.instance.effect.DirectionalLight = new Vector3(0.2f, 0.2f, -1.0f);

			// カメラ
			StageBase.FloorRange camR;
			// The edit space is drawn with cell CENTER at the origin (compare offs in
			// GetTouchBlock), so a 33-wide range centred on 0 covers the placeable model.
			camR.X = -MODEL_BLOCKS / 2.0f;
			camR.Y = -MODEL_BLOCKS / 2.0f;
			camR.Width = MODEL_BLOCKS;
			camR.Height = MODEL_BLOCKS;
			camera = new ModelViewCamera(camR);
			camera.Reset();
			camera.SetPosition(Vector3.Zero, camera.AngleX, camera.AngleZ, CAMERA_DISTANCE);

			// The handler is removed in Close so that window events stop reaching this stage once
			// it is gone.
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
			if(heartMenu != null){heartMenu.Show = false;}
			if(bitmapView != null){bitmapView.Close();}
			base.Close();
		}
		public override void MenuSelected(MenuObject menu)
		{
			if(menu.name == "stageMenu"){
				switch(menu.selectedItem){
				case MenuObject.EnumMenuItems.ButtonUndo:
					Undo();
					break;
				case MenuObject.EnumMenuItems.ButtonViewMode:
					// Leaving view mode restores the palette's previous state and rebuilds the
					// creature. Entering it hides the close button and the axis display first.
					if(palette.IsViewMode()){
						palette.ChangeStatBack();
						palette.ResetCounter();
						RefreshCreature(null);
					}else{
						closeButton.Hide();
						ShowAxis(false);
						palette.ChangeStat(EditPalette.STAT.VIEW);
					}
					break;
				case MenuObject.EnumMenuItems.ButtonMoveMode:
					moveMode = !moveMode;
					break;
				}
			}else if(menu.name == "stageSubMenu"){
				switch(menu.selectedItem){
				case MenuObject.EnumMenuItems.ButtonExit:
					ExitToTitle();
					break;
				case MenuObject.EnumMenuItems.ButtonSave:
					OpenFileMenu(FileMenu.MODE.SAVE, 0);
					// The save menu is handed the current model, cut to the 33³ cube, before the
					// user picks a slot.
					fileMenu.SetFileDataBytes(MakeSaveString());
					break;
				case MenuObject.EnumMenuItems.ButtonLoad:
					OpenFileMenu(FileMenu.MODE.LOAD, 0);
					break;
				case MenuObject.EnumMenuItems.ButtonShopLoad:
					OpenFileMenu(FileMenu.MODE.SHOP_LOAD, 3);
					break;
				case MenuObject.EnumMenuItems.ButtonClear:
					// The snapshot is serialised JSON taken before ResetData replaces the arrays,
					// so Undo can bring the cleared model back.
					SetUndoSnapshot(StageEditUndo.TYPE_MANYERASEBLOCK);
					ResetData();
					RefreshCreature(null);
					isEdit = true;
					break;
				case MenuObject.EnumMenuItems.ButtonExport:
					// Export and QR scan both go through RequestPermission. When the permission is
					// already granted, the action runs at once; otherwise the permission request
					// is made.
					RequestPermission(Android.Manifest.Permission.WriteExternalStorage, Activity1.PERMISSON_CODE_EXTERNALSTRAGE);
					break;
				case MenuObject.EnumMenuItems.ButtonScanQRCode:
					RequestPermission(Android.Manifest.Permission.Camera, Activity1.PERMISSON_CODE_CAMERA);
					break;
				case MenuObject.EnumMenuItems.ButtonBuildQRCode:
					BuildQRCode();
					break;
				}
			}
		}

		/////////////  Rotation変更時
		private void OnClientSizeChanged(object sender, EventArgs e)
		{
			// Initialize rebuilds the palette layout for the new window size. The current function
			// blocks and heart are then given to it again, and the close button is hidden.
			palette.Initialize();
			palette.SetObjFuncBlock(creature.objFuncBlock);
			palette.CoreHeartId = creature.CoreHeartId;
			closeButton.Hide();
			if(bitmapView != null){bitmapView.Align();}
		}
/////////////////////////////////////////////
// Update  毎フレームｘ１回
		public override void Update(GameTime gameTime)
		{
			float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
			TouchStatus ts = Game1.instance.touchStatus;
			Vector2 p1, p2, vd;float vl;float vv;float va;bool released;

			// QRコード読み込み結果
			lock(scanLock){
				// Each scan result is taken only once. An error code is shown as a toast, and
				// loaded data marks the model edited because it has not been saved yet.
				if(scanFinished){
					scanFinished = false;
					if(scanError != 0){
						Utils.Toast(scanError);
					}else if(scanData != null){
						if(LoadString(scanData)){
							isEdit = true;
						}else{
							Utils.Toast(Resource.String.toast_qrerror2);
						}
					}
				}
			}

			// Only one layer takes input per frame, in this order: QR view, heart menu, file menu,
			// editing. A tap inside the QR view is consumed here.
			if(bitmapView != null){
				// QRコード表示中
				if(ts.TapStat(out p1) && bitmapView.Contain(p1)){
					ts.IgnoreTouchStatus();
				}
			}else if(heartMenu != null){
				// コアハート選択
				if(heartMenu.Update()){
					int id = heartMenu.SelectedId;
					if(id >= 0){
						creature.CoreHeartId = id;
						palette.CoreHeartId = id;
						if(id > 0){PlaySound(id);}
						isEdit = true;
					}
					heartMenu.Show = false;
					heartMenu = null;
					stageMenu.OpenMenu();
				}
			}else if(fileMenu != null){
				// ファイル
				if(fileMenu.Enabled){
					fileMenu.Update(elapsedTime);
				}else{
					if(fileMenu.IsSaved()){
						isEdit = false;
					}
					if(fileMenu.IsSetLoadData()){
						LoadString(fileMenu.GetFileDataBytes());
					}
					fileMenu = null;
					stageMenu.OpenMenu();
				}
			}else{
				// 編集
				palette.Update(this);
				int no;
				// The function block the palette targets is the one whose axes DrawAxis shows.
				if(palette.TargetFunctionBlock(out no)){
					axisBlockNo = no;
				}
				if(palette.isUserColorPaletteChanged()){
					for(int i = 0; i < userPal.Length; i++){
						userPal[i] = (byte)palette.GetUserColor(i);
					}
					RefreshCreature(null);
				}
				if(palette.IsModifyFunctionBlockTree()){
					ModifyFunctionBlockTree();
				}
				// A tap first goes to the close button, which steps the palette back and hides the
				// button and axes once no function block is shown. Any other tap edits the model.
				// Either way, the tap is consumed.
				if(ts.TapStat(out p1)){
					if(closeButton.isShow() && closeButton.Contains(p1)){
						palette.ChangeStatBack();
						if(!palette.showFunctionBlock){
							closeButton.Hide();
							ShowAxis(false);
						}
					}else{
						TapModel(p1);
					}
					ts.IgnoreTouchStatus();
				}
				// カメラ移動操作
				if(ts.DragStat(out p1, out p2, out vd, out released)){
					if(moveMode){
						// Pans in the camera's screen plane: x is the camera's right and y is
						// Direction × x. Scale is Distance divided by screen height, so at
						// distance 100 on a 1000 px screen, a 50 px drag moves the look-at point 5
						// units.
						Matrix mat = Matrix.CreateWorld(Vector3.Zero, camera.Direction, Vector3.UnitZ);
						Vector3 x = Vector3.Transform(Vector3.UnitX, mat);
						Vector3 y = Vector3.Cross(camera.Direction, x);
						float scale = camera.Distance / Game1.instance.util.screenHeightPX;
						camera.SetPosition(camera.LookAt + x * vd.X * scale + y * vd.Y * scale);
					}else{
						camera.Drag(vd);
					}
				}
				if(ts.PinchStat(out p1, out vl, out vv, out va, out vd)){
					camera.Pinch(vv, va, vd);
				}else{
					camera.Pinch();
				}
				GamePadState gp = Game1.instance.padStatus;
				if(gp.IsConnected && gp.IsButtonDown(Buttons.Back)){
					ExitToTitle();
				}
			}

			// The creature, the stage and the camera are updated on every frame, whichever layer
			// is active.
			creature.Update(elapsedTime);
			base.Update(gameTime);
			camera.Update(gameTime);
		}
		// 描画
		public override void Draw(int phase)
		{
			if(phase == 0){
				// ３Ｄ描画
				Game1.instance.stageLoader.Cancel(0);
				// The edit room frame is drawn with editVoxel's world matrix next to the creature.
				creature.Draw();
				Game1.instance.AddDrawModel(editVoxel.world, room, editVoxel);
			}else if(phase == 1){
				// 背景描画　ＧＬクリア
				Game1.instance.GraphicsDevice.Clear(backgroundColor);
			}else if(phase == 2){
				// ２Ｄ描画
				if(showAxis){DrawAxis();}
				if(fileMenu != null){
					fileMenu.Draw();
				}else if(heartMenu != null){
					heartMenu.Draw();
				}else if(bitmapView != null){
					bitmapView.Draw();
				}else{
					palette.Draw();
					if(closeButton.isShow()){
						SpriteBatch sp = Game1.instance.spriteBatch;
						sp.Begin();
						closeButton.Draw(sp);
						sp.End();
					}
				}
			}
			base.Draw(phase);
		}

/////////////////////////////////////////////
/// EditPaletteから
		// 選択中の機能ブロックの軸の表示
		public void ShowAxis(bool tf)
		{
			showAxis = tf;
		}
		// パレット・機能ブロックの閉じるボタン
		public void OpenCloseButton(float x, float y, bool open)
		{
			Utils util = Game1.instance.util;
			closeButton.X = (int)x;
			closeButton.Y = (int)y;
			closeButton.Width = (int)util.iconPX;
			closeButton.Height = (int)util.iconPX;
			if(open){closeButton.Show();}else{closeButton.Hide();}
		}
		// 編集データからクリーチャーを作り直す
		public void RefreshCreature(ObjCreature obj)
		{
			// Passing null rebuilds the edited creature. The full 65³ arrays are used with the
			// core at CENTER, and the creature is placed at the identity world.
			if(obj == null){obj = creature;}
			obj.SetSurfaceLine(true);
			obj.Initialize(true, 1, colorData, partsData, qblock, qbuf, userPal, null,
				new VectorInt3(EDIT_BLOCKS, EDIT_BLOCKS, EDIT_BLOCKS), new VectorInt3(CENTER, CENTER, CENTER), true);
			obj.worldTranslation = Matrix.Identity;
			obj.UpdateTranslation();
		}
		// 指定のパーツ以外を枠線だけにする (tf:指定のパーツを枠線にする)
		public void SetTransparentParts(ObjCreature obj, int partsNo, bool tf)
		{
			if(obj == null){obj = creature;}
			// partsNo on the object is one-based, while the argument is zero-based. With tf true,
			// only that part is drawn as lines; with tf false, every other part is. The call
			// recurses through all children.
			obj.model.LineOnly(obj.partsNo - 1 == partsNo ? tf : !tf);
			for(int i = 0; i < obj.childList.Count; i++){
				SetTransparentParts(obj.childList[i], partsNo, tf);
			}
		}
		// undo記録
		public void setUndo(int undoType, int position, byte value, int param, bool continueFlag, byte[] paramBytes)
		{
			StageEditUndo undo;
			// GetObject fails only when all UNDO_MAX entries are in use. The oldest entry is then
			// freed and taken again. param[0] holds the byte value and param[1] the int value.
			if(!undoList.GetObject(out undo)){
				// 一杯なら古いものから捨てる
				undoList.RemoveObject(undoList.First());
				undoList.GetObject(out undo);
			}
			undo.undoType = undoType;
			undo.position = position;
			undo.param[0] = value;
			undo.param[1] = param;
			undo.continueFlag = continueFlag;
			undo.paramBytes = paramBytes;
		}
		// コアを中心にZ軸回りに90度回す (dir 1:左 -1:右)
		public void DataRotationZ(int dir, bool undo)
		{
			// Rotation turns each filled cell about the vertical line through the core. Fresh
			// arrays start empty, so cells that were not filled stay empty after rotation.
			int len = colorData.Length;
			byte[] c2 = new byte[len];
			byte[] p2 = new byte[len];
			byte[] q2 = new byte[len];
			byte[][] b2 = new byte[len][];
			for(int z = 0; z < EDIT_BLOCKS; z++){
				for(int y = 0; y < EDIT_BLOCKS; y++){
					for(int x = 0; x < EDIT_BLOCKS; x++){
						int i = Index(x, y, z);
						if(colorData[i] == 0){continue;}
						int j = Index(RotateX(x, y, dir), RotateY(x, y, dir), z);
						c2[j] = colorData[i];
						p2[j] = partsData[i];
						// Both the half-block mask and each sub-block colour move to the rotated
						// sub-block index, so that they stay consistent with the rotated cell.
						q2[j] = (byte)RotateHalfBlock(qblock[i], dir, false);
						if(qbuf[i] != null){
							b2[j] = new byte[8];
							for(int k = 0; k < 8; k++){b2[j][RotateHalfBlock(1 << k, dir, true)] = qbuf[i][k];}
						}
					}
				}
			}
			// colorData is copied in place to keep it shared with editVoxel, while the other
			// arrays are simply replaced.
			Array.Copy(c2, colorData, len);
			partsData = p2;
			qblock = q2;
			qbuf = b2;
			// Each active function block has its position and axes turned the same way as the
			// cells.
			foreach(ObjFuncBlock b in creature.objFuncBlock){
				if(b != null && b.blockId > 0){
					VectorInt3 v = b.partsPosition;
					b.partsPosition = new VectorInt3(RotateX(v.X, v.Y, dir), RotateY(v.X, v.Y, dir), v.Z);
					b.ChangeAxisXtoY(dir);
				}
			}
			// Undo calls this with the opposite dir and with undo false, so undoing a rotation
			// records nothing new.
			if(undo){
				setUndo(StageEditUndo.TYPE_ROTATION, 0, 0, dir, false, null);
			}
			RefreshCreature(null);
		}
		// コアハートの選択
		public void OpenCoreHeartMenu()
		{
			CoreHeart ch = Game1.instance.coreHeart;
			heartMenu = new TileMenu();
			// Entry 0 has no name and uses the palette's texture. Entries 1 to Count come from
			// CoreHeart and may be disabled.
			heartMenu.AddItem(0, "", palette.TexCoreHeart);
			for(int i = 1; i <= ch.Count(); i++){
				heartMenu.AddItem(i, ch.GetName(i), ch.GetTexture(i), ch.IsEnable(i));
			}
			heartMenu.Show = true;
			stageMenu.CloseMenu(true);
		}
/////////////////////////////////////////////
/// Activity1から (権限の許可後)
		// QRコードを読み込む
		public void ScanQRCode()
		{
			QRCodeUtil qr = new QRCodeUtil();
			// The callback only stores the result under the lock. Update shows or loads it on its
			// next frame.
			qr.OnScanCompleted = (data, error) => {
				lock(scanLock){
					scanData = data;
					scanError = error;
					scanFinished = true;
				}
			};
			qr.Scan();
		}
		// Collada(.dae)に書き出す
		public void BuildExporter()
		{
			DaeExporter exporter = new DaeExporter();
			// The export uses a separate creature built from the same arrays, with function blocks
			// copied, so the edited creature is left untouched. The file name is VelroRa followed
			// by the current time.
			ObjCreature obj = new ObjCreature();
			obj.CopyFuncBlock(creature);
			obj.Initialize(false, 1, colorData, partsData, qblock, qbuf, userPal, null,
				new VectorInt3(EDIT_BLOCKS, EDIT_BLOCKS, EDIT_BLOCKS), new VectorInt3(CENTER, CENTER, CENTER), false, exporter);
			obj.worldTranslation = Matrix.Identity;
			obj.UpdateTranslation();
			obj.DrawForExporter(exporter);
			string path = exporter.Export("VelroRa" + DateTime.Now.ToString("yyyyMMddHHmmss"));
			if(path != null){
				Utils.Toast(path, true);
			}else{
				Utils.Toast(Resource.String.NotSaved);
			}
		}

/////////////////////////////////////////////
/// utils
		private int Index(int x, int y, int z)
		{
			// x varies fastest. For example, (1,2,3) gives (3·65 + 2)·65 + 1 = 12806.
			return (z * EDIT_BLOCKS + y) * EDIT_BLOCKS + x;
		}
		private int RotateX(int x, int y, int dir)
		{
			// With dir > 0, (x,y) becomes (2·CENTER − y, x); with CENTER 32, (40,32) becomes
			// (32,40). With dir < 0, (x,y) becomes (y, 2·CENTER − x). These together are RotateX
			// and RotateY.
			return dir > 0 ? CENTER * 2 - y : y;
		}
		private int RotateY(int x, int y, int dir)
		{
			return dir > 0 ? x : CENTER * 2 - x;
		}
		// 半分ブロックの小ブロック (bit: x + y*2 + z*4) を回す。bitNo:回した番号を返す
		private int RotateHalfBlock(int mask, int dir, bool bitNo)
		{
			int rt = 0;
			for(int k = 0; k < 8; k++){
				if((mask & (1 << k)) == 0){continue;}
				int x = k & 1, y = (k >> 1) & 1, z = k >> 2;
				// Sub-blocks turn like cells: dir > 0 maps (x,y) to (1 − y, x), and z is
				// unchanged. For example, k = 1 (x 1, y 0) becomes 1 + 2 = 3. With bitNo set, the
				// new index of the lowest set bit is returned, which is how callers map single bit
				// k.
				int n = (dir > 0) ? (1 - y) + x * 2 + z * 4 : y + (1 - x) * 2 + z * 4;
				if(bitNo){return n;}
				rt |= 1 << n;
			}
			return rt;
		}
		// 置ける範囲か
		private bool InModel(int x, int y, int z)
		{
			// Inclusive on both ends: 16 to 48 on each axis.
			return x >= MODEL_MIN && y >= MODEL_MIN && z >= MODEL_MIN && x <= MODEL_MAX && y <= MODEL_MAX && z <= MODEL_MAX;
		}
		// 位置にある機能ブロック
		private int FindFuncBlock(int pos)
		{
			ObjFuncBlock[] blk = creature.objFuncBlock;
			for(int i = 0; i < ObjCreature.MAXFUNCTIONBLOCK; i++){
				// Returns an index into objFuncBlock, which is the block number minus 1, or -1.
				// Index 0 is block 1, the core.
				if(blk[i] != null && blk[i].blockId > 0 && Index(blk[i].partsPosition.X, blk[i].partsPosition.Y, blk[i].partsPosition.Z) == pos){
					return i;
				}
			}
			return -1;
		}
		// 権限があればそのまま、なければ求める (結果はActivity1.OnRequestPermissionsResult)
		private void RequestPermission(string permission, int requestCode)
		{
			// Without the permission, the request is made and nothing more happens here. With it,
			// the camera code starts the scan, and any other code starts the export.
			if((int)ContextCompat.CheckSelfPermission(Game.Activity, permission) != (int)Permission.Granted){
				ActivityCompat.RequestPermissions(Game.Activity, new string[]{ permission }, requestCode);
			}else if(requestCode == Activity1.PERMISSON_CODE_CAMERA){
				ScanQRCode();
			}else{
				BuildExporter();
			}
		}
		// タイトルへ戻る (未保存の編集があれば確認する)
		private void ExitToTitle()
		{
			if(isEdit){
				// The title signal is raised only on YES. NO does nothing.
				Game1.instance.SetMDialog(new ConfirmDialog(Resource.String.ui_text_mdialog_common_comment, Resource.String.message, Resource.String.comYES, Resource.String.comNO,
					()=>{Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToTitle;},
					()=>{}));
			}else{
				Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToTitle;
			}
		}
		private void OpenFileMenu(FileMenu.MODE mode, int connection)
		{
			stageMenu.CloseMenu(true);
			fileMenu = new FileMenu();
			// The last flag is true only for saving.
			fileMenu.Initialize(mode, connection, false, true, true, mode == FileMenu.MODE.SAVE);
		}
		// QRコードを作って１枚ずつ表示
		private void BuildQRCode()
		{
			Utils util = Game1.instance.util;
			// Each QR page is square, with a side of the smaller screen dimension minus three
			// icons. Encode may split the save string over several pages.
			int size = (int)(Math.Min(util.screenWidthPX, util.screenHeightPX) - util.iconPX * 3);
			qrPages = new QRCodeUtil().Encode(MakeSaveString(), size);
			qrPageNo = 0;
			stageMenu.CloseMenu(true);
			ShowQRCode();
		}
		private void ShowQRCode()
		{
			Utils util = Game1.instance.util;
			// Each close of the view shows the next page. After the last page, the view and the
			// pages are dropped and the stage menu is reopened.
			if(qrPageNo >= qrPages.Count){
				bitmapView = null;
				qrPages = null;
				stageMenu.OpenMenu();
				return;
			}
			int size = (int)(Math.Min(util.screenWidthPX, util.screenHeightPX) - util.iconPX * 3);
			Rectangle r = new Rectangle((int)(util.screenWidthPX - size) / 2, (int)(util.screenHeightPX - size) / 2, size, size);
			bitmapView = new Menu.BitmapView(r, Color.White, qrPages[qrPageNo], ()=>{qrPageNo++; ShowQRCode();});
			bitmapView.Align();
			// The page number, such as "2/3", is shown only when there is more than one page.
			if(qrPages.Count > 1){
				Utils.Toast((qrPageNo + 1) + "/" + qrPages.Count);
			}
		}
		// 軸の表示
		private void DrawAxis()
		{
			ObjFuncBlock[] blk = creature.objFuncBlock;
			// Nothing is drawn unless the targeted slot holds an active block.
			if(axisBlockNo < 0 || blk[axisBlockNo] == null || blk[axisBlockNo].blockId == 0){return;}
			GraphicsDevice g = Game1.instance.GraphicsDevice;
			BasicEffect e = Game1.instance.noLightningEffect;
			VertexPositionColor[] v = new VertexPositionColor[]{
				new VertexPositionColor(Vector3.Zero, Color.Red), new VertexPositionColor(Vector3.UnitX * AXIS_LENGTH, Color.Red),
				new VertexPositionColor(Vector3.Zero, Color.Lime), new VertexPositionColor(Vector3.UnitY * AXIS_LENGTH, Color.Lime),
				new VertexPositionColor(Vector3.Zero, Color.Blue), new VertexPositionColor(Vector3.UnitZ * AXIS_LENGTH, Color.Blue),
			};
			// Draws red X, lime Y and blue Z lines of length 3 in the block's world space, with
			// depth testing off so they show through the model. The shared effect's texture,
			// vertex colour and world settings are restored afterwards.
			bool tex = e.TextureEnabled;
			e.TextureEnabled = false;
			e.VertexColorEnabled = true;
			e.World = blk[axisBlockNo].world;
			g.DepthStencilState = DepthStencilState.None;
			foreach(EffectPass pass in e.CurrentTechnique.Passes){
				pass.Apply();
				g.DrawUserPrimitives(PrimitiveType.LineList, v, 0, 3);
			}
			g.DepthStencilState = DepthStencilState.Default;
			e.VertexColorEnabled = false;
			e.TextureEnabled = tex;
			e.World = Matrix.Identity;
		}

/////////////////////////////////////////////
/// 編集
		// タップしたボクセルと面
		private int GetTouchBlock(Vector2 pos, out VectorInt3 face, out int q)
		{
			int u, qtap;
			Camera cam = Game1.instance.camera;
			GraphicsDevice g = Game1.instance.GraphicsDevice;
			Vector3 offs = new Vector3(CENTER, CENTER, CENTER);
			// The helper gives the hit cell index (or a negative value) and the sub-block q. The
			// face is worked out here afterwards.
			int hit = Game1.instance.util.getTouchObjectByArray2(colorData, qblock, false, 1.0f, EDIT_BLOCKS, EDIT_BLOCKS, EDIT_BLOCKS, Matrix.Identity,
				offs, g, cam, (int)pos.X, (int)pos.Y, out u, out q, out qtap);
			face = new VectorInt3(0, 0, 0);
			if(hit < 0){return hit;}
			// ボクセルの箱とタップの直線の交点で面を決める
			Vector3 near = g.Viewport.Unproject(new Vector3(pos, 0), cam.ProjectionMatrix, cam.ViewMatrix, Matrix.Identity);
			Vector3 far = g.Viewport.Unproject(new Vector3(pos, 1), cam.ProjectionMatrix, cam.ViewMatrix, Matrix.Identity);
			Ray ray = new Ray(near, Vector3.Normalize(far - near));
			// c is the hit cell's centre in world space, where cell CENTER sits at the origin.
			Vector3 c = new Vector3(hit % EDIT_BLOCKS, (hit / EDIT_BLOCKS) % EDIT_BLOCKS, hit / (EDIT_BLOCKS * EDIT_BLOCKS)) - offs;
			float? d = ray.Intersects(new BoundingBox(c - new Vector3(0.5f), c + new Vector3(0.5f)));
			// The axis with the largest offset from the cell centre to the hit point names the
			// face. For example, (0.5, 0.1, −0.2) gives +X. If the ray misses the box, the face
			// toward the viewer is used.
			Vector3 v = d.HasValue ? ray.Position + ray.Direction * d.Value - c : -ray.Direction;
			if(Math.Abs(v.X) >= Math.Abs(v.Y) && Math.Abs(v.X) >= Math.Abs(v.Z)){
				face.X = v.X > 0 ? 1 : -1;
			}else if(Math.Abs(v.Y) >= Math.Abs(v.Z)){
				face.Y = v.Y > 0 ? 1 : -1;
			}else{
				face.Z = v.Z > 0 ? 1 : -1;
			}
			return hit;
		}
		// モデルのタップ
		private void TapModel(Vector2 pos)
		{
			VectorInt3 face;
			int q;
			int hit = GetTouchBlock(pos, out face, out q);
			if(hit < 0){return;}
			if(palette.IsFunctionTreeMode()){
				// 機能ツリーでパーツを選ぶ
				if(partsData[hit] > 0){palette.SelectFunctionTreeNode(this, partsData[hit] - 1);}
				return;
			}
			if(closeButton.isShow() || palette.IsViewMode()){return;}
			// Colour codes from 128 upward refer to user palette slots, and this is the selected
			// slot.
			byte color = (byte)(128 + palette.GetUserSelectedPaletteNo());
			bool done;
			if(palette.isEraseBlockSelected()){
				done = EraseBlock(hit);
			}else if(palette.isPaintSelected()){
				done = PaintBlock(hit, q, color);
			}else if(palette.isQEraseBlockSelected()){
				done = SawBlock(hit, q);
			}else{
				// New blocks go in the neighbouring cell across the tapped face, must lie within
				// InModel, and join the tapped cell's part.
				int x = hit % EDIT_BLOCKS + face.X;
				int y = (hit / EDIT_BLOCKS) % EDIT_BLOCKS + face.Y;
				int z = hit / (EDIT_BLOCKS * EDIT_BLOCKS) + face.Z;
				done = InModel(x, y, z) && PutBlock(Index(x, y, z), color, partsData[hit], palette.isFuncBlockSelected());
			}
			if(done){
				RefreshCreature(null);
				isEdit = true;
			}
		}
		// ボクセルを置く (func:機能ブロック)
		internal bool PutBlock(int pos, byte color, int parts, bool func)
		{
			// An occupied cell is refused. A function block needs a free slot n. That slot gets
			// block number n + 1, its parent is the tapped part, and the new cell belongs to it.
			// For example, slot 4 gives block 5 and partsData 5.
			if(colorData[pos] != 0){return false;}
			int fb = 0;
			if(func){
				int n = creature.GetUnusedFunctionBlock();
				if(n < 0){return false;}
				ObjFuncBlock b = creature.objFuncBlock[n];
				b.InitAttrParams();
				b.blockId = n + 1;
				b.attrib = EnumObjectAttibute.None;
				b.parentFunctionBlockId = parts;
				b.partsPosition = new VectorInt3(pos % EDIT_BLOCKS, (pos / EDIT_BLOCKS) % EDIT_BLOCKS, pos / (EDIT_BLOCKS * EDIT_BLOCKS));
				b.ChangeColor(Utils.GetRealPallette(userPal, color));
				fb = n + 1;
				parts = fb;
			}
			colorData[pos] = color;
			partsData[pos] = (byte)parts;
			qblock[pos] = 0;
			qbuf[pos] = null;
			// param carries the new block number (0 for an ordinary block) so Undo can free the
			// slot.
			setUndo(StageEditUndo.TYPE_PUTBLOCK, pos, 0, fb, false, null);
			return true;
		}
		// ボクセルを消す (機能ブロックはパーツを親に戻して消す)
		internal bool EraseBlock(int pos)
		{
			// An empty cell is refused, and so is the core cell.
			if(colorData[pos] == 0 || pos == Index(CENTER, CENTER, CENTER)){return false;}
			int fb = FindFuncBlock(pos);
			// Index 0 is the core and is excluded by the check above, so a positive index means a
			// function block. Erasing one changes the tree, so the whole model is snapshotted.
			if(fb > 0){
				SetUndoSnapshot(StageEditUndo.TYPE_ERASEFUNCBLOCK);
				RemoveFunctionBlock(fb);
			}else{
				// Part and mask are packed as parts | mask << 8. For example, part 3 with mask
				// 0x0f gives 0x0f03. The sub-block colours are kept by reference.
				setUndo(StageEditUndo.TYPE_ERASEBLOCK, pos, colorData[pos], partsData[pos] | (qblock[pos] << 8), false, qbuf[pos]);
			}
			colorData[pos] = 0;
			partsData[pos] = 0;
			qblock[pos] = 0;
			qbuf[pos] = null;
			return true;
		}
		// 色を塗る (半分ブロックは小ブロックを塗る)
		internal bool PaintBlock(int pos, int q, byte color)
		{
			// For a half block, only sub-block q is painted, and a copy of the old colours (or
			// null) is recorded. A whole block records its old colour. Painting the same colour
			// again changes nothing.
			if(qblock[pos] != 0){
				byte[] old = qbuf[pos];
				if(old != null && old[q] == color){return false;}
				setUndo(StageEditUndo.TYPE_PAINTHALFBLOCK, pos, 0, q, false, old == null ? null : (byte[])old.Clone());
				if(qbuf[pos] == null){qbuf[pos] = new byte[8];}
				qbuf[pos][q] = color;
				return true;
			}
			if(colorData[pos] == color){return false;}
			setUndo(StageEditUndo.TYPE_PAINTBLOCK, pos, colorData[pos], 0, false, null);
			colorData[pos] = color;
			return true;
		}
		// のこぎり: ブロックを半分ブロックに割る、半分ブロックの小ブロックを消す
		internal bool SawBlock(int pos, int q)
		{
			// Any function block cell, the core included, is refused. The first cut splits a whole
			// block into all eight sub-blocks. Each later cut removes sub-block q, and removing
			// the last one empties the cell.
			if(FindFuncBlock(pos) >= 0){return false;}
			if(qblock[pos] == 0){
				setUndo(StageEditUndo.TYPE_SPLITHALFBLOCK, pos, 0, 0, false, null);
				qblock[pos] = 0xff;
				return true;
			}
			// param[0] holds the old mask and param[1] holds colour | parts << 8.
			setUndo(StageEditUndo.TYPE_ERASEHALFBLOCK, pos, qblock[pos], colorData[pos] | (partsData[pos] << 8), false, qbuf[pos]);
			qblock[pos] = (byte)(qblock[pos] & ~(1 << q));
			if(qblock[pos] == 0){
				colorData[pos] = 0;
				partsData[pos] = 0;
				qbuf[pos] = null;
			}
			return true;
		}
		// 機能ブロックを普通のブロックにする (パーツと子は親へ)
		private void RemoveFunctionBlock(int fb)
		{
			ObjFuncBlock[] blk = creature.objFuncBlock;
			// fb is the slot index, and block numbers are one higher. The block's cells and its
			// child blocks pass to its parent, and its cells keep their colour as ordinary blocks.
			int no = fb + 1;
			int parent = blk[fb].parentFunctionBlockId;
			for(int i = 0; i < partsData.Length; i++){
				if(partsData[i] == no){partsData[i] = (byte)parent;}
			}
			for(int i = 0; i < ObjCreature.MAXFUNCTIONBLOCK; i++){
				if(blk[i] != null && blk[i].blockId > 0 && blk[i].parentFunctionBlockId == no){blk[i].parentFunctionBlockId = parent;}
			}
			blk[fb].blockId = 0;
		}
		// 機能ツリーの変更 (つなぎ替え、普通のブロックに戻す、鏡写し)
		private void ModifyFunctionBlockTree()
		{
			int func, sel, tgt;
			palette.GetModifyFunctionBlockTreeInfo(out func, out sel, out tgt);
			ObjFuncBlock[] blk = creature.objFuncBlock;
			// Values of 1000 or more are brought down by 1000 before use. Slot 0, the core, and
			// inactive slots cannot be changed.
			if(sel >= 1000){sel -= 1000;}
			if(sel <= 0 || sel >= ObjCreature.MAXFUNCTIONBLOCK || blk[sel] == null || blk[sel].blockId == 0){return;}
			switch((FunctionTreeArea.Function)func){
			case FunctionTreeArea.Function.Translate:
				// Reparenting is refused when tgt is sel itself or lies below it, since that would
				// make a cycle.
				if(tgt < 0 || IsDescendant(tgt, sel)){return;}
				SetUndoSnapshot(StageEditUndo.TYPE_FUNKBLOCKRELATION);
				blk[sel].parentFunctionBlockId = tgt + 1;
				break;
			case FunctionTreeArea.Function.RemoveFuncBlock:
				SetUndoSnapshot(StageEditUndo.TYPE_FUNCTONORMAL);
				RemoveFunctionBlock(sel);
				break;
			case FunctionTreeArea.Function.Mirror:
				if(!MirrorFunctionBlock(sel)){return;}
				break;
			default:
				return;
			}
			// Every change that succeeds rebuilds the creature, gives the palette the blocks, and
			// returns it to the function tree.
			isEdit = true;
			RefreshCreature(null);
			palette.SetObjFuncBlock(blk);
			palette.ChangeStat(EditPalette.STAT.FUNCTION_TREE);
		}
		// tgtがselかselの子孫か
		private bool IsDescendant(int tgt, int sel)
		{
			ObjFuncBlock[] blk = creature.objFuncBlock;
			// Walks up from tgt through parent numbers until it meets sel, the core (index 0) or
			// an empty slot. n limits the walk to MAXFUNCTIONBLOCK steps.
			for(int i = tgt, n = 0; i >= 0 && n < ObjCreature.MAXFUNCTIONBLOCK; n++){
				if(i == sel){return true;}
				if(i == 0 || blk[i] == null){break;}
				i = blk[i].parentFunctionBlockId - 1;
			}
			return false;
		}
		// パーツと子パーツをコアのX位置で鏡写しにして足す
		private bool MirrorFunctionBlock(int sel)
		{
			ObjFuncBlock[] blk = creature.objFuncBlock;
			List<int> tree = new List<int>();
			tree.Add(sel);
			// Collects sel and its descendants in breadth-first order while the list grows, so
			// every parent comes before its children. The mapping below relies on this order.
			for(int t = 0; t < tree.Count; t++){
				for(int i = 0; i < ObjCreature.MAXFUNCTIONBLOCK; i++){
					if(blk[i] != null && blk[i].blockId > 0 && blk[i].parentFunctionBlockId == tree[t] + 1){tree.Add(i);}
				}
			}
			// Checks run before anything changes: there must be enough free slots, and each
			// mirrored block position must be off the core plane and empty. Mirrored x is 2·CENTER
			// − x, so 40 becomes 24.
			if(tree.Count > creature.GetUnusedFunctionBlockCount()){return false;}
			foreach(int t in tree){
				VectorInt3 v = blk[t].partsPosition;
				if(v.X == CENTER || colorData[Index(CENTER * 2 - v.X, v.Y, v.Z)] != 0){return false;}
			}
			SetUndoSnapshot(StageEditUndo.TYPE_MIRROR);
			int[] newNo = new int[ObjCreature.MAXFUNCTIONBLOCK];
			foreach(int t in tree){
				int n = creature.GetUnusedFunctionBlock();
				ObjFuncBlock b = blk[n];
				b.InitAttrParams();
				b.CopyParams(blk[t]);
				b.blockId = n + 1;
				// The mirrored root hangs from sel's parent. Every other mirrored block hangs from
				// the mirrored copy of its own parent, looked up through newNo, which maps old
				// slot to new block number.
				b.parentFunctionBlockId = (t == sel) ? blk[sel].parentFunctionBlockId : newNo[blk[t].parentFunctionBlockId - 1];
				VectorInt3 v = blk[t].partsPosition;
				b.partsPosition = new VectorInt3(CENTER * 2 - v.X, v.Y, v.Z);
				b.ChangeColor(blk[t].paletteNo);
				newNo[t] = n + 1;
			}
			for(int z = 0; z < EDIT_BLOCKS; z++){
				for(int y = 0; y < EDIT_BLOCKS; y++){
					for(int x = 0; x < EDIT_BLOCKS; x++){
						int i = Index(x, y, z);
						// Only cells of the mirrored parts are copied, and only into empty target
						// cells.
						if(colorData[i] == 0 || partsData[i] == 0 || newNo[partsData[i] - 1] == 0){continue;}
						int j = Index(CENTER * 2 - x, y, z);
						if(colorData[j] != 0){continue;}
						colorData[j] = colorData[i];
						partsData[j] = (byte)newNo[partsData[i] - 1];
						qblock[j] = 0;
						qbuf[j] = null;
						if(qblock[i] != 0){
							qbuf[j] = qbuf[i] == null ? null : new byte[8];
							for(int k = 0; k < 8; k++){
								// k ^ 1 flips a sub-block's x bit, which mirrors both the mask and
								// the sub-block colours.
								int m = (k ^ 1);
								if((qblock[i] & (1 << k)) != 0){qblock[j] |= (byte)(1 << m);}
								if(qbuf[i] != null){qbuf[j][m] = qbuf[i][k];}
							}
						}
					}
				}
			}
			return true;
		}

/////////////////////////////////////////////
/// undo
		// 全体を記録する
		private void SetUndoSnapshot(int type)
		{
			// Stores the whole 65³ space as JSON in paramBytes. Undo's default case restores it.
			setUndo(type, 0, 0, 0, false, JsonClass.ToJson<VoxelCharacterData>(MakeCharacterData(0, EDIT_BLOCKS)));
		}
		// 最後の編集を戻す (continueFlagが立っていれば前の記録も続けて戻す)
		internal void Undo()
		{
			bool cont = true;
			// Entries are undone from the newest backwards, continuing while continueFlag is set.
			// The creature is rebuilt once at the end, even if the list was empty.
			while(cont && undoList.Count > 0){
				StageEditUndo undo = undoList.Last();
				cont = undo.continueFlag;
				int pos = undo.position;
				switch(undo.undoType){
				case StageEditUndo.TYPE_PUTBLOCK:
					// Frees the function block slot if one was created by the put.
					if(undo.param[1] > 0){creature.objFuncBlock[undo.param[1] - 1].blockId = 0;}
					colorData[pos] = 0;
					partsData[pos] = 0;
					qblock[pos] = 0;
					qbuf[pos] = null;
					break;
				case StageEditUndo.TYPE_ERASEBLOCK:
					colorData[pos] = (byte)undo.param[0];
					partsData[pos] = (byte)(undo.param[1] & 0xff);
					qblock[pos] = (byte)(undo.param[1] >> 8);
					qbuf[pos] = undo.paramBytes;
					break;
				case StageEditUndo.TYPE_PAINTBLOCK:
					colorData[pos] = (byte)undo.param[0];
					break;
				case StageEditUndo.TYPE_PALETTECHANGE:
					// For this kind of entry, position is the user palette slot.
					palette.SetUserColor(pos, undo.param[0]);
					userPal[pos] = (byte)undo.param[0];
					break;
				case StageEditUndo.TYPE_ROTATION:
					DataRotationZ(-undo.param[1], false);
					break;
				case StageEditUndo.TYPE_ERASEHALFBLOCK:
					qblock[pos] = (byte)undo.param[0];
					colorData[pos] = (byte)(undo.param[1] & 0xff);
					partsData[pos] = (byte)(undo.param[1] >> 8);
					qbuf[pos] = undo.paramBytes;
					break;
				case StageEditUndo.TYPE_PAINTHALFBLOCK:
					qbuf[pos] = undo.paramBytes;
					break;
				case StageEditUndo.TYPE_SPLITHALFBLOCK:
					qblock[pos] = 0;
					qbuf[pos] = null;
					break;
				default:
					// 全体の記録から戻す
					VoxelCharacterData dchr = JsonClass.FromJson<VoxelCharacterData>(undo.paramBytes);
					// MakeCharacterData zips the data, so it is unzipped here before
					// SetCharacterData reads the raw arrays. Data3 stays null when there were no
					// half blocks.
					dchr.Data1 = JsonClass.UnzipData(dchr.Data1);
					dchr.Data2 = JsonClass.UnzipData(dchr.Data2);
					if(dchr.Data3 != null){dchr.Data3 = JsonClass.UnzipData(dchr.Data3);}
					SetCharacterData(dchr);
					break;
				}
				undoList.RemoveObject(undo);
				isEdit = true;
			}
			RefreshCreature(null);
		}

/////////////////////////////////////////////
/// データ
		// 初期状態 (コアブロックだけ)
		private void ResetData()
		{
			int len = EDIT_BLOCKS * EDIT_BLOCKS * EDIT_BLOCKS;
			// The core cell is marked here only through partsData = 1. colorData is taken from the
			// new ObjEditableVoxel, and a new creature and heart 0 replace the old ones.
			editVoxel = new ObjEditableVoxel(EDIT_BLOCKS);
			colorData = editVoxel.originalData;
			partsData = new byte[len];
			partsData[Index(CENTER, CENTER, CENTER)] = 1;
			qblock = new byte[len];
			qbuf = new byte[len][];
			creature = new ObjCreature(new VectorInt3(EDIT_BLOCKS, EDIT_BLOCKS, EDIT_BLOCKS));
			creature.CoreHeartId = 0;
			palette.CoreHeartId = 0;
			palette.SetObjFuncBlock(creature.objFuncBlock);
			axisBlockNo = -1;
		}
		// 保存形式 の文字列
		internal string MakeSaveString()
		{
			// Cuts the 33³ cube starting at MODEL_MIN (16) and turns the JSON bytes into a UTF-8
			// string.
			return Encoding.UTF8.GetString(JsonClass.ToJson<VoxelCharacterData>(MakeCharacterData(MODEL_MIN, MODEL_BLOCKS)));
		}
		// start から size の立方体を切り出す
		private VoxelCharacterData MakeCharacterData(int start, int size)
		{
			VoxelCharacterData dchr = new VoxelCharacterData();
			byte[] d1 = new byte[size * size * size];
			byte[] d2 = new byte[size * size * size];
			List<byte> d3 = new List<byte>();
			for(int z = 0; z < size; z++){
				for(int y = 0; y < size; y++){
					for(int x = 0; x < size; x++){
						// Copies each cell of the cube into arrays of its own, with x varying
						// fastest.
						int i = Index(x + start, y + start, z + start);
						int j = (z * size + y) * size + x;
						d1[j] = colorData[i];
						d2[j] = partsData[i];
						if(colorData[i] != 0 && qblock[i] != 0){
							// コアブロックからの位置、小ブロックの有無、小ブロックの色
							d3.Add((byte)(sbyte)(x + start - CENTER));
							d3.Add((byte)(sbyte)(y + start - CENTER));
							d3.Add((byte)(sbyte)(z + start - CENTER));
							d3.Add(qblock[i]);
							for(int k = 0; k < 8; k++){d3.Add(qbuf[i] == null ? (byte)0 : qbuf[i][k]);}
						}
					}
				}
			}
			dchr.fb = new List<VoxelFunctionBlockData>();
			foreach(ObjFuncBlock b in creature.objFuncBlock){
				if(b == null || b.blockId <= 0){continue;}
				VoxelFunctionBlockData f = new VoxelFunctionBlockData();
				f.no = b.blockId;
				f.parent = b.parentFunctionBlockId;
				// Block positions are stored relative to the cube's corner.
				f.x = b.partsPosition.X - start;
				f.y = b.partsPosition.Y - start;
				f.z = b.partsPosition.Z - start;
				f.func = (int)b.attrib;
				f.param = b.CollectSaveParams();
				f.param2 = "";
				dchr.fb.Add(f);
			}
			dchr.Data1 = JsonClass.ZipData(d1);
			dchr.Data2 = JsonClass.ZipData(d2);
			// Data1 and Data2 are zipped. Data3 is null when no half block exists. The heart is
			// saved by name.
			dchr.Data3 = d3.Count > 0 ? JsonClass.ZipData(d3.ToArray()) : null;
			dchr.UPal = (byte[])userPal.Clone();
			dchr.CHId = Game1.instance.coreHeart.GetName(creature.CoreHeartId);
			dchr.version = 1;
			return dchr;
		}
		// ファイル・QRコードの文字列を読み込む
		internal bool LoadString(string data)
		{
			VoxelCharacterData dchr;
			// Input that fails the check leaves the model unchanged. A load that succeeds clears
			// the undo history and the edited flag.
			if(!Utils.CheckLoadData(data, out dchr)){return false;}
			SetCharacterData(dchr);
			undoList.InitObjectStack();
			isEdit = false;
			RefreshCreature(null);
			return true;
		}
		// 展開済みのデータをコアが中心に来るように編集空間に置く
		private void SetCharacterData(VoxelCharacterData dchr)
		{
			// The cube side is the cube root of Data1's length, so 35937 cells give 33. The
			// default offset is 32 − 16 = 16, which centres the cube. If block 1 is present, the
			// offset puts it at CENTER instead; a core saved at (16,16,16) gives offset 16.
			int n = (int)Math.Round(Math.Pow(dchr.Data1.Length, 1.0 / 3.0));
			int ox = CENTER - n / 2, oy = CENTER - n / 2, oz = CENTER - n / 2;
			foreach(VoxelFunctionBlockData f in dchr.fb){
				if(f.no == 1){
					ox = CENTER - f.x;
					oy = CENTER - f.y;
					oz = CENTER - f.z;
					break;
				}
			}
			// colorData and partsData are cleared in place, and cells that fall outside the edit
			// space are dropped.
			Array.Clear(colorData, 0, colorData.Length);
			Array.Clear(partsData, 0, partsData.Length);
			for(int z = 0; z < n; z++){
				for(int y = 0; y < n; y++){
					for(int x = 0; x < n; x++){
						int i = (z * n + y) * n + x;
						if(dchr.Data1[i] == 0){continue;}
						int x1 = x + ox, y1 = y + oy, z1 = z + oz;
						if(x1 < 0 || y1 < 0 || z1 < 0 || x1 >= EDIT_BLOCKS || y1 >= EDIT_BLOCKS || z1 >= EDIT_BLOCKS){continue;}
						colorData[Index(x1, y1, z1)] = dchr.Data1[i];
						partsData[Index(x1, y1, z1)] = dchr.Data2[i];
					}
				}
			}
			// The half-block arrays are rebuilt from Data3 around the core.
			VoxelUtil.MakeHalfBlockData(dchr.Data3, EDIT_BLOCKS, CENTER, CENTER, CENTER, out qblock, out qbuf);
			for(int i = 0; i < userPal.Length; i++){
				// Palette slots missing from the data keep the palette's current colours, and
				// every slot is written back to the palette.
				userPal[i] = (dchr.UPal != null && i < dchr.UPal.Length) ? dchr.UPal[i] : (byte)palette.GetUserColor(i);
				palette.SetUserColor(i, userPal[i]);
			}
			creature = new ObjCreature(new VectorInt3(EDIT_BLOCKS, EDIT_BLOCKS, EDIT_BLOCKS));
			foreach(VoxelFunctionBlockData f in dchr.fb){
				int x1 = f.x + ox, y1 = f.y + oy, z1 = f.z + oz;
				// A block is accepted only if its number is 1 to MAXFUNCTIONBLOCK, its position is
				// inside the space, and the cell there is filled and belongs to that block.
				if(f.no < 1 || f.no > ObjCreature.MAXFUNCTIONBLOCK || x1 < 0 || y1 < 0 || z1 < 0 || x1 >= EDIT_BLOCKS || y1 >= EDIT_BLOCKS || z1 >= EDIT_BLOCKS){continue;}
				int i = Index(x1, y1, z1);
				if(colorData[i] == 0 || partsData[i] != f.no){continue;}
				ObjFuncBlock p = creature.GetFunctionBlock(f.no - 1);
				p.partsPosition = new VectorInt3(x1, y1, z1);
				p.blockId = f.no;
				p.parentFunctionBlockId = f.parent;
				p.ChangeColor(Utils.GetRealPallette(userPal, colorData[i]));
				p.SetParams(f.param, 0);
				p.SetParams(f.param2, 1);
			}
			// The heart is found by name, and a missing name is looked up as an empty string.
			creature.CoreHeartId = Game1.instance.coreHeart.GetId(dchr.CHId == null ? "" : dchr.CHId);
			palette.CoreHeartId = creature.CoreHeartId;
			palette.SetObjFuncBlock(creature.objFuncBlock);
			axisBlockNo = -1;
		}
	}
}
