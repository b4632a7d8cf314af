/*
 * Highlights a UI element while it is the EventSystem selection. On select it restarts a looping
 * tween that snaps the Image to the selected colour, fades to the deselected colour and back, and
 * scales the Image to selectedScale. On deselect it kills the loop, restores the deselected colour
 * and tweens back to the scale captured in Awake. Every tween is set to update independently of
 * Time.timeScale, so it keeps running at a time scale of zero.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


/// <summary>
/// ナビゲーションが起きたらImageの色を変更し、さらにブリンクさせる
/// </summary>
public class ImageColorBlinkerOnSelected : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    [SerializeField] Image targetImage;

    public Color selectedColor = new Color(1, 1, 1, 1);
    public Color deselectedColor = new Color(1, 1, 1, 0.12f);
    public float selectedScale = 1f;

    public float blinkInTime = 0.7f;
    public float blinkOutTime = 0.3f;
    Vector3 deselectedScale;
    Sequence seq;

    void Awake()
    {
        // Captured before any tween runs, so deselect returns to the scale set on the object
        // rather than to Vector3.one.
        deselectedScale = targetImage.transform.localScale;
    }

    void Start()
    {
        if(targetImage == null)
            return;

        // An element that is already selected at start begins blinking, and every other one starts
        // at the deselected colour.
        if(EventSystem.current.currentSelectedGameObject == gameObject)
        {
            StartBlink();
        }
        else
        {
            targetImage.color = deselectedColor;
        }
    }

    void StartBlink()
    {
        // Killing the previous sequence keeps two loops from fighting over the colour when select
        // arrives twice.
        seq?.Kill();
        // SetLoops(-1) repeats without end, and one cycle lasts blinkOutTime + blinkInTime, which
        // is 0.3 + 0.7 = 1 second by default.
        seq = DOTween.Sequence()
            .OnPlay(() => targetImage.color = selectedColor)
            .Append(targetImage.DOColor(deselectedColor, blinkOutTime))
            .Append(targetImage.DOColor(selectedColor, blinkInTime))
            .SetLoops(-1)
            .SetUpdate(true)
            .Play();
    }

    void ISelectHandler.OnSelect(BaseEventData eventData)
    {
        if(targetImage == null)
            return;

        StartBlink();

        targetImage.transform.DOScale(Vector3.one * selectedScale, 0.2f)
            .SetUpdate(true);
    }

    void IDeselectHandler.OnDeselect(BaseEventData eventData)
    {
        if(targetImage == null)
            return;

        seq?.Kill();

        targetImage.color = deselectedColor;
        targetImage.transform.DOScale(deselectedScale, 0.2f)
            .SetUpdate(true);
    }

    void ResetColorSettings()
    {
        selectedColor = new Color(1, 1, 1, 1);
        deselectedColor = new Color(0, 0, 0, 0.5f);
    }
}
