/*
 * Runs a lane-running minigame stage as a scene state machine. Initialize sets up the fixed
 * five-column floor template, the collision strip and the camera, then enters SELECT_STAGE, where
 * derived classes pick a stage and call NextScene. SELECT shows a file menu, and the loaded data
 * becomes the player RunCreature. START counts down three seconds. GAME then scrolls the world
 * toward the player by the player's speed each frame until the distance reaches zero, the time
 * limit expires or Back is held. OVER shows the result for five seconds before returning to
 * SELECT_STAGE. The forty floor rows, their walls, the two gimmick panels and the twenty point
 * creatures are pooled objects that ForwardFloor scrolls and NewFloor reuses.
 */
using System;

using Android.OS;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using VelroRa.Character;
using VelroRa.Character.Creature;
using VelroRa.Character.Creature.Run;

using System.IO;
using System.IO.Compression;
using Microsoft.Xna.Framework.Input;

namespace VelroRa
{
    abstract class StageRunBase : StageBase
    {
        /// <summary>
        /// Spawn parameters for one unit kind. Index 0 of a stage's units describes the wall
        /// objects, and indices 1 to 4 describe the point creature kinds.
        /// </summary>
        protected class UnitData
        {
            public VoxelId id;
            public int score;
            public float pop;
            public int columns;
            public MoveType move;
            public ShootType shoot;
            public float wait;
            public float speed;
            public string data;
            public UnitData(VoxelId id, int score, float pop, int columns, MoveType move, float speed, ShootType shoot, float wait, string data)
            {
                this.id = id;
                this.score = score;
                this.pop = pop;
                this.columns = columns;
                this.move = move;
                this.speed = speed;
                this.shoot = shoot;
                this.wait = wait;
                this.data = data;
            }

            /// <summary>
            /// Builds a fresh creature from these parameters: a plain PointCreature when shoot is
            /// NEVER, otherwise a Shooter carrying the shoot type and wait. InitializeFloor calls
            /// it five times per kind to fill the pool.
            /// </summary>
            public PointCreature Create() {
                PointCreature creature;
                if (this.shoot == ShootType.NEVER)
                {
                    creature = new PointCreature(id, data, score, move, speed, true);
                }
                else
                {
                    creature = new Shooter(id, data, score, move, speed, shoot, wait, true);
                }
                return creature;
            }
        }

        /// <summary>
        /// Per-stage layout settings. goal is the starting distance counted down in GAME, wallRatio
        /// is the chance of a wall on an eligible row, and wallMargin is how many rows must pass
        /// after a wall or point run before another point run may start.
        /// </summary>
        protected class StageData
        {
            public int no;
            public float goal;
            public StageBase.SURFACE surface;
            public StageBase.SURFACE road;
            public float wallRatio;
            public int wallMargin;
            /// <summary>
            /// Must hold at least five entries, since indices 0 through 4 are read.
            /// </summary>
            public UnitData[] units;

            public StageData(int no, float goal, StageBase.SURFACE surface, StageBase.SURFACE road, float wallRatio, int wallMargin, UnitData[] units)
            {
                this.no = no;
                this.goal = goal;
                this.surface = surface;
                this.road = road;
                this.wallRatio = wallRatio;
                this.wallMargin = wallMargin;
                this.units = units;
            }
        }

        protected enum DataSet {
            Wall,
            Frog,
            Chick,
            Boar,
            Crow,
            NUM
        }

        protected enum SCENE
        {
            INIT,

            SELECT_STAGE,
            SELECT,

            START,
            GAME,

            OVER,

            EXIT
        }

        protected SCENE scene = SCENE.INIT;

        private FileMenu fileMenu;

        private Texture2D texArrowLeft;
        private Texture2D texArrowRight;

        protected StageData stageData;

        /// <summary>
        /// Ring of FLOOR_LOOP rows. frontFloor indexes the row nearest the bottom, and each row's
        /// wall in wallList shares that row's index.
        /// </summary>
        private ObjFloorRun[] floor;
        private MapObjectCreature[] wallList;
        private GimmickPanel[] gimmickList;
        /// <summary>
        /// Pool of CREATURE_MAX instances per point kind, laid out as four consecutive blocks of
        /// five. Kind k (1 to 4) uses slots (k-1)*5 through (k-1)*5+4.
        /// </summary>
        private PointCreature[] pointList;

        /// <summary>
        /// A single row template reused for every NewFloor call; only its surface bytes change from
        /// row to row.
        /// </summary>
        private FloorMapData fmap;
        private const int FLOOR_WIDTH = 5;
        private const int FLOOR_LOOP = 40;
        /// <summary>
        /// Twice this value is the obstacle-free run at the start and the minimum gap between
        /// gimmicks. The value itself is both the number of rows placed behind the origin at start
        /// and the number of rows after a gimmick during which walls avoid its column.
        /// </summary>
        private const int FLOOR_MARGIN = 5;

        private const int GIMMICK_MAX = 2;
        private const int CREATURE_MAX = 5;

        private int frontFloor;

