/*
 * Defines a BFCreature on team 1 with index 0 and a fixed model. Its Score of 0 means its death
 * adds nothing to the stage score, and it aims with a tolerance of π/4.
 */
using System;
using Microsoft.Xna.Framework;

namespace VelroRa.Character.Creature.Frog
{
    public class Tank : BFCreature
    {
        protected override int Score { get { return 0; } }
        public override float AimingTolerance { get { return (float)(Math.PI / 4); } }

        public Tank() : base(1, 0, VoxelId.ProductionModel1, "tank.txt", ANIM_TYPE.NORMAL)
        {
        }
    }
}
