/*
 * Marks a point in the level and reports its world position. In the editor it is drawn as a short
 * post topped by a small wire sphere.
 */
using Belvatia.Data.Singleton;
using UnityEngine;
using UnityEngine.AI;

public class EnemySpawnAnchor : MonoBehaviour
{
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.white;

        Gizmos.DrawLine(transform.position, transform.position + Vector3.up * 0.4f);
        Gizmos.DrawWireSphere(transform.position + Vector3.up * 0.4f, 0.2f);
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }
}
