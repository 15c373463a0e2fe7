/*
 * Menu icon that flips its Selected state each time a position falls inside it, and while selected
 * and shown draws a background texture under the base icon. Calling Contains twice for one tap
 * flips the state back.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa.Menu
{
	//================================================================
	/// <summary>
	/// 選択状態を切り替えるアイコン、選択中は背景を敷く
	//================================================================
	internal class ToggleIcon: IndexActionIcon
	{
		Texture2D selectedBG;

		//================================================================
		public ToggleIcon(int index, string image, Texture2D selectedBG, float scale = 1f, IndexAction action = null): base(index, image, scale, action)
		{
			this.selectedBG = selectedBG;
		}

		//================================================================
		public override bool Contains(Vector2 pos)
		{
			if (base.Contains(pos))
			{
				Selected = !Selected;
				return true;
			}
			return false;
		}

		//================================================================
		public override void Draw(SpriteBatch s)
		{
			// The background goes down before base.Draw so the icon lands on top of it; a null
			// background just skips it.
			if (Selected && isShow() && selectedBG != null) { s.Draw(selectedBG, buttonRect, Color.White); }
			base.Draw(s);
		}
	}
}
