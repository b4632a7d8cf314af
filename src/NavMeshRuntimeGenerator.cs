/*
 * Builds a navigation mesh once at runtime on a given root object. It adds a NavMeshSurface
 * configured from this component's fields and from the agent type whose name matches agentName.
 * Calls after the first build do nothing.
 */
using UnityEngine;
using UnityEngine.AI;

public class NavMeshRuntimeGenerator : MonoBehaviour
{
  NavMeshSurface navMeshSurface;
  NavMeshDataInstance navMeshDataInstance;
  int navMeshWalkableArea;

  public string defaultAreaName = "Walkable";
  public string agentName = "Humanoid";
  public CollectObjects collectObjects = CollectObjects.Children;
  public NavMeshCollectGeometry navMeshCollectGeometry = NavMeshCollectGeometry.PhysicsColliders;
  public LayerMask layerMask;

  private bool didGenerate = false;

  public void Generate(GameObject root)
  {
    // This guard stops a second call from adding another surface to the root.
    if (didGenerate) return;

    navMeshSurface = root.AddComponent<NavMeshSurface>();
    navMeshSurface.collectObjects = this.collectObjects;
    navMeshSurface.useGeometry = this.navMeshCollectGeometry;
    navMeshSurface.layerMask = layerMask;
    navMeshSurface.defaultArea = NavMesh.GetAreaFromName(defaultAreaName);

    int agentTypeID = -1;
    // Scans every agent setting; if several share the name, the last match wins.
    var count = NavMesh.GetSettingsCount();
    for (var i = 0; i < count; ++i)
    {
      var settings = NavMesh.GetSettingsByIndex(i);
      var id = settings.agentTypeID;
      if (NavMesh.GetSettingsNameFromID(id) == agentName)
      {
        agentTypeID = id;
      }
    }

    // An unmatched name only logs an error, and the build still proceeds with agentTypeID -1.
    if (agentTypeID < 0)
    {
      Debug.LogError("Missing agentTypeID of " + agentName);
    }
    navMeshSurface.agentTypeID = agentTypeID;
    navMeshSurface.BuildNavMesh();

    didGenerate = true;
  }

  void OnDestroy()
  {
    if (didGenerate)
    {
      NavMesh.RemoveNavMeshData(navMeshDataInstance);
    }
  }
}
