/*
 * Extends PointCreature with a weapon whose cooldown is the wait passed in. It fires either
 * without condition (FIX) or only when TargetInSight accepts CREATURE1 | CREATURE2 (AIM), and only
 * once its Y position reaches 60.
 */
using System;
using Microsoft.Xna.Framework;
using VelroRa.HitTest;

namespace VelroRa.Character.Creature.Run
{
    public class Shooter : PointCreature
    {
        private ShootType shootType;

        private float shootInterval;

        public override float EnergyResource { get { return base.EnergyResource * 10; } }
        public override float WeaponCooldown { get { return shootInterval; } }
        public override float AimingRange { get { return 400; } }
        public override float AimingYaw { get { return (float)Math.PI / 2; } }
        /// <summary>
        /// Zero bullet cost, so Energy never limits its firing.
        /// </summary>
        public override float BulletEnergy { get { return 0; } }
        /// <summary>
        /// Speed is 30 for a parabolic weapon and 60 otherwise, minus this creature's own Y
        /// velocity, e.g. velocity.Y 20 gives 40 for a straight shot.
        /// </summary>
        public override float BulletSpeed { get { return (ParabolicWeapon > 0 ? 30 : 60) - velocity.Y; } }
        public override float BulletLife { get { return 5; } }

        public Shooter(VoxelId id, string asset, int pts, MoveType move, float speed, ShootType shoot, float wait, bool useCache = false) : base(id, asset, pts, move, speed, useCache)
        {
            this.shootType = shoot;
            this.shootInterval = wait;
        }

        protected override void Action(float dt)
        {
            // No shots until Y is at least 60, and only when a weapon is fitted.
            if (NumWeapon > 0 && this.position.Y >= 60)
            {
                switch (shootType)
                {
                    case ShootType.FIX:
                        TriggerWeapon();
                        break;
                    case ShootType.AIM:
                        if (this.TargetInSight(Utils.RangeID.CREATURE1 | Utils.RangeID.CREATURE2))
                        {
                            TriggerWeapon();
                        }
                        break;
                }
            }
        }
    }
}
