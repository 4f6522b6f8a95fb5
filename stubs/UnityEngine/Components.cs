// Stand-in for the Unity engine (UnityEngine): cameras, renderers, particles, animators and
// textures. Nothing is drawn; they keep the state the scripts set and read.
// Not Unity's code; written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;

        /// <summary>
        /// The screen is always 16:9.
        /// </summary>
        public float aspect { get { return 16f / 9f; } }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public float time = 1;
    }

    public class ParticleSystem : Component
    {
        public float startLifetime = 1;
    }

    public class AnimationClip : Object
    {
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal int hash;

        public bool IsName(string name)
        {
            return Animator.StringToHash(name) == hash;
        }
    }

    /// <summary>
    /// Keeps its parameters and the last state played; there is no state machine, so the current
    /// state cannot be read while no controller is assigned.
    /// </summary>
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        [NonSerialized]
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        [NonSerialized]
        int state;

        public static int StringToHash(string name)
        {
            int hash = 17;
            foreach (char c in name)
            {
                hash = hash * 31 + c;
            }
            return hash;
        }

        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public bool GetBool(string name) { return parameters.TryGetValue(name, out object v) && (bool)v; }
        public int GetInteger(string name) { return parameters.TryGetValue(name, out object v) ? (int)v : 0; }

        public void Play(int stateNameHash)
        {
            state = stateNameHash;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (runtimeAnimatorController == null)
            {
                throw new InvalidOperationException("Animator is not playing an AnimatorController");
            }
            return new AnimatorStateInfo { hash = state };
        }
    }

    public class Texture : Object
    {
    }

    /// <summary>
    /// Plays for its length in game time.
    /// </summary>
    public class MovieTexture : Texture
    {
        public float duration = 1;
        [NonSerialized]
        double startedAt = double.NaN;

        public bool isPlaying
        {
            get { return Time.time < startedAt + duration; }
        }

        public void Play()
        {
            startedAt = Time.time;
        }

        public void Stop()
        {
            startedAt = double.NaN;
        }
    }
}
