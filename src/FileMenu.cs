using System;
using System.IO;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.App.Backup;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Gms.Common;

namespace VelroRa
{
	public class FileMenu
	{
		public const int DISP_NUM_X = 3;
		public const int DISP_NUM_Y = 10;
		const int ITEM_WIDTH = 40;
		const int ITEM_HEIGHT = -40;

		public const int MAX_INFILE = 30;
		public const int MAX_SERVER = 30;
		static int dispFiles = MAX_INFILE;
		int dispNumY;

		public enum MODE
		{
			SAVE = 1,
			NET_SAVE = 2,
			LOAD = -1,
			NET_LOAD = -2,
			SHOP_LOAD = -3
		}

		bool menuEnabled = false;
		bool saveMenu;
		public bool Enabled { get { return menuEnabled; } }

		MenuObject closeBtn;
		MenuObject saveLoadBtn;
		bool enableCloseBtn = true;
		bool enableSaveLoadBtn = true;
		bool enableConfirmBtn;

		Rectangle fileMenuRect;
		int widthMarginDP;
		int heightMarginDP;

		public enum STAT
		{
			None,
			Loading,
			Saveing,
			Loaded,
			Saved,
			Cancel
		}

		static STAT status = STAT.None;

		static bool waitFileMenuDisable = false;

		string fileData;
		bool setLoadData = false;
		VoxelCharacterData fileVoxelChar;

		// ファイルアイコン
		List<FileThumbnail> thList;
		int selectedThumbnail;
		byte[] files = new byte[90];    // 0 ファイル無し　1 ロード中  2 成功　3 失敗

		static bool cancelCreateThumbnail = false;
		static bool createThumbnailWorking = false;
		static Thread thumbnailThread = null;
		static object threadLock = new object();

		static object tempThumbnailLock = new object();
		static FileThumbnail tempThumbnail;

		ButtonObject[] pageBtn = new ButtonObject[2];
		static Task<string> webTask = null;
		static Task<string> webTaskSave = null;

		static string oldNetFileName = "";
		static bool resetTask = false;
		int connectionTo = -1;
		int loadedFileNo = -1;

		static Thread serverSaveThread = null;
		static bool serverSaveReady = false;
		static string saveURLData;

		// インファイル時のページ
		static int file_page = 0;


		// ギャラリーサムネール関連
		float distanceNearThumbnail = 0;
		int count;
		float countf;

		Camera cam1;
		Vector3 light;
		ObjFloor floor;
		Vector3 cameraPos;
		Vector3 lookAt;
		Vector3 floorMoveVec;
		float floorMoveSpeed;

		Vector3 camVect;
		Rectangle vpRect;

		ObjArrowY arrow;
		Matrix arrowWorld;

		ObjText errorText;
		ObjText emptyText;
		ObjText emptyCoinText;
		ObjText coin1Text;

		float animCount;
		float camDistance;

		VelroRa.Character.Creature.Loading charaLoading;

		Vector3 targetPos;

		// ガチャ
		static int gachaSeries = 0;
		static int nextTargetSeries = 0;
		ButtonObject[] selBtn;
		SlideArea slideArea;

		void GachaSeriesInit(int ser)
		{
			thList.Clear();
			for (int i = 0; i < files.Length; i++) files[i] = 0;
			dispFiles = Game1.instance.shop.GetItemNum(ser);
			dispNumY = (dispFiles + 2) / 3;

			lock (FileMenu.tempThumbnailLock) FileMenu.tempThumbnail.no = -1;
			nextTargetSeries = -1;
			CreateThumbnailFromAsset();
			slideArea.SetSelectedButton(ser);
		}

		public FileMenu()
		{
			menuEnabled = false;
			thList = new List<FileThumbnail>();
			lock (tempThumbnailLock) tempThumbnail.no = -1;
			setLoadData = false;
			lock (tempThumbnailLock) tempThumbnail.no = -1;
		}

