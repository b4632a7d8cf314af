/*
 * Drives a first-person player each frame. Update reads the virtual gamepad, picks a move mode,
 * eases the lens field of view, head height and head bob, casts a short front ray, and finally
 * turns the view and moves the CharacterController. Look input feeds targetCamRot, currentCamRot
 * follows it, and the head (pitch) and waist (yaw) anchors take on currentCamRot. A turn action
 * instead plays a 0.3 s, 180° swing from turnCurve and skips the rest of Update. Holding an
 * interactable blocks crouch, turn and walking but still allows looking, and valid gates the
 * crouch, turn and per-frame handlers.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using Belvatia;
using Belvatia.Data.Singleton;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// プレイヤーの一人称視点での移動、視点操作、ヘッドボブ（走行時の視点揺れ）などを統括するコントローラー。
/// 移動モードの切り替え、視点の滑らかな回転、障害物検出、フィールドオブビューの動的変更など、
/// ゲーム体験の中核となるプレイヤー操作の挙動を制御する。
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class PlayerController : MonoBehaviour
{
    #region Public Structs, Enums, etc.
    /// <summary>
    /// プレイヤーの移動モード（歩行・走行など）を表す列挙型
    /// </summary>
    public enum MoveMode
    {
        Crouching,
        Walking,
        Running
    }
    #endregion

    #region Inspector
    public Player player;
    [SerializeField]
    private PlayerHand playerHand;
    public Camera playerCamera;
    public CinemachineVirtualCamera mainVirtualCamera;
    public CharacterController characterController;
    public StepManager stepManager;
    public bool reverseLookX;
    public bool reverseLookY;
    [SerializeField]
    private Transform waistAnchor;
    [SerializeField]
    private Transform headAnchor;
    [SerializeField]
    private Transform headBasePoint;
    [SerializeField]
    private Transform frontObstacleDetectionRayRoot;
    /// <summary>
    /// Holds the last point the front ray hit. It keeps the old hit when the ray misses, so read it
    /// only while hasFrontObstaclePoint is true.
    /// </summary>
    private Vector3 frontObstaclePoint;
    private bool hasFrontObstaclePoint;

    #endregion

    #region Anonymous Methods
    public Transform GetCameraTransform()
    {
        return playerCamera.transform;
    }

    public Transform GetHeadAnchor()
    {
        return headAnchor;
    }

    public Vector3 FrontObstaclePoint => frontObstaclePoint;

    public bool HasFrontObstaclePoint => hasFrontObstaclePoint;

    /// <summary>
    /// Becomes true in Awake and is not reset anywhere here.
    /// </summary>
    public bool IsReady => isReady;

    /// <summary>
    /// When false, crouch and turn presses and the whole per-frame Update are ignored, so view,
    /// head height and movement freeze where they are.
    /// </summary>
    public void SetValid(bool aValid)
    {
        valid = aValid;
    }

    public MoveMode moveMode => _moveMode;

    /// <summary>
    /// Horizontal velocity last passed to SimpleMove. It keeps its old value on frames where
    /// walking is skipped: the first frames, a disabled controller, or a held interactable.
    /// </summary>
    public Vector3 speed => _speed;
    #endregion

    #region Variables

    // ヘッドボブ関連
    public bool headBob = true;
    public float headBobAmountY = 0.02f;
    public float headBobAmountX = 0.02f;
    public float headBobStepPhaseShiftForX = 0.3f;
    /// <summary>
    /// Multiplied by Time.deltaTime, so 3 at 60 fps closes 5% of the bob weight gap per frame.
    /// </summary>
    public float headBobSmoothingVividness = 3;

    // 視線感度（カメラの回転感度）
    private float lookSensitivityH = 1.0f; // 水平感度
    private float lookSensitivityV = 1.0f; // 垂直感度
    /// <summary>
    /// Move overwrites the working sensitivities every frame. The mouse presets apply when the
    /// mouse moved; otherwise the pad presets apply, grown by stick deflection. The WhenHolding
    /// variants replace both while an interactable is held.
    /// </summary>
    public float lookSensitivityHForMouse = 0.2f;
    public float lookSensitivityVForMouse = 0.2f;
    public float lookSensitivityHForMouseWhenHolding = 0.1f;
    public float lookSensitivityVForMouseWhenHolding = 0.1f;
    public float lookSensitivityHForPad = 5.0f;
    public float lookSensitivityVForPad = 5.0f;
    /// <summary>
    /// Pad sensitivity is multiplied by 1 + input² × this value. With 1.0, a full stick doubles 5.0
    /// to 10.0, and half deflection gives 5 × 1.25 = 6.25 degrees per frame.
    /// </summary>
    public float lookSensitivityAccelerationForPad = 1.0f;
    public float lookSensitivityHForPadWhenHolding = 3.0f;
    public float lookSensitivityVForPadWhenHolding = 3.0f;

    // 視線の遅延（補間）による滑らかな視点変化
    [Range(0.01f, 1.0f)]
    public float lookingFollowVividness = 0.3f;

    // 視野角（Field of View）
    public float fovNormal = 60f;
    /// <summary>
    /// With both defaults at 60, the running FOV target equals the normal one until one of them is
    /// changed.
    /// </summary>
    public float fovRunning = 60f;
    /// <summary>
    /// Multiplied by Time.deltaTime in UpdateCamera, so at 60 fps with 1 the lens covers about 1/60
    /// of the remaining gap each frame.
    /// </summary>
    public float fovAdaptiveSpeed = 1f;

    /// <summary>
    /// These feed the capsule height every frame and, through Setup in Awake, the head heights. A
    /// change after Awake reaches only the capsule and the upper-obstacle ray length.
    /// </summary>
    [SerializeField]
    private float heightStanding = 1.6f;
    [SerializeField]
    private float heightCrouching = 0.5f;
    /// <summary>
    /// These bounds are degrees, since they clamp a value fed to Quaternion.Euler.
    /// </summary>
    private float minLookVertAngle = -85;
    private float maxLookVertAngle = 85;
    /// <summary>
    /// Per-mode speed caps in units per second, since SimpleMove takes a velocity. The back values
    /// are negative because Move uses them directly as the forward component when input.y is below
    /// 0.
    /// </summary>
    [SerializeField]
    private float maxCrouchingFowardVelocity = 0.8f;
    [SerializeField]
    private float minCrouchingBackVelocity = -0.6f;
    [SerializeField]
    private float maxCrouchingSideVelocity = 0.4f;
    [SerializeField]
    private float maxWalkingFowardVelocity = 1.3f;
    [SerializeField]
    private float minWalkingBackVelocity = -1.1f;
    [SerializeField]
    private float maxWalkingSideVelocity = 0.8f;
    [SerializeField]
    private float maxRunningForwardVelocity = 3f;
    [SerializeField]
    private float minRunningBackVelocity = -2f;
    [SerializeField]
    private float maxRunningSideVelocity = 2f;
    [SerializeField]
    private float speedFactorWhenHolding = 0.75f;

    // 頭の高さ管理
    private HeadHeightManager headHeightManager = new HeadHeightManager();

    /// <summary>
    /// Has no initializer, so a crouching player reports a radius of 0 unless one is set in the
    /// Inspector.
    /// </summary>
    public float detSoundRadiusCrouching;

    public float detSoundRadiusWalking = 1.5f;

    public float detSoundRadiusRunning = 5f;

    /// <summary>
    /// Evaluated over normalized turn time 0 to 1 (0.3 s) and scaled by 180°, so a curve ending at
    /// 1 gives exactly a half turn.
    /// </summary>
    public AnimationCurve turnCurve;

    /// <summary>
    /// During a turn, startRotX holds the target yaw at the press, and isTurning makes Update play
    /// the swing instead of its usual work.
    /// </summary>
    private bool isTurning = false;
    float timeTurnStart;
    float startRotX;

    /// <summary>
    /// x is yaw and y is pitch, both in degrees. targetCamRot takes raw input, and currentCamRot
    /// eases toward it and is what the anchors show.
    /// </summary>
    public Vector2 currentCamRot;
    public Vector2 targetCamRot;

    // 頭ボブ滑らかにオンオフするための2次変数
    float headBobCurrentWeight;
    /// <summary>
    /// The desired weight is 1 while ShouldApplyRunningEffect holds and 0 otherwise. The current
    /// weight eases toward it, so the bob fades in and out rather than snapping.
    /// </summary>
    float headBobDesiredWeight;

    public LayerMask layerDetectingUpperObstacle;

    public bool disableForDebug;

    // FOV 関係
    private float currentFov = 55f; // 現在の視野角
    /// <summary>
    /// The lens starts easing from 55 toward fovNormal or fovRunning, so the opening frames show
    /// the view widening from 55.
    /// </summary>
    private float desiredFov = 65f; // 目標の視野角

    // 頭上の障害物を検知する
    public float detectingUpperObstacleDistance = 0.3f;

    /// <summary>
    /// Fetched in Awake. Start subscribes and OnDestroy unsubscribes through it, so the
    /// VirtualGamepad singleton must exist by Awake.
    /// </summary>
    VirtualGamepad pad;

    bool isReady = false;
    bool valid;

    #region CPU Objects Cache

    private MoveMode _moveMode = MoveMode.Walking;

    // 現在の速度を保持
    private Vector3 _speed;

    #endregion

    #endregion

    #region Methods

    /// <summary>
    /// 頭の高さをしゃがみ状態に強制的に設定します。
    /// </summary>
    /// <param name="value">true の場合、強制しゃがみ状態に設定されます。</param>
    public void ForceCrouchingHeight(bool value)
    {
        // Changes only the reported head height and the upper-obstacle ray length. The move mode,
        // speed caps and capsule height stay as they are.
        headHeightManager.forceCrouch = value;
    }

    // Awakeは他のスクリプトのStartで使われるので、Awakeで初期化をする
    private void Awake()
    {
        pad = SingletonExisting<VirtualGamepad>.Instance;

        characterController = GetComponent<CharacterController>();

        // 初期状態の設定
        _moveMode = MoveMode.Walking;

        isReady = true;
        SetValid(true);

        // Replaces the manager's default heights. Its current head height keeps the default 1.4
        // until Update eases it.
        headHeightManager.Setup(heightStanding, heightCrouching);
    }

    /// <summary>
    /// ゲーム開始時の初期化処理（入力イベントの登録など）
    /// </summary>
    private IEnumerator Start()
    {
        // イベント登録
        pad.gameActions.Crouch.started += Crouch;
        pad.gameActions.Turn.started += StartTurn;

        // The controller stays disabled for half a second after Start. Move skips walking during
        // that time, while look input still turns the view.
        characterController.enabled = false;
        yield return new WaitForSeconds(0.5f);
        characterController.enabled = true;
    }

    /// <summary>
    /// オブジェクト破棄時のイベント解除処理
    /// </summary>
    private void OnDestroy()
    {
        pad.gameActions.Crouch.started -= Crouch;
        pad.gameActions.Turn.started -= StartTurn;
    }

    /// <summary>
    /// 現在の速度の大きさに基づき、NPCが音を検知しやすくする度合いを返す
    /// </summary>
    /// <returns>音検知しやすさ（0.0 ～ 1.0）。1.0に近いほど音が大きく、NPCが聞き取りやすい状態。</returns>
    public float GetStepSoundStrength01()
    {
        // With the default 3 m/s cap, full walking forward (1.3) gives about 0.43. Full diagonal
        // running (3 forward, 2 side, magnitude about 3.61) clamps to 1.
        float maxSpeed = maxRunningForwardVelocity; // 最大速度（走り）
        return Mathf.Clamp01(speed.magnitude / maxSpeed);
    }

    /// <summary>
    /// 現在の移動モードに応じて、AI が足音を検知できる最大距離を返す。
    /// </summary>
    public float GetDetectableSoundRadiusByMoveMode()
    {
        switch (moveMode)
        {
            case MoveMode.Crouching:
                return detSoundRadiusCrouching;
            case MoveMode.Walking:
                return detSoundRadiusWalking;
            case MoveMode.Running:
                return detSoundRadiusRunning;
        }

        // Only reached for a value outside the three MoveMode members.
        return 0f;
    }

    /// <summary>
    /// しゃがみ状態の切り替え処理（障害物があるときは戻さない）
    /// </summary>
    private void Crouch(InputAction.CallbackContext ctx)
    {
        Crouch_();
    }

    private void Crouch_()
    {
        if (!valid)
        {
            return;
        }

        // A held interactable blocks toggling in both directions.
        if (playerHand.IsHoldingInteractable)
        {
            return;
        }

        // Standing back up is refused while DetectUpperObstacle finds a ceiling. With default
        // heights its ray reaches 0.3 + 1.6 − 0.5 = 1.4 above the head anchor while crouched. The
        // toggle is still stamped below, but the target stays the crouching height.
        if (_moveMode == MoveMode.Crouching)
        {
            // はじめにレイを飛ばして天井がないか確認し、天井があるのならば立たない
            if (!DetectUpperObstacle())
            {
                _moveMode = MoveMode.Walking;
            }
        }
        else
        {
            _moveMode = MoveMode.Crouching;
        }

        // 頭の高さ調整処理を一時的に切り替える
        headHeightManager.CallMeOnCrouchToggled(Time.time);
    }

    /// <summary>
    /// 頭上に障害物があるかどうか。
    /// </summary>
    /// <returns></returns>
    private bool DetectUpperObstacle()
    {
        // Casts from the head anchor up past the standing head height, so a crouched player finds
        // any ceiling lower than a standing head.
        return Physics.Raycast(new Ray(GetHeadAnchor().position, Vector3.up), detectingUpperObstacleDistance + heightStanding - headHeightManager.GetHeadHeight(), layerDetectingUpperObstacle);
    }

    /// <summary>
    /// 回転処理
    /// </summary>
    /// <param name="ctx"></param>
    private void StartTurn(InputAction.CallbackContext ctx)
    {
        if (!valid)
        {
            return;
        }

        if (playerHand.IsHoldingInteractable)
        {
            return;
        }

        // A turn already playing ignores new presses, so turns never stack.
        if (isTurning)
        {
            return;
        }

        // Starts from the target yaw, not the eased one. Update then snaps currentCamRot to the
        // target, so any view lag still pending is dropped.
        startRotX = targetCamRot.x;
        timeTurnStart = Time.time;
        isTurning = true;
    }

    /// <summary>
    /// 初期の視点をセットする
    /// </summary>
    /// <param name="angle"></param>
    public void SetInitialHeadAngle(float angle)
    {
        // x is yaw, so angle sets the facing and pitch returns to level. Writing both vectors
        // avoids an eased swing from the previous view.
        var initialCamRot = new Vector2(angle, 0f);
        currentCamRot = initialCamRot;
        targetCamRot = initialCamRot;
    }

    /// <summary>
    /// 毎フレーム呼ばれる更新処理（移動ステータス、カメラ、頭の高さ、移動など）
    /// </summary>
    private void Update()
    {
        if (!valid)
        {
            return;
        }

        if (isTurning)
        {
            // rotT runs from 0 to 1 over 0.3 s. For example, 0.15 s in gives 0.5, and
            // turnCurve(0.5) × 180 is added to startRotX. It can pass 1 on the frame that ends the
            // turn.
            float rotT = (Time.time - timeTurnStart) / 0.3f;
            targetCamRot.x = startRotX + turnCurve.Evaluate(rotT) * 180;
            // Snapped rather than eased, so the view follows the curve exactly and Move resumes
            // easing from there.
            currentCamRot = targetCamRot;
            headAnchor.localRotation = Quaternion.Euler(currentCamRot.y, 0, 0);
            waistAnchor.rotation = Quaternion.Euler(0, currentCamRot.x, 0);

            if (Time.time - timeTurnStart >= 0.3f)
            {
                isTurning = false;
            }
            // Returning here skips move status, FOV, head height, bob, the front ray and movement
            // for the whole turn.
            return;
        }

        // The mode is chosen first so FOV, head height, bob and speed caps in the same frame all
        // see it. Move runs last and sets _speed, so ShouldApplyRunningEffect reads the previous
        // frame's speed.
        UpdateMoveStatus();
        UpdateCamera();
        UpdateHeadHeight();
        UpdateHeadBob();
        DetectFrontObstacle();
        Move();

        // Holding an interactable freezes walking (Move then only turns the view) but still
        // allows looking and crouch height updates.
        if (playerHand.IsHoldingInteractable)
        {
            return;
        }
        UpdateStamina();
    }

    /// <summary>
    /// 移動ステータスの更新：入力と条件に基づいて移動モードを切り替える
    /// </summary>
    private void UpdateMoveStatus()
    {
        // Any positive Run value counts as trying to run, so no threshold applies to analog input.
        bool isTryingToRun = pad.gameActions.Run.ReadValue<float>() > 0f;
        Vector2 currentInput = pad.gameActions.Move.ReadValue<Vector2>();
        bool enoughStamina = true;

        if (_moveMode == MoveMode.Crouching)
        {
            // Leaving a crouch to run needs positive x or y input, so moving only back or left
            // stays crouched. The ceiling check matches manual stand-up, and the toggle stamp lets
            // the head ease up.
            if (isTryingToRun && (currentInput.x > 0f || currentInput.y > 0f) && enoughStamina && !DetectUpperObstacle())
            {
                // しゃがみを解除して走行
                headHeightManager.CallMeOnCrouchToggled(Time.time);
                _moveMode = MoveMode.Running;
            }
        }
        else if (_moveMode == MoveMode.Running)
        {
            // Releasing Run does not end running. Only a zero move input drops back to walking.
            if (currentInput.sqrMagnitude < float.Epsilon || !enoughStamina)
            {
                // 移動停止またはスタミナ不足 → 歩きに戻す
                _moveMode = MoveMode.Walking;
            }
        }
        else // Walking
        {
            // Running needs move input too, as the Running branch drops back to walking without it.
            if (isTryingToRun && currentInput.sqrMagnitude >= float.Epsilon && enoughStamina)
            {
                _moveMode = MoveMode.Running;
            }
            else
            {
                _moveMode = MoveMode.Walking;
            }
        }
    }

    bool ShouldApplyRunningEffect()
    {
        // Needs Running mode, a player that is not hidden, and horizontal speed above 0.01 on x or
        // z from the last Move. FOV and head bob both use it.
        return _moveMode == MoveMode.Running && !player.IsHidden && (Mathf.Abs(speed.x) > 0.01f || Mathf.Abs(speed.z) > 0.01f);
    }

    /// <summary>
    /// カメラ制御の更新：走行中は走行時のFOVに、そうでなければ通常のFOVに戻す
    /// </summary>
    private void UpdateCamera()
    {
        if (ShouldApplyRunningEffect())
        {
            desiredFov = fovRunning; // 走行時の視野角
        }
        else
        {
            desiredFov = fovNormal; // 通常時は視野角元に戻す
        }

        // Time.deltaTime × fovAdaptiveSpeed is the fraction of the gap closed each frame. At 60
        // fps with speed 1, 55 moves toward 60 by about 0.083 in the first frame.
        currentFov = Mathf.Lerp(currentFov, desiredFov, Time.deltaTime * fovAdaptiveSpeed);

        mainVirtualCamera.m_Lens.FieldOfView = currentFov;
    }

    /// <summary>
    /// 現在の移動状態（しゃがみ・立ち）に応じて、頭の高さを滑らかに調整する。
    /// 同時にキャラクターコントローラーの高さと中心も調整して頭と連動させる。
    /// </summary>
    private void UpdateHeadHeight()
    {
        bool isCrouching = (_moveMode == MoveMode.Crouching);

        // The manager eases only within a second of the last toggle. After that the head height
        // holds, while the capsule below switches at once.
        headHeightManager.Update(isCrouching, Time.time);
        headBasePoint.transform.localPosition = new Vector3(0f, headHeightManager.GetHeadHeight(), 0f);
        // The waist sits 0.8 below the head: 1.6 − 0.8 = 0.8 when standing and 0.5 − 0.8 = −0.3
        // when crouched, with default heights.
        waistAnchor.localPosition = new Vector3(0f, headHeightManager.GetHeadHeight() - 0.8f, 0f);

        // CharacterControllerの高さを調整
        var newHeight = isCrouching ? heightCrouching : heightStanding;
        characterController.height = newHeight;
        // A center at half height keeps the capsule's bottom at the transform origin. For example,
        // 1.6 gives a center of 0.8, and 0.5 gives 0.25.
        characterController.center = new Vector3(0, characterController.height / 2f, 0);
    }

    // ヘッドボブ制御
    private void UpdateHeadBob()
    {
        if (headBob)
        {
            headBobDesiredWeight = ShouldApplyRunningEffect() ? 1 : 0;
            headBobCurrentWeight = Mathf.Lerp(headBobCurrentWeight, headBobDesiredWeight, Time.deltaTime * headBobSmoothingVividness);

            // Vertically, the bob runs one cosine cycle per step.
            float yBob = Mathf.Cos(stepManager.Stride01 * Mathf.PI * 2f) * headBobAmountY;
            // Sideways, the sine argument is Stride01 × π on odd steps and (Stride01 + 1) × π on
            // even ones. The sway therefore completes one cycle over two steps, alternating sides.
            float xBob = Mathf.Sin((stepManager.IsEvenStep ? stepManager.Stride01 + 1f : stepManager.Stride01) * 0.5f * Mathf.PI * 2f + headBobStepPhaseShiftForX) * headBobAmountX;

            // The weight blends from rest to the bob, so the camera settles back once running
            // stops. Nothing is written while headBob is false, so the last offset stays.
            mainVirtualCamera.transform.localPosition = new Vector3(
                Mathf.Lerp(0, xBob, headBobCurrentWeight),
                Mathf.Lerp(0, yBob, headBobCurrentWeight), 0);
        }
    }

    private void DetectFrontObstacle()
    {
        // Ray length 0.4 is fixed; Update calls this every frame that is not a turn.
        bool sighted = Physics.Raycast(new Ray(frontObstacleDetectionRayRoot.position, frontObstacleDetectionRayRoot.forward), out var hitInfo, 0.4f, Belvatia.Data.Singleton.Singleton<LayerManager>.Instance.obstacle);
        if (sighted)
        {
            frontObstaclePoint = hitInfo.point;
            hasFrontObstaclePoint = true;
        }
        else
        {
            hasFrontObstaclePoint = false;
        }
    }

    /// <summary>
    /// 視点移動と移動入力に基づくキャラクター移動処理。視点感度、回転、速度の処理などを含む。
    /// </summary>
    private void Move()
    {
        // For the first ten frames neither look nor walking is applied, so targetCamRot keeps its
        // initial value, such as one set by SetInitialHeadAngle.
        if (Time.frameCount < 10)
        {
            return;
        }

        float deltaTime = Time.deltaTime;

        Vector2 lookInput = pad.gameActions.Look.ReadValue<Vector2>(); 

        // マウス操作かどうかを調整して感度を調整する
        bool isHolding = playerHand.IsHoldingInteractable;
        {
            var mouse = Mouse.current;
            // The mouse presets apply only on frames where the mouse moved. Every other frame,
            // even with no input at all, uses the pad formula.
            if (mouse != null && mouse.delta.ReadValue().sqrMagnitude != 0f)// いつかのタイミングで null を返すようになった
            {
                lookSensitivityH = isHolding ? lookSensitivityHForMouseWhenHolding : lookSensitivityHForMouse;
                lookSensitivityV = isHolding ? lookSensitivityVForMouseWhenHolding : lookSensitivityVForMouse;
            }
            else
            {
                // GamePad操作特有の感度調整（加速度的な増減）
                if (isHolding)
                {
                    lookSensitivityH = lookSensitivityHForPadWhenHolding * (1 + lookInput.x * lookInput.x * lookSensitivityAccelerationForPad);
                    lookSensitivityV = lookSensitivityVForPadWhenHolding * (1 + lookInput.y * lookInput.y * lookSensitivityAccelerationForPad);
                }
                else
                {
                    lookSensitivityH = lookSensitivityHForPad * (1 + lookInput.x * lookInput.x * lookSensitivityAccelerationForPad);
                    lookSensitivityV = lookSensitivityVForPad * (1 + lookInput.y * lookInput.y * lookSensitivityAccelerationForPad);
                }
            }
        }

        float inputX = (reverseLookX ? -1f : 1f) * lookInput.x * lookSensitivityH; // 水平（左右）入力
        // Yaw accumulates without wrapping, so x can grow past 360; Quaternion.Euler accepts any
        // angle.
        targetCamRot.x += inputX; // 水平の回転角度を更新

        float inputY = (reverseLookY ? -1f : 1f) * lookInput.y * lookSensitivityV; // 垂直（上下）入力
        // Positive stick y lowers the Euler x angle, which tilts the view up, and the result is
        // clamped to ±85°.
        targetCamRot.y = Mathf.Clamp(targetCamRot.y - inputY, minLookVertAngle, maxLookVertAngle); // 垂直の回転は制限

        float xRotate = 0f;
        float yRotate = 0;
        
        // 視点をスムーズに追従させる
        currentCamRot = Vector2.Lerp(currentCamRot, targetCamRot, lookingFollowVividness);

        // 頭と体に回転を反映
        headAnchor.localRotation = Quaternion.Euler(currentCamRot.y + yRotate, xRotate, 0f);
        // The waist carries yaw in world space and the head carries pitch locally beneath it, so
        // walking below uses yaw alone.
        waistAnchor.rotation = Quaternion.Euler(0f, currentCamRot.x, 0f);

        // 移動を可能にする
        if (characterController.enabled && !isHolding)
        {
            // Only yaw is used, so looking up or down never tilts the movement direction.
            var rotation = Quaternion.Euler(0f, currentCamRot.x, 0f);
            Vector3 forward = rotation * Vector3.forward;
            Vector3 right = rotation * Vector3.right;

            // 新Input Systemによる移動ベクトル取得（左スティック or WASD）
            Vector2 input = pad.gameActions.Move.ReadValue<Vector2>();

            // 前後左右の成分抽出（入力の大きさで加速）
            float absForward = Mathf.Clamp01(Mathf.Abs(input.y));
            // Absolute values are clamped to 1, so full deflection gives the mode's cap and half
            // deflection half of it. For example, walking at y = 0.5 gives 0.65 forward.
            float absSide = Mathf.Clamp01(Mathf.Abs(input.x));

            float fowardVelocity = 1f;
            float backVelocity = -1f;
            float sideVelocity = 1f;

            // 移動モードに応じた速度と方向への最大速度値
            if (_moveMode == MoveMode.Crouching)
            {
                fowardVelocity = maxCrouchingFowardVelocity * absForward;
                backVelocity = minCrouchingBackVelocity * absForward;
                sideVelocity = maxCrouchingSideVelocity * absSide;
            }
            else if (_moveMode == MoveMode.Walking)
            {
                fowardVelocity = maxWalkingFowardVelocity * absForward;
                backVelocity = minWalkingBackVelocity * absForward;
                sideVelocity = maxWalkingSideVelocity * absSide;
            }
            else
            {
                fowardVelocity = maxRunningForwardVelocity * absForward;
                backVelocity = minRunningBackVelocity * absForward;
                sideVelocity = maxRunningSideVelocity * absSide;
            }

            // 前後入力に応じた向き
            float forwardMove;
            // Direction comes from the sign only; magnitude already came from absForward/absSide, so
            // diagonal input moves faster than a single axis.
            if (input.y > 0f)
            {
                forwardMove = fowardVelocity;   // 前方向の速度
            }
            else if (input.y < 0f)
            {
                forwardMove = backVelocity;  // 後方向の速度
            }
            else
            {
                forwardMove = 0f;
            }

            // 左右入力に応じた向き
            float sideMove;
            if (input.x > 0f)
            {
                sideMove = sideVelocity;    // 右方向の速度
            }
            else if (input.x < 0f)
            {
                sideMove = -sideVelocity;   // 左方向の速度
            }
            else
            {
                sideMove = 0f;
            }

            // There is no vertical part, since SimpleMove adds gravity itself. Full diagonal
            // walking gives |(0.8, 1.3)| ≈ 1.53 units/s, above the 1.3 forward cap.
            _speed = forward * forwardMove + right * sideMove;

            // CharacterController による物理的な移動処理
            characterController.SimpleMove(_speed);
        }
    }

    /// <summary>
    /// スタミナの更新
    /// </summary>
    private void UpdateStamina()
    {
    }

#endregion
}