        /// <summary>
        /// roadPosition is the current road column, kept within 1 to 4. roadColumns counts how many
        /// rows the road has run straight, which raises the chance of a turn.
        /// </summary>
        private int roadPosition;
        private int roadColumns;
        private int wallMargin;

        /// <summary>
        /// gimmickType is the gimmick slot to try first, gimmickPosition is the last gimmick's
        /// column, and gimmickColumns is the number of rows since it was placed.
        /// </summary>
        private int gimmickType;
        private int gimmickPosition;
        private int gimmickColumns;

        /// <summary>
        /// While pointType is nonzero, a run of point creatures of that kind is being laid out in
        /// column pointPosition for pointColumns more rows.
        /// </summary>
        private int pointType;
        private int pointPosition;
        private int pointColumns;

        /// <summary>
        /// Seconds allowed in GAME before the run ends as failed.
        /// </summary>
        private const float TIMELIMIT = 60;

        /// <summary>
        /// Highest stage number unlocked so far, read from and saved back to the RunGame high
        /// score.
        /// </summary>
        protected int clearStage;

        private float score;
        /// <summary>
        /// Remaining distance to the goal. In GAME it drops by one tenth of the world units
        /// scrolled.
        /// </summary>
        private float distance;
        private float timer;
        /// <summary>
        /// General countdown in seconds, decremented every Update while no fade runs. START and
        /// OVER use it as their timer.
        /// </summary>
        private float cnt;

        /// <summary>
        /// Scene to enter when a fade started by ChangeScene(next, fade) runs out.
        /// </summary>
        private SCENE nextScene;
        protected float fade;

        private RunCreature pc;

        private bool goal;

        /// <summary>
        /// Back button state from the previous frame, used to detect a fresh press.
        /// </summary>
        private bool backHeld;

        public override void Initialize()
        {
            Game1.instance.util.ReCalcWindowSize();
            Game1.instance.effect.DirectionalLight = new Vector3(0, -0.5f, -1);

            this.texArrowLeft = Utils.ContentLoad<Texture2D>("ui/arrow_left");
            this.texArrowRight = Utils.ContentLoad<Texture2D>("ui/arrow_right");

            this.fmap = new FloorMapData();
            this.fmap.floorWidth = FLOOR_WIDTH;
            this.fmap.floorHeight = 1;
            // An offset of 2 makes column 2 the centre at x 0, matching the (column - 2) *
            // CUBE_UNIT placement used in NewFloor.
            this.fmap.floorOffsetWidth = 2;
            this.fmap.floorOffsetHeight = 0;
            this.fmap.levelData = new sbyte[FLOOR_WIDTH];
            this.fmap.surfaceData = new byte[] {
                (byte)SURFACE.Grass,
                (byte)SURFACE.Grass,
                (byte)SURFACE.Grass,
                (byte)SURFACE.Grass,
                (byte)SURFACE.Grass
            };
            this.fmap.objectData = new byte[FLOOR_WIDTH];
            // With offset 2 and width 5, the range spans -2.5 to +2.5 cube units, the outer edges
            // of columns 0 to 4.
            this.floorRange.X = -this.fmap.floorOffsetWidth * World.CUBE_UNIT - World.CUBE_UNIT / 2;
            this.floorRange.Width = this.fmap.floorWidth * World.CUBE_UNIT;

            // The collision strip is seven columns wide, one column beyond each side of the floor,
            // with only those two outer columns flagged WALL_ON.
            byte[] heightData = new byte[] { 0, 2, 2, 2, 2, 2, 0 };
            sbyte[] wallData = new sbyte[]{
                VelroRa.Character.Object.MapObject.WALL_ON, 0, 0, 0, 0, 0, VelroRa.Character.Object.MapObject.WALL_ON
                };
            Vector3 pos = Vector3.Zero;
            // Starts one column left of the floor's first column, at -3 cube units.
            pos.X = -(this.fmap.floorOffsetWidth + 1) * World.CUBE_UNIT;

            this.SetFloorHitData(heightData, wallData, 7, 1, World.CUBE_UNIT, pos);

            this.ResetCamera();

            this.clearStage = Game1.instance.preference.GetHighScore(Preference.GameName.RunGame);

            // 画面回転への対応
            Game1.instance.Window.ClientSizeChanged += this.OnClientSizeChanged;
            // The handler added here is removed again in Close.
            Game1.instance.UnlockOrientation();

            this.backgroundColor = Color.SkyBlue;

            // Entering SELECT_STAGE runs ResetStage, so the stage starts with no stage data.
            this.ChangeScene(SCENE.SELECT_STAGE);
        }

        public override void Close()
        {
            this.floor = null;
            this.wallList = null;
            this.gimmickList = null;
            this.pointList = null;

            // 画面回転のハンドラ削除
            Game1.instance.Window.ClientSizeChanged -= this.OnClientSizeChanged;

            base.Close();
        }

        public override void MenuSelected(MenuObject menu)
        {
            // メニューを選択
            if (menu.name == "MainMenu")
            {
                // Only the close button of the main menu reacts, and only while that menu is open,
                // by leaving to the title through EXIT.
                if (menu.selectedItem == MenuObject.EnumMenuItems.ButtonClose)
                {
                    if (menu.isOpen())
                    {
                        this.ChangeScene(SCENE.EXIT);
                    }
                }
            }
        }

