/*
 * A slot that can show one item from a fixed list and let the player take it. SetItem shows the
 * visual of the first entry whose ident matches and enables the Interactable. Taking the item
 * gives its ident to the Inventory found in Start. If the Inventory accepts it, the entry's clip
 * plays and Invalidate hides every visual and disables the Interactable again. Awake invalidates
 * first, so the slot starts empty.
 */
using System;
using System.Collections.Generic;
using Belvatia.Localization;
using UnityEngine;
using UnityEngine.Events;

public class ItemHolder : MonoBehaviour
{
    [SerializeField] private Interactable intr = default;
    [SerializeField] private LocalizedString strTake = default;
    private Inventory inventory = default;
    private PlayerHand playerHand = default;

    /// <summary>
    /// One possible item: its ident, the object shown while it sits in the slot, and the clip
    /// played when it is taken.
    /// </summary>
    [Serializable]
    public class ItemInfo
    {
        public Item.Ident ident = default;
        public GameObject visualGameObject = default;
        public AudioClip clip = default;
    }

    public List<ItemInfo> infos = new List<ItemInfo>();

    private bool hasItem = false;

    private ItemInfo currentInfo = default;

    public UnityEvent onSet = default;

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawLine(transform.position, transform.position + Vector3.up * 0.3f);
        if(hasItem)
        {
            Gizmos.DrawCube(transform.position + Vector3.up * 0.3f, Vector3.one * 0.2f);
        }
    }

    public bool HasItem => hasItem;
    public Item.Ident CurrentIdent => currentInfo.ident;

    private void Awake()
    {
        Invalidate();
        intr.SetMessageFunc(() => Belvatia.Data.Optional.Optional<string>.Create(strTake.text));
        intr.onInteract.AddListener(() => {
            // If the Inventory refuses the ident, the item stays visible and can still be
            // interacted with.
            if (inventory.GetItem(currentInfo.ident))
            {
                playerHand.PlaySoundAtHand(currentInfo.clip);
                Invalidate();
            }
        });
    }

    private void Start()
    {
        inventory = FindObjectOfType<Inventory>();
        playerHand = FindObjectOfType<PlayerHand>();
    }
    
    public void Invalidate()
    {
        hasItem = false;
    
        foreach (var it in infos)
        {
            it.visualGameObject.SetActive(false);
        }

        intr.SetValid(false);
    }

    public bool SetItem(Item.Ident ident)
    {
        // An occupied slot rejects new items. If no entry in infos matches, the method also
        // returns false and the slot stays disabled.
        if(hasItem) { return false; }

        foreach (var it in infos)
        {
            if(it.ident == ident)
            {
                it.visualGameObject.SetActive(true);
                currentInfo = it;
                hasItem = true;
                break;
            }
        }

        if (hasItem)
        {
            intr.SetValid(true);
            onSet?.Invoke();
            return true;
        }
        return false;
    }
}
