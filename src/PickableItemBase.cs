/*
 * Makes a world object collectable through its Interactable. Start waits for localization, then
 * registers a setter that keeps messageForInteractable current for the configured group and key.
 * Setup installs a clip-returning hook that gives the ident to the Inventory and destroys this
 * object when the Inventory accepts it. The default prompt function is installed unless
 * overwriteByInheritedComponent is set.
 */
using System.Collections;
using System.Collections.Generic;
using Belvatia.Localization;
using UnityEngine;
using UnityEngine.Events;

public class PickableItemBase : MonoBehaviour
{
    [SerializeField] private Interactable intr = default;

    public enum GetResult { CouldNotGet, GotButStillExist, GotAndDisappear }

    public Item.Ident ident = default;

    private string messageForInteractable;
    [Header("Message")]
    [SerializeField]
    private string messageGroup = "common";
    [SerializeField]
    private string messageKey = "_undefined_key_";
    [SerializeField] private bool overwriteByInheritedComponent = false;

    public Interactable GetInteractable => intr;

    public string GetDefaultMessage() => messageForInteractable;

    public System.Func<GetResult> GetAndConsumeFunc = default;

    public UnityEvent onGet = default;

    public AudioClip audioClip = default;

    IEnumerator Start()
    {
        yield return new WaitUntil(() => LocalizationData.Instance.IsReady);
        LocalizationData.Instance.AddSetter(messageGroup, messageKey, text => messageForInteractable = text, this);
        // Setup and the message setup below are both skipped when no Interactable is assigned.
        if (intr != null) { Setup(intr); }

        if (!overwriteByInheritedComponent && intr != null)
        {
            intr.SetMessageFunc(() =>     
                Belvatia.Data.Optional.Optional<string>.Create(messageForInteractable)
                );
        }
    }

    /// <summary>
    /// Public so an Interactable can also be attached from other code. The hook returns audioClip
    /// only when the Inventory accepts the ident; otherwise it returns null and the object stays.
    /// </summary>
    public void Setup(Interactable interactable)
    {
        intr = interactable;
        intr.onInteractReturnsAudioClip = () =>
        {
            var inventory = FindObjectOfType<Inventory>();
            if(inventory == null) { return null; }
            if (inventory.GetItem(ident))
            {
                // Destroy takes effect at the end of the frame, so returning audioClip afterwards
                // still works.
                Remove();
                return audioClip;
            }
            return null;
        };
        
    }

    void Remove()
    {
        Destroy(gameObject);
    }
}
