// Stands in for Final IK's LookAtIK: it holds its solver's target; nothing is posed.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public abstract class SolverManager : MonoBehaviour
    {
    }

    public abstract class IK : SolverManager
    {
    }

    public abstract class IKSolver
    {
    }

    public class IKSolverLookAt : IKSolver
    {
        public Transform target;
    }

    public class LookAtIK : IK
    {
        /// <summary>Read-only, so that each clone of a prefab gets its own solver.</summary>
        public readonly IKSolverLookAt solver = new IKSolverLookAt();
    }
}
