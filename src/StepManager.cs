/*
 * Turns the player's horizontal travel into step events. Each frame Update adds the distance moved
 * on the XZ plane, picks the step length for the current move mode, and fires onStep once a step's
 * worth has built up, keeping the remainder. It also exposes stride progress, alternating feet and
 * the fastest mode seen since the last step.
 */
using UnityEngine;
using UnityEngine.Events;

public class StepManager : MonoBehaviour
{
    public float crouchingStepLength = 0.5f;
    public float walkingStepLength = 0.7f;
    public float runningStepLength = 0.9f;

    public bool valid = true;

    [SerializeField] private PlayerController playerController;

    private float accumulativeDistance;
    private Vector2 prePosXZ;
    private bool evenStep = true;

    private float stride01;

    /// <summary>
    /// The highest move mode since the last step, by enum order; Reset puts it back to Crouching.
    /// </summary>
    private PlayerController.MoveMode maximumMoveMode;

    public UnityEvent onStep;

    public bool IsEvenStep => this.evenStep;
    public float Stride01 => this.stride01;
    public PlayerController.MoveMode MaximumMoveMode => maximumMoveMode;

    private void Start()
    {
        prePosXZ = new Vector2(transform.position.x, transform.position.z);
    }

    private void Update()
    {
        if (!valid)
        {
            return;
        }

        UpdateMaximumMoveMode();
        Vector2 posXZ = new Vector2(transform.position.x, transform.position.z);
        accumulativeDistance += Vector2.Distance(prePosXZ, posXZ);

        // Modes other than the three listed use a step length of 1.
        float stepLength = 1f;
        switch (playerController.moveMode)
        {
            case PlayerController.MoveMode.Walking:
                stepLength = walkingStepLength;
                break;
            case PlayerController.MoveMode.Running:
                stepLength = runningStepLength;
                break;
            case PlayerController.MoveMode.Crouching:
                stepLength = crouchingStepLength;
                break;
        }

        UpdateStride01(stepLength);

        // Only one step fires per frame: walking (0.7) with 1.5 built up fires once and keeps 1.5
        // % 0.7 = 0.1.
        if (accumulativeDistance > stepLength)
        {
            onStep?.Invoke();
            Reset(stepLength);
        }

        // Not updated while valid is false, so distance moved while disabled counts once updates
        // resume.
        prePosXZ = posXZ;
    }

    private void UpdateMaximumMoveMode()
    {
        maximumMoveMode =
            playerController.moveMode > maximumMoveMode ?
            playerController.moveMode : maximumMoveMode;
    }

    private void UpdateStride01(float stepLength)
    {
        this.stride01 = Mathf.Clamp01(accumulativeDistance / stepLength);
    }

    private void Reset(float stepLength)
    {
        maximumMoveMode = PlayerController.MoveMode.Crouching;
        accumulativeDistance %= stepLength;
        UpdateStride01(stepLength);
        evenStep = !evenStep;
    }
}
