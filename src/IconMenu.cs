/*
 * A titled window of icons, drawn with SpriteBatch, with its title held in an Android TextView.
 * The constructor adds a layout to the activity's menuView, Add puts each icon's Android view into
 * it, and Close removes the layout and closes every icon. Align places icons in wrapping rows
 * below the title, applies the vertical scroll and hides icons that leave the window. It must be
 * called after icons are added or the window changes, and Drag calls it again after each scroll.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa
{
	//================================================================
	/// <summary>
	/// タイトル付きのウインドウにアイコンを並べる選択メニュー、閉じるボタン付き
	//================================================================
	class IconMenu
	{
		Rectangle window;
		Color back;

		List<Menu.ActionIcon> iconList;
		Menu.CloseIcon closeButton;

		TextView titleView;
		FrameLayout layout;

		float scroll;//縦ドラッグでずらす量
		/// <summary>
		/// The layout margin is twice the utility margin.
		/// </summary>
		float MARGIN_SCALE = 2f;

		//================================================================
		public IconMenu(Rectangle window, string name, Color color, Menu.Action onClose)
		{
			this.window = window;
			back = color;
			iconList = new List<Menu.ActionIcon>();
			closeButton = new Menu.CloseIcon(onClose);

			titleView = new TextView(Game1.Activity);
			titleView.SetTextSize(Android.Util.ComplexUnitType.Px, Game1.instance.util.iconPX / 2);
			titleView.SetShadowLayer(1, 2, 2, global::Android.Graphics.Color.Black);
			titleView.Gravity = GravityFlags.CenterVertical;
			titleView.SetText(name, TextView.BufferType.Normal);

			layout = new FrameLayout(Game1.Activity);
			layout.AddView(titleView);
			// The layout stays attached to menuView until Close removes it.
			Game1.Activity.FindViewById<FrameLayout>(Resource.Id.menuView).AddView(layout);
		}

		//================================================================
		public void Close()
		{
			var menuView = Game1.Activity.FindViewById<FrameLayout>(Resource.Id.menuView);
			layout.RemoveAllViews();
			menuView.RemoveView(layout);
			for (int i = 0; i < iconList.Count; i++) { iconList[i].Close(); }
			closeButton.Close();
		}

		//================================================================
		public void Add(Menu.ActionIcon icon)
		{
			iconList.Add(icon);
			if (icon.View != null) { layout.AddView(icon.View); }
		}

		//================================================================
		/// <summary>
		/// タイトルの下に左上から行送りで並べる、ウインドウからはみ出すアイコンは隠す
		//================================================================
		public void Align()
		{
			var util = Game1.instance.util;
			// Align rebuilds every position from scratch and then adds scroll, so repeated calls
			// do not drift.
			int margin = (int)(util.marginPX * MARGIN_SCALE);

			//close
			closeButton.Resize();
			closeButton.SetPosition(window.Right - closeButton.Width - margin, window.Y + margin);

			//title
			titleView.TranslationX = window.X + margin;
			titleView.TranslationY = window.Y + margin;
			// The title spans the width left of the close button, minus three margins, and matches
			// the button's height.
			titleView.LayoutParameters = new FrameLayout.LayoutParams(window.Width - margin * 3 - closeButton.Width, closeButton.Height);

			//icons
			int top = window.Y + closeButton.Height + margin * 2;
			// Icons start below the close-button row, and top marks the upper edge of the visible
			// area.
			int x = window.X + margin;
			int y = top;
			int rowHeight = 0;
			for (int i = 0; i < iconList.Count; i++)
			{
				var icon = iconList[i];
				icon.Resize();
				// A row breaks only after its first icon, so an icon wider than the window still
				// gets a row of its own. For example, with a window from 0 to 500, a margin of 10
				// and icons 150 wide, the x values run 10, 170, 330, and then 490 + 150 overflows
				// and wraps.
				if (x > window.X + margin && x + icon.Width > window.Right - margin)
				{
					x = window.X + margin;
					y += rowHeight + margin;
					rowHeight = 0;
				}
				icon.SetPosition(x, y);
				x += icon.Width + margin;
				rowHeight = Math.Max(rowHeight, icon.RealHeight);
			}

			//scroll
			float min = Math.Min(0, window.Bottom - (y + rowHeight + margin));
			// If the content ends at 900 and the window bottom is at 700, min is -200, so scroll
			// is held within -200..0. Content that fits allows no scrolling.
			scroll = MathHelper.Clamp(scroll, min, 0);
			for (int i = 0; i < iconList.Count; i++)
			{
				var icon = iconList[i];
				icon.SetPosition(icon.X, icon.Y + (int)scroll);
				// Only icons lying wholly between top and the window bottom are shown, and their
				// Android views follow.
				bool inside = icon.Y >= top && icon.Y + icon.RealHeight <= window.Bottom;
				if (inside) { icon.Show(); } else { icon.Hide(); }
				if (icon.View != null) { icon.View.Visibility = inside ? ViewStates.Visible : ViewStates.Invisible; }
			}
		}

		//================================================================
		public void Align(Rectangle window)
		{
			this.window = window;
			Align();
		}

		//================================================================
		/// <summary>
		/// idは押されたアイコンの番号、アイコン以外なら-1
		//================================================================
		public bool Contain(Vector2 pos, out int id)
		{
			id = -1;
			// The close button reports true with id -1. Any other touch inside the window is also
			// consumed with id -1.
			if (closeButton.Contains(pos)) { return true; }
			for (int i = 0; i < iconList.Count; i++)
			{
				if (iconList[i].Contains(pos))
				{
					id = i;
					return true;
				}
			}
			return window.Contains(pos);
		}

		//================================================================
		public void Drag(Vector2 pos, Vector2 vec)
		{
			if (window.Contains(pos))
			{
				// Only drags starting inside the window scroll it.
				scroll += vec.Y;
				Align();
			}
		}

		//================================================================
		public void Draw()
		{
			var util = Game1.instance.util;
			var sb = Game1.instance.spriteBatch;

			sb.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);

			//back
			util.DrawCornerRect(sb, window, back, 511);

			//icons
			for (int i = 0; i < iconList.Count; i++) { iconList[i].Draw(sb); }

			//button
			closeButton.Draw(sb);

			sb.End();
		}
	}
}
