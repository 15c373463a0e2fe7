/*
 * Flame effect creature loaded from a voxel asset and placed by grid cell; it counts its lifetime
 * down by dt and deactivates at zero, while a starting time of zero or less never expires.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa
{
    class RgFlame : CreatureBase
    {
        private float flameTime;

        ///---- -=[ψωψ]=-

        public RgFlame(float time)
        {
            SetupVoxelObjectFromAsset(VoxelId.ModelCreature, "rg/flame.txt", 0);
            Initialize();
            flameTime = time;
        }
        
        public void SetRowCol(int row, int col)
        {
            // Each cell is 20 units: row 2, col 3 gives position (60, 40).
            SetPosition(col * 20.0f, row * 20.0f);
        }



//------------------------------ - =[ψωψ]= - --------------------
        
        public override void Update(float dt)
        {
            base.Update(dt);
            if (flameTime > 0.0f)
            {
                if ((flameTime -= dt) <= 0.0f)
                {
                    Deactivate();
                    flameTime = 0.0f;
                }
            }
        }
    }
}
