/*
 * Builds one dungeon level as a 48-by-60 grid of bit flags and answers queries about it. Make lays
 * out up to nine rooms in a 3x3 template grid, where slot rn sits in template row rn/3 and column
 * rn%3. It may carve mazes into empty slots, joins aligned slots with doored tunnels until every
 * real or maze slot is reachable, and then runs dead-end passages into leftover slots. After Make,
 * the caller places stairs, objects, gold, monsters and traps through StageRogue, and all of these
 * use grRowCol to pick random cells whose flags fit a mask. The dungeon, light_up, rooms and traps
 * arrays are shared state allocated by Clear, which Initialize calls.
 */
using System;
using System.Linq;

namespace VelroRa
{
    class RgLevel
    {
        private const int PARTY_TIME = 10;
        private const int MAX_TRAPS = 10;
        public const int AMULET_LEVEL = 26;
        /// <summary>
        /// Grid size; every grid access is dungeon[row][col] with row below DROWS and col below
        /// DCOLS.
        /// </summary>
        public const int DROWS = 48;
        public const int DCOLS = 60;
        public const int MIN_ROW = 1;
        public const int MAXROOMS = 9;
        public const int FIRST_ROOM_ROWS = 6;
        public const int FIRST_ROOM_COLS = 9;
        /// <summary>
        /// NO_ROOM marks "no slot" in room lookups and door links; PASSAGE is the value cur_room
        /// takes when the start point is a tunnel.
        /// </summary>
        public const int NO_ROOM = -1;
        public const int PASSAGE = -3;
        public const int NO_TRAP = -1;
        public const int TRAP_DOOR = 0;
        public const int BEAR_TRAP = 1;
        public const int TELE_TRAP = 2;
        public const int DART_TRAP = 3;
        public const int SLEEPING_GAS_TRAP = 4;
        public const int RUST_TRAP = 5;
        public const int TRAPS = 5;
        /// <summary>
        /// Eight compass directions numbered clockwise from up. The four orthogonal ones are even,
        /// so dir / 2 gives a door slot: 0 up, 1 right, 2 down, 3 left. (dir + 4) % 8 is the
        /// opposite direction; for RIGHT (2) that is LEFT (6), whose slot is 3.
        /// </summary>
        private const int UPWARD = 0;
        private const int UPRIGHT = 1;
        private const int RIGHT = 2;
        private const int RIGHTDOWN = 3;
        private const int DOWN = 4;
        private const int DOWNLEFT = 5;
        private const int LEFT = 6;
        private const int LEFTUP = 7;
        private const int DIRS = 8;
        /// <summary>
        /// Each dungeon cell is an OR of these bits, so a hidden door is DG_DOOR | DG_HIDDEN. A
        /// value of 0 is an empty cell that isPassable rejects and the renderers draw as blank.
        /// </summary>
        private const int DG_NOTHING = 0;
        private const int DG_OBJECT = 1;
        private const int DG_MONSTER = 2;
        private const int DG_STAIRS = 4;
        private const int DG_HORWALL = 8;
        private const int DG_VERTWALL = 16;
        private const int DG_DOOR = 32;
        private const int DG_FLOOR = 64;
        private const int DG_TUNNEL = 128;
        private const int DG_TRAP = 256;
        private const int DG_HIDDEN = 512;
        /// <summary>
        /// Percent chance used both for hiding doors in ConnectRooms and for hiding cells of a
        /// freshly drawn passage.
        /// </summary>
        private const int HIDE_PERCENT = 12;
        private const int GOLD_PERCENT = 46;

        // Room block types
        private const int BL_NOTHING = 1;
        /// <summary>
        /// Values stored in a room's is_room. The code passes them to isRoom, often OR'ed together,
        /// as in BL_REAL | BL_MAZE for "a slot that exists".
        /// </summary>
        private const int BL_REAL = 2;
        private const int BL_MAZE = 4;
        private const int BL_ROOM_DEADEND = 8;
        private const int BL_BLOCKED = 16;

        // Object kinds
        private const int GOLD = 0;
        private const int FOOD = 1;
        private const int ARMOR = 2;
        private const int WEAPON = 3;
        private const int SCROLL = 4;
        private const int POTION = 5;
        private const int STICK = 6;
        private const int RING = 7;
        private const int AMULET = 8;

        // Monster flags
        private const int ASLEEP = 16;
        private const int WANDERER = 48;
        private const int ISCARRY = 8192;
        private const int IMITATES = 4194304;

        /// <summary>
        /// Base percent for each reveal attempt in Search; the exp argument is added to it.
        /// </summary>
        private const int SRCHPERCENT = 17;
        /// <summary>
        /// Base message id for trap reveals. Search shows TRAP_MESSAGES + type * 2, so consecutive
        /// trap types are two ids apart.
        /// </summary>
        private const int TRAP_MESSAGES = 2131165387;

        public int cur_level;
        /// <summary>
        /// Row-major flag grid. Clear replaces it and Make draws rooms, walls, doors and tunnels
        /// into it.
        /// </summary>
        public int[][] dungeon;
        /// <summary>
        /// Per-cell lit marker: 1 means lit, 0 means dark.
        /// </summary>
        public byte[][] light_up;
        /// <summary>
        /// A permutation of slot numbers 0..8. MixRandomRooms shuffles it in place, and it sets the
        /// order in which Make connects slots and FillOutLevel fills them.
        /// </summary>
        public int[] random_rooms = { 3, 7, 5, 2, 0, 6, 1, 4, 8 };
        public RgRoom[] rooms;  // 9
        public RgTrap[] traps;  // 10
        /// <summary>
        /// Last slot reached by RecursiveDeadend during FillOutLevel, or NO_ROOM if none was
        /// reached. FillOutLevel fills that slot once more after its main pass.
        /// </summary>
        public int r_de;
        public int foods;    // How much food there is around

        public int party_room;  // What room the party is in
        public int party_counter;    // Timer counting up to next party
        /// <summary>
        /// Slot index where the player starts, set by makeStartPoint, or PASSAGE when the start
        /// cell is a tunnel.
        /// </summary>
        public int cur_room;


        /// <summary>
        /// Resets the level counter and the food tally, draws the first party level between 1 and
        /// 10, and allocates fresh grids, rooms and traps. It must run before Make, because Make
        /// writes into the room objects that Clear creates.
        /// </summary>
        public void Initialize()
        {
            cur_level = 0;
            foods = 0;
            party_counter = getRand(1, 10);
            Clear();
        }

        /// <summary>
        /// Allocates a zeroed flag grid and light grid, nine room objects built with (1, DROWS,
        /// DCOLS), and ten trap slots. party_room is reset so that AddTraps can tell whether
        /// MakeParty chose a room.
        /// </summary>
        public void Clear()
        {
            dungeon = new int[DROWS][];
            for (int row = 0; row < DROWS; row++)
            {
                dungeon[row] = new int[DCOLS];
                for (int col = 0; col < DCOLS; col++)
                {
                    dungeon[row][col] = 0;
                }
            }

            light_up = new byte[DROWS][];
            for (int row = 0; row < DROWS; row++)
            {
                light_up[row] = new byte[DCOLS];
                for (int col = 0; col < DCOLS; col++)
                {
                    light_up[row][col] = 0;
                }
            }

            rooms = new RgRoom[MAXROOMS];
            for (int rn = 0; rn < MAXROOMS; rn++)
            {
                rooms[rn] = new RgRoom(1, DROWS, DCOLS);
            }

            // Ten slots, matching MAX_TRAPS. Type -1 equals NO_TRAP, which TrapAt treats as the
            // end of the used slots.
            traps = new RgTrap[10];
            for (int i = 0; i < 10; i++)
            {
                traps[i] = new RgTrap(-1, 0, 0);
            }

            // Set to an illegal value so that we can tell if it gets updated by grRoom().
            party_room = NO_ROOM;
        }

        /// <summary>
        /// All randomness goes through Game1.instance, so level generation shares one generator
        /// with the rest of the game.
        /// </summary>
        public int getRand(int a, int b)
        {
            return Game1.instance.getRand(a, b);
        }

        public bool percent(int p)
        {
            return Game1.instance.randPercent(p);
        }


