/*
 * Drives a creature that keeps walking forward along its facing and steers through PAD_CONTROL
 * signals. Notify stores the pad's turn rate in padTurn, and Update applies it for one frame and
 * then clears it, so steering lasts only while signals keep arriving. Contact with a CREATURE3
 * creature deals Atp damage to it, while other contacts and damage taken start a short CRUSH
 * knockback. At 0 Hp it spins for 1 second, then explodes, stops being drawn and tells the stage
 * the game has ended.
 */
using System;
using Microsoft.Xna.Framework;
using VelroRa.HitTest;

namespace VelroRa.Character.Creature.Frog
{
    public class ControlCreature : CreatureBase
    {
        const float CRUSH_COUNT = 0.5f;

        enum MODE
        {
            WAIT, CRUSH, DEAD
        }

        /// <summary>
        /// WAIT is the normal driving state; ChangeMode cannot leave DEAD.
        /// </summary>
        MODE mode;

        /// <summary>
        /// Turn rate from the last PAD_CONTROL signal, used once and reset to 0 at the end of each
        /// Update.
        /// </summary>
        float padTurn;

        float cnt;

        public override float Speed { get { return base.Speed * 1.5f; } }
        public override float TurnSpeed { get { return base.TurnSpeed * 0.5f; } }
        public override float EnergyResource { get { return base.EnergyResource * 10; } }
        public override float WeaponCooldown { get { return 0.3f; } }
        public override float AimingRange { get { return 200; } }
        public override float BulletSpeed { get { return 200; } }

        public ControlCreature(string name, string str)
        {
            SetupVoxelObjectFromString(VoxelId.ModelCreature, str, name);

            Initialize();
            this.HitGroup = Utils.RangeID.CREATURE1;
            BulletHitGroup = Utils.RangeID.CREATURE2 | Utils.RangeID.CREATURE3;
            HitMask = Utils.RangeID.CREATURE2 | Utils.RangeID.CREATURE3;
        }

        /// <summary>
        /// Every Initialize puts it back at the origin, facing π.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            mode = MODE.WAIT;
            cnt = 0;
            this.SetPosition(Vector3.Zero);
            this.SetAngle((float)Math.PI);
            this.UpdateTranslation();
        }

        public override bool HitCallBack(CreatureBase cb, HitTestChain tgt1, HitTestChain tgt2)
        {
            if (!this.Pause && this.Hp > 0)
            {
                Vector3 p = cb.GetPosition() - this.position;
                // Z is dropped, so only the horizontal separation sets the knockback direction.
                p.Z = 0;
                if (p.Length() > 0)
                {
                    int hg = cb.HitGroup;
                    // Only a creature whose group is exactly CREATURE3 takes contact damage; any
                    // other group pushes this creature back at twice Speed.
                    if (hg == Utils.RangeID.CREATURE3)
                    {
                        cb.Notify(SIGNAL.DEAL_DAMAGE, Atp);
                    }
                    else
                    {
                        p.Normalize();
                        this.velocity = -p * this.Speed * 2;
                        ChangeMode(MODE.CRUSH, CRUSH_COUNT);
                    }
                }
            }
            return true;
        }

        public override void Update(float dt)
        {
            if (!this.Pause)
            {
                if (this.cnt > 0)
                {
                    this.cnt -= dt;
                }
                // Horizontal velocity is cleared outside CRUSH, so WAIT movement comes only from
                // the forward term below.
                if (this.mode != MODE.CRUSH)
                {
                    this.velocity.X = 0;
                    this.velocity.Y = 0;
                }

                float forward = 0;
                float right = 0;
                float t = this.padTurn * dt;
                // With Stay set it can only turn in place, and only when there is pad input.
                if (this.Stay)
                {
                    if (t != 0)
                    {
                        this.Move(forward, right, t, dt);
                    }
                }
                else
                {
                    switch (mode)
                    {
                        case MODE.WAIT:
                            // Always moves at full Speed along the rotation's M12/-M22 axis while
                            // turning by the pad amount.
                            forward = this.rotation.M12 * this.Speed;
                            right = -this.rotation.M22 * this.Speed;
                            Move(forward, right, t, dt);
                            // Fires automatically when TargetInSight accepts a CREATURE3 target, a
                            // weapon exists and Energy covers one bullet.
                            if (NumWeapon > 0 && Energy >= BulletEnergy && TargetInSight(Utils.RangeID.CREATURE3))
                            {
                                this.TriggerWeapon();
                            }
                            break;
                        case MODE.CRUSH:
                            // Knockback is damped by (1 - 0.5 * dt) per frame, and pad turning
                            // still applies.
                            forward = velocity.X * (1 - CRUSH_COUNT * dt);
                            right = velocity.Y * (1 - CRUSH_COUNT * dt);
                            Move(forward, right, t, dt);
                            this.Status = STATUS.BACK;
                            if (cnt <= 0)
                            {
                                ChangeMode(MODE.WAIT);
                            }
                            break;
                        case MODE.DEAD:
                            this.Status = STATUS.IDLE;
                            this.angleZ += 4 * (float)Math.PI * dt;
                            if (this.angleZ > Math.PI)
                            {
                                this.angleZ -= (float)Math.PI * 2;
                            }
                            Matrix.CreateRotationZ(this.angleZ, out this.rotation);
                            if (cnt <= 0)
                            {
                                ObjExplosion.CreateObjExplosion(this.position, Vector3.Zero, 50f, 100, 20, 3);
                                Game1.instance.stage.Notify(StageBase.SIGNAL.GAME_END);
                            }
                            break;
                    }
                }
                // Fall runs even when Stay is set.
                this.Fall(dt);
            }
            base.Update(dt);
            padTurn = 0;
        }

        /// <summary>
        /// Stops drawing once DEAD has finished its countdown.
        /// </summary>
        public override void Draw()
        {
            if (this.mode != MODE.DEAD || this.cnt > 0)
            {
                base.Draw();
            }
        }

        public override void Notify(SIGNAL signal, int value)
        {
            // Damage is ignored during CRUSH, which gives a 0.5-second window without damage after
            // each hit or bump.
            if (signal == SIGNAL.DEAL_DAMAGE && this.Hp > 0 && mode != MODE.CRUSH)
            {
                this.Hp -= value;
                ObjExplosion.CreateObjExplosion(this.GetCenterPosition(), Vector3.Zero, 10f, 20, 10, 7);
                this.Sound(SE_TYPE.DAMAGE);
                if (this.Hp > 0)
                {
                    ChangeMode(MODE.CRUSH, CRUSH_COUNT);
                }
                else
                {
                    ChangeMode(MODE.DEAD, 1);
                }
            }
        }

        public override void Notify(SIGNAL signal, Vector3 v)
        {
            if (signal == SIGNAL.PAD_CONTROL)
            {
                // Pad X is negated and scaled by TurnSpeed: X 1 with TurnSpeed 2 gives -2 rad/s.
                padTurn = -v.X * TurnSpeed;
            }
        }

        /// <summary>
        /// Falling below -20 kills it and starts DEAD with no delay.
        /// </summary>
        protected override bool Fall(float dt)
        {
            if (this.GetCenterPosition().Z < -20)
            {
                this.Hp = 0;
                ChangeMode(MODE.DEAD, 0);
            }
            return base.Fall(dt);
        }

        private void ChangeMode(MODE m, float c = 0)
        {
            if (mode != MODE.DEAD)
            {
                mode = m;
                cnt = c;
            }
        }
    }
}
