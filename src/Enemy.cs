/*
 * Holds references to one enemy's senses, movement, voices, form, room tracker and behaviour, so
 * other code reaches them through one object; sight is assigned when a skin is chosen.
 */
using DigitalRuby.LightningBolt;
using UnityEngine;

public class Enemy : MonoBehaviour
{
	[HideInInspector] public SenseSight sight;
	public EnemyEar ear;
	public NavMeshAgentHelper agentHelper;
	public EnemyVoice voice;
	public EnemyVoiceViaRadio voiceViaRadio;
	public EnemyFormManager enemyFormManager;
	public CurrentRoom currentRoom;
	public EnemyBehaviorStatemachine behaviour;

	public Transform headTransform => sight.transform;

	/// <summary>
	/// Draws a red line and ball 5 units above the enemy in the Scene view.
	/// </summary>
	private void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawLine(transform.position, transform.position + Vector3.up * 5);
		Gizmos.DrawSphere(transform.position + Vector3.up * 5, 0.4f);
	}
}
