/*
 * Forwards a Slider's selection, pointer presses and releases, and value changes to
 * UISoundManager. Each of these is gated by its own flag except value changes, which always play,
 * subject to the manager's rate limit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Belvatia.Data.Singleton;


namespace Belvatia.UISound
{
  [RequireComponent(typeof(Slider))]
  public class UISoundSlider : MonoBehaviour, ISelectHandler, IPointerDownHandler, IPointerUpHandler
  {
    Slider slider;

    public bool enableOnPointerDown = true;
    public bool enableOnPointerUp = true;
    public bool enableOnSelect = true;

    void Start()
    {
      slider = GetComponent<Slider>();

      slider.onValueChanged.AddListener((value) =>
      {
        // Normalizes the value to 0..1 for the manager's pitch: with a 0..100 range, a value of 30
        // gives 0.3. Clamping keeps the result inside 0..1.
        var t01 = Mathf.Clamp01((value - slider.minValue) / (slider.maxValue - slider.minValue));
        UISoundManager.Instance.PlayOnSliderValueChanged(t01);
      });
    }

    public void OnSelect(BaseEventData eventData)
    {
      if (enableOnSelect)
      {
        UISoundManager.Instance.PlayOnSelect();
      }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
      if (enableOnPointerDown)
      {
        UISoundManager.Instance.PlayOnPointerDown();
      }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
      if (enableOnPointerUp)
      {
        UISoundManager.Instance.PlayOnPointerUp();
      }
    }
  }
}
