namespace UISystem
{
    /// <summary>
    /// Named only by Main.cs's `using static`; the construction view itself is
    /// UIPackage_Main.UI_UIView_Game_Construction.
    /// </summary>
    public static class UIView_Game_Construction
    {
    }
}
