/*
 * Adds team selection to the run stage. In SELECT_STAGE a TeamMenu is built lazily and updated;
 * once it finishes, the selected team is loaded from preferences and the scene advances to SELECT.
 * The menu is dropped when SELECT_STAGE is left and is resized along with the window.
 */
using System;

using Android.OS;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using VelroRa.Character;
using VelroRa.Character.Creature;
using VelroRa.Character.Creature.Run;

using System.IO.Compression;
using Microsoft.Xna.Framework.Input;

namespace VelroRa
{
    class StageRunEdit : StageRunBase
    {
        private TeamMenu teamMenu;

        // 画面回転時の処理
        protected override void OnClientSizeChanged(object sender, EventArgs e)
        {
            // Resizes the team menu in place; the base then drops the file menu and resets the
            // camera.
            if (this.teamMenu != null)
            {
                this.teamMenu.Resize();
            }

            base.OnClientSizeChanged(sender, e);
        }

        protected override void ChangeScene(SCENE next)
        {
            switch (this.scene)
            {
                case SCENE.SELECT_STAGE:
                    // Leaving SELECT_STAGE for any scene discards the team menu before the base
                    // actions run.
                    this.teamMenu = null;
                    break;
            }

            base.ChangeScene(next);
        }

        public override void Update(GameTime gameTime)
        {
            // Skipped while a fade runs, matching the base. base.Update runs afterwards in the
            // same frame, so after NextScene it already handles SELECT.
            if (this.fade <= 0)
            {
                switch (this.scene)
                {
                    case SCENE.SELECT_STAGE:
                        // チーム選択
                        if (this.teamMenu == null)
                        {
                            this.teamMenu = new TeamMenu();
                            this.teamMenu.Initialize(true);
                        }
                        else
                        {
                            this.teamMenu.Update(gameTime);
                            if (this.teamMenu.isFinished())
                            {
                                // A five-member team is filled from the team selected in
                                // preferences, then each member's data is fetched once.
                                Team team = new Team(5);

                                team.Member = Game1.instance.preference.GetTeam(Game1.instance.preference.GetSelectedTeam());
                                team.Load();
                                for (int i = 0; i < 5; i++)
                                {
                                    team.GetData(i);
                                }

                                this.NextScene();
                            }
                        }

                        break;
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// メニュー描写（派生クラスでメニュー描写時にオーバーライドする）
        /// </summary>
        protected override void DrawMenu()
        {
            // The team menu draws first, then the base draws the file menu on top.
            if (this.teamMenu != null)
            {
                this.teamMenu.Draw();
            }

            base.DrawMenu();
        }
    }
}
