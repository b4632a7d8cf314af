/*
 * Spawns a ring of candle prefabs around this object and lights the first N of them, with a center
 * light that is on whenever any candle burns. Setup must run before SetNumFire, because Setup
 * creates the candle list.
 */
using Belvatia.Data.Singleton;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class CandleManager : MonoBehaviour
{
    [SerializeField] Light centerLight;
    public float angleStep = 60f;
    public float radiusStep = 0.1f;
    [SerializeField] Candle candlePrefab;

    List<Candle> candles;

    public void Setup(int num)
    {
        candles = new List<Candle>();

        for (int i = 0; i < num; i++)
        {
            // Each candle sits angleStep degrees further round the ring. With the default 60, six
            // candles close the circle and a seventh lands on the first one's angle.
            float angle = angleStep * Mathf.Deg2Rad * i;
            // The radius is the same for every candle: five sixths of radiusStep, about 0.083 for
            // the default 0.1.
            float u = (-1f / 6 + 1) * radiusStep;

            float posX = u * Mathf.Cos(angle);
            float posZ = u * Mathf.Sin(angle);

            var pos = transform.position + new Vector3(posX, 0f, posZ);
            var candle = Instantiate(candlePrefab, pos, Quaternion.identity, transform);
            candles.Add(candle);
        }

        centerLight.enabled = true;
    }

    public void SetNumFire(int num)
    {
        for (int i = 0; i < candles.Count; i++)
        {
            // Candles with an index below num burn, so num 2 lights candles 0 and 1, and any num
            // at or above the count lights them all.
            candles[i].SetFire(i < num);
        }

        centerLight.enabled = num > 0;
    }
}
