/*
 * Holds a hidden escapee, summing time fed in through AddTime and spawning an Escapee prefab once
 * the sum passes thresholdTime, which also clears the holder. ManualUpdate, called from elsewhere,
 * plays the visual effect and fades the audio in while time was added within the last 0.1 seconds,
 * and stops both otherwise. SetHasEscapee creates or retires the effect and raises onStateChanged.
 */
using System;
using DG.Tweening;
using Belvatia.Data;
using Belvatia.Data.Optional;
using UnityEngine;
using UnityEngine.VFX;

/// <summary>
/// 脱走者の潜伏場所を司るクラス。脱走者はここに留まりながら徐々に発光し、特定のタイミングで逃げ出していく。
/// </summary>
public class HidableEscapeeHolder : MonoBehaviour
{
    public Transform hidingPoint;
    [SerializeField] private VisualEffect visualEffectPrefab;
    private VisualEffect visualEffect = null;
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private Escapee escapeePrefab;
    public LayerMask obstacleLayerMask;

    public float thresholdTime = 5f;
    /// <summary>
    /// Volume captured in Awake; every fade-in returns to it.
    /// </summary>
    private float audioVolume0 = 1f;

    private float totalTime = 0;
    private bool isEffectPlaying = false;
    private bool hasEscapee = false;
    public bool HasEscapee => hasEscapee;
    /// <summary>
    /// Starts far in the past so ManualUpdate treats the holder as idle until the first AddTime.
    /// </summary>
    private float lastTimeAdded = -100f;

    public event Action onStateChanged;

    private DG.Tweening.Tween tweenAudio = null;

    void Awake()
    {
        audioVolume0 = audioSource.volume;
    }

    public void SetHasEscapee(bool value)
    {
        hasEscapee = value;
        // The audio object is active only while an escapee is held.
        audioSource.gameObject.SetActive( value );
        if( value == true )
        {
            // Each true call makes a new effect; it is stopped until ManualUpdate sees time being
            // added. The new escapee starts unwatched.
            totalTime = 0;
            visualEffect = Instantiate(visualEffectPrefab, transform);
            visualEffect.Stop();
        }
        else
        {
            if( visualEffect != null )
            {
                visualEffect.Stop();
                // The stopped effect object is destroyed 5 seconds later.
                Destroy( visualEffect.gameObject, 5f );
            }
        }

        onStateChanged?.Invoke();
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(this.transform.position, this.transform.position + Vector3.up * 0.1f );
        if( hasEscapee == true )
        {
            Gizmos.DrawSphere(this.transform.position + Vector3.up * 0.1f, 0.1f );
        }
    }

    public void ManualUpdate()
    {
        if( hasEscapee == false )
        {
            return;
        }
        // With AddTime at 10.00 the effect plays until 10.10; without another call, the first
        // ManualUpdate after that stops it.
        bool shouldPlay = Time.time - lastTimeAdded < 0.1f;
        if( shouldPlay == false )
        {
            if( isEffectPlaying == true )
            {
                visualEffect?.Stop();
                PlayStopAudio( false );
                isEffectPlaying = false;
            }
            
        }
        else
        {
            //time is updated
            if( isEffectPlaying == false )
            {
                visualEffect.Play();
                PlayStopAudio( true );
                isEffectPlaying = true;
            }
        }
    }

    void PlayStopAudio(bool play)
    {
        // Killing the running fade first keeps an earlier fade-out's OnComplete from stopping the
        // audio after a new fade-in.
        tweenAudio?.Kill();

        if( play )
        {
            // Play starts with the 0.1 second fade in; stopping fades over 0.3 seconds first.
            audioSource.Play();
            tweenAudio = DG.Tweening.DOVirtual.Float(audioSource.volume, audioVolume0, 0.1f, 
                (float value)=>{ audioSource.volume = value; });
            return;
        }

        tweenAudio = DG.Tweening.DOVirtual.Float(audioSource.volume, 0f, 0.3f, 
                (float value)=>{ audioSource.volume = value; })
                .OnComplete( ()=>{ audioSource.Stop(); });
    }

    public void AddTime(float time)
    {
        if( hasEscapee == false )
        {
            return;
        }

        // With thresholdTime 5, three calls adding 2 each spawn on the third call, when the total
        // reaches 6.
        totalTime += time;
        lastTimeAdded = Time.time;
        
        if( totalTime > thresholdTime )
        {
            GenerateEscapee();
        }
    }

    public void GenerateEscapee()
    {
        // Spawned at the holder's own position, not at hidingPoint.
        var escapeee = Instantiate( escapeePrefab, this.transform.position, Quaternion.identity );
        escapeee.name = $"Escapee@{name}";

        // Clearing hasEscapee turns later AddTime calls into no-ops, so each held escapee spawns
        // once.
        SetHasEscapee(false);
    }

    static float kCheckDistance = 1.5f;
    static float kAdditionalDistance = 0.01f;
    public bool IsReachable()
    {
        // Casts down from 1.5 units above hidingPoint for 1.51 units, so any obstacle in that
        // span, including 0.01 below the point, makes it unreachable.
        var checkPos = hidingPoint.position + Vector3.up * kCheckDistance;
        Ray ray = new Ray(checkPos, -Vector3.up);
        return !Physics.Raycast(ray, kCheckDistance + kAdditionalDistance, obstacleLayerMask );
    }
}
