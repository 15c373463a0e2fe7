/*
 * Runs an autonomous team creature as a small state machine. Update counts cnt down each frame and
 * dispatches on mode: WAIT searches for a target and enters MOVE, MOVE walks via AutoMove and
 * switches to SHOOT when the target is in sight, SHOOT turns and fires, CRUSH plays a knockback,
 * and DEAD spins or sinks before exploding and respawning. HitCallBack and both Notify overloads
 * feed collisions and damage into the same mode and cnt fields through ChangeMode. Energy pays for
 * both ramming and shooting, with reload acting as a latch. Repop uses the spawn pose from
 * InitPosition and InitAngle, which stay at zero until those setters are called.
 */
using System;
using Microsoft.Xna.Framework;
using VelroRa.HitTest;

namespace VelroRa.Character.Creature
{
    public class BFCreature : AutoCreature
    {
        /// <summary>
        /// DEAD is sticky: ChangeMode never leaves it, and only Initialize (as called by Repop)
        /// sets mode back to WAIT.
        /// </summary>
        enum MODE
        {
            WAIT, MOVE, SHOOT, CRUSH, DEAD
        }

        public enum ANIM_TYPE
        {
            NORMAL, WATER
        }

        /// <summary>
        /// Energy spent per successful ram; SearchTarget also uses it as its count of random tries
        /// (10).
        /// </summary>
        const int ATTACK_ENERGY = 10;
        /// <summary>
        /// Seconds a knockback lasts, and also the per-second damping factor applied to the
        /// knockback velocity.
        /// </summary>
        const float CRUSH_COUNT = 0.5f;
        const float RADOR_RANGE = 1000;

        private int team;
        private int idx;
        private MODE mode;
        private ANIM_TYPE animType;
        private Vector3 initPosition;
        private float initAngle;
        /// <summary>
        /// Latch set when Energy falls below BulletEnergy and cleared only once Energy is back to
        /// half of EnergyMax; while set, MOVE will not enter SHOOT and SHOOT drops back to WAIT.
        /// </summary>
        private bool reload;
        /// <summary>
        /// Countdown in seconds for the current mode; Update subtracts dt only while it is
        /// positive, so it can end slightly below zero.
        /// </summary>
        private float cnt;

        public Vector3 InitPosition { set { initPosition = value; } }
        public float InitAngle { set { initAngle = value; } }

        /// <summary>
        /// Negative score reported to the stage on death, using integer division: Maxhp 200 gives
        /// -(100 + 1000) = -1100. A subclass returning 0 reports nothing.
        /// </summary>
        protected virtual int Score { get { return -(Maxhp / 2 + 1000); } }

        /// <summary>
        /// Both constructors store team, index and animation type before calling Initialize,
        /// because Initialize reads team to pick the hit groups.
        /// </summary>
        public BFCreature(int team, int no, string name, string str, ANIM_TYPE type)
        {
            SetupVoxelObjectFromString(VoxelId.ModelCreature, str, name);
            this.team = team;
            this.idx = no;
            this.animType = type;

            Initialize();
        }

        public BFCreature(int team, int no, VoxelId id, string asset, ANIM_TYPE type)
        {
            SetupVoxelObjectFromAsset(id, asset);
            this.team = team;
            this.idx = no;
            this.animType = type;

            Initialize();
        }

        public override void Initialize()
        {
            base.Initialize();
            // Team 0 is CREATURE1 and hurts CREATURE2; any other team value is the mirror image,
            // so each team treats only the other as an enemy.
            if (team == 0)
            {
                this.HitGroup = Utils.RangeID.CREATURE1;
                this.BulletHitGroup = Utils.RangeID.CREATURE2;
            }
            else
            {
                this.HitGroup = Utils.RangeID.CREATURE2;
                this.BulletHitGroup = Utils.RangeID.CREATURE1;
            }

            // Collides with both teams, so allies still bump each other, which HitCallBack turns
            // into a turn-away push.
            this.HitMask = Utils.RangeID.CREATURE1 + Utils.RangeID.CREATURE2;
            this.mode = MODE.WAIT;
            reload = false;
            cnt = 0;
        }

        public void Repop()
        {
            Initialize();
            this.SetPosition(initPosition);
            this.SetAngle(initAngle);
            this.UpdateTranslation();
        }

