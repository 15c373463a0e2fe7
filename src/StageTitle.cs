/*
 * Runs the title menu: a two-column grid of icon buttons that lead to other modes, plus a reward
 * button driven by ad availability. Initialize lays the grid out from the bottom of the screen
 * upward. Update waits for a signed-in user, scans the shop items and polls the ad service, then
 * turns a tap into a pending state signal that is sent after a short delay. Draw paints the title
 * image, rounded label panels and the buttons. Nothing is handled or drawn while the user ID is
 * below 1.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa
{
    public class StageTitle : StageBase
    {
        private Texture2D titleTex;
        private ButtonObject CreateButton;
        private ButtonObject SettingButton;
        private ButtonObject GardenButton;
        private ButtonObject GardenViewButton;
        private ButtonObject ShopButton;
        private ButtonObject RewardButton;
        private ButtonObject FroggerButton;
        private ButtonObject BattleFieldButton;
        private ButtonObject RogueButton;
        private ButtonObject RunnerButton;
        /// <summary>
        /// Seconds until the next ad-availability check. Initialize starts it at 3, and a value at
        /// or below zero means no polling.
        /// </summary>
        private float adPollCount = 60f;
        private const float AD_POLL_COUNT = 60f;
        /// <summary>
        /// Chosen by a tap and sent to Game1 once signalTime runs out; while it is set, taps are
        /// ignored.
        /// </summary>
        private EnumGameStateSignal nextSignal;
        private float signalTime;
        /// <summary>
        /// Static, so the scan over shop items carries on across title screens instead of
        /// restarting.
        /// </summary>
        static private bool shopCheck;
        static private int shopNos;
        public StageTitle()
        {
            titleTex = Utils.ContentLoad<Texture2D>("Title/title");
        }
        public override void Initialize()
        {
            Utils util = Game1.instance.util;
            Game1.instance.LockOrientation();
            // x_right lies two icons plus two margins right of x_left, so with buttons two icons
            // wide there is a two-margin gap between the columns.
            float x_left = util.screenWidthDP/2f - util.iconDP;
            float x_right = util.screenWidthDP/2f + util.iconDP + util.marginDP*2;
            // Rows go from the bottom up: Shop/Reward, Garden, Rogue/Runner, Frogger/BattleField,
            // then Create/Setting. Each step is one button height plus two margins.
            float y = util.screenHeightDP - util.iconDP*2.5f;
            float sY = util.iconDP*2f;
            {
                ShopButton = new ButtonObject();
                ShopButton.Initialize("ui/ttm_shop",x_left,y,sY,sY,true);
                RewardButton = new ButtonObject();
                RewardButton.Initialize("ui/ttm_reward",x_right,y,sY,sY,true);
                RewardButton.SetDisableTexture("ui/ttm_reward_wait");
            }
            y -= util.iconDP*2f + util.marginDP*2;
            {
                GardenButton = new ButtonObject();
                GardenButton.Initialize("ui/ttm_garden",x_left,y,sY,sY,true);
                // GardenViewButton is not created in limited standalone mode.
                if(!StandaloneMode.Limit()){
                    GardenViewButton = new ButtonObject();
                    GardenViewButton.Initialize("ui/ttm_friends",x_right,y,sY,sY,true);
                }
            }
            y -= util.iconDP*2f + util.marginDP*2;
            {
                RogueButton = new ButtonObject();
                RogueButton.Initialize("ui/ttm_rogue",x_left,y,sY,sY,true);
                RunnerButton = new ButtonObject();
                RunnerButton.Initialize("ui/ttm_runner",x_right,y,sY,sY,true);
            }
            // Only one margin here, so the Frogger and Rogue rows sit closer together and share
            // one background panel in Draw.
            y -= util.iconDP*2f + util.marginDP;
            {
                FroggerButton = new ButtonObject();
                FroggerButton.Initialize("ui/ttm_frogger",x_left,y,sY,sY,true);
                BattleFieldButton = new ButtonObject();
                BattleFieldButton.Initialize("ui/ttm_battlefield",x_right,y,sY,sY,true);
            }
            y -= util.iconDP*2f + util.marginDP*2;
            {
                CreateButton = new ButtonObject();
                CreateButton.Initialize("ui/ttm_create",x_left,y,sY,sY,true);
                SettingButton = new ButtonObject();
                SettingButton.Initialize("ui/ttm_setting",x_right,y,sY,sY,true);
            }
            RewardButton.Enable = false;
            adPollCount = 3f;
            nextSignal = EnumGameStateSignal.None;
            signalTime = 0.1f;
            backgroundColor = Color.Cyan;
        }
        public override void Update(GameTime gameTime)
        {
            // A user ID of -2 starts a new sign-in on each frame unless a dialog is already open.
            // Any ID below 1 skips the rest of the update.
            int userID= Game1.instance.userData.userID;
            if(userID < 1){
                if(userID == -2){
                    if(Game1.instance.isOpenMDialog()){
                        return;
                    }
                    ((Activity1)Game.Activity).ReSignIn();
                }
                return;
            }
            StandaloneMode.Dialog();
            // Checks one shop item per frame and advances shopNos only once that item reports
            // ready. When shopNos reaches the shop's item count, the scan is marked done and this
            // class does not repeat it.
            if(!StandaloneMode.Limit() && !shopCheck && Game1.instance.shop.IsShopReady){
                Shop shop = Game1.instance.shop;
                if(shop.IsShopItemReady(shopNos)){
                    shopNos += 1;
                    if(shopNos == shop.GetShopNum()){
                        shopCheck = true;
                    }
                }
            }
            float t = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if(!StandaloneMode.Limit()){
                // When the countdown reaches zero there are three cases. With no ad service, it
                // retries in 5 seconds. If an ad is available, the reward button is enabled and
                // the countdown stays at or below zero, so polling stops. Otherwise the button is
                // disabled and the next check waits 60 seconds.
                if(adPollCount > 0f){
                    adPollCount -= t;
                    if(adPollCount <= 0f){
                        if(Game1.instance.ads == null){
                            adPollCount = 5f;
                        }else if(Game1.instance.ads.IsAvailable()){
                            RewardButton.Enable = true;
                        }else{
                            RewardButton.Enable = false;
                            adPollCount = AD_POLL_COUNT;
                        }
                    }
                }
            }
            TouchStatus tStat = Game1.instance.touchStatus;
            Vector2 pos;
            // Buttons are tested in a fixed order, and the first that contains the tap wins. Each
            // navigation button plays a 0.1 second press and queues its signal; a tap on the
            // reward button queues nothing.
            if(nextSignal == EnumGameStateSignal.None && tStat.TapStat(out pos)){
                if(CreateButton.Contains(pos)){
                    nextSignal = EnumGameStateSignal.ChangeToStageEditModel;
                    CreateButton.pushed(0.1f,true);
                }else if(SettingButton.Contains(pos)){
                    nextSignal = EnumGameStateSignal.ChangeToStageSetting;
                    SettingButton.pushed(0.1f,true);
                }else if(GardenButton.Contains(pos)){
                    nextSignal = EnumGameStateSignal.ChangeToStageGarden;
                    GardenButton.pushed(0.1f,true);
                }else if(ShopButton.Contains(pos)){
                    nextSignal = EnumGameStateSignal.ChangeToStageGacha;
                    ShopButton.pushed(0.1f,true);
                }else if(RewardButton.Contains(pos)){
                    // In limited standalone mode a tap on the reward area does nothing, and no
                    // later button is tested.
                    if(!StandaloneMode.Limit()){
                        RewardButton.Enable = false;
                        Game1.instance.ads.Show();
                        adPollCount = AD_POLL_COUNT;
                    }
                }else if(FroggerButton.Contains(pos)){
                    nextSignal = EnumGameStateSignal.ChangeToStageFrog;
                    FroggerButton.pushed(0.1f,true);
                }else if(BattleFieldButton.Contains(pos)){
                    nextSignal = EnumGameStateSignal.ChangeToStageBattleField;
                    BattleFieldButton.pushed(0.1f,true);
                }else if(RogueButton.Contains(pos)){
                    nextSignal = EnumGameStateSignal.ChangeToStageRogue;
                    RogueButton.pushed(0.1f,true);
                }else if(RunnerButton.Contains(pos)){
                    nextSignal = EnumGameStateSignal.ChangeToStageRun;
                    RunnerButton.pushed(0.1f,true);
                }
            }
            // signalTime starts at 0.1 seconds, the same length as the press animation. Once it
            // runs out, changeGameState is called on this and every later Update, since nextSignal
            // is not cleared.
            if(nextSignal != EnumGameStateSignal.None){
                signalTime -= t;
                if(signalTime < 0f){
                    changeGameState(nextSignal);
                }
            }
        }
        private void changeGameState(EnumGameStateSignal state)
        {
            Game1.instance.gameStateSignal = state;
            Game1.instance.util.DebugText("");
        }
        public override void Draw(int phase)
        {
            if(Game1.instance.userData.userID < 1) return;
            // Phase 0 ends a loading overlay started with usage 0, phase 1 draws nothing, and
            // phase 2 draws the whole menu.
            if(phase == 0){
                //PreDraw
                Game1.instance.stageLoader.Cancel();
            }else if(phase == 2){
                Game1.instance.GraphicsDevice.Clear(backgroundColor);
                Utils util = Game1.instance.util;
                SpriteBatch spriteBatch = Game1.instance.spriteBatch;
                Rectangle dest;
                dest.Width = Game1.instance.GraphicsDevice.Viewport.Width;
                // The title is scaled to the viewport width at its own aspect ratio and centred
                // vertically in the space above CreateButton. It is clamped to the top edge when
                // it does not fit.
                dest.Height = (int)((float)titleTex.Height * (float)Game1.instance.GraphicsDevice.Viewport.Width/(float)titleTex.Width);
                dest.X = 0;
                dest.Y = (CreateButton.Y - dest.Height)/2;
                if(dest.Y < 0) dest.Y = 0;
            	spriteBatch.Begin();
                spriteBatch.Draw(titleTex,dest,Color.White);
                // When the LANG string resource is "true", measured label lengths are halved and
                // the text routine is passed true for its last argument.
                bool extLang = ( Game.Activity.GetString(Resource.String.LANG) == "true" );
                string buttonText;
                Vector2 pos;
                float difX = util.iconPX/2f;
                float textLen;
                Color buttonBackground = new Color(215,244,231,255);
                // Each panel starts two icons plus three margins left of its row's left button and
                // is 6 icons plus 6 margins wide, so it covers the label and both buttons. Later
                // panels reuse this width.
                dest.X = (int)(CreateButton.X - util.iconPX * 2 - util.marginPX * 3);
                dest.Y = CreateButton.Y;
                dest.Width = (int)(util.iconPX * 6 + util.marginPX * 6);
                dest.Height = (int)(util.iconPX * 2);
                util.DrawCornerRect(spriteBatch,dest,buttonBackground,511);
                buttonText = Game.Activity.GetString(Resource.String.CREATE);
                textLen = (float)Utils.CountDrawLength(buttonText)/(extLang ? 2 : 1);
                // The label is centred on a point one icon plus two margins left of the button, at
                // difX (half an icon) per length unit. With iconPX 100, marginPX 10 and length 6
                // it starts at X - 270 and is 300 wide.
                pos.X = CreateButton.X - util.iconPX - util.marginPX * 2 - difX*textLen/2f;
                pos.Y = CreateButton.Y + util.iconPX - difX/2f;
                Game1.instance.DrawSpriteStringPXWithShadow(spriteBatch,pos,buttonText,difX,Color.Black,Color.White,2,extLang);
                CreateButton.Draw(spriteBatch);
                SettingButton.Draw(spriteBatch);

                dest.X = (int)(FroggerButton.X - util.iconPX * 2 - util.marginPX * 3);
                dest.Y = FroggerButton.Y;
                // Tall enough for two rows (4 icons plus one margin), so one panel and one label
                // serve both the Frogger/BattleField and Rogue/Runner rows.
                dest.Height = (int)(util.iconPX * 4 + util.marginPX);
                util.DrawCornerRect(spriteBatch,dest,buttonBackground,511);
                buttonText = Game.Activity.GetString(Resource.String.FROGGER);
                textLen = (float)Utils.CountDrawLength(buttonText)/(extLang ? 2 : 1);
                pos.X = FroggerButton.X - util.iconPX - util.marginPX * 2 - difX*textLen/2f;
                pos.Y = FroggerButton.Y + util.iconPX - difX/2f;
                Game1.instance.DrawSpriteStringPXWithShadow(spriteBatch,pos,buttonText,difX,Color.Black,Color.White,2,extLang);
                FroggerButton.Draw(spriteBatch);
                BattleFieldButton.Draw(spriteBatch);
                RogueButton.Draw(spriteBatch);
                RunnerButton.Draw(spriteBatch);

                dest.X = (int)(GardenButton.X - util.iconPX * 2 - util.marginPX * 3);
                dest.Y = GardenButton.Y;
                // Height is reset to one row; the Shop panel below reuses this height and the
                // width set for the Create panel.
                dest.Height = (int)(util.iconPX * 2);
                util.DrawCornerRect(spriteBatch,dest,buttonBackground,511);
                buttonText = Game.Activity.GetString(Resource.String.GARDEN);
                textLen = (float)Utils.CountDrawLength(buttonText)/(extLang ? 2 : 1);
                pos.X = GardenButton.X - util.iconPX - util.marginPX * 2 - difX*textLen/2f;
                pos.Y = GardenButton.Y + util.iconPX - difX/2f;
                Game1.instance.DrawSpriteStringPXWithShadow(spriteBatch,pos,buttonText,difX,Color.Black,Color.White,2,extLang);
                GardenButton.Draw(spriteBatch);

                dest.X = (int)(ShopButton.X - util.iconPX * 2 - util.marginPX * 3);
                dest.Y = ShopButton.Y;
                util.DrawCornerRect(spriteBatch,dest,buttonBackground,511);
                buttonText = Game.Activity.GetString(Resource.String.SHOP);
                textLen = (float)Utils.CountDrawLength(buttonText)/(extLang ? 2 : 1);
                pos.X = ShopButton.X - util.iconPX - util.marginPX * 2 - difX*textLen/2f;
                pos.Y = ShopButton.Y + util.iconPX - difX/2f;
                Game1.instance.DrawSpriteStringPXWithShadow(spriteBatch,pos,buttonText,difX,Color.Black,Color.White,2,extLang);
                ShopButton.Draw(spriteBatch);
                // The reward button is hidden in limited standalone mode, where Update also takes
                // no action for taps on it.
                if(!StandaloneMode.Limit()){
                    RewardButton.Draw(spriteBatch);
                }
                spriteBatch.End();
            }
        }
    }
}
