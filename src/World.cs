/*
 * Ties the size of one block to Game1's floor zoom.
 */
namespace VelroRa
{
	public static class World
	{
		// ブロック１個の大きさ（床の拡大率）
		public const int CUBE_UNIT = Game1.FLOOR_ZOOM;
	}
}
