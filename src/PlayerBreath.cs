/*
 * Lets the player hold their breath. While the hold input is pressed and breath remains, the
 * player makes no detectable breathing sound and the reserve drains; otherwise it refills. Each
 * frame updates the breath meter and, unless the player is holding or hidden, emits a detectable
 * sound every detSoundDuration seconds. When holding starts or ends, it switches the heartbeat and
 * voice audio and the holding UI.
 */
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine.InputSystem;
using UnityEngine;
using Hash128 = UnityEngine.Hash128;
using Belvatia;
using Belvatia.Data.Singleton;

public class PlayerBreath : MonoBehaviour
{
  [SerializeField] private Player player;

  public float maxRest = 10;
  /// <summary>
  /// The rates are units per second; with maxRest 10, a full reserve lasts 10 s at consumeRate 1
  /// and refills in 20 s at 0.5.
  /// </summary>
  public float consumeRate = 1; // sec
  public float recoveryRate = 0.5f; // sec

  [Header("DetectableSound")]
  public float detSoundRadius = 0.9f;
  public float detSoundDuration = 0.3f;

  [Header("Audio")]
  public AudioSource audioSourceHeartbeat;
  public AudioSource audioSourceVoice;
  public AudioClip clipBreathStart;
  public AudioClip clipBreathEnd;
  public float heartBeatAudioVolume = 1f;

  bool isHolding;
  float rest;
  float lastTimeDetectableSoundWasGenerated;
  Tween audioTween;
  float lastTimeStopHolding;

  void Start()
  {
    Reset();
  }

  public void Reset()
  {
    rest = maxRest;
  }

  void Update()
  {
    var wasHolding = isHolding;

    isHolding = VirtualGamepad.Instance.gameActions.HoldBreath.ReadValue<float>() > 0.5f;
    // For 0.5 s after letting go, holding is refused, so the player cannot re-press at once.
    if (Time.time - lastTimeStopHolding < 0.5f)
      isHolding = false;

    var shouldGenerateSound = true;
    if (isHolding)
    {
      if (rest > 0)
      {
        shouldGenerateSound = false;
        rest = Mathf.Max(0, rest - Time.deltaTime * consumeRate);
      }
      else
      {
        // An empty reserve ends the hold; shouldGenerateSound stays true, so breathing is audible
        // again in the same frame.
        isHolding = false;
      }
    }
    else
    {
      rest = Mathf.Min(maxRest, rest + Time.deltaTime * recoveryRate);
    }

    GameUI.Instance.meterBreath.SetValue(rest / maxRest);

    if (player.IsHidden)
    {
      shouldGenerateSound = false;
    }

    // This throttles emission so a new sound starts each time the previous one, lasting
    // detSoundDuration, runs out.
    if (shouldGenerateSound && Time.time - lastTimeDetectableSoundWasGenerated >= detSoundDuration)
    {
      lastTimeDetectableSoundWasGenerated = Time.time;
      DetectableSound.Generate(transform.position, detSoundRadius, detSoundDuration, DetectableSound.SoundType.PlayerBreath);
    }

    if (wasHolding != isHolding)
    {
      if (isHolding)
      {
        // Killing a pending fade-out keeps its OnComplete from stopping the heartbeat that is
        // about to restart.
        audioTween?.Kill();
        audioSourceHeartbeat.volume = heartBeatAudioVolume;
        audioSourceHeartbeat.Play();

        audioSourceVoice.clip = clipBreathStart;
        audioSourceVoice.Play();

        HoldingBreathUI.Instance.SetOnOff(true);
      }
      else
      {
        audioTween = DOVirtual.Float(heartBeatAudioVolume, 0f, 0.5f, (float value) => audioSourceHeartbeat.volume = value)
          .OnComplete(() =>
            {
              audioSourceHeartbeat.Stop();
              audioTween = null;
            }
          );

        audioSourceVoice.clip = clipBreathEnd;
        audioSourceVoice.Play();

        HoldingBreathUI.Instance.SetOnOff(false);

        // Records the release time for the 0.5 s lockout, including releases forced by an empty
        // reserve.
        lastTimeStopHolding = Time.time;
      }
    }
  }
}
