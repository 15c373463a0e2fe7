/*
 * Implements a panel that, once per Activate, plays its animation and sends APPLY_FORCE of 100
 * along unit Z to the first creature touching it.
 */
using Microsoft.Xna.Framework;
using VelroRa.HitTest;

namespace VelroRa.Character.Creature.Run
{
    public class JumpPanel : GimmickPanel
    {
        public JumpPanel()
        {
            SetupVoxelObjectFromAsset(VoxelId.JumpPanel, "jumpPanel.txt");
            Initialize();
            HitGroup = Utils.RangeID.ITEM;
            HitMask = Utils.RangeID.CREATURE1 | Utils.RangeID.CREATURE2;
        }

        public override bool HitCallBack(CreatureBase cb, HitTestChain tgt1, HitTestChain tgt2)
        {
            // The flag blocks repeat pushes until Activate clears it.
            if (!this.Pause && !this.activate)
            {
                DoAnimation();
                cb.Notify(SIGNAL.APPLY_FORCE, Vector3.UnitZ * 100);
                activate = true;
            }
            return true;
        }
    }
}