        /// <summary>
        /// Ignored while paused or dead. A zero-length offset is skipped, which also keeps
        /// Normalize away from a zero vector.
        /// </summary>
        public override bool HitCallBack(CreatureBase cb, HitTestChain tgt1, HitTestChain tgt2)
        {
            if (!this.Pause && this.Hp > 0)
            {
                Vector3 p = cb.GetPosition() - this.position;
                if (p.Length() > 0)
                {
                    // The ram below only counts when this angle against the current rotation lies
                    // inside |a| < π/4, a 90-degree cone.
                    float a = Utils.GetVectorAngleZ(p, ref this.rotation);
                    if (this.HitGroup != cb.HitGroup)
                    {
                        // A ram needs ATTACK_ENERGY in reserve. CalcDamage scales with current
                        // speed, so a creature standing still deals 0 and spends no energy.
                        if (this.Energy >= ATTACK_ENERGY && Math.Abs(a) < Math.PI / 4)
                        {
                            float ratio = 0;
                            int h = CalcDamage(cb, out ratio);
                            if (h > 0)
                            {
                                BoundingBox bb = tgt2.obj.HitTestBound.wholeBox.after;
                                Vector3 hp = (bb.Max + bb.Min) / 2;
                                cb.Notify(SIGNAL.FRAGMENT, hp, ratio);
                                cb.Notify(SIGNAL.DEAL_DAMAGE, h);
                                this.Energy -= ATTACK_ENERGY;
                            }
                        }
                    }
                    else
                    {
                        // Allied bump: a torque of π/4 with the opposite sign of a turns the
                        // creature away from its ally during the CRUSH that follows.
                        this.torque = (a < 0 ? 1 : -1) * (float)Math.PI / 4;
                    }

                    // Every accepted contact, from an enemy or an ally, pushes this creature
                    // straight away from the other at full Speed for CRUSH_COUNT seconds.
                    p.Normalize();
                    this.velocity = -p * this.Speed;
                    ChangeMode(MODE.CRUSH, CRUSH_COUNT);
                }
            }
            return true;
        }

