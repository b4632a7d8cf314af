/*
 * Raises onHear when a collider on the detectable-sound layer enters this trigger and its sound
 * type is one listed in the inspector.
 */
using System.Collections.Generic;
using Belvatia.Data.Singleton;
using UnityEngine;
using UnityEngine.Events;

public class EnemyEar : MonoBehaviour
{
	public class SoundDetectionEvent : UnityEvent<DetectableSound> { }

	[SerializeField] private List<DetectableSound.SoundType> detectableSounds;

	private HashSet<DetectableSound.SoundType> detectableSoundSet;

	public SoundDetectionEvent onHear = new SoundDetectionEvent();

	private void Awake()
	{
		// Copied into a set for fast lookups; duplicate entries collapse.
		detectableSoundSet = new HashSet<DetectableSound.SoundType>(detectableSounds);
	}

	private void OnTriggerEnter(Collider other)
	{
		// Compares the collider's layer index with the index held by LayerManager.
		if (other.gameObject.layer == Singleton<LayerManager>.Instance.detectableSound)
		{
			var detactableSound = other.gameObject.GetComponent<DetectableSound>();
			if (detectableSoundSet.Contains(detactableSound.GetSoundType()))
			{
				onHear?.Invoke(detactableSound);
			}
		}
	}
}
