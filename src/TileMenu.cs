/*
 * Shows a full-screen grid of icon tiles that the player picks by tapping. Icons are drawn with
 * SpriteBatch, and each label is an Android TextView added to a FrameLayout when Show turns on and
 * removed when it turns off. Update turns a tap into a selected index: the index of the tapped
 * enabled item, or -1 for the close button. Callers read the result through SelectedId or
 * SelectedName. The constructor fixes all layout from Game1.instance.util. GetItemRect is shared
 * by label placement, hit testing and drawing, so all three agree on where each tile sits.
 */
using System.Collections.Generic;
using Android.Widget;
using Android.Views;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace VelroRa
{
	public class TileMenu
	{
		private List<TileItem> items;
		private int selected;
		private bool show;
		private int iconColNum;
		private int iconLeftPX;
		private int iconTopPX;
		private int iconPX;
		private int marginPX;
		private Rectangle menuRect;
		private ButtonObject closeButton;

		public TileMenu()
		{
			items = new List<TileItem>();
			selected = -1;
			show = false;

			Utils util = Game1.instance.util;

			// Rect
			menuRect.X = (int)util.marginPX;
			menuRect.Y = (int)util.marginPX;
			menuRect.Width = (int)(util.screenWidthPX - util.marginPX * 2);
			menuRect.Height = (int)(util.screenHeightPX - util.marginPX * 2);
			// Each column takes 1.5 icon widths, one icon plus half an icon of gap, truncated. For
			// example, a width of 1000 and iconPX 100 give 6 columns.
			iconColNum = (int)(menuRect.Width / (util.iconPX * 1.5f));

			iconTopPX = menuRect.Top + (int)(util.iconPX + util.marginPX);
			// This centres the grid, treating the last column as having no trailing gap. With the
			// numbers above, the grid spans 6*150-50 = 850, so the left offset is (1000-850)/2 =
			// 75.
			iconLeftPX = menuRect.Left + (menuRect.Width - (int)(util.iconPX * 1.5f) * iconColNum + (int)util.iconPX / 2) / 2;
			iconPX = (int)util.iconPX;
			// The half-icon gap matches the 1.5-icon column pitch used for iconColNum.
			marginPX = (int)util.iconPX / 2;

			// Button
			Rectangle rct;
			rct.X = menuRect.Right - (int)util.iconPX;
			rct.Y = menuRect.Top;
			rct.Width = rct.Height = (int)util.iconPX;
			closeButton = Game1.instance.controllerFactory.Button(ControllerFactory.ButtonType.CLOSE, rct, true);
		}

		public int SelectedId
		{
			get
			{
				if (selected < 0)
				{
					return -1;
				}
				return items[selected].id;
			}
		}

		public string SelectedName
		{
			get
			{
				if (selected < 0)
				{
					return "";
				}
				return items[selected].name;
			}
		}

		public bool Show
		{
			get
			{
				return show;
			}
			set
			{
				show = value;

				// Labels are attached to the FrameLayout found in the activity by this resource
				// id. Showing adds them and hiding removes them, so Show should alternate between
				// true and false.
				FrameLayout layoutBase = Game.Activity.FindViewById<FrameLayout>(2131492985);
				if (show)
				{
					Utils util = Game1.instance.util;
					for (int i = 0; i < items.Count; i++)
					{
						Rectangle rct = GetItemRect(i);
						// Each label starts half an icon left of its tile, just below it. The
						// 2*iconPX row pitch leaves one icon of height under each row for it.
						int leftMargin = rct.Left - (int)util.iconPX / 2;
						int topMargin = rct.Bottom + 1;
						((ViewGroup.MarginLayoutParams)items[i].lp).SetMargins(leftMargin, topMargin, 0, 0);
						layoutBase.AddView(items[i].tv, items[i].lp);
					}
				}
				else
				{
					foreach (TileItem item in items)
					{
						layoutBase.RemoveView(item.tv);
					}
				}
			}
		}

		/// <summary>
		/// 項目を追加する
		/// </summary>
		/// <param name="id">項目の一意のID</param>
		/// <param name="name">項目名</param>
		/// <param name="tex">画像のテクスチャ</param>
		/// <param name="enable">選択できるかどうか</param>
		public bool AddItem(int id, string name, Texture2D tex, bool enable = true)
		{
			// Negative ids are refused because SelectedId uses -1 to mean nothing is selected.
			if (id < 0)
			{
				return false;
			}
			items.Add(new TileItem(id, name, tex, enable));
			return true;
		}

		/// <summary>
		/// 指定のアイテムのRectを返す
		/// </summary>
		/// <returns>アイテムのRect。</returns>
		/// <param name="no">アイテム番号。</param>
		public Rectangle GetItemRect(int no)
		{
			// Index to grid cell. With 6 columns, item 8 is column 2, row 1, giving x = 2*150+75 =
			// 375 and y = 200 + iconTopPX.
			int x = no % iconColNum;
			int y = no / iconColNum;

			Rectangle rct;
			rct.X = x * (iconPX + marginPX) + iconLeftPX;
			rct.Y = y * iconPX * 2 + iconTopPX;
			rct.Width = rct.Height = iconPX;

			return rct;
		}

		public void EnableItem(int id)
		{
			for (int i = 0;i < items.Count; i++)
			{
				if (items[i].id == id)
				{
					// Enable is called on a local copy that is then written back, so the change
					// reaches the list even if TileItem is a value type. Every item with a
					// matching id is enabled.
					TileItem item = items[i];
					item.Enable();
					items[i] = item;
				}
			}
		}

		/// <summary>
		/// アップデート。
		/// </summary>
		/// <returns>選択状態の変更</returns>
		public bool Update()
		{
			if (show == false)
			{
				return false;
			}

			Rectangle rct;
			Vector2	pos;
			int iconMax = items.Count;

			if (Game1.instance.touchStatus.TapStat(out pos))
			{
				// Tap
				if (closeButton.Contains(pos))
				{
					// close
					selected = -1;
					// The close button also reports a change, with selected reset to -1, so
					// callers must check SelectedId.
					return true;
				}

				for (int i = 0; i < iconMax; i++)
				{
					// Touch判定
					if (items[i].enable == false)
					{
						// Disabled items cannot be selected, though Draw still shows them tinted
						// black.
						continue;
					}

					// 該当アイコンを計算
					rct = GetItemRect(i);
					if (rct.Contains(pos))
					{
						// Found
						selected = i;
						return true;
					}
				}
			}

			// A missing tap, or a tap on empty space, leaves the previous selection as it was.
			return false;
		}

		/// <summary>
		/// 描画
		/// </summary>
		public void Draw()
		{
			if (show == false)
			{
				return;
			}

			SpriteBatch sb = Game1.instance.spriteBatch;
			Utils util = Game1.instance.util;
			Rectangle rct;

			// メインメニュー
			sb.Begin();
			util.DrawCornerRect(sb, menuRect, Color.Gray, 255*2+1);
			closeButton.Draw(sb);
			sb.End();

			// メニューアイコン
			sb.Begin();
			// num tracks the list position so each texture lands in the same rectangle that Update
			// hit-tests.
			int num = 0;
			foreach (TileItem item in items)
			{
				rct = GetItemRect(num);
				sb.Draw(item.tex, rct, item.enable ? Color.White : Color.Black);
				num++;
			}
			sb.End();
		}
	}
}
