/*
 * Controls the player's runner. Its speed multiplier builds while no steering arrives and drops
 * while steering. It takes steering from PAD_CONTROL and boosts from APPLY_FORCE, and it shoots at
 * point targets in sight. A mode of RUN, CRUSH or DEAD, together with the countdown cnt, drives
 * Update, Draw and collisions. Hitting a field object crushes the runner for one second and deals
 * a quarter of Maxhp as damage. Death spins it for one second before the stage is told the game
 * has ended. padX is cleared after every Update, so input must arrive each frame.
 */
using System;
using Microsoft.Xna.Framework;
using VelroRa.HitTest;

namespace VelroRa.Character.Creature.Run
{
    public class RunCreature : CreatureBase
    {
        private const float CRUSH_COUNT = 1.0f;
        private const float DASH_COUNT = 1.0f;
        private const float MIN_ACCEL = 2.0f;
        private const float MAX_ACCEL = 4.0f;
        private const float DASH_ACCEL = 8.0f;

        private enum MODE
        {
            RUN,
            CRUSH,
            DEAD
        }

        private MODE mode;
        private float padX;
        private float accel;
        private float dash;
        private float cnt;

        /// <summary>
        /// Maps the 2 to 4 range onto 0..1, e.g. accel 3 gives 0.5; a dash sets accel to 8 times
        /// v.Y, so this can exceed 1.
        /// </summary>
        public float Accel => (accel - 2f) / 2f;
        public float Dash => dash;

        public override float Speed => base.Speed * accel;
        public override float TurnSpeed => base.TurnSpeed * 2.0f;
        public override float EnergyResource => base.EnergyResource * 10.0f;
        public override float WeaponCooldown => 0.3f;
        public override float AimingRange => 400.0f;
        public override float BulletSpeed => 200.0f;
        public override float BulletLife => 5.0f;

        public RunCreature(string name, string str)
        {
            SetupVoxelObjectFromString(VoxelId.ModelCreature, str, name, false);

            Initialize();
        }

        public override void Initialize()
        {
            base.Initialize();

            HitGroup = (int)HitTestGroup.PLAYER1;
            BulletHitGroup = (int)HitTestGroup.FIELDOBJECT | (int)HitTestGroup.POINT;
            HitMask = (int)HitTestGroup.FIELDOBJECT | (int)HitTestGroup.POINT;

            mode = MODE.RUN;
            accel = MIN_ACCEL;
            cnt = 0f;

            // Each Initialize puts the runner back at the origin facing Pi.
            SetPosition(Vector3.Zero);
            SetAngle((float)Math.PI);
            UpdateTranslation();
        }

        public override bool HitCallBack(CreatureBase cb, HitTestChain tgt1, HitTestChain tgt2)
        {
            // Collisions count only in RUN, so a crushed or dead runner passes through; the method
            // returns true in every case.
            if (!Pause && mode == MODE.RUN)
            {
                switch(cb.HitGroup)
                {
                    case (int)HitTestGroup.FIELDOBJECT:
                        Crush();
                        break;

                    case (int)HitTestGroup.POINT:
                        cb.Notify(SIGNAL.DEAL_DAMAGE, Atp);
                        break;
                }
            }

            return true;
        }

