/*
 * Sets the VFX graph's Rage float to 1 when enraged and 0.1 otherwise.
 */
using UnityEngine;
using UnityEngine.VFX;

public class EnemyVisualEffect : MonoBehaviour
{
	[SerializeField] private VisualEffect visualEffect;

	private void Start()
	{
	}

	public void SetRage(bool rage)
	{
		if (rage)
			visualEffect.SetFloat("Rage", 1);
		else
			visualEffect.SetFloat("Rage", 0.1f);
	}
}
