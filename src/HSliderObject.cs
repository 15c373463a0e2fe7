/*
 * A horizontal integer slider with arrow end caps. The caller passes the current value to CheckTap
 * or CheckDrag, which write the new value to both the out parameter and the slider and return true
 * only when an input zone was hit. Draw renders the caps, the track, a thumb at the value's
 * fraction of the range, an optional title centered on the top edge, and the value text to the
 * right.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa
{
	public class HSliderObject
	{
		Texture2D texSliderLeft, texSliderRight, texTitle;
		Rectangle rct;
		int v = 0;
		int min, max;
		bool show = true;
		/// <summary>
		/// Multiplier applied only to the displayed number; Value keeps the raw integer.
		/// </summary>
		float displayValueScale = 1.0f;

		public HSliderObject(Texture2D left, Texture2D right, Texture2D title, Rectangle r, int value, int v_min, int v_max, bool showFlag, float scale =1)
		{
			texSliderLeft = left;
			texSliderRight = right;
			texTitle = title;
			rct = r;
			v = value;
			min = v_min;
			max = v_max;
			show = showFlag;
			displayValueScale = scale;
        }

        public void Show()
        {
            show = true;
        }

        public void Hide()
        {
            show = false;
        }

        public int X { get { return rct.X; } set { rct.X = value; } }
		public int Y { get { return rct.Y; } set { rct.Y = value; } }
		public int Width { get { return rct.Width; } set { rct.Width = value; } }
		public int Height { get { return rct.Height; } set { rct.Height = value; } }
		/// <summary>
		/// Out-of-range assignments are clamped to min or max. SetParams below writes v without
		/// clamping.
		/// </summary>
		public int Value { get { return v; } set { if (value < min) { v = min; return; } else if (value > max) { v = max; return; } else v = value; } }

		public void SetParams(int value, int v_min, int v_max,float scale=1)
		{
			v = value;
			min = v_min;
			max = v_max;
			displayValueScale = scale;
        }

		public void SetTitle(Texture2D tex)
		{
			texTitle = tex;
		}

		public bool Contains(Vector2 pos)
		{
			var util = Game1.instance.util;
			if (!show) return (false);
			return (rct.Contains(pos));
		}

		/// <summary>
		/// The outer iconPX/2 of each end is a step zone. With Width 400 and iconPX 64, xp above
		/// 368 adds pm and xp below 32 subtracts it. Each direction is clamped only on its own
		/// side.
		/// </summary>
		public bool CheckTap(Vector2 pos1, int dparam, int pm, out int x)
		{
			bool ret = false;
			var util = Game1.instance.util;
			x = dparam;
			if (Contains(pos1))
			{
				int xp = (int)(pos1.X - X);
				if (xp > Width - util.iconPX / 2)
				{
					x = x + pm;
					if (x > max) x = max;
					v = x;
					ret = true;
				}
				else if (xp < util.iconPX / 2)
				{
					x = x - pm;
					if (x < min) x = min;
					v = x;
					ret = true;
				}
			}
			return (ret);
		}

		/// <summary>
		/// The drag must start in the middle band, but pos2 may leave the slider, and the clamps
		/// then pin the result. With X 0, Width 400, iconPX 64 and range 0..100, pos2.X 200 gives
		/// xp 168, and 168/336 × 100 = 50.
		/// </summary>
		public bool CheckDrag(Vector2 pos1,Vector2 pos2, int dparam, out int x)
		{
			bool ret = false;
			var util = Game1.instance.util;
			x = dparam;
			if (Contains(pos1))
			{
				int xp = (int)(pos1.X - X);
				if (xp > (int)util.iconPX / 2 && xp < Width - util.iconPX / 2)
				{
					xp = (int)(pos2.X - X);
					xp -= (int)util.iconPX / 2;
					x = (int)(xp / (Width - util.iconPX) * ((max - min))) + min;
					if (x > max) x = max;
					if (x < min) x = min;
					v = x;
					ret = true;
				}
			}
			return (ret);
		}

		public void Draw(SpriteBatch s)
		{
            var util = Game1.instance.util;
            if (!show) return;

            Vector2 center;
            center.X = texSliderLeft.Width / 2;
            center.Y = texSliderLeft.Height / 2;

            Rectangle r;

            r.X = rct.X;
            r.Y = rct.Y;
            r.Height = rct.Height;

            r.Width = (int)(util.iconPX);

            // Both caps are one icon wide and full height, so they overlap the half-icon step
            // zones that CheckTap tests.
            s.Draw(texSliderLeft, r, texSliderLeft.Bounds, Color.Black);

            r.X = rct.X + rct.Width - (int)util.iconPX;

            s.Draw(texSliderRight, r, Color.Black);

            // The track is inset by iconPX/2 + marginDP on each side, and the thumb is placed
            // along that inset width.
            r.X = rct.X + (int)util.iconPX / 2 + (int)util.marginDP;
            r.Width = rct.Width - ((int)util.iconPX / 2 + (int)util.marginDP) * 2;
            r.Y = r.Y + r.Height/2 - (int)(util.iconPX / 8);
            r.Height = (int)(util.iconPX / 8 * 2);
            s.Draw(Game1.instance.whiteTex,r , Color.Gray);

			r.Y = rct.Y + (int)util.iconPX / 4;
            // The thumb is shifted left by its own width and forced to at least 2 pixels wide, so
            // it stays visible at small icon sizes.
            r.X = r.X + (int)((float)r.Width * (float)(v - min) / (max - min)) - (int)(util.iconPX / 12);
            r.Height = (int)(util.iconPX / 2);
            r.Width = (int)(util.iconPX / 12);
            if (r.Width < 2) r.Width = 2;
            s.Draw(Game1.instance.whiteTex, r, Color.Black);

			if (texTitle != null)
			{
                r.Height = (int)util.iconPX / 3;
                // The title keeps its texture's aspect ratio at one third of an icon high.
                r.Width = r.Height * texTitle.Width / texTitle.Height;
                r.X = rct.X+ rct.Width/2 - r.Width / 2;
                r.Y = rct.Y- r.Height / 2;
                s.Draw(texTitle, r, Color.White);
            }
            string str;
			// A scale of 1 prints the integer. Any other scale prints one decimal, so v 25 with
			// scale 0.1 shows "2.5".
			if (displayValueScale == 1.0f)
			{
				str = v + "";
			}
			else
			{

				str = string.Format("{0:F1}", v * displayValueScale);

            }
            Vector2 drawPos;

            // The text position is converted from pixels to DP for DrawSpriteNum.
            drawPos.X = util.PixtoDP((int)(rct.X + rct.Width + util.marginPX));
            drawPos.Y = util.PixtoDP((int)(rct.Y + rct.Height / 2 - util.marginDP * 0.75f));


            Game1.instance.DrawSpriteNum(s, drawPos, str, (int)(util.marginDP*1.5f), Color.Black);

        }
	}
}
