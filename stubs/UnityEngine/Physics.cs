// Stands in for Unity's colliders; plain: they hold their values.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }
}
