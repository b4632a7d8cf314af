/*
 * Plays the opening timeline with the cursor hidden and moves to GameScene when OnFinished is
 * called or when the start input asks to skip. The done flag makes only the first of these paths
 * load the scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class OpeningSceneScript : MonoBehaviour
{
    [SerializeField] PlayableDirector playableDirector;
    [SerializeField] Image blackImage;

    bool done=false;

    void Start()
    {
        GeneralInputDetector.Instance.onStart += () =>
            StartCoroutine(OnSkipWasRequired());

        blackImage.enabled = false;

        playableDirector.Play();
        Cursor.visible = false;
    }

    IEnumerator OnSkipWasRequired()
    {
        playableDirector.Stop();
        
        blackImage.enabled = true;
        // Waiting for the end of the frame lets the black image render over the stopped timeline
        // before the scene loads.
        yield return new WaitForEndOfFrame();
        GoToNextScene();
    }

    public void OnFinished()
    {
        GoToNextScene();
    }

    void GoToNextScene()
    {
        if (done)
            return;
        done = true;
        SceneManager.LoadScene("GameScene");
    }
}
