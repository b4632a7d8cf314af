/*
 * Static helper that draws one standard normal sample from two uniform values using the Box-Muller
 * method.
 */
using UnityEngine;
namespace Belvatia.Random
{
    public class Distribution
    {

        /// <summary>
        /// Standard normal distribution (Box-Muller)
        /// </summary>
        /// <returns></returns>
        public static float Normal()
        {
            float rand1 = UnityEngine.Random.value;
            while (rand1 == 0f) rand1 = UnityEngine.Random.value;
            float rand2 = UnityEngine.Random.value;
            // Log(0) would be infinite, hence the retry above; rand1 = 1 gives Log(1) = 0, so the
            // sample is 0.
            return Mathf.Sqrt(-2f * Mathf.Log(rand1)) * Mathf.Cos(2 * Mathf.PI * rand2);
        }
    }

}
