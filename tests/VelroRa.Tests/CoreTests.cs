using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace VelroRa.Tests
{
	// The rules every creature rests on: voxels built into a mesh, the factory's cache of built creatures, and the pool
	// that holds a stage's creatures.
	[Collection("Game")]
	public class CoreTests
	{
		readonly GameHost game;

		public CoreTests(GameHost game)
		{
			this.game = game;
		}

		/// <summary>
		/// Returns only how many vertices and indices the mesher puts into the lists; the vertex
		/// and index buffers it makes are not looked at.
		/// </summary>
		static (int vertices, int indices) Mesh(VectorInt3 width, byte[] voxels, byte[] data3 = null)
		{
			var v = new List<VertexPositionNormalTexture>();
			var i = new List<ushort>();
			byte[] qblock;
			byte[][] qbuf;
			VoxelUtil.MakeHalfBlockData(data3, width.X, 0, 0, 0, out qblock, out qbuf);
			VoxelUtil.CreateVoxelModel4(null, width, voxels, qblock, qbuf, new byte[16], new VectorInt3(0, 0, 0), width,
				out VertexBuffer vb, out IndexBuffer ib, null, 0, 0, 0, 1, v, i);
			return (v.Count, i.Count);
		}

		[Fact]
		public void VoxelsBecomeAMeshWithoutTheFacesTheyShare()
		{
			game.Do(() =>
			{
				// one voxel: 6 faces of 4 corners and 2 triangles
				Assert.Equal((24, 36), Mesh(new VectorInt3(1, 1, 1), new byte[] { 1 }));
				// two side by side: the 2 faces between them are not drawn
				Assert.Equal(30, Mesh(new VectorInt3(2, 1, 1), new byte[] { 1, 1 }).indices / 2);
				// a voxel cut down to one of its 8 sub-cubes is drawn as that small cube
				Assert.Equal(36, Mesh(new VectorInt3(1, 1, 1), new byte[] { 1 }, new byte[] { 0, 0, 0, 0x01, 0, 0, 0, 0, 0, 0, 0, 0 }).indices);
			});
		}

		[Fact]
		public void FactoryHandsOutCopiesOfTheCachedCreatureUntilTheCacheIsCleared()
		{
			game.Do(() =>
			{
				string bear = FileMenu.LoadfromAssetDirect("an/bear.txt");
				ObjCreature first = CreatureFactory.CreateVoxelObjectFromString(VoxelId.ModelCreature, bear, "bear", true, false);
				// With no text and true, the factory hands back the bear cached by the call above,
				// as a new object rather than the same one.
				ObjCreature second = CreatureFactory.CreateVoxelObjectFromString(VoxelId.ModelCreature, null, "bear", true, false);
				Assert.NotNull(second);
				Assert.NotSame(first, second);
				// With false, the cache is not used, so no text means no creature.
				Assert.Null(CreatureFactory.CreateVoxelObjectFromString(VoxelId.ModelCreature, null, "bear", false, false));

				CreatureFactory.ClearCache();
				// After ClearCache there is nothing to copy, so the same call that succeeded above
				// now gives null.
				Assert.Null(CreatureFactory.CreateVoxelObjectFromString(VoxelId.ModelCreature, null, "bear", true, false));
			});
		}

		[Fact]
		public void FullCreaturePoolTakesANewCreatureInTheSlotThatWasFreed()
		{
			game.Do(() =>
			{
				string bear = FileMenu.LoadfromAssetDirect("an/bear.txt");
				var bears = new CreatureBase[4];
				for (int i = 0; i < bears.Length; i++) bears[i] = new Character.Creature.GardenCreature("bear", bear);
				var pool = new CreatureController(3);
				int first = pool.AddCreature(bears[0]);
				pool.AddCreature(bears[1]);
				int last = pool.AddCreature(bears[2]);
				// AddCreature returns 0 when no slot is free, and a nonzero slot number otherwise.
				Assert.Equal(0, pool.AddCreature(bears[3]));	// full

				pool.RemoveCreature(last);
				Assert.NotEqual(0, pool.AddCreature(bears[3]));
				pool.RemoveCreature(first);
				Assert.NotEqual(0, pool.AddCreature(bears[0]));
				pool.Pause(true);	// walks the whole list
				// bears[2] was removed and never added again, so it alone is left unpaused.
				Assert.Equal(new[] { true, true, false, true }, System.Array.ConvertAll(bears, b => b.Pause));
			});
		}
	}
}
