// Stands in for the VFX Graph's VisualEffect: it holds its float properties and whether it plays (it plays from the start, as an effect does on enable).
using System;
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        [NonSerialized] bool playing = true;

        public void SetFloat(string name, float f) => floats[name] = f;

        public float GetFloat(string name) => floats.TryGetValue(name, out var f) ? f : 0f;

        public void Play() => playing = true;

        public void Stop() => playing = false;

        public bool HasAnySystemAwake() => playing && enabled && gameObject.activeInHierarchy;
    }
}
