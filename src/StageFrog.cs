/*
 * Runs the frog stage as a fixed scene sequence. SELECT shows a load menu until a creature file is
 * chosen, START counts down three seconds, GAME lasts sixty seconds, OVER shows the score for five
 * seconds, and EXIT signals a return to the title. Initialize builds the floor from a JSON map,
 * places fifty frogs (one gold) inside an inset range and four tanks at fixed points, then enters
 * SELECT. Update advances scenes from the timer, the menu state, touch and the Back button. Draw
 * paints either the menu or the HUD over the base stage, and the Notify overloads receive score
 * and game-end signals.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using MonoGame.Framework.Utilities;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

using System;

using VelroRa.Character.Creature.Frog;

namespace VelroRa
{
    //=================================================================================================
    public class StageFrog : StageBase
    {
        /// <summary>
        /// Declaration order matters because NextScene steps to the next value, giving START, GAME,
        /// OVER, EXIT in sequence.
        /// </summary>
        private enum SCENE { INIT, SELECT, START, GAME, OVER, EXIT }
        private SCENE scene = SCENE.INIT;

        BehindCamera camera = new BehindCamera();

        FileMenu fileMenu;

        /// <summary>
        /// frog[0] is the gold frog worth GOLDFROG_SCORE, and the other 49 are worth FROG_SCORE
        /// each.
        /// </summary>
        const int FROGS = 50;
        const int FROG_SCORE = 100;
        const int GOLDFROG_SCORE = 500;
        /// <summary>
        /// Seconds of GAME play; the START countdown (3) and the OVER display time (5) are set
        /// directly in ChangeScene.
        /// </summary>
        const float TIMELIMIT = 60f;
        const int TANKS = 4;

        Frog[] frog = new Frog[FROGS];
        Tank[] tank = new Tank[TANKS];
        int score;
        int highscore;
        /// <summary>
        /// Counts down in Update whenever it is positive; each timed scene sets it in ChangeScene
        /// and moves on once it reaches zero or below.
        /// </summary>
        float timer;

        /// <summary>
        /// Null until a file is loaded in SELECT; ChangeScene(GAME) and the touch handling in START
        /// and GAME dereference it, so those scenes follow a load.
        /// </summary>
        CreatureBase pc;

        Texture2D texArrowLeft;
        Texture2D texArrowRight;

        /// <summary>
        /// One fixed spawn point per tank; the array length must equal TANKS.
        /// </summary>
        static readonly Vector3[] tankPos = new Vector3[TANKS]{
            new Vector3(-300, -70, 0),
            new Vector3(40, -300, 0),
            new Vector3(200, 60, 0),
            new Vector3(-60, 300, 0)
        };

        //---------------------------------------------------------------------------------------------
        public StageFrog()
        {
        }

        //---------------------------------------------------------------------------------------------
        public override void Initialize()
        {
            Game1.instance.util.ReCalcWindowSize();

            texArrowLeft = Utils.ContentLoad<Texture2D>("ui/arrow_left");
            texArrowRight = Utils.ContentLoad<Texture2D>("ui/arrow_right");

            // The asset text is re-encoded as UTF-16 bytes before being handed to
            // JsonClass.FromJson.
            string data_string = Utils.GetContentFromAsset("map/frog.txt");
            FloorMapData data = JsonClass.FromJson<FloorMapData>(System.Text.Encoding.Unicode.GetBytes(data_string));
            this.InitFloorData(data, Game1.FLOOR_ZOOM);

            Game1.instance.effect.DirectionalLight = new Vector3(0.2f, 0.2f, -1);

            // The frog range is the floor rectangle inset by 20 on every side; for example, a
            // floor at (0,0) sized 800x600 gives (20,20) sized 760x560.
            Rectangle range = new Rectangle();
            range.X = (int)floorRange.X + 20;
            range.Y = (int)floorRange.Y + 20;
            range.Width = (int)floorRange.Width - 40;
            range.Height = (int)floorRange.Height - 40;

            this.frog[0] = new FrogGold(range, GOLDFROG_SCORE);
            this.AddCreature(this.frog[0]);
            for (int i = 1; i < FROGS; i++)
            {
                this.frog[i] = new Frog(range, FROG_SCORE);
                this.AddCreature(this.frog[i]);
            }

            for (int i = 0; i < TANKS; i++)
            {
                this.tank[i] = new Tank();
                this.tank[i].SetPosition(StageFrog.tankPos[i]);
                // Random heading in [0, 2π) radians; tanks keep Stay set until ChangeScene(GAME)
                // releases them.
                float angle = (float)(Game1.instance.rnd.NextDouble() * Math.PI * 2);
                this.tank[i].SetAngle(angle);
                this.tank[i].UpdateTranslation();
                this.tank[i].Stay = true;

                this.AddCreature(tank[i]);
            }

            this.score = 0;
            this.highscore = Game1.instance.preference.GetHighScore(Preference.GameName.FrogGame);


            // Removed again in Close; otherwise the game window's event would keep referencing
            // this stage after it closes.
            Game1.instance.Window.ClientSizeChanged += OnClientSizeChanged;
            Game1.instance.UnlockOrientation();

            this.backgroundColor = Color.SkyBlue;

            this.ChangeScene(SCENE.SELECT);
        }

        //---------------------------------------------------------------------------------------------
        public override void Close()
        {
            Game1.instance.Window.ClientSizeChanged -= OnClientSizeChanged;

            base.Close();
        }

        //---------------------------------------------------------------------------------------------
        private void OnClientSizeChanged(object sender, EventArgs e)
        {
            // While in SELECT, Update builds a fresh menu on the next frame after this reset.
            fileMenu = null;
        }

        //---------------------------------------------------------------------------------------------
        private void ChangeScene(SCENE next)
        {
            SCENE current = this.scene;

            // Forces a collection on leaving SELECT, once the menu is dropped and the creature is
            // loaded, before timed play begins.
            if (current == SCENE.SELECT)
            {
                GC.Collect();
            }

            switch (next)
            {
                // Three-second countdown with the score zeroed and the playing music looped.
                case SCENE.START:
                    this.timer = 3f;
                    this.score = 0;
                    Game1.instance.SongPlay(Game1.SONGS.PLAYING, true);
                    break;
                // The player creature and the tanks stop staying in place only here.
                case SCENE.GAME:
                    pc.Stay = false;
                    for (int i = 0; i < TANKS; i++)
                    {
                        this.tank[i].Stay = false;
                    }
                    this.timer = StageFrog.TIMELIMIT;
                    break;
                // Freezes the player creature, plays the clear music once and shows the result for
                // five seconds.
                case SCENE.OVER:
                    pc.Stay = true;
                    Game1.instance.SongPlay(Game1.SONGS.CLEAR, false);
                    this.timer = 5;
                    break;
                case SCENE.EXIT:
                    Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToTitle;
                    break;
                case SCENE.SELECT:
                    break;
            }
            this.scene = next;
        }

        //---------------------------------------------------------------------------------------------
        private void NextScene()
        {
            // Moves to the following SCENE value, for example START (2) to GAME (3).
            this.ChangeScene((SCENE)((int)this.scene + 1));
        }

        //---------------------------------------------------------------------------------------------
        public override void Update(GameTime gameTime)
        {
            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // The timer can end slightly below zero, by at most one frame's delta, so scenes test
            // for <= 0.
            if (this.timer > 0)
            {
                this.timer -= deltaTime;
            }

            GamePadState gamePadStat = Game1.instance.padStatus;

            switch (this.scene)
            {
                case SCENE.SELECT:
                    // The first SELECT frame only creates the menu; updating it starts on the next
                    // frame.
                    if (fileMenu == null)
                    {
                        fileMenu = new FileMenu();
                        fileMenu.Initialize(FileMenu.MODE.LOAD);
                    }
                    else
                    {
                        fileMenu.Update(deltaTime);
                        if (fileMenu.IsSetLoadData())
                        {
                            // The loaded file name and bytes build the player creature; it keeps
                            // Stay set through START, and the camera follows it.
                            pc = new Character.Creature.Frog.ControlCreature(fileMenu.GetFileName(), fileMenu.GetFileDataBytes());
                            if (pc != null)
                            {
                                pc.Stay = true;
                                camera.Target = pc;
                                this.AddCreature(pc);
                                fileMenu = null;
                                NextScene();
                            }
                            else
                            {
                                this.ChangeScene(SCENE.EXIT);
                            }
                        }
                        else if (!fileMenu.Enabled)
                        {
                            this.ChangeScene(SCENE.EXIT);
                        }
                    }
                    if ((gamePadStat.IsConnected) && (gamePadStat.IsButtonDown(Buttons.Back)))
                    {
                        this.ChangeScene(SCENE.EXIT);
                    }
                    break;
                case SCENE.START:
                case SCENE.GAME:

                    Vector2 fingerPos;
                    if (Game1.instance.touchStatus.CheckFinger(out fingerPos))
                    {
                        // Touch steering: a finger on the left half of the screen sends -X and the
                        // right half sends +X, so x = 300 on a 1080-px-wide screen gives -1. This
                        // also runs in START, while Stay is still set.
                        pc.Notify(CreatureBase.SIGNAL.PAD_CONTROL, Vector3.UnitX * (fingerPos.X < Game1.instance.util.screenWidthPX / 2 ? -1 : 1));
                    }

                    // Re-adds any frog whose CreatureControllerUID is 0, calling Activate first,
                    // so all 50 keep returning to play during START and GAME.
                    for (int i = 0; i < FROGS; i++)
                    {
                        if (this.frog[i].CreatureControllerUID == 0)
                        {
                            this.frog[i].Activate();
                            this.AddCreature(this.frog[i]);
                        }
                    }

                    // Back ends the round early; OVER resets the timer to 5, so the timer check
                    // below cannot also fire in this frame.
                    if ((gamePadStat.IsConnected) && (gamePadStat.IsButtonDown(Buttons.Back)))
                    {
                        this.ChangeScene(SCENE.OVER);
                    }

                    // START ends after 3 s and GAME after 60 s, and preferences are saved on each
                    // of these transitions.
                    if (this.timer <= 0)
                    {
                        Game1.instance.preference.SaveData();
                        NextScene();
                    }
                    break;
                case SCENE.OVER:
                    // After five seconds OVER steps to EXIT, which signals the return to the
                    // title.
                    if (this.timer <= 0)
                    {
                        NextScene();
                    }
                    break;
            }

            // The base stage and the camera update every frame in every scene, after the scene
            // logic.
            base.Update(gameTime);
            camera.Update(gameTime);
        }

        //---------------------------------------------------------------------------------------------
        public override void Draw(int phase)
        {
            // Phase 0 cancels the stage loader and phase 1 clears to the background colour; later
            // phases draw the menu or the HUD.
            if (phase == 0)
            {
                Game1.instance.stageLoader.Cancel(0);
            }
            else if (phase == 1)
            {
                Game1.instance.GraphicsDevice.Clear(this.backgroundColor);
            }
            else if (fileMenu != null)
            {
                // While the menu exists it is the only thing drawn in later phases.
                fileMenu.Draw();
            }
            else
            {
                Utils util = Game1.instance.util;

                SpriteBatch sb = Game1.instance.spriteBatch;
                // PointClamp samples the nearest texel, so scaled sprite text is not blended.
                sb.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null);

                string text = Game.Activity.GetString(Resource.String.record) + ":" + highscore;
                int n = Utils.CountDrawLength(text);
                // HUD lines use a third of the icon size, and each line starts at half the screen
                // width minus n*size, where n comes from Utils.CountDrawLength.
                float size = util.DPtoPix(util.iconDP) / 3;
                Vector2 pos;
                pos.X = util.screenWidthPX / 2 - (n) * size;
                pos.Y = util.marginPX;
                Game1.instance.DrawSpriteStringPXWithShadow(sb, pos, text, size, Color.White, Color.Black);

                if (this.scene == SCENE.GAME)
                {
                    text = Game.Activity.GetString(Resource.String.score) + ":" + score;
                    n = Utils.CountDrawLength(text);
                    pos.X = util.screenWidthPX / 2 - (n) * size;
                    // Each following line drops by its own height plus the margin plus 2 px.
                    pos.Y += size + util.marginPX + 2;
                    Game1.instance.DrawSpriteStringPXWithShadow(sb, pos, text, size, Color.White, Color.Black);

                    text = Game.Activity.GetString(Resource.String.time) + ":" + (int)timer;
                    n = Utils.CountDrawLength(text);
                    pos.X = util.screenWidthPX / 2 - (n) * size;
                    pos.Y += size + util.marginPX + 2;
                    Game1.instance.DrawSpriteStringPXWithShadow(sb, pos, text, size, Color.White, Color.Black);
                }
                else if (this.scene == SCENE.START)
                {
                    // Rounds the remaining time up, so 2.4 s shows 3 and 0.3 s shows 1, and the
                    // countdown reads 3, 2, 1.
                    int n2 = (int)(this.timer + 1);
                    text = n2.ToString();
                    size = util.DPtoPix(util.iconDP);
                    pos.X = util.screenWidthPX / 2 - size / 2;
                    pos.Y = util.screenHeightPX / 2 - size / 2;
                    Game1.instance.DrawSpriteStringPXWithShadow(sb, pos, text, size, Color.White, Color.Black);

                    // Two square arrows, twice the icon size, are centred at three-quarter screen
                    // height. The left one ends one icon width left of centre and the right one
                    // starts one icon width right of it, matching the screen halves used for touch
                    // steering.
                    Rectangle rect = new Rectangle();
                    size = util.DPtoPix(util.iconDP) * 2;
                    rect.Height = rect.Width = (int)size;
                    rect.X = (int)(util.screenWidthPX / 2 - util.DPtoPix(util.iconDP)) - rect.Width;
                    rect.Y = (int)(util.screenHeightPX * 3 / 4) - rect.Height / 2;
                    sb.Draw(this.texArrowLeft, rect, Color.White);

                    rect.X = (int)(util.screenWidthPX / 2 + util.DPtoPix(util.iconDP));
                    sb.Draw(this.texArrowRight, rect, Color.White);
                }
                else if (this.scene == SCENE.OVER)
                {
                    // Final score at half the icon size, offset from centre by n*size/2.
                    text = Game.Activity.GetString(Resource.String.score) + ":" + score;
                    n = Utils.CountDrawLength(text);
                    size = util.DPtoPix(util.iconDP) / 2;
                    pos.X = util.screenWidthPX / 2 - (size * n) / 2;
                    pos.Y = util.screenHeightPX / 2 - size / 2;
                    Game1.instance.DrawSpriteStringPXWithShadow(sb, pos, text, size, Color.White, Color.Black);
                }

                sb.End();
            }
            
            // While the menu exists, the base stage draws nothing in any phase.
            if (fileMenu == null)
            {
                base.Draw(phase);
            }
        }

        //---------------------------------------------------------------------------------------------
        public override void Notify(SIGNAL signal)
        {
            // Saves and ends the round unless the stage is already in OVER, so repeated signals do
            // not restart the five-second wait or the music.
            switch (signal)
            {
                case SIGNAL.GAME_END:
                    if (this.scene != SCENE.OVER)
                    {
                        Game1.instance.preference.SaveData();
                        this.ChangeScene(SCENE.OVER);
                    }
                    break;
            }
        }

        //---------------------------------------------------------------------------------------------
        public override void Notify(SIGNAL signal, int value)
        {
            switch (signal)
            {
                // The bonus sound keys off the value, so any award equal to GOLDFROG_SCORE plays
                // it. The high score is raised and passed to the preference as soon as it is
                // beaten.
                case SIGNAL.ADD_SCORE:
                    this.score += value;
                    if (value == GOLDFROG_SCORE){
                        Game1.instance.SePlay(Game1.SES.BONUS, 1.0f);
                    }
                    if (this.score > this.highscore)
                    {
                        this.highscore = score;
                        Game1.instance.preference.SetHighScore(Preference.GameName.FrogGame, this.score);
                    }
                    break;
            }
        }
    }
}
