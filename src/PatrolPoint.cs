/*
 * Marks a patrol position and tracks which transforms currently claim it. Every add or remove
 * raises onMasterStateIsChanged, so listeners can check HasMaster.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PatrolPoint : MonoBehaviour
{
  [SerializeField] private Transform point;
  public UnityEvent onMasterStateIsChanged;

  HashSet<Transform> masterSet = new HashSet<Transform>();
  public bool HasMaster => masterSet.Count > 0;

  public void AddMaster(Transform master)
  {
    masterSet.Add(master);
    // The event fires even when the set is unchanged, such as for a duplicate master.
    onMasterStateIsChanged?.Invoke();
  }

  public void RemoveMaster(Transform master)
  {
    masterSet.Remove(master);
    onMasterStateIsChanged?.Invoke();
  }

  public Vector3 GetPosition()
  {
    return point.position;
  }
}
