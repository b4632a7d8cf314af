/*
 * Defines a serializable set of dungeon, enemy and battery parameters, an asset type that stores
 * one set, and a singleton holder that keeps the chosen mode and settings across scene loads.
 */
using System;
using Belvatia.Data.Singleton;
using UnityEngine;

[Serializable]
public class GameSettings
{
    public bool fixMap;
    public int seed;

    public float dungeonLength = 0.5f;
    public float branchAmount = 0.3f;
    public float branchLength = 0.5f;
    public float branchLengthVariation = 0.5f;
    public int numStepsRooms = 1;
    public int numEnemies = 1;
    public int numEscapee = 5;
    public float ratioNailsToFigures = 2f;
    public float outletAmount = 0.3f;
    public float lightBatteryDuration = 300f;
    public float lightBatteryDurationOff = 900f;
    public float radioBatteryDuration = 300f;
    public float radioBatteryDurationOff = 900f;
    public bool radioHasMeter = true;

    public GameSettings DeepCopy()
    {
        // Every field is a plain public value, so the JsonUtility round trip copies each of them
        // into a new object.
        string json = JsonUtility.ToJson(this);
        return JsonUtility.FromJson<GameSettings>(json);
    }
}

[CreateAssetMenu(fileName = "GameSettingsData", menuName = "MyGame/Create GameSettingsData")]
public class GameSettingsData : ScriptableObject
{
    public GameSettings gameSettings;
}

public class GameSettingsHolder : Singleton<GameSettingsHolder>
{
    public GameMode gameMode;
    public GameSettings gameSettings;

    protected override void Awake()
    {
        base.Awake();
        if( IsDestoyed == true )
        {
            return;
        }
        DontDestroyOnLoad(this.gameObject);

        // Ensures a default settings object when none was assigned.
        if( gameSettings == null )
        {
            gameSettings = new GameSettings();
        }
    }
}
