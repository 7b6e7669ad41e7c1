namespace DalbeVel.Patches
{
    /// <summary>
    /// State of the current OutOfBoundsHandler.LateUpdate for Immunity: Borderline:
    /// IsOobFrame is true while it runs, IsImmunityRedirect once Block.IsBlocking was answered
    /// true for an OobImmunityMono holder in that frame. Both are cleared in its postfix.
    /// </summary>
    internal static class OobImmunityState
    {
        public static bool IsOobFrame { get; set; } = false;
        public static bool IsImmunityRedirect { get; set; } = false;
    }
}
