/*
 * Makes a frog that moves twice as fast, turns five times faster, uses its own model and leaves a
 * larger explosion, with all other behavior inherited from Frog.
 */
using Microsoft.Xna.Framework;

namespace VelroRa.Character.Creature.Frog
{
    public class FrogGold : Frog
    {
        public override float Speed { get { return base.Speed * 2; } }
        public override float TurnSpeed { get { return base.TurnSpeed * 5; } }

        /// <summary>
        /// Read by the Frog constructor, so these overrides must return fixed values.
        /// </summary>
        protected override VoxelId Id { get { return VoxelId.FrogGold; } }
        protected override string Asset { get { return "an/frog_gold.txt"; } }

        public FrogGold(Rectangle range, int pts) : base(range, pts)
        {
        }

        protected override void Explode(Vector3 pos)
        {
            ObjExplosion.CreateObjExplosion(pos, Vector3.Zero, 30f, 50, 30, 5);
        }
    }
}
