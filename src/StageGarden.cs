/*
 * Runs a garden stage where saved voxel creatures are placed on a floor map, moved by touch and
 * saved locally and to a server. Initialize builds the menus and icon pane, loads the floor, and
 * calls LoadStart, which can queue a saved garden. Update then runs in one of three modes each
 * frame: it loads one queued creature, drives the file menu until it closes, or handles touch,
 * camera and the on-screen guide. The units list, saveData.fileno and the asset lists grow
 * together whenever a creature is added, which is what SaveData and SaveServerData depend on. Draw
 * splits its work across phases, with the file menu replacing the icons while it is open.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace VelroRa {

    internal class StageGarden : StageBase {
        /// <summary>
        /// Name of the compressed floor map in the documents folder; the bundled asset is used when
        /// that file is absent or cannot be parsed.
        /// </summary>
        public const string DATA_FILE = "garden.map";
        public const string DEFAULT_ASSET = "map/garden.txt";
        /// <summary>
        /// Once this many units exist, AddCreature disables the Load button; Clear enables it
        /// again.
        /// </summary>
        const int CREATURE_MAX = 15;
        /// <summary>
        /// Used as a height offset added to Z while a creature is held, not as a time.
        /// </summary>
        const float CAMERA_FIX_TIME = 10.0f;
        protected ModelViewCamera camera = null;
        protected MenuObject mainMenu = null;
        protected Menu.IconPane icons = null;
		protected Menu.ActionIcon stayButton = null;
        FileMenu fileMenu = null;
        /// <summary>
        /// Thumbnail index from the last closed file menu, or -1 when none has been chosen yet.
        /// </summary>
        int savedThumbNail = -1;
        GardenSaveData saveData = new GardenSaveData();
        /// <summary>
        /// Non-null only while a saved garden is being restored, one creature per frame.
        /// </summary>
        GardenSaveData loadingData = null;
        protected int loadCount = 0;
        protected bool loading = false;
        /// <summary>
        /// Each distinct file number appears here once, at the same index as its creature text in
        /// assetCache.
        /// </summary>
        protected List<int> assetNoList = new List<int>();
        protected List<string> assetCache = new List<string>();
        protected List<CreatureBase> units = new List<CreatureBase>();
        protected HttpPost httpPost = null;
        /// <summary>
        /// Raw bytes of the floor map file as read from disk, sent unchanged in the server save.
        /// </summary>
        protected byte[] mapData = null;
        protected bool bgm = false;
        /// <summary>
        /// Step of the guide sequence: 0 to 2 are active steps, 3 means done, and adding 10 marks a
        /// step that is paused while the file menu is open.
        /// </summary>
        protected int guideStat = 0;
        protected LabelObject guideLabel;

        protected CreatureBase focus = null;
        CreatureCursor cursor = null;
        CreatureBase hold = null;
        /// <summary>
        /// Target position for the held creature, applied every frame while a finger stays down.
        /// </summary>
        Vector3 holdPosition = new Vector3();

        public override void Initialize () {
            Utils util = Game1.instance.util;
            util.ReCalcWindowSize();
            InitMainMenu ();
            InitIconPane();
            // The floor is loaded before the camera is built, because the camera takes
            // FloorMapRange once the floor data has been set.
            LoadFloorData ();
            Game1.instance.effect.DirectionalLight = new Vector3 (0.2f, 0.2f, -1.0f);
            camera = new ModelViewCamera (FloorMapRange);
            camera.Reset ();
            bgm = false;

            // The guide label spans the screen width and is one icon high; it stays hidden until
            // the guide step in Update shows it.
            guideLabel = new LabelObject("", util.iconPX / 2.0f, (int)util.screenWidthPX, (int)util.iconPX);
            guideLabel.setBackgroundColor(Android.Graphics.Color.Argb(50,1,1,1));
            guideLabel.hide();
            guideStat = 0;

            // The handler is subscribed here and removed in Close, so Close must run for every
            // Initialize.
            LoadStart();
            Game1.instance.Window.ClientSizeChanged += OnClientSizeChanged;
            Game1.instance.UnlockOrientation ();

            backgroundColor = Microsoft.Xna.Framework.Color.SkyBlue;
        }
        public override void Close() {
            Game1.instance.Window.ClientSizeChanged -= OnClientSizeChanged;
            if (icons != null) {
                icons.Close ();
            }
            base.Close ();
        }
        protected void OnClientSizeChanged (Object sender, EventArgs e) {
            // Dropping the file menu on resize means Update rebuilds nothing for it; the user
            // reopens it from the main menu, which is reopened here.
            fileMenu = null;
            mainMenu.OpenMenu ();
            if (icons != null) {
                icons.Align ();
            }
        }
        protected virtual void Exit () {
            guideLabel.hide();
            Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToTitle;
        }
        protected virtual void InitMainMenu () {
            Utils util = Game1.instance.util;
            mainMenu = new MenuObject ("gameMenu", null);
            mainMenu.Initialize (EnumPosition.TopRight, EnumDirection.Left, util.marginDP, util.marginDP,
                MenuObject.EnumMenuAnimation.NoAnimation, MenuObject.EnumMenuAnimation.NoAnimation, new MenuObject.EnumMenuItems[]{
                    MenuObject.EnumMenuItems.ButtonMenu
                }
            );
            // The stage sub-menu hangs off the ButtonMenu item; MenuSelected matches it by the
            // name "stageSubMenu".
            MenuObject menu = mainMenu.AddSubMenu (MenuObject.EnumMenuItems.ButtonMenu, "stageSubMenu");
            menu.Initialize (EnumPosition.BottomCenter, EnumDirection.Down, 0, 0,
                MenuObject.EnumMenuAnimation.NoAnimation, MenuObject.EnumMenuAnimation.NoAnimation, new MenuObject.EnumMenuItems[]{
                    MenuObject.EnumMenuItems.ButtonLoad,
                    MenuObject.EnumMenuItems.ButtonSave,
                    MenuObject.EnumMenuItems.ButtonClear,
                    MenuObject.EnumMenuItems.ButtonEdit,
                    MenuObject.EnumMenuItems.ButtonExit
                }
            );
            menu.SetModal (true);
            menu.SetAutoHide (true);
            Game1.instance.AddRootMenu (mainMenu);
            mainMenu.OpenMenu ();
        }
        
        protected virtual void InitIconPane() {
            // Create the pane
            icons = new Menu.IconPane(Menu.ALIGN.BOTTOM_RIGHT, false);
            // Create and add icons
			icons.Add(new Menu.ActionIcon("ui/btn_target_change", 1.0f, new Menu.Action(NextCreature)));
			// PAUSE ICON
			stayButton = new Menu.ActionIcon ("ui/btn_pause", 1.0f, () => {
				// The stay flag is set to the inverse of the button's Selected state; Draw copies
				// focus.Stay back into Selected every frame, so the button follows whichever
				// creature is focused.
				if (focus != null) {
					focus.Stay = !stayButton.Selected;
				}
				});
			Texture2D tex = Utils.ContentLoad<Texture2D>("ui/btn_play");
			stayButton.SetSelectedTexture(tex);
			stayButton.SelectedColor = Microsoft.Xna.Framework.Color.White;
			icons.Add(stayButton);
			// RECORD ICON
			icons.Add(new Menu.RecIcon ());

            // Align the pane
            icons.Align();
        }

        protected virtual void LoadFloorData() {
            FloorMapData fmd = null;
            // Reads the compressed map from the documents folder, unzips it and parses the JSON;
            // any exception is swallowed and leaves fmd null.
            string path_to_data_file = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/" + DATA_FILE;
            if (System.IO.File.Exists(path_to_data_file)) {
                try {
                    mapData = System.IO.File.ReadAllBytes(path_to_data_file);
                    fmd = JsonClass.FromJson<FloorMapData>(JsonClass.UnzipData(mapData));
                } catch (Exception) {
                    // do nothing
                }
            }
            // Fallback path: the bundled text asset is turned into UTF-16 bytes before it is
            // parsed. mapData keeps any bytes that were read even if parsing failed.
            if (fmd == null) {
                // use standard;
                string bdat = Utils.GetContentFromAsset(DEFAULT_ASSET);
                fmd = JsonClass.FromJson<FloorMapData>(System.Text.Encoding.Unicode.GetBytes(bdat));
            }
            InitFloorData (fmd, Game1.FLOOR_ZOOM);
        }

        protected virtual void LoadStart() {
            // fileno starts empty, so the save lists only hold creatures that actually load.
            saveData.fileno = new List<int>();
            string file_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/gardendata.txt";
            try {
                if (System.IO.File.Exists(file_path)) {
                    // The save file is read as UTF-8 text and passed to the parser as ASCII bytes.
                    // If the file is missing or anything throws, loading stays false and the
                    // garden starts empty.
                    loadingData = JsonClass.FromJson<GardenSaveData> (System.Text.Encoding.ASCII.GetBytes(System.IO.File.ReadAllText(file_path, System.Text.Encoding.UTF8)));
                    loadCount = 0;
                    // Setting loading makes Update call Loading every frame instead of handling
                    // input, until the queue is drained.
                    loading = true;
                    if (!bgm) {
                        bgm = true;
                        Game1.instance.SongPlay(Game1.SONGS.WAKUWAKU, true);
                    }
                }
            } catch (Exception) {
                // do nothing
            }
        }

        /// <summary>
        /// Restores one saved creature per call, using loadCount as the index. positions, angles
        /// and stays are read at the same index as fileno, so the saved lists are expected to line
        /// up. A file that fails to load is skipped but still counted, so it is dropped from
        /// saveData. With an empty fileno list, 0 &gt;= 0 ends loading on the first call.
        /// </summary>
        protected virtual void Loading() {
            int i = loadCount;
            if (loadingData.fileno.Count > 0) {
                int fileNo = loadingData.fileno[i];
                Character.Creature.GardenCreature c = LoadCreature (fileNo);
                if (c != null) {
                    // fileNo is recorded only after LoadCreature has added the creature to units,
                    // which keeps fileno and units in the same order.
                    saveData.fileno.Add(fileNo);
                    c.SetPosition (loadingData.positions [i]);
                    c.SetAngle (loadingData.angles [i]);
                    c.Stay = loadingData.stays[i];
                    c.UpdateTranslation ();
                }
                loadCount++;
            }
            if (loadCount >= loadingData.fileno.Count) {
                loadingData = null;
                loading = false;
            }
        }
        public override void MenuSelected(MenuObject menu) {
            if (menu.name == "stageSubMenu") {
                if (menu.selectedItem == MenuObject.EnumMenuItems.ButtonExit) {
                    Exit ();
                } else if (menu.selectedItem == MenuObject.EnumMenuItems.ButtonLoad) {
                    // The main menu is closed while the file menu is active; Update reopens it
                    // once the file menu reports it is no longer enabled.
                    mainMenu.CloseMenu (true);
                    if (fileMenu == null) {
                        fileMenu = new FileMenu ();
                    }
                    fileMenu.Initialize (FileMenu.MODE.LOAD, 0, false, true, true, false, 0, false);
                    if (savedThumbNail != -1) {
                        fileMenu.SetSelectedThumbNail(savedThumbNail);
                    }
                } else if (menu.selectedItem == MenuObject.EnumMenuItems.ButtonSave) {
                    // SaveData runs first because SaveServerData reuses the positions, angles and
                    // stays lists it refills.
                    SaveData ();
                    SaveServerData ();
                } else if (menu.selectedItem == MenuObject.EnumMenuItems.ButtonClear) {
                    focus = null;
                    cursor = null;
                    // Every unit is deactivated before the lists are emptied. fileno is cleared
                    // too, so a later save writes an empty garden.
                    for (int i = 0; i < units.Count; i++) {
                        units [i].Deactivate ();
                    }
                    units.Clear ();
                    saveData.fileno.Clear ();
                    // Clearing drops the count below CREATURE_MAX, so Load is enabled again.
                    mainMenu.GetSubMenu (MenuObject.EnumMenuItems.ButtonMenu).SetItemDisplay (MenuObject.EnumMenuItems.ButtonLoad, MenuObjParam.EnumDisplayStatus.Enable);
                    if (bgm) {
                        bgm = false;
                        Game1.instance.SongStop ();
                    }
                } else if (menu.selectedItem == MenuObject.EnumMenuItems.ButtonEdit) {
                    guideLabel.hide();
                    Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToStageEditMap;
                }
            }
        }
        public override void Update(GameTime gameTime) {
            float td = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (loading) {
                Loading ();
            }
            else if (fileMenu != null) {
                // While the file menu is enabled it takes all the updates; the frame it turns
                // disabled, its result is consumed and the menu is thrown away.
                if (fileMenu.Enabled) {
                    fileMenu.Update (td);
                }
                else {
                    if (fileMenu.IsSetLoadData()) {
                        // added
                        int fileNo = fileMenu.GetLoadedFileNo();
                        string filename = fileMenu.GetFileName ();
                        string filebytes = fileMenu.GetFileDataBytes ();
                        // fileno is appended before AddCreature puts the creature into units, so
                        // both lists stay in step. A file number already in assetNoList is not
                        // cached a second time.
                        saveData.fileno.Add (fileNo);
                        if (assetNoList.IndexOf (fileNo) < 0) {
                            assetNoList.Add (fileNo);
                            assetCache.Add (filebytes);
                        }
                        Character.Creature.GardenCreature fc = new Character.Creature.GardenCreature(filename, filebytes);
                        Vector3 lookAt = camera.LookAt;
                        // The new creature is placed under the camera's look-at point at Z 100.
                        lookAt.Z = 100.0f;
                        fc.SetPosition(lookAt);
                        fc.UpdateTranslation();
                        AddCreature(fc);
                        if (!bgm) {
                            bgm = true;
                            Game1.instance.SongPlay(Game1.SONGS.WAKUWAKU, true);
                        }
                    }
                    savedThumbNail = fileMenu.GetSelectedThumbNail ();
                    fileMenu = null;
                    mainMenu.OpenMenu ();
                }
                // Pauses an unfinished guide step by adding 10 and hides the label. For example,
                // step 1 becomes 11 and is not raised again, because 11 is not below 3.
                if (guideStat < 3) {
                    guideStat += 10;
                    guideLabel.hide();
                }
            }
            else {
                TouchStatus ts = Game1.instance.touchStatus;
                Vector2 o, v, r;
                bool hit;
                float pX, pY, pR;
                GamePadState gp = Game1.instance.padStatus;
                Utils util = Game1.instance.util;

                if (ts.TapStat (out o)) {
                    // A tap on the icon pane is consumed here so it does not also move or select a
                    // creature.
                    if (icons.Contain (o)) {
                        ts.IgnoreTouchStatus ();
                    } else {
                        Vector3 pos = Game1.instance.util.GetTouchFloorPos(Game1.instance.GraphicsDevice, Game1.instance.camera, o.X, o.Y, Game1.instance.GraphicsDevice.Viewport);
                        Character.Creature.GardenCreature c = (Character.Creature.GardenCreature)(TapCreature(pos));
                        if (c != null) {
                            SetFocus (c);
                        }
                        else {
                            // Tapping empty floor sends the focused creature toward that floor
                            // point.
                            if (focus != null) {
                                focus.TargetPosition = pos;
                            }
                        }
                    }
                }
                if (ts.HoldStat (out o)) {
                    Vector3 pos = Game1.instance.util.GetTouchFloorPos(Game1.instance.GraphicsDevice, Game1.instance.camera, o.X, o.Y, Game1.instance.GraphicsDevice.Viewport);
                    Character.Creature.GardenCreature c = (Character.Creature.GardenCreature)(TapCreature(pos));
                    if (c != null) {
                        hold = c;
                        holdPosition = c.GetPosition();
                        // The held creature is lifted by 10 above its current position as long as
                        // it stays held.
                        holdPosition.Z += CAMERA_FIX_TIME;
                        SetFocus (c);
                    }
                }
                if (ts.DragStat (out o, out v, out r, out hit)) {
                    if (hold == null) {
                        camera.Drag(r);
                    }
                    else {
                        Vector3 pos = Game1.instance.util.GetTouchFloorPos(Game1.instance.GraphicsDevice, Game1.instance.camera, v.X, v.Y, Game1.instance.GraphicsDevice.Viewport);
                        // Keeps the dragged creature 30 units inside the floor. For example, with
                        // floorRange.X 0 and Width 500, X is clamped to the range 30 to 470.
                        float m = 30.0f;
                        if (pos.X < floorRange.X + m) {
                            pos.X = floorRange.X + m;
                        } else if (pos.X > floorRange.X + floorRange.Width - m) {
                            pos.X = floorRange.X + floorRange.Width - m;
                        }
                        if (pos.Y < floorRange.Y + m) {
                            pos.Y = floorRange.Y + m;
                        }
                        else if (pos.Y > floorRange.Y + floorRange.Height - m) {
                            pos.Y = floorRange.Y + floorRange.Height - m;
                        }
                        pos.Z = GetFloorHeight (pos) + CAMERA_FIX_TIME;
                        float holdAngle = hold.GetAngleZ();
                        Vector3 holdMove;
                        // The new hold position is taken only when HitTestFloor returns false,
                        // shifted by the returned holdMove; otherwise the previous holdPosition is
                        // kept.
                        if (!HitTestFloor(hold, pos, holdAngle, hold.GetPosition(), holdAngle, out holdMove)) {
                            holdPosition = pos + holdMove;
                        }
                    }
                }
                if (ts.PinchStat (out o, out pX, out pY, out pR, out v)) {
                    camera.Pinch(pY, pR, v);
                }
                else {
                    camera.Pinch();
                }
                if (hold != null) {
                    // While any finger remains down, the creature is pinned to holdPosition with
                    // zero velocity; lifting all fingers releases it.
                    if (ts.CheckFinger (out o)) {
                        hold.SetPosition (holdPosition);
                        hold.SetVelocity (Vector3.Zero);
                        hold.UpdateTranslation ();
                    } else {
                        hold = null;
                    }
                }
                if (gp.IsConnected && gp.IsButtonDown (Buttons.Back)) {
                    Exit ();
                }

                // guide
                if (guideStat >= 10) {
                    guideStat -= 10;
                    guideLabel.show(-1);
                }
                switch (guideStat) {
                    case 0:
                        // The tap hint is shown only for an empty garden; if creatures already
                        // exist, the guide jumps straight to done.
                        if (units.Count == 0) {
                            guideLabel.setText(Game.Activity.GetString(Resource.String.TapDoubleTap));
                            guideLabel.setMargins(0, (int)(util.screenHeightPX / 2), 0, 0);
                            guideLabel.show(0);
                            ++guideStat;
                        }
                        else {
                            guideStat = 3;
                        }
                        break;
                    case 1:
                        // Once the first creature appears, the next-target hint is placed just
                        // above the icon row.
                        if (units.Count > 0) {
                            guideLabel.setText(Game.Activity.GetString(Resource.String.NextTarget));
                            guideLabel.setMargins(0, (int)(util.screenHeightPX - util.iconPX * 2.5), 0, 0);
                            guideLabel.show(15);
                            ++guideStat;
                        }
                        break;
                    case 2:
                        // Step 2 waits until the label's own update returns false, then the guide
                        // finishes.
                        if (!guideLabel.update(td)) {
                            ++guideStat;
                        }
                        break;
                }
            }
            // The cursor is updated in every mode and dropped once it reports that it is no longer
            // alive.
            if (cursor != null) {
                cursor.Update(td);
                if (!cursor.Alive()) {
                    cursor = null;
                }
            }
            base.Update (gameTime);
            camera.Update (gameTime);
        }
        public override void Draw(int phase) {
            if (phase == 0) {
                // Phase 0 cancels stage loader slot 0 and draws the selection cursor; phase 1
                // clears to the sky colour; any later phase draws the overlay UI.
                Game1.instance.stageLoader.Cancel (0);
                if (cursor != null) {
                    cursor.Draw ();
                }
            } else if(phase == 1) {
                Game1.instance.GraphicsDevice.Clear(backgroundColor);
            } else {
                // The icons are drawn only while no file menu is open and a creature is focused.
                if (fileMenu == null) {
                    if(focus != null) {
						// Update the state of the stay button
						stayButton.Selected = focus.Stay;
						// draw on screen buttons
                        icons.Draw();
                    }
                }
                else {
                    fileMenu.Draw ();
                }
            }
            base.Draw (phase);
        }
        protected void AddCreature(Character.Creature.GardenCreature c) {
            // If the lookup by Name finds an existing creature, the new one is given it as Leader.
            CreatureBase leader = GetCreature(c.Name);
            if (leader != null) {
                c.Leader = (Character.Creature.GardenCreature)leader;
            }
            units.Add(c);
            if (units.Count >= CREATURE_MAX) {
                mainMenu.GetSubMenu (MenuObject.EnumMenuItems.ButtonMenu).SetItemDisplay (MenuObject.EnumMenuItems.ButtonLoad, MenuObjParam.EnumDisplayStatus.Disable);
            }
            base.AddCreature (c); 
        }
        /// <summary>
        /// Reads the creature file for fileNo as UTF-8 text and checks it with CheckLoadData. It
        /// returns null on a read error or a failed check, and adds nothing in that case.
        /// </summary>
        private Character.Creature.GardenCreature LoadCreature(int fileNo) {
            string path_to_file = Utils.MakeFileNameInFile(fileNo);
            string bdat;
            try {
                bdat = System.IO.File.ReadAllText(path_to_file, System.Text.Encoding.UTF8);
                VoxelCharacterData chdat;
                if (!Utils.CheckLoadData(bdat, out chdat)) {
                    return null;
                }
            } catch (Exception) {
                return null;
            }
            Character.Creature.GardenCreature c = new Character.Creature.GardenCreature (path_to_file, bdat);
            // The creature text is cached once per file number, for the server upload.
            if (assetNoList.IndexOf (fileNo) < 0) {
                assetNoList.Add (fileNo);
                assetCache.Add (bdat);
            }
            AddCreature (c);
            return c;
        }
        private void SaveData() {
            string path_to_save = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/gardendata.txt";
            // The three lists are created on the first save and cleared on later saves, then
            // refilled in units order, which matches the fileno order.
            if (saveData.positions == null) {
                saveData.positions = new List<Vector3>();
                saveData.angles = new List<float> ();
                saveData.stays = new List<bool> ();
            } else {
                saveData.positions.Clear ();
                saveData.angles.Clear ();
                saveData.stays.Clear ();
            }
            for (int i = 0; i < units.Count; i++) {
                CreatureBase u = units [i];
                saveData.positions.Add (u.GetPosition());
                saveData.angles.Add (u.GetAngleZ());
                saveData.stays.Add (u.Stay);
            }
            // The JSON bytes are turned into a string as ASCII and written as UTF-8. A toast
            // reports whether the write succeeded.
            string st = System.Text.Encoding.ASCII.GetString(JsonClass.ToJson<GardenSaveData> (saveData));
            try {
                System.IO.File.WriteAllText (path_to_save, st, System.Text.Encoding.UTF8);
                Utils.Toast (Resource.String.Saved, false);
            } catch (Exception) {
                Utils.Toast (Resource.String.NotSaved, false);
            }
        }
        private void SaveServerData() {
            GardenServerData pd = new GardenServerData ();
            pd.assetNo = new List<int> ();
            // The lists filled by SaveData are shared with this object, not copied.
            pd.positions = saveData.positions;
            pd.angles = saveData.angles;
            pd.stays = saveData.stays;
            pd.asset = assetCache;
            pd.camPos = camera.LookAt;
            pd.camAngX = camera.AngleX;
            pd.camAngZ = camera.AngleZ;
            pd.camDistance = camera.Distance;
            pd.mapData = this.mapData;

            // Turns each saved file number into its index in the deduplicated asset list. For
            // example, fileno [7, 3, 7] with assetNoList [7, 3] gives assetNo [0, 1, 0].
            for (int i = 0; i < saveData.fileno.Count; i++) {
                pd.assetNo.Add (assetNoList.IndexOf (saveData.fileno [i]));
            }

            httpPost = new HttpPost ();
            if (httpPost.GetStatus () != HttpPost.PostStatus.Working) {
                System.Security.Cryptography.MD5 hash = System.Security.Cryptography.MD5.Create ();
                // The payload is the zipped, Base64-encoded JSON, or an empty string when there
                // are no creatures.
                string ss = saveData.fileno.Count > 0 ? JsonClass.ZipAndBase64 (System.Text.Encoding.UTF8.GetString (JsonClass.ToJson<GardenServerData> (pd))) : "";
                string salt = "SAVE_SALT_PLACEHOLDER";
                // The check code is the MD5 of the salt, the user ID and the payload, joined in
                // that order.
                string _cc = Utils.MD5 (salt + Game1.instance.userData.userID.ToString () + ss);
                httpPost.Post ("https://www.garden-server.example/api/garden_save.php", new Dictionary<string, string> {
                    { "uid", Game1.instance.userData.userID.ToString() },
                    { "sid", Game1.instance.userData.sessionID },
                    { "dat_ver", "1" },
                    { "cc", _cc },
                    { "name", Game1.instance.preference.GetUserName("", false) },
                    { "dat", ss }
                });
            }
        }

        /// <summary>
        /// Cycles focus through units and wraps to the first one. For example, with 3 units and
        /// focus at index 2, f becomes 3 and wraps to 0. A focus that is not in the list gives
        /// IndexOf -1, so f is 0.
        /// </summary>
        protected void NextCreature() {
            if (focus == null) {
                if(units.Count > 0) {
                    focus = units [0];
                }
            } else {
                int f = units.IndexOf (focus) + 1;
                if(f >= units.Count) {
                    f = 0;
                }
                focus = units [f];
            }
            if(focus != null && camera != null) {
                camera.SetPosition(focus.GetPosition());
            }
        }
        /// <summary>
        /// Each focus change creates a new cursor for the selected creature.
        /// </summary>
        private void SetFocus(CreatureBase c) {
            focus = c;
            if(focus != null) {
                cursor = new CreatureCursor (c);
            }
        }
    }
}
