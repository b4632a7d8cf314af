/*
 * Swaps a TextMeshPro text between two colours as the EventSystem selects and deselects its
 * object, and Awake applies the deselected colour first.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// ナビゲーションが起きたらテキストの色を変更する
/// </summary>
public class TextColorModifierOnSelected : MonoBehaviour
, ISelectHandler
, IDeselectHandler
{
    [SerializeField] TextMeshProUGUI tmpro;
    public Color colorSelected = Color.white;
    public Color colorDeselected = Color.grey;

    void Awake()
    {
        tmpro.color = colorDeselected;
    }

    public void OnSelect(BaseEventData data)
    {
        tmpro.color = colorSelected;
    }

    public void OnDeselect(BaseEventData data)
    {
        tmpro.color = colorDeselected;
    }
}
