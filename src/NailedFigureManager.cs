/*
 * Spawns figure prefabs at given positions with a random yaw and keeps them in creation order.
 * RemoveLast therefore undoes the most recent spawn, and does nothing when the list is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class NailedFigureManager : MonoBehaviour
{
    List<GameObject> generated = new();

    [SerializeField] GameObject nailedFigurePrefab;

    public void Generate(Vector3 position)
    {
        // Random.value * 360 gives a yaw anywhere from 0 to 360 degrees.
        var go = Instantiate(nailedFigurePrefab, position, Quaternion.Euler(0f, Random.value * 360f, 0f));
        generated.Add(go);
    }

    public void RemoveLast()
    {
        if (generated.Count == 0)
            return;

        var index = generated.Count - 1;
        Destroy(generated[index]);
        generated.RemoveAt(index);
    }
}
