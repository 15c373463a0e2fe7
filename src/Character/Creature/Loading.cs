/*
 * Shows the loading voxel model as a plain creature with no behavior of its own.
 */
using Microsoft.Xna.Framework;

namespace VelroRa.Character.Creature
{
    public class Loading : CreatureBase
    {
        public Loading()
        {
            SetupVoxelObjectFromAsset(VoxelId.Loading, "loading.txt");
            Initialize();
        }
    }
}
