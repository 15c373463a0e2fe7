/*
 * Implements score targets that move by a MoveType pattern, die on the first damage signal and
 * report their points to the stage. Update calls Move, then the Action hook for subclasses, then
 * the base update. Move positions the creature and then rebuilds velocity from that frame's
 * displacement. Activate restores full Hp, and the damage notify zeroes it, spawns score text and
 * an explosion, adds the score and deactivates, so a target pays out once per activation.
 */
using System;
using Microsoft.Xna.Framework;
using VelroRa.HitTest;

namespace VelroRa.Character.Creature.Run
{
    public class PointCreature : CreatureBase
    {
        private MoveType moveType;
        private float speedRatio;
        private Vector3 prevPos;
        private Vector3 direction;

        protected int score;

        public override float Speed => base.Speed * speedRatio;
        public override float TurnSpeed => base.TurnSpeed * speedRatio;

        public PointCreature(VoxelId id, string asset, int pts, MoveType move = MoveType.FIX, float speed = 2.0f, bool useCache = false)
        {
            if (useCache)
            {
                SetupVoxelObjectFromString(id, asset, id.ToString(), true);
            }
            else
            {
                SetupVoxelObjectFromAsset(id, asset);
            }

            score = pts;
            moveType = move;
            speedRatio = speed;

            Initialize();

            // 当り判定グループ
            HitGroup = 0x1000;
            // 0x0d00 is FIELDOBJECT, PLAYER1 and PLAYER2 combined from HitTestGroup, leaving out
            // ENEMY.
            BulletHitGroup = 0x0d00;
        }

        public override void Initialize()
        {
            base.Initialize();

            direction = Vector3.Zero;
            // Only X is randomized to +1 or -1; Y stays 0, so SIDESTEP never moves vertically.
            direction.X = (Game1.instance.rnd.NextDouble() < 0.5f) ? +1f : -1;
        }

        public override void Update(float dt)
        {
            // Inactive targets skip even the base update; paused ones still run it but do not move
            // or act.
            if (!Active)
            {
                return;
            }
            else if (!Pause)
            {
                Move(dt);
                Action(dt);
            }

            base.Update(dt);
        }

        protected void Move(float dt)
        {
            velocity.X = 0f;
            velocity.Y = 0f;
            switch(moveType)
            {
                // DIVE never moves the target: it shows it with RUN status below Y 200 and hides
                // it as IDLE at 200 or above.
                case MoveType.DIVE:
                    {
                        // バウンスする
                        if(position.Y < 200f)
                        {
                            Stealth = false;
                            Status = STATUS.RUN;
                        }
                        else
                        {
                            Stealth = true;
                            Status = STATUS.IDLE;
                        }
                    }
                    break;

                case MoveType.RECIPRO:
                case MoveType.FLYING:
                    {
                        // 向きを変える
                        var stage = Game1.instance.stage;
                        // Reverses within 10 units of the floor range's left or right edge, but
                        // only while heading toward that edge, so it does not flip back every
                        // frame inside the margin.
                        if ((direction.X < 0f && position.X < (stage.FloorMapRange.X + 10)) || (direction.X > 0f && position.X > (stage.FloorMapRange.X + stage.FloorMapRange.Width - 10)))
                        {
                            direction.X = -direction.X;
                        }

                        float rt = GetAngleZ();
                        // Turns toward straight left or right at TurnSpeed per second and clamps
                        // to exactly ±PiOver2 so these equality tests end the turn, e.g. rt 1.5
                        // plus a 0.2 step gives 1.7, clamped to about 1.571.
                        if (direction.X < 0f && rt != -MathHelper.PiOver2)
                        {
                            rt -= TurnSpeed * dt;
                            if (rt < -MathHelper.PiOver2)
                            {
                                rt = -MathHelper.PiOver2;    // 真左を向いた
                            }

                            SetAngle(rt);
                        }
                        else if (direction.X > 0f && rt != +MathHelper.PiOver2)
                        {
                            rt += TurnSpeed * dt;
                            if (rt > MathHelper.PiOver2)
                            {
                                rt = +MathHelper.PiOver2;    // 真右を向いた
                            }

                            SetAngle(rt);
                        }
                        else
                        {
                            // Moves only once fully turned, along the facing read from the
                            // rotation matrix.
                            float x = rotation.M12 * Speed;
                            float y = -rotation.M22 * Speed;

                            Move(x, y, 0, dt);
                        }
                    }
                    break;

                case MoveType.SIDESTEP:
                    {
                        // 向きは変えない
                        var stage = Game1.instance.stage;
                        if ((direction.X < 0f && position.X < (stage.FloorMapRange.X + 10)) || (direction.X > 0f && position.X > (stage.FloorMapRange.X + stage.FloorMapRange.Width - 10)))
                        {
                            direction.X = -direction.X;
                        }

                        float x = direction.X * Speed;
                        float y = direction.Y * Speed;

                        Move(x, y, 0, dt);
                    }
                    break;

                case MoveType.FIX:
                    break;

                case MoveType.FLOAT:
                    break;
            }

            // Velocity comes from the frame's real displacement, which Notify also uses as the
            // explosion direction.
            velocity = (position - prevPos) / dt;
            prevPos = position;
        }

        /// <summary>
        /// Runs after Move on each active, unpaused frame; empty here for subclasses to fill.
        /// </summary>
        protected virtual void Action(float dt) {}

        public override void Activate()
        {
            base.Activate();

            Hp = Maxhp;

            UpdateTranslation();
        }

        /// <summary>
        /// Any damage is fatal: Hp drops to 0, so later hits are ignored and the score is sent once
        /// until Activate refills Hp.
        /// </summary>
        public override void Notify(SIGNAL signal, int value)
        {
            // ダメージ
            if (signal == SIGNAL.DEAL_DAMAGE && Hp > 0)
            {
                Hp = 0;
                Sound(SE_TYPE.DAMAGE);

                Explode(position - prevPos);

                // ステージに通知する
                Game1.instance.stage.Notify(StageBase.SIGNAL.ADD_SCORE, score);

                Deactivate();
            }
        }

        /// <summary>
        /// The score text is placed 10 units above the position; subclasses can override the whole
        /// effect.
        /// </summary>
        protected virtual void Explode(Vector3 vec)
        {
            var ptext = position;
            ptext.Z += 10f;

            ObjText.CreateObjText(ptext, score.ToString(), Color.Gold, 4f, false);
            ObjExplosion.CreateObjExplosion(GetCenterPosition(), vec, 20f, 30f, 5, 5);
        }
    }
}
