/*
 * Makes an escapee catchable by interaction: both the prompt text and the interaction require a
 * catchable behaviour and at least one nail in the inventory. A successful nail use emits a
 * NailingEscapee sound, unregisters the escapee from the radio and destroys it.
 */
using Belvatia.Data.Optional;
using UnityEngine;

/// <summary>
/// 脱走者クラス
/// </summary>
public class Escapee : MonoBehaviour
{
    [SerializeField] private Belvatia.Localization.LocalizedString stringCatch;
    [SerializeField] private Belvatia.Localization.LocalizedString stringNoNail;
    private Inventory inventory;

    public EscapeeBehaviour behaviour;
    public CurrentRoom currentRoom;
    public SenseSight sight;
    public EnemyEar ear;
    public NavMeshAgentHelper agentHelper;
    [SerializeField] private Interactable intr;

    private Radio radio;

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(transform.position, transform.position + Vector3.up * 10f);
        Gizmos.DrawSphere(transform.position + Vector3.up * 10f, 0.2f);
    }

    void Awake()
    {
        // An empty Optional means no message; otherwise the text tells whether a nail is
        // available.
        intr.SetMessageFunc(
            () => 
            {
                if( CanBeCatched() == false ) { return Optional<string>.Empty(); }
                if( inventory.HasAnyNail() == false ) { return Optional<string>.Create( stringNoNail.text ); }
                return Optional<string>.Create( stringCatch.text );
            });
            
        intr.onInteract.AddListener( OnInteract );
    }

    void Start()
    {
        inventory = FindObjectOfType<Inventory>();
        radio = FindObjectOfType<Radio>();
        // Registering here gives the RemoveEscapee call in OnInteract a matching entry.
        radio.AddEscapee( this );
    }

    private bool CanBeCatched()
    {
        return behaviour.CanBeCatched();
    }

    void OnInteract()
    {
        if( CanBeCatched() == false )
        {
            return;
        }
        if( inventory.HasAnyNail() == false )
        {
            return;
        }
        // The sound, radio removal and destruction all depend on UseNail reporting success.
        if( inventory.UseNail( transform.position ) == true )
        {
            var intensity = 5.3999996f;
            // EscapeeBehaviour handles this sound type by evacuating with no distance limit, for
            // any escapee whose ear receives it.
            DetectableSound.Generate( transform.position, intensity, 0.5f, soundType: DetectableSound.SoundType.NailingEscapee );
            radio.RemoveEscapee( this );
            Destroy( gameObject );
        }
    }
}
