// Stand-in for the Unity engine's UI, not Unity itself: what the scripts read and write of the screen.
namespace UnityEngine.UI
{
    public class InputField : Component
    {
        public string text = "";
    }

    public class Text : Component
    {
        public string text = "";
    }

    public class Image : Component
    {
        /// <summary>
        /// Starts all zero here; Unity's Image starts white.
        /// </summary>
        public Color color;
    }
}
