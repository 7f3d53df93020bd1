// Part of the stand-in of the Unity engine: assets (blank art and sound placeholders, text, scriptable objects).
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal Texture()
        {
        }
    }

    public class Texture2D : Texture
    {
        internal Texture2D()
        {
        }
    }

    public sealed class AudioClip : Object
    {
        internal AudioClip()
        {
        }

        // A placeholder has no sound.
        public float length
        {
            get { return 0f; }
        }
    }

    public class Material : Object
    {
        internal Material()
        {
        }

        public Vector2 mainTextureOffset { get; set; }
    }

    public class TextAsset : Object
    {
        private readonly string _text;

        internal TextAsset(string text)
        {
            _text = text;
        }

        public string text
        {
            get { return _text; }
        }

        public override string ToString()
        {
            return _text;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs here, private ones too; Unity's CreateInstance also calls the
        /// new instance's Awake and OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }
}
