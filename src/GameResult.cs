/*
 * Keeps the game mode, time and final game status in a singleton that is kept across scene loads.
 */
using Belvatia.Data.Singleton;
using UnityEngine;

public class GameResult : Singleton<GameResult>
{
    public GameMode gameMode;
    public float time;
    public MainGameSystem.GameStatus gameStatus;

    protected override void Awake()
    {
        base.Awake();
        // An instance the base Awake reports as destroyed is not marked to persist.
        if( IsDestoyed == true )
        {
            return;
        }
        SetDontDestroyOnLoad();
    }
}
