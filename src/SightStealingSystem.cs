/*
 * Holds the on/off state that SightStealingEffect follows, starting off, and collects all active
 * Enemy objects when Setup is called.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class SightStealingSystem : MonoBehaviour
{

    [SerializeField] private Player player;

    private List<Enemy> enemies;

    private bool valid = false;

    public bool IsValid => valid;
    public UnityEvent onValidChanged;

    public void Setup()
    {
        enemies = FindObjectsOfType<Enemy>().ToList();
    }
}
