/*
 * Runs one short-lived voxel particle. Initialize, which the constructor also calls, resets its
 * model, timing and motion. Each Update ages it, derives a grow, hold and shrink scale, moves it,
 * and flags it dead when its life ends. Draw queues the resulting world matrix.
 */
using Microsoft.Xna.Framework;

namespace VelroRa
{
	public class ObjEmitterParticle : VoxelObjectBase
	{
		private Matrix modelTranslation;
		private Matrix modelPosRot;
		private Vector3 worldPos;

		public override Matrix world { get { return modelPosRot; } }

		public Matrix translation
		{
			get { return modelTranslation; }
			// Both setters rebuild the cached world matrix from the current transform and
			// position.
			set { modelTranslation = value; modelPosRot = modelTranslation * Matrix.CreateTranslation(worldPos); }
		}

		public Vector3 position
		{
			get { return worldPos; }
			set { worldPos = value; modelPosRot = modelTranslation * Matrix.CreateTranslation(worldPos); }
		}


		private ModelSingleBlock model = new ModelSingleBlock();
		private float count;
		private float scale;
		private float life = 1.0f;
		private float scaling;
		private float scalingTime;
		private float sustainTime;
		private float gravity;
		private float friction;
		private float wind;
		private Vector3 speed;
		private Matrix orgTrans;
		private bool alive_ = true;

		public ObjEmitterParticle(int paletteNo, Vector3 pos,
			Matrix translation,
			Vector3 speed, float life,
			float scaling, float scalingTime, float sustainTime,
			float gravity = 0.0f, float friction = 0.0f, float wind = 0.0f,
			bool shadow = false)
		{
			this.Initialize(paletteNo, pos, translation, speed, life, scaling, scalingTime, sustainTime,
				gravity, friction, wind, shadow);
		}


		public void Initialize(int paletteNo, Vector3 pos, Matrix translation,
			Vector3 speed, float life, float scaling, float scalingTime, float sustainTime,
			float gravity = 0.0f, float friction = 0.0f, float wind = 0.0f,
			bool shadow = false)
		{
			model.Initialize(paletteNo, false);
			model.drawShadowFlag = shadow;

			this.life = life;
			this.speed = speed;

			scale = 1.0f;
			this.scaling = scaling;
			// The phase fractions are capped at 1 so they cannot reach past the life span.
			this.scalingTime = scalingTime > 1.0f ? 1.0f : scalingTime;
			this.sustainTime = sustainTime > 1.0f ? 1.0f : sustainTime;
			this.gravity = gravity;
			this.friction = friction;
			this.wind = wind;
			orgTrans = translation;

			// modelTranslation must be set before position, because the position setter bakes it
			// into the world matrix.
			modelTranslation = Matrix.CreateScale(scale) * translation;

			count = 0.0f;
			position = pos;
			alive_ = true;

		}


		public override void Update(float dt)
		{
			count += dt;
			if (count > life)
			{
				count = life;
			}

			// Example: life 2, scalingTime 0.25, sustainTime 0.75 and scaling 4 give i 0.5 and j
			// 1.5. Count 0.25 yields scale 2, counts 0.5 to 1.5 yield 4, and count 1.75 yields
			// 4*0.25/0.5 = 2.
			float i = life * scalingTime;
			float j = life * sustainTime;

			if (count <= i)
			{
				scale = scaling * count / i;
			}
			else if (count >= j)
			{
				float remain = life - count;
				// Once life is used up, scale keeps its previous value instead of being
				// recomputed.
				if (remain > 0.0f)
				{
					scale = scaling * remain / (life - j);
				}
			}
			else
			{
				scale = scaling;
			}

			if (scale < 0.0f)
			{
				scale = 0.0f;
				alive_ = false;
			}
			else if (scale < 0.0f || count >= life)
			{
				// Reaching the clamped end of life marks the particle dead.
				count = 0.0f;
				alive_ = false;

			}

			// Only the field is written here; the position assignment below refreshes the world
			// matrix with this scale.
			modelTranslation = Matrix.CreateScale(scale) * orgTrans;

			if (gravity != 0.0f)
			{
				speed.Z -= gravity * dt;
			}

			if (friction != 0.0f)
			{
				// Example: friction 2 at dt 0.1 keeps 80% of the velocity.
				speed *= (1.0f - friction * dt);
			}

			position += speed * dt;

			if (wind != 0.0f)
			{
				worldPos.Y += wind * dt;
			}

		}

		public override void Draw()
		{
			Game1.instance.AddDrawModel(world, model, this);
		}

		public override bool Alive()
		{
			return alive_;
		}
		public void Kill()
		{
			alive_ = false;
		}



	}
}
