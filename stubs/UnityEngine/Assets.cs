// Stand-in for the Unity engine's assets, devices and attributes (Font, Sprite, Material, AudioClip,
// AudioSource, Camera, Canvas, ParticleSystem, ScriptableObject, Resources, RectTransformUtility,
// the text enums, the inspector attributes, UnityEvent). Plain: nothing is rendered or heard; an
// AudioSource only remembers what it was asked to play.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Font : Object { }
    public class Sprite : Object { }
    public class AudioClip : Object { }
    public class Camera : Behaviour { }
    public class Canvas : Behaviour { }
    public class ParticleSystem : Component { }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
    }

    public class AudioSource : Behaviour
    {
        public float pitch = 1f;
        public float spatialBlend;
        public bool playOnAwake = true;
        /// <summary>Every one-shot asked of this source, in order.</summary>
        public readonly List<(AudioClip clip, float volume, float pitch)> played = new List<(AudioClip, float, float)>();

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => played.Add((clip, volumeScale, pitch));
        public void Stop() { }
        public void UnPause() { }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
    }

    public static class Resources
    {
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }

    public static class RectTransformUtility
    {
        /// <summary>Every canvas here is drawn as an overlay: the screen point is the world point's x and y.</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);

        /// <summary>With no camera (an overlay canvas) the world point is the screen point.</summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            return true;
        }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public sealed class SerializeField : Attribute { }
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) => this.type = type;
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private event Action calls;
        public void AddListener(Action call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }
}
