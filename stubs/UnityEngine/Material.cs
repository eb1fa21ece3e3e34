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
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; }

        public bool HasProperty(string name)
        {
            return shader != null && System.Array.IndexOf(shader.properties, name) >= 0;
        }

        /// <summary>Nothing in the stand-in host reads the value back, so it is not kept.</summary>
        public void SetColor(string name, Color value)
        {
        }

        /// <summary>Nothing in the stand-in host reads the value back, so it is not kept.</summary>
        public void SetFloat(string name, float value)
        {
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
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
        }

        /// <summary>Nothing in the stand-in host reads a pixel back, so it is not kept.</summary>
        public void SetPixel(int x, int y, Color color)
        {
        }

        /// <summary>Unity uploads the pixels here; the stand-in has no GPU.</summary>
        public void Apply()
        {
        }
    }
}
