/*
 * Lets the player hide at an anchor by interacting, then leave by pressing interact again. Start
 * waits for localization, loads the prompt text and finds the Player. TryHide and TryExit flip a
 * shared hiding flag, move the player in or out, and toggle the hand's interaction. While hidden,
 * TryExit listens to the gamepad's interact action directly and unsubscribes itself on exit.
 */
using System.Collections;
using System.Collections.Generic;
using Belvatia.Data.Singleton;
using Belvatia.Localization;
using UnityEngine;
using UnityEngine.InputSystem;

public class HidePoint : MonoBehaviour
{
    [SerializeField] private Interactable interactable = default;
    [SerializeField] private Transform playerAnchor = default;
    private Player player = default;

    private string messageHide = "";
    private string messageExit = "";

    private bool hiding = false;

    private float timeHideExit = 0f;

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.grey;
        Gizmos.DrawSphere(transform.position, 0.3f);
    }

    private void Awake()
    {
        interactable.onInteract.AddListener(TryHide);
        interactable.SetMessageFunc(() => Belvatia.Data.Optional.Optional<string>.Create(messageHide));
    }

    private IEnumerator Start()
    {
        yield return new WaitUntil(() => LocalizationData.Instance.IsReady);
        
        messageHide = LocalizationData.Instance.GetText("game", "hide");
        messageExit = LocalizationData.Instance.GetText("game", "exit");
        
        player = FindObjectOfType<Player>();
    }

    private void TryHide()
    {
        if (hiding) { return; }
        if (player.IsHidden) { return; }
        // Presses within 0.1 s of the last hide or exit are ignored. For example, hiding at t=5.00
        // makes a press at t=5.05 a no-op, while one at t=5.20 goes through.
        if (Time.time - timeHideExit < 0.1f) { return; }
        timeHideExit = Time.time;

        hiding = true;
        
        player.SetHidden(playerAnchor);
        // Flips the target camera rotation in x and resets y, so (30, 15) becomes (210, 0).
        player.playerController.targetCamRot = new Vector2(player.playerController.targetCamRot.x + 180, 0);
        player.playerHand.canInteract = false;
        // The hand ignores presses while canInteract is false, so exit has to be read straight
        // from the input action.
        SingletonExisting<VirtualGamepad>.Instance.gameActions.Interact.started += TryExit;
    }
    /// <summary>
    /// Wrapper so the exit logic can be added to and removed from the input callback.
    /// </summary>
    private void TryExit(InputAction.CallbackContext ctx)
    {
        TryExit();
    }

    private void TryExit()
    {
        if (!hiding) { return; }
        if (!player.IsHidden) { return; }
        if (Time.time - timeHideExit < 0.1f) { return; }
        timeHideExit = Time.time;

        hiding = false;

        player.SetNotHidden();
        player.playerHand.canInteract = true;
        player.playerHand.PlaySoundAtHand(interactable.audioClipOnInteract, interactable.audioVolumeOnInteract);
        SingletonExisting<VirtualGamepad>.Instance.gameActions.Interact.started -= TryExit;
    }
}
