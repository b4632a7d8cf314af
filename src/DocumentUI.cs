/*
 * Shows a paged text panel: Open splits a message on "<pagebreak>", creates one page dot per page,
 * makes the canvas visible, starts a looping blink on the page arrows and raises OnShowHide(true).
 * While open, Update turns gamepad left and right, A and D, or the arrow keys into Prev and Next,
 * and each page change redraws the text, dots and arrows through UpdateTextByIndex. The Interact
 * action, subscribed in Start, calls Close, which hides the canvas, kills the blink tween and
 * raises OnShowHide(false). Open and Close share unscaledTimeToggled, so neither takes effect
 * within 0.1 seconds of the last open or close.
 */
using System;
using DG.Tweening;
using TMPro;
using Belvatia.Data.Singleton;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using System.Collections.Generic;

/// <summary>
/// 図鑑
/// </summary>
public class DocumentUI : SingletonExisting<DocumentUI>
{
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private TextMeshProUGUI textContents;
    /// <summary>
    /// 前ページ
    /// </summary>
    [SerializeField]
    private Image arrowPrev;
    [SerializeField]
    private TextMeshProUGUI textPrev;
    /// <summary>
    /// 次ページ
    /// </summary>
    [SerializeField]
    private Image arrowNext;
    [SerializeField] 
    private TextMeshProUGUI textNext;

    public float titleSizeScale = 1.2f;

    [SerializeField]
    float blinkInterval = 1;
    [SerializeField]
    Color colorDark = new Color(1, 1, 1, 0.5f);
    [SerializeField]
    Color colorLight = new Color(1, 1, 1, 1);

    /// <summary>
    /// Holds the dots made by the last Open; they are destroyed and rebuilt on each Open so their
    /// count matches the page count.
    /// </summary>
    List<Image> pageDotsGenerated = new ();
    public Color pageDorColorFocus = Color.white;
    public Color pageDorColorUnfocus = Color.grey;

    // Cursor Visibility
    public bool toggleCursorVisibility = false;

    /// <summary>
    /// 開いているかどうか
    /// </summary>
    public bool IsShown => isOpen;

    Tween blinkTween;
    [SerializeField]
    AnimationCurve blinkCurve;

    [Header("Page Dots")]
    [SerializeField]
    Transform pageDotsRoot;
    [SerializeField]
    Image pageDotTemplate;

    [Header("Audio")]
    [SerializeField]
    AudioSource audioSource;
    AudioClip audioClip;

    /// <summary>
    /// 開いているかどうか
    /// </summary>
    private bool isOpen;

    /// <summary>
    /// Holds the unscaled time of the last successful open or close, so the 0.1 s guard still works
    /// while Time.timeScale is zero.
    /// </summary>
    private float unscaledTimeToggled = 0;

    /// <summary>
    /// テキスト辞書
    /// KEY : プレイモード + ページタイトル(プレイモードは "common")
    /// VALUE : ページごとのテキスト
    /// </summary>
    private Dictionary<string, string> textDict = new Dictionary<string, string>();
    private string[] pageSeparator = { "<pagebreak>" };
    private string[] pageTextArray;
    private int pageIndex;

    public event Action<bool> OnShowHide;

    protected override void Awake()
    {
        base.Awake();
        // A duplicate instance that the singleton base destroyed stops here, before it touches the
        // canvas.
        if (IsDestoyed) { return; }
        canvasGroup.interactable = false;
        canvasGroup.alpha = 0;
    }

    private void Start()
    {
        // The local function is the handler and is never unsubscribed; Close ignores the call
        // while the panel is closed.
        SingletonExisting<VirtualGamepad>.Instance.gameActions.Interact.started += OnInteractStarted;

        void OnInteractStarted(InputAction.CallbackContext ctx)
        {
            Close();
        }
    }

    //-----------------------------------------
    // Update
    //-----------------------------------------
    private void Update()
    {
        // Gamepad and keyboard are both read every frame, so a press on each in the same frame
        // moves two pages, still clamped by Next and Prev.
        if (!isOpen) { return; }

        var pad = Gamepad.current;
        if(pad != null)
        {
            if(pad.leftStick.left.wasPressedThisFrame || pad.dpad.left.wasPressedThisFrame)
            {
                Prev();
            }
            if(pad.leftStick.right.wasPressedThisFrame || pad.dpad.right.wasPressedThisFrame)
            {
                Next();
            }
        }

        var keyboard = Keyboard.current;
        if (keyboard != null)
        {
            if (keyboard.aKey.wasPressedThisFrame || keyboard.leftArrowKey.wasPressedThisFrame)
            {
                Prev();
            }
            if (keyboard.dKey.wasPressedThisFrame || keyboard.rightArrowKey.wasPressedThisFrame)
            {
                Next();
            }
        }
    }

