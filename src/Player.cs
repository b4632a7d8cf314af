/*
 * The hub for the player, linking input to the handheld light and radio and driving their
 * batteries each frame. The input handlers toggle power only while the item is held, and switching
 * on also needs charge. Update drains the batteries and forces an item off when its battery is
 * empty or the item is taken away. SetHasLight and SetHasRadio save each item's power state when
 * it is removed and restore it when it is returned. The class also handles death through TryKill
 * and hiding, which parks the player at an anchor and later puts them back at the saved position.
 */
using System;
using DG.Tweening;
using Cinemachine;
using UnityEngine;
using UnityEngine.Playables;
using Belvatia.Data.Singleton;
using Cysharp.Threading.Tasks;

public class Player : MonoBehaviour
{
    public Transform lookAtIKTarget;
    public Inventory inventory;
    public PlayerController playerController;
    public PlayerHand playerHand;
    public CinemachineVirtualCamera virtualCamera;
    [SerializeField]
    private SightStealingSystem sightJackingSystem;
    public Radio radio;
    public PlayerLight playerLight;
    public PoweredLight poweredLight;
    public bool hasLight = true;
    public bool hasRadio = true;
    public PlayerVisualProps visualProps;
    public CurrentRoom currentRoom;
    public PlayerBreath playerBreath;

    private VirtualGamepad pad;

    public event System.Action OnKilled;
    bool killed;
    /// <summary>
    /// These hold each item's power state at the moment it was taken away, so returning the item
    /// restores it.
    /// </summary>
    bool lightPowerOnLetGo;
    bool radioPowerOnLetGo;

    [Header("Debug")]
    public bool debugNotDie = false;

    void Awake()
    {
        sightJackingSystem = FindObjectOfType<SightStealingSystem>();
        pad = VirtualGamepad.Instance;
        // Forced off here, so a value set in the inspector has no effect; only setting it later at
        // runtime counts.
        debugNotDie = false;
    }

    void Start()
    {
        VirtualGamepad.Instance.gameActions.LeftItem.started += UseLeftItem;
        VirtualGamepad.Instance.gameActions.RightItem.started += UseRightItem;
        VirtualGamepad.Instance.gameActions.ToggleRadioMode.started += ToggleRadioMode;
    }

    public void SetHasLight(bool have)
    {
        hasLight = have;
        if (visualProps != null && visualProps.mobileLight != null)
        {
            visualProps.mobileLight.SetActive(have);
        }
        if (have)
        {
            playerLight.SetPower(lightPowerOnLetGo);
        }
        else
        {
            // The light is not switched off here; Update does that on the next frame while
            // hasLight is false.
            lightPowerOnLetGo = playerLight.Power;
        }
    }

    public void SetHasRadio(bool have)
    {
        hasRadio = have;
        if (visualProps != null && visualProps.radio != null)
        {
            visualProps.radio.SetActive(have);
        }
        if (have)
        {
            radio.SetPower(radioPowerOnLetGo);
        }
        else
        {
            radioPowerOnLetGo = radio.Power;
            // The radio is switched off right after its state is saved, unlike the light.
            radio.SetPower(false);
        }
    }

    void UseLeftItem(UnityEngine.InputSystem.InputAction.CallbackContext ctx)
    {
        if (!hasLight)
            return;
        if (playerLight.Power)
        {
            playerLight.SetPower(false);
        }
        else
        {
            // Switching on needs charge above zero; switching off does not.
            if (playerLight.battery.IsEnough)
                playerLight.SetPower(true);
        }
    }

    void UseRightItem(UnityEngine.InputSystem.InputAction.CallbackContext ctx)
    {
        if (!hasRadio)
            return;
        if (radio.Power)
        {
            radio.SetPower(false);
        }
        else
        {
            if (radio.battery.IsEnough)
                radio.SetPower(true);
        }
    }

    void ToggleRadioMode(UnityEngine.InputSystem.InputAction.CallbackContext ctx)
    {
        if (!hasRadio)
            return;
        radio.ToggleMode();
    }

    void Update()
    {
        if (hasLight)
        {
            if (playerLight.battery.IsEnough)
            {
                // poweredLight advances only while the light is on and its battery is not empty.
                if (playerLight.Power)
                    poweredLight.ManualUpdate(Time.deltaTime);
                // Consume also runs while the light is off, at the slower off rate, so the
                // batteries drain on standby too.
                playerLight.battery.Consume(Time.deltaTime, playerLight.Power);
            }
            else
            {
                // An empty battery turns the light off, and it stays off until the player turns it
                // on again with charge.
                if (playerLight.Power)
                    playerLight.TogglePower();
            }
            playerLight.ManualUpdate();
        }
        else if (playerLight.Power)
        {
            playerLight.SetPower(false);
        }

        if (hasRadio)
        {
            if (radio.battery.IsEnough)
            {
                radio.battery.Consume(Time.deltaTime, radio.Power);
            }
            else
            {
                if (radio.Power)
                    radio.SetPower(false);
            }
            radio.ManualUpdate();
        }
        else
        {
            if (radio.Power)
                radio.SetPower(false);
        }
    }

    public void Reset(Vector3 position)
    {
        killed = false;
        // The CharacterController is disabled while the position is set, because an enabled one
        // can overwrite a direct transform change.
        playerController.characterController.enabled = false;
        transform.position = position;
        playerController.characterController.enabled = true;
        playerBreath.Reset();
    }

    public bool TryKill()
    {
        if (killed)
            return false;
        // A hidden player cannot be killed; this returns false, as it does for a player already
        // killed.
        if (hidden)
            return false;
        // With debugNotDie the kill is reported as successful without setting killed or raising
        // OnKilled.
        if (debugNotDie)
            return true;

        killed = true;
        OnKilled?.Invoke();
        return true;
    }

    bool hidden;
    Vector3 preHidePosition;

    public bool IsHidden => hidden;

    public void SetHidden(Transform anchor)
    {
        // This guard keeps a second call from overwriting preHidePosition with the anchor
        // position.
        if (hidden)
            return;
        hidden = true;
        preHidePosition = transform.position;
        playerController.stepManager.valid = false;
        playerController.characterController.enabled = false;
        playerController.ForceCrouchingHeight(true);
        playerController.transform.position = anchor.position;
        GameUI.Instance.ClearInteractableMessageText();
    }

    public void SetNotHidden()
    {
        if (!hidden)
            return;
        hidden = false;
        playerController.stepManager.valid = true;
        playerController.transform.position = preHidePosition;
        playerController.ForceCrouchingHeight(false);
        // The controller is re-enabled only after the position is restored, reversing the order
        // used when hiding.
        playerController.characterController.enabled = true;
    }
}
