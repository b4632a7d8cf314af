/*
 * Drives a hinged door that can be opened from either side through two interactables. Opening from
 * the positive side turns pivot1 to -openedAngle, and opening from the negative side turns pivot2
 * to +openedAngle; closing turns whichever pivot was used back to zero. isOpen flips at the start
 * of each swing, and isMoving blocks new swings until the current one ends. The obstacle collider
 * is off during motion, and the DunGen door's IsOpen mirrors isOpen.
 */
using DunGen;
using Belvatia.Data.Optional;
using Belvatia.Data.Singleton;
using Belvatia.Localization;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DoorOpenable : MonoBehaviour
{
    [SerializeField] Interactable intrPos;
    [SerializeField] Interactable intrNeg;
    [SerializeField] Collider obstacleCollider;

    [SerializeField] Transform pivot1;
    [SerializeField] Transform pivot2;
    [SerializeField] Transform pivotModelRoot;

    public float openedAngle = 75f;
    public float openDuration = 1f;
    public float closeDuration = 1f;

    [SerializeField] private LocalizedString stringOpen;
    [SerializeField] private LocalizedString stringClose;

    public AnimationCurve openingCurve;
    public AnimationCurve closingCurve;

    [SerializeField, Header("Audio")] AudioSource audioSource;
    [SerializeField] AudioClip clipCreak;
    [SerializeField] AudioClip clipOpenKnob;
    [SerializeField] AudioClip clipClosed;

    /// <summary>
    /// Remembers which side opened the door, so TryClose rotates the same pivot.
    /// </summary>
    bool curFromPositive = true;
    bool isOpen;
    bool isMoving;
    /// <summary>
    /// Angle of the moving pivot as of the last frame; TryClose starts from this value.
    /// </summary>
    float currentAngle;

    DunGen.Door dungenDoor;
    public DunGen.Door DungenDoor
    {
        get
        {
            // Looks up the parent DunGen door on first use and caches it. If there is none, the
            // lookup repeats on every access and the property returns null.
            if (dungenDoor == null)
                dungenDoor = GetComponentInParent<DunGen.Door>();

            return dungenDoor;
        }
    }

    void Awake()
    {
        intrPos.onInteract.AddListener(() => TryOpenClose(true));
        intrPos.SetMessageFunc(GetMessage);
        
        intrNeg.onInteract.AddListener(() => TryOpenClose(false));
        intrNeg.SetMessageFunc(GetMessage);
    }

    public void SetColliderEnabled(bool aEnabled)
    {
        obstacleCollider.enabled = aEnabled;
    }

    /// <summary>
    /// No prompt text is given while the door moves; otherwise the prompt names the action a press
    /// would perform.
    /// </summary>
    Optional<string> GetMessage()
    {
        if (isMoving)
            return Optional<string>.Empty();

        if (isOpen)
            return Optional<string>.Create(stringClose.text);
        else
            return Optional<string>.Create(stringOpen.text);
    }

    /// <summary>
    /// The coroutines repeat these checks, so a press during a swing starts a coroutine that exits
    /// at once.
    /// </summary>
    void TryOpenClose(bool fromPositive)
    {
        if (isOpen)
            StartCoroutine(TryClose());
        else
            StartCoroutine(TryOpen(fromPositive));
    }

    IEnumerator TryOpen(bool fromPositive)
    {
        if(isOpen)
            yield break;

        if (isMoving)
            yield break;

        // Set before the swing begins, so the prompt and any second press already treat the door
        // as open.
        isOpen = true;
        isMoving = true;
        curFromPositive = fromPositive;

        if(DungenDoor)
            DungenDoor.IsOpen = isOpen;

        SetColliderEnabled(false);

        // The sign depends on the side, so the two sides swing opposite ways: 75 from the positive
        // side becomes -75.
        float finalAngle = fromPositive ? -openedAngle : openedAngle;

        audioSource.PlayOneShot(clipOpenKnob);
        // The creak follows the knob sound a quarter second later, scheduled through DOTween
        // rather than by this coroutine.
        DOVirtual.DelayedCall(0.25f, () =>
        {
            audioSource.PlayOneShot(clipCreak);
        });

        var time0 = Time.time;
        var ut = 0f;
        while (ut < 1f)
        {
            // Normalized time, clamped so the last frame lands exactly on the curve's end. With
            // openDuration 1, at 0.5 s ut is 0.5 and the angle is finalAngle times
            // openingCurve(0.5).
            ut = Mathf.Min(1f, (Time.time - time0) / openDuration);
            
            currentAngle = Mathf.Lerp(0f, finalAngle, openingCurve.Evaluate(ut));

            if (fromPositive)
            {
                pivot1.transform.localRotation = Quaternion.Euler(0f, currentAngle, 0f);
            }
            else
            {
                pivot2.transform.localRotation = Quaternion.Euler(0f, currentAngle, 0f);
            }

            yield return null;
        }

        // Collision is restored only after the swing ends, at the opened angle.
        SetColliderEnabled(true);
        isMoving = false;
    }

    IEnumerator TryClose()
    {
        if (!isOpen)
            yield break;

        if (isMoving)
            yield break;

        isOpen = false;
        isMoving = true;

        if (DungenDoor)
            DungenDoor.IsOpen = isOpen;

        audioSource.PlayOneShot(clipCreak);
        SetColliderEnabled(false);

        // Starting from the current angle lets the close begin from wherever the open ended.
        var angle0 = currentAngle;

        var time0 = Time.time;
        var ut = 0f;
        while (ut < 1f)
        {
            ut = Mathf.Min(1f, (Time.time - time0) / closeDuration);
            // Eases from angle0 to 0, for example from -75 back to 0 over closeDuration as
            // closingCurve runs from 0 to 1.
            currentAngle = Mathf.Lerp(angle0, 0f, closingCurve.Evaluate(ut));

            if (curFromPositive)
            {
                pivot1.transform.localRotation = Quaternion.Euler(0f, currentAngle, 0f);
            }
            else
            {
                pivot2.transform.localRotation = Quaternion.Euler(0f, currentAngle, 0f);
            }

            yield return null;
        }

        // The closing clip plays only once the door is at rest.
        audioSource.PlayOneShot(clipClosed);
        SetColliderEnabled(true);
        obstacleCollider.enabled = true;
        isMoving = false;
    }
}
