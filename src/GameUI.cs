/*
 * Drives the in-game HUD: a row of escapee icons built by Setup and colored by how many are
 * nailed, a row of nail icons grown or shrunk to a count, battery, breath and on/off widgets held
 * for other code to drive, and an elapsed-time label. SetTimeRecord reads the time from
 * TimeCounter and rebuilds the string only when the whole second changes, formatting it in
 * Japanese or English by the current language. ShowHide and ShowTime toggle visibility through the
 * canvas alpha and the text's enabled flag.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Belvatia.Data.Singleton;
using System;

/// <summary>
/// ゲーム画面UI
/// </summary>
public class GameUI : SingletonExisting<GameUI>
{
    [SerializeField]
    private CanvasGroup canvasGroup;

    /// <summary>
    /// 操作可能オブジェクト用テキスト
    /// </summary>
    public TextMeshProUGUI interactableMessageText;

    public TextMeshProUGUI textTimeRecord;

    [Header("Nailed Escapees")]
    [SerializeField]
    RectTransform rootOfNailedEscapee;
    [SerializeField]
    Image nailedEscapeeTemplate;
    public Color colorNailed = Color.red;
    public Color colorNotNailed = Color.white;

    List<Image> escapeeImages = new();


    [Header("Nails")]
    [SerializeField]
    RectTransform rootOfNails;
    [SerializeField]
    Image nailTemplate;
    List<Image> nailImages = new();

    public MeterUI meterRadioBattery;
    public OnOffUI onOffUIRadio;

    public MeterUI meterLightBattery;
    public OnOffUI onOffUILight;

    public MeterUI meterBreath;

    /// <summary>
    /// Holds the last whole second shown; -1 makes the first SetTimeRecord call write the text.
    /// </summary>
    int preTimeSec = -1;

    protected override void Awake()
    {
        base.Awake();
        if (IsDestoyed) { return; }

        // The time label starts blank until the first SetTimeRecord.
        textTimeRecord.text = "";
    }

    private void Start()
    {
        meterRadioBattery.SetValue(1.0f);
        nailTemplate.gameObject.SetActive(false);
    }

    /// <summary>
    /// セットアップ
    /// </summary>
    public void Setup(int numOfFigures)
    {
        // The template is switched on only while cloning, so the clones start active and the
        // template ends hidden; calling Setup again appends more icons rather than replacing them.
        nailedEscapeeTemplate.gameObject.SetActive(true);
        for (int i = 0; i < numOfFigures; i++)
        {
            Image generated = Instantiate(nailedEscapeeTemplate, rootOfNailedEscapee);
            escapeeImages.Add(generated);
        }
        nailedEscapeeTemplate.gameObject.SetActive(false);
    }

    /// <summary>
    /// ON ・ OFF
    /// </summary>
    public void ShowHide(bool show)
    {
        canvasGroup.alpha = show ? 1 : 0;
    }

    /// <summary>
    /// 操作可能オブジェクトに IK してるかどうかを確認するテキストを消す関数
    /// </summary>
    public void ClearInteractableMessageText()
    {
        interactableMessageText.text = "";
    }

    public void SetNumNailedEscapee(int numNailed)
    {
        // The first numNailed icons take the nailed color and the rest the other one; with the
        // default colors, 5 icons and 2 nailed give red, red, white, white, white.
        for (int i = 0; i < escapeeImages.Count(); i++)
        {
            if (i < numNailed)
            {
                escapeeImages[i].color = colorNailed;
            }
            else
            {
                escapeeImages[i].color = colorNotNailed;
            }
        }
    }

    public void SetNumNail(int numNail)
    {
        // Only the difference is created or removed: going from 3 to 5 adds two clones, going from
        // 5 to 2 destroys the last three.
        if (numNail > nailImages.Count)
        {
            int numToAdd = numNail - nailImages.Count;
            for (int i = 0; i < numToAdd; i++)
            {
                Image generated = Instantiate(nailTemplate, rootOfNails);
                generated.gameObject.SetActive(true);
                nailImages.Add(generated);
            }
        }
        else if (numNail < nailImages.Count)
        {
            for (int i = 0; i < nailImages.Count; i++)
            {
                if (i >= numNail)
                {
                    Destroy(nailImages[i].gameObject);
                }
            }

            // Destroy only takes effect at the end of the frame, so the list is cut to the first
            // numNail entries to drop its references to the removed images.
            nailImages = nailImages.Take(numNail).ToList();
        }
    }

    public void SetTimeRecord(float timeRecord)
    {
        // Whole seconds come from TimeCounter, and the label is rebuilt only when that number
        // changes, so a new string is not built every frame.
        int timeSec = Mathf.FloorToInt(Singleton<TimeCounter>.Instance.GetTime());
        if(preTimeSec != timeSec)
        {
            textTimeRecord.text = MakeTimeString(timeSec);
            preTimeSec = timeSec;
        }
    }

    /// <summary>
    /// 時間を表示するかどうかを設定する関数
    /// </summary>
    /// <param name="on"></param>
    public void ShowTime(bool on)
    {
        textTimeRecord.enabled = on;
    }

    static string MakeTimeString(int seconds)
    {
        bool english = Singleton<Belvatia.Localization.LocalizationState>.Instance.language == Belvatia.Localization.Language.English;


        // For example, 7 gives "07s", 125 gives "02m 05s" and 3725 gives "1h 02m 05s"; the
        // Japanese branch uses the same numbers with 秒, 分 and 時間.
        if (seconds < 60)
        {
            if(!english)
            {
                return string.Format("{0:00}秒", seconds);
            }
            else
            {
                return string.Format("{0:00}s", seconds);
            }            
        }
        else if (seconds < 60 * 60)
        {
            int minutes = seconds / 60;
            int second = seconds % 60;

            if(!english)
            {
                return string.Format("{0:00}分 {1:00}秒", minutes, second);
            }
            return string.Format("{0:00}m {1:00}s", minutes, second);
        }
        else
        {
            // Hours use {0:0} and are not padded, while minutes and seconds always show two
            // digits.
            int hour = seconds / (60 * 60);
            int minutes = (seconds % (60 * 60)) / 60;
            int second = seconds % 60;

            if (!english)
            {
                return string.Format("{0:0}時間 {1:00}分 {2:00}秒", hour, minutes, second);
            }
            return string.Format("{0:0}h {1:00}m {2:00}s", hour, minutes, second);
        }
    }
}
