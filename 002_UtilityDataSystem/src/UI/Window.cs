namespace Utility.UI
{
   /// <summary>A UI window of the library; the game only names it in a using alias.</summary>
   public class Window
   {
   }
}
