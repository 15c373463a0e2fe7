/*
 * Runs a battle between the player's team and the field's enemy units as a chain of scenes: choose
 * a field, choose a team, count down, fight against a time limit, show the result, then return to
 * the title. ChangeScene first tears down what the scene being left owns and then sets up the next
 * one. Update moves each scene on, and during the battle it checks units and asks Judge for a
 * winner after the base update has moved the creatures. Units live in two team lists. A unit whose
 * HP drops to zero or below is held in downed, and is removed from the field once its HP is above
 * zero again. Per-team losses arrive through Notify and decide a battle that runs out of time.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using VelroRa.Character.Creature;

namespace VelroRa
{
    //=================================================================================================
    // バトルフィールド: フィールドを選び、チームを組んで、フィールドの敵ユニットと自動で戦わせる
    // (オンラインの対戦相手 APIBattleField はスタンドアロンでは使わない)
    //=================================================================================================
    public class StageBattleField : StageBase
    {
        /// <summary>
        /// Draw compares scenes with `&gt;= SCENE.START`, so the order of these values matters.
        /// INIT is only the starting value, which makes the teardown switch in the first
        /// ChangeScene call match nothing.
        /// </summary>
        private enum SCENE { INIT, SELECT_FIELD, SELECT_TEAM, START, BATTLE, OVER, EXIT }
        private SCENE scene = SCENE.INIT;

        /// <summary>
        /// Judge returns this next to the team indices 0 and 1, and returns -1 while the battle is
        /// still undecided.
        /// </summary>
        public const int DRAW = 2;          // 引き分け
        /// <summary>
        /// These waits are in seconds, and the shared timer counts them down. START shows this wait
        /// as a countdown.
        /// </summary>
        const float STARTWAIT = 3f;
        /// <summary>
        /// BATTLE counts this limit down. When the timer reaches zero, Judge decides by score.
        /// </summary>
        const float TIMELIMIT = 120f;
        const float OVERWAIT = 5f;

        /// <summary>
        /// ChangeScene stores the menu's SelectedId, which is the `no` value of a FieldSet, in
        /// fieldNo, and LoadField then uses fieldNo as an index into this array. Each entry's `no`
        /// must therefore equal its position here. LoadField puts one enemy unit on the field for
        /// each entry in its unit_files.
        /// </summary>
        static readonly FieldSet[] fieldSet = new FieldSet[]{
            new FieldSet(0, "bf/field1", "map/garden.txt", "an/bear.txt", BFCreature.ANIM_TYPE.NORMAL, "en/truck.txt", "tank.txt", "en/aagun.txt", "tank.txt", "en/heli.txt"),
            new FieldSet(1, "bf/field2", "map/frog.txt", "an/bear.txt", BFCreature.ANIM_TYPE.WATER, "en/dd.txt", "en/ss.txt", "en/bs.txt", "en/ss.txt", "en/emily.txt"),
        };

        /// <summary>
        /// The camera is created only in LoadField, so it stays null through field and team
        /// selection. Update and Notify check it before use.
        /// </summary>
        FieldCamera camera;
        TileMenu fieldMenu;
        TeamMenu teamMenu;

        int fieldNo;
        /// <summary>
        /// These counts are what the HUD shows and what Judge receives as units left. A downed unit
        /// still counts until CheckUnits removes it.
        /// </summary>
        List<BFCreature>[] units = new List<BFCreature>[] { new List<BFCreature>(), new List<BFCreature>() };   // 0:自軍 1:敵軍
        /// <summary>
        /// A unit enters this list when its HP is zero or below, and leaves it, together with its
        /// team list and the stage, once its HP is positive again.
        /// </summary>
        List<BFCreature> downed = new List<BFCreature>();      // 倒れて退場待ち
        /// <summary>
        /// This is indexed by team and summed from ADD_SCORE notifications. Judge treats the larger
        /// value as fewer losses.
        /// </summary>
        int[] score = new int[2];
        /// <summary>
        /// Stays -1 until Judge returns a result. The OVER screen shows 0 as WIN, 1 as LOSE and
        /// anything else as DRAW.
        /// </summary>
        int winner = -1;
        /// <summary>
        /// One timer serves the start countdown, the battle limit and the wait on the result
        /// screen. ChangeScene resets it for each of these scenes. It is only decremented while
        /// positive, so it can end slightly below zero.
        /// </summary>
        float timer;

        //---------------------------------------------------------------------------------------------
        public StageBattleField()
        {
        }

        //---------------------------------------------------------------------------------------------
        public override void Initialize()
        {
            Game1.instance.util.ReCalcWindowSize();
            Game1.instance.effect.DirectionalLight = new Vector3(0.2f, 0.2f, -1);

            // The handler is removed again in Close. Without that, the window event would keep a
            // reference to this stage and call into it after it has closed.
            Game1.instance.Window.ClientSizeChanged += OnClientSizeChanged;
            Game1.instance.UnlockOrientation();

            this.backgroundColor = Color.SkyBlue;

            // Since scene is still INIT here, nothing is torn down and the field menu is opened.
            this.ChangeScene(SCENE.SELECT_FIELD);
        }

        //---------------------------------------------------------------------------------------------
        public override void Close()
        {
            Game1.instance.Window.ClientSizeChanged -= OnClientSizeChanged;
            if (fieldMenu != null)
            {
                fieldMenu.Show = false;
            }

            base.Close();
        }

        //---------------------------------------------------------------------------------------------
        private void OnClientSizeChanged(object sender, EventArgs e)
        {
            // The field menu is rebuilt from scratch at the new window size, while the team menu
            // resizes in place. Each is handled only while it exists.
            if (fieldMenu != null)
            {
                fieldMenu.Show = false;
                OpenFieldMenu();
            }
            if (teamMenu != null)
            {
                teamMenu.Resize();
            }
        }

        //---------------------------------------------------------------------------------------------
        private void OpenFieldMenu()
        {
            // Each item's id is the field's `no`, so a chosen id can index fieldSet directly. The
            // button textures are loaded each time the menu is built.
            fieldMenu = new TileMenu();
            for (int i = 0; i < fieldSet.Length; i++)
            {
                fieldMenu.AddItem(fieldSet[i].no, "field" + (fieldSet[i].no + 1), Utils.ContentLoad<Texture2D>(fieldSet[i].button_tex));
            }
            fieldMenu.Show = true;
        }

        //---------------------------------------------------------------------------------------------
        private void ChangeScene(SCENE next)
        {
            // Teardown of the current scene has to run before `scene` is overwritten at the end of
            // this method. Setting the menu fields to null also stops OnClientSizeChanged from
            // rebuilding or resizing menus that are already gone.
            switch (this.scene)
            {
                case SCENE.SELECT_FIELD:
                    fieldMenu.Show = false;
                    fieldMenu = null;
                    break;
                case SCENE.SELECT_TEAM:
                    teamMenu = null;
                    break;
            }

            switch (next)
            {
                case SCENE.SELECT_FIELD:
                    OpenFieldMenu();
                    break;
                case SCENE.SELECT_TEAM:
                    teamMenu = new TeamMenu();
                    teamMenu.Initialize(true);
                    break;
                case SCENE.START:
                    // LoadField runs before the timer starts and creates the units and the camera
                    // that every later scene reads.
                    LoadField();
                    this.timer = STARTWAIT;
                    Game1.instance.SongPlay(Game1.SONGS.ORBITS, true);
                    break;
                case SCENE.BATTLE:
                    // Units are placed with Stay set to true, and this releases them so they can
                    // fight.
                    SetStay(false);
                    this.timer = TIMELIMIT;
                    break;
                case SCENE.OVER:
                    // Freezes every remaining unit while the result is shown.
                    SetStay(true);
                    Game1.instance.SongPlay(Game1.SONGS.CLEAR, false);
                    this.timer = OVERWAIT;
                    break;
                case SCENE.EXIT:
                    // EXIT only raises the signal to go to the title. Update has no case for EXIT,
                    // so nothing further happens in this stage.
                    Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToTitle;
                    break;
            }
            this.scene = next;
        }

        //---------------------------------------------------------------------------------------------
        // フィールドの地形と両軍のユニットを置く
        private void LoadField()
        {
            FieldSet field = fieldSet[fieldNo];

            // The asset text is encoded as UTF-16 bytes (Encoding.Unicode) before being parsed as
            // JSON. InitFloorData runs before any PutUnit call, and PutUnit places units inside
            // floorRange.
            string data_string = Utils.GetContentFromAsset(field.map_file);
            FloorMapData data = JsonClass.FromJson<FloorMapData>(System.Text.Encoding.Unicode.GetBytes(data_string));
            this.InitFloorData(data, Game1.FLOOR_ZOOM);

            // 自軍: 選ばれたチーム、ひとりもいなければフィールドの標準ユニット
            Preference preference = Game1.instance.preference;
            // Each team slot holds a number within the current file-menu page, and -1 marks an
            // empty slot. For page p and slot m, the file number is p × FileMenu.MAX_INFILE + m.
            int[] member = preference.GetTeam(preference.GetSelectedTeam());
            for (int i = 0; i < member.Length; i++)
            {
                if (member[i] < 0)
                {
                    continue;
                }
                string path = Utils.MakeFileNameInFile(preference.GetFilePageSave(false) * FileMenu.MAX_INFILE + member[i]);   // TeamMenuはファイルメニューのページ内の番号で持つ
                // A missing file or data that fails the check is skipped. Line positions still
                // follow the slot index i, so skipped slots leave gaps in the row.
                if (!System.IO.File.Exists(path))
                {
                    continue;
                }
                string str = System.IO.File.ReadAllText(path, System.Text.Encoding.UTF8);
                VoxelCharacterData chdat;
                if (Utils.CheckLoadData(str, out chdat))
                {
                    PutUnit(new BFCreature(0, i, path, str, field.atype), 0, i);
                }
            }
            // This fallback guarantees at least one friendly unit, which makes `units[0][0]` below
            // valid as the first camera target.
            if (units[0].Count == 0)
            {
                PutUnit(new BFCreature(0, 0, VoxelId.ProductionModel2, field.default_unit, field.atype), 0, 0);
            }

            // 敵軍
            for (int i = 0; i < field.unit_files.Length; i++)
            {
                // Enemy i gets the id VoxelId.Enemy0 + i, so each one has its own id.
                PutUnit(new BFCreature(1, i, VoxelId.Enemy0 + i, field.unit_files[i], field.atype), 1, i);
            }

            camera = new FieldCamera(floorRange);
            camera.Reset();
            camera.Target = units[0][0];
        }

        //---------------------------------------------------------------------------------------------
        // 自軍は手前、敵軍は奥に横一列で向かい合わせる
        private void PutUnit(BFCreature unit, int team, int no)
        {
            Vector3 pos;
            // Slots sit at (no + 1)/6 of the field width. Slot 0 is at 1/6, slot 2 is in the
            // middle at 3/6, and slot 4 is at 5/6. Team 0 stands at 20% of the depth and team 1 at
            // 80%.
            pos.X = floorRange.X + floorRange.Width * (no + 1) / 6;
            pos.Y = floorRange.Y + floorRange.Height * (team == 0 ? 0.2f : 0.8f);
            pos.Z = 0;
            // The own team is turned by π so that the two rows face each other.
            float angle = (team == 0) ? (float)Math.PI : 0;

            unit.SetPosition(pos);
            unit.SetAngle(angle);
            unit.UpdateTranslation();
            // The starting position and angle are stored on the unit itself.
            unit.InitPosition = pos;
            unit.InitAngle = angle;
            // Every unit starts held in place until SetStay(false) runs when BATTLE begins.
            unit.Stay = true;

            units[team].Add(unit);
            // The unit is registered both in its team list and with the stage. CheckUnits undoes
            // both registrations through RemoveCreature.
            this.AddCreature(unit);
        }

        //---------------------------------------------------------------------------------------------
        private void SetStay(bool stay)
        {
            for (int t = 0; t < 2; t++)
            {
                for (int i = 0; i < units[t].Count; i++)
                {
                    units[t][i].Stay = stay;
                }
            }
        }

        //---------------------------------------------------------------------------------------------
        // 倒れたユニットは、爆発して再配置されたところでフィールドから退場させる
        private void CheckUnits()
        {
            // Removal takes two steps. One pass marks a unit with HP at zero or below as downed,
            // and a later pass that finds it with positive HP removes it. The loop runs backwards
            // so that RemoveAt does not skip the next unit.
            for (int t = 0; t < 2; t++)
            {
                for (int i = units[t].Count - 1; i >= 0; i--)
                {
                    BFCreature unit = units[t][i];
                    if (downed.Contains(unit))
                    {
                        if (unit.Hp > 0)
                        {
                            downed.Remove(unit);
                            units[t].RemoveAt(i);
                            this.RemoveCreature(unit.CreatureControllerUID);
                        }
                    }
                    else if (unit.Hp <= 0)
                    {
                        downed.Add(unit);
                    }
                }
            }

            // If the followed unit is gone or downed, the camera switches to the first standing
            // friendly unit, then to the first standing enemy, and to null if neither exists.
            if (camera.Target == null || !Standing(camera.Target))
            {
                camera.Target = (FirstStanding(0) != null) ? FirstStanding(0) : FirstStanding(1);
            }
        }

        //---------------------------------------------------------------------------------------------
        private bool Standing(CreatureBase unit)
        {
            // A unit counts as standing only if it is a BFCreature, is not downed, and is still in
            // one of the team lists.
            BFCreature bf = unit as BFCreature;
            return bf != null && !downed.Contains(bf) && (units[0].Contains(bf) || units[1].Contains(bf));
        }

        //---------------------------------------------------------------------------------------------
        private BFCreature FirstStanding(int team)
        {
            for (int i = 0; i < units[team].Count; i++)
            {
                if (!downed.Contains(units[team][i]))
                {
                    return units[team][i];
                }
            }
            return null;
        }

        //---------------------------------------------------------------------------------------------
        // 勝敗: 勝ったチーム(0,1)、引き分けはDRAW、まだなら-1
        // ユニットが残っていないほうが負け、時間切れなら倒されたユニットの損害が少ないほうが勝ち
        // (scoreは損害の負の和: BFCreature.Scoreは負なので、scoreが大きいほうが損害が少ない)
        public static int Judge(int[] left, int[] score, bool timeUp)
        {
            // Units left are checked before time. Both sides empty gives DRAW; for example, {0,3}
            // gives 1. With units on both sides and no time-up, the result is -1. At time-up,
            // scores {-30,-10} give 1, and equal scores give DRAW.
            if (left[0] == 0 && left[1] == 0)
            {
                return DRAW;
            }
            if (left[0] == 0)
            {
                return 1;
            }
            if (left[1] == 0)
            {
                return 0;
            }
            if (!timeUp)
            {
                return -1;
            }
            if (score[0] != score[1])
            {
                return (score[0] > score[1]) ? 0 : 1;
            }
            return DRAW;
        }

        //---------------------------------------------------------------------------------------------
        public override void Update(GameTime gameTime)
        {
            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (this.timer > 0)
            {
                this.timer -= deltaTime;
            }

            GamePadState gamePadStat = Game1.instance.padStatus;
            // The back button is read only from a connected gamepad.
            bool back = gamePadStat.IsConnected && gamePadStat.IsButtonDown(Buttons.Back);

            switch (this.scene)
            {
                case SCENE.SELECT_FIELD:
                    // Update returns true once the menu has been closed. A SelectedId below zero
                    // means nothing was chosen, so the stage exits.
                    if (fieldMenu.Update())
                    {
                        if (fieldMenu.SelectedId < 0)
                        {
                            this.ChangeScene(SCENE.EXIT);
                        }
                        else
                        {
                            fieldNo = fieldMenu.SelectedId;
                            this.ChangeScene(SCENE.SELECT_TEAM);
                        }
                    }
                    else if (back)
                    {
                        this.ChangeScene(SCENE.EXIT);
                    }
                    break;
                case SCENE.SELECT_TEAM:
                    teamMenu.Update(gameTime);
                    if (teamMenu.isFinished())
                    {
                        this.ChangeScene(SCENE.START);
                    }
                    else if (back)
                    {
                        this.ChangeScene(SCENE.EXIT);
                    }
                    break;
                case SCENE.START:
                    // START does nothing but wait for the countdown to finish.
                    if (this.timer <= 0)
                    {
                        this.ChangeScene(SCENE.BATTLE);
                    }
                    break;
                case SCENE.BATTLE:
                    if (back)
                    {
                        this.ChangeScene(SCENE.EXIT);
                    }
                    break;
                case SCENE.OVER:
                    if (this.timer <= 0)
                    {
                        this.ChangeScene(SCENE.EXIT);
                    }
                    break;
            }

            // The base update moves the creatures first, so CheckUnits and Judge see this frame's
            // HP values.
            base.Update(gameTime);

            if (this.scene == SCENE.BATTLE)
            {
                // ユニットが動いた後で、倒れて再配置されたものを退場させて勝敗を見る
                CheckUnits();
                // Time-up is passed in as the timer having run out. As soon as Judge returns 0, 1
                // or DRAW, ChangeScene switches to OVER, which resets the timer and stops these
                // checks.
                winner = Judge(new int[] { units[0].Count, units[1].Count }, score, this.timer <= 0);
                if (winner >= 0)
                {
                    this.ChangeScene(SCENE.OVER);
                }
            }

            // Camera input exists only after LoadField. Pinch() with no arguments is called on
            // every frame without a pinch.
            if (camera != null)
            {
                // 視点操作
                TouchStatus ts = Game1.instance.touchStatus;
                Vector2 p1, p2, vd; float vl, vv, va; bool released;
                if (ts.DragStat(out p1, out p2, out vd, out released))
                {
                    camera.Drag(vd);
                }
                if (ts.PinchStat(out p1, out vl, out vv, out va, out vd))
                {
                    camera.Pinch(vv, va, vd);
                }
                else
                {
                    camera.Pinch();
                }
                camera.Update(gameTime);
            }
        }

        //---------------------------------------------------------------------------------------------
        public override void Draw(int phase)
        {
            // Phase 0 only cancels loader 0, phase 1 clears the screen, and every other phase
            // draws the 2D overlay for the current scene.
            if (phase == 0)
            {
                Game1.instance.stageLoader.Cancel(0);
            }
            else if (phase == 1)
            {
                Game1.instance.GraphicsDevice.Clear(this.backgroundColor);
            }
            else if (this.scene == SCENE.SELECT_FIELD)
            {
                fieldMenu.Draw();
            }
            else if (this.scene == SCENE.SELECT_TEAM)
            {
                teamMenu.Draw();
            }
            else if (this.scene >= SCENE.START)
            {
                Utils util = Game1.instance.util;
                SpriteBatch sb = Game1.instance.spriteBatch;
                sb.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null);

                // チームごとの残りユニット数
                float size = util.DPtoPix(util.iconDP) / 3;
                Vector2 pos;
                pos.X = util.marginPX * 2;
                pos.Y = util.marginPX * 2;
                string team = Game.Activity.GetString(Resource.String.str_team);
                for (int t = 0; t < 2; t++)
                {
                    string text = team + " " + (t + 1) + ":" + units[t].Count;
                    Game1.instance.DrawSpriteStringPXWithShadow(sb, pos, text, size, t == 0 ? Color.White : Color.Orange, Color.Black);
                    pos.Y += size + util.marginPX;
                }
                if (this.scene == SCENE.BATTLE)
                {
                    string text = Game.Activity.GetString(Resource.String.time) + ":" + (int)timer;
                    Game1.instance.DrawSpriteStringPXWithShadow(sb, pos, text, size, Color.White, Color.Black);
                }
                else if (this.scene == SCENE.START)
                {
                    // The countdown shows the timer plus one, cut down to a whole number. A timer
                    // of 2.4 shows 3, and 0.3 shows 1.
                    string text = ((int)(this.timer + 1)).ToString();
                    size = util.DPtoPix(util.iconDP);
                    pos.X = util.screenWidthPX / 2 - size / 2;
                    pos.Y = util.screenHeightPX / 2 - size / 2;
                    Game1.instance.DrawSpriteStringPXWithShadow(sb, pos, text, size, Color.White, Color.Black);
                }
                else if (this.scene == SCENE.OVER)
                {
                    string text = (winner == 0) ? "WIN" : (winner == 1) ? "LOSE" : "DRAW";
                    size = util.DPtoPix(util.iconDP);
                    // Text is centred on the assumption that each character is `size` wide, so the
                    // four letters of "LOSE" take 4 × size.
                    pos.X = (util.screenWidthPX - size * text.Length) / 2;
                    pos.Y = (util.screenHeightPX - size) / 2;
                    Game1.instance.DrawSpriteStringPXWithShadow(sb, pos, text, size, Color.White, Color.Black, 2);
                }

                sb.End();
            }

            base.Draw(phase);
        }

        //---------------------------------------------------------------------------------------------
        // ダメージを受けたユニットを映す
        public override void Notify(SIGNAL signal, int value)
        {
            switch (signal)
            {
                case SIGNAL.CREATURE_DAMAGED:
                    // An unlocked camera jumps to the damaged unit if it is still standing, then
                    // locks for 2 seconds. Damage arriving during that time does not move it
                    // again.
                    if (camera != null && !camera.Locked())
                    {
                        CreatureBase unit = this.GetCreature(value);
                        if (unit != null && Standing(unit))
                        {
                            camera.Target = unit;
                            camera.Lock(2f);
                        }
                    }
                    break;
            }
        }

        //---------------------------------------------------------------------------------------------
        // 倒されたユニットの損害をチームごとに集計
        public override void Notify(SIGNAL signal, int v1, int v2)
        {
            switch (signal)
            {
                case SIGNAL.ADD_SCORE:
                    // v2 is the team index and v1 the amount. Summing these values gives the
                    // per-team score that Judge compares.
                    score[v2] += v1;
                    break;
            }
        }
    }
}
