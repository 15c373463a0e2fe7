/*
 * Runs the editing screen's palette UI: a seven-cell tool bar, a scrollable strip of user color
 * slots, a scrollable color table, and a panel or tree view for editing the selected ObjFuncBlock.
 * ChangeStat sets the mode flags that decide what Update hit-tests and what Draw renders.
 * Initialize must run first because it creates the textures, rectangles and controls that
 * everything else uses. Each frame, Update turns taps and drags into writes on the block array
 * from SetObjFuncBlock or on the slot table, marks the stage edited and consumes the touch.
 * isUserColorPaletteChanged, TargetFunctionBlock and GetModifyFunctionBlockTreeInfo clear their
 * flags when read.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace VelroRa
{
	/// <summary>
	/// Keeps all palette UI state in instance fields and reaches shared services through
	/// Game1.instance: util for DP and pixel layout metrics and grid hit tests, spriteBatch and
	/// whiteTex for drawing, and controllerFactory for sliders and checkboxes.
	/// </summary>
	public class EditPalette
	{
		/// <summary>
		/// Mode most recently passed to ChangeStat; IsViewMode, IsFunctionTreeMode and
		/// ChangeStatBack read it.
		/// </summary>
		private STAT stat;
		/// <summary>
		/// Last tool mode entered (NORMAL, ERASE, FUNCTION, PAINT or QPAINT). The overlay modes
		/// PALETTE, VIEW, FUNCTION_EDIT and FUNCTION_TREE leave it untouched, so ChangeStatBack can
		/// return to the tool that was active before them.
		/// </summary>
		private STAT statback;
		/// <summary>
		/// Gates both drawing and tap handling of the tool bar; ChangeStat turns it off in every
		/// overlay mode.
		/// </summary>
		private bool showToolMenu = true;
		/// <summary>
		/// Tool bar cell to highlight, 0 to 6, or -1 for none. ChangeStat writes 0, 1, 2, 3 or 6
		/// for the tool modes and -1 otherwise, and paletteNo and the tool queries read it.
		/// </summary>
		private int selectedIcon = -1;
		/// <summary>
		/// Index into VoxelUtil.defaultPalette of the current drawing color. It tints the tool
		/// icons and is returned by paletteNo. Initialize loads it from user slot 0, and every slot
		/// selection copies that slot's entry here.
		/// </summary>
		private int selectedColorPaletteNo = 1;
		private bool showUserColorPalette = true;
		/// <summary>
		/// Number of user color slots. Initialize fixes maxUserPalette to it, and the slot strip's
		/// scroll limit in Update is computed from it.
		/// </summary>
		public const int MAXUSERPALETTE = 16;
		/// <summary>
		/// Upper bound for slot indices in GetUserColor, SetUserColor, the slot tap test and the
		/// slot drawing loop.
		/// </summary>
		private int maxUserPalette = MAXUSERPALETTE;
		/// <summary>
		/// Palette index held by each user slot. The table has twenty entries, but the accessors
		/// and drawing only touch the first maxUserPalette of them. Values start at 1 because the
		/// color table never offers palette entry 0; a tap on table cell a stores a + 1.
		/// </summary>
		private int[] userPalTable = new int[] {
			1,3,7,11,15,
			19,23,27,31,35,
			39,43,47,51,55,
			59,63,67,71,75,
		};
		/// <summary>
		/// Dim tint for the frame of every slot that is not selected; the selected slot's frame
		/// uses AntiqueWhite.
		/// </summary>
		private Color colorUserNotSel = new Color(0.1f, 0.1f, 0.1f, 0.1f);
		/// <summary>
		/// User slot whose color is current; color table taps overwrite this slot while the slot
		/// strip is visible.
		/// </summary>
		private int selectedUserColorPaletteNo = 0;
		private Color userColorPaletteBack = new Color(64, 16, 16, 128);
		private Color functionBlockSelectionBack = new Color(128, 128, 128, 128);
		/// <summary>
		/// Index of the selected cell in objFuncBlock, or -1 for none. Index 0 is edited through
		/// the core panel (movement bits, four sliders, rotate and heart buttons); any higher index
		/// gets the attribute panel.
		/// </summary>
		private int selectedFuncBlockNo = -1;

		private Texture2D texVoxel;
		private Texture2D texEtHammer;
		private Texture2D texVoxelFunc;
		private Texture2D texEtPaint;
		private Texture2D texEtPaintColor;
		private Texture2D texEtPalette;
		private Texture2D texEtSetting;
		private Texture2D texEtSaw;
		private Texture2D texUserPalette;
		private Texture2D texCoreHeart;
		private Texture2D texBtn;
		/// <summary>
		/// Off-screen texture holding one texel per palette color in four rows. It is built once in
		/// Initialize and stretched by texColorPaletteScale when drawn.
		/// </summary>
		private RenderTarget2D texColorPalette;
		/// <summary>
		/// On-screen size in pixels of one color cell, equal to iconPX. It converts tap positions
		/// to cells and sets the table's scroll limit.
		/// </summary>
		private int texColorPaletteScale;
		private Texture2D texFBCore;
		private Texture2D texFBMotion;
		private Texture2D texFBRotate;
		private Texture2D texFBSlide;
		private Texture2D texFBSpring;
		private Texture2D texFBSwing;
		private Texture2D texFBAim;
		private Texture2D texFBEmit;
		private Texture2D texFBWeapon;
		private Texture2D texFBSwitch;
		private Texture2D texFBSwitchTimer;
		private Texture2D texFBSwitchStatus;
		private Texture2D texFBSelected;
		private Texture2D texHopping;
		private Texture2D texAxisSelect;
		private Texture2D texAxisSelect2;
		private Texture2D[] texWpn;
		private Texture2D tex_str_select_func_cell;
		private Texture2D tex_str_select_function;
		private Texture2D tex_str_select_joint_type;
		private Texture2D tex_str_select_emit_type;
		private Texture2D tex_str_select_switch_type;
		private Texture2D tex_str_joint;
		private Texture2D tex_str_rotate;
		private Texture2D tex_str_spring;
		private Texture2D tex_str_slide;
		private Texture2D tex_str_aim;
		private Texture2D tex_str_aim_ud;
		private Texture2D tex_str_aim_lr;
		private Texture2D tex_str_emit;
		private Texture2D tex_str_switch;
		private Texture2D tex_str_bullet;
		private Texture2D tex_str_particle;
		private Texture2D tex_str_heart;
		private Texture2D tex_str_turn;
		private Texture2D tex_str_speed;
		private Texture2D tex_str_interval;
		private Texture2D tex_str_scatter;
		private Texture2D tex_str_hard;
		private Texture2D tex_str_rebound;
		private Texture2D tex_str_gimbal;
		private Texture2D tex_str_width;
		private Texture2D tex_str_oneside;
		private Texture2D tex_str_phase;
		private Texture2D tex_str_life;
		private Texture2D tex_str_scaling;
		private Texture2D tex_str_random;
		private Texture2D tex_str_sustain_start;
		private Texture2D tex_str_sustain_end;
		private Texture2D tex_str_gravity;
		private Texture2D tex_str_friction;
		private Texture2D tex_str_wind;
		private Texture2D tex_str_timer;
		private Texture2D tex_str_cycle;
		private Texture2D tex_str_on_time;
		private Texture2D tex_str_off_time;
		private Texture2D tex_str_status;
		private Texture2D tex_str_idle;
		private Texture2D tex_str_run;
		private Texture2D tex_str_back;
		private Texture2D tex_str_turn_Left;
		private Texture2D tex_str_turn_Right;
		private Texture2D texEmBorder;
		private Texture2D texLightOn;
		private Texture2D texLightOff;

		/// <summary>
		/// Tool bar bounds for the bottom-left layout; toolMenuRectRight has the same size and sits
		/// flush with the right screen edge. toolMenuRect is the copy that hit tests and drawing
		/// use, and Initialize sets it to the left layout.
		/// </summary>
		private Rectangle toolMenuRectLeft;
		private Rectangle toolMenuRectRight;
		private Rectangle toolMenuRect;
		private Rectangle iconDestRect;
		private Rectangle selectedIconDestRect;
		/// <summary>
		/// True only in PALETTE mode. It gates drawing, tap picking, drag scrolling and scroll
		/// inertia of the color table.
		/// </summary>
		private bool showColorTable = false;
		/// <summary>
		/// Draw rewrites its X and Y each frame, raising the table by one icon row plus a margin
		/// while the slot strip is shown. Update hit-tests against whatever values Draw last
		/// stored.
		/// </summary>
		private Rectangle colorTableRect;
		/// <summary>
		/// Horizontal scroll of the color table in pixels, kept between 0 and the stretched texture
		/// width minus the visible width.
		/// </summary>
		private Vector2 colorTableOffset;
		/// <summary>
		/// Per-frame scroll velocity for the table. Drags set it to the negated drag delta, and
		/// Update adds it to the offset and shrinks it with DecayFloat, which gives a coasting
		/// scroll.
		/// </summary>
		private Vector2 colorTableOffsetVect;

		private Rectangle userColorPaletteRect;
		private Rectangle userColorPaletteDestRect1;
		private Rectangle userColorPaletteDestRect2;
		/// <summary>
		/// Scroll position and velocity for the slot strip, handled the same way as the color
		/// table's pair.
		/// </summary>
		private Vector2 userColorPaletteOffset;
		private Vector2 userColorPaletteOffsetVect;
		/// <summary>
		/// Set when a color table tap rewrites a user slot; isUserColorPaletteChanged returns it
		/// and clears it.
		/// </summary>
		private bool userPaletteChanged = false;

		/// <summary>
		/// True only in FUNCTION_EDIT. It enables the block strip, the attribute panel and the
		/// copy, paste and tree buttons.
		/// </summary>
		private bool showFunctionBlock_ = false;
		/// <summary>
		/// Horizontal strip of block cells, one icon tall, with cells spaced iconPX + marginPX
		/// apart.
		/// </summary>
		private Rectangle funcBlockSelectionRect;
		/// <summary>
		/// Block array handed in by SetObjFuncBlock; slider and button handlers write straight into
		/// these objects. A null entry or a blockId of 0 marks an empty cell, which the strip draws
		/// greyed and cannot select.
		/// </summary>
		private ObjFuncBlock[] objFuncBlock = null;
		/// <summary>
		/// Clipboard block created in Initialize. Copy fills it with CopyParams from the selected
		/// block, and Paste copies its parameters back onto whichever block is selected.
		/// </summary>
		private ObjFuncBlock copyObjFuncBlock = null;
		/// <summary>
		/// Scroll position and velocity of the block strip, limited in Update to the strip's
		/// content width minus its visible width.
		/// </summary>
		private Vector2 funcBlockSelectionOffset;
		private Vector2 funcBlockSelectionOffsetVect;
		/// <summary>
		/// One-shot flag raised when a block is chosen from the strip or the tree;
		/// TargetFunctionBlock reports it and clears it.
		/// </summary>
		private bool selectedFuncBlockNoNow = false;

		/// <summary>
		/// Panel below the strip, reaching to the bottom of the screen. The rectangles that follow
		/// are laid out inside it and are hit-tested only for taps that land in it.
		/// </summary>
		private Rectangle funcBlockAttributeRect;
		/// <summary>
		/// Row of four core movement toggles; the tapped cell picks which bit of coreMovement
		/// flips.
		/// </summary>
		private Rectangle funcBlockCoreAttribIconRect;
		/// <summary>
		/// Column of three attribute buttons for non-core blocks, in tap order: joint, emitter,
		/// switch.
		/// </summary>
		private Rectangle funcBlockAttribIconRect;
		/// <summary>
		/// Joint submenu column of four cells, in tap order: rotate or swing, slide, spring, aim.
		/// </summary>
		private Rectangle jointFuncSelectRect;
		private Rectangle emitFuncSelectRect;
		private Rectangle switchFuncSelectRect;
		/// <summary>
		/// Three-row axis picker. changeFunctionBlockController resets its X on every call and
		/// moves it left for emitters and weapons, so that it lines up with the weapon grid.
		/// </summary>
		private Rectangle axisSelectRect;
		/// <summary>
		/// Two-column by three-row axis grid used for bullet weapons; the tapped cell becomes axis
		/// 0 to 5.
		/// </summary>
		private Rectangle axisSelectRect2;
		/// <summary>
		/// Two cells that choose weapon variation 2 or 3.
		/// </summary>
		private Rectangle weaponTypeRect;
		private Rectangle funcBlockTreeRect;
		/// <summary>
		/// Counts of the shared controls. The loops in Initialize, changeFunctionBlockController
		/// and the switch status code run over exactly these many elements.
		/// </summary>
		private const int NUM_V_SLIDER = 4;
		private const int NUM_H_SLIDER = 3;
		private const int NUM_CHECKBOX = 5;
		private ButtonObject copyButton;
		private ButtonObject pasteButton;
		private ButtonObject rotRButton;
		private ButtonObject rotLButton;
		private ButtonObject coreHeartButton;
		private ButtonObject gimbalButton;
		private ButtonObject emEmitButton;
		private ButtonObject emLifeButton;
		private ButtonObject emScalingButton;
		private ButtonObject emForceButton;
		private ButtonObject fbTreeButton;
		private ButtonObject fbTreeTrashButton;
		private ButtonObject fbTreeMirrorButton;
		/// <summary>
		/// Shared controls reused by every block attribute. changeFunctionBlockController hides
		/// them all, then moves, titles, ranges and shows only the ones the current attribute
		/// needs, so handlers must read the same indices that function assigned.
		/// </summary>
		private VSliderObject[] vslideres;
		private HSliderObject[] hslideres;
		/// <summary>
		/// Circle control for swing amplitude and phase; its range runs from phase minus amplitude
		/// to phase plus amplitude.
		/// </summary>
		private CircleSliderObject cslider;
		private CheckBoxObject[] checkboxes;
		/// <summary>
		/// 1 while the joint submenu is open without a joint attribute chosen. The first attribute
		/// button toggles it, and any new block selection resets it to 0.
		/// </summary>
		private int jointFuncSelectMode = 0;
		/// <summary>
		/// Particle settings page, 0 to 3, chosen by emEmitButton, emLifeButton, emScalingButton
		/// and emForceButton in that order. It persists across block selections.
		/// </summary>
		private int emMode = 0;
		/// <summary>
		/// True only in FUNCTION_TREE. It switches the panel to the tree view and makes Update hand
		/// presses to UpdateFunctionTree instead of the strip and panel handlers.
		/// </summary>
		private bool showFunctionTree = false;
		/// <summary>
		/// Tree view built by MakeFunctionTree every time FUNCTION_TREE is entered. It is null
		/// until then, which UpdateFunctionTree, IsModifyFunctionBlockTree and DrawFunctionTree
		/// check.
		/// </summary>
		private FunctionTreeArea fbTreeArea = null;
		private int coreHeartId = 0;
		/// <summary>
		/// Rasterizer state with scissor testing on. Sprite batches begun with it clip to
		/// GraphicsDevice.ScissorRectangle, which keeps scrolled slots and cells inside their
		/// strips.
		/// </summary>
		private RasterizerState clipRasterizerState;

		/// <summary>
		/// Read-only view of the flag that ChangeStat sets only in FUNCTION_EDIT.
		/// </summary>
		public bool showFunctionBlock
		{
			get { return showFunctionBlock_; }
		}

		/// <summary>
		/// Returns true without consulting any state.
		/// </summary>
		public bool isUserColorPaletteSelected()
		{
			return true;
		}

		public int GetUserSelectedPaletteNo()
		{
			return selectedUserColorPaletteNo;
		}

		/// <summary>
		/// Read-and-clear: a second call after the same change returns false until another color
		/// table tap sets the flag again.
		/// </summary>
		public bool isUserColorPaletteChanged()
		{
			bool rt = userPaletteChanged;
			userPaletteChanged = false;
			return rt;
		}

		/// <summary>
		/// Returns the palette index in slot t; any slot outside 0 to maxUserPalette - 1 yields 1.
		/// With 16 slots, t = 16 and t = -1 both return 1.
		/// </summary>
		public int GetUserColor(int t)
		{
			if (t >= 0 && t < maxUserPalette)
			{
				return userPalTable[t];
			}
			return 1;
		}

		/// <summary>
		/// Stores paletteNo in slot t and, when t is the selected slot, makes it the current color
		/// at once. Out-of-range slots are ignored. Unlike a color table tap, this neither records
		/// undo nor raises userPaletteChanged.
		/// </summary>
		public void SetUserColor(int t, int paletteNo)
		{
			if (t >= 0 && t < maxUserPalette)
			{
				userPalTable[t] = paletteNo;
				if (t == selectedUserColorPaletteNo)
				{
					selectedColorPaletteNo = paletteNo;
				}
			}
		}

		/// <summary>
		/// Only prepares the scissor rasterizer state. Initialize must run before ChangeStat,
		/// CoreHeartId or Update, because they use the buttons and controls it creates.
		/// </summary>
		public EditPalette()
		{
			clipRasterizerState = new RasterizerState();
			clipRasterizerState.ScissorTestEnable = true;
		}

		/// <summary>
		/// A value of 0 or less shows the default heart texture on coreHeartButton; a positive id
		/// takes its texture from Game1.instance.coreHeart. The button must already exist, so set
		/// this only after Initialize.
		/// </summary>
		public int CoreHeartId
		{
			set
			{
				coreHeartId = value;
				if (coreHeartId <= 0)
				{
					coreHeartButton.SetTexture(texCoreHeart);
				}
				else
				{
					coreHeartButton.SetTexture(Game1.instance.coreHeart.GetTexture(coreHeartId));
				}
			}
			get { return coreHeartId; }
		}

		/// <summary>
		/// Color to apply: 0 while erase (tool icon 1) is highlighted, otherwise
		/// selectedColorPaletteNo. Picking a color in erase mode moves the highlight to icon 0,
		/// which makes this return the color again.
		/// </summary>
		public int paletteNo
		{
			get
			{
               if (selectedIcon == 1)
				{
					return 0;
				}
				return selectedColorPaletteNo;
			}
		}


		/// <summary>
		/// The tool queries check only selectedIcon; ChangeStat sets 1, 2 and 3 for ERASE, FUNCTION
		/// and PAINT.
		/// </summary>
		public bool isEraseBlockSelected()
		{
			if (selectedIcon == 1)
			{
				return true;
			}
			return false;
		}

		public bool isFuncBlockSelected()
		{
			if (selectedIcon == 2)
			{
				return true;
			}
			return false;
		}
		public bool isPaintSelected()
		{
			if (selectedIcon == 3)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Tests icon 6, the value ChangeStat stores for STAT.QPAINT.
		/// </summary>
		public bool isQEraseBlockSelected()
		{
			if (selectedIcon == 6)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Replaces the block array and drops the selection and any pending notice, because an
		/// index into the old array need not refer to the same block, or to any block, in the new
		/// one.
		/// </summary>
		public void SetObjFuncBlock(ObjFuncBlock[] blk)
		{
			objFuncBlock = blk;
			selectedFuncBlockNo = -1;
			selectedFuncBlockNoNow = false;
		}

		/// <summary>
		/// Reports a pending selection once. It returns true only if a block was chosen since the
		/// last call, clears the flag, and always outputs the current index, which is -1 when
		/// nothing is selected.
		/// </summary>
		public bool TargetFunctionBlock(out int blockNo)
		{
			bool rt = selectedFuncBlockNoNow;
			blockNo = selectedFuncBlockNo;
			selectedFuncBlockNoNow = false;
			return rt;
		}

		/// <summary>
		/// Loads every texture, computes all layout rectangles from the Utils metrics, builds the
		/// color table texture and creates the controls, then enters NORMAL. Later rectangles are
		/// derived from earlier ones, so these blocks must stay in order, and the final ChangeStat
		/// needs the buttons created above.
		/// </summary>
		public void Initialize()
		{
			Utils util = Game1.instance.util;
			selectedColorPaletteNo = userPalTable[0];
			showToolMenu = true;

			toolMenuRectLeft.X = 0;
			// Places the tool bar two rows of icon plus margin, plus one more margin, above the
			// bottom edge, working in DP before converting to pixels. It is seven icon-plus-margin
			// cells wide, matching the seven-cell hit test.
			toolMenuRectLeft.Y = (int)(util.DPtoPix(util.screenHeightDP - ((util.iconDP + util.marginDP) * 2) - util.marginDP));
			toolMenuRectLeft.Width = (int)(util.DPtoPix((util.iconDP + util.marginDP) * 7));
			toolMenuRectLeft.Height = (int)(util.DPtoPix(util.iconDP + util.marginDP * 2));
			toolMenuRectRight = toolMenuRectLeft;
			// Right-hand variant: same size, with X set so its right edge meets the screen's right
			// edge.
			toolMenuRectRight.X = (int)(util.screenWidthPX - toolMenuRectRight.Width);
			toolMenuRect = toolMenuRectLeft;

			texVoxel = Utils.ContentLoad<Texture2D>("EditMenu/iconvoxel");
			texEtHammer = Utils.ContentLoad<Texture2D>("EditMenu/et_hammer");
			texVoxelFunc = Utils.ContentLoad<Texture2D>("EditMenu/iconvoxelf");
			texEtPaint= Utils.ContentLoad <Texture2D>("EditMenu/et_paint");
			texEtPaintColor = Utils.ContentLoad< Texture2D > ("EditMenu/et_paint_color");
			texEtPalette= Utils.ContentLoad <Texture2D>("EditMenu/et_palette");
			texEtSetting= Utils.ContentLoad <Texture2D>("EditMenu/et_setting");
			texUserPalette= Utils.ContentLoad<Texture2D>("EditMenu/iconuserpal");
			texEtSaw= Utils.ContentLoad <Texture2D>("EditMenu/et_saw");
			texCoreHeart = Utils.ContentLoad<Texture2D>("ui/core_heart");
			texBtn = Utils.ContentLoad<Texture2D>("EditMenu/btn");
			texFBCore = Utils.ContentLoad<Texture2D>("EditMenu/fb_core");
			texFBMotion = Utils.ContentLoad<Texture2D>("EditMenu/fb_motion");
			texFBRotate = Utils.ContentLoad<Texture2D>("EditMenu/fb_rot");
			texFBSlide = Utils.ContentLoad<Texture2D>("EditMenu/fb_slide");
			texFBSpring = Utils.ContentLoad<Texture2D>("EditMenu/fb_spring");
			texFBSwing = Utils.ContentLoad<Texture2D>("EditMenu/fb_swing");
			texFBAim = Utils.ContentLoad<Texture2D>("EditMenu/fb_aim");
			texFBEmit = Utils.ContentLoad<Texture2D>("EditMenu/fb_emit");
			texFBWeapon = Utils.ContentLoad<Texture2D>("EditMenu/fb_weapon");
			texFBSwitch = Utils.ContentLoad<Texture2D>("EditMenu/fb_switch");
			texFBSwitchTimer = Utils.ContentLoad<Texture2D>("EditMenu/fb_switch_timer");
			texFBSwitchStatus = Utils.ContentLoad<Texture2D>("EditMenu/fb_switch_status");
			texFBSelected = Utils.ContentLoad<Texture2D>("EditMenu/iconselected");
			texHopping = Utils.ContentLoad<Texture2D>("EditMenu/hopping");
			texAxisSelect = Utils.ContentLoad<Texture2D>("EditMenu/axis_select");
			texAxisSelect2 = Utils.ContentLoad<Texture2D>("EditMenu/axis_select2");
			texWpn = new Texture2D[2];
			texWpn[0] = Utils.ContentLoad<Texture2D>("EditMenu/wpn_1");
			texWpn[1] = Utils.ContentLoad<Texture2D>("EditMenu/wpn_2");
			tex_str_select_func_cell = Utils.ContentLoad<Texture2D>("label/str_select_func_cell");
			tex_str_select_function = Utils.ContentLoad<Texture2D>("label/str_select_function");
			tex_str_select_joint_type = Utils.ContentLoad<Texture2D>("label/str_select_joint_type");
			tex_str_select_emit_type = Utils.ContentLoad<Texture2D>("label/str_select_emit_type");
			tex_str_select_switch_type = Utils.ContentLoad<Texture2D>("label/str_select_switch_type");
			tex_str_joint = Utils.ContentLoad<Texture2D>("label/str_joint");
			tex_str_rotate = Utils.ContentLoad<Texture2D>("label/str_rotate");
			tex_str_spring = Utils.ContentLoad<Texture2D>("label/str_spring");
			tex_str_slide = Utils.ContentLoad<Texture2D>("label/str_slide");
			tex_str_aim = Utils.ContentLoad<Texture2D>("label/str_aim");
			tex_str_aim_ud = Utils.ContentLoad<Texture2D>("label/str_aim_ud");
			tex_str_aim_lr = Utils.ContentLoad<Texture2D>("label/str_aim_lr");
			tex_str_emit = Utils.ContentLoad<Texture2D>("label/str_emit");
			tex_str_switch = Utils.ContentLoad<Texture2D>("label/str_switch");
			tex_str_bullet = Utils.ContentLoad<Texture2D>("label/str_bullet");
			tex_str_particle = Utils.ContentLoad<Texture2D>("label/str_particle");
			tex_str_heart = Utils.ContentLoad<Texture2D>("label/str_heart");
			tex_str_turn = Utils.ContentLoad<Texture2D>("label/str_turn");
			tex_str_speed = Utils.ContentLoad<Texture2D>("label/str_speed");
			tex_str_interval = Utils.ContentLoad<Texture2D>("label/str_interval");
			tex_str_scatter = Utils.ContentLoad<Texture2D>("label/str_scatter");
			tex_str_width = Utils.ContentLoad<Texture2D>("label/str_width");
			tex_str_oneside = Utils.ContentLoad<Texture2D>("label/str_oneside");
			tex_str_phase = Utils.ContentLoad<Texture2D>("label/str_phase");
			tex_str_hard = Utils.ContentLoad<Texture2D>("label/str_hard");
			tex_str_rebound = Utils.ContentLoad<Texture2D>("label/str_rebound");
			tex_str_gimbal = Utils.ContentLoad<Texture2D>("label/str_gimbal");
			tex_str_life = Utils.ContentLoad<Texture2D>("label/str_life");
			tex_str_scaling = Utils.ContentLoad<Texture2D>("label/str_scaling");
			tex_str_random = Utils.ContentLoad<Texture2D>("label/str_random");
			tex_str_sustain_start = Utils.ContentLoad<Texture2D>("label/str_sustain_start");
			tex_str_sustain_end = Utils.ContentLoad<Texture2D>("label/str_sustain_end");
			tex_str_gravity = Utils.ContentLoad<Texture2D>("label/str_gravity");
			tex_str_friction = Utils.ContentLoad<Texture2D>("label/str_friction");
			tex_str_wind = Utils.ContentLoad<Texture2D>("label/str_wind");
			tex_str_timer = Utils.ContentLoad<Texture2D>("label/str_timer");
			tex_str_cycle = Utils.ContentLoad<Texture2D>("label/str_cycle");
			tex_str_on_time = Utils.ContentLoad<Texture2D>("label/str_on_time");
			tex_str_off_time = Utils.ContentLoad<Texture2D>("label/str_off_time");
			tex_str_status = Utils.ContentLoad<Texture2D>("label/str_status");
			tex_str_idle = Utils.ContentLoad<Texture2D>("label/str_idle");
			tex_str_run = Utils.ContentLoad<Texture2D>("label/str_run");
			tex_str_back = Utils.ContentLoad<Texture2D>("label/str_back");
			tex_str_turn_Left = Utils.ContentLoad<Texture2D>("label/str_turn_Left");
			tex_str_turn_Right = Utils.ContentLoad<Texture2D>("label/str_turn_Right");
			texEmBorder= Utils.ContentLoad <Texture2D>("ui/btn_em_border");
			texLightOn = Utils.ContentLoad<Texture2D>("EditMenu/light_on");
			texLightOff = Utils.ContentLoad<Texture2D>("EditMenu/light_off");

			// Scratch rectangle one icon in size; Draw and the helper draw methods move it around
			// for each icon.
			iconDestRect = new Rectangle(0, 0, (int)util.iconPX, (int)util.iconPX);
			// The highlight behind the selected tool is one margin larger than an icon, so it
			// shows as a border.
			selectedIconDestRect = new Rectangle(0, 0, (int)(util.iconPX + util.marginPX), (int)(util.iconPX + util.marginPX));
			// Four icon rows tall and the screen width less two margins wide; Draw recomputes X
			// and Y each frame.
			colorTableRect = new Rectangle(0, (int)(util.screenHeightPX - util.iconPX * 5 - util.marginPX * 2), (int)(util.screenWidthPX - util.marginPX * 2), ((int)util.iconPX) * 4);
			colorTableOffset.X = 0;
			colorTableOffset.Y = 0;
			colorTableOffsetVect.X = 0;
			colorTableOffsetVect.Y = 0;

			//パレットの表示用画像の作成
			texColorPaletteScale = (int)util.iconPX;
			// The palette is drawn from entry 1 onward in four equal rows, and b is the texel size
			// of one cell. With w = (Length - 1) / 4, a palette of 257 entries gives w = 64 and a
			// 64 by 4 texture holding entries 1 to 256.
			int b = 1;
			int w = ((VoxelUtil.defaultPalette.Length - 1) / 4);
			texColorPalette = new RenderTarget2D(Game1.instance.GraphicsDevice, b * w, b * 4);
			// Renders into the texture, then SetRenderTarget(null) restores the back buffer so
			// later drawing reaches the screen.
			Game1.instance.GraphicsDevice.SetRenderTarget(texColorPalette);
			Rectangle rect;
			rect.Width = b;
			rect.Height = b;
			SpriteBatch sp = Game1.instance.spriteBatch;
			sp.Begin();
			for (int j = 0; j < 4; j++)
			{
				for (int i = 0; i < w; i++)
				{
					rect.X = b * i;
					rect.Y = b * j;
					// Cell (i, j) takes palette entry j * w + i + 1, row by row; with w = 64, the
					// second row starts at entry 65.
					sp.Draw(Game1.instance.whiteTex, rect, VoxelUtil.defaultPalette[j * w + i + 1]);
				}
			}
			sp.End();
			Game1.instance.GraphicsDevice.SetRenderTarget(null);

			// The slot strip is one icon tall and sits one icon plus one margin above the bottom
			// edge.
			userColorPaletteRect = new Rectangle(0, (int)(util.screenHeightPX - util.iconPX - util.marginPX), (int)(util.screenWidthPX - util.marginPX * 2), (int)(util.iconPX));
			// If more than sixteen slots would fit across the screen, the strip is narrowed to
			// exactly sixteen icons. The count is then fixed at sixteen either way, and slots
			// beyond the strip's width are reached by scrolling.
			maxUserPalette = (int)((util.screenWidthPX - util.marginPX * 2) / util.iconPX);
			if (maxUserPalette > MAXUSERPALETTE)
			{
				userColorPaletteRect.Width = (int)(MAXUSERPALETTE * util.iconPX);
			}
			maxUserPalette = MAXUSERPALETTE;
			// A slot's frame is a full icon; the color swatch inside is three quarters of it, and
			// Draw centres it.
			userColorPaletteDestRect1 = new Rectangle(0, 0, (int)(util.iconPX), (int)(util.iconPX));
			userColorPaletteDestRect2 = new Rectangle(0, 0, (int)(util.iconPX * 3 / 4), (int)(util.iconPX * 3 / 4));

			// The block strip sits five rows up from the bottom; the attribute panel starts one
			// margin below it and runs to the bottom of the screen.
			funcBlockSelectionRect.X = (int)util.marginPX;
			funcBlockSelectionRect.Y = (int)util.DPtoPix(util.screenHeightDP - ((util.iconDP + util.marginDP) * 5) - util.marginDP);
			funcBlockSelectionRect.Width = (int)(util.screenWidthPX - util.marginPX * 2);
			funcBlockSelectionRect.Height = (int)util.iconPX;
			funcBlockAttributeRect.X = funcBlockSelectionRect.X;
			funcBlockAttributeRect.Y = funcBlockSelectionRect.Y + funcBlockSelectionRect.Height + (int)util.marginPX;
			funcBlockAttributeRect.Width = funcBlockSelectionRect.Width;
			funcBlockAttributeRect.Height = (int)util.screenHeightPX - funcBlockAttributeRect.Y;
			funcBlockCoreAttribIconRect.X = (int)util.marginPX;
			funcBlockCoreAttribIconRect.Y = funcBlockAttributeRect.Y + (int)util.marginPX;
			funcBlockCoreAttribIconRect.Width = ((int)util.iconPX + (int)util.marginPX) * 4;
			funcBlockCoreAttribIconRect.Height = (int)util.iconPX;
			// The tree view covers the strip and the panel together.
			funcBlockTreeRect = funcBlockSelectionRect;
			funcBlockTreeRect.Height = funcBlockSelectionRect.Height + funcBlockAttributeRect.Height;

			// Four vertical sliders in a row below the core toggles; changeFunctionBlockController
			// rewrites their placement, range and value.
			vslideres = new VSliderObject[NUM_V_SLIDER];
			for (int a = 0; a < NUM_V_SLIDER; a++)
			{
				Rectangle r;
				r.X = funcBlockAttributeRect.X + ((int)util.iconPX + (int)util.marginPX) * a;
				r.Y = funcBlockCoreAttribIconRect.Y + (int)util.iconPX + (int)util.marginPX;
				r.Width = (int)util.iconPX;
				r.Height = (int)util.iconPX * 3;
				vslideres[a] = Game1.instance.controllerFactory.VSlider(r, null, 0, 0, 100, true);
			}

			// Three horizontal sliders stacked one row apart; changeFunctionBlockController moves
			// and resizes them for each attribute.
			hslideres = new HSliderObject[NUM_H_SLIDER];
			for (int a = 0; a < NUM_H_SLIDER; a++)
			{
				Rectangle r;
				r.X = funcBlockAttributeRect.X + (int)util.marginPX + ((int)util.iconPX + (int)util.marginPX);
				r.Y = funcBlockCoreAttribIconRect.Y + ((int)util.iconPX + (int)util.marginPX) * (a + 1);
				r.Width = (int)util.iconPX * 4;
				r.Height = (int)util.iconPX;
				hslideres[a] = Game1.instance.controllerFactory.HSlider(r, null, 0, 0, 100, true);
			}

			funcBlockAttribIconRect.X = (int)util.marginPX;
			funcBlockAttribIconRect.Y = funcBlockAttributeRect.Y + (int)util.marginPX;
			funcBlockAttribIconRect.Width = (int)util.iconPX;
			funcBlockAttribIconRect.Height = (int)(util.iconPX + util.marginPX) * 3;

			// The joint, emit and switch selectors share one column, one icon to the right of the
			// attribute buttons; their heights fit four, two and two cells.
			jointFuncSelectRect.X = (int)util.iconPX + (int)util.marginPX;
			jointFuncSelectRect.Y = funcBlockAttribIconRect.Y;
			jointFuncSelectRect.Width = (int)util.iconPX;
			jointFuncSelectRect.Height = (int)(util.iconPX + util.marginPX) * 4;

			emitFuncSelectRect.X = (int)util.iconPX + (int)util.marginPX;
			emitFuncSelectRect.Y = funcBlockAttribIconRect.Y;
			emitFuncSelectRect.Width = (int)util.iconPX;
			emitFuncSelectRect.Height = (int)(util.iconPX + util.marginPX) * 2;

			switchFuncSelectRect.X = (int)util.iconPX + (int)util.marginPX;
			switchFuncSelectRect.Y = funcBlockAttribIconRect.Y;
			switchFuncSelectRect.Width = (int)util.iconPX;
			switchFuncSelectRect.Height = (int)(util.iconPX + util.marginPX) * 2;

			// The axis picker sits two icons and two margins in. axisSelectRect2 starts one icon
			// further left and is twice as wide for the two-column weapon grid, and the weapon
			// type cells sit three icons to its right.
			axisSelectRect.X = (int)util.iconPX * 2 + (int)util.marginPX * 2;
			axisSelectRect.Y = funcBlockAttribIconRect.Y + (int)util.iconPX / 2 + (int)util.marginPX;
			axisSelectRect.Width = (int)util.iconPX;
			axisSelectRect.Height = (int)util.iconPX * 3;

			axisSelectRect2 = axisSelectRect;
			axisSelectRect2.X = (int)util.iconPX + (int)util.marginPX * 2;
			axisSelectRect2.Width *= 2;

			weaponTypeRect.X = axisSelectRect2.X + (int)util.iconPX * 3;
			weaponTypeRect.Y = axisSelectRect2.Y;
			weaponTypeRect.Width = (int)(util.iconPX * 2 + util.marginPX);
			weaponTypeRect.Height = (int)util.iconPX;

			// The circle slider covers three by three icons to the right of the attribute column.
			Rectangle circleRect;
			circleRect.X = funcBlockAttribIconRect.X + (int)(util.iconPX * 3.5f);
			circleRect.Y = funcBlockAttribIconRect.Y + (int)util.iconPX / 2;
			circleRect.Width = (int)util.iconPX * 3;
			circleRect.Height = (int)util.iconPX * 3;
			cslider = Game1.instance.controllerFactory.CircleSlider(circleRect, true);

			// Clipboard block; IsCopyFuncBlock treats it as pasteable only when its IsJoint() is
			// true.
			copyObjFuncBlock = new ObjFuncBlock(0, 23);
			copyButton = new ButtonObject();
			// ButtonObject.Initialize takes DP coordinates here, so pixel rectangles are converted
			// with PixtoDP. Copy and paste sit one row above the strip's left end, one icon plus a
			// margin apart.
			float dx = util.PixtoDP(funcBlockSelectionRect.Left), dy = util.PixtoDP(funcBlockSelectionRect.Top) - (util.iconDP + util.marginDP);
			copyButton.Initialize("ui/copy", dx, dy, util.iconDP, util.iconDP);
			pasteButton = new ButtonObject();
			dx += util.iconDP + util.marginDP;
			pasteButton.Initialize("ui/paste", dx, dy, util.iconDP, util.iconDP);

			// The rotate buttons sit at the panel's right side, three icons down, with the
			// right-turn button placed to the left of the left-turn button.
			dx = util.PixtoDP(funcBlockAttributeRect.Right) - (util.iconDP + util.marginDP * 2);
			dy = util.PixtoDP(funcBlockAttributeRect.Top) + util.iconDP * 3 + util.marginDP;
			rotLButton = new ButtonObject();
			rotLButton.Initialize("ui/rot_l", dx, dy, util.iconDP, util.iconDP);

			rotRButton = new ButtonObject();
			dx -= util.iconDP + util.marginDP * 2;
			rotRButton.Initialize("ui/rot_r", dx, dy, util.iconDP, util.iconDP);

			// circleRect is reused as a plain rectangle for the heart button, whose Initialize
			// overload takes pixels and a texture directly.
			coreHeartButton = new ButtonObject();
			circleRect.X = funcBlockAttributeRect.Right - (int)(util.iconPX * 1.5f + util.marginPX * 3);
			circleRect.Y = funcBlockAttributeRect.Top + (int)(util.iconPX);
			circleRect.Width = circleRect.Height = (int)util.iconPX;
			coreHeartButton.Initialize(texCoreHeart, circleRect);

			dx = util.PixtoDP(funcBlockAttributeRect.Left) + (util.iconDP + util.marginDP) * 2;
			dy = util.PixtoDP(funcBlockAttributeRect.Top) + (util.iconDP + util.marginDP) * 3;
			gimbalButton = new ButtonObject();
			gimbalButton.Initialize("ui/gimbal", dx, dy, util.iconDP, util.iconDP);

			// The four particle page buttons stack one icon apart, each one and a half icons wide,
			// with separate textures for the selected state.
			dx = util.PixtoDP(funcBlockAttributeRect.Left) + util.iconDP * 2 + util.marginDP * 2;
			dy = util.PixtoDP(funcBlockAttributeRect.Top) + util.marginDP;
			emEmitButton = new ButtonObject();
			emEmitButton.Initialize("ui/btn_em_emit_off", dx, dy, util.iconDP * 1.5f, util.iconDP);
			emEmitButton.SetSelectedTexture("ui/btn_em_emit");
			dy += util.iconDP;
			emLifeButton = new ButtonObject();
			emLifeButton.Initialize("ui/btn_em_life_off", dx, dy, util.iconDP * 1.5f, util.iconDP);
			emLifeButton.SetSelectedTexture("ui/btn_em_life");
			dy += util.iconDP;
			emScalingButton = new ButtonObject();
			emScalingButton.Initialize("ui/btn_em_scaling_off", dx, dy, util.iconDP * 1.5f, util.iconDP);
			emScalingButton.SetSelectedTexture("ui/btn_em_scaling");
			dy += util.iconDP;
			emForceButton = new ButtonObject();
			emForceButton.Initialize("ui/btn_em_force_off", dx, dy, util.iconDP * 1.5f, util.iconDP);
			emForceButton.SetSelectedTexture("ui/btn_em_force");

			fbTreeButton = new ButtonObject();
			dx = util.PixtoDP(funcBlockSelectionRect.Right) - (util.iconDP * 2 + util.marginDP);
			dy = util.PixtoDP(funcBlockSelectionRect.Top) - (util.iconDP + util.marginDP);
			fbTreeButton.Initialize("ui/btn_tree", dx, dy, util.iconDP, util.iconDP);

			// Checkboxes fill a grid four rows tall, with each further column three icons to the
			// right; box 4 lands at the top of the second column. Switch status mode repeats this
			// placement because the Slide layout moves box 0.
			checkboxes = new CheckBoxObject[NUM_CHECKBOX];
			for (int a = 0; a < NUM_CHECKBOX; a++)
			{
				Point r;
				r.X = (int)(util.iconPX * 2 + util.marginPX) + (int)(util.iconPX * 3) * (a/4);
				r.Y = funcBlockAttribIconRect.Y + (int)util.iconPX * (a% 4);
				checkboxes[a] = Game1.instance.controllerFactory.CheckBox(r);
				checkboxes[a].SetColor(Color.Black);
			}

			jointFuncSelectMode = 0;
			emMode = 0;
			ChangeStat(STAT.NORMAL);
		}

		public Texture2D TexCoreHeart
		{
			get { return texCoreHeart; }
		}

		/// <summary>
		/// True once the clipboard holds joint parameters; it decides whether the paste button
		/// appears and whether a paste tap acts.
		/// </summary>
		public bool IsCopyFuncBlock()
		{
			return copyObjFuncBlock != null && copyObjFuncBlock.IsJoint();
		}

		/// <summary>
		/// Turns the animation of every non-null block on or off and restarts its counter, so
		/// motion begins from the start. It does nothing until an array is set.
		/// </summary>
		private void OpenCloseFunctionBlock(bool onoff)
		{
			if (objFuncBlock == null)
			{
				return;
			}
			for (int a = 0; a < objFuncBlock.Length; a++)
			{
				if (objFuncBlock[a] != null)
				{
					objFuncBlock[a].AnimOn = onoff;
					objFuncBlock[a].ResetCounter();
				}
			}
		}

		/// <summary>
		/// Applies a mode. It first hides the copy, paste and tree buttons and resets any existing
		/// tree view, then sets the visibility flags and selectedIcon for the new mode and turns
		/// block animation on or off. Returns true for FUNCTION_EDIT, VIEW and FUNCTION_TREE, the
		/// modes that animate blocks, and false for the rest.
		/// </summary>
		public bool ChangeStat(STAT stat)
		{
			Utils util = Game1.instance.util;
			bool ur = false;
			copyButton.Hide();
			pasteButton.Hide();
			fbTreeButton.Hide();
			if (fbTreeTrashButton != null)
			{
				fbTreeTrashButton.Hide();
			}
			if (fbTreeMirrorButton != null)
			{
				fbTreeMirrorButton.Hide();
			}
			if (fbTreeArea != null)
			{
				RefreshFbTreeArea();
			}


			switch (stat)
			{
				case STAT.NORMAL:
					// Tool modes record themselves in statback; the overlay modes below do not.
					statback = stat;
					selectedIcon = 0;
					showToolMenu = true;
					showUserColorPalette = true;
					showFunctionBlock_ = false;
					showColorTable = false;
					showFunctionTree = false;
					ur = false;
					OpenCloseFunctionBlock(ur);
					break;
				case STAT.ERASE:
					statback = stat;
					selectedIcon = 1;
					showToolMenu = true;
					showUserColorPalette = true;
					showFunctionBlock_ = false;
					showColorTable = false;
					showFunctionTree = false;
					ur = false;
					OpenCloseFunctionBlock(ur);
					break;
				case STAT.FUNCTION:
					statback = stat;
					selectedIcon = 2;
					showToolMenu = true;
					showUserColorPalette = true;
					showFunctionBlock_ = false;
					showColorTable = false;
					showFunctionTree = false;
					ur = false;
					OpenCloseFunctionBlock(ur);
					break;
				case STAT.PAINT:
					statback = stat;
					selectedIcon = 3;
					showToolMenu = true;
					showUserColorPalette = true;
					showFunctionBlock_ = false;
					showColorTable = false;
					showFunctionTree = false;
					ur = false;
					OpenCloseFunctionBlock(ur);
					break;
				case STAT.FUNCTION_EDIT:
					selectedIcon = -1;
					showToolMenu = false;
					showUserColorPalette = false;
					showFunctionBlock_ = true;
					showColorTable = false;
					showFunctionTree = false;
					ur = true;
					OpenCloseFunctionBlock(ur);
					// Copy appears only for a non-core block whose IsJoint() is true; paste also
					// needs a joint on the clipboard.
					if (selectedFuncBlockNo > 0 && IsFunctionBlock(selectedFuncBlockNo) && objFuncBlock[selectedFuncBlockNo].IsJoint())
					{
						copyButton.Show();
						if (IsCopyFuncBlock())
						{
							pasteButton.Show();
						}
					}
					fbTreeButton.Show();
					break;
				case STAT.PALETTE:
					selectedIcon = -1;
					showToolMenu = false;
					showUserColorPalette = true;
					showFunctionBlock_ = false;
					showColorTable = true;
					showFunctionTree = false;
					ur = false;
					OpenCloseFunctionBlock(ur);
					break;
				case STAT.VIEW:
					selectedIcon = -1;
					showToolMenu = false;
					showUserColorPalette = false;
					showFunctionBlock_ = false;
					showColorTable = false;
					showFunctionTree = false;
					ur = true;
					OpenCloseFunctionBlock(ur);
					break;
				case STAT.FUNCTION_TREE:
					selectedIcon = -1;
					showToolMenu = false;
					showUserColorPalette = false;
					showFunctionBlock_ = false;
					showColorTable = false;
					showFunctionTree = true;
					// The tree is rebuilt from the current block array on every entry.
					MakeFunctionTree();
					ur = true;
					OpenCloseFunctionBlock(ur);
					break;
				case STAT.QPAINT:
					statback = stat;
					selectedIcon = 6;
					showToolMenu = true;
					showUserColorPalette = true;
					showFunctionBlock_ = false;
					showColorTable = false;
					showFunctionTree = false;
					ur = false;
					OpenCloseFunctionBlock(ur);
					break;
			}
			// The parameter shadows the field, hence this.stat.
			this.stat = stat;
			return ur;
		}

		/// <summary>
		/// Returns to the last tool mode, except that leaving the tree goes back to FUNCTION_EDIT.
		/// PAINT, then PALETTE, then back gives PAINT; PAINT, FUNCTION_EDIT, FUNCTION_TREE, then
		/// back gives FUNCTION_EDIT.
		/// </summary>
		public bool ChangeStatBack()
		{
			STAT act = statback;
			if (stat == STAT.FUNCTION_TREE)
			{
				act = STAT.FUNCTION_EDIT;
			}
			return ChangeStat(act);
		}


		public bool IsViewMode()
		{
			return stat == STAT.VIEW;
		}

		public bool IsFunctionTreeMode()
		{
			return stat == STAT.FUNCTION_TREE;
		}

		/// <summary>
		/// True for a non-negative index whose entry exists and has a positive blockId.
		/// objFuncBlock must be set, and no must be below its length.
		/// </summary>
		public bool IsFunctionBlock(int no)
		{
			return no >= 0 && objFuncBlock[no]!=null && objFuncBlock[no].blockId > 0;
		}

		/// <summary>
		/// Reconfigures the shared controls for block b. It first hides every slider, checkbox and
		/// attribute button and gives the sliders default sizes, then the case for b.attrib
		/// positions, titles, loads and shows the ones it uses. A null b, or an attribute with no
		/// case, leaves everything hidden.
		/// </summary>
		public void changeFunctionBlockController(ObjFuncBlock b)
		{
			Utils util = Game1.instance.util;

			for (int a = 0; a < NUM_V_SLIDER; a++)
			{
				vslideres[a].Hide();
				vslideres[a].Width = (int)util.iconPX;
				vslideres[a].Height = (int)util.iconPX * 3;
			}
			for (int a = 0; a < NUM_H_SLIDER; a++)
			{
				hslideres[a].Hide();
				hslideres[a].Width = (int)util.iconPX * 3;
				hslideres[a].Height = (int)util.iconPX;
			}
			for (int a = 0; a < NUM_CHECKBOX; a++)
			{
				checkboxes[a].Hide();
			}
			rotRButton.Hide();
			rotLButton.Hide();
			coreHeartButton.Hide();
			gimbalButton.Hide();
			emEmitButton.Hide();
			emLifeButton.Hide();
			emScalingButton.Hide();
			emForceButton.Hide();
			// Restored on each call because the emitter and weapon case shifts it left.
			axisSelectRect.X = (int)util.iconPX * 2 + (int)util.marginPX * 2;

			if (b != null)
			{
				EnumObjectAttibute at = b.attrib;
				switch (at)
				{
					case EnumObjectAttibute.Core:
						for (int a = 0; a < NUM_V_SLIDER; a++)
						{
							vslideres[a].SetTitle(null);
							vslideres[a].X = funcBlockAttributeRect.X + ((int)util.iconPX + (int)util.marginPX) * a;
							vslideres[a].Y = funcBlockCoreAttribIconRect.Y + (int)util.iconPX + (int)util.marginPX;
							// Core sliders load movementParam[a] in the range -100 to 100.
							vslideres[a].SetParams(b.movementParam[a], -100, 100, 1);
							vslideres[a].Show();
						}
						{
							// Swaps the X of sliders 0 and 2 so each slider stands under the
							// toggle for the same bit. Slider a sets bit 1 << a, and the toggles
							// flip 4, 2, 1 and 8 from left to right. So slider 0 (bit 1) belongs
							// in the third column and slider 2 (bit 4) in the first.
							int tmp = vslideres[0].X;
							vslideres[0].X = vslideres[2].X;
							vslideres[2].X = tmp;
						}
						rotRButton.Show();
						rotLButton.Show();
						coreHeartButton.Show();
                        break;
					case EnumObjectAttibute.Rotate:
					case EnumObjectAttibute.Swing:
						vslideres[0].SetTitle(tex_str_speed);
						vslideres[0].X = funcBlockAttributeRect.X + (int)util.iconPX * 6 + (int)util.marginPX * 4;
						vslideres[0].Y = funcBlockCoreAttribIconRect.Y + (int)util.iconPX / 2 + (int)util.marginPX;
						vslideres[0].SetParams(b.atrRotateSpeed, -100, 100, 1);
						vslideres[0].Show();
						// The circle's range spans phase minus amplitude to phase plus amplitude,
						// starting at the phase; amplitude 30 with phase 90 gives 60 to 120,
						// starting at 90.
						cslider.SetParams(-b.atrSwingAmp + b.atrSwingPhase, b.atrSwingAmp + b.atrSwingPhase, b.atrSwingPhase);
						cslider.Show();
						break;
					case EnumObjectAttibute.Spring:
						hslideres[0].SetTitle(tex_str_hard);
						hslideres[0].X = funcBlockAttributeRect.X + (int)util.marginPX * 2 + (int)util.iconPX * 2;
						hslideres[0].Y = funcBlockCoreAttribIconRect.Y + (int)util.marginPX * 3;
						hslideres[0].SetParams(b.atrSpringHard, 0, 100, 1);
						hslideres[0].Show();
						hslideres[1].SetTitle(tex_str_rebound);
						hslideres[1].X = hslideres[0].X;
						hslideres[1].Y = hslideres[0].Y + (int)util.iconPX + (int)util.marginPX * 2;
						hslideres[1].SetParams(b.atrSpringRebound, 0, 100, 1);
						hslideres[1].Show();
						gimbalButton.Show();
						// The gimbal button's state mirrors whether atrGimbal is nonzero.
						gimbalButton.Selected = b.atrGimbal != 0;
						break;
					case EnumObjectAttibute.Slide:
						hslideres[0].SetTitle(tex_str_width);
						hslideres[0].X = funcBlockAttributeRect.X + (int)(util.marginPX + util.iconPX) * 3;
						hslideres[0].Y = funcBlockCoreAttribIconRect.Y;
						hslideres[0].SetParams(b.atrSlideDistance, 0, 200, 0.05f);
						hslideres[0].Show();
						// The one-side checkbox goes between the width and phase sliders.
						checkboxes[0].X = hslideres[0].X;
						checkboxes[0].Y = hslideres[0].Y + (int)util.iconPX + (int)util.marginPX;
						checkboxes[0].SetLabel(tex_str_oneside);
						checkboxes[0].Checked = b.atrSlideOneside != 0;
						checkboxes[0].Show();
						hslideres[1].SetTitle(tex_str_phase);
						hslideres[1].X = hslideres[0].X;
						hslideres[1].Y = checkboxes[0].Y + (int)util.iconPX + (int)util.marginPX;
						hslideres[1].SetParams(b.atrSlidePhase, -100, 100, 1);
						hslideres[1].Show();
						hslideres[2].SetTitle(tex_str_speed);
						hslideres[2].X = hslideres[1].X;
						hslideres[2].Y = hslideres[1].Y + (int)util.iconPX + (int)util.marginPX;
						hslideres[2].SetParams(b.atrSlideSpeed, -100, 100, 1);
						hslideres[2].Show();
						break;
					case EnumObjectAttibute.Emitter:
					case EnumObjectAttibute.Weapon:

						// Emitters and weapons use a shifted axis picker that lines up with
						// axisSelectRect2.
						axisSelectRect.X = (int)util.iconPX + (int)util.marginPX * 2;
						// Variation 0 shows no controls here, because Draw offers the bullet and
						// particle picker. Variation 1 shows the particle page chosen by emMode.
						// Variation 2 and above keep every slider hidden, because the bullet axis
						// grid and weapon cells are drawn and hit-tested directly.
						if (b.atrWeaponVariation == 0)
						{
						}
						else if (b.atrWeaponVariation == 1)
						{
							emEmitButton.Show();
							emEmitButton.Selected = emMode == 0;
							emLifeButton.Show();
							emLifeButton.Selected = emMode == 1;
							emScalingButton.Show();
							emScalingButton.Selected = emMode == 2;
							emForceButton.Show();
							emForceButton.Selected = emMode == 3;
							// Each page reuses the same horizontal sliders with its own titles and
							// ranges; pages 0, 2 and 3 use three sliders and page 1 uses two.
							switch (emMode)
							{
								case 0:
									hslideres[0].SetTitle(tex_str_speed);
									hslideres[0].X = funcBlockAttributeRect.X + (int)util.marginPX + (int)util.iconPX * 4;
									hslideres[0].Y = funcBlockCoreAttribIconRect.Y + (int)util.marginPX;
									hslideres[0].SetParams(b.atrWeaponSpeed, -100, 100, 1);
									hslideres[0].Show();
									hslideres[1].SetTitle(tex_str_interval);
									hslideres[1].X = hslideres[0].X;
									hslideres[1].Y = hslideres[0].Y + (int)util.iconPX + (int)util.marginPX;
									hslideres[1].SetParams(b.atrWeaponInterval, 1, 30, 0.1f);
									hslideres[1].Show();
									hslideres[2].SetTitle(tex_str_scatter);
									hslideres[2].X = hslideres[1].X;
									hslideres[2].Y = hslideres[1].Y + (int)util.iconPX + (int)util.marginPX;
									hslideres[2].SetParams(b.atrWeaponScatter, 0, 90, 1);
									hslideres[2].Show();
									break;
								case 1:
									hslideres[0].SetTitle(tex_str_life);
									hslideres[0].X = funcBlockAttributeRect.X + (int)util.marginPX + (int)util.iconPX * 4;
									hslideres[0].Y = funcBlockCoreAttribIconRect.Y + (int)util.marginPX;
									hslideres[0].SetParams(b.atrWeaponLife, 0, 30, 0.1f);
									hslideres[0].Show();
									hslideres[1].SetTitle(tex_str_random);
									hslideres[1].X = hslideres[0].X;
									hslideres[1].Y = hslideres[0].Y + (int)util.iconPX + (int)util.marginPX;
									hslideres[1].SetParams(b.atrWeaponLifeRand, 0, 20, 0.1f);
									hslideres[1].Show();
									break;
								case 2:
									hslideres[0].SetTitle(tex_str_scaling);
									hslideres[0].X = funcBlockAttributeRect.X + (int)util.marginPX + (int)util.iconPX * 4;
									hslideres[0].Y = funcBlockCoreAttribIconRect.Y + (int)util.marginPX;
									hslideres[0].SetParams(b.atrWeaponScale, 0, 50, 0.1f);
									hslideres[0].Show();
									hslideres[1].SetTitle(tex_str_sustain_start);
									hslideres[1].X = hslideres[0].X;
									hslideres[1].Y = hslideres[0].Y + (int)util.iconPX + (int)util.marginPX;
									hslideres[1].SetParams(b.atrWeaponSustainStartTime, 0, 100, 1);
									hslideres[1].Show();
									hslideres[2].SetTitle(tex_str_sustain_end);
									hslideres[2].X = hslideres[1].X;
									hslideres[2].Y = hslideres[1].Y + (int)util.iconPX + (int)util.marginPX;
									hslideres[2].SetParams(b.atrWeaponSustainEndTime, 0, 100, 1);
									hslideres[2].Show();
									break;
								case 3:
									hslideres[0].SetTitle(tex_str_gravity);
									hslideres[0].X = funcBlockAttributeRect.X + (int)util.marginPX + (int)util.iconPX * 4;
									hslideres[0].Y = funcBlockCoreAttribIconRect.Y + (int)util.marginPX;
									hslideres[0].SetParams(b.atrWeaponGravity, 0, 100, 1);
									hslideres[0].Show();
									hslideres[1].SetTitle(tex_str_friction);
									hslideres[1].X = hslideres[0].X;
									hslideres[1].Y = hslideres[0].Y + (int)util.iconPX + (int)util.marginPX;
									hslideres[1].SetParams(b.atrWeaponFriction, 0, 100, 1);
									hslideres[1].Show();
									hslideres[2].SetTitle(tex_str_wind);
									hslideres[2].X = hslideres[1].X;
									hslideres[2].Y = hslideres[1].Y + (int)util.iconPX + (int)util.marginPX;
									hslideres[2].SetParams(b.atrWeaponWind, 0, 100, 1);
									hslideres[2].Show();
									break;
							}

						}
						break;
					case EnumObjectAttibute.Switch:
						switch (b.atrSwitchType)
						{
							// Timer type: cycle, on time and off time sliders, each widened to
							// four icons, with a range of 0 to 300.
							case 1:
								hslideres[0].SetTitle(tex_str_cycle);
								hslideres[0].Width = (int)util.iconPX * 4;
								hslideres[0].X = funcBlockAttributeRect.X + (int)util.marginPX * 2 + (int)util.iconPX * 2;
								hslideres[0].Y = funcBlockCoreAttribIconRect.Y + (int)util.iconPX;
								hslideres[0].SetParams(b.atrSwitchCycle, 0, 300, 0.1f);
								hslideres[0].Show();
								hslideres[1].SetTitle(tex_str_on_time);
								hslideres[1].Width = (int)util.iconPX * 4;
								hslideres[1].X = hslideres[0].X;
								hslideres[1].Y = hslideres[0].Y + (int)util.iconPX + (int)util.marginPX;
								hslideres[1].SetParams(b.atrSwitchCycleOnTime, 0, 300, 0.1f);
								hslideres[1].Show();
								hslideres[2].SetTitle(tex_str_off_time);
								hslideres[2].Width = (int)util.iconPX * 4;
								hslideres[2].X = hslideres[1].X;
								hslideres[2].Y = hslideres[1].Y + (int)util.iconPX + (int)util.marginPX;
								hslideres[2].SetParams(b.atrSwitchCycleOffTime, 0, 300, 0.1f);
								hslideres[2].Show();
								break;
							case 2:
								// Status type: five checkboxes, with box a checked when bit a of
								// atrSwitchStatus is set; a value of 5 checks boxes 0 and 2.
								for (int a = 0; a < NUM_CHECKBOX; a++)
								{
									checkboxes[a].Show();
									checkboxes[a].Checked = ((b.atrSwitchStatus & (1 << a)) != 0);

									// Positions are rebuilt here because the Slide case moves box
									// 0.
									checkboxes[a].X = (int)(util.iconPX * 2 + util.marginPX) + (int)(util.iconPX * 3) * (a / 4);
									checkboxes[a].Y = funcBlockAttribIconRect.Y + (int)util.iconPX * (a % 4);

								}
								checkboxes[0].SetLabel(tex_str_idle);
								checkboxes[1].SetLabel(tex_str_run);
								checkboxes[2].SetLabel(tex_str_back);
								checkboxes[3].SetLabel(tex_str_turn_Left);
								checkboxes[4].SetLabel(tex_str_turn_Right);
								break;
						}
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Handles one frame of input, in this order: taps (tool bar, color table, user slots,
		/// block strip and panel), then drags (scrolling strips and panel sliders), then scroll
		/// inertia and clamping, then the tree view. Each area checks its visibility flag and its
		/// rectangle before acting, and a handled touch is passed to IgnoreTouchStatus.
		/// </summary>
		public void Update(StageEditModel stage)
		{
			Vector2 dragStart, dragPos, dragVect, flickVect;
			bool dragEnd;
			int selected;
			Utils util = Game1.instance.util;
			TouchStatus status = Game1.instance.touchStatus;

			if (status.FlickStat(out flickVect))
			{
				if (flickVect.Length() > util.screenWidthPX / 4)
				{
					status.DragStat(out dragStart, out dragPos, out dragVect, out dragEnd);
				}
			}

			if (status.TapStat(out dragStart))
			{
				//メニューのどれかが選択される
				bool showclrtbl = showColorTable;
				// showclrtbl holds whether the table was visible before the tool bar is handled.
				// Together with the reset below, this means a tap reaches the color table only if
				// the table was visible both before and after the tool bar handling.
				if (showToolMenu)
				{
					// The tap point is shifted by half a margin before the 7 by 1 grid test,
					// matching the half-margin inset Draw uses for the highlight cells.
					dragPos.X = dragStart.X + util.marginPX / 2;
					dragPos.Y = dragStart.Y + util.marginPX / 2;
					selected = util.CheckTouchRect(toolMenuRect, dragPos, 7, 1);
					if (selected > -1)
					{
						switch (selected)
						{
							case 0:
								stage.ShowAxis(false);
								ChangeStat(STAT.NORMAL);
								break;
							case 1:
								stage.ShowAxis(false);
								ChangeStat(STAT.ERASE);
								break;
							case 2:
								stage.ShowAxis(false);
								ChangeStat(STAT.FUNCTION);
								break;
							case 3:
								stage.ShowAxis(false);
								ChangeStat(STAT.PAINT);
								break;
							case 4:
								stage.ShowAxis(false);
								ChangeStat(STAT.PALETTE);
								// Places the close button one icon left of the table's right edge,
								// just above its top.
								stage.OpenCloseButton(colorTableRect.Right - util.iconPX, colorTableRect.Top - util.iconPX - util.marginPX, true);
								break;
							case 5:
								stage.ShowAxis(false);
								ChangeStat(STAT.FUNCTION_EDIT);
								// Rebuilds the panel for the block chosen earlier. With no
								// selection it passes null, which leaves every control hidden, and
								// the axis display is shown only when a block is selected.
								changeFunctionBlockController(selectedFuncBlockNo >= 0  ? objFuncBlock[selectedFuncBlockNo]:null);
								stage.OpenCloseButton(funcBlockSelectionRect.Right - util.iconPX, funcBlockSelectionRect.Top - util.iconPX - util.marginPX, true);
								stage.ShowAxis(selectedFuncBlockNo >= 0? true: false);
								break;
							case 6:
								stage.ShowAxis(false);
								ChangeStat(STAT.QPAINT);
								break;


						}
						// Consumes the tap in the shared touch status; the checks below still run
						// on the local dragStart.
						status.IgnoreTouchStatus();
					}
					if (showColorTable == false)
					{
						showclrtbl = false;
					}
				}

				if (showclrtbl)
				{
					selected = util.CheckTouchRect(colorTableRect, dragStart, 1, 1);
					if (selected > -1)
					{
						// Converts the tap to a table cell. X is made relative to the table and
						// the scroll offset is added, then both coordinates are divided by the
						// cell size; the index is column plus row times the row length. With 48
						// pixel cells, 64 per row, no scroll and a tap at (100, 60) inside the
						// table, the cell is 2 + 1 * 64 = 66, and palette index 67 is chosen.
						dragPos = dragStart;
						dragPos.Y -= colorTableRect.Y;
						dragPos.X = dragPos.X - colorTableRect.X + colorTableOffset.X;

						int len = (VoxelUtil.defaultPalette.Length - 1) / 4;
						int a = (int)(dragPos.X / texColorPaletteScale) + (int)(dragPos.Y / texColorPaletteScale) * len;
						// Rejects cells past the end of the four rows.
						if (a >= 0 && a < len * 4)
						{
							if (showUserColorPalette)
							{
								// Undo is recorded with the slot's old palette index only when the
								// color actually changes. The new value is stored in any case, and
								// the stage is marked edited.
								if (userPalTable[selectedUserColorPaletteNo] != a + 1)
								{
									stage.setUndo(6, selectedUserColorPaletteNo, (byte)userPalTable[selectedUserColorPaletteNo], 0, false, null);
								}
								userPalTable[selectedUserColorPaletteNo] = a + 1;
								userPaletteChanged = true;
								stage.IsEdit = true;
								
							}
							// The picked color becomes current even when no slot is rewritten. If
							// erase was highlighted, the highlight moves to icon 0 so paletteNo
							// returns the color; stat and statback are left as they were.
							selectedColorPaletteNo = a+1;
							if (isEraseBlockSelected())
							{
								selectedIcon = 0;
							}
						}
						status.IgnoreTouchStatus();
					}
				}
				// Slot selection is skipped while the block panel is visible.
				if (showUserColorPalette && showFunctionBlock_ == false)
				{
					selected = util.CheckTouchRect(userColorPaletteRect, dragStart, maxUserPalette, 1);
					if (selected > -1)
					{
						dragPos = dragStart;
						dragPos.X = dragPos.X - userColorPaletteRect.X + userColorPaletteOffset.X;
						// The slot index is the scroll-adjusted X divided by the icon width: with
						// a 30 pixel scroll, 48 pixel icons and a tap 70 pixels in, (70 + 30) / 48
						// = 2.
						int a = (int)(dragPos.X / util.iconPX);
						if (a >= 0 && a < maxUserPalette)
						{
							selectedUserColorPaletteNo = a;
							selectedColorPaletteNo = userPalTable[a];
							if (isEraseBlockSelected())
							{
								selectedIcon = 0;
							}
						}
						status.IgnoreTouchStatus();
					}
				}

				if (showFunctionBlock_ && objFuncBlock != null && !showFunctionTree)
				{
					// Strip tap: the cell index is the scroll-adjusted X over the cell stride
					// iconPX + marginPX. Only a cell holding a block with a positive blockId
					// becomes selected, but any tap in the strip is consumed.
					selected = util.CheckTouchRect(funcBlockSelectionRect, dragStart, 1, 1);
					if (selected > -1)
					{
						dragPos = dragStart;
						dragPos.X = dragPos.X - funcBlockSelectionRect.X + funcBlockSelectionOffset.X;
						int a = (int)(dragPos.X / (util.iconPX + util.marginPX));
						if (a >= 0 && a < objFuncBlock.Length && objFuncBlock[a] != null && objFuncBlock[a].blockId > 0)
						{
							selectedFuncBlockNo = a;
							selectedFuncBlockNoNow = true;
							jointFuncSelectMode = 0;
							stage.ShowAxis(true);
							changeFunctionBlockController(objFuncBlock[selectedFuncBlockNo]);
							// Core block 0 cannot be copied, so the copy and paste buttons are
							// hidden for it.
							if (selectedFuncBlockNo > 0)
							{
								copyButton.Show();
								if (IsCopyFuncBlock())
								{
									pasteButton.Show();
								}
							}
							else
							{
								copyButton.Hide();
								pasteButton.Hide();
							}
						}
						status.IgnoreTouchStatus();
					}
					else
					{
						// Any other tap in the panel applies to the selected block, provided that
						// block is non-empty.
						selected = util.CheckTouchRect(funcBlockAttributeRect, dragStart, 1, 1);
						if (selected > -1 && selectedFuncBlockNo >= 0 && objFuncBlock != null && selectedFuncBlockNo < objFuncBlock.Length & objFuncBlock[selectedFuncBlockNo].blockId > 0)
						{
							ObjFuncBlock fb = objFuncBlock[selectedFuncBlockNo];
							if (selectedFuncBlockNo == 0)
							{
								//コアの動作
								selected = util.CheckTouchRect(funcBlockCoreAttribIconRect, dragStart, 4, 1);
								if (selected > -1)
								{
									int mv = fb.coreMovement;
									switch (selected)
									{
										case 0:
											mv ^= 4;
											break;
										case 1:
											mv ^= 2;
											break;
										case 2:
											mv ^= 1;
											break;
										case 3:
											mv ^= 8;
											break;
									}
                                    fb.ResetCounter();
									fb.coreMovement = mv;
									stage.IsEdit = true;
								}
								// A core slider tap stores the value and, when it is nonzero,
								// turns on the matching bit 1 << a. Setting a value to 0 leaves
								// the bit as it was.
								for (int a = 0; a < NUM_V_SLIDER; a++)
								{
									if (vslideres[a].CheckTap(dragStart, fb.movementParam[a], 1, out selected))
									{
										fb.movementParam[a] = selected;
										if (selected != 0)
										{
											if ((fb.coreMovement & (1 << a)) == 0)
											{
                                                fb.coreMovement |= (1 << a);
											}
										}
										stage.IsEdit = true;
									}
								}
								// Only one of rotate right, rotate left or the heart menu acts per
								// tap; right turns with -1 and left with +1.
								if (rotRButton.Contains(dragStart))
								{
									stage.DataRotationZ(-1, true);
									stage.IsEdit = true;
								}
								else if (rotLButton.Contains(dragStart))
								{
									stage.DataRotationZ(1, true);
									stage.IsEdit = true;
								}
								else if (coreHeartButton.Contains(dragStart))
								{
									stage.OpenCoreHeartMenu();
									stage.IsEdit = true;
								}
							}
							else
							{
								//主動作の動作
								EnumObjectAttibute stat = EnumObjectAttibute.None;
								// First attribute button: one tap opens the joint submenu, and a
								// second tap closes it and derives a joint type from the current
								// parameters. An existing Spring stays Spring; otherwise amplitude
								// 0 or 180 gives Rotate and any other amplitude gives Swing.
								selected = util.CheckTouchRect(funcBlockAttribIconRect, dragStart, 1, 3);
								if (selected > -1)
								{
									switch (selected)
									{
										case 0:
											if (jointFuncSelectMode == 0)
											{
												jointFuncSelectMode = 1;
											}
											else
											{
												jointFuncSelectMode = 0;

												if (fb.attrib == EnumObjectAttibute.Spring)
												{
													stat = EnumObjectAttibute.Spring;
												}
												else
												{
													if (fb.atrSwingAmp == 0 || fb.atrSwingAmp == 180)
													{
														stat = EnumObjectAttibute.Rotate;
													}
													else
													{
														stat = EnumObjectAttibute.Swing;
													}
												}
											}
											break;
										// Emit button: weapon if atrWeaponVariation is 2 or more,
										// otherwise emitter, including variation 0, which then
										// shows the type picker.
										case 1:
											jointFuncSelectMode = 0;
											if (fb.atrWeaponVariation >= 2)
											{
												stat = EnumObjectAttibute.Weapon;
											}
											else
											{
												stat = EnumObjectAttibute.Emitter;
											}
											break;
										case 2:
											jointFuncSelectMode = 0;
											stat = EnumObjectAttibute.Switch;
											break;
									}
									// Tapping the button of the attribute already set clears it to
									// None and resets the weapon variation. Opening the joint
									// submenu leaves stat as None, so that tap also clears
									// whatever attribute the block had.
									fb.ResetCounter();
									if (fb.attrib == stat)
									{
										fb.attrib = EnumObjectAttibute.None;
										fb.atrWeaponVariation = 0;
									}
									else
									{
										fb.attrib = stat;
									}
									changeFunctionBlockController(objFuncBlock[selectedFuncBlockNo]);
								}
								// The joint column is live while the submenu is open or a joint
								// attribute is set, so the user can switch between joint kinds
								// directly.
								if (jointFuncSelectMode == 1 || fb.attrib == EnumObjectAttibute.Aim 
									|| fb.attrib == EnumObjectAttibute.Rotate || fb.attrib == EnumObjectAttibute.Swing 
									|| fb.attrib == EnumObjectAttibute.Slide || fb.attrib == EnumObjectAttibute.Spring)
								{
									selected = util.CheckTouchRect(jointFuncSelectRect, dragStart, 1, 4);
									if (selected > -1)
									{
										switch (selected)
										{
											case 0:
												if (fb.atrSwingAmp == 0 || fb.atrSwingAmp == 180)
												{
													stat = EnumObjectAttibute.Rotate;
												}
												else
												{
													stat = EnumObjectAttibute.Swing;
												}
												break;
											case 1:
												stat = EnumObjectAttibute.Slide;
												break;
											case 2:
												stat = EnumObjectAttibute.Spring;
												break;
											case 3:
												stat = EnumObjectAttibute.Aim;
												// Aim allows only axes 0 and 2, the two rows
												// drawAxisSelectXZ shows, so any other axis is reset
												// to 0.
												if (fb.atrRotateAxis != 0 && fb.atrRotateAxis != 2)
												{
													fb.atrRotateAxis = 0;
												}
                                                break;
											default:
												break;
										}
										// The controls are rebuilt only when the attribute
										// actually changes.
										if (fb.attrib != stat)
										{
											fb.attrib = stat;
											changeFunctionBlockController(objFuncBlock[selectedFuncBlockNo]);
										}
									}
								}
								// update collects changes that need the block counters reset and
								// the stage marked edited. The gimbal toggle and the one-side
								// checkbox write to the block without setting it.
								bool update = false;
								switch (fb.attrib)
								{
									case EnumObjectAttibute.Rotate:
									case EnumObjectAttibute.Swing:
										selected = util.CheckTouchRect(axisSelectRect, dragStart, 1, 3);
										if (selected > -1)
										{
											fb.atrRotateAxis = selected;
											update = true;
										}
										if (vslideres[0].CheckTap(dragStart, fb.atrRotateSpeed, 5, out selected))
										{
											fb.atrRotateSpeed = selected;
											update = true;
										}
										break;
									case EnumObjectAttibute.Spring:
										if (hslideres[0].CheckTap(dragStart, fb.atrSpringHard, 10, out selected))
										{
											fb.atrSpringHard = selected;
											update = true;
										}
										if (hslideres[1].CheckTap(dragStart, fb.atrSpringRebound, 10, out selected))
										{
											fb.atrSpringRebound = selected;
											update = true;
										}
										if(gimbalButton.Contains(dragStart))
										{
											if (fb.atrGimbal == 0)
											{
												fb.atrGimbal = 1;
												gimbalButton.Selected = true;
											}
											else
											{
												fb.atrGimbal = 0;
												gimbalButton.Selected = false;
											}
										}
										break;
									case EnumObjectAttibute.Slide:
										selected = util.CheckTouchRect(axisSelectRect, dragStart, 1, 3);
										if (selected > -1)
										{
											fb.atrSlideAxis = selected;
											update = true;
										}
										if (hslideres[0].CheckTap(dragStart, fb.atrSlideDistance, 10, out selected))
										{
											fb.atrSlideDistance = selected;
											update = true;
										}
										if(checkboxes[0].Tap(dragStart))
										{
											fb.atrSlideOneside = checkboxes[0].Checked?1:0;
										}
										if (hslideres[1].CheckTap(dragStart, fb.atrSlidePhase, 10, out selected))
										{
											fb.atrSlidePhase = selected;
											update = true;
										}
										if (hslideres[2].CheckTap(dragStart, fb.atrSlideSpeed, 5, out selected))
										{
											fb.atrSlideSpeed = selected;
											update = true;
										}
										break;
									case EnumObjectAttibute.Aim:
										selected = util.CheckTouchRect(axisSelectRect, dragStart, 1, 3);
										// Aim ignores the middle axis row, which drawAxisSelectXZ
										// leaves blank.
										if (selected > -1 && selected != 1)
										{
											fb.atrRotateAxis = selected;
											update = true;
										}
										break;
									case EnumObjectAttibute.Emitter:
									case EnumObjectAttibute.Weapon:
										update = tapFBEmit(fb, dragStart);
										break;
									case EnumObjectAttibute.Switch:
										update = tapFBSwitch(fb, dragStart);
										break;
								}
								if (update)
								{
                                    ResetCounter();
									stage.IsEdit = true;
								}
							}
						}
						// Copy and paste are checked for every tap outside the strip, not only for
						// taps inside the panel. Copy needs a non-core joint block. Paste needs a
						// joint on the clipboard, then rebuilds the controls and restarts
						// animation.
						if (copyButton.Contains(dragStart) && selectedFuncBlockNo > 0 && IsFunctionBlock(selectedFuncBlockNo) && objFuncBlock[selectedFuncBlockNo].IsJoint())
						{
							copyObjFuncBlock.CopyParams(objFuncBlock[selectedFuncBlockNo]);
							pasteButton.Show();
						}
						if (pasteButton.Contains(dragStart) && IsCopyFuncBlock())
						{
							objFuncBlock[selectedFuncBlockNo].CopyParams(copyObjFuncBlock);
							changeFunctionBlockController(objFuncBlock[selectedFuncBlockNo]);
                            ResetCounter();
							stage.IsEdit = true;
						}
						// The tree button switches to FUNCTION_TREE, which builds the tree view.
						if (fbTreeButton.Contains(dragStart) && showFunctionTree == false)
						{
							ChangeStat(STAT.FUNCTION_TREE);
						}
						status.IgnoreTouchStatus();
					}
				}
			}
			if (status.DragStat(out dragStart, out dragPos, out dragVect, out dragEnd))
			{
				// Dragging inside a scrollable strip sets its velocity to the negated drag delta,
				// so the content follows the finger. A drag of -12 pixels adds 12 to the offset in
				// the inertia step of the same frame.
				if (showColorTable)
				{
					selected = util.CheckTouchRect(colorTableRect, dragStart, 1, 1);
					if (selected > -1)
					{
						if (dragVect.X != 0)
						{
							colorTableOffsetVect.X = -dragVect.X;
						}
						status.IgnoreTouchStatus();
					}
				}
				if (showUserColorPalette)
				{
					selected = util.CheckTouchRect(userColorPaletteRect, dragStart, 1, 1);
					if (selected > -1)
					{
						if (dragVect.X != 0)
						{
							userColorPaletteOffsetVect.X = -dragVect.X;
						}
						status.IgnoreTouchStatus();
					}
				}
				if (showFunctionBlock_)
				{
					selected = util.CheckTouchRect(funcBlockSelectionRect, dragStart, 1, 1);
					if (selected > -1)
					{
						if (dragVect.X != 0)
						{
							funcBlockSelectionOffsetVect.X = -dragVect.X;
						}
						status.IgnoreTouchStatus();
					}
					
				}
				if (showFunctionBlock_ && objFuncBlock != null && !showFunctionTree)
				{
					selected = util.CheckTouchRect(funcBlockAttributeRect, dragStart, 1, 1);
					if (selected > -1 && selectedFuncBlockNo >= 0 && objFuncBlock != null && selectedFuncBlockNo < objFuncBlock.Length & objFuncBlock[selectedFuncBlockNo].blockId > 0)
					{
						ObjFuncBlock fb = objFuncBlock[selectedFuncBlockNo];
						if (selectedFuncBlockNo == 0)
						{
							// Only the first core slider that reports a drag takes the value each
							// frame, so one drag moves one slider.
							for (int a = 0; a < NUM_V_SLIDER; a++)
							{
								if (vslideres[a].CheckDrag(dragStart, dragPos, fb.movementParam[a], out selected))
								{
									fb.movementParam[a] = selected;
									if (selected != 0)
									{
										if ((fb.coreMovement & (1 << a)) == 0)
										{
                                            fb.coreMovement |= (1 << a);
										}
									}
									break;
								}
							}
						}
						else
						{
						bool  update  =false;
							int amp, phase;
							switch (fb.attrib)
							{
								case EnumObjectAttibute.Rotate:
								case EnumObjectAttibute.Swing:
									// The circle drag yields a new amplitude and phase. Amplitude
									// 0 or 180 turns the block into Rotate and anything else into
									// Swing, and the circle's range is reloaded from the new
									// values.
									if (cslider.CheckDrag(dragEnd, dragStart, dragPos, fb.atrSwingAmp, fb.atrSwingPhase, out amp, out phase))
									{
										if (amp == 0 || amp == 180)
										{
											fb.attrib = EnumObjectAttibute.Rotate;
										}
										else
										{
											fb.attrib = EnumObjectAttibute.Swing;
										}
										fb.atrSwingPhase = phase;
										fb.atrSwingAmp = amp;
										cslider.SetParams(-fb.atrSwingAmp + fb.atrSwingPhase, +fb.atrSwingAmp + fb.atrSwingPhase, fb.atrSwingPhase);
										update = true;
									}
									if (vslideres[0].CheckDrag(dragStart, dragPos, fb.atrRotateSpeed, out selected))
									{
										fb.atrRotateSpeed = selected;
										update = true;
									}
									break;
								case EnumObjectAttibute.Spring:
									if (hslideres[0].CheckDrag(dragStart, dragPos, fb.atrSpringHard, out selected))
									{
										fb.atrSpringHard = selected;
										update = true;
									}
									if (hslideres[1].CheckDrag(dragStart, dragPos, fb.atrSpringRebound, out selected))
									{
										fb.atrSpringRebound = selected;
										update = true;
									}
									break;
								case EnumObjectAttibute.Slide:
									if (hslideres[0].CheckDrag(dragStart, dragPos, fb.atrSlideDistance, out selected))
									{
										fb.atrSlideDistance = selected;
										update = true;
									}
									if (hslideres[1].CheckDrag(dragStart, dragPos, fb.atrSlidePhase, out selected))
									{
										fb.atrSlidePhase = selected;
										update = true;
									}
									if (hslideres[2].CheckDrag(dragStart, dragPos, fb.atrSlideSpeed, out selected))
									{
										fb.atrSlideSpeed = selected;
										update = true;
									}
									break;
								case EnumObjectAttibute.Emitter:
								case EnumObjectAttibute.Weapon:
									update = dragFBEmit(fb, dragStart, dragPos);
									break;
								case EnumObjectAttibute.Switch:
									update = dragFBSwitch(fb, dragStart, dragPos);
									break;
								case EnumObjectAttibute.Aim:
									break;
							}
							// Values are written to the block on every drag frame. Counters are
							// reset and the stage is marked edited only on the frame the drag
							// ends, and only if that frame changed something.
							if (dragEnd & update)
							{
                                ResetCounter();
								stage.IsEdit = true;
							}
						}
						status.IgnoreTouchStatus();
					}
				}
			}
			else
			{
				// With no drag in progress, the circle slider releases its drag target, so the
				// next drag starts fresh.
				cslider.ResetDragTarget();
			}


			// Inertia: the offset advances by the velocity, and DecayFloat shrinks the velocity by
			// a tenth each frame until it drops below 0.1; from 20 pixels per frame, that takes 51
			// frames. The offset is then clamped between 0 and the content width minus the visible
			// width.
			if (showColorTable)
			{
				if (colorTableOffsetVect.X != 0)
				{
					colorTableOffset.X += colorTableOffsetVect.X;
					colorTableOffsetVect.X = DecayFloat(colorTableOffsetVect.X);

					// The maximum scroll is the stretched table width minus the visible width; 64
					// cells of 48 pixels in a 1000 pixel table give 3072 - 1000 = 2072. When the
					// content is narrower than the table, the second check pins the offset at 0.
					if (colorTableOffset.X > texColorPalette.Width * texColorPaletteScale - colorTableRect.Width)
					{
						colorTableOffset.X = texColorPalette.Width * texColorPaletteScale - colorTableRect.Width;
					}
					if (colorTableOffset.X < 0)
					{
						colorTableOffset.X = 0;
					}

				}
			}

			if (showUserColorPalette)
			{
				if (userColorPaletteOffsetVect.X != 0)
				{
					userColorPaletteOffset.X += userColorPaletteOffsetVect.X;
					userColorPaletteOffsetVect.X = DecayFloat(userColorPaletteOffsetVect.X);

					// The slot strip's content is treated as sixteen icons wide regardless of
					// maxUserPalette.
					if (userColorPaletteOffset.X > util.iconPX * MAXUSERPALETTE - userColorPaletteRect.Width)
					{
						userColorPaletteOffset.X = util.iconPX * MAXUSERPALETTE - userColorPaletteRect.Width;
					}
					if (userColorPaletteOffset.X < 0)
					{
						userColorPaletteOffset.X = 0;
					}
				}
			}

			if (showFunctionBlock_)
			{
				if (funcBlockSelectionOffsetVect.X != 0)
				{
					funcBlockSelectionOffset.X += funcBlockSelectionOffsetVect.X;
					funcBlockSelectionOffsetVect.X = DecayFloat(funcBlockSelectionOffsetVect.X);

					// The block strip's content is one cell stride per array entry, or one stride
					// when no array is set.
					if (funcBlockSelectionOffset.X > (util.iconPX + util.marginPX) * (objFuncBlock == null ? 1 : objFuncBlock.Length) - funcBlockSelectionRect.Width)
					{
						funcBlockSelectionOffset.X = (util.iconPX + util.marginPX) * (objFuncBlock == null ? 1 : objFuncBlock.Length) - funcBlockSelectionRect.Width;
					}
					if (funcBlockSelectionOffset.X < 0)
					{
						funcBlockSelectionOffset.X = 0;
					}
				}
				// Drops the selection once the selected cell's blockId is 0.
				if (selectedFuncBlockNo >= 0 && objFuncBlock != null && objFuncBlock[selectedFuncBlockNo].blockId == 0)
				{
					selectedFuncBlockNo = -1;
				}

			}

			// Tree presses are handled through UpdateFunctionTree while the tree is shown.
			if (showFunctionTree)
			{
				UpdateFunctionTree(stage);
			}
		}

		/// <summary>
		/// Handles a panel tap for an emitter or weapon and returns whether a parameter changed.
		/// Variation 0 offers the type picker, variation 1 the particle axis, sliders and page
		/// buttons, and variation 2 or more the weapon axis grid and weapon type cells.
		/// </summary>
		private bool tapFBEmit(ObjFuncBlock b, Vector2 pos)
		{
			Utils util = Game1.instance.util;
			int selected;
			bool update = false;
			if (b.atrWeaponVariation == 0)
			{
				selected = util.CheckTouchRect(emitFuncSelectRect, pos, 1, 2);
				if (selected > -1)
				{
					switch (selected)
					{
						// Cell 0 makes a bullet weapon (variation 2); cell 1 makes a particle
						// emitter (variation 1).
						case 0:
							b.atrWeaponVariation = 2;
							b.attrib = EnumObjectAttibute.Weapon;
							changeFunctionBlockController(b);
							update = true;
							break;
						case 1:
							b.atrWeaponVariation = 1;
							b.attrib = EnumObjectAttibute.Emitter;
							// Particle emitters use only axes 0 to 2, while weapons use 0 to 5, so
							// a weapon axis of 3 to 5 is folded back: 4 becomes 1.
							if (b.atrWeaponAxis >= 3)
							{
								b.atrWeaponAxis -= 3;
							}
							changeFunctionBlockController(b);
							update = true;
							break;
					}
				}
			}
			else if (b.atrWeaponVariation == 1)
			{
				selected = util.CheckTouchRect(axisSelectRect, pos, 1, 3);
				if (selected > -1)
				{
					b.atrWeaponAxis = selected;
					update = true;
				}
				if (emMode == 0)
				{
					if (hslideres[0].CheckTap(pos, b.atrWeaponSpeed, 5, out selected))
					{
						b.atrWeaponSpeed = selected;
						update = true;
					}
					if (hslideres[1].CheckTap(pos, b.atrWeaponInterval, 1, out selected))
					{
						b.atrWeaponInterval = selected;
						update = true;
					}
					if (hslideres[2].CheckTap(pos, b.atrWeaponScatter, 1, out selected))
					{
						b.atrWeaponScatter = selected;
						update = true;
					}

				}
				else if (emMode == 1)
				{
					if (hslideres[0].CheckTap(pos, b.atrWeaponLife, 1, out selected))
					{
						b.atrWeaponLife = selected;
						update = true;
					}
					if (hslideres[1].CheckTap(pos, b.atrWeaponLifeRand, 1, out selected))
					{
						b.atrWeaponLifeRand = selected;
						update = true;
					}
				}
				else if (emMode == 2)
				{
					if (hslideres[0].CheckTap(pos, b.atrWeaponScale, 2, out selected))
					{
						b.atrWeaponScale = selected;
						update = true;
					}
					// Start and end times stay ordered. Raising start above end pulls end up with
					// it, lowering end below start pulls start down, and the other slider is
					// updated to match. Start 30 and end 40, with start then tapped to 60, leaves
					// both at 60.
					if (hslideres[1].CheckTap(pos, b.atrWeaponSustainStartTime, 5, out selected))
					{
						if (selected > b.atrWeaponSustainEndTime)
						{
							b.atrWeaponSustainEndTime = selected;
							hslideres[2].Value = selected;
						}
						b.atrWeaponSustainStartTime = selected;
						update = true;
					}
					if (hslideres[2].CheckTap(pos, b.atrWeaponSustainEndTime, 5, out selected))
					{
						if (selected < b.atrWeaponSustainStartTime)
						{
							b.atrWeaponSustainStartTime = selected;
							hslideres[1].Value = selected;
						}
						b.atrWeaponSustainEndTime = selected;
						update = true;
					}
				}
				else if (emMode == 3)
				{
					if (hslideres[0].CheckTap(pos, b.atrWeaponGravity, 5, out selected))
					{
						b.atrWeaponGravity = selected;
						update = true;
					}
					if (hslideres[1].CheckTap(pos, b.atrWeaponFriction, 5, out selected))
					{
						b.atrWeaponFriction = selected;
						update = true;
					}
					if (hslideres[2].CheckTap(pos, b.atrWeaponWind, 5, out selected))
					{
						b.atrWeaponWind = selected;
						update = true;
					}
				}
				// The page buttons change emMode and rebuild the controls; only one of them can
				// act per tap.
				if (emEmitButton.Contains(pos))
				{
					emMode = 0;
					changeFunctionBlockController(objFuncBlock[selectedFuncBlockNo]);
				}
				else if (emLifeButton.Contains(pos))
				{
					emMode = 1;
					changeFunctionBlockController(objFuncBlock[selectedFuncBlockNo]);
				}
				else if (emScalingButton.Contains(pos))
				{
					emMode = 2;
					changeFunctionBlockController(objFuncBlock[selectedFuncBlockNo]);
				}
				else if (emForceButton.Contains(pos))
				{
					emMode = 3;
					changeFunctionBlockController(objFuncBlock[selectedFuncBlockNo]);
				}
			}
			else
			{
				selected = util.CheckTouchRect(axisSelectRect2, pos, 2, 3);
				if (selected > -1)
				{
					// Converts the two-column grid cell to an axis whose value / 3 and value % 3
					// give the column and row that drawAxisSelect2 highlights. Cell 3 gives 1 + 1
					// * 3 = 4, which is column 1, row 1.
					b.atrWeaponAxis = (selected / 2) + (selected % 2) * 3;
					update = true;

					b.Trigger(-1, Vector3.Zero, 60, 1.5f);
				}
				selected = util.CheckTouchRect(weaponTypeRect, pos, 2, 1);
				if (selected > -1)
				{
					// The two type cells give variation 2 or 3.
					b.atrWeaponVariation = selected + 2;
					update = true;
					b.Trigger(-1, Vector3.Zero, 60, 1.5f);
				}
			}

			return update;
		}

		/// <summary>
		/// Drag counterpart for the particle page sliders. It uses the same slider-to-parameter
		/// mapping and start/end ordering as tapFBEmit, without axis, page or type handling, and
		/// returns whether anything changed.
		/// </summary>
		private bool dragFBEmit(ObjFuncBlock b, Vector2 pos1, Vector2 pos2)
		{
			int selected = 0;
			bool update = false;
			if (emMode == 0)
			{
				if (hslideres[0].CheckDrag(pos1, pos2, b.atrWeaponSpeed, out selected))
				{
					b.atrWeaponSpeed = selected;
					update = true;
				}
				if (hslideres[1].CheckDrag(pos1, pos2, b.atrWeaponInterval, out selected))
				{
					b.atrWeaponInterval = selected;
					update = true;
				}
				if (hslideres[2].CheckDrag(pos1, pos2, b.atrWeaponScatter, out selected))
				{
					b.atrWeaponScatter = selected;
					update = true;
				}

			}
			else if (emMode == 1)
			{
				if (hslideres[0].CheckDrag(pos1, pos2, b.atrWeaponLife, out selected))
				{
					b.atrWeaponLife = selected;
					update = true;
				}
				if (hslideres[1].CheckDrag(pos1, pos2, b.atrWeaponLifeRand, out selected))
				{
					b.atrWeaponLifeRand = selected;
					update = true;
				}
			}
			else if (emMode == 2)
			{
				if (hslideres[0].CheckDrag(pos1, pos2, b.atrWeaponScale, out selected))
				{
					b.atrWeaponScale = selected;
					update = true;
				}
				if (hslideres[1].CheckDrag(pos1, pos2, b.atrWeaponSustainStartTime, out selected))
				{
					if (selected > b.atrWeaponSustainEndTime)
					{
						b.atrWeaponSustainEndTime = selected;
						hslideres[2].Value = selected;
					}
					b.atrWeaponSustainStartTime = selected;
					update = true;
				}
				if (hslideres[2].CheckDrag(pos1, pos2, b.atrWeaponSustainEndTime, out selected))
				{
					if (selected < b.atrWeaponSustainStartTime)
					{
						b.atrWeaponSustainStartTime = selected;
						hslideres[1].Value = selected;
					}
					b.atrWeaponSustainEndTime = selected;
					update = true;
				}
			}
			else if (emMode == 3)
			{
				if (hslideres[0].CheckDrag(pos1, pos2, b.atrWeaponGravity, out selected))
				{
					b.atrWeaponGravity = selected;
					update = true;
				}
				if (hslideres[1].CheckDrag(pos1, pos2, b.atrWeaponFriction, out selected))
				{
					b.atrWeaponFriction = selected;
					update = true;
				}
				if (hslideres[2].CheckDrag(pos1, pos2, b.atrWeaponWind, out selected))
				{
					b.atrWeaponWind = selected;
					update = true;
				}
			}
			return update;
		}

		/// <summary>
		/// Handles a panel tap for a switch block. The two type cells set atrSwitchType to 1
		/// (timer) or 2 (status) and rebuild the controls, then the controls of the current type
		/// are checked.
		/// </summary>
		private bool tapFBSwitch(ObjFuncBlock b, Vector2 pos)
		{
			Utils util = Game1.instance.util;
			int selected;
			bool update = false;

			selected = util.CheckTouchRect(switchFuncSelectRect, pos, 1, 2);
			if (selected > -1)
			{
				switch (selected)
				{
					case 0:
						b.atrSwitchType = 1;
						changeFunctionBlockController(b);
						update = true;
						break;
					case 1:
						b.atrSwitchType = 2;
						changeFunctionBlockController(b);
						update = true;
						break;
				}
			}
			switch (b.atrSwitchType)
			{
				case 1:
					// Timer times never exceed the cycle. Shortening the cycle pulls the on and
					// off times down to it, and an on or off time set above the cycle is cut to
					// it. Cycle 100 with on time 80, then cycle set to 50, leaves on time 50.
					if (hslideres[0].CheckTap(pos, b.atrSwitchCycle, 1, out selected))
					{
						if (selected < b.atrSwitchCycleOnTime)
						{
							b.atrSwitchCycleOnTime = selected;
							hslideres[1].Value = selected;
						}
						if (selected < b.atrSwitchCycleOffTime)
						{
							b.atrSwitchCycleOffTime = selected;
							hslideres[2].Value = selected;
						}
						b.atrSwitchCycle = selected;
						update = true;
					}
					if (hslideres[1].CheckTap(pos, b.atrSwitchCycleOnTime, 1, out selected))
					{
						if (selected > b.atrSwitchCycle)
						{
							selected = b.atrSwitchCycle;
							hslideres[1].Value = selected;
						}
						b.atrSwitchCycleOnTime = selected;
						update = true;
					}
					if (hslideres[2].CheckTap(pos, b.atrSwitchCycleOffTime, 1, out selected))
					{
						if (selected > b.atrSwitchCycle)
						{
							selected = b.atrSwitchCycle;
							hslideres[2].Value = selected;
						}
						b.atrSwitchCycleOffTime = selected;
						update = true;
					}
					break;
				case 2:
					{
						// Every checkbox gets the tap, and the status mask is rebuilt from all
						// five, with box a giving bit a; checked boxes 1 and 3 give 10. This path
						// leaves update false.
						int flags = 0;
						for (int a = 0; a < NUM_CHECKBOX; a++)
						{
							checkboxes[a].Tap(pos);
							flags |= (checkboxes[a].Checked ? (1 << a) : 0);
						}
						b.atrSwitchStatus = flags;
					}
					break;
			}
			return update;
		}

		/// <summary>
		/// Drag counterpart for the timer sliders, with the same cycle limits. Status switches have
		/// no drag handling, so it returns false for them.
		/// </summary>
		private bool dragFBSwitch(ObjFuncBlock b, Vector2 pos1, Vector2 pos2)
		{
			int selected = 0;
			bool update = false;

			switch (b.atrSwitchType)
			{
				case 1:
					if (hslideres[0].CheckDrag(pos1, pos2, b.atrSwitchCycle, out selected))
					{
						if (selected < b.atrSwitchCycleOnTime)
						{
							b.atrSwitchCycleOnTime = selected;
							hslideres[1].Value = selected;
						}
						if (selected < b.atrSwitchCycleOffTime)
						{
							b.atrSwitchCycleOffTime = selected;
							hslideres[2].Value = selected;
						}
						b.atrSwitchCycle = selected;
						update = true;
					}
					if (hslideres[1].CheckDrag(pos1, pos2, b.atrSwitchCycleOnTime, out selected))
					{
						if (selected > b.atrSwitchCycle)
						{
							selected = b.atrSwitchCycle;
							hslideres[1].Value = selected;
						}
						b.atrSwitchCycleOnTime = selected;
						update = true;
					}
					if (hslideres[2].CheckDrag(pos1, pos2, b.atrSwitchCycleOffTime, out selected))
					{
						if (selected > b.atrSwitchCycle)
						{
							selected = b.atrSwitchCycle;
							hslideres[2].Value = selected;
						}
						b.atrSwitchCycleOffTime = selected;
						update = true;
					}
					break;
			}
			return update;
		}

		/// <summary>
		/// Restarts every non-null block's counter, sets its attribTranslation back to the identity
		/// matrix and calls SetAim with fixed arguments. objFuncBlock must be set.
		/// </summary>
		public void ResetCounter()
		{
			for (int a = 0; a < objFuncBlock.Length; a++)
			{
				if (objFuncBlock[a] != null)
				{
					objFuncBlock[a].ResetCounter();
					objFuncBlock[a].attribTranslation = Matrix.Identity;
					objFuncBlock[a].SetAim(false, Vector3.Zero, true, 0f);
				}
			}
		}

		/// <summary>
		/// Velocity decay for scroll inertia: multiplies by 0.9 and snaps magnitudes under 0.1 to
		/// zero, so the offset updates in Update stop.
		/// </summary>
		private float DecayFloat(float a)
		{
			a *= 0.9f;
			if (Math.Abs(a) < 0.1f)
			{
				a = 0;
			}
			return a;
		}

		/// <summary>
		/// Returns the icon for a block's attribute. None, Empty and any unlisted value give null;
		/// the strip then draws no overlay, and the tree substitutes a transparent white texture.
		/// </summary>
		private Texture2D getFunctionTexture(EnumObjectAttibute attrib)
		{
			Texture2D texture = null;
			switch (attrib)
			{
				case EnumObjectAttibute.Core:
					texture = texFBCore;
					break;
				case EnumObjectAttibute.Rotate:
					texture = texFBRotate;
					break;
				case EnumObjectAttibute.Slide:
					texture = texFBSlide;
					break;
				case EnumObjectAttibute.Spring:
					texture = texFBSpring;
					break;
				case EnumObjectAttibute.Swing:
					texture = texFBSwing;
					break;
				case EnumObjectAttibute.Aim:
					texture = texFBAim;
					break;
				case EnumObjectAttibute.Emitter:
					texture = texFBEmit;
					break;
				case EnumObjectAttibute.Weapon:
					texture = texFBWeapon;
					break;
				case EnumObjectAttibute.Switch:
					texture = texFBSwitch;
					break;
			}
			return texture;
		}

		/// <summary>
		/// Draws, in order, the tool bar, the user slots, the color table, and the block strip with
		/// its panel or tree, each gated by the same flags Update uses. Scrolled parts are drawn in
		/// a separate batch, begun with clipRasterizerState after ScissorRectangle is set, so their
		/// content stays inside their rectangles.
		/// </summary>
		public void Draw()
		{
			Rectangle rect = new Rectangle();
			SpriteBatch sp = Game1.instance.spriteBatch;
			Utils util = Game1.instance.util;

			if (showToolMenu)
			{
				sp.Begin();
                if (selectedIcon > -1)
				{
					// Highlight position: half a margin into the bar, plus selectedIcon strides of
					// one icon and one margin. With 48 pixel icons and an 8 pixel margin, icon 3
					// lands at 4 + 56 * 3 = 172.
					selectedIconDestRect.X = toolMenuRect.X + (int)(util.marginPX /2) + (iconDestRect.Height + (int)util.marginPX) * selectedIcon;
					selectedIconDestRect.Y = toolMenuRect.Y + (int)(util.marginPX / 2);
					sp.Draw(Game1.instance.whiteTex, selectedIconDestRect, Color.Gray);
				}

				// The first, third and fourth icons are tinted with the current color, so the bar
				// shows which color will be used.
				Color voxelColor = VoxelUtil.defaultPalette[selectedColorPaletteNo];
				iconDestRect.X = toolMenuRect.X + (int)util.marginPX;
				iconDestRect.Y = toolMenuRect.Y + (int)util.marginPX;
				sp.Draw(texVoxel, iconDestRect, voxelColor);
				iconDestRect.X += iconDestRect.Width + (int)util.marginPX;
				sp.Draw(texEtHammer, iconDestRect, Color.White);
				iconDestRect.X += iconDestRect.Width + (int)util.marginPX;
				sp.Draw(texVoxel, iconDestRect, voxelColor);
				sp.Draw(texVoxelFunc, iconDestRect, Color.White);
				iconDestRect.X += iconDestRect.Width + (int)util.marginPX;
				sp.Draw(texEtPaintColor, iconDestRect, voxelColor);
				sp.Draw(texEtPaint, iconDestRect, Color.White);
				iconDestRect.X += iconDestRect.Width + (int)util.marginPX;
				sp.Draw(texEtPalette, iconDestRect, Color.White);
				iconDestRect.X += iconDestRect.Width + (int)util.marginPX;
				sp.Draw(texEtSetting, iconDestRect, Color.White);
				iconDestRect.X += iconDestRect.Width + (int)util.marginPX;
				sp.Draw(texEtSaw, iconDestRect, Color.White);
				sp.End();
			}

			if (showUserColorPalette)
			{
				sp.Begin();

				// userColorPaletteRect.X is set to one margin here each frame, and Update's slot
				// hit test reads the same field.
				sp.GraphicsDevice.ScissorRectangle = userColorPaletteRect;
				userColorPaletteRect.X = (int)util.marginPX;
				Game1.instance.util.DrawCornerRect(sp, userColorPaletteRect, userColorPaletteBack, 511);

				sp.End();

				bool cul = sp.GraphicsDevice.RasterizerState.ScissorTestEnable;
				// Immediate mode with the scissor state clips slots scrolled outside the strip.
				sp.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, clipRasterizerState);

				sp.GraphicsDevice.ScissorRectangle = userColorPaletteRect;



				// Slots are laid out one icon apart, starting at minus the scroll offset. The
				// selected slot's frame is drawn bright and the others dim, and each inner swatch
				// is tinted with its slot's palette color.
				int offset = (int)-userColorPaletteOffset.X;
				userColorPaletteDestRect1.Y = userColorPaletteRect.Y;
				userColorPaletteDestRect2.Y = userColorPaletteRect.Y + (userColorPaletteDestRect1.Height - userColorPaletteDestRect2.Height) / 2;
				for (int a = 0; a < maxUserPalette; a++)
				{
					userColorPaletteDestRect1.X = userColorPaletteRect.X + offset;
					userColorPaletteDestRect2.X = userColorPaletteDestRect1.X + (userColorPaletteDestRect1.Width - userColorPaletteDestRect2.Width) / 2;
					if (selectedUserColorPaletteNo == a)
					{
						sp.Draw(texUserPalette, userColorPaletteDestRect1, Color.AntiqueWhite);
					}
					else
					{
						sp.Draw(texUserPalette, userColorPaletteDestRect1, colorUserNotSel);
					}
					sp.Draw(texUserPalette, userColorPaletteDestRect2, VoxelUtil.defaultPalette[userPalTable[a]]);
					offset += (int)util.iconPX;
				}

				sp.End();

				sp.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, clipRasterizerState);
				sp.GraphicsDevice.ScissorRectangle = colorTableRect;

				sp.End();
			}

			if (showColorTable)
			{
				sp.Begin();
				// The table sits above the slot strip when that strip is shown, and otherwise just
				// above the bottom edge.
				colorTableRect.X = (int)util.marginPX;
				if (showUserColorPalette)
				{
					colorTableRect.Y = (int)(util.screenHeightPX - (colorTableRect.Height + util.iconPX + util.marginPX * 2));
				}
				else
				{
					colorTableRect.Y = (int)(util.screenHeightPX - (colorTableRect.Height + util.marginPX * 2));
				}
				Game1.instance.util.DrawCornerRect(sp, colorTableRect, Color.White, 255);

				sp.End();
				sp.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, clipRasterizerState);

				sp.GraphicsDevice.ScissorRectangle = colorTableRect;

				// The whole palette texture is stretched to its cell count times the cell size and
				// shifted left by the scroll offset. PointClamp keeps each color cell a flat
				// block, and the scissor hides whatever falls outside the table.
				Rectangle destRect = colorTableRect;
				destRect.X -= (int)colorTableOffset.X;


				destRect.Width = texColorPalette.Width * texColorPaletteScale;

				Rectangle srcRect;
				srcRect.X = 0;
				srcRect.Y = 0;
				srcRect.Width = texColorPalette.Width;
				srcRect.Height = texColorPalette.Height;
				sp.Draw(texColorPalette, destRect, srcRect, Color.White);

				// Scroll bar: a black track along the table's top edge, then a red thumb whose
				// width is the visible fraction and whose start is the scrolled fraction. For a
				// table 1000 wide, content 3072 wide and offset 1536, the thumb starts halfway and
				// is about 325 pixels wide.
				srcRect.X = colorTableRect.X;
				srcRect.Y = colorTableRect.Y - 4;
				srcRect.Height = 10;
				srcRect.Width = colorTableRect.Width;
				sp.Draw(Game1.instance.whiteTex, srcRect, Color.Black);


				int a = texColorPalette.Width * texColorPaletteScale;
				float wr = (float)colorTableRect.Width / a;
				float xr = colorTableOffset.X / a;
				srcRect.X += (int)(xr * srcRect.Width);
				srcRect.Y += 2;
				srcRect.Width = (int)(wr * srcRect.Width);
				srcRect.Height = 6;
				sp.Draw(Game1.instance.whiteTex, srcRect, Color.Red);

				sp.End();
			}

			if (showFunctionBlock_ || showFunctionTree)
			{
				if (showFunctionBlock_)
				{
					sp.Begin();

					util.DrawCornerRect(sp, funcBlockSelectionRect, functionBlockSelectionBack, 511);

					sp.End();
					bool cul = sp.GraphicsDevice.RasterizerState.ScissorTestEnable;
					// The scissor is widened by half a margin on each side, so the selection
					// highlight around edge cells is not cut off.
					sp.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, clipRasterizerState);

					rect = funcBlockSelectionRect;
					int mg = ((int)util.marginPX) / 2;
					rect.X -= mg;
					rect.Y -= mg;
					mg *= 2;
					rect.Width += mg;
					rect.Height += mg;
					sp.GraphicsDevice.ScissorRectangle = rect;


					int offset = (int)(funcBlockSelectionRect.X - funcBlockSelectionOffset.X);


					for (int a = 0; a < objFuncBlock.Length; a++)
					{
						// Cells lying wholly left of the strip are skipped; cells to the right are
						// clipped by the scissor.
						if (offset + util.iconPX >= funcBlockSelectionRect.X)
						{
							iconDestRect.X = offset;
							iconDestRect.Y = funcBlockSelectionRect.Y;
							if (selectedFuncBlockNo == a)
							{
								rect = iconDestRect;
								mg = ((int)util.marginPX) / 2;
								rect.X -= mg;
								rect.Y -= mg;
								mg *= 2;
								rect.Width += mg;
								rect.Height += mg;
								sp.Draw(Game1.instance.whiteTex, rect, Color.Gray);
							}
							if (objFuncBlock[a] != null && objFuncBlock[a].blockId > 0)
							{
								int ppal = objFuncBlock[a].paletteNo;
								sp.Draw(texVoxel, iconDestRect, VoxelUtil.defaultPalette[ppal]);
								Texture2D texture = getFunctionTexture(objFuncBlock[a].attrib);
								if (texture != null)
								{
									// The function icon is drawn offset left and down by a twelfth
									// of an icon over the block cube.
									iconDestRect.X -= iconDestRect.Width / 12;
									iconDestRect.Y += iconDestRect.Height / 12;
									sp.Draw(texture, iconDestRect, ppal > 112 ? Color.White : Color.Black);
								}
							}
							else
							{
								// Empty cells show a faint placeholder.
								sp.Draw(texVoxelFunc, iconDestRect, new Color(0.3f, 0.3f, 0.3f, 0.3f));
							}
						}
						offset += (int)(util.iconPX + util.marginPX);
					}

					sp.End();
				}

				sp.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, clipRasterizerState);

				sp.GraphicsDevice.ScissorRectangle = colorTableRect;

				sp.End();

				sp.Begin();

				if (showFunctionTree)
				{
					util.DrawCornerRect(sp, funcBlockTreeRect, functionBlockSelectionBack, 511);

					DrawFunctionTree(sp);
				}
				else
				{
					util.DrawCornerRect(sp, funcBlockAttributeRect, functionBlockSelectionBack, 256 + 128 + 8);

					// With nothing selected, the panel shows only a prompt.
					if (selectedFuncBlockNo < 0)
					{
						util.DrawTextureH(sp, tex_str_select_func_cell, Color.White, funcBlockAttributeRect.X + (int)util.marginPX * 3, funcBlockAttributeRect.Y + (int)(util.marginPX), (int)(util.marginPX * 2), 0);
					}
					else
					{
						if (selectedFuncBlockNo == 0)
						{
							// Core toggles: source rows 48 texels tall cut texAxisSelect into
							// three axis icons, and the hopping icon comes fourth. Each gets an
							// orange backing when its bit is set, in the same 4, 2, 1, 8 order as
							// the tap handling.
							int sel = objFuncBlock[selectedFuncBlockNo].coreMovement;
							iconDestRect.X = funcBlockCoreAttribIconRect.X;
							iconDestRect.Y = funcBlockCoreAttribIconRect.Y;
							rect.X = 0;
							rect.Y = 0;
							rect.Height = 48;
							rect.Width = 48;
							int mg = (int)util.iconPX + (int)util.marginPX;
							if ((sel & 4) != 0)
							{
								sp.Draw(texFBSelected, iconDestRect, Color.Orange);
							}
							sp.Draw(texAxisSelect, iconDestRect, rect, Color.White);
							rect.Y = rect.Y + rect.Height; iconDestRect.X += mg;
							if ((sel & 2) != 0)
							{
								sp.Draw(texFBSelected, iconDestRect, Color.Orange);
							}
							sp.Draw(texAxisSelect, iconDestRect, rect, Color.White);
							rect.Y = rect.Y + rect.Height; iconDestRect.X += mg;
							if ((sel & 1) != 0)
							{
								sp.Draw(texFBSelected, iconDestRect, Color.Orange);
							}
							sp.Draw(texAxisSelect, iconDestRect, rect, Color.White);
							iconDestRect.X += mg;
							if ((sel & 8) != 0)
							{
								sp.Draw(texFBSelected, iconDestRect, Color.Orange);
							}
							sp.Draw(texHopping, iconDestRect, Color.White);


							for (int a = 0; a < NUM_V_SLIDER; a++)
							{
								vslideres[a].Draw(sp);
							}
							rotRButton.Draw(sp);
							rotLButton.Draw(sp);
							util.DrawTextureH(sp, tex_str_turn, Color.White, rotLButton.X - (int)util.marginPX, rotLButton.Y - (int)(util.marginPX * 2.4f), (int)(util.marginPX * 2), 1);
							coreHeartButton.Draw(sp);
							util.DrawTextureH(sp, tex_str_heart, Color.White, coreHeartButton.X + coreHeartButton.Width / 2, coreHeartButton.Y - (int)(util.marginPX * 2.4f), (int)(util.marginPX * 2), 1);

						}
						else
						{
							ObjFuncBlock b = objFuncBlock[selectedFuncBlockNo];
							drawFunctionSelect(sp);
							switch (b.attrib)
							{
								case EnumObjectAttibute.Rotate:
								case EnumObjectAttibute.Swing:
									drawJointFunctionSelect(sp);
									drawAxisSelect(sp, b.atrRotateAxis);
									cslider.Draw(sp);
									vslideres[0].Draw(sp);
									break;
								case EnumObjectAttibute.Spring:
									drawJointFunctionSelect(sp);
									gimbalButton.Draw(sp);
									rect.Height = (int)(util.marginPX * 2);
									rect.Width = rect.Height * tex_str_gimbal.Width / tex_str_gimbal.Height;
									rect.X = gimbalButton.X + gimbalButton.Width + (int)util.marginPX;
									rect.Y = gimbalButton.Y + gimbalButton.Height / 2 - (int)util.marginPX;
									sp.Draw(tex_str_gimbal, rect, Color.White);


									// Spring uses only the first two horizontal sliders.
									for (int a = 0; a < NUM_H_SLIDER - 1; a++)
									{
										hslideres[a].Draw(sp);
									}
									break;
								case EnumObjectAttibute.Slide:
									drawJointFunctionSelect(sp);
									drawAxisSelectDir(sp, b.atrSlideAxis);

									for (int a = 0; a < NUM_H_SLIDER; a++)
									{
										hslideres[a].Draw(sp);
									}
									checkboxes[0].Draw(sp);
									break;
								case EnumObjectAttibute.Aim:
									drawJointFunctionSelect(sp);
									drawAxisSelectXZ(sp, b.atrRotateAxis);
									break;
								case EnumObjectAttibute.Emitter:
								case EnumObjectAttibute.Weapon:
									// Variation 0 shows the bullet or particle picker, variation 1
									// the particle page, and anything higher the weapon settings.
									if (b.atrWeaponVariation == 0)
									{
										drawEmitFunctionSelect(sp);
									}
									else if (b.atrWeaponVariation == 1)
									{
										drawEmitParticle(sp, b);
									}
									else
									{
										drawEmitBullet(sp, b);
									}
									break;
								case EnumObjectAttibute.Switch:
									drawSwitchFunctionSelect(sp);
									switch (b.atrSwitchType)
									{
										case 1:
											drawSwitchTimer(sp, b);
											break;
										case 2:
											drawSwitchStatus(sp, b);
											break;
									}
									break;
								default:
									// When the attribute has no case above, the joint column
									// appears only while the submenu is open.
									if (jointFuncSelectMode != 0)
									{
										drawJointFunctionSelect(sp);
									}
									break;
							}
						}
					}
				}

				// The copy, paste and tree buttons are drawn in both views; whether each one shows
				// depends on its Show and Hide calls.
				copyButton.Draw(sp);
				pasteButton.Draw(sp);
				fbTreeButton.Draw(sp);
				sp.End();
			}
		}


		/// <summary>
		/// Editor modes. NORMAL, ERASE, FUNCTION, PAINT and QPAINT are tool modes that highlight
		/// tool icons 0, 1, 2, 3 and 6 and are remembered for ChangeStatBack; the other modes are
		/// overlays.
		/// </summary>
		public enum STAT
		{
			NORMAL = 0,
			ERASE,
			FUNCTION,
			PAINT,
			FUNCTION_EDIT,
			PALETTE,
			VIEW,
			FUNCTION_TREE,
			QPAINT
		}

		/// <summary>
		/// Applies presses in the tree view. pushedIcon carries the button ids assigned by
		/// MakeFunctionTreeSubB: below 1000 selects block pushedIcon, and 1000 to 1999 toggles a
		/// transparent view for block pushedIcon - 1000. Ids of 2000 and up are not handled here,
		/// and each handled press is cleared by setting pushedIcon to -1.
		/// </summary>
		private void UpdateFunctionTree(StageEditModel stage)
		{
			if (fbTreeArea == null)
			{
				return;
			}
			fbTreeArea.Update();
			if (fbTreeArea.pushedIcon >= 0 && fbTreeArea.pushedIcon < 1000)
			{
				selectedFuncBlockNo = fbTreeArea.pushedIcon;
				selectedFuncBlockNoNow = true;
				jointFuncSelectMode = 0;
				stage.ShowAxis(true);
				changeFunctionBlockController(objFuncBlock[selectedFuncBlockNo]);
				fbTreeArea.pushedIcon = -1;
				if (fbTreeArea.tmpPushedIcon >= 0)
				{
					fbTreeArea.tmpPushedIcon = -1;
				}
				stage.RefreshCreature(null);
			}
			if (fbTreeArea.pushedIcon >= 1000 && fbTreeArea.pushedIcon < 2000)
			{
				// A second press on the same visibility button restores the creature and resets
				// the tree state; a press on a different one makes that part transparent and
				// remembers it.
				if (fbTreeArea.tmpPushedIcon == fbTreeArea.pushedIcon)
				{
					stage.RefreshCreature(null);
					fbTreeArea.ResetState(-1);
				}
				else
				{
					stage.SetTransparentParts(null, fbTreeArea.pushedIcon - 1000,false);
					fbTreeArea.tmpPushedIcon = fbTreeArea.pushedIcon;
				}
				stage.ShowAxis(false);
				fbTreeArea.pushedIcon = -1;
			}
		}

		/// <summary>
		/// True while the tree view holds a pending edit, signalled by a nonzero selectedFunction.
		/// </summary>
		public bool IsModifyFunctionBlockTree()
		{
			if (fbTreeArea == null)
			{
				return false;
			}
			return fbTreeArea.selectedFunction != 0;
		}

		/// <summary>
		/// Hands the pending tree edit to the caller and clears it. It is valid only once the tree
		/// exists, and the out parameter named selectedIcon shadows the field.
		/// </summary>
		public void GetModifyFunctionBlockTreeInfo(out int func, out int selectedIcon, out int targetIcon)
		{
			func = fbTreeArea.selectedFunction;
			selectedIcon = fbTreeArea.selectedIcon;
			targetIcon = fbTreeArea.targetIcon;
			fbTreeArea.selectedFunction = 0;
		}

		/// <summary>
		/// Restores the creature's normal display and clears the tree's selection and pending edit.
		/// Game1.instance.stage is cast to StageEditModel, which throws InvalidCastException for
		/// any other stage type.
		/// </summary>
		private void RefreshFbTreeArea()
		{
			((StageEditModel)(Game1.instance.stage)).RefreshCreature(null);
			fbTreeArea.ResetState(-1);
			fbTreeArea.selectedFunction = 0;
		}

		/// <summary>
		/// The tree area draws itself, so the caller's batch is ended first and a default batch is
		/// begun again afterwards, keeping the caller's Begin and End balanced.
		/// </summary>
		private void DrawFunctionTree(SpriteBatch s)
		{

			if(fbTreeArea == null)
			{
				return;
			}
			s.End();
			fbTreeArea.Draw();
			s.Begin();

		}

		/// <summary>
		/// Draws connector lines for the children of block tgt, which are the blocks whose
		/// parentFunctionBlockId - 1 equals tgt. The first child adds a short horizontal stub and
		/// an indent. Each child gets a vertical line down to its row and a tick, then its own
		/// children are drawn one icon and margin further right. Returns the Y reached, so later
		/// siblings go below the whole subtree.
		/// </summary>
		private Vector2 DrawFunctionTreeSubA(SpriteBatch s, int tgt, Vector2 xy)
		{
			Utils util = Game1.instance.util;
			bool first = true;
			Vector2 xy0 = xy;

			for (int a = 0; a < objFuncBlock.Length; a++)
			{
				if (a != tgt && null != objFuncBlock[a] && objFuncBlock[a].blockId > 0 && objFuncBlock[a].parentFunctionBlockId - 1 == tgt)
				{
					Rectangle r;
					if (first)
					{
						r.X = (int)(xy.X);
						r.Y = (int)(xy.Y);
						r.Width = (int)(util.marginPX);
						r.Height = (int)(util.marginPX / 2);
						s.Draw(Game1.instance.whiteTex, r, Color.White);

						xy.X += util.marginPX;
						xy0 = xy;
						first = false;
					}
					r.X = (int)(xy0.X);
					r.Y = (int)(xy0.Y);
					r.Width = (int)(util.marginPX / 2);
					r.Height = (int)(xy.Y - xy0.Y + util.iconPX + util.marginPX / 2);
					s.Draw(Game1.instance.whiteTex, r, Color.White);
					xy0.Y += xy.Y - xy0.Y + util.iconPX;
					r.X = (int)(xy0.X);
					r.Y = (int)(xy0.Y);
					r.Width = (int)(util.marginPX);
					r.Height = (int)(util.marginPX / 2);
					s.Draw(Game1.instance.whiteTex, r, Color.White);
					Vector2 xy2 = xy0;
					xy2.X += util.marginPX + util.iconPX;
					xy2 = DrawFunctionTreeSubA(s, a, xy2);
					xy.Y = xy2.Y;
				}
			}
			return xy;
		}

		/// <summary>
		/// Builds a fresh tree view over the tree rectangle, with block 0 as the root at the top
		/// left and its descendants indented below it. The trash and mirror buttons are created
		/// once and reused, disabled, on later builds. The current selection is highlighted unless
		/// it is the core.
		/// </summary>
		private void MakeFunctionTree()
		{
			Utils util = Game1.instance.util;
			fbTreeArea = new FunctionTreeArea();
			Rectangle rect = funcBlockTreeRect;
			rect.Height -= (int)util.marginPX;

			fbTreeArea.Initialize(rect, true, true);
			fbTreeArea.SelectEnable(false);
			int tgt = 0;
			Vector2 xy = Vector2.Zero;

			MakeFunctionTreeSubB(tgt, -1, xy);
			xy.X += util.iconPX + util.marginPX * 2;
			xy = MakeFunctionTreeSubA(tgt, xy);

			float dx = util.PixtoDP(funcBlockTreeRect.X + funcBlockTreeRect.Width - util.iconPX * 2 - util.marginPX);
			float dy = util.PixtoDP(funcBlockTreeRect.Y + util.marginPX);
			if (fbTreeTrashButton == null)
			{
				fbTreeTrashButton = new ButtonObject();
				fbTreeTrashButton.Initialize("ui/emm_normalize", dx, dy, util.iconDP * 2, util.iconDP, true);
			}
			else
			{
				fbTreeTrashButton.Enable = false;
			}
			fbTreeArea.SetTrashBox(fbTreeTrashButton);
			dy = util.PixtoDP(funcBlockTreeRect.Y + util.marginPX + util.iconPX);
			if (fbTreeMirrorButton == null)
			{

				fbTreeMirrorButton = new ButtonObject();
				fbTreeMirrorButton.Initialize("ui/emm_mirrorcopy", dx, dy, util.iconDP * 2, util.iconDP, true);
			}
			else
			{
				fbTreeMirrorButton.Enable = false;
			}
			fbTreeArea.SetMirrorBtn(fbTreeMirrorButton);


			fbTreeArea.ResetState(-1);
			if (selectedFuncBlockNo > 0)
			{
				fbTreeArea.SelectFunctionTreeNode(selectedFuncBlockNo);
			}
		}

		/// <summary>
		/// Places the children of tgt depth first. Each child takes the next row, its own children
		/// go one indent further right, and the returned Y is the last row used, so a sibling lands
		/// below all of its elder sibling's descendants. Root 0 with children 1 and 2, and block 3
		/// under 1, puts blocks 0, 1, 3 and 2 on successive rows.
		/// </summary>
		private Vector2 MakeFunctionTreeSubA(int tgt, Vector2 xy)
		{
			Utils util = Game1.instance.util;
			for (int a = 0; a < objFuncBlock.Length; a++)
			{
				if (a != tgt && null != objFuncBlock[a] && objFuncBlock[a].blockId > 0 && objFuncBlock[a].parentFunctionBlockId - 1 == tgt)
				{
					xy.Y = xy.Y + util.iconPX;
					MakeFunctionTreeSubB(a, tgt, xy);
					Vector2 xy2 = xy;
					xy2.X += util.iconPX + util.marginPX * 2;
					xy2 = MakeFunctionTreeSubA(a, xy2);
					xy.Y = xy2.Y;
				}
			}
			return xy;
		}

		/// <summary>
		/// Adds three buttons on one row for block tgt: its icon with id tgt, a visibility button
		/// with id tgt + 1000 and a plus button with id tgt + 2000, each one icon to the right of
		/// the last. parent links the icon into the tree. A block with no function texture shows
		/// its colored cube with a transparent icon.
		/// </summary>
		private void MakeFunctionTreeSubB(int tgt, int parent, Vector2 xy)
		{
			Utils util = Game1.instance.util;
			ButtonObject btn = new ButtonObject();
			Texture2D texture = getFunctionTexture(objFuncBlock[tgt].attrib);
			int ppal = objFuncBlock[tgt].paletteNo;
			Color iconColor = ppal > 112 ? Color.White : Color.Black;
			Color selectedColor = Color.Orange;
			Color selectedBgColor = Color.Orange;
			if (texture == null)
			{
				texture = Game1.instance.whiteTex;
				iconColor = Color.Transparent;
				selectedColor = iconColor; ;
			}
			btn.Initialize(texture, true);
			btn.SetBGTexture(texVoxel);
			btn.BgColor = VoxelUtil.defaultPalette[ppal];
			btn.IconColor = iconColor;
			btn.SelectedColor = selectedColor;
			btn.SelectedBgColor = selectedBgColor;
			btn.X = (int)xy.X;
			btn.Y = (int)xy.Y;
			btn.Width = (int)util.iconPX;
			btn.Height = (int)util.iconPX;
			// Uses the same twelfth-of-an-icon offset for the icon as the strip.
			btn.SetIconDispOffset(-iconDestRect.Width / 12, iconDestRect.Height / 12);
			fbTreeArea.AddButton(btn, tgt, parent, objFuncBlock[tgt].partsPosition.X != 0);

			ButtonObject sw = new ButtonObject();
			sw.Initialize("EditMenu/iconvoxel2", util.PixtoDP(xy.X), util.PixtoDP(xy.Y), util.iconDP, util.iconDP);
			sw.X = (int)(xy.X + util.iconPX);
			sw.Y = (int)xy.Y;
			sw.Width = (int)util.iconPX;
			sw.Height = (int)util.iconPX;
			fbTreeArea.AddButton(sw, tgt + 1000, tgt, false);

			ButtonObject bt = new ButtonObject();
			bt.Initialize("ui/plus", util.PixtoDP(xy.X), util.PixtoDP(xy.Y), util.iconDP, util.iconDP);
			bt.X = (int)(xy.X + util.iconPX * 2);
			bt.Y = (int)xy.Y;
			bt.Width = (int)util.iconPX;
			bt.Height = (int)util.iconPX;
			fbTreeArea.AddButton(bt, tgt + 2000, tgt, false);
		}

		/// <summary>
		/// Applies a node chosen outside the tree, using the same id ranges as UpdateFunctionTree.
		/// Below 1000, it selects that block if the block exists and is non-empty; 1000 to 1999
		/// makes block rtValue - 1000 transparent and remembers the press.
		/// </summary>
		public void SelectFunctionTreeNode(StageEditModel stage, int rtValue)
		{
			fbTreeArea.SelectFunctionTreeNode(rtValue);
			if (rtValue < 1000)
			{
				if (objFuncBlock.Length > rtValue && objFuncBlock[rtValue].blockId > 0)
				{
					selectedFuncBlockNo = rtValue;
					selectedFuncBlockNoNow = true;
					jointFuncSelectMode = 0;
					stage.ShowAxis(true);
					changeFunctionBlockController(objFuncBlock[selectedFuncBlockNo]);
				}
			}
			if (rtValue >= 1000 && rtValue < 2000)
			{
				stage.SetTransparentParts(null, rtValue - 1000, false);
				fbTreeArea.tmpPushedIcon = rtValue;
				stage.ShowAxis(false);
			}
		}

		/// <summary>
		/// Particle settings page: the axis column, the sliders, the four page buttons, and border
		/// strips filling the column above and below the buttons down to the screen bottom.
		/// </summary>
		private void drawEmitParticle(SpriteBatch s, ObjFuncBlock b)
		{
			Utils util = Game1.instance.util;
			drawAxisSelectDir(s, b.atrWeaponAxis);
			Rectangle r;
			for (int a = 0; a < NUM_H_SLIDER; a++)
			{
				hslideres[a].Draw(s);
			}
			vslideres[0].Draw(s);

			emEmitButton.Draw(s);
			emLifeButton.Draw(s);
			emScalingButton.Draw(s);
			emForceButton.Draw(s);
			r.Width = emEmitButton.Width;
			r.X = emEmitButton.X;
			r.Y = funcBlockAttributeRect.Y;
			r.Height = emEmitButton.Y - r.Y;
			s.Draw(texEmBorder, r, Color.White);
			r.Y = emForceButton.Y + emForceButton.Height;
			r.Height = (int)util.screenHeightPX - r.Y;
			s.Draw(texEmBorder, r, Color.White);
		}

		/// <summary>
		/// Bullet settings: the axis grid plus the two weapon type cells, with the cell for the
		/// current variation (2 or 3) backed in orange.
		/// </summary>
		private void drawEmitBullet(SpriteBatch s, ObjFuncBlock b)
		{
			Utils util = Game1.instance.util;
			drawAxisSelect2(s, b.atrWeaponAxis);
			Rectangle r;
			r.Width = r.Height = (int)util.iconPX;
			r.X = weaponTypeRect.X;
			r.Y = weaponTypeRect.Y;
			if (b.atrWeaponVariation == 2)
			{
				s.Draw(texFBSelected, r, Color.Orange);
			}
			s.Draw(texWpn[0], r, Color.White);
			r.X += (int)(util.iconPX + util.marginPX);
			if (b.atrWeaponVariation == 3)
			{
				s.Draw(texFBSelected, r, Color.Orange);
			}
			s.Draw(texWpn[1], r, Color.White);
		}

		/// <summary>
		/// Timer display: the three sliders, then, when the cycle is positive, a bar four icons
		/// wide split at the on and off times, a grey marker at the block's time counter, and an on
		/// or off lamp. With a cycle of 100, on 20, off 70 and a 192 pixel bar, a LightGreen
		/// section 96 pixels wide starts at 38 on a blue bar. Equal times give a plain LightGreen
		/// bar.
		/// </summary>
		private void drawSwitchTimer(SpriteBatch s, ObjFuncBlock b)
		{

			int cnt;
			for (cnt = 0; cnt < NUM_H_SLIDER; cnt++)
			{
				hslideres[cnt].Draw(s);
			}
			Utils util;
			int w;
			int x;
			Rectangle rect = new Rectangle();
			// The positive-cycle check also keeps the divisions below from dividing by zero.
			if (b.atrSwitchCycle > 0)
			{
				util = Game1.instance.util;
				w = (int)(util.iconPX * 4);
				x = hslideres[0].X;
				rect.Width = w;
				rect.Height = (int)util.iconPX / 4;
				rect.Y = hslideres[0].Y - rect.Height - (int)util.marginPX * 2;
				rect.X = x;
				int iv = w * Math.Abs(b.atrSwitchCycleOffTime - b.atrSwitchCycleOnTime) / b.atrSwitchCycle;
				int sv = 0;
				Color color1 = Color.LightGreen;
				Color color2 = Color.Blue;
				if (b.atrSwitchCycleOnTime < b.atrSwitchCycleOffTime)
				{
					sv = w * b.atrSwitchCycleOnTime / b.atrSwitchCycle;
					color1 = Color.Blue;
					color2 = Color.LightGreen;
				}
				else if (b.atrSwitchCycleOnTime > b.atrSwitchCycleOffTime)
				{
					sv = w * b.atrSwitchCycleOffTime / b.atrSwitchCycle;
				}
				s.Draw(Game1.instance.whiteTex, rect, color1);
				if (iv > 0)
				{
					rect.X += sv;
					rect.Width = iv;
					s.Draw(Game1.instance.whiteTex, rect, color2);
				}
				rect.Width = 5;
				// The marker's X scales TimeCounter * 10, truncated, by the bar width over the
				// cycle, and subtracting 2 centres the 5 pixel marker.
				rect.X = x + (w * (int)(b.TimeCounter * 10) / b.atrSwitchCycle) - 2;
				rect.Y -= 2;
				rect.Height += 4;
				s.Draw(Game1.instance.whiteTex, rect, Color.Gray);
				rect.Width = rect.Height = (int)util.iconPX;
				rect.X = (int)(util.screenWidthPX - util.iconPX - util.marginPX * 2);
				rect.Y = funcBlockAttribIconRect.Y;
				s.Draw(b.SwitchOn ? texLightOn : texLightOff, rect, Color.White);
			}
		}

		private void drawSwitchStatus(SpriteBatch s, ObjFuncBlock b)
		{
			for (int a = 0; a < NUM_CHECKBOX; a++)
			{
				checkboxes[a].Draw(s);
			}
		}

		/// <summary>
		/// Draws the three attribute buttons with the active one in orange. Empty counts as None,
		/// and text labels appear only while no attribute is set and the joint submenu is closed.
		/// </summary>
		private void drawFunctionSelect(SpriteBatch s)
		{
			Utils util = Game1.instance.util;
			EnumObjectAttibute attrib = objFuncBlock[selectedFuncBlockNo].attrib;
			if (attrib == EnumObjectAttibute.Empty)
			{
				attrib = EnumObjectAttibute.None;
			}
			bool ttl = ((attrib == EnumObjectAttibute.None) && jointFuncSelectMode == 0);

			iconDestRect.X = funcBlockAttribIconRect.X;
			iconDestRect.Y = funcBlockAttribIconRect.Y;
			s.Draw(texBtn, iconDestRect, (jointFuncSelectMode == 1	
				|| attrib == EnumObjectAttibute.Rotate || attrib == EnumObjectAttibute.Swing
					|| attrib == EnumObjectAttibute.Slide || attrib == EnumObjectAttibute.Spring
					|| attrib == EnumObjectAttibute.Aim)?Color.Orange:Color.White);
			s.Draw(texFBMotion, iconDestRect, Color.Black);
			if (ttl)
			{
				util.DrawTextureH(s, tex_str_joint, Color.White, iconDestRect.X + (int)(util.iconPX + util.marginPX), iconDestRect.Y + (int)(util.iconPX / 2 - util.marginPX), (int)(util.marginPX * 2), 0);
			}
			iconDestRect.Y += (int)util.iconPX + (int)util.marginPX;
			s.Draw(texBtn, iconDestRect, (attrib == EnumObjectAttibute.Emitter || attrib == EnumObjectAttibute.Weapon) ? Color.Orange : Color.White);
			s.Draw(texFBEmit, iconDestRect, Color.Black);
			if (ttl)
			{
				util.DrawTextureH(s, tex_str_emit, Color.White, iconDestRect.X + (int)(util.iconPX + util.marginPX), iconDestRect.Y + (int)(util.iconPX / 2 - util.marginPX), (int)(util.marginPX * 2), 0);
				util.DrawTextureH(s, tex_str_select_function, Color.White, iconDestRect.X + (int)(util.iconPX * 3 + util.marginPX), iconDestRect.Y + (int)(util.iconPX / 2 - util.marginPX), (int)(util.marginPX * 2), 0);
			}

			iconDestRect.Y += (int)util.iconPX + (int)util.marginPX;
			s.Draw(texBtn, iconDestRect, (attrib == EnumObjectAttibute.Switch) ? Color.Orange : Color.White);
			s.Draw(texFBSwitch, iconDestRect, Color.Black);
			if (ttl)
			{
				util.DrawTextureH(s, tex_str_switch, Color.White, iconDestRect.X + (int)(util.iconPX + util.marginPX), iconDestRect.Y + (int)(util.iconPX / 2 - util.marginPX), (int)(util.marginPX * 2), 0);
			}
		}
		/// <summary>
		/// Draws the four joint buttons in tap order, with the current kind in orange and labels
		/// only while no attribute is set; Rotate and Swing share the first button.
		/// </summary>
		private void drawJointFunctionSelect(SpriteBatch s)
		{
			Utils util = Game1.instance.util;
			EnumObjectAttibute attrib = objFuncBlock[selectedFuncBlockNo].attrib;
			if (attrib == EnumObjectAttibute.Empty)
			{
				attrib = EnumObjectAttibute.None;
			}

			iconDestRect.X = jointFuncSelectRect.X;
			iconDestRect.Y = jointFuncSelectRect.Y;
			s.Draw(texBtn, iconDestRect, (attrib == EnumObjectAttibute.Rotate || attrib == EnumObjectAttibute.Swing) ? Color.Orange : Color.White);
			s.Draw(texFBRotate, iconDestRect, Color.Black);
			if (attrib == EnumObjectAttibute.None)
			{
				util.DrawTextureH(s, tex_str_rotate, Color.White, iconDestRect.X + (int)(util.iconPX + util.marginPX), iconDestRect.Y + (int)(util.iconPX / 2 - util.marginPX), (int)(util.marginPX * 2), 0);
			}
			iconDestRect.Y += (int)util.iconPX + (int)util.marginPX;
			s.Draw(texBtn, iconDestRect, (attrib == EnumObjectAttibute.Slide) ? Color.Orange : Color.White);
			s.Draw(texFBSlide, iconDestRect, Color.Black);
			if (attrib == EnumObjectAttibute.None)
			{
				util.DrawTextureH(s, tex_str_slide, Color.White, iconDestRect.X + (int)(util.iconPX + util.marginPX), iconDestRect.Y + (int)(util.iconPX / 2 - util.marginPX), (int)(util.marginPX * 2), 0);
				util.DrawTextureH(s, tex_str_select_joint_type, Color.White, iconDestRect.X + (int)(util.iconPX * 2.5), iconDestRect.Y + (int)util.iconPX, (int)(util.marginPX * 2), 0);
			}
			iconDestRect.Y += (int)util.iconPX + (int)util.marginPX;
			s.Draw(texBtn, iconDestRect, (attrib == EnumObjectAttibute.Spring) ? Color.Orange : Color.White);
			s.Draw(texFBSpring, iconDestRect, Color.Black);
			if (attrib == EnumObjectAttibute.None)
			{
				util.DrawTextureH(s, tex_str_spring, Color.White, iconDestRect.X + (int)(util.iconPX + util.marginPX), iconDestRect.Y + (int)(util.iconPX / 2 - util.marginPX), (int)(util.marginPX * 2), 0);
			}
			iconDestRect.Y += (int)util.iconPX + (int)util.marginPX;
			s.Draw(texBtn, iconDestRect, (attrib == EnumObjectAttibute.Aim) ? Color.Orange : Color.White);
			s.Draw(texFBAim, iconDestRect, Color.Black);
			if (attrib == EnumObjectAttibute.None)
			{
				util.DrawTextureH(s, tex_str_aim, Color.White, iconDestRect.X + (int)(util.iconPX + util.marginPX), iconDestRect.Y + (int)(util.iconPX / 2 - util.marginPX), (int)(util.marginPX * 2), 0);
			}
		}

		/// <summary>
		/// Switch type buttons, timer then status, with labels only while the type is 0.
		/// </summary>
		private void drawSwitchFunctionSelect(SpriteBatch s)
		{
			Utils util = Game1.instance.util;
			ObjFuncBlock b = objFuncBlock[selectedFuncBlockNo];
			iconDestRect.X = switchFuncSelectRect.X;
			iconDestRect.Y = switchFuncSelectRect.Y;
			s.Draw(texBtn, iconDestRect, b.atrSwitchType == 1 ? Color.Orange : Color.White);
			s.Draw(texFBSwitchTimer, iconDestRect, Color.Black);
			if (b.atrSwitchType == 0)
			{
				util.DrawTextureH(s, tex_str_timer, Color.White, iconDestRect.X + (int)(util.iconPX + util.marginPX), iconDestRect.Y + (int)(util.iconPX / 2 - util.marginPX), (int)(util.marginPX * 2), 0);
			}
			iconDestRect.Y += (int)util.iconPX + (int)util.marginPX;
			s.Draw(texBtn, iconDestRect, b.atrSwitchType == 2 ? Color.Orange : Color.White);
			s.Draw(texFBSwitchStatus, iconDestRect, Color.Black);
			if (b.atrSwitchType == 0)
			{
				util.DrawTextureH(s, tex_str_status, Color.White, iconDestRect.X + (int)(util.iconPX + util.marginPX), iconDestRect.Y + (int)(util.iconPX / 2 - util.marginPX), (int)(util.marginPX * 2), 0);
				util.DrawTextureH(s, tex_str_select_switch_type, Color.White, iconDestRect.X + (int)util.iconPX / 2, iconDestRect.Y + (int)(util.iconPX + util.marginPX * 2), (int)(util.marginPX * 2), 0);
			}
		}

		/// <summary>
		/// Emitter type buttons, bullet then particle; the bullet button is orange for any
		/// variation of 2 or more.
		/// </summary>
		private void drawEmitFunctionSelect(SpriteBatch s)
		{
			Utils util = Game1.instance.util;
			ObjFuncBlock b = objFuncBlock[selectedFuncBlockNo];
			iconDestRect.X = emitFuncSelectRect.X;
			iconDestRect.Y = emitFuncSelectRect.Y;
			s.Draw(texBtn, iconDestRect, b.atrWeaponVariation >= 2 ? Color.Orange : Color.White);
			s.Draw(texFBWeapon, iconDestRect, Color.Black);
			if (b.atrWeaponVariation == 0)
			{
				util.DrawTextureH(s, tex_str_bullet, Color.White, iconDestRect.X + (int)(util.iconPX + util.marginPX), iconDestRect.Y + (int)(util.iconPX / 2 - util.marginPX), (int)(util.marginPX * 2), 0);
			}
			iconDestRect.Y += (int)util.iconPX + (int)util.marginPX;
			s.Draw(texBtn, iconDestRect, b.atrWeaponVariation == 1 ? Color.Orange : Color.White);
			s.Draw(texFBEmit, iconDestRect, Color.Black);
			if (b.atrWeaponVariation == 0)
			{
				util.DrawTextureH(s, tex_str_particle, Color.White, iconDestRect.X + (int)(util.iconPX + util.marginPX), iconDestRect.Y + (int)(util.iconPX / 2 - util.marginPX), (int)(util.marginPX * 2), 0);

				util.DrawTextureH(s, tex_str_select_emit_type, Color.White, iconDestRect.X + (int)util.iconPX / 2, iconDestRect.Y + (int)(util.iconPX + util.marginPX*2), (int)(util.marginPX * 2), 0);
			}
		}

		/// <summary>
		/// Draws an orange backing on the selected row, then the three-axis strip over the whole
		/// picker.
		/// </summary>
		private void drawAxisSelect(SpriteBatch s, int selected)
		{
			Utils util = Game1.instance.util;
			iconDestRect.X = axisSelectRect.X;
			iconDestRect.Y = axisSelectRect.Y + selected * (int)util.iconPX;
			s.Draw(texFBSelected, iconDestRect, Color.Orange);

			s.Draw(texAxisSelect, axisSelectRect, Color.White);
		}

		/// <summary>
		/// Aim picker: only axis rows 0 and 2 are drawn, using the first and third 48-texel rows of
		/// texAxisSelect, each with its label. Row 1 stays blank, and Update ignores taps on it.
		/// </summary>
		private void drawAxisSelectXZ(SpriteBatch s, int selected)
		{
			Utils util = Game1.instance.util;
			Rectangle rect;
			rect.X = 0;
			rect.Y = 0;
			rect.Width = rect.Height = 48;
			iconDestRect.X = axisSelectRect.X;
			iconDestRect.Y = axisSelectRect.Y + selected * (int)util.iconPX;
			s.Draw(texFBSelected, iconDestRect, Color.Orange);

			iconDestRect.Y = axisSelectRect.Y;
			s.Draw(texAxisSelect, iconDestRect, rect, Color.White);
			util.DrawTextureH(s, tex_str_aim_ud, Color.White, iconDestRect.X + (int)(util.iconPX + util.marginPX), iconDestRect.Y + (int)(util.iconPX / 2 - util.marginPX), (int)(util.marginPX * 2), 0);
			iconDestRect.Y += (int)util.iconPX * 2;
			rect.Y += rect.Height * 2;
			s.Draw(texAxisSelect, iconDestRect, rect, Color.White);
			util.DrawTextureH(s, tex_str_aim_lr, Color.White, iconDestRect.X + (int)(util.iconPX + util.marginPX), iconDestRect.Y + (int)(util.iconPX / 2 - util.marginPX), (int)(util.marginPX * 2), 0);
		}

		/// <summary>
		/// Direction picker: the left 48 by 144 texel column of texAxisSelect2 drawn over the three
		/// rows, with the selected row backed in orange.
		/// </summary>
		private void drawAxisSelectDir(SpriteBatch s, int selected)
		{
			Utils util = Game1.instance.util;
			Rectangle rect;
			rect.X = 0;
			rect.Y = 0;
			rect.Width = 48;
			rect.Height = 48 * 3;
			iconDestRect.X = axisSelectRect.X;
			iconDestRect.Y = axisSelectRect.Y + selected * (int)util.iconPX;
			s.Draw(texFBSelected, iconDestRect, Color.Orange);
			s.Draw(texAxisSelect2, axisSelectRect, rect, Color.White);
		}

		/// <summary>
		/// Weapon grid: the full texAxisSelect2 over both columns, with the selected axis backed at
		/// column selected / 3 and row selected % 3, the inverse of the mapping in tapFBEmit.
		/// </summary>
		private void drawAxisSelect2(SpriteBatch s, int selected)
		{
			Utils util = Game1.instance.util;
			iconDestRect.X = axisSelectRect.X + (int)util.iconPX * (selected / 3);
			iconDestRect.Y = axisSelectRect.Y + (int)util.iconPX * (selected % 3);
			s.Draw(texFBSelected, iconDestRect, Color.Orange);
			s.Draw(texAxisSelect2, axisSelectRect2, Color.White);
		}
	}
}
