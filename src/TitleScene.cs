/*
 * Drives the title menu. Awake wires the language, exit and preset difficulty buttons and resets
 * the game mode. Start unlocks the custom button once any mode has been cleared, wires the custom
 * page buttons and runs the loading task, then loads saved custom preferences and sets IsReady. A
 * preset start stores DeepCopy's result in GameSettingsHolder and opens OpeningScene, while a
 * custom start copies recognised preference keys onto the holder's current settings and goes
 * straight to GameScene. Both start paths save the language and check didStart, so only the first
 * click loads a scene.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using Belvatia.Data.Singleton;
using Belvatia.Localization;
using Belvatia.Nintendo.Switch;
using Belvatia.Preferences;
using Belvatia.Save;
using Belvatia.UI;
using Belvatia.UI.MenuUI;
using Belvatia.UI.Util;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class TitleScene : MonoBehaviour
{
    [SerializeField] ScreenFader fadeManager;
    /// <summary>
    /// Found at runtime in Start rather than assigned in the inspector, and Start uses it to run
    /// the loading task, so the scene must contain one.
    /// </summary>
    LoadingUI loadingUI;

    [SerializeField] MenuUI menuUI;
    [SerializeField] MenuUIPage topPage;
    [SerializeField] Image backgroundImage;

    [Header("Menu")]
    public TextMeshProUGUI textLanguage;
    public Button buttonLanguage;
    public Button buttonCredit;
    public Button buttonExit;

    [Header("Difficulty")]
    public Button buttonEasy;
    public Button buttonNormal;
    public Button buttonHard;
    public Button buttonCustom;
    [SerializeField] Image imageCustomLocked;

    [Header("Custom")]
    [SerializeField] PreferencesManager customGameManager;
    public Button buttonStartCustomGame;
    public Button buttonImportEasy;
    public Button buttonImportNormal;
    public Button buttonImportHard;

    [Header("GameSettings")]
    [SerializeField] GameSettingsData gameSettingsDataEasy;
    [SerializeField] GameSettingsData gameSettingsDataNormal;
    [SerializeField] GameSettingsData gameSettingsDataHard;

    /// <summary>
    /// Becomes true only after the loading task finishes and the custom preferences have been
    /// loaded from file.
    /// </summary>
    public bool IsReady => isReady;

    bool isReady = false;
    bool didStart = false;

    void Awake()
    {
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;

        textLanguage.text = "";
        buttonExit.onClick.AddListener(() => Exit());
        buttonLanguage.onClick.AddListener(() =>
        {
            Singleton<LocalizationState>.Instance.NextLanguage();
            UpdateLanguageText();
        });

        // Undefined marks that no mode has been chosen yet, and each start path overwrites it.
        Singleton<GameSettingsHolder>.Instance.gameMode = GameMode.Undefined;
        buttonEasy.onClick.AddListener(() => StartGame(gameSettingsDataEasy, GameMode.Easy));
        buttonNormal.onClick.AddListener(() => StartGame(gameSettingsDataNormal, GameMode.Normal));
        buttonHard.onClick.AddListener(() => StartGame(gameSettingsDataHard, GameMode.Hard));

        backgroundImage.enabled = false;
        // The background image shows on every menu page except the top page.
        menuUI.onFocusedPageWasChanged += () =>
        {
            backgroundImage.enabled = menuUI.CurrentPage != topPage;
        };

        // AudioListener.pause is a global static flag, so it is cleared here on entering the
        // title.
        AudioListener.pause = false;
    }

    async UniTask Start()
    {
        loadingUI = FindObjectOfType<LoadingUI>();

        // The custom button unlocks once the save data records at least one cleared mode.
        if (Singleton<SaveDataManager<GameSaveData>>.Instance.saveData.clearedModeSet.Count > 0)
        {
            buttonCustom.interactable = true;
            imageCustomLocked.enabled = false;
        }
        else
        {
            buttonCustom.interactable = false;
            imageCustomLocked.enabled = true;
        }

        buttonStartCustomGame.onClick.AddListener(StartCustomGame);
        buttonImportEasy.onClick.AddListener(() => ImportGameSettingsData(gameSettingsDataEasy));
        buttonImportNormal.onClick.AddListener(() => ImportGameSettingsData(gameSettingsDataNormal));
        buttonImportHard.onClick.AddListener(() => ImportGameSettingsData(gameSettingsDataHard));


        // Initialzie runs inside the loading UI's task wrapper and a CPU boost helper, and the
        // lines below wait until it completes.
        await NintendoUtil.WithCpuBoost(loadingUI.WithTask(Initialzie(), ""));

        // Saved custom preferences are loaded only after initialization, and IsReady turns true
        // after that.
        customGameManager.LoadFromFile();
        isReady = true;
    }

    /// <summary>
    /// Unloads unused assets, waits for localization and the language settings, shows the language
    /// name, raises the localization change event and then fades in. The waits are cancelled if
    /// this object is destroyed.
    /// </summary>
    async UniTask Initialzie()
    {
        // 使われない物を破棄する
        await Resources.UnloadUnusedAssets();

        // ローカライズの初期化を待つ
        var token = this.GetCancellationTokenOnDestroy();
        await UniTask.WaitUntil(() => Singleton<LocalizationState>.Instance.IsReady, cancellationToken: token);
        await UniTask.WaitUntil(() => Singleton<LanguageSettingsPersistence>.Instance.IsReady, cancellationToken: token);
        UpdateLanguageText();

        // Raised after both waits so listeners refresh with the language as loaded.
        Singleton<LocalizationState>.Instance.CallOnChangedEvent();

        // フェードイン
        fadeManager.FadeIn();
    }

    void UpdateLanguageText()
    {
        print($"UpdateLanguageText {Singleton<LocalizationState>.Instance.language}");
        textLanguage.text = LanguageUtil.LanguageToString(Singleton<LocalizationState>.Instance.language);
    }

    void Exit()
    {
        Application.Quit();
    }

    void SaveLang()
    {
        // Forget discards the returned task, so the scene load that follows each call does not
        // wait for the save.
        Singleton<LanguageSettingsPersistence>.Instance.SaveAsync().Forget();
    }

    void StartGame(GameSettingsData gsd, GameMode gameMode)
    {
        // Repeated clicks, or clicks on several start buttons, load a scene only once.
        if (didStart)
            return;
        didStart = true;

        SaveLang();
        // The holder gets DeepCopy's result rather than the preset's own object, and fixMap is
        // then forced off for every preset game.
        Singleton<GameSettingsHolder>.Instance.gameSettings = gsd.gameSettings.DeepCopy();
        Singleton<GameSettingsHolder>.Instance.gameSettings.fixMap = false;
        Singleton<GameSettingsHolder>.Instance.gameMode = gameMode;

        SceneManager.LoadScene("OpeningScene");
    }

    void StartCustomGame()
    {
        if (didStart)
            return;
        didStart = true;

        SaveLang();
        Singleton<GameSettingsHolder>.Instance.gameMode = GameMode.Custom;

        // Writes into the settings object already held by GameSettingsHolder, so any field not
        // matched below keeps its earlier value.
        GameSettings gameSettings = Singleton<GameSettingsHolder>.Instance.gameSettings;
        // The custom preferences are written to file on every custom start, then read below from
        // the manager's in-memory values.
        customGameManager.SaveToFile();
        // Only the listed keys are applied, each to one GameSettings field, and any other key is
        // ignored.
        foreach (var bValue in customGameManager.preferences.boolValues)
        {
            if (bValue.Key == "fixmap")
            {
                gameSettings.fixMap = bValue.Value;
            }
            else if (bValue.Key == "radio.has.meter")
            {
                gameSettings.radioHasMeter = bValue.Value;
            }
        }

        foreach (var fValue in customGameManager.preferences.floatValues)
        {
            if (fValue.Key == "dungeon.length")
            {
                gameSettings.dungeonLength = fValue.Value;
            }
            else if (fValue.Key == "branch.amount")
            {
                gameSettings.branchAmount = fValue.Value;
            }
            else if (fValue.Key == "branch.length")
            {
                gameSettings.branchLength = fValue.Value;
            }
            else if (fValue.Key == "branch.length.variation")
            {
                gameSettings.branchLengthVariation = fValue.Value;
            }
            else if (fValue.Key == "nail.ratio")
            {
                gameSettings.ratioNailsToFigures = fValue.Value;
            }
            else if (fValue.Key == "outlet.amount")
            {
                gameSettings.outletAmount = fValue.Value;
            }
        }

        foreach (var iValue in customGameManager.preferences.intValues)
        {
            if (iValue.Key == "stepsroom.count")
            {
                gameSettings.numStepsRooms = iValue.Value;
            }
            else if (iValue.Key == "enemy.count")
            {
                gameSettings.numEnemies = iValue.Value;
            }
            else if (iValue.Key == "escapee.count")
            {
                gameSettings.numEscapee = iValue.Value;
            }
            else if (iValue.Key == "random.seed")
            {
                gameSettings.seed = iValue.Value;
            }
        }

        // Custom games skip OpeningScene and load GameScene directly.
        SceneManager.LoadScene("GameScene");
    }

    /// <summary>
    /// Filled on the first import, when FindObjectsOfType returns only the visualizers that are
    /// active at that moment.
    /// </summary>
    List<SliderValueVisualizer> sliderValueVisualizers;
    /// <summary>
    /// Pushes a preset's values into the custom preferences under the same keys StartCustomGame
    /// reads, asks the manager to apply them, then refreshes each cached slider visualizer.
    /// </summary>
    void ImportGameSettingsData(GameSettingsData gsd)
    {
        customGameManager.NotifyBoolIsChanged("radio.has.meter", gsd.gameSettings.radioHasMeter);
        customGameManager.NotifyFloatIsChanged("dungeon.length", gsd.gameSettings.dungeonLength);
        customGameManager.NotifyFloatIsChanged("branch.amount", gsd.gameSettings.branchAmount);
        customGameManager.NotifyFloatIsChanged("branch.length", gsd.gameSettings.branchLength);
        customGameManager.NotifyFloatIsChanged("branch.length.variation", gsd.gameSettings.branchLengthVariation);
        customGameManager.NotifyFloatIsChanged("nail.ratio", gsd.gameSettings.ratioNailsToFigures);
        customGameManager.NotifyFloatIsChanged("outlet.amount", gsd.gameSettings.outletAmount);

        customGameManager.NotifyIntIsChanged("stepsroom.count", gsd.gameSettings.numStepsRooms);
        customGameManager.NotifyIntIsChanged("enemy.count", gsd.gameSettings.numEnemies);
        customGameManager.NotifyIntIsChanged("escapee.count", gsd.gameSettings.numEscapee);

        customGameManager.ReflectPreferencesToGame();

        sliderValueVisualizers ??= FindObjectsOfType<SliderValueVisualizer>().ToList();
        foreach(var v in sliderValueVisualizers)
            v.UpdateValue();
    }
}
