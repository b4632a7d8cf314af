// Stands in for the DigitalRuby.LightningBolt asset, which src/ imports and uses nothing from; one marker type so that the namespace exists.
namespace DigitalRuby.LightningBolt
{
    public class LightningBoltScript : UnityEngine.MonoBehaviour
    {
    }
}