		int shopPhase;
		public void Initialize(MODE saveLoadMode, int conectedToDefault = 0, bool smallsize = false, bool enCloseBtn = true, bool enSaveLoadBtn = true, bool confirmBtn = false, int gSeries = 0, bool nothumbnail = false)
		{
			bool savemode = (saveLoadMode == MODE.SAVE) || (saveLoadMode == MODE.NET_SAVE);
			menuEnabled = true;
			saveMenu = savemode;
			status = STAT.None;
			gachaSeries = gSeries;

			if (connectionTo != conectedToDefault)
			{
				connectionTo = conectedToDefault;
				selectedThumbnail = 1;
			}

			enableCloseBtn = enCloseBtn;
			enableSaveLoadBtn = enSaveLoadBtn;
			enableConfirmBtn = confirmBtn;
			Utils u = Game1.instance.util;


			// 初期化関連
			heightMarginDP = (int)u.marginDP;
			widthMarginDP = (int)u.marginDP;
			if (u.screenWidthDP > u.screenHeightDP)
			{
				widthMarginDP *= 2;
			}
			else
			{
				heightMarginDP *= 2;
			}

			for(int i = 0; i < files.Length; i++)
			{
				files[i] = 1;
			}
			page_fill = false;

			float addY = 0;

			switch (connectionTo)
			{
				case 0:	// セーブファイルから
					{
						dispFiles = MAX_INFILE;
						dispNumY = DISP_NUM_Y;

						if (pageBtn[0] == null)
						{
							pageBtn[0] = new ButtonObject();
							pageBtn[1] = new ButtonObject();
							pageBtn[0].Initialize("ui/arrow_left", u.marginDP, u.screenHeightDP / 2.0f - u.iconDP / 2, u.iconDP, u.iconDP);
							pageBtn[1].Initialize("ui/arrow_right", u.screenWidthDP - u.iconDP - u.marginDP, u.screenHeightDP / 2.0f - u.iconDP / 2, u.iconDP, u.iconDP);
						}
						file_page = Game1.instance.preference.GetFilePageSave(false);

						CalcFilePageBtn();

						lock (FileMenu.tempThumbnailLock) { tempThumbnail.no = -1; }
						if (!nothumbnail) CreateThumbnailFromInFile();

						break;
					}
				case 2: // サーバーファイル
					{
						dispFiles = MAX_SERVER;
						dispNumY = DISP_NUM_Y;
						if (pageBtn[0] == null)
						{
							pageBtn[0] = new ButtonObject();
							pageBtn[1] = new ButtonObject();
							pageBtn[0].Initialize("ui/arrow_left", u.marginDP, u.screenHeightDP / 2.0f - u.iconDP / 2, u.iconDP, u.iconDP);
							pageBtn[1].Initialize("ui/arrow_right", u.screenWidthDP - u.iconDP - u.marginDP, u.screenHeightDP / 2.0f - u.iconDP / 2, u.iconDP, u.iconDP);
						}
						file_page = Game1.instance.preference.GetServerPageSave(false);

						CalcFilePageBtn();

						if (!nothumbnail) CreateThumbnailFromURL();
						break;
					}
				case 3: // ガチャ
					{
						Game1.instance.stageLoader.Start(9);
						var sh = Game1.instance.shop;
						shopPhase = 0;
						break;
					}
			}
			fileMenuRect.X = (int)u.DPtoPix(widthMarginDP);
			fileMenuRect.Y = (int)u.DPtoPix(heightMarginDP + addY);
			fileMenuRect.Width = (int)u.DPtoPix(u.screenWidthDP - widthMarginDP * 2);
			fileMenuRect.Height = (int)u.DPtoPix(u.screenHeightDP - heightMarginDP * 2 - addY);
			if (smallsize)
			{
				fileMenuRect.Y = (int)u.DPtoPix(u.screenHeightDP * 2.0f / 5);
				fileMenuRect.Height = (int)u.DPtoPix(u.screenHeightDP * 3.0f / 5 - heightMarginDP);
			}

			var o_vp = Game1.instance.GraphicsDevice.Viewport;

			vpRect.X = (int)(fileMenuRect.X + u.marginPX);
			vpRect.Y = (int)(fileMenuRect.Y + u.marginPX);
			vpRect.Width = (int)(fileMenuRect.Width - u.marginPX);
			vpRect.Height = (int)(fileMenuRect.Height - u.marginPX * 2 - (enSaveLoadBtn ? u.iconPX : 0));

			closeBtn = new MenuObject("Cancel", null);
			saveLoadBtn = new MenuObject("SaveLoad", null);

			closeBtn.Initialize(EnumPosition.TopRight, EnumDirection.Left,
				widthMarginDP, heightMarginDP + addY, MenuObject.EnumMenuAnimation.NoAnimation, MenuObject.EnumMenuAnimation.NoAnimation,
				MenuObject.EnumMenuItems.ButtonClose);
			closeBtn.SetModal(false);
			closeBtn.SetAutoHide(false);
			if (enableCloseBtn) closeBtn.OpenMenu();

			MenuObject.EnumMenuItems saveLoadType = MenuObject.EnumMenuItems.ButtonSave;
			switch (saveLoadMode)
			{
				case MODE.SAVE:saveLoadType = MenuObject.EnumMenuItems.ButtonSave; break;
				case MODE.NET_SAVE: saveLoadType = MenuObject.EnumMenuItems.ButtonSaveNet; break;
				case MODE.LOAD: saveLoadType = MenuObject.EnumMenuItems.ButtonLoad; break;
				case MODE.NET_LOAD: saveLoadType = MenuObject.EnumMenuItems.ButtonLoadNet; break;
				case MODE.SHOP_LOAD: saveLoadType = MenuObject.EnumMenuItems.ButtonShopLoad; break;
			}
			saveLoadBtn.Initialize(EnumPosition.BottomCenter, EnumDirection.Left,
				0, heightMarginDP,
				MenuObject.EnumMenuAnimation.NoAnimation, MenuObject.EnumMenuAnimation.NoAnimation,
				saveLoadType);
			saveLoadBtn.SetModal(false);
			saveLoadBtn.SetAutoHide(false);
			if (enableSaveLoadBtn) saveLoadBtn.OpenMenu();

			setLoadData = false;
			thList.Clear();

			// サーバーセーブ状態初期化
			FileMenu.serverSaveReady = false;

			// サーバー読み込み初期化
			FileMenu.webTask = null;
			FileMenu.oldNetFileName = "";
			FileMenu.resetTask = false;

			// ギャラリー初期化
			charaLoading = new VelroRa.Character.Creature.Loading();

			floor = new ObjFloor();

			FloorMapData fd = new FloorMapData();
			fd.floorWidth = 2;
			fd.floorHeight = 2;
			fd.floorOffsetWidth = 1;
			fd.floorOffsetHeight = 1;

			fd.surfaceData = new byte[fd.floorWidth * fd.floorHeight];
			fd.levelData = new sbyte[fd.floorWidth * fd.floorHeight];
			fd.objectData = new byte[1];
			fd.parameter = "";
			for (int i = 0; i < fd.surfaceData.Length; i++)
			{
				fd.surfaceData[i] = 2;
				fd.levelData[i] = 0;
			}

			int scale = DISP_NUM_Y;
			floor.Initialize(fd, scale);
			floor.position = new Vector3(scale / 2 - ITEM_WIDTH / 2, scale / 2 + dispNumY * ITEM_HEIGHT - ITEM_HEIGHT / 2, 0);
			floor.rotation = Matrix.Identity;

			camDistance = 200;
			camVect = new Vector3(0, -0.01f, 1);
			lookAt = new Vector3(24, -24, 0);

			cameraPos = camVect * camDistance + lookAt;

			floorMoveVec = Vector3.Zero;

			{
				String strEmpty = Game.Activity.GetString(Resource.String.ui_text_file_empty);
				String strError = Game.Activity.GetString(Resource.String.ui_text_file_err);
				errorText = new ObjText(Vector3.Zero, strError, Color.Red, 6.0f);
				emptyText = new ObjText(Vector3.Zero, strEmpty, Color.White, 6.0f);
				emptyCoinText = new ObjText(Vector3.Zero, strEmpty + "\n$10", Color.White, 6.0f, true);
				coin1Text = new ObjText(Vector3.Zero, "$1", Color.White, 6.0f);
			}

			cam1 = new Camera(Game1.instance.GraphicsDevice, cameraPos, lookAt, Vector3.UnitZ);

			light = new Vector3(0.5f, 0.0f, -1.0f);

			arrow = new ObjArrowY();
			arrow.rotation = Matrix.CreateRotationX((float)(Math.PI * 0.25));

			if (selectedThumbnail != -1)
			{
				animCount = 1;
				lookAt.X = (selectedThumbnail % DISP_NUM_X) * ITEM_WIDTH;
				lookAt.Y = (selectedThumbnail / DISP_NUM_X) * ITEM_HEIGHT;
			}
			else
			{
				animCount = 1;
				lookAt.X = 0;
				lookAt.Y = 0;
			}

			distanceNearThumbnail = 0;
			targetPos.X = -1;
			targetPos.Y = 0;

			waitFileMenuDisable = false;
		}

		bool IsNetSaveMode()
		{
			return saveMenu && connectionTo == 2;
		}

		public void ClearStat()
		{
			status = STAT.None;
		}

		public bool IsSaved()
		{
			return status == STAT.Saved;
		}

		public bool IsSetLoadData()
		{
			return setLoadData;
		}
		public void SetFileDataBytes(String s)
		{
			fileData = s;
		}
		public String GetFileDataBytes()
		{
			setLoadData = false;
			return fileData;
		}

		String fileName;

		public String GetFileName()
		{
			return fileName;
		}

		public int GetLoadedFileNo()
		{
			return this.loadedFileNo;
		}

