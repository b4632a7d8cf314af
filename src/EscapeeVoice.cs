/*
 * Starts the escapee's AudioSource when its behaviour enters Evacuate and stops it on Idling,
 * driven by onStatusChanged.
 */
using UnityEngine;

/// <summary>
/// 脱走者のうめき声
/// </summary>
public class EscapeeVoice : MonoBehaviour
{
    [SerializeField] private EscapeeBehaviour behaviour;
    [SerializeField] private AudioSource audioSource;

    private void Awake()
    {
        behaviour.onStatusChanged += OnStatusChanged;
    }

    private void OnStatusChanged()
    {
        // The event carries no argument, so the current status is read back from the behaviour.
        var status = behaviour.GetStatus();
        if( status == EscapeeBehaviour.Status.Idling )
        {
            audioSource.Stop();
            return;
        }
        if( status == EscapeeBehaviour.Status.Evacuate )
        {
            audioSource.Play();
            return;
        }
    }
}
