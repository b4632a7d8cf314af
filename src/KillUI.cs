/*
 * Plays the kill sequence: StartKilling sets the localized count text and starts a coroutine that
 * stamps hand prints at random positions under a looping sound for killingDuration seconds. It
 * then shows the fill image and the count and runs one of two cardiogram coroutines, chosen by
 * alive. Both raise OnCardiogramStarted; OnCompleted fires with true after the one-shot clip has
 * played, or with false one second into the looping clip, which keeps sounding. Reset destroys the
 * stamped prints, hides the overlay and stops the audio.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using Belvatia.Data.Singleton;

/// <summary>
/// 殺し
/// </summary>
public class KillUI : MonoBehaviour
{
    [SerializeField]
    private RectTransform root;
    [SerializeField]
    private Image fillImage;
    [SerializeField]
    private Image handPrintTemplate;
    [SerializeField]
    private TextMeshProUGUI textNumKilled;

    public float volume = 1;
    public float volumeForCardiogram = 1;

    /// <summary>
    /// Holds every hand print created by Killing, so Reset can destroy them.
    /// </summary>
    List<Image> generated = new List<Image>();

    [Header("Sound")]
    [SerializeField]
    AudioSource audioSource;
    [SerializeField]
    AudioClip clipHandPrints;
    [SerializeField]
    AudioClip clipCardiogramStop;
    [SerializeField]
    AudioClip clipCardiogramStopLoop;

    [Header("HandStamps")]
    public float killingDuration = 1;
    public float timePerPrint = 0.02f;
    public int numStamp = 5;

    public event Action OnCardiogramStarted;
    public event Action<bool> OnCompleted; // 成功は true. 失敗はfalse

    void Start()
    {
        fillImage.enabled = false;
        textNumKilled.enabled = false;
        handPrintTemplate.enabled = false;
    }

    public void StartKilling(bool alive, int numKilled)
    {
        textNumKilled.text = LocalizedNumberTextMaker.Convert(Singleton<Belvatia.Localization.LocalizationState>.Instance.language, numKilled);

        StartCoroutine(Killing(alive));
    }

    IEnumerator Killing(bool alive)
    {
        fillImage.enabled = false;
        textNumKilled.enabled = false;
        handPrintTemplate.enabled = false;

        audioSource.volume = volume;
        audioSource.clip = clipHandPrints;
        audioSource.loop = true;
        audioSource.pitch = 0.8f;
        audioSource.Play();

        float time0 = Time.time;
        // Each pass adds numStamp prints; with the defaults there are at most about 1 / 0.02 = 50
        // passes, so up to roughly 250 prints, and fewer at common frame rates because each wait
        // lasts at least one frame.
        while(Time.time - time0 < killingDuration)
        {
            for (int i = 0; i < numStamp; i++)
            {
                Image handPrint = Instantiate(handPrintTemplate);
                handPrint.enabled = true;

                RectTransform rect = handPrint.GetComponent<RectTransform>();
                rect.SetParent(root);

                // Positions assume a 1920 by 1080 layout and are set as anchored positions under
                // root, each with a random rotation.
                float x = UnityEngine.Random.value * 1920;
                float y = UnityEngine.Random.value * 1080;

                rect.anchoredPosition = new Vector2(x, y);
                rect.localRotation = Quaternion.Euler(0, 0, UnityEngine.Random.value * 360.0f);
                this.generated.Add(handPrint);
            }

            yield return new WaitForSeconds(timePerPrint);
        }

        audioSource.Stop();

        fillImage.enabled = true;
        textNumKilled.enabled = true;

        StartCardiogram(alive);
    }

    public void Reset()
    {
        foreach (Image image in generated)
        {
            Destroy(image.gameObject);
        }
        generated.Clear();

        fillImage.enabled = false;
        textNumKilled.enabled = false;
        handPrintTemplate.enabled = false;
        audioSource.Stop();
    }

    public void StartCardiogram(bool alive)
    {
        if(alive)
        {
            StartCoroutine(CardiogramAlive());
        }
        else
        {
            StartCoroutine(CardiogramDead());
        }
    }

    IEnumerator CardiogramAlive()
    {
        OnCardiogramStarted?.Invoke();

        // SE の設定
        audioSource.volume = volumeForCardiogram;
        audioSource.pitch = 1.0f;
        audioSource.clip = clipCardiogramStop;
        audioSource.loop = false;
        audioSource.Play();

        // 1. ディレイ
        yield return new WaitForSeconds(audioSource.clip.length);

        // The wait above lasts as long as the clip, so the non-looping clip has finished before
        // success is reported.
        audioSource.Stop();


        // テキストを出し、成功としてゲーム終了
        OnCompleted?.Invoke(true);
    }

    IEnumerator CardiogramDead()
    {
        // SE の設定
        audioSource.volume = volumeForCardiogram;
        audioSource.pitch = 1.0f;
        audioSource.clip = clipCardiogramStopLoop;
        // The loop flag keeps the flatline sounding after OnCompleted(false) until Reset or a new
        // clip stops it.
        audioSource.loop = true;
        audioSource.Play();

        // SE 開始時点で通知
        OnCardiogramStarted?.Invoke();

        // 1. ディレイ
        yield return new WaitForSeconds(1);

        // テキストを出し、失敗としてゲーム終了
        OnCompleted?.Invoke(false);
    }
}
