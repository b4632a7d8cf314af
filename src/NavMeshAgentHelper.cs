/*
 * Wraps the NavMeshAgent on the same object and tracks whether a destination was issued. Reached
 * therefore reports arrival only for destinations set through SetDestination. Stop clears that
 * flag and halts the agent, and StopAndResetPath also discards the path.
 */
using UnityEngine;
using UnityEngine.AI;
using Belvatia.Random;

[RequireComponent(typeof(NavMeshAgent))]
public class NavMeshAgentHelper : MonoBehaviour
{
  [HideInInspector]
  public NavMeshAgent agent;
  public float pathReachedThreshold = 0.1f;
  private bool hasDestination = false;
  private Vector3 currentOrigin;
  private Vector3 currentDestination;

  [Header("Debug")]
  public bool pauseIfPathIsNotComplete = true;

  private void DrawPath(NavMeshPath path, Color color)
  {
    var corners = path.corners;
    var n = corners.Length;
    // Draws one segment for each pair of consecutive corners, so n corners give n-1 lines and
    // fewer than two corners draw nothing.
    for (var i = 0; i < n - 1; i++)
    {
      var begin = corners[i];
      var end = corners[i + 1];

      Debug.DrawLine(begin, end, color);
    }
  }

  void Awake()
  {
    agent = GetComponent<NavMeshAgent>();
  }

  public void SetDestination(Vector3 destination)
  {
    currentOrigin = agent.transform.position;
    currentDestination = destination;
    hasDestination = true;

    agent.SetDestination(destination);
    // isStopped is cleared after the new destination is set, so an agent halted by Stop moves
    // again.
    agent.isStopped = false;
  }

  public void Stop()
  {
    hasDestination = false;
    agent.isStopped = true;
  }

  public void StopAndResetPath()
  {
    Stop();
    agent.ResetPath();
  }

  void Update()
  {
  }

  public bool IsPathNotComplete()
  {
    if (agent.pathPending)
    {
      // While the path is still being computed its status is not final, so the method reports it
      // as not incomplete.
      return false;
    }

    return agent.pathStatus != NavMeshPathStatus.PathComplete;
  }

  /// <summary>
  /// Example: with stoppingDistance 0.5 and a threshold of 0.1, the agent counts as arrived once
  /// remainingDistance ≤ 0.6. It also needs a destination and an existing path.
  /// </summary>
  public bool Reached => hasDestination && agent.hasPath && agent.remainingDistance <= agent.stoppingDistance + pathReachedThreshold;
}
