/*
 * Fires OnStep each time the object covers stepDistance, summing the distance moved frame by
 * frame.
 */
using UnityEngine;

public class EnemyStepManager : MonoBehaviour
{
	public enum Status
	{
		Walk = 0,
		Run = 1,
	}

	public event System.Action OnStep;

	public float stepDistanceWalk = 0.3f;
	public float stepDistanceRun = 0.3f;
	public float moveDistance;

	private float stepDistance = 0.3f;
	private Status status;

	private Vector3 prePosition;

	public void SetStatus(Status status)
	{
		this.status = status;
		switch (status)
		{
			case Status.Walk:
				stepDistance = stepDistanceWalk;
				break;
			case Status.Run:
				stepDistance = stepDistanceRun;
				break;
		}
	}

	private void Start()
	{
		SetStatus(Status.Walk);
		prePosition = transform.position;
	}

	private void Update()
	{
		moveDistance += Vector3.Distance(prePosition, transform.position);

		// A large move fires several steps in one frame: with stepDistance 0.3 and 0.7 moved, two
		// steps fire and 0.1 carries over.
		while (moveDistance >= stepDistance)
		{
			moveDistance -= stepDistance;
			OnStep?.Invoke();
		}

		prePosition = transform.position;
	}
}
