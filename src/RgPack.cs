/*
 * Holds the rogue's carried items and runs the pack screen over them. Update turns one tap into an
 * action code for the caller, using the slot grid and the buttons that layout positions each time;
 * GetSelected then hands the chosen item out, splitting piles where it applies. PutIn merges items
 * of a kind into piles and refuses more once 24 units are carried, counting each unit of a
 * non-weapon pile and each weapon entry as one. OpenInit must run before Update or Draw, since it
 * creates the buttons they use.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa
{
	// The rogue's pack: what he carries, and the screen to use, drop and take off its items
	class RgPack
	{
		public const int MAX_PACK_COUNT = 24;
		const int COLS = 6;

		List<RgObj> items;
		/// <summary>
		/// Index into items of the highlighted slot, or -1 for none; Remove shifts it so it keeps
		/// pointing at the same item when an earlier entry leaves.
		/// </summary>
		int selected;
		public bool selectMode;				// choosing the item to identify

		ButtonObject btnClose;
		ButtonObject btnUse;
		ButtonObject btnDrop;
		ButtonObject btnTakeOff;

		public RgPack()
		{
			items = new List<RgObj>();
			Initialize();
		}

		public void Initialize()
		{
			items.Clear();
			selected = -1;
			selectMode = false;
		}

		public void OpenInit(bool tf)
		{
			selectMode = tf;
			selected = -1;
			// The buttons are built on the first open and reused after that; each is one icon
			// square, and layout gives their positions.
			if(btnClose == null){
				Rectangle rc = new Rectangle(0, 0, (int)Game1.instance.util.iconPX, (int)Game1.instance.util.iconPX);
				btnClose = Game1.instance.controllerFactory.Button(ControllerFactory.ButtonType.CLOSE, rc, true);
				btnUse = new ButtonObject();
				btnUse.Initialize(Utils.ContentLoad<Texture2D>("ui/gm_select"), rc, true);
				btnDrop = new ButtonObject();
				btnDrop.Initialize(Utils.ContentLoad<Texture2D>("ui/btn_down"), rc, true);
				btnTakeOff = new ButtonObject();
				btnTakeOff.Initialize(Utils.ContentLoad<Texture2D>("ui/btn_up"), rc, true);
			}
			layout();
		}

		//-1:close, 0:nothing, 1:use (or the item to identify), 2:drop, 3:take off
		public int Update()
		{
			Vector2 vec;
			// Only a tap counts, and layout is redone first so the hit rectangles follow the
			// current screen size.
			if(!Game1.instance.touchStatus.TapStat(out vec)){
				return 0;
			}
			layout();
			if(btnClose.Contains(vec)){
				return -1;
			}
			// A slot tap selects that item. In select mode it returns 1 at once; otherwise it only
			// shows the item's name. Slots past the item count never match.
			for(int i = 0; i < items.Count; i++){
				if(slotRect(i).Contains(vec)){
					selected = i;
					if(selectMode){
						return 1;
					}
					Game1.instance.util.Message(items[i].GetName());
					return 0;
				}
			}
			RgObj obj = GetSelected(false);
			// The action buttons need a selection and do nothing in select mode. Drop answers only
			// for an item not in use and Take off only for one in use, matching what Draw shows.
			if(obj == null || selectMode){
				return 0;
			}
			if(btnUse.Contains(vec)){
				return 1;
			}
			if(!obj.is_used && btnDrop.Contains(vec)){
				return 2;
			}
			if(obj.is_used && btnTakeOff.Contains(vec)){
				return 3;
			}
			return 0;
		}

		// the chosen item; remove: take it out (one of a pile, but a pile of weapons whole)
		public RgObj GetSelected(bool remove)
		{
			if(selected < 0 || selected >= items.Count){
				return null;
			}
			RgObj obj = items[selected];
			if(remove){
				// From a pile of three potions, the pack keeps two and a new one-item copy with
				// its own model is returned, with the selection left on the pile. A weapon pile or
				// a single item leaves the list whole and clears the selection.
				if(obj.quantity > 1 && obj.what_is != RgObj.T_WEAPON){
					obj.quantity--;
					RgObj one = new RgObj();
					one.RestoreObjPack(obj.GetObjPack());
					one.quantity = 1;
					one.SetupModel(one.what_is, modelNo(one));
					return one;
				}
				items.RemoveAt(selected);
				selected = -1;
			}
			return obj;
		}

		// put an item in: potions, scrolls, food and missiles of a kind pile up; false when the pack is full
		public bool PutIn(RgObj obj)
		{
			RgObj pile = null;
			foreach(RgObj o in items){
				// Food, scrolls and potions pile by kind alone. Missiles also need matching
				// enchantments and curse, and every other kind is never piled.
				if(o.what_is == obj.what_is && o.which_kind == obj.which_kind &&
				   (obj.what_is == RgObj.T_FOOD || obj.what_is == RgObj.T_SCROL || obj.what_is == RgObj.T_POTION ||
				    (obj.IsMissile() && o.hit_enchant == obj.hit_enchant && o.d_enchant == obj.d_enchant && o.is_cursed == obj.is_cursed))){
					pile = o;
					break;
				}
			}
			int count = 0;
			// A non-weapon adds its whole quantity, and a weapon entry adds one, except the
			// matching pile, which is left out. Example: a potion pile of 3 plus 2 swords counts
			// 5.
			foreach(RgObj o in items){
				if(o.what_is != RgObj.T_WEAPON){
					count += o.quantity;
				}else if(o != pile){
					count++;
				}
			}
			// Only the units already carried are checked, so an incoming pile of several still
			// goes in while the count is below 24.
			if(count >= MAX_PACK_COUNT){
				return false;
			}
			if(pile != null){
				pile.quantity += obj.quantity;
			}else{
				items.Add(obj);
			}
			return true;
		}

		// one used up (or stolen): the last of a pile leaves the pack
		public void Remove(RgObj obj)
		{
			int i = items.IndexOf(obj);
			if(i < 0){
				return;
			}
			// Takes one from a pile. The last one removes the entry, and the selection is cleared
			// if it was that entry or moved down if it came after it.
			if(obj.quantity > 1){
				obj.quantity--;
				return;
			}
			items.RemoveAt(i);
			if(selected == i){
				selected = -1;
			}else if(selected > i){
				selected--;
			}
		}

		// an item not in use, picked at random, for a thief
		public RgObj stealOne()
		{
			// Items in use are never picked; the result is null when everything is in use or the
			// pack is empty.
			List<RgObj> unused = items.FindAll(o => !o.is_used);
			if(unused.Count == 0){
				return null;
			}
			return unused[Game1.instance.getRand(0, unused.Count - 1)];
		}

		// the value of everything carried out of the dungeon
		public int Sell()
		{
			int gold = 0;
			foreach(RgObj o in items){
				// Food is neither identified nor counted; everything else is marked identified
				// before its value is read.
				if(o.what_is != RgObj.T_FOOD){
					o.identified = true;
					gold += o.GetValue();
				}
			}
			return gold;
		}

		public bool IsAmulet()
		{
			return items.Exists(o => o.what_is == RgObj.T_AMULET);
		}

		public void UncurseAll()
		{
			foreach(RgObj o in items){
				o.is_cursed = false;
			}
		}

		public RgObjPack[] GetSavePack()
		{
			return items.ConvertAll(o => o.GetObjPack()).ToArray();
		}

		// the icon of an item kind: the name of its model (RgObj.obj_tab_org) in Content
		public Texture2D getTex(int what_is, int which_kind)
		{
			// Kind 1 uses model1 when one is given, otherwise model0, and the ".txt" of the model
			// name is stripped to get the content name.
			string s = (which_kind == 1 && RgObj.obj_tab_org[what_is].model1 != "") ?
				RgObj.obj_tab_org[what_is].model1 : RgObj.obj_tab_org[what_is].model0;
			return Utils.ContentLoad<Texture2D>(s.Replace(".txt", ""));
		}

		/// <summary>
		/// Food picks its model by kind, missiles use model 1 and everything else model 0; both
		/// getTex and SetupModel take this number.
		/// </summary>
		int modelNo(RgObj obj)
		{
			if(obj.what_is == RgObj.T_FOOD){
				return obj.which_kind;
			}
			return obj.IsMissile() ? 1 : 0;
		}

		Rectangle slotRect(int i)
		{
			Utils utils = Game1.instance.util;
			int t = (int)(utils.iconPX + utils.marginPX);
			Rectangle rc;
			rc.Width = rc.Height = (int)utils.iconPX;
			// Six columns centred across the screen: the row is six icons plus five margins wide,
			// so its left edge sits half the leftover width in. The grid starts four icons down,
			// and slot 7 is column 1 of row 1.
			rc.X = (int)(utils.screenWidthPX - t * COLS + utils.marginPX) / 2 + i % COLS * t;
			rc.Y = (int)(utils.iconPX * 4) + i / COLS * t;
			return rc;
		}

		void layout()
		{
			Utils utils = Game1.instance.util;
			btnClose.X = (int)(utils.screenWidthPX - utils.iconPX - utils.marginPX);
			btnClose.Y = (int)utils.marginPX;
			btnUse.X = (int)(utils.screenWidthPX / 2 - utils.iconPX - utils.marginPX);
			btnUse.Y = (int)(utils.screenHeightPX - utils.iconPX - utils.marginPX);
			btnDrop.X = btnTakeOff.X = (int)(utils.screenWidthPX / 2 + utils.marginPX);
			btnDrop.Y = btnTakeOff.Y = btnUse.Y;
		}

		public void Draw()
		{
			Utils utils = Game1.instance.util;
			SpriteBatch sb = Game1.instance.spriteBatch;
			layout();

			sb.Begin();

			Rectangle rc = slotRect(0);
			// The dark panel spans from slot 0 to the last slot plus a margin on each side, so it
			// covers all 24 slots however few are filled.
			Rectangle rc2 = slotRect(MAX_PACK_COUNT - 1);
			rc = new Rectangle(rc.X - (int)utils.marginPX, rc.Y - (int)utils.marginPX,
				rc2.Right - rc.X + (int)utils.marginPX * 2, rc2.Bottom - rc.Y + (int)utils.marginPX * 2);
			sb.Draw(Game1.instance.whiteTex, rc, new Color(Color.Black, 0.6f));

			float sz = utils.iconPX * 0.4f;
			for(int i = 0; i < MAX_PACK_COUNT; i++){
				rc = slotRect(i);
				// The selected slot is orange, an item in use is pale blue, and other slots are
				// faint white.
				Color c = (i == selected) ? Color.Orange : new Color(Color.White, 0.2f);
				if(i < items.Count && i != selected && items[i].is_used){
					c = new Color(Color.SkyBlue, 0.6f);
				}
				sb.Draw(Game1.instance.whiteTex, rc, c);

				if(i < items.Count){
					RgObj obj = items[i];
					sb.Draw(getTex(obj.what_is, modelNo(obj)), rc, Color.White);
					if(obj.quantity > 1){
						string _str = "" + obj.quantity;
						Vector2 pos;
						// x steps back half a glyph size per digit from the slot's right edge, and
						// y sits one glyph size, 0.4 of an icon, above its bottom.
						pos.X = rc.Right - sz * _str.Length / 2;
						pos.Y = rc.Bottom - sz;
						Game1.instance.DrawSpriteStringPXWithShadow(sb, pos, _str, sz, Color.White, Color.Black, 2, true);
					}
				}
			}

			btnClose.Draw(sb);
			RgObj sel = GetSelected(false);
			if(sel != null && !selectMode){
				btnUse.Draw(sb);
				if(sel.is_used){
					btnTakeOff.Draw(sb);
				}else{
					btnDrop.Draw(sb);
				}
			}

			sb.End();
		}
	}
}
