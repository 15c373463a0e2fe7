/*
 * Lays out a description panel inside a window rectangle: an icon at the top left, a title
 * TextView to its right, a gray text TextView below, and an optional action button centered at the
 * bottom. The text views live in a FrameLayout added to menuView at construction, while the
 * background, icon and button are drawn through the sprite batch in Draw. Align computes every
 * position from window and the margin scale, so AddAction has to come before Align for the text
 * area to leave room for the button. Close detaches the layout and clears the icon's callback.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Color;

namespace VelroRa.Menu
{
	//================================================================
	/// <summary>
	/// アイコンと文章による説明、カスタムアイコンとして登録して使う
	//================================================================
	internal class IconDescription
	{
		Rectangle window;
		Color back;

		ActionIcon icon;

		TextView titleView;
		TextView textView;

		FrameLayout layout;

		ActionIcon action;
		float MARGIN_SCALE = 2f;

		//================================================================
		public IconDescription(Rectangle window, Color back, ActionIcon icon, string title, string text, float titleSize, float textSize)
		{
			this.window = window;//static align
			this.back = back;

			this.icon = icon;
			// Truncated to whole pixels for the text padding.
			int marginPX = (int)Game1.instance.util.marginPX;

			titleView = new TextView(Game1.Activity);
			titleView.SetTextSize(Android.Util.ComplexUnitType.Px, titleSize);
			titleView.SetShadowLayer(1, 2, 2, global::Android.Graphics.Color.Black);
			titleView.Gravity = GravityFlags.CenterVertical;
			titleView.SetText(title, TextView.BufferType.Normal);

			textView = new TextView(Game1.Activity);
			textView.SetTextSize(Android.Util.ComplexUnitType.Px, textSize);
			textView.SetText(text, TextView.BufferType.Normal);
			textView.SetBackgroundColor(global::Android.Graphics.Color.DarkGray);
			textView.SetPadding(marginPX, marginPX, marginPX, marginPX);

			layout = new FrameLayout(Game1.Activity);
			layout.AddView(titleView);
			layout.AddView(textView);
			Game1.Activity.FindViewById<FrameLayout>(Resource.Id.menuView).AddView(layout);
		}

		//================================================================
		public void Close()
		{
			var menuView = Game1.Activity.FindViewById<FrameLayout>(Resource.Id.menuView);//子で追加してるけど背景移したりしたら張替え必要
			layout.RemoveAllViews();
			menuView.RemoveView(layout);
			// Clears the icon's Action so a later hit on it does nothing.
			icon.Close();//Actionの解除
		}

		//================================================================
		public void Align()
		{
			var util = Game1.instance.util;
			float marginPX = util.marginPX;
			// Scaled margin, e.g. marginPX 8 gives 16.
			int margin = (int)(marginPX * MARGIN_SCALE);

			//icon
			int x, y, w, h;
			// The icon and button use absolute screen coordinates; the text views use translations
			// relative to the layout, which is itself moved to the window origin below.
			x = window.X + margin;
			y = window.Y + margin;
			icon.SetPosition(x, y);

			//title
			titleView.TranslationX = icon.Width + margin * 2;
			titleView.TranslationY = margin;
			w = window.Width - margin * 3 - icon.Width;
			h = icon.Height;
			titleView.LayoutParameters = new FrameLayout.LayoutParams(w, h);

			//text
			textView.TranslationX = margin;
			textView.TranslationY = icon.Height + margin * 2;
			w = window.Width - margin * 2;
			// Window height minus the icon height and three margins, e.g. 400 - 96 - 48 = 256;
			// with a 72-pixel button and marginPX 8 it shrinks to 176.
			h = window.Height - margin * 3 - icon.Height;
			if (action != null) { h -= action.Height + (int)util.marginPX; }
			textView.LayoutParameters = new FrameLayout.LayoutParams(w, h);

			//back
			layout.TranslationX = window.X;
			layout.TranslationY = window.Y;
			layout.RootView.Measure(0, 0);

			//button
			if (action != null)
			{
				// The button is centered horizontally and sits one scaled margin above the
				// window's bottom edge.
				x = window.X + window.Width / 2 - action.Width / 2;
				y = window.Y + window.Height - action.Height - margin;
				action.SetPosition(x, y);
			}
		}

		//================================================================
		public void Align(Rectangle window)
		{
			this.window = window;
			Align();
		}

		//================================================================
		public void AddAction(ActionIcon button)
		{
			action = button;
		}

		//================================================================
		public bool Contain(Vector2 screenPos)
		{
			// Only the action button consumes touches; a tap anywhere else on the panel returns
			// false.
			if (action!=null && action.Contains(screenPos)) { return true; }
			return false;
		}

		//================================================================
		public void Draw()
		{
			var util = Game1.instance.util;
			var sb = Game1.instance.spriteBatch;

			sb.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);

			//back
			util.DrawCornerRect(sb, window, back, 511);

			//icon
			icon.Draw(sb);

			//button
			if (action != null) { action.Draw(sb); }

			sb.End();
		}
	}
}
