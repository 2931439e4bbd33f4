// Stand-in for UnityEngine.ParticleSystem: Play/Stop/Clear change its state; nothing is emitted.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public float duration { get; set; } = 5f;
        public bool enableEmission { get; set; } = true;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Unity's ParticleSystem has a Pause method, but this stub has none, so isPaused stays
        /// false here.
        /// </summary>
        public bool isPaused { get; private set; }
        public float time { get; set; }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) { ps.isPlaying = true; ps.isPaused = false; }
        }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) { ps.isPlaying = false; ps.isPaused = false; ps.time = 0f; }
        }

        ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren && gameObject != null ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
    }
}
