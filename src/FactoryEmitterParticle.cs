/*
 * Creates emitter particles while capping how many are tracked at once. Dead ones are pruned on
 * each creation, and ClearAll kills and forgets the rest.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace VelroRa
{
	/// <summary>
	/// エミッターの粒子を作る (生きている粒子の数を抑える)
	/// </summary>
	public class FactoryEmitterParticle
	{
		const int PARTICLE_MAX = 500;

		List<ObjEmitterParticle> particles = new List<ObjEmitterParticle>();

		/// <summary>粒子を作る (数が上限なら null)</summary>
		public ObjEmitterParticle Create(int paletteNo, Vector3 position, Matrix rotation, Vector3 velocity, float life, float size,
			float sustainStartTime, float sustainEndTime, float gravity, float friction, float wind)
		{
			// Dead particles are dropped first so that only living ones count toward the cap of
			// 500. At the cap, Create returns null, which callers have to handle.
			particles.RemoveAll(o => !o.Alive());
			if (particles.Count >= PARTICLE_MAX) return null;
			ObjEmitterParticle p = new ObjEmitterParticle(paletteNo, position, rotation, velocity, life, size, sustainStartTime, sustainEndTime, gravity, friction, wind);
			particles.Add(p);
			return p;
		}

		/// <summary>すべての粒子を消す</summary>
		public void ClearAll()
		{
			for (int i = 0; i < particles.Count; i++)
			{
				particles[i].Kill();
			}
			particles.Clear();
		}
	}
}
