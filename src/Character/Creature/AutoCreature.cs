/*
 * Steers a creature toward a goal within a time limit. The goal is either another creature, looked
 * up by ID on each frame, or a fixed point. The TargetID and TargetPosition setters arm a pursuit,
 * and subclasses then call AutoMove once per frame. AutoMove counts down the limit, refreshes the
 * goal and asks CheckFront whether the way ahead is clear. CheckFront probes the stage ahead and
 * to the sides, switching a wall-following mode on and off, and returns a steering angle that
 * AutoMove caps by TurnSpeed before calling Move.
 */
using System;
using Microsoft.Xna.Framework;


namespace VelroRa.Character.Creature
{
	public abstract class AutoCreature : CreatureBase
	{
		/// <summary>
		/// goTarget arms AutoMove. pivotTurn means turning in place without advancing. alongWall
		/// and alongSide (+1 or -1, the side the obstacle is on) carry wall-following between
		/// frames. wait is the remaining time budget, reduced by dt.
		/// </summary>
		private bool goTarget;
		private bool pivotTurn;
		private bool alongWall;
		private float alongSide;
		private float wait;

		private int targetID;
		private Vector3 targetPosition;
		private float targetDistance;

		//------


		public override void Initialize()
		{
			base.Initialize();
			targetID = -1;
			goTarget = false;
			pivotTurn = false;
			alongWall = false;
			wait = 0;
		}

		// PlayerTarget
		public int TargetID
		{
			get { return targetID; }
			set
			{
				targetID = value;
				// The arrival radius is body length plus 10. AutoMove lowers wait before it checks
				// arrival, so the pursuit is cancelled 3 dt-units later whether or not the
				// creature was reached.
				TargetDistance = SizeY + 10;
				goTarget = true;
				wait = 3;
			}
		}

		public override Vector3 TargetPosition
		{
			get { return targetPosition; }
			set
			{
				targetID = -1;
				targetPosition = value;
				// The arrival radius is one thirtieth of Speed. The limit is travel time plus 3: a
				// point 300 away at Speed 100 gives 300/100 + 3 = 6.
				targetDistance = Speed / 30;
				goTarget = true;
				alongWall = false;
				wait = (targetPosition - position).Length() / Speed + 3;
			}
		}

		public float TargetDistance
		{
			get { return targetDistance; }
			set { targetDistance = value; }
		}


		public void CancelTarget()
		{
			targetID = -1;
			goTarget = false;
			alongWall = false;
		}



		//-----


		protected bool AutoMove(float dt)
		{
			if (!goTarget)
				return false;

			if (wait > 0)
				wait -= dt;

			if (wait <= 0)
			{
				CancelTarget();
				return false;
			}

			// プレイヤーに到達するまで
			CreatureBase target = null;
			if (targetID >= 0)
			{
				target = Game1.instance.stage.GetCreature(targetID);
				// The pursuit ends if the tracked creature is gone, inactive or has no Hp left.
				if (target == null || !target.Active || target.Hp <= 0)
				{
					CancelTarget();
					return false;
				}

				targetPosition = target.GetPosition();
				SetAim(target.GetCenterPosition(), true, 1f / 2f);
			}

			Vector3 vec1 = targetPosition - position;
			// Inside the radius nothing moves, but goTarget stays set. A tracked creature that
			// steps away is chased again while wait lasts.
			if (vec1.Length() < targetDistance)
			{
				return false;
			}

			float addX = 0;
			float addY = 0;

			// While pivoting, CheckFront is skipped and vz is the direct angle to the goal.
			// Otherwise CheckFront's correction is kept unless it reports the way clear.
			if (pivotTurn || CheckFront(out float vz))
			{
				vz = Utils.GetVectorAngleZ(vec1, ref rotation);
			}

			// Hysteresis: a pivot starts above 67.5° of error and ends below 22.5°. Between these,
			// the previous mode is kept.
			float vx1 = System.Math.Abs(vz);
			if (vx1 < MathHelper.PiOver4 * 0.5f)
				pivotTurn = false;
			else if (vx1 > MathHelper.PiOver4 * 1.5f)
				pivotTurn = true;

			// For example, TurnSpeed 3 with dt 0.02 caps this frame's turn at 0.06.
			float turnsp = TurnSpeed * dt;
			if (vz > turnsp)
				vz = turnsp;
			else if (vz < -turnsp)
				vz = -turnsp;

			// While pivoting, addX and addY stay 0, so only the rotation is applied.
			if (!pivotTurn)
			{
				addX = rotation.M12 * Speed;
				addY = -rotation.M22 * Speed;
			}
			Move(addX, addY, vz, dt);
			return true;
		}


