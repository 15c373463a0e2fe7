/*
 * Collision group bits; ANYPLAYER 0x0c00 combines PLAYER1 and PLAYER2, and groups OR together into
 * masks.
 */
namespace VelroRa.HitTest
{
    public enum HitTestGroup
    {
        NOHITTEST = 0x0000,
        FIELDOBJECT = 0x0100,
        ENEMY = 0x0200,
        PLAYER1 = 0x0400,
        PLAYER2 = 0x0800,
        ANYPLAYER = 0x0c00,
        POINT = 0x1000,
        GIMMICK = 0x2000
    }
}
