/*
 * Cycles a lamp through three states on each interaction and swaps the bulb material to match.
 * powerState runs 0 (off), 1 and 2, then wraps back to 0.
 */
using Belvatia.Data.Optional;
using Belvatia.Localization;
using UnityEngine;

public class ShomeiVisual : MonoBehaviour
{
    [SerializeField] Interactable intr;
    [SerializeField] Renderer rndrDenkyu;
    [SerializeField] Material denkyuMatOff;
    [SerializeField] Material denkyuMatOn1;
    [SerializeField] Material denkyuMatOn2;

    [SerializeField] LocalizedString stringOff;
    [SerializeField] LocalizedString stringOn1;
    [SerializeField] LocalizedString stringOn2;

    int powerState;

    private void Awake()
    {
        intr.onInteract.AddListener(TogglePower);
        intr.SetMessageFunc(() =>
        {
            // The prompt names the state a press would switch to: stringOn1 at 0, stringOn2 at 1,
            // stringOff at 2. The empty branch is not reached, because powerState stays within
            // 0–2.
            return powerState switch
            {
                0 => Optional<string>.Create(stringOn1.text),
                1 => Optional<string>.Create(stringOn2.text),
                2 => Optional<string>.Create(stringOff.text),
                _ => Optional<string>.Empty()
            };
        });

        // Applies the material for the starting state 0 before any interaction.
        UpdateVisual();
    }

    void TogglePower()
    {
        // Modulo 3 gives the sequence 0→1→2→0.
        powerState = (powerState + 1) % 3;
        UpdateVisual();
    }

    void UpdateVisual()
    {
        switch (powerState)
        {
            case 0:
                rndrDenkyu.material = denkyuMatOff;
                break;
            case 1:
                rndrDenkyu.material = denkyuMatOn1;
                break;
            case 2:
                rndrDenkyu.material = denkyuMatOn2;
                break;
        }
    }
}
