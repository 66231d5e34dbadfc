// Stand-in for Cinemachine, so the game's scripts can run outside Unity. Written from the scripts'
// calls, not from Cinemachine's code; no camera moves.
using UnityEngine;

namespace Cinemachine
{
    public class NoiseSettings : Object
    {
        public NoiseSettings(string name) { this.name = name; }
    }

    public struct LensSettings
    {
        public float OrthographicSize;
    }

    public class CinemachineComponentBase : MonoBehaviour { }

    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public NoiseSettings m_NoiseProfile;
        public float m_AmplitudeGain;
        public float m_FrequencyGain;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public LensSettings m_Lens;

        /// <summary>The pipeline components sit on the camera's own object here.</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponent<T>();
    }
}
