/*
 * Holds a serialized NavMeshAgent reference and two private positions, and declares no methods.
 */
using UnityEngine;
using UnityEngine.AI;

public class TestPathReachability : MonoBehaviour
{
    [SerializeField]
    private NavMeshAgent agent;

    private Vector3 origPos;
    private Vector3 destPos;
}
