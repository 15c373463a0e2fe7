namespace VelroRa
{
	/// <summary>
	/// Integer 3D vector (voxel coordinates and sizes).
	/// </summary>
	public struct VectorInt3
	{
		public int X;
		public int Y;
		public int Z;

		public VectorInt3(int x, int y, int z)
		{
			X = x;
			Y = y;
			Z = z;
		}
	}
}
