/*
 * A row of icons pinned to one screen corner, optionally on a touch-catching background. Align
 * sizes the background to fit the icons and places it in its corner. If another pane is passed to
 * attach to, it is stacked just outside that pane instead. Enable gates input and drawing but not
 * Update. Close closes and removes every icon, so an emptied pane aligns to a margin-wide strip.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa.Menu
{
	//================================================================
	/// <summary>
	/// 画面の角に並べるアイコンの列
	//================================================================
	internal class IconPane : ISubMenu
	{
		protected List<ActionIcon> iconList;
		/// <summary>
		/// Without a background, only touches on the icons themselves are taken.
		/// </summary>
		protected bool background;//背景を描いてタッチを受ける
		protected Rectangle backRect;

		ALIGN align;//角 絶対指定
		public bool Enable { get; set; } = true;

		Color back = new Color(64, 64, 64, 160);//背景色

		//================================================================
		public IconPane(ALIGN align, bool background = false)
		{
			this.align = align;
			this.background = background;
			iconList = new List<ActionIcon>();
		}

		//================================================================
		public virtual void Close()
		{
			// Icons are closed before the list is cleared, so each one gets to release its Action.
			for (int i = 0; i < iconList.Count; i++) { iconList[i].Close(); }//Actionの解除
			iconList.Clear();
		}

		//================================================================
		public Rectangle GetWindowRect()
		{
			return backRect;
		}

		//================================================================
		public void Activate(bool tf)
		{
			Enable = tf;
		}

		//================================================================
		public virtual void Add(ActionIcon button)
		{
			iconList.Add(button);
		}

		//================================================================
		/// <summary>
		/// 角に寄せて横一列、attachがあればその外側（下寄せなら上、上寄せなら下）に並べる
		//================================================================
		public virtual void Align(ISubMenu attach = null)
		{
			var util = Game1.instance.util;
			int margin = (int)util.marginPX;

			// The width is one margin plus each icon's width and margin; the height is the tallest
			// icon.
			int width = margin, height = 0;
			for (int i = 0; i < iconList.Count; i++)
			{
				iconList[i].Resize();
				width += iconList[i].Width + margin;
				height = Math.Max(height, iconList[i].RealHeight);
			}
			backRect.Width = width;
			backRect.Height = height + margin * 2;

			//align
			switch (align)
			{
				// Any corner other than the two left ones is treated as a right corner.
				case ALIGN.BOTTOM_LEFT:
				case ALIGN.TOP_LEFT:
					backRect.X = margin;
					break;
				default:
					backRect.X = (int)util.screenWidthPX - margin - backRect.Width;
					break;
			}
			switch (align)
			{
				case ALIGN.TOP_LEFT:
				case ALIGN.TOP_RIGHT:
					// Top panes sit one margin below the attached pane instead of the screen top.
					backRect.Y = (attach != null) ? attach.GetWindowRect().Bottom + margin : margin;
					break;
				default:
					// Bottom panes sit one margin above the attached pane. For example, an
					// attached pane at Y 900 with a margin of 10 and height 80 gives Y = 810.
					backRect.Y = ((attach != null) ? attach.GetWindowRect().Y : (int)util.screenHeightPX) - margin - backRect.Height;
					break;
			}

			int x = backRect.X + margin;
			for (int i = 0; i < iconList.Count; i++)
			{
				iconList[i].SetPosition(x, backRect.Y + margin);
				x += iconList[i].Width + margin;
			}
		}

		//================================================================
		public virtual bool Contain(Vector2 screenPos)
		{
			// A disabled pane takes no touches, even on its icons.
			if (Enable)
			{
				for (int i = 0; i < iconList.Count; i++)
				{
					if (iconList[i].Contains(screenPos)) { return true; }
				}
				if (background && backRect.Contains(screenPos)) { return true; }
			}
			return false;
		}

		//================================================================
		public virtual bool Drag(Vector2 pos, Vector2 vec)//列の上から始まったドラッグは受け取る
		{
			if (Enable)
			{
				if (background && backRect.Contains(pos)) { return true; }
				for (int i = 0; i < iconList.Count; i++)
				{
					// Drag tests use each icon's Width and Height, while layout uses RealHeight.
					if (new Rectangle(iconList[i].X, iconList[i].Y, iconList[i].Width, iconList[i].Height).Contains(pos)) { return true; }
				}
			}
			return false;
		}

		//================================================================
		public virtual void Update(float dt)
		{
			// Icons update even while the pane is disabled.
			for (int i = 0; i < iconList.Count; i++) { iconList[i].Update(dt); }
		}

		//================================================================
		public virtual void Draw()
		{
			if (Enable)
			{
				var sb = Game1.instance.spriteBatch;

				if (background)
				{
					sb.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);
					Game1.instance.util.DrawCornerRect(sb, backRect, back, 511);
					sb.End();
				}

				// The 3D pass runs between the two sprite batches, before the icons' 2D images are
				// drawn over it.
				for (int i = 0; i < iconList.Count; i++) { iconList[i].Draw3D(); }//描画前に

				sb.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);
				for (int i = 0; i < iconList.Count; i++) { iconList[i].Draw(sb); }
				sb.End();
			}
		}
	}
}
