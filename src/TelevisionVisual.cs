/*
 * A television starts dark and, on its first interaction, registers with TelevisionNumberManager.
 * The manager calls SetNumber back to light the screen and show the TV's 1-based number. After
 * that the interactable is turned off and activated blocks any repeat; GetWarpPosition exposes
 * warpPoint's world position.
 */
using Belvatia.Data.Optional;
using Belvatia.Data.Singleton;
using Belvatia.Localization;
using TMPro;
using UnityEngine;

public class TelevisionVisual : MonoBehaviour
{
    [SerializeField] Transform warpPoint;
    [SerializeField] Renderer screenRenderer;
    [SerializeField] Material matScreenOff;
    [SerializeField] Material matScreenOn;
    [SerializeField] TextMeshPro textMeshPro;
    [SerializeField] Interactable intr;
    [SerializeField] LocalizedString stringPowerOn;

    bool activated;

    private void Awake()
    {
        screenRenderer.material = matScreenOff;
        textMeshPro.enabled = false;
        intr.onInteract.AddListener(OnInteract);
        intr.SetMessageFunc(() =>
        {
            return Optional<string>.Create(stringPowerOn.text);
        });
    }

    void OnInteract()
    {
        if (activated)
            return;

        // SetNumber runs inside this call, before activated is set.
        Singleton<TelevisionNumberManager>.Instance.AddTelevision(this);
        activated = true;
        intr.SetValid(false);
    }

    public void SetNumber(int number)
    {
        screenRenderer.material = matScreenOn;
        textMeshPro.enabled = true;
        textMeshPro.text = number.ToString();
    }

    public Vector3 GetWarpPosition()
    {
        return warpPoint.position;
    }
}
