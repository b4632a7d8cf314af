/*
 * Places one prefab, chosen at random from props, as a child at this object's position and
 * rotation, drawing from the shared random stream when Awake runs. The didGenerate flag makes any
 * later Generate call do nothing.
 */
using System.Collections.Generic;
using Belvatia.Random;
using UnityEngine;

public class RandomGenerator : MonoBehaviour
{
    [System.Serializable]
    public class Prop
    {
        public GameObject prefab;
    }

    public List<Prop> props = new List<Prop>();

    private GameObject generated;
    private bool didGenerate;

    private void Awake()
    {
        Generate();
    }

    public void Generate()
    {
        if (didGenerate) return;

        var prop = RandomStreamS.Instance.rs.Choice(props);
        generated = Instantiate(prop.prefab, transform.position, transform.rotation, transform);

        didGenerate = true;
    }
}
