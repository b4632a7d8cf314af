// Stands in for UnityEngine.EventSystems: the EventSystem's selection and pointer clicks, sent to every handler on the target object.
using System;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public interface ISelectHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
    }

    public class EventSystem : UIBehaviour
    {
        GameObject selected;

        public static EventSystem current => Engine.FindObjects<EventSystem>().FirstOrDefault(e => e.enabled);

        public GameObject currentSelectedGameObject => selected;

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == this.selected) return;
            var data = new BaseEventData();
            Send<IDeselectHandler>(this.selected, h => h.OnDeselect(data));
            this.selected = selected;
            Send<ISelectHandler>(selected, h => h.OnSelect(data));
        }

        /// <summary>Host: a left click on target as the input module gives it (enter, down, up, click); false when no pointer reaches it.</summary>
        public bool Click(GameObject target)
        {
            if (target == null || !target.activeInHierarchy) return false;
            if (target.GetComponentsInParent<CanvasGroup>().Any(g => g.enabled && !g.blocksRaycasts)) return false;
            var data = new PointerEventData();
            Send<IPointerEnterHandler>(target, h => h.OnPointerEnter(data));
            Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            Send<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            Send<IPointerClickHandler>(target, h => h.OnPointerClick(data));
            return true;
        }

        /// <summary>
        /// Events reach only components on the target object itself, unlike Unity's input modules,
        /// which look up the parent chain for the nearest object that handles each pointer event.
        /// </summary>
        static void Send<T>(GameObject target, Action<T> send)
        {
            if (target == null || !target.activeInHierarchy) return;
            foreach (var handler in target.GetComponents<T>())
            {
                if (!(handler is Behaviour behaviour) || behaviour.enabled) send(handler);
            }
        }
    }
}
