/*
 * Drives interaction for the player. A trigger collider gathers nearby Interactables into a set.
 * Each frame, the valid candidate lying most nearly along the hand's forward direction supplies
 * the on-screen prompt. An interact-started event either starts a hold or runs an instant
 * interaction and plays the resulting sound at the hand. While a hold is active, Update keeps
 * calling Hold as long as the button stays down, and the canceled event ends it. Input callbacks
 * are added in Start and removed in OnDestroy, and the prompt prefix is refreshed when the active
 * device changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.InputSystem;
using Belvatia.Data.Singleton;
using System.Linq;
using Belvatia.Localization;
using System;
using Belvatia.Data.Optional;

public class PlayerHand : MonoBehaviour
{
    private PlayerController playerController = default;
    private Camera playerCam = default;
    // プレイヤーが物を伸ばせる範囲
    [UnityEngine.TooltipAttribute("手が届く範囲のコライダー")]
    [SerializeField] private Collider cldr = default;

    HashSet<Interactable> interactablesWithinRange = new HashSet<Interactable>();

    /// <summary>
    /// HidePoint clears this while the player hides. While it is false, Update hides the prompt and
    /// presses are ignored.
    /// </summary>
    public bool canInteract = true;

    /// <summary>
    /// Set when TryStartHoldingByHand succeeds, and cleared on completion or on cancel.
    /// </summary>
    private Interactable holdingInteractable = default;
    public bool IsHoldingInteractable => holdingInteractable != null;

    [SerializeField] private AudioSource audioSourceAtHand = default;

    private string spriteTagInteract = "";

    void Awake()
    {
        playerController = FindObjectOfType<PlayerController>();
        // Requires a PlayerController already present in the scene when this Awake runs.
        playerCam = playerController.playerCamera;
    }

    IEnumerator Start()
    {
        // Input is live before the waits below finish; only the sprite tag depends on them.
        SingletonExisting<VirtualGamepad>.Instance.gameActions.Interact.started += DoInteract;
        SingletonExisting<VirtualGamepad>.Instance.gameActions.Interact.canceled += DoCanceled;
        yield return new WaitUntil(() => LocalizationData.Instance.IsReady);
        yield return new WaitUntil(() => VirtualGamepad.Instance.helper.IsReady);

        VirtualGamepad.Instance.helper.onActiveDeviceChanged += UpdateSpriteTags;

        UpdateSpriteTags();
    }

    private void OnDestroy()
    {
        // Skipped while the gamepad singleton is shutting down, so it is not accessed during
        // teardown.
        if(!VirtualGamepad.IsShuttingDown) {
            SingletonExisting<VirtualGamepad>.Instance.gameActions.Interact.started -= DoInteract;
            SingletonExisting<VirtualGamepad>.Instance.gameActions.Interact.canceled -= DoCanceled;
            VirtualGamepad.Instance.helper.onActiveDeviceChanged -= UpdateSpriteTags;
        }
    }

    /// <summary>
    /// The bool from the device-change event is ignored. The tag is fetched again from the current
    /// binding and left unchanged if none is returned.
    /// </summary>
    void UpdateSpriteTags(bool isKeyboardMouseActive = true)
    {
        VirtualGamepad.Instance.helper.GetBindingDisplayNameOfAction(VirtualGamepad.Instance.gameActions.Interact.name)
        .MatchSome(tag => spriteTagInteract = tag);
    }

    private void Update()
    {
        // Drops destroyed entries, such as a picked-up item, before anything reads the set.
        interactablesWithinRange.RemoveWhere(it => it == null);

        if (canInteract)
        {
            SetMessage();
            TryHoldInteractable();
        }
        else
        {
            GameUI.Instance.interactableMessageText.enabled = false;
        }
    }

    /// <summary>
    /// Scores each candidate by the cosine between its direction and transform.forward: straight
    /// ahead scores 1, to the side 0, and behind -1. The start value of -1.1 lets even an object
    /// directly behind win. Candidates must be valid, pass the filter and canInteract, and be
    /// reachable when that is required. The result holds at most one object.
    /// </summary>
    Optional<Interactable> GetValidInteractable(Func<Interactable, bool> isValid)
    {
        var result = Optional<Interactable>.Empty();
        float bestDot = -1.1f;
        foreach (var it in interactablesWithinRange)
        {
            if (!it.IsValid) { continue; }
            if (!isValid(it)) { continue; }
            if (!(it?.canInteract?.Invoke() ?? true)) { continue; }
            if (it.requireReachable && !it.IsReachableFrom(transform.position)) { continue; }
            var forward = transform.forward;
            var deltaPos = it.transform.position - transform.position;
            var dot = Vector3.Dot(deltaPos, forward) / deltaPos.magnitude;
            // The strict comparison keeps the first of equally scored candidates in the set's
            // enumeration order.
            if (dot > bestDot)
            {
                bestDot = dot;
                result = Optional<Interactable>.Create(it);
            }
        }
        return result;
    }

    private void SetMessage()
    {
        TextMeshProUGUI text = GameUI.Instance.interactableMessageText;
        // Only objects with showMessage compete here, so the prompt's object can differ from the
        // one DoInteract picks with no filter.
        var validIntr = GetValidInteractable(it => it.showMessage);
        if (validIntr.Any())
        {
            var it = validIntr.ElementAt(0);
            it.GetMessage().Match(
                msg => { 
                    if (string.IsNullOrEmpty(msg)) {
                        text.enabled = false;
                    }
                    else
                    {
                        // The control tag and the message are joined with a TextMeshPro line
                        // break.
                        var msgToSet = it.shouldShowControlSprite ? spriteTagInteract + "<br>" + msg : msg;
                        // The object's position plus messageDeltaWorldPosition is projected to
                        // screen pixels, and the text is moved there each frame.
                        var posOnScreen = playerCam.WorldToScreenPoint(it.transform.position + it.messageDeltaWorldPosition);
                        text.transform.position = posOnScreen;
                        text.enabled = true;
                        text.text = msgToSet;
                    }
                }
                , () => text.enabled = false);
            // onFocus fires even when the message is empty or absent.
            it.onFocus?.Invoke();
        }
        else
        {
            text.enabled = false;
        }
    }

    private void TryHoldInteractable()
    {
        if(IsHandFull()) { return; }
        
        if(holdingInteractable != null)
        {
            // Completion is noticed one frame after Hold sets it; the interact clip then plays and
            // the held reference is cleared.
            if (holdingInteractable.IsHoldCompleted)
            {
                PlaySoundAtHand(holdingInteractable.audioClipOnInteract, holdingInteractable.audioVolumeOnInteract);
                holdingInteractable = null;
            }
            else
            {
                // Holding continues only while the button value is above 0.5. Releasing raises
                // canceled, which clears the hold through DoCanceled.
                if (SingletonExisting<VirtualGamepad>.Instance.gameActions.Interact.ReadValue<float>() > 0.5f)
                {
                    holdingInteractable.Hold();
                    if (holdingInteractable.holdingStaminaUsage > 0f)
                    {
                        ForceCancelHolding();
                    }

                }
            }
        }
    }

    private void DoInteract(InputAction.CallbackContext ctx)
    {
        if(!enabled) { return; }
        if(IsHandFull()) { return; }

        if (!canInteract) { return; }
        // With no filter the loop runs at most once, on the best candidate.
        var intrs = GetValidInteractable(_ => true);
        foreach (var it in intrs)
        {
            if (it.requireHold)
            {
                if(it.TryStartHoldingByHand())
                {
                    holdingInteractable = it;
                    PlaySoundAtHand(it.audioClipOnHoldingStart);
                }
            }
            else
            {
                var audioFromCode = it.TryInteractionByHand();
                // The hook is always invoked through TryInteractionByHand, but a clip set on the
                // Interactable plays in place of the one the hook returns. PlaySoundAtHand ignores
                // null.
                if(it.audioClipOnInteract)
                {
                    PlaySoundAtHand(it.audioClipOnInteract, it.audioVolumeOnInteract);
                }
                else
                {
                    PlaySoundAtHand(audioFromCode, it.audioVolumeOnInteract);
                }
            }
        }
    }
    private void UseItemToInteractable(InputAction.CallbackContext ctx)
    {
        if (!enabled) { return; }

        if (!canInteract) { return; }
        var intrs = GetValidInteractable(_ => true);
        foreach (var it in intrs)
        {
        }
    }

    /// <summary>
    /// Volume and pitch are set on the shared source before each one-shot.
    /// </summary>
    public void PlaySoundAtHand(AudioClip clip, float volume = 1f, float pitch = 1f)
    {
        if (clip == null) { return; }
        audioSourceAtHand.volume = volume;
        audioSourceAtHand.pitch = pitch;
        audioSourceAtHand.PlayOneShot(clip);
    }

    private bool IsHandFull()
    {
        return false;
    }

    private void DoCanceled(InputAction.CallbackContext ctx)
    {
        ForceCancelHolding();
    }
    /// <summary>
    /// Does nothing when no hold is active. Otherwise the object raises onHoldingCanceled unless
    /// its hold has already completed.
    /// </summary>
    public void ForceCancelHolding()
    {
        if(holdingInteractable != null)
        {
            holdingInteractable.CancelHolding();
            holdingInteractable = null;
        }
    }

    /// <summary>
    /// Only colliders with an Interactable on the same GameObject are tracked, and the HashSet
    /// ignores repeated enters.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        var it = other.gameObject.GetComponent<Interactable>();
        if (it != null)
        {
            interactablesWithinRange.Add(it);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        var it = other.gameObject.GetComponent<Interactable>();
        if (it != null)
        {
            interactablesWithinRange.Remove(it);
        }
    }
}
