/*
 * Creates solid-color materials from the first shader found in a fixed order of lit shaders, and
 * caches that shader in a static field for every later call.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace FrogCourier
{
    /// <summary>
    /// Делает простой материал, который выглядит одинаково в разных RenderPipeline.
    /// Standard shader в URP/HDRP часто становится розовым, поэтому ищем Lit по порядку.
    /// </summary>
    internal static class FrogShader
    {
        private static Shader _lit;

        internal static Material Make(Color color, float smoothness = 0.5f)
        {
            // Once _lit holds any shader, including the error-shader fallback, the search is not
            // repeated.
            if (_lit == null)
            {
                _lit = FindLit();
            }

            if (_lit == null)
            {
                _lit = Shader.Find("Hidden/InternalErrorShader");
            }

            Material m = new Material(_lit);
            // The name carries the color as hex, so pure green yields FrogMat_00FF00.
            m.name = "FrogMat_" + ColorUtility.ToHtmlStringRGB(color);

            // Each property is set under both the URP/HDRP names and the built-in names, and only
            // if the chosen shader has it, so one call works whichever shader was found.
            if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", color);
            if (m.HasProperty("_Color")) m.SetColor("_Color", color);
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smoothness);
            if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", smoothness);
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
            // Emission is zeroed and its keyword disabled, so the color shows only through
            // lighting.
            if (m.HasProperty("_EmissionColor")) m.SetColor("_EmissionColor", Color.black);
            m.DisableKeyword("_EMISSION");

            return m;
        }

        private static Shader FindLit()
        {
            string[] names = new string[]
            {
                "Universal Render Pipeline/Lit",
                "HDRP/Lit",
                "Standard",
                "Legacy Shaders/Diffuse",
                "Sprites/Default"
            };

            for (int i = 0; i < names.Length; i++)
            {
                Shader shader = Shader.Find(names[i]);
                if (shader != null)
                {
                    return shader;
                }
            }

            return Shader.Find("Sprites/Default");
        }
    }
}
