/*
 * Movement patterns and firing modes; PointCreature.Move switches on MoveType.
 */
namespace VelroRa.Character.Creature.Run
{
    public enum MoveType
    {
        FIX,
        FLOAT,
        RECIPRO,
        FLYING,
        SIDESTEP,
        DIVE
    }

    public enum ShootType
    {
        NEVER,
        FIX,
        AIM
    }
}
