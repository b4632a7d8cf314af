// Stands in for the render pipeline's Volume framework and the URP overrides that src/ names: plain holders, nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile;
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public abstract class VolumeParameter
    {
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        T m_Value;

        public virtual T value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }
    }

    public class FloatParameter : VolumeParameter<float>
    {
    }

    public class ClampedFloatParameter : FloatParameter
    {
        public float min;
        public float max;

        /// <summary>
        /// Unity's constructor also takes an overrideState flag, and its parameters carry
        /// overrideState. Here a parameter holds only its clamped value.
        /// </summary>
        public ClampedFloatParameter(float value, float min, float max)
        {
            this.min = min;
            this.max = max;
            this.value = value;
        }

        public override float value
        {
            get { return base.value; }
            set { base.value = Mathf.Clamp(value, min, max); }
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class FilmGrain : VolumeComponent
    {
    }

    public sealed class Bloom : VolumeComponent
    {
    }

    public sealed class MotionBlur : VolumeComponent
    {
    }

    public sealed class ColorAdjustments : VolumeComponent
    {
        public ClampedFloatParameter contrast = new ClampedFloatParameter(0f, -100f, 100f);
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
    }
}
