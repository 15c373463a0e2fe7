/*
 * Builds ObjCreature models from save-data text. It can keep one parsed master per name and hand
 * out copies of it. Returns null when the data is missing or fails the load check.
 */
using System.Collections.Generic;

namespace VelroRa
{
	public static class CreatureFactory
	{
		// 名前ごとに組み立て済みのモデルを保持する（コピーして渡す）
		private static Dictionary<string, ObjCreature> cache = new Dictionary<string, ObjCreature>();

		public static ObjCreature CreateVoxelObjectFromAsset(VoxelId id, string asset, bool roundEdge)
		{
			// The asset path is passed as the name, but with caching off, so every asset load
			// parses the text anew.
			return CreateVoxelObjectFromString(id, FileMenu.LoadfromAssetDirect(asset), asset, false, roundEdge);
		}

		public static ObjCreature CreateVoxelObjectFromString(VoxelId id, string data, string name, bool useCache, bool roundEdge)
		{
			ObjCreature obj;
			// Once a name is cached, later cached calls never parse data, even if different text
			// is passed.
			if (!useCache || !cache.TryGetValue(name, out obj))
			{
				VoxelCharacterData dchr;
				if (data == null || !Utils.CheckLoadData(data, out dchr))
				{
					return null;
				}
				obj = new ObjCreature();
				obj.InitializeFromSaveData(id, dchr);
				if (!useCache)
				{
					if (roundEdge)
					{
						obj.SetCustomEffect(Game1.instance.effect.EffectRoundEdge);
					}
					return obj;
				}
				cache[name] = obj;
			}

			// The cached master is never handed out or given the round-edge effect; each caller
			// gets its own copy.
			ObjCreature copy = new ObjCreature();
			copy.CopyFromCreature(obj);
			if (roundEdge)
			{
				copy.SetCustomEffect(Game1.instance.effect.EffectRoundEdge);
			}
			return copy;
		}

		public static void ClearCache()
		{
			cache.Clear();
		}
	}
}
