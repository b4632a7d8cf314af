/*
 * On Awake, removes the object when it is marked for Switch only (forSwitch set, forPC cleared),
 * destroying it if destroy is true and otherwise deactivating it; every other flag combination
 * leaves it alone.
 */
using UnityEngine;

namespace Belvatia.Platform
{
    public class PlatformedGameObject : MonoBehaviour
    {
        public bool forSwitch;

        public bool forPC = true;

        public bool destroy = true;

        private void Awake()
        {
            if (forSwitch && !forPC)
            {
                if (destroy)
                {
                    Destroy(gameObject);
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }
}
