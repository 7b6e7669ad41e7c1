// Stand-in for the Unity engine: Input; no mouse or keyboard is attached, the host may set the mouse position.
namespace UnityEngine
{
    public static class Input
    {
        public static bool mousePresent { get; set; }
        public static Vector3 mousePosition { get; set; }
    }
}
