/*
 * A singleton that plays sound effects through a single non-looping AudioSource. Each
 * SoundSettings pairs a clip with the volume and pitch applied before it plays.
 */
using UnityEngine;
using Belvatia.Data.Singleton;

public class OtherSoundEffect : SingletonExisting<OtherSoundEffect>
{
  [System.Serializable]
  public class SoundSettings
  {
    public AudioClip clip;
    public float volume = 1f;
    public float pitch = 1f;

    private void Play()
    {
      OtherSoundEffect.Instance.PlaySoundSettings(this);
    }
  }

  [SerializeField] private AudioSource audioSource;
  public SoundSettings soundOpenExit;

  protected override void Awake()
  {
    base.Awake();
    if (IsDestoyed)
    {
    }
  }

  public void PlayOpenExit()
  {
    PlaySoundSettings(soundOpenExit);
  }

  /// <summary>
  /// All effects share one source, so playing one replaces any effect still sounding.
  /// </summary>
  private void PlaySoundSettings(SoundSettings soundSettings)
  {
    audioSource.clip = soundSettings.clip;
    audioSource.volume = soundSettings.volume;
    audioSource.pitch = soundSettings.pitch;
    audioSource.loop = false;
    audioSource.Play();
  }
}
