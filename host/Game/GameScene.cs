// The GameScene as the editor would hold it: MainGameSystem and the scene's managers; the tiles, the player, the actors and the UIs come from their own builders.
using System.Collections.Generic;
using Belvatia.Achievement;
using Belvatia.Localization;
using Belvatia.UI;
using DunGen;
using UnityEngine;
using UnityEngine.EventSystems;
using static GameHost.Scenes;

namespace GameHost
{
    internal static class GameScene
    {
        internal static void Build()
        {
            Add<EventSystem>("EventSystem");
            AddGeneralInputDetector();
            var tiles = GameTiles.Build();
            var actors = GameActors.Build();
            GameTiles.SetEscapeePrefab(tiles, actors.escapeePrefab);
            Set(actors.sightStealingSystem, "player", GamePlayer.Build());
            GameUIs.Build();

            var failed = Add<LocalizedString>("TextFailed");
            failed.group = "game";
            failed.key = "failed";
            var system = Add<MainGameSystem>("MainGameSystem");
            system.dungeonAnchorToPrefabs = tiles.anchorPrefabs;
            Set(system, "dungeonFlow", tiles.flow);
            Set(system, "baseDungeonArchetype", tiles.archetype);
            Set(system, "stepsTileSet", tiles.stepsTileSet);
            Set(system, "runtimeDungeon", Add<RuntimeDungeon>("Dungeon"));
            Set(system, "navMeshRuntimeGenerator", Add<NavMeshRuntimeGenerator>("NavMeshRuntimeGenerator"));
            Set(system, "screenFader", Add<ScreenFader>("ScreenFader"));
            Set(system, "sightStealingSystem", actors.sightStealingSystem);
            Set(system, "nailedFigureManager", actors.nailedFigureManager);
            Set(system, "enemyPrefab", actors.enemyPrefab);
            Set(system, "pibNailPrefab", actors.nailPrefab);
            Set(system, "outletPrefab", actors.outletPrefab);
            system.stringFailed = failed;
            foreach (var mode in new[] { "Easy", "Normal", "Hard" })
            {
                var achievement = ScriptableObject.CreateInstance<AchievementObject>();
                achievement.name = "Clear" + mode;
                Set(achievement, "achievementId", "clear_" + mode.ToLowerInvariant());
                Set(system, "achievement" + mode, achievement);
            }
        }
    }

    /// <summary>What the tile builder hands to MainGameSystem.</summary>
    internal class Tiles
    {
        internal DunGen.Graph.DungeonFlow flow;
        internal DungeonArchetype archetype;
        internal TileSet stepsTileSet;
        internal List<MainGameSystem.DungeonAnchorToPrefab> anchorPrefabs = new List<MainGameSystem.DungeonAnchorToPrefab>();
    }

    /// <summary>What the actors' builder hands to MainGameSystem: the prefabs it places and the scene objects it holds.</summary>
    internal class Actors
    {
        internal Enemy enemyPrefab;
        internal PickableItemBase nailPrefab;
        internal Outlet outletPrefab;
        internal NailedFigureManager nailedFigureManager;
        internal SightStealingSystem sightStealingSystem;
        /// <summary>The escaped figure that each HidableEscapeeHolder instantiates (its escapeePrefab field).</summary>
        internal Escapee escapeePrefab;
    }
}
