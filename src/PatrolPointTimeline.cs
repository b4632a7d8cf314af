/*
 * Plays a timeline while any master claims this patrol point and stops it when none remain. It is
 * stopped in Awake, so it begins idle.
 */
using UnityEngine;
using UnityEngine.Playables;

[RequireComponent(typeof(PatrolPoint))]
public class PatrolPointTimeline : MonoBehaviour
{
  PatrolPoint patrolPoint;

  [SerializeField] private PlayableDirector timeline;

  void Awake()
  {
    patrolPoint = GetComponent<PatrolPoint>();
    patrolPoint.onMasterStateIsChanged.AddListener(OnChanged);
    timeline.Stop();
  }

  private void OnChanged()
  {
    if (patrolPoint.HasMaster)
    {
      timeline.Play();
    }
    else
    {
      timeline.Stop();
    }
  }
}
