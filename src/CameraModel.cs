/*
 * Two orbit cameras circle a focus point held inside a floor range. Both set eye = lookat −
 * direction·distance in SetPosition and push it to Game1.instance.camera. ModelViewCamera turns on
 * drag and pans and zooms on pinch; FreeCamera pans on drag and zooms, turns and tilts on pinch. A
 * pinch gesture's first call only records a baseline, later calls apply changes relative to it,
 * and Pinch() ends the gesture.
 */
using System;
using Android.Util;
using Microsoft.Xna.Framework;

namespace VelroRa
{
	/// <summary>
	/// カメラクラス
	/// 3次元特有の視点、焦点、画角、アス比、射影行列、ワールド行列、ビュー行列を定義
	/// </summary>

	internal class ModelViewCamera
	{
		protected Vector3 position;
		public Vector3 Position
		{
			get { return this.position; }
		}
		protected Vector3 lookat = Vector3.Zero;
		public Vector3 LookAt
		{
			get { return lookat; }
		}
		protected Vector3 direction = Vector3.UnitY;
		public Vector3 Direction
		{
			get { return direction; }
		}
		protected float distance;
		public float Distance
		{
			get { return distance; }
		}
		protected float angleZ;
		public float AngleZ
		{
			get { return angleZ; }
		}
		protected float angleX;
		public float AngleX
		{
			get { return angleX; }
		}
		protected StageBase.FloorRange range;

		/// <summary>
		/// Zoom is clamped to 100–400 units around a default of 250; ANGLE_X is the default 30°
		/// tilt.
		/// </summary>
		protected const float DISTANCE_DEFAULT = 250.0f;
		protected const float DISTANCE_MIN = 100.0f;
		protected const float DISTANCE_MAX = 400.0f;
		protected const float ANGLE_X = 30.0f;
		protected const float ANGLE_X_MIN = 10.0f;
		protected const float ANGLE_X_MAX = 80.0f;

		public ModelViewCamera(StageBase.FloorRange rect)
		{
			range = rect;
		}
		public virtual void Update(GameTime gameTime)
		{
			SetPosition();
		}

		/// <summary>
		/// UnitY is rotated by −angleX about X, then by angleZ about Z. Default example: angleX 30°
		/// gives direction (0, 0.866, −0.5), so at distance 250 the eye sits at (0, −216.5, 125),
		/// looking down at the origin.
		/// </summary>
		public virtual void SetPosition()
		{
			position = lookat;

			Matrix mat = Matrix.CreateRotationX(-angleX) * Matrix.CreateRotationZ(angleZ);
			direction = Vector3.Transform(Vector3.UnitY, mat);
			position -= direction * distance;

			Game1.instance.camera.SetCameraPosition(position, lookat);
		}

		/// <summary>
		/// Clearing pinch makes the next Pinch call record a new baseline.
		/// </summary>
		public void SetPosition(Vector3 pos)
		{
			lookat = pos;
			pinch = false;
			SetPosition();
		}

		/// <summary>
		/// Changes only X and Y; Z and the pinch state are kept.
		/// </summary>
		public void SetPosition(float x, float y)
		{
			lookat.X = x;
			lookat.Y = y;
			SetPosition();
		}

		public void SetPosition(Vector3 pos, float angleX, float angleZ, float distance)
		{
			this.angleX = angleX;
			this.angleZ = angleZ;
			this.distance = distance;
			SetPosition(pos);
		}

