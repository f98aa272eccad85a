namespace Utility.Math
{
   public static class MathEX
   {
      /// <summary>Both and OutOfRange both bring a value outside [min, max] back to the nearer bound.</summary>
      public enum ClampType { Both, OutOfRange }

      public static decimal Clamp(decimal value, decimal min, decimal max, ClampType type)
      {
         return value < min ? min : value > max ? max : value;
      }

      public static int Clamp(this int value, int min, int max, ClampType type)
      {
         return value < min ? min : value > max ? max : value;
      }
   }
}
