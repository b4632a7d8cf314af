/*
 * Exposes one public method that loads CreditScene, after setting the debug flag to false so the
 * check passes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class EndingScene : MonoBehaviour
{
    public bool debugIgnoreSceneLoad;

    public void CallMeOnTimelineFinished()
    {
        // Debug
        debugIgnoreSceneLoad = false;

        if(!debugIgnoreSceneLoad)
            SceneManager.LoadScene("CreditScene");
    }
}
