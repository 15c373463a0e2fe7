/*
 * Shows a scrollable menu with one button per entry of a fixed stage table. When a button is
 * tapped, the chosen stage's five unit definitions are read from Android assets into a StageData
 * for the base class to run. ChangeScene creates the IconMenu when SCENE.SELECT_STAGE is entered
 * and closes it when that scene is left. Update reads taps and drags only in that scene and only
 * once the fade has reached zero. DrawMenu, OnClientSizeChanged and Close act on the menu only
 * while it exists. Buttons whose index is greater than the inherited clearStage are disabled.
 */
using System;
using System.IO;
using Android.Content.Res;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VelroRa.Menu;
using VelroRa.Character.Creature.Run;

namespace VelroRa
{
	/// <summary>
	/// ステージ選択・ステージ実行クラス for Android<br/>
	/// Screen サイズ可変版.
	/// </summary>
    class StageRun : StageRunBase
	{
		/// <summary>ステージ選択メニュー.</summary>
		private IconMenu stageMenu;
		/// <summary>実行するステージ番号.</summary>
		private int stageNo;

		/// <summary>
		/// ユニットセット情報.<br/>
		/// ステージで出現するユニット情報.
		/// </summary>
		internal struct UnitSet
		{
			/// <summary>
			/// ユニット ID
			/// </summary>
			public VoxelId id;
			/// <summary>
			/// アセットファイル名
			/// </summary>
			public string asset;
			/// <summary>ユニットによるスコアイブント.</summary>
			public int score;
			/// <summary>
			/// ユニット分布割合.
			/// 画面いっぱいにこのユニットがひとつもないと 1.0
			/// まったくない場合 0.0. 計算上は 1.0 以下の値も可能だが、無理に押し込むと重なりができてしまう.
			/// </summary>
			public float pop;
			/// <summary>
			/// 進捗順に連続して配置するユニットの数
			/// </summary>
			public int columns;
			/// <summary>
			/// 移動方法.
			/// </summary>
			public MoveType move;
			/// <summary>
			/// 移動速度.
			/// 上下移動には影響しないので注意
			/// </summary>
			public float speed;
			/// <summary>
			/// ショット方法.
			/// </summary>
			public ShootType shoot;
			/// <summary>
			/// ショット間隔 (秒).
			/// </summary>
			public float wait;

			public UnitSet(VoxelId id, string asset, int score, float pop, int columns, MoveType move, float speed, ShootType shoot, float wait)
			{
				this.id = id;
				this.asset = asset;
				this.score = score;
				this.pop = pop;
				this.columns = columns;
				this.move = move;
				this.speed = speed;
				this.shoot = shoot;
				this.wait = wait;
			}
		}

		/// <summary>
		/// ステージセット.
		/// ステージ情報
		/// </summary>
		internal struct StageSet
		{
			/// <summary>
			/// ゴールスコア
			/// </summary>
			public float goal;
			/// <summary>
			/// ステージ選択ボタンに使用するテクスチャ名
			/// </summary>
			public string button_tex;
			/// <summary>
			/// 表面地形.
			/// </summary>
			public StageBase.SURFACE surface;
			/// <summary>
			/// 表面道路.
			/// </summary>
			public StageBase.SURFACE road;
			/// <summary>
			/// 壁含有率(0.0～1.0). 0.0 なら全部道路、 1.0 なら画面いっぱいの壁
			/// </summary>
			public float wallRatio;
			/// <summary>
			/// 壁が含まれない左右のマージン (マスサイズ単位).
			/// </summary>
			public int wallMargin;
			/// <summary>ステージに配置するユニット.</summary>
			public UnitSet[] units;

			/// <summary>
			/// コンストラクタ
			/// </summary>
			public StageSet(float goal, string button_tex, StageBase.SURFACE surface, StageBase.SURFACE road, float wallRatio, int wallMargin, UnitSet[] units)
			{
				this.goal = goal;
				this.button_tex = button_tex;
				this.surface = surface;
				this.road = road;
				this.wallRatio = wallRatio;
				this.wallMargin = wallMargin;
				this.units = units;
			}
		}

