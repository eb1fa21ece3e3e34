// Stand-in for Unity's shaders, materials and textures. The stand-in host renders with Unity's
// built-in pipeline, so Shader.Find knows only that pipeline's shaders and their properties.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, string[]> BuiltIn = new Dictionary<string, string[]>
        {
            { "Standard", new[] { "_Color", "_Glossiness", "_Metallic", "_EmissionColor" } },
            { "Legacy Shaders/Diffuse", new[] { "_Color" } },
            { "Sprites/Default", new[] { "_Color" } },
            { "Hidden/InternalErrorShader", new string[0] }
        };

        private static readonly Dictionary<string, Shader> Loaded = new Dictionary<string, Shader>();

        internal string[] properties;

        /// <summary>The shader of that name, or null when the pipeline has none.</summary>
        public static Shader Find(string name)
        {
            if (!BuiltIn.TryGetValue(name, out string[] properties))
            {
                return null;
            }
            if (!Loaded.TryGetValue(name, out Shader shader))
            {
                shader = new Shader { name = name, properties = properties };
                Loaded[name] = shader;
            }
            return shader;
        }
    }

    public sealed class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; }

        public bool HasProperty(string name)
        {
            return shader != null && System.Array.IndexOf(shader.properties, name) >= 0;
        }

        public void SetColor(string name, Color value)
        {
            _colors[name] = value;
        }

        public Color GetColor(string name)
        {
            return _colors.TryGetValue(name, out Color value) ? value : default;
        }

        public void SetFloat(string name, float value)
        {
            _floats[name] = value;
        }

        public float GetFloat(string name)
        {
            return _floats.TryGetValue(name, out float value) ? value : 0f;
        }

        /// <summary>The stand-in enables no keyword, so there is nothing to turn off.</summary>
        public void DisableKeyword(string keyword)
        {
        }
    }

    public class Texture : Object
    {
    }

    public sealed class Texture2D : Texture
    {
        private readonly int _width;
        private readonly Color[] _pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            _width = width;
            _pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            _pixels[y * _width + x] = color;
        }

        public Color GetPixel(int x, int y)
        {
            return _pixels[y * _width + x];
        }

        /// <summary>Unity uploads the pixels here; the stand-in has no GPU, so they stay as set.</summary>
        public void Apply()
        {
        }
    }
}
