namespace VelroRa
{
	// The cells around a position (and the position itself) in a random order:
	// Get(0,..) takes the position and shuffles, Get(1..8,..) give the rest of the order
	class RgRandAround
	{
		int row0, col0;
		int[] order = { 0, 1, 2, 3, 4, 5, 6, 7, 8 };

		public void Get(int n, ref int row, ref int col)
		{
			if(n == 0){
				row0 = row;
				col0 = col;
				for(int i = order.Length - 1; i > 0; i--){
					int j = Game1.instance.getRand(0, i);
					int t = order[i];
					order[i] = order[j];
					order[j] = t;
				}
			}
			row = row0 + order[n] / 3 - 1;
			col = col0 + order[n] % 3 - 1;
		}
	}
}
