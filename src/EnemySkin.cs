/*
 * Per-skin references that EnemyFormManager hands to the enemy's controllers after instantiating
 * the skin.
 */
using Cinemachine;
using RootMotion.FinalIK;
using UnityEngine;

public class EnemySkin : MonoBehaviour
{
	public Animator animator;
	public LookAtIK lookAtIK;
	public CinemachineVirtualCamera virtualCameraForKilling;
	public SenseSight sight;
}
