// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems): state only, nothing drawn.
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public class Graphic : EventSystems.UIBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class CanvasScaler : EventSystems.UIBehaviour
    {
        public float matchWidthOrHeight;
    }
}

namespace UnityEngine
{
    /// <summary>
    /// This stub derives CanvasGroup from Component, where Unity makes it a Behaviour.
    /// </summary>
    public class CanvasGroup : Component
    {
        public float alpha = 1;
        public bool interactable = true;
    }
}
