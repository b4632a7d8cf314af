// Stands in for Unity UI's scroll and layout components: they hold their settings; nothing is laid out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public class VerticalLayoutGroup : LayoutGroup
    {
    }

    public class LayoutElement : UIBehaviour
    {
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            PreferredSize
        }

        public FitMode verticalFit;
    }
}
