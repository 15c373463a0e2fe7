/*
 * Runs the game as a MonoGame Android Game. It holds shared services that other classes reach
 * through the static instance: the camera, effects, sounds, songs, preferences, input, the
 * recorder and the current stage. Each Update reads input, updates the root menus, and applies
 * queued state signals after a short fade. It then rebuilds the voxel draw list through the stage
 * and the object controller. Draw renders the stage in layered passes interleaved with the stage
 * loader, with optional shadow-map and high-quality blend passes, and draws menus last. It also
 * draws text from a 16-column bitmap font, holds at most one modal dialog and passes window
 * orientation changes on to the Android activity.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Android.Content;
using Android.Content.PM;
using System.Collections.Generic;

using System.IO;
using Android.App;
using Android.OS;
using Android.Hardware.Camera2;


namespace VelroRa
{
	public class Game1 : Microsoft.Xna.Framework.Game
	{
        /// <summary>
        /// Assigned in the constructor, so the most recently constructed Game1 is the one every
        /// other class reaches through it.
        /// </summary>
        public static Game1 instance;

		/// <summary>
		/// Cast to int for UpdateOrder in AddComponent, so Compo (0) updates before Main (1) and
		/// Debug1 (2).
		/// </summary>
		protected enum UpOrder
		{
			Compo,
			Main,
			Debug1,
		};
        /// <summary>
        /// The same numbering becomes DrawOrder for drawable components in AddComponent.
        /// </summary>
        protected enum DrOrder
        {
            Compo,
            Main,
            Debug1,
        };

		GraphicsDeviceManager graphics;
		public Camera camera;

		public BasicEffect noLightningEffect;
		public MyEffect effect;

		VoxelObjectController vObjController = new VoxelObjectController(VoxelObjectController.OBJECT_MAX);

		DrawVoxelController dVoxelController = new DrawVoxelController(40000);

		private Texture2D defaultTexture;
		private Texture2D fontTexture;

        public const int FLOOR_ZOOM = 20;
        public const int SAVEDATA_VERSION = 1;
        public const string URL_FILE_SAVE = "app_file_save.php";
        public const string URL_FILE_LOAD = "app_file_load.php";

		public Texture2D GetFontTexture(int t = 0)
		{
			return fontTexture;
		}

		public VoxelObjectController voxelObjectController
		{
			get
			{
				return vObjController;
			}
		}

		/// <summary>
		/// Stages and objects call this during Update. The list is emptied near the top of each
		/// game-logic update and drawn by several passes in Draw, so a model appears only in frames
		/// in which it was added again.
		/// </summary>
		public void AddDrawModel(Matrix world, IVoxel model, VoxelObjectBase obj)
		{
			dVoxelController.AddDrawList(world, model, obj);
		}

		public StageBase stage { get; private set; }

		private SoundEffect[] ses;
		public Preference preference { get; private set; }
		private Song[] songs;

		public CoreHeart coreHeart;

		/// <summary>
		/// Counts consecutive updates whose elapsed time exceeded half a second. Any faster update
		/// resets it to 0.
		/// </summary>
		private int slowCount = 0;

		public Utils util { get; private set; }

		public Random rnd { get; private set; }


		//min以上max以下
		public int getRand(int a, int b)
		{
			// The arguments may come in either order; they are swapped so that a is the smaller.
			// Adding 1 to b makes the upper bound inclusive for Random.Next. Example: getRand(5,
			// 2) becomes Next(2, 6) and returns 2, 3, 4 or 5.
			if (a > b)
			{
				int tmp = a;
				a = b;
				b = tmp;
			}
			return instance.rnd.Next(a, b + 1);
		}

		//指定した確率でtrueが返る
		//100で１００％
		public bool randPercent(int p)
		{
			// Next(0, 100) yields 0 to 99. So p = 30 is true for the 30 values 0 to 29, p <= 0 is
			// never true, and p >= 100 is always true.
			return instance.rnd.Next(0, 100) < p;
		}



        public StageLoader stageLoader;
        public TouchStatus touchStatus { get; private set; }
        public GamePadState padStatus { get; private set; }
        public FactoryEmitterParticle particleFactory { get; private set; }
		public ControllerFactory controllerFactory { get; private set; }


        //広告制御
        public VideoAd ads { get; private set; }

        public Recorder videoRecorder { get; private set; }

        public CameraCaptureSession captureSession { get; private set; }


        public bool IsLollipop
        {
            get
            {
                // True from API level 21 (Android 5.0) upward.
                if ((int)Build.VERSION.SdkInt>= 21)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool IsKitKat
        {
            get
            {
                // True from API level 19 (Android 4.4) upward.
                if ((int)Build.VERSION.SdkInt >= 19)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool IsNugat
        {
            get
            {
                // True from API level 24 (Android 7.0) upward.
                if ((int)Build.VERSION.SdkInt >= 24)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }


        //***** 状態遷移　***********************
		private List<MenuObject> menuList;

		//ゲーム状態遷移
		private List<EnumGameStateSignal> gameStateSignalList = new List<EnumGameStateSignal>();
		//状態遷移時間稼ぎ用
		private IMDialog mDialog = null;
		/// <summary>
		/// 0 means no transition is running. A positive value is the seconds left in the fade
		/// before the current stage is closed and the queued signals are applied.
		/// </summary>
		private float stateTransTime = 0f;
		private Shop shop_;

		public Shop shop
		{
			get
			{
				// Created lazily on the first read.
				if (shop_ == null)
				{
					shop_ = new Shop();
				}
				return shop_;
			}
			set
			{
				// The assigned value is ignored. Any assignment drops the cached Shop, so the next
				// read builds a new one.
				shop_ = null;
			}
		}


		public EnumGameStateSignal gameStateSignal
		{
			set
			{
				// Write-only: each signal is queued at most once. All queued signals are applied
				// together when the transition countdown in Update runs out.
				if (!gameStateSignalList.Contains(value))
				{
					gameStateSignalList.Add(value);
				}
			}
		}

        //config
        public ModelSingleBlockGlobal modelSingleBlockGlobal;

		//sprite

		public SpriteBatch spriteBatch;
		public Texture2D wakuTex;
		public Texture2D whiteTex;

		/// <summary>
		/// True only while Draw renders the shadow-map pass, so code called during that pass can
		/// tell it apart.
		/// </summary>
		public bool shadow = false;

        public string CallAtCid = "";

        public CoinChecker coin = new CoinChecker();

		//ゲーム開始時一度だけ呼ばれる
                
		public Game1(Android.Content.Context ctx)
		{

            // Set first so the objects built below, and everything created later, can reach the
            // game through Game1.instance.
            instance = this;

			graphics = new GraphicsDeviceManager(this);
			Content.RootDirectory = "Content";

			graphics.IsFullScreen = true;
            graphics.SupportedOrientations = DisplayOrientation.Portrait;


            // The back buffer is sized from the window's client bounds as they are at
            // construction.
            graphics.PreferredBackBufferWidth = Window.ClientBounds.Width;
            graphics.PreferredBackBufferHeight = Window.ClientBounds.Height;

            util = new Utils();

			rnd = new Random();
            preference = new Preference();
            // Ads are created only when StandaloneMode.Limit() is false. Otherwise ads stays null.
            if (!StandaloneMode.Limit())
            {
                ads = new VideoAd();
            }




            menuList = new List<MenuObject>();

			touchStatus = new TouchStatus();

			// Fixed-step target of 30 updates per second, about 0.033 s per update.
			TargetElapsedTime = TimeSpan.FromSeconds(1.0/30);



			//自席のゲームデータが無い場合作成する
			if (preference.GetUserID(false) == 0)
			{
				// Local file slot 0 is seeded from the bundled asset only when no user ID is
				// stored (GetUserID(false) returns 0) and the file is absent. An empty asset
				// string leaves no file written.
				string fname = Utils.MakeFileNameInFile(0);
				if (!File.Exists(fname))
				{
					string srcdataProfile = VelroRa.FileMenu.LoadfromAssetDirect("an/bear.txt");
					if (srcdataProfile != "")
					{
						File.WriteAllText(fname, srcdataProfile, System.Text.Encoding.UTF8);
					}
				}
			}


		}

		protected void AddComponent(Microsoft.Xna.Framework.GameComponent component, UpOrder updateOrder, DrOrder drawOrder)
		{
             // Enum values become integer orders. Only DrawableGameComponent has DrawOrder, so
             // plain components get just UpdateOrder.
             component.UpdateOrder = (int)updateOrder;
             DrawableGameComponent dgc = component as DrawableGameComponent;
             if (null != dgc)
             {
                 dgc.DrawOrder = (int)drawOrder;
             }
             Components.Add(component);
		}

		//*******
		// Initialize
		//******
		protected override void Initialize()
		{
			// The camera starts 20 units along negative Y, looking at the origin with Z up. It is
			// built before base.Initialize, which in MonoGame initializes components and calls
			// LoadContent.
			camera = new Camera(graphics.GraphicsDevice,
				new Vector3(0, -20, 00), Vector3.Zero, Vector3.UnitZ);

            //コンポーネント初期化
            base.Initialize();
            // Runs after content has loaded; CloseStage resets the stack again on every stage
            // change.
            vObjController.InitObjectStack();



            // Size changes refresh window metrics, root menus and the camera projection.
            // Orientation changes are forwarded to the activity.
            Window.ClientSizeChanged += OnClientSizeChanged;
            stateTransTime = 0;

            Window.OrientationChanged += OnOrientationChanged;



        }

		//********
		//LoadGraphicsConten
		//********
		protected override void LoadContent()
		{
			spriteBatch = new SpriteBatch(GraphicsDevice);

            // This effect provides the shadow-map, normal-map and HQ blend techniques that Draw
            // switches between; the font texture is also handed to it below.
            effect = MyEffect.LoadEffect(base.Content);
            noLightningEffect = new BasicEffect(GraphicsDevice);


            defaultTexture = Utils.ContentLoad<Texture2D>("voxeltex");
			fontTexture = Utils.ContentLoad<Texture2D>("font");
			effect.FontTexture = fontTexture;

			effect.DirectionalLight = new Vector3(0, 1, 0);

			stageLoader = new StageLoader();

            modelSingleBlockGlobal = new ModelSingleBlockGlobal();
            modelSingleBlockGlobal.Initialize();

            // Counter-clockwise triangles are culled, so faces meant to be seen must wind
            // clockwise on screen.
            RasterizerState rasterizerState = RasterizerState.CullCounterClockwise;

			GraphicsDevice.RasterizerState = rasterizerState;
            wakuTex = Utils.ContentLoad<Texture2D>("corner");


            // A 1x1 white texture stretched over a rectangle gives a solid fill. Draw uses it as
            // the full-screen quad for the HQ 2D pass.
            whiteTex = new Texture2D(instance.GraphicsDevice, 1, 1);
			whiteTex.SetData(new Color[] { Color.White });

			particleFactory = new FactoryEmitterParticle();
			controllerFactory = new ControllerFactory();

			coreHeart = new CoreHeart();

			// Both arrays are sized by their NUM member, and every SES and SONGS member before NUM
			// is loaded here. A new member left unloaded would leave a null slot that SePlay or
			// SongPlay would then index.
			ses = new SoundEffect[(int)SES.NUM];
			ses[(int)SES.CURSOR] =Utils.ContentLoad<SoundEffect>("se/cursor8");
			ses[(int)SES.CANCEL] =Utils.ContentLoad<SoundEffect>("se/cancel1");
			ses[(int)SES.BONUS] = Utils.ContentLoad<SoundEffect>("se/decision24");
			ses[(int)SES.GACHA] = Utils.ContentLoad<SoundEffect>("se/gacha");
            ses[(int)SES.HYUN] = Utils.ContentLoad<SoundEffect>("se/hyun1");
            ses[(int)SES.GACHANEW] = Utils.ContentLoad<SoundEffect>("se/gachanew");
			ses[(int)SES.REC] = Utils.ContentLoad<SoundEffect>("se/decision7");
            ses[(int)SES.PUNCH] = Utils.ContentLoad<SoundEffect>("se/punch-middle2");
            ses[(int)SES.HIGHSPEED] = Utils.ContentLoad<SoundEffect>("se/highspeed-movement1");
            ses[(int)SES.GRAP] = Utils.ContentLoad<SoundEffect>("se/grap1");
            ses[(int)SES.FLAME] = Utils.ContentLoad<SoundEffect>("se/magic-flame1");
            songs = new Song[(int)SONGS.NUM];
            songs[(int)SONGS.PLAYING] = Utils.ContentLoad<Song>("bgm/rodeo");
            songs[(int)SONGS.CLEAR] = Utils.ContentLoad<Song>("bgm/clear");
            songs[(int)SONGS.WAKUWAKU] = Utils.ContentLoad<Song>("bgm/wakuwaku");
            songs[(int)SONGS.READY] = Utils.ContentLoad<Song>("bgm/ready");
            songs[(int)SONGS.ORBITS] = Utils.ContentLoad<Song>("bgm/orbits");
            songs[(int)SONGS.LETS_STUDY] = Utils.ContentLoad<Song>("bgm/lets_study");
            // Applied last, after all sounds and songs are loaded.
            preference.ApplyConfig();
        }

		protected override void UnloadContent()
		{
		}

		public void InitMenu()
		{
			menuList.Clear();
		}

		public void AddRootMenu(MenuObject mn)
		{
			menuList.Add(mn);
		}

		public void RemoveRootMenu(MenuObject mn)
		{
			// The menu must be in the list. If it is not found, the index stays -1 and RemoveAt
			// throws ArgumentOutOfRangeException. Only the first matching entry is removed.
			int i = -1;
			for (int loop = 0; loop < menuList.Count; loop++)
			{
				if (menuList[loop] == mn)
				{
					i = loop;
					break;
				}
			}
			menuList.RemoveAt(i);
		}

		public void RecalcRootMenu()
		{
			// Called after a window size change so each root menu recomputes its position.
			for (int loop = 0; loop < menuList.Count; loop++)
			{
				menuList[loop].RecalcPosition();
			}
		}

		protected void CloseStage()
		{
			// Update calls this between stages, after the fade-out and before the next stage is
			// constructed. Particles, objects, root menus, cached creatures and any message of the
			// old stage are cleared before the new stage exists.
			if (stage != null)
			{
				stage.Close();
				stage = null;
			}

            if(videoRecorder!=null)
            {
                // The recorder is stopped but kept, so StartRecording can reuse it.
                videoRecorder.Stop();
            }

            particleFactory.ClearAll();
			vObjController.InitObjectStack();
			InitMenu();
            CreatureFactory.ClearCache();
            util.CloseMessage();

            GC.Collect();
        }



		//**************
		public UserData userData 
		{
			get
			{
				// Reads the login data held by the hosting activity, which must be an Activity1.
				// UserData is a struct, so the getter returns a copy; callers can read its fields
				// but cannot change the stored data through it.
				return ((Activity1)(Microsoft.Xna.Framework.Game.Activity)).userData;
			}
		}

		public struct UserData
        {
            internal int userID;
            internal string sessionID;
            internal string cID;
        }

        /// <summary>
        /// Seconds since the previous update. It is set at the top of Update and drives the
        /// slow-frame check and the transition countdown.
        /// </summary>
        public float deltaTime;
		protected override void Update(GameTime gameTime)
		{
            deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;


            // Input is read first so that menus and the stage see this update's touch and pad
            // state.
            touchStatus.Update(gameTime);
			padStatus = GamePad.GetState(PlayerIndex.One);


            //初回
            if (null == stage)
            {
                {
                    // On the first update there is no stage yet, so the title stage is created and
                    // initialized directly, without a fade.
                    stageLoader.Start(17, null, 0);
                    stage = new StageTitle();
                    stage.Initialize();
                }
            }

            if (menuList.Count > 0)
			{
				for (int loop = 0; loop < menuList.Count; loop++)
				{
					// A non-null return is the chosen entry. It is passed to the stage and the
					// whole menu tree is closed from its root. Menus run even on updates skipped
					// as slow below.
					MenuObject mn = menuList[loop].Update();
					if (mn != null)
					{
						stage.MenuSelected(mn);
						mn.GetRoot().CloseMenu(false);
					}
				}
			}

			// Updates longer than 0.5 s count as slow. For the first nine in a row only the base
			// components update and the game logic is skipped; from the tenth on it runs anyway.
			// Example: after a 2 s stall, deltaTime is 2.0, slowCount becomes 1 and the update
			// returns early.
			if (deltaTime > 0.5f)
			{
				slowCount++;
				if (slowCount < 10)
				{
					base.Update(gameTime);
					return;
				}
			}
			else
			{
				slowCount = 0;
			}

			//フレームワーク班
			//ほんとは状態ごとに個別のゲームコンポーネントに振り分けたいが、そうなると、状態遷移フェードで、微妙にUpdate間隔がずれたりしそうだ

			//シグナル受信
			if (gameStateSignalList.Count > 0)
			{
				//前のやつが残っていたら時間つぶして、フェードアウト
				if (stateTransTime == 0)
				{
					// Starts a 0.2 s fade together with the loader's transition. The countdown
					// begins in this same update, so at 30 updates per second it lasts about six
					// updates. Signals queued during the countdown join the same batch.
					stateTransTime = 0.2f;
					stageLoader.Start(3, null, 0);
				}


                if (stateTransTime > 0)
                {
                    stateTransTime -= deltaTime;
                    //フェードアウト終わったら前の状態を消去して、切り替え
                    if (stateTransTime <= 0)
                    {
                        stateTransTime = 0;
                        CloseStage();
                        // Iterates a copy because each signal is removed from the list inside the
                        // loop. Every signal is applied in queue order and each new stage is
                        // initialized, and the stage set by the last signal is the one kept.
                        foreach (EnumGameStateSignal ei in gameStateSignalList.ToArray())
                        {
                            switch (ei)
                            {
                                case EnumGameStateSignal.ChangeToTitle:
                                    {
                                        stage = new StageTitle();
                                    }
                                    break;
                                case EnumGameStateSignal.ChangeToStageEditModel:
                                    {
                                        stage = new StageEditModel();
                                    }
                                    break;
                                case EnumGameStateSignal.ChangeToStageSetting:
                                    {
                                        stage = new StageSetting();
                                    }
                                    break;
                                case EnumGameStateSignal.ChangeToStageGarden:
                                    {
                                        stage = new StageGarden();

                                    }
                                    break;
                                case EnumGameStateSignal.ChangeToStageFriends:
                                    {
                                        stage = new StageFriends();

                                    }
                                    break;
                                case EnumGameStateSignal.ChangeToStageGardenView:
                                    {
                                        stage = new StageGardenMulti();

                                    }
                                    break;
                                case EnumGameStateSignal.ChangeToStageGacha:
                                    {
                                        stage = new StageGacha();

                                    }
                                    break;
                                case EnumGameStateSignal.ChangeToStageFrog:
                                    {
                                        stage = new StageFrog();

                                    }
                                    break;
                                case EnumGameStateSignal.ChangeToStageBattleField:
                                    {
                                        stage = new StageBattleField();
                                    }
                                    break;
                                case EnumGameStateSignal.ChangeToStageRogue:
                                    {
                                        stage = new StageRogue();
                                    }
                                    break;
                                case EnumGameStateSignal.ChangeToStageRun:
                                    {
                                        stage = new StageRun();
                                    }
                                    break;
                                case EnumGameStateSignal.ChangeToStageEditMap:
                                    {
                                        stage = new StageGardenEdit();
                                    }
                                    break;
                                case EnumGameStateSignal.ChangeToTest:
                                    {
                                        // Builds the same stage type as ChangeToStageGardenView.
                                        stage = new StageGardenMulti();
                                    }
                                    break;
                            }
                            if (null != stage)
                            {
                                stage.Initialize();
                            }
                            gameStateSignalList.Remove(ei);
                        }
                    }
                }
            }

			// The draw list is rebuilt on every logic update; the stage and object updates below
			// add models through AddDrawModel.
			dVoxelController.ClearDrawList();

			stageLoader.Update(gameTime);
            // Order matters: the stage updates before the object controller moves objects, and hit
            // tests run on the moved objects. The camera updates after both.
            stage.Update(gameTime);

			vObjController.Update((float)gameTime.ElapsedGameTime.TotalSeconds);

			stage.ExecuteHitTest();
            

			camera.Update(gameTime);


            if (videoRecorder != null)
            {
                videoRecorder.Update(gameTime);
            }
            if (util.messageEnabled)
            {
                util.MessageUpdate();
            }

			base.Update(gameTime);


		}


		protected override void Draw(GameTime gameTime)
		{

			// Depth and sampler states are reset each frame because SpriteBatch passes from the
			// previous frame may have changed them.
			GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

            Matrix projection = camera.ProjectionMatrix;
			Matrix view = camera.ViewMatrix;

			effect.AmbientLightColor = new Vector3(0.6f, 0.6f, 0.6f);
			effect.Projection = projection;
			effect.View = view;
			effect.Texture = defaultTexture;
			effect.CameraPosition = camera.CameraPosition;
			effect.SetUpLightMatrix(GraphicsDevice, camera);

			effect.SetFogParam(camera.CameraPosition, 250, 800);

            //プロジェクション行列、ビュー行列
            noLightningEffect.Projection = projection;
			noLightningEffect.View = view;

            if (null != stage)
            {
                // Layer 0 lets the stage draw before the 3D voxel passes.
                stage.Draw(0);
            }


            // With shadow-map support, objects and the draw list render between
            // SetShadowRenderTarget(true) and SetShadowRenderTarget(false), and shadow is true for
            // exactly that span. Without it, only the objects are drawn here.
            if (effect.ShadowMapSupport)
			{
                shadow = true;

				//メインのターゲットに書き込み
				effect.SetShadowRenderTarget(GraphicsDevice, true);
                vObjController.Draw();

                dVoxelController.Draw(effect.EffectShadowMap);


                //サブのデフォルトターゲット
                effect.SetShadowRenderTarget(GraphicsDevice, false);
                shadow = false;
            }
			else
			{
				//メインのターゲットに書き込み
				vObjController.Draw();

			}

            // The HQ path needs both features. It draws the draw list once into the normal-map
            // target and again with the blend technique, and then skips the later blended draw
            // after stage layer 1.
            if(effect.HQRenderSupport && effect.ShadowMapSupport)
            {
                //サブを求めるためにまず法線レンダリング
                effect.SetNormalMapRenderTarget(GraphicsDevice, true);
                dVoxelController.Draw(effect.EffectNormalMap);


                
                effect.SetNormalMapRenderTarget(GraphicsDevice, false);

                
                //ブレンドして描く
                effect.SetDrawTechique(GraphicsDevice, true);
                dVoxelController.Draw(null);



                //HQレンダー無効に戻す
                effect.SetDrawTechique(GraphicsDevice, false);

                
            }

            // Loader and stage layers alternate (loader 0, stage 1, loader 1, stage 2, loader 2).
            // Depth state is reset after each stage layer, so the next layer starts from default
            // depth testing.
            stageLoader.Draw(0);

            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            //2DCOMPO
            if (null != stage)
            {
                stage.Draw(1);
                GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            }


            //ブレンドしたやつをまとめて書き
            if (!(effect.HQRenderSupport && effect.ShadowMapSupport))
            {
                // Without the HQ path, the blended draw list is drawn here, after 2D layer 1
                // rather than before it.
                effect.SetDrawTechique(GraphicsDevice, true);

                dVoxelController.Draw(null);


                effect.SetDrawTechique(GraphicsDevice, false);
            }
            else
            {
                //その前後にblendmap使った処理を
                EffectTechnique ett = effect.CurrentTechnique;
                // The HQ composite draws one screen-sized white quad through the HQRender2D
                // technique, with the normal target size as a parameter. The previous technique is
                // saved above and restored after the quad.
                effect.CurrentTechnique = effect.EffectHQRender2D;
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, effect.effect);
                effect.FxVectParam1 = effect.normalTargetSize;
                Rectangle rect;
                rect.X = 0;
                rect.Y = 0;
                rect.Width = (int)instance.util.screenWidthPX;
                rect.Height = (int)instance.util.screenHeightPX;

                spriteBatch.Draw(instance.whiteTex, rect, Color.White);
                spriteBatch.End();



                //ブレンドの抜きパスを構築
                effect.CurrentTechnique = ett;
                spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null);
                // The normal target and the temporary screen target are then drawn as quarter-size
                // images side by side at the top left. Example: on a 1080x1920 screen each is
                // 270x480, and the second starts at x = 270.
                rect.Width = (int)instance.util.screenWidthPX / 4;
                rect.Height = (int)instance.util.screenHeightPX / 4;
                spriteBatch.Draw(effect.normalTarget, rect, Color.White);

                rect.X = rect.Width;
                spriteBatch.Draw(effect.tempScreenTarget, rect, Color.White);

                spriteBatch.End();


            }


            stageLoader.Draw(1);

            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            //2DCOMPO
            if (null != stage)
            {
                stage.Draw(2);
                GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            }

            stageLoader.Draw(2);



            //プレーヤー用コマンド画面の描画
            if (menuList.Count > 0)
			{
				// All root menus draw before any submenu, so every submenu appears above all root
				// menus.
				for (int loop = 0; loop < menuList.Count; loop++)
				{
					menuList[loop].Draw();
				}
				for (int loop = 0; loop < menuList.Count; loop++)
				{
					menuList[loop].DrawSubMenu();
				}
			}

            //FPS計測
            fpsFrameCount++;
            fpsTimer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            if (fpsTimer >= 1000)
            {
                fpsFrameCount = 0;
                fpsTimer -= 1000;
            }



            base.Draw(gameTime);



		}

            int fpsFrameCount = 0;
            float fpsTimer = 0;
            /// <summary>
            /// Draws text from the bitmap font, a grid of 16 columns of 32-pixel cells sampled at
            /// 31x31. Position and size are in DP and converted through util. A tab toggles the
            /// alternate glyph set, which lies 96 cells (six rows) further on, and characters
            /// outside 32 to 127 draw as '*'. Example: 'A' (65) becomes cell 33, column 1 row 2,
            /// source (32, 64); in the alternate set it becomes cell 129, source (32, 256).
            /// </summary>
            public void DrawSpriteString(SpriteBatch s, Vector2 pos, String str, float sizeDP, Color color)
            {

                bool ctrlOn = false;
                Rectangle sRect;
                sRect.Width = 31;
                sRect.Height = 31;
                Rectangle posRect;

                posRect.X = (int)util.DPtoPix(pos.X);
                posRect.Y = (int)util.DPtoPix(pos.Y);
                posRect.Width = (int)util.DPtoPix(sizeDP);
                posRect.Height = posRect.Width;
                for (int loop = 0; loop < str.Length; loop++)
                {

                    int num = str[loop];
                    if (num == '\t')
                    {
                        ctrlOn = !ctrlOn;
                        continue;
                    }
                    if (num < 32 || num > 127)
                    {
                        num = '*';
                    }
                    num -= 32;
                    if (ctrlOn) num += 96;

                    sRect.X = (num % 16) * 32;
                    sRect.Y = (num / 16) * 32;

                    s.Draw(fontTexture, posRect, sRect, color);
                    // Each glyph advances by its width plus width/31 pixels of gap, so a 62-pixel
                    // glyph advances 64.
                    posRect.X += posRect.Width + (posRect.Width / sRect.Width);
                }

            }

        /// <summary>
        /// Pixel-based variant with no gap between glyphs. halfsize halves only the width, giving
        /// narrow glyphs at full height. Cell mapping and the tab rule match DrawSpriteString.
        /// </summary>
        public void DrawSpriteStringPX(SpriteBatch s, Vector2 pos, String str, float sizePX, Color color, bool halfsize = false)
        {

            bool ctrlOn = false;
            Rectangle sRect;
            sRect.Width = 31;
            sRect.Height = 31;
            Rectangle posRect;

            posRect.X = (int)pos.X;
            posRect.Y = (int)pos.Y;
            posRect.Width = halfsize ? (int)(sizePX / 2) : (int)sizePX;
            posRect.Height = (int)sizePX;
            for (int loop = 0; loop < str.Length; loop++)
            {

                int num = str[loop];
                if (num == '\t')
                {
                    ctrlOn = !ctrlOn;
                    continue;
                }
                if (num < 32 || num > 127)
                {
                    num = '*';
                }
                num -= 32;
                if (ctrlOn) num += 96;

                sRect.X = (num % 16) * 32;
                sRect.Y = (num / 16) * 32;

                s.Draw(fontTexture, posRect, sRect, color);
                posRect.X += posRect.Width;
            }

        }
        public void DrawSpriteStringPXWithShadow(SpriteBatch s, Vector2 pos, String str, float sizePX, Color color, Color shadow, int size = 2, bool halfsize = false)
        {

            Vector2 pos2 = pos;
            // The shadow copy is offset right and down by sizePX/31 times size; sizePX 62 with
            // size 2 gives 4 pixels. It is drawn first so the main text lands on top.
            pos2.X += (sizePX / 31) * size;
            pos2.Y += (sizePX / 31) * size;
            DrawSpriteStringPX(s, pos2, str, sizePX, shadow, halfsize);
            DrawSpriteStringPX(s, pos, str, sizePX, color, halfsize);

        }

        /// <summary>
        /// Number variant without tab handling. '.' (cell 14) is drawn from the middle 16 pixels of
        /// its cell into half the glyph width. Example: at width 62 the point is 31 wide and
        /// advances 31 + 2 = 33.
        /// </summary>
        public void DrawSpriteNum(SpriteBatch s, Vector2 pos, String str, float sizeDP, Color color)
        {

            Rectangle sRect;
            sRect.Width = 31;
            sRect.Height = 31;
            Rectangle posRect;

            posRect.X = (int)util.DPtoPix(pos.X);
            posRect.Y = (int)util.DPtoPix(pos.Y);
            posRect.Width = (int)util.DPtoPix(sizeDP);
            posRect.Height = posRect.Width;
            for (int loop = 0; loop < str.Length; loop++)
            {
                int num = str[loop];
                if (num < 32 || num > 127)
                {
                    num = '*';
                }
                num -= 32;
                sRect.X = (num % 16) * 32;
                sRect.Y = (num / 16) * 32;
                if (num == 14)
                {
                    int tmp = posRect.Width;
                    posRect.Width /= 2;
                    sRect.X += 8;
                    sRect.Width = 16;
                    s.Draw(fontTexture, posRect, sRect, color);
                    posRect.Width = tmp;
                    sRect.Width = 31;

                    posRect.X += posRect.Width / 2 + (posRect.Width / sRect.Width);
                }
                else
                {
                    s.Draw(fontTexture, posRect, sRect, color);
                    posRect.X += posRect.Width + (posRect.Width / sRect.Width);
                }
            }


        }

        public void DrawTitleString(SpriteBatch s, float x, float y, String str, float sizePX, Color color, Color shadow, int shadow_size, bool halfsize = false)
        {
            Rectangle rect;
            Vector2 pos;
            float size;
            // Glyph size is half of util.iconPX, and the text is centred on x inside a
            // cornflower-blue box padded by marginPX on every side. Example: iconPX 80 and length
            // 10 give size 40, text starting 200 left of x, and a box 400 plus two margins wide.
            float len = Utils.CountDrawLength(str) / (halfsize ? 2 : 1);

            float icon = util.iconPX;
            size = icon / 2;
            pos.X = x - (size * len / 2);
            pos.Y = y;
            rect.X = (int)(pos.X - util.marginPX);
            rect.Y = (int)(pos.Y - util.marginPX);
            rect.Width = (int)(size * len + util.marginPX * 2);
            rect.Height = (int)(size + util.marginPX * 2);

            util.DrawCornerRect(s, rect, Color.CornflowerBlue);


            DrawSpriteStringPXWithShadow(s, pos, str, size, color, shadow, shadow_size, halfsize);

        }


        /// <summary>
        /// Holds at most one modal dialog. While one is open, a new one is rejected and false is
        /// returned. Otherwise the dialog is stored and Initialize(null) is called on it.
        /// </summary>
        public bool SetMDialog(IMDialog dlg)
        {
            if (null != mDialog) return false;
            mDialog = dlg;
            mDialog.Initialize(null);
            return true;
        }

        public void RemoveMDialog()
        {
            // Dismisses the current dialog if there is one. The slot is cleared either way, so
            // SetMDialog accepts the next dialog.
            if (null != mDialog)
            {
                mDialog.Dismiss();
            }
            mDialog = null;
        }

        public bool isOpenMDialog()
        {
            if (null == mDialog) return false;
            return true;
        }




        public void AfterLoginUser()
        {
            // The preferences are written only when the stored user ID differs from the login ID.
            // When network use is allowed, reading the shop property creates the Shop if none
            // exists yet.
            int localID = instance.preference.GetUserID();
            int loginID = instance.userData.userID;
            if (localID != loginID)
            {
                instance.preference.SetUserID(instance.userData.userID);
                instance.preference.SaveData();
            }

            //ネットできない時は処理しない
            if (!StandaloneMode.Limit())
            {
                Shop shop = instance.shop;
            }

        }

		/// <summary>
		/// Each member indexes ses. NUM must stay last because it sizes the array.
		/// </summary>
		public enum SES
		{
			CURSOR,
			CANCEL,
			BONUS,
			GACHA,
            HYUN,
            GACHANEW,
            REC,
            PUNCH,
            HIGHSPEED,
            GRAP,
            FLAME,
            NUM,
		}

        /// <summary>
        /// Each member indexes songs. NUM must stay last because it sizes the array.
        /// </summary>
        public enum SONGS
        {
            PLAYING,
            CLEAR,
            WAKUWAKU,
            READY,
            ORBITS,
            LETS_STUDY,
            NUM,
        }

        public void SePlay(SES no, float volume = 1.0f)
        {
            // Plays only while the sound-effect setting is on. Pitch and pan of 0 are neutral, and
            // volume runs from 0 to 1.
            if (instance.preference.GetConfigSE(false))
            {
                ses[(int)no].Play(volume: volume, pitch: 0, pan: 0);
            }
        }

        public void SongPlay(SONGS no, bool repeating=false)
        {
            // IsRepeating is set before Play so the chosen song loops or plays once as requested.
            // MediaPlayer plays one song at a time, so this replaces any current song.
            MediaPlayer.IsRepeating = repeating;
            MediaPlayer.Play(songs[(int)no]);
        }
        public void SongStop()
        {
            MediaPlayer.Stop();
        }
        public void SongVolume(bool tf)
        {
            // true restores full volume; false mutes without stopping playback.
            if (tf)
            {
                MediaPlayer.Volume = 1;
            }
            else MediaPlayer.Volume = 0;

        }

        public void StartRecording()
        {
            // An existing recorder is reused, and its scale is read from preferences on each call.
            // If the permission check fails, the recorder is dropped, so IsRecording reports false
            // and RecordingTime returns 0.
            if (videoRecorder == null)
            {
                videoRecorder = new Recorder();
            }
            videoRecorder.Scale = preference.GetVideoScaling(false);
            if (!videoRecorder.CheckPermission())
            {
                videoRecorder = null;
            }
        }

        public void StopRecording()
        {
            // Stops but keeps the recorder, and Update keeps calling its Update while it exists.
            if (videoRecorder != null)
            {
                videoRecorder.Stop();
            }
        }

        public bool IsRecording()
        {
            if (videoRecorder == null || videoRecorder.IsRecording == false)
            {
                return false;
            }
            return true;
        }

        public float RecordingTime()
        {
            if (videoRecorder == null)
            {
                return 0;
            }
            return videoRecorder.Timer;
        }

        public void UnlockOrientation()
        {
            // Allows both landscape directions and portrait, applied immediately.
            graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight | DisplayOrientation.Portrait;
            graphics.ApplyChanges();
        }

        public void LockOrientation()
        {

            // Returns to portrait both in MonoGame and in the activity's requested orientation,
            // then recomputes window metrics for the new size.
            graphics.SupportedOrientations = DisplayOrientation.Portrait;
            graphics.ApplyChanges();
            ((Activity)(Microsoft.Xna.Framework.Game.Activity)).RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            util.ReCalcWindowSize();
        }

        //回転してる時とかも
        void OnClientSizeChanged(object sender, System.EventArgs e)
        {
            // Window metrics are refreshed first, then root menus and the camera projection are
            // recomputed; this also runs when the screen rotates.
            util.ReCalcWindowSize();
            RecalcRootMenu();
            camera.CalcProjectionViewMatrix();
        }

        void OnOrientationChanged(object sender, System.EventArgs e)
        {
            // Maps the window orientation onto the activity: LandscapeLeft to Landscape,
            // LandscapeRight to ReverseLandscape, and anything else to Portrait.
            AndroidGameWindow window = (AndroidGameWindow)sender;

            if (window.CurrentOrientation == DisplayOrientation.LandscapeLeft)
            {
                //横
                ((Activity)(Microsoft.Xna.Framework.Game.Activity)).RequestedOrientation = Android.Content.PM.ScreenOrientation.Landscape;
            }
            else if (window.CurrentOrientation == DisplayOrientation.LandscapeRight)
            {
                //横向きで上になるようにきたい
                ((Activity)(Microsoft.Xna.Framework.Game.Activity)).RequestedOrientation = Android.Content.PM.ScreenOrientation.ReverseLandscape;
                
            }
            else
            {
                ((Activity)(Microsoft.Xna.Framework.Game.Activity)).RequestedOrientation = ScreenOrientation.Portrait;
                //縦
            }
        }
    }
}
