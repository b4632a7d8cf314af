/*
 * Fades a canvas group in or out to show that the breath is held: each SetOnOff kills the running
 * fade and tweens alpha from its current value to 1 or 0 over durationOn or durationOff.
 */
using DG.Tweening;
using UnityEngine;
using Belvatia.Data.Singleton;

/// <summary>
/// 息を止めてますよUI
/// </summary>
public class HoldingBreathUI : SingletonExisting<HoldingBreathUI>
{
    public CanvasGroup canvasGroup;

    Tween tween;
    public float durationOn = 0.3f;
    public float durationOff = 0.3f;

    private void Start() {
        canvasGroup.alpha = 0;
    }

    public void SetOnOff(bool on)
    {
        tween?.Kill();

        // Starting from the current alpha lets a reversal in the middle of a fade carry on
        // smoothly instead of jumping.
        float alpha = canvasGroup.alpha;
        if(on)
        {
            tween = DOVirtual.Float(alpha, 1, durationOn, (float value) =>
            {
                canvasGroup.alpha = value;
            });
        }
        else
        {
            tween = DOVirtual.Float(alpha, 0, durationOff, (float value) =>
            {
                canvasGroup.alpha = value;
            });
        }
    }
}
