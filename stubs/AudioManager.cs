// Stand-in for KanKikuchi.AudioManager (speakers, a device): prints what it plays and at what volume.
using System;

namespace KanKikuchi.AudioManager
{
    public class AudioManager<T> where T : AudioManager<T>, new()
    {
        public static readonly T Instance = new T();
        float baseVolume = 1f;
        string Kind => typeof(T).Name.Replace("Manager", "");

        /// <summary>
        /// Only prints, ignoring pitch, isLoop and allowsDuplicate; the real manager plays the
        /// clip.
        /// </summary>
        public void Play(string audioPath, float volumeRate = 1f, float delay = 0f, float pitch = 1f, bool isLoop = false, bool allowsDuplicate = false) =>
            Console.WriteLine($"{Kind} play {audioPath} at volume {baseVolume * volumeRate}" + (delay > 0f ? $" after {delay} s" : ""));

        public void Stop() => Console.WriteLine($"{Kind} stop");

        public void ChangeBaseVolume(float volume)
        {
            baseVolume = volume;
            Console.WriteLine($"{Kind} volume {volume}");
        }
    }

    public class BGMManager : AudioManager<BGMManager> { }
    public class SEManager : AudioManager<SEManager> { }
}
