/*
 * Trap record: a type code and the row and column of its cell.
 */
namespace VelroRa
{
    struct RgTrap
    {
        public int type;
        public int row, col;

        public RgTrap(int t, int r, int c)
        {
            type = t;
            row = r;
            col = c;
        }
    }
}
