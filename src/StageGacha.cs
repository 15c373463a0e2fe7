/*
 * Runs the shop screen as a small state machine. It waits for the shop catalogue, lists the open
 * shops as banners, spends coins on a draw, animates the capsule for a fixed time, shows the
 * creature won, and can hand the screen to a collection browser. ChangeScene sets up each scene;
 * Update polls input and the timer and calls it; Draw shows the parts for the current scene.
 * StartGacha takes the draw result from the shop, updates coins and item counts, and records newly
 * owned items as bits in the Preference gacha array before the animation starts.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using VelroRa.Character.Creature;

namespace VelroRa
{
    //=================================================================================================
    // ショップ: ショップ(シリーズ)を選び、コインでガチャを回して、出たクリーチャーを手に入れる
    // (スタンドアロンではShopのオフラインカタログと、Preferenceのガチャ所持ビットを使う)
    //=================================================================================================
    public class StageGacha : StageBase
    {
        /// <summary>
        /// INIT waits for the shop data, SELECT picks a shop and draws, GACHA waits for the timer,
        /// RESULT waits for a tap, COLLECTION hands the screen to the file menu, and EXIT asks for
        /// the title screen.
        /// </summary>
        private enum SCENE { INIT, SELECT, GACHA, RESULT, COLLECTION, EXIT }
        private SCENE scene = SCENE.INIT;

        /// <summary>
        /// Seconds the GACHA scene lasts before the result appears; Update counts timer down from
        /// this value.
        /// </summary>
        const float GACHA_TIME = 3f;            // ガチャが回っている時間
        const float CAMERA_DISTANCE = 150f;

        ModelViewCamera camera;

        MenuObject closeBtn;
        ButtonObject gachaButton;
        ButtonObject collectionButton;
        SlideArea shopArea;
        FileMenu fileMenu = new FileMenu();

        Gacha gacha;
        GachaCreature prize;
        string prizeName;
        bool prizeNew;
        /// <summary>
        /// Also the index into the Preference gacha array. While it is -1 the draw button stays
        /// disabled and StartGacha refuses.
        /// </summary>
        int shopNo = -1;                        // 選んでいるショップ番号
        float timer;

        //---------------------------------------------------------------------------------------------
        public StageGacha()
        {
        }

        //---------------------------------------------------------------------------------------------
        public override void Initialize()
        {
            Utils util = Game1.instance.util;
            Game1.instance.LockOrientation();

            // Shop and coin data are reset and checked on entry; INIT then waits until the shop
            // reports ready or an error.
            Game1.instance.shop.ResetShop();
            Game1.instance.coin.CheckCoin();

            Game1.instance.effect.DirectionalLight = new Vector3(0.2f, 0.2f, -1);

            this.gacha = new Gacha();
            // The capsule is a creature of this stage, so base.Update and base.Draw handle it
            // along with the prize.
            this.AddCreature(this.gacha);

            camera = new ModelViewCamera(floorRange);
            // The camera aims at half the capsule's height from CAMERA_DISTANCE away.
            camera.SetPosition(new Vector3(0, 0, this.gacha.SizeZ / 2), MathHelper.ToRadians(20), 0, CAMERA_DISTANCE);

            closeBtn = new MenuObject("Cancel", null);
            closeBtn.Initialize(EnumPosition.TopRight, EnumDirection.Left, util.marginDP, util.marginDP,
                MenuObject.EnumMenuAnimation.NoAnimation, MenuObject.EnumMenuAnimation.NoAnimation,
                MenuObject.EnumMenuItems.ButtonClose);
            closeBtn.SetModal(false);
            closeBtn.SetAutoHide(false);
            closeBtn.OpenMenu();

            // The draw button is two icons square and centred across the screen, with its bottom
            // edge half an icon above the screen bottom.
            float sY = util.iconDP * 2f;
            gachaButton = new ButtonObject();
            gachaButton.Initialize("ui/gm_start", util.screenWidthDP / 2f - util.iconDP, util.screenHeightDP - util.iconDP * 2.5f, sY, sY, true);
            collectionButton = new ButtonObject();
            collectionButton.Initialize("ui/emm_shopload", util.marginDP, util.screenHeightDP - util.iconDP - util.marginDP, util.iconDP, util.iconDP, true);

            this.backgroundColor = Color.SkyBlue;

            this.ChangeScene(SCENE.INIT);
        }

        //---------------------------------------------------------------------------------------------
        // 開いているショップのバナーを並べる
        private void InitShopArea()
        {
            Utils u = Game1.instance.util;
            Shop sh = Game1.instance.shop;

            // Banners are scaled to two icons tall and keep their aspect ratio. Example: with a
            // 100 px icon, a 300x150 texture gets a scale of 200/150 and becomes 400 px wide.
            float size = u.iconPX * 2;
            shopArea = new SlideArea();
            var rect = new Rectangle((int)u.marginPX, (int)(u.marginPX * 2 + u.iconPX), (int)(u.screenWidthPX - u.marginPX * 2), (int)(size + u.marginPX));
            shopArea.Initialize(rect, true, false);
            for (int k = 0; k < sh.GetOpenShopNum(); k++)
            {
                int i = sh.GetOpenShopNo(k);
                var btn = new ButtonObject();
                var src = Utils.ContentLoad<Texture2D>(sh.GetShopIcon(i));
                var sca = size / src.Height;
                btn.Initialize(src, new Rectangle(0, 0, (int)(sca * src.Width), (int)size), true);
                btn.SelectedColor = Color.Gray;
                // Each banner is keyed by its shop number rather than its place in the row, so the
                // id read back in SELECT is a shop number.
                shopArea.AddButtonX(btn, i, false, sh.GetShopPrice(i));
            }
            if (sh.GetOpenShopNum() > 0)
            {
                // The first open shop starts selected; with no open shop nothing is selected and
                // shopNo is left as it was.
                shopArea.SetSelectedButton(0);
                shopNo = sh.GetOpenShopNo(0);
            }
        }

        //---------------------------------------------------------------------------------------------
        private void ChangeScene(SCENE next)
        {
            switch (next)
            {
                case SCENE.SELECT:
                    // Going back to SELECT removes the previous prize creature and returns the
                    // capsule to its idle phase.
                    if (prize != null)
                    {
                        prize.Deactivate();
                        prize = null;
                    }
                    this.gacha.Initialize();
                    this.gacha.SetPhase(0);
                    break;
                case SCENE.GACHA:
                    this.gacha.SetPhase(1);
                    this.timer = GACHA_TIME;
                    break;
                case SCENE.RESULT:
                    // The result scene breaks the capsule with the fragment signal and zero Hp,
                    // and spawns the won creature at the origin. A first-time item plays a
                    // different sound.
                    this.gacha.Notify(CreatureBase.SIGNAL.FRAGMENT, this.gacha.GetCenterPosition(), 1f);
                    this.gacha.SetPhase(2);
                    this.gacha.Hp = 0;
                    prize = new GachaCreature(prizeName);
                    prize.SetPosition(Vector3.Zero);
                    prize.UpdateTranslation();
                    this.AddCreature(prize);
                    Game1.instance.SePlay(prizeNew ? Game1.SES.GACHANEW : Game1.SES.GACHA);
                    break;
                case SCENE.COLLECTION:
                    // The file menu opens in shop-load mode on the selected shop, and Update
                    // returns to SELECT once the menu is no longer enabled.
                    fileMenu.Initialize(FileMenu.MODE.SHOP_LOAD, 3, false, true, false, false, shopNo);
                    break;
                case SCENE.EXIT:
                    // EXIT only sets the game-state signal toward the title.
                    Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToTitle;
                    break;
            }
            this.scene = next;
        }

        //---------------------------------------------------------------------------------------------
        // ガチャを回す: コインを払って、出たアイテムを所持にする（コインが足りなければ回さない）
        public bool StartGacha()
        {
            Shop sh = Game1.instance.shop;
            CoinChecker coin = Game1.instance.coin;

            // These are the conditions that enable the button in SELECT. If any fails, or the shop
            // returns a non-zero stat, the method returns false and the scene does not change.
            if (shopNo < 0 || !sh.IsShopItemReady(shopNo) || !coin.IsCoinChecked())
            {
                return false;
            }
            if (coin.GetCoinNum() < sh.GetShopPrice(shopNo))
            {
                return false;
            }
            ApiGachaResult ret = sh.GetGachaResult(sh.GetShopSeries(shopNo));
            if (ret.stat != 0)
            {
                return false;
            }
            // The coin count is taken from the result rather than worked out here by taking off
            // the price.
            coin.SetCoin(ret.coin);

            prizeName = ret.cname;
            // prizeNew is decided from the count held before SetItemNum stores the new one.
            prizeNew = (sh.HasItem(shopNo, ret.listNo) == 0);
            sh.SetItemNum(shopNo, ret.listNo, ret.num);

            // load false returns the in-memory array, the one SetGacha stored, so the OR below
            // changes it in place.
            int[] pg = Game1.instance.preference.GetGacha(false);
            // Each shop keeps one int of bits, one per list number: listNo 3 gives mask 8. The
            // Preference is saved only when a bit first turns on and the count is non-zero.
            int hData = 1 << ret.listNo;
            if ((pg[shopNo] & hData) == 0 && ret.num != 0)
            {
                pg[shopNo] = pg[shopNo] | hData;
                Game1.instance.preference.SetGacha(pg);
                Game1.instance.preference.SaveData();
            }

            this.ChangeScene(SCENE.GACHA);
            return true;
        }

        //---------------------------------------------------------------------------------------------
        public override void Update(GameTime gameTime)
        {
            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            Shop sh = Game1.instance.shop;

            // The timer runs down in every scene but is read only in GACHA.
            if (this.timer > 0)
            {
                this.timer -= deltaTime;
            }

            // Close and the gamepad Back button leave from every scene except the collection
            // browser, where the file menu takes the input, and EXIT itself.
            if (this.scene != SCENE.COLLECTION && this.scene != SCENE.EXIT)
            {
                if (closeBtn.Update() != null)
                {
                    closeBtn.ClearSelectedItem();
                    this.ChangeScene(SCENE.EXIT);
                }
                GamePadState gamePadStat = Game1.instance.padStatus;
                if ((gamePadStat.IsConnected) && (gamePadStat.IsButtonDown(Buttons.Back)))
                {
                    this.ChangeScene(SCENE.EXIT);
                }
            }

            TouchStatus tStat = Game1.instance.touchStatus;
            Vector2 pos;
            switch (this.scene)
            {
                case SCENE.INIT:
                    if (sh.IsShopReady)
                    {
                        InitShopArea();
                        this.ChangeScene(SCENE.SELECT);
                    }
                    else if (sh.IsShopError && !Game1.instance.isOpenMDialog())
                    {
                        Game1.instance.SetMDialog(new ConfirmDialog(
                            Resource.String.ui_text_mdialog_common_comment,
                            Resource.String.ui_text_mdialog_err_unknown,
                            Resource.String.ui_text_mdialog_err_shop_load,
                            0,
                            () => { this.ChangeScene(SCENE.EXIT); },
                            null,
                            false
                            ));
                    }
                    break;
                case SCENE.SELECT:
                    shopArea.Update();
                    if (shopArea.GetSelectedButton(out int sel) != null)
                    {
                        shopNo = sel;
                    }
                    // Enable is worked out again every frame, so changes in coins or shop
                    // readiness show on the button at once.
                    gachaButton.Enable = shopNo >= 0 && sh.IsShopItemReady(shopNo) && Game1.instance.coin.IsCoinChecked()
                        && Game1.instance.coin.GetCoinNum() >= sh.GetShopPrice(shopNo);
                    if (tStat.TapStat(out pos))
                    {
                        // If StartGacha returns false the scene stays at SELECT; the result is not
                        // checked here.
                        if (gachaButton.Contains(pos))
                        {
                            gachaButton.pushed(0.1f, true);
                            StartGacha();
                        }
                        else if (collectionButton.Contains(pos))
                        {
                            collectionButton.pushed(0.1f, true);
                            this.ChangeScene(SCENE.COLLECTION);
                        }
                    }
                    break;
                case SCENE.GACHA:
                    if (this.timer <= 0)
                    {
                        this.ChangeScene(SCENE.RESULT);
                    }
                    break;
                case SCENE.RESULT:
                    if (tStat.TapStat(out pos))
                    {
                        this.ChangeScene(SCENE.SELECT);
                    }
                    break;
                case SCENE.COLLECTION:
                    fileMenu.Update(deltaTime);
                    if (!fileMenu.Enabled)
                    {
                        this.ChangeScene(SCENE.SELECT);
                    }
                    break;
            }

            base.Update(gameTime);
            camera.Update(gameTime);
        }

        //---------------------------------------------------------------------------------------------
        public override void Draw(int phase)
        {
            // Phase 0 calls Cancel(0) on the stage loader outside INIT and COLLECTION; phase 1
            // clears to the background colour; other phases draw the collection menu, or the
            // buttons, coins, shop banners and close button.
            if (phase == 0)
            {
                if (this.scene != SCENE.INIT && this.scene != SCENE.COLLECTION)
                {
                    Game1.instance.stageLoader.Cancel(0);
                }
            }
            else if (phase == 1)
            {
                Game1.instance.GraphicsDevice.Clear(this.backgroundColor);
            }
            else if (this.scene == SCENE.COLLECTION)
            {
                fileMenu.Draw();
            }
            else
            {
                SpriteBatch sb = Game1.instance.spriteBatch;
                sb.Begin();
                if (this.scene == SCENE.SELECT)
                {
                    gachaButton.Draw(sb);
                    collectionButton.Draw(sb);
                }
                fileMenu.DrawCoin(sb);
                sb.End();

                if (shopArea != null && this.scene == SCENE.SELECT)
                {
                    shopArea.Draw();
                }
                closeBtn.Draw();
            }

            // The stage's creatures are not drawn while the collection menu has the screen.
            if (this.scene != SCENE.COLLECTION)
            {
                base.Draw(phase);
            }
        }
    }
}
