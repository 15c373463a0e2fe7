/*
 * Builds static map scenery objects from a fixed table that gives a voxel id and an asset file for
 * each type. Create loads a voxel object either from the asset file or from a given string, and
 * Clone copies an existing object's parts. All three paths end in the private constructor. It
 * switches off animation on every function block and records the object's height.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace VelroRa
{
	public struct MapObjectData
	{
		public VoxelId id;
		public string asset;

		public MapObjectData(VoxelId id, string asset)
		{
			this.id = id;
			this.asset = asset;
		}
	}
	public class MapObjectBase : CharacterBase
	{
		private const bool ROUNDEDGE = false;

		public enum TYPE
		{
			NULL = 0,
			GRASS = 1,
			TREE = 2,
			CACTUS = 3,
			PILLAR = 4,
			STAIRS = 5,
			MAX = 6
		}

		/// <summary>
		/// Indexed by TYPE value, so slot 0 is an empty entry that stands for NULL.
		/// </summary>
		static readonly public MapObjectData[] dataset =
		{
			new MapObjectData(),
			new MapObjectData(VoxelId.Grass, "grass.txt"),
			new MapObjectData(VoxelId.Tree, "tree.txt"),
			new MapObjectData(VoxelId.Cactus, "cactus.txt"),
			new MapObjectData(VoxelId.Pillar, "pillar.txt"),
			new MapObjectData(VoxelId.Stairs, "stairs.txt")
		};

		/// <summary>
		/// Create MapObjectBase object.
		/// </summary>
		/// <param name="type">Type.</param>
		/// <returns></returns>
		public static MapObjectBase Create(int type)
		{
			// Accepts only GRASS through STAIRS, so type 0 and type 6 or above return null rather
			// than reading the empty entry or past the table.
			if ((type < (int)TYPE.GRASS) || (type >= (int)TYPE.MAX))
				return null;

			// The asset file is loaded from the map_obj folder, e.g. type 2 loads
			// "map_obj/tree.txt".
			return new MapObjectBase(CreatureFactory.CreateVoxelObjectFromAsset(dataset[type].id, "map_obj/" + dataset[type].asset, ROUNDEDGE));
		}

		/// <summary>
		/// Create MapObjectBase object.
		/// </summary>
		/// <param name="type">Type.</param>
		/// <param name="name">Name.</param>
		/// <param name="str">String.</param>
		/// <returns></returns>
		public static MapObjectBase Create(int type, string name, string str)
		{
			if ((type < (int)TYPE.GRASS) || (type >= (int)TYPE.MAX))
				return null;

			return new MapObjectBase(CreatureFactory.CreateVoxelObjectFromString(dataset[type].id, str, name, true, ROUNDEDGE));
		}

		public static MapObjectBase Clone(MapObjectBase source)
		{
			// Copies the source parts into a new ObjCreature, so the clone does not use
			// source.parts directly.
			ObjCreature new_parts = new ObjCreature();

			new_parts.CopyFromCreature(source.parts);
			return new MapObjectBase(new_parts);
		}

		MapObjectBase(ObjCreature obj)
		{
			parts = obj;
			// Stores the parts' starting translation as loaded.
			partsTranslationSave = parts.partsTranslation;

			// Turns off animation on every non-null function block; null slots in objFuncBlock are
			// skipped.
			for (int i = 0; i < parts.objFuncBlock.Length; i++)
			{
				if (parts.objFuncBlock[i] != null)
					parts.objFuncBlock[i].AnimOn = false;
			}
			// Height is the total Z size of the loaded voxel shape.
			height = parts.shapeStatusTotal.sizeZ;
		}

		public Vector3 GetCenterPosition()
		{
			return position;
		}

		protected int height;
		public int Height
		{
			get { return height; }
		}

	}
}
