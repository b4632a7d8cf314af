// Stands in for Unity's Cursor, Random, LayerMask, Screen, AnimationCurve, Gizmos and Hash128.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CursorLockMode
    {
        None,
        Locked
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>
        /// Unity's Random.value can also return 1. This stub never reaches 1, because NextDouble
        /// excludes it.
        /// </summary>
        public static float value => (float)random.NextDouble();

        public static int Range(int minInclusive, int maxExclusive) => maxExclusive > minInclusive ? random.Next(minInclusive, maxExclusive) : minInclusive;
    }

    /// <summary>Unity's built-in layers; any other name gets the next free index from 8 on its first ask.</summary>
    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };
        int mask;

        public int value
        {
            get { return mask; }
            set { mask = value; }
        }

        public static implicit operator int(LayerMask mask) => mask.mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { mask = intVal };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int layer = names.IndexOf(layerName);
            // Unity returns -1 for any name that is not set in the project's layers. Here a new
            // name instead takes the next index, and -1 comes back only after all 32 indexes are
            // used.
            if (layer >= 0 || names.Count == 32) return layer;
            names.Add(layerName);
            return names.Count - 1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int result = 0;
            foreach (var name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0) result |= 1 << layer;
            }
            return result;
        }
    }

    public sealed class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub. Unity reports the size of the current window or
        /// screen.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    /// <summary>A curve with no keys evaluates 0; Linear gives a straight segment, held flat outside its times.</summary>
    public class AnimationCurve
    {
        Vector2 start;
        Vector2 end;
        bool hasKeys;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve { start = new Vector2(timeStart, valueStart), end = new Vector2(timeEnd, valueEnd), hasKeys = true };

        public float Evaluate(float time) => hasKeys ? Mathf.Lerp(start.y, end.y, Mathf.InverseLerp(start.x, end.x, time)) : 0f;
    }

    /// <summary>Editor drawing only: nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public struct Hash128
    {
    }
}
