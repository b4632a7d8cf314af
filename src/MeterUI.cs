/*
 * Draws a horizontal meter by resizing a content rect to a fraction of the root width minus
 * padding on both sides. SetValue clamps the fraction and, when hideIfZero or hideIfOne is set,
 * fades the meter out over 0.1 s at exactly 0 or 1. When shakeByValue is on, it starts a looping
 * shake and the warning color once the value crosses shakeThreshold in the chosen direction. The
 * shake stops and the root goes back to the position recorded in Awake when the value crosses
 * back.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// メーターUI
/// </summary>
public class MeterUI : MonoBehaviour
{
    [SerializeField]
    private RectTransform root;
    [SerializeField]
    private RectTransform content;
    [SerializeField]
    private Image meterImage;
    /// <summary>
    /// メーターが0.0〜1.0なのに対して、実際のUIは96pxから2px空けとくなどの余白があります。それのためです
    /// </summary>
    public float padding = 4;

    [SerializeField]
    private CanvasGroup canvasGroup;
    public bool hideIfZero = true;
    public bool hideIfOne;
    public bool isCenter;

    private bool visible = true;

    private float width;

    Tween tween;

    // SHAKE SETTING
    public bool shakeIfMoreThanThreshold = true;
    public float shakeThreshold = 0.8f;
    public float shakeStrength = 5;
    public float shakeDuration = 0.5f;
    public float shakeWaitDuration = 0.5f;
    public Color color = Color.white;
    public Color colorShaking = Color.red;

    private void Awake()
    {
        // With a 100 px root and a padding of 4, the usable width is 92 px, so a value of 0.5
        // gives a 46 px bar, placed 4 px from the left unless isCenter is set.
        width = root.sizeDelta.x - padding * 2;
        content.anchoredPosition = new Vector2(isCenter ? 0 : padding, content.anchoredPosition.y);
        rootLocalPos0 = root.localPosition;
    }

    private void OnDestroy()
    {
        // The threshold shake loops forever, so it is killed with the meter.
        shakeSeq?.Kill();
    }

    public void SetValue(float value01)
    {
        content.sizeDelta = new Vector2(width * Mathf.Clamp01(value01), content.sizeDelta.y);

        if(hideIfZero || hideIfOne)
        {
            // The fade restarts only when visibility flips, so repeated values do not trigger it
            // again.
            bool previouslyVisible = visible;

            visible = true;

            // The comparisons are exact, so a value of 0.001 still counts as visible.
            if(hideIfZero && value01 == 0)
            {
                visible = false;
            }

            if(hideIfOne && value01 == 1)
            {
                visible = false;
            }

            if (previouslyVisible != visible)
            {
                tween?.Kill();

                tween = null;
                if(visible)
                {
                    tween = DOVirtual.Float(0, 1, 0.1f, (float value) =>
                    {
                        canvasGroup.alpha = value;
                    });
                }
                else
                {
                    tween = DOVirtual.Float(1, 0, 0.1f, (float value) =>
                    {
                        canvasGroup.alpha = value;
                    });
                }
            }
        }

        if (shakeByValue)
        {
            if((shakeIfMoreThanThreshold && value01 >= shakeThreshold)
                ||(!shakeIfMoreThanThreshold && value01 <= shakeThreshold))
            {
                // A null sequence means no shake is running, so crossing the threshold again does
                // not stack a second loop.
                if(shakeSeq == null)
                {
                    shakeSeq = DOTween.Sequence()
                        .Append(root.DOShakePosition(shakeDuration, shakeStrength, 10, 0, true, true))
                        .AppendInterval(shakeWaitDuration)
                        .SetLoops(-1);
                    shakeSeq.Play();
                    meterImage.color = colorShaking;
                }
            }
            else
            {
                if(shakeSeq != null)
                {
                    if ((shakeIfMoreThanThreshold && value01 < shakeThreshold)
                        || (!shakeIfMoreThanThreshold && value01 > shakeThreshold))
                    {
                        shakeSeq?.Kill();
                        shakeSeq = null;

                        // The shake moved the root, so its Awake position is restored together
                        // with the normal color.
                        root.localPosition = rootLocalPos0;
                        meterImage.color = color;
                    }
                }
            }
        }
    }

    public Vector3 rootLocalPos0;

    public void ShakeManually()
    {
        // A single one-second shake, separate from the threshold loop held in shakeSeq.
        root.DOShakePosition(1, shakeStrength, 10, 90);
    }


    public bool shakeByValue = false;
    public Sequence shakeSeq = null;
}
