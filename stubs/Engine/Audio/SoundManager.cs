// Stand-in for the in-house engine's sound player (DRARAVAN.Audio): there is no sound device here, so nothing plays.
using Microsoft.Xna.Framework.Audio;

namespace DRARAVAN.Audio
{
    /// <summary>
    /// Plays no sound and returns no cue; every caller checks the cue for null.
    /// </summary>
    public class SoundManager
    {
        public static SoundManager Instance { get; } = new SoundManager();

        public void Load(string soundBank)
        {
        }

        public Cue PlayInstance(string cueName)
        {
            return null;
        }

        public Cue PlayInstance(string cueName, AudioListener listener, AudioEmitter emitter)
        {
            return null;
        }
    }
}