		public virtual void Reset()
		{
			lookat = Vector3.Zero;
			distance = DISTANCE_DEFAULT;
			angleZ = 0;
			angleX = MathHelper.ToRadians(ANGLE_X);
			pinch = false;
			SetPosition();
		}
		/// <summary>
		/// A drag across the full screen height tilts by π, clamped within ±(π/2 − 0.01) so the
		/// view never becomes parallel to the Z up vector; a full-width drag turns by −π, wrapped
		/// into [−π, π]. The change shows on the next Update.
		/// </summary>
		public virtual void Drag(Vector2 vec)
		{
			if(vec.Y != 0)
			{
				angleX += vec.Y * MathHelper.Pi * 1.0f / Game1.instance.util.screenHeightPX;
				if(angleX < -Math.PI / 2 + 0.01)
					angleX = (float)(-Math.PI / 2 + 0.01);
				else if(angleX > Math.PI / 2 - 0.01)
					angleX = (float)(Math.PI / 2 - 0.01);
			}
			if(vec.X != 0)
			{
				angleZ -= vec.X * MathHelper.Pi * 1.0f / Game1.instance.util.screenWidthPX;
				if(angleZ < -Math.PI)
					angleZ += MathHelper.TwoPi;
				else if(angleZ > Math.PI)
					angleZ -= MathHelper.TwoPi;
			}
		}
		private bool pinch = false;
		private float distance0;
		private Vector3 lookat0;
		/// <summary>
		/// Zoom: distance = distance0/ratio, so 250 at ratio 2 becomes 125 and at ratio 0.5 becomes
		/// 500, clamped to 400. Panning flattens the view's side and forward axes onto the ground;
		/// a full-width drag moves 400 units from lookat0.
		/// </summary>
		public virtual void Pinch(float ratio, float dr, Vector2 vec)
		{
			//長さ比率変化開始
			if(!pinch)
			{
				pinch = true;
				distance0 = distance;
				lookat0 = lookat;
				return;
			}

			if(ratio > 0.0f)
			{
				distance = distance0 / ratio;
				if(distance < DISTANCE_MIN)
					distance = DISTANCE_MIN;
				else if(distance > DISTANCE_MAX)
					distance = DISTANCE_MAX;
			}
			if(vec.LengthSquared() > 0)
			{
				//Utils変数取得
				Utils u = Game1.instance.util;
				//向き行列取得
				Matrix mat =  Matrix.CreateWorld(Vector3.Zero, direction, Vector3.UnitZ);
				//向きX座標取得
				Vector3 X = Vector3.Transform(Vector3.UnitX, mat);
				// Zeroing Z keeps the pan horizontal, and the length check skips normalizing a
				// zero vector.
				X.Z = 0;
				//向きX移動
				if(X.Length() > 0)
				{
					X.Normalize();
					X *= - vec.X * 20 * 20 / u.screenWidthPX;
				}
				//向きY座標取得
				Vector3 Y = Vector3.Transform(Vector3.UnitY, mat);
				Y.Z = 0;
				//向きY移動
				if(Y.Length() > 0)
				{
					Y.Normalize();
					Y *= vec.Y * 20 * 20 / u.screenHeightPX;
				}
				//移動量加算
				lookat = lookat0 + X + Y;
				// Clamps into the range; the upper edge minus 0.1 keeps the point strictly below
				// X+Width and Y+Height.
				if(lookat.X < range.X)
					lookat.X = range.X;
				else if(lookat.X >= range.X + range.Width)
					lookat.X = range.X + range.Width - 0.1f;
				if(lookat.Y < range.Y)
					lookat.Y = range.Y;
				else if(lookat.Y >= range.Y + range.Height)
					lookat.Y = range.Y + range.Height - 0.1f;
			}
		}
		/// <summary>
		/// Ends the gesture, so the next pinch records a new baseline.
		/// </summary>
		public void Pinch()
		{
			pinch = false;
		}
	}
	internal class FreeCamera
	{
		protected Vector3 position;
		public Vector3 Position
		{
			get { return this.position; }
		}
		protected Vector3 lookat = Vector3.Zero;
		public Vector3 LookAt
		{
			get { return lookat; }
		}
		protected Vector3 direction = Vector3.UnitY;
		public Vector3 Direction
		{
			get { return direction; }
		}
		protected float distance;
		public float Distance
		{
			get { return distance; }
		}
		protected float angleZ;
		public float AngleZ
		{
			get { return angleZ; }
		}
		protected float angleX;
		public float AngleX
		{
			get { return angleX; }
		}
		protected StageBase.FloorRange range;

		protected const float DISTANCE_DEFAULT = 250.0f;
		protected const float DISTANCE_MIN = 100.0f;
		protected const float DISTANCE_MAX = 400.0f;
		protected const float ANGLE_X = 30.0f;
		protected const float ANGLE_X_MIN = 10.0f;
		protected const float ANGLE_X_MAX = 80.0f;

		public FreeCamera(StageBase.FloorRange rect)
		{
			range = rect;
		}
		public virtual void Update(GameTime gameTime)
		{
			SetPosition();
		}

