/*
 * Switches the background music to an escape track while any enemy is approaching. Setup
 * subscribes to each enemy's status changes and keeps a set of the approaching enemies. UpdateClip
 * derives Normal or Escape from whether that set is empty and acts only when the status changes.
 * On a change it crossfades to the escape clip, or fades the music out over four seconds when the
 * status returns to Normal. PlayBGM starts the normal clip with a fade-in.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

using Belvatia.Data.Singleton;

public class MusicManager : SingletonExisting<MusicManager>
{
  public enum Status
  {
    Normal,
    Escape,
  }

  private Status status = Status.Normal;

  public AudioSource audioSourceBGM;

  public float volumeForNormal = 0.2f;
  public float volumeForEscape = 1f;

  [Header("Normal BGM")]
  [SerializeField] private AudioClip clipNormal;

  [Header("Escape")]
  [SerializeField] private AudioClip clipEscape;

  [Header("Settings")]
  public float fadeInDuration = 3f;
  public float bgmVolume = 0.2f;

  protected override void Awake()
  {
    base.Awake();
    if (IsDestoyed)
    {
    }
  }

  /// <summary>
  /// Being a set, repeated Approach or PreApproach notifications from one enemy count it only once.
  /// </summary>
  private HashSet<Enemy> enemiesApproaching = new HashSet<Enemy>();

  public void Setup(List<Enemy> enemies)
  {
    foreach (var e in enemies)
    {
      // Each lambda captures its own e, so a handler adds or removes only the enemy it was
      // registered for.
      e.behaviour.OnStatusChanged += (status) =>
      {
        if (status == EnemyBehaviorStatemachine.Status.Approach || status == EnemyBehaviorStatemachine.Status.PreApproach)
          enemiesApproaching.Add(e);
        else
          enemiesApproaching.Remove(e);

        UpdateClip();
      };
    }
  }

  public void PlayBGM()
  {
    audioSourceBGM.clip = clipNormal;
    audioSourceBGM.volume = volumeForNormal;
    audioSourceBGM.loop = true;
    audioSourceBGM.Play();

    // The fade starts at 0 and ends at bgmVolume, which overrides volumeForNormal set above.
    // SetUpdate(true) makes it ignore Time.timeScale, so it still runs while the game is paused.
    DOVirtual.Float(0, bgmVolume, fadeInDuration, (float value) => audioSourceBGM.volume = value).SetUpdate(true).SetEase(Ease.InCirc);
  }

  public void StopBGM()
  {
    audioSourceBGM.Stop();
  }

  public void StopBGM(float duration)
  {
    // Fades from the current volume to zero and stops playback only when the fade completes.
    DOVirtual.Float(audioSourceBGM.volume, 0, duration, (float value) => audioSourceBGM.volume = value).OnComplete(() => audioSourceBGM.Stop());
  }

  public void UpdateClip()
  {
    var prev = status;

    status = (enemiesApproaching.Count > 0) ? Status.Escape : Status.Normal;

    if (prev != status)
    {
      if (status == Status.Escape)
      {
        ChangeClip(clipEscape, volumeForEscape, 0.01f);
      }
      else
      {
        StopBGM(4f);
      }
    }
  }

  private void ChangeClip(AudioClip clip, float volume, float duration)
  {
    // Fades out over duration, swaps the clip while silent, then fades in to the target volume.
    // With the 0.01 s used for escape, the switch is nearly instant.
    var seq = DOTween.Sequence();
    seq
      .Append(DOVirtual.Float(audioSourceBGM.volume, 0, duration, (float value) => audioSourceBGM.volume = value))
      .AppendCallback(() =>
      {
        audioSourceBGM.Stop();
        audioSourceBGM.loop = true;
        audioSourceBGM.clip = clip;
        audioSourceBGM.volume = 0;
        audioSourceBGM.Play();
      })
      .Append(DOVirtual.Float(0, volume, duration, (float value) => audioSourceBGM.volume = value))
      .Play();
  }
}
