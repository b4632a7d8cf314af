// Stands in for Unity's sound, animation, light, rendering, camera and canvas components: they hold their values, nothing is heard or drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        readonly List<(float left, int frame)> oneShots = new List<(float, int)>();
        [NonSerialized] bool playing;
        [NonSerialized] bool paused;
        [NonSerialized] bool ticking;
        [NonSerialized] int playFrame;

        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool ignoreListenerPause { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float time { get; set; }
        public bool isPlaying => (playing || oneShots.Count > 0) && !paused;

        public void Play()
        {
            if (!Playable()) return;
            playing = clip != null;
            paused = false;
            time = 0f;
            playFrame = Time.frameCount;
            Tick();
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (!Playable() || clip == null) return;
            oneShots.Add((clip.length, Time.frameCount));
            Tick();
        }

        public void Stop()
        {
            playing = paused = false;
            time = 0f;
            oneShots.Clear();
        }

        public void Pause() => paused = true;

        public void UnPause() => paused = false;

        bool Playable()
        {
            if (enabled && gameObject.activeInHierarchy) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }

        void Tick()
        {
            if (ticking) return;
            ticking = true;
            Engine.AddUpdater(() =>
            {
                if (destroyed || !enabled || !gameObject.activeInHierarchy) Stop();
                if (clip == null) playing = false;
                if (!playing && oneShots.Count == 0) return ticking = false;
                if (paused || (AudioListener.pause && !ignoreListenerPause)) return true;
                float step = Time.unscaledDeltaTime * Mathf.Abs(pitch);
                for (int i = oneShots.Count - 1; i >= 0; i--)
                {
                    if (oneShots[i].frame == Time.frameCount) continue;
                    if (oneShots[i].left <= step + 1e-4f) oneShots.RemoveAt(i);
                    else oneShots[i] = (oneShots[i].left - step, oneShots[i].frame);
                }
                if (playing && playFrame != Time.frameCount)
                {
                    time += step;
                    if (time + 1e-4f >= clip.length)
                    {
                        playing = loop;
                        time = loop && clip.length > 0f ? time % clip.length : 0f;
                    }
                }
                return true;
            });
        }
    }

    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }

    /// <summary>
    /// This stub has no state machine and keeps every parameter as a bool in one table, so a
    /// trigger set here stays true until SetBool clears it, unlike Unity, where a transition that
    /// uses a trigger resets it.
    /// </summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> parameters = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) => parameters[name] = value;

        public void SetTrigger(string name) => parameters[name] = true;

        public bool GetBool(string name) => parameters.TryGetValue(name, out var value) && value;
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }

    public class Material : Object
    {
        List<KeyValuePair<string, Color>> colors = new List<KeyValuePair<string, Color>>();
        List<KeyValuePair<string, float>> floats = new List<KeyValuePair<string, float>>();

        public void SetColor(string name, Color value) => Set(colors, name, value);
        public Color GetColor(string name) => colors.FirstOrDefault(p => p.Key == name).Value;
        public void SetFloat(string name, float value) => Set(floats, name, value);
        public float GetFloat(string name) => floats.FirstOrDefault(p => p.Key == name).Value;

        static void Set<T>(List<KeyValuePair<string, T>> list, string name, T value)
        {
            list.RemoveAll(p => p.Key == name);
            list.Add(new KeyValuePair<string, T>(name, value));
        }
    }

    /// <summary>Reading material(s) first instances the shared materials for this renderer, as Unity does.</summary>
    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        readonly HashSet<Material> instances = new HashSet<Material>();

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set
            {
                if (shared.Length == 0) shared = new Material[1];
                shared[0] = value;
            }
        }

        public Material material
        {
            get { return shared.Length > 0 ? Instance(0) : null; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < shared.Length; i++) Instance(i);
                return (Material[])shared.Clone();
            }
            set { shared = (Material[])value.Clone(); }
        }

        Material Instance(int index)
        {
            var original = shared[index];
            if (original == null || instances.Contains(original)) return original;
            var copy = Instantiate(original);
            copy.name = original.name + " (Instance)";
            instances.Add(copy);
            return shared[index] = copy;
        }
    }

    public sealed class Mesh : Object
    {
    }

    public class MeshFilter : Component
    {
        Mesh shared;
        [NonSerialized] Mesh instance;

        /// <summary>Reading it first instances the shared mesh for this filter, as Unity does.</summary>
        public Mesh mesh
        {
            get
            {
                if (shared != null && shared != instance)
                {
                    instance = Instantiate(shared);
                    instance.name = shared.name + " Instance";
                    shared = instance;
                }
                return shared;
            }
            set { shared = value; }
        }
    }

    /// <summary>A pinhole camera at its transform, looking along forward, over a Screen-sized image.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        float Focal => Screen.height * 0.5f / MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var t = transform;
            var d = position - t.position;
            float z = Vector3.Dot(d, t.forward);
            float scale = Focal / z;
            return new Vector3(Screen.width * 0.5f + Vector3.Dot(d, t.right) * scale, Screen.height * 0.5f + Vector3.Dot(d, t.up) * scale, z);
        }

        /// <summary>
        /// The ray starts at the camera's own position here and its direction is not normalized in
        /// this method, unlike Unity, whose ScreenPointToRay starts the ray on the near clip plane.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            var t = transform;
            return new Ray(t.position, t.forward * Focal + t.right * (pos.x - Screen.width * 0.5f) + t.up * (pos.y - Screen.height * 0.5f));
        }
    }

    /// <summary>
    /// Only overlay mode exists in this stub; Unity's RenderMode also has ScreenSpaceCamera and
    /// WorldSpace.
    /// </summary>
    public enum RenderMode
    {
        ScreenSpaceOverlay
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }
}
