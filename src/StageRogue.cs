/*
 * Runs a touch-driven roguelike as one stage, switching on a GameState value among the title
 * screen, turn-based play, the game-over and score screens, the pack screens and the customization
 * editors. Update advances the current state each frame. Draw renders the 3D floor, units and
 * objects in phase 0 and a 2D overlay chosen by state in later phases. One play turn cycles PLAY,
 * where rogueOperation turns touch input into an action, then PLAY_WAIT, then MONS, where regMove
 * moves monsters and ticks every status counter, then MONS_WAIT or straight back to PLAY. Floor
 * objects and monsters live in two singly linked lists that must be changed together with the
 * level grid marks, through PlaceAt, PutMonsAt and RmMons. Stairs and trap doors set
 * changeLevelWait, which pauses all state handling until a new floor is built or the game ends.
 */
using System;
using Android.Views;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa
{
	class StageRogue : StageBase
	{
		/// <summary>
		/// Food thresholds compared with rogue.udat.moves_left. checkHunger posts a message only
		/// when the counter exactly equals HUNGRY or WEAK, and rolls for fainting at FAINT or
		/// below. drawStatus colors the ST readout orange, red or magenta as the counter drops to
		/// each threshold.
		/// </summary>
		const int HUNGRY = 		300;
		const int WEAK =		150;
		const int FAINT = 		20;
		const int STARVE = 		0;
		/// <summary>
		/// When rogue.rdat.stealthy is positive, wake chances are divided by STEALTH_FACTOR plus
		/// stealthy. For example, WAKE_PERCENT 45 with stealthy 1 gives 45 / 4 = 11 percent.
		/// </summary>
		const int STEALTH_FACTOR= 	3;
		/// <summary>
		/// Per-step chance that oneMoveRogue teleports the rogue instead of moving when
		/// rdat.r_teleport is set; the teleport still uses up the turn.
		/// </summary>
		const int R_TELE_PERCENT = 	8;
		/// <summary>
		/// Base chance in mvMonster and wakeRoom that a WAKENS monster wakes. PARTY_WAKE_PERCENT
		/// replaces it for the party room and is also reused by throwAtMonster as the chance that a
		/// thrown wand applies its zap effect.
		/// </summary>
		const int WAKE_PERCENT = 	45;
		const int PARTY_WAKE_PERCENT = 	75;
		/// <summary>
		/// Chance per turn that a FLITS monster's turn is taken over by flit instead of a normal
		/// move.
		/// </summary>
		const int FLIT_PERCENT = 	33;
		const int MAX_GOLD = 900000;
		const int MAX_ARMOR = 99;
		const int MAX_HP = 800;
		const int MAX_STRENGTH = 99;
		/// <summary>
		/// Inclusive row and column bounds treated as on the floor by holdMonster, createMonster
		/// and the random retargeting in mvMonster; rows start at RgLevel.MIN_ROW and stop two
		/// short of DROWS.
		/// </summary>
		const int FLOOR_ROW_MIN = RgLevel.MIN_ROW;
		const int FLOOR_ROW_MAX = RgLevel.DROWS - 2;
		const int FLOOR_COL_MIN = 0;
		const int FLOOR_COL_MAX = RgLevel.DCOLS - 1;
		GameState state;
		/// <summary>
		/// Countdown in seconds, reduced by the frame time in PLAY_WAIT, MONS_WAIT and OVER;
		/// changeState and Update overwrite it to set how long each pause lasts.
		/// </summary>
		float stateCounter;

		/// <summary>
		/// overLabel is rebuilt by each screen (title help, play banner, death or win text, score
		/// list); the previous instance is hidden before a new one is made. overLabel2 shows the
		/// gold total only on the game-over screen.
		/// </summary>
		protected LabelObject overLabel;
		protected LabelObject overLabel2;

		/// <summary>
		/// Follows the rogue each frame through setLookat, which scales grid coordinates by
		/// Game1.FLOOR_ZOOM; the customization menu aims it at a fixed preview point instead.
		/// </summary>
		ModelViewCamera camera;
		/// <summary>
		/// mainMenu carries the in-game Save/Exit submenu and customizeMenu the Load/Revert/Exit
		/// submenu. Both are built once by InitMainMenu, registered as root menus, and opened or
		/// closed by changeState.
		/// </summary>
		protected MenuObject mainMenu;
		protected MenuObject customizeMenu;
		ButtonObject btnClose;
		ButtonObject btnStart;
		ButtonObject btnCustomize;
		
		/// <summary>
		/// Bottom-row play buttons. drawStatePlay moves them to pixel positions every frame, and
		/// rogueOperation hit-tests taps against those same positions.
		/// </summary>
		ButtonObject btnPack;
		ButtonObject btnWeapon;
		ButtonObject btnMissile;
		ButtonObject btnWand;

		RgScore[] scores;

		RgLevel rglevel;

		RgFighter rogue;
		RgPack pack;
		/// <summary>
		/// Grid position of the rogue with the column in X and the row in Y. It is copied into the
		/// rogue with SetPos after every move or teleport, and oneMoveRogue reads it as the cell
		/// being left before updating it.
		/// </summary>
		Point rogue_pos;
		/// <summary>
		/// Seconds left before a floor change. While it is above zero, Update skips all state
		/// handling and drawStatePlay fades the screen to black.
		/// </summary>
		float changeLevelWait;
		/// <summary>
		/// Alternates between 0 and 1 on every full checkHunger call, so ring settings that
		/// subtract it use up one food unit every other turn.
		/// </summary>
		int move_left_cou;
		/// <summary>
		/// Set by a hold gesture. While the finger stays down, rogueOperation keeps stepping the
		/// rogue in its facing direction.
		/// </summary>
		bool move_hold;

		/// <summary>
		/// Head and tail of the floor-object list, chained through RgObj.next. An empty list has
		/// both set to null, and addObjList and delObjList keep the tail pointing at the last node.
		/// </summary>
		public RgObj objListBegin, objListEnd;
		/// <summary>
		/// Identify scroll held while the pack is open in selection mode. updateStatePack removes
		/// it from the pack only after the player picks the item to identify.
		/// </summary>
		public RgObj selectItemObj;
		
		/// <summary>
		/// Head and tail of the monster list, chained through RgUnit.next and managed like the
		/// object list.
		/// </summary>
		public RgUnit monsListBegin, monsListEnd;
		/// <summary>
		/// monHit clears this when a different monster attacks, and monDamage clears it when a
		/// monster dies.
		/// </summary>
		public RgUnit fightMonster;
		/// <summary>
		/// Supplies the nine-cell neighbourhood walk used by createMonster, flit and moveConfused.
		/// </summary>
		RgRandAround randAround;//mvMonster

		FileMenu fileMenu;
		/// <summary>
		/// Index into RgUnit.mon_tab of the monster being edited; drawStateCustomChar and the
		/// slider and checkbox code all read the table through it.
		/// </summary>
		int customCharNo;
		RgUnit customChar;
		/// <summary>
		/// Four numbers parsed from the edited monster's damage string, fed to slider parameters 3
		/// to 6 and rebuilt into a damage string by restoreCustomCharParam.
		/// </summary>
		int[] customCharDamage;
		MultiSliderObject slider;
		/// <summary>
		/// Seventeen flag toggles whose order must match the flags array in restoreCustomCharParam
		/// and the reads in setupControllerValues.
		/// </summary>
		CheckBoxObject[] checkbox;

		/// <summary>
		/// Type and kind (0 or 1) of the object model being edited; the kind chooses between the
		/// model0 and model1 slots of RgObj.obj_tab.
		/// </summary>
		int customObjType;
		int customObjKind;
		RgObj customObj;

		/// <summary>
		/// Set by any slider, checkbox, revert or load change on the customization screens; the
		/// exit handlers write custom data only when it is true.
		/// </summary>
		bool edit;

		public StageRogue()
		{
		}

		/// <summary>
		/// PLAY, PLAY_WAIT, MONS and MONS_WAIT form the turn loop. PACK and SELECT_ITEM share
		/// updateStatePack and differ only in the selection flag passed to pack.OpenInit.
		/// </summary>
		enum GameState{
			TITLE,
			PLAY,
			PLAY_WAIT,
			MONS,
			MONS_WAIT,
			OVER,
			SCORE,
			PACK,
			SELECT_ITEM,
			CUSTOM_MENU,
			CUSTOM_CHAR,
			CUSTOM_OBJ,
		}

		//***************************************************************************************
		//初期化
		public override void Initialize()
		{
			Utils utils = Game1.instance.util;

			// Must run before changeState, because changeState closes and opens the menus it
			// builds.
			InitMainMenu();


			// btnClose is created at the origin; drawStateTitle, drawStateScore and
			// drawStateCustomMenu set its real pixel position each frame.
			Rectangle rc;
			rc.X = rc.Y = 0;
			rc.Width = rc.Height = (int)utils.iconPX;
			btnClose = Game1.instance.controllerFactory.Button(ControllerFactory.ButtonType.CLOSE, rc, true);

			// Start and Customize are laid out here in DP units, but drawStateTitle overwrites X
			// and Y in pixels every frame, so these values only hold until the first draw.
			btnStart = new ButtonObject();
			btnStart.Initialize("ui/gm_start",
				    utils.screenWidthDP / 3 - utils.iconDP,
				    (utils.screenHeightDP - utils.iconDP) / 2 - utils.iconDP * 2,
					utils.iconDP * 2,
					utils.iconDP,
					true);
			btnCustomize = new ButtonObject();
			btnCustomize.Initialize("ui/btn_customize",
					utils.screenWidthDP * 2 / 3 - utils.iconDP,
					(utils.screenHeightDP - utils.iconDP) / 2 - utils.iconDP * 2,
					utils.iconDP * 2,
					utils.iconDP,
					true);

			// Shared top edge for the play buttons: one icon plus one margin above the bottom of
			// the screen.
			float y = utils.screenHeightDP - utils.iconDP - utils.marginDP;
			btnPack = new ButtonObject();
			btnPack.Initialize("ui/btn_backpack", 
					utils.marginDP,
					y,
					utils.iconDP, utils.iconDP,
					false);

			btnWeapon = new ButtonObject();
			// Weapon, missile and wand buttons are stacked leftward from the right edge, at one,
			// two and three icon-plus-margin widths.
			btnWeapon.Initialize("ui/btn_weapon", 
					utils.screenWidthDP - (utils.iconDP + utils.marginDP),
					y,
					utils.iconDP, utils.iconDP,
					false);

			btnMissile = new ButtonObject();
			btnMissile.Initialize("ui/btn_missile", 
					utils.screenWidthDP - (utils.iconDP + utils.marginDP) * 2,
					y,
					utils.iconDP, utils.iconDP,
					false);

			btnWand = new ButtonObject();
			btnWand.Initialize("ui/btn_wand", 
					utils.screenWidthDP - (utils.iconDP + utils.marginDP) * 3,
			    	y,
					utils.iconDP, utils.iconDP,
					false);


			Game1.instance.LockOrientation();
			backgroundColor = Color.Black;

			overLabel = null;
			overLabel2 = null;

			// Start with no level: Draw and Update check rogue and rglevel for null, so the title
			// screen renders without a floor.
			objListBegin = objListEnd = null;
			selectItemObj = null;

			monsListBegin = monsListEnd = null;

			scores = null;

			rogue = null;
			pack = null;
			rglevel = null;

			changeLevelWait = 0f;

			randAround = new RgRandAround();

			camera = new ModelViewCamera(FloorMapRange);
			camera.Reset();

			// Entering TITLE runs cleanupStage and setupTitle, which show the title buttons and
			// the help label.
			changeState(GameState.TITLE);
		}

		public override void Close()
		{
			// Passing true also detaches the resize handler that setupGame attaches and locks
			// orientation again.
			levelClose(true);
		}

		/// <summary>
		/// Empties both lists by unlinking every node. Removing an event handler that is not
		/// attached does nothing in C#, so the lockOrientation path is harmless even if no game was
		/// started.
		/// </summary>
		void levelClose(bool lockOrientation = false)
		{
			delObjListAll();
			delMonsListAll();

			if(lockOrientation){
				Game1.instance.Window.ClientSizeChanged -= OnClientSizeChanged;
				Game1.instance.LockOrientation();
			}

			base.Close();
		}


		void Exit()
		{
			// Hides the labels before leaving, since they are not cleared by the stage's own
			// drawing.
			if(overLabel != null){
				overLabel.hide();
			}
			if(overLabel2 != null){
				overLabel2.hide();
			}

			// Signals Game1 to switch back to its title; the stage itself is closed through Close.
			Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToTitle;
			Game1.instance.util.CloseMessage();
		}

		//***************************************************************************************
		//MENU
		void InitMainMenu(){
			// Builds two menu trees, each a top-right menu button whose submenu is modal and hides
			// itself after a choice. MenuSelected tells them apart by the names given here.
			Utils utils = Game1.instance.util;

			//メイン
			mainMenu = new MenuObject("gameMenu");
			mainMenu.Initialize(
				EnumPosition.TopRight,
				EnumDirection.Left,
				utils.marginDP, utils.marginDP, 										//DP
				MenuObject.EnumMenuAnimation.NoAnimation,
				MenuObject.EnumMenuAnimation.NoAnimation,
				new[]{
					MenuObject.EnumMenuItems.ButtonMenu});

			//サブ
			MenuObject menu = mainMenu.AddSubMenu(MenuObject.EnumMenuItems.ButtonMenu, "stageSubMenu");
			menu.Initialize(
				EnumPosition.BottomCenter,
				EnumDirection.Down,
				0, 0,
				MenuObject.EnumMenuAnimation.NoAnimation,
				MenuObject.EnumMenuAnimation.NoAnimation,
				new[]{
					MenuObject.EnumMenuItems.ButtonSave,
					MenuObject.EnumMenuItems.ButtonExit});

			menu.SetModal(true);
			menu.SetAutoHide(true);

			Game1.instance.AddRootMenu(mainMenu);



			//メイン
			customizeMenu = new MenuObject("customizeMenu");
			customizeMenu.Initialize(
				EnumPosition.TopRight,
				EnumDirection.Left,
				utils.marginDP, utils.marginDP, 										//DP
				MenuObject.EnumMenuAnimation.NoAnimation,
				MenuObject.EnumMenuAnimation.NoAnimation,
				new[]{
					MenuObject.EnumMenuItems.ButtonMenu});

			//サブ
			MenuObject menu2 = customizeMenu.AddSubMenu(MenuObject.EnumMenuItems.ButtonMenu, "customizeSubMenu");

			// The network load entry appears only when StandaloneMode.Limit() returns false.
			if(StandaloneMode.Limit() == false){
				menu2.Initialize(
					EnumPosition.BottomCenter,
					EnumDirection.Down,
					0, 0,
					MenuObject.EnumMenuAnimation.NoAnimation,
					MenuObject.EnumMenuAnimation.NoAnimation,
					new[]{
						MenuObject.EnumMenuItems.ButtonLoad,
						MenuObject.EnumMenuItems.ButtonLoadNet,
						MenuObject.EnumMenuItems.ButtonRevert,
						MenuObject.EnumMenuItems.ButtonExit});
				
				
			}else{
				menu2.Initialize(
					EnumPosition.BottomCenter,
					EnumDirection.Down,
					0, 0,
					MenuObject.EnumMenuAnimation.NoAnimation,
					MenuObject.EnumMenuAnimation.NoAnimation,
					new[]{
						MenuObject.EnumMenuItems.ButtonLoad,
						MenuObject.EnumMenuItems.ButtonRevert,
						MenuObject.EnumMenuItems.ButtonExit});
			}

			menu2.SetModal(true);
			menu2.SetAutoHide(true);

			Game1.instance.AddRootMenu(customizeMenu);
		}

		protected void OnClientSizeChanged(object sender, EventArgs e)
		{
			// Rebuilds the message area from the current screen size after a rotation, using the
			// same rectangle and text size as setupGame.
			Utils utils = Game1.instance.util;
			float size = utils.iconPX * 0.4f;
			Rectangle rc = new Rectangle((int)(utils.marginPX * 2), (int)(utils.iconPX * 2), (int)(utils.screenWidthPX - utils.marginPX * 4), (int)(size * 4));
			utils.OpenMessage(rc, (int)size, 2.0f, false);

		}

		public override void MenuSelected(MenuObject menu)
		{
			// Both stageSubMenu choices return to the title; Save writes the game first. Exit
			// throws the run away without recording a score.
			if(menu.name == "stageSubMenu"){

				if(menu.selectedItem == MenuObject.EnumMenuItems.ButtonExit){

					changeState(GameState.TITLE);

				}else if(menu.selectedItem == MenuObject.EnumMenuItems.ButtonSave){

					save();
					changeState(GameState.TITLE);

				}

			}
			else{

				// Any other menu is the customize submenu, routed by the current state:
				// CUSTOM_CHAR to the monster editor and every other state to the object editor.
				if(state == GameState.CUSTOM_CHAR){
					stateCustomCharMenuSelected(menu);
				}else{
					stateCustomObjMenuSelected(menu);
				}
			}
		}
		//***************************************************************************************
		//状態遷移
		//***************************************************************************************
		//汎用 ランダムを返す
		int getRand(int a, int b){
			return Game1.instance.getRand(a, b);
		}
		/// <summary>
		/// Random.Next(0, 99) yields 0 to 98, so p of 0 or less is never true and p of 99 or more
		/// is always true. monHit and rogueHit can produce values outside 0 to 100, and these
		/// simply saturate.
		/// </summary>
		bool percent(int p){
			return Game1.instance.rnd.Next(0, 99) < p;
		}

		/// <summary>
		/// Hides the three title buttons first so each state re-shows only what it needs. state is
		/// assigned only at the end, so code called from the cases below still sees the old state.
		/// </summary>
		void changeState(GameState s){

			//汎用 ボタンの非表示をまとめて行う
			btnClose.Hide();
			btnStart.Hide();
			btnCustomize.Hide();

			//初期化
			switch(s){
			case GameState.TITLE:			// タイトル
				mainMenu.CloseMenu(true);
				camera.Reset();

				cleanupStage();
				setupTitle();
				break;
			case GameState.PLAY:

				mainMenu.OpenMenu();


				break;
			case GameState.PLAY_WAIT:

				// Both wait states default to 0.7 seconds; Update overwrites this right after for
				// the rogue's actions.
				stateCounter = 0.7f;

				break;
			case GameState.MONS_WAIT:

				stateCounter = 0.7f;

				break;
			case GameState.OVER:
				mainMenu.CloseMenu(true);

				// Six seconds before the score screen; setupOver raises this to ten when the game
				// ended alive.
				stateCounter = 6f;
				setupOver();
				break;
			case GameState.SCORE:
				mainMenu.CloseMenu(true);

				btnClose.Show();
				setupScore();
				break;

			case GameState.PACK:

				mainMenu.CloseMenu(true);

				// The flag passed to OpenInit is false for normal pack use and true when choosing
				// an item to identify.
				pack.OpenInit(false);
				break;
						
			case GameState.SELECT_ITEM:

				mainMenu.CloseMenu(true);

				pack.OpenInit(true);
				break;

			case GameState.CUSTOM_MENU:

				mainMenu.CloseMenu(true);
				customizeMenu.CloseMenu(true);

				// Tears down any leftover game before showing the customization grid.
				cleanupStage();
				setupStateCustomMenu();
				break;

			case GameState.CUSTOM_CHAR:
				customizeMenu.OpenMenu();
				btnClose.Hide();

				break;

			case GameState.CUSTOM_OBJ:
				customizeMenu.OpenMenu();
				btnClose.Hide();

				break;
			}

			state = s;
		}

		/// <summary>
		/// Drops the floor lists, the rogue and the pack, hides both labels and closes the message
		/// area. rglevel is left allocated and is rebuilt by the next setupGame.
		/// </summary>
		void cleanupStage(){
			levelClose(false);
			rogue = null;
			pack = null;

			if(overLabel != null){
				overLabel.hide();
			}
			if(overLabel2 != null){
				overLabel2.hide();
			}

			Game1.instance.util.CloseMessage();
		}

		void setupTitle(){
			Utils utils = Game1.instance.util;
			mainMenu.CloseMenu(true);

			btnClose.Show();
			btnStart.Show();
			btnCustomize.Show();

			if(overLabel != null){
				overLabel.hide();
			}

			// Help text in a translucent label filling the lower half of the screen, below the
			// title buttons.
			overLabel = new LabelObject(
				Game.Activity.GetString(Resource.String.rg_explanations), 
				utils.iconPX * 0.38f,
				(int)(utils.screenWidthPX - utils.marginPX * 2),
				(int)(utils.screenHeightPX / 2)
			);
			overLabel.setBackgroundColor(Android.Graphics.Color.Argb(180, 1, 1, 1));
			overLabel.setMargins(
				(int)(utils.marginPX),
				(int)(utils.screenHeightPX / 2 + 1),
				0,
				0
			);
			overLabel.setCenterVertical();
			overLabel.show();

			Game1.instance.LockOrientation();
		}

		//***************************************************************************************
		//ゲームモード開始
		//***************************************************************************************
		void setupGame(){
			Utils utils = Game1.instance.util;

			float size = utils.iconPX * 0.4f;
			Rectangle rc = new Rectangle((int)(utils.marginPX * 2), (int)(utils.iconPX * 2), (int)(utils.screenWidthPX - utils.marginPX * 4), (int)(size * 4));
			// Message area for play messages, placed below the top icon row with text size 0.4
			// icon.
			utils.OpenMessage(rc, (int)size, 2.0f, true);
			utils.MessageColor(Color.LightGray);

			if(overLabel != null){
				overLabel.hide();
			}

			// Empty banner label, hidden until setupOver fills it.
			overLabel = new LabelObject(
				"", 
				utils.iconPX * 0.4f,
				(int)utils.screenWidthPX,
				(int)(utils.iconPX * 3)
			);
			overLabel.setBackgroundColor(Android.Graphics.Color.Argb(180, 1, 1, 1));
			overLabel.setMargins(
				0,
				(int)utils.iconPX,
				0,
				0
			);
			overLabel.setCenterVertical();
			overLabel.hide();

			//***************************************************************************************
			//基本データ作る

			changeLevelWait = 0f;
			move_left_cou = 0;
			move_hold = false;

			// rogue.Setup gives a new character; load below may replace level, hit points, udat
			// and the pack.
			rogue = new RgFighter();
			rogue.Setup();

			pack = new RgPack();

			RgObj.StaticInitialize();

			objListBegin = objListEnd = null;
			selectItemObj = null;

			monsListBegin = monsListEnd = null;

			rglevel = new RgLevel();
			rglevel.Initialize();

			bool loaded = false;

			if(RgSaveData.IsSaveData()){
				loaded = load();
			}

			rglevel.Make(rogue.cur_level);

			// A restored game skips PutObjects, so its first floor has no floor items. Monsters,
			// stairs and traps are placed either way.
			if(!loaded){
				Game1.instance.util.Message(Resource.String.rg_message34);
				rglevel.PutObjects(this);
			}

			rglevel.PutMons(this);
			rglevel.PutStairs();
			rglevel.AddTraps();

			// Fills rogue_pos with the start cell; wakeRoom then treats the rogue as entering that
			// room.
			rglevel.makeStartPoint(ref rogue_pos.Y, ref rogue_pos.X, -1);
			wakeRoom(rglevel.getRoomNumber(rogue_pos.Y, rogue_pos.X), true, rogue_pos.Y, rogue_pos.X);

			FloorMapData floorMapData = rglevel.getFloorMapData();
			// The 3D floor is built from the level's map data at Game1.FLOOR_ZOOM scale, the same
			// scale setLookat uses.
			InitFloorData(floorMapData, Game1.FLOOR_ZOOM);
			rglevel.Setup(Game1.FLOOR_ZOOM);

			//***************************************************************************************
			//XNA関連初期化
			Game1.instance.effect.DirectionalLight = new Vector3(0.2f, 0.2f, -1f);
			rogue.SetPos(rogue_pos);
			camera.Reset();
			setLookat();

			//***************************************************************************************
			//ボタン配置
			btnWeapon.Show();
			btnPack.Show();
			btnMissile.Show();
			btnWand.Show();

			//***************************************************************************************
			//その他
			fightMonster = null;

			// Play allows rotation, so the message area is rebuilt on each resize; Close detaches
			// this handler.
			Game1.instance.Window.ClientSizeChanged += OnClientSizeChanged;
			Game1.instance.UnlockOrientation();
		}

		/// <summary>
		/// Shows the end-of-game text. Zero hit points builds a death message from the floor number
		/// and the killer or cause code: code 2 is set by starvation in checkHunger and 3 by a dart
		/// trap. The other branch runs when Update ends the game on stairs while the amulet is in
		/// the pack.
		/// </summary>
		void setupOver(){
			Game1.instance.util.CloseMessage();

			Utils utils = Game1.instance.util;
			string _str = "";
			rogue.SetDir(0);
			rogue.GoBlind(false);
			if(rogue.hp <= 0){
				rogue.CurrentModel = 1;

				_str = string.Format(Game.Activity.GetString(Resource.String.rg_message12), rogue.cur_level) + "\n";
				if(rogue.killedByMonster != null){
					_str += string.Format(Game.Activity.GetString(Resource.String.rg_message8), rogue.killedByMonster.Name);
				}else{
					switch(rogue.killdByOther){
					case 1:
						_str += Game.Activity.GetString(Resource.String.rg_message5);
						break;
					case 2:
						_str += Game.Activity.GetString(Resource.String.rg_message6);
						break;
					case 3:
						_str += Game.Activity.GetString(Resource.String.rg_message7);
						break;
					}
				}

				_str += "\n" + Game.Activity.GetString(Resource.String.rg_message9);
				overLabel.setCenterVerticalHorizontal();
				overLabel.setTextSize(utils.iconPX * 0.5f);
			}else{
				// A surviving player's pack is converted to gold before the total is shown and
				// scored.
				rogue.udat.gold += pack.Sell();
				stateCounter = 10f;
				_str = Game.Activity.GetString(Resource.String.rg_message10);
				overLabel.setCenterVertical();
				overLabel.setTextSize(utils.iconPX * 0.4f);
			}

			overLabel.setText(_str);
			overLabel.show();

			if(overLabel2 != null){
				overLabel2.hide();
			}

			// Gold total in a second label two thirds of the way down the screen.
			overLabel2 = new LabelObject(
				Game.Activity.GetString(Resource.String.rg_gold) +"\n"+ rogue.udat.gold,
				utils.iconPX * 0.5f,
				(int)utils.screenWidthPX,
				(int)(utils.iconPX * 2)
			);

			overLabel2.setBackgroundColor(Android.Graphics.Color.Argb(180, 1, 1, 1));
			overLabel2.setMargins(
				0,
				(int)(utils.screenHeightPX * 2 / 3),
				0,
				0
			);

			overLabel2.show();
		}

		/// <summary>
		/// Records the finished run when a rogue exists and otherwise just loads the table. The
		/// score is saved and the text built before cleanupStage, because cleanupStage sets rogue
		/// to null.
		/// </summary>
		void setupScore(){

			Utils utils = Game1.instance.util;

			if(rogue != null){
				scores = RgScoreData.PutScore(rogue.udat.gold, rogue.cur_level, ((rogue.killedByMonster == null) ? 0 : rogue.killedByMonster.mno), rogue.killdByOther);
			}else{
				scores = RgScoreData.Load();
			}

			string _str = " " + Game.Activity.GetString(Resource.String.rg_title) + "\n\n\n\n";
			if(scores != null){
				// Reads exactly ten entries, so both RgScoreData calls must return at least ten.
				// An entry with level 0 is shown as an empty slot.
				for(int i = 0; i < 10; i++){
					RgScore score = scores[i];

					_str += string.Format("[{0}] {1}\n\n ", i+1, score.score);
					if(score.level > 0){
						// kill_by above zero names the monster by number. Otherwise other selects
						// a cause string, and when neither is set rg_message15 is used with the
						// level.
						if(score.kill_by > 0 || score.other > 0){
							_str += string.Format(Game.Activity.GetString(Resource.String.rg_message12), score.level);

							if(score.kill_by > 0){
								_str += string.Format(Game.Activity.GetString(Resource.String.rg_message8), RgUnit.GetName(score.kill_by));

							}else{
								switch(score.other){
								case 1:
									_str += Game.Activity.GetString(Resource.String.rg_message5);
									break;
								case 2:
									_str += Game.Activity.GetString(Resource.String.rg_message6);
									break;
								case 3:
									_str += Game.Activity.GetString(Resource.String.rg_message7);
									break;
							}
							}
						}else{
							_str += string.Format(Game.Activity.GetString(Resource.String.rg_message15), score.level);
						}
					}else{
						_str += "...";
					}

					_str += "\n\n\n";
				}
			}

			cleanupStage();

			overLabel = new LabelObject(
				_str, 
				utils.iconPX * 0.33f,
				(int)(utils.screenWidthPX - utils.marginPX * 2),
				(int)(utils.screenHeightPX)
			);
			overLabel.setMargins(
				(int)(utils.marginPX),
				0,
				0,
				0
			);
			overLabel.setLineSpace(utils.iconPX * 0.2f, 0f);
			overLabel.setCenterVertical();
			overLabel.show();
		}

		//***************************************************************************************
		//更新
		public override void Update(GameTime gameTime){
			// Frame time in seconds, used by every countdown below.
			float dt = (float)(gameTime.ElapsedGameTime.TotalSeconds);

			Utils util = Game1.instance.util;

			// The floor-change pause blocks all input and monster turns. For example, stairs set
			// it to 1, so about one second passes before newLevel runs or, with the amulet, the
			// game ends.
			if(changeLevelWait > 0f){
				changeLevelWait -= dt;
				if(changeLevelWait <= 0f){
					changeLevelWait = 0f;
					if(pack.IsAmulet()){
						changeState(GameState.OVER);
					}else{
						newLevel();
					}
				}
			}else{
				switch(state){
				case GameState.TITLE:
					updateStateTitle(dt);
					break;
				case GameState.PLAY:

					// Disabling conditions are checked in order: freezing, napping (FULL_HUMAN on
					// the rogue) and fainting. Each counts down one turn; while it lasts, the
					// player's input is skipped by moving on to PLAY_WAIT or MONS.
					if(rogue.udat.freezing > 0){
						if(--rogue.udat.freezing <= 0){
							rogue.Unfreeze();
						}else{
							changeState(GameState.PLAY_WAIT);
						}
					}else if(rogue.IsFlags(Rg.FULL_HUMAN)){
						if(--rogue.nap_length <= 0){
							rogue.Unnap();
						}else{
							changeState(GameState.PLAY_WAIT);
						}
					}else if(rogue.faint > 0){
						if(--rogue.faint <= 0){
							rogue.SetBreakDown(false);
						}else if(rogue.fainted){
							rogue.fainted = false;
							rogue.SetBreakDown(true);
							changeState(GameState.PLAY_WAIT);
						}else{
							changeState(GameState.MONS);
						}
					}

					if(state == GameState.PLAY){
					
						// A nonzero result first enters PLAY_WAIT and then overwrites the 0.7 s
						// default. An attack waits 1 s, a plain step 0 s, and an auto-walk step
						// 0.05 s. Result 9 switches to PACK instead, so opening the pack gives
						// monsters no turn.
						int rsm = rogueOperation();
						if(rsm != 0){ //0:何もしない, 1:攻撃, 2:移動, 3:移動後飯判定, 9:ポケット

							changeState(GameState.PLAY_WAIT);
						
							switch(rsm){
							case 1:
								stateCounter = 1f;
								break;
							case 2:
								stateCounter = 0f;
								break;
							case 3:
								stateCounter = 0.05f;//飯判定
								break;
							case 9:
								changeState(GameState.PACK);
								break;
							}
						}
					}

					// Checked every PLAY frame, after the rogue's own action, which can itself be
					// lethal (for example a dart trap).
					if(rogue.hp <= 0){
						changeState(GameState.OVER);
					}

					break;
				case GameState.PLAY_WAIT:

					if((stateCounter -= dt) < 0f){
						changeState(GameState.MONS);
					}

					break;
				case GameState.MONS:

					bool isAttack;
					// One whole monster phase per frame. The MONS_WAIT pause happens only when
					// some monster ended in attack status, giving its animation time.
					regMove(out isAttack);

					changeState(isAttack ? GameState.MONS_WAIT : GameState.PLAY);

					break;
				case GameState.MONS_WAIT:

					if((stateCounter -= dt) < 0f){
						changeState(GameState.PLAY);
					}

					break;
				case GameState.OVER:
					updateStateOver(dt);
					break;
				case GameState.SCORE:
					updateStateScore(dt);
					break;
				case GameState.PACK:
					updateStatePack(dt);
					break;
				case GameState.SELECT_ITEM:
					updateStatePack(dt);
					break;

				case GameState.CUSTOM_MENU:
					updateStateCustomMenu(dt);
					break;
				case GameState.CUSTOM_CHAR:
					updateStateCustomChar(dt);
					break;
				case GameState.CUSTOM_OBJ:
					updateStateCustomObj(dt);
					break;
				}
			}

			// Unit and object updates run every frame in every state, so animations continue
			// during waits and menus.
			base.Update(gameTime);

			updateMons(dt);
			updateObjs(dt);

			if(rogue != null){
				setLookat();
				camera.Update(gameTime);
			}
		}

		//***************************************************************************************
		//ゲーム処理
		//***************************************************************************************
		//0:何もしない, 1:攻撃, 2:移動, 3:移動後飯判定, 9:ポケット
		int rogueOperation(){
			// Input priority: an active hold keeps walking; otherwise a flick turns, a tap acts
			// and a new hold starts auto-walk. The return code follows the legend above.
			Utils util = Game1.instance.util;
			int rsm = 0;

			TouchStatus ts = Game1.instance.touchStatus;
			Vector2 vec2;

			if(move_hold){

				// Each frame the finger stays down, the rogue tries a step in its facing
				// direction. A blocked step (0) ends the walk, and a successful one is reported as
				// 3 so Update waits only 0.05 s.
				if(ts.CheckFinger(out vec2)){
					int dx, dy;
					rogue.GetDirD(out dy, out dx);
					rsm = oneMoveRogue(dy, dx, true);
					if(rsm == 0){
						move_hold = false;
					}else if(rsm == 2){
						rsm = 3;// hunger_func
					}
				}else{
					move_hold = false;
				}
			}else if(ts.FlickStat(out vec2)){

				//flickの操作を反対に
				int dir2 = (int)((Math.Atan2(vec2.Y, vec2.X) + Math.PI)*8f/(Math.PI))+1;
				dir2 = (dir2 / 2) % 8;
				dir2 = ((8 - dir2) % 8 + 6) % 8;
				rogue.SetDir(dir2);

			}else if(ts.TapStat(out vec2)){
				if(btnPack.Contains(vec2)){
					// Per the original note, the touch timer is cleared so this tap is not also
					// read as a flick; returning 9 skips the other buttons.
					ts.IgnoreTouchStatus();//flickと干渉をしないように、timerを消す
					return 9;

				}

				int dx, dy;
				rogue.GetDirD(out dy, out dx);

				// A weapon tap always uses up the turn as an attack, even when no monster stands
				// in front.
				if(btnWeapon.Contains(vec2)){
					RgUnit m = isMons(rogue.Row + dy, rogue.Col + dx);
					if(m != null){
						rogueHit(m);
					}
					rogue.SetAttack();
					rsm = 1;

				}else if(rogue.missile != null && btnMissile.Contains(vec2)){

					// GetThrownAtMonster walks from the rogue's cell along its facing. One missile
					// is used up through vanish whether or not anything was hit.
					int r = rogue.Row;
					int c = rogue.Col;
					RgUnit m = rglevel.GetThrownAtMonster(this, rogue.dir, ref r, ref c);
					if(m != null){
						m.WakeUp();
						m.CheckGoldSeeker();
						throwAtMonster(m, rogue.missile);
					}

					//トールハンマーの表示
					vanish(rogue.missile);
					// The visual projectile starts at the rogue and moves 200 units per grid step
					// of the facing direction.
					Vector3 vel = new Vector3(dx * 200, dy * 200, 0);
					ObjWeapon voxelObj = new ObjWeapon(0, 0, 10, rogue.GetPosition(), Matrix.Identity, vel, 0.5f, 0f);
					if(voxelObj != null){
						voxelObj.Scale = 5;
						Game1.instance.voxelObjectController.AddVoxelObject(voxelObj);
					}

					rogue.SetAttack();
					rsm = 1;

				}else if(rogue.wand != null && btnWand.Contains(vec2)){
					// The wand is spent and the turn used only when zapp finds a monster; with no
					// target the tap costs nothing.
					if(zapp(rogue.wand)){

						//トールハンマーの表示
						Vector3 vel = new Vector3(dx * 200, dy * 200, 0);
						ObjWeapon voxelObj = new ObjWeapon(0, 0, 10, rogue.GetPosition(), Matrix.Identity, vel, 0.5f, 0f);
						if(voxelObj != null){
							voxelObj.Scale = 5;
							Game1.instance.voxelObjectController.AddVoxelObject(voxelObj);
						}

						vanish(rogue.wand);
						rogue.SetAttack();

						rsm = 1;
					}

				}else{
					// A tap anywhere outside the buttons steps one cell in the facing direction.
					rsm = oneMoveRogue(dy, dx);
				}

			}else if(ts.HoldStat(out vec2)){
				move_hold = true;
			}

			return rsm;
		}


		public void updateStateTitle(float dt){
			Vector2 vec2;
			if(Game1.instance.touchStatus.TapStat(out vec2)){

				if(btnClose.Contains(vec2)){
					Exit();
				}else if(btnStart.Contains(vec2)){

					// Start runs the two static init calls before setupGame builds the first
					// floor. Customize instead loads saved custom tables first.
					RgUnit.MonstersInit();
					RgObj.ObjInit();
					setupGame();
					changeState(GameState.PLAY);

				}else if(btnCustomize.Contains(vec2)){
					loadCustomData();
					changeState(GameState.CUSTOM_MENU);
				}

			}
		}

		public void updateStateOver(float dt){
			if((stateCounter -= dt) <= 0f){
				changeState(GameState.SCORE);
			}
		}

		public void updateStateScore(float dt){
			Vector2 vec2;
			if(Game1.instance.touchStatus.TapStat(out vec2)){
				if(btnClose.Contains(vec2)){
					changeState(GameState.TITLE);
				}
			}
		}

		public void updateStatePack(float dt){
			RgObj obj;

			// pack.Update reports -1 cancel, 1 touch, 2 drop and 3 take off. Every handled branch
			// returns to PLAY rather than PLAY_WAIT, so pack actions give monsters no turn.
			switch(pack.Update()){
			case -1:// cancel

				changeState(GameState.PLAY);

				break;
			case 1:// touch

				obj = pack.GetSelected(false);

				// In selection mode the touched item is identified, and only now is the held
				// identify scroll removed from the pack.
				if(pack.selectMode){
					obj.Identify();
					pack.Remove(selectItemObj);

					selectItemObj = null;

					Game1.instance.SePlay(Game1.SES.BONUS);
					Game1.instance.util.Message(obj.GetName());

					changeState(GameState.PLAY);

				}else {
					// useObj returns true only for an identify scroll, which reopens the pack in
					// selection mode.
					if(useObj(obj)){
						changeState(GameState.SELECT_ITEM);
					}else{
						changeState(GameState.PLAY);
					}
				}
				break;

			case 2:// drop  ( drop/Scroll/nothing )

				// Dropping is refused when the rogue's cell already holds an object.
				if(isObj(rogue.Row, rogue.Col) == null){

					obj = pack.GetSelected(true);

					if(obj != null){
						obj.is_used = false;
						Game1.instance.SePlay(Game1.SES.CANCEL);

						PlaceAt(obj, rogue.Row, rogue.Col);
					}
				}else{
					Game1.instance.util.Message(Resource.String.rg_message16);
				}
				changeState(GameState.PLAY);

				break;

			case 3:// take off/load/nothing

				obj = pack.GetSelected(false);
				// Cursed equipment cannot be taken off. The message names armor or other gear only
				// when Unwield succeeds.
				if(obj.is_used){
					if(obj.is_cursed){
						Game1.instance.util.Message(Resource.String.rg_message20);

					}else{
						if(rogue.Unwield(obj)){
							if(obj.what_is == RgObj.T_ARMOR){
								string buf = string.Format(Game.Activity.GetString(Resource.String.rg_message23), obj.GetName());
								Game1.instance.util.Message(buf);

							}else{
								string buf = string.Format(Game.Activity.GetString(Resource.String.rg_message26), obj.GetName());
								Game1.instance.util.Message(buf);

							}
						}
					}
				}

				changeState(GameState.PLAY);

				break;

			default:// nothing
				break;
			}

		}
		//***************************************************************************************
		//Draw

		public override void Draw(int phase)
		{
			if(phase == 0){

				// Phase 0 draws the 3D scene, with fog tightened to 20..40 while blind and
				// 150..600 otherwise.
				Game1.instance.stageLoader.Cancel(0);

				if(rogue != null && rogue.udat.blind > 0){
					Game1.instance.effect.SetFogParam(rogue.GetPosition(), 20f, 40f);
				}else{
					if(rogue != null){
						Game1.instance.effect.SetFogParam(rogue.GetPosition(), 150f, 600f);
					}
				}

				if(rglevel != null){
					rglevel.Draw();
				}
				
				drawMons();
				drawObjs();

			}else if(phase == 1){
				//SpriteBatch
				Game1.instance.GraphicsDevice.Clear(backgroundColor);

			}else{
				// The default branch covers PLAY, PLAY_WAIT, MONS and MONS_WAIT; its position in
				// the switch does not affect matching.
				switch(state){
				case GameState.TITLE:
	                drawStateTitle();
					break;
				default:
					drawStatePlay();
					break;
				case GameState.OVER:
					drawStateOver();
					break;
				case GameState.SCORE:
					drawStateScore();
					break;
				case GameState.PACK:
				case GameState.SELECT_ITEM:
					drawStatePack();
					break;
				case GameState.CUSTOM_MENU:
					drawStateCustomMenu();
					break;
				case GameState.CUSTOM_CHAR:
					drawStateCustomChar();
					break;
				case GameState.CUSTOM_OBJ:
					drawStateCustomObj();
					break;
				}
			}


			base.Draw(phase);
		}

	    void drawStateTitle(){
			Utils utils = Game1.instance.util;
			SpriteBatch sb = Game1.instance.spriteBatch;

			sb.Begin();

			Vector2 vec;
			float size = utils.iconPX;
			string _str = "ROGUE";
			// Centers the text assuming each glyph is size pixels wide: x is half the screen width
			// minus size times length over two.
			vec.X = utils.screenWidthPX/2 - size * _str.Length / 2;
			vec.Y = utils.screenHeightPX/3 - size * 2 - utils.iconPX;
			Game1.instance.DrawSpriteStringPXWithShadow(sb, vec, _str, size
			                                            , Color.White, Color.DarkGray, 2);

			_str = "CLONE^2";
			vec.X = utils.screenWidthPX/2 - size * _str.Length / 2;
			vec.Y += utils.iconPX + utils.marginPX;
			Game1.instance.DrawSpriteStringPXWithShadow(sb, vec, _str, size
			                                            , Color.White, Color.DarkGray, 2);


			// Button positions are recomputed in pixels every frame so they follow rotation; the
			// tap handlers test these same rectangles.
			btnClose.X = (int)(utils.screenWidthPX - utils.iconPX - utils.marginPX);
			btnClose.Y = (int)utils.marginPX;
			btnClose.Draw(sb);

			btnStart.X = (int)(utils.screenWidthPX / 3 - utils.iconPX);
			btnStart.Y = (int)(utils.screenHeightPX / 2 - utils.iconPX * 2);
			btnStart.Draw(sb);

			btnCustomize.X = (int)(utils.screenWidthPX * 2 / 3 - utils.iconPX);
			btnCustomize.Y = btnStart.Y;
			btnCustomize.Draw(sb);

			
			sb.End();
		}

		void drawStatePlay(){
			Utils utils = Game1.instance.util;
			SpriteBatch sb = Game1.instance.spriteBatch;

			sb.Begin();

			drawStatus(sb);

			btnPack.X = (int)(utils.marginPX);
			btnPack.Y = (int)(utils.screenHeightPX - utils.iconPX - utils.marginPX);
			btnPack.Draw(sb);

			btnWeapon.X = (int)(utils.screenWidthPX - utils.iconPX - utils.marginPX);
			btnWeapon.Y = btnPack.Y;
			btnWeapon.Draw(sb);

			btnMissile.X = btnWeapon.X - (int)(utils.iconPX + utils.marginPX);
			btnMissile.Y = btnWeapon.Y;
			// Missile and wand buttons are drawn only while equipped, and rogueOperation checks
			// the same fields, so a hidden button cannot be used.
			if(rogue.missile != null){
				btnMissile.Draw(sb);

				Vector2 pos;
				float sz = utils.iconPX * 0.4f;
				string _str = ""+rogue.missile.quantity;
				// Centers the stack count over the button assuming half-width glyphs: half an icon
				// minus sz times length over 4.
				pos.X = btnMissile.X + utils.iconPX / 2 - sz * _str.Length / 4;
				pos.Y = btnMissile.Y - sz;
				Game1.instance.DrawSpriteStringPXWithShadow(sb, pos,
				                                            _str, sz, Color.White, Color.Black, 2, true);
			}

			btnWand.X = btnMissile.X - (int)(utils.iconPX + utils.marginPX);
			btnWand.Y = btnMissile.Y;
			if(rogue.wand != null){
				btnWand.Draw(sb);
			}

			drawMap(sb);

			if(changeLevelWait > 0f){
				// Alpha is 1 minus the remaining wait. Just after stairs (wait 1) the overlay is
				// clear, and at 0.25 s left it is 75 percent black.
				Color c = new Color(Color.Black, 1f - changeLevelWait);
				utils.DrawFill(sb, c);
			}

			sb.End();
		}

		void drawStatus(SpriteBatch s){
			Utils utils = Game1.instance.util;

			Vector2 vec;
			vec.X = utils.marginPX;

			float sz = utils.iconPX * 0.4f;

			string _str = "FLOOR:" + rogue.cur_level +
				"  GOLD:" + rogue.udat.gold;
			vec.Y = utils.marginPX;
			Game1.instance.DrawSpriteStringPXWithShadow(s, vec, _str, sz, Color.White, Color.Black, 2, true);

			_str = "STR:" + rogue.Strength + "/" + rogue.udat.str_max +
				"  ARM:" + rogue.GetArmorClass() +
				"  EXP:" + rogue.udat.exp_points + "(" + rogue.udat.exp + ")";
			vec.Y += sz;
			Game1.instance.DrawSpriteStringPXWithShadow(s, vec, _str, sz, Color.White, Color.Black, 2, true);
	
			_str = "HP:" + rogue.hp + "/" + rogue.hp_max;
			vec.Y += sz;
			Game1.instance.DrawSpriteStringPXWithShadow(s, vec, _str, sz, Color.White, Color.Black, 2, true);

			// ST follows the HP text, advancing sz / 2 per character already drawn.
			vec.X += (int)(sz / 2 * _str.Length);
			_str = "  ST:" + rogue.udat.moves_left;
			Color c = Color.White;
			// Most severe first. For example, 250 moves left shows orange, 100 red and 15 magenta.
			if(rogue.udat.moves_left <= FAINT){
				c = Color.Magenta;
			}else if(rogue.udat.moves_left <= WEAK){
				c = Color.Red;
			}else if(rogue.udat.moves_left <= HUNGRY){
				c = Color.Orange;
			}
			Game1.instance.DrawSpriteStringPXWithShadow(s, vec, _str, sz, c, Color.Black, 2, true);
		}

		void drawMap(SpriteBatch s){
			Utils utils = Game1.instance.util;

			Rectangle rc = new Rectangle();
			Color cBlue = new Color(Color.Blue, 0.2f);
			Color cYell = new Color(Color.Yellow, 0.2f);

			// Cell size is the shorter screen side minus four margins, divided by DCOLS, so a full
			// map row fits across in either orientation.
			int sz = (int)((((utils.screenWidthPX > utils.screenHeightPX) ?
			                 (int)utils.screenHeightPX : (int)utils.screenWidthPX) - utils.marginPX * 4) / RgLevel.DCOLS);
			rc.Width = rc.Height = sz;
			int x0 = (int)(utils.screenWidthPX - rc.Width * RgLevel.DCOLS) / 2;
			int y0 = (int)(utils.screenHeightPX - utils.iconPX - rc.Height);


			for(int r = 0; r < RgLevel.DROWS; r++){
				// Row 0 sits just above the buttons and higher rows go up the screen, so the map
				// is drawn flipped vertically.
				rc.Y = y0 - r * rc.Height;

				for(int c = 0; c < RgLevel.DCOLS; c++){
					rc.X = x0 + c * rc.Width;

					// Only lit cells are drawn. The rogue takes priority, then stairs, then
					// revealed traps, then plain floor in faint blue.
					if(rglevel.light_up[r][c] != 0){
						Color cl;

						if(r == rogue.Row && c == rogue.Col){
							cl = Color.Red;
						}else if(rglevel.isStairs(r, c)){
							cl = cYell;
						}else if(rglevel.IsTrap(r, c) && rglevel.IsHidden(r, c) == false){
							cl = Color.Magenta;
						}else{
							cl = cBlue;
						}

						s.Draw(Game1.instance.whiteTex, rc, cl);

					}
				}
			}

			if(rogue.udat.detect_monster){
				for(RgUnit m = monsListBegin; m != null; m = m.next){
					// Drawing also sets WAKENS on imitating monsters, so this pass changes their
					// flags every frame while detection is on.
					if(m.IsFlags(Rg.IMITATES)){
						m.SetFlags(Rg.WAKENS);
					}

					rc.Y = y0 - m.Row * rc.Height;
					rc.X = x0 + m.Col * rc.Width;

					s.Draw(Game1.instance.whiteTex, rc, Color.Orange);
				}
			}

			// Detected objects are shown only while the rogue is not blind.
			if(rogue.udat.detect_objects && rogue.udat.blind == 0){
				for(RgObj o = objListBegin; o != null; o = o.next){
					rc.Y = y0 - o.Row * rc.Height;
					rc.X = x0 + o.Col * rc.Width;

					s.Draw(Game1.instance.whiteTex, rc, Color.Cyan);
				}
			}
		}

		void drawStateOver(){

		}

		void drawStateScore(){
			Utils utils = Game1.instance.util;
			SpriteBatch sb = Game1.instance.spriteBatch;

			sb.Begin();

			btnClose.X = (int)(utils.screenWidthPX - utils.iconPX - utils.marginPX);
			btnClose.Y = (int)utils.marginPX;
			btnClose.Draw(sb);
			
			sb.End();
		}

		void drawStatePack(){
			SpriteBatch sb = Game1.instance.spriteBatch;

			sb.Begin();

			drawStatus(sb);
			sb.End();

			// pack.Draw runs after this batch has ended.
			pack.Draw();
		}

		//***************************************************************************************
		//マクロ処理

		void setLookat(){
			// Column drives the camera's X and row its Y, both scaled by the floor zoom used to
			// build the 3D floor.
			camera.SetPosition(rogue_pos.X * Game1.FLOOR_ZOOM, rogue_pos.Y * Game1.FLOOR_ZOOM);
		}

		//***************************************************************************************
		//フロア開始
		void newLevel(){
			// Same floor build as setupGame, except objects are always placed. levelClose(false)
			// empties the lists but keeps the resize handler, which is still needed during play.
			rogue.ClearLevel();
			levelClose(false);
			rglevel.Clear();

			rglevel.Make(rogue.cur_level);
			rglevel.PutObjects(this);
			rglevel.PutMons(this);
			rglevel.PutStairs();
			rglevel.AddTraps();

			rglevel.makeStartPoint(ref rogue_pos.Y, ref rogue_pos.X, -1);
			wakeRoom(rglevel.getRoomNumber(rogue_pos.Y, rogue_pos.X), true, rogue_pos.Y, rogue_pos.X);

			FloorMapData floorMapData = rglevel.getFloorMapData();
			InitFloorData(floorMapData, Game1.FLOOR_ZOOM);
			rglevel.Setup(Game1.FLOOR_ZOOM);

			// New monsters start with normal models, so an ongoing hallucination is applied to
			// them again.
			if(rogue.udat.halluc > 0){
				hallucinate();
			}

			setLookat();
			rogue.SetPos(rogue_pos);
		}

		//0:無意味な操作, 1:完了, 2:移動完了
		int oneMoveRogue(int drow, int dcol, bool auto = false){

			if(rogue.udat.confused > 0){
				drow = getRand(0, 2) - 1;
				dcol = getRand(0, 2) - 1;
			}

			int rsm = 0;
			int row, col;
			row = rogue.Row + drow;
			col = rogue.Col + dcol;

			if(!rglevel.canMove(row, col)){
				bool flag = true;
				int dir = rogue.dir;

				// Only auto-walk in a tunnel turns at bends: it tries the facing plus 2, then
				// minus 2, modulo 8 (facing 0 tries 2, then 6) and turns the rogue toward the
				// first open cell. Taps never turn.
				if(auto && rogue.udat.confused == 0 && rglevel.isTunnel(rogue.Row, rogue.Col)){
					dir = (rogue.dir +2) % 8;
					RgUnit.GetDirDRC(dir, out drow, out dcol);
					row = rogue.Row + drow;
					col = rogue.Col + dcol;
					if((flag = !rglevel.canMove(row, col)) == true){
						dir = (rogue.dir + 8 - 2) % 8;
						RgUnit.GetDirDRC(dir, out drow, out dcol);
						row = rogue.Row + drow;
						col = rogue.Col + dcol;
						flag = !rglevel.canMove(row, col);
					}
				}

				// A blocked step returns 0, which also ends auto-walk.
				if(flag){
					Game1.instance.SePlay(Game1.SES.CANCEL);
					return 0;
				}

				rogue.SetDir(dir);
			}

			RgUnit mon = isMons(row, col);

			// Held or trapped, the rogue can still attack an adjacent monster, but stepping into
			// an empty cell fails. Being held costs no turn, while a bear trap uses up the turn.
			if(rogue.udat.being_held || rogue.udat.bear_trap > 0){
				if(mon == null){
					if(rogue.udat.being_held){
						Game1.instance.util.Message(Resource.String.rg_message53);
						Game1.instance.SePlay(Game1.SES.CANCEL);
						return 0;
					}else{
						Game1.instance.util.Message(Resource.String.rg_message54);
						return 1;
					}
				}
			}

			// Random teleport is rolled before any attack or move and uses up the turn.
			if(rogue.rdat.r_teleport && percent(R_TELE_PERCENT)){
				tele();
				return 1;
			}

			if(mon != null){

				rogueHit(mon);
				rogue.SetAttack();
				rsm = 1;

			}else{

				if(rglevel.isDoor(row, col)){
					// Stepping onto a door from a passage enters its room: it becomes cur_room, is
					// lit, and its monsters may wake. A door reached from inside a room lights the
					// passage beyond it.
					if(rglevel.cur_room == RgLevel.PASSAGE){
						rglevel.cur_room = rglevel.getRoomNumber(row, col);
						rglevel.LightUpRooms(rglevel.cur_room);
						wakeRoom(rglevel.cur_room, true, row, col);
					}else{
						rglevel.LightPassage(row, col);
					}
				}else if(rglevel.isTunnel(row, col)){
					rglevel.LightPassage(row, col);

					// rogue_pos still holds the cell being left here, so this checks for stepping
					// from a door into a tunnel; that darkens the room and sets its monsters to
					// chase to the door.
					if(rglevel.isDoor(rogue_pos.Y, rogue_pos.X)){
						wakeRoom(rglevel.cur_room, false, rogue_pos.Y, rogue_pos.X);
						rglevel.darkenRoom(rglevel.cur_room);
						rglevel.cur_room = RgLevel.PASSAGE;
					}
				}

				rogue_pos.X = col;
				rogue_pos.Y = row;
				rogue.SetPos(rogue_pos);

				if(rglevel.IsHidden(row, col)){
					
					if(rglevel.isDoor(row, col)){
						Game1.instance.util.Message(Resource.String.rg_message57);
					}else
					if(rglevel.isTunnel(row, col)){
						Game1.instance.util.Message(Resource.String.rg_message58);
					}
				}

				// While levitating, the rogue picks nothing up and triggers neither stairs, haste
				// changes nor traps.
				if(rogue.udat.levitate == 0){
					RgObj obj = isObj(rogue_pos.Y, rogue_pos.X);
					if(obj != null){
						getObj(obj);
					}

					if(rglevel.isStairs(rogue_pos.Y, rogue_pos.X)){
						changeLevelWait = 1f;
					}

					if(rogue.udat.haste_self > 0){
						rogue.SetFlags(Rg.ISHASTE);

						// ISHASTE stays set while haste_self is above 1 and is removed when only
						// one turn of haste remains.
						if(rogue.udat.haste_self == 1){
							rogue.RmFlags(Rg.ISHASTE);
						}
					}

					if(rglevel.IsTrap(row, col)){
						trapPlayer(row, col);
						if(rogue.udat.trap_door){
							changeLevelWait = 1f;
						}
					}
				}
				rsm = 2;
			}

			rogue.levitate = (rogue.udat.levitate > 0);

			return rsm;
		}

		/// <summary>
		/// The monster phase. Hunger is processed first, then monster moves, then each timed status
		/// counts down one per phase and is undone at zero. The result is the faint flag from
		/// checkHunger.
		/// </summary>
		bool regMove(out bool isAttack){
			bool rtn = checkHunger(false);

			isAttack = mvMons();

			// Once udat.m_moves reaches 120 it is reset and rglevel.Wanderer is called.
			if(rogue.udat.m_moves >= 120){
				rogue.udat.m_moves = 0;
				rglevel.Wanderer(this);
			}

			if(rogue.udat.halluc > 0){
				if(--rogue.udat.halluc <= 0){
					unhallucinate();
				}
			}

			if(rogue.udat.blind > 0){
				if(--rogue.udat.blind <= 0){
					rogue.Unblind();
				}
			}

			if(rogue.udat.confused > 0){
				if(--rogue.udat.confused <= 0){
					rogue.Unconfuse();
				}
			}

			if(rogue.udat.bear_trap > 0){
				rogue.udat.bear_trap--;
			}

			if(rogue.udat.levitate > 0){
				if(--rogue.udat.levitate <= 0){
					Game1.instance.util.Message(Resource.String.rg_message65);
				}
			}

			if(rogue.udat.haste_self > 0){
				if(--rogue.udat.haste_self <= 0){
					Game1.instance.util.Message(Resource.String.rg_message66);
				}
			}

			rogue.Heal();

			rglevel.Search(rogue.Row, rogue.Col, rogue.rdat.auto_search, rogue.Exp);

			return rtn;
		}

		/// <summary>
		/// Returns true when the rogue fainted. An already fainted rogue uses no food. messageOnly
		/// calls only post threshold messages and roll fainting, then stop before starvation and
		/// consumption.
		/// </summary>
		bool checkHunger(bool messageOnly = false){
			if(rogue.faint > 0){
				return true;
			}

			bool fainted = false;
			// Equality tests make each warning appear once, on the turn the counter passes that
			// value.
			if(rogue.udat.moves_left == HUNGRY){
				Game1.instance.util.Message(Resource.String.rg_message61);

			}else if(rogue.udat.moves_left == WEAK){
				Game1.instance.util.Message(Resource.String.rg_message62);

			}else if(rogue.udat.moves_left <= FAINT){

				if(rogue.udat.moves_left == FAINT){
					Game1.instance.util.Message(Resource.String.rg_message63);
				}

				// Fainting grows likelier with hunger. At 15 moves left, n = getRand(0, 5), and
				// any nonzero n faints the rogue for n turns; a 40 percent roll also gives back
				// one move.
				int n = getRand(0, FAINT - rogue.udat.moves_left);
				if(n > 0){
					fainted = true;
					rogue.fainted = true;
					rogue.faint = n;
					if(percent(40)){
						rogue.udat.moves_left ++;
					}
					Game1.instance.util.Message(Resource.String.rg_message64);
				}
			}

			if(messageOnly){
				return fainted;
			}

			// Starvation sets hit points to zero with cause code 2; Update moves to OVER on its
			// next PLAY frame.
			if(rogue.udat.moves_left <= 0){
				rogue.hp = 0;
				rogue.KilledBy(null, 2);
				return fainted;
			}

			// Food cost per turn by e_rings: -1 takes move_left_cou, so one every other turn; 0
			// takes one; 1 takes one plus one every other turn; 2 takes two. The check between the
			// two subtractions catches a threshold the second step would skip.
			switch(rogue.rdat.e_rings){
			case -1:
				rogue.udat.moves_left -= move_left_cou;
				break;
			case 0:
				rogue.udat.moves_left -= 1;
				break;
			case 1:
				rogue.udat.moves_left --;
				checkHunger(true);
				rogue.udat.moves_left -= move_left_cou;
				break;
			case 2:
				rogue.udat.moves_left --;
				checkHunger(true);
				rogue.udat.moves_left --;
			break;
			}
			move_left_cou ^= 1;

			return fainted;
		}

		bool rogueIsAround(int row, int col){
			// True for the 3x3 block around the rogue, including its own cell.
			int vert = row - rogue_pos.Y;
			int horiz = col - rogue_pos.X;

			return (vert >= -1 && vert <= 1 && horiz >= -1 && horiz <= 1);
		}

		public bool rogueCanSee(int row, int col){
			// The rogue sees a cell when not blind and either it lies in the current room and that
			// room is not a maze, or it is adjacent.
			return (rogue.udat.blind == 0 && ((rglevel.getRoomNumber(row, col) == rglevel.cur_room
			                                   && rglevel.rooms[rglevel.cur_room].isRoom(RgRoom.MAZE) == false)
			                                     || rogueIsAround(row, col)));
		}

		public void getObj(RgObj obj){
			bool getThis = false;

			// Gold always goes into udat.gold. Other items go through pack.PutIn, and a false
			// result leaves the object on the floor.
			if(obj.what_is == RgObj.T_GOLD){
				rogue.AddGold(obj.quantity);
				getThis = true;
			}else{
				getThis = pack.PutIn(obj);
			}

			if(getThis){
				Game1.instance.util.Message(obj.GetName());
				Game1.instance.SePlay(Game1.SES.BONUS);

				// Taking an item removes it from both the object list and the level grid at the
				// rogue's cell.
				delObjList(obj);
				rglevel.rmObject(rogue.Row, rogue.Col);

				// On floor 0 an extra message is posted for weapons, armor, scrolls and food.
				if(rogue.cur_level == 0){
					switch(obj.what_is){
					case RgObj.T_WEAPON:
						Game1.instance.util.Message(Resource.String.rg_objectdef15);
						break;
					case RgObj.T_ARMOR:
						Game1.instance.util.Message(Resource.String.rg_objectdef16);
						break;
					case RgObj.T_SCROL:
						Game1.instance.util.Message(Resource.String.rg_objectdef18);
						break;
					case RgObj.T_FOOD:
						Game1.instance.util.Message(Resource.String.rg_objectdef17);
						break;
					}
				}

			}else{
				Game1.instance.util.Message(Resource.String.rg_message24);
			}
		}

		/// <summary>
		/// Returns true only for an identify scroll, which the caller keeps until an item is
		/// chosen. Food and potions leave the pack when their effect applies; worn gear and rings
		/// stay in it.
		/// </summary>
		bool useObj(RgObj obj){
			bool rtn = false;

			RgObj backup = null;

			switch(obj.what_is){
			case RgObj.T_FOOD:

				if(eat(obj)){
					pack.Remove(obj);
				}
				break;

			case RgObj.T_POTION:

				if(quaff(obj)){
					pack.Remove(obj);
				}
				break;

			case RgObj.T_WEAPON:
			case RgObj.T_WAND:

				if(rogue.Wield(obj, ref backup)){
					string buf = string.Format(Game.Activity.GetString(Resource.String.rg_message25), obj.GetName());
					Game1.instance.util.Message(buf);
				}else{
					Game1.instance.util.Message(Resource.String.rg_message20);
				}
				break;

			case RgObj.T_ARMOR:

				// backup receives the armor that was worn before, which is reported before the new
				// armor.
				if(rogue.Wear(obj, ref backup)){

					if(backup != null){
						string buf = string.Format(Game.Activity.GetString(Resource.String.rg_message23), backup.GetName());
						Game1.instance.util.Message(buf);
					}
					string buf2 = string.Format(Game.Activity.GetString(Resource.String.rg_message21), obj.GetName());
					Game1.instance.util.Message(buf2);


				}else{
					Game1.instance.util.Message(Resource.String.rg_message20);
				}

				break;
			case RgObj.T_RING:
				rogue.PutOnRing(obj);

				string buf3 = string.Format(Game.Activity.GetString(Resource.String.rg_message21), obj.GetName());
				Game1.instance.util.Message(buf3);

				break;


			case RgObj.T_SCROL:

				// The scroll is read before the identify check; non-identify scrolls leave the
				// pack at once.
				readScroll(obj);
				if(obj.which_kind == RgObj.K_IDENTIFY){
					selectItemObj = obj;
					rtn = true;
				}else{
					pack.Remove(obj);
				}
				break;
			}

			return rtn;
		}
		//***************************************************************************************
		//OBJ
		public void addObjList(RgObj obj){
			// Clearing next first keeps an object taken from another chain from dragging stale
			// links into this list.
			obj.next = null;

			if(objListEnd == null){
				objListEnd = objListBegin = obj;
			}else{
				objListEnd.next = obj;
				objListEnd = obj;
			}
		}

		/// <summary>
		/// Linear search. It relinks the predecessor or the head, moves the tail back when the last
		/// node goes, clears the removed node's next and returns false when the object is not
		/// listed.
		/// </summary>
		public bool delObjList(RgObj obj){
			RgObj pre = null;
			for(RgObj o = objListBegin; o != null; o = o.next){
				if(o == obj){
					if(pre == null){
						objListBegin = o.next;
					}else{
						pre.next = o.next;
					}
					o.next = null;

					if(o == objListEnd){
						objListEnd = pre;
					}

					return true;
				}

				pre = o;
			}

			return false;
		}

		public void delObjListAll(){
			// Removes the head until the list is empty, so every node's next is cleared as well.
			while(objListBegin != null){
				delObjList(objListBegin);
			}
		}

		public RgObj isObj(int row, int col){
			// Returns the first object at the cell; drops are refused on occupied cells, so
			// normally there is at most one.
			for(RgObj o = objListBegin; o != null; o = o.next){
				if(o.Col == col && o.Row == row){
					return o;
				}
			}

			return null;
		}

		public void updateObjs(float dt){
			for(RgObj o = objListBegin; o != null; o = o.next){
				o.Update(dt);
			}
		}

		public void drawObjs(){
			// Customization preview object, drawn whenever one exists.
			if(customObj != null){
				customObj.Draw();
			}

			for(RgObj o = objListBegin; o != null; o = o.next){
				int rn = rglevel.getRoomNumber(o.Row, o.Col);
				// Objects show when outside any room (negative room number), in a lit room or on a
				// door, and stay hidden under a monster.
				if(rn < 0 || rglevel.isRoomLightup(rn) || rglevel.isDoor(o.Row, o.Col)){
					if(isMons(o.Row, o.Col) == null){
						o.Draw();
					}
				}
			}
		}

		//特定の座標にオブジェクトを置く
		public void PlaceAt(RgObj obj, int row, int col){
			obj.SetPos(row, col);
			rglevel.setObject(row, col);
			addObjList(obj);
		}

		public void PlantGold(int row, int col, bool is_maze){
			RgObj newGold = new RgObj();
			newGold.Setup(RgObj.T_GOLD, 0, rogue.cur_level);

			// Maze gold is 1.5 times normal: 40 becomes 40 + 20 = 60.
			if (is_maze){
				newGold.quantity += newGold.quantity / 2;
			}

			PlaceAt(newGold, row, col);
		}

		//*********************************************************************************
		//ポーション
		bool quaff(RgObj obj){
			// Returns false only for a non-potion; every potion kind is used up, even when its
			// effect changes nothing.
			if(obj.what_is != RgObj.T_POTION){
				return false;
			}

			//0:力  
			//1:完全力
			//2:回復  
			//3:回復x2
			//4:力低下
			//5:レベルup
			//6:目がくらむ
			//7:幻覚
			//8:モンスター察知
			//9:アイテム察知
			//10:混乱
			//11:浮遊 
			//12:スピード
			//13:透明察知

			switch(obj.which_kind){
			case 0: //力

				rogue.udat.str_current ++;
				if(rogue.udat.str_current > rogue.udat.str_max){
					rogue.udat.str_max = rogue.udat.str_current;
				}
				Game1.instance.util.Message(Resource.String.rg_message33);
				break;

			case 1://完全力
				rogue.udat.str_current = rogue.udat.str_max;
				Game1.instance.util.Message(Resource.String.rg_message32);
				break;

			case 2://回復  
				Game1.instance.util.Message(Resource.String.rg_message35);
				potionHeal(false);
				break;

			case 3://回復x2
				Game1.instance.util.Message(Resource.String.rg_message36);
				potionHeal(true);
				break;

			case 4://力低下
				if(!rogue.rdat.sustain_strength){
					// Loses getRand(1, 3) strength, never dropping below 1, unless strength is
					// sustained; it also ends hallucination.
					rogue.udat.str_current -= Game1.instance.getRand(1, 3);
					if(rogue.udat.str_current < 1){
						rogue.udat.str_current = 1;
					}
				}
				Game1.instance.util.Message(Resource.String.rg_message37);
				if(rogue.udat.halluc > 0){
					unhallucinate();
				}
				break;

			case 5://レベルup
				rogue.RaiseLevel();

				break;

			case 6://目がくらむ
				rogue.GoBlind(true);
				break;

			case 7://幻覚
				Game1.instance.util.Message(Resource.String.rg_message38);
				rogue.udat.halluc += Game1.instance.getRand(500, 800);
				hallucinate();
				break;

			case 8://モンスター察知
				rogue.udat.detect_monster = true;
				break;

			case 9://アイテム察知
				rogue.udat.detect_objects = true;
				break;

			case 10://混乱
				if(rogue.udat.halluc > 0){
					Game1.instance.util.Message(Resource.String.rg_message39);
				}else{
					Game1.instance.util.Message(Resource.String.rg_message40);
				}
				rogue.Confuse();
				break;

			case 11://浮遊 
				Game1.instance.util.Message(Resource.String.rg_message41);
				rogue.udat.levitate += Game1.instance.getRand(15, 30);
				// Levitation also frees the rogue from a holding monster and a bear trap.
				rogue.udat.being_held = false;
				rogue.udat.bear_trap = 0;
				break;

			case 12://スピード
				Game1.instance.util.Message(Resource.String.rg_message42);
				rogue.udat.haste_self += Game1.instance.getRand(11, 21);
				// Haste is forced odd, so 14 becomes 15. mvMons skips monsters when haste_self is
				// odd, and regMove counts it down after moving them, so monsters sit out the first
				// phase and then every other one.
				if(rogue.udat.haste_self %2 == 0){
					rogue.udat.haste_self ++;
				}
				rogue.SetFlags(Rg.ISHASTE);
				break;

			case 13://透明察知
				Game1.instance.util.Message(Resource.String.rg_message43);
				if(rogue.udat.blind > 0){
					rogue.Unblind();
				}
				rogue.udat.see_invisible = true;
				break;
			}

			return true;
		}

		void potionHeal(bool extra){
			// Experience level is added first. The percentage of maximum then picks the branch: at
			// 100 or more the maximum grows (by 2 when extra) and hit points fill; from 90 to 99
			// only extra grows it.
			rogue.hp += rogue.udat.exp;

			int iprc = rogue.hp * 100 / rogue.hp_max;

			if(iprc >= 100){

				rogue.hp_max += extra ? 2 : 1;
				rogue.udat.extra_hp += extra ? 2 : 1;
				rogue.hp = rogue.hp_max;

			}else if(iprc >= 90){
				rogue.hp_max += extra ? 1 : 0;
				rogue.udat.extra_hp += extra ? 1 : 0;
				rogue.hp = rogue.hp_max;

			}else{
				// Otherwise heals at least 33 percent of the missing hit points, doubled when
				// extra. With max 40 and hp 10, the missing 30 gives 9 for normal and 19 for
				// extra.
				if(iprc < 33){
					iprc = 33;
				}

				if(extra){
					iprc += iprc;
				}

				int h2 = iprc * (rogue.hp_max - rogue.hp) / 100;
				rogue.hp += h2;
				if(rogue.hp > rogue.hp_max){
					rogue.hp = rogue.hp_max;
				}
			}

			if(rogue.udat.blind > 0){
				rogue.Unblind();
			}

			if(rogue.udat.confused > 0){
				if(extra){
					rogue.Unconfuse();
				}else{
					// A normal potion halves the remaining confusion plus one (10 becomes 6);
					// extra cures it outright. Hallucination is treated the same way.
					rogue.udat.confused = rogue.udat.confused / 2 + 1;
				}
			}

			if(rogue.udat.halluc > 0){
				if(extra){
					unhallucinate();
				}else{
					rogue.udat.halluc = rogue.udat.halluc / 2 + 1;
				}

			}
		}

		void hallucinate(){
			for(RgUnit m = monsListBegin; m != null; m = m.next){
				m.SetHallucModel();
			}

		}

		/// <summary>
		/// The message and reset appear only when hallucination was active. Imitators keep their
		/// disguise model instead of going back to model 0.
		/// </summary>
		void unhallucinate(){
			if(rogue.udat.halluc > 0){
				rogue.udat.halluc = 0;
				Game1.instance.util.Message(Resource.String.rg_message29);
			}

			for(RgUnit m = monsListBegin; m != null; m = m.next){
				if(!m.IsFlags(Rg.IMITATES)){
					m.CurrentModel = 0;
				}
			}

		}


		//*********************************************************************************
		//食べ物

		bool eat(RgObj obj){
			if(obj.what_is != RgObj.T_FOOD){
				return false;
			}

			//0:戦闘食
			//1:戦闘食

			int moves = 0;
			// Kind 1 always counts as good food, kind 0 only 60 percent of the time. Good food
			// gives 900..1100 moves; the rest gives 700..900 plus 2 experience.
			if(obj.which_kind == 1 || percent(60)){
				moves = getRand(900, 1100);

				if(obj.which_kind == 0){
					Game1.instance.util.Message(Resource.String.rg_message47);
				}else{
					Game1.instance.util.Message(Resource.String.rg_message48);
				}

			}else{
				moves = getRand(700, 900);
				Game1.instance.util.Message(Resource.String.rg_message49);
				rogue.AddExp(2, true);
			}

			// Remaining food is cut to a third before adding: 300 left plus 1000 gives 100 + 1000
			// = 1100.
			rogue.udat.moves_left /= 3;
			rogue.udat.moves_left += moves;

			return true;
		}

		//*********************************************************************************
		//スクロール

		void readScroll(RgObj obj){
			int kind = obj.which_kind;

			//0:鎧守護
			//1:ホールドモンスター
			//2:武器強化
			//3:鎧強化
			//4:自動鑑定
			//5:テレポリセット
			//6:熟睡
			//7:無スクロール
			//8:呪い解除
			//9:モンスター創造
			//10:モンスター集合
			//11:地図呪文

			switch(kind){
			case 7://無スクロール
				Game1.instance.util.Message(Resource.String.rg_message44);
				break;

			case 1://ホールドモンスター
				holdMonster();
				break;

			case 2://武器強化
				{
					RgObj _target;
					// Enchants the wielded weapon, or the missile when no weapon is wielded; a
					// coin flip picks hit or damage enchantment, and the curse is removed.
					if((_target = rogue.weapon) != null ||
					   (_target = rogue.missile) != null){
						Game1.instance.util.Message(string.Format(Game.Activity.GetString(Resource.String.rg_message45), _target.GetName(), getEnchColor()));
						if(percent(50)){
							_target.hit_enchant ++;
						}else{
							_target.d_enchant++;
						}
						_target.is_cursed = false;
					}else{
						Game1.instance.util.Message(Resource.String.rg_message46);
					}
				}
				break;


			case 3://鎧強化
				if(rogue.armor != null){
					Game1.instance.util.Message(string.Format(Game.Activity.GetString(Resource.String.rg_scroll_armor), getEnchColor()));
					rogue.armor.d_enchant ++;
					rogue.armor.is_cursed = false;
				}else{
					Game1.instance.util.Message(Resource.String.rg_scroll_no_armor);
				}
				break;

			case 4://自動鑑定
				Game1.instance.util.Message(Resource.String.rg_scroll_identify);
				obj.identified = true;
				RgObj.id_scrolls[obj.which_kind].id_status = 1;
				break;

			case 5://テレポリセット
				tele();
				break;

			case 6://熟睡
				rogue.TakeANap();
				break;

			case 0://鎧守護
				if(rogue.armor != null){
					Game1.instance.util.Message(Resource.String.rg_message50);
					rogue.armor.is_protected = true;
					rogue.armor.is_cursed = false;
				}else{
					Game1.instance.util.Message(Resource.String.rg_message51);
				}
				break;

			case 8://呪い解除
				Game1.instance.util.Message((rogue.udat.halluc == 0) ? Resource.String.rg_scroll_uncurse : Resource.String.rg_message52);
				pack.UncurseAll();

				break;

			case 9://モンスター創造
				createMonster();
				break;

			case 10://モンスター集合
				aggravate();
				break;

			case 11://地図呪文
				Game1.instance.util.Message(Resource.String.rg_message110);
				rglevel.LightUpAll();
				rogue.udat.detect_monster = true;
				rogue.udat.detect_objects = true;
				break;
			}

			// Every scroll read marks its kind as identified.
			RgObj.id_scrolls[obj.which_kind].id_status = 1;
		}

		string getEnchColor(){
			if(rogue.udat.halluc > 0){
				// While hallucinating, a random number 0..13 is appended to the enchant text.
				return Game.Activity.GetString(Resource.String.rg_message111) + getRand(0, 13);
			}else{
				return Game.Activity.GetString(Resource.String.rg_message74);
			}
		}

		//*********************************************************************************
		void holdMonster(){
			int count = 0;
			// Covers the 5x5 block around the rogue within floor bounds. Clearing WAKENS stops
			// mvMonster from waking these sleepers when the rogue comes near.
			for(int i = -2; i <= 2; i++){
				for(int j = -2; j <= 2; j++){
					int row = rogue.Row + i;
					int col = rogue.Col + j;
					if(row >= FLOOR_ROW_MIN && row <= FLOOR_ROW_MAX && col >= FLOOR_COL_MIN && col <= FLOOR_COL_MAX){
						RgUnit m;
						if((m = isMons(row, col)) != null){
							m.SetFlags(Rg.SLEEPS);
							m.RmFlags(Rg.WAKENS);
							count++;
						}
					}
				}
			}

			if(count == 0){
				Game1.instance.util.Message(Resource.String.rg_hold_none);
			}else if(count == 1){
				Game1.instance.util.Message(Resource.String.rg_hold_one);
			}else{
				Game1.instance.util.Message(Resource.String.rg_hold_many);
			}

		}

		void vanish(RgObj obj){
			// Used-up stacks shrink by one; the last item leaves the pack and is unequipped.
			if(obj.quantity > 1){
				obj.quantity --;
			}else{
				pack.Remove(obj);
				rogue.Unwield(obj);
			}
		}

		//***************************************************************************************
		//モンスター
		void addMonsList(RgUnit mons){
			// Appends at the tail, with the same rules as addObjList.
			mons.next = null;

			if(monsListEnd == null){
				monsListEnd = monsListBegin = mons;
			}else{
				monsListEnd.next = mons;
				monsListEnd = mons;
			}
		}




		/// <summary>
		/// Unlinks like delObjList: head or predecessor relinked, tail moved back, removed node's
		/// next cleared.
		/// </summary>
		bool delMonsList(RgUnit mons){
			RgUnit pre = null;
			for(RgUnit m = monsListBegin; m != null; m = m.next){
				if(m == mons){
					if(pre == null){
						monsListBegin = m.next;
					}else{
						pre.next = m.next;
					}
					m.next = null;

					if(m == monsListEnd){
						monsListEnd = pre;
					}

					return true;
				}

				pre = m;
			}

			return false;
		}

		void delMonsListAll(){
			while(monsListBegin != null){
				delMonsList(monsListBegin);
			}
		}

		/// <summary>
		/// Returns the first monster at the cell. The rogue is not in this list, so the rogue's own
		/// cell reports no monster.
		/// </summary>
		public RgUnit isMons(int row, int col){
			for(RgUnit m = monsListBegin; m != null; m = m.next){
				if(m.Col == col && m.Row == row){
					return m;
				}
			}
			return null;
		}

		public void updateMons(float dt){
			if(rogue != null){
				rogue.Update(dt);
			}

			for(RgUnit m = monsListBegin; m != null; m = m.next){
				m.Update(dt);
			}
		}

		public void drawMons(){
			if(rogue != null){
				rogue.Draw();
			}

			for(RgUnit m = monsListBegin; m != null; m = m.next){
				int rn = rglevel.getRoomNumber(m.Row, m.Col);
				// Monsters use the same visibility rule as floor objects: outside rooms, in lit
				// rooms, or on doors.
				if(rn < 0 || rglevel.isRoomLightup(rn) || rglevel.isDoor(m.Row, m.Col)){
					m.Draw();
				}
			}
		}

		public void PutMonsAt(int row, int col, RgUnit mons){
			// Point takes the column as X and the row as Y. The grid mark, aiming and list append
			// must stay together, as in PlaceAt.
			mons.SetPos(new Point(col, row));
			rglevel.setMonster(row, col);
			rglevel.AimMonster(mons);
			addMonsList(mons);
		}

		public void RmMons(RgUnit mons){
			// Clears the grid mark before unlinking, so the position must still be the cell the
			// monster occupies.
			rglevel.rmMonster(mons.Row, mons.Col);
			delMonsList(mons);
		}
		//***************************************************************************************
		//モンスター　行動
		void createMonster(){
			bool ok = false;
			int r, c;
			r = rogue.Row;
			c = rogue.Col;
			int r2 = r;
			int c2 = c;
			// Tries up to nine cells from randAround, skipping the rogue's cell and off-floor
			// cells; the first empty passable cell wins.
			for(int i = 0; i < 9; i++){
				randAround.Get(i, ref r, ref c);
				r2 = r;
				c2 = c;
				if(r2 != rogue.Row || c2 != rogue.Col){

					if(r2 >= FLOOR_ROW_MIN && r2 <= FLOOR_ROW_MAX &&
					   c2 >= FLOOR_COL_MIN && c2 <= FLOOR_COL_MAX){

						if(isMons(r2, c2) == null && rglevel.isPassable(r2, c2)){
							ok = true;
							break;
						}

					}
				}
			}

			if(ok){
				RgUnit mons = RgUnit.GrMonster(rogue.cur_level);

				if(mons != null){
					PutMonsAt(r2, c2, mons);

					if(mons.IsFlags(Rg.WAKENS | Rg.WANDERS)){
						mons.WakeUp();
					}
				}
			}else{
				Game1.instance.util.Message(Resource.String.rg_message2);
			}
		}

		bool mvMons(){
			// With odd haste_self, monsters skip this phase and the rogue effectively gets two
			// turns.
			if(rogue.udat.haste_self % 2 == 1){
				return false;
			}

			RgUnit m = monsListBegin;
			bool done;
			bool attack = false;
			bool show_invisible = rogue.SeeInvisible;

			while(m != null){
				done = false;
				m.ShowInvisible = show_invisible;

				// Hasted monsters take an extra move first; if that move made them vanish, the
				// normal move is skipped. Slowed monsters act every other phase by flipping
				// slowed_toggle.
				if(m.IsFlags(Rg.ISHASTE)){
					m.disappeared = false;
					mvMonster(m, rogue.Row, rogue.Col);
					if(m.disappeared){
						done = true;
					}
				}else if(m.IsFlags(RgUnit.SLOWED)){
					m.slowed_toggle = !m.slowed_toggle;
					if(m.slowed_toggle){
						done = true;
					}
				}

				if(!done){
					// A confused monster tries moveConfused first and falls back to a normal move
					// when it returns false.
					if(!m.IsFlags(Rg.CONFUSED) || moveConfused(m) == false){

						bool fly_done = false;

						// A flying monster that is awake and cannot reach the rogue moves once,
						// then again if it still cannot reach, so distant flyers cover two cells.
						if(m.IsFlags(Rg.FLIES) && !m.IsFlags(Rg.FULL_HUMAN) && !monCanGo(m, rogue_pos.Y, rogue_pos.X)){
							fly_done = true;
							mvMonster(m, rogue.Row, rogue.Col);
						}

						if(!fly_done || !monCanGo(m, rogue.Row, rogue.Col)){
						 	mvMonster(m, rogue.Row, rogue.Col);
						}

					 }
				}


				// The phase reports an attack when any monster ends in attack status; Update then
				// pauses in MONS_WAIT.
				if(m.Status == CreatureBase.STATUS.ATTACK){
					attack = true;
				}
				m = m.next;
			}

			return attack;
		}

		/// <summary>
		/// One monster turn, as a chain of early exits: sleeping, skipping, flitting, waiting,
		/// confusing the rogue, attacking, breathing fire, seeking gold, then moving toward its
		/// target.
		/// </summary>
		void mvMonster(RgUnit mon, int row, int col){
			// A napping sleeper counts down its nap. Other sleepers with WAKENS wake by chance
			// only when adjacent to the rogue, with stealth lowering the chance.
			if(mon.IsFlags(Rg.SLEEPS)){
				if(mon.IsFlags(Rg.FULL_HUMAN)){
					if(--mon.nap_length <= 0){
						mon.RmFlags(Rg.FULL_HUMAN | Rg.SLEEPS);
					}
				}else if(mon.IsFlags(Rg.WAKENS) && rogueIsAround(mon.Row, mon.Col)){

					if(percent(rogue.rdat.stealthy > 0 ? WAKE_PERCENT / (STEALTH_FACTOR + rogue.rdat.stealthy) : WAKE_PERCENT)){
						mon.WakeUp();
					}

				}
				return;
			}

			// UNIQUE_BEING is cleared and this turn skipped, so the monster acts from its next
			// turn.
			if(mon.IsFlags(Rg.UNIQUE_BEING)){
				mon.RmFlags(Rg.UNIQUE_BEING);
				return;
			}

			if(mon.IsFlags(Rg.FLITS) && flit(mon)){
				return;
			}

			if(mon.IsFlags(Rg.STATIONARY) && !monCanGo(mon, rogue.Row, rogue.Col)){
				return;
			}

			if(mon.IsFlags(Rg.FREEZING_ROGUE)){
				return;
			}

			if(mon.IsFlags(Rg.CONFUSES) && rogue.MConfuse(mon)){
				return ;
			}

			// An adjacent reachable rogue is attacked instead of approached.
			if(monCanGo(mon, rogue.Row, rogue.Col)){
				mon.SetDir(rogue.Row, rogue.Col);
				monHit(mon, 0, false);
				return;
			}

			if(mon.IsFlags(Rg.FLAMES) && flameBroil(mon)){
				return;
			}

			if(mon.IsFlags(Rg.SEEKS_GOLD) && seekGold(mon)){
				return;
			}

			// trow of -1 means chase the given row and column. Reaching the stored target clears
			// it, and otherwise the target replaces them.
			if(mon.trow == mon.Row && mon.tcol == mon.Col){
				mon.trow = -1;

			}else if(mon.trow != -1){
				row = mon.trow;
				col = mon.tcol;
			}

			// Steps one cell toward the goal on each axis. Single-axis moves into doors are tried
			// first, because monCanGo forbids diagonal moves through doors.
			if(mon.Row > row){
				row = mon.Row - 1;
			}else if(mon.Row < row){
				row = mon.Row + 1;
			}

			if(rglevel.isDoor(row, mon.Col) && mtry(mon, row, mon.Col)){
				return;
			}

			if(mon.Col > col){
				col = mon.Col - 1;
			}else if(mon.Col < col){
				col = mon.Col + 1;
			}

			if(rglevel.isDoor(mon.Row, col) && mtry(mon, mon.Row, col)){
				return;
			}

			if(mtry(mon, row, col)){
				return;
			}

			// Six alternative cells around the blocked step, each tried at most once in random
			// order. k counts only fresh picks, so the loop ends after all six fail.
			bool[] tried = new bool[6];
			for(int i = 0; i < 6; i++){
				tried[i] = false;
			}

			bool moved = false;
			for(int k = 0; k < 6 && !moved; )
			{
				int i = getRand(0, 5);
				if(tried[i]){
					continue;
				}

				switch(i){
				case 0:
					moved = mtry(mon, row, mon.Col - 1);
					break;

				case 1:
					moved = mtry(mon, row, mon.Col);
					break;

				case 2:
					moved = mtry(mon, row, mon.Col + 1);
					break;

				case 3:
					moved = mtry(mon, mon.Row - 1, col);
					break;

				case 4:
					moved = mtry(mon, mon.Row, col);
					break;

				case 5:
					moved = mtry(mon, mon.Row + 1, col);
					break;
				}

				tried[i] = true;
				k++;

			}

			// Counts turns spent on the same cell. After five, a monster with no target that
			// cannot see the rogue picks a random floor cell as its target; otherwise the target
			// and count reset.
			if(mon.rowcol == mon.o_rowcol){//振動
				if(++mon.o > 4){
					if(mon.trow == -1 && rglevel.MonSees(mon, rogue_pos.Y, rogue_pos.X) == false){
						mon.trow = getRand(FLOOR_ROW_MIN, FLOOR_ROW_MAX);
						mon.tcol = getRand(FLOOR_COL_MIN, FLOOR_COL_MAX);
					}else{
						mon.trow = -1;
						mon.o = 0;
					}
				}

			}else{
				mon.o_rowcol = mon.rowcol;
				mon.o = 0;
			}
		}

		bool flameBroil(RgUnit mon){
			// Fire needs line of sight and passes a 50 percent roll, then needs a straight or
			// exact diagonal line within 7 cells. Distances 3 and 3 qualify, while 3 and 2 do not.
			if(!rglevel.MonSees(mon, rogue_pos.Y, rogue_pos.X) || percent(50)){
				return false;
			}

			int rdist = rogue_pos.Y - mon.Row;
			int cdist = rogue_pos.X - mon.Col;

			if(rdist < 0){
				rdist = -rdist;
			}

			if(cdist < 0){
				cdist = -cdist;
			}

			if((rdist != 0 && cdist != 0 && rdist != cdist) ||
			   rdist > 7 || cdist > 7){
				return false;
			}

			// When not adjacent, a flame creature is placed on every cell between the monster and
			// the rogue, stepping with getCloser.
			if(!rogueIsAround(mon.Row, mon.Col)){
				int row, col;

				row = mon.Row;
				col = mon.Col;
				getCloser(ref row, ref col, rogue.Row, rogue.Col);
				do{
					RgFlame newFlame = new RgFlame(1f);
					newFlame.SetRowCol(row, col);
					AddCreature(newFlame);

					getCloser(ref row, ref col, rogue.Row, rogue.Col);
				}while(row != rogue.Row || col != rogue.Col);
			}

			monHit(mon, 0, true);

			return true;
		}

		void getCloser(ref int row, ref int col, int trow, int tcol){
			// Moves one cell toward the target on each axis independently, so unequal distances
			// step diagonally first.
			if(row < trow){
				row++;
			}else if(row > trow){
				row--;
			}

			if(col < tcol){
				col++;
			}else if(col > tcol){
				col--;
			}
		}

		bool flit(RgUnit mon){
			// Acts on 33 percent of turns; a tenth of those just waste the turn. The result is
			// true even when no neighbouring cell was free, so the turn is always used.
			if(!Game1.instance.randPercent(FLIT_PERCENT)){
				return false;
			}

			if(Game1.instance.randPercent(10)){
				return true;
			}

			int row = mon.Row;
			int col = mon.Col;
			for(int i = 0; i < 9; i++){
				randAround.Get(i, ref row, ref col);

				if(row != rogue_pos.Y || col != rogue_pos.X){
					if(mtry(mon, row, col)){
						return true;
					}
				}
			}
			return true;
		}

		bool mtry(RgUnit mon, int row, int col){
			if(monCanGo(mon, row, col)){
				moveMonTo(mon, row, col);
				return true;
			}
			return false;
		}

		/// <summary>
		/// A legal single step: at most one cell on each axis, both orthogonal neighbours must be
		/// dungeon (no corner cutting), the target must be passable and empty, and doors allow no
		/// diagonal entry or exit.
		/// </summary>
		bool monCanGo(RgUnit mon, int row, int col){
			int r = mon.Row - row;
			int c = mon.Col - col;
			if(r >= 2 || r <= -2 ||
			   c >= 2 || c <= -2){
				return false;
			}

			if(rglevel.dungeon[mon.Row][col] == 0 || rglevel.dungeon[row][mon.Col] == 0){
				return false;
			}

			if(rglevel.isPassable(row, col) == false || isMons(row, col) != null){
				return false;
			}

			if(mon.Row != row && mon.Col != col){
				if(rglevel.isDoor(row, col) || rglevel.isDoor(mon.Row, mon.Col)){
					return false;
				}
			}


			// Monsters without flit or confusion and without a set target may not step away from
			// the rogue on either axis.
			if(!mon.IsFlags(Rg.FLITS | Rg.CAN_FLIT | Rg.CONFUSED) && mon.trow == -1){
				
				if((mon.Row < rogue_pos.Y && row < mon.Row) ||
				   (mon.Row > rogue_pos.Y && row > mon.Row) ||
				   (mon.Col < rogue_pos.X && col < mon.Col) ||
				   (mon.Col > rogue_pos.X && col > mon.Col)){
					return false;
				}
			}

			RgObj obj = isObj(row, col);

			if(obj != null){
				// A scare-monster scroll on the floor blocks the cell.
				if(obj.what_is == RgObj.T_SCROL && obj.which_kind == RgObj.K_SCARE_MONSTER){
					return false;
				}
			}

			return true;
		}

		void moveMonTo(RgUnit mon, int row, int col){
			int row0 = mon.Row;
			int col0 = mon.Col;

			rglevel.rmMonster(row0, col0);
			rglevel.setMonster(row, col);

			// Moves through doors go to rglevel.DrCourse, told whether the monster came from a
			// tunnel; other moves set the facing and position directly.
			if(rglevel.isDoor(row, col)){
				rglevel.DrCourse(mon, rglevel.isTunnel(row0, col0), row, col, rogue.Row, rogue.Col);
			}else{
				mon.SetDir(row, col);
				mon.Row = row;
				mon.Col = col;
			}
		}

		bool moveConfused(RgUnit mon){
			// Sleepers never move confused. Each call uses up one turn of confusion.
			if(!mon.IsFlags(Rg.SLEEPS)){
				if(--mon.moves_confused <= 0){
					mon.RmFlags(Rg.CONFUSED);
				}

				if(mon.IsFlags(Rg.STATIONARY)){
					return percent(50);
				}else{

					// A 15 percent roll wastes the turn. Otherwise reaching the rogue's cell
					// returns false, so the normal move, which can attack, runs instead.
					if(percent(15)){
						return true;
					}else{
						int row = mon.Row;
						int col = mon.Col;
						for(int i = 0; i < 9; i++){
							randAround.Get(i, ref row, ref col);
							if(row == rogue.Row && col == rogue.Col){return false;}
							if(mtry(mon, row, col)){return true;}
						}
					}
				}
			}
			return false;
		}

		//*********************************************************************************
		//その他処理

		void wakeRoom(int rn, bool entering, int row, int col){
			// The party room wakes with 75 percent and other rooms with 45, both divided down by
			// stealth.
			int prc = (rn == rglevel.party_room) ? PARTY_WAKE_PERCENT : WAKE_PERCENT;
			
			if(rogue.rdat.stealthy > 0){
				prc = prc / (STEALTH_FACTOR + rogue.rdat.stealthy);
			}

			for(RgUnit m = monsListBegin; m != null; m = m.next){
				int mon_room = rglevel.getRoomNumber(m.Row, m.Col);
				bool in_room = (rn == mon_room);

				// Entering clears the targets of the room's monsters so they chase the rogue
				// directly. Leaving sets their target to the given cell so they follow to the
				// exit.
				if(in_room){
					if(entering){
						m.trow = -1;
					}else{
						m.trow = row;
						m.tcol = col;
					}
				}

				if((m.IsFlags(Rg.WAKENS) & in_room == true) && percent(prc)){
					m.WakeUp();
				}
			}
		}

		void monHit(RgUnit mon, int other, bool flame){
			mon.SetAttack();

			if(flame){
				Game1.instance.SePlay(Game1.SES.FLAME);
				rogue.Burn();
			}
			int hit = 0;

			if(fightMonster != null && mon != fightMonster){
				fightMonster = null;
			}

			mon.trow = -1;

			// At or below the amulet floor every hit lands. Otherwise the chance drops by twice
			// the rogue's experience level minus r_rings: 60 - (2 * 5 - 0) = 50.
			if(rogue.cur_level >= RgLevel.AMULET_LEVEL){
				hit = 100;
			}else{
				hit = mon.HitChance;
				hit -= (2 * rogue.Exp - rogue.rdat.r_rings);
			
			}

			if(rogue.udat.wizard){
				hit /= 2;
			}

			if(fightMonster == null){
				rogue.udat.interrupted = true;
			}

			if(other != 0){ hit -= (rogue.Exp - rogue.rdat.r_rings); }
			if(!percent(hit)){
				rogue.SetAvoid();
			}else{
				int d = 0;
				if(!mon.IsFlags(Rg.STATIONARY)){
					d = mon.GetDamage(true);
					if(other > 0){
						if(flame){
							if((d -= rogue.GetArmorClass()) < 0){
								d = 1;
							}
						}
					}

					// Armor removes 3 percent of damage per armor point: armor 5 on 20 damage
					// removes 3. Past the amulet floor n is zero or negative, so damage grows by
					// one per floor beyond it.
					int n = 0;
					if(rogue.cur_level >= RgLevel.AMULET_LEVEL){
						n = RgLevel.AMULET_LEVEL - rogue.cur_level;
					}else{
						n = rogue.GetArmorClass() * 3;
						n = n * d / 100;
					}
					d -= n;

				}else{
					// A stationary monster's damage grows each hit: the current value is dealt,
					// then incremented.
					d = mon.stationary_damage++;
				}

				if(rogue.udat.wizard){
					d = d / 3;
				}

				if(d > 0){
					rogueDamage(d, mon);
				}

				if(mon.SpeacialHit){
					specialHit(mon);
				}
			}

		}

		// -> false:mons死
		bool monDamage(RgUnit mon, int damage){
			if(mon.DealDamage(damage) == false){
				RmMons(mon);
				fightMonster = null;

				RgObj newObj = rglevel.CoughUp(mon);

				if(newObj != null){
					PlaceAt(newObj, newObj.Row, newObj.Col);
				}

				rogue.AddExp(mon.kill_exp, true);

				if(mon.IsFlags(Rg.HOLDS)){
					rogue.udat.being_held = false;
				}

				RmMons(mon);
				return false;
			}
			return true;
		}

		// -> false:rogue死
		bool rogueDamage(int d, RgUnit mon){
			// A fatal hit records the monster as the killer, which setupOver and setupScore
			// report.
			if(rogue.DealDamage(d) == false){
				rogue.KilledBy(mon, 0);
				return false;
			}
			return true;
		}

		void rogueHit(RgUnit mon, bool force_hit = false){
			if(mon == null){
				return;
			}

			// When CheckImitator returns true, the attack is used up with no roll.
			if(mon.CheckImitator()){
				return;
			}

			// force_hit makes the roll always succeed. Wizard mode doubles the chance and triples
			// the damage.
			int hit = force_hit ? 100 : rogue.GetHitChance();
		
			if(rogue.udat.wizard){
				hit *= 2;
			}

			if(percent(hit)){

				int damage = rogue.GetWeaponDamage();

				if(rogue.udat.wizard){
					damage *= 3;
				}

				// A killed monster skips the wake-up and gold-seeker checks below.
				if(!monDamage(mon, damage)){
					return;
				}
			}else{
				mon.SetAvoid();
			}

			mon.CheckGoldSeeker();
			mon.WakeUp();
		}

		//return false : 攻撃失敗
		bool throwAtMonster(RgUnit mon, RgObj weapon){
			int hit = rogue.GetHitChance(weapon);
			int damage = rogue.GetWeaponDamage(weapon);
			
			//1.5倍
			damage = damage * 3 / 2;
			hit += hit / 3;

			if(!percent(hit)){
				return false;
			}

			// A thrown wand applies its zap effect on 75 percent of hits instead of dealing
			// damage.
			if(weapon.what_is == RgObj.T_WAND &&
				percent(PARTY_WAKE_PERCENT)){
				zapMonster(mon, weapon.which_kind);
			}else{
				monDamage(mon, damage);
			}

			return true;
		}

		//杖
		bool zapp(RgObj wand){

			int r = rogue.Row;
			int c = rogue.Col;
			// Finds the first monster along the rogue's facing; with none the wand is not spent. A
			// kind that reports no direct effect still returns true.
			RgUnit mon = rglevel.GetZappedMonster(this, rogue.dir, ref r, ref c);
			if(mon == null){
				return false;
			}

			mon.WakeUp();
			if(!zapMonster(mon, wand.which_kind)){
				Game1.instance.util.Message(Resource.String.rg_message1);
			}
			return true;
		}

		void aggravate(){
			for(RgUnit m = monsListBegin; m != null; m = m.next){
				m.WakeUp();
				m.unImitate();
			}
		}

		//特殊攻撃
		void specialHit(RgUnit mon){
			// A confused monster skips its special effects two times in three.
			if(mon.IsFlags(Rg.CONFUSED) && percent(66)){ return; }
			if(mon.IsFlags(Rg.RUSTS)){
				rogue.Rust(mon);
			}

			if(mon.IsFlags(Rg.HOLDS) && rogue.udat.levitate == 0){
				rogue.udat.being_held = true;
			}

			if(mon.IsFlags(Rg.FREEZES)){
				rogue.Freeze(mon);
			}

			if(mon.IsFlags(Rg.STINGS)){
				rogue.Sting(mon);
			}

			if(mon.IsFlags(Rg.DRAINS_LIFE)){
				rogue.DrainLife();
			}

			if(mon.IsFlags(Rg.DROPS_LEVEL)){
				rogue.DropLevel();
			}

			// Gold theft takes priority; a monster with both flags never steals an item.
			if(mon.IsFlags(Rg.STEALS_GOLD)){
				stealGold(mon);

			}else if(mon.IsFlags(Rg.STEALS_ITEM)){
				stealItem(mon);
			}
		}

		//盗む
		void stealGold(RgUnit mon){
			// Nothing is taken when the rogue has no gold or on a 10 percent roll. On floor 3 the
			// theft is 30..90, capped at the gold held; the thief then disappears.
			if(rogue.udat.gold <= 0 || percent(10)){
				return;
			}

			int steel = getRand(rogue.cur_level * 10, rogue.cur_level * 30);
			if(steel > rogue.udat.gold){
				steel = rogue.udat.gold;
			}

			rogue.udat.gold -= steel;
			Game1.instance.util.Message(Resource.String.rg_message30);
			disappear(mon);
		}

		void disappear(RgUnit mon){
			rglevel.rmMonster(mon.Row, mon.Col);
			RmMons(mon);
			// disappeared tells mvMons that the thief has left the list.
			mon.disappeared = true;
		}

		//ゴールドのありそうな部屋へ行く-> false:moveできない
		bool seekGold(RgUnit mon){
			int rn;
			if((rn = rglevel.getRoomNumber(mon.Row, mon.Col)) < 0){
				return false;
			}

			RgRoom room = rglevel.rooms[rn];

			for(int r = room.top_row+1; r < room.bottom_row; r++){
				for(int c = room.left_col+1; c < room.right_col; c++){
					RgObj obj = isObj(r, c);
					if(obj != null && obj.what_is == RgObj.T_GOLD &&
					   isMons(r, c) == null){

						mon.SetFlags(Rg.CAN_FLIT);
						bool flag = monCanGo(mon, r, c);
						mon.RmFlags(Rg.CAN_FLIT);
						if(flag){
							moveMonTo(mon, r, c);
							mon.SetFlags(Rg.SLEEPS);
							mon.RmFlags(Rg.WAKENS | Rg.SEEKS_GOLD);
							return true;
						}else{
							// SEEKS_GOLD is lifted during the move toward the gold so mvMonster
							// does not call seekGold again.
							mon.RmFlags(Rg.SEEKS_GOLD);
							mon.SetFlags(Rg.CAN_FLIT);
							mvMonster(mon, r, c);
							mon.RmFlags(Rg.CAN_FLIT);
							mon.SetFlags(Rg.SEEKS_GOLD);
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Applies a wand kind to a monster and returns false only for kind 9, which has no effect.
		/// </summary>
		bool zapMonster(RgUnit mon, int kind){
			//<-false:魔法の武器用
			bool isDirectAttack = true;
			int row = mon.Row;
			int col = mon.Col;


			//0:テレポ
			//1:スロー
			//2:混乱
			//3:透明
			//4:姿を変えたり
			//5:ヘイスト
			//6:眠らせる
			//7:必中攻撃
			//8:拘束解除
			//9:何もしない

			switch(kind){
			case 1:
				mon.Slow();
				break;
			case 5:
				mon.Haste();
				break;
			case 0:
				rglevel.TeleAway(mon);
				break;
			case 2:
				mon.Confuse();
				break;
			case 3:
				mon.Invisible();
				break;
			case 4:
				if(mon.IsFlags(Rg.HOLDS)){
					rogue.udat.being_held = false;
				}
				mon.Polymorph();
				break;
			case 6:
				mon.Sleep();
				break;
			case 7:
				rogueHit(mon, true);
				break;
			case 8:
				rogue.udat.being_held = false;
				break;
			case 9:
				isDirectAttack = false;
				break;

			}

			return isDirectAttack;
		}
		//*********************************************************************************
		//Trap

		void trapPlayer(int row, int col){
			int trap;

			if((trap = rglevel.TrapAt(row, col)) == RgLevel.NO_TRAP){
				return;
			}

			// A sprung trap is revealed. The rogue then avoids it with a chance equal to its
			// experience level, so level 7 gives 7 percent.
			rglevel.RmHidden(row, col);

			if(percent(rogue.Exp)){
				Game1.instance.util.Message(Resource.String.rg_message67);
				return;
			}

			//0:穴
			//1:ベアトラップ
			//2:テレポ
			//3:ダーツトラップ
			//4:睡眠
			//5:さび

			switch(trap){
			case RgLevel.TRAP_DOOR:
				rogue.udat.trap_door = true;
				Game1.instance.util.Message(Resource.String.rg_message69);
				break;
			case RgLevel.BEAR_TRAP:
				Game1.instance.util.Message(Resource.String.rg_message71);
				// A bear trap holds the rogue for 4..7 monster phases; oneMoveRogue refuses steps
				// into empty cells until it runs out.
				rogue.udat.bear_trap = getRand(4,7);
				break;
			case RgLevel.TELE_TRAP:
				Game1.instance.util.Message(Resource.String.rg_message73);
				tele();
				break;
			case RgLevel.DART_TRAP:
				Game1.instance.util.Message(Resource.String.rg_message75);
				// Dart damage can kill with cause code 3. Strength loss on 40 percent of hits
				// applies only at or above RgFighter.STRENGTH_MIN.
				rogue.hp -= RgUnit.GetDamage("1d6");
				if(rogue.hp <= 0){
					rogue.hp = 0;
					rogue.KilledBy(null, 3);
				}
				if(!rogue.rdat.sustain_strength && percent(40)
				   && rogue.udat.str_current >= RgFighter.STRENGTH_MIN){
					rogue.udat.str_current--;
				}
				break;
			case RgLevel.SLEEPING_GAS_TRAP:
				Game1.instance.util.Message(Resource.String.rg_message77);
				rogue.TakeANap();
				break;
			case RgLevel.RUST_TRAP:
				Game1.instance.util.Message(Resource.String.rg_message79);
				rogue.Rust(null);
				break;
			}
		}

		void tele(){
			Game1.instance.SePlay(Game1.SES.HIGHSPEED);

			rglevel.darkenRoom(rglevel.cur_room);
			// The current room is darkened first. The new start cell gets the current room number,
			// then the new room's monsters may wake and any hold or bear trap is cleared.
			rglevel.makeStartPoint(ref rogue_pos.Y, ref rogue_pos.X,
			                                  rglevel.getRoomNumber(rogue.Row, rogue.Col));
			wakeRoom(rglevel.getRoomNumber(rogue_pos.Y, rogue_pos.X), true, rogue_pos.Y, rogue_pos.X);

			rogue.SetPos(rogue_pos);
			rogue.udat.being_held = false;
			rogue.udat.bear_trap = 0;

		}

		//盗むと消える
		void stealItem(RgUnit mon){
			// Fails 15 percent of the time. An uncursed add-strength ring is taken first; obj is
			// reset after each non-matching hand, so it is non-null only after the break.
			if(percent(15)){
				return;
			}

			RgObj obj = null;

			for(int i = 0; i < 2; i++){
				//左右
				if((obj = rogue.rings[i]) != null){
					if(obj.which_kind == RgObj.K_ADD_STRENGTH && !obj.is_cursed){
						rogue.Unwield(obj);
						break;
					}
				}
				obj = null;
			}

			if(obj == null){
				obj = pack.stealOne();
			}

			if(obj != null){
				pack.Remove(obj);
				string buf = string.Format(Game.Activity.GetString(Resource.String.rg_message31), obj.GetName());
				Game1.instance.util.Message(buf);
			}

			disappear(mon);
		}


		/// <summary>
		/// Saves the floor number, hit points, udat, the four identification tables and the pack,
		/// but not floor contents or positions.
		/// </summary>
		bool save(){

			RgSaveData savedata = new RgSaveData();
			savedata.cur_level = rogue.cur_level;

			savedata.hp = rogue.hp;
			savedata.hp_max = rogue.hp_max;
			savedata.udat = rogue.udat;
			savedata.id_potions = RgObj.id_potions;
			savedata.id_rings = RgObj.id_rings;
			savedata.id_scrolls = RgObj.id_scrolls;
			savedata.id_wands = RgObj.id_wands;

			savedata.pack = pack.GetSavePack();

			if(RgSaveData.Save(savedata))
			{
				Utils.Toast(Resource.String.Saved, false);
				return true;
			}
			Utils.Toast(Resource.String.SaveMissed, false);
			return false;
		}

		bool load(){

			RgSaveData savedata = RgSaveData.Load();

			if(savedata != null){
				rogue.cur_level = savedata.cur_level;
				rogue.udat = savedata.udat;
				rogue.hp = savedata.hp;
				rogue.hp_max = savedata.hp_max;
				RgObj.id_potions = savedata.id_potions;
				RgObj.id_rings = savedata.id_rings;
				RgObj.id_scrolls = savedata.id_scrolls;
				RgObj.id_wands = savedata.id_wands;

				pack.Initialize();

				if(savedata.pack != null){
					// Each saved item is rebuilt and re-equipped by type: armor is worn, rings are
					// put on and anything else is wielded.
					for(int i = 0; i < savedata.pack.Length; i++){
						RgObj newObj = new RgObj();
						newObj.RestoreObjPack(savedata.pack[i]);

						pack.PutIn(newObj);

						if(newObj.is_used){
							RgObj backup = null;

							if(newObj.what_is == RgObj.T_ARMOR){
								rogue.Wear(newObj, ref backup);
							}else if(newObj.what_is == RgObj.T_RING){
								rogue.PutOnRing(newObj);
							}else{
								rogue.Wield(newObj, ref backup);
							}
						}
					}
				}
				return true;

			}
			
			return false;
		}


		//***************************************************************************************
		//	キャラカスタマイズ

		//データ読み込み
		void loadCustomData()
		{
			// Replaces only the table parts that were saved, leaving the others as they are.
			if (RgCustomizeData.IsSaveData()){
				RgCustomizeData savedata = RgCustomizeData.Load();

				if (savedata != null)
				{
					if (savedata.mon_tab != null)
					{
						RgUnit.mon_tab = savedata.mon_tab;
					}
					if (savedata.obj_tab != null)
					{
						RgObj.obj_tab = savedata.obj_tab;
					}

				}
			}
		}

		//データ保存
		void saveCustomData(){
			// Writes both static tables whole and clears edit, so a later exit without changes
			// does not save again.
			RgCustomizeData savedata = new RgCustomizeData();

			savedata.mon_tab = RgUnit.mon_tab;
			savedata.obj_tab = RgObj.obj_tab;

			RgCustomizeData.Save(savedata);

			edit = false;
		}


		void setupStateCustomMenu(){
			Utils utils = Game1.instance.util;

			// Start moves to the bottom. A new pack exists here only to supply item icons through
			// getTex.
			btnStart.Y = (int)(utils.screenHeightPX - utils.iconPX * 2);

			btnStart.Show();
			btnClose.Show();

			fileMenu = new FileMenu();
			pack = new RgPack();

			edit = false;

			Vector3 pos = new Vector3(0, 0, 40);
			camera.SetPosition(pos, 0f, 0f, 150f);
		}

		void updateStateCustomMenu(float dt){
			Vector2 vec;
			if(Game1.instance.touchStatus.TapStat(out vec)){
				// Close returns to the title; Start begins a game directly with the current
				// tables.
				if(btnClose.Contains(vec)){
					fileMenu = null;
					changeState(GameState.TITLE);
				}
				if(btnStart.Contains(vec)){
					fileMenu = null;
					setupGame();
					changeState(GameState.PLAY);
					return;
				}

				Utils utils = Game1.instance.util;
				Rectangle rc = getCharacterTableRect(4, 7);
				if(rc.Contains(vec)){
					// Cells are one icon plus one margin apart. A tap in the second row, third
					// column gives 1 * 7 + 2 = 9; indexes past the monster count are ignored.
					int y = (int)((vec.Y - rc.Y) / (utils.iconPX + utils.marginPX));
					int x = (int)((vec.X - rc.X) / (utils.iconPX + utils.marginPX));
					int i = y * 7 + x;

					if(i < RgUnit.Monsters){
						customCharNo = i;
						setupStateCustomChar(i);
						changeState(GameState.CUSTOM_CHAR);
					}
				}

				// The item rows sit under the monster grid, two rows high. Indexes 0..10 match the
				// eleven icons drawn by drawStateCustomMenu.
				rc.Y += rc.Height + (int)utils.marginPX;
				rc.Height = (int)(utils.iconPX * 2 + utils.marginPX);
				if(rc.Contains(vec)){
					int y = (int)((vec.Y - rc.Y) / (utils.iconPX + utils.marginPX));
					int x = (int)((vec.X - rc.X) / (utils.iconPX + utils.marginPX));
					int i = y * 7 + x;

					if(i <= 10){
						setupStateCustomObj(i);
						changeState(GameState.CUSTOM_OBJ);
					}
				}

			}

		}

		Rectangle getCharacterTableRect(int rows, int cols){
			Utils utils = Game1.instance.util;
			Rectangle rc;
			// The grid is centered horizontally and starts one icon plus two margins from the top,
			// matching the tap hit tests.
			rc.Width = (int)((utils.iconPX + utils.marginPX) * cols - utils.marginPX);
			rc.Height = (int)((utils.iconPX + utils.marginPX) * rows - utils.marginPX);
			rc.X = (int)(utils.screenWidthPX - rc.Width) / 2;
			rc.Y =  (int)(utils.iconPX + utils.marginPX * 2);
			return rc;
		}

		void drawStateCustomMenu(){
			Utils utils = Game1.instance.util;

			int rows = 4;
			int cols = 7;

			Rectangle rc = getCharacterTableRect(rows, cols);

			SpriteBatch sb = Game1.instance.spriteBatch;
			sb.Begin();

			Rectangle rc2;
			rc2.Width = rc2.Height = (int)utils.iconPX;

			int t = rc2.Width + (int)utils.marginPX;

			//monsters
			for(int r = 0; r < rows; r++){
				rc2.Y = rc.Y + r * t;
				for(int c = 0; c < cols; c++){

					int mno = r * cols + c;

					if(mno < RgUnit.Monsters){

						Mondef md = RgUnit.mon_tab[mno];

						rc2.X = rc.X + c * t;
						sb.Draw(Game1.instance.whiteTex, rc2, Color.White);

						Vector2 vec2;
						vec2.X = rc2.X;
						vec2.Y = rc2.Y;
						Game1.instance.DrawSpriteStringPX(sb, vec2,
						                                            md.ichar.ToString(), rc2.Width, Color.Black, false);

					}
				}
			}

			//items

			int count = 0;
			rc2.X = rc.X;
			rc2.Y = rc.Y + t * rows;


			// Types 0..8, with types 1 and 3 adding a second icon for kind 1, give eleven icons in
			// the order setupStateCustomObj decodes.
			for(int i = 0; i <= 8; i++){
				//Type

				rc2.X = rc.X + count % cols * t;
				rc2.Y = rc.Y + t * rows + count / cols * t;
				sb.Draw(pack.getTex(i, 0), rc2, Color.White);
				count ++;

				if(i == 3 || i == 1){
					rc2.X = rc.X + count % cols * t;
					rc2.Y = rc.Y + t * rows + count / cols * t;
					sb.Draw(pack.getTex(i, 1), rc2, Color.White);
					count ++;
				}
			}

			btnClose.X = (int)(utils.screenWidthPX - utils.iconPX - utils.marginPX);
			btnClose.Y = (int)utils.marginPX;
			btnClose.Draw(sb);

			btnStart.X = (int)(utils.screenWidthPX / 2 - utils.iconPX);
			btnStart.Y = (int)(utils.screenHeightPX - utils.iconPX * 2);
			btnStart.Draw(sb);

			sb.End();
		}

		void setupStateCustomChar(int mno){
			Utils utils = Game1.instance.util;

			setupCustomChar(mno);

			int size = (int)utils.iconPX / 2;
			int size2 = (int)utils.iconPX / 2;

			Rectangle rc;
			rc.Width = (int)(utils.iconPX * 4);
			rc.Height = (int)utils.iconPX;
			rc.X = (int)(utils.iconPX * 3.5f);
			rc.Y = (int)(utils.iconPX * 4 - utils.marginPX * 2);

			// Ten parameters: 0 hit points 1..999; 1 and 2 first and last floor 1..126; 3 to 6 the
			// two damage dice pairs 0..99; 7 experience 0..9999; 8 hit chance and 9 drop percent
			// 0..100.
			slider = Game1.instance.controllerFactory.MSlider(rc, size, true);

				// Positions use half-icon units (dd), and rows are spaced size * 1.25 apart, the
				// same spacing drawStateCustomChar uses for its labels.
				int dd = size / 2;
				int ss = size + size/4;

			rc.Height = size;
			rc.Y = (int)(utils.iconPX + utils.marginPX);
			rc.X = dd * 7 + size2; rc.Width = dd * 3;
			slider.AddParams(rc, 1, 1, 999);

			rc.Y += ss;
			slider.AddParams(rc, 1, 1, 126);

			rc.X = dd * 13 + size2;
			slider.AddParams(rc, 1, 1, 126);

			rc.X = dd * 7 + size2; rc.Y += ss;
			rc.Width = dd * 2;
			slider.AddParams(rc, 0, 0, 99);
			rc.X = dd * 10 + size2;
			slider.AddParams(rc, 0, 0, 99);
			rc.X = dd * 13 + size2;
			slider.AddParams(rc, 0, 0, 99);
			rc.X = dd * 16 + size2;
			slider.AddParams(rc, 0, 0, 99);

			rc.Y += ss; rc.X = dd * 7 + size2; rc.Width = dd * 4;
			slider.AddParams(rc, 0, 0, 9999);
			rc.Y += ss; rc.Width = dd * 3;
			slider.AddParams(rc, 0, 0, 100);
			rc.Y += ss;
			slider.AddParams(rc, 0, 0, 100);

			// Monster 0 shows only its hit-point slider, and its checkboxes are neither tapped nor
			// drawn.
			if(mno == 0)
			{
				slider.SetParamShowHideAll(false);
				slider.SetParamShowHide(0, true);
			}


			// Two columns of nine and eight toggles; the order fixes how setupControllerValues and
			// restoreCustomCharParam map them to flag bits.
			checkbox = new CheckBoxObject[17];


			int ss2 = (int)(utils.iconPX - utils.marginPX);

			Point pos;
			pos.X = (int)utils.marginPX;
			pos.Y = slider.Y + (int)(utils.iconPX + utils.marginPX);
			checkbox[0] = Game1.instance.controllerFactory.CheckBox(pos, "INVISIBLE", true, true);

			pos.Y += ss2;
			checkbox[1] = Game1.instance.controllerFactory.CheckBox(pos, "WAKENS", true, true);

			pos.Y += ss2;
			checkbox[2] = Game1.instance.controllerFactory.CheckBox(pos, "WANDERS", true, true);

			pos.Y += ss2;
			checkbox[3] = Game1.instance.controllerFactory.CheckBox(pos, "FLIES", true, true);

			pos.Y += ss2;
			checkbox[4] = Game1.instance.controllerFactory.CheckBox(pos, "FLITS", true, true);

			pos.Y += ss2;
			checkbox[5] = Game1.instance.controllerFactory.CheckBox(pos, "RUSTS", true, true);

			pos.Y += ss2;
			checkbox[6] = Game1.instance.controllerFactory.CheckBox(pos, "HOLDS", true, true);

			pos.Y += ss2;
			checkbox[7] = Game1.instance.controllerFactory.CheckBox(pos, "FREEZES", true, true);

			pos.Y += ss2;
			checkbox[8] = Game1.instance.controllerFactory.CheckBox(pos, "STEALS GOLD", true, true);

			pos.Y = slider.Y + (int)(utils.iconPX + utils.marginPX);
			pos.X = (int)utils.screenWidthPX / 2;

			checkbox[9] = Game1.instance.controllerFactory.CheckBox(pos, "STEALS ITEM", true, true);
	
			pos.Y += ss2;
			checkbox[10] = Game1.instance.controllerFactory.CheckBox(pos, "STINGS", true, true);

			pos.Y += ss2;
			checkbox[11] = Game1.instance.controllerFactory.CheckBox(pos, "DRAINS LIFE", true, true);

			pos.Y += ss2;
			checkbox[12] = Game1.instance.controllerFactory.CheckBox(pos, "DROPS LEVEL", true, true);

			pos.Y += ss2;
			checkbox[13] = Game1.instance.controllerFactory.CheckBox(pos, "SEEKS GOLD", true, true);

			pos.Y += ss2;
			checkbox[14] = Game1.instance.controllerFactory.CheckBox(pos, "IMITATES", true, true);

			pos.Y += ss2;
			checkbox[15] = Game1.instance.controllerFactory.CheckBox(pos, "FLAMES", true, true);

			pos.Y += ss2;
			checkbox[16] = Game1.instance.controllerFactory.CheckBox(pos, "STATIONARY", true, true);




			setupControllerValues();
			btnClose.Hide();
		}

		void setupCustomChar(int mno, bool modelOnly = false){

			customChar = new RgUnit();
			customChar.Setup(mno);
			customChar.SetDir(7);

			// modelOnly keeps the parsed damage numbers, so reloading a model does not disturb
			// slider values already edited.
			if(!modelOnly){
				customCharDamage = RgUnit.GetDamageParam(RgUnit.mon_tab[mno].damage);
			}
		}

		void setupControllerValues(){
			Mondef md = RgUnit.mon_tab[customCharNo];
			slider.SetValue(0, md.hp_to_kill);
			slider.SetValue(1, md.first_level);
			slider.SetValue(2, md.last_level);
			slider.SetValue(3, customCharDamage[0]);
			slider.SetValue(4, customCharDamage[1]);
			slider.SetValue(5, customCharDamage[2]);
			slider.SetValue(6, customCharDamage[3]);
			slider.SetValue(7, md.kill_exp);
			slider.SetValue(8, md.hit_chance);
			slider.SetValue(9, md.drop_percent);
			slider.Selected = 0;

			checkbox[0].Checked = ((md.flags & RgUnit.INVISIBLE) != 0);
			checkbox[1].Checked = ((md.flags & Rg.WAKENS) != 0);
			checkbox[2].Checked = ((md.flags & Rg.WANDERS) != 0);
			checkbox[3].Checked = ((md.flags & Rg.FLIES) != 0);
			checkbox[4].Checked = ((md.flags & Rg.FLITS) != 0);
			checkbox[5].Checked = ((md.flags & Rg.RUSTS) != 0);
			checkbox[6].Checked = ((md.flags & Rg.HOLDS) != 0);
			checkbox[7].Checked = ((md.flags & Rg.FREEZES) != 0);
			checkbox[8].Checked = ((md.flags & Rg.STEALS_GOLD) != 0);
			checkbox[9].Checked = ((md.flags & Rg.STEALS_ITEM) != 0);
			checkbox[10].Checked = ((md.flags & Rg.STINGS) != 0);
			checkbox[11].Checked = ((md.flags & Rg.DRAINS_LIFE) != 0);
			checkbox[12].Checked = ((md.flags & Rg.DROPS_LEVEL) != 0);
			checkbox[13].Checked = ((md.flags & Rg.SEEKS_GOLD) != 0);
			checkbox[14].Checked = ((md.flags & Rg.IMITATES) != 0);
			checkbox[15].Checked = ((md.flags & Rg.FLAMES) != 0);
			checkbox[16].Checked = ((md.flags & Rg.STATIONARY) != 0);

		}

		//メニュー操作・char編集
		void stateCustomCharMenuSelected(MenuObject menu){
			if(menu.name == "customizeSubMenu"){

				if(menu.selectedItem == MenuObject.EnumMenuItems.ButtonExit){
					endStateCustomChar();

				}
				else if(menu.selectedItem == MenuObject.EnumMenuItems.ButtonRevert){

					// Revert copies the original table entry and clears its model string. Load and
					// network load only open the file menu; the result is handled in
					// updateStateCustomChar.
					RgUnit.mon_tab[customCharNo] = RgUnit.mon_tab_org[customCharNo];
					RgUnit.mon_tab[customCharNo].model = "";
					setupCustomChar(customCharNo);
					setupControllerValues();
					edit = true;

				}else if(menu.selectedItem == MenuObject.EnumMenuItems.ButtonLoad){

					fileMenu.Initialize(FileMenu.MODE.LOAD, 0);

				}
				else if(menu.selectedItem == MenuObject.EnumMenuItems.ButtonLoadNet){
					fileMenu.Initialize(FileMenu.MODE.NET_LOAD, 2);
				}

			}
		}

		void updateStateCustomChar(float dt){


			// While the file menu is open it takes all input and menu updates stop. Loaded bytes
			// become the model only when CheckLoadData accepts them, though edit is set either
			// way.
			if(fileMenu != null){

				fileMenu.Update(dt);

				if(fileMenu.Enabled){
					customizeMenu.stopUpdate = true;
					return;
				}else{
					if(fileMenu.IsSetLoadData()){

						VoxelCharacterData newData;
						if(Utils.CheckLoadData(fileMenu.GetFileDataBytes(), out newData))
						{
							RgUnit.mon_tab[customCharNo].model = fileMenu.GetFileDataBytes();
							setupCustomChar(customCharNo, true);
						}

						edit = true;
					}
					customizeMenu.stopUpdate = false;
				}
			}


			TouchStatus ts = Game1.instance.touchStatus;
			Vector2 vec, vec2, vec3;
			bool isHold;
			int index;

			if(ts.TapStat(out vec)){

				if(slider.CheckTap(vec, 1, out index))
				{
					edit = true;
				}

				if(customCharNo > 0){
					for(int i = 0; i < checkbox.Length; i++){
						if(checkbox[i].Tap(vec)){
							edit = true;
						}
					}
				}

			}else if(ts.DragStat(out vec2, out vec3, out vec, out isHold)){
				if(slider.CheckDrag(vec2, vec3, out index)){
					edit = true;
				}
			}


			if(customChar != null){
				
				// The preview monster is woken after 3 seconds if it starts asleep or imitating,
				// so its model animates.
				if(customChar.IsFlags(Rg.SLEEPS | Rg.IMITATES) && customChar.totalTime >= 3f){
					customChar.WakeUp();
				}

				customChar.Update(dt);
			}

		}

		void endStateCustomChar(){
			// Slider and checkbox values are written back and saved only when something changed.
			if(edit){
				restoreCustomCharParam();
			}

			customChar = null;
			changeState(GameState.CUSTOM_MENU);
		}

		void restoreCustomCharParam(){

			Mondef md = RgUnit.mon_tab[customCharNo];

			RgUnit.mon_tab[customCharNo].hp_to_kill = slider.GetValue(0);
			RgUnit.mon_tab[customCharNo].first_level = slider.GetValue(1);
			RgUnit.mon_tab[customCharNo].last_level = slider.GetValue(2);
			// Rebuilds the damage string: sliders 2, 4, 0, 0 give "2d4", and 1, 3, 2, 5 give
			// "1d3/2d5"; the second pair is added only when its first number is positive.
			RgUnit.mon_tab[customCharNo].damage = string.Format("{0}d{1}", slider.GetValue(3), slider.GetValue(4));
			if(slider.GetValue(5) > 0){
				RgUnit.mon_tab[customCharNo].damage += string.Format("/{0}d{1}", slider.GetValue(5), slider.GetValue(6));
			}
			RgUnit.mon_tab[customCharNo].kill_exp = slider.GetValue(7);
			RgUnit.mon_tab[customCharNo].hit_chance = slider.GetValue(8);
			RgUnit.mon_tab[customCharNo].drop_percent = slider.GetValue(9);
			int[] flags = { RgUnit.INVISIBLE, Rg.WAKENS, Rg.WANDERS, Rg.FLIES, Rg.FLITS, Rg.RUSTS, Rg.HOLDS, Rg.FREEZES, Rg.STEALS_GOLD, Rg.STEALS_ITEM, Rg.STINGS, Rg.DRAINS_LIFE, Rg.DROPS_LEVEL, Rg.SEEKS_GOLD, Rg.IMITATES, Rg.FLAMES, Rg.STATIONARY };
			// Each checkbox sets or clears its bit, leaving bits outside the array untouched.
			for(int i = 0; i < checkbox.Length; i++){
				RgUnit.mon_tab[customCharNo].flags = checkbox[i].Checked ? (RgUnit.mon_tab[customCharNo].flags | flags[i]) : (RgUnit.mon_tab[customCharNo].flags & ~flags[i]);
			}
			saveCustomData();
		}

		void drawStateCustomChar(){

			Utils utils = Game1.instance.util;

			Mondef md = RgUnit.mon_tab[customCharNo];


			if(customChar != null){
				customChar.DrawDirect(Matrix.Identity);
			}

			SpriteBatch sb = Game1.instance.spriteBatch;
			sb.Begin();

			Vector2 vec;
			vec.X = utils.marginPX;
			vec.Y = utils.marginPX;
			Game1.instance.DrawSpriteStringPX(sb, vec,
			                                  md.ichar.ToString(), utils.iconPX, Color.White, false);



			float size = utils.iconPX / 2;
			int size2 = (int)(size + size / 4);


			vec.X = utils.iconPX / 2;
			vec.Y = utils.iconPX + utils.marginPX;
			Game1.instance.DrawSpriteStringPX(sb, vec,
			                                  "HP   :", size, Color.White, true);

			// Label rows line up with slider rows; monster 0 shows only the HP label.
			if(customCharNo > 0){
				vec.Y += size2;
				Game1.instance.DrawSpriteStringPX(sb, vec,
				                                  "FLOOR:     - ", size, Color.White, true);
				vec.Y += size2;
				Game1.instance.DrawSpriteStringPX(sb, vec,
				                                  "ATK  :   d  /  d", size, Color.White, true);
				vec.Y += size2;
				Game1.instance.DrawSpriteStringPX(sb, vec,
				                                  "EXP  :", size, Color.White, true);
				vec.Y += size2;
				Game1.instance.DrawSpriteStringPX(sb, vec,
				                                  "HIT  :", size, Color.White, true);
				vec.Y += size2;
				Game1.instance.DrawSpriteStringPX(sb, vec,
				                                  "DROP :", size, Color.White, true);
			}

			slider.Draw(sb);
			if(customCharNo > 0){
				for(int i = 0; i < checkbox.Length; i++){
					checkbox[i].Draw(sb);
				}
			}

			sb.End();

			if(fileMenu != null && fileMenu.Enabled){
				fileMenu.Draw();
			}

		}

		void setupStateCustomObj(int idx){

			int type = 0;
			int kind = 0;

			// Decodes the grid index into type and kind: 0 to (0,0), 1 to (1,0), 2 to (1,1), 3 to
			// (2,0), 4 to (3,0), 5 to (3,1), 6 to (4,0) and up to 10 to (8,0).
			if(idx <= 1){
				type = idx;
			}else{
				idx = idx - 1;
				if(idx == 1){
					type = idx; kind = 1;
				}else if(idx <= 3){
					type = idx;
				}else{
					idx = idx - 1;
					type = idx; if(idx == 3){kind = 1;}
				}
			}

			customObjType = type;
			customObjKind = kind;

			customObj = new RgObj();
			customObj.SetupModel(type, kind);
		}

		void stateCustomObjMenuSelected(MenuObject menu){
			if(menu.name == "customizeSubMenu"){

				if(menu.selectedItem == MenuObject.EnumMenuItems.ButtonExit){
					endStateCustomObj();

				}
				else if(menu.selectedItem == MenuObject.EnumMenuItems.ButtonRevert){

					// Revert clears only the model slot for the current kind and rebuilds the
					// preview from the table.
					if(customObjKind == 0){
						RgObj.obj_tab[customObjType].model0 = "";
												
					}else{
						RgObj.obj_tab[customObjType].model1 = "";
					}

					customObj = new RgObj();
					customObj.SetupModel(customObjType, customObjKind);
					edit = true;

				}else if(menu.selectedItem == MenuObject.EnumMenuItems.ButtonLoad){

					fileMenu.Initialize(FileMenu.MODE.LOAD, 0);

				}
				else if(menu.selectedItem == MenuObject.EnumMenuItems.ButtonLoadNet){
					fileMenu.Initialize(FileMenu.MODE.NET_LOAD, 2);
				}
			}
		}

		void updateStateCustomObj(float dt){


			if(fileMenu != null){

				fileMenu.Update(dt);

				if(fileMenu.Enabled){
					customizeMenu.stopUpdate = true;
					return;
				}else{
					// A loaded model goes into model0 or model1 by kind after CheckLoadData
					// accepts it; edit is set even when the check fails.
					if(fileMenu.IsSetLoadData()){

						VoxelCharacterData newData;
						if(Utils.CheckLoadData(fileMenu.GetFileDataBytes(), out newData))
						{
							if(customObjKind == 0){
								RgObj.obj_tab[customObjType].model0 = fileMenu.GetFileDataBytes();
							}else{
								RgObj.obj_tab[customObjType].model1 = fileMenu.GetFileDataBytes();
							}

							customObj = new RgObj();
							customObj.SetupModel(customObjType, customObjKind);
						}

						edit = true;
					}
					customizeMenu.stopUpdate = false;
				}
			}

			if(customObj != null){
				customObj.Update(dt);
			}

		}

		void endStateCustomObj(){
			// Saves both tables only when a model was loaded or reverted during this visit.
			if(edit){
				saveCustomData();
			}

			customObj = null;
			changeState(GameState.CUSTOM_MENU);
		}

		void drawStateCustomObj(){

			Utils utils = Game1.instance.util;

			SpriteBatch sb = Game1.instance.spriteBatch;
			sb.Begin();
			sb.End();

			if(fileMenu != null && fileMenu.Enabled){
				fileMenu.Draw();
			}

		}
	}

}