		/// <summary>
		/// Arguments are id, asset path, score, pop, columns, move, speed, shoot and wait. Each
		/// table holds five entries, using VoxelId.Enemy0 to Enemy4 in index order. LoadData reads
		/// indices 0 to 4 by position, so a table with fewer than five entries throws
		/// IndexOutOfRangeException when its stage is chosen, and any extra entries are ignored. In
		/// every table, entry 0 has score 0 and pop 0.
		/// </summary>
		private static readonly UnitSet[] units1_1 = new UnitSet[] {
			new UnitSet(VoxelId.Enemy0, "map_obj/tree_s.txt", 0, 0f, 1, MoveType.FIX, 1f, ShootType.NEVER, 0f),		// - 木(小)
			new UnitSet(VoxelId.Enemy1, "an/frog.txt", 100, 0.5f, 3, MoveType.FIX, 2f, ShootType.NEVER, 0f),			// + カエル
			new UnitSet(VoxelId.Enemy2, "an/chick.txt", 200, 1.0f, 5, MoveType.FLOAT, 1f, ShootType.NEVER, 0f),		// H ヒヨコ
			new UnitSet(VoxelId.Enemy3, "an/cat.txt", 300, 0.3f, 1, MoveType.RECIPRO, 1f, ShootType.NEVER, 0f),		// o ネコ
			new UnitSet(VoxelId.Enemy4, "an/crow.txt", 500, 0.2f, 1, MoveType.FLYING, 2f, ShootType.NEVER, 0f),		// z カラス
		};

		private static readonly UnitSet[] units1_2 = new UnitSet[] {
			new UnitSet(VoxelId.Enemy0, "map_obj/tree_s.txt", 0, 0f, 1, MoveType.FIX, 1f, ShootType.NEVER, 0f),		// - 木(小)
			new UnitSet(VoxelId.Enemy1, "an/rabbit.txt", 100, 0.5f, 1, MoveType.FIX, 1f, ShootType.NEVER, 0f),			// + ウサギ
			new UnitSet(VoxelId.Enemy2, "an/dog.txt", 200, 0.4f, 1, MoveType.RECIPRO, 2f, ShootType.NEVER, 0f),		// H 犬
			new UnitSet(VoxelId.Enemy3, "an/boar.txt", 300, 0.3f, 1, MoveType.RECIPRO, 3f, ShootType.NEVER, 0f),		// o イノシシ
			new UnitSet(VoxelId.Enemy4, "an/eagle.txt", 500, 0.2f, 1, MoveType.FLYING, 4f, ShootType.NEVER, 0f),		// z ワシ
		};

		private static readonly UnitSet[] units2_1 = new UnitSet[] {
			new UnitSet(VoxelId.Enemy0, "map_obj/rock.txt", 0, 0f, 1, MoveType.FIX, 1f, ShootType.NEVER, 0f),		// - 岩
			new UnitSet(VoxelId.Enemy1, "en/truck.txt", 100, 0.5f, 3, MoveType.FIX, 2f, ShootType.NEVER, 0f),		// + トラック
			new UnitSet(VoxelId.Enemy2, "tank.txt", 200, 0.4f, 1, MoveType.RECIPRO, 1f, ShootType.AIM, 1f),			// H 戦車
			new UnitSet(VoxelId.Enemy3, "en/aagun.txt", 300, 0.3f, 1, MoveType.FIX, 1f, ShootType.FIX, 0.3f),		// o 対空機
			new UnitSet(VoxelId.Enemy4, "en/heli.txt", 500, 0.2f, 1, MoveType.FLYING, 3f, ShootType.AIM, 0.5f),		// z ヘリ
		};

		private static readonly UnitSet[] units2_2 = new UnitSet[] {
			new UnitSet(VoxelId.Enemy0, "map_obj/rock.txt", 0, 0f, 1, MoveType.FIX, 1f, ShootType.NEVER, 0f),		// - 岩
			new UnitSet(VoxelId.Enemy1, "en/truck.txt", 100, 0.5f, 1, MoveType.FIX, 2f, ShootType.NEVER, 0f),		// + トラック
			new UnitSet(VoxelId.Enemy2, "tank.txt", 200, 0.4f, 1, MoveType.FIX, 1f, ShootType.AIM, 1f),				// H 戦車
			new UnitSet(VoxelId.Enemy3, "en/aagun.txt", 300, 0.3f, 1, MoveType.FIX, 1f, ShootType.FIX, 0.3f),		// o 対空機
			new UnitSet(VoxelId.Enemy4, "en/heli.txt", 500, 0.2f, 1, MoveType.SIDESTEP, 3f, ShootType.AIM, 0.5f),	// z ヘリ
		};

