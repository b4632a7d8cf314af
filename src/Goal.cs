/*
 * Turns an Interactable into an exit point. Its prompt shows one of two localized texts depending
 * on isOpen. Interacting while open disables the Interactable and raises OnGoal.
 */
using System;
using UnityEngine;
using Belvatia.Localization;

public class Goal : MonoBehaviour
{
    [SerializeField] private Interactable intr = default;
    [SerializeField] private LocalizedString stringExit = default;
    [SerializeField] private LocalizedString stringClosed = default;

    public bool isOpen = false;

    public event Action OnGoal;

    private void Awake()
    {
        intr.SetMessageFunc(() => isOpen ?
        Belvatia.Data.Optional.Optional<string>.Create(stringExit.text) :
        Belvatia.Data.Optional.Optional<string>.Create(stringClosed.text)
        );
        intr.onInteract.AddListener(OnInteract);
    }

    private void OnInteract()
    {
        if (!isOpen) { return; }
        // Disabling also turns the collider off, so later presses return early and OnGoal is not
        // raised again.
        intr.SetValid(false);
        OnGoal?.Invoke();
    }
}
