/*
 * Drives a flashlight. Awake caches the Light, and Start sets its range to desiredRange plus
 * rangeExtension, binds the battery's change callback to the UI meter and switches the light on.
 * Power is the Light's enabled flag. SetPower and TogglePower change it, play the matching switch
 * sound and mirror it on the UI toggle. ManualUpdate, called by the owner, sways the light's local
 * position with Perlin noise and a sine.
 */
using DG.Tweening;
using Belvatia;
using Belvatia.Data;
using Belvatia.Data.Singleton;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Rendering.Universal;

[RequireComponent(typeof(UnityEngine.Light))]
public class PlayerLight : MonoBehaviour
{
    private Light thisLight;

    public Battery battery;

    public float rangeExtension = 2f;

    public float desiredRange;

    public Vector2 blurOffset;

    [SerializeField]
    private AudioSource audioSource;

    [SerializeField]
    private AudioClip clipSwitchOn;
    [SerializeField]
    private AudioClip clipSwitchOff;

    private void Awake()
    {
        thisLight = GetComponent<Light>();
    }

    private void Start()
    {
        // Range is set only here, so later changes to desiredRange or rangeExtension need another
        // assignment.
        thisLight.range = AdjustedDesiredRange;

        // Assigning replaces any handler set earlier on this battery.
        battery.OnChanged = (value) =>
        {
            SingletonExisting<GameUI>.Instance.meterLightBattery.SetValue(value);
        };

        // Switching on at Start also plays the on sound once.
        SetPower(true);
    }

    public void ManualUpdate()
    {
        UpdateOffset(0f);
    }

    private void UpdateOffset(float dx)
    {
        // Perlin noise minus 0.5 centres the sideways drift near zero. Both axes run at Time.time
        // × 0.3, and y sits 0.03 below the parent plus the sine.
        var offsetX = (Mathf.PerlinNoise(Time.time * 0.3f, 0) - 0.5f) * blurOffset.x;
        var offsetY = Mathf.Sin(Time.time * 0.3f) * blurOffset.y;
        this.transform.localPosition = new Vector3(dx + offsetX, -0.03f + offsetY, 0f);
    }

    public float AdjustedDesiredRange => desiredRange + rangeExtension;

    public float DesiredRange => desiredRange;

    /// <summary>
    /// ライートを OFF にしていたら ON に、ON にしていたらOFF "に" する。
    /// </summary>
    public void TogglePower()
    {
        SetPower(!Power);
    }

    /// <summary>
    /// ライトの電源を設定する。
    /// </summary>
    /// <param name="power"></param>
    public void SetPower(bool power)
    {
        thisLight.enabled = power;

        // 電源の状態が変わったことを伝える音
        if (power)
        {
            audioSource.PlayOneShot(clipSwitchOn);
        }
        else
        {
            audioSource.PlayOneShot(clipSwitchOff);
        }

        SingletonExisting<GameUI>.Instance.onOffUILight.isOn = power;
    }

    public bool Power => thisLight.enabled;
}
