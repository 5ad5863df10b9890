// Stand-in for the Unity engine: sound. No sample is mixed; a source plays for its clip's length.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        readonly float m_Length;

        public AudioClip(string name, float length)
        {
            this.name = name;
            m_Length = length;
        }

        public float length { get { return m_Length; } }
    }

    /// <summary>Plays from Play() until the clip's length over the pitch has passed, unless looping.</summary>
    public class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        float m_Volume = 1;
        float m_StartTime = -1;
        float m_PausedAt = -1;

        public float pitch = 1;
        public bool loop;
        public float maxDistance = 500;
        public float minDistance = 1;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }

        float Elapsed { get { return (Time.time - m_StartTime) * Mathf.Abs(pitch); } }

        public bool isPlaying
        {
            get { return m_Clip != null && m_StartTime >= 0 && (loop || Elapsed < m_Clip.length); }
        }

        public void Play()
        {
            if (m_Clip == null) return;
            m_StartTime = m_PausedAt >= 0 ? Time.time - m_PausedAt : Time.time;
            m_PausedAt = -1;
        }

        public void Pause()
        {
            if (!isPlaying) return;
            m_PausedAt = Time.time - m_StartTime;
            m_StartTime = -1;
        }

        public void Stop()
        {
            m_StartTime = -1;
            m_PausedAt = -1;
        }
    }
}
