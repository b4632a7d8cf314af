/*
 * Turns a screw about its local Z axis while its interactable is held, and tweens it back to zero
 * with DOTween when the hold is cancelled. Each hold update kills any running revert, so the two
 * never fight over angle. A twist clip plays each time the hold value passes the next threshold.
 */
using DG.Tweening;
using UnityEngine;

public class TwistDrawerVisual : MonoBehaviour
{
    [SerializeField] Transform twistableNeji;
    [SerializeField] Interactable intr;
    [SerializeField] AudioSource audioSource;
    [SerializeField] AudioClip clipTwist;
    [SerializeField] AudioClip clipTwistRevert;

    public AnimationCurve openingAngleCurve;
    public float twistingTimeFactor = 10f;
    public float twistingAmountFactor = 360f;
    public float tiwstRevertingDuration = 1f;
    public float twistSoundPerValue = 0.1f;

    float angle;
    Tween tween;

    float valueNextTwistSound;

    void Awake()
    {
        intr.onHolding.AddListener(OnHolding);
        intr.onHoldingCanceled.AddListener(OnHoldingCanceled);
    }

    void OnHolding(float value)
    {
        tween?.Kill();
        tween = null;
        
        if (value > valueNextTwistSound)
        {
            // The next sound waits until value rises by twistSoundPerValue: after a clip at 0.05
            // with the default 0.1, the next plays past 0.15.
            valueNextTwistSound = value + twistSoundPerValue;
            audioSource.PlayOneShot(clipTwist);
        }
        
        // Angle accumulates on every call, so the total twist depends on how many updates arrive
        // as well as on the curve at value times twistingTimeFactor.
        angle += openingAngleCurve.Evaluate(value * twistingTimeFactor) * twistingAmountFactor;
        twistableNeji.localRotation = Quaternion.Euler(0f, 0f, angle);
    }

    void OnHoldingCanceled()
    {
        // A revert already under way is left alone.
        if (tween?.IsPlaying() == true)
            return;

        // Resetting the threshold lets the next hold play a sound on its first update.
        valueNextTwistSound = 0f;
        audioSource.PlayOneShot(clipTwistRevert);
        tween = DOVirtual.Float(angle, 0f, tiwstRevertingDuration, (value) =>
        {
            angle = value;
            twistableNeji.localRotation = Quaternion.Euler(0f, 0f, value);
        });
    }

    /// <summary>
    /// Snaps back to rest at once, without the revert sound.
    /// </summary>
    public void Reset()
    {
        angle = 0f;
        valueNextTwistSound = 0f;
        tween?.Kill();
        tween = null;
        twistableNeji.localRotation = Quaternion.identity;
    }
}
