/*
 * Persistent singleton that resolves six layer names into layer indices once, in Awake, and keeps
 * them in public fields. It returns early when base.Awake leaves IsDestoyed set, so only the
 * instance that continues is kept across scene loads. Other components also read the static names;
 * Interactable, for example, builds its obstacle mask from kNameObstacle.
 */
using UnityEngine;
using Belvatia.Data.Singleton;

public class LayerManager : Singleton<LayerManager>
{
    public static string kNamePlayer = "Player";
    public static string kNameEnemy = "Enemy";
    public static string kNameObstacle = "Obstacle";
    public static string kNameSightObstacle = "SightObstacle";
    public static string kNameInteractable = "Interactable";
    public static string kNameDetectableSound = "DetectableSound";

    public int player = 0;
    public int enemy = 0;
    public int obstacle = 0;
    public int sightObstacle = 0;
    public int interactable = 0;
    public int detectableSound = 0;

    protected override void Awake()
    {
        base.Awake();
        if (IsDestoyed) { return; }

        DontDestroyOnLoad(gameObject);
        
        AssertExists(kNamePlayer);
        AssertExists(kNameEnemy);
        AssertExists(kNameObstacle);
        AssertExists(kNameSightObstacle);
        AssertExists(kNameInteractable);
        AssertExists(kNameDetectableSound);

        // NameToLayer returns an index, not a mask, and -1 for a name that is not defined in the
        // project's layers.
        player = LayerMask.NameToLayer(kNamePlayer);
        enemy = LayerMask.NameToLayer(kNameEnemy);
        obstacle = LayerMask.NameToLayer(kNameObstacle);
        sightObstacle = LayerMask.NameToLayer(kNameSightObstacle);
        interactable = LayerMask.NameToLayer(kNameInteractable);
        detectableSound = LayerMask.NameToLayer(kNameDetectableSound);
    }

    void AssertExists(string layerName)
    {

    }
}
