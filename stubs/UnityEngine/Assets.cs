// Stand-in for Unity's render, audio and animation classes (Renderer, MeshFilter, Mesh, Material, Shader,
// MaterialPropertyBlock, textures, BoxCollider, ParticleSystem, AnimationClip/Curve, Animator, AudioSource/Clip,
// TextAsset) as plain state: nothing is drawn or played; what the game sets is kept and can be read back.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }

    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
}

namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        internal Texture2D() { }
    }

    public class Sprite : Object
    {
    }

    public class Mesh : Object { }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

        // A stable id per property name, as Unity's.
        public static int PropertyToID(string name)
        {
            lock (Ids)
            {
                if (!Ids.TryGetValue(name, out var id)) Ids[name] = id = Ids.Count + 1;
                return id;
            }
        }
    }

    public class Material : Object
    {
        internal Material() { }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();

        public void SetColor(int nameID, Color value) => m_Values[nameID] = value;
        public void SetFloat(int nameID, float value) => m_Values[nameID] = value;

        internal void CopyTo(MaterialPropertyBlock other)
        {
            other.m_Values.Clear();
            foreach (var pair in m_Values) other.m_Values[pair.Key] = pair.Value;
        }
    }

    public class Renderer : Component
    {
        private readonly MaterialPropertyBlock m_Block = new MaterialPropertyBlock();

        public Material sharedMaterial { get; set; }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => m_Block.CopyTo(properties);
        public void SetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyTo(m_Block);
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play(bool withChildren)
        {
            isPlaying = true;
            if (withChildren) ForChildren(p => p.isPlaying = true);
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            // stopBehavior is ignored here, since no particles exist to keep or clear; only
            // isPlaying changes.
            isPlaying = false;
            if (withChildren) ForChildren(p => p.isPlaying = false);
        }

        private void ForChildren(Action<ParticleSystem> action)
        {
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true))
                if (p != this) action(p);
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;

        /// <summary>
        /// This plays and records nothing here; Unity plays the clip once at volume times
        /// volumeScale.
        /// </summary>
        public void PlayOneShot(AudioClip c, float volumeScale) { }
    }

    public class Animator : Behaviour
    {
    }

    public class AnimationClip : Object
    {
        public float length { get; internal set; }
        public bool isLooping { get; internal set; }
    }

    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] m_Keys;

        public AnimationCurve() => m_Keys = new Keyframe[0];
        public AnimationCurve(params Keyframe[] keys) => this.keys = keys;

        public Keyframe[] keys
        {
            get => (Keyframe[])m_Keys.Clone();
            set
            {
                m_Keys = (Keyframe[])(value ?? new Keyframe[0]).Clone();
                Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) =>
            new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));

        // Hermite interpolation between the keys around t; clamped outside the key range.
        public float Evaluate(float t)
        {
            if (m_Keys.Length == 0) return 0f;
            if (t <= m_Keys[0].time) return m_Keys[0].value;
            var last = m_Keys[m_Keys.Length - 1];
            if (t >= last.time) return last.value;
            var i = 1;
            while (m_Keys[i].time < t) i++;
            Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
            var dt = k1.time - k0.time;
            var s = (t - k0.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * k0.value + (s3 - 2 * s2 + s) * dt * k0.outTangent +
                   (-2 * s3 + 3 * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; }

        public TextAsset() : this("") { }
        public TextAsset(string text) => this.text = text ?? "";
        public override string ToString() => text;
    }
}