		private static readonly UnitSet[] units3_1 = new UnitSet[] {
			new UnitSet(VoxelId.Enemy0, "map_obj/rock.txt", 0, 0f, 1, MoveType.FIX, 1f, ShootType.NEVER, 0f),		// - 岩
			new UnitSet(VoxelId.Enemy1, "en/dd.txt", 100, 0.5f, 1, MoveType.RECIPRO, 1f, ShootType.AIM, 1f),		// + 駆逐艦
			new UnitSet(VoxelId.Enemy2, "en/bs.txt", 200, 0.4f, 1, MoveType.FIX, 1f, ShootType.FIX, 1f),			// H 戦艦
			new UnitSet(VoxelId.Enemy3, "en/emily.txt", 300, 0.3f, 1, MoveType.FIX, 1f, ShootType.AIM, 0.2f),		// o 対空駆逐艦
			new UnitSet(VoxelId.Enemy4, "en/ac.txt", 500, 0.2f, 1, MoveType.FIX, 1f, ShootType.NEVER, 0f),			// z 空母
		};
		/// <summary>
		/// Matches units3_1 except that entry 1 uses MoveType.FIX and entry 4 is a diving unit
		/// worth 1000 instead of 500.
		/// </summary>
		private static readonly UnitSet[] units3_2 = new UnitSet[] {
			new UnitSet(VoxelId.Enemy0, "map_obj/rock.txt", 0, 0f, 1, MoveType.FIX, 1f, ShootType.NEVER, 0f),		// - 岩
			new UnitSet(VoxelId.Enemy1, "en/dd.txt", 100, 0.5f, 1, MoveType.FIX, 1f, ShootType.AIM, 1f),			// + 駆逐艦
			new UnitSet(VoxelId.Enemy2, "en/bs.txt", 200, 0.4f, 1, MoveType.FIX, 1f, ShootType.FIX, 1f),			// H 戦艦
			new UnitSet(VoxelId.Enemy3, "en/emily.txt", 300, 0.3f, 1, MoveType.FIX, 1f, ShootType.AIM, 0.2f),		// o 対空駆逐艦
			new UnitSet(VoxelId.Enemy4, "en/ss.txt", 1000, 0.2f, 1, MoveType.DIVE, 1f, ShootType.NEVER, 0f),		// z 潜水艦
		};

		private static readonly UnitSet[] units4_1 = new UnitSet[] {
			new UnitSet(VoxelId.Enemy0, "en/board.txt", 0, 0f, 1, MoveType.FIX, 1f, ShootType.NEVER, 0f),			// - 立て看板
			new UnitSet(VoxelId.Enemy1, "en/truck.txt", 100, 0.5f, 1, MoveType.RECIPRO, 3f, ShootType.NEVER, 0f),	// + トラック
			new UnitSet(VoxelId.Enemy2, "tank.txt", 200, 0.4f, 1, MoveType.FIX, 1f, ShootType.AIM, 1f),				// H 戦車
			new UnitSet(VoxelId.Enemy3, "en/heli.txt", 300, 0.3f, 1, MoveType.SIDESTEP, 2f, ShootType.AIM, 0.5f),	// o ヘリ
			new UnitSet(VoxelId.Enemy4, "en/nasca1.txt", 500, 0.2f, 1, MoveType.FIX, 1f, ShootType.AIM, 0.5f),		// z ナスカ
		};
		private static readonly UnitSet[] units4_2 = new UnitSet[] {
			new UnitSet(VoxelId.Enemy0, "en/board.txt", 0, 0f, 1, MoveType.FIX, 1f, ShootType.NEVER, 0f),			// - 立て看板
			new UnitSet(VoxelId.Enemy1, "en/truck.txt", 100, 0.5f, 1, MoveType.RECIPRO, 3f, ShootType.NEVER, 0f),	// + トラック
			new UnitSet(VoxelId.Enemy2, "tank.txt", 200, 0.4f, 1, MoveType.FIX, 1f, ShootType.AIM, 1f),				// H 戦車
			new UnitSet(VoxelId.Enemy3, "en/nasca2.txt", 300, 0.3f, 1, MoveType.FIX, 1f, ShootType.AIM, 0.1f),		// o ナスカ２
			new UnitSet(VoxelId.Enemy4, "en/nasca1.txt", 500, 0.2f, 1, MoveType.FIX, 1f, ShootType.AIM, 0.5f),		// z ナスカ
		};

