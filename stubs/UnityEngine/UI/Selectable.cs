// Stands in for Unity UI's selectables: Selectable with its navigation and selection, and Button, Toggle and Slider raising their events.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        public enum Mode
        {
            Automatic,
            Explicit
        }

        public Mode mode;
        public Selectable selectOnUp;
        public Selectable selectOnDown;
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        public bool interactable = true;

        public Navigation navigation { get; set; }

        public void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);

        /// <summary>
        /// This stub selects on any pointer button and does not check the navigation mode; Unity's
        /// Selectable reacts only to the left button.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (IsPressable()) Select();
        }

        /// <summary>Active and enabled, interactable, and no enclosing CanvasGroup forbids interaction.</summary>
        protected bool IsPressable()
        {
            if (!enabled || !gameObject.activeInHierarchy || !interactable) return false;
            // This stub checks every enclosing CanvasGroup, while Unity stops at a group whose
            // ignoreParentGroups is set.
            foreach (var group in GetComponentsInParent<CanvasGroup>())
            {
                if (group.enabled && !group.interactable) return false;
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsPressable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        bool on;

        public ToggleEvent onValueChanged { get; } = new ToggleEvent();

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(on);
            }
        }

        public void SetIsOnWithoutNotify(bool value) => on = value;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsPressable()) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        float min;
        float max = 1f;
        float current;

        public SliderEvent onValueChanged { get; } = new SliderEvent();

        public float minValue
        {
            get { return min; }
            set { min = value; Set(current, true); }
        }

        public float maxValue
        {
            get { return max; }
            set { max = value; Set(current, true); }
        }

        public float value
        {
            get { return current; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool notify)
        {
            float next = Mathf.Clamp(input, min, max);
            if (next == current) return;
            current = next;
            if (notify) onValueChanged.Invoke(current);
        }
    }
}
