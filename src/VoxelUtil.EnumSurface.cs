/*
 * Numbers six surfaces, Back through Bottom, with fixed values zero to five.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace VelroRa
{
	partial class VoxelUtil
	{
		public enum EnumSurface
		{
			Back = 0,
			Front = 1,
			Left = 2,
			Top = 3,
			Right = 4,
			Bottom = 5
		}
	}
}
