/*
 * Models one dungeon monster and holds the shared table of monster definitions. The static
 * constructor builds mon_tab_org, and MonstersInit copies it into mon_tab with localized names.
 * GrMonster picks a definition that fits a level and calls Setup, which loads the voxel model,
 * resets state through Initialize and copies that definition's stats and flag bitmask. Update runs
 * every frame: it pauses animation for sleeping or fainted monsters, sets the height from the
 * flight flags, plays the attack or recoil lunge and expires the flame effect. The effect methods
 * (Slow, Haste, Sleep, Cancellation, Polymorph and others) work by setting and clearing bits in
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.Res;
using Microsoft.Xna.Framework;
namespace VelroRa
{
    class RgUnit : CreatureBase
    {
        /// <summary>
        /// Bit values for the flags field; combine them with bitwise OR. Numeric flag values in the
        /// definition table are combinations of these bits.
        /// </summary>
        public const int HASTED = 0x0001;
        public const int SLOWED = 0x0002;
        public const int INVISIBLE = 0x0004;
        public const int ASLEEP = 0x0008;
        public const int WAKENS = 0x0010;
        public const int WANDERS = 0x0020;
        public const int FLIES = 0x0040;
        public const int FLITS = 0x0080;
        public const int CAN_FLIT = 0x0100;
        public const int CONFUSED = 0x0200;
        public const int RUSTS = 0x0400;
        public const int HOLDS = 0x0800;
        public const int FREEZES = 0x1000;
        public const int STEALS_GOLD = 0x2000;
        public const int STEALS_ITEM = 0x4000;
        public const int STINGS = 0x8000;
        public const int DRAINS_LIFE = 0x1_0000;
        public const int DROPS_LEVEL = 0x2_0000;
        public const int SEEKS_GOLD = 0x4_0000;
        public const int FREEZING_ROGUE = 0x8_0000;
        public const int RUST_VANISHED = 0x10_0000;
        public const int CONFUSES = 0x20_0000;
        public const int IMITATES = 0x40_0000;
        public const int FLAMES = 0x80_0000;
        public const int STATIONARY = 0x100_0000;
        public const int NAPPING = 0x200_0000;
        public const int ALREADY_MOVED = 0x400_0000;
        // Combinations
        public const int SPECIAL_HIT = (DROPS_LEVEL | DRAINS_LIFE | HOLDS | STEALS_ITEM | STEALS_GOLD | FREEZES | STINGS | RUSTS);

        // Directions
        public const int UPWARD = 0;
        /// <summary>
        /// Directions run clockwise from UPWARD in 45-degree steps, and SetDir(int) turns the model
        /// by d * PI/4; DIRS is how many there are.
        /// </summary>
        public const int UPRIGHT = 1;
        public const int RIGHT = 2;
        public const int RIGHTDOWN = 3;
        public const int DOWN = 4;
        public const int DOWNLEFT = 5;
        public const int LEFT = 6;
        public const int LEFTUP = 7;
        public const int DIRS = 8;
        public const int T_ROGUE = 0;

        public RgUnit next;			    // Next monster in dungeon
        public Point rowcol;            // Row and coloumn of character
        public Point o_rowcol;          // Previous row and col
        public int o;                   // Room that monster started chasing rogue from
        public int dir;				    // Direction of monster movement
        public int mno;                 // Monster number 
        public bool levitate;           // Is floating
        public bool slowed_toggle;	    // Monster skips every other turn flag
        public int nap_length;		    // Number of turns held
        public int moves_confused;	    // # of moves this monster is confused
        public bool fainted;		    // True if the monster has fainted
        /// <summary>
        /// Initialize resets both to -1.
        /// </summary>
        public int trow, tcol;          // target position
        public bool disappeared;        // it appeared position

        public int cur_level;           // save level when monster chased rogue

        /// <summary>
        /// Bitmask of the constants above; Setup loads it from the definition, and the effect
        /// methods change it afterwards.
        /// </summary>
        public int flags;
        public int hp;                  // Hit points for monster
        public int hp_max;              // Max. hit points for monster
        public int kill_exp;               // Exp. gained for killing this monster 
        public int stationary_damage;	// # of times will hit if don't move 
        public int drop_percent;	    // % utem dropped

        /// <summary>
        /// mon_tab is the working table: MonstersInit fills its names and blanks its model strings.
        /// mon_tab_org keeps the asset model paths, which Setup uses when a mon_tab model string is
        /// empty.
        /// </summary>
        public static Mondef[] mon_tab;
        public static Mondef[] mon_tab_org;

        /// <summary>
        /// Accumulated seconds; it drives the bobbing of a levitating monster.
        /// </summary>
        public float totalTime;             // 移動用
        /// <summary>
        /// Seconds elapsed in the current attack or recoil lunge; SetAttack and SetAvoid reset it.
        /// </summary>
        float attackTime;
        /// <summary>
        /// Seconds left before the flame effect is removed; Burn sets it to 1.5.
        /// </summary>
        float flameTime;
        RgFlame objFlame;

        /// <summary>
        /// When true, Draw renders the monster even while INVISIBLE is set.
        /// </summary>
        public bool ShowInvisible;

        /// <summary>
        /// Entry 0 is the rogue entry (T_ROGUE). GrMonster and Polymorph start their index at 1, so
        /// neither of them selects it.
        /// </summary>
        static RgUnit ()
        {
            mon_tab_org = new Mondef[] {
                new Mondef( '@',  0, 0,  "0d0",     12,   0,   0,   0,  0,      0, "an/bear.txt"  ),
                new Mondef( 'K',  1, 6,  "1d4",     10,   2,  60,   0,  0,    112, "rg/kestrel.txt" ),
                new Mondef( 'E',  1, 7,  "1d3",     11,   2,  65,   0,  0, WAKENS, "rg/emu.txt"     ),
                new Mondef( 'B',  1, 8,  "1d3",     10,   2,  60,   0,  0,    160, "rg/bat.txt"     ),
                new Mondef( 'S',  1, 9,  "1d3",      8,   2,  50,   0,  0,     48, "rg/snake.txt"   ),
                new Mondef( 'H',  2,10,  "1d3/1d2", 15,   3,  67,   0,  0,     48, "rg/hobgoblin.txt"      ),
                new Mondef( 'I',  2,11,  "0d0",     15,   5,  68,   0,  0, FREEZES, "rg/ice_monster.txt"   ),
                new Mondef( 'R',  3,12,  "2d5",     19,  10,  70,   0,  0, 32816, "rg/rattlesnake.txt"        ),
                new Mondef( 'O',  4,13,  "1d6",     25,   5,  70,   0, 10, 262192, "rg/orc.txt"               ),
                new Mondef( 'Z',  5,14,  "1d7",     21,   8,  69,   0,  0,     48, "rg/zombie.txt"            ),
                new Mondef( 'L',  6,16,  "0d0",     25,  21,  75,   0,  0, STEALS_GOLD, "rg/leprechaun.txt"   ),
                new Mondef( 'C',  7,16,  "3d3/2d5", 32,  15,  85,   0, 10, WANDERS, "rg/centaur.txt"         ),
                new Mondef( 'Q',  8,17,  "3d5",     30,  20,  78,   0, 20,     48, "rg/quagga.txt"            ),
                new Mondef( 'A',  9,18,  "0d0",     25,  20, 100,   0,  0,   1072, "rg/aquator.txt"           ),
                new Mondef( 'N', 10,19,  "0d0",     25,  39,  75,   0,100, STEALS_ITEM, "rg/nymph.txt"       ),
                new Mondef( 'Y', 11,20,  "3d6",     35,  50,  80,   0, 20, WANDERS, "rg/yeti.txt"            ),
                new Mondef( 'F', 12,126, "5d5",     73,  91,  80,   0,  0, 16779264, "rg/flytrap.txt"        ),
                new Mondef( 'T', 13,22,  "4d6/1d4", 75, 125,  75,   0, 33,     48, "rg/troll.txt"            ),
                new Mondef( 'W', 14,23,  "2d8",     45,  55,  75,   0,  0, 131104, "rg/wraith.txt"           ),
                new Mondef( 'P', 15,24,  "5d4",     76, 120,  80,   0, 50,    164, "rg/phantom.txt"            ),
                new Mondef( 'X', 16,25,  "4d6",     42, 110,  75,   0,  0, IMITATES, "rg/xeroc.txt"          ),
                new Mondef( 'U', 17,26,  "4d10",    90, 200,  85,   0, 33,     48, "rg/unicorn.txt"          ),
                new Mondef( 'M', 18,126, "4d4/3d7", 97, 250,  85,   0, 25, 2097200, "rg/medusa.txt"          ),
                new Mondef( 'V', 19,126, "1d14/1d4",55, 350,  85,   0, 18, 65584, "rg/vampire.txt"         ),
                new Mondef( 'G', 20,126, "5d5/5d5",115, 2000, 85,  0, 10,     112, "rg/griffin.txt"      ),
                new Mondef( 'J', 21,126, "3d10/4d5",132,3000, 100, 0,  0,     32,  "rg/jabberwock.txt"      ),
                new Mondef( 'D', 21,126, "4d6/4d9",145,5000, 100,  0, 90, 8388624, "rg/dragon.txt"          ),
                };
            // Must run after mon_tab_org is built, because it copies that table.
            MonstersInit();
        }

        /// <summary>
        /// Rebuilds mon_tab from mon_tab_org. Names come from string resources LSTMON0 + i, so the
        /// resource ids must be consecutive and in table order. Clearing model to "" makes Setup
        /// fall back to the asset path in mon_tab_org.
        /// </summary>
        public static void MonstersInit()
        {
            RgUnit.mon_tab = new Mondef[RgUnit.mon_tab_org.Length];
            RgUnit.mon_tab_org.CopyTo(RgUnit.mon_tab, 0 );
            for (int i = 0; i < RgUnit.mon_tab.Length; i++)
            {
                RgUnit.mon_tab[i].name = Game.Activity.GetString(Resource.String.LSTMON0 + i);
                RgUnit.mon_tab[i].model = "";
            }
        }

        /// <summary>
		/// Returns the number of different monsters
		/// </summary>
		/// <value>The monsters.</value>
		public static int Monsters { get { return RgUnit.mon_tab.Length; } }
        /// <summary>
        /// Get an index of mosters table randomly
        /// </summary>
        /// <returns>The random mo no.</returns>
        /// <param name="other">Avoid to select same no as other.</param>
		public static int GetRandomMonNo(int other)
        {
            int s;
            do
            {
                // Draws again until the index differs from other; pass a value outside the table
                // to accept any index.
                s = Game1.instance.getRand(0, RgUnit.mon_tab.Length - 1);
            } while (s == other);
            return s;
        }

        /// <summary>
        /// Besides pausing the base object, this stops or restarts the model animation.
        /// </summary>
        public override bool Pause
        {
            set
            {
                base.Pause = value;
                SetAnimation(!value );
            }
            get
            {
                return base.Pause;
            }
        }

        /// <summary>
        /// Two passes over entries 1 and up. The first counts the entries whose
        /// first_level..last_level range holds cur_level. The second walks to the randomly chosen
        /// one of them. For example, if only entries 3, 4 and 5 match and the draw gives 1, then
        /// entry 4 is set up. Level 0 or no match returns null.
        /// </summary>
        public static RgUnit GrMonster(int cur_level)
        {
            int i = 0;
            int count = 0;
            RgUnit p;
            if (cur_level == 0)
                return null;
            for (i = 1; i < Monsters; i++)
            {
                if ((cur_level >= RgUnit.mon_tab[i].first_level) &&
                    (cur_level <= RgUnit.mon_tab[i].last_level))
                    count++;
            }
            if (count == 0)
                return null;
            count = Game1.instance.getRand(0, count - 1);
            i = 0;
            // The unit is created before the choice is made; count is then reused to hold the
            // chosen table index for Setup.
            p = new RgUnit();
            for (int j = 1; j < Monsters; j++)
            {
                if ((cur_level >= RgUnit.mon_tab[j].first_level) &&
                    (cur_level <= RgUnit.mon_tab[j].last_level))
                {
                    if (count == i)
                    {
                        count = j;
                        break;
                    }
                    i++;
                }
            }
            p.Setup(count);
            // Set after Setup, because Setup does not touch cur_level.
            p.cur_level = cur_level;
            return p;
        }

        /// <summary>
        /// Resets position, movement and effect state but not flags or stats; Setup assigns those
        /// right after calling this.
        /// </summary>
        public override void Initialize ()
        {
            base.Initialize();
            rowcol.X = rowcol.Y = 0;
            o_rowcol.X = o_rowcol.Y = 0;
            o = 0;
            dir = 0;
            levitate = false;
            slowed_toggle = false;
            disappeared = false;
            nap_length = 0;
            moves_confused = 0;
            fainted = false;
            trow = tcol = -1;
            next = null;

            totalTime = 0;
            attackTime = 0;
            flameTime = 0;
            objFlame = null;
            ShowInvisible = false;
        }

        public override void Update( float dt)
        {
            totalTime += dt;
            // Recomputed every frame. An imitator keeps animating even while ASLEEP, so its
            // disguise model is not frozen.
            if (fainted || (IsFlags (ASLEEP) && !IsFlags(IMITATES)))			// Rogue's fainted or monster's asleep
                Pause = true;
            else
                Pause = false;

            // Height above the floor. Levitation bobs between 16 and 20 once per second: at
            // totalTime 0.25, r is PI/2 and Z is 20. FLIES and FLITS hold a fixed height only
            // while awake.
            if (levitate)		// Floating
            {
                // なんか弾むように浮かんでいる
                double r = 2d * Math.PI * (totalTime % 1d);
                position.Z = (float)(18d + 2 * Math.Sin(r));
            } 
            else if ( IsFlags(FLIES) && !IsFlags(ASLEEP))
            {
                // 浮かんでいる
                position.Z = 18f;
            } 
            else if (IsFlags(FLITS) && !IsFlags(ASLEEP))
            {
                position.Z = 9f;
            }
            else            // Floor level
                position.Z = 0f;

            // Lunge toward the facing direction. amp rises linearly to 3 at 0.2 s (0.2 * 6 / 0.4)
            // and falls back to 0 at 0.4 s. Then the offset is cleared and the status returns to
            // RUN.
            if ( Status == STATUS.ATTACK)
            {
                // 攻撃ン
                const float ATTACK_TIME = 0.4f;
                if ((attackTime += dt) < ATTACK_TIME)
                {
                    int dx, dy;
                    // GetDirD writes the row step into dx and the column step into dy. Passing dy
                    // first therefore matches SetOffsetPos, whose first argument is added to the
                    // column position.
                    GetDirD(out dx, out dy);
                    float amp = (attackTime < ATTACK_TIME / 2 ? attackTime : ATTACK_TIME - attackTime) * 6 / ATTACK_TIME;
                    SetOffsetPos(dy * amp, dx * amp);
                }
                else
                {
                    SetOffsetPos(0, 0);
                    Status = STATUS.RUN;
                }
            }
            else if (Status == STATUS.BACK)
            {
                // 攻撃ン
                const float ATTACK_TIME = 0.4f;
                // Same curve as the attack but negated, so the model recoils away from its facing
                // direction.
                if ((attackTime += dt) < ATTACK_TIME)
                {
                    int dx, dy;
                    GetDirD(out dx, out dy);
                    float amp = (attackTime < ATTACK_TIME / 2 ? attackTime : ATTACK_TIME - attackTime) * -6 / ATTACK_TIME;
                    SetOffsetPos(dy * amp, dx * amp);
                }
                else
                {
                    SetOffsetPos(0, 0);
                    Status = STATUS.RUN;
                }
            }
            // The flame follows the monster each frame and is deactivated and dropped once
            // flameTime runs out.
            if (objFlame != null)
            {
                objFlame.SetPosition(GetPosition());
                if ((flameTime -= dt) <= 0)
                {
                    objFlame.Deactivate();
                    flameTime = 0;
                    objFlame = null;
                }
            }
            base.Update(dt);

            // A hasted monster runs the base update a second time in the same frame, so whatever
            // the base advances moves at double rate.
            if (IsFlags(HASTED))	// If monster is hasted
            {
                base.Update(dt);	// Update again
            }
        }
        public override void Draw()
        {
            // An invisible monster is hidden except while it attacks, so it shows only during its
            // lunge unless ShowInvisible is set.
            if ( !ShowInvisible
                && IsFlags(INVISIBLE) && Status != STATUS.ATTACK)
                return;
            base.Draw();
        }

        protected virtual void Explode(Vector3 pos)
        {
            // Particle burst used by DealDamage at the monster's center.
            ObjExplosion.CreateObjExplosion(pos, Vector3.Zero, 20f, 30f, 10, 7, 1f);
        }
        /// <summary>
        /// Creates the flame only once. Later calls while it burns just restart the 1.5-second
        /// timer.
        /// </summary>
        public void Burn()
        {
            if (objFlame == null)
            {
                objFlame = new RgFlame(0f);
                objFlame.SetPosition(GetPosition());
                Game1.instance.stage.AddCreature(objFlame);
            }
            flameTime = 1.5f;
        }
        /// <summary>
        /// Order matters. The model goes into slot 0 first; Initialize then clears state; only
        /// after that are flags and stats copied from the definition.
        /// </summary>
        public void Setup(int type)
        {
            Status = STATUS.IDLE;
            mno = type;
            if (mon_tab[type].model == "")
                SetupVoxelObjectFromAsset(VoxelId.ModelCreature, mon_tab_org[type].model, 0);
            else
                SetupVoxelObjectFromString(VoxelId.ModelCreature, mon_tab[type].model, 
                    mon_tab[type].ichar.ToString(), false, 0);
            SetLocalSpring(true);
            Initialize();
            flags = mon_tab[type].flags;
            // Any definition with nonzero flags and no STATIONARY bit starts asleep, and its
            // Status stays IDLE. Otherwise the monster starts in RUN.
            if (flags != 0 && !IsFlags(STATIONARY))
                SetFlags(ASLEEP);
            else
                Status = STATUS.RUN;

            hp = hp_max = mon_tab[type].hp_to_kill;
            kill_exp = mon_tab[type].kill_exp;
            stationary_damage = mon_tab[type].stationary_damage;
            drop_percent = mon_tab[type].drop_percent;
            // An imitator loads a random object model into slot 1 and shows it as a disguise,
            // while its real model stays in slot 0 for unImitate. outRes chooses between an asset
            // path and a model string.
            if (IsFlags(IMITATES))
            {
                bool outRes;
                String potName = RgObj.GetRandomModel(out outRes);
                if (outRes)
                    SetupVoxelObjectFromAsset(VoxelId.ModelCreature, potName, 1);
                else
                    SetupVoxelObjectFromString(VoxelId.ModelCreature, potName, "obj", false, 1);
                CurrentModel = 1;
                SetLocalSpring(true);
            }
        }

        /// <summary>
        /// If slot 1 already holds a model (an imitator's disguise or an earlier hallucination), it
        /// is reused so the look stays stable. Otherwise a different random monster's model is
        /// loaded into slot 1.
        /// </summary>
        public void SetHallucModel()
        {
            if (isModel(1))
            {
                CurrentModel = 1;
                return;
            }
            int s = GetRandomMonNo(mno);
            if (mon_tab[s].model == "")
                SetupVoxelObjectFromAsset(VoxelId.ModelCreature, mon_tab_org[s].model, 1);
            else
                SetupVoxelObjectFromString(VoxelId.ModelCreature, mon_tab[s].model, 
                    mon_tab[s].ichar.ToString(), false, 1);
            CurrentModel = 1;
            SetLocalSpring(true);
        }
        private static int getRand(int a, int b)
        {
            return Game1.instance.getRand(a, b);
        }
        /// <summary>
        /// Random.Next(0, 99) returns 0 through 98, so a p of 0 never succeeds and a p of 99 or
        /// more always does.
        /// </summary>
        private static bool percent(int p)
        {
            return Game1.instance.rnd.Next(0, 99) < p;
        }
        /// <summary>
        /// Starts the lunge that Update plays; the sound is played here, once per attack.
        /// </summary>
        public void SetAttack()
        {
            Status = STATUS.ATTACK;
            attackTime = 0;
            Game1.instance.SePlay(Game1.SES.PUNCH);
        }
        /// <summary>
        /// Starts the recoil lunge; unlike SetAttack it plays no sound.
        /// </summary>
        public void SetAvoid()
        {
            Status = STATUS.BACK;
            attackTime = 0;
        }
        /// <summary>
        /// Each cell is 20 world units; X holds the column and Y the row.
        /// </summary>
        public void  SetPos(Point p)
        {
            rowcol = p;
            SetPosition(rowcol.X * 20, rowcol.Y * 20);
        }
        /// <summary>
        /// Moves the model relative to its cell without changing rowcol; Update uses it for lunges.
        /// </summary>
        public void SetOffsetPos(float x, float y)
        {
            SetPosition(rowcol.X * 20 + x, rowcol.Y * 20 + y);
        }
        /// <summary>
        /// Stores the column in X and the row in Y, then repositions the model.
        /// </summary>
        public void SetRowCol(int row, int col)
        {
            rowcol.X = col;
            rowcol.Y = row;
            SetPos(rowcol);
        }
        /// <summary>
        /// Both setters reposition the model at once, so setting Row and Col moves it twice.
        /// </summary>
        public int Row
        {
            set {
                rowcol.Y = value;
                SetPos(rowcol);
            }
            get
            {
                return rowcol.Y;
            }
        }
        public int Col
        {
            set
            {
                rowcol.X = value;
                SetPos(rowcol);
            }
            get
            {
                return rowcol.X;
            }
        }
        /// <summary>
        /// Lay the model down by x-axis, or stand it up again
        /// </summary>
        /// <param name="f">true to lay down</param>
        public void SetBreakDown(bool f)
        {
            // Turns the model 90 degrees about the x-axis and pauses its animation.
            if (f)
            {
                SetAngleX((float)(Math.PI / 2));
                Pause = true;
                
            }
            else
            {
                SetAngleX( 0);
                Pause = false;
            }
        }
        /// <summary>
        /// Turn the model by z-axis
        /// </summary>
        /// <param name="d">direction</param>
        public void SetDir(int d)
        {
            // For example, RIGHT (2) turns the model by PI/2.
            dir = d;
            SetAngle( d * (float)Math.PI / 4);
            
        }
        /// <summary>
		/// Change direction to coordinates of other creature
		/// </summary>
		/// <param name="row">row</param>
		/// <param name="col">col</param>
        public void SetDir(int row, int col)
        {
            // Rows grow downward, so a target with a smaller row lies upward. A target on the same
            // cell leaves UPWARD.
            int d = UPWARD;
            if (Row > row)
            {
                if (Col > col)
                    d = LEFTUP;
                else if (Col < col)
                    d = UPRIGHT;
                else
                    d = UPWARD;
            }
            else if (Row < row)
            {
                if (Col > col)
                    d = DOWNLEFT;
                else if (Col < col)
                    d = RIGHTDOWN;
                else
                    d = DOWN;
            }
            else if (Col > col)
                d = LEFT;
            else if (Col < col)
                d = RIGHT;
            SetDir(d);
        }
        // Direction tables
        public static void GetDirDRC(int dir, out int drow, out int dcol)
        {
            // Any dir outside 0..7 leaves both steps at 0.
            drow = dcol = 0;

            switch (dir)
            {
                case UPWARD:
                    drow = -1;
                    break;
                case UPRIGHT:
                    dcol = 1;
                    drow = -1;
                    break;
                case RIGHT:
                    dcol = 1;
                    break;
                case RIGHTDOWN:
                    dcol = 1;
                    drow = 1;
                    break;
                case DOWN:
                    drow = 1;
                    break;
                case DOWNLEFT:
                    dcol = -1;
                    drow = 1;
                    break;
                case LEFT:
                    dcol = -1;
                    break;
                case LEFTUP:
                    dcol = -1;
                    drow = -1;
                    break;
            }
        }

        /// <summary>
        /// Moves row and col in place by one step in dir.
        /// </summary>
        public static void GetDirRC(int dir, ref int row, ref int col)
        {
            int drow, dcol;
            GetDirDRC(dir,out drow,out dcol);

            row += drow;
            col += dcol;
        }
        public void GetDirD(out int drow, out int dcol)
        {
            // Uses this unit's current facing.
            drow = dcol = 0;
            GetDirDRC(dir,out drow,out dcol);
        }
        // 判断方法
        public bool IsFlags(int f)
        {
            // True when any of the given bits is set, not only when all of them are;
            // IsFlags(ASLEEP | IMITATES) is true if either is set.
            return (flags & f) != 0;
        }

        public void SetFlags(int f)
        {
            flags |= f;
        }

        public void RmFlags(int f)
        {
            flags &= ~f;
        }
        public int HitChance
        {
            get
            {
                // Read from the definition table, so it follows the current mno and cannot be
                // changed per monster.
                return mon_tab[mno].hit_chance;
            }
        }
        public bool SpeacialHit
        {
            get
            {
                // True if any bit of SPECIAL_HIT is set; after Cancellation it is false.
                return (flags & SPECIAL_HIT) != 0;
            }
        }

        public string Name
        {
            get
            {
                // Localized name from mon_tab, filled by MonstersInit.
                return GetName(mno);
            }
        }
        public static string GetName(int mno)
        {
            return mon_tab[mno].name;
        }
        // ------
        public void CheckGoldSeeker()
        {
            // Only clears SEEKS_GOLD; it checks nothing else.
            RmFlags(SEEKS_GOLD);
        }
        // ------
        public bool CheckImitator()
        {
            string s;

            // WakeUp also ends the imitation. The localized MSGIMITATOR text is then formatted
            // with this monster's name and shown.
            if( IsFlags(IMITATES))
            {
                WakeUp();
                s = Game.Activity.GetString(Resource.String.MSGIMITATOR);
                s = string.Format(s,Name );
                Game1.instance.util.Message( s );
                return true;
            }

            return false;
        }
        // ------
        public bool Imitating() { return IsFlags(IMITATES); }
        // ------
        public void unImitate() {
            RmFlags(IMITATES);
            CurrentModel = 0;
            Game1.instance.SePlay(Game1.SES.GRAP);
        }
        // ------
        /// <summary>
        /// Damage calculating
        /// </summary>
        /// <param name="r">Randomize damage</param>
        public int GetDamage( bool r = true)
        {
            // Uses the damage string of the current definition.
            return GetDamage(mon_tab[mno].damage, r);

        }
        /// <summary>
        /// Parses terms of the form CdM separated by '/' and sums C rolls of getRand(1, M) over
        /// every term, or C * M when r is false. For "3d3/2d5" without randomness: 3*3 + 2*5 = 19;
        /// for "0d0" the result is 0. Each term must contain a 'd', or the scan runs past the end
        /// of the string.
        /// </summary>
        public static int GetDamage(string ds, bool r = true)
        {
            int total = 0;
            for (int s = 0; s < ds.Length; s++)
            {
                int count = 0;
                while (ds[s] >= '0' && ds[s] <= '9')
                    count = count * 10 + ds[s++] - '0';
                // ディー進める
                while (ds[s++] != 'd') ;
                int oneMax = 0;
                while (s < ds.Length && ds[s] >= '0' && ds[s] <= '9')
                    oneMax = oneMax * 10 + ds[s++] - '0';
                while (s < ds.Length && ds[s] != '/')
                    s++;
                for (int i = 0; i < count; i++)
                {
                    if (r)
                        total += getRand(1, oneMax);
                    else
                        total += oneMax;
                }
            }
            return total;
        }
        /// <summary>
        /// Returns count and maximum for at most the first two terms as [count1, max1, count2,
        /// max2]. "4d6/1d4" gives {4, 6, 1, 4}; a single-term string leaves the last two entries 0,
        /// and any further terms are ignored.
        /// </summary>
        public static int[] GetDamageParam( string ds)
        {
            int[] param = new int[4];
            int index = 0;
            for (int s = 0; s < ds.Length; s++)
            {
                int count = 0;
                while (ds[s] >= '0' && ds[s] <= '9')
                    count = count * 10 + ds[s++] - '0';
                // ディー進める
                while (ds[s++] != 'd') ;
                int oneMax = 0;
                while (s < ds.Length && ds[s] >= '0' && ds[s] <= '9')
                    oneMax = oneMax * 10 + ds[s++] - '0';
                while (s < ds.Length && ds[s] != '/')
                    s++;
                param[index*2] = count;
                param[index*2+1] = oneMax;
                index++;
                if (index == 2)
                    break;
            }
            return param;
        }
        /// <summary>
        /// Calculate by the specified damage, and determine alive 
        /// </summary>
        /// <returns><c>true</c>, if damage was dealed, <c>false</c> otherwise.</returns>
        /// <param name="d">D.</param>
        public bool DealDamage(int d)
        {
            // Clamps hp at 0, so hp 5 and d 7 gives hp 0 and a return of false.
            if (d >= hp)
                hp = 0;
            else
                hp -= d;
            Vector3 v = GetCenterPosition();
            Explode(v);
            v.Z += 10;
            // Shows the damage amount in red 10 units above the burst.
            ObjText.CreateObjText(v, "" + d, Color.Red, 8f, false);
            Sound(SE_TYPE.DAMAGE);
            return hp > 0;
        }

        // 睡眠解除
        public void WakeUp()
        {
            // Does nothing while NAPPING is set, so a monster put to sleep by Sleep stays asleep
            // when this is called.
            if (IsFlags(NAPPING ) == false)
            {
                // 睡眠か幻覚の起きた通知
                if ((flags & (ASLEEP | IMITATES)) != 0)
                {
                    Vector3 v = GetCenterPosition();
                    v.Z += 15;
                    ObjText.CreateObjText(v, "!", Color.Cyan, 10f, false);
                    Status = STATUS.RUN;
                }
                // 幻覚解除
                if (IsFlags(IMITATES))
                {
                    unImitate();
                }
                // WAKENS is cleared too, along with ASLEEP.
                RmFlags(ASLEEP | WAKENS);
            }
        }
        // 加速・減速
        public void Slow()
        {
            // Slowing a hasted monster only cancels the haste. Otherwise SLOWED is set, and
            // slowed_toggle is cleared so the skipping starts from a known state.
            if (IsFlags(HASTED))
            {
                RmFlags(HASTED);
            } else
            {
                slowed_toggle = false;
                SetFlags(SLOWED);
            }
        }
        public void Haste()
        {
            // Mirrors Slow: hasting a slowed monster only cancels the slow.
            if (IsFlags(SLOWED))
            {
                RmFlags(SLOWED);
            } else
            {
                SetFlags(HASTED);
            }
        }
        public void Confuse()
        {
            SetFlags(CONFUSED);
            // Adds to the moves still remaining, so repeated confusion stacks.
            moves_confused += getRand(12, 22);
        }
        public void Invisible()
        {
            SetFlags(INVISIBLE);
        }
        public void Sleep()
        {
            // NAPPING makes WakeUp ignore calls for the nap_length turns.
            SetFlags(ASLEEP | NAPPING);
            nap_length = getRand(3, 6);
        }
        public void Cancellation()
        {
            // A monster that steals items is left with a drop chance of 0.
            if (IsFlags(STEALS_ITEM))
            {
                // アイテム取り除けばなし
                drop_percent = 0;
            }
            if (IsFlags(IMITATES))
            {
                unImitate();
            }
            // SPECIAL_HIT includes STEALS_ITEM and STEALS_GOLD, so cancelled monsters lose their
            // special attacks along with invisibility, flight, gold seeking, confusing and flames.
            RmFlags(INVISIBLE | FLIES | SPECIAL_HIT | SEEKS_GOLD | CONFUSES | FLAMES);
        }
        public void Polymorph()
        {
            // Setup runs Initialize, which zeroes rowcol, so level and cell are saved here and
            // restored afterwards.
            int lCurLevel = cur_level;
            int row = Row, col = Col;
            // Switches back to model slot 0 before Setup loads the new model into it.
            CurrentModel = 0;
            Setup(getRand(1, Monsters - 1));
            cur_level = lCurLevel;
            Row = row;
            Col = col;
            // The new form is woken unless it is an imitator, which keeps its disguise and sleeps.
            if ( !IsFlags(IMITATES))
            {
                WakeUp();
            }
        }
    }
}
