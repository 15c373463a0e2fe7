/*
 * Runs a creature that stands still until Stay is cleared, then walks to target points with
 * AutoMove. When AutoMove returns false, there is a 50% chance of picking a new point: a follower
 * copies its Leader's TargetPosition, and a creature without a Leader picks a random point. Any
 * contact pushes it away into CRUSH for half a second. Falling below -20 drops it back in from
 * height 100.
 */
using System;
using Microsoft.Xna.Framework;
using VelroRa.HitTest;

namespace VelroRa.Character.Creature
{
    class GardenCreature : AutoCreature
    {
        const float CRUSH_COUNT = 0.5f;

        enum MODE
        {
            MOVE, CRUSH
        }

        /// <summary>
        /// Initialize clears Leader, so it must be assigned after construction and after any later
        /// Initialize.
        /// </summary>
        public GardenCreature Leader { set; get; }

        private MODE mode;

        float cnt;

        public GardenCreature(string name, string str)
        {
            SetupVoxelObjectFromString(VoxelId.ModelCreature, str, name);

            Initialize();
            Name = name;
        }

        public override void Initialize()
        {
            base.Initialize();
            this.HitGroup = Utils.RangeID.CREATURE1;
            this.HitMask = Utils.RangeID.CREATURE1 + Utils.RangeID.CREATURE2;

            this.Leader = null;
            // Starts standing still; MOVE does nothing until Stay is cleared, though knockback
            // still runs.
            this.Stay = true;

            mode = MODE.MOVE;

            cnt = 0;
        }

        public override bool HitCallBack(CreatureBase cb, HitTestChain tgt1, HitTestChain tgt2)
        {
            if (!this.Pause)
            {
                Vector3 v = cb.GetPosition() - this.position;
                if (v.Length() > 0)
                {
                    Crush(v);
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

                if (mode != MODE.CRUSH)
                {
                    this.velocity.X = 0;
                    this.velocity.Y = 0;
                }
                switch (mode)
                {
                    case MODE.MOVE:
                        // Whenever AutoMove returns false there is a 50% chance of a new target;
                        // otherwise it tries again next frame.
                        if (!this.Stay && !AutoMove(dt))
                        {
                            {
                                if (Game1.instance.rnd.NextDouble() < 0.5)
                                {
                                    if (this.Leader != null)
                                    {
                                        this.TargetPosition = this.Leader.TargetPosition;
                                    }
                                    else
                                    {
                                        // Random point 5 to 10 Speed-lengths away.
                                        SetRandomTargetPosition(5);
                                    }
                                }
                            }
                        }
                        Fall(dt);
                        break;
                    case MODE.CRUSH:
                        {
                            // Knockback is damped by (1 - 0.5 * dt) per frame, with no turning.
                            float vx = velocity.X * (1 - CRUSH_COUNT * dt);
                            float vy = velocity.Y * (1 - CRUSH_COUNT * dt);
                            this.Move(vx, vy, 0, dt);
                            this.Status = STATUS.BACK;
                            if (cnt <= 0)
                            {
                                ChangeMode(MODE.MOVE);
                            }
                            Fall(dt);
                            break;
                        }
                }
            }
            base.Update(dt);
        }

        protected override bool Fall(float dt)
        {
            // Below -20 it is put back at height 100 with vertical velocity cleared.
            if (this.position.Z < -20)
            {
                this.velocity.Z = 0;
                this.position.Z = 100;
            }
            return base.Fall(dt);
        }

        private void ChangeMode(MODE m, float c = 0)
        {
            mode = m;
            cnt = c;
            this.Status = STATUS.IDLE;
        }

        /// <summary>
        /// Pushes away from the other creature at full Speed, and the damage sound only plays when
        /// not already in CRUSH. A follower also picks a random point 1 to 2 Speed-lengths away
        /// instead of its Leader's target.
        /// </summary>
        void Crush(Vector3 vec)
        {
            vec.Normalize();
            this.velocity = -vec * this.Speed;
            if (mode != MODE.CRUSH)
            {
                Sound(SE_TYPE.DAMAGE);
            }
            if (this.Leader != null)
            {
                SetRandomTargetPosition(1);
            }
            ChangeMode(MODE.CRUSH, CRUSH_COUNT);
        }

        /// <summary>
        /// Makes up to 10 tries, each with a random angle, a radius of d to 2d times Speed and Z
        /// set to 0. The first point the stage contains wins; otherwise the last try is kept.
        /// Example: d 5 and Speed 10 give 50 to 100 units.
        /// </summary>
        void SetRandomTargetPosition(float d)
        {
            Vector3 tp = this.position;
            for (int i = 0; i < 10; i++)
            {
                float a = (float)(Game1.instance.rnd.NextDouble() * Math.PI * 2);
                float r = (float)(Game1.instance.rnd.NextDouble() * d + d);
                tp = this.position;
                tp.X += (float)Math.Cos(a) * this.Speed * r;
                tp.Y += (float)Math.Sin(a) * this.Speed * r;
                tp.Z = 0;
                if (Game1.instance.stage.Contain(tp.X, tp.Y))
                {
                    break;
                }
            }
            this.TargetPosition = tp;
        }
    }
}
