/*
 * Circle marker that follows one creature: it starts at the creature's center, sized by the larger
 * of SizeX and SizeY, and each Update moves it back onto that center before the base update runs.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VelroRa
{
    public class CreatureCursor : ObjCircle
    {
        public CreatureCursor(CreatureBase c)
             : base(c.GetCenterPosition(), Math.Max(c.SizeX, c.SizeY), 32)
        {
            target = c;
        }

        public override void Update(float dt)
        {
            position = target.GetCenterPosition();
            base.Update(dt);
        }

        ///---- -=[ψωψ]=-

        private CreatureBase target;

    }
}
