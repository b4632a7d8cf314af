/*
 * Moves target around its local origin each frame by sampling three curves on a shared clock.
 * Speed 2 makes the clock run twice as fast, and scale stretches each axis separately.
 */
using UnityEngine;

public class PositionBlur : MonoBehaviour
{
    [SerializeField] Transform target;

    public float speed = 1f;
    public Vector3 scale = Vector3.one;
    public AnimationCurve curveX;
    public AnimationCurve curveY;
    public AnimationCurve curveZ;

    float time;
    private void Update()
    {
        time += Time.deltaTime * speed;
        target.localPosition = new Vector3(scale.x * curveX.Evaluate(time), scale.y * curveY.Evaluate(time), scale.z * curveZ.Evaluate(time));
    }
}
