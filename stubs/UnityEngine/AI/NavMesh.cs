// Stands in for Unity's navigation (UnityEngine.AI): agents move straight to their destination, paths are straight and complete, one agent type "Humanoid".
using System;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete,
        PathPartial,
        PathInvalid
    }

    public struct NavMeshBuildSettings
    {
        public int agentTypeID { get; internal set; }
    }

    public struct NavMeshDataInstance
    {
    }

    public sealed class NavMeshPath
    {
        /// <summary>
        /// corners is always empty in this stub, unlike Unity, where it holds the points of the
        /// computed path.
        /// </summary>
        public Vector3[] corners => new Vector3[0];
    }

    public static class NavMesh
    {
        static readonly string[] areas = { "Walkable", "Not Walkable", "Jump" };

        public static int GetAreaFromName(string areaName) => Array.IndexOf(areas, areaName);

        public static int GetSettingsCount() => 1;

        public static NavMeshBuildSettings GetSettingsByIndex(int index) => new NavMeshBuildSettings { agentTypeID = 0 };

        public static string GetSettingsNameFromID(int agentTypeID) => agentTypeID == 0 ? "Humanoid" : null;

        /// <summary>Builds hold no data here, so there is nothing to remove.</summary>
        public static void RemoveNavMeshData(NavMeshDataInstance handle)
        {
        }
    }

    public sealed class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float angularSpeed = 120f;
        public float stoppingDistance;
        public bool isStopped;
        Vector3 target;

        public NavMeshAgent()
        {
            Engine.AddUpdater(() =>
            {
                if (destroyed) return false;
                Step();
                return true;
            });
        }

        public bool hasPath { get; private set; }
        public bool pathPending => false;
        public NavMeshPathStatus pathStatus => NavMeshPathStatus.PathComplete;
        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, target) : 0f;
        public Vector3 velocity { get; private set; }

        public bool SetDestination(Vector3 target)
        {
            if (!enabled || !gameObject.activeInHierarchy) return false;
            this.target = target;
            hasPath = true;
            return true;
        }

        public void ResetPath()
        {
            hasPath = false;
            velocity = Vector3.zero;
        }

        /// <summary>Moves the agent at once; a path it holds stays.</summary>
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            velocity = Vector3.zero;
            return true;
        }

        /// <summary>One frame of movement: straight at the destination at speed, stopping at stoppingDistance, turning upright toward the way it goes at angularSpeed.</summary>
        void Step()
        {
            velocity = Vector3.zero;
            if (gameObject == null || !enabled || !gameObject.activeInHierarchy || !hasPath || isStopped || Time.deltaTime <= 0f) return;
            Vector3 position = transform.position;
            Vector3 toTarget = target - position;
            // Velocity jumps to full speed at once and does not slow near the target, unlike
            // Unity's agent, which uses acceleration and, by default, autoBraking.
            float step = Mathf.Min(speed * Time.deltaTime, toTarget.magnitude - stoppingDistance);
            if (step <= 0f) return;
            Vector3 move = toTarget.normalized * step;
            transform.position = position + move;
            velocity = move / Time.deltaTime;
            if (move.x * move.x + move.z * move.z < 1e-8f) return;
            float yaw = transform.eulerAngles.y;
            float turn = ((float)(Math.Atan2(move.x, move.z) * 180.0 / Math.PI) - yaw + 540f) % 360f - 180f;
            transform.rotation = Quaternion.Euler(0f, yaw + Mathf.Clamp(turn, -angularSpeed * Time.deltaTime, angularSpeed * Time.deltaTime), 0f);
        }
    }
}
