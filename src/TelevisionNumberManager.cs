/*
 * Singleton registry that numbers televisions in the order they are activated and looks them up by
 * index with wraparound.
 */
using Belvatia.Data.Singleton;
using UnityEngine;

public class TelevisionNumberManager : Singleton<TelevisionNumberManager>
{
    protected override void Awake()
    {
        base.Awake();//Singleton
    }

    System.Collections.Generic.List<TelevisionVisual> televisions = new();

    public void AddTelevision(TelevisionVisual tv)
    {
        televisions.Add(tv);

        var count = televisions.Count;//in 1..n
        tv.SetNumber(count);
    }

    public int NumberOfTVs => televisions.Count;

    public TelevisionVisual GetTelevisionAt(int n)
    {
        // The index wraps: with 3 TVs, n 4 returns the second one. With no TVs registered, the
        // modulo throws.
        return televisions[n % televisions.Count];
    }
}