        /// <summary>
        /// Ticks cnt, clears horizontal velocity and torque outside CRUSH, updates the reload
        /// latch, then runs the mode step unless Stay is set. base.Update runs last, paused or not.
        /// </summary>
        public override void Update(float dt)
        {
            if (!this.Pause)
            {
                if (this.cnt > 0)
                {
                    this.cnt -= dt;
                }
                if (this.mode != MODE.CRUSH)
                {
                    this.velocity.X = 0;
                    this.velocity.Y = 0;
                    this.torque = 0;
                }

                // Hysteresis example: with BulletEnergy 5 and EnergyMax 100, reload turns on below
                // 5 and stays on until Energy reaches 50. Between those bounds it keeps its
                // previous value.
                if (this.Energy < BulletEnergy)
                {
                    this.reload = true;
                }
                else if (this.Energy >= this.EnergyMax / 2)
                {
                    this.reload = false;
                }

                if (!this.Stay)
                {
                    CreatureBase target;
                    switch (mode)
                    {
                        case MODE.WAIT:
                            SearchTarget();
                            Fall(dt);
                            break;
                        case MODE.MOVE:
                            if (!AutoMove(dt))
                            {
                                ChangeMode(MODE.WAIT);
                            }
                            // Checked after AutoMove, so a visible target overrides the switch to
                            // WAIT in the same frame; the shot phase lasts up to 3 seconds.
                            if (!reload && NumWeapon > 0 && Energy >= BulletEnergy && TargetInSight(0))
                            {
                                ChangeMode(MODE.SHOOT, 3f);
                            }
                            Fall(dt);
                            break;
                        case MODE.SHOOT:
                            Status = STATUS.IDLE;
                            // The target is looked up again by TargetID every frame, so a missing
                            // or dead target ends the shot.
                            target = Game1.instance.stage.GetCreature(TargetID);
                            if (!reload && target != null && target.Hp > 0)
                            {
                                SetAim(target.GetCenterPosition());

                                // Turns at most TurnSpeed * dt per frame. thru is true when the
                                // remaining angle fits in one step; for example TurnSpeed π and dt
                                // 0.02 allow about 0.063 rad.
                                float targetAngle = Utils.GetVectorAngleZ(target.GetPosition() - this.position, ref this.rotation);
                                float a = this.TurnSpeed * dt;
                                bool thru = Math.Abs(targetAngle) <= a;
                                if (targetAngle > a)
                                {
                                    targetAngle = a;
                                }
                                else if (targetAngle < -a)
                                {
                                    targetAngle = -a;
                                }
                                Move(0, 0, targetAngle, dt);

                                if (thru || this.AimingYaw > 0)
                                {
                                    TriggerWeapon();
                                }
                            }
                            else 
                            {
                                // Zeroing cnt makes the check below return to WAIT in this same
                                // frame.
                                this.cnt = 0;
                            }
                            if (cnt <= 0)
                            {
                                ChangeMode(MODE.WAIT);
                            }
                            Fall(dt);
                            break;
                        case MODE.CRUSH:
                            {
                                // Knockback is scaled by (1 - 0.5 * dt) each frame, about 99.2% at
                                // dt 1/60. The torque from HitCallBack is applied as a per-frame
                                // turn.
                                float vx = velocity.X * (1 - CRUSH_COUNT * dt);
                                float vy = velocity.Y * (1 - CRUSH_COUNT * dt);
                                float t = this.torque * dt;
                                this.Move(vx, vy, t, dt);
                                this.Status = STATUS.BACK;
                                if (cnt <= 0)
                                {
                                    ChangeMode(MODE.WAIT);
                                }
                                Fall(dt);
                                break;
                            }
                        // DEAD lasts the cnt passed to ChangeMode: 1 second after lethal damage,
                        // or 0 after a fall, so a fall explodes on the next frame.
                        case MODE.DEAD:
                            switch (animType)
                            {
                                case ANIM_TYPE.NORMAL:
                                    // Spins at 4π rad/s, two full turns per second, wrapping
                                    // angleZ back by 2π once it passes π before rebuilding the
                                    // rotation.
                                    this.angleZ += 4 * (float)Math.PI * dt;
                                    if (this.angleZ > Math.PI)
                                    {
                                        this.angleZ -= (float)Math.PI * 2;
                                    }
                                    Matrix.CreateRotationZ(this.angleZ, out this.rotation);
                                    break;
                                case ANIM_TYPE.WATER:
                                    this.position.Z -= 10 * dt;
                                    break;
                            }

                            if (cnt <= 0)
                            {
                                ObjExplosion.CreateObjExplosion(this.position, Vector3.Zero, 50f, 100, 20, 3);
                                if (Score != 0)
                                {
                                    // Score goes to team index 0 for a CREATURE1 creature and 1
                                    // otherwise. Repop then revives the creature at its spawn
                                    // pose.
                                    int id = (this.HitGroup == Utils.RangeID.CREATURE1 ? 0 : 1);
                                    Game1.instance.stage.Notify(StageBase.SIGNAL.ADD_SCORE, Score, id);
                                }
                                Repop();
                            }
                            break;
                    }
                }
            }
            base.Update(dt);
        }

        /// <summary>
        /// Damage only counts while alive, and reaching 0 or less starts a 1-second DEAD. The stage
        /// is told of every hit with this creature's controller UID.
        /// </summary>
        public override void Notify(SIGNAL signal, int value)
        {
            if (signal == SIGNAL.DEAL_DAMAGE && Hp > 0)
            {
                this.Hp -= value;
                this.Sound(SE_TYPE.DAMAGE);
                if (this.Hp <= 0)
                {
                    ChangeMode(MODE.DEAD, 1);
                }
                Game1.instance.stage.Notify(StageBase.SIGNAL.CREATURE_DAMAGED, CreatureControllerUID);
            }
        }

        /// <summary>
        /// Ratio picks the explosion type: 7 from 0.9 up, 3 from 0.5 up, 33 below. (int)(10 *
        /// ratio) is passed as well, so ratio 0.75 gives type 3 and 7.
        /// </summary>
        public override void Notify(SIGNAL signal, Vector3 v, float ratio)
        {
            if (signal == SIGNAL.FRAGMENT && Hp > 0)
            {
                int tp;
                if (ratio >= 0.9f)
                {
                    tp = 7;
                }
                else if (ratio >= 0.5f)
                {
                    tp = 3;
                }
                else
                {
                    tp = 33;
                }
                ObjExplosion.CreateObjExplosion(v, Vector3.Zero, 10f, 20, (int)(10 * ratio), tp);
            }
        }

