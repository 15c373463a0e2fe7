/*
 * Runs a wandering frog with three modes. From WAIT, once cnt runs out, it either turns toward a
 * random point or hops forward for one second. It then returns to WAIT with cnt at 0, so the next
 * choice happens on the following frame. Any damage signal kills it, reports its score to the
 * stage and deactivates it, and Activate calls Pop to place it again in popRange with full Hp.
 */
using System;
using Microsoft.Xna.Framework;
using VelroRa.HitTest;

namespace VelroRa.Character.Creature.Frog
{
    public class Frog : AutoCreature
    {
        enum MODE
        {
            WAIT, JUMP, TURN
        }

        private MODE mode;

        /// <summary>
        /// Point chosen in WAIT that TURN steers toward.
        /// </summary>
        private Vector3 targetPosition;

        /// <summary>
        /// World X/Y area where Pop picks spawn points.
        /// </summary>
        private Rectangle popRange;

        private int score;
        private float cnt;

        /// <summary>
        /// Id and Asset are read inside the Frog constructor, so overrides run before any derived
        /// constructor body and must not depend on what it sets.
        /// </summary>
        protected virtual VoxelId Id { get { return VoxelId.Frog; } }
        protected virtual string Asset { get { return "an/frog.txt"; } }

        public Frog(Rectangle range, int pts)
        {
            SetupVoxelObjectFromAsset(Id, Asset);
            Initialize();
            // Set after Initialize; CREATURE3 is the group that ControlCreature damages on
            // contact.
            this.HitGroup = Utils.RangeID.CREATURE3;
            popRange = range;
            this.score = pts;
            Pop();
        }

        public override void Initialize()
        {
            base.Initialize();
            SetAnimation(false);
            mode = MODE.WAIT;

            cnt = 0;
        }

        public override void Update(float dt)
        {
            if (!this.Pause)
            {
                if (this.cnt > 0)
                {
                    this.cnt -= dt;
                }
                // Horizontal velocity is cleared every frame; hops move through the per-frame Move
                // call instead.
                velocity.X = 0;
                velocity.Y = 0;
                switch (mode)
                {
                    case MODE.WAIT:
                        if (cnt <= 0)
                        {
                            // Probes a point 20 units ahead along the rotation's M12/-M22 axis. A
                            // true floor test there, or a 50% roll, chooses a turn instead of a
                            // hop.
                            Vector3 p = this.position;
                            p.X += this.rotation.M12 * 20;
                            p.Y += -this.rotation.M22 * 20;
                            if (Game1.instance.stage.HitTestFloor(p) || Game1.instance.rnd.NextDouble() < 0.5)
                            {
                                // The turn angle is uniform in [-π/2, π/2), and the target lies
                                // one Speed ahead on that heading. The turn gets |a| / TurnSpeed +
                                // 0.1 seconds, e.g. a = π/4 with TurnSpeed π gives 0.35 s.
                                float a = (float)(Game1.instance.rnd.NextDouble() - 0.5) * (float)Math.PI;
                                Matrix mat = Matrix.CreateRotationZ(angleZ + a);
                                targetPosition = this.position;
                                targetPosition.X += mat.M12 * this.Speed;
                                targetPosition.Y += -mat.M22 * this.Speed;
                                ChangeMode(MODE.TURN, Math.Abs(a) / this.TurnSpeed + 0.1f);
                            }
                            else
                            {
                                ChangeMode(MODE.JUMP, 1);
                            }
                        }
                        break;
                    case MODE.JUMP:
                        {
                            float forward = rotation.M12 * Speed;
                            float right = -rotation.M22 * Speed;
                            Move(forward, right, 0, dt);
                            if (cnt <= 0)
                            {
                                ChangeMode(MODE.WAIT);
                            }
                            break;
                        }
                    case MODE.TURN:
                        {
                            float targetAngle = Utils.GetVectorAngleZ(targetPosition - this.position, ref this.rotation);
                            // Turns at most TurnSpeed * dt per frame toward targetPosition.
                            float a = this.TurnSpeed * dt;
                            if (targetAngle > a)
                            {
                                targetAngle = a;
                            }
                            else if (targetAngle < -a)
                            {
                                targetAngle = -a;
                            }
                            Move(0, 0, targetAngle, dt);
                            if (cnt <= 0)
                            {
                                ChangeMode(MODE.WAIT);
                            }
                            break;
                        }
                }
                Fall(dt);
            }
            base.Update(dt);
        }

        public override void Activate()
        {
            base.Activate();
            Pop();
        }

        /// <summary>
        /// Any damage kills it outright, whatever the value. Setting Hp to 0 keeps a second hit
        /// from scoring twice.
        /// </summary>
        public override void Notify(SIGNAL signal, int value)
        {
            if (signal == SIGNAL.DEAL_DAMAGE && this.Hp > 0)
            {
                this.Hp = 0;
                this.Sound(SE_TYPE.DAMAGE);
                Explode(this.GetCenterPosition());
                Game1.instance.stage.Notify(StageBase.SIGNAL.ADD_SCORE, score);
                this.Deactivate();
            }
        }

        /// <summary>
        /// Falling below -20 deactivates it without any score.
        /// </summary>
        protected override bool Fall(float dt)
        {
            if (this.position.Z < -20)
            {
                this.Deactivate();
            }
            return base.Fall(dt);
        }

        protected virtual void Explode(Vector3 pos)
        {
            ObjExplosion.CreateObjExplosion(pos, Vector3.Zero, 20f, 30, 10, 49);
        }

        /// <summary>
        /// Tries up to 10 random positions and headings inside popRange and keeps the first where
        /// the floor test with this model returns false. If none does, the last try is used. Hp is
        /// then restored to Maxhp.
        /// </summary>
        void Pop()
        {
            Vector3 sp = Vector3.Zero;
            float a = 0;
            for (int i = 0; i < 10; i++)
            {
                sp.X = (float)(Game1.instance.rnd.NextDouble() * popRange.Width + popRange.X);
                sp.Y = (float)(Game1.instance.rnd.NextDouble() * popRange.Height + popRange.Y);
                a = (float)(Game1.instance.rnd.NextDouble() * Math.PI * 2);
                Matrix mat = Matrix.CreateRotationZ(a);
                if (!Game1.instance.stage.HitTestFloor(this, sp, mat))
                {
                    break;
                }
            }
            this.SetPosition(sp);
            this.SetAngle(a);
            this.UpdateTranslation();

            this.Hp = Maxhp;
        }

        private void ChangeMode(MODE m, float c = 0)
        {
            // Entering JUMP starts the hop animation.
            mode = m;
            cnt = c;
            if (mode == MODE.JUMP)
            {
                DoAnimation();
            }
        }
    }
}
