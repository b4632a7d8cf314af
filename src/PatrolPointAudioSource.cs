/*
 * Plays a looping sound at a patrol point while any master claims it and stops it when none
 * remain. The clip is picked at random from the list once, at Start.
 */
using System.Collections.Generic;
using UnityEngine;
using Belvatia.Random;

[RequireComponent(typeof(PatrolPoint))]
public class PatrolPointAudioSource : MonoBehaviour
{
  PatrolPoint patrolPoint;

  [SerializeField] private AudioSource audioSource;
  [SerializeField] private List<AudioClip> clips;

  void Start()
  {
    patrolPoint = GetComponent<PatrolPoint>();
    patrolPoint.onMasterStateIsChanged.AddListener(OnChanged);
    // A null or empty list keeps whatever clip the source already has.
    if (clips != null && clips.Count > 0)
    {
      audioSource.clip = RandomStreamS.Instance.rs.Choice(clips);
    }
    audioSource.loop = true;
  }

  private void OnChanged()
  {
    if (patrolPoint.HasMaster)
    {
      audioSource.Play();
    }
    else
    {
      audioSource.Stop();
    }
  }
}
