/*
 * Asset listing the step sounds for walking, running and crouching on one floor type, plus a
 * detectable sound factor.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "StepMaterial", menuName = "MyGame/Create StepMaterial")]
public class StepMaterial : ScriptableObject
{
    public List<AudioClip> walkStepSounds;
    public List<AudioClip> runStepSounds;
    public List<AudioClip> crouchStepSounds;
    public float detectableSoundVolumeFactor = 1f;
}