		// Frontが注水高さ以上ならば進行可
		// 処理が重い
		private bool CheckFront(out float r)
		{
			// Returning true with r = 0 means clear. False means r is the steering angle to use.
			// Each probe point lies yy out from position at angle angz, using (sin, -cos).
			StageBase st = Game1.instance.stage;
			Vector3 p = GetCenterPosition();
			float yy = SizeY + 10;
			float angz;
			Vector3 vz;
			CreatureBase target;

			if (alongWall)
			{
				vz.X = SizeX;
				vz.Y = yy;
				vz.Z = SizeZ;
				target = st.CheckCollisionByLine(this, p, angleZ, vz, HitGroup);
				if (target != null)
				{
					// The obstacle is still ahead, so keep turning away from the wall side by π/16
					// (11.25°).
					r = -alongSide * MathHelper.PiOver4 * 0.25f;
					return false;
				}
				float ang0 = alongSide * MathHelper.PiOver4 / 2;

				angz = angleZ + ang0;
				// Probes at 22.5°, 45°, 67.5° and 90° toward the wall side. A hit in the first two
				// turns away; a farther hit holds the heading. No hit means the wall is lost.
				for (int i = 0; i < 4; i++)
				{
					p = position;
					p.X += (float)System.Math.Sin(angz) * yy;
					p.Y += -(float)System.Math.Cos(angz) * yy;
					if (CheckFloor(p))
					{
						r = (i < 2) ? -alongSide * MathHelper.PiOver4 * 0.25f : 0;
						return false;
					}
					angz += ang0;
				}
				alongWall = false;
			}
			else
			{
				vz.X = SizeX / 2;
				vz.Y = yy;
				vz.Z = SizeZ / 2;
				// Normal mode tests a half-size box. Wall mode tests the full size.
				target = st.CheckCollisionByLine(this, p, angleZ, vz, HitGroup);

				if (target != null)
				{
					alongWall = true;
					angz = Utils.GetVectorAngleZ(target.GetPosition() - position, ref rotation);
					// The side is chosen by where the blocking creature lies relative to the
					// current heading.
					alongSide = (angz < 0) ? -1 : 1;
					r = -alongSide * MathHelper.PiOver4 * 0.25f;
					return false;
				}

				// 前前方を見て障害物がなければ発進

				angz = angleZ + MathHelper.PiOver4 * 0.5f;
				p = position;
				p.X += (float)System.Math.Sin(angz) * yy;
				p.Y += -(float)System.Math.Cos(angz) * yy;
				bool rightHit2 = CheckFloor(p);

				angz = angleZ - MathHelper.PiOver4 * 0.5f;
				p = position;
				p.X += (float)System.Math.Sin(angz) * yy;
				p.Y += -(float)System.Math.Cos(angz) * yy;
				bool leftHit2 = CheckFloor(p);
				// Both 22.5° probes blocked tries the 45° pair, then the 90° pair, following
				// whichever side is free first. If every probe is blocked, the code falls through
				// and reports the way clear.
				if (rightHit2 || leftHit2)
				{

					// 片方の前前方に障害物ならば沿わせる
					if (!rightHit2)
					{
						alongWall = true;
						alongSide = -1;
						r = MathHelper.PiOver4 * 0.25f;
						return false;
					}
					if (!leftHit2)
					{
						alongWall = true;
						alongSide = 1;
						r = -MathHelper.PiOver4 * 0.25f;
						return false;
					}

					// 前斜の障害物ならば旋回させる
					angz = angleZ + MathHelper.PiOver2 * 0.5f;
					p = position;
					p.X += (float)System.Math.Sin(angz) * yy;
					p.Y += -(float)System.Math.Cos(angz) * yy;
					if (!CheckFloor(p))
					{
						alongWall = true;
						alongSide = -1;
						r = MathHelper.PiOver4 * 0.25f;
						return false;
					}
					angz = angleZ - MathHelper.PiOver2 * 0.5f;
					p = position;
					p.X += (float)System.Math.Sin(angz) * yy;
					p.Y += -(float)System.Math.Cos(angz) * yy;
					if (!CheckFloor(p))
					{
						alongWall = true;
						alongSide = 1;
						r = -MathHelper.PiOver4 * 0.25f;
						return false;
					}

					angz = angleZ + MathHelper.PiOver2 * 1f;
					p = position;
					p.X += (float)System.Math.Sin(angz) * yy;
					p.Y += -(float)System.Math.Cos(angz) * yy;
					if (!CheckFloor(p))
					{
						alongWall = true;
						alongSide = -1;
						r = MathHelper.PiOver4 * 0.25f;
						return false;
					}
					angz = angleZ - MathHelper.PiOver2 * 1f;
					p = position;
					p.X += (float)System.Math.Sin(angz) * yy;
					p.Y += -(float)System.Math.Cos(angz) * yy;
					if (!CheckFloor(p))
					{
						alongWall = true;
						alongSide = 1;
						r = -MathHelper.PiOver4 * 0.25f;
						return false;
					}
				}
			}

			r = 0;
			return true;
		}

		private bool CheckFloor(Vector3 pos)
		{
			StageBase st = Game1.instance.stage;
			// A point counts as blocked when its floor height is negative or HitTestFloor reports
			// a hit there.
			if (st.GetFloorHeight(pos) < 0)
				return true;

			return st.HitTestFloor(pos);
		}



	}
}
