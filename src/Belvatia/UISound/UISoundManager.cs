/*
 * Plays every UI sound through one AudioSource on a singleton, so a new clip cuts off the one
 * playing. Clicks, pointer presses and releases, and toggles stamp lastOperationTime, and
 * PlayOnSelect stays silent for disableSelectAfterOperation seconds after such a stamp. Slider
 * sounds are rate-limited and pitched by the slider's normalized value. Timing uses unscaled time
 * and the source ignores listener pause, so sounds keep working while the game is paused or
 * time-scaled.
 */
using UnityEngine;
using Belvatia.Data.Singleton;

namespace Belvatia.UISound
{
  [RequireComponent(typeof(AudioSource))]
  public class UISoundManager : Singleton<UISoundManager>
  {
    AudioSource source;

    [HeaderAttribute("AudioClip")]
    [SerializeField]
    AudioClip clipOnSelect;

    [SerializeField]
    AudioClip clipOnButtonClicked;

    [SerializeField]
    AudioClip clipOnSliderValueChanged;

    [SerializeField]
    AudioClip clipOnPointerDown;

    [SerializeField]
    AudioClip clipOnPointerUp;

    [SerializeField]
    AudioClip clipOnToggleOn;

    [SerializeField]
    AudioClip clipOnToggleOff;


    public float disableSelectAfterOperation = 0.1f;

    [HeaderAttribute("Slider")]
    public float sliderValueChangedSoundMinInterval = 0.05f;
    public float minPitchForSlider = 0.5f;
    public float maxPitchForSlider = 1;



    float lastOperationTime;
    float lastTimeSliderValue;

    void UpdateLastOperationTime()
    {
      lastOperationTime = Time.unscaledTime;
    }

    protected override void Awake()
    {
      base.Awake();

      // Stops here when base Awake reports this instance as destroyed, so such an instance never
      // fetches or configures an AudioSource.
      if (IsDestoyed)
      {
        return;
      }

      source = GetComponent<AudioSource>();
      source.ignoreListenerPause = true;
    }

    public void Play(AudioClip clip, float pitch = 1)
    {
      // Disabling the manager mutes all UI sounds without callers having to change anything.
      if (!enabled)
      {
        return;
      }

      source.pitch = pitch;
      source.clip = clip;
      source.Play();
    }

    /// <summary>
    /// 決定を実行する直前の選択の操作音
    /// </summary>
    public void PlayOnSelect()
    {
    // 決定直後はバグのもとになるので無効
    if (Time.unscaledTime - lastOperationTime < disableSelectAfterOperation)
    {
      return;
    }

    Play(clipOnSelect);
    }

    /// <summary>
    /// 決定音
    /// </summary>
    public void PlayOnButtonClicked()
    {
      UpdateLastOperationTime();

      Play(clipOnButtonClicked);
    }

    public void PlayOnSliderValueChanged(float t01)
    {
      // With the default 0.05 seconds, dragging yields at most about twenty ticks per second;
      // changes in between are dropped without sound.
      if (Time.unscaledTime - lastTimeSliderValue < sliderValueChangedSoundMinInterval)
      {
        return;
      }

      lastTimeSliderValue = Time.unscaledTime;

      // Pitch follows slider position: with the defaults 0.5 and 1, a t01 of 0.5 plays at pitch
      // 0.75.
      Play(clipOnSliderValueChanged, Mathf.Lerp(minPitchForSlider, maxPitchForSlider, t01));
    }

    public void PlayOnPointerDown()
    {
      UpdateLastOperationTime();

      Play(clipOnPointerDown);
    }

    public void PlayOnPointerUp()
    {
      UpdateLastOperationTime();

      Play(clipOnPointerUp);
    }

    public void PlayOnToggled(bool value)
    {
      UpdateLastOperationTime();

      Play(value ? clipOnToggleOn : clipOnToggleOff);
    }
  }
}
