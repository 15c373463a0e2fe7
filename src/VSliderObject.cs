/*
 * Draws a vertical integer slider: an up area at the top, a down area at the bottom, a bar between
 * them with a position marker, an optional title above and the value text below. CheckTap steps a
 * value by pm when the up or down area is tapped. CheckDrag maps the vertical drag position to a
 * value. Both clamp the result to [min, max], store it in v and return it through y. All sizes
 * come from Game1.instance.util.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace VelroRa
{
	public class VSliderObject
	{
		private Texture2D texSliderUp;
		private Texture2D texSliderDown;
		private Texture2D texTitle;
		private Rectangle rct;
		private int v;
		private int min;
		private int max;
		private bool show;
		/// <summary>
		/// The scale affects only the drawn text. For example, v 15 with scale 0.1 is shown as
		/// "1.5".
		/// </summary>
		private float displayValueScale = 1.0f;		// 表示値のスケール(出力は必ず整数)

		public VSliderObject(Texture2D up, Texture2D down, Texture2D title,	Rectangle r, int value, int v_min, int v_max, bool showFlag, float scale = 1.0f)
		{
			texSliderUp = up;
			texSliderDown = down;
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

		public int X
		{
			get
			{
				return rct.X;
			}
			set
			{
				rct.X = value;
			}
		}

		public int Y
		{
			get
			{
				return rct.Y;
			}
			set
			{
				rct.Y = value;
			}
		}

		public int Width
		{
			get
			{
				return rct.Width;
			}
			set
			{
				rct.Width = value;
			}
		}

		public int Height
		{
			get
			{
				return rct.Height;
			}
			set
			{
				rct.Height = value;
			}
		}

		public int Value
		{
			get
			{
				return v;
			}
			set
			{
				// Values assigned here are clamped, unlike SetParams, which stores value, min and
				// max as given.
				if (value < min)
				{
					v = min;
				}
				else if (value > max)
				{
					v = max;
				}
				else
				{
					v = value;
				}
			}
		}

		public void SetParams(int value, int v_min, int v_max, float scale = 1.0f)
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
			// A hidden slider ignores all touches.
			return (show == true && rct.Contains(pos));
		}

		public bool CheckTap(Vector2 pos1, int dparam, int pm, out int y)
		{
			bool ret = false;
			Utils util = Game1.instance.util;

			// The step starts from dparam rather than v. For example, dparam 5, pm 2 and max 6
			// give 7, which is clamped to 6. A touch outside both end areas returns false with y
			// equal to dparam.
			y = dparam;

			if (Contains(pos1))
			{
				// Uboxエリア
				int py = (int)(pos1.Y - Y);
				// py is measured from the slider's top edge, and the top and bottom half-icon
				// bands act as buttons.
				if (py < util.iconPX/2)
				{
					// Upボックス
					y += pm;
					if (y > max)
					{
						y = max;
					}
					v = y;
					ret = true;
				}
				else if (py > Height-util.iconPX/2)
				{
					// Downボックス
					y -= pm;
					if (y < min)
					{
						y = min;
					}
					v = y;
					ret = true;
				}
			}
			return ret;
		}

		public bool CheckDrag(Vector2 pos1, Vector2 pos2, int dparam, out int y)
		{
			bool ret = false;
			Utils util = Game1.instance.util;

			y = dparam;

			if (Contains(pos1))
			{
				// Uboxエリア
				int py = (int)(pos1.Y - Y);
				// The drag must start on the bar between the two end bands, but pos2 decides the
				// value, so a drag can go past the ends and is clamped below.
				if (py > (int)util.iconPX/2 && py < Height-util.iconPX/2)
				{
					// Barボックス
					py = (int)(pos2.Y - Y);
					py -= (int)util.iconPX/2;
					py = (int)(Height - util.iconPX) - py;
					// Screen y grows downward, so the offset is inverted to make the top the
					// maximum. For example, Height 500, iconPX 100, min 0, max 100 and pos2 150 px
					// below Y give py = 400-100 = 300, so y = 300/400*100 = 75.
					y = (int)((py) / (Height - util.iconPX) * (max - min)) + min;
					if (y > max)
					{
						y = max;
					}
					if (y < min)
					{
						y = min;
					}
					v = y;
					ret = true;
				}
			}
			return ret;
		}

		public void Draw(SpriteBatch s)
		{
			if (!show)
			{
				return;
			}

			Utils util = Game1.instance.util;
			Rectangle rct;

			// スライダー地
			rct.X = X;
			rct.Y = Y;
			rct.Width = Width;
			rct.Height = (int)util.iconPX;
			s.Draw(texSliderUp, rct, Color.Black);
			rct.Y = Y + Height - (int)util.iconPX;
			s.Draw(texSliderDown, rct, Color.Black);
			// The drawn track is inset half an icon plus a margin from each end, a
			// quarter-icon-wide strip centred horizontally.
			rct.Y = Y + (int)util.iconPX/2 + (int)util.marginDP;
			rct.Height = Height - ((int)util.iconPX/2+(int)util.marginDP)*2;
			rct.X += rct.Width / 2 - (int)(util.iconPX/8);
			rct.Width = (int)(util.iconPX / 8 * 2);
			s.Draw(Game1.instance.whiteTex, rct, Color.Gray);

			// スライダ位置
			rct.X = X + (int)util.iconPX / 4;
			// The marker sits at fraction (v-min)/(max-min) of the track height measured up from
			// its bottom, raised by its own height. For example, a track of 300 with v-min 25 out
			// of 100 puts it 225 px below the track top.
			rct.Y = rct.Y + (rct.Height - (int)((float)rct.Height * (v - min) / (max - min))) - (int)(util.iconPX / 12);
			rct.Width = (int)util.iconPX / 2;
			rct.Height = (int)(util.iconPX / 12);
			if (rct.Height < 2)
			{
				rct.Height = 2;
			}
			s.Draw(Game1.instance.whiteTex, rct, Color.Black);

			// タイトル
			if (texTitle != null)
			{
				rct.Height = (int)util.iconPX / 3;
				// The title keeps its aspect ratio at a third of an icon high and is centred just
				// above the slider.
				rct.Width = rct.Height * texTitle.Width / texTitle.Height;
				rct.X = X + Width / 2 - rct.Width / 2;
				rct.Y = Y - rct.Height;
				s.Draw(texTitle, rct, Color.White);
			}

			// 値
			Vector2 pos;
			string num;
			// With scale 1 the integer is shown exactly, and any other scale shows one decimal
			// place.
			if (displayValueScale == 1.0f)
			{
				num = "" + v;
			}
			else
			{
				num = string.Format("{0:F1}", v * displayValueScale);
			}
			// The text is roughly centred by counting one marginPX per character, and the position
			// is converted to DP for DrawSpriteNum.
			pos.X = util.PixtoDP((int)(X + Width / 2 - (num.Length* util.marginPX)));
			pos.Y = util.PixtoDP((int)(Y + Height + (util.marginPX / 2)));
			Game1.instance.DrawSpriteNum(s, pos, num, (int)util.marginDP * 2, Color.Black);

		}
	}
}
