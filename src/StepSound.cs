/*
 * Plays footstep audio and emits detectable sounds on each step event. Awake subscribes to
 * StepManager.onStep. On each step a downward raycast finds the floor's StepMaterialComponent, and
 * a clip for the current move mode is picked from its material, skipping the previous clip.
 * Walking or running steps may also generate a DetectableSound, and nothing happens when no
 * material is found below.
 */
using System;
using System.Linq;
using Belvatia.Random;
using UnityEngine;
using Random = UnityEngine.Random;

[RequireComponent(typeof(AudioSource))]
public class StepSound : MonoBehaviour
{

    public float masterVolume = 1f;
    public float crouchingVolume = 1f;
    public float walkingVolume = 1f;
    public float runningVolume = 1f;

    public float duration = 0.5f;
    public float stepMaterialDetectingDistance = 0.5f;

    [SerializeField] private PlayerController playerController;
    [SerializeField] private StepManager stepManager;

    private AudioSource audioSource;

    public LayerMask detectingLayer;

    /// <summary>
    /// The last clip played, excluded from the next pick so one clip does not play twice in a row.
    /// </summary>
    private AudioClip lastClip;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        stepManager.onStep.AddListener(PlaySoundOnStep);
    }

    private void PlaySoundOnStep()
    {
        StepMaterialComponent stepMaterial = GetStepMaterialOfFloor();

        if (stepMaterial != null)
        {
            AudioClip clip = null;

            switch (playerController.moveMode)
            {
                case PlayerController.MoveMode.Walking:
                    var availWalkClips = stepMaterial.material.walkStepSounds.Where(x => x != lastClip);
                    clip = RandomStreamS.Instance.rs.Choice(availWalkClips);
                    break;
                case PlayerController.MoveMode.Running:
                    var availRunClips = stepMaterial.material.runStepSounds.Where(x => x != lastClip);
                    clip = RandomStreamS.Instance.rs.Choice(availRunClips);
                    break;
                case PlayerController.MoveMode.Crouching:
                    var availCrouchClips = stepMaterial.material.crouchStepSounds.Where(x => x != lastClip);
                    clip = RandomStreamS.Instance.rs.Choice(availCrouchClips);
                    break;
            }

            // Reset even when the mode matched no case, which leaves clip null.
            lastClip = clip;

            if (clip != null)
            {
                // Volume is the mode's volume times masterVolume, for example running 0.8 × 1 =
                // 0.8.
                audioSource.volume = GetStepVolume() * masterVolume;
                audioSource.PlayOneShot(clip);
            }

            // Skipped when MaximumMoveMode is still Crouching, meaning no other mode was recorded
            // since the last step.
            if (stepMaterial.generateDetectableSound
                && stepManager.MaximumMoveMode != PlayerController.MoveMode.Crouching)
            {
                float radius = playerController.GetDetectableSoundRadiusByMoveMode();

                if (radius > 0f)
                {
                    // Only walking and running map to a sound type; other modes emit nothing even
                    // with a positive radius.
                    if (playerController.moveMode == PlayerController.MoveMode.Walking)
                    {
                        DetectableSound.Generate(transform.position, radius, duration,
                            DetectableSound.SoundType.PlayerStepWalk);
                    }
                    else if (playerController.moveMode == PlayerController.MoveMode.Running)
                    {
                        DetectableSound.Generate(transform.position, radius, duration,
                            DetectableSound.SoundType.PlayerStepRun);
                    }
                }
            }
        }
    }

    private float GetStepVolume()
    {
        switch (playerController.moveMode)
        {
            case PlayerController.MoveMode.Walking:
                return walkingVolume;
            case PlayerController.MoveMode.Running:
                return runningVolume;
            case PlayerController.MoveMode.Crouching:
                return crouchingVolume;
        }

        // Fallback for modes outside the three cases.
        return 0.5f;
    }

    private StepMaterialComponent GetStepMaterialOfFloor()
    {
        if (Physics.Raycast(new Ray(transform.position, Vector3.down), out var hit, stepMaterialDetectingDistance, detectingLayer))
        {
            // Only the hit collider's own object is checked, not its parents; the result is null
            // when it has no such component.
            return hit.collider.gameObject.GetComponent<StepMaterialComponent>();
        }

        return null;
    }
}
