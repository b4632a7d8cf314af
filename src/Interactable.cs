/*
 * Handles one interactive object for the player's hand. For an instant interaction the hand calls
 * TryInteractionByHand. For a hold interaction it calls TryStartHoldingByHand, then Hold each
 * frame while the key is down, and CancelHolding on release. Both paths first require IsValid and
 * the optional canInteract predicate, and both end by raising onInteract. SetValid switches the
 * collider along with the flag. The prompt text comes from a function that owning components
 * register through SetMessageFunc.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.InputSystem;
using Belvatia.Data.Singleton;
using System;
using Belvatia.Data.Optional;

/// <summary>
/// UnityEvent carrying hold progress as a fraction of requireHoldTime, raised from Hold.
/// </summary>
[System.Serializable] public class HoldingEvent : UnityEvent<float>{}

[RequireComponent(typeof(Collider))]
public class Interactable : MonoBehaviour
{
    /// <summary>
    /// Optional hook whose clip is returned to the caller of TryInteractionByHand; Hold also
    /// invokes it when a hold completes.
    /// </summary>
    public Func<AudioClip> onInteractReturnsAudioClip = default;

    public AudioClip audioClipOnInteract = default;
    public float audioVolumeOnInteract = 1f;
    public AudioClip audioClipOnHoldingStart = default;

    // インタラクトされた（保持が要求されていたらそれが完了された）ときに呼ばれる
    public UnityEvent onInteract = new UnityEvent();

    // インタラクトに失敗したときに呼ばれる。（保持のみ失敗しても呼ばれない）
    public UnityEvent onInteractionFailed = new UnityEvent();

    // 保持中（requireHold = trueのとき）に呼ばれる
    public HoldingEvent onHolding = new HoldingEvent();
    // 保持開始（requireHold = trueのとき）に呼ばれる
    public UnityEvent onHoldingStart = new UnityEvent();
    // 保持が途中でキャンセルされたときに呼ばれる
    public UnityEvent onHoldingCanceled = new UnityEvent();

    // プレイヤーが手を伸ばせる距離までタッチされたときに呼ばれる。
    public Func<bool> canInteract = default;
    /// <summary>
    /// Raised in each frame that the hand chooses this object for its prompt.
    /// </summary>
    public UnityEvent onFocus = new UnityEvent();
    
    private Collider cldr = default;
    /// <summary>
    /// When false, instant interaction, hold start and Hold all return early, and GetMessage
    /// returns empty.
    /// </summary>
    private bool valid = true;

    // プレイヤーが手を伸ばせる距離まで近づいたときに
    // 実際に手を伸ばせるかどうかを「reachabilityCheckPositions」のrayが
    // すべて遮蔽物に遮られていないかで判定する処理を実行するかどうか
    [HeaderAttribute("Detection")] public bool requireReachable = false;
    // 手を伸ばせるかどうかを判定するpositionのリスト。
    [SerializeField] private List<Vector3> reachabilityCheckPositions = new List<Vector3>(){new Vector3(0f, 0f, 0f)};
    /// <summary>
    /// A bit mask rather than a layer index, used as the filter for the reachability raycasts.
    /// </summary>
    private int layerObstacle = 0;

    // 保持が要求されているかどうか。
    // falseなら即座にonInteractが呼ばれる。
    [HeaderAttribute("Require Hold")] public bool requireHold = false;
    // 保持を完了するまで、TryInteractによるオブジェクト指定が要求され続ける時間（red）
    public float requireHoldTime = 1f;
    // 保持に伴うスタミナ消費レート
    public float holdingStaminaUsage = 0f;

    // 保持し始めた時刻
    private float timeHoldingStarted = 0f;
    // 保持が完了したか否か
    private bool holdCompleted = false;

    [HeaderAttribute("Message")]
    public bool showMessage = true;
    public Vector3 messageDeltaWorldPosition = Vector3.zero;
    private Func<Optional<string>> funcMessage = default;
    public bool shouldShowControlSprite = true;

    [HeaderAttribute("Debug")]
    [SerializeField] private bool debugPrint = false;

    public bool IsValid => valid;
    public void SetValid(bool valid)
    {
        this.valid = valid;
        // Fetched lazily because another component's Awake, such as ItemHolder calling Invalidate,
        // may run SetValid before this Awake.
        if (cldr == null) { cldr = GetComponent<Collider>(); }
        cldr.enabled = valid;
    }

    public bool IsHoldCompleted => holdCompleted;

    private void OnDrawGizmosSelected()
    {
        if (reachabilityCheckPositions != null)
        {
            Gizmos.color = Color.yellow;

            foreach(var v in reachabilityCheckPositions)
            {
                Gizmos.DrawSphere(transform.localToWorldMatrix.MultiplyPoint3x4(v), 0.01f);
            }
        }
    }

    private void Awake()
    {
        // GetMask returns a bit mask, so an Obstacle layer at index 8 gives 256.
        layerObstacle = LayerMask.GetMask(LayerManager.kNameObstacle);

        if (requireReachable)
        {
            if (reachabilityCheckPositions == null || reachabilityCheckPositions.Count == 0)
            {
                Debug.LogError("Interactable@" + name + " requires at least one 'reachabilityCheckPositions'");
            }
        }

        cldr = GetComponent<Collider>();
    }
    private void Start()
    {

    }

    // Called from Hand when pressed interact key
    public AudioClip TryInteractionByHand()
    {
        if(!valid) { return null; }
        // A null canInteract counts as allowed. A false result raises onInteractionFailed, and
        // this check runs before the requireHold test here and in TryStartHoldingByHand.
        if (!(canInteract?.Invoke() ?? true)) { onInteractionFailed?.Invoke(); return null; }
        // Hold objects never complete through this path; the caller gets null and must use
        // TryStartHoldingByHand and Hold.
        if (requireHold) { return null; }
        onInteract?.Invoke();
        if (debugPrint){ print("onInteract was called."); }
        return onInteractReturnsAudioClip?.Invoke();
    }

    public bool TryStartHoldingByHand()
    {
        if(!valid) { return false; }
        if (!(canInteract?.Invoke() ?? true)) { onInteractionFailed?.Invoke(); return false;}
        if (!requireHold) { return false; }
        // Resets the start time and the completion flag, so an object whose earlier hold completed
        // can be held again.
        timeHoldingStarted = Time.time;
        holdCompleted = false;
        onHoldingStart?.Invoke();
        return true; 
    }

    public void Hold()
    {
        if (!valid) { return; }
        if (requireHold && !holdCompleted)
        {
            // Progress is the time since TryStartHoldingByHand divided by requireHoldTime. With
            // requireHoldTime 1, holding 0.5 s reports 0.5. At 1.0 s or later onInteract fires,
            // and holdCompleted then blocks any repeat.
            var holding = HoldingTime;
            onHolding.Invoke(holding / requireHoldTime);
            if (holding >= requireHoldTime)
            {
                onInteract?.Invoke();
                onInteractReturnsAudioClip?.Invoke();
                holdCompleted = true;
            }
        }
    }

    public void CancelHolding()
    {
        // A completed hold is not reported as cancelled, so releasing the key after success raises
        // nothing.
        if (holdCompleted) { return; }
        onHoldingCanceled?.Invoke();
    }

    /// <summary>
    /// Measured from timeHoldingStarted, so the value only means something after a hold has
    /// started.
    /// </summary>
    public float HoldingTime { get { return Time.time - timeHoldingStarted; } }
    public float HoldingTimeRate { get { return HoldingTime / requireHoldTime; } }

    /// <summary>
    /// Returns true as soon as any check point has a clear line to pos. Each local point is moved
    /// to world space and a ray exactly as long as the gap is cast against obstacles. An empty list
    /// gives false.
    /// </summary>
    public bool IsReachableFrom(Vector3 pos)
    {
        foreach(var v in reachabilityCheckPositions)
        {
            var testWorldPos = transform.localToWorldMatrix.MultiplyPoint3x4(v);
            var delta = testWorldPos - pos;
            RaycastHit hitInfo;
            if(!Physics.Raycast(new Ray(pos, delta), out hitInfo, delta.magnitude, layerObstacle))
            {
                return true;
            }
        }
        return false;
    }

    public void SetMessageFunc(Func<Optional<string>> func)
    {
        funcMessage = func;
    }
    public Optional<string> GetMessage()
    {
        // An invalid object, or one with no registered function, yields empty, and the hand then
        // hides its prompt.
        if (!valid || funcMessage == null) { return Optional<string>.Empty(); }
        return funcMessage();
    }

    private void ForceInteract()
    {
        TryInteractionByHand();
    }
}
