/*
 * A charging point the player toggles through an Interactable. Switching it on takes away the
 * player's light and radio, disables movement and plays a charging sound. While it is on,
 * ManualUpdate, which outside code must call each frame, charges both batteries and switches off
 * once both are full. After switching off, starting again is blocked for 60 seconds while a visual
 * effect plays. Setup must supply the player before any interaction.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.VFX;
using Belvatia.Localization;
using Belvatia.Data.Optional;

public class Outlet : MonoBehaviour
{
  private Player player;
  [SerializeField] private Interactable intr;
  [SerializeField] private GameObject visualLight;
  [SerializeField] private GameObject visualRadio;
  [SerializeField] private VisualEffect visualEffect;
  [SerializeField] private AudioSource chargingAudioSource;
  /// <summary>
  /// Starts an hour in the past, so AllowCharge is already true when play begins (0 − (−3600) ≥
  /// 60).
  /// </summary>
  private float lastTimeCharged = -3600;
  private static float kAllowChargingInterval = 60f;

  [SerializeField] private LocalizedString stringCharge;
  [SerializeField] private LocalizedString stringCancel;

  private bool isCharging;

  private void OnDrawGizmos()
  {
    Gizmos.color = Color.yellow;
    Gizmos.DrawCube(transform.position, Vector3.one * 0.2f);
  }

  void Awake()
  {
    isCharging = false;
    UpdateVisual();
    // The prompt shows the cancel text while charging, the charge text once the cooldown has
    // passed, and nothing otherwise.
    intr.SetMessageFunc(() =>
    {
      if (isCharging)
        return Optional<string>.Create(stringCancel.text);
      else if (AllowCharge())
        return Optional<string>.Create(stringCharge.text);
      else
        return Optional<string>.Empty();
    });
    intr.onInteract.AddListener(OnInteract);
    visualEffect.Stop();
  }

  public void Setup(Player player)
  {
    this.player = player;
  }

  private void OnInteract()
  {
    ToggleSwitch();
  }

  private bool AllowCharge()
  {
    return Time.time - lastTimeCharged >= kAllowChargingInterval;
  }

  private void ToggleSwitch()
  {
    // The cooldown only blocks switching on; switching off is always allowed.
    if (!isCharging && !AllowCharge())
      return;

    isCharging = !isCharging;
    UpdateVisual();
    // Taking the items away makes the player store their power state, which is restored when
    // charging ends.
    player.SetHasLight(!isCharging);
    player.SetHasRadio(!isCharging);

    if (isCharging)
    {
      chargingAudioSource.Play();
    }
    else
    {
      chargingAudioSource.Stop();
    }

    player.playerController.SetValid(!isCharging);

    if (!isCharging)
    {
      // The cooldown counts from the moment charging ends; for example, stopping at t=100 allows a
      // restart at t=160.
      lastTimeCharged = Time.time;
      StartCoroutine(CheckRevival());
    }
  }

  private IEnumerator CheckRevival()
  {
    visualEffect.Play();
    // Checks once a second, so the effect can keep playing for up to a second after the cooldown
    // ends.
    while (!AllowCharge())
    {
      yield return new WaitForSeconds(1f);
    }
    visualEffect.Stop();
  }

  public void ManualUpdate()
  {
    if (isCharging)
    {
      player.playerLight.battery.Charge(Time.deltaTime);
      player.radio.battery.Charge(Time.deltaTime);

      if (player.playerLight.battery.IsFull && player.radio.battery.IsFull)
      {
        ToggleSwitch();
      }
    }
  }

  /// <summary>
  /// Resets only the charging flag and the lamps, not the audio, player state or cooldown.
  /// </summary>
  public void Clear()
  {
    isCharging = false;
    UpdateVisual();
  }

  public void UpdateVisual()
  {
    visualLight.SetActive(isCharging);
    visualRadio.SetActive(isCharging);
  }
}
