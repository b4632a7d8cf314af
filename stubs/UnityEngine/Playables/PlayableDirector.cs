// Stands in for Timeline's PlayableDirector: its time runs with game time while it plays, and at its duration it stops (time left at the end) and raises stopped, as Stop() does (time back to 0).
using System;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused,
        Playing
    }

    public class PlayableDirector : Behaviour
    {
        [NonSerialized] bool ticking;
        [NonSerialized] int playFrame;

        [field: NonSerialized] public PlayState state { get; private set; }
        public double time { get; set; }

        /// <summary>The timeline's length; the host sets it.</summary>
        public double duration { get; set; }

        public event Action<PlayableDirector> stopped;

        public bool playOnAwake;

        void Awake()
        {
            if (playOnAwake) Play();
        }

        public void Play()
        {
            if (state == PlayState.Playing) return;
            state = PlayState.Playing;
            if (time >= duration) time = 0d;
            playFrame = Time.frameCount;
            if (ticking) return;
            ticking = true;
            Engine.AddUpdater(() =>
            {
                if (destroyed || state != PlayState.Playing) return ticking = false;
                if (!enabled || !gameObject.activeInHierarchy || playFrame == Time.frameCount) return true;
                time += Time.deltaTime;
                if (time >= duration)
                {
                    time = duration;
                    Finish();
                }
                return true;
            });
        }

        public void Stop()
        {
            if (state != PlayState.Playing) return;
            time = 0d;
            Finish();
        }

        void Finish()
        {
            state = PlayState.Paused;
            stopped?.Invoke(this);
        }
    }
}
