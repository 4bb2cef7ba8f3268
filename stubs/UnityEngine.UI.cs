// Stand-in for Unity's UI components (UnityEngine.UI): only the members the scripts use. Nothing is drawn.
namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }

    public class Button : Component
    {
        public bool interactable = true;
    }

    public class Slider : Component
    {
        public float value;
    }

    public class Image : Component
    {
        public Color color = Color.white;
    }

    public class InputField : Component
    {
        public string text;
    }
}