        /* External Make */
        public void Make(int level)
        {
            /* Push the new level */
            cur_level = level;

            /* Set up the left, middle, and right columns */
            int left_col = getRand(0, 2);
            // The three column values are slot numbers that Make always carves as real rooms. When
            // is_maze is true, left_col stays 0..2 and the picks form a vertical template column,
            // for example 1, 4, 7. Otherwise left_col becomes 0, 3 or 6 and the picks form a
            // horizontal template row, for example 3, 4, 5.
            int mid_col, right_col;

            /* Set up the modes */
            bool is_maze = percent(50);
            if (is_maze)
            {
                right_col = (mid_col = left_col + 3) + 3;
            }
            else
            {
                left_col *= 3;
                right_col = (mid_col = left_col + 1) + 1;
            }

            // Level 0 always gets a single room in slot 0. Later levels get one only on the party
            // level and with a 1% roll; the && means that roll happens only when cur_level equals
            // party_counter. In that case the grid, the mazes and the connections are skipped
            // entirely.
            if ((level == 0) ||
                (cur_level == party_counter && percent(1)))
            {
                /* Big Party inside a single room */

                /* Make a large room (6 x 9) on the first level. */
                if (level == 0)
                {
                    rooms[0].makeFirst(FIRST_ROOM_ROWS, FIRST_ROOM_COLS);
                }
                else
                {
                    rooms[0].makeBig();
                }
                SetDungeon(rooms[0]);
            }
            else
            {
                /* Initialize the plotting grid */
                for (int rn = 0; rn < MAXROOMS; rn++)
                {
                    // Every slot gets template bounds from make. The three picked slots are always
                    // passed to SetDungeon, which marks them BL_REAL, and each other slot is
                    // carved with 60% chance (!percent(40)). Slots left uncarved are the ones
                    // AddMaze and FillOutLevel later test for BL_NOTHING.
                    RgRoom room = rooms[rn];

                    /* Get a new room from the templates */
                    room.make(rn, left_col, mid_col, right_col);

                    /* Always draw the perimeter of the level in maze mode */
                    if (rn == left_col ||
                        rn == mid_col ||
                        rn == right_col ||
                        !percent(40))
                    {
                        SetDungeon(room);
                    }
                }

                /* Do the maze first if we're planning one */
                if (cur_level > 1)
                {
                    // Mazes begin at level 2. They are made before the connection pass so that
                    // ConnectRooms, which accepts BL_MAZE slots, can link them like rooms.
                    AddMaze();
                }

                /* Mix the order in which we try to connect rooms */
                MixRandomRooms();

                /* Join the rooms up */
                for (int irm = 0; irm < MAXROOMS; irm++)
                {
                    // Each slot, in shuffled order, tries its right neighbour (rn + 1) and the one
                    // below (rn + 3). The rn bounds keep indices at 8 or below. ConnectRooms
                    // refuses pairs that are not aligned: for rn = 2, rn + 1 = 3 lies on the next
                    // template row, so SameRow fails and no tunnel is drawn.
                    int rn = random_rooms[irm];

                    if (rn <= 7)
                    {
                        ConnectRooms(rn, rn + 1);
                    }
                    if (rn <= 5)
                    {
                        ConnectRooms(rn, rn + 3);
                    }

                    // When the slot between rn and rn + 2 is empty, a tunnel may jump over it, and
                    // the skipped slot becomes BL_BLOCKED, which FillOutLevel fills with 50%
                    // chance. Crossing the centre slot 4 this way (from rn = 3) needs is_maze.
                    // Because of short-circuiting, ConnectRooms runs only when the earlier
                    // conditions pass.
                    if (rn <= 6 && rooms[rn + 1].isRoom(BL_NOTHING) &&
                        (rn + 1 != 4 || is_maze) &&
                        ConnectRooms(rn, rn + 2))
                    {
                        rooms[rn + 1].is_room = BL_BLOCKED;
                    }

                    // Vertical version of the jump: slot rn in the top row links to rn + 6 across
                    // an empty middle slot. For rn = 1 the middle slot is 4, and that jump is not
                    // tried when is_maze is set.
                    if (rn <= 2 && rooms[rn + 3].isRoom(BL_NOTHING) &&
                        !(rn + 3 == 4 && is_maze) &&
                        ConnectRooms(rn, rn + 6))
                    {
                        rooms[rn + 3].is_room = BL_BLOCKED;
                    }

                    // Stops as soon as every real or maze slot is reachable, so slots later in
                    // random_rooms may never try their own links.
                    if (IsAllConnected())
                    {
                        break;
                    }
                }

                // Only levels built from the grid get dead-end passages; the single-room branch
                // above never reaches this.
                FillOutLevel();
            }
        }

        /// <summary>
        /// Linear scan of slot rectangles, walls included, returning the first match. Slots that
        /// were never carved still have bounds, so a cell can map to a slot that is not a real
        /// room; grRowCol filters such cells out with isRoom. Cells outside every rectangle, such
        /// as most connecting tunnels, give NO_ROOM.
        /// </summary>
        public int getRoomNumber(int row, int col)
        {
            for (int rn = 0; rn < MAXROOMS; rn++)
            {
                RgRoom room = rooms[rn];

                if (row >= room.top_row && row <= room.bottom_row &&
                    col >= room.left_col && col <= room.right_col)
                {
                    return rn;
                }
            }

            return NO_ROOM;
        }


