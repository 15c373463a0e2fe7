/*
 * Turns an IconPane into a tab-like selector: each added icon gets a slot in menuList at the same
 * index, null for plain buttons and an ISubMenu for toggle icons. Tapping an icon deselects and
 * deactivates the previously active entry, selects the new one, and aligns and activates its
 * submenu against this pane. Touch, drag, update and draw calls go to the active submenu as well
 * as to the pane itself. Close closes every submenu and empties the list before the base close.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace VelroRa.Menu
{
	//================================================================
	/// <summary>
	/// 文字列表示とかは難しいので、3D見たい、切り替えスイッチとか
	/// がんばって概念一致させたつもり
	//================================================================
	internal class IconSelector: IconPane
	{
		List<ISubMenu> menuList;

		/// <summary>
		/// -1 means no icon is selected; otherwise it indexes both iconList and menuList.
		/// </summary>
		int active = -1;

		//================================================================
		public IconSelector(ALIGN align, bool background = false): base(align, background)
		{
			menuList = new List<ISubMenu>();
		}

		//================================================================
		public override void Close()
		{
			for(int i=0; i<menuList.Count; i++) { if (menuList[i] != null) { menuList[i].Close(); } }
			menuList.Clear();
			base.Close();
		}

		//================================================================
		public override void Align(ISubMenu attach=null)
		{
			base.Align(attach);

			// active is kept, so Drag, Update and Draw still go to that submenu; its own
			// Activate(false) state decides what it then does.
			if (active >= 0)
			{
				iconList[active].Selected = false;
				if(menuList[active]!=null) { menuList[active].Activate(false); }
			}
		}

		//================================================================
		public override void Add(ActionIcon button)//それっぽく置いとくー本当はsetかもつ
		{
			base.Add(button);
			// The null placeholder keeps menuList in step with iconList.
			menuList.Add(null);
		}

		//================================================================
		public void Add(ToggleIcon button, ISubMenu menu)//Tab的なインターフェースにする
		{
			base.Add(button);
			// Each submenu starts inactive until its icon is tapped.
			menu.Activate(false);
			menuList.Add(menu);
		}

		//================================================================
		public override bool Contain(Vector2 screenPos)
		{
			if (Enable)
			{
				// The active submenu is tested first so a touch inside its window is not taken as
				// an icon tap.
				if (active >= 0 && menuList[active] != null && menuList[active].Contain(screenPos)) { return true; }//activeが優先

				for (int i = 0; i < iconList.Count; i++)
				{
					// The icon's Contains also fires its own callback. Tapping the already active
					// icon deselects it and then selects it again, so it stays active.
					if (iconList[i].Contains(screenPos))
					{
						if (active >= 0)
						{
							iconList[active].Selected = false;
							if (menuList[active] != null) { menuList[active].Activate(false); }
						}
						iconList[i].Selected = true;
						if(menuList[i]!=null)
						{
							menuList[i].Align(this);
							menuList[i].Activate(true);
						}
						active = i;
						return true;
					}
				}

				//element切り替えでは背景から外れるので。
				if (background && backRect.Contains(screenPos)) { return true; }
			}

			return false;
		}

		//================================================================
		public override bool Drag(Vector2 pos, Vector2 vec)
		{
			if (Enable && active >= 0)
			{
				if (menuList[active] != null && menuList[active].Drag(pos, vec)) { return true; }
			}
			return base.Drag(pos, vec);
		}

		//================================================================
		public override void Update(float dt)
		{
			base.Update(dt);
			if (Enable && active >= 0)
			{
				if (menuList[active]!=null) { menuList[active].Update(dt); }
			}
		}

		//================================================================
		public override void Draw()
		{
			if (active >= 0)
			{
				if (menuList[active]!=null) { menuList[active].Draw(); }
			}
			base.Draw();
		}
	}
}
