// Stand-in for UnityEngine.SceneManagement: one active scene, known by its name.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static string _active = string.Empty;

        public static Scene GetActiveScene()
        {
            return new Scene { name = _active };
        }

        /// <summary>Host: makes the scene active and destroys every object not kept on load.</summary>
        public static void LoadScene(string sceneName)
        {
            World.UnloadScene();
            _active = sceneName;
        }

        internal static void SetActive(string sceneName)
        {
            _active = sceneName;
        }
    }
}
