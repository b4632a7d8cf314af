/*
 * Spawns candles evenly spaced along a 0.65 m line centered on root and lights the first N of
 * them. Setup builds the list that SetNumFire works on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class CandleManagerLinear : MonoBehaviour
{
    [SerializeField] Candle candlePrefab;
    [SerializeField] Transform root;

    List<Candle> candles;
    const float width = 65f / 100;//0.65m

    public void Setup(int num)
    {
        candles = new List<Candle>();

        for (int i = 0; i < num; i++)
        {
            var pos = GetPosition(i, num);
            var candle = Instantiate(candlePrefab, pos, Quaternion.identity, transform);
            candles.Add(candle);
        }
    }

    private Vector3 GetPosition(int i, int num)
    {
        // A single candle goes at the center, which also keeps the division below from being by
        // zero.
        if (num == 1)
        {
            return root.position;
        }

        // The spacing splits the width into num-1 gaps. For num 3 it is 0.325, which puts the
        // candles at +0.325, 0 and -0.325 along root.right.
        float u = width / (num - 1);
        return root.position + root.right * width / 2 - root.right * u * i;
    }

    public void SetNumFire(int num)
    {
        for (int i = 0; i < candles.Count; i++)
        {
            candles[i].SetFire(i < num);
        }
    }
}
