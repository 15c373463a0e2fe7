namespace VelroRa
{
   partial class VoxelUtil
   {
      public const float FLOOR_HEIGHT = 0.2f;
      public const int verticesBaseItemSize = 3;
      public const int triangleSurfaceBaseItemSize = 6;
      public const int lineSurfaceBaseItemSize = 8;
      public const int normalsItemSize = 3;
      public const int PALETTE_BLACK = 170, PALETTE_RED = 11, PALETTE_GREEN = 43, PALETTE_BLUE = 27, PALETTE_YELLOW = 3, PALETTE_WHITE = 1, PALETTE_GRAY = 113;
      const float cornerR = 0.05f;
      static int cm3OffsX, cm3OffsY, cm3OffsZ;
   }
}
