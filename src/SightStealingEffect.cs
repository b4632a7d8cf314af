/*
 * Switches a screen effect on and off as SightStealingSystem reports its state. Awake caches the
 * film grain and colour adjustment overrides from the volume, and re-applies them whenever
 * onValidChanged fires, reading IsValid at that moment.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class SightStealingEffect : MonoBehaviour
{
    [SerializeField] private SightStealingSystem sightStealingSystem;
    [SerializeField] private Volume volume;

    private FilmGrain filmGrain;
    private ColorAdjustments colorAdjustments;

    private void Awake()
    {
        volume.profile.TryGet(out filmGrain);
        volume.profile.TryGet(out colorAdjustments);

        // No effect is applied until the event first fires.
        sightStealingSystem.onValidChanged.AddListener(() =>
        {
            SetEffect(sightStealingSystem.IsValid);
        });
    }

    private void SetEffect(bool on)
    {
        filmGrain.active = on;
        // A saturation of -100 gives no colour at all; 0 and 0 restore the profile's neutral look.
        colorAdjustments.saturation.value = on ? -100f : 0f;
        colorAdjustments.contrast.value = on ? 60f : 0f;
    }
}