		/// <summary>
		/// ステージセット.<br/>
		/// 表が埋まっているときの値（画面は縦長）
		/// </summary>
		private static readonly StageSet[] stageSet = new StageSet[] {
			new StageSet(400f, "run/stage1", StageBase.SURFACE.Grass, StageBase.SURFACE.Rock, 0.6f, 0, units1_1),	// Stage 1
			new StageSet(500f, "run/stage2", StageBase.SURFACE.Grass, StageBase.SURFACE.Rock, 0.8f, 0, units1_2),	// Stage 2
			new StageSet(500f, "run/stage3", StageBase.SURFACE.Rock, StageBase.SURFACE.SandRoad, 0.4f, 0, units2_1),// Stage 3
			new StageSet(600f, "run/stage4", StageBase.SURFACE.Rock, StageBase.SURFACE.SandRoad, 0.4f, 0, units2_2),// Stage 4
			new StageSet(800f, "run/stage5", StageBase.SURFACE.Water, StageBase.SURFACE.Water, 0.2f, 2, units3_1),	// Stage 5
			new StageSet(1000f, "run/stage6", StageBase.SURFACE.Water, StageBase.SURFACE.Water, 0.6f, 2, units3_2),// Stage 6
			new StageSet(600f, "run/stage7", StageBase.SURFACE.Sand, StageBase.SURFACE.SandRoad, 0.4f, 0, units4_1),// Stage 7
			new StageSet(800f, "run/stage8", StageBase.SURFACE.Sand, StageBase.SURFACE.SandRoad, 0.6f, 0, units4_2),// Stage 8
		};

		/// <summary>
		/// プログラム終了
		/// </summary>
		public override void Close()
		{
			// The menu exists only while the stage-selection scene is active, so it is
			// null-checked before closing; base.Close still runs either way.
			if (this.stageMenu != null)
			{
				this.stageMenu.Close();
			}
			base.Close();
		}

		/// <summary>
		///  画面サイズ変更イベントハンドラ.
		/// </summary>
		/// <remarks>
		/// ステージ選択ボタンのサイズが変化する
		/// </remarks>
		protected override void OnClientSizeChanged(object sender, EventArgs e)
		{
			if (this.stageMenu != null)
			{
				// Recomputes the full-size rectangle from the current screen dimensions so the
				// buttons follow a rotation or resize.
				this.stageMenu.Align(this.CalcMenuWindowRectangle(false));
			}
			base.OnClientSizeChanged(sender, e);
		}

		/// <summary>
		/// モード移行する前に事前の解放処理や、モードが移行した後に初期化処理をする
		/// </summary>
		/// <param name="next">次のモード</param>
		protected override void ChangeScene(SCENE next)
		{
			// Read before base.ChangeScene, so the cleanup below tests the scene being left even
			// if the base call updates this.scene.
			SCENE now = this.scene;
			// modeが変わる前に事前の解放処理
			if (now == SCENE.SELECT_STAGE)
			{
				if (this.stageMenu != null)
				{
					this.stageMenu.Close();
					// Nulling the field makes Update, DrawMenu, OnClientSizeChanged and Close skip
					// the menu until the selection scene is entered again.
					this.stageMenu = null;
				}
			}
			base.ChangeScene(next);
			// modeが変わったら、そのmodeに応じた初期化処理ここから

			if (next == SCENE.SELECT_STAGE)
			{
				// ステージ選択の場合
				Utils u = Game1.instance.util;
				string defaultName = Game.Activity.GetString(Resource.String.stage);
				// The callback passed to IconMenu switches to SCENE.EXIT with a 0.1 argument;
				// IconMenu decides when to invoke it.
				this.stageMenu = new IconMenu(this.CalcMenuWindowRectangle(), defaultName, new Color(0xd7, 0xf4, 0xe7, 0xff), delegate
				{
					this.ChangeScene(SCENE.EXIT, 0.1f);
				});

				Texture2D TEXSEL = Utils.ContentLoad<Texture2D>("EditMenu/iconselected");

				for (int id = 0; id < StageRun.stageSet.Length; id++)
				{
					// Button names are one-based ("stage1" for index 0), while the index used
					// later as stageNo stays zero-based.
					ActionIcon icon = new NamedIcon(StageRun.stageSet[id].button_tex, "stage" + (id + 1), u.iconPX / 3, 2, null);
					icon.SetSelectedTexture(TEXSEL);
					// For example, clearStage 2 leaves indices 0, 1 and 2 enabled and disables 3
					// to 7.
					if (id > this.clearStage)
					{
						icon.Enable = false;
					}
					this.stageMenu.Add(icon);
				}

				// Align is called once, after every icon has been added.
				this.stageMenu.Align();
			}
		}

