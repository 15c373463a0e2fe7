using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa
{
	/// <summary>
	/// Multi-value Slider.
	/// </summary>
	public class MultiSliderObject
	{
		Texture2D texSliderLeft;
		Texture2D texSliderRight;
		Rectangle rct;
		int charSize;
		int selected;
		bool show;
		int vnum;
		/// <summary>
		/// One entry per added slider. The array is null and vnum is 0 until the first AddParams,
		/// and after that vnum equals values.Length.
		/// </summary>
		ValueArea[] values;

		Color btnColor;
		Color barColor;
		Color knobColor;
		Color textColor;
		Color textareaColor;

		public MultiSliderObject(Texture2D left, Texture2D right, Rectangle r, int charSize, bool showFlag)
		{
			texSliderLeft = left;
			texSliderRight = right;
			rct = r;
			this.charSize = charSize;
			show = showFlag;
			vnum = 0;
			values = null;
			selected = -1;

			btnColor = Color.White;
			barColor = Color.Gray;
			knobColor = Color.Orange;
			textColor = Color.Black;
			textareaColor = Color.White;
		}

		/// <summary>
		/// Show
		/// </summary>
		public void Show()
		{
			show = true;
		}

		/// <summary>
		/// Hide
		/// </summary>
		public void Hide()
		{
			show = false;
		}

		/// <summary>
		/// X position
		/// </summary>
		/// <value>The x.</value>
		public int X
		{
			get { return rct.X; }
			set { rct.X = value; }
		}

		/// <summary>
		/// Y position
		/// </summary>
		/// <value>The y.</value>
		public int Y
		{
			get { return rct.Y; }
			set { rct.Y = value; }
		}

		/// <summary>
		/// The width.
		/// </summary>
		/// <value>The width.</value>
		public int Width
		{
			get { return rct.Width; }
			set { rct.Width = value; }
		}

		/// <summary>
		/// The height.
		/// </summary>
		/// <value>The height.</value>
		public int Height
		{
			get { return rct.Height; }
			set { rct.Height = value; }
		}

		/// <summary>
		/// The selected slider number. slider no is zero origin.
		/// if no slider select value is -1
		/// </summary>
		/// <value>The selected.</value>
		public int Selected
		{
			get { return selected; }
			// Not range checked. Draw and CheckTap index values with it, so it must be -1 or below
			// ValuesLength.
			set { selected = value; }
		}

		/// <summary>
		/// The length of the values.
		/// </summary>
		/// <value>The length of the values.</value>
		public int ValuesLength
		{
			get { return vnum; }
		}

		/// <summary>
		/// Set the value.
		/// </summary>
		/// <param name="idx">Idx.</param>
		/// <param name="v">Value.</param>
		public void SetValue(int idx, int v)
		{
			// Not clamped to the slider's min and max.
			values[idx].v = v;
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <returns>The value.</returns>
		/// <param name="idx">Idx.</param>
		public int GetValue(int idx)
		{
			return values[idx].v;
		}


		/// <summary>
		/// Add slider parameter
		/// </summary>
		/// <param name="r">R.</param>
		/// <param name="value">Value.</param>
		/// <param name="v_min">V minimum.</param>
		/// <param name="v_max">V max.</param>
		public void AddParams(Rectangle r, int value, int v_min, int v_max)
		{
			if (values == null)
				values = new ValueArea[1];
			else
			{
				// The array grows by one on every call, copying the existing entries.
				ValueArea[] tmp = new ValueArea[vnum + 1];
				Array.Copy(values, tmp, values.Length);
				values = tmp;
			}
			values[vnum].r = r;
			values[vnum].v = value;
			values[vnum].min = v_min;
			values[vnum].max = v_max;
			values[vnum].show = true;

			vnum++;
		}

		/// <summary>
		/// Set all slider show/hide flag.
		/// </summary>
		/// <param name="f">If set to <c>true</c> f.</param>
		public void SetParamShowHideAll(bool f)
		{
			for (int i = 0; i < vnum; i++)
			{
				values[i].show = f;
			}
		}

		/// <summary>
		/// Set slider show/hide flag.
		/// </summary>
		/// <param name="idx">Index.</param>
		/// <param name="f">show/hide flag.</param>
		public void SetParamShowHide(int idx, bool f)
		{
			values[idx].show = f;
		}

		/// <summary>
		/// Contains indicated point on slider object.
		/// </summary>
		/// <returns>The slider no. if there are multple sliders on the position, slider no. is the smallest number.</returns>
		/// <param name="pos">Position.</param>
		public int Contains(Vector2 pos)
		{
			if (show)
			{
				for (int i = 0; i < vnum; i++)
				{
					if (values[i].show)
					{
						if (values[i].r.Contains(pos))
							return i;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// indicates whether tap the slider object.
		/// </summary>
		/// <returns><c>true</c>, if tap was checked, <c>false</c> otherwise.</returns>
		/// <param name="pos1">Position1.</param>
		/// <param name="pm"> the value of change parameter.</param>
		/// <param name="x">X.</param>
		public bool CheckTap(Vector2 pos1, int pm, out int x)
		{
			Utils util = Game1.instance.util;
			bool ret = false;
			x = 0;

			if (show)
			{
				int idx;

				// While a slider is selected, a tap inside the bar area only steps the value. It
				// never selects another slider there.
				if ((selected >= 0) && (rct.Contains(pos1) == true))
				{
					x = values[selected].v;

					int xx = (int)(pos1.X - X);

					// The last iconPX/2 pixels act as the increase button and the first iconPX/2
					// as the decrease button. With Width 400 and iconPX 64, xx above 368 adds pm
					// and xx below 32 subtracts it, clamped to min and max. Taps between the
					// buttons leave the value unchanged and return false.
					if (xx > Width - util.iconPX / 2)
					{
						x += pm;
						if (x > values[selected].max)
							x = values[selected].max;

						values[selected].v = x;
						ret = true;
					}
					else
					if (xx < util.iconPX / 2)
					{
						x -= pm;
						if (x < values[selected].min)
							x = values[selected].min;
						values[selected].v = x;
						ret = true;
					}
				}
				else
				if ((idx = Contains(pos1)) >= 0)
				{
					selected = idx;
					ret = true;
				}
			}

			return ret;
		}

		/// <summary>
		/// Checks the drag.
		/// </summary>
		/// <returns><c>true</c>, if the parameter was changed, <c>false</c> otherwise.</returns>
		/// <param name="pos1">Position first is the start drag.</param>
		/// <param name="pos2">Position2 is the current drag position.</param>
		/// <param name="x">Parameter.</param>
		public bool CheckDrag(Vector2 pos1, Vector2 pos2, out int x)
		{
			bool ret = false;
			Utils util = Game1.instance.util;
			x = 0;

			if (show && (selected >= 0))
			{
				if (rct.Contains(pos1) == true)
				{
					x = values[selected].v;

					int xx = (int)(pos1.X - X);
					// The drag must start in the bar between the two buttons. The value then
					// follows pos2, mapped linearly over Width - iconPX pixels.
					if ((xx > (int)util.iconPX / 2) && (xx < Width - util.iconPX / 2))
					{
						xx = (int)(pos2.X - X);
						xx -= (int)util.iconPX / 2;
						// With Width 400, iconPX 64, min 0, max 100 and pos2 200 px right of X, xx
						// is 168 and x = 168 / 336 * 100 = 50.
						x = (int)((float)xx / ((float)Width - util.iconPX) * ((float)values[selected].max - (float)values[selected].min)) + values[selected].min;
						// pos2 may leave the bar, so the result is clamped.
						if (x > values[selected].max)
							x = values[selected].max;
						if (x < values[selected].min)
							x = values[selected].min;

						values[selected].v = x;
						ret = true;
					}
				}
			}

			return ret;
		}
		
		/// <summary>
		/// Draw the specified s.
		/// </summary>
		/// <param name="s">Spritebatch.</param>
		public void Draw(SpriteBatch s)
		{
			if (show == false)
				return;

			Utils util = Game1.instance.util;

			if (selected >= 0)
			{
				ValueArea val = values[selected];

				Vector2 org = new Vector2(texSliderLeft.Width / 2, texSliderLeft.Height / 2);
				Rectangle rect = new Rectangle();

				rect.X = rct.X;
				rect.Y = rct.Y;
				rect.Height = rct.Height;
				rect.Width = (int)util.iconPX;

				s.Draw(texSliderLeft, rect, texSliderLeft.Bounds, btnColor);

				rect.X = rct.X + rct.Width - (int)util.iconPX;
				s.Draw(texSliderRight, rect, btnColor);

				// The bar sits between the buttons, inset on each side by half an icon plus the
				// margin. It is centred vertically and is iconPX/4 high.
				rect.X = rct.X + (int)util.iconPX / 2 + (int)util.marginDP;
				rect.Width = rct.Width - ((int)(util.iconPX / 2) + (int)util.marginDP) * 2;
				rect.Y = rect.Y + rect.Height / 2 - (int)(util.iconPX / 8);
				rect.Height = (int)(util.iconPX / 8 * 2);
				s.Draw(Game1.instance.whiteTex, rect, barColor);

				rect.Y = rct.Y + (int)util.iconPX / 4;
				// The knob offset is proportional to (v - min) / (max - min) across the bar width.
				rect.X = rect.X + (int)(rect.Width * (float)(val.v - val.min) / (val.max - val.min)) - (int)(util.iconPX / 12);
				rect.Height = (int)util.iconPX / 2;
				rect.Width = (int)(util.iconPX / 12);

				// Keeps the knob visible when iconPX/12 rounds below 2 pixels.
				if (rect.Width < 2)
					rect.Width = 2;

				s.Draw(Game1.instance.whiteTex, rect, knobColor);
			}

			for (int i = 0; i < vnum; i++)
			{
				if (values[i].show)
				{
					string str = values[i].v + "";

					Vector2 pos;
					pos.X = values[i].r.X;
					pos.Y = values[i].r.Y;

					// A value box is drawn for every shown slider, with the selected one in
					// orange.
					s.Draw(Game1.instance.whiteTex, values[i].r, i == selected ? Color.Orange : textareaColor);
					Game1.instance.DrawSpriteStringPX(s, pos, str, charSize, textColor, true);
				}
			}
		}
	}
}