		public void Update(float dt)
		{

			Utils u = Game1.instance.util;

			if (menuEnabled && connectionTo == 3 && !waitFileMenuDisable)
			{
				switch (shopPhase)
				{
					case 0:
						var sh = Game1.instance.shop;
						if (!sh.IsShopReady || !sh.IsShopItemReady(gachaSeries))
						{
							if (Game1.instance.isOpenMDialog()) return;
							if (sh.IsShopError)
							{
								Game1.instance.SetMDialog(new ConfirmDialog(
									Resource.String.ui_text_mdialog_common_comment,
									Resource.String.ui_text_mdialog_err_unknown,
									Resource.String.ui_text_mdialog_err_shop_load,
									0,
									() => {
										waitFileMenuDisable = true;
										FileMenu.status = STAT.Cancel;
										closeBtn.ClearSelectedItem();
										if (Game1.instance.stageLoader != null) Game1.instance.stageLoader.Cancel();
									},
									null,
									false
									));

							}
							return;
						}
						selBtn = new ButtonObject[sh.GetShopNum()];

						float size = u.iconPX * 3 / 2;
						for (int i = 0; i < sh.GetShopNum(); i++)
						{
							selBtn[i] = new ButtonObject();
							var src = Utils.ContentLoad<Texture2D>(sh.GetShopIcon(i) + "_s");
							var sca = size / src.Height;
							selBtn[i].Initialize(src, new Rectangle(0, 0, (int)(sca * src.Width), (int)size), true);
							selBtn[i].SelectedColor = Color.Gray;
						}
						slideArea = new SlideArea();
						var rect = new Rectangle((int)u.marginPX, (int)(u.screenHeightPX - u.iconPX * 3), (int)(u.screenWidthPX - u.marginPX * 2), (int)(size + u.marginPX));
						slideArea.Initialize(rect, true, false);
						for (int i = 0; i < sh.GetShopNum(); i++)
						{
							slideArea.AddButtonX(selBtn[i], i, false, 0);
						}
						Game1.instance.stageLoader.Cancel();
						GachaSeriesInit(gachaSeries);
						shopPhase = 1;
						break;
					case 1:
						slideArea.Update();
						var selectedButton = slideArea.GetSelectedButton(out int targetNo);
						if(selectedButton != null && nextTargetSeries == -1 && gachaSeries != targetNo)
						{
							nextTargetSeries = targetNo;
							slideArea.SelectEnable(false);
						}

						if (nextTargetSeries != -1 && Game1.instance.shop.IsShopItemReady(nextTargetSeries) && !cancelCreateThumbnail)
						{
							if (thumbnailThread != null)
							{
								cancelCreateThumbnail = true;
							}
							else
							{
								gachaSeries = nextTargetSeries;
								GachaSeriesInit(gachaSeries);
								slideArea.SelectEnable(true);
							}
						}
						break;
				}
			}


			// スレッドからサムネイルアイコンの受け取り
			lock (tempThumbnailLock)
			{
				if (tempThumbnail.no != -1)
				{
					if (tempThumbnail.no == -2)
					{
						thList.Clear();
						for (int i = 0; i < dispFiles; i++) files[i] = 0;
						page_fill = false;
					}
					else
					{
						tempThumbnail.creature = new ObjCreature();
						tempThumbnail.creature.InitializeFromSaveData(VoxelId.ModelCreature, tempThumbnail.dchr);
						tempThumbnail.creature.worldTranslation = Matrix.Identity;
						tempThumbnail.dchr = null;

						if (thList.Count > 0 && thList.Last().no >= tempThumbnail.no)
						{
							thList.Clear();
							for (int i = 0; i < dispFiles; i++)
							{
								if (files[i] == 2) files[i] = 3;
							}
							files[tempThumbnail.no] = 2;
							thList.Add(tempThumbnail);
						}
						else
						{
							files[tempThumbnail.no] = 2;
							thList.Add(tempThumbnail);
						}
						int maxFil = 0;
						for (int i = 0; i < dispFiles; i++)
						{
							if (files[i] == 2) maxFil++;
						}
						if (maxFil == dispFiles) page_fill = true;
						else page_fill = false;
					}
					tempThumbnail.no = -1;
				}
			}

			if (thumbnailThread != null)
			{
				// 途中でキャンセルしたりするとスレッドが残り続ける
				if (thumbnailThread.ThreadState == System.Threading.ThreadState.Stopped)
				{
					thumbnailThread = null;
					flags = null;
				}

				if (cancelCreateThumbnail == true)
				{
					cancelCreateThumbnail = false;
				}
			}
			// menuEnabledのdisableをまつ

			if (waitFileMenuDisable)
			{
				if (createThumbnailWorking)
					cancelCreateThumbnail = true;
				else
					menuEnabled = false;

				if (menuEnabled == false)
				{
					waitFileMenuDisable = false;
					createThumbnailWorking = false;
					cancelCreateThumbnail = false;
					lock (FileMenu.tempThumbnailLock) FileMenu.tempThumbnail.no = -1;
					if (thumbnailThread != null)
					{
						thumbnailThread = null;
						flags = null;
					}
					return;
				}
				else
				{
					return;
				}
			}
			else
			{
				if (menuEnabled == false)
				{
					return;
				}
			}


			if (Game1.instance.isOpenMDialog())
				return;


			if (closeBtn.Update() != null)
			{
				waitFileMenuDisable = true;
				FileMenu.status = STAT.Cancel;
				closeBtn.ClearSelectedItem();
				return;
			}

			if (saveLoadBtn.Update() != null)
			{
				if (selectedThumbnail != -1)
				{
					if (saveMenu)
					{
						FileMenu.status = STAT.Saveing;
						switch (this.connectionTo)
						{
							case 0:	// セーブファイルから
								if (enableConfirmBtn && ExistsInFile(selectedThumbnail))
								{
									Game1.instance.SetMDialog(new ConfirmDialog(
										Resource.String.ui_text_mdialog_common_comment,
										Resource.String.ui_text_mdialog_file_save,
										Resource.String.ui_text_mdialog_file_save,
										Resource.String.ui_text_mdialog_file_save_cancel,
										() => {
											SavetoInFile(selectedThumbnail);
											waitFileMenuDisable = true;
											FileMenu.status = STAT.Saved;
											Utils.Toast(Resource.String.ui_text_mtoast_file_save);
										},
										() => {
											FileMenu.status = STAT.Cancel;
											Utils.Toast(Resource.String.ui_text_mtoast_cancel);
										},
										false
										));
								}
								else
								{
									SavetoInFile(selectedThumbnail);
									waitFileMenuDisable = true;
									FileMenu.status = STAT.Saved;
									Utils.Toast(Resource.String.ui_text_mtoast_file_save);
								}
								break;
							case 2: // サーバーファイルから
								if (enableConfirmBtn && ExistsInFile(selectedThumbnail))
								{
									Game1.instance.SetMDialog(new ConfirmDialog(
										Resource.String.ui_text_mdialog_common_comment,
										Resource.String.ui_text_mdialog_file_save,
										Resource.String.ui_text_mdialog_file_save,
										Resource.String.ui_text_mdialog_file_save_cancel,
										() => { SavetoServer(selectedThumbnail); },
										() => {
											FileMenu.status = STAT.Cancel;
											Utils.Toast(Resource.String.ui_text_mtoast_cancel);
										},
										false
										));
								}
								else
								{
									SavetoServer(selectedThumbnail);
								}
								break;
						}
					}
					else
					{
						FileMenu.status = STAT.Loading;
						switch (this.connectionTo)
						{
							case 0:	// セーブファイルから
							case 3:	// ガチャから
								if (enableConfirmBtn)
								{
									Game1.instance.SetMDialog(new ConfirmDialog(
										Resource.String.ui_text_mdialog_common_comment,
										Resource.String.ui_text_mdialog_file_open,
										Resource.String.ui_text_mdialog_file_open,
										Resource.String.ui_text_mdialog_file_save_cancel,
										() =>
										{
											bool isLoadEnable = true;
											if (this.connectionTo == 0) LoadfromInFile(selectedThumbnail);
											else
											{
												if (Game1.instance.shop.HasItem(gachaSeries, selectedThumbnail) > 0)
													LoadfromShop(selectedThumbnail);
												else
												{
													isLoadEnable = false;
													Utils.Toast(Resource.String.error_outof_shop_item);
												}

											}
											if (isLoadEnable)
											{
												waitFileMenuDisable = true;
												Utils.Toast(Resource.String.ui_text_mtoast_file_open);
											}
										},
										() => {
											Utils.Toast(Resource.String.ui_text_mtoast_cancel);
										},
										false
										));
								}
								else
								{
									bool isLoadEnable = true;
									if (this.connectionTo == 0) LoadfromInFile(selectedThumbnail);
									else
									{
										if (Game1.instance.shop.HasItem(gachaSeries, selectedThumbnail) > 0)
											LoadfromShop(selectedThumbnail);
										else
										{
											isLoadEnable = false;
											Utils.Toast(Resource.String.error_outof_shop_item);
										}
									}
									if (isLoadEnable)
									{
										waitFileMenuDisable = true;
									}
								}
								break;
							case 2: // サーバーファイルから
								if (enableConfirmBtn)
								{
									Game1.instance.SetMDialog(new ConfirmDialog(
										Resource.String.ui_text_mdialog_common_comment,
										Resource.String.ui_text_mdialog_file_open,
										Resource.String.ui_text_mdialog_file_open,
										Resource.String.ui_text_mdialog_file_save_cancel,
										() =>
										{
											LoadfromServer(selectedThumbnail);
											if (setLoadData)
											{
												waitFileMenuDisable = true;
												menuEnabled = false;
											}
										},
										() => { Utils.Toast(Resource.String.ui_text_mtoast_cancel); },
										false
										));

								}
								else
								{
									LoadfromServer(selectedThumbnail);
									if (setLoadData)
									{
										waitFileMenuDisable = true;
										menuEnabled = false;
									}
								}
								break;
						}
					}
				}
				saveLoadBtn.ClearSelectedItem();
			}


			// 各タブから切り替え
			if (waitFileMenuDisable) return;

			if (u.connectURLClicked || u.searchClicked)
			{
				resetTask = true;
			}

			switch (connectionTo)
			{
				case 0:
				case 2:
					if (connectionTo == 2 && serverSaveReady) break;

					if (!resetTask)
						UpdatePageBtn();


					if (resetTask)
					{
						if (thumbnailThread == null || thumbnailThread.ThreadState == System.Threading.ThreadState.Stopped)
						{
							thList.Clear();
							for (int i = 0; i < files.Length; i++) files[i] = 1;
							if (connectionTo == 0) CreateThumbnailFromInFile();
							else CreateThumbnailFromURL();
							resetTask = false;
						}
					}
					break;
			}

			charaLoading.Update(dt);
			
			Viewport vp = Game1.instance.GraphicsDevice.Viewport;
			vp.X = vpRect.X;
			vp.Y = vpRect.Y;
			vp.Width = vpRect.Width;
			vp.Height = vpRect.Height;

			// サーバーに保存中は回転のみ
			if (!serverSaveReady)
			{
				Vector2 pos;
				if (targetPos.X < 0 && Game1.instance.touchStatus.TapStat(out pos))
				{
					if (pos.X > vpRect.X && pos.X < vpRect.X + vpRect.Width && pos.Y > vpRect.Y && pos.Y < vpRect.Y + vpRect.Height)
					{
						
						Vector3 hittedPos = u.GetTouchFloorPos(Game1.instance.GraphicsDevice, cam1, pos.X, pos.Y, vp);
						if (hittedPos.X > ITEM_WIDTH / -2 && hittedPos.X < ITEM_WIDTH * DISP_NUM_X + ITEM_WIDTH / 2
							&& hittedPos.Y < ITEM_HEIGHT / -2 && hittedPos.Y > ITEM_HEIGHT * DISP_NUM_Y + ITEM_HEIGHT / 2)
						{
							int selectItemNo = (int)((hittedPos.X + ITEM_WIDTH / 2) / ITEM_WIDTH) + (int)((hittedPos.Y + ITEM_HEIGHT / 2) / ITEM_HEIGHT) * DISP_NUM_X;
							if (selectItemNo < 0 || selectItemNo >= dispFiles) selectItemNo = -1;

							if (selectItemNo != -1)
							{
								targetPos.X = (selectItemNo % DISP_NUM_X) * ITEM_WIDTH;
								targetPos.Y = (selectItemNo / DISP_NUM_X) * ITEM_HEIGHT;
							}
						}
					}
				}
				{
					Vector3 pp = lookAt;
					if (pp.X > ITEM_WIDTH / -2 && pp.X < ITEM_WIDTH * DISP_NUM_X + ITEM_WIDTH / 2
						&& pp.Y < ITEM_HEIGHT / -2 && pp.Y > ITEM_HEIGHT * DISP_NUM_Y + ITEM_HEIGHT / 2)
					{
						int selectItemNo = (int)((pp.X + ITEM_WIDTH / 2) / ITEM_WIDTH) + (int)((pp.Y + ITEM_HEIGHT / 2) / ITEM_HEIGHT) * DISP_NUM_X;
						if (selectItemNo < 0 || selectItemNo >= dispFiles) selectItemNo = -1;

						if (selectItemNo != -1 && animCount <= 0)
						{
							selectedThumbnail = selectItemNo;
						}
					}
				}
				
				bool releaseTouch = false;
				if (targetPos.X < 0)
				{
					// ドラッグ
					Vector2 to, from, move;
					bool inBeacon;
					if (Game1.instance.touchStatus.DragStat(out to, out from, out move, out inBeacon))
					{
						if (u.CheckTouchRect(fileMenuRect, to) > -1)
						{
							if (move.X != 0 || move.Y != 0)
							{
								Vector3 p1 = u.GetTouchFloorPos(Game1.instance.GraphicsDevice, cam1, from.X - move.X, from.Y - move.Y, vp);
								Vector3 p2 = u.GetTouchFloorPos(Game1.instance.GraphicsDevice, cam1, from.X, from.Y, vp);
								floorMoveVec.X = p1.X - p2.X;
								floorMoveVec.Y = p1.Y - p2.Y;
								floorMoveSpeed = floorMoveVec.Length();
								floorMoveVec.Normalize();
								if (float.IsNaN(floorMoveVec.X) || float.IsNaN(floorMoveVec.Y)) floorMoveVec = Vector3.Zero;
							}
							releaseTouch = true;
							Game1.instance.touchStatus.IgnoreTouchStatus();
						}
					}
					else if (Game1.instance.touchStatus.isTouchStart())
					{
						floorMoveVec = Vector3.Zero;
					}
				}

				if (targetPos.X < 0)
				{
					// ドラッグ動作
					Vector3 move = floorMoveVec * floorMoveSpeed;
					floorMoveSpeed *= 0.95f;
					lookAt += move;
					Vector3 target = Vector3.Zero;
					target.X = (int)((lookAt.X + ITEM_WIDTH / 2) / ITEM_WIDTH) * (float)ITEM_WIDTH;
					target.Y = (int)((lookAt.Y + ITEM_HEIGHT / 2) / ITEM_HEIGHT) * (float)ITEM_HEIGHT;

					if (!releaseTouch && (Math.Abs(floorMoveSpeed * floorMoveVec.X)) < 1.5)
					{
						Vector3 offset = Vector3.Zero;
						if (Math.Sign(floorMoveVec.X) != Math.Sign(target.X - lookAt.X))
						{
							offset.X = (target.X - lookAt.X) * 0.5f;
						}
						lookAt.X += offset.X;
					}

					if (!releaseTouch && (Math.Abs(floorMoveSpeed * floorMoveVec.Y)) < 1.5)
					{
						Vector3 offset = Vector3.Zero;
						if (Math.Sign(floorMoveVec.Y) != Math.Sign(target.Y - lookAt.Y))
						{
							offset.Y = (target.Y - lookAt.Y) * 0.5f;
						}
						lookAt.Y += offset.Y;
					}

					if (!releaseTouch && Math.Abs(floorMoveSpeed) < 1)
					{
						floorMoveSpeed = 0;
						floorMoveVec = Vector3.Zero;
					}
					if (floorMoveVec != Vector3.Zero) floorMoveVec.Normalize();

					distanceNearThumbnail = (target - lookAt).Length() * 2 / ITEM_WIDTH;
					if (distanceNearThumbnail > 1) distanceNearThumbnail = 1;

					if (float.IsNaN(floorMoveVec.X) || float.IsNaN(floorMoveVec.Y)) floorMoveVec = Vector3.Zero;
				}
				else
				{
					floorMoveVec = Vector3.Zero;
					floorMoveSpeed = 0;
					lookAt = (lookAt * 3 + targetPos) / 4;
					if (Math.Abs(lookAt.X - targetPos.X) < 4
						&& Math.Abs(lookAt.Y - targetPos.Y) < 4
						)
					{
						targetPos.X = -1;
					}
				}
				
				// サーチエリアを超えないように
				if (lookAt.X < 0) lookAt.X = 0;
				if (lookAt.X > ITEM_WIDTH * (DISP_NUM_X - 1)) lookAt.X = ITEM_WIDTH * (DISP_NUM_X - 1);
				if (lookAt.Y < (dispNumY - 1) * ITEM_HEIGHT) lookAt.Y = (dispNumY - 1) * ITEM_HEIGHT;
				if (lookAt.Y > 0) lookAt.Y = 0;


				if (animCount > 0)
				{
					animCount -= 0.03f;
					if (animCount > 0)
					{
						Vector3 target;
						target.X = lookAt.X;
						target.Y = lookAt.Y - 100;
						target.Z = 200;
						cameraPos = Vector3.Lerp(camVect * camDistance + lookAt, target, animCount);
					}
					else
					{
						cameraPos = camVect * camDistance + lookAt;
					}
				}
				else
				{
					cameraPos = camVect * camDistance + lookAt;
				}
				cam1.SetCameraPosition(cameraPos, lookAt);
			}
			countf += dt;
			if (countf > 1 / 30.0f)
			{
				countf -= 1/30.0f;
				count = (count + 1) % 360;
			}

			Game1.instance.voxelObjectController.inhibit = true;
			if (thList.Count > 0)
			{
				Matrix rotation2 = Matrix.CreateRotationZ((float)(Math.PI * (float)count) / 180.0f);
				for (int i = 0; i < thList.Count; i++)
				{
					thList[i].creature.rotation = rotation2;
					thList[i].creature.worldTranslation = Matrix.Identity;
					thList[i].creature.Update(dt);
				}
			}
			Game1.instance.voxelObjectController.inhibit = false;

			// 矢印アニメ
			if (selectedThumbnail != -1)
			{
				Vector3 arrowPosition;
				arrowPosition.X = (float)((selectedThumbnail % DISP_NUM_X) * ITEM_WIDTH);
				arrowPosition.Y = 0;
				arrowPosition.Z = (float)Math.Sin(Math.PI * (float)count * 8.0f / 180.0f);
				arrowPosition.Z = 40 - arrowPosition.Z * arrowPosition.Z * 8;
				Vector3 thumbPosition;
				thumbPosition.X = 0;
				thumbPosition.Y = (selectedThumbnail / DISP_NUM_X) * ITEM_HEIGHT;
				thumbPosition.Z = 0;

				Matrix arrowRotate = Matrix.CreateRotationX(-(float)(Math.PI * 0.25));
				arrowPosition = Vector3.Transform(arrowPosition, arrowRotate);

				arrowWorld =
					Matrix.CreateScale(1.5f) *
					arrow.rotation *
					Matrix.CreateTranslation(arrowPosition) *
					Matrix.CreateTranslation(thumbPosition)
					;
			}
		}

