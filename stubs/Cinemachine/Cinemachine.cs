// Stands in for Cinemachine 2.x: virtual cameras and the brain hold their settings (m_Lens and m_DefaultBlend are fields, as src assigns through them).
using UnityEngine;

namespace Cinemachine
{
    public struct LensSettings
    {
        public float FieldOfView;
    }

    public struct CinemachineBlendDefinition
    {
        public float m_Time;
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = new LensSettings { FieldOfView = 40f };
    }

    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineBlendDefinition m_DefaultBlend = new CinemachineBlendDefinition { m_Time = 2f };
    }
}
