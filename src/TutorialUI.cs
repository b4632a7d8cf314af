/*
 * Fades a tutorial panel according to whether the player is inside the TutorialUIArea with the
 * same tutorialId (or showAlways is set) and whether ShowHide allows it. Setup finds the area and
 * subscribes to it. Start waits for every child TextForActionSprite to be ready, then refreshes
 * their texts.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class TutorialUI : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup canvasGroup;
    public int          tutorialId;
    public float        showDuration = 1f;
    public float        hideDuration = 0.1f;

    private TutorialUIArea area;
    private bool          innerVisiblity;
    public bool           showAlways;
    private bool          allowShowByOthers = true;
    private TextForActionSprite[] actionSprites;

    private Tween fadingTween;

    private void Awake()
    {
        canvasGroup.alpha = 0;
        actionSprites = GetComponentsInChildren<TextForActionSprite>();
    }

    private IEnumerator Start()
    {
        foreach (var aspr in actionSprites)
        {
            yield return new WaitUntil(() => aspr.IsReady);
        }
        UpdateAllActionSprite();
    }

    public void Setup()
    {
        // Takes the first area with a matching id; the subscription below needs such a match.
        var areas = FindObjectsOfType<TutorialUIArea>();
        foreach (var a in areas)
        {
            if (a.tutorialId == tutorialId)
            {
                area = a;
                break;
            }
        }

        //areaの状態が変わった時の処理を登録
        area.OnChanged += (hasPlayer) =>
        {
            innerVisiblity = hasPlayer;
            UpdateAlpha();
        };
        UpdateAlpha();
    }

    public void ShowHide(bool show)
    {
        allowShowByOthers = show;
        UpdateAlpha();
    }

    private void UpdateAlpha()
    {
        // For example, showAlways combined with ShowHide(false) stays hidden.
        bool visible = (innerVisiblity || showAlways) && allowShowByOthers;

        // Killing the old tween lets the new fade start from the current alpha. The update setting
        // makes the fade ignore timeScale, so it still runs while the game is paused.
        fadingTween?.Kill();
        fadingTween = DOVirtual.Float(canvasGroup.alpha, visible ? 1 : 0, visible ? showDuration : hideDuration, (value) =>
        {
            canvasGroup.alpha = value;
        }).SetUpdate(isIndependentUpdate: true); 
    }

    public void UpdateAllActionSprite()
    {
        foreach (var aspr in actionSprites)
        {
            if (aspr.IsReady)
            {
                aspr.UpdateText();
            }
        }
    }
}
