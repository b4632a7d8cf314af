/*
 * Waits, in order, until the localization state, the localization data and the persisted language
 * settings each report ready, then loads the scene named by nextSceneName. The waits are cancelled
 * if this object is destroyed first.
 */
using Cysharp.Threading.Tasks;
using Belvatia.Data.Singleton;
using Belvatia.Localization;
using UnityEngine;
using UnityEngine.SceneManagement;


public class StartupScene : MonoBehaviour
{
    public string nextSceneName = "TitleScene";

    async UniTask Start()
    {
        var token = this.GetCancellationTokenOnDestroy();

        await UniTask.WaitUntil(() => Singleton<LocalizationState>.Instance.IsReady, cancellationToken: token);
        await UniTask.WaitUntil(() => SingletonExisting<LocalizationData>.Instance.IsReady, cancellationToken: token);
        await UniTask.WaitUntil(() => Singleton<LanguageSettingsPersistence>.Instance.IsReady, cancellationToken: token);

        SceneManager.LoadScene(nextSceneName);
    }
}
