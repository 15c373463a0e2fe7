/*
 * Builds static map obstacles as creatures whose hit group equals HitTestGroup.FIELDOBJECT, so a
 * RunCreature that touches one is crushed.
 */
using Microsoft.Xna.Framework;

namespace VelroRa.Character.Creature.Run
{
    public class MapObjectCreature : CreatureBase
    {
        // 任意のオブジェクトを生成
        public static MapObjectCreature Create(int type)
        {
            // Only types 1 to 5 are accepted; anything else returns null before the dataset is
            // indexed.
            if (type < 1 || type >= 6)
            {
                return null;
            }

            var data = MapObjectBase.dataset[type];

            return new MapObjectCreature(data.id, "map_obj/" + data.asset);
        }

        public MapObjectCreature(VoxelId id, string asset, bool useCache = false)
        {
            if (useCache)
            {
                SetupVoxelObjectFromString(id, asset, id.ToString(), true);
            }
            else
            {
                SetupVoxelObjectFromAsset(id, asset);
            }

            Initialize();

            // 当り判定グループ
            HitGroup = 0x0100;
        }
    }
}
