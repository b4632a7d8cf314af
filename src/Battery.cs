/*
 * Tracks a charge level from 0 to 1. Consume drains it at one of two rates, depending on whether
 * the device is on, and Charge refills it at a fixed rate. Both clamp the level and then notify
 * OnChanged, while SetFull sets the level without notifying.
 */
using UnityEngine;

public class Battery : MonoBehaviour
{
  public float battery = 1; // 0-1

  public float runOutDurationSec = 300;
  public float runOutDurationSecOff = 900;
  public float chargeDurationSec = 10;

  public System.Action<float> OnChanged;

  public void Consume(float deltaTime, bool on)
  {
    var duration = on ? runOutDurationSec : runOutDurationSecOff;
    // Example: with on and runOutDurationSec 300, a 0.02 s frame removes 0.02/300 ≈ 0.0000667, so
    // a full battery empties in 300 s of use, or 900 s while off.
    var consuming = deltaTime * (1f / duration);
    battery = Mathf.Max(0, battery - consuming);
    OnChanged?.Invoke(battery);
  }

  public void Charge(float deltaTime)
  {
    var chargingAmount = deltaTime * (1f / chargeDurationSec);
    battery = Mathf.Min(1, battery + chargingAmount);
    OnChanged?.Invoke(battery);
  }

  public bool IsEnough => battery > 0;
  public bool IsFull => battery >= 1;

  public void SetFull()
  {
    battery = 1f;
  }
}
