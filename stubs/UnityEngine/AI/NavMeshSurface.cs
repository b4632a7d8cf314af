// Stands in for NavMeshComponents' NavMeshSurface: a build succeeds and does nothing else, since agents need no mesh here.
namespace UnityEngine.AI
{
    public enum CollectObjects
    {
        All,
        Volume,
        Children
    }

    public enum NavMeshCollectGeometry
    {
        RenderMeshes,
        PhysicsColliders
    }

    public class NavMeshSurface : MonoBehaviour
    {
        public int agentTypeID;
        public CollectObjects collectObjects;
        public int defaultArea;
        public int layerMask = ~0;
        public NavMeshCollectGeometry useGeometry;

        public void BuildNavMesh()
        {
        }
    }
}
