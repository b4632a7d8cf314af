/*
 * Applies preference changes to the running game. Awake subscribes to the manager's bool and float
 * change events, and caches the film grain, motion blur and bloom overrides from the global volume
 * plus the TutorialUI. Setup later finds the audio mixer and the PlayerController. Each change is
 * routed by its identifier string to a post-effect flag, a UI toggle, a mixer volume or player
 * sensitivity, and unknown identifiers are ignored.
 */
using Belvatia.Preferences;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class PreferencesReflector : MonoBehaviour
{

    [SerializeField] private PreferencesManager preferencesManager;

    public AnimationCurve valueToDecibelCurve;

    [SerializeField] private Volume globalVolume;

    private TutorialUI tutorialUI;

    private AudioMixer audioMixer;

    private PlayerController playerController;

    private FilmGrain filmGrain;

    private Bloom bloom;

    private UnityEngine.Rendering.Universal.MotionBlur motionBlur;

    private void Awake()
    {
        preferencesManager.OnBoolChanged += OnBoolChanged;
        preferencesManager.OnFloatChanged += OnFloatChanged;

        // TryGet leaves the field null when the profile has no such override.
        globalVolume.profile.TryGet(out filmGrain);

        globalVolume.profile.TryGet(out motionBlur);

        globalVolume.profile.TryGet(out bloom);

        tutorialUI = FindObjectOfType<TutorialUI>();
    }

    /// <summary>
    /// Must run before any headbob, volume or sensitivity change arrives, because those paths use
    /// audioMixer and playerController, and only this method sets them.
    /// </summary>
    public void Setup()
    {
        audioMixer = FindObjectOfType<MusicManager>().audioSourceBGM.outputAudioMixerGroup.audioMixer;
        playerController = FindObjectOfType<PlayerController>();
    }

    private void OnBoolChanged(string ident, bool value)
    {
        if (ident == "headbob")
        {
            playerController.headBob = value;
        }
        else if (ident == "screen.filmgrain")
        {
            filmGrain.active = value;
        }
        else if (ident == "screen.bloom")
        {
            bloom.active = value;
        }
        else if (ident == "screen.motionblur")
        {
            motionBlur.active = value;
        }
        else if (ident == "show.time")
        {
            GameUI.Instance.ShowTime(value);
        }
        else if (ident == "show.control")
        {
            tutorialUI.showAlways = value;
        }
    }

    private void OnFloatChanged(string ident, float value)
    {
        if (ident == "volume.master")
        {
            SetVolume("MasterVolume", value);
        }
        else if (ident == "volume.game")
        {
            SetVolume("GameVolume", value);
        }
        else if (ident == "volume.bgm")
        {
            SetVolume("BGMVolume", value);
        }
        else if (ident == "sensitivity.mouse")
        {
            // One value sets both the horizontal and the vertical sensitivity.
            playerController.lookSensitivityHForMouse = value;
            playerController.lookSensitivityVForMouse = value;
        }
        else if (ident == "sensitivity.stick")
        {
            playerController.lookSensitivityHForPad = value;
            playerController.lookSensitivityVForPad = value;
        }
    }

    /// <summary>
    /// Maps a 0-1 slider value to decibels through the curve, so the shape of the curve sets how
    /// loudness responds to the slider.
    /// </summary>
    private float ValueToDecibel(float v01)
    {
        return valueToDecibelCurve.Evaluate(v01);
    }

    public void SetVolume(string name, float value01)
    {
        // name must match a parameter exposed on the mixer, such as MasterVolume.
        audioMixer.SetFloat(name, ValueToDecibel(value01));
    }
}
