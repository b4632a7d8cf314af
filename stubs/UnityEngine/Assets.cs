// Stands in for Unity's art assets: blank placeholders with a name (and a length for a clip).
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }
}
