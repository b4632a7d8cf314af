/*
 * Tests whether a target is in view. The target must be within sightDistance, inside a cone around
 * the forward direction, and have no collider in layerMask between it and the sense point.
 */
using UnityEngine;

[DefaultExecutionOrder(-1)]
public class SenseSight : MonoBehaviour
{

    public float sightDistance = 6f;
    [SerializeField] private float angleThreshold = 90f;
    private float angleDotThreshold = 1f;

    public LayerMask layerMask;

    public bool valid { get; private set; }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position, 0.05f);
    }

    private void Awake()
    {
        valid = true;
        // The dot threshold is the cosine of half the cone angle: 90 degrees gives cos 45°, about
        // 0.707.
        angleDotThreshold = Mathf.Cos(Mathf.PI * (angleThreshold / 2f) / 180f);
    }

    public bool CanSee(Transform target, bool pauseIfCanSee = false)
    {
        var sensePoint = transform;

        var distance = Vector3.Distance(sensePoint.position, target.position);

        if (distance > sightDistance)
        {
            return false;
        }

        var dirToTargetNorm = (target.position - sensePoint.position).normalized;

        // A target at the exact sense point has a zero direction and a dot of 0, so it fails
        // unless the cone is 180 degrees or wider.
        if (Vector3.Dot(dirToTargetNorm, sensePoint.forward) < angleDotThreshold)
        {
            return false;
        }

        var ray = new Ray(sensePoint.position, dirToTargetNorm);
        // Any hit in layerMask before the target blocks the view.
        var raycastSuccided = Physics.Raycast(ray, out var hit, Mathf.Min(sightDistance, distance), layerMask);
        if (raycastSuccided)
            return false;

        return true;
    }
}
