// Stand-in for the Unity enums the plugin names, with the values it names.
namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        HideAndDontSave = 61
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum PrimitiveType
    {
        Sphere = 0,
        Cube = 3
    }

    public enum FontStyle
    {
        Normal,
        Bold
    }

    public enum TextAnchor
    {
        MiddleLeft = 3,
        MiddleCenter = 4
    }

    /// <summary>
    /// Unity also has Confined (2); this stub keeps only None and Locked.
    /// </summary>
    public enum CursorLockMode
    {
        None,
        Locked
    }

    public enum AudioRolloffMode
    {
        Logarithmic
    }

    public enum FindObjectsSortMode
    {
        None
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore
    }
}
