/*
 * Slides a door panel along its local X axis between 0 and slidingDistance, reversing direction on
 * each interaction with its handle. open flips only after a slide finishes, so during a slide it
 * still holds the starting state, and that state picks the target. The door sound starts with each
 * slide and is cut just before the end.
 */
using Belvatia.Data.Optional;
using Belvatia.Localization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DoorSlidable : MonoBehaviour
{
    [SerializeField] Interactable handle;
    public LocalizedString openString;

    [SerializeField] Collider obstacleCollider;

    public float slidingDistance = 1.3f;
    public float duration = 1f;
    bool open = false;
    [SerializeField] Transform obj;
    [SerializeField] AnimationCurve openCloseCurve;
    bool moving;

    public float currentSlidingDistance;

    [SerializeField] AudioSource source;
    [SerializeField] AudioClip openDoor;

    /// <summary>
    /// Reports the state as of the last finished slide, not the direction of any slide under way.
    /// </summary>
    public bool IsOpen => open;

    string messageOpen;
    string messageClose;

    void Awake()
    {
        handle.onInteract.AddListener(() => TryOpenClose());

        handle.SetMessageFunc(() =>
        {
            // The prompt is an empty string while sliding. Otherwise it shows the same openString
            // text whether the door is open or shut.
            return Optional<string>.Create(moving ? "" : openString.text);
        });
    }

    void TryOpenClose()
    {
        // A disabled component ignores presses.
        if (!enabled)
            return;

        StartCoroutine(OpenClose());
    }

    IEnumerator OpenClose()
    {
        if (moving)
            yield break;

        moving = true;

        source.clip = openDoor;
        source.Play();

        float openedTimeRateByLook = 0.93f;
        bool opendSoundPlayed = false;

        // Starting from the current offset lets a slide begin from any position, not only from the
        // ends.
        var slidingDistance0 = currentSlidingDistance;

        var time0 = Time.time;
        float elapsed = 0f;
        while (elapsed < duration)
        {
            // The loop yields before moving, so the first position change comes one frame after
            // the press. ut can also go slightly above 1 on the last step.
            yield return null;
            elapsed += Time.deltaTime;

            var ut = elapsed / duration;
            var curven = openCloseCurve.Evaluate(ut);

            if (open)
            {
                currentSlidingDistance = Mathf.Lerp(slidingDistance0, 0f, curven);
            }
            else
            {
                // With the default 1.3, opening moves the panel from 0 to 1.3 along local X as the
                // curve goes from 0 to 1.
                currentSlidingDistance = Mathf.Lerp(slidingDistance0, slidingDistance, curven);
            }

            obj.localPosition = new Vector3(currentSlidingDistance, 0f, 0f);

            // Stops the clip once 93% of the duration has passed.
            if(!opendSoundPlayed && ut > openedTimeRateByLook)
            {
                source.Stop();
                opendSoundPlayed = true;
            }
        }

        moving = false;
        open = !open;
    }

    public void SetColliderEnabled(bool aEnabled)
    {
        obstacleCollider.enabled = aEnabled;
    }
}
