// Stands in for Unity's AudioMixer and AudioMixerGroup: the mixer holds its exposed parameters.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        /// <summary>The mixer this group belongs to; the host sets it.</summary>
        public AudioMixer audioMixer;
    }
}
