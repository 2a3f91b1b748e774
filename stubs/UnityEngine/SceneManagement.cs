// Stands in for UnityEngine.SceneManagement: LoadScene happens at the end of the frame through the builder
// the host registered (UnityHost.RegisterScene); an unregistered name logs an error and nothing changes.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => UnityHost.RequestLoad(sceneName);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => UnityHost.RequestLoad(sceneName);
    }
}