    string ConvertToRichText(string text)
    {
        // Title size follows the body font: with a font size of 36 and a scale of 1.2,
        // "<title>X</title>" becomes centered text at size 43.2.
        float sizeForTitle = textContents.fontSize * titleSizeScale;
        return text
            .Replace("<title>", $"<align=\"center\"><size={sizeForTitle}>")
            .Replace("</title>", $"</size></align>");
    }

    //-----------------------------------------
    // オープン
    //-----------------------------------------
    /// <summary>
    /// オープン
    /// </summary>
    public bool Open(string message, AudioClip audioClip)
    {
        if (isOpen) { return false; }

        // 開閉 immediately チェック
        this.audioClip = audioClip;
        // Rejects an Open that comes within 0.1 s of the last toggle, such as the same Interact
        // press that just closed the panel.
        if (Time.unscaledTime - unscaledTimeToggled < 0.1f) { return false; }

        // Empty pages are dropped, so "A<pagebreak><pagebreak>B" gives two pages; a message with
        // no text at all gives one empty page.
        pageTextArray = message.Split(pageSeparator, System.StringSplitOptions.RemoveEmptyEntries);
        if (pageTextArray.Length == 0) { pageTextArray = new[] { "" }; }
        pageIndex = 0;
        UpdateTextByIndex();

        canvasGroup.interactable = true;
        canvasGroup.alpha = 1;

        if (toggleCursorVisibility)
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        // The previous blink tween is killed first so only one loop drives the arrow colors.
        blinkTween?.Kill();
        // One cycle lasts blinkInterval seconds; the curve maps progress from 0 to 1 onto a blend
        // between colorDark and colorLight, loops forever and runs on unscaled time.
        blinkTween = DOVirtual.Float(0, 1, blinkInterval, (float value) =>
        {
            float alpha = blinkCurve.Evaluate(value);
            Color color = Color.Lerp(colorDark, colorLight, alpha);
            arrowNext.color = color;
            arrowPrev.color = color;
        })
            .SetLoops(-1)
            .SetUpdate(true);

        unscaledTimeToggled = Time.unscaledTime;

        // GENERATE Page Dots
        foreach (var dot in pageDotsGenerated)
        {
            Destroy(dot.gameObject);
        }
        pageDotsGenerated.Clear();
        for (int i = 0; i < pageTextArray.Length; i++)
        {
            Image generated = Instantiate(pageDotTemplate, pageDotsRoot);
            generated.gameObject.SetActive(true);
            pageDotsGenerated.Add(generated);
        }
        // The template is hidden after cloning, so only the clones show as dots.
        pageDotTemplate.gameObject.SetActive(false);
        // The dots are recolored here because UpdateTextByIndex ran before they existed.
        UpdatePageDots();

        PlaySound();

        isOpen = true;
        OnShowHide?.Invoke(true);
        return true;
    }

    void PlaySound()
    {
        if (audioClip != null)
        {
            audioSource?.PlayOneShot(audioClip);
        }
    }

    public void UpdateTextByIndex()
    {
        if (pageTextArray == null) { return; }

        // Open, Next and Prev keep pageIndex between 0 and the last page, so it indexes into
        // pageTextArray.
        textContents.text = ConvertToRichText(pageTextArray[pageIndex]);
        UpdatePageDots();

        // The previous arrow and its label hide on the first page and the next ones on the last;
        // with a single page both are hidden.
        arrowPrev.enabled = pageIndex != 0;
        textPrev.enabled = arrowPrev.enabled;

        arrowNext.enabled = pageIndex != pageTextArray.Length - 1;
        textNext.enabled = arrowNext.enabled;
    }

    void UpdatePageDots()
    {
        for (int i = 0; i < pageDotsGenerated.Count; i++)
        {
            pageDotsGenerated[i].color = (i == pageIndex) ? pageDorColorFocus : pageDorColorUnfocus;
        }
    }

    public void Next()
    {
        int indexPrev = pageIndex;
        // The index is clamped at the last page, and the sound plays only if it moved, so Next on
        // page 3 of 3 stays silent.
        pageIndex = Mathf.Min(pageTextArray.Length - 1, pageIndex + 1);
        UpdateTextByIndex();
        if (indexPrev != pageIndex) { PlaySound(); }
    }
    public void Prev()
    {
        int indexPrev = pageIndex;
        pageIndex = Mathf.Max(0, pageIndex - 1);
        UpdateTextByIndex();
        if (indexPrev != pageIndex) { PlaySound(); }
    }

    /// <summary>
    /// クローズ
    /// </summary>
    void Close()
    {
        if(!isOpen) { return; }

        // 開閉 immediately チェック
        if (Time.unscaledTime - unscaledTimeToggled < 0.1f) { return; }

        // Hiding also turns off interactability, restoring the state set in Awake.
        canvasGroup.interactable = false;
        canvasGroup.alpha = 0;

        if (toggleCursorVisibility)
        {
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }

        blinkTween?.Kill();
        blinkTween = null;

        unscaledTimeToggled = Time.unscaledTime;

        isOpen = false;
        OnShowHide?.Invoke(false);
    }
}
