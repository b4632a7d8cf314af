/*
 * Shows a number picker. Open makes the canvas visible and interactive, enables the navigate and
 * submit actions, loops a cardiogram clip and subscribes the handlers. Horizontal navigation steps
 * the number through 0 to NumberOfTVs with wraparound, playing a sound and a punch-scale on the
 * matching arrow. Submitting, through the action or a left mouse click, stops the loop and plays
 * the revive voice. It then reports the number through onChooseNumber and hides the picker.
 */
using System;
using DG.Tweening;
using Belvatia.Data.Singleton;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ReviveUI : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup                 canvasGroup;
    [SerializeField]
    private TextMeshProUGUI             numberText;
    [SerializeField]
    private Image                       leftArrow;
    [SerializeField]
    private Image                       rightArrow;
    [SerializeField]
    private InputActionReference        actionNavigate;
    [SerializeField]
    private InputActionReference        actionSubmit;

    [Header("Sound")]
    [SerializeField]
    private AudioSource                 audioSource;
    [SerializeField]
    private AudioClip                   clipCardiogramAliveLoop;
    [SerializeField]
    private AudioSource                 audioSourceSE;
    [SerializeField]
    private AudioClip                   clipSwitchChannel;
    [SerializeField]
    private AudioClip                   clipRevivedVoice;

    public event Action<int>            onChooseNumber;

    private bool    open;
    /// <summary>
    /// Kept between openings, because Open does not reset it, so the previous choice shows again.
    /// </summary>
    private int     number;

    public bool IsOpen => open;

    private void Awake()
    {
        canvasGroup.alpha = 0;
        canvasGroup.blocksRaycasts = false;
        canvasGroup.interactable = false;
    }

    private void Update()
    {
        if (!open) return;

        // A left click anywhere submits while the picker is open, in addition to the submit
        // action.
        if (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame)
        {
            OnSubmit();
        }
    }

    public void Open()
    {
        open = true;
        canvasGroup.alpha = 1;
        canvasGroup.blocksRaycasts = true;
        canvasGroup.interactable = true;
        // Open enables the actions if needed, and Hide leaves them enabled.
        if (!actionNavigate.action.enabled)
        {
            actionNavigate.action.Enable();
        }
        if (!actionSubmit.action.enabled)
        {
            actionSubmit.action.Enable();
        }

        audioSource.clip = clipCardiogramAliveLoop;
        audioSource.loop = true;
        audioSource.Play();

        // Handlers are added in Open and removed in Hide. OnSubmit ends with Hide, so a submit
        // leaves no subscription behind.
        actionNavigate.action.performed += OnMove;
        actionSubmit.action.performed += OnSubmit;

        // The arrows show when NumberOfTVs is above zero, meaning there is more than one choice in
        // 0..NumberOfTVs.
        bool hasMultipleTVs = Singleton<TelevisionNumberManager>.Instance.NumberOfTVs > 0;
        leftArrow.enabled = hasMultipleTVs;
        rightArrow.enabled = hasMultipleTVs;


        UpdateText();
    }

    public void Hide()
    {
        open = false;
        canvasGroup.alpha = 0;
        canvasGroup.blocksRaycasts = false;
        canvasGroup.interactable = false;

        actionNavigate.action.performed -= OnMove;
        actionSubmit.action.performed -= OnSubmit;
    }

    private void OnMove(InputAction.CallbackContext ctx)
    {
        // Choices run from 0 to NumberOfTVs inclusive. With 2 TVs, maxNumber is 3, so stepping
        // right from 2 wraps to 0 and stepping left from 0 wraps to 2.
        int maxNumber = Singleton<TelevisionNumberManager>.Instance.NumberOfTVs + 1; //上限以上はループ

        var value = ctx.ReadValue<Vector2>();
        // Only a horizontal push past 0.5 either way changes the number. Smaller deflections and
        // purely vertical input do nothing.
        if (value.x < -0.5f)
        {
            number -= 1;
            if (number < 0)
            {
                number = maxNumber - 1;
            }
            UpdateText();
            audioSourceSE.PlayOneShot(clipSwitchChannel);


            // After the brief shrink punch, OnComplete sets the scale back to exactly one.
            leftArrow.transform.DOPunchScale(-0.1f * Vector3.one, 0.3f).OnComplete(() => 
            {
                leftArrow.transform.localScale = Vector3.one;
            });
        }
        else if (value.x > 0.5f)
        {
            number += 1;
            if (number >= maxNumber)
            {
                number = 0;
            }
            UpdateText();
            audioSourceSE.PlayOneShot(clipSwitchChannel);

            rightArrow.transform.DOPunchScale(-0.1f * Vector3.one, 0.3f).OnComplete(() => 
            {
                rightArrow.transform.localScale = Vector3.one;
            });
        }
    }

    private void OnSubmit(InputAction.CallbackContext ctx)
    {
        OnSubmit();
    }

    private void OnSubmit()
    {
        //復活音止める
        audioSource.Stop();
        // Both sources are stopped before the voice plays, so neither the loop nor a switch sound
        // overlaps it.
        audioSourceSE.Stop();
        audioSourceSE.PlayOneShot(clipRevivedVoice);

        onChooseNumber?.Invoke(number);

        Hide();
    }

    private void UpdateText()
    {
        numberText.text = number.ToString();
    }
}
