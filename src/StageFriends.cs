/*
 * Shows a friends screen with three image buttons, a close button and a native Android text box
 * for typing an id, laid over the game's view container. Initialize lays everything out from the
 * util object's pixel and dp sizes. Before adding a new text box, it removes any box left from an
 * earlier visit. Update turns a tap into a shared game-state signal and a shared id on
 * Game1.instance, then removes the text box once a transition is chosen. Draw only cancels the
 * stage loader in phase 0 and paints buttons and labels in phase 1.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Android.App;
using Android.Content;
using Android.Util;
using Android.OS;
using Android.Widget;
using Android.Text;

namespace VelroRa
{
    class StageFriends : StageBase
    {
        /// <summary>
        /// Placed in pixels through the controller factory, while the other three buttons are
        /// initialized from dp values.
        /// </summary>
        ButtonObject btnClose;
        ButtonObject btnAtRandom;
        ButtonObject btnCallAt;
        ButtonObject btnGallery;
        /// <summary>
        /// Top-left of the text box in pixels, shared by Initialize for its margins and by Draw for
        /// the labels above it.
        /// </summary>
        Vector2 userIdPos;

        public StageFriends() : base()
        {
        }

        public override void Initialize()
        {
            var util = Game1.instance.util;
            Game1.instance.LockOrientation();
            var rc = new Rectangle();
            // Square icon-sized button at the top-right, inset by one margin; e.g. width 1080,
            // icon 96, margin 16 gives X=968, Y=16.
            rc.Width = rc.Height = (int)util.iconPX;
            rc.X = (int)(util.screenWidthPX - util.iconPX - util.marginPX);
            rc.Y = (int)util.marginPX;
            btnClose = Game1.instance.controllerFactory.Button(ControllerFactory.ButtonType.CLOSE, rc, true);
            // Half the screen width minus one icon, so a button two icons wide sits centered.
            var x = (util.screenWidthDP / 2f) - util.iconDP;
            btnAtRandom = new ButtonObject();
            // Buttons are stacked at 1.5, 7 and 11 icon heights, each two icons square; the first
            // two use the same texture.
            btnAtRandom.Initialize("ui/ttm_friends", x, (util.iconDP) * 1.5f, (util.iconDP * 2), (util.iconDP * 2), true);

            btnCallAt = new ButtonObject();
            btnCallAt.Initialize("ui/ttm_friends", x, (util.iconDP) * 7f, (util.iconDP * 2), (util.iconDP * 2), true);

            btnGallery = new ButtonObject();
            btnGallery.Initialize("ui/ttm_gallery", x, (util.iconDP) * 11f, (util.iconDP * 2), (util.iconDP * 2), true);

            Boolean House3dFlag = (Microsoft.Xna.Framework.Game.Activity.GetString(Resource.String.HouseFlag) == "true");

            float titleHeight = 0f;
            // Half an icon in pixels, used as the text size and, doubled, as the box height.
            titleHeight += util.iconPX / 2;
            // Puts the box one icon plus two margins above the call-at button; e.g. Y 672, icon
            // 96, margin 16 gives 544.
            this.userIdPos = new Vector2(util.iconPX, btnCallAt.Y - util.iconPX - util.marginPX * 2);

            var layout = Microsoft.Xna.Framework.Game.Activity.FindViewById<FrameLayout>(Resource.Id.glContainer);
            Android.Graphics.Paint paint = new Android.Graphics.Paint();
            Android.Graphics.Rect bounds = new Android.Graphics.Rect();

            var editUserId = Microsoft.Xna.Framework.Game.Activity.FindViewById<EditText>(Resource.Id.edit_userId);
            // Removing first keeps only one view with this id in the container when the stage is
            // initialized again.
            if (editUserId != null)
            {
                layout.RemoveView(editUserId);
            }
            editUserId = new EditText(Microsoft.Xna.Framework.Game.Activity);
            editUserId.SetTextSize(Android.Util.ComplexUnitType.Px, titleHeight);
            editUserId.Id = Resource.Id.edit_userId;
            editUserId.SetBackgroundColor(Android.Graphics.Color.LightGray);
            editUserId.SetMaxLines(1);
            // Equal min and max give a fixed width of the screen less two icons, matching the
            // layout width; a left margin of one icon centers it.
            editUserId.SetMaxWidth((int)(util.screenWidthPX - (util.iconPX * 2)));
            editUserId.SetMinWidth((int)(util.screenWidthPX - (util.iconPX * 2)));

            editUserId.SetMinHeight(bounds.Height());
            editUserId.SetTextColor(Android.Graphics.Color.White);
            // Caps input at 16 characters and also runs MyInputFilter.
            editUserId.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(16), new MyInputFilter() });
            FrameLayout.LayoutParams editUserIdLayoutParams = new FrameLayout.LayoutParams((int)(util.screenWidthPX - (util.iconPX * 2)), (int)(titleHeight * 2));
            editUserIdLayoutParams.SetMargins((int)userIdPos.X, (int)userIdPos.Y, 0, 0);
            layout.AddView(editUserId, editUserIdLayoutParams);

            this.backgroundColor = Microsoft.Xna.Framework.Color.Aquamarine;
        }

        public override void MenuSelected(MenuObject menu)
        {
        }

        public override void Update(GameTime gameTime)
        {
            Vector2 touchPosition;
            // Buttons are checked in order, so only the first one containing the tap acts.
            if (Game1.instance.touchStatus.TapStat(out touchPosition))
            {
                var tap = false;
                if (btnClose.Contains(touchPosition))
                {
                    tap = true;
                    Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToTitle;
                }
                else if (btnAtRandom.Contains(touchPosition))
                {
                    tap = true;
                    // An empty id sends the garden view with no target.
                    Game1.instance.CallAtCid = "";
                    Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToStageGardenView;
                    btnAtRandom.pushed();
                }
                else if (btnCallAt.Contains(touchPosition))
                {
                    // The box is not kept in a field, so it is looked up by id on each tap.
                    var editUserId = Microsoft.Xna.Framework.Game.Activity.FindViewById<TextView>(Resource.Id.edit_userId);
                    if (editUserId != null)
                    {
                        var lenUserId = editUserId.Text.Length;
                        // Only 11 or 12 characters are accepted; any other length leaves tap
                        // false, so nothing changes and the box stays.
                        if (lenUserId > 0 && lenUserId >= 11 && lenUserId <= 12)
                        {
                            tap = true;
                            Game1.instance.CallAtCid = editUserId.Text;
                            Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToStageGardenView;
                            btnAtRandom.pushed();
                        }
                    }
                }
                else if (btnGallery.Contains(touchPosition))
                {
                    // Opens an external viewer through a view intent; tap stays false, so the
                    // stage and its box remain.
                    var uri = Android.Net.Uri.Parse("http://www.gallery-host.example/gallery.php");
                    var intent = new Intent(Intent.ActionView, uri);
                    Microsoft.Xna.Framework.Game.Activity.StartActivity(intent);
                }

                // The native box lies over the game surface, so it is removed when a transition is
                // chosen or it would stay over the next stage.
                if (tap)
                {
                    var layout = Microsoft.Xna.Framework.Game.Activity.FindViewById<FrameLayout>(Resource.Id.glContainer);
                    var editUserId = Microsoft.Xna.Framework.Game.Activity.FindViewById<TextView>(Resource.Id.edit_userId);
                    if (editUserId != null)
                    {
                        layout.RemoveView(editUserId);
                    }
                }
            }
        }

        public override void Draw(int phase)
        {
            // Phase 0 cancels loader slot 0 and draws nothing.
            if (phase == 0)
            {
                Game1.instance.stageLoader.Cancel(0);
                return;
            }

            if (phase == 1)
            {
                Game1.instance.GraphicsDevice.Clear(this.backgroundColor);

                var util = Game1.instance.util;
                var spriteBatch = Game1.instance.spriteBatch;

                // Immediate sorting draws in call order, so the close button, drawn last, is on
                // top.
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp);
                btnAtRandom.Draw(spriteBatch);
                btnCallAt.Draw(spriteBatch);
                btnGallery.Draw(spriteBatch);
                Boolean House3dFlag = (Microsoft.Xna.Framework.Game.Activity.GetString(Resource.String.HouseFlag) == "true");

                Vector2 pos;
                var text = Microsoft.Xna.Framework.Game.Activity.GetString(Resource.String.HouseFriendCallAtRandam);
                var height = util.iconPX / 2;
                var x = util.screenWidthPX / 2;
                // Each title sits one icon plus a margin above its button.
                var y = (btnAtRandom.Y - util.iconPX - util.marginPX);
                Game1.instance.DrawTitleString(spriteBatch, x, y, text, height, Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.Black, 2, House3dFlag);

                text = Microsoft.Xna.Framework.Game.Activity.GetString(Resource.String.HouseFriendPhoneInput);
                // This title sits one and a half icons above the box, and the id caption half an
                // icon above it at the box's left edge.
                y = (userIdPos.Y - util.iconPX * 3 / 2);
                Game1.instance.DrawTitleString(spriteBatch, x, y, text, height, Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.Black, 2, House3dFlag);

                height = util.iconPX / 2;
                pos = userIdPos;
                pos.Y -= (util.iconPX / 2);
                Game1.instance.DrawSpriteStringPXWithShadow(spriteBatch, pos, Microsoft.Xna.Framework.Game.Activity.GetString(Resource.String.HouseInputUserId), height, Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.Black, 2, House3dFlag);

                text = Microsoft.Xna.Framework.Game.Activity.GetString(Resource.String.HouseFriendGallery);
                y = (btnGallery.Y - util.iconPX - util.marginPX);
                Game1.instance.DrawTitleString(spriteBatch, x, y, text, height, Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.Black, 2, House3dFlag);

                btnClose.Draw(spriteBatch);
                spriteBatch.End();
            }
        }
    }
}