        /// <summary>
        /// Refuses to leave DEAD, so a late hit cannot revive the creature. Status is reset to IDLE
        /// in every case.
        /// </summary>
        private void ChangeMode(MODE m, float c = 0)
        {
            if (mode != MODE.DEAD)
            {
                mode = m;
                cnt = c;
            }
            this.Status = STATUS.IDLE;
        }

        /// <summary>
        /// Damage is Atp less a random 0–10%, times current speed over Speed, times def, where def
        /// is the sum of the component-wise AtkAttr * DefAttr. Example: Atp 100 with roll 0.5 gives
        /// 95; full speed gives 1; (1, 0.5, 0) * (1, 1, 1) gives def 1.5; (int)142.5 = 142. def is
        /// returned as the fragment ratio.
        /// </summary>
        private int CalcDamage(CreatureBase target, out float def)
        {
            float n = Atp - (float)(Game1.instance.rnd.NextDouble() * Atp / 10);
            float d = velocity.Length() / this.Speed;
            def = 0;
            Vector3 a = this.AtkAttr * target.DefAttr;
            def += a.X;
            def += a.Y;
            def += a.Z;
            return (int)(n * d * def);
        }

        /// <summary>
        /// Looks for an enemy in BulletHitGroup within RADOR_RANGE and picks a nearby wander point
        /// when there is none. Either way, MOVE runs for 3 seconds.
        /// </summary>
        void SearchTarget()
        {
            CreatureBase target = Game1.instance.stage.GetCreature(this.position, BFCreature.RADOR_RANGE, ref this.rotation, 0, this.BulletHitGroup);
            if (target == null)
            {
                Vector3 tp = this.position;
                for (int i = 0; i < ATTACK_ENERGY; i++)
                {
                    // Each try takes a heading within ±π/2 of angleZ and steps 30 units along the
                    // rotation's M12/-M22 axis. It then truncates to a 20-unit grid, so X 130
                    // becomes 120 and -35 becomes -20. The first point the stage contains wins;
                    // otherwise the last try is kept.
                    Matrix mat = Matrix.CreateRotationZ(this.angleZ + (float)(Game1.instance.rnd.NextDouble() * Math.PI - Math.PI / 2));
                    tp = this.position;
                    tp.X += mat.M12 * 20 * 1.5f;
                    tp.Y += -mat.M22 * 20 * 1.5f;
                    tp.X = (int)(tp.X / 20) * 20;
                    tp.Y = (int)(tp.Y / 20) * 20;
                    if (Game1.instance.stage.Contain(tp.X, tp.Y))
                    {
                        break;
                    }
                }
                this.TargetPosition = tp;
            }
            else
            {
                this.TargetID = target.CreatureControllerUID;
                this.TargetDistance = SizeY / 2;
            }
            ChangeMode(MODE.MOVE, 3);
        }

        /// <summary>
        /// True only when the target exists, is at a nonzero distance below AimingRange and lies
        /// within ±π/2 of the facing. The floor line test from this center must also hit nothing,
        /// or hit farther away than the target.
        /// </summary>
        protected override bool TargetInSight(int hitGroup = 0)
        {
            if (this.TargetID >= 0)
            {
                StageBase stage = Game1.instance.stage;
                CreatureBase target = stage.GetCreature(this.TargetID);
                if (target != null)
                {
                    Vector3 ap = target.GetPosition() - this.position;
                    float distance = ap.Length();
                    if (distance > 0)
                    {
                        if (distance < this.AimingRange)
                        {
                            float a = Utils.GetVectorAngleZ(ap, ref this.rotation);
                            if (Math.Abs(a) < Math.PI / 2)
                            {
                                Vector3 startPoint = this.GetCenterPosition();
                                Vector3 extends = new Vector3(1, this.AimingRange, 1);
                                Vector3 p;
                                if (!stage.HitTestFloorByLine(startPoint, this.angleZ + a, extends, out p))
                                {
                                    return true;
                                }
                                else if (distance < (p - startPoint).Length())
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Dropping below -20 kills it outright and enters DEAD with no delay before the base fall
        /// logic runs.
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
    }
}
