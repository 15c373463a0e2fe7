/*
 * An ActionIcon with a TextView label below it. The icon is drawn by the sprite batch while the
 * label is an Android view exposed through View so the owner can add it to a layout, and
 * RealHeight includes the label so layouts reserve room for it. Resize sizes the label to the icon
 * width, and SetPosition keeps it under the icon.
 */
using System;
using Android.Graphics;
using Android.Widget;

namespace VelroRa.Menu
{
	//================================================================
	/// <summary>
	/// 名前付きアイコン、文字定義用
	//================================================================
	public class NamedIcon: ActionIcon
	{
		int textHeight;
		TextView text;
		public override Android.Views.View View
		{
			get { return text; }
		}
		public override int RealHeight
		{
			get { return Height + textHeight; }
		}

		//================================================================
		public NamedIcon(string image, string name, float textSize, float scale = 1f, Action action = null):base(image, scale, action)
		{
			// Label height is 1.4 times the text size, e.g. 20 px text gives 28.
			textHeight = (int)(textSize * 1.4f);
			text = new TextView(Game1.Activity);
			text.SetTextSize(Android.Util.ComplexUnitType.Px, textSize);
			text.SetShadowLayer(1, 2, 2, global::Android.Graphics.Color.Black);
			text.Gravity = Android.Views.GravityFlags.CenterHorizontal;
			text.SetText(name, TextView.BufferType.Normal);
		}

		//================================================================
		public override void Resize()
		{
			base.Resize();
			text.LayoutParameters = new Android.Widget.FrameLayout.LayoutParams(Width, textHeight);
		}

		//================================================================
		public override void SetPosition(int x, int y)//親の位置を引いてる
		{
			base.SetPosition(x, y);
			// Screen coordinates become parent-relative: an icon at (300, 200) in a parent at
			// (100, 50) puts the label at (200, 150 + Height). Without a parent the screen
			// coordinates are used as they are.
			var parent = (FrameLayout)text.Parent;
			if (parent != null)
			{
				x -= (int)parent.GetX();
				y -= (int)parent.GetY();
			}
			text.TranslationX = x;
			text.TranslationY = y + Height;
		}
	}
}