        /// <summary>
        /// 画面回転に合わせてサイズやカメラ位置を変更する（画面回転に対応する時は、このメソッドをオーバーライドする）
        /// </summary>
        protected virtual void OnClientSizeChanged(object sender, EventArgs e)
        {
            // The file menu is laid out for the old size, so it is dropped here. Update recreates
            // it on the next frame while the scene is SELECT.
            this.fileMenu = null;

            this.ResetCamera();
        }

        /// <summary>
        /// カメラ設定
        /// </summary>
        private void ResetCamera()
        {
            Vector3 pos, target;
            // Landscape screens get a lower camera aimed further ahead at y 200; portrait screens
            // get a higher camera aimed at y 100.
            if (Game1.instance.util.screenWidthPX > Game1.instance.util.screenHeightPX)
            {
                pos = new Vector3(0, -150, 50);
                target = new Vector3(0, 200, 0);
            }
            else
            {
                pos = new Vector3(0, -150, 200);
                target = new Vector3(0, 100, 0);
            }
            Game1.instance.camera.SetCameraPosition(pos, target, Vector3.UnitZ);
        }

        /// <summary>
        /// 画面遷移
        /// </summary>
        protected virtual void ChangeScene(SCENE next)
        {
            // Exit actions for the scene being left run first, then entry actions for the new one.
            // scene is assigned last so the exit switch still sees the old value.
            switch (this.scene)
            {
                case SCENE.SELECT:
                    this.fileMenu = null;
                    GC.Collect();
                    break;

                case SCENE.OVER:
                    // Leaving the result screen resets the voxel object stack before the next
                    // stage is set up.
                    Game1.instance.voxelObjectController.InitObjectStack();
                    break;
            }

            switch (next)
            {
                case SCENE.SELECT_STAGE:
                    this.ResetStage();
                    break;

                case SCENE.SELECT:
                    // SELECT needs stageData from a derived class; without it the game signals a
                    // return to the title instead.
                    if (this.stageData != null)
                    {
                        // The distance counter starts at the stage's goal before the floor is
                        // built, because NewFloor reads it to decide when to lay the goal row.
                        this.distance = this.stageData.goal;
                        this.InitializeFloor();
                    }
                    else
                    {
                        Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToTitle;
                    }
                    break;
                case SCENE.START:
                    this.timer = TIMELIMIT;
                    this.cnt = 3;
                    // pc already exists at this point, since SELECT creates it before NextScene
                    // leads here.
                    this.pc.Initialize();
                    this.score = 0;
                    Game1.instance.SongPlay(Game1.SONGS.PLAYING, true);
                    break;

                case SCENE.GAME:
                    this.pc.Stay = false;
                    this.cnt = TIMELIMIT;
                    break;

                case SCENE.OVER:
                    Game1.instance.SongPlay(Game1.SONGS.CLEAR);
                    // The result screen stays for five seconds before Update returns to
                    // SELECT_STAGE.
                    this.cnt = 5;
                    break;

                case SCENE.EXIT:
                    Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToTitle;
                    break;
            }

            this.scene = next;
        }

        /// <summary>
        /// Advances to the next SCENE value in declaration order, so the enum order defines the
        /// flow. For example, SELECT_STAGE goes to SELECT and GAME goes to OVER.
        /// </summary>
        protected void NextScene() {
            this.ChangeScene(scene + 1);
        }

        /// <summary>
        /// Deferred variant: it only records the target and the fade time. Update counts fade down
        /// and performs the change when it reaches zero.
        /// </summary>
        protected void ChangeScene(SCENE next, float fade) {
            this.nextScene = next;
            this.fade = fade;
        }

        protected void NextScene(float fade)
        {
            this.ChangeScene(scene + 1, fade);
        }

