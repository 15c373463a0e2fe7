/*
 * Provides the shared base for one-shot panels. The activate flag marks a panel as used, Activate
 * clears it so the panel can fire again, and Initialize turns animation off until a hit starts it.
 */
using Microsoft.Xna.Framework;

namespace VelroRa.Character.Creature.Run
{
    public abstract class GimmickPanel : CreatureBase
    {
        /// <summary>
        /// True once the panel has fired; subclasses check and set it in HitCallBack.
        /// </summary>
        protected bool activate;

        protected GimmickPanel() : base()
        {
        }

        public override void Activate()
        {
            base.Activate();
            activate = false;
        }

        public override void Initialize()
        {
            base.Initialize();
            SetAnimation(false);
        }
    }
}
