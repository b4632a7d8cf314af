/*
 * Scene-wide holder of one RandomStream. The first instance to wake keeps the stream, later ones
 * destroy their GameObject, and Instance creates a holder on demand.
 */
namespace Belvatia.Random
{
    using UnityEngine;

    public class RandomStreamS : MonoBehaviour
    {   
        private static RandomStreamS instance;
        
        private RandomStream randomStream;
        public RandomStream rs
        {
            get
            {
                return randomStream;
            }
        }
        
        [SerializeField]
        private uint seed0;

        private void Awake()
        {
            if (instance != null)
            {
                Object.Destroy(this.gameObject);
                return;
            }
            instance = this;
            this.randomStream = new RandomStream(this.seed0);
        }
        
        public static RandomStreamS Instance
        {
            get
            {
                if (instance == null)
                {
                    // AddComponent runs Awake immediately, which registers the new instance and
                    // builds its stream from seed0.
                    return new GameObject("RandomStreamS").AddComponent<RandomStreamS>();
                }
                return instance;
            }
            
        }

        /// <summary>
        /// Reseeds the shared stream in place, so every caller using rs continues from the new
        /// sequence.
        /// </summary>
        public void SetSeed(uint seed)
        {
            this.randomStream.SetSeed(seed);
        }
    }
}