		public virtual void SetPosition()
		{
			position = lookat;

			// angleX is kept negative (−30° after Reset, −10° to −80° after a pinch), so rotating
			// by it points the direction downward.
			Matrix mat = Matrix.CreateRotationX(angleX) * Matrix.CreateRotationZ(angleZ);
			direction = Vector3.Transform(Vector3.UnitY, mat);
			position -= direction * distance;

			Game1.instance.camera.SetCameraPosition(position, lookat);
		}

		public void SetPosition(Vector3 pos)
		{
			lookat = pos;
			pinch = false;
			SetPosition();
		}

		public void SetPosition(Vector3 pos, float angleX, float angleZ, float distance)
		{
			this.angleX = angleX;
			this.angleZ = angleZ;
			this.distance = distance;
			SetPosition(pos);
		}

		public virtual void Reset()
		{
			lookat = Vector3.Zero;
			distance = DISTANCE_DEFAULT;
			angleZ = 0;
			angleX = -MathHelper.ToRadians(ANGLE_X);
			pinch = false;
			SetPosition();
		}
		/// <summary>
		/// Panning accumulates directly on lookat rather than on a baseline: scaled by
		/// 20·ANGLE_X_MIN, a full-width drag moves 200 units, then the point is clamped to the
		/// range.
		/// </summary>
		public virtual void Drag(Vector2 vec)
		{
			//Utils変数取得
			Utils u = Game1.instance.util;
			//向き行列取得
			Matrix mat = Matrix.CreateWorld(Vector3.Zero, direction, Vector3.UnitZ);
			//向きX座標取得
			Vector3 X = Vector3.Transform(Vector3.UnitX, mat);
			X.Z = 0;
			//向きX移動
			if(X.Length() > 0)
			{
				X.Normalize();
				lookat -= X * vec.X * 20 * ANGLE_X_MIN / u.screenWidthPX;
			}
			//向きY座標取得
			Vector3 Y = Vector3.Transform(Vector3.UnitY, mat);
			Y.Z = 0;
			//向きY移動
			if(Y.Length() > 0)
			{
				Y.Normalize();
				lookat += Y * vec.Y * 20 * ANGLE_X_MIN / u.screenHeightPX;
			}
			if(lookat.X < range.X)
				lookat.X = range.X;
			else if(lookat.X >= range.X + range.Width)
				lookat.X = range.X + range.Width - 0.1f;
			if(lookat.Y < range.Y)
				lookat.Y = range.Y;
			else if(lookat.Y >= range.Y + range.Height)
				lookat.Y = range.Y + range.Height - 0.1f;
		}
		private bool pinch = false;
		private float distance0, angleZ0, angleX0;
		/// <summary>
		/// Zoom works as in ModelViewCamera. A dr that is not NaN turns angleZ0 by dr, wrapped into
		/// [−π, π]. A vertical vec tilts from angleX0 by π per screen height, clamped to −80°…−10°:
		/// from −30°, half a screen gives −120°, clamped to −80°.
		/// </summary>
		public virtual void Pinch(float ratio, float dr, Vector2 vec)
		{
			//長さ比率変化開始
			if(!pinch)
			{
				pinch = true;
				distance0 = distance;
				angleZ0 = angleZ;
				angleX0 = angleX;
				return;
			}

			if(ratio > 0.0f)
			{
				distance = distance0 / ratio;
				if(distance < DISTANCE_MIN)
					distance = DISTANCE_MIN;
				else if(distance > DISTANCE_MAX)
					distance = DISTANCE_MAX;
			}
			if(!float.IsNaN(dr))
			{
				angleZ = angleZ0 + dr;
				if(angleZ < -Math.PI)
					angleZ += MathHelper.TwoPi;
				else if(angleZ > Math.PI)
					angleZ -= MathHelper.TwoPi;
			}
			if(vec.Y != 0)
			{
				angleX = angleX0 - vec.Y * MathHelper.Pi * 1.0f / Game1.instance.util.screenHeightPX;
				if(angleX > MathHelper.ToRadians(0 - ANGLE_X_MIN))
					angleX = MathHelper.ToRadians(0 - ANGLE_X_MIN);
				else if(angleX < MathHelper.ToRadians(0 - ANGLE_X_MAX))
					angleX = MathHelper.ToRadians(0 - ANGLE_X_MAX);
			}
		}
		/// <summary>
		/// Ends the gesture, so the next Pinch call records a new baseline.
		/// </summary>
		public void Pinch()
		{
			pinch = false;
		}
	}
}
