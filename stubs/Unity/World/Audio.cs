// Stand-in for Unity: audio, state only (no sound is played).
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public void Play()
        {
        }
    }

    public class AudioListener : Behaviour
    {
    }
}
