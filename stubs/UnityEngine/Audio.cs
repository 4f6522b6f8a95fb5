// Stand-in for the Unity engine (UnityEngine): sound as state. Clips are blank placeholders with
// a name and a length; a source is playing while a clip it started is within its length.
// Not Unity's code; written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>
        /// Length here is a settable field that defaults to 1 second, whereas Unity's
        /// AudioClip.length is read-only and comes from the clip's audio data.
        /// </summary>
        public float length = 1;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float pitch = 1;
        public AudioMixerGroup outputAudioMixerGroup;
        float volume_ = 1;
        [NonSerialized]
        readonly List<(AudioClip clip, double start)> playing = new List<(AudioClip, double)>();
        [NonSerialized]
        double pausedAt = double.NaN;

        public float volume
        {
            get { return volume_; }
            set { volume_ = Mathf.Clamp01(value); }
        }

        double Now
        {
            get { return double.IsNaN(pausedAt) ? Time.time : pausedAt; }
        }

        /// <summary>
        /// The clips sounding now: clip from Play (looping or within its length) and one-shots.
        /// </summary>
        public IEnumerable<AudioClip> Sounding
        {
            get
            {
                return playing.Where(p => (loop && p.clip == clip) || Now < p.start + p.clip.length).Select(p => p.clip);
            }
        }

        public bool isPlaying
        {
            get { return double.IsNaN(pausedAt) && Sounding.Any(); }
        }

        public void Play()
        {
            playing.RemoveAll(p => p.clip == clip);
            pausedAt = double.NaN;
            if (clip != null)
            {
                // Playback time here is counted on Time.time, so it follows the game clock; Unity
                // plays audio on its own clock, which Time.timeScale does not slow or stop.
                playing.Add((clip, Time.time));
            }
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null)
            {
                playing.Add((clip, Now));
            }
        }

        public void Stop()
        {
            playing.Clear();
            pausedAt = double.NaN;
        }

        public void Pause()
        {
            if (double.IsNaN(pausedAt))
            {
                pausedAt = Time.time;
            }
        }

        public void UnPause()
        {
            if (!double.IsNaN(pausedAt))
            {
                double paused = Time.time - pausedAt;
                for (int i = 0; i < playing.Count; i++)
                {
                    playing[i] = (playing[i].clip, playing[i].start + paused);
                }
                pausedAt = double.NaN;
            }
        }

        void OnEnable()
        {
            if (playOnAwake)
            {
                Play();
            }
        }

        void OnDisable()
        {
            Stop();
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    /// <summary>
    /// Named float parameters and named groups.
    /// </summary>
    public class AudioMixer : Object
    {
        public readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();

        public bool SetFloat(string name, float value)
        {
            if (!floats.ContainsKey(name))
            {
                return false;
            }
            floats[name] = value;
            return true;
        }

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return groups.Where(g => g.name.Contains(subPath)).ToArray();
        }
    }
}