		bool page_fill;

		void UpdatePageBtn()
		{
			CalcFilePageBtn();

			Vector2 pos;
			if (Game1.instance.touchStatus.TapStat(out pos))
			{
				if (pageBtn[0].Contains(pos))
				{
					Game1.instance.touchStatus.IgnoreTouchStatus();
					file_page--;
					if (file_page < 0) file_page = 0;
					else
					{
						switch (connectionTo)
						{
							case 0:	// セーブファイルから
								Game1.instance.preference.SetFilePageSave(file_page);
								Game1.instance.preference.SaveData();
								break;
							case 2: // サーバーファイルから
								Game1.instance.preference.SetServerPageSave(file_page);
								Game1.instance.preference.SaveData();
								break;
						}
						resetTask = true;
					}
				}

				if (pageBtn[1].Contains(pos) && page_fill == true)
				{
					Game1.instance.touchStatus.IgnoreTouchStatus();
					file_page++;

					switch (connectionTo)
					{
						case 0:	// セーブファイルから
							Game1.instance.preference.SetFilePageSave(file_page);
							Game1.instance.preference.SaveData();
							break;
						case 2: // サーバーファイルから
							Game1.instance.preference.SetServerPageSave(file_page);
							Game1.instance.preference.SaveData();
							break;
					}
					resetTask = true;
					page_fill = false;
					CalcFilePageBtn();
				}
			}
		}