		/// <summary>
		/// ロジック更新
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
		{
			// Input is ignored while a fade is in progress (fade > 0) and in every other scene;
			// base.Update still runs.
			if ((this.fade <= 0f) && (this.scene == SCENE.SELECT_STAGE))
			{
				TouchStatus ts = Game1.instance.touchStatus;
				Vector2 t;
				if (ts.TapStat(out t))
				{
					// Only a non-negative id starts a stage. IgnoreTouchStatus is called for every
					// tap that lands inside the menu, whatever id comes back.
					if ((this.stageMenu != null) && this.stageMenu.Contain(t, out int id))
					{
						if (id >= 0)
						{
							this.stageNo = id;
							// The stage data is loaded before NextScene, so stageData is already
							// filled when the transition begins.
							this.LoadData();
							this.NextScene(0.1f);
						}
						ts.IgnoreTouchStatus();
					}
				}
				// Passes the drag's start and end points to the menu.
				if (ts.DragStat(out Vector2 s, out Vector2 p, out Vector2 end, out bool swipe))
				{
					// 真っ直ぐドラッグ
					this.stageMenu.Drag(s, end);
				}
			}

			base.Update(gameTime);
		}

		/// <summary>
		/// メニュー描画
		/// </summary>
		protected override void DrawMenu()
		{
			if (this.stageMenu != null)
			{
				this.stageMenu.Draw();
			}
			base.DrawMenu();
		}

		/// <summary>
		/// ステージ読込
		/// </summary>
		private void LoadData()
		{
			// stageNo holds the zero-based button index that Update stored from the tap.
			StageRun.StageSet stage = StageRun.stageSet[this.stageNo];

			AssetManager asset = Game.Activity.Assets;
			UnitData[] datas = new UnitData[5];
			for (int level = 0; level < 5; level++)
			{
				UnitSet unit = stage.units[level];
				// The asset path is relative to the APK assets. The using block disposes the
				// reader and the asset stream after the whole text is read and handed to UnitData.
				using (StreamReader sr = new StreamReader(asset.Open(unit.asset)))
				{
					string text = sr.ReadToEnd();
					datas[level] = new UnitData(unit.id, unit.score, unit.pop, unit.columns, unit.move, unit.speed, unit.shoot, unit.wait, text);
				}
			}

			// stageData is an inherited field; the base class reads it after NextScene.
			this.stageData = new StageData(this.stageNo, stage.goal, stage.surface, stage.road, stage.wallRatio, stage.wallMargin, datas);
		}

		/// <summary>
		/// ステージ選択画面の描画位置計算
		/// </summary>
		/// <param name="half">半分のサイズならば true</param>
		/// <returns>計算された描画位置</returns>
		private Rectangle CalcMenuWindowRectangle(bool half = false)
		{
			Utils u = Game1.instance.util;
			Rectangle result;
			// The rectangle is inset by 2*marginPX on each side, so 4*marginPX is removed from
			// both width and height. With half set, height is halved in portrait and width in
			// landscape. Example: 1080x1920 portrait with marginPX 10 gives (20, 20, 1040, 1880);
			// with half set it gives height 1920/2 - 40 = 920.
			result.X = (int)u.marginPX * 2;
			result.Y = (int)u.marginPX * 2;
			if (u.screenWidthPX < u.screenHeightPX)
			{
				result.Width = (int)u.screenWidthPX;
				result.Height = (int)u.screenHeightPX;
				if (half)
				{
					result.Height = result.Height / 2;
				}
			}
			else
			{
				result.Width = (int)u.screenWidthPX;
				result.Height = (int)u.screenHeightPX;
				if (half)
				{
					result.Width = result.Width / 2;
				}
			}
			result.Width -= ((int)u.marginPX) * 4;
			result.Height -= ((int)u.marginPX) * 4;
			return result;
		}

		/// <summary>
		/// 説明文用画面領域
		/// </summary>
		/// <returns>計算された描画位置</returns>
		private Rectangle CalcDescriptionWindowRectangle()
		{
			Utils u = Game1.instance.util;
			Rectangle result;
			// Takes the lower half of the screen in portrait or the right half in landscape, then
			// insets it by 2*marginPX. Example: 1920x1080 landscape with marginPX 10 gives X
			// 960+20 = 980, Y 20, width 960-40 = 920, height 1080-40 = 1040.
			if (u.screenWidthPX < u.screenHeightPX)
			{
				result.X = 0;
				result.Y = (int)u.screenHeightPX / 2;
				result.Width = (int)u.screenWidthPX;
				result.Height = (int)u.screenHeightPX / 2;
			}
			else
			{
				result.X = (int)u.screenWidthPX / 2;
				result.Y = 0;
				result.Width = (int)u.screenWidthPX / 2;
				result.Height = (int)u.screenHeightPX;
			}
			result.X += ((int)u.marginPX) * 2;
			result.Y += ((int)u.marginPX) * 2;
			result.Width -= ((int)u.marginPX) * 4;
			result.Height -= ((int)u.marginPX) * 4;
			return result;
		}
	}
}
