/*
 * Marks a point and draws a small black sphere just above it while selected.
 */
using UnityEngine;

public class OnWallAnchor : MonoBehaviour
{
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.black;
        Gizmos.DrawSphere(transform.position + Vector3.up * 0.1f, 0.05f);
    }
}