		void CalcFilePageBtn()
		{
			if (file_page == 0)
			{
				pageBtn[0].Enable = false;
				pageBtn[0].Hide();
			}
			else
			{
				pageBtn[0].Enable = true;
				pageBtn[0].Show();
			}

			if (page_fill == true)
			{
				pageBtn[1].Enable = true;
				pageBtn[1].Show();
			}
			else
			{
				pageBtn[1].Enable = false;
				pageBtn[1].Hide();
			}

		}


		private static void CheckInFile(byte[] files, int start)
		{
			int end = dispFiles;
			if (end > start + DISP_NUM_X * 3)
			{
				end = start + DISP_NUM_X * 3;
			}
			for (int i = start; i < end; i++)
			{
				if (File.Exists(Utils.MakeFileNameInFile(file_page * MAX_INFILE + i)))
				{
					files[i] = 1;
				}
				else
				{
					files[i] = 0;
				}
			}
		}

		// 読み書き
		void SavetoInFile(int sel)
		{
			String filePath = Utils.MakeFileNameInFile(file_page * MAX_INFILE + sel);

			lock(MyBackupData.LOCK)
			{
				File.WriteAllText(filePath, fileData, Encoding.UTF8);
			}

			BackupManager bm = new BackupManager(Game.Activity.ApplicationContext);
			bm.DataChanged();
		}


