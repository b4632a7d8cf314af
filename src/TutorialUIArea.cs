/*
 * Tracks player-layer colliders inside this trigger and raises OnChanged, on each enter or exit of
 * one, with whether any remain inside.
 */
using System;
using System.Collections.Generic;
using Belvatia.Data.Singleton;
using UnityEngine;

public class TutorialUIArea : MonoBehaviour
{
    public int tutorialId;
    
    /// <summary>
    /// As a set, a collider entering twice counts once, and the area reports empty only after every
    /// tracked collider has left.
    /// </summary>
    private HashSet<Collider> withinColliders = new();

    public event Action<bool> OnChanged;//範囲内に入っている状態が変化した時に発火

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == Singleton<LayerManager>.Instance.player)
        {
            withinColliders.Add(other);
            OnChanged?.Invoke(withinColliders.Count > 0);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.layer == Singleton<LayerManager>.Instance.player)
        {
            withinColliders.Remove(other);
            OnChanged?.Invoke(withinColliders.Count > 0);
        }
    }
}
