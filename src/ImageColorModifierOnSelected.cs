/*
 * Swaps an Image between two colours as the EventSystem selects and deselects its object, and
 * Awake applies the deselected colour so each instance starts unhighlighted.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


/// <summary>
/// ナビゲーションが起きたらImageの色を変更する
/// </summary>
public class ImageColorModifierOnSelected : MonoBehaviour
, ISelectHandler
, IDeselectHandler
{
    [SerializeField] Image image;
    public Color colorSelected = Color.white;
    public Color colorDeselected = Color.grey;

    void Awake()
    {
        image.color = colorDeselected;
    }

    public void OnSelect(BaseEventData data)
    {
        image.color = colorSelected;
    }

    public void OnDeselect(BaseEventData data)
    {
        image.color = colorDeselected;
    }
}