		bool ExistsInFile(int sel)
		{
			if (files[sel] == 0) return false;
			return true;
		}
		public void LoadfromInFile(int sel)
		{
			String filePath = Utils.MakeFileNameInFile(file_page * MAX_INFILE + sel);
			try
			{
				string txt;
				lock (MyBackupData.LOCK)
				{
					txt = File.ReadAllText(filePath, Encoding.UTF8);
				}

				VoxelCharacterData dchr;
				if (Utils.CheckLoadData(txt, out dchr))
				{
					this.fileVoxelChar = dchr;
					this.fileData = txt;
					setLoadData = true;
				}
				this.fileName = filePath;
				this.loadedFileNo = file_page * MAX_INFILE + sel;

			}
			catch (Exception)
			{
				setLoadData = false;
			}
		}

		void LoadfromShop(int sel)
		{
			StreamReader sr = new StreamReader(Game.Activity.Assets.Open( Game1.instance.shop.GetItemAssetName(gachaSeries, sel)));
			String buf = sr.ReadToEnd();
			VoxelCharacterData dchr;
			if (Utils.CheckLoadData(buf, out dchr))
			{
				this.fileVoxelChar = dchr;
				this.fileData = buf;
				setLoadData = true;
			}
			this.fileName = Game1.instance.shop.GetItemAssetName(gachaSeries, sel);

			sr.Close();

		}

		public void LoadfromAsset(String assetname)
		{
			StreamReader sr = new StreamReader(Game.Activity.Assets.Open(assetname));
			String buf = sr.ReadToEnd();
			VoxelCharacterData dchr;
			if (Utils.CheckLoadData(buf, out dchr))
			{
				this.fileVoxelChar = dchr;
				this.fileData = buf;
				setLoadData = true;
			}
			this.fileName = assetname;
			sr.Close();
		}

		static public String LoadfromAssetDirect(String assetname)
		{
			StreamReader sr = new StreamReader(Game.Activity.Assets.Open(assetname));
			String buf = sr.ReadToEnd();
			VoxelCharacterData dchr;
			if (Utils.CheckLoadData(buf, out dchr))
			{
				sr.Close();
				return buf;
			}
			sr.Close();
			return null;
		}

		#region セーブデータからサムネイルを作るの, 3つある
		static byte[] flags;
		static int threadConnectionTo;

		void CreateThumbnailFromInFile()
		{
			flags = this.files;
			threadConnectionTo = this.connectionTo;
			thumbnailThread = new System.Threading.Thread(CreateThumbnailFromInFileSub);
			thumbnailThread.Start();
		}

		static void CreateThumbnailFromInFileSub()
		{
			lock(threadLock)
			{
				createThumbnailWorking = true;
				CreateThumbnailFromInFileSubThread(flags);
				createThumbnailWorking = false;
			}
		}

		static void CreateThumbnailFromInFileSubThread(byte[] flags)
		{
			// フォルダから取る
			for (int i = 0; i < dispFiles; i++)
			{
				CheckInFile(flags, i * 9);
				if (flags[i] == 0) continue;

				String filePath = Utils.MakeFileNameInFile(file_page * MAX_INFILE + i);
				if (File.Exists(filePath))
				{
					Utils.StopWatch(0);
					String buf = File.ReadAllText(filePath, Encoding.UTF8);

					VoxelCharacterData dchr;
					if (Utils.CheckLoadData(buf, out dchr))
					{
						FileThumbnail th = default(FileThumbnail);
						th.no = i;
						th.fileName = filePath;
						th.creature = null;
						th.dchr = dchr;

						int wait = 0;
						while (true)
						{
							if (tempThumbnail.no == -1)
							{
								break;
							}
							{
								if (cancelCreateThumbnail) th.no = -1;
							}

							wait++;
							Thread.Sleep(20);
							if(wait > 500)
							{
								break;
							}
						}
						if(wait > 500)
						{
							break;
						}

						if (!cancelCreateThumbnail)
						{
							lock (tempThumbnailLock)
							{
								tempThumbnail = th;
							}
						}
					}
				}

				if (cancelCreateThumbnail)
				{
					break;
				}
			}
			cancelCreateThumbnail = false;
		}

		void CreateThumbnailFromAsset()
		{
			flags = this.files;
			threadConnectionTo = this.connectionTo;
			for (int i = 0; i < dispFiles; i++)
			{
				flags[i] = 1;
			}
			thumbnailThread = new System.Threading.Thread(CreateThumbnailFromAssetSub);
			thumbnailThread.Start();
		}

		static void CreateThumbnailFromAssetSub()
		{
			lock (threadLock)
			{
				createThumbnailWorking = true;
				CreateThumbnailFromAssetSubThread(flags);
				createThumbnailWorking = false;
			}
		}

		static void CreateThumbnailFromAssetSubThread(byte[] flags)
		{
			for (int i = 0; i < dispFiles; i++)
			{
				if (flags[i] == 0) continue;

				AssetManager assets = Game.Activity.Assets;
				var shop = Game1.instance.shop;

				try
				{
					using (var st = assets.Open(shop.GetItemAssetName(gachaSeries, i)))
					{
						using (StreamReader sr = new StreamReader(st))
						{
							String buf = sr.ReadToEnd();

							VoxelCharacterData dchr;
							if (Utils.CheckLoadData(buf, out dchr))
							{
								FileThumbnail th = default(FileThumbnail);
								th.no = i;
								th.fileName = shop.GetItemAssetName(gachaSeries, i);
								th.creature = null;
								th.dchr = dchr;

								int wait = 0;
								while (true)
								{
									if (tempThumbnail.no == -1)
									{
										break;
									}
									{
										if (cancelCreateThumbnail) th.no = -1;
									}

									wait++;
									Thread.Sleep(20);
									if (wait > 500)
									{
										break;
									}
								}
								if (wait > 500)
								{
#if DEBUG
									Utils.StopWatch(0, "Time Out Break :" + wait);
#endif
									break;
								}

								if (!cancelCreateThumbnail)
								{
									lock (tempThumbnailLock)
									{
										tempThumbnail = th;
									}
#if DEBUG
									Utils.StopWatch(0, "End " + wait);
#endif
								}
							}
						}
					}

					if (cancelCreateThumbnail)
					{
						break;
					}
				}
				catch (Java.IO.FileNotFoundException) { }
			}
			cancelCreateThumbnail = false;
		}

		void SavetoServer(int sel)
		{
			if (serverSaveThread == null || serverSaveThread.IsAlive == false)
			{
				serverSaveThread = new Thread(SavetoServerSub);
				selectedUid = -1;
				for (int i = 0; i < thList.Count; i++)
				{
					if (thList[i].no == sel)
					{
						selectedUid = thList[i].uid;
						break;
					}
				}
				if (selectedUid == -1) selectedUid = file_page * FileMenu.MAX_SERVER + sel;
				saveURLData = fileData;
				serverSaveReady = true;
				serverSaveThread.Start();
			}
		}
		static int selectedUid;
		static void SavetoServerSub()
		{
			lock (threadLock)
			{
				Game1.instance.stageLoader.Start(9);
				SavetoServerThread();
				Game1.instance.stageLoader.Cancel();
			}
		}