        /// <summary>
        /// Connectivity test. It clears every visited flag and starts a depth-first walk at the
        /// last real or maze slot (slot 0 if there is none). Then it fails if any real or maze slot
        /// was not visited. A level with no such slot counts as connected.
        /// </summary>
        bool IsAllConnected()
        {
            int start = 0;

            for (int rn = 0; rn < MAXROOMS; rn++)
            {
                RgRoom room = rooms[rn];

                room.visited = false;
                if (room.isRoom(BL_REAL | BL_MAZE))
                {
                    start = rn;
                }
            }

            VisitRooms(start);

            for (int rn = 0; rn < MAXROOMS; rn++)
            {
                RgRoom room = rooms[rn];

                if (room.isRoom(BL_REAL | BL_MAZE) && !room.visited)
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Recursive depth-first walk over the four door links that getOthRoom reports for each
        /// side; negative values mean the side has no link. Each slot is marked before its links
        /// are followed, so the recursion is at most nine deep.
        /// </summary>
        void VisitRooms(int rn)
        {
            RgRoom room = rooms[rn];

            room.visited = true;

            for (int dn = 0; dn < 4; dn++)
            {
                int orn = room.getOthRoom(dn);

                if (orn >= 0 && !rooms[orn].visited)
                {
                    VisitRooms(orn);
                }
            }
        }


        /// <summary>
        /// Joins two aligned slots with doors and a tunnel and records the link on both sides. It
        /// returns false, changing nothing, unless both slots are real or maze. For rn1 = 0 and rn2
        /// = 1, SameRow holds and slot 0 lies left of slot 1, so the door goes on slot 0's right
        /// wall and on slot 1's left wall.
        /// </summary>
        bool ConnectRooms(int rn1, int rn2)
        {
            RgRoom room1 = rooms[rn1];
            RgRoom room2 = rooms[rn2];

            if (!room1.isRoom(BL_REAL | BL_MAZE) || !room2.isRoom(BL_REAL | BL_MAZE))
            {
                return false;
            }

            int dir1, dir2;
            if (SameRow(rn1, rn2))
            {
                if (room1.left_col > room2.right_col)
                {
                    dir1 = LEFT;
                    dir2 = RIGHT;
                }
                else
                {
                    dir1 = RIGHT;
                    dir2 = LEFT;
                }
            }
            else if (SameCol(rn1, rn2))
            {
                if (room1.top_row > room2.bottom_row)
                {
                    dir1 = UPWARD;
                    dir2 = DOWN;
                }
                else
                {
                    dir1 = DOWN;
                    dir2 = UPWARD;
                }
            }
            else
            {
                return false;
            }

            int row1 = 0, col1 = 0, row2 = 0, col2 = 0;
            // Doors are hidden only past level 2, 12% each. The && skips the roll on earlier
            // levels, so those levels draw fewer random numbers.
            PutDoor(room1, dir1, ref row1, ref col1, (cur_level > 2) && percent(HIDE_PERCENT));
            PutDoor(room2, dir2, ref row2, ref col2, (cur_level > 2) && percent(HIDE_PERCENT));

            /* Draw the connecting tunnel */
            do
            {
                // The tunnel is drawn at least once and redrawn while a 4% roll succeeds. Each
                // redraw picks a new random bend between the same two doors, so extra parallel
                // routes can appear.
                DrawSimplePassage(row1, col1, row2, col2, dir1);
            } while (percent(4));

            // Links the two slots through matching door slots. With dir1 = RIGHT (2), room1 uses
            // slot 1 and room2 uses slot ((2 + 4) % 8) / 2 = 3, and each side stores the other
            // room's door cell.
            room1.setDoorOth(dir1 / 2, rn2, row2, col2);
            room2.setDoorOth(((dir1 + 4) % 8) / 2, rn1, row1, col1);

            return true;
        }

        /// <summary>
        /// Picks a door cell on the wall facing dir, writes it, and records it in the room's door
        /// slot dir / 2. The row and col refs return the chosen cell to the caller, which draws the
        /// tunnel from it.
        /// </summary>
        void PutDoor(RgRoom rm, int dir, ref int row, ref int col, bool hide = false)
        {
            // Real rooms keep their doors one cell away from each end of the wall, so corners are
            // never chosen. Maze slots use the full span, because MakeMaze can carve tunnels right
            // up to the slot edge.
            int rand_min = (rm.isRoom(BL_MAZE)) ? 0 : 1;
            switch (dir)
            {
                case UPWARD:
                case DOWN:
                    row = dir == UPWARD ? rm.top_row : rm.bottom_row;
                    // Redraws until the cell has a wall bit of the right kind or a tunnel bit. A
                    // tunnel bit is the case for maze edges, where the door lands on an existing
                    // maze corridor.
                    do
                    {
                        col = getRand(rm.left_col + rand_min, rm.right_col - rand_min);
                    }
                    while ((dungeon[row][col] & (DG_HORWALL | DG_TUNNEL)) == 0);
                    break;

                case LEFT:
                case RIGHT:
                    col = (dir == LEFT ? rm.left_col : rm.right_col);
                    do
                    {
                        row = getRand(rm.top_row + rand_min, rm.bottom_row - rand_min);
                    }
                    while ((dungeon[row][col] & (DG_VERTWALL | DG_TUNNEL)) == 0);
                    break;
            }

            // Only real rooms get their wall cell replaced by DG_DOOR; in a maze slot the cell
            // stays a tunnel. The hide bit is OR'ed in afterwards, so a hidden door keeps DG_DOOR
            // and still passes isPassable.
            if (rm.isRoom(BL_REAL))
            {
                dungeon[row][col] = DG_DOOR;
            }
            if (hide)
            {
                dungeon[row][col] |= DG_HIDDEN;
            }

            rm.setDoor(dir / 2, row, col);
        }

        /// <summary>
        /// Draws a three-segment tunnel between two door cells: along the main axis, across at a
        /// random bend line, then along the main axis again. The end cells are never overwritten.
        /// The endpoints are swapped first so the loops can count upward.
        /// </summary>
        void DrawSimplePassage(int row1, int col1, int row2, int col2, int dir)
        {
            if (dir == LEFT || dir == RIGHT)
            {
                if (col1 > col2)
                {
                    int i = row1; row1 = row2; row2 = i;
                    int j = col1; col1 = col2; col2 = j;
                }

                // Example with (5,10) to (8,20) and middle 14: row 5 gets columns 11..13, column
                // 14 gets rows 5..7, and row 8 gets columns 14..19. The != loop tests rely on
                // middle lying strictly between col1 and col2.
                int middle = getRand(col1 + 1, col2 - 1);
                int col;
                for (col = col1 + 1; col != middle; col++)
                {
                    dungeon[row1][col] = DG_TUNNEL;
                }

                // The bend segment steps up or down as needed, because after the column swap row2
                // may lie above row1.
                for (int row = row1; row != row2; row += row1 > row2 ? -1 : 1)
                {
                    dungeon[row][middle] = DG_TUNNEL;
                }

                for (col = middle; col != col2; col++)
                {
                    dungeon[row2][col] = DG_TUNNEL;
                }
            }
            else
            {
                if (row1 > row2)
                {
                    int i = row1; row1 = row2; row2 = i;
                    int j = col1; col1 = col2; col2 = j;
                }

                int middle = getRand(row1 + 1, row2 - 1);
                int row;
                for (row = row1 + 1; row != middle; row++)
                {
                    dungeon[row][col1] = DG_TUNNEL;
                }

                for (int col = col1; col != col2; col += col1 > col2 ? -1 : 1)
                {
                    dungeon[middle][col] = DG_TUNNEL;
                }

                for (row = middle; row != row2; row++)
                {
                    dungeon[row][col2] = DG_TUNNEL;
                }
            }

            // With 12% chance, one random tunnel cell inside the passage's bounding box is hidden.
            if (percent(HIDE_PERCENT))
            {
                HideBoxedPassage(row1, col1, row2, col2, 1);
            }
        }

        /// <summary>
        /// Slots are numbered row-major in the 3x3 template: slots 3 and 5 share template row 1
        /// (3/3 == 5/3), and slots 1 and 7 share template column 1 (1%3 == 7%3).
        /// </summary>
        bool SameRow(int room1, int room2) { return (room1 / 3) == (room2 / 3); }
        bool SameCol(int room1, int room2) { return (room1 % 3) == (room2 % 3); }

        /// <summary>
        /// Marks the slot real and overwrites its whole rectangle. The top and bottom rows, corners
        /// included, become horizontal walls, the side columns become vertical walls, and the
        /// interior becomes floor; any earlier bits are discarded.
        /// </summary>
        void SetDungeon(RgRoom room)
        {
            room.is_room = BL_REAL;
            for (int row = room.top_row; row <= room.bottom_row; row++)
            {
                for (int col = room.left_col; col <= room.right_col; col++)
                {
                    int ch;

                    if (row == room.top_row || row == room.bottom_row)
                    {
                        ch = DG_HORWALL;
                    }
                    else if (col == room.left_col || col == room.right_col)
                    {
                        ch = DG_VERTWALL;
                    }
                    else
                    {
                        ch = DG_FLOOR;
                    }
                    dungeon[row][col] = ch;
                }
            }
        }

        /* Add mazes to the dungeon. Make them with maybe deadend possibilities too. */
        void AddMaze()
        {
            int i = getRand(0, MAXROOMS - 1);
            // The maze chance grows with depth, using integer division: level 4 gives 4 * 5 / 4 =
            // 5%, and level 20 gives 25 + 20 = 45%, since depth itself is added past level 15.
            // Each empty slot rolls on its own.
            int maze_percent = ((cur_level * 5) / 4);
            if (cur_level > 15)
            {
                maze_percent += cur_level;
            }
            for (int j = 0; j < MAXROOMS; j++)
            {
                RgRoom room = rooms[j];

                if (room.isRoom(BL_NOTHING) && percent(maze_percent))
                {
                    room.is_room = BL_MAZE;
                    // The carve starts from a random interior cell and is confined to the slot's
                    // full rectangle, edges included.
                    MakeMaze(getRand(room.top_row + 1, room.bottom_row - 1),
                        getRand(room.left_col + 1, room.right_col - 1),
                        room.top_row, room.bottom_row,
                        room.left_col, room.right_col);
                    // Past level 2, between 0 and 2 random maze cells are hidden.
                    if (cur_level > 2)
                    {
                        HideBoxedPassage(room.top_row, room.left_col,
                            room.bottom_row, room.right_col,
                            getRand(0, 2));
                    }
                }
            }
        }

        /// <summary>
        /// Scans the slot's rectangle row by row and reports through the refs the first cell with
        /// any mask bit set. When it returns false, row and col keep the caller's values.
        /// </summary>
        private bool MaskRoom(int rn, ref int row, ref int col, int mask)
        {
            RgRoom room = rooms[rn];
            for (int i = room.top_row; i <= room.bottom_row; i++)
            {
                for (int j = room.left_col; j <= room.right_col; j++)
                {
                    if ((dungeon[i][j] & mask) != 0)
                    {
                        row = i;
                        col = j;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Recursive carver that makes one-cell-wide corridors. A neighbour is carved only if it
        /// lies inside the rectangle and neither it, the two cells diagonal to it on the far side,
        /// nor the cell beyond it is exactly DG_TUNNEL, so new corridors never touch existing ones
        /// side by side. The diagonal checks are bounded by the grid edges, not by the rectangle.
        /// </summary>
        void MakeMaze(int r, int c, int tr, int br, int lc, int rc)
        {
            int[] dirs = new[] { UPWARD, DOWN, LEFT, RIGHT };

            // Place a tunnel
            dungeon[r][c] = DG_TUNNEL;

            // 33% chance of a windy maze
            if (percent(33))
            {
                // With 33% chance, ten random swaps shuffle the direction order for this cell
                // only. Otherwise the cell tries up, down, left, right in that fixed order.
                for (int i = 0; i < 10; i++)
                {
                    // We first choose two random indices to swap.
                    int a = getRand(0, 3);
                    int b = getRand(0, 3);

                    // We then swap them.
                    int t = dirs[a];
                    dirs[a] = dirs[b];
                    dirs[b] = t;
                }
            }

            // Each direction is tested when its turn comes, after earlier directions have recursed
            // fully, so a branch carved first can block a later one.
            for (int i = 0; i < 4; i++)
            {
                switch (dirs[i])
                {
                    case UPWARD:   // Up
                        // The comparisons use exact equality with DG_TUNNEL, so cells holding a
                        // tunnel plus other bits, such as a hidden tunnel, do not block carving.
                        if (r - 1 >= tr && dungeon[r - 1][c] != DG_TUNNEL &&
                            (c - 1 < 0 || dungeon[r - 1][c - 1] != DG_TUNNEL) &&
                            (c + 1 >= DCOLS || dungeon[r - 1][c + 1] != DG_TUNNEL) &&
                            (r - 2 < 0 || dungeon[r - 2][c] != DG_TUNNEL))
                            MakeMaze(r - 1, c, tr, br, lc, rc);
                        break;
                    case DOWN:   // Down
                        if (r + 1 <= br && dungeon[r + 1][c] != DG_TUNNEL &&
                            (c - 1 < 0 || dungeon[r + 1][c - 1] != DG_TUNNEL) &&
                            (c + 1 >= DCOLS || dungeon[r + 1][c + 1] != DG_TUNNEL) &&
                            (r + 2 >= DROWS || dungeon[r + 2][c] != DG_TUNNEL))
                            MakeMaze(r + 1, c, tr, br, lc, rc);
                        break;
                    case LEFT:   // Left
                        if (c - 1 >= lc && dungeon[r][c - 1] != DG_TUNNEL &&
                            (r - 1 < 0 || dungeon[r - 1][c - 1] != DG_TUNNEL) &&
                            (r + 1 >= DROWS || dungeon[r + 1][c - 1] != DG_TUNNEL) &&
                            (c - 2 < 0 || dungeon[r][c - 2] != DG_TUNNEL))
                            MakeMaze(r, c - 1, tr, br, lc, rc);
                        break;
                    case RIGHT:   // Right
                        if (c + 1 <= rc && dungeon[r][c + 1] != DG_TUNNEL &&
                            (r - 1 < 0 || dungeon[r - 1][c + 1] != DG_TUNNEL) &&
                            (r + 1 >= DROWS || dungeon[r + 1][c + 1] != DG_TUNNEL) &&
                            (c + 2 >= DCOLS || dungeon[r][c + 2] != DG_TUNNEL))
                            MakeMaze(r, c + 1, tr, br, lc, rc);
                        break;
                }
            }
        }

        /// <summary>
        /// Reshuffles the slot order and resets r_de. Each empty slot, and each blocked slot with
        /// 50% chance, gets dead-end passages with recursion allowed. The slot the recursion
        /// reached last is then filled again without recursion.
        /// </summary>
        void FillOutLevel()
        {
            MixRandomRooms();
            r_de = NO_ROOM;
            for (int i = 0; i < MAXROOMS; i++)
            {
                int rn = random_rooms[i];
                RgRoom room = rooms[rn];
                // Slots that FillIt or RecursiveDeadend have already turned into BL_ROOM_DEADEND
                // fail both tests, so later iterations skip them.
                if (room.isRoom(BL_NOTHING) ||
                    (room.isRoom(BL_BLOCKED) && percent(50)))
                {
                    FillIt(rn, true);
                }
            }

            if (r_de != NO_ROOM)
            {
                FillIt(r_de, false);
            }
        }

        /// <summary>
        /// Joins an unused slot to aligned existing neighbours with a door on the neighbour and a
        /// passage from inside this slot. Ten random swaps shuffle the offsets -1, 1, 3, -3, which
        /// are the left, right, below and above slot numbers. The same offsets order is handed on
        /// to RecursiveDeadend.
        /// </summary>
        void FillIt(int rn, bool do_rec_de)
        {
            int door = 0;
            int[] offsets = new int[] { -1, 1, 3, -3 };
            bool did_this = false;
            int row = 0;
            int col = 0;
            {
                // Mix up the directions.
                int r1;
                int r2;
                int t;
                for (int i = 0; i < 10; i++)
                {
                    r1 = getRand(0, 3);
                    r2 = getRand(0, 3);
                    t = offsets[r1];
                    offsets[r1] = offsets[r2];
                    offsets[r2] = t;
                }
            }

            RgRoom rm = rooms[rn];

            for (int i = 0; i < 4; i++)
            {
                // The range and alignment checks reject wrap-arounds: slot 3 with offset -1 gives
                // slot 2, which is on another template row.
                int orn = rn + offsets[i];

                if (orn >= 0 && orn <= 8 && (SameRow(rn, orn) || SameCol(rn, orn)) && rooms[orn].isRoom(BL_REAL | BL_MAZE))
                {
                    RgRoom rmt = rooms[orn];

                    int dir;
                    if (SameRow(rn, orn))
                    {
                        // dir points from this slot toward the neighbour (2 right, 6 left, 4 down,
                        // 0 up), and oth is the side of the neighbour that faces back.
                        dir = (rm.left_col < rmt.left_col) ? 2 : 6;
                    }
                    else
                    {
                        dir = (rm.top_row < rmt.top_row) ? 4 : 0;
                    }

                    int oth = (dir + 4) % 8;
                    // A passage is added only if the neighbour's facing side has no link yet
                    // (NO_ROOM).
                    if (rmt.getOthRoom(oth / 2) == NO_ROOM)
                    {
                        // The first passage may start at the first tunnel cell already in this
                        // slot, which MaskRoom finds. Otherwise it starts at the slot's centre:
                        // rows 2..10 and columns 4..16 give (6, 10).
                        if (!do_rec_de || did_this || !MaskRoom(rn, ref row, ref col, DG_TUNNEL))
                        {
                            row = (rm.top_row + rm.bottom_row) / 2;
                            col = (rm.left_col + rm.right_col) / 2;
                        }
                        int tmp_row = 0, tmp_col = 0;
                        PutDoor(rmt, oth, ref tmp_row, ref tmp_col, false);
                        door++;
                        DrawSimplePassage(row, col, tmp_row, tmp_col, dir);
                        rm.is_room = BL_ROOM_DEADEND;
                        dungeon[row][col] = DG_TUNNEL;
                        // After the first passage, and only if it used one of the first three
                        // offsets, a 50% roll moves on to look for a second neighbour.
                        if (i < 3 && !did_this)
                        {
                            did_this = true;
                            if (percent(50))
                            {
                                continue;
                            }
                        }
                        // Stops after two doors or when recursion is off. Otherwise it spreads
                        // into empty neighbours through RecursiveDeadend and then stops.
                        if (door >= 2 || !do_rec_de)
                        {
                            break;
                        }
                        RecursiveDeadend(rn, ref offsets, row, col);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Extends dead-end passages from one slot into every aligned empty neighbour, then
        /// recursively from each neighbour's centre. Marking each slot BL_ROOM_DEADEND on entry
        /// makes later isRoom(BL_NOTHING) tests skip it, so no slot is entered twice and the
        /// recursion ends.
        /// </summary>
        void RecursiveDeadend(int rn, ref int[] offsets, int srow, int scol)
        {
            RgRoom srm = rooms[rn];
            srm.is_room = BL_ROOM_DEADEND;
            dungeon[srow][scol] = DG_TUNNEL;

            for (int i = 0; i < 4; i++)
            {
                int srn = rn + offsets[i];
                if (srn >= 0 && srn <= 8 && (SameRow(rn, srn) || SameCol(rn, srn)))
                {
                    RgRoom erm = rooms[srn];
                    // Only still-empty slots are entered; real, maze, blocked and dead-end slots
                    // are passed over.
                    if (!erm.isRoom(BL_NOTHING))
                    {
                        continue;
                    }
                    int erow = (erm.top_row + erm.bottom_row) / 2;
                    int ecol = (erm.left_col + erm.right_col) / 2;

                    int dir;
                    if (this.SameRow(rn, srn))
                    {
                        dir = (srm.left_col < erm.left_col) ? 2 : 6;
                    }
                    else
                    {
                        dir = (srm.top_row < erm.top_row) ? 4 : 0;
                    }
                    DrawSimplePassage(srow, scol, erow, ecol, dir);
                    // r_de ends up holding the last slot entered, which FillOutLevel revisits
                    // afterwards.
                    r_de = srn;
                    RecursiveDeadend(srn, ref offsets, erow, ecol);
                }
            }
        }

        // Cover up passageways with other things.
        void HideBoxedPassage(int row1, int col1, int row2, int col2, int n)
        {
            // Be sure rows and columns are in the correct order.
            if (row1 > row2)
            {
                int temp = row1; row1 = row2; row2 = temp;
            }
            if (col1 > col2)
            {
                int temp = col1; col1 = col2; col2 = temp;
            }

            // How big is the space?
            int height = row2 - row1;
            int width = col2 - col1;

            // Boxes smaller than 5 in both directions are left alone. For larger ones, the sample
            // area shrinks by one cell on each side when that span is at least 2, keeping the end
            // cells out of reach. For (5,10) to (8,20), cells are drawn from rows 6..7 and columns
            // 11..19.
            if (width >= 5 || height >= 5)
            {
                int row_offset = (height < 2) ? 0 : 1;
                int col_offset = (width < 2) ? 0 : 1;

                for (int i = 0; i < n; i++)
                {
                    for (int j = 0; j < 10; j++)
                    {
                        int row = getRand(row1 + row_offset, row2 - row_offset);
                        int col = getRand(col1 + col_offset, col2 - col_offset);
                        // Only cells that are exactly DG_TUNNEL qualify. Each of the n cells gets
                        // up to ten tries and may end up not hidden.
                        if (dungeon[row][col] == DG_TUNNEL)
                        {
                            dungeon[row][col] |= DG_HIDDEN;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In-place swap shuffle: position i swaps with a random position from i to 8. The array
        /// stays a permutation of 0..8.
        /// </summary>
        void MixRandomRooms()
        {
            for (int i = 0; i < MAXROOMS; i++)
            {
                int j = getRand(i, 8);
                int rn = random_rooms[i];
                random_rooms[i] = random_rooms[j];
                random_rooms[j] = rn;
            }
        }

        /// <summary>
        /// Picks a random cell by rejection sampling and returns it through the refs. Rows are
        /// drawn from 1 to DROWS-2 and columns across the full width. The loop has no retry limit.
        /// </summary>
        private void grRowCol(ref int row, ref int col, int mask)
        {
            int rnd_row;
            int rnd_col;
            int rnd_rn;
            do
            {
                rnd_row = getRand(1, DROWS - 2);
                rnd_col = getRand(0, DCOLS - 1);
                rnd_rn = getRoomNumber(rnd_row, rnd_col);
            }
            // The cell is accepted only if it lies in a real or maze slot and its flags are a
            // non-empty subset of mask. With mask FLOOR | TUNNEL, a plain floor is accepted, but
            // floor with an object, stairs, a monster or DG_HIDDEN is rejected, as is a plain
            // door.
            while (rnd_rn == NO_ROOM ||
                (dungeon[rnd_row][rnd_col] & mask) == 0 ||
                (dungeon[rnd_row][rnd_col] & ~mask) != 0 ||
                !rooms[rnd_rn].isRoom(BL_REAL | BL_MAZE));
            row = rnd_row;
            col = rnd_col;
        }

        /// <summary>
        /// Redraws until the slot is real or maze; the loop does not end if there is none.
        /// </summary>
        private int grRoom()	// Gets a random room that exists
        {
            int rn;
            do
            {
                rn = getRand(0, MAXROOMS - 1);
            }
            while (!rooms[rn].isRoom(BL_REAL | BL_MAZE));
            return rn;
        }

        /// <summary>
        /// Level 0 puts the stairs at a fixed cell (24,33). Deeper levels use a random plain floor
        /// or tunnel cell. The bit is OR'ed in, so the cell stays floor or tunnel as well.
        /// </summary>
        public void PutStairs()
        {
            int row = 0;
            int col = 0;
            if (cur_level == 0)
            {
                row = 24;
                col = 33;
            }
            else
            {
                grRowCol(ref row, ref col, DG_FLOOR | DG_TUNNEL);
            }
            // Because the stairs bit is added here, later grRowCol calls whose mask leaves out
            // DG_STAIRS will avoid this cell.
            dungeon[row][col] |= DG_STAIRS;
        }

        /// <summary>
        /// Places the start point, returns it through the refs, sets cur_room, and lights the
        /// surroundings. nr names a slot to avoid; the default NO_ROOM means any slot will do.
        /// </summary>
        public void makeStartPoint(ref int row, ref int col, int nr = NO_ROOM)
        {
            int rn = nr;

            if (cur_level == 0)
            {
                row = 24;
                col = 27;
                rn = getRoomNumber(row, col);
            }
            else
            {
                // rn starts equal to nr, so at least one cell is drawn. It is redrawn once if its
                // slot equals nr. Since grRowCol only returns cells inside a slot, the default nr
                // always stops after one draw.
                for (int i = 0; i < 2 && rn == nr; rn = getRoomNumber(row, col), i++)
                {
                    grRowCol(ref row, ref col, DG_FLOOR | DG_TUNNEL | DG_STAIRS | DG_OBJECT);
                }
            }

            // Tunnel cells, including maze corridors inside a slot, count as passage, and only the
            // nearby cells are lit; otherwise the whole room is lit.
            if (isTunnel(row, col))
            {
                cur_room = PASSAGE;
            }
            else
            {
                cur_room = rn;
            }

            if (cur_room != PASSAGE)
            {
                LightUpRooms(cur_room);
            }
            else
            {
                LightPassage(row, col);
            }
        }

        /// <summary>
        /// Negative values such as NO_ROOM and PASSAGE are ignored. Otherwise the room is flagged
        /// lit and every cell of its rectangle, walls included, is marked in light_up.
        /// </summary>
        public void LightUpRooms(int rn)
        {
            if (rn >= 0)
            {
                RgRoom room = rooms[rn];

                room.Lightup = true;
                for (int i = room.top_row; i <= room.bottom_row; i++)
                {
                    for (int j = room.left_col; j <= room.right_col; j++)
                    {
                        light_up[i][j] = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Lights passable cells around a passage cell. Row offsets run from -1 to +1, shortened at
        /// MIN_ROW and at DROWS-2. Column offsets run from -1, or 0 at column 0, up to max_d_col.
        /// </summary>
        public void LightPassage(int row, int col)
        {
            int max_d_row = (row < (DROWS - 2)) ? 1 : 0;
            int max_d_col = 0;
            for (int d_row = (row > MIN_ROW) ? -1 : 0; d_row <= max_d_row; d_row++)
            {
                for (int d_col = (col > 0) ? -1 : 0; d_col <= max_d_col; d_col++)
                {
                    if (canMove(row + d_row, col + d_col))
                    {
                        light_up[row + d_row][col + d_col] = 1;
                    }
                }
            }
        }


        /// <summary>
        /// Lights every non-empty cell and clears DG_HIDDEN on trap cells only; hidden doors and
        /// tunnels stay hidden.
        /// </summary>
        public void LightUpAll()
        {
            for (int i = 0; i < DROWS; i++)
            {
                for (int j = 0; j < DCOLS; j++)
                {
                    if (dungeon[i][j] != 0)
                    {
                        light_up[i][j] = 1;
                        if (IsTrap(i, j))
                        {
                            RmHidden(i, j);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears only the room's flag; cells already marked in light_up stay marked.
        /// </summary>
        public void darkenRoom(int rn)
        {
            if (rn >= 0)
            {
                rooms[rn].Lightup = false;
            }
        }


        public bool isRoomLightup(int rn) { return rn >= 0 && rooms[rn].Lightup; }


        public bool canMove(int row, int col)
        {
            return isPassable(row, col);
        }

        /// <summary>
        /// Out-of-range cells are impassable. The test ignores DG_HIDDEN, so hidden doors, tunnels
        /// and traps still count as passable here.
        /// </summary>
        public bool isPassable(int row, int col)
        {
            if (row < 0 || col < 0 || row >= DROWS || col >= DCOLS)
            {
                return false;
            }
            return (0 != (dungeon[row][col] & (DG_FLOOR | DG_TUNNEL | DG_DOOR | DG_STAIRS | DG_TRAP)));
        }

        public bool isDG(int row, int col, int dg)
        {
            if (row < 0 || col < 0 || row >= DROWS || col >= DCOLS)
            {
                return false;
            }
            return (0 != (dungeon[row][col] & dg));
        }

        /// <summary>
        /// Unlike isDG, setDG and rmDG do no bounds checking, so callers must pass cells inside the
        /// grid.
        /// </summary>
        public void setDG(int row, int col, int dg)
        {
            dungeon[row][col] |= dg;
        }

        public void rmDG(int row, int col, int dg)
        {
            dungeon[row][col] &= ~dg;
        }

        public bool isFloor(int row, int col) { return (isDG(row, col, DG_FLOOR)); }
        public bool isStairs(int row, int col) { return (isDG(row, col, DG_STAIRS)); }
        public bool isDoor(int row, int col) { return (isDG(row, col, DG_DOOR)); }
        public bool isTunnel(int row, int col) { return (isDG(row, col, DG_TUNNEL)); }

        public bool IsTrap(int row, int col) { return (isDG(row, col, DG_TRAP)); }
        public bool IsHidden(int row, int col) { return (isDG(row, col, DG_HIDDEN)); }
        public void RmHidden(int row, int col) { rmDG(row, col, DG_HIDDEN); }

        public void setObject(int row, int col) { setDG(row, col, DG_OBJECT); }
        public void rmObject(int row, int col) { rmDG(row, col, DG_OBJECT); }
        public void setMonster(int row, int col) { setDG(row, col, DG_MONSTER); }
        public void rmMonster(int row, int col) { rmDG(row, col, DG_MONSTER); }

        /// <summary>
        /// Moves the monster to (row,col) and picks its target cell (trow,tcol); trow = -1 means no
        /// target. A monster that sees the rogue gets no target. On entering a room, the monster
        /// aims for a door of that room. Otherwise, from an edge cell, it aims for the door that
        /// cell's link leads to in the adjoining room.
        /// </summary>
        public void DrCourse(RgUnit mon, bool entering, int row, int col, int rogue_row, int rogue_col)
        {
            mon.Row = row;
            mon.Col = col;
            if (MonSees(mon, rogue_row, rogue_col))
            {
                mon.trow = -1;
                return;
            }

            int rn = getRoomNumber(row, col);
            // A door's oth_row/oth_col is the linked door in the other room. So when another
            // slot's door links to rn, those coordinates are a door of room rn, and that door is
            // taken unless the monster already stands on it.
            if (entering)	// someone just entered the room
            {
                RgRoom rmt;

                int rnd = getRand(0, MAXROOMS - 1);

                // The scan starts at a random slot and wraps with % MAXROOMS, so ties go to a
                // random room rather than always to the lowest index.
                for (int i = 0; i < MAXROOMS; i++)
                {
                    int t = (rnd + i) % MAXROOMS;
                    rmt = rooms[t];

                    if (!rmt.isRoom(BL_REAL | BL_MAZE) ||
                        t == rn)
                    {
                        continue;
                    }

                    for (int j = 0; j < 4; j++)
                    {
                        if (rmt.doors[j].oth_room == rn)
                        {
                            mon.trow = rmt.doors[j].oth_row;
                            mon.tcol = rmt.doors[j].oth_col;
                            if (mon.trow != row || mon.tcol != col)
                            {
                                return;
                            }
                        }
                    }
                }

                rmt = rooms[rn];

                // Fallback: the first door cell, row by row, that shares neither the monster's row
                // nor its column.
                for (int j = rmt.top_row; j <= rmt.bottom_row; j++)
                {
                    for (int k = rmt.left_col; k <= rmt.right_col; k++)
                    {
                        if (j != mon.Row && k != mon.Col && isDoor(j, k))
                        {
                            mon.trow = j;
                            mon.tcol = k;
                            return;
                        }
                    }
                }

                // Last fallback: a slot that links to rn and that rn links back to gives the far
                // door of rn's link. If this also finds nothing, the target is cleared.
                for (int j = 0; j < MAXROOMS; j++)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        if (rooms[j].doors[i].oth_room == rn)
                        {
                            for (int k = 0; k < 4; k++)
                            {
                                if (rmt.doors[k].oth_room == j)
                                {
                                    mon.trow = rmt.doors[k].oth_row;
                                    mon.tcol = rmt.doors[k].oth_col;
                                    return;
                                }
                            }
                        }
                    }
                }

                mon.trow = -1;
                return;
            }
            else if (getOthRoom(rn, ref row, ref col))
            {
                mon.trow = row;
                mon.tcol = col;
                return;
            }

            mon.trow = -1;
        }

        private bool getOthRoom(int rn, ref int row, ref int col)
        {
            // Maps an edge cell to its door slot: top 0, right 1, bottom 2, left 3, the same as
            // dir / 2. The top and bottom rows are tested first, so corners count as those sides.
            // On success the refs are replaced by the linked door in the other room.
            int doorID = -1;
            RgRoom rm = rooms[rn];

            // Find the door whose connection does not go back to here.
            if (row == rm.top_row)
            {
                doorID = 0;
            }
            else if (row == rm.bottom_row)
            {
                doorID = 2;
            }
            else if (col == rm.left_col)
            {
                doorID = 3;
            }
            else if (col == rm.right_col)
            {
                doorID = 1;
            }

            if (doorID != -1)
            {
                if (rm.doors[doorID].oth_room >= 0)
                {
                    row = rm.doors[doorID].oth_row;
                    col = rm.doors[doorID].oth_col;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The rogue is visible when both share a non-maze slot. Otherwise it is visible only when
        /// it is within one cell in each axis, which includes the monster's own cell.
        /// </summary>
        public bool MonSees(RgUnit mon, int row, int col)
        {
            int diff;

            int rn = getRoomNumber(row, col);
            if (rn != NO_ROOM && rn == getRoomNumber(mon.Row, mon.Col) &&
                !rooms[rn].isRoom(BL_MAZE))
            {
                return true;
            }

            if (Math.Abs(mon.Row - row) > 1)
            {
                return false;
            }

            diff = row - mon.Row;
            if (diff < -1 || diff > 1)
            {
                return false;
            }

            diff = col - mon.Col;
            if (diff < -1 || diff > 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Flattens the grid into three row-major arrays with index row * DCOLS + col; cell (2,5)
        /// is index 125. Each cell takes the codes of its first matching flag, in the order stairs,
        /// tunnel, horizontal wall, vertical wall, floor, door, then none.
        /// </summary>
        public FloorMapData getFloorMapData()
        {
            FloorMapData map = new FloorMapData();
            map.floorWidth = DCOLS;
            map.floorHeight = DROWS;
            map.levelData = new sbyte[DROWS * DCOLS];
            map.surfaceData = new byte[DROWS * DCOLS];
            map.objectData = new byte[DROWS * DCOLS];
            map.floorOffsetWidth = 0;
            map.floorOffsetHeight = 0;

            for (int row = 0; row < DROWS; row++)
            {
                for (int col = 0; col < DCOLS; col++)
                {
                    int dg = dungeon[row][col];
                    int idx = row * DCOLS + col;
                    map.objectData[idx] = 0;

                    if ((dg & DG_STAIRS) != 0)
                    {
                        map.levelData[idx] = -3;
                        map.surfaceData[idx] = 0;
                        map.objectData[idx] = 5;
                    }
                    else if ((dg & DG_TUNNEL) != 0)
                    {
                        // A hidden tunnel keeps the tunnel's level code but gets surface 0, the
                        // same surface as an empty cell.
                        if ((dg & DG_HIDDEN) != 0)
                        {
                            map.levelData[idx] = 0;
                            map.surfaceData[idx] = 0;
                        }
                        else
                        {
                            map.levelData[idx] = 0;
                            map.surfaceData[idx] = 3;
                        }
                    }
                    else if ((dg & DG_HORWALL) != 0)
                    {
                        map.levelData[idx] = 2;
                        map.surfaceData[idx] = 7;
                    }
                    else if ((dg & DG_VERTWALL) != 0)
                    {
                        map.levelData[idx] = 2;
                        map.surfaceData[idx] = 7;
                    }
                    else if ((dg & DG_FLOOR) != 0)
                    {
                        map.levelData[idx] = 0;
                        map.surfaceData[idx] = 6;
                    }
                    else if ((dg & DG_DOOR) != 0)
                    {
                        // A hidden door gets the same codes as a wall, so the map shows nothing
                        // there until DG_HIDDEN is removed.
                        if ((dg & DG_HIDDEN) != 0)
                        {
                            map.levelData[idx] = 2;
                            map.surfaceData[idx] = 7;
                        }
                        else
                        {
                            map.levelData[idx] = 0;
                            map.surfaceData[idx] = 6;
                        }
                    }
                    else
                    {
                        map.levelData[idx] = 2;
                        map.surfaceData[idx] = 0;
                    }
                }
            }

            return map;
        }

        /// <summary>
        /// Text glyph for one cell. Unhidden stairs and tunnels win over walls, walls over floor,
        /// and floor over doors. A floor with an unhidden trap shows '^'. A hidden tunnel with no
        /// other matching bit falls through to blank.
        /// </summary>
        public char getDungeonChar(int row, int col)
        {
            int dg = dungeon[row][col];
            if ((dg & (DG_STAIRS | DG_HORWALL | DG_VERTWALL | DG_DOOR | DG_FLOOR | DG_TUNNEL)) != 0)
            {
                if ((dg & DG_STAIRS) != 0 && (dg & DG_HIDDEN) == 0)
                {
                    return '%';
                }
                if ((dg & DG_TUNNEL) != 0 && (dg & DG_HIDDEN) == 0)
                {
                    return '#';
                }
                if ((dg & DG_HORWALL) != 0)
                {
                    return '-';
                }
                if ((dg & DG_VERTWALL) != 0)
                {
                    return '|';
                }
                if ((dg & DG_FLOOR) != 0)
                {
                    if ((dg & DG_TRAP) != 0 && (dungeon[row][col] & DG_HIDDEN) == 0)
                    {
                        return '^';
                    }
                    return '.';
                }
                if ((dg & DG_DOOR) != 0)
                {
                    if ((dg & DG_HIDDEN) != 0)
                    {
                        // A hidden door beside a horizontal wall cell sits in a top or bottom wall
                        // and shows '='; otherwise it shows 'I'.
                        if ((col > 0 && (dungeon[row][col - 1] & DG_HORWALL) != 0) ||
                            (col < DCOLS - 1 && (dungeon[row][col + 1] & DG_HORWALL) != 0))
                        {
                            return '=';
                        }
                        return 'I';
                    }
                    return '+';
                }
            }
            return ' ';
        }

        /// <summary>
        /// Level 0 gets four fixed starter items on random plain floor or tunnel cells and returns
        /// before the amulet, the party, the random objects and the gold. Deeper levels may get the
        /// amulet, then a party on the scheduled level, then x random objects, then gold.
        /// </summary>
        public void PutObjects(StageRogue stage)
        {
            int row = 0;
            int col = 0;
            // First, if player just starting, create objects for use
            if (cur_level == 0)
            {
                // The second argument to Setup fixes the item variant for these starter items,
                // whereas GrObject passes -1.
                var obj = new RgObj();
                obj.Setup(ARMOR, 1, 0);
                grRowCol(ref row, ref col, DG_FLOOR | DG_TUNNEL);
                stage.PlaceAt(obj, row, col);

                obj = new RgObj();
                obj.Setup(WEAPON, 4, 0);
                grRowCol(ref row, ref col, DG_FLOOR | DG_TUNNEL);
                stage.PlaceAt(obj, row, col);

                obj = new RgObj();
                obj.Setup(FOOD, 0, 0);
                grRowCol(ref row, ref col, DG_FLOOR | DG_TUNNEL);
                stage.PlaceAt(obj, row, col);

                obj = new RgObj();
                obj.Setup(SCROLL, 4, 0);
                grRowCol(ref row, ref col, DG_FLOOR | DG_TUNNEL);
                stage.PlaceAt(obj, row, col);
                return;
            }

            // From AMULET_LEVEL (26) down, each generated level gets an amulet.
            if (cur_level >= RgLevel.AMULET_LEVEL)
            {  // put the amulet
                var obj = new RgObj();
                obj.Setup(AMULET, 0, 0);
                grRowCol(ref row, ref col, DG_FLOOR | DG_TUNNEL);
                stage.PlaceAt(obj, row, col);
            }

            // The base count is 2..4 or 3..5 with even odds, and each 33% success in a row adds
            // one more. For example, a draw of 3 followed by two successes and a failure gives 5
            // objects.
            int x = (percent(50) ? getRand(2, 4) : getRand(3, 5));
            while (percent(33))
            {
                x++;
            }

            /* Place most other objects */
            if (cur_level == party_counter)
            {   // We're having a party :)
                // The party is held before the ordinary objects are placed, and the next party
                // level is scheduled right away.
                MakeParty(stage);
                party_counter = NextParty();
            }

            for (int i = 0; i < x; i++)
            {
                RgObj obj = GrObject();
                grRowCol(ref row, ref col, DG_FLOOR | DG_TUNNEL);
                stage.PlaceAt(obj, row, col);
            }

            /* If he wants gold, put it in too */
            PutGold(stage);
        }

        /// <summary>
        /// Chooses the party room and stores it in party_room, where AddTraps later finds it. With
        /// 99% chance the room gets objects; in the remaining 1%, 11 is used as the object count.
        /// Then, with 99% chance, monsters are added, twice that count.
        /// </summary>
        private void MakeParty(StageRogue stage)
        {
            /* Choose a room for the party */
            party_room = grRoom();

            /* Put in gold */
            int nObjects;
            if (percent(99))
            {
                nObjects = PartyObjects(stage, party_room);
            }
            else
            {
                nObjects = 11;
            }

            if (percent(99))
            {
                PartyMonsters(stage, party_room, nObjects);
            }
        }


        /// <summary>
        /// Places 5..10 random objects on interior floor or tunnel cells of the room and returns
        /// how many were placed. Each object gets up to 250 tries, and an object with no free cell
        /// is skipped.
        /// </summary>
        private int PartyObjects(StageRogue stage, int rn)
        {
            int n = 0;
            RgRoom rm = rooms[rn];

            // Interior cell count: rows 3..9 and columns 10..20 give (9-3-1) * (20-10-1) = 45.
            int n_sqrs = (rm.bottom_row - rm.top_row - 1) * (rm.right_col - rm.left_col - 1);

            int objOne = getRand(5, 10);

            // The target is cut only when it exceeds the interior, and then to two below it: an
            // 8-cell interior and a draw of 10 give 6.
            if (objOne > n_sqrs)
            {
                objOne = n_sqrs - 2;
            }

            for (int i = 0; i < objOne; i++)
            {
                int row = 0;
                int col = 0;
                bool ok = false;
                for (int j = 0; !ok && j < 250; j++)
                {
                    row = getRand(rm.top_row + 1, rm.bottom_row - 1);
                    col = getRand(rm.left_col + 1, rm.right_col - 1);
                    if (isFloor(row, col) || isTunnel(row, col))
                    {
                        ok = true;
                    }
                }

                if (ok)
                {
                    var obj = GrObject();
                    stage.PlaceAt(obj, row, col); ;
                    n++;
                }
            }

            return n;
        }

        /// <summary>
        /// Rounds the current level up to a multiple of 10, leaving it unchanged if it already is
        /// one, and picks the next party level 1..10 beyond that. Level 13 and level 20 both give
        /// 21..30.
        /// </summary>
        private int NextParty()
        {
            int i = cur_level;

            while ((i % 10) != 0)
            {
                ++i;
            }
            return getRand(i + 1, i + 10);
        }

        /*
        *		Pick up an object and randomize it properly for the current dungeon level
        */

        public RgObj GrObject()
        {
            // Makes one random object suited to the current depth.
            RgObj obj = new RgObj();

            int kind;

            // Food is forced while the running total of forced foods stays below cur_level / 3. On
            // level 9 that means food until three have been made. The total is reset only by
            // Initialize, so food from earlier levels counts.
            if (foods < (cur_level / 3))
            {
                kind = FOOD;
                foods++;
            }
            else
            {
                kind = grWhatIs();
            }

            obj.Setup(kind, -1, cur_level);	// Pick a level-appropriate setup
            return obj;
        }

        /// <summary>
        /// Draws from a cumulative table out of 91: scroll 1..30, potion 31..60, stick 61..64,
        /// weapon 65..74, armor 75..83, food 84..88, ring 89..91. A draw of 62 passes 30 and 60 and
        /// stops at 64, giving STICK. The loop relies on the draw not exceeding 91.
        /// </summary>
        private int grWhatIs()
        {
            int[] percentages = new int[] { 30, 60, 64, 74, 83, 88, 91 };
            int[] items = new int[] { SCROLL, POTION, STICK, WEAPON, ARMOR, FOOD, RING };

            int r = getRand(1, 91);

            int i = 0;
            while (true)
            {
                if (r <= percentages[i])
                {
                    return items[i];
                }
                i++;
            }
        }

        /// <summary>
        /// Every maze slot gets gold, and each real room gets it with 46% chance. Up to 50 interior
        /// cells are tried, and a cell must be exactly plain floor or exactly plain tunnel, so
        /// cells with objects, stairs or monsters are skipped.
        /// </summary>
        private void PutGold(StageRogue stage)
        {
            bool maze;

            for (int i = 0; i < MAXROOMS; ++i)
            {
                RgRoom cur_room = rooms[i];

                maze = cur_room.isRoom(BL_MAZE);

                if (cur_room.isRoom(BL_REAL) || maze)
                {
                    if (maze || percent(GOLD_PERCENT))
                    {
                        for (int j = 0; j < 50; j++)
                        {
                            int row = getRand(cur_room.top_row + 1, cur_room.bottom_row - 1);
                            int col = getRand(cur_room.left_col + 1, cur_room.right_col - 1);

                            if (dungeon[row][col] == DG_FLOOR || dungeon[row][col] == DG_TUNNEL)
                            {
                                stage.PlantGold(row, col, maze);
                                // Marking the cell DG_OBJECT makes later grRowCol and tryToCough
                                // calls avoid placing anything else there.
                                setObject(row, col);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A monster with ISCARRY always drops gold. Other monsters drop a random object with
        /// drop_percent chance and otherwise return null. The drop goes to the first usable cell
        /// found in square rings around the monster, radius 0 to 4, and null is returned if none of
        /// those cells is usable.
        /// </summary>
        public RgObj CoughUp(RgUnit mon)
        {
            RgObj obj;
            if (mon.IsFlags(ISCARRY))
            {
                obj = new RgObj();
                obj.Setup(GOLD, 1, cur_level);
            }
            else
            {
                if (!percent(mon.drop_percent))
                {
                    return null;
                }

                obj = GrObject();
            }

            int row = mon.Row;
            int col = mon.Col;
            // For ring i, the bottom and top rows (row ± i, col - i..col + i) are tried first,
            // then the left and right columns. Radius 0 tries the monster's own cell.
            for (int i = 0; i < 5; i++)
            {
                for (int j = -i; j <= i; j++)
                {
                    if (tryToCough(row + i, col + j, obj))
                    {
                        return obj;
                    }

                    if (tryToCough(row - i, col + j, obj))
                    {
                        return obj;
                    }
                }

                for (int j = -i; j <= i; j++)
                {
                    if (tryToCough(row + j, col - i, obj))
                    {
                        return obj;
                    }

                    if (tryToCough(row + j, col + i, obj))
                    {
                        return obj;
                    }
                }
            }
            obj = null;
            return null;
        }

        /// <summary>
        /// A cell is usable when it lies within rows MIN_ROW..DROWS-2 and the grid's columns, is
        /// floor, tunnel or door, and has no object, trap or stairs. The object's position is set
        /// on success.
        /// </summary>
        private bool tryToCough(int row, int col, RgObj obj)
        {
            if (row < MIN_ROW || row > (DROWS - 2)
                || col < 0 || col > (DCOLS - 1))
            {
                return false;
            }

            if ((dungeon[row][col] & (DG_OBJECT | DG_TRAP | DG_STAIRS)) == 0 &&
                    (dungeon[row][col] & (DG_FLOOR | DG_TUNNEL | DG_DOOR)) != 0)
            {
                obj.SetPos(row, col);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Places 4 to 6 monster attempts. A null from GrMonster uses up its attempt. The mask
        /// allows cells with stairs or objects but not cells already holding a monster or hidden
        /// cells.
        /// </summary>
        public void PutMons(StageRogue stage)
        {
            RgUnit mon;

            int n_to_put = getRand(4, 6);
            for (int i = 0; i < n_to_put; i++)
            {
                int row = 0;
                int col = 0;
                mon = RgUnit.GrMonster(cur_level);
                if (mon != null)
                {
                    grRowCol(ref row, ref col, DG_FLOOR | DG_TUNNEL | DG_STAIRS | DG_OBJECT);
                    stage.PutMonsAt(row, col, mon);
                }
            }
        }

        /// <summary>
        /// Fills the party room with up to 2n monsters, stopping once every interior cell holds
        /// one. Each monster gets up to 250 tries to find a monster-free floor or tunnel cell.
        /// </summary>
        private void PartyMonsters(StageRogue stage, int rn, int n)
        {
            RgUnit mon = null;

            n = n + n;
            for (int i = 0; i < n; i++)
            {
                if (noRoomForMonster(rn))
                {
                    break;
                }

                RgRoom rmx = rooms[rn];
                bool found = false;
                int row = 0;
                int col = 0;

                /* Find a place and put it in */
                for (int j = 0; !found && j < 250; j++)
                {
                    row = getRand(rmx.top_row + 1, rmx.bottom_row - 1);
                    col = getRand(rmx.left_col + 1, rmx.right_col - 1);
                    if ((dungeon[row][col] & DG_MONSTER) == 0 &&
                        (dungeon[row][col] & (DG_TUNNEL | DG_FLOOR)) != 0)
                    {
                        found = true;
                    }
                }

                if (found)
                {
                    // Party monsters are drawn as if the level were deeper by cur_level % 3; level
                    // 14 draws as level 16. All except imitators start asleep.
                    mon = RgUnit.GrMonster(cur_level + cur_level % 3);
                    if (mon != null)
                    {
                        if (!mon.IsFlags(IMITATES))
                        {
                            mon.SetFlags(ASLEEP);
                        }
                        stage.PutMonsAt(row, col, mon);
                    }
                }
            }
        }

        /// <summary>
        /// Tries up to 15 draws for a monster with the WANDERER flags, wakes it, and tries 25
        /// random cells for one the rogue cannot see. If no cell is found, the monster is not
        /// placed.
        /// </summary>
        public void Wanderer(StageRogue stage)
        {
            RgUnit mon = null;
            bool found = false;
            for (int i = 0; i < 15 && !found; i++)
            {
                mon = RgUnit.GrMonster(cur_level);
                if (mon != null)
                {
                    if (!mon.IsFlags(WANDERER))
                    {
                        mon = null;
                    }
                    else
                    {
                        found = true;
                    }
                }
            }
            if (found)
            {
                found = false;
                mon.WakeUp();
                for (int i = 0; !found && i < 25; i++)
                {
                    int row = 0;
                    int col = 0;
                    grRowCol(ref row, ref col, DG_FLOOR | DG_TUNNEL | DG_STAIRS | DG_OBJECT);
                    if (!stage.rogueCanSee(row, col))
                    {
                        stage.PutMonsAt(row, col, mon);
                        found = true;
                    }
                }
                if (!found)
                {
                    mon = null;
                }
            }
        }

        /// <summary>
        /// Follows a thrown item up to 24 steps from (row,col). It returns the first monster that
        /// is not imitating, and it leaves row and col at the last open cell before it stops.
        /// </summary>
        public RgUnit GetThrownAtMonster(StageRogue stage, int dir, ref int row, ref int col)
        {
            /* Get the monster thrown at */
            int orow = row;
            int ocol = col;

            for (int i = 0; i < 24; ++i)
            {
                RgUnit.GetDirRC(dir, ref row, ref col);
                // The item stops at an empty cell or at a wall or hidden cell, unless that cell
                // holds a trap. The refs are set back to the last open cell.
                if (dungeon[row][col] == 0 || ((dungeon[row][col] & (DG_HORWALL | DG_VERTWALL | DG_HIDDEN)) != 0 &&
                    (dungeon[row][col] & DG_TRAP) == 0))
                {
                    row = orow;
                    col = ocol;
                    return null;
                }

                orow = row;
                ocol = col;
                RgUnit thrown_at = stage.isMons(row, col);
                if (thrown_at != null && !thrown_at.Imitating())
                {
                    return thrown_at;
                }
                else if (isTunnel(row, col))
                {
                    // Together with the loop's ++i, each tunnel step uses three of the 24 steps,
                    // so an item flying through tunnels the whole way goes 8 steps.
                    i += 2;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks in dir until it meets a monster that is not imitating; there is no step limit. It
        /// returns null when GetDirRC leaves the position unchanged or the next cell is a wall or
        /// empty, and in that case row and col are left at that cell.
        /// </summary>
        public RgUnit GetZappedMonster(StageRogue stage, int dir, ref int row, ref int col)
        {
            RgUnit zapped;

            do
            {
                int orow = row;
                int ocol = col;

                RgUnit.GetDirRC(dir, ref row, ref col);
                if ((row == orow && col == ocol) || ((dungeon[row][col] & (DG_HORWALL | DG_VERTWALL)) != 0
                    || dungeon[row][col] == 0))
                {
                    return null;
                }

                zapped = stage.isMons(row, col);
            }
            while (zapped == null || zapped.Imitating());

            return zapped;
        }

        /// <summary>
        /// Returns true only when every interior cell has DG_MONSTER. A room with no interior cells
        /// counts as full.
        /// </summary>
        private bool noRoomForMonster(int rn)
        {
            RgRoom rm = rooms[rn];

            for (int i = rm.top_row + 1; i < rm.bottom_row; i++)
            {
                for (int j = rm.left_col + 1; j < rm.right_col; j++)
                {
                    if ((dungeon[i][j] & DG_MONSTER) == 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// For a monster inside a slot, checks the four door slots in turn from a random start
        /// (0..12 % 4) and targets the first door that has a link. The target is this room's own
        /// door cell. Monsters outside any slot keep their target.
        /// </summary>
        public void AimMonster(RgUnit mon)
        {
            int rn = getRoomNumber(mon.Row, mon.Col);

            if (rn >= 0)
            {
                int start = getRand(0, 12);
                RgRoom rm = rooms[rn];

                for (int i = 0; i < 4; i++)
                {
                    int use_it = (start + i) % 4;

                    if (rm.doors[use_it].oth_room != -1)
                    {
                        mon.trow = rm.doors[use_it].door_row;
                        mon.tcol = rm.doors[use_it].door_col;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the monster to a random free cell, clears DG_MONSTER at the old cell before
        /// setting it at the new one, and plays a sound effect.
        /// </summary>
        public void TeleAway(RgUnit mon)
        {
            int row = 0;
            int col = 0;
            grRowCol(ref row, ref col, DG_FLOOR | DG_TUNNEL | DG_STAIRS | DG_OBJECT);

            rmMonster(mon.Row, mon.Col);
            mon.SetRowCol(row, col);
            setMonster(mon.Row, mon.Col);
            Game1.instance.SePlay(Game1.SES.HIGHSPEED, 1f);
        }

        /// <summary>
        /// Sets how many traps this level gets from depth bands: none up to level 2, rising to
        /// 5..10 past level 28. That top band fits the ten trap slots.
        /// </summary>
        public void AddTraps()
        {
            int num_to_add;

            /* Explanation:
             * 0 =	trap door
             * 1 =	bear trap
             * 2 =	teleport trap
             * 3 =	dart trap
             * 4 =	sleeping dart trap
             * 5 =	rust trap
             */

            if (cur_level <= 2)
            {
                num_to_add = 0;
            }
            else if (cur_level <= 7)
            {
                num_to_add = getRand(0, 2);
            }
            else if (cur_level <= 11)
            {
                num_to_add = getRand(1, 2);
            }
            else if (cur_level <= 16)
            {
                num_to_add = getRand(2, 3);
            }
            else if (cur_level <= 21)
            {
                num_to_add = getRand(2, 4);
            }
            else if (cur_level <= 28)
            {
                num_to_add = getRand(3, 5);
            }
            else
            {
                num_to_add = getRand(5, 10);
            }

            int row = 0;
            int col = 0;

            for (int i = 0; i < num_to_add; i++)
            {
                traps[i].type = getRand(0, 4);

                // When a party room exists, the first trap goes into it. Up to 15 tries look for a
                // non-empty interior cell without stairs, tunnel, object or trap; after that it
                // falls back to a random floor cell.
                if (i == 0 && party_room != NO_ROOM)
                {	// Put a trap in the treasure room
                    int x = 0;
                    RgRoom room = rooms[party_room];
                    do
                    {
                        row = getRand(room.top_row + 1, room.bottom_row - 1);
                        col = getRand(room.left_col + 1, room.right_col - 1);
                        x++;
                        if ((dungeon[row][col] & (DG_STAIRS | DG_TUNNEL | DG_OBJECT | DG_TRAP)) == 0
                            && dungeon[row][col] != 0)
                        {
                            break;
                        }
                    }
                    while (x < 15);
                    if (x >= 15)
                    {
                        grRowCol(ref row, ref col, DG_FLOOR | DG_MONSTER);
                    }
                }
                else
                {
                    grRowCol(ref row, ref col, DG_FLOOR | DG_MONSTER);
                }

                traps[i].row = row;
                traps[i].col = col;
                // Every trap starts hidden. Search or LightUpAll clears DG_HIDDEN later.
                dungeon[row][col] |= DG_TRAP | DG_HIDDEN;
            }

        }

        /// <summary>
        /// Scans the trap slots in order up to the first unused one (type NO_TRAP) and returns the
        /// type of the trap at (row,col). It returns NO_TRAP when no trap is found there.
        /// </summary>
        public int TrapAt(int row, int col)
        {
            for (int i = 0; i < MAX_TRAPS && traps[i].type != NO_TRAP; i++)
            {
                if (traps[i].row == row && traps[i].col == col)
                {
                    return traps[i].type;
                }
            }
            return NO_TRAP;
        }

        /// <summary>
        /// Tries to reveal hidden cells in a square of radius 1 + auto around (row,col). A cell at
        /// Chebyshev distance d gets chance - (d - 1) attempts, where chance = 2 * auto, or 1 when
        /// auto is 0. With auto = 1, cells at distance 1 get 2 attempts and cells at distance 2 get
        /// 1.
        /// </summary>
        public void Search(int row, int col, int auto, int exp)
        {
            // A zero or negative auto gives one attempt per adjacent cell, and two for the
            // player's own cell, since d = 0 there.
            int chance = auto > 0 ? (auto * 2) : 1;

            /* With the auto search amulet, check all locations near the character	*/
            int row_min = -(1 + auto);
            int row_max = 1 + auto;
            int col_min = row_min;
            int col_max = row_max;

            for (int r = row_min; r <= row_max; r++)
            {
                for (int c = col_min; c <= col_max; c++)
                {
                    int srow = row + r;
                    int scol = col + c;

                    /* The boundary check is included here, but it *should *not be necessary.  If it is needed, a bounds error in the search or find_dir function should be fixed instead. */
                    if (srow >= MIN_ROW && srow < 59 && scol >= 0 && scol < DCOLS && IsHidden(srow, scol))
                    {
                        /*The ring of searching gives a chance to find hidden things in
                         * neighboring squares, not just the one the player is on. */
                        for (int auto_level = chance - (Math.Max(Math.Abs(r), Math.Abs(c)) - 1); auto_level > 0; auto_level--)
                        {
                            // Each attempt succeeds with (SRCHPERCENT + exp) percent. The first
                            // success clears DG_HIDDEN and ends that cell's attempts.
                            if (percent(SRCHPERCENT + exp))
                            {
                                RmHidden(srow, scol);

                                if (IsTrap(srow, scol))
                                {
                                    int x = TrapAt(srow, scol);
                                    if (x < 0)
                                    {
                                        break;
                                    }
                                    // The trap type picks its message from TRAP_MESSAGES; a
                                    // NO_TRAP result skips the message.
                                    Game1.instance.util.Message(TRAP_MESSAGES + (x * 2));
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes the zoom to every allocated room; slots that are still null are skipped.
        /// </summary>
        public void Setup(int zoom)
        {
            for (int i = 0; i < MAXROOMS; i++)
            {
                if (rooms[i] != null)
                {
                    rooms[i].Setup(zoom);
                }
            }
        }

        /// <summary>
        /// Rooms draw themselves in slot order, and slots that are still null are skipped.
        /// </summary>
        public void Draw()
        {
            for (int i = 0; i < MAXROOMS; i++)
            {
                if (rooms[i] != null)
                {
                    rooms[i].Draw();
                }
            }
        }
    }
}
