using Microsoft.Xna.Framework;

namespace VelroRa
{
	// A door of a room: where it is, and the room and door cell it leads to
	struct RgDoor
	{
		public int oth_room;
		public int oth_row, oth_col;
		public int door_row, door_col;
	}

	// One of the 3x3 rooms of a rogue level (RgLevel.rooms)
	class RgRoom : VoxelObjectBase
	{
		public const int MAZE = 4;			// is_room kinds (RgLevel BL_*)
		const int REAL = 2;

		public int is_room;
		public int top_row, bottom_row, left_col, right_col;
		public RgDoor[] doors;				// 0:up 1:right 2:down 3:left
		public bool visited;
		public bool Lightup { get; set; }

		int rows, cols;						// size of the level
		ModelSingleBlock roof;
		Matrix roofWorld;

		public RgRoom(int n, int rows, int cols)
		{
			is_room = n;
			this.rows = rows;
			this.cols = cols;
			doors = new RgDoor[4];
			for(int i = 0; i < 4; i++){
				doors[i].oth_room = RgLevel.NO_ROOM;
				doors[i].door_row = doors[i].door_col = -1;
			}
			visited = false;
			Lightup = false;
		}

		public bool isRoom(int kind)
		{
			return (is_room & kind) != 0;
		}

		// the place of room n in the 3x3 grid, then a random size and position inside it
		public void make(int n, int r1, int r2, int r3)
		{
			int row1 = rows / 3 - 1;
			int row2 = rows * 2 / 3 - 1;
			int col1 = cols / 3;
			int col2 = cols * 2 / 3;

			switch(n / 3){
			case 0: top_row = RgLevel.MIN_ROW; bottom_row = row1 - 1; break;
			case 1: top_row = row1 + 1; bottom_row = row2 - 1; break;
			default: top_row = row2 + 1; bottom_row = rows - 2; break;
			}
			switch(n % 3){
			case 0: left_col = 0; right_col = col1 - 1; break;
			case 1: left_col = col1 + 1; right_col = col2 - 1; break;
			default: left_col = col2 + 1; right_col = cols - 1; break;
			}

			int height = getRand(4, bottom_row - top_row + 1);
			int width = getRand(7, right_col - left_col - 2);

			top_row += getRand(0, bottom_row - top_row - height + 1);
			bottom_row = top_row + height - 1;
			left_col += getRand(0, right_col - left_col - width + 1);
			right_col = left_col + width - 1;
		}

		// the first level's room, in the middle of the level
		public void makeFirst(int height, int width)
		{
			top_row = rows / 2 - height / 2;
			bottom_row = top_row + height - 1;
			left_col = cols / 2 - width / 2;
			right_col = left_col + width - 1;
		}

		// one big room for a party level
		public void makeBig()
		{
			top_row = getRand(RgLevel.MIN_ROW, RgLevel.MIN_ROW + 5);
			bottom_row = getRand(rows - 7, rows - 2);
			left_col = getRand(0, 10);
			right_col = getRand(cols - 11, cols - 1);
		}

		public void setDoor(int dir, int row, int col)
		{
			doors[dir].door_row = row;
			doors[dir].door_col = col;
		}

		public void setDoorOth(int dir, int oth, int row, int col)
		{
			doors[dir].oth_room = oth;
			doors[dir].oth_row = row;
			doors[dir].oth_col = col;
		}

		public int getOthRoom(int dir)
		{
			return doors[dir].oth_room;
		}

		int getRand(int a, int b)
		{
			return Game1.instance.getRand(a, b);
		}

		// a roof of wall blocks over the inside of the room, shown while the rogue is not in it
		public void Setup(int zoom)
		{
			roof = new ModelSingleBlock();
			roof.Initialize(7 - 2, true);
			roof.DrawFloorOnly(true);
			roofWorld = Matrix.CreateScale((right_col - left_col - 1) * zoom / 20f, (bottom_row - top_row - 1) * zoom / 20f, 1f)
				* Matrix.CreateTranslation((left_col + right_col) * zoom / 2f, (top_row + bottom_row) * zoom / 2f, zoom * 0.4f - 10f);
		}

		public override void Update(float dt)
		{
		}

		public override void Draw()
		{
			if(roof != null && isRoom(REAL) && !Lightup){
				Game1.instance.AddDrawModel(roofWorld, roof, this);
			}
		}

		public override bool Alive()
		{
			return false;
		}
	}
}