		static void SavetoServerThread()
		{
			Utils u = Game1.instance.util;

			// 新規取得
			if (Game1.instance.userData.userID < 1 )
				return;

			if (selectedUid == -1) return;

			String strSave = JsonClass.ZipAndBase64(saveURLData);
			int save = 1;
			String URL = Game1.instance.util.connectURL + Game1.URL_FILE_SAVE;
			var postData = new Dictionary<string, string>
				 {
					  { VHP.PARAM_UID ,Game1.instance.userData.userID.ToString() },
					  { VHP.PARAM_SID ,Game1.instance.userData.sessionID},
					  { VHP.PARAM_DID ,selectedUid.ToString()},
					  { VHP.PARAM_FLAG , "0"},
					  { VHP.PARAM_NAME ,Game1.instance.preference.GetUserName("")},
					  { VHP.PARAM_CC , Utils.MD5(Utils.secretKey + Game1.instance.userData.userID.ToString() + selectedUid.ToString() + strSave) },
					  { VHP.PARAM_DAT ,strSave},
				 };


			webTaskSave = Utils.HttpPost(save, URL, postData);

			string buf = webTaskSave.Result;
			bool saved = false;
			if (buf != VHP.ERROR)
			{
				try
				{
					APISaveResult rslt = JsonClass.FromJson<APISaveResult>(Encoding.UTF8.GetBytes(buf));
					saved = rslt != null && rslt.stat == VHP.HTTPRESULT_OK;
				}
				catch (Exception) { }
			}
			FileMenu.serverSaveReady = false;
			if (saved)
			{
				FileMenu.status = STAT.Saved;
				waitFileMenuDisable = true;
			}
			else
			{
				FileMenu.status = STAT.None;
			}
		}


		void LoadfromServer(int sel)
		{
			for (int i = 0; i < thList.Count; i++)
			{
				if (thList[i].no == sel)
				{
					this.fileData = thList[i].data;
					this.setLoadData = true;
					return;
				}
			}
		}

		void CreateThumbnailFromURL()
		{
			page_fill = false;
			// 新規取得
			if (Game1.instance.userData.userID < 1)
				return;

			flags = this.files;

			thumbnailThread = new System.Threading.Thread(CreateThumbnailFromURLSub);
			thumbnailThread.Start();
		}

		static void CreateThumbnailFromURLSub()
		{
			lock (threadLock)
			{
				createThumbnailWorking = true;
				lock (tempThumbnailLock)
				{
					tempThumbnail.no = -1;
				}
				CreateThumbnailFromURLSubThread(flags);
				createThumbnailWorking = false;
			}
		}

		static void CreateThumbnailFromURLSubThread(byte[] flags)
		{
			Game1.instance.stageLoader.Start(9);
			int offset = file_page * MAX_INFILE;

			bool isError = false;

			int post = 0;
			String URL = Game1.instance.util.connectURL + Game1.URL_FILE_LOAD;
			var postData = new Dictionary<string, string>
				 {
					  { VHP.PARAM_UID ,Game1.instance.userData.userID.ToString() },
					  { VHP.PARAM_SID ,Game1.instance.userData.sessionID},
					  { VHP.PARAM_PAGE ,file_page.ToString() },
				 };

			webTask = Utils.HttpPost(post, URL, postData);
			Game1.instance.stageLoader.Cancel();
			if (webTask.Result != VHP.ERROR)
			{
				try
				{
					APILoadResult thumb = GetServerResult<APILoadResult>(webTask.Result);
					if (thumb != null)
					{
						if (thumb.stat == VHP.HTTPRESULT_OK)
						{
							Game1.instance.coin.SetCoin(thumb.coin);
							for (int i = 0; i < MAX_SERVER; i++)
							{
								// 存在していたら
								bool isExist = false;
								for (int ii = 0; ii < thumb.datum.Length; ii++)
								{
									if (thumb.datum[ii].did - offset == i)
									{
										isExist = true;
										break;
									}
								}
								if (isExist)
								{
									flags[i] = 1;
								}
								else
								{
									flags[i] = 0;
								}
							}

							for (int i = 0; i < thumb.datum.Length; i++)
							{
								int wait = 0;
								while (true)
								{
									if (tempThumbnail.no == -1)
									{
										break;
									}
									if (cancelCreateThumbnail || resetTask || waitFileMenuDisable)
									{
										break;
									}

									wait++;
									Thread.Sleep(20);
									if (wait > 500)
									{
										break;
									}
								}
								if (wait > 500 || cancelCreateThumbnail || resetTask || waitFileMenuDisable)
								{
									break;
								}
								VoxelCharacterData dchr;
								int no = thumb.datum[i].did - offset;
								try
								{
									if (Utils.CheckLoadData(JsonClass.Base64AndUnZip(thumb.datum[i].dat), out dchr))
									{
										FileThumbnail th = default(FileThumbnail);
										th.no = no;
										th.uid = thumb.datum[i].did;
										th.fileName = thumb.datum[i].name;
										th.creature = null;
										th.dchr = dchr;
										th.data = JsonClass.Base64AndUnZip(thumb.datum[i].dat);

										lock (tempThumbnailLock)
										{
											tempThumbnail = th;
										}
									}
									else
									{
										flags[no] = 3;
									}
								}
								catch (Exception)
								{
									flags[no] = 3;
								}
							}
						}
						else
						{
							isError = true;
						}
					}
					else
					{
						isError = true;
					}
				}
				catch (Exception)
				{
					isError = true;
				}
			}
			else
			{
				isError = true;
			}
			if(isError)
			{
				for (int i = 0; i < MAX_SERVER; i++)
				{
					if (flags[i] == 1)
					{
						flags[i] = 3;
					}
				}
			}
			webTask = null;
		}

		static T GetServerResult<T>(string strResult)
		{
			return JsonClass.FromJson<T>(Encoding.UTF8.GetBytes(strResult));
		}
		#endregion