        public override void Update(float dt)
        {
            if (!Pause)
            {
                if (cnt > 0)
                {
                    cnt -= dt;
                }

                // Horizontal velocity is cleared each frame except while crushed.
                if (mode != MODE.CRUSH)
                {
                    velocity.X = 0f;
                    velocity.Y = 0f;
                }

                if (Stay)
                {
                    Move(padX, 0, 0, dt);
                }
                else
                {
                    switch (mode)
                    {
                        case MODE.RUN:
                        case MODE.CRUSH:
                            {
                                // While a dash lasts, accel is held. After that, and only on the
                                // ground (Z below 1), steering lowers it by Breaking/2 per second
                                // and no steering raises it by base.Speed/20 per second.
                                if (dash > 0)
                                {
                                    dash -= dt;
                                }
                                else if(position.Z < 1)
                                {
                                    if(padX < 0 || padX > 0)
                                    {
                                        accel -= Breaking / 2f * dt;
                                    }
                                    else
                                    {
                                        accel += base.Speed / 20f * dt;
                                    }

                                    // The clamp also ends a dash boost: an accel of 8 falls
                                    // straight to 4 on the first grounded frame after dash runs
                                    // out.
                                    if (accel < MIN_ACCEL)
                                    {
                                        accel = MIN_ACCEL;
                                    }
                                    else if (accel > MAX_ACCEL)
                                    {
                                        accel = MAX_ACCEL;
                                    }
                                }

                                Move(padX, 0, 0, dt);

                                if(padX < 0)
                                {
                                    Status = STATUS.TURN_LEFT;
                                }
                                else if(padX > 0)
                                {
                                    Status = STATUS.TURN_RIGHT;
                                }
                                else
                                {
                                    Status = STATUS.RUN;
                                }

                                // CRUSH overrides the status to IDLE and returns to RUN once its
                                // one-second timer has run out.
                                if (mode == MODE.CRUSH)
                                {
                                    Status = STATUS.IDLE;

                                    if (cnt <= 0)
                                    {
                                        ChangeMode(MODE.RUN);
                                    }
                                }
                                else if(NumWeapon > 0 && Energy >= BulletEnergy)
                                {
                                    // 狙った
                                    if (TargetInSight((int)HitTestGroup.POINT))
                                    {
                                        // 狙い撃つ準備
                                        TriggerWeapon();
                                    }
                                }
                            }
                            break;

                        case MODE.DEAD:
                            {
                                Status = STATUS.IDLE;
                                // Spins two full turns per second, wrapping the angle back below
                                // Pi.
                                angleZ += MathHelper.TwoPi * 2f * dt;
                                if (angleZ > Math.PI)
                                {
                                    angleZ -= MathHelper.TwoPi;
                                }
                                Matrix.CreateRotationZ(angleZ, out rotation);

                                // Runs once: setting Pause stops this block on later frames,
                                // though base.Update still runs.
                                if (cnt <= 0)
                                {
                                    ObjExplosion.CreateObjExplosion(position, Vector3.Zero, 50f, 100f, 20, 3);
                                    Game1.instance.stage.Notify(StageBase.SIGNAL.GAME_END);
                                    Pause = true;
                                }
                            }
                            break;
                    }
                }

                // 重力
                Fall(dt);
            }

            base.Update(dt);

            // Steering is one-frame input; without a new PAD_CONTROL each frame the runner goes
            // straight and speeds up.
            padX = 0f;
        }

        public override void Draw()
        {
            if (mode == MODE.DEAD && cnt <= 0f)
            {
                return;
            }
            else if(mode == MODE.CRUSH && (int)(cnt * 10f) % 2 == 0)
            {
                return;
            }

            base.Draw();
        }

        public override void Notify(SIGNAL signal, int value)
        {
            if (signal == SIGNAL.DEAL_DAMAGE && Hp > 0)
            {
                Hp -= value;
                Sound(SE_TYPE.DAMAGE);

                // A fatal hit starts a one-second death timer.
                if (Hp <= 0)
                {
                    // しんだ
                    ChangeMode(MODE.DEAD, 1f);
                }
            }
        }

        public override void Notify(SIGNAL signal, Vector3 v, float ratio)
        {
            if (signal == SIGNAL.FRAGMENT && Hp > 0)
            {
                ObjExplosion.CreateObjExplosion(v, Vector3.Zero, 10f, 20f, 5, 3);
            }
        }

        public override void Notify(SIGNAL signal, Vector3 v)
        {
            switch (signal)
            {
                case SIGNAL.APPLY_FORCE:
                    if (v.Z > 0)    // スプリング
                    {
                        velocity.Z += v.Z;
                        // Raises the runner by one unit along with the upward push.
                        position.Z += 1f;
                    }
                    if (v.Y > 0)    // 加速度（ダッシュ）
                    {
                        dash = DASH_COUNT;
                        accel = DASH_ACCEL * v.Y;
                    }
                    break;

                case SIGNAL.PAD_CONTROL:        // 入力を受け取る
                    // Scales stick X into a lateral speed; with a base TurnSpeed of Pi, v.X 0.5
                    // gives 0.5 × 30 × 2Pi / Pi = 30.
                    padX = v.X * 30f * TurnSpeed / MathHelper.Pi;
                    break;
            }
        }

        protected override bool Fall(float dt)
        {
            // Falling below -20 kills at once with a zero timer, so the next DEAD update explodes
            // and ends the game.
            if (GetCenterPosition().Z < -20f)
            {
                Hp = 0;
                ChangeMode(MODE.DEAD);
            }

            return base.Fall(dt);
        }

        private void ChangeMode(MODE m, float c = 0f)
        {
            // DEAD is final: once set, no later mode change or timer reset applies.
            if (mode != MODE.DEAD)
            {
                mode = m;
                cnt = c;
            }
        }

        private void Crush()
        {
            // Ignored when dead or already crushed, so an obstacle contact damages the runner once
            // per crush.
            if (Hp > 0 && mode != MODE.CRUSH)
            {
                accel = MIN_ACCEL;

                Sound(SE_TYPE.DAMAGE);

                // CRUSH is entered before the damage so that a fatal crush still ends in DEAD,
                // since DEAD overrides later changes; damage is Maxhp / 4 in integer division,
                // e.g. 10 gives 2.
                ChangeMode(MODE.CRUSH, CRUSH_COUNT);
                Notify(SIGNAL.DEAL_DAMAGE, Maxhp / 4);
            }
        }
    }
}
