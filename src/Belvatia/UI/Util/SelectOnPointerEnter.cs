/*
 * Gives this object the event system's selection whenever the pointer enters it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Belvatia.UI.Util
{
    public class SelectOnPointerEnter : MonoBehaviour, IPointerEnterHandler
    {
        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) => EventSystem.current.SetSelectedGameObject(gameObject);
    }
}