		public void Draw()
		{
			if (menuEnabled == false)
			{
				return;
			}
			if (connectionTo == 3 && shopPhase == 0)
			{
				return;
			}

			SpriteBatch sbatch = Game1.instance.spriteBatch;
			Utils u = Game1.instance.util;

			// window背景
			sbatch.Begin();
			u.DrawCornerRect(sbatch, fileMenuRect, new Color(100, 100, 237), 511);
			sbatch.End();

			// 一旦、通常描画
			GraphicsDevice device = Game1.instance.GraphicsDevice;
			MyEffect effect = Game1.instance.effect;
			Viewport oldVp = device.Viewport;
			Viewport vp = oldVp;

			vp.X = vpRect.X;
			vp.Y = vpRect.Y;
			vp.Width = vpRect.Width;
			vp.Height = vpRect.Height;

			device.Viewport = vp;
			device.Clear(ClearOptions.DepthBuffer | ClearOptions.Stencil, Color.Black, 1.0f, 0);
			device.DepthStencilState = DepthStencilState.Default;

			// 3Dバーチャル
			Vector3 oldLight = effect.DirectionalLight;
			effect.DirectionalLight = light;
			Matrix matrix = Matrix.Identity;
			cam1.CalcProjectionViewMatrix();
			Matrix projection = cam1.ProjectionMatrix;
			Matrix view = cam1.ViewMatrix;
			effect.Projection = projection;
			effect.View = view;
			effect.CameraPosition = cam1.CameraPosition;

			// キャラ
			Vector3 p;
			p.Z = 0;
			Matrix baseRotation = Matrix.CreateRotationX(-(float)(Math.PI * 0.25));
			for (int i = 0; i < dispFiles; i++)
			{
				if (files[i] == 2)
				{
					continue;
				}
				else if (files[i] == 1)
				{
					p.X = (float)((i % DISP_NUM_X) * ITEM_WIDTH);
					p.Y = -(i / DISP_NUM_X) * ITEM_WIDTH;
					if (selectedThumbnail != i)
					{
						matrix = baseRotation * Matrix.CreateTranslation(p);
					}
					else
					{
						p.Y += (1 - distanceNearThumbnail) * 5;
						p.Z += (1 - distanceNearThumbnail) * 12;
						matrix = Matrix.CreateScale(2 - distanceNearThumbnail) * baseRotation * Matrix.CreateTranslation(p);
						p.Z = 0;
					}
					charaLoading.GetParts().DrawDirect(matrix);
				}
			}

			// 床
			bool firstfloor = true;
			var m = Matrix.CreateTranslation(-5, -5, -6);
			for (int i = 0; i < dispFiles; i++)
			{
				p.X = (float)((i % DISP_NUM_X) * ITEM_WIDTH);
				p.Y = -(i / DISP_NUM_X) * ITEM_WIDTH;
				if (selectedThumbnail != i)
				{
					matrix =  m * baseRotation * Matrix.CreateTranslation(p);
				}
				else
				{
					p.Y += (1 - distanceNearThumbnail) * 5;
					p.Z += (1 - distanceNearThumbnail) * 12;
					matrix = m * Matrix.CreateScale(2 - distanceNearThumbnail) * baseRotation * Matrix.CreateTranslation(p);
					p.Z = 0;
				}
				floor.DrawDirect(matrix, effect.EffectFlat, firstfloor);
				firstfloor = false;
			}

			// サムネ
			for (int i = 0; i < thList.Count; i++)
			{
				int thno = thList[i].no;
				p.X = (float)((thno % DISP_NUM_X) * ITEM_WIDTH);
				p.Y = -(thno / DISP_NUM_X) * ITEM_WIDTH;
				if (selectedThumbnail != thno)
				{
					matrix = baseRotation * Matrix.CreateTranslation(p);
				}
				else
				{
					p.Y += (1 - distanceNearThumbnail) * 5;
					p.Z += (1 - distanceNearThumbnail) * 12;
					matrix = Matrix.CreateScale(2 - distanceNearThumbnail) * baseRotation * Matrix.CreateTranslation(p);
					p.Z = 0;
				}
				EffectTechnique tmpTech = null;
				if (connectionTo == 3)  // gacha
				{
					if (Game1.instance.shop.HasItem(gachaSeries, i) == 0)
					{
						tmpTech = effect.EffectBlack;
					}
				}
				thList[i].creature.DrawDirect(matrix, tmpTech);
			}

			p.X = 0;
			p.Y = (1 - distanceNearThumbnail) * 5;
			p.Z = (1 - distanceNearThumbnail) * 12;
			matrix = arrowWorld * Matrix.CreateTranslation(p);
			arrow.DrawDirect(matrix);

			effect.DirectionalLight = oldLight;

			// 後からやりたいテキスト
			bool firsttext = true;
			emptyText.SetTargetCamera(cam1);
			errorText.SetTargetCamera(cam1);
			emptyCoinText.SetTargetCamera(cam1);
			coin1Text.SetTargetCamera(cam1);
			p.Z = 6;
			matrix = Matrix.Identity;
			for (int i = 0; i < dispFiles; i++)
			{
				if ((files[i] == 0) || (files[i] == 3) || IsNetSaveMode() ) {
					p.X = (float)((i % DISP_NUM_X) * ITEM_WIDTH);
					p.Y = -(i / DISP_NUM_X) * ITEM_WIDTH;
					p.Z = 6;
					ObjText no;
					switch(files[i])
					{
						case 0:
							if (IsNetSaveMode())
							{
								no = emptyCoinText;
								p.Y += 5;
							}
							else
							{
								no = emptyText;
							}
							break;
						case 3:
							no = errorText;
							break;
						default:
							no = coin1Text;
							p.Y -= 10;
							p.Z += 10;
							break;
					}
					if (selectedThumbnail != i)
					{
						no.position = p;
						no.translation = matrix;
					}
					else
					{
						p.Y += (1 - distanceNearThumbnail) * 5;
						p.Z += (1 - distanceNearThumbnail) * 60;
						no.position = p;
						no.translation = Matrix.CreateScale(2 - distanceNearThumbnail);
					}
					no.DrawDirect(matrix, effect.EffectFlat, firsttext);
					firsttext = false;
				}
			}

			device.Viewport = oldVp;

			if (connectionTo == 3)
			{
				slideArea.Draw();
			}


			if (pageBtn[0] != null && pageBtn[1] != null)
			{
				sbatch.Begin(SpriteSortMode.Deferred, null, null, null, null);
				pageBtn[0].Draw(sbatch);
				pageBtn[1].Draw(sbatch);
				sbatch.End();
			}


			// メニューバー
			closeBtn.Draw();
			saveLoadBtn.Draw();

		}

		public int GetSelectedThumbNail()
		{
			return selectedThumbnail;
		}
		public void SetSelectedThumbNail(int a)
		{
			selectedThumbnail = a;
			lookAt.X = (selectedThumbnail % DISP_NUM_X) * ITEM_WIDTH;
			lookAt.Y = (selectedThumbnail / DISP_NUM_X) * ITEM_HEIGHT;
		}

		public List<FileThumbnail> GetFileThumbnailList()
		{
			return thList;
		}
		public void DrawCoin(SpriteBatch s)
		{
			Color cl;
			int n = Game1.instance.coin.GetCoinNum();
			if (Game1.instance.coin.IsCoinChecked())
			{
				cl = Color.White;
			}
			else
			{
				cl = Color.Gray;
			}
			Vector2 pos;
			Utils u = Game1.instance.util;
			float sz = u.iconPX / 2.0f;
			String nStr = "$" + n.ToString();
			pos.X = u.screenWidthPX - u.iconPX - sz * (nStr.Length + 1) / 4;
			pos.Y = u.screenHeightPX - u.iconPX;
			Game1.instance.DrawSpriteStringPXWithShadow(s, pos, "$", sz, Color.White, Color.Black);
			pos.X += sz;
			if (n < 0) n = 0;
			Game1.instance.DrawSpriteStringPXWithShadow(s, pos, n.ToString(), sz, cl, Color.Black, 2, true);
		}
	}
}
