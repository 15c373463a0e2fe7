/*
 * Provides the settings screen. Initialize builds a close button and four checkboxes seeded from
 * saved preferences. Unless StandaloneMode.Limit() is true, it also overlays an Android TextView
 * showing the account id and an EditText for the player name on the videoLayout frame. Update
 * saves each checkbox change as soon as it is tapped; tapping close signals a return to the title,
 * removes both native views, and saves the name only if it changed. Draw cancels stage loading in
 * phase 0. In phase 1 it draws the controls and the text labels at positions derived the same way
 * as the native views' offsets.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Android.Content;
using Color = Microsoft.Xna.Framework.Color;
using Point = Microsoft.Xna.Framework.Point;

namespace VelroRa
{
	/// <summary>
	/// Android passes each pending insertion as source; returning source accepts it and returning
	/// an empty string drops it whole. The pattern requires one or more characters, all ASCII
	/// letters, digits, space or the listed punctuation, where ",-." is a range from ',' to '.'
	/// covering ',', '-' and '.'. A paste such as "ab€" is therefore rejected entirely, not
	/// trimmed. A deletion has an empty source, which also yields empty, so deleting still works.
	/// </summary>
	public class MyInputFilter : Java.Lang.Object, IInputFilter
	{
		public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
		{
			var regex = new Regex(@"^[0-9a-zA-Z@!#%&'*+,-./ _:;<=>?]+$", RegexOptions.Singleline);
			var s = source.ToString();
			if (!regex.IsMatch(s))
			{
				return new Java.Lang.String(string.Empty);
			}
			else
			{
				return source;
			}
		}
	}

	/// <summary>
	/// ゲーム本体処理 Androd環境対応.<br/>
	/// 設定画面表示.
	/// </summary>
    class StageSetting : StageBase
    {
		/// <summary>ユーザー情報入力画面を閉じるボタン.</summary>
		private ButtonObject btnClose;
		/// <summary>BGM ON/OFF.</summary>
		private CheckBoxObject cbMusic;
		/// <summary>SE ON/OFF.</summary>
		private CheckBoxObject cbSE;
		/// <summary>3D 表示 ON/OFF.</summary>
		private CheckBoxObject cbG3D;
		/// <summary>リプレイ録画 ON/OFF.</summary>
		private CheckBoxObject cbRecordHigh;
		/// <summary>ユーザーID表示欄の位置.</summary>
		private Vector2 userIdPos;
		/// <summary>ユーザー名入力欄の位置.</summary>
		private Vector2 userNamePos;

		public StageSetting()
        {
        }

        public override void Initialize()
		{
			Utils u = Game1.instance.util;

			// [use bolder]
			// (　X　)
			// ( 　　)
			Rectangle rect;
			rect.Width = rect.Height = (int)(u.iconPX);
			// Square close button of size iconPX in the top-right corner, inset by marginPX from
			// the right and top.
			rect.X = (int)(u.screenWidthPX - u.iconPX - u.marginPX);
			rect.Y = (int)(u.marginPX);
			this.btnClose = Game1.instance.controllerFactory.Button(ControllerFactory.ButtonType.CLOSE, rect, true);

			// Japanese layout is chosen when the localized resource string equals "true".
			bool isJapanese = (Game.Activity.GetString(Resource.String.Japanese) == "true");
			// Music [使う]
			Point start;
			// Checkboxes are stacked from (iconPX/2, 2*iconPX), each one iconPX + marginPX below
			// the previous, in the order Music, SE, high resolution, 3D.
			start.X = (int)(u.iconPX / 2);
			start.Y = (int)(u.iconPX * 2);
			this.cbMusic = Game1.instance.controllerFactory.CheckBox(start,
				Game.Activity.GetString(Resource.String.BGM), isJapanese, true);
			this.cbMusic.Checked = Game1.instance.preference.GetConfigMusic(false);

			// SE [使う]
			start.Y += (int)(u.iconPX + u.marginPX);
			this.cbSE = Game1.instance.controllerFactory.CheckBox(start,
				Game.Activity.GetString(Resource.String.SE), isJapanese, true);
			this.cbSE.Checked = Game1.instance.preference.GetConfigSE(false);

			start.Y += (int)(u.iconPX + u.marginPX);
			this.cbRecordHigh = Game1.instance.controllerFactory.CheckBox(start,
				Game.Activity.GetString(Resource.String.HighResolution), isJapanese, true);
			// Checked only when the stored scaling is exactly 1; unchecking stores 0.5 in Update.
			this.cbRecordHigh.Checked = (Game1.instance.preference.GetVideoScaling(false) == 1f);

			start.Y += (int)(u.iconPX + u.marginPX);
			this.cbG3D = Game1.instance.controllerFactory.CheckBox(start,
				Game.Activity.GetString(Resource.String.G3D), isJapanese, true);
			this.cbG3D.Checked = Game1.instance.preference.GetConfig3D(false);

			// height is used as the text size and as the row step. The id field sits one row below
			// its drawn label (cbG3D.Bottom + iconPX) and iconPX/2 to the right. The name field
			// sits at cbG3D.Bottom + iconPX + 3*height + marginPX, one row below the second label
			// that Draw places at 2*height + marginPX.
			float height = u.iconPX / 2f;
			// アカウント表示オブジェクト
			this.userIdPos.X = cbG3D.X + u.iconPX / 2f;
			this.userIdPos.Y = cbG3D.Bottom + u.iconPX; // アカウント
			this.userIdPos.Y += height;
			// プレーヤ名入力オブジェクト
			this.userNamePos.X = userIdPos.X;
			this.userNamePos.Y = userIdPos.Y + height + u.marginPX;
			this.userNamePos.Y += height;

			if (!StandaloneMode.Limit())
			{
				FrameLayout frame = Game.Activity.FindViewById<FrameLayout>(Resource.Id.videoLayout);
				Paint paint = new Paint();
				Rect bounds = new Rect();

				// アカウント表示オブジェクト
				TextView userIdTextView = Game.Activity.FindViewById<TextView>(Resource.Id.userIdTextView);
				{
					// Any view already carrying this id is removed first, so re-entering the
					// screen replaces the view instead of stacking a second one.
					if (object.ReferenceEquals(userIdTextView, null) == false)
					{
						frame.RemoveView(userIdTextView);
					}
					userIdTextView = new TextView(Game.Activity);
					userIdTextView.SetTextSize(Android.Util.ComplexUnitType.Px, height);
					userIdTextView.Id = Resource.Id.userIdTextView;
					userIdTextView.SetBackgroundColor(Android.Graphics.Color.Transparent);
					userIdTextView.SetMaxLines(1);
					userIdTextView.SetMaxWidth((int)(u.screenWidthPX - u.iconPX * 2f));
					userIdTextView.SetMinWidth((int)(u.screenWidthPX - u.iconPX * 2f));
					userIdTextView.SetMinHeight(bounds.Height());
					userIdTextView.SetTextColor(Android.Graphics.Color.White);
					userIdTextView.SetText(Game1.instance.userData.cID, TextView.BufferType.Normal);

					FrameLayout.LayoutParams layoutParams = new FrameLayout.LayoutParams((int)(u.screenWidthPX - u.iconPX * 2f), (int)(height + u.marginPX));
					layoutParams.SetMargins((int)this.userIdPos.X, (int)this.userIdPos.Y, 0, 0);
					frame.AddView(userIdTextView, layoutParams);
				}

				// プレーヤ名入力オブジェクト
				EditText userNameTextView = Game.Activity.FindViewById<EditText>(Resource.Id.userNameTextView);
				{
					if (object.ReferenceEquals(userNameTextView, null) == false)
					{
						frame.RemoveView(userNameTextView);
					}

					userNameTextView = new EditText(Game.Activity);
					userNameTextView.SetTextSize(Android.Util.ComplexUnitType.Px, height);
					userNameTextView.Id = Resource.Id.userNameTextView;
					userNameTextView.SetBackgroundColor(Android.Graphics.Color.LightGray);
					userNameTextView.SetMaxLines(1);
					userNameTextView.SetMaxWidth((int)(u.screenWidthPX - u.iconPX * 2f));
					userNameTextView.SetMinWidth((int)(u.screenWidthPX - u.iconPX * 2f));
					userNameTextView.SetMinHeight(bounds.Height());
					userNameTextView.SetTextColor(Android.Graphics.Color.White);
					// The saved name is looked up by the current account id, the same key Update
					// compares against on close.
					userNameTextView.SetText(Game1.instance.preference.GetUserName(Game1.instance.userData.cID, false), TextView.BufferType.Editable);

					// Length is capped at 16 characters, and each insertion must also pass the
					// character whitelist in MyInputFilter.
					IInputFilter[] filters = new IInputFilter[2];
					filters[0] = new Android.Text.InputFilterLengthFilter(16);
					filters[1] = new MyInputFilter();
					userNameTextView.SetFilters(filters);

					FrameLayout.LayoutParams layoutParams = new FrameLayout.LayoutParams((int)(u.screenWidthPX - u.iconPX * 2f), (int)(height * 2f));
					layoutParams.SetMargins((int)this.userNamePos.X, (int)this.userNamePos.Y, 0, 0);
					frame.AddView(userNameTextView, layoutParams);
				}
			}

			// Used by Draw to clear the screen in phase 1.
			this.backgroundColor = Color.SkyBlue;
		}

		public override void MenuSelected(MenuObject menu)
		{
		}

		/// <summary>
		/// 操作対応
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			Vector2 t;
			if (Game1.instance.touchStatus.TapStat(out t))
			{
				// Closing only sets a signal; the screen change itself happens elsewhere. The
				// checkbox tests below still run for the same tap, because they are not chained to
				// this check.
				if (this.btnClose.Contains(t))
				{
					// 保存して閉じる
					Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToTitle;
					FrameLayout frame = Game.Activity.FindViewById<FrameLayout>(Resource.Id.videoLayout);
					TextView user = (TextView)Game.Activity.FindViewById(Resource.Id.userIdTextView);
					if (object.ReferenceEquals(user, null) == false)
					{
						frame.RemoveView(user);
					}
					user = (TextView)Game.Activity.FindViewById(Resource.Id.userNameTextView);
					if (object.ReferenceEquals(user, null) == false)
					{
						// Saving is skipped when the text equals the stored name, so an unchanged
						// close does not write preferences.
						if (user.Text != Game1.instance.preference.GetUserName(Game1.instance.userData.cID, false))
						{
							Game1.instance.preference.SetUserName(user.Text);
							Game1.instance.preference.SaveData();
						}
						frame.RemoveView(user);
					}
				}
				if (this.cbMusic.Tap(t))
				{
					// The volume is applied immediately, and then the setting is persisted.
					Game1.instance.SongVolume(this.cbMusic.Checked);
					Game1.instance.preference.SetConfigMusic(this.cbMusic.Checked);
					Game1.instance.preference.SaveData();
				}
				else if (this.cbSE.Tap(t))
				{
					Game1.instance.preference.SetConfigSE(this.cbSE.Checked);
					Game1.instance.preference.SaveData();
				}
				else if (this.cbRecordHigh.Tap(t))
				{
					Game1.instance.preference.SetVideoScaling(this.cbRecordHigh.Checked ? 1f : 0.5f);
					Game1.instance.preference.SaveData();
				}
				else if (this.cbG3D.Tap(t))
				{
					// Shadows are enabled when the 3D checkbox is off and disabled when it is on.
					Game1.instance.effect.EnableShawow(!this.cbG3D.Checked);
					Game1.instance.preference.SetConfig3D(this.cbG3D.Checked);
					Game1.instance.preference.SaveData();
				}
			}
		}

        /// <summary>
        /// 描画
        /// </summary>
		/// <see cref="https://docs.microsoft.com/ja-jp/dotnet/api/microsoft.xna.framework.graphics.spritesortmode?redirectedfrom=MSDN&amp;view=xna-4.0#fields"/>
		/// <param name="phase">
		/// <list type="bullet">
		/// <item><description>0:プレ描画 (ロード画面)</description></item>
		/// <item><description>1:ゲームマネージャ描画開始から deviceevice.Presentまでの描画</description></item>
		/// <item><description>2:フェード描画 (ロード画面)</description></item>
		/// <item><description>3:3D背景</description></item>
		/// </list>
		/// 描画対象
		/// </param>
		public override void Draw(int phase)
        {
			// Only phases 0 and 1 do anything here; other phases draw nothing for this screen.
			if (phase == 0)
			{
				Game1.instance.stageLoader.Cancel(0);
			}
			else if (phase == 1)
			{
				Game1.instance.GraphicsDevice.Clear(this.backgroundColor);

				Utils u = Game1.instance.util;
				SpriteBatch sb = Game1.instance.spriteBatch;
				// 2Dメインレンダーターゲット
				sb.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null);
				{
					this.btnClose.Draw(sb);
					this.cbMusic.Draw(sb);
					this.cbSE.Draw(sb);
					this.cbRecordHigh.Draw(sb);
					this.cbG3D.Draw(sb);

					// The labels are drawn under the same condition that creates the native views,
					// using the same layout arithmetic as Initialize, so each label lines up above
					// its field.
					if (!StandaloneMode.Limit())
					{
						bool isJapanese = (Game.Activity.GetString(Resource.String.Japanese) == "true");
						string accountName = Game1.instance.userData.cID;

						float height = u.iconPX / 2f;
						Vector2 start;
						start.X = cbG3D.X;
						start.Y = cbG3D.Bottom + u.iconPX; // アカウント
						Game1.instance.DrawSpriteStringPXWithShadow(sb,
							start,
							Game.Activity.GetString(Resource.String.TitleBrowseGift), height, Color.White, Color.Black, 2, isJapanese);
						start.Y += height;
						start.Y += height + u.marginPX;
						// プレーヤ名入力オブジェクト
						Game1.instance.DrawSpriteStringPXWithShadow(sb,
							start,
							Game.Activity.GetString(Resource.String.PlayerName), height, Color.White, Color.Black, 2, isJapanese);
						start.Y += height;
						start.Y += height;
					}
				}

				sb.End();
			}
		}
	}
}