        public override void Update(GameTime gameTime)
        {
            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            TouchStatus touch = Game1.instance.touchStatus;
            GamePadState pad = Game1.instance.padStatus;

            // backPressed is true only on the first frame Back is down, so a press still held from
            // the previous scene does not also trigger the exit in SELECT_STAGE.
            bool backDown = pad.IsConnected && pad.IsButtonDown(Buttons.Back);
            bool backPressed = backDown && !this.backHeld;
            this.backHeld = backDown;

            // While a fade runs, all scene logic and the cnt countdown are suspended; only
            // base.Update still runs.
            if (this.fade > 0)
            {
                this.fade -= deltaTime;
                if (this.fade <= 0)
                {
                    this.ChangeScene(this.nextScene);
                }
            }
            else {
                if (this.cnt > 0)
                {
                    this.cnt -= deltaTime;
                }

                switch (this.scene)
                {
                    case SCENE.SELECT_STAGE:
                        // パッド入力
                        if (backPressed)
                        {
                            this.ChangeScene(SCENE.EXIT);
                        }
                        break;

                    case SCENE.SELECT:
                        // The menu is built lazily on the first frame of SELECT, and again after a
                        // resize drops it, so its updates begin on the following frame.
                        if (this.fileMenu == null)
                        {
                            this.fileMenu = new FileMenu();
                            this.fileMenu.Initialize(FileMenu.MODE.LOAD, 0, false, true, true);
                        }
                        else
                        {
                            this.fileMenu.Update(deltaTime);

                            if (this.fileMenu.IsSetLoadData())
                            {
                                // A loaded file becomes the player creature, held still with Stay
                                // until GAME begins, and the scene advances to START.
                                this.pc = new RunCreature(this.fileMenu.GetFileName(), this.fileMenu.GetFileDataBytes());
                                if (this.pc != null)
                                {
                                    this.pc.Stay = true;
                                    this.AddCreature(this.pc);
                                    this.NextScene();
                                }
                                else
                                {
                                    this.ChangeScene(SCENE.SELECT_STAGE);
                                }
                            }
                            else if (!this.fileMenu.Enabled)
                            {
                                // Closing the file menu without loading returns to stage
                                // selection.
                                this.ChangeScene(SCENE.SELECT_STAGE);
                            }
                        }
                        // パッド入力
                        if (pad.IsConnected && pad.IsButtonDown(Buttons.Back))
                        {
                            this.ChangeScene(SCENE.SELECT_STAGE);
                        }
                        break;

                    // ゲーム本編
                    case SCENE.START:
                    case SCENE.GAME:
                        Vector2 pos;
                        // Steering compares the finger with the player's projected screen
                        // position. A finger more than 10 pixels left or right sends a unit X
                        // direction; inside that band nothing is sent.
                        if (touch.CheckFinger(out pos))
                        {
                            Camera camera = Game1.instance.camera;
                            Vector3 dot = Game1.instance.GraphicsDevice.Viewport.Project(this.pc.GetPosition(), camera.ProjectionMatrix, camera.ViewMatrix, Matrix.Identity);

                            if (pos.X < dot.X - 10)
                            {
                                this.pc.Notify(CreatureBase.SIGNAL.PAD_CONTROL, -Vector3.UnitX);
                            }
                            else if (pos.X > dot.X + 10)
                            {
                                this.pc.Notify(CreatureBase.SIGNAL.PAD_CONTROL, Vector3.UnitX);
                            }
                        }

                        // プレイ画面更新
                        if (this.scene == SCENE.GAME)
                        {
                            // Rows scroll by the player's speed. For example, speed 100 at 0.016 s
                            // per frame moves everything 1.6 units and lowers distance by 0.16.
                            float dy = pc.Speed * deltaTime;
                            this.ForwardFloor(dy);
                            distance -= dy * 0.1f;
                            // ゴール判定
                            if (this.distance <= 0)
                            {
                                this.distance = 0;
                                // Only clearing the highest unlocked stage raises clearStage and
                                // saves it; replaying an earlier stage leaves it unchanged.
                                if (this.stageData.no == this.clearStage)
                                {
                                    this.clearStage++;
                                    Game1.instance.preference.SetHighScore(Preference.GameName.RunGame, clearStage);
                                    Game1.instance.preference.SaveData();
                                }
                                this.NextScene();
                            }
                            else
                            {
                                // 時間制限
                                this.timer -= deltaTime;
                                // The timer only runs while distance is above zero. Reaching zero
                                // also goes to OVER, where the remaining distance makes the result
                                // FAILED.
                                if (this.timer <= 0)
                                {
                                    this.timer = 0;
                                    this.NextScene();
                                }
                            }

                        }
                        // パッド入力
                        if (pad.IsConnected && pad.IsButtonDown(Buttons.Back))
                        {
                            this.ChangeScene(SCENE.OVER);
                        }
                        break;

                    // 結果
                    case SCENE.OVER:
                        {
                            // The world keeps scrolling behind the result text at the player's
                            // speed.
                            float dy = this.pc.Speed * deltaTime;
                            this.ForwardFloor(dy);
                        }
                        if (this.cnt <= 0)
                        {
                            this.ChangeScene(SCENE.SELECT_STAGE);
                        }
                        break;
                }

                // Checked after the switch, so the START countdown decremented above moves to GAME
                // in the same frame it reaches zero.
                if (this.scene == SCENE.START && this.cnt <= 0)
                {
                    this.NextScene();
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(int phase)
        {
            // Phase 0 draws the floor rows in 3D, phase 1 clears to the background colour, and any
            // other phase draws the 2D HUD and menus.
            if (phase == 0)
            {
                Game1.instance.stageLoader.Cancel(0);
                if (this.floor != null)
                {
                    for (int i = 0; i < FLOOR_LOOP; i++) {
                        this.floor[i].Draw();
                    }
                }
            }
            else
                if (phase == 1)
            {
                Game1.instance.GraphicsDevice.Clear(this.backgroundColor);
            }
            else
            {
                Utils util = Game1.instance.util;

                SpriteBatch sb = Game1.instance.spriteBatch;
                sb.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp);

                int wlen = 0;
                Vector2 pos = new Vector2();
                string str;

                Rectangle rect;
                Color col;

                // 残機表示
                if (this.pc != null)
                {
                    // Vertical acceleration gauge on the left: a black bar from one quarter to
                    // three quarters of the screen height, filled from the bottom in proportion to
                    // Accel capped at 1.
                    rect.X = (int)util.marginPX;
                    rect.Y = (int)(util.screenHeightPX / 4);
                    rect.Width = (int)(util.DPtoPix(util.iconDP) / 3);
                    rect.Height = (int)(util.screenHeightPX / 2);
                    sb.Draw(Game1.instance.whiteTex, rect, Color.Black);
                    // The fill top is the bar bottom minus the filled height. With a screen height
                    // of 800 and Accel 0.5, the top is 600 - 200 = 400 and the height is 600 - 400
                    // = 200.
                    rect.Y = (rect.Y + rect.Height) - (int)(util.screenHeightPX / 2 * Math.Min(this.pc.Accel, 1));
                    rect.Height = (int)(util.screenHeightPX * 3 / 4) - rect.Y;
                    col = Color.Red;
                    // While Dash is positive, the fill alternates red and orange each time Dash
                    // crosses a multiple of 0.1.
                    if (this.pc.Dash > 0 && (int)(this.pc.Dash*10) % 2 == 0)
                    {
                        col = Color.Orange;
                    }
                    sb.Draw(Game1.instance.whiteTex, rect, col);

                    str = Game.Activity.GetString(Resource.String.RUN_GAME_HP);
                    wlen = Utils.CountDrawLength(str);
                    float sz = util.DPtoPix(util.iconDP) / 3;
                    pos.X = util.marginPX * 2;
                    pos.Y = util.marginPX * 2;
                    Game1.instance.DrawSpriteStringPXWithShadow(sb, pos, str, sz, Color.White, Color.Black, 2);
                    rect.X = (int)(pos.X + wlen * sz + util.marginPX);
                    rect.Y = (int)pos.Y;
                    rect.Width = (int)(util.screenWidthPX / 2);
                    rect.Height = (int)(util.DPtoPix(util.iconDP) / 3);
                    sb.Draw(Game1.instance.whiteTex, rect, Color.Black);
                    // The aqua HP bar covers the fraction Hp / Maxhp of a half-screen-wide black
                    // bar drawn beside the HP label.
                    rect.Width = (int)((util.screenWidthPX / 2) * this.pc.Hp / this.pc.Maxhp);
                    sb.Draw(Game1.instance.whiteTex, rect, Color.Aqua);

                }

                // シーン別表示処理
                switch (this.scene) {
                    case SCENE.START:
                        // 開始カウンタ
                        int ct = (int)(this.cnt+1);
                        // Adding 1 before truncating shows 3 while cnt is above 2, then 2 and 1,
                        // instead of 2, 1, 0.
                        str = ct.ToString();
                        float size = Game1.instance.util.DPtoPix(Game1.instance.util.iconDP);
                        pos.X = (Game1.instance.util.screenWidthPX - size) / 2;
                        pos.Y = (Game1.instance.util.screenHeightPX - size) / 2;
                        Game1.instance.DrawSpriteStringPXWithShadow(sb, pos, str, size, Color.White, Color.Black, 2);
                        size = Game1.instance.util.DPtoPix(Game1.instance.util.iconDP) * 2;
                        Rectangle arr = new Rectangle(0, 0, (int)size, (int)size);
                        ct = (int)(size);
                        arr.Height = ct;
                        arr.Width = ct;
                        // The two arrows, each twice the icon size, sit at three quarters of the
                        // screen height, one icon width left and right of the centre.
                        arr.X = (int)(Game1.instance.util.screenWidthPX/2 - Game1.instance.util.DPtoPix(Game1.instance.util.iconDP)) - arr.Width;
                        arr.Y = (int)(Game1.instance.util.screenHeightPX*3/4) - arr.Height/2;
                        sb.Draw(this.texArrowLeft, arr, Color.White);
                        arr.X = (int)(Game1.instance.util.screenWidthPX / 2 + Game1.instance.util.DPtoPix(Game1.instance.util.iconDP));
                        sb.Draw(this.texArrowRight, arr, Color.White);

                        break;

                    case SCENE.OVER:
                       // 結果表示
                        str = distance<=0?"CLEAR":"FAILED";
                        // CLEAR appears only when distance was clamped to 0 at the goal. A
                        // time-out, Back or GAME_END leaves distance positive and shows FAILED.
                        size = Game1.instance.util.DPtoPix(Game1.instance.util.iconDP);
                        // The title is centred by its character count times the glyph size. The
                        // score line below it is centred by its drawn length at half size.
                        pos.X = (Game1.instance.util.screenWidthPX - size * str.Length) / 2;
                        pos.Y = (Game1.instance.util.screenHeightPX - size) / 2;
                        Game1.instance.DrawSpriteStringPXWithShadow(sb, pos, str, size, Color.White, Color.Black, 2);
                        str = Game.Activity.GetString(Resource.String.RUN_GAME_SCORE)+":"+(int)this.score;
                        wlen = Utils.CountDrawLength(str);
                        pos.Y += size + util.marginPX +2;
                        size = Game1.instance.util.DPtoPix(Game1.instance.util.iconDP)/2;
                        pos.X = (Game1.instance.util.screenWidthPX - size * wlen) / 2;
                        Game1.instance.DrawSpriteStringPXWithShadow(sb, pos, str, size, Color.White, Color.Black, 2);
                        break;
                }

                // Score, remaining distance and time are shown from START onward, below the HP
                // label.
                if (this.scene >= SCENE.START)
                {
                    str = Game.Activity.GetString(Resource.String.RUN_GAME_SCORE) + ":" + (int)this.score;
                    wlen = Utils.CountDrawLength(str);
                    float sz = util.DPtoPix(util.iconDP) / 3;
                    pos.X = util.marginPX * 2;
                    pos.Y = util.marginPX * 3 + sz;
                    Game1.instance.DrawSpriteStringPXWithShadow(sb, pos, str, sz, Color.White, Color.Black, 2);

                    // 残り表示
                    str = Game.Activity.GetString(Resource.String.RUN_GAME_DISTANCE) + ":" + (int)(this.distance);
                    wlen = Utils.CountDrawLength(str);
                    pos.Y += sz+util.marginPX;
                    Game1.instance.DrawSpriteStringPXWithShadow(sb, pos, str, sz, Color.White, Color.Black, 2);

                    // 制限時間表示
                    pos.X += wlen * sz + util.marginPX*2;
                    // The timer sits to the right of the distance text, offset by that text's
                    // drawn length plus two margins.
                    str = Game.Activity.GetString(Resource.String.RUN_GAME_TIMER) + ":" + (int)(this.timer);
                    wlen = Utils.CountDrawLength(str);
                    Game1.instance.DrawSpriteStringPXWithShadow(sb, pos, str, sz, Color.White, Color.Black, 2);
                }

                sb.End();

                this.DrawMenu();
            }

            base.Draw(phase);
        }

        /// <summary>
        /// メニュー描写（派生クラスでメニュー描写時にオーバーライドする）
        /// </summary>
        protected virtual void DrawMenu()
        {
            if (this.fileMenu != null)
            {
                this.fileMenu.Draw();
            }

        }

        /// <summary>
        /// シグナル受信
        /// </summary>
        public override void Notify(SIGNAL signal)
        {
            // GAME_END saves preferences and shows the result unless OVER is already active, so
            // repeated signals don't restart its five-second count.
            if (signal == SIGNAL.GAME_END)
            {
                if (this.scene != SCENE.OVER)
                {
                    Game1.instance.preference.SaveData();
                    this.ChangeScene(SCENE.OVER);
                }
            }
        }
        public override void Notify(SIGNAL signal, int value)
        {
            if (signal == SIGNAL.ADD_SCORE)
            {
                // Score accumulates as a float and is displayed truncated to an integer.
                score += value;
            }
        }
        /// <summary>
        /// Builds the pools for a new stage: forty floor rows, one wall per row from units[0], the
        /// two gimmick panels, and five creatures for each of units[1] to units[4].
        /// </summary>
        private void InitializeFloor()
        {
            this.floor = new ObjFloorRun[FLOOR_LOOP];
            this.wallList = new MapObjectCreature[FLOOR_LOOP];
            this.gimmickList = new GimmickPanel[GIMMICK_MAX];
            this.pointList = new PointCreature[CREATURE_MAX * 4];

            // ギミック初期登録
            this.gimmickList[0] = new JumpPanel();
            // Slot 0 holds the jump panel; NewFloor lets FLOAT creatures follow only a gimmick
            // from slot 0.
            this.gimmickList[1] = new AccelPanel();
            this.frontFloor = 0;
            this.roadPosition = 2;
            this.roadColumns = 0;
            this.gimmickType = 0;
            this.pointType = 0;
            this.pointColumns = 0;
            this.goal = false;

            // クリーチャ初期登録
            int dataid;
            UnitData data;
            PointCreature creature;

            // Pool slot i * CREATURE_MAX + j holds the j-th creature of kind i + 1.
            for (int i = 0; i < 4; i++)
            {
                dataid = i + 1;
                data = this.stageData.units[dataid];
                for (int j = 0; j < CREATURE_MAX; j++)
                {
                    creature = data.Create();
                    this.pointList[i * CREATURE_MAX + j] = creature;
                }
            }

            VoxelId id;
            MapObjectCreature wall;

            // 壁、足場初期状態
            dataid = 0;
            data = this.stageData.units[dataid];
            for (int i = 0; i < FLOOR_LOOP; i++)
            {
                id = data.id;
                wall = new MapObjectCreature(id, data.data, true);

                this.wallList[i] = wall;

                this.floor[i] = new ObjFloorRun();
                // Rows start five cube units behind the origin, so rows 0 to 4 already lie below
                // the player.
                float z = (i - FLOOR_MARGIN) * World.CUBE_UNIT;
                // Initial rows never start point runs, and walls or gimmicks appear only from row
                // 10 on, leaving a clear start area.
                this.NewFloor(i, z, false, i >= FLOOR_MARGIN * 2);
            }
        }

        /// <summary>
        /// Moves every active gimmick, point creature and wall down by dy and deactivates any that
        /// fall below y -100. It then recycles floor rows that passed that line to the far end of
        /// the ring.
        /// </summary>
        private void ForwardFloor(float dy)
        {
            // 設定位置下にスクロールしたギミックとクリーチャを消去
            Vector3 pos;
            int i;

            GimmickPanel gimmick;
            for (i = 0; i < GIMMICK_MAX; i++)
            {
                gimmick = this.gimmickList[i];
                if (gimmick.Active)
                {
                    pos = gimmick.GetPosition();

                    pos.Y -= dy;
                    gimmick.SetPosition(pos);
                    if (pos.Y < -100)
                    {
                        gimmick.Deactivate();
                    }
                }
            }

            PointCreature point;
            for (i = 0; i < CREATURE_MAX * 4; i++)
            {
                point = this.pointList[i];
                if (point.Active)
                {
                    pos = point.GetPosition();

                    pos.Y -= dy;
                    point.SetPosition(pos);
                    if (pos.Y < -100)
                    {
                        point.Deactivate();
                    }
                }
            }

            // Walks the ring starting at the front row, wrapping at FLOOR_LOOP.
            int n = this.frontFloor;
            MapObjectCreature wall;
            for (int j = 0;j < FLOOR_LOOP; j++)
            {
                if (n >= FLOOR_LOOP)
                {
                    n = 0;
                }

                wall = this.wallList[n];

                pos = wall.GetPosition();
                pos.Y -= dy;
                wall.SetPosition(pos);
                if (pos.Y < -100)
                {
                    wall.Deactivate();
                }

                // 消去範囲を越えた足場を最後尾を設置
                pos = this.floor[n].position;
                
                pos.Y -= dy;
                if (pos.Y < -100)
                {
                    // The recycled row keeps its overshoot below -100 and lands exactly FLOOR_LOOP
                    // rows further ahead, so row spacing stays even. For example, y -103 becomes
                    // -103 + 40 * CUBE_UNIT.
                    this.NewFloor(n, pos.Y + FLOOR_LOOP * World.CUBE_UNIT, true, true);

                    // The next row in the ring becomes the front one.
                    this.frontFloor++;
                    if (this.frontFloor >= FLOOR_LOOP)
                    {
                        this.frontFloor = 0;
                    }
                }
                else {
                    floor[n].position = pos;
                }

                n++;
            }
        }

        /// <summary>
        /// Lays out row n at height y by painting the surface and road, possibly as the goal row,
        /// then placing at most one gimmick, wall or point creature. pointPop false forbids
        /// starting new point runs, and objectPop false forbids gimmicks and walls.
        /// </summary>
        private void NewFloor(int n, float y, bool pointPop = true, bool objectPop = true)
        {
            Vector3 pos;
            int i;
            for (i = 0; i < FLOOR_WIDTH; i++)
            {
                this.fmap.surfaceData[i] = (byte)this.stageData.surface;
            }

            int prevRoad = this.roadPosition;
            // A turn becomes more likely the longer the road has run straight. With roadColumns 0
            // it never turns, with 3 the chance is 3 in 5, and from 5 on it always turns.
            if (Game1.instance.rnd.Next(FLOOR_WIDTH) < this.roadColumns)
            {
                this.roadPosition += Game1.instance.rnd.NextDouble() < 0.5 ? -1 : 1;

                // Clamping keeps the road within columns 1 to 4, so column 0 never carries it. A
                // clamped turn counts as no turn.
                if (this.roadPosition < 1)
                {
                    this.roadPosition = 1;
                }
                else
                if (this.roadPosition > 4)
                {
                    this.roadPosition = 4;
                }
            }
            if (this.roadPosition == prevRoad)
            {
                this.roadColumns++;
            }
            else
            {
                this.roadColumns = 0;
                // On a turn, both the old and new columns are painted as road so the path stays
                // connected across the row.
                this.fmap.surfaceData[prevRoad] = (byte)stageData.road;
            }

            this.fmap.surfaceData[this.roadPosition] = (byte)stageData.road;

            // The first row built once fewer than 70 distance units remain becomes the goal row,
            // painted entirely with the GOAL surface.
            if (!this.goal && this.distance < 70)
            {
                for (i=0;i<FLOOR_WIDTH;i++) {
                    this.fmap.surfaceData[i] = (byte)StageBase.SURFACE.GOAL;
                }
                this.goal = true;
            }

            this.floor[n].Initialize(this.fmap, World.CUBE_UNIT);

            pos = this.floor[n].position;
            pos.Y = y;
            this.floor[n].position = pos;

            // ゴール前に出現する分岐はギミック以外無効
            if (this.goal)
            {
                // Once the goal row exists, no row spawns further gimmicks, walls or points.
                return;
            }

            // Both counters grow by one per row. wallMargin resets when a wall or point is placed,
            // and gimmickColumns resets when a gimmick is placed.
            this.wallMargin++;
            this.gimmickColumns++;

            // ポイントを出現させてない時の処理
            if (pointType == 0) {
                if (objectPop) {
                    int p;
                    // ギミック出現処理
                    if(this.gimmickColumns > FLOOR_MARGIN*2 - 1 && Game1.instance.rnd.NextDouble() < 0.2)
                    {
                        // A gimmick needs at least ten rows since the previous one and then
                        // appears with a 20 percent chance, on the road column, using the first
                        // inactive slot found from gimmickType onward. If both slots are active, a
                        // wall is tried instead.
                        GimmickPanel gimmick = null;
                        for (i=0;i< GIMMICK_MAX;i++) {
                            if (!this.gimmickList[gimmickType].Active) {
                                gimmick = this.gimmickList[gimmickType];
                                break;
                            }
                            gimmickType++;
                            if(gimmickType >= GIMMICK_MAX)
                            {
                                gimmickType = 0;
                            }
                        }
                        // 新規ギミックパネル生成
                        if (gimmick != null)
                        {
                            gimmickPosition = this.roadPosition;
                            gimmickColumns = 0;
                            pos.X = (gimmickPosition - 2) * World.CUBE_UNIT;
                            gimmick.SetPosition(pos);
                            gimmick.Activate();
                            this.AddCreature(gimmick);
                            // A gimmick row gets nothing else.
                            return;
                        }
                    }
                    // A wall goes in a random column other than the current and previous road
                    // columns, and not in the gimmick's column during the four rows after it. It
                    // then appears with probability wallRatio.
                    p = Game1.instance.rnd.Next(0, FLOOR_WIDTH);
                    // 壁出現可能か
                    if ((this.gimmickColumns > FLOOR_MARGIN - 1 ||
                        p != this.gimmickPosition) &&
                        p != this.roadPosition && 
                        p != prevRoad && 
                        Game1.instance.rnd.NextDouble() < this.stageData.wallRatio
                        )
                    {
                        // 新規壁生成
                        MapObjectCreature wall = this.wallList[n];

                        // Wall slot n belongs to this row, so the same wall object is reused each
                        // time the row is recycled.
                        pos.X = (p - 2) * World.CUBE_UNIT;
                        wall.SetPosition(pos);
                        wall.Activate();
                        this.AddCreature(wall);
                        // Resetting wallMargin delays the next point run until more than
                        // stageData.wallMargin rows have passed.
                        this.wallMargin = 0;
                        return;
                    }
                }
                // ポイント出現処理
                if (pointPop && this.wallMargin > this.stageData.wallMargin)
                {

                    // Kinds 1 to 4 are tried in order, each with its own pop chance, and the first
                    // success starts a run, so lower-numbered kinds are tried first.
                    UnitData data;
                    for (i = 1;i<=4;i++)
                    {
                        data = this.stageData.units[i];
                        if (Game1.instance.rnd.NextDouble() < data.pop)
                        {
                            if (data.move == MoveType.FLOAT)
                            {
                                // FLOAT kinds may start only on the row right after a slot-0
                                // gimmick was placed, and they then follow its column.
                                if (this.gimmickType != 0 || this.gimmickColumns != 1)
                                {
                                    continue;
                                }
                                this.pointPosition = this.gimmickPosition;
                            }
                            else
                            {
                                this.pointPosition = Game1.instance.rnd.Next(0, FLOOR_WIDTH);
                            }

                            // ポイント配置開始
                            this.pointColumns = data.columns;
                            this.pointType = i;
                            break;
                        }
                    }
                }
            }

            // ポイント配置処理
            if (this.pointType > 0) {
                // A run places one creature per row from its kind's pool block. If all five are
                // active, the row gets none but still counts toward the run.
                PointCreature point = null;
                int p = (pointType-1) * CREATURE_MAX;
                for (i = 0; i < CREATURE_MAX; i++)
                {
                    if (!this.pointList[p].Active)
                    {
                        point = this.pointList[p];
                        break;
                    }
                    p++;
                }

                if(point != null)
                {
                    float h = 0;
                    switch (stageData.units[pointType].move) {
                        case MoveType.FLOAT:
                            // FLOAT heights trace an arc over the rows after the gimmick:
                            // gimmickColumns 1 to 5 give heights 10, 25, 30, 25 and 10.
                            h = (this.gimmickColumns-3);
                            h = 30 - (h * h * 5);
                            break;

                        case MoveType.FLYING:
                            // FLYING kinds sit at a fixed height of 20; other kinds stay at 0.
                            h = 20;
                            break;
                        
                    }
                    pos.X = (this.pointPosition - 2) * World.CUBE_UNIT;
                    pos.Z = h;
                    point.SetPosition(pos);
                    point.Activate();
                    this.AddCreature(point);
                }

                // Counting restarts, so the next run waits for wallMargin rows after this one
                // ends.
                this.wallMargin = 0;

                // ポイント配置終了処理
                this.pointColumns--;
                // After data.columns rows the run ends, and walls, gimmicks and new runs become
                // possible again.
                if (this.pointColumns <= 0)
                {
                    this.pointType = 0;
                }
            }
        }

        /// <summary>
        /// Returns to an empty state for SELECT_STAGE: all creatures are removed, the pools and
        /// stageData are dropped, and the creature factory cache is cleared.
        /// </summary>
        private void ResetStage()
        {
            this.RemoveAllCreatures();
            this.floor = null;
            this.wallList = null;
            this.gimmickList = null;
            this.pointList = null;
            this.stageData = null;
            CreatureFactory.ClearCache();

        }
    }
}
