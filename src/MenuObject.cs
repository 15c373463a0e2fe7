/*
 * Builds a strip of tappable icon buttons that can open nested submenus, places it against the
 * screen or against the parent's selected item, and turns touches into a chosen item. Initialize
 * fills the item, texture and per-item parameter lists side by side. OpenMenu measures the
 * textures, scales them to the icon size, places the strip and clamps or shrinks it to fit the
 * screen. Update is called each frame: while a child is open it forwards to that child and returns
 * its result, otherwise it reads touches, highlights pressed items, opens children or records the
 * tapped item. Draw and DrawSubMenu render the strip and the open chain of children, and GetRoot
 * walks parent links up to the top menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa
{

	public class MenuObject
	{

		/// <summary>
		/// Content paths indexed by the integer value of EnumMenuItems, so their order must match
		/// the enum; Initialize loads each item's texture with MenuIconName[(int)item]. The first
		/// two entries are the same path, one for ButtonNone and one for ButtonMenu.
		/// </summary>
		public static readonly string[] MenuIconName =
{
            //MENU;		
            "ui/menu",
			"ui/menu",
			"ui/btn_close",
			"ui/emm_viewmode",
			"ui/emm_save",
			"ui/emm_load",
			"ui/emm_shopload",
			"ui/emm_netsave",
			"ui/emm_netload",
			"ui/emm_exit",
			"ui/movemode",
			"ui/undo",
			"ui/emm_clear",
			"ui/gm_start",
			"ui/gm_select",
			"ui/gm_exit",
			"ui/emm_revert",
			"ui/emm_edit",	
			"ui/emm_export",
			"ui/emm_qrload",
			"ui/emm_qrsave",
		};

        /// <summary>
        /// Recurses through parentObject until it reaches the menu that was built without a parent.
        /// </summary>
        public MenuObject GetRoot()
        {
            if (parentObject == null)
            {
                return this;
            }
            return parentObject.GetRoot();
        }

        /// <summary>
        /// closedMenu is cleared by OpenMenu and set by CloseMenu only when it really closes, which
        /// for a root menu needs closeRoot.
        /// </summary>
        public bool isOpen()
        {
            return !closedMenu;
        }

        /// <summary>
        /// Reports closeAnimated, which CloseMenu sets when a disappear animation other than
        /// NoAnimation is configured.
        /// </summary>
        public bool isClosing()
        {
            return closeAnimated;
        }

        /// <summary>
        /// Item ids; each value is also the index of its icon path in MenuIconName, so a new value
        /// has to go into both at the same position.
        /// </summary>
        public enum EnumMenuItems
        {
            ButtonNone = 0,
            ButtonMenu,
            ButtonClose,
            ButtonViewMode,
            ButtonSave,
            ButtonLoad,
            ButtonShopLoad,
            ButtonSaveNet,
            ButtonLoadNet,
            ButtonExit,
            ButtonMoveMode,
			ButtonUndo,
            ButtonClear,
            ButtonGmStart,
            ButtonGmSelect,
            ButtonGmExit,
			ButtonRevert,
			ButtonEdit,
			ButtonExport,
			ButtonScanQRCode,
			ButtonBuildQRCode,
		}

		//menu
		protected MenuObject selObj = null;
		/// <summary>
		/// Index into items of the last tapped item, or -1 when nothing is selected; children are
		/// placed against this item and DrawSubMenu uses it to find the open child.
		/// </summary>
		protected int selItem = -1;

		/// <summary>
		/// items, subMenu, menuTex and itemsParam are parallel lists: entry i of each describes the
		/// same button, and the code indexes them all with the same i.
		/// </summary>
		protected List<EnumMenuItems> items;
		protected List<MenuObject> subMenu;

		protected List<Texture2D> menuTex;
		protected List<MenuObjParam> itemsParam;

		/// <summary>
		/// While set, Update handles no input and counts down no highlights, and Draw draws
		/// nothing.
		/// </summary>
		public bool stopUpdate;

		/// <summary>
		/// Maps selItem to its item id, giving ButtonNone while nothing is selected.
		/// </summary>
		public EnumMenuItems selectedItem
		{
			get
			{
				if (selItem >= 0)
				{
					return items[selItem];
				}
				return EnumMenuItems.ButtonNone;
			}

		}

        /// <summary>
        /// Changes only the first item with that id; an id not in the menu is ignored. Draw turns
        /// the status into gray, white or red, and Disable also keeps taps from highlighting,
        /// opening or selecting the item.
        /// </summary>
        public void SetItemDisplay(EnumMenuItems itemName, MenuObjParam.EnumDisplayStatus stat){

            for(int i = 0 ; i < items.Count ; i++){
                if(items[i] == itemName){
                    MenuObjParam item = itemsParam[i];
                    item.displayStatus = stat;
                    itemsParam[i] = item;
                    break;
                }
            }

        }
		
		/// <summary>
		/// While selObj is set, Update keeps returning this menu and reads no touches, so the
		/// caller has to call this after handling a choice.
		/// </summary>
		public void ClearSelectedItem(){
			selObj = null;
			selItem = -1;
		}

		/// <summary>
		/// Gives the top-left corner (p1) and size (p2) of the selected slot, or zeros with nothing
		/// selected; a child's OpenMenu uses it as its anchor.
		/// </summary>
		public void GetSelectedItemPos(out Vector2 p1, out Vector2 p2){
			p1.X = 0;	p1.Y = 0;
			p2.X = 0;	p2.Y = 0;

			if(selItem == -1){
				return;
			}

			float x =0;
			float y =0;
			int pos = selItem;
			// Up and Left strips put item 0 at the far end, so the slot is counted backwards from
			// menuPosReal. Example: 4 items going Up with 50 high slots and selItem 1 give pos 2
			// and p1.Y = menuPosReal.Y + 100.
			switch(itemDir){
			case EnumDirection.Up:
				pos = items.Count-1 - pos;
				y = itemWH.Y;
				break;
			case EnumDirection.Down:
				y = itemWH.Y;
				break;
			case EnumDirection.Left:
				pos = items.Count-1 - pos;
				x = itemWH.X;
				break;
			case EnumDirection.Right:
			default:
				x = itemWH.X;
				break;
			}
			p1.X = menuPosReal.X + x*pos;
			p1.Y = menuPosReal.Y + y*pos;
			p2.X = itemWH.X;
			p2.Y = itemWH.Y;
		}

		/// <summary>
		/// In the shown code only NoAnimation versus any other value matters: any other value sets
		/// the open or close flag.
		/// </summary>
		public enum EnumMenuAnimation
		{
			NoAnimation,
            AppearFromTop,
			AppearFromBottom,
			AppearFromLeft,
			AppearFromRight,
            AppearFromItemTop,
            AppearFromItemBottom,
            AppearFromItemLeft,
            AppearFromItemRight,
		}

        protected float itemMargin;

		/// <summary>
		/// Replaces the items with the given values, loads one texture per value, leaves the menu
		/// closed and stores the layout options; nothing shows until OpenMenu. Each value needs a
		/// MenuIconName entry.
		/// </summary>
		public void Initialize(EnumPosition posPolicy, EnumDirection dir, float frameMarginX, float frameMarginY, EnumMenuAnimation app, EnumMenuAnimation disapp, params EnumMenuItems[] values)
		{
			Utils utl = Game1.instance.util;

			// Children from an earlier Initialize are dropped here, so AddSubMenu must be called
			// after this.
			items = new List<EnumMenuItems>();
			subMenu = new List<MenuObject>();

			itemsParam = new List<MenuObjParam>();
			for (int i = 0; i < values.Length; i++)
			{
				items.Add(values[i]);
				subMenu.Add(null);
				menuTex.Add(Utils.ContentLoad<Texture2D>(MenuIconName[(int)values[i]]));

				MenuObjParam prm = new MenuObjParam();
				prm.displayStatus = MenuObjParam.EnumDisplayStatus.Enable;
				prm.pushedCount = 0;
				itemsParam.Add(prm);
			}

			selObj = null;
			openSubMenu = false;
			// With closedMenu true, RecalcPosition below only computes margins and does not open
			// the menu.
			closedMenu = true;
			count = 0;

			appAnim = app;
			disappAnim = disapp;
			openAnimated = false;
			closeAnimated = false;

            itemPosPolicy = posPolicy;
            itemDir = dir;
            itemMargin = utl.marginDP;

            // The unsigned margins are kept so each RecalcPosition flips signs from these rather
            // than from an already flipped value.
            frameMarginXOrg = frameMarginX;
            frameMarginYOrg = frameMarginY;

            RecalcPosition();
        }

        /// <summary>
        /// Turns the stored margins into a signed offset for the position policy, then reopens the
        /// menu if it was open so the new offset is applied.
        /// </summary>
        public void RecalcPosition(){
            bool wasClosed = closedMenu;

            if (!wasClosed)
            {
                // CloseMenu(true) closes even a root menu; it also closes children and clears the
                // selection, which the reopen below does not restore.
                CloseMenu(true);
            }

            frameMargin.X = frameMarginXOrg;
            frameMargin.Y = frameMarginYOrg;
            // Right-side policies negate X and the vertical center ones drop the axis they center
            // on. Example: TopRight with margins 10 and 20 gives -10 and 20; a policy with no case
            // here keeps both as given.
            switch (itemPosPolicy)
            {
            case EnumPosition.Center:
				frameMargin.X = 0;
				frameMargin.Y = 0;
				break;
            case EnumPosition.TopRight:
                frameMargin.X = -frameMargin.X;
                break;
            case EnumPosition.BottomLeft:
                frameMargin.Y = -frameMargin.Y;
                break;
            case EnumPosition.BottomRight:
                frameMargin.X = -frameMargin.X;
                frameMargin.Y = -frameMargin.Y;
                break;

			case EnumPosition.TopCenter:
                frameMargin.X = 0;
                frameMargin.Y = -frameMargin.Y;
                break;
            case EnumPosition.BottomCenter:
                frameMargin.X = 0;
                frameMargin.Y = -frameMargin.Y;
                break;

			case EnumPosition.LeftCenter:
                frameMargin.Y = 0;
                break;
            case EnumPosition.RightCenter:
                frameMargin.X = -frameMargin.X;
                break;
            }
            
            if(!wasClosed){
                OpenMenu();

            }
        }

        /// <summary>
        /// Left edge of the strip converted through util.DPtoPix, for callers working in pixels.
        /// </summary>
        public float X_PX { get { return Game1.instance.util.DPtoPix(menuPosReal.X); } }
        public float Y_PX { get { return Game1.instance.util.DPtoPix(menuPosReal.Y); } }

        /// <summary>
        /// A new value is only used at the next OpenMenu, where it is added to the slot size along
        /// the strip.
        /// </summary>
        public float ItemMarginDP { get { return itemMargin; } set { itemMargin = value; } }

        /// <summary>
        /// Creates empty lists and a closed menu; a menu given a parent p is treated as a submenu
        /// by OpenMenu placement, CloseMenu and touch handling.
        /// </summary>
        public MenuObject( string menuName ,MenuObject p = null)
        {
            parentObject = p;
			name = menuName;
            selObj = null;
            selItem = -1;

            items = new List<EnumMenuItems>();
            subMenu = new List<MenuObject>();

            menuTex = new List<Texture2D>();
            itemsParam = new List<MenuObjParam>();

            autoHide = false;

        }

        /// <summary>
        /// Null for a root menu; AddSubMenu sets it for children.
        /// </summary>
        private MenuObject parentObject;

		//Ç¥é¶ç¹ç°åº§æ¨
		private Vector2 menuPos;

		//å®éã®åº§æ¨
		private Vector2 menuPosReal;
		/// <summary>
		/// menuPos is where item 0 is drawn, each next item stepping by menuVXY; menuPosReal is the
		/// top-left of the whole strip and menuPosWH its size, which together form the hit
		/// rectangle. They differ only for Up and Left strips.
		/// </summary>
		private Vector2 menuPosWH;

        /// <summary>
        /// Attaches a new auto-hiding child to the first item with that id, replacing any child
        /// already there, and returns null when the id is not in this menu. The child stays empty
        /// until its own Initialize.
        /// </summary>
        public MenuObject AddSubMenu(EnumMenuItems item ,string name){

            for (int i = 0; i < items.Count; i++)
            {
                if(items[i] == item){
                    subMenu[i] = new MenuObject(name, this);
                    subMenu[i].SetAutoHide(true);

                    return subMenu[i];
                }                
            }

            return null;

        }

        /// <summary>
        /// Returns null when the item is absent or has no child.
        /// </summary>
        public MenuObject GetSubMenu(EnumMenuItems item)
        {

            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] == item)
                {
                    return subMenu[i];
                }
            }

            return null;

        }

		/// <summary>
		/// Scale applied to every icon when drawn; OpenMenu sets it to reach the icon size and
		/// lowers it further when the strip does not fit.
		/// </summary>
		float itemRatio; //ãµã¤ãºå¤æ´
		/// <summary>
		/// Size of one slot after scaling, including the margin along the strip direction.
		/// </summary>
		Vector2 itemWH;

		EnumPosition itemPosPolicy; //å¯¾åããã¯ã®åº§æ¨
		EnumDirection itemDir; //ãã¬ã¼ã ã®æ¹å

		/// <summary>
		/// Step from one item's drawing position to the next; its sign follows the direction, so Up
		/// and Left strips are drawn backwards from menuPos.
		/// </summary>
		Vector2 menuVXY;
		Vector2 frameMargin;

		/// <summary>
		/// Set when this menu opens a child; Update clears it once no child reports open.
		/// </summary>
		bool openSubMenu;
		/// <summary>
		/// When set, Update calls IgnoreTouchStatus on every frame it handles input.
		/// </summary>
		bool modal;
		/// <summary>
		/// Set on children by AddSubMenu: a tap that misses every item then closes the parent's
		/// children, and the parent too when it is itself a submenu.
		/// </summary>
		bool autoHide;

		//ã¢ãã¡ã¼ã·ã§ã³æå ±
		bool openAnimated;
		bool closeAnimated;
		EnumMenuAnimation appAnim;
		EnumMenuAnimation disappAnim;
		int count;

		/// <summary>
		/// True while a touch that began on this menu, or on the parent's item that owns it, is
		/// being tracked.
		/// </summary>
		bool controlTouch;

		/// <summary>
		/// ã¡ãã¥ã¼ãéã
		/// </summary>
		/// <returns>The menu.</returns>
		public bool OpenMenu()
		{
			// Computes the whole layout: slot size, anchor, screen clamping, strip rectangle and
			// item step. For a child, the parent's selItem must already point at the owning item,
			// since the anchor comes from it.
			closedMenu = false;

			if (appAnim != EnumMenuAnimation.NoAnimation)
			{
				openAnimated = true;
				count = 0;
			}

			Utils utl = Game1.instance.util;

			//ã¡ãã¥ã¼ã¢ã¤ãã ã®æå¤§X,Y
			float maxx = 0;
			float maxy = 0;
			// All slots share the largest texture width and height.
			for (int i = 0; i < menuTex.Count; i++)
			{
				if (menuTex[i].Width > maxx)
				{
					maxx = menuTex[i].Width;
				}
				if (menuTex[i].Height > maxy)
				{
					maxy = menuTex[i].Height;
				}
			}
			maxx = utl.PixtoDP(maxx);
			maxy = utl.PixtoDP(maxy);
			itemRatio = 1;
			// Icons smaller than util.iconDP on either side are scaled so their smaller side
			// reaches iconDP. Example: 24 by 32 with iconDP 48 gives ratio 2 and a 48 by 64 slot;
			// larger icons keep ratio 1.
			if (maxy < utl.iconDP || maxx < utl.iconDP)
			{
				float dsize = maxy;
				if (maxy > maxx)
				{
					dsize = maxx;
				}
				itemRatio = utl.iconDP / dsize;
				maxx *= itemRatio;
				maxy *= itemRatio;
			}

			// The margin is added only along the axis the strip grows on, spacing items apart.
			switch (itemDir)
			{
			case EnumDirection.Up:
			case EnumDirection.Down:
				maxy += itemMargin;
				break;
			case EnumDirection.Left:
			case EnumDirection.Right:
				maxx += itemMargin;
				break;
			}

			//ã¡ãã¥ã¼ã®è¨­å®åº§æ¨
			Vector2 setPos;
            setPos.X = 0;
            setPos.Y = 0;

			// A child is anchored on its parent's selected slot; Left-side policies step one slot
			// width left and TopCenter one slot height up, so the first slot sits beside or above
			// that slot.
			if (parentObject != null)
			{
				Vector2 wh, wwh;
				parentObject.GetSelectedItemPos(out wh, out wwh);

				switch(itemPosPolicy){
				case EnumPosition.Center:
					setPos.X = wh.X;
					setPos.Y = wh.Y;
					break;
				case EnumPosition.TopLeft:
					setPos.X = wh.X - maxx;
					setPos.Y = wh.Y;
					break;
				case EnumPosition.TopRight:
					setPos.X = wh.X + wwh.X;
					setPos.Y = wh.Y;
					break;
				case EnumPosition.BottomLeft:
					setPos.X = wh.X - maxx;
					setPos.Y = wh.Y+wwh.Y;
					break;
				case EnumPosition.BottomRight:
					setPos.X = wh.X + wwh.X;
					setPos.Y = wh.Y + wwh.Y;
					break;
					
				case EnumPosition.TopCenter:
					setPos.X = wh.X+wwh.X/2;
					setPos.Y = wh.Y - maxy;
					break;
				case EnumPosition.BottomCenter:
					setPos.X = wh.X + wwh.X/2;
					setPos.Y = wh.Y + wwh.Y;
					break;

				case EnumPosition.LeftCenter:
					setPos.X = wh.X - maxx;
					setPos.Y = wh.Y+ wwh.Y/2;
					break;
				case EnumPosition.RightCenter:
					setPos.X = wh.X + wwh.X;
					setPos.Y = wh.Y + wwh.Y/2;
					break;
				}
			}
			else
			{
				// A root menu asks util.GetPos for a screen position from the policy, slot size
				// and direction.
				setPos = utl.GetPos(itemPosPolicy, itemPosPolicy, maxx, maxy, itemDir);
			}
				
			setPos.X += frameMargin.X;
			setPos.Y += frameMargin.Y;

			//æé·è¡¨ç¤ºã®ãã¿ã³
			Vector2 screen = utl.GetScreenDP();
			// Keeps the first slot inside the right and bottom edges; left and top are handled per
			// direction below.
			if(setPos.X + maxx > screen.X){
				setPos.X = screen.X - maxx;
			}
			if(setPos.Y + maxy > screen.Y){
				setPos.Y = screen.Y - maxy;
			}

			//ã¡ãã¥ã¼ã®æå¤§æ°
            int itemCount = menuTex.Count;

			menuVXY.X = 0;
			menuVXY.Y = 0;

			//æå®æ¹åã«ãã¬ã¼ã å¤æ´ãã
            switch (itemDir)
            {
            case EnumDirection.Up:
                // An Up strip needs (itemCount-1) slots of room above setPos; without it, it is
                // pushed down, and if it then overflows the bottom, every slot shrinks by screen
                // height over needed height. Example: 5 slots of 100 on a 300 high screen:
                // setPos.Y becomes 400, shrink is 300/500 = 0.6, slots become 60 and setPos.Y 240.
                if (setPos.Y - maxy * (itemCount - 1) < 0)
                {
					setPos.Y = maxy * (itemCount - 1);

					//ãµã¤ãºãªãµã¤ãº
					if(setPos.Y + maxy > screen.Y){
						float shrink = (float)screen.Y/(float)(setPos.Y + maxy);
						itemRatio *= shrink;
						maxx *= shrink;
						maxy *= shrink;
						setPos.X += maxx/2;
						setPos.Y = maxy * (itemCount - 1);
					}
				}
				menuPosReal.X = setPos.X;
				// The strip's top lies (itemCount-1) slots above item 0 at setPos.
				menuPosReal.Y = setPos.Y - maxy * (itemCount - 1);
				menuPosWH.X	= maxx;
				menuPosWH.Y = maxy*itemCount;
				menuVXY.Y = - maxy;
				break;
            case EnumDirection.Right:
				// A Right strip past the right edge is slid left; if that passes the left edge, it
				// is pinned at 0 and scaled to screen width. Example: 10 slots of 100 on an 800
				// wide screen give shrink 0.8 and 80 wide slots.
				if (setPos.X + maxx * itemCount > screen.X)
				{
					setPos.X = screen.X - maxx * itemCount;

					//ãµã¤ãºãªãµã¤ãº
					if (setPos.X < 0)
					{
						float shrink = (float)screen.X / (float)(maxx * itemCount);
						itemRatio *= shrink;
						setPos.X = 0;
						setPos.Y += maxy * shrink / 2;
						maxx *= shrink;
						maxy *= shrink;
					}
				}
				menuPosReal.X = setPos.X;
				menuPosReal.Y = setPos.Y;
				menuPosWH.X = maxx * itemCount;
				menuPosWH.Y = maxy;
				menuVXY.X = maxx;
				break;
            case EnumDirection.Down:
				// Down strips are not moved, only shrunk to fit between setPos.Y and 32 above the
				// bottom. Example: setPos.Y 100, 6 slots of 100 and a 532 high screen give shrink
				// 400/600, about 0.667.
				if (setPos.Y + maxy * itemCount > screen.Y-32)
				{
					float shrink = ((float)screen.Y-setPos.Y-32) / (float)(maxy * itemCount);
					itemRatio *= shrink;
					setPos.X += maxx*shrink / 2;
					maxx *= shrink;
					maxy *= shrink;
				}
				menuPosReal.X = setPos.X;
				menuPosReal.Y = setPos.Y;
				menuPosWH.X = maxx;
				menuPosWH.Y = maxy * itemCount;
				menuVXY.Y = maxy;
				break;
            case EnumDirection.Left:
				// Left strips mirror Up along X: they need (itemCount-1) slots of room left of
				// setPos, are pushed right without it, and shrink when that overflows the right
				// edge.
				if (setPos.X - maxx*(itemCount-1) < 0)
				{
					setPos.X = maxx*(itemCount-1);
					if (setPos.X + maxx > screen.X)
					{
						float shrink = (float)screen.X / (float)(setPos.X + maxx);
						itemRatio *= shrink;
						setPos.Y += maxy * shrink / 2;
						maxx *= shrink;
						maxy *= shrink;
						setPos.X = maxx * (itemCount - 1);
					}
				}
				menuPosReal.X = setPos.X - maxx * (itemCount-1);
				menuPosReal.Y = setPos.Y;
				menuPosWH.X = maxx * itemCount;
				menuPosWH.Y = maxy;
				menuVXY.X = -maxx;
				break;
            }

			// menuPos keeps item 0's position after any push or shrink.
			menuPos.X = setPos.X;
			menuPos.Y = setPos.Y;

			itemWH.X = maxx;
			itemWH.Y = maxy;

            //ãã°èª¿æ´
			for (int i = 0; i < itemsParam.Count; i++)
			{
				// Clears highlights left from before the close, so a reopened menu shows every
				// item unpressed.
				MenuObjParam prm = itemsParam[i];
				prm.pushedCount = 0;
				itemsParam[i] = prm;
			}


			return !closedMenu;

		}

        /// <summary>
        /// Runs the normal layout, then moves both the draw anchor and the hit rectangle's corner
        /// to the given pixel point, keeping the computed size and step.
        /// </summary>
        public void OpenMenuDirect(float x_px, float y_px)
        {
            OpenMenu();
            menuPosReal.X = menuPos.X = Game1.instance.util.PixtoDP(x_px);
            menuPosReal.Y = menuPos.Y = Game1.instance.util.PixtoDP(y_px);
        }


        /// <summary>
        /// Closes the menu.
        /// </summary>
        /// <returns>The menu.</returns>
        /// <param name="closeRoot">If set to <c>true</c> close root.</param>
        public bool CloseMenu(bool closeRoot = false)
		{
			// Children are always closed and the selection always cleared, but this menu is marked
			// closed only when it is a submenu or closeRoot is true; the return value tells the
			// caller whether it stayed open.
			if (openSubMenu)
			{
				CloseSubMenu();
			}
			selObj = null;
            selItem = -1;
			if ((closeRoot) || (parentObject != null))
			{
				closedMenu = true;
				if (disappAnim != EnumMenuAnimation.NoAnimation)
				{
					closeAnimated = true;
					count = 0;
				}
			}

			return !closedMenu;
		}

        /// <summary>
        /// Closes every child; a child that had its own child open first gets its owning item in
        /// this menu highlighted through VirtualPush. Each child's CloseMenu also closes its own
        /// children.
        /// </summary>
        public void CloseSubMenu()
        {
            for (int i = 0; i < subMenu.Count; i++)
            {
                if (subMenu[i] != null)
                {
                    if (subMenu[i].openSubMenu)
                    {
                        VirtualPush(subMenu[i]);
                    }
                    subMenu[i].CloseMenu();
                }
            }
			openSubMenu = false;
        }

        /// <summary>
        /// Opens the item's child, if any, and flags it so Update forwards input to it; the child
        /// is placed against this menu's selItem.
        /// </summary>
        public bool OpenSubMenu(EnumMenuItems item)
        {
            bool ret = false;

            MenuObject sub = GetSubMenu(item);
            if (sub != null)
            {
                sub.OpenMenu();
				openSubMenu = true;

            }

            return ret;
        }

        public void SetModal(bool m)
		{
			modal = m;
		}

        public void SetAutoHide(bool m)
        {
            autoHide = m;
        }

        /// <summary>
        /// Highlights every enabled item whose child is obj. pushedCount is set to deltaTime plus
        /// 0.001, so it stays above zero after one Update decrement at the same deltaTime and the
        /// press shows for that frame.
        /// </summary>
        public void VirtualPush(MenuObject obj)
        {
            for (int i = 0; i < items.Count; i++)
            {
				if (subMenu[i] != null && subMenu[i].Equals(obj) && itemsParam[i].displayStatus != MenuObjParam.EnumDisplayStatus.Disable)
				{
                    MenuObjParam item = itemsParam[i];
                    item.pushedCount = Game1.instance.deltaTime + 0.001f;
                    itemsParam[i] = item;
                }
            }

        }


        /// <summary>
        /// Frames in which Update drops tap-end events; set to 4 when a release selects an item
        /// through nextMenu, so that frame's selection comes from nextItemN.
        /// </summary>
        int tcancelTime;

		/// <summary>
		/// Unsigned margins from Initialize; RecalcPosition derives frameMargin from them.
		/// </summary>
		float frameMarginXOrg;
		float frameMarginYOrg;


		public string name = "";

        /// <summary>
        /// Only OpenMenu clears this.
        /// </summary>
        private bool closedMenu = true;

		/// <summary>
		/// ã¡ãã¥ã¼ã®æ´æ°ã
		/// </summary>
		public MenuObject Update()
		{
			//ã¢ãã¡ã¼ã·ã§ã³æå ±
			bool nextMenu = false;
			// Returns the menu whose item was chosen, or null. A pick is made on one call and
			// returned from the next call on, every frame until ClearSelectedItem; while a child
			// is open, the child's result is returned instead, so a pick anywhere in the tree
			// reaches the root's caller. nextMenu and nextItemN carry a pick made on release into
			// the tap handling below.
			int nextItemN = 0;

			//ãªã¼ãã³ã¢ãã¡ã¼ã·ã§ã³ä¸­ã®å¦ç
			if (openAnimated)
			{
				count++;
			}
			//ãã¯ã­ã¼ãºã¢ãã¡ã¼ã·ã§ã³ä¸­ã®å¦ç
			if (closeAnimated)
			{
				count++;
				bool cls = false;
				for (int i = 0; i < items.Count; i++)
				{
					if (subMenu[i] != null && subMenu[i].isClosing())
					{
						subMenu[i].Update();
						cls = false;
					}
				}

				if (cls)
				{
					closeAnimated = false;
				}

			}

			MenuObject ret = null;

			// Returning here also skips the highlight countdown at the end.
			if (stopUpdate || Game1.instance.isOpenMDialog())
			{
				return ret;
			}

			//ãµãã¡ãã¥ã¼ãéãã¦ãã(ã©ãã§ãéãã¦ãããã¨ã«ãã)
			if (openSubMenu)
			{
				// Input goes only to the first child that reports open; once none does, this menu
				// takes input again from the next frame.
				int openCount = 0;
				for (int i = 0; i < items.Count; i++)
				{
					if (subMenu[i] != null && subMenu[i].isOpen())
					{
						ret = subMenu[i].Update();
						openCount++;
						break;
					}
				}

				if (openCount == 0)
				{
					openSubMenu = false;
				}
			}
			//ã¡ãã¥ã¼ãéæ¾ãã¦ãããããæä½å
			else if ((!closedMenu) && (!openAnimated))
			{
                // Touches are read only while nothing is selected.
                if (selObj == null)
                {
                    Utils utl = Game1.instance.util;

                    //ã¿ãããæå ±
                    Vector2 tap = Vector2.Zero;
                    bool tapEnd;

                    //æå³ï¼UIãæä½ãã¦ããæ
                    if (controlTouch)
                    {
                        //ããã¾ã Press
                        if (!Game1.instance.touchStatus.CheckFinger(out tap))
                        {
                            // CheckFinger reported no finger, so the tracked touch has ended.
                            tap.X = utl.PixtoDP(tap.X);
                            tap.Y = utl.PixtoDP(tap.Y);
                            //ã¿ããæ¢ãã¦ããä¸­ã«æå³ãç¡ããªã£ãå ´ 

                            if (parentObject != null && parentObject.GetTouchItem(tap, this))
                            {
                                // A release over both the parent's item that owns this menu and
                                // one of this menu's items picks that item below through nextMenu.
                                int index = GetTouchItem(tap);
                                //ã¡ãã¥ã¼åãã¤ãã³ãã§ã¤ãã"ãªãã·ã§ã³","ãï¼","ÃCLOSE"ã®3ã¤ã®ãã¤ãã³ãã¯è·¨ã
                                if (index != -1)
                                {
									nextMenu = true;
									nextItemN = index;
                                    tcancelTime = 4;
                                }
                            }

                            // Tracking ends with the release whether or not it picked anything.
                            controlTouch = false;
                        }
                        //ã¿ãããæã£ã¦ããæ
                        else
                        {
                            // While held, the item under the finger stays highlighted; off the
                            // strip, the parent's owning item is highlighted instead.
                            tap.X = utl.PixtoDP(tap.X);
                            tap.Y = utl.PixtoDP(tap.Y);
                            int index = GetTouchItem(tap);
                            if (index != -1)
                            {
                                if (itemsParam[index].displayStatus != MenuObjParam.EnumDisplayStatus.Disable)
                                {
                                    MenuObjParam item = itemsParam[index];
                                    item.pushedCount = Game1.instance.deltaTime + 0.001f;
                                    itemsParam[index] = item;
                                }
                            }
                            else
                            {
                                //ã·ã§ã¼ãã«ãã¿ã³ã¯ä¸åº¦æ¼ããã¨å¤åºã«ãã¡ãã¥ã¼è¡¨ç¤ºãã¦ãã®æã«æä½ãããå¯è½æ§ãããã
                                //å¤åºããã¡ãã¥ã¼ã¯VirtualPushã§æ¼ãã¦ããåã«è¨­å®ãã ã ãã§ä½ãã¿ããã§æ¼ãã¦ãããå¼è¡ãã¦ã¿ãã¤
                                if (parentObject != null)
                                {
                                    parentObject.VirtualPush(this);
                                }
                            }
                        }
                    }



                    //ã¿ãããæå ±
                    //ã¿ãã¨ãããã
                    //ç¨éï¼ãªãã·ã§ã³ãã¿ãã§ããã®ã«ãç¨ã
                    if (Game1.instance.touchStatus.isTouchStart() && Game1.instance.touchStatus.CheckFinger(out tap))
                    {
                        // A new touch on an item starts tracking and highlights it; a touch on the
                        // parent's owning item also starts tracking here, highlighting that parent
                        // item.
                        tap.X = utl.PixtoDP(tap.X);
                        tap.Y = utl.PixtoDP(tap.Y);


                        int index = GetTouchItem(tap);
                        if (index != -1)
                        {
                            controlTouch = true;
                            if (itemsParam[index].displayStatus != MenuObjParam.EnumDisplayStatus.Disable)
                            {
                                MenuObjParam item = itemsParam[index];
                                item.pushedCount = Game1.instance.deltaTime + 0.001f;
                                itemsParam[index] = item;
                            }
                        }
                        else
                        {
                            //ã·ã§ã¼ãã«ãã¿ã³ã¯ä¸åº¦æ¼ããã¨å¤åºã«ãã¡ãã¥ã¼è¡¨ç¤ºãã¦ãã®æã«æä½ãããå¯è½æ§ãããã
                            //å¤åºããã¡ãã¥ã¼ã¯VirtualPushã§æ¼ãã¦ããåã«è¨­å®ãã ã ãã§ä½ãã¿ããã§æ¼ãã¦ãããå¼è¡ãã¦ã¿ãã¤
                            if (parentObject != null && parentObject.GetTouchItem(tap, this))
                            {
                                parentObject.VirtualPush(this);
                                controlTouch = true;
                            }
                        }

                    }
					    
					//ã¿ãã®å¦ç
					tapEnd = (Game1.instance.touchStatus.TapStat(out tap));

					// While the countdown runs, tap ends are ignored.
					if(tcancelTime > 0){
						tcancelTime--;
						tapEnd = false;
					}
					
					// A pick comes from a finished tap or from the release recorded above, which
					// reuses the index it already found.
					if (tapEnd || nextMenu)
					{
						int index;
						if(!tapEnd){
							index = nextItemN;
						}else{
							tap.X = utl.PixtoDP(tap.X);
							tap.Y = utl.PixtoDP(tap.Y);
							index = GetTouchItem(tap);
						}

						//ã¡ãã¥ã¼ã¢ã¤ãã éæ¾ä¸­
						if (index != -1)
						{
							// selItem is set even for a disabled item, so selectedItem reports it,
							// but only an enabled item is highlighted, opens its child or becomes
							// the returned pick.
							selItem = index;
							if (itemsParam[index].displayStatus != MenuObjParam.EnumDisplayStatus.Disable)
							{
								MenuObjParam item = itemsParam[index];
								item.pushedCount = Game1.instance.deltaTime + 0.001f;
								itemsParam[index] = item;

								//ãµãã¡ãã¥ã¼ãæã£ã¦ãããã
								if (subMenu[index] != null)
								{
									// The child is placed against this item because selItem was
									// just set.
									OpenSubMenu(items[index]);
								}
								else
								{
									selObj = this;
								}
							}
						}
                        //ã¿ãã¯ãããã¡ãã¥ã¼é¨åã§è¡ããä½ããã¤ãã³ãæå³ç¡ã
                        else if (autoHide && parentObject != null)
                        {
                             // With false, a root parent stays open and only closes its children.
                             parentObject.CloseMenu(false);
                        }
					}

                    //ã¢ã¤ã³ã°ã¢ã¦ããã¦ããã¨ã
                    if (modal || controlTouch)
                    {
                        //é¸æãã¦ããã¦ç¡ãã¨ã¯ããçµå±ããã ããå¦çãããã¦ã
                        Game1.instance.touchStatus.IgnoreTouchStatus();
                    }
                }else{
                    ret = selObj;
                }
			}

			//ã¡ãã¥ã¼ã®è¡¨ç¤ºç¶æ³ãªã©ã
			for (int i = 0; i < items.Count; i++)
			{
				// Each call lowers every highlight by deltaTime; Draw shows an item pressed while
				// its count is above zero.
				if (itemsParam[i].pushedCount > 0)
				{
					MenuObjParam item = itemsParam[i];
					item.pushedCount -= Game1.instance.deltaTime;
					itemsParam[i] = item;
				}
			}

			return ret;
		}

		/// <summary>
		/// Maps a DP point to an item index, or -1 outside the strip. Slots are counted from
		/// menuPosReal and reversed for Up and Left strips; the index is capped at the last item.
		/// Example: a Down strip at Y 100 with 50 high slots and a tap at Y 235 gives index 2.
		/// </summary>
		private int GetTouchItem(Vector2 tap)
		{
			int index = -1;

			//ã¡ãã¥ã¼å¤
			if (tap.X >= menuPosReal.X && tap.Y >= menuPosReal.Y
			   && tap.X < menuPosReal.X + menuPosWH.X && tap.Y < menuPosReal.Y + menuPosWH.Y)
			{
				switch (itemDir)
				{
				case EnumDirection.Up:
					index = items.Count - 1 - (int)((tap.Y - menuPosReal.Y) / itemWH.Y);
					break;
				case EnumDirection.Down:
					index = (int)((tap.Y - menuPosReal.Y) / itemWH.Y);
					break;
				case EnumDirection.Left:
					index = items.Count - 1 - (int)((tap.X - menuPosReal.X) / itemWH.X);
					break;
				case EnumDirection.Right:
					index = (int)((tap.X - menuPosReal.X) / itemWH.X);
					break;
				}

				if (index >= items.Count)
				{
					index = items.Count - 1;
				}
			}

			return index;
		}


		/// <summary>
		/// Tells whether the point falls on the item whose child is obj. If obj is not a child,
		/// index ends at items.Count, which the capped hit index never equals, so the result is
		/// false.
		/// </summary>
		public bool GetTouchItem(Vector2 tap, MenuObject obj)
		{
			int index= -1;
			for (index = 0; index < items.Count; index++)
			{
				if (subMenu[index] != null && subMenu[index].Equals(obj))
				{
					break;
				}
			}

			int index2 = -1;

			//ã¡ãã¥ã¼å¤
			if (tap.X >= menuPosReal.X && tap.Y >= menuPosReal.Y
				&& tap.X < menuPosReal.X + menuPosWH.X && tap.Y < menuPosReal.Y + menuPosWH.Y)
			{
				switch (itemDir)
				{
				case EnumDirection.Up:
					index2 = items.Count - 1 - (int)((tap.Y - menuPosReal.Y) / itemWH.Y);
					break;
				case EnumDirection.Down:
					index2 = (int)((tap.Y - menuPosReal.Y) / itemWH.Y);
					break;
				case EnumDirection.Left:
					index2 = items.Count - 1 - (int)((tap.X - menuPosReal.X) / itemWH.X);
					break;
				case EnumDirection.Right:
					index2 = (int)((tap.X - menuPosReal.X) / itemWH.X);
					break;
				}

				if (index2 >= items.Count)
				{
					index2 = items.Count - 1;
				}
			}

			if (index == index2 && index2 != -1)
			{
				return true;
			}

			return false;
		}

        public void Draw()
        {
			// Draws nothing while closed or stopped.
			if (closedMenu || stopUpdate)
            {
                return;
            }

			SpriteBatch g = Game1.instance.spriteBatch;
			g.Begin();

			// A frame with an open or close flag set only clears it and draws no items, so with an
			// appear animation the strip shows one frame after OpenMenu; Update also ignores input
			// until then.
			if (openAnimated)
			{
				openAnimated = false;
			}else if (closeAnimated)
			{
				closeAnimated = false;
			}else{
				
				Utils utl = Game1.instance.util;
				Vector2 pos;
				for (int i = 0; i < items.Count; i++)
				{
					// Item i is drawn at menuPos plus i steps of menuVXY, converted to pixels and
					// scaled by itemRatio around its top-left corner.
					pos.X = utl.DPtoPix(menuPos.X + menuVXY.X * i);
					pos.Y = utl.DPtoPix(menuPos.Y + menuVXY.Y * i);

					// Disable draws gray with no press offset; Enable and Red draw white or red
					// and shift by half of util.marginPX while pressed. A status with no case here
					// is not drawn.
					switch (itemsParam[i].displayStatus)
					{
					case MenuObjParam.EnumDisplayStatus.Disable:
						g.Draw(menuTex[i], pos, null, Color.Gray, 0, Vector2.Zero, itemRatio, SpriteEffects.None, 1.0f);
						break;
					case MenuObjParam.EnumDisplayStatus.Enable:
						if (itemsParam[i].pushedCount > 0)
						{
							pos.X += utl.marginPX / 2;
							pos.Y += utl.marginPX / 2;
						}
						g.Draw(menuTex[i], pos, null, Color.White, 0, Vector2.Zero, itemRatio, SpriteEffects.None, 1.0f);
						break;
					case MenuObjParam.EnumDisplayStatus.Red:
						if (itemsParam[i].pushedCount > 0)
						{
							pos.X += utl.marginPX / 2;
							pos.Y += utl.marginPX / 2;
						}
						g.Draw(menuTex[i], pos, null, Color.Red, 0, Vector2.Zero, itemRatio, SpriteEffects.None, 1.0f);
						break;
					}
				}
			}
			g.End();

        }

		/// <summary>
		/// Draws the selected item's child, then recurses so that child draws its own open child,
		/// covering the whole open chain.
		/// </summary>
		public void DrawSubMenu()
		{
			if (openSubMenu)
			{
				subMenu[selItem].Draw();
                subMenu[selItem].DrawSubMenu();
			}
		}
	}

}
