/*
 * Defines one shared constant, the largest sbyte, as a wall's height.
 */
namespace VelroRa.Character.Object
{
	public static class MapObject
	{
		// 壁のある升の高さ（越えられない高さ）
		public const sbyte WALL_ON = sbyte.MaxValue;
	}
}
