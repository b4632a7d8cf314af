/*
 * Fills the result screen from the shared game settings and game result singletons, showing the
 * mode, seed, play time, kill count and found count. The start and submit inputs both return to
 * TitleScene. Play time is rounded up to whole seconds, then formatted with English or Japanese
 * units according to the current language.
 */
using TMPro;
using Belvatia.Data.Singleton;
using Belvatia.Localization;
using UnityEngine;
using UnityEngine.SceneManagement;


public class ResultScene : MonoBehaviour
{
    [Header("Game Settings")]
    [SerializeField] TextMeshProUGUI textMode;
    [SerializeField] TextMeshProUGUI textSeed;

    [Header("Result")]
    [SerializeField] TextMeshProUGUI textTime;
    [SerializeField] TextMeshProUGUI textNumKilled;
    [SerializeField] TextMeshProUGUI textNumBeFound;

    void Start()
    {
        GeneralInputDetector.Instance.onStart += GoNext;
        GeneralInputDetector.Instance.onSubmit += GoNext;

        var gameSettings = Singleton<GameSettingsHolder>.Instance.gameSettings;
        textSeed.text = gameSettings.seed.ToString();

        var gameResult = Singleton<GameResult>.Instance;

        textMode.text = gameResult.gameMode.ToString();
        // Rounding up means a time of 59.1 seconds shows as 01m 00s.
        textTime.text = MakeTimeString(Mathf.CeilToInt(gameResult.time));

        textNumKilled.text = gameResult.gameStatus.numKilled.ToString();
        textNumBeFound.text = gameResult.gameStatus.numBeFound.ToString();
    }

    void GoNext() => SceneManager.LoadScene("TitleScene");

    static string MakeTimeString(int seconds)
    {
        bool isEng = Singleton<LocalizationState>.Instance.language == Language.English;

        // Below one hour the minutes field is at most 59, so it always fits the two-digit format.
        if (seconds < 3600)
        {
            // 分秒のみ
            int m = seconds / 60;
            // For example, 125 seconds gives m = 2 and s = 5, shown as 02m 05s.
            int s = seconds % 60;
            return isEng
                ? $"{m:00}m {s:00}s"
                : $"{m:00}分 {s:00}秒";
        }
        else
        {
            // 時分秒
            int h = seconds / 3600;
            // For example, 3725 seconds gives h = 1, m = 125 / 60 = 2 and s = 5, shown as 1h 02m
            // 05s.
            int m = (seconds % 3600) / 60;
            int s = seconds % 60;
            return isEng
                 ? $"{h:0}h {m:00}m {s:00}s"
                 : $"{h:0}時間 {m:00}分 {s:00}秒";
        }
    }
}
