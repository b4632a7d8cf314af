// Stands in for Unity namespaces that src/ imports and uses nothing from; each holds one marker attribute so that the namespace exists.
namespace UnityEngine.Serialization
{
    public class FormerlySerializedAsAttribute : System.Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}
