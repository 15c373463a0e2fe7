/*
 * Shows one Android Bitmap in an ImageView inside a FrameLayout added to the activity's menuView,
 * with a rounded background and a close icon drawn by the sprite batch. The constructor attaches
 * the views at once; Align must then be called to place the layout and the close icon from the
 * window rectangle. Cancel closes and then invokes the optional callback, while Close detaches the
 * layout from menuView and closes the close icon. Contain reports whether a screen point hits the
 * close icon or the window, so the caller can consume the touch.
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
	/// ダイアログ的なもの: SubPixelで表示したい画像一枚のためMenuObject,IconPaneとは別
	//================================================================
	class BitmapView
	{
		Rectangle window;
		Color back;

		ImageView imageView;
		FrameLayout layout;

		CloseIcon closeButton;//インスタンス生成で表示
		Action cancel;

		float MARGIN_SCALE = 2f;
		/// <summary>
		/// Setting this also drives the close icon: Invisible hides it, and any other state, Gone
		/// included, shows it.
		/// </summary>
		public ViewStates Visibility
		{
			get { return imageView.Visibility; }
			set
			{
				imageView.Visibility = value;
				if (closeButton != null)
				{
					if (imageView.Visibility == ViewStates.Invisible) { closeButton.Hide(); }
					else { closeButton.Show(); }
				}
			}
		}

		//================================================================
		public BitmapView(Rectangle window, Color back, Bitmap bitmap, Action cancel = null)
		{
			this.window = window;//static align
			this.back = back;
			this.cancel = cancel;

			// The close icon calls Cancel, so tapping it removes the views before the user
			// callback runs.
			closeButton = new CloseIcon(Cancel);

			imageView = new ImageView(Game1.Activity);
			imageView.SetImageBitmap(bitmap);
			imageView.SetScaleType(ImageView.ScaleType.FitCenter);
			imageView.LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

			layout = new FrameLayout(Game1.Activity);
			layout.AddView(imageView);
			// The layout stays in menuView until Close removes it.
			Game1.Activity.FindViewById<FrameLayout>(Resource.Id.menuView).AddView(layout);
		}

		//================================================================
		public void Close()
		{
			var menuView = Game1.Activity.FindViewById<FrameLayout>(Resource.Id.menuView);
			layout.RemoveAllViews();
			menuView.RemoveView(layout);
			if (closeButton != null) { closeButton.Close(); }
		}

		//================================================================
		public void Cancel()
		{
			Close();
			if(cancel!=null){ cancel(); }
		}

		//================================================================
		public void Align()
		{
			var util = Game1.instance.util;

			layout.TranslationX = window.X;
			layout.TranslationY = window.Y;
			// Size comes from the layout params and position from the translations, both taken
			// from window.
			layout.LayoutParameters = new FrameLayout.LayoutParams(window.Width, window.Height);
			layout.SetClipChildren(true);//Navigation Bar対策
			layout.RootView.Measure(0, 0);

			if (closeButton != null)
			{
				closeButton.Resize();
				int x0,y0;
				// The close icon sits right-aligned just above the window's top edge: with window
				// X 100, width 400, icon 48x48 and margin 8, x0 = 444 and y0 = window.Y - 56.
				x0 = window.X + window.Width - closeButton.Width - (int)util.marginPX;
				y0 = window.Y - closeButton.Height - (int)util.marginPX;
				closeButton.X = x0;
				closeButton.Y = y0;
			}
		}

		//================================================================
		public void Align(Rectangle window)
		{
			this.window = window;
			Align();
		}

		//================================================================
		public bool Contain(Vector2 screenPos)
		{
			// The close icon's Contains also fires Cancel when it reports a hit.
			if (closeButton!=null && closeButton.Contains(screenPos)) { return true; }
			if (window.Contains(screenPos)) { return true; }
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
			// The white texture is drawn across the full window after the rounded rectangle.
			sb.Draw(Game1.instance.whiteTex, window, Color.White);

			//buttons
			if (closeButton != null) { closeButton.Draw(sb); }

			sb.End();
		}
	}
}
