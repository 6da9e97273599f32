// A plain stand-in for the Unity engine, written for this project: what would be drawn or played
// is recorded, not drawn or played. The host makes the assets with their constructors.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Assets hold only what the game reads back: materials keep textures and offsets by property
    /// name, and the timed players compare Host.time with their start.
    /// </summary>
    public class Texture : Object { }

    public sealed class Texture2D : Texture
    {
        /// <summary>
        /// Width and height are dropped, while Unity's texture keeps them readable.
        /// </summary>
        public Texture2D(int width, int height) { }
    }

    public sealed class Sprite : Object { }

    public sealed class Material : Object
    {
        internal readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        internal readonly Dictionary<string, Vector2> _offsets = new Dictionary<string, Vector2>();

        public Material() { }

        internal Material(Material source)
        {
            name = source.name;
            foreach (KeyValuePair<string, Texture> t in source._textures) _textures[t.Key] = t.Value;
            foreach (KeyValuePair<string, Vector2> o in source._offsets) _offsets[o.Key] = o.Value;
        }

        public Vector2 mainTextureOffset
        {
            get { return _offsets.TryGetValue("_MainTex", out Vector2 o) ? o : Vector2.zero; }
            set { _offsets["_MainTex"] = value; }
        }

        public void SetTexture(string name, Texture value) { _textures[name] = value; }

        public void SetTextureOffset(string name, Vector2 value) { _offsets[name] = value; }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        public void SetFloat(string name, float value) { _floats[name] = value; }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            _floats.Clear();
            foreach (KeyValuePair<string, float> f in other._floats) _floats[f.Key] = f.Value;
        }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;

        internal Material _material;
        private readonly MaterialPropertyBlock _block = new MaterialPropertyBlock();

        /// <summary>
        /// The first read makes this renderer its own copy of the shared material.
        /// </summary>
        public Material material
        {
            get
            {
                // The copy keeps the shared material's name, where Unity adds " (Instance)".
                if (_material == null) _material = sharedMaterial != null ? new Material(sharedMaterial) : new Material();
                return _material;
            }
            set { _material = value; }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) { properties.CopyFrom(_block); }

        public void SetPropertyBlock(MaterialPropertyBlock properties) { _block.CopyFrom(properties); }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SkinnedMeshRenderer : Renderer { }

    public sealed class Camera : Behaviour
    {
        private const float FieldOfView = 60f;

        /// <summary>
        /// A plain perspective projection onto the screen in pixels; z is the depth in front of
        /// the camera.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float f = 1f / (float)Math.Tan(FieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspect = (float)Screen.width / Screen.height;
            float sx = p.x / p.z * f / aspect, sy = p.y / p.z * f;
            return new Vector3((sx + 1f) * 0.5f * Screen.width, (sy + 1f) * 0.5f * Screen.height, p.z);
        }
    }

    public sealed class Animator : Behaviour
    {
        internal readonly SortedDictionary<int, string> _states = new SortedDictionary<int, string>();

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer)
        {
            // The state changes at once and the transition duration is ignored, where Unity blends
            // over it.
            _states[layer] = stateName;
        }
    }

    /// <summary>
    /// Each play is a burst of the engine's default five seconds; Clear drops the burst.
    /// </summary>
    public sealed class ParticleSystem : Component
    {
        private const float Duration = 5f;
        private double _playTime = double.NegativeInfinity;

        /// <summary>
        /// A play never loops here, while Unity's default system loops and stays playing.
        /// </summary>
        public bool isPlaying { get { return Host.time < _playTime + Duration; } }

        public void Play() { _playTime = Host.time; }

        public void Clear() { _playTime = double.NegativeInfinity; }
    }

    public sealed class AudioClip : Object
    {
        internal float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    /// <summary>
    /// A source plays its clip from the start time for the clip's length over the pitch.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool playOnAwake = true;

        private bool _playing;
        private double _start;

        public bool isPlaying
        {
            get { return _playing && clip != null && Host.time < _start + clip.length / Math.Abs(pitch); }
        }

        public void Play() { PlayScheduled(Host.time); }

        /// <summary>
        /// The time is compared with Host.time, where Unity takes a time on the audio clock,
        /// AudioSettings.dspTime.
        /// </summary>
        public void PlayScheduled(double time)
        {
            _playing = true;
            _start = time;
        }

        public void Stop() { _playing = false; }
    }
}

namespace UnityEngine.UI
{
    public sealed class Text : Behaviour
    {
        public string text = string.Empty;
    }

    public sealed class Image : Behaviour
    {
        public Sprite sprite;

        [SerializeField] private float _fillAmount = 1f;

        public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01(value); } }
    }

    public sealed class RawImage : Behaviour
    {
        [SerializeField] private Material _material;

        public Material material { get { return _material ?? (_material = new Material()); } set { _material = value; } }
    }
}
