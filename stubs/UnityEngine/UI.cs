// Stand-in for the Unity engine: the UI components the game sets. Nothing is drawn; each keeps its state.
namespace UnityEngine.UI
{
    /// <summary>
    /// A text label.
    /// </summary>
    public class Text : Behaviour
    {
        public string text { get; set; } = "";
    }

    /// <summary>
    /// An image; fillAmount is the filled share, 1 when full.
    /// </summary>
    public class Image : Behaviour
    {
        public float fillAmount { get; set; } = 1f;
    }

    /// <summary>
    /// An image showing a texture.
    /// </summary>
    public class RawImage : Behaviour
    {
        public Texture texture { get; set; }
    }

    /// <summary>
    /// A button; the host presses it by calling the game's handler.
    /// </summary>
    public class Button : Behaviour
    {
        public bool interactable { get; set; } = true;
    }
}
