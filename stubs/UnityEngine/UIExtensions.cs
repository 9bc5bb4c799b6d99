// Stand-in for the UI Extensions asset's UIParticleSystem (namespace UnityEngine.UI.Extensions), which shows the
// ParticleSystem on its object inside a canvas: Play and Stop drive that ParticleSystem.
namespace UnityEngine.UI.Extensions
{
    public class UIParticleSystem : MonoBehaviour
    {
        public void Play()
        {
            ParticleSystem lSystem = GetComponent<ParticleSystem>();
            if (lSystem != null) lSystem.Play();
        }

        public void Stop()
        {
            ParticleSystem lSystem = GetComponent<ParticleSystem>();
            if (lSystem != null) lSystem.Stop();
        }
    }
}
