/*
 * Builds one play session on a dungeon generated at run time and then runs its events. Start calls
 * Initialize, which seeds the shared random stream and configures copies of the DunGen flow and
 * archetype from the game settings. It then generates the map and bakes the navmesh, places
 * enemies, outlets, anchored prefabs, escapees and nails, and wires player, UI and goal events. If
 * any setup step returns false, Start destroys the spawned enemies and shows a failure message
 * that leads back to the title scene. During play, the callbacks share the gameStatus counters: a
 * death runs through KillUI into Reset, which moves the player and enemies and tops up escapees
 * and nails, while nailing, pausing, reaching the goal and giving up each change time scale, input
 * and scene flow.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using DunGen;
using DunGen.Graph;
using Cinemachine;
using System.Linq;
using Belvatia.Data.Singleton;
using Belvatia.Localization;
using Belvatia.Save;
using Belvatia.UI;
using Belvatia.Preferences;
using Belvatia.Achievement;
using Belvatia.UISound;

/// <summary>
/// Holds the scene references and the lists filled during Initialize; Update, Reset and the event
/// handlers below all read those lists, so Initialize must succeed before they are useful.
/// </summary>
public class MainGameSystem : MonoBehaviour
{
    // =============================================================================
    [System.Serializable]
    public class DungeonAnchorToPrefab
    {
        public DungeonAnchor.AnchorType anchorType;
        public GameObject prefab;
    }

    /// <summary>
    /// Editable table from anchor type to prefab; Awake copies it into dictDungeonAnchorPrefab, and
    /// if one type appears twice the later entry wins.
    /// </summary>
    [SerializeField]
    public List<DungeonAnchorToPrefab> dungeonAnchorToPrefabs = new List<DungeonAnchorToPrefab>();

    // =============================================================================
    [SerializeField]
    private DungeonFlow dungeonFlow;

    [SerializeField]
    private DungeonArchetype baseDungeonArchetype;

    [SerializeField]
    private RuntimeDungeon runtimeDungeon;

    [SerializeField]
    private TileSet stepsTileSet;

    [SerializeField]
    private NavMeshRuntimeGenerator navMeshRuntimeGenerator;

    [SerializeField]
    private SightStealingSystem sightStealingSystem;

    private KillUI killUI;

    private ReviveUI reviveUI;

    private PausePageUIMenu pausePageUIMenu;

    [SerializeField]
    private ScreenFader screenFader;

    private GiveUpScript giveUpScript;

    [SerializeField]
    private Enemy enemyPrefab;

    [SerializeField]
    private PickableItemBase pibNailPrefab;

    [SerializeField]
    private Outlet outletPrefab;

    private TutorialUI[] tutorialUIs;

    private Player player;

    private Goal goal;

    private CandleManager candleManager;

    private List<CandleManagerLinear> linearCandleManagers;

    [SerializeField]
    private NailedFigureManager nailedFigureManager;

    /// <summary>
    /// Filled only by the outlet pass in Initialize; Update ticks these and Reset clears them.
    /// </summary>
    private List<Outlet> outlets = new List<Outlet>();

    /// <summary>
    /// Gathered from every room in Initialize and renamed by index; Update ticks them, and Reset
    /// counts the ones holding an escapee.
    /// </summary>
    private List<HidableEscapeeHolder> hidableEscapeeHolders = new List<HidableEscapeeHolder>();

    /// <summary>
    /// Replaced by a new list in Initialize, so any enemy in it was spawned by PlaceEnemies for
    /// this run.
    /// </summary>
    private List<Enemy> enemies = new List<Enemy>();

    /// <summary>
    /// Every RoomSetup found after generation; used for the PreSetup, holder and PostSetup passes
    /// and for finding the room the player respawns in.
    /// </summary>
    private List<RoomSetup> rooms;

    /// <summary>
    /// Searched for empty slots when nails are placed and counted when nails already in play are
    /// totalled.
    /// </summary>
    private List<ItemHolder> itemHolders;

    private GameSettings gameSettings;

    /// <summary>
    /// Built in Awake from dungeonAnchorToPrefabs; anchors whose type has no entry get no prefab.
    /// </summary>
    private Dictionary<DungeonAnchor.AnchorType, GameObject> dictDungeonAnchorPrefab = new Dictionary<DungeonAnchor.AnchorType, GameObject>();

    /// <summary>
    /// Bounds for CalcDungeonLength, which maps the 0 to 1 dungeonLength setting into 4 to 100
    /// rooms.
    /// </summary>
    private static int kMinNumRooms = 4;
    private static int kMaxNumRooms = 100;

    /// <summary>
    /// Counters copied into GameResult at the goal: numNailed rises when a figure is nailed and
    /// falls by one on revive, numKilled rises on each death, and numBeFound rises each time any
    /// enemy enters PreApproach.
    /// </summary>
    [System.Serializable]
    public class GameStatus
    {
        public int numNailed;

        public int numKilled;

        public int numBeFound;
    }

    public GameStatus gameStatus = new GameStatus();

    /// <summary>
    /// Set to true only in OnGiveUp.
    /// </summary>
    public bool didGiveUp;

    [Header("Achievements")]
    [SerializeField] private AchievementObject achievementEasy;
    [SerializeField] private AchievementObject achievementNormal;
    [SerializeField] private AchievementObject achievementHard;

    [Header("Text")]
    public LocalizedString stringFailed;

    [Header("Test")]
    public bool enableRoomCullingEvenIfInEditor;

    // =============================================================================
    void Awake()
    {
        // Awake runs before Start, so the lookup table exists by the time Initialize places
        // anchored objects.
        foreach (var entry in dungeonAnchorToPrefabs)
        {
            dictDungeonAnchorPrefab[entry.anchorType] = entry.prefab;
        }
    }

    // =============================================================================
    void Start()
    {
        var succeeded = Initialize();
        print($"MainGameSystem.Initialize -> {succeeded}");

        // Initialize can fail after PlaceEnemies has run (the patrol point check), so enemies
        // spawned up to that point are removed here before the message opens.
        if (succeeded == false)
        {
            // failed to generate
            foreach (var enemy in enemies)
            {
                Destroy(enemy.gameObject);
            }

            StartCoroutine(OpenFailedMessage());
        }
        else
        {
            // The fade-in happens only on success; the failure path shows the message instead.
            screenFader.FadeIn();

            Cursor.visible = false; // hide cursor since screen has been already setup.
        }
    }

    // =============================================================================
    IEnumerator OpenFailedMessage()
    {
        // A build that failed early has not looked these up yet.
        player = FindObjectOfType<Player>();
        tutorialUIs = FindObjectsOfType<TutorialUI>();
        // Freezes scaled time behind the message; WaitUntil is checked once per frame rather than
        // timed, so it still completes at a time scale of zero.
        Time.timeScale = 0.0f;
        // Hides the game UI and tutorials and disables the player controller; this uses player and
        // tutorialUIs, which is why they are looked up first.
        OnGeneralUIShowHide(true, null);
        SingletonExisting<PauseUI>.Instance.gameObject.SetActive(false);
        player.gameObject.SetActive(false);
        yield return new WaitUntil(() => Singleton<LocalizationState>.Instance.IsReady);
        SingletonExisting<MessageUI>.Instance.Open(stringFailed.text, () =>
        {
            // Closing the failure message is the only way out of this path, and it loads the title
            // scene.
            SceneManager.LoadScene("TitleScene");
        });
    }

    // =============================================================================
    private void OnDestroy()
    {
        // Goal, pause and the failure path can leave the time scale at zero, and the value is
        // global, so it is restored when this object is destroyed on a scene change.
        Time.timeScale = 1.0f;
    }

    // =============================================================================
    bool Initialize()
    {
        print("Initialize 0");

        // load settings
        gameSettings = Singleton<GameSettingsHolder>.Instance.gameSettings;

        // UI
        killUI = FindObjectOfType<KillUI>();
        reviveUI = FindObjectOfType<ReviveUI>();

        pausePageUIMenu = FindObjectOfType<PausePageUIMenu>();
        // Give-up is driven from the pause menu's event rather than polled.
        pausePageUIMenu.onGiveUp += OnGiveUp;

        giveUpScript = FindObjectOfType<GiveUpScript>();

        // init random seed
        var rs = Belvatia.Random.RandomStreamS.Instance.rs;
        // Without a fixed map, a new seed from 0 to 99999 is drawn. The same seed feeds both the
        // shared stream and DunGen below, so the layout and every placement made through rs can be
        // repeated from it.
        if (gameSettings.fixMap == false)
        {
            gameSettings.seed = Mathf.RoundToInt(99999.0f * Random.value);
        }
        rs.SetSeed(gameSettings.seed);

        // prepare dungen
        var dungeonFlow = Instantiate(this.dungeonFlow);

        // Minimum and maximum are both numRooms, so the main path length is fixed; for example,
        // dungeonLength 0.5 gives 4 + round(0.5 * 96) = 52.
        var numRooms = CalcDungeonLength();
        dungeonFlow.Length = new IntRange(numRooms, numRooms);
        dungeonFlow.GlobalProps.Clear();

        // Branch count scales with the room count; for example, branchAmount 0.25 with 52 rooms
        // gives 13 branches.
        var numBranch = Mathf.RoundToInt(gameSettings.branchAmount * numRooms);
        dungeonFlow.BranchCount = new IntRange(numBranch, numBranch);

        var dupArchitype = Instantiate(baseDungeonArchetype);

        // branchLength 0.5 gives a maximum depth of 5, and branchLengthVariation 0.4 then gives
        // round(0.4 * 5) = 2; each end is raised to at least 1.
        var branchLengthMax = Mathf.RoundToInt(gameSettings.branchLength * 10.0f);
        var branchLengthMin = Mathf.RoundToInt(gameSettings.branchLengthVariation * branchLengthMax);
        dupArchitype.BranchingDepth = new IntRange(Mathf.Max(1, branchLengthMin), Mathf.Max(1, branchLengthMax));

        // Each archetype entry on each line is replaced by the one tuned duplicate, keeping the
        // number of entries per line.
        foreach (var line in dungeonFlow.Lines)
        {
            line.DungeonArchetypes = line.DungeonArchetypes
                .Select(_ => dupArchitype)
                .ToList();
        }

        // Lets the generator request the steps tiles from InjectStepsTiles while it builds the
        // layout.
        runtimeDungeon.Generator.TileInjectionMethods += InjectStepsTiles;

        runtimeDungeon.Generator.DungeonFlow = dungeonFlow;
        // Seed randomization is turned off so the seed assigned on the next line is the one used.
        runtimeDungeon.Generator.ShouldRandomizeSeed = false;
        runtimeDungeon.Generator.Seed = gameSettings.seed;

        // generate map
        try
        {
            // An exception during generation is logged and reported as failure, so Start shows the
            // message instead of running a half-built level.
            runtimeDungeon.Generate();
        }
        catch (System.Exception e)
        {
            print(e);
            print("Caught exception from runtimeDungeon.Generate()");
            return false;
        }

        // Generation can also end without throwing yet report Failed, which is treated the same
        // way.
        if (runtimeDungeon.Generator.Status == GenerationStatus.Failed)
        {
            return false;
        }

        // The analyzer's main path, branch path and branch lists drive all later placement, so
        // this must run before enemies, outlets, escapees and nails are placed.
        Singleton<DungeonTreeAnalyzer>.Instance.AnalyzeDungeon(runtimeDungeon.Generator.CurrentDungeon);

        var totalNumRooms = Singleton<DungeonTreeAnalyzer>.Instance.MainPathRooms.Count()
            + Singleton<DungeonTreeAnalyzer>.Instance.BranchPathRooms.Count();
        print($"Total Num of Rooms: {totalNumRooms}");

        // Door colliders are switched off only around the bake and switched back on right after
        // it.
        SetColliderEnabledForNavMeshBake(false);
        navMeshRuntimeGenerator.Generate(runtimeDungeon.gameObject);
        SetColliderEnabledForNavMeshBake(true);

        // Each room gets the shared seeded stream, so its own random setup follows the map seed.
        rooms = FindObjectsOfType<RoomSetup>().ToList();
        foreach (var room in rooms)
        {
            room.PreSetup(rs);
        }

        tutorialUIs = FindObjectsOfType<TutorialUI>();
        foreach (var tutorialUI in tutorialUIs)
        {
            tutorialUI.Setup();
        }

        var dungeonAnchors = FindObjectsOfType<DungeonAnchor>();

        // Cleared before placement so the failure path and later callbacks only see this run's
        // enemies.
        enemies = new List<Enemy>();

        int numPlacedEnemies = 0;
        // Repeats until the requested count is reached, adding whatever each call managed to
        // place.
        while (numPlacedEnemies < gameSettings.numEnemies)
        {
            numPlacedEnemies += PlaceEnemies(gameSettings.numEnemies - numPlacedEnemies);
        }

        foreach (var enemy in enemies)
        {
            // Counts transitions, not enemies: one enemy entering PreApproach three times adds
            // three to numBeFound.
            enemy.behaviour.OnStatusChanged += (enemyStatus) =>
            {
                if (enemyStatus == EnemyBehaviorStatemachine.Status.PreApproach)
                {
                    ++gameStatus.numBeFound;
                }
            };
        }

        player = FindObjectOfType<Player>();
        player.OnKilled += OnPlayerIsKilled;

        candleManager = FindObjectOfType<CandleManager>();
        // The round candle manager may not exist in the scene, hence the null check; the linear
        // ones are handled as a list that may be empty.
        candleManager?.Setup(gameSettings.numEscapee);

        linearCandleManagers = FindObjectsOfType<CandleManagerLinear>().ToList();
        linearCandleManagers.ForEach(mgr => mgr.Setup(gameSettings.numEscapee));

        // Main path rooms come first and branch rooms second; that order decides which rooms the
        // ratio pass below gives outlets to.
        var outletParentRooms = new List<RoomSetup>();
        outletParentRooms.AddRange(
            Singleton<DungeonTreeAnalyzer>.Instance.MainPathRooms
            .Where(room => room.HasAnyAnchor(DungeonAnchor.AnchorType.OutletAnchor)));
        outletParentRooms.AddRange(
            Singleton<DungeonTreeAnalyzer>.Instance.BranchPathRooms
            .Where(room => room.HasAnyAnchor(DungeonAnchor.AnchorType.OutletAnchor)));
        
        // Accumulator that starts at 1, so the first room always gets outlets. Each room adds
        // outletAmount, and a room is fitted when the total is at least 1, which then spends 1.
        // With 0.5 the totals run 1, 0.5, 1, 0.5, so every other room is fitted; with 0, only the
        // first. A fitted room gets an outlet on each of its OutletAnchor anchors.
        var ratio = 1.0f;
        foreach (var room in outletParentRooms)
        {
            if (ratio >= 1.0f)
            {
                foreach (var anchor in room.GetGeneratedAnchors().Where(anchor => anchor.GetAnchorType() == DungeonAnchor.AnchorType.OutletAnchor))
                {
                    var tmpOutlet = Instantiate(outletPrefab, anchor.transform);
                    tmpOutlet.Setup(player);
                    outlets.Add(tmpOutlet);
                }
                --ratio;
            }
            ratio += gameSettings.outletAmount;
        }

        // place anchored objects
        foreach (var anchor in dungeonAnchors)
        {
            GameObject prefab;
            // Uses the anchors found before the outlets were created; the spawned object is placed
            // at the anchor's position and rotation and then parented to the anchor.
            if (dictDungeonAnchorPrefab.TryGetValue(anchor.GetAnchorType(), out prefab) == true)
            {
                var anchoredObject = Instantiate(prefab, anchor.GetPosition(), anchor.transform.rotation);
                anchoredObject.transform.SetParent(anchor.transform);
            }
        }

        // generate additional objects/maps
        foreach (var randomGenerator in FindObjectsOfType<RandomGenerator>())
        {
            randomGenerator.Generate();
        }

        // A map without patrol points fails setup, which sends Start down the failure path.
        if (FindObjectsOfType<PatrolPoint>().Count() == 0)
        {
            Debug.LogError("No PatrolPoints");
            return false;
        }

        itemHolders = FindObjectsOfType<ItemHolder>().ToList();
        // Every room prepares its holders before any are gathered, so the gathering loop below
        // sees the complete set.
        foreach (var room in rooms)
        {
            room.SetupHidableEscapeeHolder();
        }

        foreach (var room in rooms)
        {
            hidableEscapeeHolders.AddRange(room.HidableEscapeeHolders);

            // Each holder starts empty so escapee placement begins from a known state.
            foreach (var hidableEscapeeHolder in room.HidableEscapeeHolders)
            {
                hidableEscapeeHolder.SetHasEscapee(false);
            }
        }

        // Names follow gathering order, so the same seed gives the same names.
        for (int i = 0; i < hidableEscapeeHolders.Count(); ++i)
        {
            hidableEscapeeHolders[i].gameObject.name = $"HidableEscapeeHolder_{i}"; 
        }

        {
            // If fewer escapees fit than requested, the setting is lowered to the placed count, so
            // the goal can still open. For example, a request of 8 with 6 placed makes numEscapee
            // 6 for the candles, GameUI and nail count.
            var numPlaced = PlaceEscapees(gameSettings.numEscapee);
            if (gameSettings.numEscapee != numPlaced)
            {
                Debug.LogWarning($"指定数分のEscapeeを設置できませんでした");
                gameSettings.numEscapee = numPlaced;
            }
        }

        // Called after the escapee count may have been lowered, so the UI shows the number
        // actually placed.
        SingletonExisting<GameUI>.Instance.Setup(gameSettings.numEscapee);

        // Runs after escapee placement because the number of nails needed comes from numEscapee.
        SetupNails();

        // let rooms know that setup is completed for post-installation adjustment
        foreach (var room in rooms)
        {
            // Runs only after all placement, so rooms see their final contents.
            room.PostSetup();
        }

        player.playerLight.battery.runOutDurationSec = gameSettings.lightBatteryDuration;
        player.playerLight.battery.runOutDurationSecOff = gameSettings.lightBatteryDurationOff;
        // Both player devices get the full holder list; the radio also gets the enemies.
        player.poweredLight.Setup(hidableEscapeeHolders);

        player.radio.Setup(enemies, hidableEscapeeHolders, gameSettings.radioHasMeter);
        player.radio.battery.runOutDurationSec = gameSettings.radioBatteryDuration;
        player.radio.battery.runOutDurationSecOff = gameSettings.radioBatteryDurationOff;

        goal = FindObjectOfType<Goal>();
        // The goal object is also opened and closed by UpdateOthersByNumNailed, so it must be
        // found before the call below.
        goal.OnGoal += DoMeOnGoal;

        // 設定
        var preferencesReflector = FindObjectOfType<PreferencesReflector>();
        preferencesReflector.Setup();

        var preferencesManager = FindObjectOfType<PreferencesManager>();
        preferencesManager.Setup();

        // UI Callbacks
        SingletonExisting<PauseUI>.Instance.OnOpenClose += OnPauseUIOpenClose;
        SingletonExisting<DocumentUI>.Instance.OnShowHide += OnDocumentUIShowHide;

        killUI.OnCardiogramStarted += OnKillUICardiogramStarted;

        killUI.OnCompleted += OnKillUICompleted;

        reviveUI.onChooseNumber += OnReviveUIClosed;

        // UI sounds stay off during play and are turned on only while the pause UI is open.
        Singleton<UISoundManager>.Instance.enabled = false;

        // Sets the candles, goal and UI for zero nailed; if numEscapee is 0, remain is 0 and the
        // goal opens at once.
        UpdateOthersByNumNailed();

        SingletonExisting<MusicManager>.Instance.Setup(enemies);
        SingletonExisting<MusicManager>.Instance.StopBGM();

        // Starts the run timer, which is paused by the kill sequence and the goal and restarted in
        // Reset.
        Singleton<TimeCounter>.Instance.StartCount();

        ValidateGameState();

        return true;
    }

    void ValidateGameState()
    {
        var numNailAll = FindObjectsOfType<PickableItemBase>()
            .Where(pib => pib.ident == Item.Ident.Nail)
            .Count();

        var numNailInItemHolders = itemHolders
            .Where(ih => ih.HasItem && ih.CurrentIdent == Item.Ident.Nail)
            .Count();

    }

    /// <summary>
    /// dungeonLength is clamped to 0 to 1 before scaling, so 0 gives 4 rooms, 1 gives 100, 0.25
    /// gives 4 + 24 = 28 and 1.5 acts as 1. InjectStepsTiles also uses this value.
    /// </summary>
    int CalcDungeonLength()
    {
        var rangeLength = kMaxNumRooms - kMinNumRooms;
        var numRooms = kMinNumRooms + Mathf.RoundToInt(Mathf.Clamp(gameSettings.dungeonLength, 0.0f, 1.0f) * rangeLength);
        return numRooms;
    }

    // =============================================================================
    int PlaceEnemies(int number)
    {
        // Returns how many enemies this call spawned; the caller loops until the total matches the
        // setting.
        int numPlaced = 0;

        // First candidates are main path rooms at depth 2 or more, keeping enemies away from the
        // start of the path.
        var rooms = Singleton<DungeonTreeAnalyzer>.Instance.MainPathRooms
            .Where(room => room.roomInfo.mainPathDepth >= 2).ToList();
        for (int i = 0; i < number; ++i)
        {
            // When the candidate list runs out, it is refilled with all branch path rooms, and
            // refilled again each time that list runs out; if there are no branch rooms, the call
            // returns early with a partial count.
            if (rooms.Count == 0)
            {
                rooms = Singleton<DungeonTreeAnalyzer>.Instance.BranchPathRooms.ToList();
                if (rooms.Count == 0)
                {
                    return numPlaced;
                }
            }

            // Each chosen room is removed below, so no two enemies share a room until the current
            // list is used up.
            var room = Belvatia.Random.RandomStreamS.Instance.rs.Choice(rooms);
            var enemy = Instantiate(enemyPrefab, room.GetEnemySpawnPosition(), Quaternion.identity);

            enemies.Add(enemy);
            rooms.Remove(room);

            // The index counts from zero within this call, not across the whole loop in
            // Initialize.
            enemy.enemyFormManager.Setup(i);

            ++numPlaced;
        }

        return numPlaced;
    }

    // =============================================================================
    int PlaceEscapees(int number)
    {
        // Branches are filled first; only the remainder goes to the main path, and the total
        // actually placed is returned.
        int numInBranches = PlaceEscapeeInBranches(number);

        int residue = number - numInBranches;
        int placedOnMainPath = 0;
        if (residue > 0)
        {
            placedOnMainPath = PlaceEscapeeOnMainPath(residue);
        }

        return numInBranches + placedOnMainPath;
    }

    // =============================================================================
    int PlaceEscapeeInBranches(int number)
    {
        // Spreads escapees across branches by tracking which branches already got one in the
        // current round.
        var rs = Belvatia.Random.RandomStreamS.Instance.rs;

        // Shuffled with the seeded stream, so the order of trying branches follows the map seed.
        var branches = rs.Shuffle(Singleton<DungeonTreeAnalyzer>.Instance.Branches).ToList();
        int numPlaced = 0;

        // Branches that got an escapee this round; such a branch is skipped until the round
        // resets.
        var assignedBranchPath = new HashSet<DungeonTreeAnalyzer.Branch>();

        for (int i = 0; i < number; ++i)
        {
            // When the assigned set has as many entries as the branch list, the list is reshuffled
            // and the set cleared. For example, with 3 branches and 5 escapees, the first three go
            // one per branch and the last two start a new round.
            if (branches.Count() == assignedBranchPath.Count())
            {
                branches = rs.Shuffle(Singleton<DungeonTreeAnalyzer>.Instance.Branches).ToList();
                assignedBranchPath.Clear();
            }

            // Tries branches in shuffled order and places at most one escapee per outer iteration;
            // if no branch qualifies, that iteration places nothing and the returned count is
            // lower.
            foreach (var branch in branches)
            {
                if (assignedBranchPath.Contains(branch))
                {
                    continue;
                }

                // Only rooms with at least one empty holder are considered, so a branch whose
                // holders are all full is skipped.
                var candidateRooms = branch.rooms.Where(room => room.HasAnyEmptyHidableEscapeeHolder());
                if (candidateRooms.Count() == 0)
                {
                    continue;
                }
                var selectedRoom = rs.Choice(candidateRooms);

                // エスケーピーを設置
                if (selectedRoom.HidableEscapeeHolders.Where(holder => holder.HasEscapee == false).Count() == 0)
                {
                    continue;
                }

                // A random empty holder in the chosen room receives the escapee.
                var targetHolder = rs.Choice(selectedRoom.HidableEscapeeHolders.Where(holder => !holder.HasEscapee));
                targetHolder.SetHasEscapee(true);

                assignedBranchPath.Add(branch);

                ++numPlaced;
                break;
            }
        }

        return numPlaced;
    }

    // =============================================================================
    int PlaceEscapeeOnMainPath(int number)
    {
        // Main path placement, used for escapees the branches could not take.
        var rs = Belvatia.Random.RandomStreamS.Instance.rs;

        // The first pass prefers rooms that have an empty holder and no escapee yet, so escapees
        // spread one per room.
        var rooms = rs.Shuffle(Singleton<DungeonTreeAnalyzer>.Instance.MainPathRooms
            .Where(room => room.HasAnyEmptyHidableEscapeeHolder() && room.HasAnyFilledHidableEscapeeHolder() == false)).ToList();
        int numPlaced = 0;
        for (int i = 0; i < number; ++i)
        {
            // Once those rooms are used up, the list is rebuilt from every main path room that
            // still has an empty holder, allowing a second escapee in a room.
            if (rooms.Count() == 0)
            {
                rooms = rs.Shuffle(Singleton<DungeonTreeAnalyzer>.Instance.MainPathRooms
                    .Where(room => room.HasAnyEmptyHidableEscapeeHolder())).ToList();
            }

            // With no empty holder anywhere on the main path, the loop stops and the shorter count
            // is returned.
            if (rooms.Count() == 0)
            {
                Debug.LogError($"No rooms has empty holder!");
                break;
            }

            var room = rs.Choice(rooms);
            var targetHolder = rs.Choice(room.HidableEscapeeHolders.Where(holder => !holder.HasEscapee));
            targetHolder.SetHasEscapee(true);

            // Removing the room keeps each pass to one escapee per room.
            rooms.Remove(room);

            ++numPlaced;
        }

        return numPlaced;
    }

    /// <summary>
    /// Nails needed equals escapees times a ratio that is never below 1, rounded up; for example, 6
    /// escapees at 1.3 gives ceil(7.8) = 8, and at 0.5 the ratio becomes 1, giving 6.
    /// </summary>
    int CalcNumNailRequired()
    {
        // The floor of 1 keeps at least one nail per escapee.
        var ratio = Mathf.Max(1.0f, gameSettings.ratioNailsToFigures);
        return Mathf.CeilToInt(gameSettings.numEscapee * ratio);
    }

    /// <summary>
    /// Places only the shortfall between required nails and nails already in play, so it can be
    /// called again on revive without piling up nails.
    /// </summary>
    void SetupNails()
    {
        var rs = Belvatia.Random.RandomStreamS.Instance.rs;

        // Nails already used, carried, in holders or loose on the floor count toward the total.
        var numNailsToBeUsed = gameStatus.numNailed
            + player.inventory.NumNail
            + itemHolders.Where(hld => hld.HasItem && hld.CurrentIdent == Item.Ident.Nail).Count()
            + FindObjectsOfType<PickableItemBase>().Where(pib => pib.ident == Item.Ident.Nail).Count();

        // calc nails to place
        var numToBePlaced = CalcNumNailRequired() - numNailsToBeUsed;
        // Nothing to place when enough nails already exist.
        if (numToBePlaced <= 0)
        {
            return;
        }

        // check itemHolder
        int numInItemHolder = 0;
        // Fills empty item holders first; SetItem can return false, and only successful placements
        // count. For example, 8 needed, 3 in play and 2 holders accepting leaves 3 nails for the
        // floor.
        foreach (var ih in rs.Sample(numToBePlaced, itemHolders.Where(hld => !hld.HasItem)))
        {
            if (ih.SetItem(Item.Ident.Nail))
            {
                ++numInItemHolder;
            }
        }

        // Whatever the holders could not take is dropped as loose nails below.
        numToBePlaced -= numInItemHolder;
        if (numToBePlaced <= 0)
        {
            return;
        }

        // check hidable holders
        var candidateRooms = Singleton<DungeonTreeAnalyzer>.Instance.Rooms
            .Where(room => !room.isStartRoom && !room.isGoalRoom && room.HasAnyHidableEscapeeHolder());

        // Rooms are picked with replacement from those other than start and goal that have hidable
        // holders, so several nails can land beside the same holder.
        for (int i = 0; i < numToBePlaced; ++i)
        {
            var room = rs.Choice(candidateRooms);
            var holder = rs.Choice(room.HidableEscapeeHolders);

            PickableItemBase prefab = pibNailPrefab;
            // Offsets of up to 0.2 on x and z plus a random yaw come from UnityEngine.Random, not
            // the seeded stream, so these values are not tied to the map seed.
            var x = (Random.value * 0.4f) - 0.2f;
            var z = (Random.value * 0.4f) - 0.2f;
            Instantiate(prefab, holder.transform.position + new Vector3(x, 0.0f, z),
                Quaternion.Euler(0.0f, Random.value * 360.0f, 0.0f));
        }
    }

    // =============================================================================
    void Update()
    {
        // Holders and outlets are updated from this single Update through ManualUpdate, in list
        // order.
        foreach (var hidableEscapeeHolder in hidableEscapeeHolders)
        {
            hidableEscapeeHolder.ManualUpdate();
        }

        foreach (var outlet in outlets)
        {
            outlet.ManualUpdate();
        }
    }

    // =============================================================================
    void InjectStepsTiles(RandomStream randomStream, ref List<InjectedTile> tilesToInject)
    {
        // The steps room count is capped at a third of the room count (integer division, so 52
        // rooms allow 17) and never goes below 0.
        var numStepsRooms = Mathf.Max(0, Mathf.Min(CalcDungeonLength() / 3, gameSettings.numStepsRooms));
        bool isMainPath = true;
        float placementProportion = 1.0f;
        for (int i = 0; i < numStepsRooms; ++i)
        {
            // Spreads the tiles evenly along the main path; for example, 3 steps rooms get 0.25,
            // 0.5 and 0.75.
            var placementIndex = (1.0f / (numStepsRooms + 1)) * (i + 1);
            InjectedTile injectedTile = new InjectedTile(stepsTileSet, isMainPath, placementIndex, placementProportion, false);
            tilesToInject.Add(injectedTile);
        }
    }

    /// <summary>
    /// NavMeshのベイク時に参照されるドアのCollisionを有効化/無効化する
    /// </summary>
    private void SetColliderEnabledForNavMeshBake(bool aEnabled)
    {
        foreach (var door in FindObjectsOfType<DoorOpenable>())
        {
            door.SetColliderEnabled(aEnabled);
        }
        foreach (var door in FindObjectsOfType<DoorSlidable>())
        {
            door.SetColliderEnabled(aEnabled);
        }
    }

    // =============================================================================
    void OnPlayerIsKilled()
    {
        // Start of the death sequence; it continues in the KillUI callbacks below.
        print("Killed!");

        player.SetHasLight(false);
        player.SetHasRadio(false);

        SingletonExisting<VirtualGamepad>.Instance.DisableAllActions();
        SingletonExisting<GameUI>.Instance.ShowHide(false);

        foreach (var tutorialUI in tutorialUIs)
        {
            tutorialUI.ShowHide(false);
        }

        // Along with disabling every gamepad action above, this stops the player from acting while
        // the kill UI runs.
        player.playerController.SetValid(false);

        // Incremented before StartKilling so the kill UI receives the count including this death.
        ++gameStatus.numKilled;

        // The kill UI's callbacks lead either to ReviveUI and Reset or to reloading the game
        // scene.
        killUI.StartKilling(true, gameStatus.numKilled);
    }

    /// <summary>
    /// Stops music, pauses the timer and freezes the enemies while the cardiogram plays.
    /// </summary>
    void OnKillUICardiogramStarted()
    {
        SingletonExisting<MusicManager>.Instance.StopBGM();

        // ポーズにする
        Singleton<TimeCounter>.Instance.PauseCount();

        // Enemies stay frozen until ResetEnemies gives them new positions.
        foreach (var enemy in enemies)
        {
            enemy.behaviour.Freeze();
        }
    }

    /// <summary>
    /// Receives whether the player survives: true resets the kill UI and opens the revive choice,
    /// and false reloads the game scene.
    /// </summary>
    void OnKillUICompleted(bool alive)
    {
        if (alive)
        {
            killUI.Reset();
            reviveUI.Open();
            return;
        }
        
        // ゲームオーバー
        SceneManager.LoadScene("GameScene"); // リトライ
    }

    /// <summary>
    /// The number chosen in ReviveUI selects the respawn television.
    /// </summary>
    private void OnReviveUIClosed(int tvNumber)
    {
        Reset(tvNumber);
    }

    // =============================================================================
    void Reset(int tvNumber)
    {
        // Undoes the input and UI lock applied in OnPlayerIsKilled.
        SingletonExisting<VirtualGamepad>.Instance.EnableAllActions();
        SingletonExisting<GameUI>.Instance.ShowHide(true);
        foreach (var tutorialUI in tutorialUIs)
        {
            tutorialUI.ShowHide(true);
        }

        // ネイルと放置したフィギュアを削除し、ステータスを更新する
        if (gameStatus.numNailed > 0)
        {
            // Death costs one nailed figure if there is one; otherwise a carried nail is taken.
            // Either way, the count drives the candles and goal again, so an open goal can close.
            --gameStatus.numNailed;
        }
        else
        {
            player.inventory.SubtractNail();
        }
        // Must follow the decrement so the candles, goal and GameUI show the reduced count.
        UpdateOthersByNumNailed();
        // Removes the most recent figure created by CallMeOnFigureNailed.
        nailedFigureManager.RemoveLast();

        // Outlets are cleared on each revive.
        foreach(var outlet in outlets)
        {
            outlet.Clear();
        }

        // プレイヤーのライト・ラジオを戻す
        player.SetHasLight(true);
        player.SetHasRadio(true);
        player.playerLight.battery.SetFull();
        player.radio.battery.SetFull();
        player.playerController.SetValid(true);

        Vector3 rewindPosition;
        // tvNumber is one-based: 0 means no television was reached, so the player returns to the
        // origin; 2, for example, uses the television at index 1.
        if (tvNumber == 0)
        {
            // テレビを1つも見ていない場合
            rewindPosition = Vector3.zero;
            player.Reset(rewindPosition);
        }
        else
        {
            rewindPosition = Singleton<TelevisionNumberManager>.Instance.GetTelevisionAt(tvNumber - 1).GetWarpPosition();
            player.Reset(rewindPosition);
        }
        // Enemies are repositioned relative to the same point the player returns to.
        ResetEnemies(rewindPosition);

        // 時間計測を再開
        Singleton<TimeCounter>.Instance.StartCount();

        // 欠けている設置数だけ、脱出者を生成・再配置
        {
            // Escapees are counted as nailed, loose in the world or in holders. For example, 6
            // required with 1 nailed after the penalty, 1 loose and 3 in holders gives 1 missing,
            // which is placed again.
            var numInHolders = hidableEscapeeHolders.Where(hld => hld.HasEscapee).Count();
            var numInWorld = FindObjectsOfType<Escapee>().Length;
            var numEscapees = gameStatus.numNailed + numInWorld + numInHolders;
            var numMissing = gameSettings.numEscapee - numEscapees;
            if (numMissing > 0)
            {
                PlaceEscapees(numMissing);
            }
        }

        // 足りない数だけ、アイテムを生成・再配置
        {
            // Nails are counted as nailed, carried, in item holders and on the floor, matching the
            // count used in SetupNails.
            var numNailsInInventory = player.inventory.NumNail;
            var numNailsInItemHolders = itemHolders.Where(hld => hld.HasItem && hld.CurrentIdent == Item.Ident.Nail).Count();
            var numNailsOnFloor = FindObjectsOfType<PickableItemBase>().Where(pib => pib.ident == Item.Ident.Nail).Count();
            var numNails = gameStatus.numNailed + numNailsInInventory + numNailsInItemHolders + numNailsOnFloor;

            var numMissing = CalcNumNailRequired() - numNails;
            if (numMissing > 0)
            {
                // The first top-up goes only to empty item holders.
                foreach (var ih in Belvatia.Random.RandomStreamS.Instance.rs.Sample(numMissing, itemHolders.Where(hld => !hld.HasItem).ToList()))
                {
                    ih.SetItem(Item.Ident.Nail);
                }
            }
        }
        // SetupNails recounts and drops loose nails for any shortfall the holders could not cover.
        SetupNails();

        ValidateGameState();
    }

    /// <summary>
    /// Moves each enemy away from the respawn point: branches first, then main path rooms.
    /// </summary>
    void ResetEnemies(Vector3 playerRespawnPosition)
    {
        // プレイヤーが復活する部屋を探す
        RoomSetup roomSpawn = null;
        // The respawn room is the first room whose collider contains the slightly raised point, in
        // the order of the rooms list.
        foreach (var room in rooms)
        {
            // 部屋のColliderのY成分が高く、playerの位置のXZ成分が含まれるようにし、0.1は微妙にはみ出させるため
            if (room.IsWithinCollider(playerRespawnPosition + Vector3.up * 0.1f))
            {
                roomSpawn = room;
                break;
            }
        }
        // Falls back to the first main path room so the depth comparison below always has a room.
        if (roomSpawn == null)
        {
            Debug.LogError("Can not find a room player will be respawned.");
            // 見つからないケースがない前提だが万が一見つからない場合は念の為適当な部屋を選ぶ
            roomSpawn = Singleton<DungeonTreeAnalyzer>.Instance.MainPathRooms.ElementAt(0);
        }
        // Spawn distance is measured in main path depth from this room.
        var playerMainDepth = roomSpawn.roomInfo.mainPathDepth;

        // スポーン可能なメインパスの部屋を選択
        // 3部屋差以上離れた部屋にスポーンさせたいからdepthの差を絶対値で2以上
        // ただメインパスが短い場合もあるため、そのような場合は絶対値で1以上というのも許容する
        var spawnRooms = Singleton<DungeonTreeAnalyzer>.Instance.MainPathRooms
            .Where(room => Mathf.Abs(room.roomInfo.mainPathDepth - playerMainDepth) >= 2);
        // If no room except start and goal is 2 or more depths away, the rule relaxes to 1; for
        // example, a player at depth 3 first allows depths up to 1 or from 5.
        if (!spawnRooms.Any(room => !room.isStartRoom && !room.isGoalRoom))
        {
            spawnRooms = Singleton<DungeonTreeAnalyzer>.Instance.MainPathRooms
            .Where(room => Mathf.Abs(room.roomInfo.mainPathDepth - playerMainDepth) >= 1);
        }
        // Start and goal rooms are excluded in both cases.
        spawnRooms = spawnRooms.Where(room => !room.isStartRoom && !room.isGoalRoom); // スタート位置とゴールはひとつずつのためこれも除く

        // プレイヤーから近いブランチからルームを無作為に選択
        var rs = Belvatia.Random.RandomStreamS.Instance.rs;
        // Branches that meet the main path at the player's own depth are left out.
        var branches = rs.Shuffle(
            Singleton<DungeonTreeAnalyzer>.Instance.Branches.Where(branch => branch.mainDepth != playerMainDepth)).ToList();
        // Each branch gets at most one enemy in this reset.
        var assignedBranchPath = new HashSet<DungeonTreeAnalyzer.Branch>();

        // 先にブランチを優先してスポーンさせ、スポーン地点が足りない分はメインパス上の部屋に設置する
        foreach (var enemy in enemies)
        {
            // While unused branches remain, each enemy goes to a random room of the next unused
            // branch; after that, enemies go to random main path rooms, which may be shared.
            if (assignedBranchPath.Count < branches.Count())
            {
                foreach (var branch in branches)
                {
                    if (assignedBranchPath.Contains(branch))
                    {
                        continue;
                    }

                    // Any room in the branch can be chosen, not only empty ones.
                    var newRoom = rs.Choice(branch.rooms);

                    enemy.behaviour.Reset(newRoom.GetEnemySpawnPosition());

                    assignedBranchPath.Add(branch);

                    break;
                }
            }
            else
            {
                // Main path rooms are picked with replacement, so two enemies can share one.
                var newRoom = rs.Choice(spawnRooms);
                enemy.behaviour.Reset(newRoom.GetEnemySpawnPosition());
            }
        }
    }

    // =============================================================================
    public void CallMeOnFigureNailed(Vector3 position)
    {
        // Public entry used when a figure is nailed; the count feeds the candles, goal and UI, and
        // Reset can take one back.
        ++gameStatus.numNailed;
        UpdateOthersByNumNailed();

        // The figure is recorded so Reset can remove the latest one with RemoveLast.
        nailedFigureManager.Generate(position);
    }

    /// <summary>
    /// Derives everything shown from remain = numEscapee - numNailed; for example, 6 escapees with
    /// 4 nailed lights 2 candles and keeps the goal shut.
    /// </summary>
    void UpdateOthersByNumNailed()
    {
        // numEscapee is the value possibly lowered during setup, so the goal needs only the
        // escapees actually placed.
        var remain = gameSettings.numEscapee - gameStatus.numNailed;

        // Candle
        candleManager?.SetNumFire(remain);

        // CandleLinear
        foreach (var mgr in linearCandleManagers)
        {
            mgr.SetNumFire(remain);
        }

        // GameOver/Clear
        goal.isOpen = (remain <= 0);
        // The open-exit sound plays on every call made while remain is 0 or less, not only on the
        // first.
        if (goal.isOpen)
        {
            SingletonExisting<OtherSoundEffect>.Instance.PlayOpenExit();
        }

        // GameUI
        SingletonExisting<GameUI>.Instance.SetNumNailedEscapee(gameStatus.numNailed);
    }

    // =============================================================================
    private void OnPauseUIOpenClose(bool isOpen)
    {
        // UI sounds are enabled only while the pause UI is open.
        Singleton<UISoundManager>.Instance.enabled = isOpen;
        // Pause and HoldBreath stay enabled while paused; every other action is disabled.
        var allowedActions = new List<InputAction>()
        {
            SingletonExisting<VirtualGamepad>.Instance.gameActions.Pause,
            SingletonExisting<VirtualGamepad>.Instance.gameActions.HoldBreath,
        };
        OnGeneralUIShowHide(isOpen, allowedActions);
    }

    // =============================================================================
    void OnDocumentUIShowHide(bool isDocShown)
    {
        // Only Interact stays enabled while a document is shown.
        var allowedActions = new List<InputAction>()
        {
            SingletonExisting<VirtualGamepad>.Instance.gameActions.Interact,
        };
        OnGeneralUIShowHide(isDocShown, allowedActions);
    }

    /// <summary>
    /// Shared show and hide routine for menus: it freezes or restores time and toggles the
    /// controller, gamepad actions, tutorials and GameUI together.
    /// </summary>
    void OnGeneralUIShowHide(bool isShown, List<InputAction> allowedActions)
    {
        // While a yes/no dialog is open, nothing here changes, so time scale and input stay as the
        // dialog left them.
        if (SingletonExisting<YesNoUI>.Instance.IsOpen)
        {
            return;
        }

        // Showing a menu freezes scaled time; hiding it sets the scale back to 1.
        Time.timeScale = (isShown == true) ? 0.0f : 1.0f;

        // The controller is switched off whenever a menu is shown.
        player.playerController.SetValid(!isShown);

        if (isShown)
        {
            var virtualGamepad = SingletonExisting<VirtualGamepad>.Instance;

            virtualGamepad.DisableAllActions(allowedActions);
        }
        else
        {
            SingletonExisting<VirtualGamepad>.Instance.EnableAllActions();
        }

        // Tutorial prompts hide with the menu, and their action sprites are refreshed when they
        // show again.
        foreach (var tutorialUI in tutorialUIs)
        {
            tutorialUI.ShowHide(!isShown);
            if (isShown == false)
            {
                tutorialUI.UpdateAllActionSprite();
            }
        }

        SingletonExisting<GameUI>.Instance.ShowHide(!isShown);
    }

    // =============================================================================
    bool didGoal;
    /// <summary>
    /// Runs once per scene: saves the clear, unlocks the mode's achievement, fills GameResult and
    /// fades to the next scene.
    /// </summary>
    void DoMeOnGoal()
    {
        // Guards against the goal event arriving more than once.
        if (didGoal)
        {
            return;
        }
        didGoal = true;

        // The timer is paused first, so the saved time and the result time below are the same
        // value.
        Singleton<TimeCounter>.Instance.PauseCount();

        // データ保存
        var curMode = Singleton<GameSettingsHolder>.Instance.gameMode;
        // The clear is recorded for the current mode with the final time and saved at once.
        Singleton<SaveDataManager<GameSaveData>>.Instance.saveData.ClearGame(curMode, Singleton<TimeCounter>.Instance.GetTime());
        Singleton<SaveDataManager<GameSaveData>>.Instance.Save();

        // Each fixed mode unlocks its own achievement; Custom unlocks none.
        switch (curMode)
        {
            case GameMode.Easy:
                Singleton<AchievementManager>.Instance.Unlock(achievementEasy);
                break;
            case GameMode.Normal:
                Singleton<AchievementManager>.Instance.Unlock(achievementNormal);
                break;
            case GameMode.Hard:
                Singleton<AchievementManager>.Instance.Unlock(achievementHard);
                break;
            case GameMode.Custom: break;
        }

        // Result Scene 用にリザルトデータを入力する
        {
            // GameResult carries the mode, time and counters into the next scene.
            var gr = Singleton<GameResult>.Instance;

            gr.gameMode = Singleton<GameSettingsHolder>.Instance.gameMode;
            gr.time = Singleton<TimeCounter>.Instance.GetTime();
            gr.gameStatus = gameStatus; // プレイヤーが画面上で見る必要は無いが記録しておきたい用
        }

        // 入力を止めて次のシーンへ
        SingletonExisting<VirtualGamepad>.Instance.DisableAllActions();

        // White four-second fade; the scene loads only in its completion callback.
        screenFader.color = Color.white;
        screenFader.fadeOutDuration = 4.0f;
        // Custom mode leads to the result scene and the other modes to the ending scene.
        screenFader.FadeOut(() =>
        {
            // Custom ModeはResultへ向かい、それ以外の場合はEndingへ向かう
            if (curMode == GameMode.Custom)
            {
                SceneManager.LoadScene("ResultScene");
            }
            else
            {
                SceneManager.LoadScene("EndingScene");
            }
        });

        // フェードアウトが終わるまでゲームを止めておく
        Time.timeScale = 0.0f;
    }

    // =============================================================================
    private void OnGiveUp()
    {
        // Sets the flag first, then locks input and UI before the give-up sequence plays.
        didGiveUp = true;

        SingletonExisting<VirtualGamepad>.Instance.DisableAllActions();
        // An empty allowed list keeps every action disabled; the call also sets the time scale to
        // zero unless a yes/no dialog is open.
        OnGeneralUIShowHide(true, new List<InputAction>());
        // The time scale goes back to 1 so the give-up sequence plays at normal speed, even though
        // the UI call above froze it.
        Time.timeScale = 1.0f;

        // Frozen enemies stay still during the give-up sequence.
        foreach (var enemy in enemies)
        {
            enemy.behaviour.SetStatus(EnemyBehaviorStatemachine.Status.Freeze);
        }
        SingletonExisting<MusicManager>.Instance.StopBGM(3.0f);

        var cinemachineBrain = FindObjectOfType<CinemachineBrain>();
        // A default blend time of 0 turns camera changes into instant cuts during the give-up
        // sequence.
        cinemachineBrain.m_DefaultBlend.m_Time = 0.0f; // インスペクタで設定できないのでここで指定

        // The scripted give-up sequence starts only after the input, enemies, music and camera are
        // set.
        giveUpScript.Play();
    }
}
