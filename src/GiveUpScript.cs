using UnityEngine;
using Cinemachine;
using DG.Tweening;
using Belvatia.UI;

public class GiveUpScript : MonoBehaviour
{
    public Rigidbody rb;
    public Light lgt;
    public CinemachineVirtualCamera virtualCamera;
    public UnityEngine.Rendering.Volume volume;
    public AudioSource audioSource;

    private bool isPlaying;
    private bool loadSceneCalled;

    public float dropFigureAfter = 1;
    public float startFadeOutAfter = 4;
    public float fadeOutDuration = 3;
    public float playSoundAfter = 3;

    private void Awake()
    {
        rb.isKinematic = true;
        lgt.enabled = false;
        virtualCamera.enabled = false;
        volume.enabled = false;
        // Pausing the listener in Play would silence this source too; ignoring the pause keeps the
        // give-up sound audible.
        audioSource.ignoreListenerPause = true;
    }

    public void Play()
    {
        if (isPlaying) return;
        isPlaying = true;

        GeneralInputDetector.Instance.onSubmit += GoToTitle;

        lgt.enabled = true;
        virtualCamera.enabled = true;
        volume.enabled = true;
        // Delays count from the Play call independently, so with defaults the figure drops at 1s,
        // the sound plays at 3s and the fade starts at 4s. They are linked to this object, so a
        // title scene loaded early by submit kills the ones still pending.
        DOVirtual.DelayedCall(dropFigureAfter, () => rb.isKinematic = false).SetLink(gameObject);
        DOVirtual.DelayedCall(startFadeOutAfter, () =>
        {
            var fader = FindObjectOfType<ScreenFader>();
            fader.fadeOutEase = Ease.Linear;
            fader.fadeOutDuration = fadeOutDuration;
            fader.FadeOut(GoToTitle);
        }).SetLink(gameObject);
        DOVirtual.DelayedCall(playSoundAfter, () => audioSource.Play()).SetLink(gameObject);
        AudioListener.pause = true;
    }

    public void GoToTitle()
    {
        // Both the fade-out callback and the submit input can call this, so the guard loads the
        // title scene only once.
        if (loadSceneCalled) return;
        loadSceneCalled = true;
        UnityEngine.SceneManagement.SceneManager.LoadScene("TitleScene");
    }
}
