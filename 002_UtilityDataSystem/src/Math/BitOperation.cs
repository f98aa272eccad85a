namespace Utility.Math
{
   public static class BitOperation
   {
      public static int SetBit(int code, int bit, bool value)
      {
         return value ? code | (1 << bit) : code & ~(1 << bit);
      }

      public static bool CheckBit(int code, int bit)
      {
         return (code & (1 << bit)) != 0;
      }

      /// <summary>
      /// Rotates the window of width bits starting at startBit left by count (the top bit wraps to
      /// the bottom); bits outside the window are kept.
      /// </summary>
      public static int RotateLeft(int code, int startBit, int width, int count)
      {
         int mask = ((1 << width) - 1) << startBit;
         int window = (code & mask) >> startBit;
         count = ((count % width) + width) % width;
         int rotated = ((window << count) | (window >> (width - count))) & ((1 << width) - 1);
         return (code & ~mask) | (rotated << startBit);
      }
   }
}
